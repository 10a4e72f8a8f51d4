/*
 * Lists, creates, edits, deletes and displays X-ray examination records through the physical
 * examination service, converting each DTO to a view model with ModelTransfer and back again.
 * Write actions store a message in TempData["ErrorMsg"] and a flag in TempData["CreateSuccess"],
 * then redirect. Index, Create and Info copy both entries into ViewBag, so the outcome of the
 * previous write appears on the page reached after the redirect. Create prefills a new record from
 * settings and an archive lookup, and Save refuses a second record for the same archive on the
 * same calendar day. ValidateEdit serves the exam-validation flow and returns to the
 * ExamInfoValidation controller.
 */
using CALNELIA.DTO.Plasma;
using CALNELIA.DTO.Plasma.PersonalInfo;
using CALNELIA.DTO.User;
using CALNELIA.Service;
using CALNELIA.Utility.Enum;
using System;
using System.Collections.Generic;
using CALNELIA.Web.Areas.Regist.Models;
using CALNELIA.Web.Areas.PhysicalExamination.Models;
using System.Web;
using System.Web.Mvc;
using CALNELIA.Utility.Exception;
using CALNELIA.Web.Models;

namespace CALNELIA.Web.Areas.PhysicalExamination.Controllers
{
    public class XRayController : PhysicalExamBaseController
    {

        /// <summary>
        /// Overrides the base controller's ViewPower with one comma-separated string holding two
        /// names.
        /// </summary>
        public override string ViewPower
        {
            get { return "XRayView,ExamInfoValidation"; }
        }
        // GET: PhysicalExamination/Xray
        public ActionResult Index(QueryPhysicalExamModel model)
        {
            int total;
            // Besides returning the list, the service call assigns the out parameter total, which
            // is copied into model.Total so the view receives it together with the query model.
            var list = ServiceManagerFactory.CreatePhysicalExaminationService(UserGuid).GetAllXRayRecords(model.Crteria, model.From,
                model.To, model.Offset, model.Limit, out total, model.CardSn, model.Station, model.SupplySn);
            model.Total = total;

            // Each DTO is converted one by one; an empty result gives an empty list rather than
            // null.
            IList<XRayRecordModel> xRayList = new List<XRayRecordModel>();
            foreach (XRayRecordDTO xRayDto in list)
            {
                xRayList.Add(ModelTransfer.XRayTransfer(xRayDto));
            }

            // These TempData entries are written by Save, Delete and the Edit post before they
            // redirect; on a plain visit with no earlier write, both are null.
            ViewBag.ErrorMsg = TempData["ErrorMsg"];
            ViewBag.CreateSuccess = TempData["CreateSuccess"];
            ViewBag.XRayList = xRayList;
            ViewBag.QueryModel = model;
            return View();
        }

        public ActionResult Create(IdsModel ids)
        {
            ViewBag.ErrorMsg = TempData["ErrorMsg"];
            ViewBag.CreateSuccess = TempData["CreateSuccess"];
            ViewBag.HasNoRegistion = false;
            // The XRAYISSUCCESS setting picks the default result: 0 leaves Result unset, 1 gives
            // Qualified, and any other value gives Unqualified. For example, a setting of 2 gives
            // Unqualified.
            int isSuccess = ServiceManagerFactory.CreateSettingService(new Guid()).GetIntValue(SettingKeyEnum.XRAYISSUCCESS.ToString());
            XRayRecordModel model = new XRayRecordModel
            {
                CheckDate = DateTime.Now.Date
            };
            if (isSuccess != 0)
            {
                model.Result = isSuccess == 1 ? PhysicalExamResultEnum.Qualified : PhysicalExamResultEnum.Unqualified;
            }
            var settingService = ServiceManagerFactory.CreateSettingService(UserGuid);
            model.Content = settingService.GetStringValue(SettingKeyEnum.XRAYCONTENT.ToString());
            model.Diagnose = settingService.GetStringValue(SettingKeyEnum.XRAYDIAGNOSE.ToString());
            // An empty ArchiveModel is set first so the view has an archive to bind when no ids
            // are given or no archive is found.
            model.Archive = new ArchiveModel();
            model.Archive.ShowReadArchiveCode = true;
            if (ids.Valid)
            {
                try
                {
                    ArchiveDTO archive = null;
                    // Only the first non-blank identifier is used, in the order IdNum, PlasmaCard,
                    // ArchiveCode, SupplyNum. If both IdNum and PlasmaCard are supplied, only
                    // IdNum is looked up.
                    if (!string.IsNullOrWhiteSpace(ids.IdNum))
                    {
                        archive = ServiceManagerFactory.CreateArchiveService(UserGuid).GetArchiveByIdNum(ids.IdNum);
                    }
                    else if (!string.IsNullOrWhiteSpace(ids.PlasmaCard))
                    {
                        archive = ServiceManagerFactory.CreateArchiveService(UserGuid).GetArchiveByPlasmaCard(ids.PlasmaCard);
                    }
                    else if (!string.IsNullOrWhiteSpace(ids.ArchiveCode))
                    {
                        archive = ServiceManagerFactory.CreateArchiveService(UserGuid).GetArchiveByArchiveCode(ids.ArchiveCode);
                    }
                    else if(!string.IsNullOrWhiteSpace(ids.SupplyNum))
                    {
                        archive = ServiceManagerFactory.CreateArchiveService(UserGuid).GetArchiveBySupplyNum(ids.SupplyNum);
                    }

                    if (archive != null)
                    {
                        ViewBag.canCreateRecords = true;
                        model.Archive = ModelTransfer.ArchiveTransfer(archive);
                        //限制获取最近XRayRecordDateLimit天的数据
                        int recordDays = ServiceManagerFactory.CreateSettingService(UserGuid).GetIntValue(SettingKeyEnum.XRayRecordDateLimit.ToString());
                        // For example, an XRayRecordDateLimit of 30 gives midnight 30 days before
                        // today, and the registration range then ends at the current time.
                        DateTime startDate = DateTime.Now.Date.AddDays(-recordDays);
                        IList<RegistrationDTO> xRayList = ServiceManagerFactory.CreateRegistrationService(UserGuid).GetRegistrations(archive.Id,
                            startDate, DateTime.Now);
                        bool isNolimit = ServiceManagerFactory.CreateSettingService(UserGuid).GetBoolValue(SettingKeyEnum.XRayNoLimit);
                        // An archive in status CCKXYJJ gets an error message and canCreateRecords
                        // is turned off. The checks below still run.
                        if (archive.PlasmaStatus == PlasmaStatusEnum.CCKXYJJ)
                        {
                            ViewBag.ErrorMsg = "该浆员已被永拒，无法录入胸片信息。";
                            ViewBag.canCreateRecords = false;
                        }


                        // If the latest record was created today, the view is told one already
                        // exists. Otherwise the service is asked whether a record will expire.
                        // Dates are compared without the time of day. The two swallowed exceptions
                        // leave both flags unset.
                        try
                        {
                            var lastXrayModel = ServiceManagerFactory.CreatePhysicalExaminationService(new Guid()).GetLastesXRayRecord(archive.Id);
                            if (lastXrayModel.Created.Date == DateTime.Now.Date)
                            {
                                ViewBag.AlreadyHasXRayToday = true;
                            }
                            else
                            {
                                ViewBag.XrayRecordWillExpired =
                                    ServiceManagerFactory.CreatePhysicalExaminationService(new Guid())
                                        .HasXrayRecordWillExpired(archive.Id);
                            }

                        }
                        catch (XrayRecordExpiredException){}
                        catch (NoXRayRecordException) { }
                    }
                    // This runs whenever the lookup block finishes without one of the caught
                    // exceptions, including when no archive matched.
                    ViewBag.HasNoRegistion = true;
                }
                catch (NoRegistrationException)
                {
                    ViewBag.ErrorMsg = "浆员还没有登记";

                }
                catch (ArchiveNotFoundException)
                {
                    ViewBag.ErrorMsg = "没有该浆员档案";
                }
            }
            // Creator defaults to the logged-in user's name. A value that Save stored under the
            // per-user key "Creator" + name replaces it, so the creator typed last carries over to
            // the next entry. Appending "" turns a missing TempData entry into an empty string for
            // the check.
            model.Creator = User.User.Name;
            if (!string.IsNullOrEmpty(TempData["Creator"+User.User.Name]+""))
            {
                model.Creator = TempData["Creator" + User.User.Name] + "";
            }
            model.Archive.ShowReadArchiveCode = true;
            return View("XRay", model);
        }

        [HttpPost]
        public ActionResult Save(XRayRecordModel xRay)
        {
            // The creator is stored before any check, so it is prefilled again even when the save
            // is rejected below.
            TempData["Creator" + User.User.Name] = xRay.Creator;
            xRay.RegisterBranchCode = User.User.DeptCode;
            xRay.RegisterBranch = User.User.DeptName;
            xRay.Created = DateTime.Now;
            try
            {
                // Duplicate guard: if the archive's latest record is dated today, the save is
                // refused. NoXRayRecordException means the archive has no record yet, so saving
                // proceeds.
                var lastXrayModel = ServiceManagerFactory.CreatePhysicalExaminationService(new Guid())
                   .GetLastesXRayRecord(xRay.Archive.Id);
                if (lastXrayModel.Created.Date == DateTime.Now.Date)
                {
                    TempData["ErrorMsg"] = "该浆员今日已录入胸片信息，请勿重复录入";
                    TempData["CreateSuccess"] = false;

                    return SaveAutoRedirect("Create");
                }
            }
            catch (NoXRayRecordException) { }

            try
            {
                XRayRecordDTO dto = ModelTransfer.XRayTransfer(xRay);
                var result = ServiceManagerFactory.CreatePhysicalExaminationService(UserGuid).CreateXRayRecord(dto);
                TempData["ErrorMsg"] = "新建成功";
                TempData["CreateSuccess"] = true;
            }
            catch (CanNotCreateFailedXrayRecordException ex)
            {
                // This handler must stay ahead of the general Exception handler below, which would
                // otherwise take this case. Unlike that handler, it does not log.
                TempData["ErrorMsg"] = "新建失败，该浆员未能找到胸透能影响的登记记录，无法录入复查或不合格的胸片信息，请先登记。";
                TempData["CreateSuccess"] = false;
            }
            catch (Exception ex)
            {
                // Any other failure is logged, and the user gets a generic retry message.
                Log.Error(ex);
                TempData["ErrorMsg"] = "新建失败，请重新尝试提交，如果多次失败，请联系管理员。";

                TempData["CreateSuccess"] = false;
            }

            return SaveAutoRedirect("Create");
        }


        /// <summary>
        /// If the service returns null or throws NoXRayRecordException, a blank model with an empty
        /// Archive is rendered instead of the record.
        /// </summary>
        public ActionResult Edit(Guid id)
        {
            try
            {
                XRayRecordDTO dto = ServiceManagerFactory.CreatePhysicalExaminationService(UserGuid).GetXRayRecord(id);
                if (dto != null)
                {
                    XRayRecordModel model = ModelTransfer.XRayTransfer(dto);
                    return View(model);
                }
            }
            catch (NoXRayRecordException e)
            {
                ViewBag.ErrorMsg = "没有找到指定胸透信息。";
            }

            return View(new XRayRecordModel { Archive = new ArchiveModel() });
        }

        /// <summary>
        /// Requires the anti-forgery token posted with the form. A false result from the service
        /// and a missing record both end up as failure messages on Index.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Delete(Guid id)
        {
            try
            {
                bool result = ServiceManagerFactory.CreatePhysicalExaminationService(UserGuid).DeleteXrayRecord(id);

                if (result)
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
            catch (NoXRayRecordException e)
            {
                TempData["ErrorMsg"] = "没有找到指定胸透信息";
                TempData["CreateSuccess"] = false;
            }

            return SaveAutoRedirect("Index");
        }


        [HttpPost]
        public ActionResult Edit(XRayRecordModel xRay)
        {
            try
            {
                // The branch fields are overwritten with the current user's department before
                // updating. The ValidateEdit post leaves them as posted.
                xRay.RegisterBranch = User.User.DeptName;
                xRay.RegisterBranchCode = User.User.DeptCode;
                XRayRecordDTO dto = ModelTransfer.XRayTransfer(xRay);
                bool result = ServiceManagerFactory.CreatePhysicalExaminationService(UserGuid).UpdateXrayRecord(dto);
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
        /// The editable view is shown only when the record allows modification and no
        /// modifiedRecordId was passed; every other case shows the read-only Info view. For
        /// example, CanModify true with a modifiedRecordId gives Info. RegistrationId is carried
        /// into the model so the post can return to the right validation page.
        /// </summary>
        public ActionResult ValidateEdit(Guid xrayId, Guid registrationId, Guid? modifiedRecordId)
        {

            ViewBag.IsValidateEdit = true;
            ViewBag.ModifiedRecordId = modifiedRecordId;
            try
            {
                XRayRecordDTO dto = ServiceManagerFactory.CreatePhysicalExaminationService(UserGuid)
                .GetXRayRecord(xrayId);
                if (dto != null)
                {
                    XRayRecordModel model = ModelTransfer.XRayTransfer(dto);
                    model.RegistrationId = registrationId;
                    if (model.CanModify  && !modifiedRecordId.HasValue)
                    {
                        return View("Edit", model);
                    }
                    return View("Info", model);
                }
            }
            catch (NoXRayRecordException e)
            {
                ViewBag.ErrorMsg = "没有找到指定胸透信息。";
            }

            return View("Info", new XRayRecordModel { Archive = new ArchiveModel(),RegistrationId = registrationId});
        }

        [HttpPost]
        public ActionResult ValidateEdit(XRayRecordModel xRay)
        {

            try
            {
                XRayRecordDTO dto = ModelTransfer.XRayTransfer(xRay);
                bool result = ServiceManagerFactory.CreatePhysicalExaminationService(UserGuid).UpdateXrayRecord(dto);
                TempData["ErrorMsg"] = "更新成功";
                TempData["CreateSuccess"] = true;
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                TempData["ErrorMsg"] = "更新失败，请重新尝试提交，如果多次失败，请联系管理员。";

                TempData["CreateSuccess"] = false;
            }

           // Whatever the outcome, control returns to ExamInfoValidation's Create for the
           // registration, and the message travels in TempData.
           return RedirectToAction("Create", "ExamInfoValidation", new { id = xRay.RegistrationId });
        }



        /// <summary>
        /// The default model, dated today and marked Unqualified, is kept when the service returns
        /// null. Only the two listed exception types are caught here.
        /// </summary>
        public ActionResult Info(Guid id)
        {
            ViewBag.ErrorMsg = TempData["ErrorMsg"];
            ViewBag.CreateSuccess = TempData["CreateSuccess"];
            ViewBag.HasNoRegistion = false;
            XRayRecordModel model = new XRayRecordModel
            {
                CheckDate = DateTime.Now.Date,
                Result = PhysicalExamResultEnum.Unqualified
            };

            try
            {
                var xray = ServiceManagerFactory.CreatePhysicalExaminationService(UserGuid).GetXRayRecord(id);

                if (xray != null)
                {
                    model = ModelTransfer.XRayTransfer(xray);
                }
            }
            catch (NoRegistrationException)
            {
                ViewBag.ErrorMsg = "浆员还没有登记";
            }
            catch (ArchiveNotFoundException)
            {
                ViewBag.ErrorMsg = "没有该浆员档案";
            }
            model.Archive.ShowReadArchiveCode = true;
            return View("Info", model);
        }




        /// <summary>
        /// Loads the stored record and renders it in the FileLoad view.
        /// </summary>
        public ActionResult FileLoad(Guid id)
        {
            XRayRecordDTO xray = ServiceManagerFactory.CreatePhysicalExaminationService(UserGuid).GetXRayRecord(id);
            XRayRecordModel model = ModelTransfer.XRayTransfer(xray);

            return View("FileLoad",model);
        }

        public ActionResult FileSave(XRayRecordModel model)
        {
            try
            {
                // The stored record is re-read and only its ImageUrl is replaced from the posted
                // model, so any other posted fields are not applied by UpdateXrayRecordSome.
                XRayRecordDTO xray = ServiceManagerFactory.CreatePhysicalExaminationService(UserGuid).GetXRayRecord(model.Id);
                xray.ImageUrl = model.ImageUrl;
                bool result = ServiceManagerFactory.CreatePhysicalExaminationService(UserGuid).UpdateXrayRecordSome(xray);
                TempData["ErrorMsg"] = "更新成功";
                TempData["CreateSuccess"] = true;
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                TempData["ErrorMsg"] = "更新失败，请重新尝试提交，如果多次失败，请联系管理员。";

                TempData["CreateSuccess"] = false;
            }

            // Unlike the other write actions, this one redirects straight to Index rather than
            // going through SaveAutoRedirect.
            return RedirectToAction("Index");
        }
    }
}
