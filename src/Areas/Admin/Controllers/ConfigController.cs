/*
 * Admin MVC controller for configuration entries grouped by ConfigurationGroupEnum. Index lists
 * the groups, and Edit loads one group's entries from the configuration service and sorts them by
 * Order. Add and Delete change entries through that service and then redirect to Edit for the same
 * group. Each action creates its own service instance with the current UserGuid.
 */
using CALNELIA.Service;
using CALNELIA.Utility;
using CALNELIA.Utility.Enum;
using CALNELIA.Web.Areas.Admin.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;

namespace CALNELIA.Web.Areas.Admin.Controllers
{
    public class ConfigController : AdminBaseController
    {
        public ActionResult Index()
        {
            IList<ConfigurationGroupModel> groups = new List<ConfigurationGroupModel>();
            foreach (var configurationGroup in Enum.GetValues(typeof(ConfigurationGroupEnum)))
            {
                var configurationGroupEnum = (ConfigurationGroupEnum)configurationGroup;
                string group = configurationGroupEnum.ToDescription();
                // Groups whose GetPermission() returns 0 are left out of the list.
                if (configurationGroupEnum.GetPermission() != 0)
                {
                    groups.Add(new ConfigurationGroupModel { Name = group, Enum = configurationGroupEnum });
                }
            }
            ViewBag.ConfigurationGroups = groups;
            return View();
        }

        public ActionResult Edit(ConfigurationGroupEnum group)
        {
            // The service is queried by the enum member's name (ToString), while its description
            // is used only as the display Name.
            var configurations = ServiceManagerFactory.CreateConfigurationService(this.UserGuid).GetConfiguratuinByGroup(group.ToString());
            ConfigurationGroupModel c = new ConfigurationGroupModel { Name = group.ToDescription(), Enum = group, Configurations = new List<ConfigurationModel>() };
            foreach (var configuration in configurations)
            {
                c.Configurations.Add(new ConfigurationModel
                {
                    Group = configuration.Group,
                    Value = configuration.Value,
                    Text = configuration.Text,
                    Order = configuration.Order
                });
            }

            // Sorts ascending by Order. OrderBy is stable, so entries with equal Order keep the
            // order the service returned.
            c.Configurations = c.Configurations.OrderBy(cfg => cfg.Order).ToList();
            ConfigurationModel maxConfigurationModel =
                c.Configurations.LastOrDefault();
            return View(c);
        }

        public ActionResult Add(ConfigurationModel config)
        {
            ServiceManagerFactory.CreateConfigurationService(this.UserGuid)
                .AddConfiguration(config.Enum.ToString(), config.Value, config.Text);
            // Passing the enum as the route value makes Edit reopen the group just changed.
            return RedirectToAction("Edit", new { group = config.Enum });
        }
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Delete(ConfigurationGroupEnum group, string value, string text)
        {
            // The service gets the enum value itself here, while Add passes the enum's name as a
            // string.
            ServiceManagerFactory.CreateConfigurationService(this.UserGuid).DeleteConfiguration(group, value, text);
            return RedirectToAction("Edit", new { group = group });
        }

        public override string ViewPower => "ConfigView";
    }
}
