/*
 * Registers the PlasmaStorageMgmt MVC area under the route
 * PlasmaStorageMgmt/{controller}/{action}/{id}, where action defaults to Index and id may be
 * omitted.
 */
using System.Web.Mvc;

namespace CALNELIA.Web.Areas.PlasmaStorageMgmt
{
    public class PlasmaStorageMgmtAreaRegistration : AreaRegistration
    {
        public override string AreaName
        {
            get
            {
                return "PlasmaStorageMgmt";
            }
        }

        public override void RegisterArea(AreaRegistrationContext context)
        {
            context.MapRoute(
                "PlasmaStorageMgmt_default",
                "PlasmaStorageMgmt/{controller}/{action}/{id}",
                new { action = "Index", id = UrlParameter.Optional }
            );
        }
    }
}
