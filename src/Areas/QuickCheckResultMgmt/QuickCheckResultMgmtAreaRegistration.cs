/*
 * Registers the QuickCheckResultMgmt MVC area and maps one default route. The route sends
 * QuickCheckResultMgmt/{controller}/{action}/{id} requests to Index when the action is omitted,
 * with id optional.
 */
using System.Web.Mvc;

namespace CALNELIA.Web.Areas.QuickCheckResultMgmt
{
    public class QuickCheckResultMgmtAreaRegistration : AreaRegistration
    {
        public override string AreaName
        {
            get { return "QuickCheckResultMgmt"; }
        }

        public override void RegisterArea(AreaRegistrationContext context)
        {
            context.MapRoute(
                "QuickCheckResultMgmt_default",
                "QuickCheckResultMgmt/{controller}/{action}/{id}",
                new { action = "Index", id = UrlParameter.Optional }
            );
        }
    }
}
