/*
 * Registers the Card area with MVC routing, so URLs of the form Card/{controller}/{action}/{id}
 * reach its controllers, with Index as the default action.
 */
using System.Web.Mvc;

namespace CALNELIA.Web.Areas.Card
{
    public class CardAreaRegistration : AreaRegistration 
    {
        public override string AreaName 
        {
            get 
            {
                return "Card";
            }
        }

        public override void RegisterArea(AreaRegistrationContext context) 
        {
            context.MapRoute(
                "Card_default",
                "Card/{controller}/{action}/{id}",
                new { action = "Index", id = UrlParameter.Optional }
            );
        }
    }
}
