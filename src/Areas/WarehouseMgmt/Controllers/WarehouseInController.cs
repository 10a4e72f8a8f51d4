/*
 * Serves the warehouse-in (stock receipt) pages. It lists bills, offers packages not yet in the
 * warehouse, creates a bill from the chosen packages and shows one bill. A request flag IsRevisit
 * of "1" switches every screen to the ResBloodOut type, and any other value falls back to Common.
 * Creating a bill stamps its status, times, branch and generated bill number before saving. After
 * a successful save it reloads the bill by that number and writes an operation log listing the
 * stored box numbers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using CALNELIA.Service;
using CALNELIA.Utility.Exception;
using CALNELIA.Service.Plasma;
using CALNELIA.DTO.Plasma.SysOptionLog;
using CALNELIA.Utility.Enum;
using CALNELIA.Utility;
using CALNELIA.Web.Areas.PlasmaStorageMgmt.Models;
using CALNELIA.Web.Areas.WarehouseMgmt.Models;
using CALNELIA.Web.Models;
using CALNELIA.DTO;

namespace CALNELIA.Web.Areas.WarehouseMgmt.Controllers
{
    public class WarehouseInController : WarehouseMgmtBaseController
    {
        public override string ViewPower
        {
            get { return "WarehouseIn"; }
        }

        public ActionResult Index(QueryWarehouseBillModel model)
        {
            int total;
            try
            {
                // A missing query-string flag counts as "0", so only the exact value "1" here or
                // on the bound model selects the ResBloodOut branch below.
                ViewBag.IsRevisit = String.IsNullOrEmpty(Request["IsRevisit"]) ? "0" : Request["IsRevisit"];
                IList<CALNELIA.DTO.Plasma.Warehouse.WarehouseInDTO> warehouseInDTOs = null;
                IList<WarehouseInModel> warehouseInModels = new List<WarehouseInModel>();

                model.ShowSupplyNum = true;

                if (ViewBag.IsRevisit == "1" || model.IsRevisit == "1")
                {
                    ViewBag.IsRevisit = "1";
                    model.IsRevisit = "1";
                    // ResBloodOut listings hide the supply-number column, and Common listings keep
                    // the true set above.
                    model.ShowSupplyNum = false;
                    warehouseInDTOs = ServiceManagerFactory.CreateWarehouseService(UserGuid).GetAllWarehouseInBills(model.From, model.To,
                   model.Offset, model.Limit, out total, model.SupplySn, model.BoxNo, model.BillNum, WarehouseOutTypeEnum.ResBloodOut);
                }
                else
                {
                    ViewBag.IsRevisit = "0";
                    model.IsRevisit = "0";
                    warehouseInDTOs = ServiceManagerFactory.CreateWarehouseService(UserGuid).GetAllWarehouseInBills(model.From, model.To,
                         model.Offset, model.Limit, out total, model.SupplySn, model.BoxNo, model.BillNum, WarehouseOutTypeEnum.Common);
                }

                // The service fills total through the out parameter with the full match count,
                // while the returned list is only the page given by Offset and Limit.
                model.Total = total;

                foreach (CALNELIA.DTO.Plasma.Warehouse.WarehouseInDTO dto in warehouseInDTOs)
                {
                    warehouseInModels.Add(ModelTransfer.WarehouseInTransfer(dto));
                }
                ViewBag.Results = warehouseInModels;
                ViewBag.QueryModel = model;
                // Picks up a message left by TemplateAction before its redirect back here.
                ViewBag.ErrorMsg = TempData["ErrorMsg"];

                // Keeps the effective query, with IsRevisit normalised, for the next request to
                // read.
                TempData["QueryWarehouseInBill"] = model;
            }
            catch (NotFoundException e)
            {
                // Each matching filter keyword stores its own message, so when several match, the
                // last one checked (BillNum) wins.
                if (e.Contains("package"))
                {
                    model.BoxNo = null;
                    TempData["WarehouseInError"] = "查询不到此箱";
                }
                if (e.Contains("plasma"))
                {
                    model.SupplySn = null;
                    TempData["WarehouseInError"] = "查询不到此供浆流水号";
                }
                if (e.Contains("BillNum"))
                {
                    model.BillNum = null;
                    TempData["WarehouseInError"] = "查询不到此入库单号";
                }
                // Runs the listing again with only the date range kept, dropping every filter and
                // the paging values.
                return Index(new QueryWarehouseBillModel { From = model.From, To = model.To });
            }

            return View();
        }

        public ActionResult Packages(int? plasmaType)
        {
            // A null plasmaType is passed through unchanged to GetPackages; GET is allowed so the
            // page can fetch it with a plain request.
            return Json(GetPackages(plasmaType), JsonRequestBehavior.AllowGet);
        }


        public ActionResult Create()
        {
            ViewBag.IsRevisit = String.IsNullOrEmpty(Request["IsRevisit"]) ? "0" : Request["IsRevisit"];
            // Loads every package not yet in the warehouse, then keeps only those whose Type
            // matches the revisit flag.
            List<PackageModel> allPackages = GetPackages(null);

            if (ViewBag.IsRevisit == "1")
            {
                ViewBag.IsRevisit = "1";
                allPackages = allPackages.Where(e => e.Type == WarehouseOutTypeEnum.ResBloodOut).ToList();
            }
            else
            {
                ViewBag.IsRevisit = "0";
                allPackages = allPackages.Where(e => e.Type == WarehouseOutTypeEnum.Common).ToList();
            }

         

            ViewBag.Packages = allPackages;

            // If the setting is absent, the service is given a default Bool entry with value
            // "false"; the result only drives the view. Bill and the POST action read it the same
            // way.
            bool bloodSampleInPackag = ServiceManagerFactory.CreateSettingService(UserGuid).GetBoolValue(SettingKeyEnum.CloseWarehouseInPackage, 
            new SettingDTO
            {
                Description = SettingKeyEnum.CloseWarehouseInPackage.ToDescription(),
                Key = SettingKeyEnum.CloseWarehouseInPackage.ToString(),
                Value = "false",
                Type = SettingTypeEnum.Bool,
                Title = SettingKeyEnum.CloseWarehouseInPackage.ToDescription()
            });
            ViewBag.BloodSampleInPackag = bloodSampleInPackag;

            return View();
        }

        [HttpPost]
        public ActionResult Create(WarehouseInModel model)
        {
            bool bloodSampleInPackag = ServiceManagerFactory.CreateSettingService(UserGuid).GetBoolValue(SettingKeyEnum.CloseWarehouseInPackage, 
            new SettingDTO
            {
                Description = SettingKeyEnum.CloseWarehouseInPackage.ToDescription(),
                Key = SettingKeyEnum.CloseWarehouseInPackage.ToString(),
                Value = "false",
                Type = SettingTypeEnum.Bool,
                Title = SettingKeyEnum.CloseWarehouseInPackage.ToDescription()
            });
            ViewBag.BloodSampleInPackag = bloodSampleInPackag;

            // Refuses before any data is set or saved when the user has no department, since that
            // code becomes the bill's BranchCode.
            if (string.IsNullOrEmpty(User.User.DeptCode))
            {
                return Json(new { IsSuccess = false, Msg = "该账号未分配部门，不能进行入库操作" });
            }

            // New bills always start as NotApprove, with Created and Updated taken from the same
            // clock reading pattern.
            model.Status = WarehouseBillStatusEnum.NotApprove;
            model.Updated = DateTime.Now;
            model.Created = DateTime.Now;
            model.BranchCode = User.User.DeptCode;

            if (model.Type == WarehouseOutTypeEnum.ResBloodOut)
            {
                // ResBloodOut bills use a 12-digit minute stamp such as 202401011530. Two bills
                // created in the same minute get the same number.
                model.BillNum = DateTime.Now.ToString("yyyyMMddHHmm");
            }
            else
            {
                // Common bills are "RKD-", a six-digit yyMMdd date, and a suffix from the settings
                // service, for example RKD-240101 followed by that suffix.
                model.BillNum = "RKD-" + DateTime.Now.ToString("yyMMdd") + ServiceManagerFactory.CreateSettingService(new System.Guid()).GetWarehouseInBillNum();
            }
            // The bill number is generated before this check, so an empty selection still calls
            // the settings service on the Common path.
            if (model.Packages.Count == 0)
            {
                return Json(new { IsSuccess = false, Msg = "没有选中箱子" });
            }
            var dto = ModelTransfer.WarehouseInTransfer(model);
            bool result = ServiceManagerFactory.CreateWarehouseService(UserGuid).CreateWarehouseInBill(dto);

            if (result)
            {
                // Reloads by BillNum so the log reflects the packages actually stored. This relies
                // on the number generated above being found.
                var dto2 = ServiceManagerFactory.CreateWarehouseService(UserGuid).GetWarehouseInByBillNum(model.BillNum, true);
                // Box numbers are comma-joined, so three boxes A1, A2 and A3 give "A1,A2,A3"
                // inside the count's brackets.
                var text = dto2.Packages.Select(x => x.BoxNo).Join(',');
                ISysOptionLogService iSysOptionLogService = ServiceManagerFactory.CreateSysOptionLogService(UserGuid);
                SysOptionLogDto sysOptionLogDto = iSysOptionLogService.GetLogOptionDto(SysOptionLogTypeEnum.WarehouseIn);
                sysOptionLogDto.LogContent = "账号" + User.UserName + "在" + DateTime.Now.ToString() + "新建了成品入库，入库信息"
                   + "【"
                   + "入库单号：" + dto2.BillNum + "，"
                   + "入库类型：" + model.Type.ToDescription() + "，"
                   + "箱子总数：" + dto2.Packages.Count() + "（" + text + "）"
                   + "】";
                iSysOptionLogService.CreateSysOptionLog(sysOptionLogDto);
            }

            // The JSON reports the service's result. A failed save writes no log.
            return Json(new { IsSuccess = result, Msg = result ? "入库成功" : "入库失败" });
        }


        /// <summary>
        /// Shared by Packages and Create. PlasmaCount is copied from the transferred Plasmas list
        /// so each row's count is filled before it goes to the view or to JSON.
        /// </summary>
        private List<PackageModel> GetPackages(int? plasmaType)
        {
            IList<CALNELIA.DTO.Plasma.PlasmaStorage.PackageDTO> packages = ServiceManagerFactory.CreateWarehouseService(UserGuid).GetAllPackageNoInWarehouse(plasmaType);
            List<PackageModel> packageModels = new List<PackageModel>();
            foreach (CALNELIA.DTO.Plasma.PlasmaStorage.PackageDTO dto in packages)
            {
                PackageModel packageModel = ModelTransfer.PackageTransfer(dto);
                packageModel.PlasmaCount = packageModel.Plasmas.Count;
                packageModels.Add(packageModel);
            }
            return packageModels;
        }

        public ActionResult Bill(Guid id)
        {
            bool bloodSampleInPackag = ServiceManagerFactory.CreateSettingService(UserGuid).GetBoolValue(SettingKeyEnum.CloseWarehouseInPackage, 
            new SettingDTO
            {
                Description = SettingKeyEnum.CloseWarehouseInPackage.ToDescription(),
                Key = SettingKeyEnum.CloseWarehouseInPackage.ToString(),
                Value = "false",
                Type = SettingTypeEnum.Bool,
                Title = SettingKeyEnum.CloseWarehouseInPackage.ToDescription()
            });
            ViewBag.BloodSampleInPackag = bloodSampleInPackag;

            CALNELIA.DTO.Plasma.Warehouse.WarehouseInDTO dto = ServiceManagerFactory.CreateWarehouseService(UserGuid).GetWarehouseIn(id);
            // BoxNo is compared as a string, so "B10" sorts before "B09", and "B9" would come
            // before both.
            dto.Packages = dto.Packages.OrderByDescending(e => e.BoxNo).ToList();
            var input = ModelTransfer.WarehouseInTransfer(dto, true);
            ViewBag.IsRevisit = String.IsNullOrEmpty(Request["IsRevisit"]) ? "0" : Request["IsRevisit"];
            return View(input);
        }

        public ActionResult TemplateAction()
        {
            // Routes the no-department message through TempData so Index can show it after the
            // redirect.
            TempData["ErrorMsg"] = "该账号未分配部门，不能进行入库操作";
            return RedirectToAction("Index");
        }
    }
}
