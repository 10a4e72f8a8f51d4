/*
 * Registers the WarehouseMgmt area's one route; the action defaults to Index and id is optional,
 * so "WarehouseMgmt/Foo" reaches Foo's Index action, while the controller segment has no default.
 */
using System.Web.Mvc;

namespace CALNELIA.Web.Areas.WarehouseMgmt
{
    public class WarehouseMgmtAreaRegistration : AreaRegistration 
    {
        public override string AreaName 
        {
            get 
            {
                return "WarehouseMgmt";
            }
        }

        public override void RegisterArea(AreaRegistrationContext context) 
        {
            context.MapRoute(
                "WarehouseMgmt_default",
                "WarehouseMgmt/{controller}/{action}/{id}",
                new { action = "Index", id = UrlParameter.Optional }
            );
        }
    }
}
