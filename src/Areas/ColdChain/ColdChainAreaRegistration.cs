/*
 * Registers the ColdChain area route ColdChain/{controller}/{action}/{id}. The controller segment
 * has no default, so a bare ColdChain/ URL does not match, while the action falls back to Index.
 */
using System.Web.Mvc;

namespace CALNELIA.Web.Areas.ColdChain
{
    public class ColdChainAreaRegistration : AreaRegistration 
    {
        public override string AreaName 
        {
            get 
            {
                return "ColdChain";
            }
        }

        public override void RegisterArea(AreaRegistrationContext context) 
        {
            context.MapRoute(
                "ColdChain_default",
                "ColdChain/{controller}/{action}/{id}",
                new { action = "Index", id = UrlParameter.Optional }
            );
        }
    }
}
