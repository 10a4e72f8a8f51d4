/*
 * Registers the "Payment" area with one route, Payment/{controller}/{action}/{id}. The action
 * defaults to Index, id is optional, and there is no default controller.
 */
using System.Web.Mvc;

namespace CALNELIA.Web.Areas.Payment
{
    public class PaymentAreaRegistration : AreaRegistration 
    {
        public override string AreaName 
        {
            get 
            {
                return "Payment";
            }
        }

        public override void RegisterArea(AreaRegistrationContext context) 
        {
            context.MapRoute(
                "Payment_default",
                "Payment/{controller}/{action}/{id}",
                new { action = "Index", id = UrlParameter.Optional }
            );
        }
    }
}
