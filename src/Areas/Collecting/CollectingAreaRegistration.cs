/*
 * Registers the Collecting MVC area and its default route, so a URL such as Collecting/Plasma
 * resolves to that controller's Index action with no id.
 */
using System.Web.Mvc;

namespace CALNELIA.Web.Areas.Collecting
{
	public class CollectingAreaRegistration : AreaRegistration 
	{
		public override string AreaName 
		{
			get 
			{
				return "Collecting";
			}
		}

		public override void RegisterArea(AreaRegistrationContext context) 
		{
			context.MapRoute(
				"Collecting_default",
				"Collecting/{controller}/{action}/{id}",
				new { action = "Index", id = UrlParameter.Optional }
			);
		}
	}
}
