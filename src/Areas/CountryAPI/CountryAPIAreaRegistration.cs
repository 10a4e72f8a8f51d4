/*
 * Registers the CountryAPI MVC area and its single route, so its controllers are reached under
 * CountryAPI/{controller}/{action}/{id}.
 */
using System.Web.Mvc;

namespace CALNELIA.Web.Areas.CountryAPI
{
    public class CountryAPIAreaRegistration : AreaRegistration 
    {
        public override string AreaName 
        {
            get 
            {
                return "CountryAPI";
            }
        }

        public override void RegisterArea(AreaRegistrationContext context) 
        {
            // Action defaults to Index and id may be left out, but controller has no default, so a
            // bare CountryAPI URL does not match.
            context.MapRoute(
                "CountryAPI_default",
                "CountryAPI/{controller}/{action}/{id}",
                new { action = "Index", id = UrlParameter.Optional }
            );
        }
    }
}
