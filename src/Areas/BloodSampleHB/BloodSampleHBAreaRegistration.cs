/*
 * Registers the BloodSampleHB MVC area so that URLs shaped
 * BloodSampleHB/{controller}/{action}/{id} reach its controllers, with the action defaulting to
 * Index and the id optional.
 */
using System.Web.Mvc;

namespace CALNELIA.Web.Areas.BloodSampleHB
{
    public class BloodSampleHBAreaRegistration : AreaRegistration 
    {
        public override string AreaName 
        {
            get 
            {
                return "BloodSampleHB";
            }
        }

        public override void RegisterArea(AreaRegistrationContext context) 
        {
            context.MapRoute(
                "BloodSampleHB_default",
                "BloodSampleHB/{controller}/{action}/{id}",
                new { action = "Index", id = UrlParameter.Optional }
            );
        }
    }
}
