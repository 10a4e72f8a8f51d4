/*
 * Registers the Sampling MVC area so that URLs shaped Sampling/{controller}/{action}/{id} reach
 * its controllers.
 */
using System.Web.Mvc;

namespace CALNELIA.Web.Areas.Sampling
{
    public class SamplingAreaRegistration : AreaRegistration
    {
        public override string AreaName
        {
            get
            {
                return "Sampling";
            }
        }

        public override void RegisterArea(AreaRegistrationContext context)
        {
            // The action defaults to Index and id is optional, while the controller segment has no
            // default and must be given.
            context.MapRoute(
                "Sampling_default",
                "Sampling/{controller}/{action}/{id}",
                new { action = "Index", id = UrlParameter.Optional }
            );
        }
    }
}
