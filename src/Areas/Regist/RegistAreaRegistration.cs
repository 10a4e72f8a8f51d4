/*
 * Registers the Regist area's one route, Regist/{controller}/{action}/{id}, with action defaulting
 * to Index and id optional.
 */
using System;
using System.Web.Mvc;

namespace CALNELIA.Web.Areas.Regist
{

    public class RegistAreaRegistration : AreaRegistration
    {
        public override string AreaName => "Regist";

        public override void RegisterArea(AreaRegistrationContext context)
        {
            // No default controller is given, so a URL must name one; for example, Regist/Archive
            // maps to ArchiveController.Index with no id.
            context.MapRoute("Regist_default", "Regist/{controller}/{action}/{id}", new
            {
                action = "Index", id = UrlParameter.Optional
            });
        }
    }
}
