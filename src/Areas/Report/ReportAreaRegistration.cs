/*
 * Registers the Report MVC area under the route Report/{controller}/{action}/{id}, where action
 * defaults to Index and the id segment is optional.
 */
using System.Web.Mvc;

namespace CALNELIA.Web.Areas.Report
{
    public class ReportAreaRegistration : AreaRegistration 
    {
        public override string AreaName 
        {
            get 
            {
                return "Report";
            }
        }

        public override void RegisterArea(AreaRegistrationContext context) 
        {
            context.MapRoute(
                "Report_default",
                "Report/{controller}/{action}/{id}",
                new { action = "Index", id = UrlParameter.Optional }
            );
        }
    }
}
