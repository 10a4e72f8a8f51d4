/*
 * Serves the collecting-record pages of the Regist area and declares the small transfer classes
 * beside the controller. Index queries registrations with blood-test or physical-exam results,
 * plus the archive, for a plasma-card criterion. Report only wraps its arguments in a model for
 * the view. ReportData takes the same arguments, turns them into placeholder values for a
 * configured SQL template, runs it and returns the rows as UTF-8 JSON. ResultModel is what
 * IdPhotoController deserializes from the storage service reply.
 */
using CALNELIA.DTO.Plasma.PersonalInfo;
using CALNELIA.Service;
using CALNELIA.Utility.Helper;
using CALNELIA.Web.Areas.Regist.Models;
using CALNELIA.Web.Models;
using Newtonsoft.Json;
using NPOI.HSSF.Record;
using NPOI.SS.Formula.Functions;
using NPOI.XSSF.Model;
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using CALNELIA.Utility;
using Newtonsoft.Json.Linq;
using CALNELIA.Utility.Enum;
using System.Web.Mvc.Ajax;
using Microsoft.Ajax.Utilities;

namespace CALNELIA.Web.Areas.Regist.Controllers
{
    public class PageModel
    {
        public int Page { get; set; }
        public int PageSize { get; set; }
    }
    /// <summary>
    /// Groups an archive, identity number and reason with a fingerprint list that starts empty
    /// rather than null.
    /// </summary>
    public class FingerListModel
    {
        public ArchiveModel Archive { get; set; }
        public string IDNum { get; set; }
        public string Reason { get; set; }
        public IList<FingerprintModel> Fingerprints { get; set; } = new List<FingerprintModel>();

        public Guid PersonalInfoId { get; set; }

    }
    public class FaceModel
    {

        public ArchiveModel Archive { get; set; }
        public string IDNum { get; set; }
        public Guid PersonalInfoId { get; set; }

    }
    /// <summary>
    /// DateCollected and Updated default to the construction time, while Created is not defaulted
    /// and stays DateTime.MinValue until set.
    /// </summary>
    public class FingerprintModel
    {
        public Guid? Id { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }

        public DateTime DateCollected { get; set; } = DateTime.Now;
        public DateTime Updated { get; set; } = DateTime.Now;
        public Guid PersonalInfoId { get; set; }
        public DateTime Created { get; set; }
    }

    /// <summary>
    /// Receives the JSON reply of the photo storage call, where a non-empty Url is taken as
    /// success.
    /// </summary>
    public class ResultModel
    {
        public string Message { get; set; }
        public string Url { get; set; }
    }

    public class CollectingRecordController : RegistBaseController
    {
        public override string ViewPower { get; } = "CollectingRecord";

        /// <summary>
        /// Runs the lookups only when a criterion is given, and each lookup uses an empty Guid
        /// instead of the current user's.
        /// </summary>
        public ActionResult Index(BaseQueryModel model)
        {
            if (!model.Crteria.IsNullOrWhiteSpace())
            {
                ViewBag.From = ViewBag.From == null ? 0 : ViewBag.From + 1;
                var registrations =
                    ServiceManagerFactory.CreateRegistrationService(default(Guid))
                        .GetRegistrationsWithBloodTestOrPhysicalExamResult(model.Crteria, model.From, model.To);
                ViewBag.CollectingRecords = ModelTransfer.CollectingRecordsTransfer(registrations);

                var archive = ServiceManagerFactory.CreateArchiveService(default(Guid)).GetArchiveByPlasmaCard(model.Crteria);
                ViewBag.Archive = ModelTransfer.ArchiveTransfer(archive);
            }
            else
            {
                // With no criterion, the query model gets a fixed start date and no lookups run.
                model.From = DateTime.Parse("2022-07-01");
            }
            model.CrteriaTitle = "供浆证";
            model.ShowReadCardButton = false;
            model.CrteriaPlaceHolder = "请输入浆证号";
            ViewBag.QueryModel = model;
            return View(model);
        }

        /// <summary>
        /// Passes every argument unchanged into the report model, so the view can hand the same
        /// values on to ReportData.
        /// </summary>
        public ActionResult Report(string plasmaCard, int page, CollectingRecordReportType type, string supplyNumList, bool isNewTemplate = true)
        {
            var model = new CollectingRecordReportModel()
            {
                Page = page,
                PlasmaCard = plasmaCard,
                Type = type,
                SupplyNumList = supplyNumList,
                IsNewTemplate = isNewTemplate
            };
            return View(model);
        }

        public ActionResult ReportData(string plasmaCard, int page, CollectingRecordReportType type, string supplyNumList, bool isNewTemplate = true)
        {
            string printpage;
            string printtype;
            string updatetype;
            // Decodes the report type into three placeholder values: Front variants use page "2"
            // and Back variants "3", Nop variants use print type "0" and the others "1", and Whole
            // variants use update type "1" and Selected variants "0".
            switch (type)
            {
                case CollectingRecordReportType.FrontWhole:
                    printpage = "2";
                    printtype = "1";
                    updatetype = "1";
                    break;
                case CollectingRecordReportType.FrontSelected:
                    printpage = "2";
                    printtype = "1";
                    updatetype = "0";
                    break;
                case CollectingRecordReportType.BackWhole:
                    printpage = "3";
                    printtype = "1";
                    updatetype = "1";
                    break;
                case CollectingRecordReportType.BackSelected:
                    printpage = "3";
                    printtype = "1";
                    updatetype = "0";
                    break;
                case CollectingRecordReportType.NopFrontWhole:
                    printpage = "2";
                    printtype = "0";
                    updatetype = "1";
                    break;
                case CollectingRecordReportType.NopFrontSelected:
                    printpage = "2";
                    printtype = "0";
                    updatetype = "0";
                    break;
                case CollectingRecordReportType.NopBackWhole:
                    printpage = "3";
                    printtype = "0";
                    updatetype = "1";
                    break;
                case CollectingRecordReportType.NopBackSelected:
                    printpage = "3";
                    printtype = "0";
                    updatetype = "0";
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);

            }

            // The template flag picks which configured key is used to load the SQL text.
            var collectingRecordKey = isNewTemplate ? ConfigHelper.CollectingRecordKeyNew : ConfigHelper.CollectingRecordKeyOld;
            var sql = ServiceManagerFactory.CreateReportDataService().GetReportSql(collectingRecordKey);

            // When no supply numbers are given, the placeholder becomes an empty quoted literal
            // and printSelected stays 0.
            var printSelected = 0;
            var supplyNumListStr = "''";//默认传空
            if (!string.IsNullOrEmpty(supplyNumList))
            {
                printSelected = 1;//是否是勾选打印
                // Each comma-separated entry is wrapped in single quotes with inner quotes
                // doubled, so "A1,B'2" becomes 'A1','B''2'; an empty entry between commas becomes
                // ''.
                var arr = supplyNumList.Split(',');
                supplyNumListStr = string.Empty;
                foreach (var supplyNum in arr)
                {
                    supplyNumListStr += "\'" + supplyNum.Replace("'", "''") + "\',";
                }
                supplyNumListStr = supplyNumListStr.TrimEnd(',');
            }

            // Rows per page come from configuration and fall back to 26 when the key is missing.
            var pagesize = ConfigHelper.GetInt("PrintReport.CollectingRecordNum", 26);

            // Plain text replacement fills the template; the card number and operator name get
            // single quotes doubled so they stay inside their quoted literals, while the other
            // values are numbers or fixed strings.
            sql = sql
                .Replace("{plasmacard}", plasmaCard?.Replace("'", "''"))
                .Replace("{pagesize}", $"{pagesize}")
                .Replace("{printpage}", printpage)
                .Replace("{pagenum}", $"{page}")
                .Replace("{printtype}", printtype)
                .Replace("{operator}", $"{User.User.Name}".Replace("'", "''"))
                .Replace("{updatetype}", updatetype)
                .Replace("{printSelected}", printSelected.ToString())
                .Replace("{supplyNumList}", supplyNumListStr)
                ;
            var reportData = ServiceManagerFactory.CreateReportDataService().GetReportData(sql);
            var json = new JsonResultObject<IEnumerable<dynamic>>(reportData);
            return Content(JsonConvert.SerializeObject(json), "application/json", System.Text.Encoding.UTF8);
        }
    }
}
