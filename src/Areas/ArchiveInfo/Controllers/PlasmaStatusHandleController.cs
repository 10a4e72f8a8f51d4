/*
 * Handles manual changes to a donor archive's plasma status: listing them, creating one, auditing
 * it singly or in batches, editing it and viewing it. Create finds the archive by ID number or
 * plasma card and records its current status as BeforeStatus. It blocks the form when the archive
 * is permanently locked or already has a change still marked Available. Save stores the new change
 * as Available, which is how a record waits for audit, and AuditSave and BatchAuditSave then run
 * the service audit on it. Result messages cross each redirect through TempData["ErrorMsg"], which
 * Index, BatchAudit and Create read back.
 */
using CALNELIA.DTO.Plasma.PersonalInfo;
using CALNELIA.Service;
using CALNELIA.Service.Plasma;
using CALNELIA.Service.UserMgm;
using CALNELIA.Utility;
using CALNELIA.Utility.Enum;
using CALNELIA.Utility.Exception;
using CALNELIA.Web.Areas.ArchiveInfo.Models;
using CALNELIA.Web.Areas.Regist.Models;
using CALNELIA.Web.Controllers;
using CALNELIA.Web.Models;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using System.Web.WebPages;

namespace CALNELIA.Web.Areas.ArchiveInfo.Controllers
{
    public class PlasmaStatusHandleController : BaseController
    {
        /// <summary>
        /// The string returned here is this controller's answer to the ViewPower member it
        /// overrides from BaseController.
        /// </summary>
        public override string ViewPower
        {
            get { return "PlasmaStatusHandle"; }
        }

        /// <summary>
        /// Reads any message left by a redirecting action, then shows one page of change records
        /// filtered by date range, criteria and status value.
        /// </summary>
        public ActionResult Index(BaseQueryModel model)
        {
            ViewBag.ErrorMsg = TempData["ErrorMsg"];

            int resultTotalCount;
            IPlasmaStatusHandleService plasmaStatusHandleService = ServiceManagerFactory.CreatePlasmaStatusHandleService(UserGuid);
            // The service returns only the Offset/Limit page but reports the full match count
            // through resultTotalCount, which becomes model.Total for paging.
            List<PlasmaStatusHandleDTO> plasmaStatusHandleList = plasmaStatusHandleService.GetAllPlasmaStatusHandle(model.From, model.To, model.Offset, model.Limit, out resultTotalCount,
                model.Crteria, model.PlasmaStatusValue);
            List<PlasmaStatusHandleModel> plasmaStatusHandleListModel = plasmaStatusHandleList.Select(x => ModelTransfer.PlasmaStatusHandleTransfer(x)).ToList();


            IUserManagementService userManagementService = ServiceManagerFactory.CreateUserManagementService(UserGuid);

            model.Total = resultTotalCount;
            ViewBag.QueryModel = model;
            ViewBag.PlasmaStatusHandleList = plasmaStatusHandleListModel;
            return View(model);
        }

        /// <summary>
        /// IdNum wins over PlasmaCard when both are given; with neither, an empty form is returned
        /// without any lookup or checks.
        /// </summary>
        public ActionResult Create(IdsModel ids)
        {
            List<string> errorMsg = new List<string>();
            // A message from TempData is collected here so it appears alongside the checks below;
            // TempData can still be read again later in the same request.
            if (TempData["ErrorMsg"]!=null)
                 errorMsg.Add(TempData["ErrorMsg"].ToString()) ;

            ViewBag.ErrorMsg = TempData["ErrorMsg"];
            PlasmaStatusHandleModel model = new PlasmaStatusHandleModel();
            model.Archive = new ArchiveModel();
            ArchiveDTO archiveDTO = null;
            var archiveService = ServiceManagerFactory.CreateArchiveService(UserGuid);
            try
            {
                if (!string.IsNullOrEmpty(ids.IdNum))
                {
                    archiveDTO = archiveService.GetArchiveByIdNum(ids.IdNum);
                }
                else if (!string.IsNullOrEmpty(ids.PlasmaCard))
                {
                    archiveDTO = archiveService.GetArchiveByPlasmaCard(ids.PlasmaCard);
                }
                else
                {
                    return View(model);
                }
            }
            catch (ArchiveNotFoundException e)
            {
                ViewBag.ErrorMsg2 = "浆员信息不存在";
                return View(model);
            }
            model.Archive = ModelTransfer.ArchiveTransfer(archiveDTO);
            // Snapshots the archive's status at form time so the saved record keeps the
            // before/after transition.
            model.BeforeStatus = model.Archive.PlasmaStatus;

            if (model.Archive.PlasmaStatus == PlasmaStatusEnum.PermanentLocked)
            {
                ViewBag.Forbidden = true;
            }

            //检验是否存在未处理的变更信息
            var checkhandle = ServiceManagerFactory.CreatePlasmaStatusHandleService(UserGuid).GetAllByArchiveId(archiveDTO.Id).Where(x => x.Status == AvailableOrNotEnum.Available).LastOrDefault();
            // Save creates every change as Available, so an Available record for this archive
            // means one is still waiting for audit. The last such record in the returned order
            // supplies the Created time in the message, and the form is blocked until that record
            // is audited.
            if (checkhandle != null)
            {
                ViewBag.Forbidden = true;
                errorMsg.Add(string.Format("浆员已存未审核状态变更信息，请先执行审核操作，时间：{0}", checkhandle.Created));
            }

            if (errorMsg.Count > 0)
            {
                ViewBag.ErrorMsg2 = errorMsg;
            }
            return View(model);
        }

        /// <summary>
        /// Fills the fields the form does not carry: archive id from the nested archive, creator,
        /// current time and Available status (pending audit). It then persists the change, reloads
        /// the archive for the log text and adds the reject reason to the PlasmaStatusHandle
        /// configuration group.
        /// </summary>
        public ActionResult Save(PlasmaStatusHandleModel model)
        {
            try
            {
                model.ArchiveId = model.Archive.Id;
                model.Creator = User.User.Name;
                model.Created = DateTime.Now;
                model.Status = AvailableOrNotEnum.Available;

                var res = ServiceManagerFactory.CreatePlasmaStatusHandleService(UserGuid).CreatePlasmaStatusHandle(ModelTransfer.PlasmaStatusHandleTransfer(model));
                var archive = ServiceManagerFactory.CreateArchiveService(UserGuid).GetArchiveByArchiveId(model.ArchiveId);
                ServiceManagerFactory.CreateConfigurationService(UserGuid).AddConfiguration(ConfigurationGroupEnum.PlasmaStatusHandle, res.RejectReason);
                // The operation log has its own try, so a logging failure is only written to Log
                // and the save still reports success.
                try
                {
                    var _sysOptionLogService = ServiceManagerFactory.CreateSysOptionLogService(UserGuid);
                    var _logSetting = _sysOptionLogService.GetLogOptionDto(SysOptionLogTypeEnum.PersonalInfo, false);
                    // The day-count suffix appears only for Limited; for example, AfterStatus
                    // Limited with TimeLimit 30 appends the 30-day text, and any other status
                    // appends nothing.
                    var temp = res.AfterStatus == PlasmaStatusEnum.Limited ? $"，暂拒天数:{res.TimeLimit}" : "";
                    // A missing plasma card is written as a placeholder so the log text never
                    // contains an empty card field.
                    _logSetting.LogContent = $"账号{User.UserName}在{DateTime.Now}新建了献浆状态手工变更，状态变更信息【身份证：{archive.PersonalInfo.IDNum}，姓名：{archive.PersonalInfo.Name}，供浆证号：{(archive.PlasmaCard ?? "无")}，状态：{res.BeforeStatus.ToDescription()}=>{res.AfterStatus.ToDescription()}，变更原因：{res.RejectReason}{temp}】";
                    _sysOptionLogService.CreateSysOptionLog(_logSetting);
                }
                catch (Exception ex)
                {
                    Log.Error("记录登记操作日志失败:" + ex.Message);
                }

                TempData["ErrorMsg"] = "新建成功";
                return RedirectToAction("Index");
            }
            catch (Exception e)
            {
                Log.Error(e);
                TempData["ErrorMsg"] = @"新建失败，请重新尝试提交，如果多次失败，请联系管理员。";
                return RedirectToAction("Index", new Areas.Card.Models.QueryCardModel());
            }
        }

        /// <summary>
        /// Renders the shared Audit view for one stored change record.
        /// </summary>
        public ActionResult AuditCreate(Guid id)
        {
            PlasmaStatusHandleDTO dto = ServiceManagerFactory.CreatePlasmaStatusHandleService(UserGuid).GetPlasmaStatusHandle(id);
            var model = ModelTransfer.PlasmaStatusHandleTransfer(dto);
            return View("Audit", model);
        }

        [HttpPost]
        public  ActionResult AuditSave(Guid id)
        {
            string errorMsg = "";
            var service = ServiceManagerFactory.CreatePlasmaStatusHandleService(UserGuid);
            try
            {
                var rs = service.AuditPlasmaStatusHandle(id, User.User.Name);
                if (!rs)
                    errorMsg = "审核失败，请联系管理员";
                else
                {
                    //记录登记操作日志
                    try
                    {
                        // Re-read after the audit so the logged values reflect the record as
                        // stored after auditing.
                        var dto = service.GetPlasmaStatusHandle(id);

                        var _sysOptionLogService = ServiceManagerFactory.CreateSysOptionLogService(UserGuid);
                        var _logSetting = _sysOptionLogService.GetLogOptionDto(SysOptionLogTypeEnum.PersonalInfo, false);
                        var temp = dto.AfterStatus == PlasmaStatusEnum.Limited ? $"，暂拒天数:{dto.TimeLimit}" : "";
                        _logSetting.LogContent = $"账号{User.UserName}在{DateTime.Now}新建了献浆状态手工变更审核，状态变更信息【身份证：{dto.Archive.PersonalInfo.IDNum}，姓名：{dto.Archive.PersonalInfo.Name}，供浆证号：{(dto.Archive.PlasmaCard ?? "无")}，状态：{dto.BeforeStatus.ToDescription()}=>{dto.AfterStatus.ToDescription()}，变更原因：{dto.RejectReason}{temp}】";
                        _sysOptionLogService.CreateSysOptionLog(_logSetting);
                    }
                    catch (Exception ex)
                    {
                        Log.Error("记录登记操作日志失败:" + ex.Message);
                    }
                }
            }
            catch (Exception e)
            {
                errorMsg = e.Message;
            }
            // An empty errorMsg (IsEmpty is true for null or empty) means success; any text
            // becomes the message shown on Index.
            TempData["ErrorMsg"] = errorMsg.IsEmpty() ? "审核成功!" : errorMsg;
            return RedirectToAction("Index");
        }

        /// <summary>
        /// BeforeStatus is replaced with the archive's live status before display, so the form
        /// shows the current status rather than the one saved at creation.
        /// </summary>
        public ActionResult Edit(Guid id)
        {
            string errorMsg = string.Empty;
            
            PlasmaStatusHandleDTO dto = ServiceManagerFactory.CreatePlasmaStatusHandleService(UserGuid).GetPlasmaStatusHandle(id);
            dto.BeforeStatus = dto.Archive.PlasmaStatus;
            var model = ModelTransfer.PlasmaStatusHandleTransfer(dto);

            return View(model);
        }

        [HttpPost]
        public ActionResult Edit(PlasmaStatusHandleModel model)
        {
            try
            {
                var dto =  ServiceManagerFactory.CreatePlasmaStatusHandleService(UserGuid).GetPlasmaStatusHandle(model.Id);
                dto.AfterStatus = model.AfterStatus;
                dto.RejectReason = model.RejectReason;
                // TimeLimit is kept only for Limited; changing a record from Limited with 30 days
                // to another status stores null.
                dto.TimeLimit = dto.AfterStatus == PlasmaStatusEnum.Limited ? model.TimeLimit : null;
                var res = ServiceManagerFactory.CreatePlasmaStatusHandleService(UserGuid).UpdatePlasmaStatusHandle(dto);
                TempData["ErrorMsg"] = res ? "更新成功" : "更新失败，请重试";

                // Unlike Save and AuditSave, this log write shares the outer try, so an exception
                // from it reaches the outer catch, which sets the failure message.
                if (res)
                {
                    //记录登记操作日志
                    var _sysOptionLogService = ServiceManagerFactory.CreateSysOptionLogService(UserGuid);
                    var _logSetting = _sysOptionLogService.GetLogOptionDto(SysOptionLogTypeEnum.PlasmaStatusHandle,false);
                    var temp = dto.AfterStatus == PlasmaStatusEnum.Limited ? $"，暂拒天数:{dto.TimeLimit}" : "";
                    _logSetting.LogContent = $"账号{User.UserName}在{DateTime.Now}修改了献浆状态手工变更，状态变更信息【身份证：{dto.Archive.PersonalInfo.IDNum}，姓名：{dto.Archive.PersonalInfo.Name}，供浆证号：{(dto.Archive.PlasmaCard ?? "无")}，状态：{dto.BeforeStatus.ToDescription()}=>{dto.AfterStatus.ToDescription()}，变更原因：{dto.RejectReason}{temp}】";
                    _sysOptionLogService.CreateSysOptionLog(_logSetting);
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
                TempData["ErrorMsg"] = @"更新失败，请重新尝试提交，如果多次失败，请联系管理员。";
            }

            return RedirectToAction("Index");
        }

        /// <summary>
        /// Read-only detail view of one change record.
        /// </summary>
        public ActionResult Info(Guid id)
        {
            PlasmaStatusHandleDTO dto = ServiceManagerFactory.CreatePlasmaStatusHandleService(UserGuid).GetPlasmaStatusHandle(id);
            var model = ModelTransfer.PlasmaStatusHandleTransfer(dto);
            return View(model);

        }

        /// <summary>
        /// Same paged query as Index, but the status filter is fixed to Available, so only records
        /// waiting for audit are listed; the read-card button is hidden.
        /// </summary>
        public ActionResult BatchAudit(BaseQueryModel model)
        {
            ViewBag.ErrorMsg = TempData["ErrorMsg"];

            int resultTotalCount;
            IPlasmaStatusHandleService plasmaStatusHandleService = ServiceManagerFactory.CreatePlasmaStatusHandleService(UserGuid);
            List<PlasmaStatusHandleDTO> plasmaStatusHandleList = plasmaStatusHandleService.GetAllPlasmaStatusHandle(model.From, model.To, model.Offset, model.Limit, out resultTotalCount,
                model.Crteria, (int)AvailableOrNotEnum.Available);
            List<PlasmaStatusHandleModel> plasmaStatusHandleListModel = plasmaStatusHandleList.Select(x => ModelTransfer.PlasmaStatusHandleTransfer(x)).ToList();


            IUserManagementService userManagementService = ServiceManagerFactory.CreateUserManagementService(UserGuid);

            model.Total = resultTotalCount;
            model.ShowReadCardButton = false;
            ViewBag.QueryModel = model;
            ViewBag.PlasmaStatusHandleList = plasmaStatusHandleListModel;
            return View(model);
        }

        [HttpPost]
        public ActionResult BatchAuditSave(List<Guid> items)
        {
            string errorMsg = "";
            var service = ServiceManagerFactory.CreatePlasmaStatusHandleService(UserGuid);
            int sum = 0;
            int countAll = items.Count;
            try
            {
                 items.ForEach((id) =>
                {
                    // sum is the 1-based position of the current id, so the third of five items is
                    // logged as 3/5.
                    sum += 1;
                    // The record is re-read after the audit and before the result is checked, so
                    // failure messages and logs both use stored data.
                    var rs = service.AuditPlasmaStatusHandle(id, User.User.Name);
                    var dto =  service.GetPlasmaStatusHandle(id);
                    if (!rs)
                    {
                        // Each failure appends the donor's name and ID number followed by the
                        // full-width separator.
                        errorMsg += $"姓名{dto.Archive.PersonalInfo.Name},身份证{dto.Archive.PersonalInfo.IDNum}审核失败；";
                    }
                    else
                    {
                        //记录登记操作日志
                        var _sysOptionLogService = ServiceManagerFactory.CreateSysOptionLogService(UserGuid);
                        var _logSetting = _sysOptionLogService.GetLogOptionDto(SysOptionLogTypeEnum.PersonalInfo, false);
                        var temp = dto.AfterStatus == PlasmaStatusEnum.Limited ? $"，暂拒天数:{dto.TimeLimit}" : "";
                        _logSetting.LogContent = $"账号{User.UserName}在{DateTime.Now}批量审核了献浆状态手工变更（{sum}/{countAll}），状态变更信息【身份证：{dto.Archive.PersonalInfo.IDNum}，姓名：{dto.Archive.PersonalInfo.Name}，供浆证号：{(dto.Archive.PlasmaCard ?? "无")}，状态：{dto.BeforeStatus.ToDescription()}=>{dto.AfterStatus.ToDescription()}，变更原因：{dto.RejectReason}{temp}】";
                        _sysOptionLogService.CreateSysOptionLog(_logSetting);
                    }
                });
                // Drops the trailing separator, so "A；B；" becomes "A；B".
                errorMsg = errorMsg.TrimEnd('；');
            }
            catch (Exception e)
            {
                 errorMsg = e.Message;
            }
            return Json(errorMsg, JsonRequestBehavior.AllowGet);
        }

    }
    
}
