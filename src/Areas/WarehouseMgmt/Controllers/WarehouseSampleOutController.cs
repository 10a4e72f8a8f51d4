/*
 * Serves the blood-sample warehouse-out screens: listing and searching out-bills, building a new
 * bill from samples that can leave the warehouse, and viewing, editing, auditing and changing the
 * samples on an existing bill. Each action builds a warehouse, sampling or setting service for the
 * current user and maps results to view models through ModelTransfer. SaveAudit and RemoveBox
 * report their outcome by putting ErrorMsg and CreateSuccess into TempData and redirecting, and
 * Index, Edit and Audit copy those values to ViewBag on the next request. The bill's PlasmaCount
 * is written here at creation and again after samples are added or removed.
 */
using CALNELIA.DTO.Plasma.Warehouse;
using CALNELIA.Service;
using CALNELIA.Utility.Enum;
using CALNELIA.Utility.Exception;
using CALNELIA.Web.Areas.Sampling.Models;
using CALNELIA.Web.Areas.WarehouseMgmt.Models;
using CALNELIA.Web.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace CALNELIA.Web.Areas.WarehouseMgmt.Controllers
{
    /// <summary>
    /// 血样出库
    /// </summary>
    public class WarehouseSampleOutController : WarehouseMgmtBaseController
    {
        /// <summary>
        /// 视图权限
        /// </summary>
        public override string ViewPower { get { return "WarehouseSampleOut"; } }

        /// <summary>
        /// 首页
        /// </summary>
        /// <returns></returns>
        public ActionResult Index(QueryWarehouseBillModel model)
        {
            // Only NotFoundException is handled here; any other exception from the service
            // propagates.
            try
            {
                int total;
                // The query is fixed to blood-sample out-bills, and the total matching count comes
                // back through the out parameter for paging.
                var outBills = ServiceManagerFactory.CreateWarehouseService(UserGuid).GetAllWarehouseOutBills(model.From, model.To, model.Offset, model.Limit, out total, model.SupplySn, model.SampleNum, model.BillNum, WarehouseOutTypeEnum.BloodSample);
                model.Total = total;
                model.ShowSupplyNum = true;
                IList<WarehouseOutModel> outBillList = new List<WarehouseOutModel>();
                foreach (var outBill in outBills)
                {
                    outBillList.Add(ModelTransfer.WarehouseOutTransfer(outBill, false));
                }
                ViewBag.Results = outBillList;
                ViewBag.QueryModel = model;
                ViewBag.ErrorMsg = TempData["ErrorMsg"];
                // CreateSuccess defaults to false when no redirecting action has set it.
                ViewBag.CreateSuccess = TempData["CreateSuccess"] ?? false;
                // The current query is kept in TempData so that the next request can read it back.
                TempData["QueryWarehouseOutBill"] = model;
            }
            catch (NotFoundException ex)
            {
                // The exception's message is checked for several keywords in turn, so when more
                // than one matches, the last matching branch's message is the one left in
                // TempData.
                if (ex.Contains("sample"))
                {
                    model.BoxNo = null;
                    TempData["WarehouseOutError"] = "查询不到此血样";
                }
                if (ex.Contains("plasma"))
                {
                    model.SupplySn = null;
                    TempData["WarehouseOutError"] = "查询不到此供浆流水号";
                }
                if (ex.Contains("BillNum"))
                {
                    model.BillNum = null;
                    TempData["WarehouseOutError"] = "查询不到此出库单号";
                }
                // The search is re-run with only the date range kept, so the page shows the
                // unfiltered list for that period instead of an error page.
                return Index(new QueryWarehouseBillModel { From = model.From, To = model.To });
            }
            return View();
        }

        /// <summary>
        /// 箱盒选择框
        /// </summary>
        /// <param name="sampleType"></param>
        /// <param name="plasmaType"></param>
        /// <returns></returns>
        public JsonResult Packages(int? sampleType, int? plasmaType)
        {
            int total = 0;
            // Returns only the first page of at most 50 samples collected from DateTime.MinValue
            // up to now, filtered by the optional sample and plasma types, as JSON for a GET
            // request.
            return Json(GetAllSampleInWarehous(DateTime.MinValue, DateTime.Now, sampleType, plasmaType, 1, 50, out total), JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// 新增
        /// </summary>
        /// <returns></returns>
        public ActionResult Create(QueryWarehouseBillModel model)
        {
            int total = 0;
            // The page size is forced to 50, whatever the request asked for.
            model.Limit = 50;
            model.TimeTitle = "血样采集日期";
            ViewBag.Samples = GetAllSampleInWarehous(model.From, model.To, model.SampleType, model.PlasmaType, model.Offset, model.Limit, out total);
            model.Total = total;
            ViewBag.QueryModel = model;
            // The service's proposed bill number is used when it returns one; a null or blank
            // result falls back to the number composed locally by BillNum.
            var billNum = ServiceManagerFactory.CreateWarehouseService(UserGuid).CreateSampleBillNum(model.PlasmaType, model.SampleType, model.outDate, model.warehouseOutYear);
            ViewBag.BillNum = string.IsNullOrWhiteSpace(billNum) ? BillNum(model.PlasmaType, model.SampleType, model.outDate, model.warehouseOutYear) : billNum;
            return View();
        }

        /// <summary>
        /// 保存
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPost]
        public ActionResult Create(WarehouseOutModel model)
        {
            // Accounts with no department code are refused before anything is built, because the
            // department becomes the bill's BranchCode.
            if (string.IsNullOrEmpty(User.User.DeptCode))
                return Json(new { success = false, msg = "该账号未分配部门，不能进行出库操作" });

            var settingService = ServiceManagerFactory.CreateSettingService(UserGuid);

            var autoWarehouseOut = settingService.GetBoolValue(SettingKeyEnum.AutoWarehouseOut);

            model.Created = DateTime.Now;
            model.Updated = DateTime.Now;
            model.TabDate = DateTime.Now;
            // When the AutoWarehouseOut setting is on, the bill is saved as already audited and
            // skips the separate Audit step.
            model.Status = autoWarehouseOut ? WarehouseBillStatusEnum.Audit : WarehouseBillStatusEnum.Unaudit;
            model.BranchCode = User.User.DeptCode;
            model.Type = WarehouseOutTypeEnum.BloodSample;
            // PlasmaCount holds the number of selected samples; an empty selection is rejected
            // just below, so no bill is saved with zero samples.
            model.PlasmaCount = model.BloodSamples.Count;
            if (model.BloodSamples.Count == 0)
            {
                return Json(new { success = false, msg = "没有选中血样" });
            }
            var warehouseOut = ModelTransfer.WarehouseOutTransfer(model);
            // The JSON reply only reports the service's true or false result, with a matching
            // success or failure message.
            var result = ServiceManagerFactory.CreateWarehouseService(UserGuid).CreateWarehouseOutBill(warehouseOut, true);
            return Json(new { success = result, msg = result ? "出库成功" : "出库失败" });
        }

        /// <summary>
        /// 获取当前部门库房中所有的血样
        /// </summary>
        /// <returns></returns>
        protected List<BloodSampleModel> GetAllSampleInWarehous(DateTime from, DateTime to, int? sampleType, int? plasmaType, int offset, int limit, out int total)
        {
            // Results are paged by the service, and total is the full match count, not the size of
            // this page.
            var samples = ServiceManagerFactory.CreateSamplingService(UserGuid).GetSampleCanWarehouseOutBySampleType(from, to, sampleType, plasmaType, offset, limit, out total);
            List<BloodSampleModel> sampleList = new List<BloodSampleModel>();
            foreach (var sample in samples)
            {
                sampleList.Add(ModelTransfer.BloodSampleTransfer(sample, true));
            }
            // The sort is applied after paging, so it orders only the samples on this page by
            // SampleNum, highest first.
            sampleList = sampleList.OrderByDescending(p => p.SampleNum).ToList();
            return sampleList;
        }

        /// <summary>
        /// 出库单
        /// </summary>
        /// <returns></returns>
        public ActionResult Bill(Guid id)
        {
            var warehouseOut = ServiceManagerFactory.CreateWarehouseService(UserGuid).GetWarehouseOut(id);
            WarehouseOutModel model = ModelTransfer.WarehouseOutTransfer(warehouseOut, false);
            return View(model);
        }

        /// <summary>
        /// Composes a preview bill number from settings, the plasma type, the user's department and
        /// a date or year; the sequence part comes from GetWarehouseOutBillNumPreview for the
        /// chosen prefix.
        /// </summary>
        public string BillNum(int? PlasmaType, int? SampleType, DateTime outDate, string warehouseOutYear)
        {
            var settingService = ServiceManagerFactory.CreateSettingService(UserGuid);
            var showBillNumBySampleOut = settingService.GetBoolValue(SettingKeyEnum.BillNumDisPlayBySampleOut);
            string prefix;
            string billNum;
            string typeShortName = string.Empty;

            // This setting picks which enum supplies the plasma type's short name, because the
            // same integer can map to different names in the two enums.
            bool workGroup4UseDay =
                    settingService.GetBoolValue(SettingKeyEnum.WorkGroup4UseDay);

            // Without a plasma type the short name stays empty, so the prefix below is built
            // without a type part.
            if (PlasmaType.HasValue)
            {
                if (workGroup4UseDay)
                {
                    typeShortName = ((WGPlasmaTypeShortNameEnum)PlasmaType.Value).ToString();
                }
                else
                {
                    typeShortName = ((PlasmaTypeShortNameEnum)PlasmaType.Value).ToString();
                }
            }

            if (showBillNumBySampleOut)
            {
                // Two specific department codes each map to their own three-letter tag, and every
                // other department gets a third tag.
                string departName = User.User.DeptCode.Equals("44022") ? "GLJ" : (User.User.DeptCode.Equals("44025") ? "GDY" : "GSX");

                // An unset date (DateTime.MinValue) is replaced by the current time before the
                // year, month and day are read.
                if (outDate == DateTime.MinValue)
                    outDate = DateTime.Now;

                prefix = departName + outDate.Year;
                // Only the short name "PT" gives the suffix "N0"; any other name, including an
                // empty one, gives "R1".
                string sampleType = typeShortName.Equals("PT") ? "N0" : "R1";
                // Month and day are appended as plain integers with no zero padding, while the
                // sequence is requested for the department-and-year prefix alone, so numbers from
                // different days of one year share that sequence.
                billNum = prefix + outDate.Month + outDate.Day + "-" + ServiceManagerFactory.CreateSettingService(default(Guid)).GetWarehouseOutBillNumPreview( prefix) + "-" + sampleType;
            }
            else
            {
                // A blank year falls back to the current year so that Substring below has
                // four-digit text to read.
                if (string.IsNullOrWhiteSpace(warehouseOutYear))
                {
                    warehouseOutYear = DateTime.Now.Year.ToString();
                }
                // Both branches keep characters three and four of a four-digit year, its last two
                // digits; the setting decides whether the passed-in year or the current year is
                // used.
                prefix = ServiceManagerFactory.CreateSettingService(default(Guid)).GetBoolValue(SettingKeyEnum.WareHouseOutNoIsUserYearHouse)
                                      ? User.User.DeptCode + typeShortName + warehouseOutYear.Substring(2, 2)
                                      : User.User.DeptCode + typeShortName + DateTime.Now.Year.ToString().Substring(2, 2);
                // In this format the sequence preview is appended straight after the prefix, with
                // no separators.
                billNum = prefix + ServiceManagerFactory.CreateSettingService(default(Guid)).GetWarehouseOutBillNumPreview(prefix);
            }

            return billNum;
        }

        /// <summary>
        /// 编辑
        /// </summary>
        /// <returns></returns>
        public ActionResult Edit(Guid id)
        {
            var warehouseOut = ServiceManagerFactory.CreateWarehouseService(UserGuid).GetWarehouseOut(id);
            WarehouseOutModel model = ModelTransfer.WarehouseOutTransfer(warehouseOut, false);
            // The bill's samples are copied into a list for the view; Audit below prepares the
            // same data for its own view.
            var sampleList = model.BloodSamples.ToList();

            ViewBag.ErrorMsg = TempData["ErrorMsg"];
            ViewBag.CreateSuccess = TempData["CreateSuccess"] ?? false;
            ViewBag.Samples = sampleList;
            return View(model);
        }

        /// <summary>
        /// 审核
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ActionResult Audit(Guid id)
        {
            var warehouseOut = ServiceManagerFactory.CreateWarehouseService(UserGuid).GetWarehouseOut(id);
            WarehouseOutModel model = ModelTransfer.WarehouseOutTransfer(warehouseOut, false);
            var sampleList = model.BloodSamples.ToList();
            ViewBag.ErrorMsg = TempData["ErrorMsg"];
            ViewBag.CreateSuccess = TempData["CreateSuccess"] ?? false;
            ViewBag.Samples = sampleList;
            return View(model);
        }

        /// <summary>
        /// 保存审核
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult SaveAudit(Guid id)
        {
            // A null result counts as failure; otherwise the returned bill's number is shown in
            // the success message.
            var obj = ServiceManagerFactory.CreateWarehouseService(UserGuid).AuditWareHouseOutBillNumById(id, true, null);
            if (obj != null)
            {
                TempData["ErrorMsg"] = "出库单号：【" + obj.BillNum + "】审核成功";
                TempData["CreateSuccess"] = true;
            }
            else
            {
                TempData["ErrorMsg"] = "审核失败，请尝试重新提交";
                TempData["CreateSuccess"] = false;
            }
            // The result is shown by Index after the redirect, through the TempData values set
            // above.
            return RedirectToAction("Index");
        }

        /// <summary>
        /// 移除血样
        /// </summary>
        /// <param name="packageId"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult RemoveBox(Guid packageId, Guid id)
        {
            // Despite its name, packageId is passed to the sampling service as a sample id; a null
            // result means nothing was removed.
            var bloodSample = ServiceManagerFactory.CreateSamplingService(UserGuid).WarehouseRemoveSampleBySampleId(packageId);
            if (bloodSample != null)
            {
                var warehouseOut = ServiceManagerFactory.CreateWarehouseService(UserGuid).GetWarehouseOut(id);
                // The count is looked up again from the sampling service by the bill id instead of
                // being decremented, and a null list is stored as zero.
                var bloodSampleList = ServiceManagerFactory.CreateSamplingService(UserGuid).GetSampleByid(id);
                warehouseOut.PlasmaCount = bloodSampleList == null ? 0 : bloodSampleList.Count;
                ServiceManagerFactory.CreateWarehouseService(UserGuid).UpdateWarehouseOut(warehouseOut);
                TempData["ErrorMsg"] = "血样编号：【" + bloodSample.SampleNum + "】移除成功";
                TempData["CreateSuccess"] = true;
            }
            else
            {
                TempData["ErrorMsg"] = "移除失败，请尝试重新提交";
                TempData["CreateSuccess"] = false;
            }

            // Returns to the bill's Edit page, which reads the TempData message.
            return RedirectToAction("Edit", new { id = id });
        }

        /// <summary>
        /// 添加血样
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public ActionResult AddBox(QueryWarehouseBillModel model)
        {
            int total = 0;
            model.Limit = 50;
            model.TimeTitle = "血样采集日期";
            // Same paged sample query as Create, but with no bill number prepared.
            ViewBag.Samples = GetAllSampleInWarehous(model.From, model.To, model.SampleType, model.PlasmaType, model.Offset, model.Limit, out total);
            model.Total = total;
            ViewBag.QueryModel = model;
            return View();
        }

        /// <summary>
        /// 添加血样
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public ActionResult SaveAddBox(WarehouseOutModel model)
        {
            var warehouseOut = ModelTransfer.WarehouseOutTransfer(model);
            // The bill's PlasmaCount is only changed when the sampling service reports that the
            // samples were added.
            var addResult = ServiceManagerFactory.CreateSamplingService(UserGuid).AddSampleToWareHouseOutBillNum(warehouseOut);
            if (addResult)
            {
                // Builds a log text of sample numbers, each followed by a full-width comma, cut
                // short once the list grows past BatchBounceBoxMaxNum.
                string boxNos = null;
                int count = 0;
                foreach (var item in warehouseOut.BloodSamples)
                {
                    boxNos += item.SampleNum + "，";
                    count++;
                    // With a maximum of 3, four numbers are appended, then "等共计4盒" is added and
                    // the loop stops, so the logged count is the number of items listed rather
                    // than the full total.
                    if (count > BatchBounceBoxMaxNum)
                    {
                        boxNos += "等共计" + count + "盒";
                        break;
                    }
                }
                var warehouseOutBillNum = ServiceManagerFactory.CreateWarehouseService(UserGuid).GetWarehouseOut(model.AddBoxToWarehouseOutId);
                // Unlike RemoveBox, which recounts, this adds the number of posted samples to the
                // stored count.
                warehouseOutBillNum.PlasmaCount += model.BloodSamples.Count;
                ServiceManagerFactory.CreateWarehouseService(UserGuid).UpdateWarehouseOut(warehouseOutBillNum);
                LogHelper.Info(UserGuid, "添加盒子》，盒子编号为：" + boxNos, "添加盒子，出库单编号为" + warehouseOutBillNum.BillNum);

            }
            // The JSON reply carries the add result even when nothing was updated or logged.
            return Json(new { success = addResult, msg = addResult ? "添加成功" : "添加失败" });
        }

        /// <summary>
        /// 错误返回
        /// </summary>
        /// <returns></returns>
        public ActionResult TemplateAction()
        {
            // Puts the missing-department message in TempData and redirects to Index, where it is
            // shown as the error message.
            TempData["ErrorMsg"] = "该账号未分配部门，不能进行出库操作";
            return RedirectToAction("Index");
        }
    }
}
