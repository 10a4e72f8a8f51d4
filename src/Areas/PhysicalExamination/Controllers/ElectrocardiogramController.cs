/*
 * Serves the pages for listing, entering, editing, viewing, deleting and attaching an image to
 * donors' electrocardiogram records, and hands all storage and rule checks to services from
 * ServiceManagerFactory. Records pass between services and views through
 * ModelTransfer.ElectrocardiogramTransfer, which maps DTOs to ElectrocardiogramModel and back. The
 * write actions put a message and a success flag in TempData before leaving, and Index and Create
 * copy both into ViewBag. Create looks up a donor archive and warns about permanent refusal, a
 * same-day record or a still-valid record, and Save repeats the same-day check on the server.
 */
using CALNELIA.DTO.Plasma.PersonalInfo;
using CALNELIA.DTO.Plasma.PhysicalInfo;
using CALNELIA.Service;
using CALNELIA.Utility;
using CALNELIA.Utility.Enum;
using CALNELIA.Utility.Exception;
using CALNELIA.Web.Areas.PhysicalExamination.Models;
using CALNELIA.Web.Areas.Regist.Models;
using CALNELIA.Web.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace CALNELIA.Web.Areas.PhysicalExamination.Controllers
{
    public class ElectrocardiogramController : PhysicalExamBaseController
    {
        /// <summary>
        /// Overrides the base controller's ViewPower with this controller's constant key.
        /// </summary>
        public override string ViewPower
        {
            get { return "Electrocardiogram"; }
        }

        /// <summary>
        /// 心电图-主页
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public ActionResult Index(QueryPhysicalExamModel model)
        {
            int total;
            // Filtering and paging are done by the service, which returns only the requested page
            // (Offset, Limit) and reports the full match count through total.
            var elecs = ServiceManagerFactory.CreateIElectrocardiogramService(UserGuid).GetAllElectrocardiograms(model.Crteria, model.From, model.To, model.Offset, model.Limit,out total, model.CardSn, model.Station, model.SupplySn);
            // The count goes onto the query model, which is handed back to the view with the
            // filter values.
            model.Total = total;
            IList<ElectrocardiogramModel> m = new List<ElectrocardiogramModel>();
            // Converts each DTO into the view model, keeping the service's order.
            foreach (var r in elecs)
            {
                m.Add(ModelTransfer.ElectrocardiogramTransfer(r));
            }
            // These are set only when a preceding write action stored them in TempData, and
            // otherwise they read as null.
            ViewBag.ErrorMsg = TempData["ErrorMsg"];
            ViewBag.CreateSuccess = TempData["CreateSuccess"];


            ViewBag.List = m;
            ViewBag.QueryModel = model;
            return View();
        }

        /// <summary>
        /// 心电图-新建页
        /// </summary>
        /// <returns></returns>
        public ActionResult Create(IdsModel ids)
        {
            ViewBag.ErrorMsg = TempData["ErrorMsg"];
            ViewBag.CreateSuccess = TempData["CreateSuccess"];
            ViewBag.HasNoRegistion = false;

            //获取系统设置，心电图默认结论，1：正常，2：异常
            var defaultResultValue = ServiceManagerFactory.CreateSettingService().GetIntValue(SettingKeyEnum.ElectrocardiogramDefaultResult.ToString());
            // The form starts as a normal-range electrocardiogram checked today, so that a routine
            // entry needs few edits.
            var m = new ElectrocardiogramModel
            {
                CheckDate = DateTime.Now.Date,
                Content = "心电图",
                Diagnose = "正常范围心电图"
            };
            if(defaultResultValue != 0)
            {
                m.Result = defaultResultValue == 1 ? PhysicalExamResultEnum.Passed : PhysicalExamResultEnum.Unpassed;
            }

            // An empty archive keeps m.Archive non-null for the view when no identifier is given
            // or no donor is found.
            m.Archive = new ArchiveModel();
            m.Archive.ShowReadArchiveCode = true;
            /*扫描浆员证，生成浆员号能检查出来的*/
            if (ids.Valid)
            {
                try
                {
                    ArchiveDTO a = null;
                    if (!string.IsNullOrWhiteSpace(ids.IdNum))
                    {
                        a = ServiceManagerFactory.CreateArchiveService(UserGuid).GetArchiveByIdNum(ids.IdNum);
                    }
                    else if (!string.IsNullOrWhiteSpace(ids.PlasmaCard))
                    {
                        a = ServiceManagerFactory.CreateArchiveService(UserGuid).GetArchiveByPlasmaCard(ids.PlasmaCard);
                    }
                    else if (!string.IsNullOrWhiteSpace(ids.ArchiveCode))
                    {
                        a = ServiceManagerFactory.CreateArchiveService(UserGuid).GetArchiveByArchiveCode(ids.ArchiveCode);
                    }
                    else if (!string.IsNullOrWhiteSpace(ids.SupplyNum))
                    {
                        a = ServiceManagerFactory.CreateArchiveService(UserGuid).GetArchiveBySupplyNum(ids.SupplyNum);
                    }
                    // a stays null when every identifier is blank or the lookup returns nothing,
                    // and then the page shows the blank form without any alert.
                    if (a != null) /* 保証查到唯一 */
                    {
                        ViewBag.canCreateRecords = true;
                        // This replaces the empty archive from above, which is why
                        // ShowReadArchiveCode is set again before the view is returned.
                        m.Archive = ModelTransfer.ArchiveTransfer(a);

                        DateTime from = DateTime.Now.Date;
                        var registrations = ServiceManagerFactory.CreateRegistrationService(UserGuid).GetRegistrations(a.Id, from, DateTime.Now);
                        string alertMsg = "";
                        // A permanently refused donor gets a blocking message, and no check of
                        // earlier records is made.
                        if (a.PlasmaStatus == PlasmaStatusEnum.Eternally)
                        {
                            alertMsg = "该浆员已被永拒，无法录入心电图信息。";
                            ViewBag.canCreateRecords = false;
                        }
                        else
                        {
                            try
                            {
                                // The catch below handles NoElectrocardiogramException, which this
                                // lookup raises when the donor has no electrocardiogram yet.
                                var el = ServiceManagerFactory.CreateIElectrocardiogramService().GetLastesElectrocardiogram(a.Id);
                                // The same-day test uses the record's creation date and not its
                                // CheckDate, so a record entered today with an earlier check date
                                // still counts as today's.
                                if (el.Created.Date == DateTime.Now.Date)
                                {
                                    ViewBag.AlreadyHasElectrocardiogramToday = true;
                                    alertMsg = "该浆员今天已经录入心电信息，请勿重复录入。";
                                }
                                else
                                {
                                    // Only records that have not yet expired produce an alert, so
                                    // an expired record leaves alertMsg empty and entry goes ahead
                                    // without a warning.
                                    if (DateTime.Now <= el.ExpireDate)
                                    {
                                        // With days = 30, a record expiring in 10 days gives
                                        // now+30 ≥ expiry, so it is flagged as expiring soon. A
                                        // record expiring in 40 days is only reported as valid.
                                        int days = ServiceManagerFactory.CreateSettingService(UserGuid).GetIntValue(SettingKeyEnum.ElectrocardiogramExpireDays);
                                        if (DateTime.Now.AddDays(days) >= el.ExpireDate)
                                        {
                                            ViewBag.ElectrocardiogramWillExpired = true;
                                            alertMsg = "该浆员心电信息即将过期,";
                                        }
                                        else
                                        {
                                            alertMsg = "该浆员已存在有效心电信息,";
                                        }
                                        // Looks up the display name of the examining organisation
                                        // and shows "无" when the configuration has no entry for
                                        // it.
                                        var group = ServiceManagerFactory.CreateConfigurationService(UserGuid).GetConfiguration(ConfigurationGroupEnum.Organize.ToString(), el.ExamineOrg);
                                        alertMsg += String.Format("【有效日期:{0},单位:{1},结论:{2}】", el.ExpireDate.ToDateString(), group == null ? "无" : group.Text, el.Result.ToDescription());
                                    }
                                }

                            }
                            catch (NoElectrocardiogramException ex)
                            {
                                // A donor with no electrocardiogram at all sets this flag instead
                                // of an alert message.
                                ViewBag.HasNoRegistion = true;

                            }
                        }
                        // An empty string means none of the cases above applied.
                        ViewBag.ElectrocardInfo = alertMsg;
                    }
                }
                catch (NoRegistrationException e)
                {
                    ViewBag.ErrorMsg = "浆员还没有登记";
                }
                catch (ArchiveNotFoundException ex)
                {
                    ViewBag.ErrorMsg = "没有该浆员档案";
                }

            }

            // The creator defaults to the logged-in user. It is overridden by the name this user
            // last submitted in Save, which is stored under a per-user TempData key.
            m.Creator = User.User.Name;
            if (!string.IsNullOrEmpty((string)TempData["Creator" + User.User.Name]))
            {
                m.Creator = (string)TempData["Creator" + User.User.Name];
            }

            // This is set again because m.Archive may have been replaced by the archive lookup
            // above.
            m.Archive.ShowReadArchiveCode = true;
            return View(m);
        }

        /// <summary>
        /// 心电图-保存表单
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPost]
        public ActionResult Save(ElectrocardiogramModel model)
        {
            // Keeps the submitted creator name so that the next Create page for this user is
            // prefilled with it.
            TempData["Creator" + User.User.Name] = model.Creator;

            // The branch and creation time come from the server and the current user, and they
            // overwrite any values posted with the form.
            model.RegisterBranchCode = User.User.DeptCode;
            model.RegisterBranch = User.User.DeptName;
            model.Created = DateTime.Now;
            try
            {
                // This repeats Create's same-day check, so a stale or resubmitted form cannot add
                // a second record for the donor on the same day.
                var todayElc = ServiceManagerFactory.CreateIElectrocardiogramService().GetLastesElectrocardiogram(model.Archive.Id);
                if (todayElc.Created.Date == DateTime.Now.Date)
                {
                    TempData["ErrorMsg"] = "该浆员今日已录入心电信息，请勿重复录入";
                    TempData["CreateSuccess"] = false;
                    return SaveAutoRedirect("Create");
                }
            }
            catch (NoElectrocardiogramException ex)
            {
                /* 今天还没有记录，可以继续 */
            }
            // Creation goes through the physical examination service, which can refuse an unpassed
            // or recheck record when no registration it can affect exists.
            try
            {
                var success = ServiceManagerFactory.CreatePhysicalExaminationService(UserGuid).CreateElectrocardiogram(ModelTransfer.ElectrocardiogramTransfer(model));
                // The ErrorMsg key also carries success text, and CreateSuccess tells the page
                // which kind of message it is.
                TempData["ErrorMsg"] = "新建成功";
                TempData["CreateSuccess"] = true;
            }
            catch (CanNotCreateFailedElectrocardiogramException ex)
            {
                TempData["ErrorMsg"] = "新建失败，该浆员未能找到能影响的登记的心电记录，无法录入复查或不合格的心电信息，请先登记。";
                TempData["CreateSuccess"] = false;
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                TempData["ErrorMsg"] = "新建失败，请重新尝试提交，如果多次失败，请联系管理员。";
                TempData["CreateSuccess"] = false;
            }

            return SaveAutoRedirect("Create");
        }

        /// <summary>
        /// 编辑页
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ActionResult Edit(Guid id)
        {
            try
            {
                // When the record is missing or the service returns null, a blank model with a
                // non-null Archive is shown instead.
                var e = ServiceManagerFactory.CreateIElectrocardiogramService(UserGuid).GetElectrocardiogram(id);
                if (e != null)
                {
                    var m = ModelTransfer.ElectrocardiogramTransfer(e);
                    return View(m);
                }
            }
            catch (NoElectrocardiogramException ex)
            {
                ViewBag.ErrorMsg = "没有找到指定心电信息。";
            }
            return View(new ElectrocardiogramModel() { Archive = new ArchiveModel() });

        }

        /// <summary>
        /// 编辑保存
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPost]
        public ActionResult Edit(ElectrocardiogramModel model)
        {
            try
            {
                // The department is overwritten with the editing user's, and the action returns to
                // Index whether the update succeeded or failed.
                model.RegisterBranch = User.User.DeptName;
                model.RegisterBranchCode = User.User.DeptCode;
                var success = ServiceManagerFactory.CreatePhysicalExaminationService(UserGuid).UpdateElectrocardiogram(ModelTransfer.ElectrocardiogramTransfer(model));
                TempData["ErrorMsg"] = "更新成功";
                TempData["CreateSuccess"] = true;
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                TempData["ErrorMsg"] = "更新失败，请重新尝试提交，如果多次失败，请联系管理员。";
                TempData["CreateSuccess"] = false;
            }

            return SaveAutoRedirect("Index");
        }

        /// <summary>
        /// 查看心电图
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ActionResult Info(Guid id)
        {
            ViewBag.ErrorMsg = TempData["ErrorMsg"];
            ViewBag.CreateSuccess = TempData["CreateSuccess"];
            ViewBag.HasNoRegistion = false;

            // These defaults are shown only when the record cannot be loaded, and otherwise they
            // are replaced by the converted record.
            var m = new ElectrocardiogramModel() { CheckDate = DateTime.Now.Date, Result = PhysicalExamResultEnum.Unpassed, Archive = new ArchiveModel() };
            try
            {
                var e = ServiceManagerFactory.CreateIElectrocardiogramService(UserGuid).GetElectrocardiogram(id);
                if (e != null)
                {
                    m = ModelTransfer.ElectrocardiogramTransfer(e);
                }

            }
            catch (NoRegistrationException ex)
            {
                ViewBag.ErrorMsg = "浆员还没有登记";

            }
            catch (ArchiveNotFoundException ex)
            {
                ViewBag.ErrorMsg = "没有该浆员档案";
            }
            catch (NoElectrocardiogramException ex)
            {
                ViewBag.ErrorMsg = "没有找到指定心电信息。";
            }
            m.Archive.ShowReadArchiveCode = true;
            return View("Info", m);
        }

        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Delete(Guid id)
        {
            try
            {
                // A false result and a missing record give different messages. Both set
                // CreateSuccess to false.
                var success = ServiceManagerFactory.CreatePhysicalExaminationService(UserGuid).DeleteElectrocardiogram(id);
                if (success)
                {
                    TempData["ErrorMsg"] = "删除成功";
                    TempData["CreateSuccess"] = true;
                }
                else
                {
                    TempData["ErrorMsg"] = "删除失败，请重新尝试提交，如果多次失败，请联系管理员。";
                    TempData["CreateSuccess"] = false;

                }
            }
            catch (NoElectrocardiogramException ex)
            {
                TempData["ErrorMsg"] = "没有找到指定心电信息";
                TempData["CreateSuccess"] = false;
            }
            return SaveAutoRedirect("Index");
        }

        /// <summary>
        /// 验证修改
        /// </summary>
        /// <param name="elecId"></param>
        /// <param name="registrationId"></param>
        /// <param name="modifiedRecordId"></param>
        /// <returns></returns>
        public ActionResult ValidateEdit(Guid elecId, Guid registrationId, Guid? modifiedRecordId)
        {
            ViewBag.IsValidateEdit = true;
            ViewBag.ModifiedRecordId = modifiedRecordId;
            try
            {
                var xt = ServiceManagerFactory.CreateIElectrocardiogramService(UserGuid).GetElectrocardiogram(elecId);
                if (xt != null)
                {
                    var vm = ModelTransfer.ElectrocardiogramTransfer(xt);
                    vm.RegistrationId = registrationId;
                    // The editable view is offered only when the record allows changes and no
                    // modified record id was passed. For example, if CanModify is true but
                    // modifiedRecordId has a value, the read-only Info view is shown.
                    if (vm.CanModify && !modifiedRecordId.HasValue)
                    {
                        return View("Edit", vm);
                    }
                    else
                    {
                        return View("Info", vm);
                    }
                }
            }
            catch (NoElectrocardiogramException ex)
            {
                ViewBag.ErrorMsg = "没有找到指定心电信息。";
            }
            // The fallback model keeps registrationId so that the Info view still knows which
            // registration it came from.
            return View("Info", new ElectrocardiogramModel() { Archive = new ArchiveModel(), RegistrationId = registrationId });
        }

        /// <summary>
        /// 图片上传页
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ActionResult FileLoad(Guid id)
        {
            // Loads the record and shows it on the image upload view.
            ElectrocardiogramDto result = ServiceManagerFactory.CreateIElectrocardiogramService(UserGuid).GetElectrocardiogram(id);
            ElectrocardiogramModel model = CALNELIA.Web.Models.ModelTransfer.ElectrocardiogramTransfer(result);
            return View("FileLoad", model);
        }

        /// <summary>
        /// 上传图片保存
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public ActionResult FileSave(ElectrocardiogramModel model)
        {
            try
            {
                // The stored record is reloaded and only ImageUrl is changed, so other fields
                // posted with the form are not written back.
                ElectrocardiogramDto dto = ServiceManagerFactory.CreateIElectrocardiogramService(UserGuid).GetElectrocardiogram(model.Id);
                dto.ImageUrl = model.ImageUrl;
                // Unlike the Edit post, this update goes through the electrocardiogram service and
                // not the physical examination service.
                var success = ServiceManagerFactory.CreateIElectrocardiogramService(UserGuid).UpdateElectrocardiogram(dto);
                TempData["ErrorMsg"] = "更新成功";
                TempData["CreateSuccess"] = true;
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                TempData["ErrorMsg"] = "更新失败，请重新尝试提交，如果多次失败，请联系管理员。";
                TempData["CreateSuccess"] = false;
            }

            // Index then shows the TempData message and success flag set above.
            return RedirectToAction("Index");
        }
    }
}
