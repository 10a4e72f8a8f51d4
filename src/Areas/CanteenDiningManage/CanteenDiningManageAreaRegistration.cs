/*
 * Registers the CanteenDiningManage MVC area with one route for
 * CanteenDiningManage/{controller}/{action}/{id}. The action defaults to Index and id is optional;
 * there is no default controller, so a URL must name one.
 */
using System.Web.Mvc;

namespace CALNELIA.Web.Areas.CanteenDiningManage
{
    public class CanteenDiningManageAreaRegistration : AreaRegistration 
    {
        public override string AreaName 
        {
            get 
            {
                return "CanteenDiningManage";
            }
        }

        public override void RegisterArea(AreaRegistrationContext context) 
        {
            context.MapRoute(
               "CanteenDiningManage_default",
                "CanteenDiningManage/{controller}/{action}/{id}",
              new { action = "Index", id = UrlParameter.Optional }
               );
        }
    }
}
