/*
 * Runs the outbound-shipment pages for stored boxes: listing bills, building a new bill from
 * in-storage boxes, previewing and generating bill numbers, auditing, and adding or removing boxes
 * on an existing bill. Data is reached through service factories keyed by the current UserGuid,
 * except the create form's box list, which queries the database context directly. Revisit and
 * ordinary output bills share these actions and are told apart by an IsRevisit flag of "1" or "0",
 * carried through the query string, ViewBag and model. SaveAudit, RemoveBox and TemplateAction
 * report their outcome through the TempData keys ErrorMsg and CreateSuccess, which Index, Edit and
 * Audit read back after the redirect, while Create and SaveAddBox answer with JSON.
 */
using CALNELIA.DTO;
using CALNELIA.DTO.Plasma.PlasmaStorage;
using CALNELIA.DTO.Plasma.Warehouse;
using CALNELIA.Service;
using CALNELIA.Service.Plasma;
using CALNELIA.Utility;
using CALNELIA.Utility.Enum;
using CALNELIA.Web.Areas.PlasmaStorageMgmt.Models;
using CALNELIA.Web.Areas.WarehouseMgmt.Models;
using CALNELIA.Web.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using static CALNELIA.Service.ServiceManagerFactory;

namespace CALNELIA.Web.Areas.WarehouseMgmt.Controllers
{
    public class WarehouseOutController : WarehouseMgmtBaseController
    {
        /// <summary>
        /// Permission key this controller exposes through the base class's ViewPower property.
        /// </summary>
        public override string ViewPower { get { return "WarehouseOut"; } }

        public ActionResult Index(QueryWarehouseBillModel model)
        {
            try
            {
                // The SettingDTO passed with the key describes the same setting with Value
                // "false". The boolean read here is only handed to the view.
                var BloodSampleInPackag = CreateSettingService(UserGuid).GetBoolValue(SettingKeyEnum.BloodSampleInPackaging,
                    new SettingDTO
                    {
                        Description = SettingKeyEnum.BloodSampleInPackaging.ToDescription(),
                        Key = SettingKeyEnum.BloodSampleInPackaging.ToString(),
                        Value = "false",
                        Type = SettingTypeEnum.Bool,
                        Title = SettingKeyEnum.BloodSampleInPackaging.ToDescription()
                    });
                ViewBag.BloodSampleInPackag = BloodSampleInPackag;
                int count;
                IList<WarehouseOutDTO> dtos = null;
                model.ShowSupplyNum = true;
                // A non-empty IsRevisit query value replaces the default "0". The model's own
                // IsRevisit is checked as well, so either source switches the page to revisit
                // mode.
                ViewBag.IsRevisit = string.IsNullOrEmpty(Request["IsRevisit"]) ? "0" : Request["IsRevisit"];
                if (ViewBag.IsRevisit == "1" || model.IsRevisit == "1")
                {
                    // Revisit mode hides the supply-number column and fetches bills of type
                    // Revisit, while the else branch fetches Output bills with the column shown.
                    ViewBag.IsRevisit = "1";
                    model.IsRevisit = "1";
                    model.ShowSupplyNum = false;
                    dtos = CreateWarehouseService(UserGuid).GetAllWarehouseOutBills(model.From, model.To, model.Offset, model.Limit, out count, model.SupplySn, model.BoxNo, model.BillNum, WarehouseOutTypeEnum.Revisit);

                }
                else
                {
                    ViewBag.IsRevisit = "0";
                    model.IsRevisit = "0";
                    dtos = CreateWarehouseService(UserGuid).GetAllWarehouseOutBills(model.From, model.To, model.Offset, model.Limit, out count, model.SupplySn, model.BoxNo, model.BillNum, WarehouseOutTypeEnum.Output);
                }
                // The service fills count through the out parameter, and it becomes the pager
                // total.
                model.Total = count;
                IList<WarehouseOutModel> models = new List<WarehouseOutModel>();

                foreach (var dto in dtos)
                {
                    // Each DTO is converted for display one by one, keeping the service's order.
                    var plasmaApply = ModelTransfer.WarehouseOutTransfer(dto, false);
                    models.Add(plasmaApply);
                }
                ViewBag.Results = models;
                ViewBag.QueryModel = model;
                ViewBag.ErrorMsg = TempData["ErrorMsg"];
                // CreateSuccess falls back to false when no earlier action left a flag in
                // TempData.
                ViewBag.CreateSuccess = TempData["CreateSuccess"] ?? false;
                ViewBag.type = ViewBag.IsRevisit;
                // The query is kept in TempData so the following request can read it back.
                TempData["QueryWarehouseOutBill"] = model;
            }
            catch (CALNELIA.Utility.Exception.NotFoundException ex)
            {
                // The exception's Contains checks decide which filter was not found. The ifs run
                // in sequence, so when several match, the last one's message overwrites the
                // earlier ones.
                if (ex.Contains("package"))
                {
                    model.BoxNo = null;
                    TempData["WarehouseOutError"] = "查询不到此箱";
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

                // Reruns Index with only the date range, so the list still renders without the
                // box, supply or bill-number filter that failed.
                return Index(new QueryWarehouseBillModel
                {
                    From = model.From,
                    To = model.To,
                });

            }

            return View();
        }

        /// <summary>
        /// Uses the service-based package list, optionally limited to one plasma type. GET must be
        /// allowed explicitly because MVC's JsonResult otherwise refuses GET requests.
        /// </summary>
        public JsonResult Packages(int? plasmaType)
        {
            var list = GetAllPackageInWarehous(plasmaType);
            return Json(list, JsonRequestBehavior.AllowGet);
        }

        public ActionResult Create()
        {
            var BloodSampleInPackag = CreateSettingService(UserGuid).GetBoolValue(SettingKeyEnum.BloodSampleInPackaging,
                    new SettingDTO
                    {
                        Description = SettingKeyEnum.BloodSampleInPackaging.ToDescription(),
                        Key = SettingKeyEnum.BloodSampleInPackaging.ToString(),
                        Value = "false",
                        Type = SettingTypeEnum.Bool,
                        Title = SettingKeyEnum.BloodSampleInPackaging.ToDescription()
                    });
            // Both flags default to "0" when the query string does not carry them.
            ViewBag.type = string.IsNullOrEmpty(Request["type"]) ? "0" : Request["type"];
            ViewBag.IsRevisit = string.IsNullOrEmpty(Request["IsRevisit"]) ? "0" : Request["IsRevisit"];
            ViewBag.BloodSampleInPackag = BloodSampleInPackag;
            // Unlike Packages, the create form lists boxes through the direct database query, with
            // no plasma type filter.
            ViewBag.Packages = GetAllPackageInWarehous_New(null);
            return View();
        }
        /// <summary>
        /// Appends one line to a per-day file under the LogFile folder of NLog's LogDirectory
        /// global value, creating the folder when it is missing. The file name is the current date
        /// as yyyyMMdd plus .txt, and each line starts with a yyyyMMdd_HHmmss stamp. Any exception
        /// is swallowed, so a logging failure does not stop the caller.
        /// </summary>
        public static void WriteLog(string Content)
        {
            try
            {
                string LogPath = Path.Combine(NLog.GlobalDiagnosticsContext.Get("LogDirectory"), "LogFile");
                if (!Directory.Exists(LogPath))
                {
                    Directory.CreateDirectory(LogPath);
                }
                //文件路径为站点日志目录下的 LogFile/20160328.txt
                System.IO.File.AppendAllText(LogPath + "/" + System.DateTime.Now.ToString("yyyyMMdd") + ".txt",
                DateTime.Now.ToString("yyyyMMdd_HHmmss") + "   " + Content + Environment.NewLine);
            }
            catch
            {
            }
        }
        /// <summary>
        /// Lists boxes that are in storage and not yet attached to a warehouse-out bill, optionally
        /// for one plasma type, together with per-box plasma and blood sample counts. The query is
        /// composed on IQueryable and runs once, at ToList, between two timing log lines.
        /// </summary>
        public List<PackageModel> GetAllPackageInWarehous_New(int? plasmaType)
        {


            WriteLog("data_begin" + DateTime.Now.ToString("HH:mm:ss fff"));
            CALNELIA.Database.PowerContext dbContext = new Database.PowerContext();
            // Where(d => true) only gives an IQueryable variable that the later filters can be
            // reassigned onto.
            var package = dbContext.Packages.Where(d => true);


            // The type filter is optional. The in-storage filter and the WarehouseOutId == null
            // filter, which excludes boxes already on a bill, are always applied.
            if (plasmaType != null)
            {
                
                 package = package.Where(d => d.PlasmaType == plasmaType);
            }
            package = package.Where(d => (int)d.BloodLocation == (int)PackageLocationEnum.InStorage && d.WarehouseOutId == null);

            // The Plasmas and BloodSamples counts are part of the projection, so they come back
            // with each row. Rows are sorted by BoxNo, descending.
            var list = package.Select(p => new PackageModel
            {
                Id = p.Id,
                BoxNo = p.BoxNo,
                PlasmaType = p.PlasmaType,
                ItemNum = p.ItemNum,
                CountWeight = p.CountWeight,
                Created = p.Created,
                DateCollected = p.DateCollected,
                FirstPackOperator = p.FirstPackOperator,
                BloodLocation = p.BloodLocation,
                BloodStatus = p.BloodStatus,
                PackAddressCode = p.PackAddressCode,
                Type = p.Type,
                PlasmaCount = p.Plasmas.Count,
                BloodSampleCount = p.BloodSamples.Count
            }).OrderByDescending(p => p.BoxNo).ToList();
            WriteLog("data_end" + DateTime.Now.ToString("HH:mm:ss fff"));
            return list;


        }

        /// <summary>
        /// Creates a bill from the posted boxes and answers with JSON Success and Msg. The steps
        /// run in this order: refuse users without a department, stamp the dates and status, count
        /// the contents, refuse an empty box list, take the sample type from the first box, build
        /// the bill number, save, then write an operation log.
        /// </summary>
        [HttpPost]
        public ActionResult Create(WarehouseOutModel model)
        {
            if (string.IsNullOrEmpty(User.User.DeptCode))
            {
                return Json(new { Success = false, Msg = "该账号未分配部门，不能进行出库操作" });
            }
            var settingService = CreateSettingService(UserGuid);
            var DateUpdateCheck = settingService.GetBoolValue(SettingKeyEnum.OutDateUpdateCheck);
            model.Created = DateTime.Now;
            model.Updated = DateTime.Now;
            model.TabDate = DateTime.Now;

            // With OutDateUpdateCheck on, new bills start in WaitAudit and go through the Audit
            // step. Otherwise they are Normal at once.
            model.Status = DateUpdateCheck ? WarehouseBillStatusEnum.WaitAudit : WarehouseBillStatusEnum.Normal;
            model.BranchCode = User.User.DeptCode;
            var packageIds = model.Packages.Select(e => e.Id).ToList();
            
            // Only one count is filled. Output bills count the plasma units in the chosen boxes,
            // and any other type counts blood samples.
            if (model.Type == WarehouseOutTypeEnum.Output)
            {
                model.PlasmaCount = CreatePlasmaService(UserGuid).GetPlasmaCountByPackageIds(packageIds);
            }
            else
            {
                model.BloodSampleCount = CreateSamplingService(UserGuid).GetBloodSampleCountByPackageIds(packageIds);
            }

            // An empty selection returns a failure message before anything is saved.
            if (model.Packages.Count == 0)
            {
                return Json(new { Success = false, Msg = "没有选中箱子" });
            }

            var item = ModelTransfer.WarehouseOutTransfer(model);

            var package = model.Packages.FirstOrDefault();
            string sampleType = string.Empty;
            // The sample type comes from the first box only. BloodSampleInPackaging selects which
            // short-name enum that box's PlasmaType is cast to, and the enum member's name becomes
            // the text.
            if (package != null)
            {
                var bloodSampleInPackag = settingService.GetBoolValue(SettingKeyEnum.BloodSampleInPackaging);
                if (bloodSampleInPackag)
                {
                    sampleType = ((WGPlasmaTypeShortNameEnum)package.PlasmaType).ToString();
                }
                else
                {
                    sampleType = ((PlasmaTypeShortNameEnum)package.PlasmaType).ToString();
                }
            }

            var billTypeCheck = settingService.GetBoolValue(SettingKeyEnum.WarehouseOutBillTypeCheck);

            string numPrefix;
            string billNum;
            // With WarehouseOutBillTypeCheck on, the number is built from a department prefix, the
            // year, two-digit month and day, a sequence from the setting service and a type
            // suffix. Year.ToString("00") still yields all four digits. Example: a department
            // other than the two listed codes, sample type KM, month 3 and day 5 gives GSX, then
            // the year, then 0305-<sequence>-R1.
            if (billTypeCheck)
            {
                string deptPrefix;
                if (User.User.DeptCode.Equals("44022"))
                {
                    deptPrefix = "GLJ";
                }
                else if (User.User.DeptCode.Equals("44025"))
                {
                    deptPrefix = "GDY";
                }
                else
                {
                    deptPrefix = "GSX";
                }
                numPrefix = deptPrefix + model.outDate.Year.ToString("00");
                // Only KM, YM and PM have their own suffixes. Every other sample type ends in N0.
                var suffix = sampleType.Equals("KM") ? "R1" : sampleType.Equals("YM") ? "B1"
                                               : sampleType.Equals("PM") ? "T1" : "N0";
                billNum = numPrefix + model.outDate.Month.ToString("00") + model.outDate.Day.ToString("00")
                          + "-" + settingService.GetWarehouseOutBillNum(numPrefix) + "-" + suffix;
            }
            else
            {
                // Revisit bills keep the number posted with the model instead of drawing a new
                // one.
                if (model.Type == WarehouseOutTypeEnum.Revisit)
                {
                    billNum = model.BillNum;
                }
                else
                {
                    // The two-digit year comes from the form's WarehouseOutYear when
                    // WarehouseOutBillNumWithBranchCode is on, and from the current year
                    // otherwise. Substring(2, 2) turns 2024 into 24 and needs at least four
                    // characters. Example: department code D, sample type KM and year 2024 give
                    // the prefix DKM24, and the bill number is that prefix followed by the
                    // sequence value.
                    numPrefix = settingService.GetBoolValue(SettingKeyEnum.WarehouseOutBillNumWithBranchCode) ?
                                                         User.User.DeptCode + sampleType + model.WarehouseOutYear.Substring(2, 2)
                                                         : User.User.DeptCode + sampleType + DateTime.Now.Year.ToString().Substring(2, 2);

                    billNum = numPrefix + settingService.GetWarehouseOutBillNum(numPrefix);
                }


            }


           
            item.BillNum = billNum;
            var res = CreateWarehouseService(UserGuid).CreateWarehouseOutBill(item, false);
            if (res)
            {
                // On success, the bill is reloaded by its number so the log lists the boxes
                // actually stored on it, joined with commas.
                var i = CreateWarehouseService(UserGuid).GetWarehouseOutByBillNum(billNum, true, false);
                var boxs = i.Packages.Select(x => x.BoxNo).Join(',');
                ISysOptionLogService service = CreateSysOptionLogService(UserGuid);
                var dto = service.GetLogOptionDto(SysOptionLogTypeEnum.PlasmaStorage, false);
                dto.LogContent = string.Format("账号{0}在{1}新建了成品出库，出库信息【入库单号：{2}，入库类型：{3}，箱子总数：{4}（{5}）】", User.UserName, DateTime.Now.ToString(), i.BillNum, model.Type.ToDescription(), i.Packages.Count(), boxs);
                service.CreateSysOptionLog(dto);
            }
            return Json(new { Success = res, Msg = res ? "出库成功" : "出库失败" });
        }

        /// <summary>
        /// Service-based in-storage box list, converted through ModelTransfer.PackageTransfer and
        /// sorted by BoxNo descending. Packages and AddBox use it.
        /// </summary>
        protected List<PackageModel> GetAllPackageInWarehous(int? plasmaType)
        {
            var packageDtos = CreateWarehouseService(UserGuid).GetAllPackageInWarehouse(plasmaType);
            var models = new List<PackageModel>();
            foreach (var dto in packageDtos)
            {
                models.Add(ModelTransfer.PackageTransfer(dto, null, false, true));
            }
            models = models.OrderByDescending(p => p.BoxNo).ToList();
            return models;
        }

        /// <summary>
        /// Read-only view of one bill. IsRevisit defaults to "0" as in the other pages.
        /// </summary>
        public ActionResult Bill(Guid id)
        {
            var BloodSampleInPackag = CreateSettingService(UserGuid).GetBoolValue(SettingKeyEnum.BloodSampleInPackaging,
                 new SettingDTO
                 {
                     Description = SettingKeyEnum.BloodSampleInPackaging.ToDescription(),
                     Key = SettingKeyEnum.BloodSampleInPackaging.ToString(),
                     Value = "false",
                     Type = SettingTypeEnum.Bool,
                     Title = SettingKeyEnum.BloodSampleInPackaging.ToDescription()
                 });
            ViewBag.BloodSampleInPackag = BloodSampleInPackag;
            var warehouseOutDTO = CreateWarehouseService(UserGuid).GetWarehouseOut(id);
            var model = ModelTransfer.WarehouseOutTransfer(warehouseOutDTO, false);
            ViewBag.IsRevisit = string.IsNullOrEmpty(Request["IsRevisit"]) ? "0" : Request["IsRevisit"];
            return View(model);
        }

        /// <summary>
        /// Returns a preview of the next bill number as JSON and saves nothing. Revisit bills get
        /// the current time as twelve digits: year, month, day, hour and minute.
        /// </summary>
        public ActionResult BillNum(PlasmaTypeShortNameEnum plasmaType, DateTime outDate, string warehouseOutYear, string IsRevisit)
        {
            var settingService = CreateSettingService(UserGuid);
            var preBillTypeCheck = settingService.GetBoolValue(SettingKeyEnum.WarehouseOutBillTypeCheck);
            string numPrefix;
            string billNum;
            if (IsRevisit == "1")
            {
                string time = System.DateTime.Now.ToString("yyyyMMddHHmm");
                billNum = time;
            }
            else
            {
                // plasmaType already is a PlasmaTypeShortNameEnum, so its own name is used unless
                // BloodSampleInPackaging asks for the WG enum name of the same value.
                var sampleType = string.Empty;
                var bloodSampleInPackag = settingService.GetBoolValue(SettingKeyEnum.BloodSampleInPackaging);
                if (bloodSampleInPackag)
                {
                    sampleType = ((WGPlasmaTypeShortNameEnum)plasmaType).ToString();
                }
                else
                {
                    sampleType = plasmaType.ToString();
                }


                if (preBillTypeCheck)
                {
                    string deptPrefix;
                    if (User.User.DeptCode.Equals("44022"))
                    {
                        deptPrefix = "GLJ";
                    }
                    else if (User.User.DeptCode.Equals("44025"))
                    {
                        deptPrefix = "GDY";
                    }
                    else
                    {
                        deptPrefix = "GSX";
                    }
                    // Here the year is the plain four-digit year, and the interpolation inserts
                    // month and day without padding, so month 3 and day 5 yield 35. The sequence
                    // comes from GetWarehouseOutBillNumPreview on a setting service created with
                    // Guid.Empty.
                    numPrefix = deptPrefix + outDate.Year.ToString();
                    var suffix = sampleType.Equals("KM") ? "R1" : sampleType.Equals("YM") ? "B1"
                                                   : sampleType.Equals("PM") ? "T1" : "N0";
                    billNum = $"{numPrefix}{outDate.Month}{outDate.Day}-{CreateSettingService(Guid.Empty).GetWarehouseOutBillNumPreview(numPrefix)}-{suffix}";
                }
                else
                {
                    // Uses the same prefix rule as Create. warehouseOutYear needs at least four
                    // characters when the branch-code setting is on.
                    numPrefix = CreateSettingService(Guid.Empty).GetBoolValue(SettingKeyEnum.WarehouseOutBillNumWithBranchCode) ?
                     User.User.DeptCode + sampleType + warehouseOutYear.Substring(2, 2) : User.User.DeptCode + sampleType + DateTime.Now.Year.ToString().Substring(2, 2);
                    billNum = numPrefix + CreateSettingService(Guid.Empty).GetWarehouseOutBillNumPreview(numPrefix);
                }
            }


            return Json(billNum, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Loads the bill for editing with its boxes in ViewBag.Packages. Messages left by
        /// RemoveBox arrive through TempData.
        /// </summary>
        public ActionResult Edit(Guid id)
        {
            var warehouseOutDTO = CreateWarehouseService(UserGuid).GetWarehouseOut(id);
            var model = ModelTransfer.WarehouseOutTransfer(warehouseOutDTO, false);
            var packageModels = model.Packages.ToList();
            ViewBag.ErrorMsg = TempData["ErrorMsg"];
            ViewBag.CreateSuccess = TempData["CreateSuccess"] ?? false;
            ViewBag.Packages = packageModels;
            ViewBag.IsRevisit = string.IsNullOrEmpty(Request["IsRevisit"]) ? "0" : Request["IsRevisit"];
            return View(model);
        }

        /// <summary>
        /// Same loading as Edit, but IsRevisit is also copied onto the model so the audit form
        /// posts it back to SaveAudit.
        /// </summary>
        public ActionResult Audit(Guid id)
        {
            var warehouseOutDTO = CreateWarehouseService(UserGuid).GetWarehouseOut(id);
            var model = ModelTransfer.WarehouseOutTransfer(warehouseOutDTO, false);
            var packageModels = model.Packages.ToList();
            ViewBag.ErrorMsg = TempData["ErrorMsg"];
            ViewBag.CreateSuccess = TempData["CreateSuccess"] ?? false;
            ViewBag.Packages = packageModels;
            ViewBag.IsRevisit = string.IsNullOrEmpty(Request["IsRevisit"]) ? "0" : Request["IsRevisit"];
            model.IsRevisit = ViewBag.IsRevisit;
            return View(model);
        }

        /// <summary>
        /// A null result from the audit service counts as failure. Either way the message goes to
        /// TempData, and the user returns to Index in the same revisit mode, where ErrorMsg and
        /// CreateSuccess are shown.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult SaveAudit(Guid id, string IsRevisit, string conclusion)
        {
            ViewBag.IsRevisit = IsRevisit;
            var result = CreateWarehouseService(UserGuid).AuditWareHouseOutBillNumById(id, false, conclusion);
            if (result != null)
            {
                TempData["ErrorMsg"] = "出库单号：【" + result.BillNum + "】审核成功";
                TempData["CreateSuccess"] = true;
            }
            else
            {
                TempData["ErrorMsg"] = "审核失败，请尝试重新提交";
                TempData["CreateSuccess"] = false;
            }
            return RedirectToAction("Index", new { IsRevisit = @IsRevisit });
        }

        /// <summary>
        /// After the box is detached, both counts are recomputed from the bill's remaining packages
        /// rather than decremented, then saved. A null package DTO means nothing was removed, and
        /// the bill is left untouched.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult RemoveBox(Guid packageId, Guid id)
        {
            var packageDto = CreateWarehouseService(UserGuid).RemoveBoxByPackageId(packageId);
            if (packageDto != null)
            {
                var wareHouseOutDto = CreateWarehouseService(UserGuid).GetWarehouseOut(id);

                var List = wareHouseOutDto.Packages.Select(e => e.Id).ToList();
                wareHouseOutDto.PlasmaCount = CreatePlasmaService(UserGuid).GetPlasmaCountByPackageIds(List);
                wareHouseOutDto.BloodSampleCount = CreateSamplingService(UserGuid).GetBloodSampleCountByPackageIds(List);
                CreateWarehouseService(UserGuid).UpdateWarehouseOut(wareHouseOutDto);
                TempData["ErrorMsg"] = "箱子编号：【" + packageDto.BoxNo + "】移除成功";
                TempData["CreateSuccess"] = true;
            }
            else
            {
                TempData["ErrorMsg"] = "移除失败，请尝试重新提交";
                TempData["CreateSuccess"] = false;
            }
            // IsRevisit is read from the request again so the redirect to Edit keeps the mode.
            ViewBag.IsRevisit = string.IsNullOrEmpty(Request["IsRevisit"]) ? "0" : Request["IsRevisit"];
            return RedirectToAction("Edit", new { id = id, IsRevisit = ViewBag.IsRevisit });
        }

        /// <summary>
        /// Offers in-storage boxes whose Type matches the bill kind: Revisit when IsRevisit is "1",
        /// and Output for anything else, including null.
        /// </summary>
        public ActionResult AddBox(int? plasmaType, Guid? id, string billNum, string IsRevisit = null)
        {

            var packageModels = GetAllPackageInWarehous(plasmaType);
            if (IsRevisit == "1")
            {
                packageModels = packageModels.Where(e => e.Type == WarehouseOutTypeEnum.Revisit).ToList();
            }
            else
            {
                packageModels = packageModels.Where(e => e.Type == WarehouseOutTypeEnum.Output).ToList();
            }
            ViewBag.Packages = packageModels;
            ViewBag.WareHouseOutId = id;
            ViewBag.BillNum = billNum;
            ViewBag.IsRevisit = IsRevisit;
            ViewBag.plasmaType = plasmaType;
            return View();
        }

        /// <summary>
        /// Attaches the posted boxes through the packaging service, then adds the counts of just
        /// those boxes to the bill's existing totals. Unlike RemoveBox this update is incremental,
        /// so it relies on the stored totals already being correct.
        /// </summary>
        public ActionResult SaveAddBox(WarehouseOutModel model)
        {
            var item = ModelTransfer.WarehouseOutTransfer(model);


            var res = CreatePackagingService(UserGuid).AddBoxToWareHouseOutBillNum(item);
            if (res)
            {
                var packageIds = model.Packages.Select(e => e.Id).ToList();

                // AddBoxToWarehouseOutId names the bill being extended, and packageIds holds only
                // the newly added boxes.
                var warehouseOutDto = CreateWarehouseService(UserGuid).GetWarehouseOut(model.AddBoxToWarehouseOutId);
                warehouseOutDto.PlasmaCount += CreatePlasmaService(UserGuid).GetPlasmaCountByPackageIds(packageIds);
                warehouseOutDto.BloodSampleCount += CreateSamplingService(UserGuid).GetBloodSampleCountByPackageIds(packageIds);
                CreateWarehouseService(UserGuid).UpdateWarehouseOut(warehouseOutDto);
            }
            return Json(new { Success = res, Msg = res ? "添加成功" : "添加失败" });
        }

        /// <summary>
        /// Stores the no-department message and redirects to Index, which shows it from TempData.
        /// </summary>
        public ActionResult TemplateAction()
        {
            TempData["ErrorMsg"] = "该账号未分配部门，不能进行出库操作";
            return RedirectToAction("Index");
        }

    }

}
