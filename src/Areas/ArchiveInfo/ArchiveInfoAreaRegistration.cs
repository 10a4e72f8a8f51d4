/*
 * Registers the ArchiveInfo MVC area, which routes URLs beginning with ArchiveInfo/ to this area's
 * controllers.
 */
using System.Web.Mvc;

namespace CALNELIA.Web.Areas.ArchiveInfo
{
    public class ArchiveInfoAreaRegistration : AreaRegistration 
    {
        public override string AreaName 
        {
            get 
            {
                return "ArchiveInfo";
            }
        }

        public override void RegisterArea(AreaRegistrationContext context) 
        {
            // The action defaults to Index and id is optional, so ArchiveInfo/Foo goes to Foo's
            // Index action.
            context.MapRoute(
                "ArchiveInfo_default",
                "ArchiveInfo/{controller}/{action}/{id}",
                new { action = "Index", id = UrlParameter.Optional }
            );
        }
    }
}
