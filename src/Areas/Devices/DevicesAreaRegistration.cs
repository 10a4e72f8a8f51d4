/*
 * Registers the "Devices" MVC area with a single route, Devices/{controller}/{action}/{id}. The
 * action defaults to Index and id is optional, so /Devices/DeviceAccept reaches
 * DeviceAcceptController.Index.
 */
using System.Web.Mvc;

namespace CALNELIA.Web.Areas.Devices
{
    public class DevicesAreaRegistration : AreaRegistration 
    {
        public override string AreaName 
        {
            get 
            {
                return "Devices";
            }
        }

        public override void RegisterArea(AreaRegistrationContext context) 
        {
            context.MapRoute(
                "Devices_default",
                "Devices/{controller}/{action}/{id}",
                new { action = "Index", id = UrlParameter.Optional }
            );
        }
    }
}
