/*
 * Runs the pre-collection check for plasma donors. Index lists collecting registrations. Create
 * finds a donor archive, works through the permit, registration, HB, hepatitis B antibody and
 * face-picture checks, and fills ViewBag for the check page. FingerPrint receives the posted
 * check: it may save a face picture, marks the registration with SetCollectingAvailable, writes
 * logs, sets print and message values in TempData, confirms the queue call, and redirects to
 * Create, which reads ErrorMsg and CreateSuccessed back out of TempData. SetCookie stores the
 * biometric mode in the ValidationBiometric cookie, and both Create and FingerPrint read it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Web.Mvc;
using Microsoft.Ajax.Utilities;
using CALNELIA.DTO;
using CALNELIA.DTO.Plasma;
using CALNELIA.DTO.Plasma.Vaccine;
using CALNELIA.Utility.Exception;
using CALNELIA.Service;
using CALNELIA.Utility;
using CALNELIA.Utility.CallQueue;
using CALNELIA.Utility.Enum;
using CALNELIA.Utility.Face;
using CALNELIA.Utility.Helper;
using CALNELIA.Web.Areas.BloodTest.Models;
using CALNELIA.Web.Areas.Regist.Models;
using CALNELIA.Web.Areas.Sampling.Models;
using CALNELIA.Web.Areas.Vaccine.Models;
using CALNELIA.Web.Models;
using CALNELIA.DTO.Plasma.BloodSampleMgmt;
using CALNELIA.DTO.Plasma.Face;
using CALNELIA.DTO.Plasma.PersonalInfo;
using CALNELIA.DTO.Plasma.PhysicalInfo;
using CALNELIA.Database;
using CALNELIA.Database.Entity;
using CALNELIA.DTO.Plasma.SysOptionLog;
using CALNELIA.Service.Plasma;
using Newtonsoft.Json;

namespace CALNELIA.Web.Areas.Collecting.Controllers
{
    /// <summary>
    /// 采前核查控制器
    /// </summary>
    public class ValidationController : CollectingBaseController
    {
        /// <summary>
        /// Overrides the base controller's ViewPower with this controller's key.
        /// </summary>
        public override string ViewPower
        {
            get { return "ValidationView"; }
        }

        /// <summary>
        /// 核查列表
        /// </summary>
        /// <returns></returns>
        public ActionResult Index(QueryArchiveBaseModel model)
        {
            int total;
            // Reads the wrist-strap setting. The SettingDTO passed with it describes the key and
            // carries the value "false". The result both filters the registration query and tells
            // the view whether to show electrophoresis sample info.
            var useWristStrap = ServiceManagerFactory.CreateSettingService(UserGuid).GetBoolValue(SettingKeyEnum.UseWristStrap, new SettingDTO
            {
                Key = SettingKeyEnum.UseWristStrap.ToString(),
                Value = "false",
                Type = SettingTypeEnum.Bool,
                Title = SettingKeyEnum.UseWristStrap.ToDescription(),
                Description = SettingKeyEnum.UseWristStrap.ToDescription()
            });
            // Fetches one page of registrations using Offset and Limit, and writes the full match
            // count to total through the out parameter.
            IList<RegistrationDTO> registrationList = ServiceManagerFactory.CreateRegistrationService(UserGuid).GetAllCollectingRegistration(model.Crteria, model.From, model.To, model.Offset, model.Limit, out total, model.CardSn, model.Station, useWristStrap, model.SupplySn);
            IList<RegistrationModel> registrations = new List<RegistrationModel>();
            // Converts each DTO into the view model the list page binds to.
            foreach (var item in registrationList)
            {
                registrations.Add(ModelTransfer.RegistrationTransfer(item));
            }
            
                
            // Stores the full count, not the page size, so the view can page through the results.
            model.Total = total;
            
            // These TempData values come from FingerPrint's redirect, so a result message survives
            // a visit to the list page.
            ViewBag.ErrorMsg = TempData["ErrorMsg"];
            ViewBag.CreateSuccessed = TempData["CreateSuccessed"];
            ViewBag.ShowSpepSampleInfoInValidation = useWristStrap;
            ViewBag.Registrations = registrations;
            ViewBag.QueryModel = model;
            return View();
        }

        /// <summary>
        /// 验证
        /// </summary>
        /// <param name="ids">客户输入的身份，生成供浆卡信息</param>
        /// <returns></returns>
        public ActionResult Create(IdsModel ids)
        {
            // errorMsg starts as null and can be filled by the archive status check and then by
            // ValidateCollectingPermit through its ref parameter.
            string errorMsg = null;
            bool permission;
            try
            {
                string biometricId;
                // The cookie holds the biometric mode set by SetCookie; its value is HTML-encoded
                // before use.
                if (Request.Cookies["ValidationBiometric"] != null)
                {
                    TempData["Biometric"] = Server.HtmlEncode(Request.Cookies["ValidationBiometric"].Value);
                }
                else
                {
                    // With no cookie, the mode defaults to "1". In recognition type 3 that turns
                    // face handling on, both here and in FingerPrint.
                    Response.Cookies["ValidationBiometric"].Value = "1";
                    TempData["Biometric"] = 1;
                }

                // Copied to a string so it can be compared with "1" in the face-picture condition
                // further down.
                biometricId = TempData["Biometric"].ToString();

                #region 获得显示数据

                //是否开启叫号
                var settingService = ServiceManagerFactory.CreateSettingService(UserGuid);
                var regiterCalling = settingService.GetBoolValue(SettingKeyEnum.RegiterCalling);
                ViewBag.CanCalling = regiterCalling;

                // With calling on, the view gets the queue named by station code plus "_Plasma"
                // and a MAC made from station code plus user id. FingerPrint posts the same queue
                // and MAC when it confirms a call.
                if (regiterCalling)
                {
                    //叫号信息
                    CallQueueService callservice = new CallQueueService();
                    //获取叫号号码
                    int? queuenumbers = callservice.GetClientQueueNumber(ConfigHelper.StationCode + "_Plasma");
                    var callmodel = new CallModel
                    {
                        Queue = ConfigHelper.StationCode + "_Plasma",
                        Token = ConfigHelper.CallingToken,
                        MAC = ConfigHelper.StationCode + "_" + UserGuid,
                        QueueNumbers = queuenumbers,
                        QueueName = "核查室"
                    };

                    ViewBag.CallModel = callmodel;
                }

                // The code treats recognition type 1 as face handling every time, and type 3 as
                // face handling only when the cookie value is "1".
                int bidetect = settingService.GetIntValue(SettingKeyEnum.BiometricRecognitionType.ToString());
                ViewBag.ValidationBiometricRecognitionType = bidetect;

                //获取提示信息
                ViewBag.ErrorMsg = TempData["ErrorMsg"];

                //采前核查完成
                ViewBag.CreateSuccessed = TempData["CreateSuccessed"];

                var registrationService = ServiceManagerFactory.CreateRegistrationService(UserGuid);

                #endregion

                #region 获得数据库中的数据转Model并显示

                //验证是否校验
                if (ids.Valid == false)
                {
                    // When ids.Valid is false, the page renders an empty ArchiveModel with the
                    // NotValidated flag set and skips every lookup.
                    ViewBag.NotValidated = true;
                    return View(new ArchiveModel());
                }

                //获得核查对象信息
                var archive = new ArchiveDTO();
                try
                {


                    // Identifiers are tried in a fixed order: ID number, then plasma card, then
                    // supply number. Only the first non-blank one is used.
                    if (!ids.IdNum.IsNullOrWhiteSpace())
                    {
                        archive = ServiceManagerFactory.CreateArchiveService(UserGuid).GetArchiveByIdNum(ids.IdNum);
                    }
                    else if (!ids.PlasmaCard.IsNullOrWhiteSpace())
                    {
                        archive = ServiceManagerFactory.CreateArchiveService(UserGuid).GetArchiveByPlasmaCard(ids.PlasmaCard);
                    }
                    else if (!ids.SupplyNum.IsNullOrWhiteSpace())
                    {
                        archive = ServiceManagerFactory.CreateArchiveService(UserGuid).GetArchiveBySupplyNum(ids.SupplyNum);
                    }

                    // An archive whose Id is Guid.Empty sends the user back to the bare Create
                    // page.
                    if (archive.Id == Guid.Empty)
                    {
                        return RedirectToAction("Create");
                    }
                }
                catch (ArchiveNotFoundException)
                {
                    // An ArchiveNotFoundException from any of the three lookups ends up here.
                    ViewBag.ErrorMsg = "没有查询到该档案";
                    return View(new ArchiveModel());
                }

                //默认不忽略认证
                bool ignoreFaceDiscern = false;

                //浆证状态检查
                if (archive.ArchiveStatus != ArchiveStatusEnum.Normal || string.IsNullOrWhiteSpace(archive.PlasmaCard))
                {
                    permission = false;
                    errorMsg = @"该浆员未通过审批或者没有有效浆证号，无法采浆";
                }

                //采前核查 
                var registration = registrationService.GetLastRegistration(archive.Id,true);


                //如果已经检查过了
                if (registration.ValidationResult == ValidationStatusEnum.Qualified)
                {
                    // A qualified registration from an earlier day means the donor has not
                    // registered today. One from today means the check is already done. Both cases
                    // stop here with an empty model.
                    if (registration.Created.Date != DateTime.Now.Date)
                    {
                        ViewBag.ErrorMsg = "该浆员未进行登记。";
                    }
                    else
                    {
                        ViewBag.ErrorMsg = "该浆员已通过采前核查，请勿重复核查。";
                    }
                    return View(new ArchiveModel());
                }

                ViewBag.NotValidated = false;

                // Returns whether collection is allowed, and through its ref parameters may
                // rewrite errorMsg and ask for the biometric check to be skipped.
                permission =
                    ServiceManagerFactory.CreateValidationService(UserGuid)
                        .ValidateCollectingPermit(archive.Id, ref errorMsg, ref ignoreFaceDiscern);

                // A refused permit also turns on ignoring the biometric check, so the view does
                // not ask for a fingerprint or face check it cannot use.
                ignoreFaceDiscern = !permission || ignoreFaceDiscern;

                ViewBag.FingerPrints = archive?.FingerPrints;
                ViewBag.IgnoreFinger = ignoreFaceDiscern;
                ViewBag.HasPermit = permission;
                ViewBag.ErrorMsg = errorMsg;

                if (errorMsg == "请核对指纹信息" && !ignoreFaceDiscern)
                {
                    ViewBag.c = "";
                }

                //是否开启预约验证
                if (settingService.GetBoolValue(SettingKeyEnum.VaccineEnabled))
                {
                    // Shows the appointment flag only when the appointment date is today or
                    // earlier. A future appointment sets nothing.
                    var appointment =
                        ServiceManagerFactory.CreateAppointmentService(UserGuid).GetAppointmentByArchiveId(archive.Id);
                    if (appointment != null && DateTime.Now.Date >= appointment.AppointmentDate.Date)
                    {
                        ViewBag.HasAppointment = true;
                        ViewBag.AppointmentDate = appointment.AppointmentDate.Date;
                    }
                }

                //获得浆员检查项目内容
                var checkItems =
                    ServiceManagerFactory.CreateCollectingReactionService(UserGuid)
                        .GetCollectingReactionsByArchiveId(archive.Id);
                // Builds one entry per reaction record, formatted as "[yyyy-MM-dd]title1、title2".
                // A missing ReactionStart gives "[]". Entries are joined with ";".
                var checkItemStr = checkItems.Select(x =>
                                        string.Format("[{0}]{1}", x.ReactionStart?.ToString("yyyy-MM-dd"),
                                        string.Join("、",
                                            x.CollectingReactionItems.Select(r => r.ReactionTitle)))); //拼接item select
                ViewBag.Reactions = string.Join(";", checkItemStr);

                //是否显示电泳样本信息
                bool showSpepSampleInfo = settingService.GetBoolValue(SettingKeyEnum.UseWristStrap, new SettingDTO
                {
                    Key = SettingKeyEnum.UseWristStrap.ToString(),
                    Value = "false",
                    Type = SettingTypeEnum.Bool,
                    Title = SettingKeyEnum.UseWristStrap.ToDescription(),
                    Description = SettingKeyEnum.UseWristStrap.ToDescription()
                });

                if (showSpepSampleInfo)
                {
                    Sampling.Models.BloodSampleModel lastSpepSample = null;
                    BloodTest.Models.BloodSpepModel lastBloodSpep = null;
                    // Any exception leaves whichever of the two results was not reached as null. A
                    // missing sample therefore also leaves the blood result null, and the page
                    // still renders.
                    try
                    {
                        lastSpepSample = ModelTransfer.BloodSpepSampleTransfer( ServiceManagerFactory.CreateSamplingService(UserGuid).GetLastSampleSpep(archive.Id) );
                        lastBloodSpep = ModelTransfer.BloodSpepTransfer(ServiceManagerFactory.CreateBloodSpepService(UserGuid).GetSpepBySampleId(lastSpepSample.Id));
                    }
                    catch (Exception)
                    {

                    }
                    ViewBag.ShowSpepSampleInfoInValidation = true;
                    ViewBag.LastSpepSample = lastSpepSample;
                    ViewBag.LastBloodSpep = lastBloodSpep;
                    
                }

                //获得预约信息
                var vaccineAppointments = new List<AppointmentModel>();
                // Converts every appointment of the archive, whatever its date, for the view's
                // appointment list, unlike the date-limited flag above.
                var appointments = ServiceManagerFactory.CreateAppointmentService(UserGuid).GetAppointments(archive.Id);
                if (appointments.Count > 0)
                {
                    foreach (var appointment in appointments)
                    {
                        vaccineAppointments.Add(ModelTransfer.AppointmentTransfer(appointment));
                    }
                }
                ViewBag.Appointment = vaccineAppointments;

                #endregion


                //显示结果
                ViewBag.CurrentRegistration = ModelTransfer.RegistrationTransfer(registration);
                var archiveModel = ModelTransfer.ArchiveTransfer(archive);
                //判定是否忽略指纹或人脸认证
                bool Fingerignore = false;
                // Looks up a FingerIgnore record for this registration. Only a record in Forbidden
                // status sets Fingerignore, which turns off face handling below.
                var db = new PowerContext();
                FingerIgnore fingerignore = db.FingerIgnores.Where(e => e.RegistrationId == registration.Id).FirstOrDefault();
                if(fingerignore == null)
                {
                    Fingerignore = false;
                }
                else
                {
                    Fingerignore = fingerignore.FingerIgnoreStatus == FingerIgnoreStatusEnum.Forbidden;
                }

                // Loads the stored face photo when face handling is on for this mode, the ID
                // number is present, and there is no Forbidden ignore record. If no photo is
                // found, permission is withdrawn and the donor is asked to update it.
                if ((bidetect == 1 || (bidetect == 3 && biometricId == "1")) && archiveModel.PersonalInfo.IDNum != null && !Fingerignore)
                {
                    //获取人脸图片
                    FaceService faceService = new FaceService();
                    string base64 = faceService.GetPictureByCondition(archiveModel.PersonalInfo.IDNum,
                        type: FacePictureTypeEnum.Face);

                    if (base64 == null)
                    {
                        ViewBag.ErrorMsg = "该浆员没有人脸照，请更新";
                        ViewBag.HasPermit = false;
                    }
                    archiveModel.PersonalInfo.FacePice = base64;
                }

                // With HB commit on, collection is blocked either by a last HB result of NotNormal
                // or by having no HB record at all. Either way the page gets an empty model.
                if (settingService.GetBoolValue(SettingKeyEnum.HBCommit))
                {
                    try
                    {
                        //查询血红单采操作
                        BloodSampleHBDTO dto = ServiceManagerFactory.CreateBloodSampleHBService(UserGuid).GetLastBloodSampleHBByArchiveId(archive.Id);
                        if (dto != null && dto.HB == NormalOrNotEnum.NotNormal)
                        {
                            ViewBag.ErrorMsg = "该浆员HB异常，无法采浆";
                            return View(new ArchiveModel());
                        }
                    }
                    catch (EntityNotExistException)
                    {
                        ViewBag.ErrorMsg = "该浆员HB异常，无法采浆";
                        return View(new ArchiveModel());
                    }
                }
                // A null last plasma record leaves lastPlasmTime null, which marks a first-time
                // donor both here and in the antibody check.
                var lastPlasma = ServiceManagerFactory.CreatePlasmaService(UserGuid).GetLastPlasmasByArchiveId(archive.Id);
                string lastPlasmTime = lastPlasma?.Created.ToString("yyyy-MM-dd");
                ViewBag.LastPlasmTime = lastPlasmTime == null ? "该浆员第一次献浆" : "上次献浆时间为" + lastPlasmTime;

                #region 乙肝抗体检查

                // The hepatitis B antibody result only matters for first-time donors.
                // NotStraightAntibody sets no flag. StraightAntibody sets a low-positive warning.
                // Any other result asks for the antibody test.
                try
                {
                    HBsAgAntibodyRecordDto LastRecord =
                        ServiceManagerFactory.CreateHBsAgAntibodyRecordService().GetLastRecord(archive.Id);
                    if (lastPlasmTime == null)
                    {
                        if (LastRecord.HBsAgAntibodyResult == HBsAgRecordResultEnum.NotStraightAntibody)
                        {
                            
                        }
                        else if (LastRecord.HBsAgAntibodyResult == HBsAgRecordResultEnum.StraightAntibody)
                        {
                            ViewBag.HBsAgAntibodyLowPositiveWarning = true;
                        }
                        else
                        {
                            ViewBag.NeedHBsAgAntibody = true;
                        }
                    }
                }
                catch (NoHBsAgAntibodyRecordException)
                {
                    // A first-time donor with no antibody record at all gets a separate flag.
                    // Repeat donors without a record are let through.
                    if (lastPlasmTime == null)
                    {
                        ViewBag.NotHBsAgAntibody = true;
                    }  
                }
                

                #endregion

                return View(archiveModel);
            }
            catch (NoRegistrationException)
            {
                // Catches NoRegistrationException from the registration lookups in any of the
                // steps above.
                ViewBag.ErrorMsg = "该浆员当天未登记，请先登记。";
                return View(new ArchiveModel());
            }
        }

        /// <summary>
        /// 刷指纹时设置验证
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPost]
        public ActionResult FingerPrint(ArchiveModel model)
        {
            // Reads the recognition mode again so this post can decide on its own whether a face
            // picture must be saved.
            int bidetect = ServiceManagerFactory.CreateSettingService(UserGuid).GetIntValue(SettingKeyEnum.BiometricRecognitionType.ToString());


            RegistrationDTO registration = null;
            // This setting service is created without the user id and is used for the print and
            // electrophoresis settings further down.
            var settingService = ServiceManagerFactory.CreateSettingService();

            try
            {
                // Only today's registration counts here. If it is already qualified, the post
                // stops with a message so the check is not repeated.
                registration = ServiceManagerFactory.CreateRegistrationService(UserGuid).GetTodayRegistration(model.Id,true);

                if (registration.ValidationResult == ValidationStatusEnum.Qualified)
                {
                    TempData["ErrorMsg"] = "该浆员今日已通过了采前核查，请勿重复操作";
                    TempData["CreateSuccessed"] = false;
                    return SaveAutoRedirect("Create");
                }
            }
            catch (NoRegistrationException)
            {
                TempData["ErrorMsg"] = "该浆员当天未登记，请先登记。";
                TempData["CreateSuccessed"] = false;
                return SaveAutoRedirect("Create");
            }

            //判定是否忽略指纹或人脸认证
            bool Fingerignore = false;
            // Uses the same FingerIgnore rule as Create: only a Forbidden record turns off face
            // recording.
            var db = new PowerContext();
            FingerIgnore fingerignore = db.FingerIgnores.Where(e => e.RegistrationId == registration.Id).FirstOrDefault();
            if (fingerignore == null)
            {
                Fingerignore = false;
            }
            else
            {
                Fingerignore = fingerignore.FingerIgnoreStatus == FingerIgnoreStatusEnum.Forbidden;
            }

            bool recorded = false;
            string errMesssage = "";

            //记录人脸图片
            if (bidetect == 1 && !Fingerignore)
            {
                recorded = true;
            }

            if (bidetect == 3 && !Fingerignore)
            {
                if (Request.Cookies["ValidationBiometric"] != null)
                {
                    string tp = Server.HtmlEncode(Request.Cookies["ValidationBiometric"].Value).ToString();
                    if (tp == "1")
                        recorded = true;
                }

            }

            if (recorded)
            {
                //调用接口更新人脸图片
                FaceService faceService = new FaceService();
                bool result = false;

                // Saves the submitted picture as a Test-type photo under the ID number. The out
                // message is later stored as the record's ImgUrl.
                result = faceService.InsertPic(model.PersonalInfo.IDNum, FacePictureTypeEnum.Test, model.PersonalInfo.PictureBase64,out errMesssage);
                //保存图片失败
                if (!result)
                {
                    TempData["ErrorMsg"] = "验证失败，人脸图片保存错误";
                    // If the picture is not saved, the post returns before SetCollectingAvailable,
                    // so the registration is not marked.
                    return SaveAutoRedirect("Create");
                }
            }


            //验证
            //为了让数据库中存储的验证数据也采用一致的标准
            //会再次验证一次
            bool verified = ServiceManagerFactory.CreateValidationService(UserGuid).SetCollectingAvailable(model.Id);
            try
            {

                // Writes the check and its outcome to the operation log. A logging failure is only
                // written to the error log and does not stop the post.
                ISysOptionLogService sysOptionLogService = ServiceManagerFactory.CreateSysOptionLogService(UserGuid);
                SysOptionLogDto dto = sysOptionLogService.GetLogOptionDto(SysOptionLogTypeEnum.FrontCheck);
                dto.LogContent =
                    $"账号{User.UserName}在{DateTime.Now}进行了采前验证，验证信息【身份证：{registration.Archive.PersonalInfo.IDNum}，姓名：{registration.Archive.PersonalInfo.Name}，供浆证号：{registration.Archive.PlasmaCard ?? "无"}，供浆流水号：{registration.SupplyNum}，验证结果：{(verified ? "通过" : "未通过")}】";
                sysOptionLogService.CreateSysOptionLog(dto);
            }
            catch (Exception e)
            {
                Log.Error("记录采前核查操作日志失败:"+e.Message);
            }

            //记录人脸认证数据
            try
            {
                // Creates a face-recognition record with the submitted score, but only when a
                // picture was saved. Errors are logged and swallowed.
                if (recorded)
                {
                    bool uploadResult = ServiceManagerFactory.CreateFaceDiscernRecordService(UserGuid).CreateFaceDiscernRecord(
                        new FaceDiscernRecordDto()
                        {
                            EventId = registration.Id,
                            Score = model.Score,
                            FaceType = FacePictureTypeEnum.Test,
                            Created = DateTime.Now,
                            CreatorId = UserGuid,
                            ImgUrl = errMesssage,

                        }
                            );
                }
            }
            catch (Exception e)
            {
                Log.Error(e.Message);
            }

            // With auto print on, the next Create page gets the supply number and plasma type for
            // printing a test tube label.
            if (settingService.GetBoolValue(SettingKeyEnum.AutoPrintTestTubeAfterValidation))
            {
                TempData["AutoPrintTestTubeSupplyNum"] = registration?.SupplyNum;
                TempData["AutoPrintTestTubeType"] = registration?.PlasmaType;
            }

            string tip = "";
            // The electrophoresis print number is set only when the sampling service reports that
            // a new sample is needed for this supply number. The reserved-plasma tip is added only
            // in that case.
            if (settingService.GetBoolValue(SettingKeyEnum.AutoPrintBloodSpep))
            {
                var samplingService = ServiceManagerFactory.CreateSamplingService();
                if (samplingService.NeedNewBloodSpep(registration.SupplyNum))
                {
                    TempData["AutoPrintBloodSpepSupplyNum"] = registration.SupplyNum;

                    if (settingService.GetBoolValue(SettingKeyEnum.IsBloodSpepandReservedPlasma))
                    {
                        tip += "（温馨提示：该浆员需要电泳留样！）";
                    }
                }
            }
            TempData["AutoPrintIsRegular"] = registration?.Archive.IsRegular;

            // This message and flag are what Create and Index show after the redirect. The tip is
            // appended only on success.
            TempData["ErrorMsg"] = verified ? "验证成功，请继续操作!" + tip : "验证失败，请重新验证!";
            TempData["CreateSuccessed"] = verified;

            //验证成功后发送叫号
            var regiterCalling = ServiceManagerFactory.CreateSettingService(UserGuid).GetBoolValue(SettingKeyEnum.RegiterCalling);
            // The calling setting is read again here, and the queue confirmation is posted whether
            // or not the check passed.
            if (regiterCalling)
            {
                //调用叫号服务
                var obj = new
                {
                    queue = ConfigHelper.StationCode + "_Plasma",
                    token = ConfigHelper.CallingToken,
                    confirmValue = model.PersonalInfo.IDNum,
                    MAC = ConfigHelper.StationCode + "_" + UserGuid,
                };

                var callingurl = ConfigHelper.CallingBaseUrl + "queue/ConfirmForStation";
                var callres = HttpRequestHelper.PostRequest(callingurl, obj);
                // The response is parsed twice: first to a JSON token, whose text is then parsed
                // as CallResultModel. This accepts a body that is either an object or a JSON
                // string holding one. Only code "1" counts as a successful call.
                var callresult = JsonConvert.DeserializeObject(callres).ToString();
                var current = JsonConvert.DeserializeObject<CallResultModel>(callresult);
                if (current.code != "1")
                {
                    TempData["SamplingMessage"] = "验证成功，叫号失败，请联系系统管理员";
                }

            }


            // Every path through this post ends in a redirect to Create, which reads the TempData
            // set above.
            return SaveAutoRedirect("Create");
        }

        /// <summary>
        /// 查看采前核查
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ActionResult CheckValidation(Guid id)
        {
            try
            {
                var settingService = ServiceManagerFactory.CreateSettingService(UserGuid);
                // Loads the registration by its id together with its archive, which supplies the
                // personal info shown on the page.
                var registration = ServiceManagerFactory.CreateRegistrationService(UserGuid).GetRegistration(id,true);
                ViewBag.CurrentRegistration = ModelTransfer.RegistrationTransfer(registration);
                var archive = ModelTransfer.ArchiveTransfer(registration.Archive);
                //获取人脸图片
                FaceService faceService = new FaceService();
                // Looks up the Test-type face photo matching the registration's created time. If
                // none is found, FacePice keeps whatever ArchiveTransfer set.
                string base64 = faceService.GetPictureByCondition(archive.PersonalInfo.IDNum, registration.Created, FacePictureTypeEnum.Test);
                if (base64 != null)
                {
                    archive.PersonalInfo.FacePice = base64;
                }
                
                return View(archive);
            }
            catch (NoRegistrationException)
            {
                // A missing registration renders the page with an empty model and a message
                // instead of an error.
                ViewBag.ErrorMsg = "找不到对应的采前核查。";
                return View(new ArchiveModel());
            }
        }

        /// <summary>
        /// 设置Cookie的验证方式
        /// </summary>
        /// <param name="Biometric"></param>
        /// <returns></returns>
        [HttpPost]
        public ActionResult SetCookie(string Biometric)
        {
            // Stores the posted value as-is. Create HTML-encodes it when reading, and only the
            // value "1" turns on face handling in mode 3. The empty JSON reply just acknowledges
            // the call.
            Response.Cookies["ValidationBiometric"].Value = Biometric;
            return Json("");
        }
    }
}
