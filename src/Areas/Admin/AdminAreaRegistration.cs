/*
 * Registers the Admin MVC area so that URLs shaped Admin/{controller}/{action}/{id} reach the
 * area's controllers.
 */
using System.Web.Mvc;

namespace CALNELIA.Web.Areas.Admin
{
    public class AdminAreaRegistration : AreaRegistration
    {
        public override string AreaName
        {
            get
            {
                return "Admin";
            }
        }

        public override void RegisterArea(AreaRegistrationContext context)
        {
            // The action falls back to Index and id may be left out, but the controller segment
            // has no default, so it must appear in the URL.
            context.MapRoute(
                "Admin_default",
                "Admin/{controller}/{action}/{id}",
                new { action = "Index", id = UrlParameter.Optional }
            );
        }
    }
}
