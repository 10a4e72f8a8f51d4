/*
 * Registers the "FaceRecord" MVC area with a single route, FaceRecord/{controller}/{action}/{id}.
 * The action defaults to Index and id is optional, so /FaceRecord/FaceRecord reaches
 * FaceRecordController.Index.
 */
using System.Web.Mvc;

namespace CALNELIA.Web.Areas.FaceRecord
{
    public class FaceRecordAreaRegistration : AreaRegistration 
    {
        public override string AreaName 
        {
            get 
            {
                return "FaceRecord";
            }
        }

        public override void RegisterArea(AreaRegistrationContext context) 
        {
            context.MapRoute(
                "FaceRecord_default",
                "FaceRecord/{controller}/{action}/{id}",
                new { action = "Index", id = UrlParameter.Optional }
            );
        }
    }
}
