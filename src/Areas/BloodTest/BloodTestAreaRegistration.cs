/*
 * Registers the BloodTest MVC area with one conventional route whose action defaults to Index and
 * whose id is optional.
 */
using System.Web.Mvc;

namespace CALNELIA.Web.Areas.BloodTest
{
    public class BloodTestAreaRegistration : AreaRegistration 
    {
        public override string AreaName 
        {
            get 
            {
                return "BloodTest";
            }
        }

        public override void RegisterArea(AreaRegistrationContext context) 
        {
            // No controller default is set, so every matched URL must name a controller.
            context.MapRoute(
                "BloodTest_default",
                "BloodTest/{controller}/{action}/{id}",
                new { action = "Index", id = UrlParameter.Optional }
            );
        }
    }
}
