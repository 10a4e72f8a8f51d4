/*
 * Registers the Material area with the route Material/{controller}/{action}/{id}, where action
 * defaults to Index and id is optional, so Material/Consume reaches ConsumeController.Index.
 */
using System.Web.Mvc;

namespace CALNELIA.Web.Areas.Material
{
    public class MaterialAreaRegistration : AreaRegistration 
    {
        public override string AreaName 
        {
            get 
            {
                return "Material";
            }
        }

        public override void RegisterArea(AreaRegistrationContext context) 
        {
            context.MapRoute(
                "Material_default",
                "Material/{controller}/{action}/{id}",
                new { action = "Index", id = UrlParameter.Optional }
            );
        }
    }
}
