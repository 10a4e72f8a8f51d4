/*
 * Registers the RevisitSampleManage MVC area with one route,
 * RevisitSampleManage/{controller}/{action}/{id}, where action defaults to Index and id may be
 * omitted.
 */
using System.Web.Mvc;

namespace CALNELIA.Web.Areas.RevisitSampleManage
{
    public class RevisitSampleAreaRegistration : AreaRegistration 
    {
        public override string AreaName 
        {
            get 
            {
                return "RevisitSampleManage";
            }
        }

        public override void RegisterArea(AreaRegistrationContext context) 
        {
            context.MapRoute(
                "RevisitSampleManage_default",
                "RevisitSampleManage/{controller}/{action}/{id}",
                new { action = "Index", id = UrlParameter.Optional }
            );
        }
    }
}
