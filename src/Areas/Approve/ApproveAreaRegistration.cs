using System.Web.Mvc;

namespace CALNELIA.Web.Areas.Approve
{
    public class ApproveAreaRegistration : AreaRegistration
    {
        public override string AreaName
        {
            get
            {
                return "Approve";
            }
        }

        public override void RegisterArea(AreaRegistrationContext context)
        {
            // Action defaults to Index and id may be omitted, so /Approve/Review resolves to
            // ReviewController.Index.
            context.MapRoute(
                "Approve_default",
                "Approve/{controller}/{action}/{id}",
                new { action = "Index", id = UrlParameter.Optional }
            );
        }
    }
}
