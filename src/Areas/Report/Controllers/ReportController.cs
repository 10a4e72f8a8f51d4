/*
 * Lists reports grouped by their group, builds search forms from each report's stored conditions,
 * and returns report data as JSON. The GET Search fills condition defaults; the POST Search
 * rebuilds those conditions, copies the posted values onto them by ReplaceName, and stores the
 * list in TempData under the report key. ReportData and GetReportData read that list back, turn
 * each condition into a SQL fragment keyed by its ReplaceName, and pass the dictionary to the
 * report data service, so a posted search must come first. Reports without conditions skip the
 * form and redirect straight to Report.
 */
using Microsoft.Ajax.Utilities;
using CALNELIA.DTO;
using CALNELIA.Service;
using CALNELIA.Utility;
using CALNELIA.Utility.Enum;
using CALNELIA.Web.Areas.Report.Models;
using CALNELIA.Web.Controllers;
using CALNELIA.Web.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Web;
using System.Web.Mvc;
using System.Collections;

namespace CALNELIA.Web.Areas.Report.Controllers
{
    public class ReportController : BaseController
    {
        public override string ViewPower { get; } = "";
        /// <summary>
        /// A blank id lists every report; any other id is passed to the service to list that group
        /// only, and the id is echoed back for the view.
        /// </summary>
        public ActionResult Index(string id)
        {
            IList<ReportDTO> reportDTOs ;
            if (id.IsNullOrWhiteSpace())
            {
                reportDTOs = ServiceManagerFactory.CreateReportDataService().GetReportList();
            }
            else
            {
                reportDTOs = ServiceManagerFactory.CreateReportDataService().GetReportList(id);
            }              
            var models = ModelTransfer.ReportTransfer(reportDTOs);
            
            ViewBag.Data = models.GroupBy(m => m.Group);
            ViewBag.Group = id;
            
            return View();
        }

        public ActionResult Search(string key,string group,string title)
        {          
            if (key.IsNullOrWhiteSpace())
            {
                return Content("缺少报表名称");
            }
            // When a report defines no conditions there is nothing to ask for, so the user is sent
            // directly to the Report page with the same key, group and title.
            var conditions = ServiceManagerFactory.CreateReportDataService().GetReportConditions(key);
            if (conditions == null || conditions.Count == 0)
            {
                return RedirectToAction("Report", new { key = key, group = group, title = title });
            }
          
            var model = GetSearchModel(conditions, key);
            ViewBag.Group = group;
            ViewBag.ReportTitle = title;
            return View(model);
        }

        /// <summary>
        /// Converts stored conditions to form models and applies defaults one condition at a time;
        /// an exception for one condition is logged and skipped, so the others still get their
        /// defaults.
        /// </summary>
        private SearchModel GetSearchModel(IList<ConditionDTO> conditions, string key)
        {
            var models = ModelTransfer.ConditionTransfer(conditions);

            //报表是否显示截止日期条件项

            var showReportTimeDetail = ServiceManagerFactory.CreateSettingService(Guid.Empty)
                .GetStringValue("ShowReportTimeDetail", new SettingDTO
                {
                    Key = SettingKeyEnum.ShowReportTimeDetail.ToString(),
                    Value = "None", //All 显示所有报表--None 都不显示--报表名称 显示特定报表
                    Type = SettingTypeEnum.System,
                    Title = SettingKeyEnum.ShowReportTimeDetail.ToDescription(),
                    Description = SettingKeyEnum.ShowReportTimeDetail.ToDescription()
                });

            // The setting is "All", "None" (also the default passed in), or a comma list of report
            // keys; with "SalesA,SalesB" and key SalesB, every DateTime condition of this report
            // gets ShowTimeDetail.
            foreach (var item in models)
            {
                try
                {
                    if (item.Type == ConditionTypeEnum.DateTime)
                    {
                        if (showReportTimeDetail == "All")
                        {
                            item.ShowTimeDetail = true;
                        }
                        else if (showReportTimeDetail != "None")
                        {
                            // Entries are compared exactly, without trimming, so a space after a
                            // comma keeps that key from matching.
                            var keyAry = showReportTimeDetail.Split(',');
                            foreach (var item1 in keyAry)
                            {
                                if (!string.IsNullOrWhiteSpace(item1))
                                {
                                    if (item1 == key)
                                    {
                                        item.ShowTimeDetail = true ;
                                    }
                                }                                
                            }
                        }
                    }
                    if(item.DefaultValueType == ReportDropDownListDataType.CurrentUserAttribute)
                    {
                        // DefaultValueName names a UserModel property read from the logged-in
                        // user; an unknown name leaves p null, and the resulting exception is
                        // caught and logged below.
                        var type = typeof(UserModel);
                        PropertyInfo p = type.GetProperty(item.DefaultValueName);
                        item.Value = string.Format("{0}" , p.GetValue(User.User));
                    }
                    if (item.DefaultValueType == ReportDropDownListDataType.SystemSetting)
                    {                       
                        // Here DefaultValueName is the key of a setting looked up for the current
                        // user; a null fallback is passed.
                        item.Value = ServiceManagerFactory.CreateSettingService(UserGuid).GetStringValue(item.DefaultValueName, null) ;
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }            
            }

            var model = new SearchModel
            {
                Key = key,
                Conditions = models,
                ShowReport = false
            };
            return model;
        }

        /// <summary>
        /// Posted conditions are not trusted as the form's structure: the form is rebuilt from the
        /// stored conditions and only values whose ReplaceName matches are copied over.
        /// </summary>
        [HttpPost]
        public ActionResult Search(SearchModel model)
        {
            if (model.Key.IsNullOrWhiteSpace())
            {
                return Content("缺少报表名称");
            }

            var conditions = ServiceManagerFactory.CreateReportDataService().GetReportConditions(model.Key);
            if (conditions == null || conditions.Count == 0)
            {
                return RedirectToAction("Report", new { key = model.Key });
            }

            var models = GetSearchModel(conditions, model.Key);
            models.ShowReport = true;
            ViewBag.Group = model.Group;
            ViewBag.ReportTitle = model.Title ;
            models = UpdateSearchModelData(models, model.Conditions);
            // The filled conditions are kept for the follow-up data request, which looks them up
            // by the same report key.
            TempData[model.Key] = models.Conditions.ToList();
            return View(models);
           
        }

        /// <summary>
        /// Each posted value goes to the first condition with the same ReplaceName, a null value
        /// becomes an empty string, and unmatched posted entries are ignored.
        /// </summary>
        private SearchModel UpdateSearchModelData(SearchModel model, IList<ConditionModel> conditionValues)
        {
            foreach (var value in conditionValues)
            {
                var src = model.Conditions.FirstOrDefault(c => c.ReplaceName == value.ReplaceName);
                if (src != null)
                {
                    src.Value = value.Value ?? "";
                }
            }
            return model;
        }

        /// <summary>
        /// Only checks that a key is present and hands key, group and title to the view.
        /// </summary>
        public ActionResult Report(string key,string group,string title)
        {
            if (key.IsNullOrWhiteSpace())
            {
                return Content("缺少报表名称");
            }
            ViewBag.Key = key;
            ViewBag.Group = group;
            ViewBag.ReportTitle = title;
            return View();
         
        }

        /// <summary>
        /// Only the key is checked; para is accepted but not read here.
        /// </summary>
        public ActionResult ReportPrint(string key,string para)
        {

            if (key.IsNullOrWhiteSpace())
            {
                return Content("缺少报表名称");
            }
            return View();
        }


        public ActionResult Print(string key)
        {
            if (key.IsNullOrWhiteSpace())
            {
                return Content("缺少报表名称");
            }
            return View();
        }
    
        [HttpPost]
        public ActionResult ReportData()
        {
            // If nothing was stored under this key, the cast yields null and GetConditionDic
            // returns an empty dictionary.
            var key = Request.QueryString["key"];
            var conditionList = (List<ConditionModel>)TempData[key];

            var result = ServiceManagerFactory.CreateReportDataService().GetReportData(key, GetConditionDic(conditionList));
            var data = new
            {
                data = result
            };
            return Content(JsonConvert.SerializeObject(data), "application/json", Encoding.UTF8);
        }
        /// <summary>
        /// Same as ReportData, but reachable without a POST.
        /// </summary>
        public ActionResult GetReportData()
        {
            var key = Request.QueryString["key"];
            var conditionList = (List<ConditionModel>)TempData[key];

            var result = ServiceManagerFactory.CreateReportDataService().GetReportData(key, GetConditionDic(conditionList));
            var data = new
            {
                data = result
            };
            return Content(JsonConvert.SerializeObject(data), "application/json", Encoding.UTF8);
        }

        /// <summary>
        /// Label data bypasses the stored conditions: the query-string para and the current user's
        /// name go straight to the service.
        /// </summary>
        public ActionResult LabelReportData()
        {
            var key = Request.QueryString["key"];
            var para = Request.QueryString["para"];

            var userName = User.User.Name;
            var result = ServiceManagerFactory.CreateReportDataService().GetLabelReportData(key, para, userName);
           
            var data = new
            {
                data = result
            };
            return Content(JsonConvert.SerializeObject(data), "application/json", Encoding.UTF8);
        }

        /// <summary>
        /// Builds one SQL fragment per condition, keyed by ReplaceName; a duplicate ReplaceName
        /// makes Add throw, and a null ReplaceName fails at ToLower.
        /// </summary>
        private Dictionary<string, string> GetConditionDic(List<ConditionModel> models)
        {
            var result = new Dictionary<string, string>();
            if (models == null) return result;
            foreach (var item in models)
            {
                var replaceName = item.ReplaceName;
                //{to} {endDate} ,日期格式数据，日期+1，以适应Report查询条件值
                if (replaceName.ToLower() == "{to}" || replaceName.ToLower() == "{enddate}")
                {
                    // The end bound moves forward one day and is cut to yyyy-MM-dd, so a chosen
                    // time of day is lost; an end date of the 5th becomes the 6th. Value is
                    // overwritten on the stored item itself.
                    if (item.Type == ConditionTypeEnum.DateTime && DateTime.TryParse(item.Value,out var result1))
                    {
                        result1 = result1.AddDays(1);
                        item.Value = result1.ToDateString("yyyy-MM-dd");
                    }
                }

                var value = String.Empty;
                // For expression operators the entered text is itself the fragment, with single
                // quotes doubled.
                if (item.Operator == OperatorEnum.Expression||item.Operator==OperatorEnum.FullExpression)
                {
                    value = string.Format("{0}", (item.Value ?? "").Replace("'", "''"));
                }
                else if (!item.Required && string.IsNullOrWhiteSpace(item.Value))
                {
                    // An optional, empty condition becomes an always-true clause, so it does not
                    // filter anything.
                    value = "(1=1)";
                }
                else
                {
                    // Numbers are parsed with the invariant culture and Float style, so "1e3" is
                    // emitted as 1000 after the column name and operator text.
                    if (item.Type == ConditionTypeEnum.Number && decimal.TryParse(item.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var number))
                    {
                        value = String.Format("{0} {1} {2}", item.Name, item.Operator.ToDescription(), number.ToString(CultureInfo.InvariantCulture));
                    }
                    else
                    {
                        // Anything else becomes a quoted Unicode literal with quotes doubled, e.g.
                        // it's becomes N'it''s'.
                        value = String.Format("{0} {1} N'{2}'", item.Name, item.Operator.ToDescription(), (item.Value ?? "").Replace("'", "''"));
                    }

                }
                result.Add(replaceName, value);
            }
            return result;
        }

    }
}
