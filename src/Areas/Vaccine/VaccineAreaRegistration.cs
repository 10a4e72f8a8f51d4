/*
 * Registers the Vaccine MVC area and its single default route.
 */
using System;
using System.Web;
using System.Web.Mvc;

namespace CALNELIA.Web.Areas.Vaccine
{
    public class VaccineAreaRegistration : AreaRegistration
    {
        public override string AreaName
        {
            get
            {
                return "Vaccine";
            }
        }

        public override void RegisterArea(AreaRegistrationContext context)
        {
            // A URL such as Vaccine/Appointment/Edit/{guid} reaches AppointmentController.Edit.
            // The action defaults to Index and id may be omitted, but the controller has no
            // default.
            context.MapRoute(
                "Vaccine_default",
                "Vaccine/{controller}/{action}/{id}",
                new { action = "Index", id = UrlParameter.Optional }
            );
        }
    }
}
