/*
 * Lets admins edit a three-level residence address hierarchy kept as configuration groups: the
 * counties of a city, the townships of a county, and the ResidenceVolageGroup entries of a
 * township. Each level has a list action, an edit action that loads one parent's children as
 * newline-joined text into that same list view, and a save action. Saving deletes the parent's
 * child group, clears cached groups for the whole level, re-adds one entry per line, then
 * redirects to the edit action. A child group's name is the enum name followed by the parent's
 * value, so that value links the levels.
 */
using System.Web;
using System.Web.Mvc;
using CALNELIA.DTO;
using CALNELIA.Service;
using CALNELIA.Utility.Enum;
using CALNELIA.Web.Areas.Admin.Models;

namespace CALNELIA.Web.Areas.Admin.Controllers
{
	public class ResidenceAddressManageController : AdminBaseController
	{
		public override string ViewPower => "ConfigView";

		public ActionResult Index()
		{
			return View();
		}

		public ActionResult ResidenceCityList()
		{
			var cityList = ServiceManagerFactory.CreateConfigurationService().GetConfiguratuinByGroup(ConfigurationGroupEnum.ResidenceCityGroup.ToString());
			ViewBag.CityList = cityList;
			return View();
		}

		public ActionResult ResidenceCity(string value)
		{
			var cityList = ServiceManagerFactory.CreateConfigurationService().GetConfiguratuinByGroup(ConfigurationGroupEnum.ResidenceCityGroup.ToString());

			// Adding a string to an enum uses the enum's name, so value "X" reads the group
			// "ResidenceCountyGroupX".
			var countyList = ServiceManagerFactory.CreateConfigurationService().GetConfiguratuinByGroup(ConfigurationGroupEnum.ResidenceCountyGroup + value);
			var model = new ResidenceAddressSaveModel();
			model.ParentName = value;
			var lines = string.Empty;
			// Values ["A","B"] become "A\nB" once the trailing newline is trimmed; an empty group
			// gives an empty string.
			foreach (var item in countyList)
			{
				lines += item.Value + "\n";
			}
			lines = lines.TrimEnd('\n').TrimEnd('\r');
			model.Values = lines;
			ViewBag.CityList = cityList;
			// IsEdit with a model makes the list view show this city's children for editing.
			ViewBag.IsEdit = true;
			return View("ResidenceCityList",model);
		}

		public ActionResult SaveResidenceCity(ResidenceAddressSaveModel model)
		{
			var serivce = ServiceManagerFactory.CreateConfigurationService();
			// The whole child group is deleted before re-adding, so submitted lines replace the
			// old set rather than merge with it.
			serivce.RemoveConfigurationWithGroup(ConfigurationGroupEnum.ResidenceCountyGroup + model.ParentName);
			// The cache is cleared by prefix, so every county group's cached entries go, not only
			// this city's.
			serivce.CleanCacheForGroupStart(ConfigurationGroupEnum.ResidenceCountyGroup.ToString());
			var lines = model.Values.Split('\n');
			foreach (var line in lines)
			{
				// Splitting on '\n' and trimming '\r' turns browser "A\r\nB" into "A" and "B".
				var newLine = line.Trim('\r');
				// Each line's text is passed for both of the last two arguments.
				serivce.AddConfiguration(ConfigurationGroupEnum.ResidenceCountyGroup + model.ParentName, newLine, newLine);
			}

			// ParentName goes back as value, so the edit page reloads with the saved entries.
			return RedirectToAction("ResidenceCity", new { value=model.ParentName});
		}

		public ActionResult ResidenceCountyList()
		{
			// Prefix lookup returns entries from every city's county group, used here as the list
			// of counties.
			var countyList = ServiceManagerFactory.CreateConfigurationService().GetConfiguratuinByGroupStart(ConfigurationGroupEnum.ResidenceCountyGroup.ToString());
			ViewBag.CountyList = countyList;
			return View();
		}

		public ActionResult ResidenceCounty(string value)
		{
			var countyList = ServiceManagerFactory.CreateConfigurationService().GetConfiguratuinByGroupStart(ConfigurationGroupEnum.ResidenceCountyGroup.ToString());

			// Townships are keyed by the county value, the way counties are keyed by city.
			var townShipList = ServiceManagerFactory.CreateConfigurationService().GetConfiguratuinByGroup(ConfigurationGroupEnum.ResidenceTownshipGroup + value);
			var model = new ResidenceAddressSaveModel();
			model.ParentName = value;
			var lines = string.Empty;
			foreach (var item in townShipList)
			{
				lines += item.Value + "\n";
			}
			lines = lines.TrimEnd('\n').TrimEnd('\r');
			model.Values = lines;
			ViewBag.CountyList = countyList;
			ViewBag.IsEdit = true;
			return View("ResidenceCountyList", model);
		}

		public ActionResult SaveResidenceCounty(ResidenceAddressSaveModel model)
		{
			var serivce = ServiceManagerFactory.CreateConfigurationService();
			// Same replace-then-clear-cache steps as the county save, one level down.
			serivce.RemoveConfigurationWithGroup(ConfigurationGroupEnum.ResidenceTownshipGroup + model.ParentName);
			serivce.CleanCacheForGroupStart(ConfigurationGroupEnum.ResidenceTownshipGroup.ToString());
			var lines = model.Values.Split('\n');
			foreach (var line in lines)
			{
				var newLine = line.Trim('\r');
				serivce.AddConfiguration(ConfigurationGroupEnum.ResidenceTownshipGroup + model.ParentName, newLine, newLine);
			}

			return RedirectToAction("ResidenceCounty", new { value = model.ParentName });
		}

		public ActionResult ResidenceTownshipList()
		{
			var townShipList = ServiceManagerFactory.CreateConfigurationService().GetConfiguratuinByGroupStart(ConfigurationGroupEnum.ResidenceTownshipGroup.ToString());
			ViewBag.TownshipList = townShipList;
			return View();
		}

		public ActionResult ResidenceTownship(string value)
		{
			// Every township under every county, from a prefix lookup, lists the parents at this
			// level.
			var townShipList = ServiceManagerFactory.CreateConfigurationService().GetConfiguratuinByGroupStart(ConfigurationGroupEnum.ResidenceTownshipGroup.ToString());

			var volageList = ServiceManagerFactory.CreateConfigurationService().GetConfiguratuinByGroup(ConfigurationGroupEnum.ResidenceVolageGroup + value);
			var model = new ResidenceAddressSaveModel();
			model.ParentName = value;
			var lines = string.Empty;
			foreach (var item in volageList)
			{
				lines += item.Value + "\n";
			}
			lines = lines.TrimEnd('\n').TrimEnd('\r');
			model.Values = lines;
			ViewBag.TownshipList = townShipList;
			ViewBag.IsEdit = true;
			return View("ResidenceTownshipList", model);
		}

		public ActionResult SaveResidenceTownship(ResidenceAddressSaveModel model)
		{
			var serivce = ServiceManagerFactory.CreateConfigurationService();
			// Replaces one township's ResidenceVolageGroup entries and clears that level's cached
			// groups.
			serivce.RemoveConfigurationWithGroup(ConfigurationGroupEnum.ResidenceVolageGroup + model.ParentName);
			serivce.CleanCacheForGroupStart(ConfigurationGroupEnum.ResidenceVolageGroup.ToString());
			var lines = model.Values.Split('\n');
			foreach (var line in lines)
			{
				var newLine = line.Trim('\r');
				serivce.AddConfiguration(ConfigurationGroupEnum.ResidenceVolageGroup + model.ParentName, newLine, newLine);
			}

			return RedirectToAction("ResidenceTownship", new { value = model.ParentName });
		}
	}
}
