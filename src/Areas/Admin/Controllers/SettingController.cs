/*
 * Lists, shows, edits and saves application settings in the admin area. Index pulls every setting
 * from the setting service and drops entries the current user should not see: titles wrapped in
 * "$", keys outside SettingKeyEnum, sensitive entries without the right power, and debug-dependent
 * entries. The GET Edit and Info actions map one setting into a SettingModel, with Bool settings
 * also exposed through BoolValue. The POST Edit writes the model back through UpdateSetting and
 * returns to Index.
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
    public class SettingController : AdminBaseController
    {
        public ActionResult Index()
        {
            IList<SettingModel> settings = new List<SettingModel>();
            // Titles that start or end with "$" are excluded, so "$Internal" and "Internal$" never
            // appear.
            var data = ServiceManagerFactory.CreateSettingService(this.UserGuid).GetAllSettings().Where(d => !d.Title.StartsWith("$") && !d.Title.EndsWith("$"));
            // The debug flag is looked up after the "$" filter, so it stays null if its own title
            // is "$"-wrapped, and the debug rules below are then skipped.
            var debugSetting = data.FirstOrDefault(e => e.Key == SettingKeyEnum.Enable_Debug.ToString());
            var powers = ServiceManagerFactory.CreatePowerService().GetUserPowers(this.UserGuid);
            // Only users holding the "SensitiveSetting" power may see settings whose permission
            // type is 2.
            bool isSensitive = powers.FirstOrDefault(p => p.Name == "SensitiveSetting") != null;
            foreach (var m in data)
            {
                var setting = new SettingModel
                {
                    Id = m.Id,
                    Key = m.Key,
                    Title = m.Title,
                    Type = m.Type,
                    Value = m.Value,
                    Description = m.Description
                };
                // Keys that do not parse as SettingKeyEnum are silently left out of the list.
                if (Enum.TryParse<SettingKeyEnum>(m.Key, out var key))
                {
                    setting.KeyEnmu = key;
                    int permission = ConfigHelper.GetSettingPermission(m.Key);
                    // A configured permission overrides the enum's own one unless it is -1. For
                    // example, config -1 with GetPermission() returning 2 gives type 2, which is
                    // then hidden from users without the sensitive power.
                    var type = permission == -1 ? key.GetPermission() : permission;
                    if (!isSensitive && type == 2)
                    {
                        continue;
                    }

                    // The comparison ignores case, so "True" counts as enabled. With debug on, the
                    // localized-strings and HTTP debug settings are hidden; with debug off, the
                    // two DB logging settings are hidden. Any other value hides neither pair.
                    if (debugSetting != null && debugSetting.Value.ToLower().Equals("true") && (setting.Key ==
                        SettingKeyEnum.Debug_EnableLocalizedStrings.ToString() ||
                        setting.Key == SettingKeyEnum.Debug_HTTP.ToString()))
                    {
                        continue;
                    }
                    if (debugSetting != null && debugSetting.Value.ToLower().Equals("false") && (setting.Key ==
                        SettingKeyEnum.DB_EnableDbTransactionLog.ToString() ||
                        setting.Key == SettingKeyEnum.DB_EnableDbCommandTimeLog.ToString()))
                    {
                        continue;
                    }

                    if (type != 0) //只读跳过
                    {
                        settings.Add(setting);
                    }

                }
            }
            // Sorting by Type groups settings of the same kind together on the page.
            ViewBag.Settings = settings.OrderBy(s => s.Type).ToList();
            return View();
        }

        /// <summary>
        /// Bool settings get BoolValue set from a case-insensitive "true" check, so "TRUE" becomes
        /// true and anything else becomes false.
        /// </summary>
        public ActionResult Edit(short id)
        {
            var s = ServiceManagerFactory.CreateSettingService(this.UserGuid).GetSetting(id);
            var setting = new SettingModel
            {
                Id = s.Id,
                Key = s.Key,
                Title = s.Title,
                Type = s.Type,
                Value = s.Value,
                Description = s.Description
            };
            if (setting.Type == SettingTypeEnum.Bool)
            {
                setting.BoolValue = setting.Value.ToLower().Equals("true");
            }

            return View(setting);
        }

        /// <summary>
        /// Uses the same mapping as the GET Edit action, but feeds the read-only view.
        /// </summary>
        public ActionResult Info(short id)
        {
            var s = ServiceManagerFactory.CreateSettingService(this.UserGuid).GetSetting(id);
            var setting = new SettingModel
            {
                Id = s.Id,
                Key = s.Key,
                Title = s.Title,
                Type = s.Type,
                Value = s.Value,
                Description = s.Description
            };
            if (setting.Type == SettingTypeEnum.Bool)
            {
                setting.BoolValue = setting.Value.ToLower().Equals("true");
            }

            return View(setting);
        }

        /// <summary>
        /// For Bool settings the posted text is ignored, and Value is rewritten as "true" or
        /// "false" from BoolValue. The update result is not checked before redirecting.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Edit(SettingModel setting)
        {
            DTO.SettingDTO dto = new DTO.SettingDTO
            {
                Id = setting.Id,
                Key = setting.Key,
                Title = setting.Title,
                Type = setting.Type,
                Value = setting.Value,
                Description = setting.Description
            };
            if (setting.Type == SettingTypeEnum.Bool)
            {
                dto.Value = setting.BoolValue ? "true" : "false";
            }

            var edit = ServiceManagerFactory.CreateSettingService(this.UserGuid).UpdateSetting(dto);
            return RedirectToAction("Index");
        }

        public override string ViewPower => "SettingView";
    }
}
