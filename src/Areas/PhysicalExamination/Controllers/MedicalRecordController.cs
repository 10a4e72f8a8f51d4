/*
 * Serves the medical-history inquiry pages of the physical examination area: a paged list,
 * preparing and saving a new record for a donor archive, editing, correcting a record during
 * exam-info validation, viewing and deleting. Create finds the archive by the first non-blank
 * identifier, loads today's registration, decides through several checks whether a new record may
 * be entered, and builds the question list from configuration; Save repeats the same-day duplicate
 * check before writing. Both decide whether face capture applies from the
 * MedicalRecordBiometricRecognitionType setting, the MedicalBiometric cookie written by SetCookie,
 * and any FingerIgnore row for the registration. Outcome messages travel through TempData across
 * the redirect to Index or Create.
 */
using CALNELIA.DTO.Plasma;
using CALNELIA.DTO.Plasma.Face;
using CALNELIA.DTO.Plasma.PhysicalInfo;
using CALNELIA.Service.Plasma;
using CALNELIA.Utility.Exception;
using CALNELIA.Web.Areas.PhysicalExamination.Models;
using CALNELIA.DTO;
using CALNELIA.DTO.Plasma.PersonalInfo;
using CALNELIA.DTO.Plasma.SysOptionLog;
using CALNELIA.Web.Models;
using CALNELIA.Database;
using CALNELIA.Database.Entity;
using CALNELIA.Service;
using CALNELIA.Utility.Enum;
using CALNELIA.Web.Areas.Regist.Models;
using Microsoft.Ajax.Utilities;
using NLog;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Web.Mvc;
using System.Web.WebPages;
using CALNELIA.Utility;
using CALNELIA.Utility.Face;

namespace CALNELIA.Web.Areas.PhysicalExamination.Controllers
{
    /// <summary>
    /// Controller for medical-history records; the base class and ViewPower at the end govern which
    /// permissions reach these actions.
    /// </summary>
    public class MedicalRecordController : PhysicalExamBaseController
    {
        /// <summary>
        /// The service filters by the model's criteria, date range, card, station and supply fields
        /// and returns one page chosen by Offset and Limit, while the out parameter carries the
        /// unpaged match count.
        /// </summary>
        public ActionResult Index(QueryPhysicalExamModel model)
        {
            var total = 0;
            var medicalRecordDtos = ServiceManagerFactory.CreatePhysicalExaminationService(UserGuid).GetMedicalRecords(model.Crteria,
                model.From, model.To, model.Offset, model.Limit, out total,model.CardSn,model.Station,model.SupplySn);

            var records = ModelTransfer.MedicalRecordsTransfer(medicalRecordDtos);

            // The total is written back into the query model so the view can build paging from the
            // same object it echoes back as ViewBag.QueryModel.
            model.Total = total;

            // TempData set by the Edit and Delete posts survives one redirect; reading it here
            // consumes it, so the message shows once.
            ViewBag.ErrorMsg = TempData["ErrorMsg"];
            ViewBag.CreateSuccess = TempData["CreateSuccess"];
            ViewBag.medicalRecords = records;
            ViewBag.QueryModel = model;
            return View();
        }

        /// <summary>
        /// The identifiers arrive in the request body; the action always renders the Create view,
        /// with ViewBag.CanCreateRecords and ViewBag.Message telling the page whether entry is
        /// allowed and why not.
        /// </summary>
        public ActionResult Create([System.Web.Http.FromBody] IdsModel ids)
        {
            //判断是否有人脸照片验证弹出框cookie
            if (Request.Cookies["MedicalBiometric"] != null)
            {
                // An existing cookie value is HTML-encoded before use, so the later comparison is
                // against the encoded string "1".
                TempData["Biometric"] = Server.HtmlEncode(Request.Cookies["MedicalBiometric"].Value);
            }
            else
            {
                //第一次进来将其置为1
                Response.Cookies["MedicalBiometric"].Value = "1";
                // With no cookie yet, the response cookie and the status both start at 1, so a
                // first visit with setting 3 asks for face verification.
                TempData["Biometric"] = 1;
            }

            //0，跳过人脸验证；1，使用人脸验证；3手动操作
            string BiometricStatus = TempData["Biometric"].ToString();
            // Setting value 1 always asks for a face photo, 3 asks only when the cookie status is
            // "1", and any other value skips the face lookup below.
            var MedicalRecordBiometricRecognitionType = ServiceManagerFactory.CreateSettingService(UserGuid).GetIntValue(SettingKeyEnum.MedicalRecordBiometricRecognitionType.ToString());
            ViewBag.MedicalRecordBiometricRecognitionType = MedicalRecordBiometricRecognitionType;

            // The question list starts empty so the configuration loop below can fill it.
            var medicalRecordModel = new MedicalRecordModel()
            {
                SubMedicalRecords = new List<SubMedicalRecordModel>(),
            };
            var archiveModel = new ArchiveModel();
            // This is set to true only as the last step of the try block, so any exception caught
            // below leaves it false.
            ViewBag.HasNoRegistion = false;

            // The flag becomes true only after an archive and today's registration are both found;
            // every later check can only turn it back to false.
            var flag = false; //判断是否可以进入创建阶段

            try
            {
                ArchiveDTO archiveModelDto = null;
                // Lookup priority is IdNum, then PlasmaCard, then ArchiveCode, then SupplyNum, and
                // only the first non-blank one is used; with all four blank no lookup runs and the
                // form opens with an empty archive but still loads the questions.
                if (!ids.IdNum.IsNullOrWhiteSpace() && !ids.IdNum.IsEmpty())
                {
                    archiveModelDto = ServiceManagerFactory.CreateArchiveService(UserGuid).GetArchiveByIdNum(ids.IdNum);
                }
                else if (!ids.PlasmaCard.IsNullOrWhiteSpace() && !ids.PlasmaCard.IsEmpty())
                {
                    archiveModelDto = ServiceManagerFactory.CreateArchiveService(UserGuid).GetArchiveByPlasmaCard(ids.PlasmaCard);
                }
                else if (!ids.ArchiveCode.IsNullOrWhiteSpace() && !ids.ArchiveCode.IsEmpty())
                {
                    archiveModelDto = ServiceManagerFactory.CreateArchiveService(UserGuid).GetArchiveByArchiveCode(ids.ArchiveCode);
                }
                else if(!ids.SupplyNum.IsNullOrWhiteSpace() && !ids.SupplyNum.IsEmpty())
                {
                    archiveModelDto = ServiceManagerFactory.CreateArchiveService(UserGuid).GetArchiveBySupplyNum(ids.SupplyNum);
                }

                if (archiveModelDto != null)
                {
                    ViewBag.FingerPrints = archiveModelDto.FingerPrints;
                    archiveModel = ModelTransfer.ArchiveTransfer(archiveModelDto);
                    // If this throws NoRegistrationException, the outer handler sets the "no
                    // registration today" message, and the flag stays false because it is only set
                    // after this call.
                    var registrationDto = ServiceManagerFactory.CreateRegistrationService(UserGuid).GetTodayRegistration(archiveModelDto.Id,true);
                    ViewBag.CurrentRegistration = ModelTransfer.RegistrationTransfer(registrationDto);
                    medicalRecordModel.RegistrationId = registrationDto.Id;
                    flag = true;
                    // A permanently refused donor blocks creation even though the archive and
                    // registration were found.
                    if (archiveModelDto.PlasmaStatus == PlasmaStatusEnum.Refuse)
                    {
                        ViewBag.Message = "该浆员已被永拒，无法新建病史询问记录";
                        flag = false;
                    }

                    // A missing previous record raises NoMedicalRecordException, which is
                    // swallowed, so a donor with no history passes this check.
                    try
                    {
                        //判断上一次病史询问信息是否已经过期
                        var lastModel = ServiceManagerFactory.CreatePhysicalExaminationService(UserGuid).GetLastMedicalRecord(archiveModelDto.Id);
                        // Only the date part is compared: a record expiring today is still valid,
                        // one that expired yesterday sets the message but leaves the flag
                        // unchanged.
                        if (lastModel.ExpireDate < DateTime.Now.Date)
                        {
                            ViewBag.Message = "该浆员的病史询问记录已过期";
                        }
                    } catch (NoMedicalRecordException e)
                    { }

                    //必须病史询问和体征信息检查都通过了才可以录入，目前是体征信息检查为可选项，如果开启了，才要求体征信息检查必须通过
                    var examInfoVal = ServiceManagerFactory.CreateSettingService(Guid.Empty).GetBoolValue(SettingKeyEnum.ExamInfoValidationEnable);
                    // The check runs only when the ExamInfoValidationEnable setting is on; then
                    // only Pass or Skip let creation continue, and any other result blocks it.
                    if (examInfoVal && registrationDto.ExamInfoValidateionResult != ExamInfoValidationResultEnum.Pass &&
                        registrationDto.ExamInfoValidateionResult != ExamInfoValidationResultEnum.Skip)
                    {
                        ViewBag.Message = "该浆员状态变更已审核，无法新建病史询问";
                        flag = false;
                    }

                    // ViewBag.Message holds a single value, so the checks overwrite one another
                    // and the later one wins; this duplicate-today message therefore replaces a
                    // refusal or expiry message set above.
                    try
                    {
                        //判断该浆员今天是否已经录入过病史信息了
                        var lastModel = ServiceManagerFactory.CreatePhysicalExaminationService(Guid.Empty).GetLastMedicalRecord(archiveModelDto.Id);
                        // A record created earlier the same calendar day blocks a second one; Save
                        // checks the same rule again before writing.
                        if (lastModel.Created.Date == DateTime.Now.Date)
                        {
                            flag = false;
                            ViewBag.Message = "该浆员今天已经录入病史询问，请勿重复录入。";
                        }
                    }
                    catch (NoMedicalRecordException e)
                    { }
                }

                // Each configured question's Text becomes the question and its Value is parsed as
                // the integer code; a repeated Text updates the existing row's code instead of
                // adding a second row, and a non-numeric Value throws and falls to the general
                // catch below.
                var questions = ServiceManagerFactory.CreateConfigurationService(UserGuid)
                    .GetConfiguratuinByGroup("MedicalRecordQuestion");
                foreach (var configurationDto in questions)
                {
                    var m = medicalRecordModel.SubMedicalRecords.FirstOrDefault(d => d.Question.Equals(configurationDto.Text));
                    if (m != null)
                    {
                        m.Code = Convert.ToInt32(configurationDto.Value);
                    }
                    else
                    {
                        medicalRecordModel.SubMedicalRecords.Add(new SubMedicalRecordModel
                        {
                            Question = configurationDto.Text,
                            Code = Convert.ToInt32(configurationDto.Value)
                        });
                    }
                }
                ViewBag.HasNoRegistion = true;
            }
            catch (NoRegistrationException e)
            {
                ViewBag.Message = "该用户今天没有登记";
            }
            catch (ArchiveNotFoundException e)
            {
                ViewBag.Message = "无该用户档案";
            }
            catch (Exception e)
            {
                // The exception object itself, not a text, is put into the message for the view.
                ViewBag.Message = e;
            }

            // When no archive was found this is the empty ArchiveModel created above, so the view
            // and the checks below always have an archive object.
            medicalRecordModel.Archive = archiveModel;

            #region 验证浆员有无在 浆], 因为如果 浆 是会验证不通过的

            // A FingerIgnore row for this registration with status IgnoreAduit lets the donor skip
            // face verification.
            bool isCanEnter = false; //标记浆员是否能进入献浆机

            // The FingerIgnore table is queried directly through the database context instead of
            // through a service.
            var ctx = new PowerContext();

            FingerIgnore fingerIgnoreExist = ctx
                .FingerIgnores
                .Where(e => e.RegistrationId == medicalRecordModel.RegistrationId)
                .FirstOrDefault();

            if (fingerIgnoreExist == null)
            {
                isCanEnter = false;
            }
            else
            {
                // A missing row or any status other than IgnoreAduit leaves isCanEnter false,
                // which keeps face verification required.
                isCanEnter = fingerIgnoreExist.FingerIgnoreStatus == FingerIgnoreStatusEnum.IgnoreAduit;
            }
            #endregion


            //进行人脸比对查找人脸照
            if ((MedicalRecordBiometricRecognitionType == 1 || (MedicalRecordBiometricRecognitionType == 3 && BiometricStatus == "1")) && medicalRecordModel.Archive.PersonalInfo.IDNum != null && !isCanEnter) //人脸
            {
                //在新建病史记录是获取浆员最新的人脸照
                FaceService faceService = new FaceService();
                //无时间限制
                var facePictureModel = faceService.GetPictureByCondition(medicalRecordModel.Archive.PersonalInfo.IDNum, null, FacePictureTypeEnum.Face);
                // The lookup is by ID number with no time condition and takes the face-type
                // picture; with none found, creation is blocked and the page asks for a photo
                // update.
                if (facePictureModel == null)
                {
                    ViewBag.Message = "该浆员没有人脸照，请更新";
                    flag = false;
                }
                // The picture, or null when none was found, is handed to the view for on-screen
                // comparison.
                medicalRecordModel.Archive.PersonalInfo.FacePice = facePictureModel;
            }
            //添加健康检查反应信息
            if (medicalRecordModel.Archive.Id != Guid.Empty)
            {
                //加载献浆浆员不良反应信息
                List<CollectingReactionDTO> collectingReactionDtos= ServiceManagerFactory.CreateCollectingReactionService(UserGuid).GetCollectingReactionsByArchiveId(medicalRecordModel.Archive.Id);
                // Each past reaction becomes "[yyyy-MM-dd]" followed by its item titles joined
                // with "、"; a reaction with no start date yields an empty "[]" prefix, and entries
                // are then joined with ";" into one string.
                var reactions =
                    collectingReactionDtos.Select(
                        x =>
                            string.Format("[{0}]{1}", x.ReactionStart?.ToString("yyyy-MM-dd"),
                                string.Join("、",
                                    x.CollectingReactionItems.Select(r => r.ReactionTitle))));
                ViewBag.Reactions = string.Join(";", reactions);
               
            }
            // The archive-code reader is always shown on this page, whether or not an archive was
            // loaded.
            medicalRecordModel.Archive.ShowReadArchiveCode = true;
            // ArchiveId is posted back to Save, which uses it for the same-day duplicate check and
            // for the operation log.
            medicalRecordModel.ArchiveId = archiveModel.Id;
            ViewBag.CanCreateRecords = flag;
            // The view name is given explicitly because Save also sends the user back to Create
            // after each attempt.
            return View("Create", medicalRecordModel);
        }

        /// <summary>
        /// 获取编辑病史信息的界面
        /// </summary>
        /// <param name="id">病史id</param>
        /// <returns></returns>
        public ActionResult Edit(Guid id)
        {
            // Both a null result and NoMedicalRecordException fall through to an empty model with
            // an empty archive, so the view can still render; only the exception sets an error
            // text.
            try
            {
                var medicalRecordDto = ServiceManagerFactory.CreatePhysicalExaminationService(UserGuid).GetMedicalRecordById(id);
                if (medicalRecordDto != null)
                {
                    var medicalRecordModel = ModelTransfer.MedicalRecordTransfer(medicalRecordDto, true);

                    return View(medicalRecordModel);
                }
            }
            catch (NoMedicalRecordException e)
            {
                ViewBag.ErrorMsg = "没有找到指定病史记录。";
            }

            return View(new MedicalRecordModel()
            {
                Archive = new ArchiveModel(),
            });
        }

        /// <summary>
        /// 保存修改后的
        /// </summary>
        /// <param name="medicalRecordModel"></param>
        /// <returns></returns>
        [HttpPost]
        public ActionResult Edit(MedicalRecordModel medicalRecordModel)
        {
            try
            {
                // Model2DTO stamps Created with the current time and copies the posted sub records
                // with their ids so the service can match them.
                var medicalRecordDto = Model2DTO(medicalRecordModel);
                foreach (var medicalDto in medicalRecordDto.SubMedicalRecords)
                {
                    // Every sub record gets the current time as its update time, whether or not
                    // its answer changed.
                    medicalDto.Updated = DateTime.Now;
                }
                bool isSuccess = ServiceManagerFactory.CreatePhysicalExaminationService(UserGuid).UpdateMedicalRecord(medicalRecordDto);

                // The "ErrorMsg" key carries success text too; CreateSuccess tells Index whether
                // to show it as a success.
                TempData["ErrorMsg"] = "更新成功";
                TempData["CreateSuccess"] = true;
            }
            catch (Exception e)
            {
                // Any exception from mapping or updating is logged and turned into a generic
                // failure message instead of an error page.
                Log.Error(e);
                TempData["ErrorMsg"] = "更新失败，请重新尝试提交，如果多次失败，请联系管理员。";
                TempData["CreateSuccess"] = false;
            }

            return SaveAutoRedirect("Index");
        }

        /// <summary>
        /// 体征检查整改页面
        /// </summary>
        /// <param name="recordId"></param>
        /// <param name="registrationId"></param>
        /// <param name="modifiedRecordId"></param>
        /// <returns></returns>
        public ActionResult ValidateEdit(Guid recordId, Guid registrationId, Guid? modifiedRecordId)
        {
            // These flags switch the Edit or Info view into validation-correction mode;
            // ModifiedRecordId is null when nothing was corrected yet.
            ViewBag.IsValidateEdit = true;
            ViewBag.ModifiedRecordId = modifiedRecordId;
            try
            {
                var medicalRecordDto =
                    ServiceManagerFactory.CreatePhysicalExaminationService(UserGuid).GetMedicalRecordById(recordId);
                if (medicalRecordDto != null)
                {
                    var medicalRecordModel = ModelTransfer.MedicalRecordTransfer(medicalRecordDto, true);
                    // The registration id from the route replaces the record's own value so the
                    // post can return to that registration's validation page.
                    medicalRecordModel.RegistrationId = registrationId;
                    // The editable form opens only when the record allows modification and no
                    // corrected record exists yet; otherwise the read-only Info view is shown.
                    if (medicalRecordModel.CanModify && !modifiedRecordId.HasValue)
                    {
                        return View("Edit", medicalRecordModel);
                    }
                    else
                    {
                        return View("Info", medicalRecordModel);
                    }
                }
            }
            catch (NoMedicalRecordException e)
            {
                ViewBag.ErrorMsg = "没有找到指定病史记录。";
            }

            // A null result or a missing record falls back to Info with an empty model.
            return View("Info", new MedicalRecordModel()
            {
                Archive = new ArchiveModel(),
            });
        }

        [HttpPost]
        public ActionResult ValidateEdit(MedicalRecordModel model)
        {
            try
            {
                // Same mapping and timestamping as the Edit post.
                var medicalRecordDto = Model2DTO(model);
                foreach (var medicalDto in medicalRecordDto.SubMedicalRecords)
                {
                    medicalDto.Updated = DateTime.Now;
                }
                bool isSuccess = ServiceManagerFactory.CreatePhysicalExaminationService(UserGuid).UpdateMedicalRecord(medicalRecordDto);
                TempData["ErrorMsg"] = "更新成功";
                TempData["CreateSuccess"] = true;
            }
            catch (Exception e)
            {
                Log.Error(e);
                TempData["ErrorMsg"] = "更新失败，请重新尝试提交，如果多次失败，请联系管理员。";
                TempData["CreateSuccess"] = false;
            }

            // The redirect goes back to the validation page of this registration whether the
            // update succeeded or failed; the TempData message tells which.
            return RedirectToAction("Create", "ExamInfoValidation", new { id = model.RegistrationId });
        }

        /// <summary>
        /// 删除病史
        /// </summary>
        /// <param name="id">病史id</param>
        /// <returns></returns>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Delete(Guid id)
        {
            try
            {
                // A false result and a missing record both report failure through TempData; other
                // exceptions are not caught here.
                bool res = ServiceManagerFactory.CreatePhysicalExaminationService(UserGuid).DeleteMedicalRecord(id);
                if (res)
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
            catch (NoMedicalRecordException e)
            {
                TempData["ErrorMsg"] = "没有找到指定病史信息";
                TempData["CreateSuccess"] = false;
            }

            return SaveAutoRedirect("Index");
        }

        /// <summary>
        /// 保存病史
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPost]
        public ActionResult Save(MedicalRecordModel model)
        {
            // The same setting as in Create decides whether a face photo is stored with the new
            // record.
            var method = ServiceManagerFactory.CreateSettingService(UserGuid).GetIntValue(SettingKeyEnum.MedicalRecordBiometricRecognitionType.ToString());

            var physicalService = ServiceManagerFactory.CreatePhysicalExaminationService(UserGuid);
            #region 检测该用户如果今天已经录入过病史询问信息了，那么不允许保存
            // The setting gives the validity period in days used to compute ExpireDate below.
            var validDay = ServiceManagerFactory.CreateSettingService(UserGuid).GetIntValue(SettingKeyEnum.ExamInfoValidityPeriod.ToString());
            try
            {
                //判断今天是否已经录入过病史询问信息
                var lastModel = physicalService.GetLastMedicalRecord(model.ArchiveId);
                // A record created earlier today stops the save before anything is written,
                // including the face photo.
                if (lastModel.Created.Date == DateTime.Now.Date)
                {
                    TempData.Add("message", "该浆员今天已录入了病史询问结果，请勿重复录入");
                    return SaveAutoRedirect("Create");
                }
            }
            catch (NoMedicalRecordException e)
            {}
            #endregion

            #region 验证浆员有无在 浆], 因为如果 浆 是会验证不通过的

            // This is the same FingerIgnore check as in Create, but keyed by the RegistrationId
            // posted back from the form.
            bool isCanEnter = false; //标记浆员是否能进入献浆机

            var ctx = new PowerContext();

            FingerIgnore fingerIgnoreExist = ctx
                .FingerIgnores
                .Where(e => e.RegistrationId == model.RegistrationId)
                .FirstOrDefault();

            if (fingerIgnoreExist == null)
            {
                isCanEnter = false;
            }
            else
            {
                isCanEnter = fingerIgnoreExist.FingerIgnoreStatus == FingerIgnoreStatusEnum.IgnoreAduit;
            }
            
            #endregion


            bool useFace = false; //标记是否需要保存人脸照
            string pictureId = "";
            // Setting 1 stores a face photo unless the FingerIgnore check allows entry.
            if (method == 1 && !isCanEnter)
            {
                useFace = true;
            }
            // With setting 3 a missing cookie means no photo, whereas Create treats a missing
            // cookie as 1; only an encoded value of "1" turns it on.
            if (method == 3 && !isCanEnter)
            {
                if (Request.Cookies["MedicalBiometric"] != null)
                {
                    string BiometricStatus = Server.HtmlEncode(Request.Cookies["MedicalBiometric"].Value).ToString();
                    if (BiometricStatus == "1")
                        useFace = true;
                }
            }
            //人脸验证方式为使用，或者人脸验证方式为手动操作但是cookie属性为使用时，则使用
            if (useFace)
            {
                var faceService = new FaceService();
                bool picResult = false;
                // The captured base64 image is stored as a Registration-type picture and its id
                // comes back through pictureId for the comparison record below.
                picResult = faceService.InsertPic(model.Archive.PersonalInfo.IDNum, FacePictureTypeEnum.Registration, model.Archive.PersonalInfo.PictureBase64, out pictureId);
                // A failed picture save ends the action before the medical record is created.
                if (!picResult)
                {
                    TempData.Add("message", "病史询问创建失败，人脸图片保存错误");
                    return SaveAutoRedirect("Create");
                }
            }

            //转换
            var medicalRecordDto = Model2DTO(model);
            // Server time replaces the posted collection and update times.
            medicalRecordDto.DateCollected = DateTime.Now;
            medicalRecordDto.Updated = DateTime.Now;
            // Expiry is today's midnight plus the configured days: 30 gives midnight thirty days
            // on, 0 gives today, and Create's expiry check, which compares against today's date,
            // still treats that record as valid for the rest of today.
            medicalRecordDto.ExpireDate = DateTime.Now.Date.AddDays(validDay);
            medicalRecordDto.Status = AvailableOrNotEnum.Available;
            // The branch comes from the current user's department, overriding the value that
            // Model2DTO copied from the form.
            medicalRecordDto.BranchCode = User.User.DeptCode;
            foreach (var medicalDto in medicalRecordDto.SubMedicalRecords)
            {
                medicalDto.Updated = DateTime.Now;
            }
            //保存
            var res = physicalService.CreateMedicalRecord(medicalRecordDto);
            // A failure to store the face comparison is only logged; the medical record already
            // exists and is kept.
            try
            {
                // The comparison record links to the new record through EventId, with the posted
                // score and the stored picture id.
                if (useFace)
                {
                    //保存到人脸 对比记录
                    bool createdResult = ServiceManagerFactory.CreateFaceDiscernRecordService(UserGuid).CreateFaceDiscernRecord(new FaceDiscernRecordDto
                    {
                        EventId = res.Id,
                        Score = model.Score,
                        FaceType = FacePictureTypeEnum.Registration,
                        Created = DateTime.Now,
                        CreatorId = UserGuid,
                        ImgUrl = pictureId
                    });
                }
            }
            catch (Exception e)
            {
                Log.Error(e.Message);
            }

            // The saved record's archive is mapped again for the view.
            var archiveDTO = res.Archive;
            var archiveModel = ModelTransfer.ArchiveTransfer(archiveDTO);
            ViewBag.Archive = archiveModel;
            TempData.Add("message", "新建成功");

            // 写入操作日志
            try
            {
                // The log text takes its donor details from the latest registration of this
                // archive; a missing plasma card appears as "无".
                CALNELIA.DTO.Plasma.RegistrationDTO cr = ServiceManagerFactory.CreateRegistrationService(UserGuid).GetLastRegistration(model.ArchiveId, true);

                var sysLogService = ServiceManagerFactory.CreateSysOptionLogService(UserGuid);
                var sysLogOption = sysLogService.GetLogOptionDto(SysOptionLogTypeEnum.MedicalRecord, false);

                sysLogOption.LogContent = string.Format("账号{0}在{1}新建了病史询问，病史信息【身份证：{2}，姓名：{3}，供浆证号：{4}，供浆流水号：{5}】", User.UserName, DateTime.Now.ToString(), cr.Archive.PersonalInfo.IDNum, cr.Archive.PersonalInfo.Name, cr.Archive.PlasmaCard ?? "无", cr.SupplyNum);

                sysLogService.CreateSysOptionLog(sysLogOption);
            }
            catch (Exception ex)
            {
                // Logging failures are recorded and never undo the saved record or change the
                // redirect.
                Log.Error("记录录病史询问操作日志失败:" + ex.Message);
            }

            return SaveAutoRedirect("Create");
        }

        /// <summary>
        /// 获取病史详情
        /// </summary>
        public ActionResult Info(Guid id)
        {
            // An empty sub-record list lets the Info view render even when the lookup fails or
            // throws.
            var medicalRecordModel = new MedicalRecordModel()
            {
                SubMedicalRecords = new List<SubMedicalRecordModel>(),
            };
            try
            {
                var medicalRecordDto = ServiceManagerFactory.CreatePhysicalExaminationService(UserGuid).GetMedicalRecordById(id);
                if (medicalRecordDto != null)
                {
                    medicalRecordModel = ModelTransfer.MedicalRecordTransfer(medicalRecordDto, true);

                    FaceService faceService = new FaceService();
                    // The Registration-type picture is looked up by ID number together with the
                    // record's Created time; when none is found the face field is left unset.
                    var facePictureModel = faceService.GetPictureByCondition(medicalRecordModel.Archive.PersonalInfo.IDNum, medicalRecordModel.Created, FacePictureTypeEnum.Registration);
                    if (facePictureModel != null)
                    {
                        medicalRecordModel.Archive.PersonalInfo.FacePice = facePictureModel;
                    }
                }
            }
            catch (NoRegistrationException e)
            {
                ViewBag.Message = "该用户今天没有登记";
            }
            catch (ArchiveNotFoundException e)
            {
                ViewBag.Message = "无该用户档案";
            }
            catch (Exception e)
            {
                // As in Create, the exception object itself becomes the message.
                ViewBag.Message = e;
            }

            return View("Info", medicalRecordModel);
        }

        /// <summary>
        /// Copies the posted form model into a DTO for the service; Created is always the current
        /// time, and each sub record carries question, answer, update time, parent id and its own
        /// id, but not its code.
        /// </summary>
        private MedicalRecordDTO Model2DTO(MedicalRecordModel model)
        {
            var medicalRecordDto = new MedicalRecordDTO()
            {
                ArchiveId = model.ArchiveId,
                DateCollected = model.DateCollected,
                Created = DateTime.Now,
                CreatedOrgid = model.CreatedOrgName,
                Doctor = model.Doctor,
                PermittedDoctor = model.PermittedDoctor,
                ExpireDate = model.ExpireDate,
                Remark = model.Remark,
                Result = model.Result,
                ImageUrl = model.ImageUrl,
                Status = model.StatusEnum,
                Updated = model.Updated,
                SubMedicalRecords = new List<SubMedicalRecordDTO>(),
                PrintDate = model.PrintDate,
                PrintOperator = model.PrintOperator,
                Id = model.Id,
                BranchCode = model.BranchCode,
                Accendant = model.Accendant
            };
            // A null SubMedicalRecords list on the posted model makes this loop throw a
            // NullReferenceException.
            foreach (var subModel in model.SubMedicalRecords)
            {
                var subDto = new SubMedicalRecordDTO()
                {
                    Question = subModel.Question,
                    Result = subModel.Result,
                    Updated = subModel.Update,
                    MedicalRecorId = subModel.MedicalRecorId,
                    Id = subModel.Id,
                };
                medicalRecordDto.SubMedicalRecords.Add(subDto);
            }
            return medicalRecordDto;
        }

        /// <summary>
        /// Builds a form model from a stored record; each answer's code comes from the
        /// configuration entry whose Value equals the stored question, with that entry's Text
        /// parsed as an integer, and 0 when nothing matches.
        /// </summary>
        private MedicalRecordModel DTO2Model(MedicalRecordDTO dto, IList<ConfigurationDTO> question)
        {
            var medicalRecordModel = new MedicalRecordModel()
            {
                ArchiveId = dto.ArchiveId,
                Result = dto.Result,
                DateCollected = dto.DateCollected,
                Created = dto.Created,
                Updated = dto.Updated,
                CreatedOrgName = dto.CreatedOrgid,
                ImageUrl = dto.CreatedOrgid,
                Doctor = dto.Doctor,
                ExpireDate = dto.ExpireDate,
                Remark = dto.Remark,
                StatusEnum = dto.Status,
                BranchCode = dto.BranchCode,
                SubMedicalRecords = new List<SubMedicalRecordModel>()
            };
            foreach (var dtoSubMedicalRecord in dto.SubMedicalRecords)
            {
                var code = 0;
                var temp = question.FirstOrDefault(d => d.Value.Equals(dtoSubMedicalRecord.Question));
                if (temp != null) code = Convert.ToInt32(temp.Text);
                var subMedicalRecordModel = new SubMedicalRecordModel()
                {
                    Id = dtoSubMedicalRecord.Id,
                    Question = dtoSubMedicalRecord.Question,
                    MedicalRecorId = dtoSubMedicalRecord.MedicalRecorId,
                    Update = dtoSubMedicalRecord.Updated,
                    Result = dtoSubMedicalRecord.Result,
                    Code = code,
                };
                medicalRecordModel.SubMedicalRecords.Add(subMedicalRecordModel);
            }

            return medicalRecordModel;
        }

        /// <summary>
        /// Lists the permission names that give access to this controller's pages.
        /// </summary>
        public override string ViewPower => "MedicalView,ExamInfoValidation";
        /// <summary>
        /// 记录生物验证弹出框cookie
        /// </summary>
        /// <returns></returns>
        /// <param name="Biometric">人脸验证状态值0,1</param>
        [System.Web.Mvc.HttpPost]
        public ActionResult SetCookie(string Biometric)
        {
            // Writes the posted value into the MedicalBiometric cookie that Create and Save read
            // to decide whether face verification applies under setting 3; the response is an
            // empty JSON string.
            Response.Cookies["MedicalBiometric"].Value = Biometric;
            return Json("");
        }
    }
}
