/*
 * Registers the MigrateArchive MVC area so that URLs shaped
 * MigrateArchive/{controller}/{action}/{id} reach its controllers, with the action defaulting to
 * Index and the id optional.
 */
using System.Web.Mvc;

namespace CALNELIA.Web.Areas.MigrateArchive
{
    public class MigrateArchiveAreaRegistration : AreaRegistration 
    {
        public override string AreaName 
        {
            get 
            {
                return "MigrateArchive";
            }
        }

        public override void RegisterArea(AreaRegistrationContext context) 
        {
            context.MapRoute(
                "MigrateArchive_default",
                "MigrateArchive/{controller}/{action}/{id}",
                new { action = "Index", id = UrlParameter.Optional }
            );
        }
    }
}
