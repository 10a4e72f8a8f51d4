using System.Web.Mvc;

namespace CALNELIA.Web.Areas.History
{
    public class HistoryAreaRegistation : AreaRegistration
    {
        public override string AreaName
        {
            get
            {
                return "History";
            }
        }

        public override void RegisterArea(AreaRegistrationContext context)
        {
            // Same pattern as Approve: /History/{controller} falls to Index, with id optional.
            context.MapRoute(
                "History_default",
                "History/{controller}/{action}/{id}",
                new { action = "Index", id = UrlParameter.Optional }
            );
        }
    }
}
