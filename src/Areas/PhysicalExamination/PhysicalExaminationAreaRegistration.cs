/*
 * Registers the PhysicalExamination MVC area under that name, together with its single route.
 */
using System.Web.Mvc;

namespace CALNELIA.Web.Areas.PhysicalExamination
{
    public class PhysicalExaminationAreaRegistration : AreaRegistration 
    {
        public override string AreaName 
        {
            get 
            {
                return "PhysicalExamination";
            }
        }

        public override void RegisterArea(AreaRegistrationContext context) 
        {
            // The URL pattern needs a controller segment; action defaults to Index and id may be
            // left out, so PhysicalExamination/Record maps to the Index action of Record.
            context.MapRoute(
                "PhysicalExamination_default",
                "PhysicalExamination/{controller}/{action}/{id}",
                new { action = "Index", id = UrlParameter.Optional }
            );
        }
    }
}
