/*
 * Registers the Message area with the route Message/{controller}/{action}/{id}, defaulting action
 * to Index and leaving id optional.
 */
using System.Web.Mvc;

namespace CALNELIA.Web.Areas.Message
{
    public class MessageAreaRegistration : AreaRegistration 
    {
        public override string AreaName 
        {
            get 
            {
                return "Message";
            }
        }

        public override void RegisterArea(AreaRegistrationContext context) 
        {
            context.MapRoute(
                "Message_default",
                "Message/{controller}/{action}/{id}",
                new { action = "Index", id = UrlParameter.Optional }
            );
        }
    }
}
