/*
 * Registers a donor visit, then shows, edits and looks up registrations through one partial MVC
 * controller. Save builds the registration record, checks for a same-day duplicate, saves a face
 * picture when settings ask for one, stores the registration, then runs follow-up steps: the
 * operation log, the face record, a copy of today's exam data, the calling queue and the
 * regular-donor flag. Outcomes go back to the Create page through TempData. SetCookie stores the
 * biometric choice that Save later reads from the "RegistBiometric" cookie. Update writes
 * TempData["Message"], and Edit shows that message after it redirects.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using CALNELIA.DTO;
using CALNELIA.DTO.Plasma.SysOptionLog;
using CALNELIA.Service;
using CALNELIA.Service.Plasma;
using CALNELIA.Utility;
using CALNELIA.Utility.Enum;
using CALNELIA.Utility.Exception;
using CALNELIA.Web.Areas.Regist.Models;
using CALNELIA.Utility.Face;
using CALNELIA.DTO.Plasma.Face;
using CALNELIA.DTO.Plasma;
using CALNELIA.DTO.Plasma.PersonalInfo;
using CALNELIA.DTO.Plasma.PhysicalInfo;
using CALNELIA.DTO.Plasma.PlasmaStorage;
using CALNELIA.Web.Models;
using NPOI.HSSF.UserModel;
using NPOI.XSSF.UserModel;
using NPOI.SS.UserModel;
using CALNELIA.Utility.Helper;
using CALNELIA.Redis;
using Newtonsoft.Json;
using CALNELIA.DTO.Plasma.Vaccine;
using System.Security.Authentication;

using NPOI.HSSF.Util;
using Quartz;
using Quartz.Impl;

namespace CALNELIA.Web.Areas.Regist.Controllers
{
    public partial class RegistrationController : RegistBaseController
    {
        /// <summary>
        /// 保存信息
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPost]
        public ActionResult Save(RegistrationModel model)
        {
            // SupplyNum is the code followed by the date as yyMMdd, so archive code "A01" gives
            // "A01" plus six digits for year, month and day. The value set here is replaced by one
            // of the two branches below. DailyOrder stays 0 until the duplicate check passes.
            RegistrationDTO registration = new RegistrationDTO()
            {
                Archive = new ArchiveDTO()
                {
                    Id = model.Archive.Id,
                },
                DateCollected = DateTime.Now,
                Created = DateTime.Now,
                Creator = User.User.Name,
                ExpiredDate = DateTime.Now.ToString("yyMMdd"),
                RegisterBranchCode = User.User.DeptCode,
                RegisterBranch = User.User.DeptName,
                RegisterType = model.RegisterType,
                SourceType = model.SourceType,
                Status = model.Status,
                SupplyNum = model.Archive.ArchiveCode + DateTime.Now.ToString("yyMMdd"),
                DailyOrder = 0,
                Updated = DateTime.Now,
                FingerIgnore = model.FingerIgnore,
                FingerIgnoreRemark = model.FingerIgnoreRemark,
                AddressFrom = model.AddressFrom,
                Chartered = model.Chartered,
                TransportFee = model.TransportFee,
            };

            // An archive with no plasma card, or one being restored, is numbered from its archive
            // code and marked as a returning record. Otherwise the number is built from the plasma
            // card.
            if (string.IsNullOrEmpty(model.Archive.PlasmaCard) || model.Archive.ArchiveStatus == ArchiveStatusEnum.RestoringRecord)
            {
                registration.SupplyNum = model.Archive.ArchiveCode + DateTime.Now.ToString("yyMMdd");
                registration.SourceType = SourceTypeEnum.ReturningRecord;
            }
            else
            {
                registration.SupplyNum = model.Archive.PlasmaCard + DateTime.Now.ToString("yyMMdd");
            }
            try
            {
                //判断登记信息是否已经存在
                bool isCreateRegistrationOnToady = ServiceManagerFactory.CreateRegistrationService(UserGuid).HasCreateRegistrationOnToday(registration);
                // A same-day duplicate stops here, before the daily counter is drawn or anything
                // is written.
                if (isCreateRegistrationOnToady)
                {
                    TempData["Registmessage"] = "该浆员今日已登记，请勿重复登记";
                    TempData["RegistSuccessed"] = false;
                    return SaveAutoRedirect("Create");
                }

                // The order number comes from the cache helper's counter under the key "SupplyNum"
                // in the temporary-data database. It is drawn only after the duplicate check, so
                // rejected attempts use no number.
                registration.DailyOrder = (Int32)CacheHelper.GetInstance().GetAutoDailyIncrease("SupplyNum", DatabaseIndexEnum.TemporaryData);
                bool isCheckedFinger = false;
                string facefileUrl = "";

                // A face setting of 1 forces face capture. A setting of 3 leaves it to the
                // operator's cookie. Any other value skips face capture. Ticking FingerIgnore
                // skips it in both cases.
                int useFace = ServiceManagerFactory.CreateSettingService(UserGuid).GetIntValue(SettingKeyEnum.HasReportedFacedetec_to_the_ker.ToString(), null);

                if (useFace == 1 && !model.FingerIgnore)
                {
                    // 如果设置为强制人脸登记
                    isCheckedFinger = true;
                }

                if (useFace == 3 && !model.FingerIgnore)
                {
                    // 如果设置为部分强制
                    if (Request.Cookies["RegistBiometric"] != null)
                    {
                        // The cookie is written by SetCookie. Only the exact value "1" turns on
                        // face capture.
                        var isFocused = Server.HtmlEncode(Request.Cookies["RegistBiometric"].Value).ToString();
                        if (isFocused == "1")
                        {
                            isCheckedFinger = true;
                        }
                    }
                }

                if (isCheckedFinger)
                {
                    //save face recorcing
                    FaceService face = new FaceService();

                    bool isInserted = false;

                    // The saved picture's URL comes back through facefileUrl and becomes ImgUrl on
                    // the face record further down.
                    isInserted = face.InsertPic(model.Archive.PersonalInfo.IDNum, FacePictureTypeEnum.Register, model.Archive.PersonalInfo.PictureBase64, out facefileUrl);

                    // On failure the method returns before any registration is created.
                    // RegistSuccessed is not set here.
                    if (!isInserted)
                    {
                        TempData["Registmessage"] = "登记失败，人脸图片保存错误";
                        return RedirectToAction("Create");
                    }
                }

                IRegistrationService registrationService = ServiceManagerFactory.CreateRegistrationService(UserGuid);

                // This result decides the calling step and the default message at the end. The
                // follow-up steps still run when it is false.
                bool registrationResult = registrationService.CreateRegistration(registration, User.User.Name);

                //新增登记信息的日志记录
                try
                {
                    // Failures in the log are caught and only written to the error log, so they
                    // never change the registration outcome.
                    ISysOptionLogService sysOptionLog = ServiceManagerFactory.CreateSysOptionLogService(UserGuid);
                    SysOptionLogDto logDto = sysOptionLog.GetLogOptionDto(SysOptionLogTypeEnum.RegistrationEdit, false);
                    logDto.LogContent = string.Format("账号{0}在{1}新建了浆员登记，登记信息【身份证：{2}，姓名：{3}，供浆证号：{4}，供浆流水号：{5}】",
                                            User.UserName, DateTime.Now.ToString(), model.Archive.PersonalInfo.IDNum, model.Archive.PersonalInfo.Name, model.Archive.PlasmaCard ?? "无", registration.SupplyNum);
                    sysOptionLog.CreateSysOptionLog(logDto);
                }
                catch (Exception ex)
                {
                    Log.Error("记录登记操作日志失败:" + ex.Message);
                }

                //save face record
                try
                {
                    if (isCheckedFinger)
                    {
                        // The registration just created is read back to get its Id, which links
                        // the face record to it as EventId.
                        var thisRegistration = registrationService.GetLastRegistration(model.Archive.Id, false);
                        bool result = ServiceManagerFactory.CreateFaceDiscernRecordService(UserGuid).CreateFaceDiscernRecord(new FaceDiscernRecordDto()
                        {
                            EventId = thisRegistration.Id,
                            Score = model.Score,
                            FaceType = FacePictureTypeEnum.Register,
                            Created = DateTime.Now,
                            CreatorId = UserGuid,
                            ImgUrl = facefileUrl
                        }
                            );
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex.Message);
                }

                //当设置开启“登记推送给体检”时
                if (ServiceManagerFactory.CreateSettingService(UserGuid).GetBoolValue(SettingKeyEnum.WhetherReceiveData))
                {
                    //登记后直接申请登记
                    try
                    {
                        // The exam record found through today's applied registration is copied
                        // onto the archive's latest registration, with fresh timestamps. A missing
                        // applied registration is only logged. Any other exception here reaches
                        // the outer catch, which reports failure.
                        var thisRegistration = ServiceManagerFactory.CreateRegistrationService(UserGuid).HasApplyRegistrationOnToday(registration.Archive.Id);
                        var arvory = ServiceManagerFactory.CreateRegistrationService(UserGuid).GetLastRegistration(registration.Archive.Id, true);
                        var p = ServiceManagerFactory.CreatePhysicalExaminationService(UserGuid).GetPhysicalExamInfoByRegistrationId(thisRegistration.Id);

                        p.Created = DateTime.Now;
                        p.Updated = DateTime.Now;
                        p.Registration.Id = arvory.Id;
                        ServiceManagerFactory.CreatePhysicalExaminationService(UserGuid).CreatePhysicalExamRecord(p, false);
                    }
                    catch (NoRegistrationException)
                    {
                        Log.Info(string.Format("Registration {0} 当天没有申请登记的信息", registration.Archive.Id));
                    }
                }
                bool isCalling = ServiceManagerFactory.CreateSettingService(UserGuid).GetBoolValue(SettingKeyEnum.CallWhendoRegist);
                // Patients are queued only when the save succeeded and the calling setting is on.
                if (registrationResult & isCalling)
                {
                    RegistrationDTO registrationInfo = ServiceManagerFactory.CreateRegistrationService(UserGuid).GetLastRegistration(registration.Archive.Id, true);        
                    string NowRoom = "";
                    // Passing both exam and blood test sends the donor to the station's plasma
                    // room queue. Any other result sends them to the exam queue.
                    if (registrationInfo.ExamResult == TestValidationResultEnum.Validated && registrationInfo.BloodTestResult == TestValidationResultEnum.Validated)
                    {
                        NowRoom = ConfigHelper.StationCode + "_Plasma";
                    }
                    else
                    {
                        NowRoom = ConfigHelper.StationCode + "_Exam";
                    }
                    var input = new
                    {
                        NowRoom=NowRoom,
                        name=model.Archive.PersonalInfo.Name,
                        Token=ConfigHelper.CallingToken,
                        GuId = model.Archive.PersonalInfo.IDNum

                    };
                    string postUrl = ConfigHelper.CallingBaseUrl + "queue/Add";
                    var resultString = HttpRequestHelper.PostRequest(postUrl, input);
                    // The response is parsed twice. The first parse gives a token, and its text is
                    // parsed again, so a JSON object and a JSON string that wraps one both reach
                    // CallResultModel.
                    string json = JsonConvert.DeserializeObject(resultString).ToString();
                    var callResult = Newtonsoft.Json.JsonConvert.DeserializeObject<CallResultModel>(json);
                    // Only code "1" counts as queued. The message set here is kept by the Peek at
                    // the end, not overwritten.
                    if (callResult.code != "1")
                    {
                        TempData["Registmessage"] = "登记成功，叫号失败，请联系系统管理员";

                    }
                    else
                    {
                        TempData["Registmessage"] = "登记成功，排队号：" + callResult.message;
                    }
                }

                // For these station codes, the regular flag depends on the days since the last
                // collection date, counted from midnight of that date. For example, 180 days sets
                // regular and 181 days clears it. If there is no earlier plasma record, the flag
                // is left unchanged.
                if (ConfigHelper.StationCode == "44003" || ConfigHelper.StationCode == "44012" || ConfigHelper.StationCode == "QA")
                {
                    PlasmaDTO lastPlasmaDTO = ServiceManagerFactory.CreatePlasmaService(UserGuid).GetLastPlasmasByArchiveId(model.Archive.Id);
                    if (lastPlasmaDTO != null)
                    {
                        TimeSpan timeSpan = DateTime.Now.Subtract(lastPlasmaDTO.DateCollected.Date);
                        int days = timeSpan.Days;

                        if (days <= 180)
                        {
                            ServiceManagerFactory.CreateArchiveService(UserGuid).UpdateIsRegular(model.Archive.Id, true);
                        }
                        else if (days > 180)
                        {
                            ServiceManagerFactory.CreateArchiveService(UserGuid).UpdateIsRegular(model.Archive.Id, false);
                        }
                    }
                }
                else
                {
                    //选择后台判断
                    int regularDays = ServiceManagerFactory.CreateSettingService(UserGuid).GetIntValue(SettingKeyEnum.IsRegularDayNotLimit.ToString());

                    //勾选单选时间
                    switch (regularDays)
                    {
                        // Under this plan the posted flag is written only when it is false. A true
                        // flag leaves the archive as it is.
                        case (int)SetRegluarPlanEnum.IsPersonPlasmaCardNotRegluar:
                            if (!model.Archive.IsRegular)
                            {
                                ServiceManagerFactory.CreateArchiveService(UserGuid).UpdateIsRegular(model.Archive.Id, model.Archive.IsRegular);
                            }
                            else
                            {
                                break;
                            }
                            break;

                        // Under this plan the posted flag is always written. Setting values
                        // outside both cases change nothing.
                        case (int)SetRegluarPlanEnum.IsPersonPlasmaCardRegluar:
                            ServiceManagerFactory.CreateArchiveService(UserGuid).UpdateIsRegular(model.Archive.Id, model.Archive.IsRegular);
                            break;
                    }
                }
                // Peek reads without using up the entry, so a calling-step message survives. With
                // no earlier message, the text is success or failure depending on the save result.
                TempData["Registmessage"] = TempData.Peek("Registmessage") ?? (registrationResult ? "登记成功" : "登记失败");
                TempData["RegistSuccessed"] = registrationResult;
            }
            catch (Exception ex)
            {
                // An exception whose second inner message mentions the IX_SupplyNum index is
                // reported as a successful registration rather than logged as a failure.
                if (ex.InnerException?.InnerException!=null&& ex.InnerException.InnerException.Message.Contains("IX_SupplyNum"))
                {
                    TempData["Registmessage"] = "登记成功";
                    TempData["RegistSuccessed"] = true;
                }
                else
                {
                    Log.Error(ex);
                    TempData["Registmessage"] = "登记失败";
                    TempData["RegistSuccessed"] = false;
                }
            }

            // When voice is enabled, the supply number and the archive's plasma type go to
            // TempData, and a plain redirect replaces SaveAutoRedirect. If the archive is not
            // found, PlasmaType is simply left unset.
            if (ServiceManagerFactory.CreateSettingService(UserGuid).GetBoolValue(SettingKeyEnum.whetherVoice))
            {
                TempData["SupplyNum"] = registration.SupplyNum;
                try
                {
                    TempData["PlasmaType"] = ServiceManagerFactory.CreateArchiveService(UserGuid).GetArchiveBySupplyNum(registration.SupplyNum).PlasmaType;
                }catch(ArchiveNotFoundException){ }
                return RedirectToAction("Create");
            }
            else
            {
                return SaveAutoRedirect("Create");
            }
        }

        /// <summary>
        /// 编辑信息
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public ActionResult Edit(RegistrationModel model)
        {
            // Each known service exception maps to a user message. Any other exception goes up to
            // the caller.
            string errorMsg = string.Empty;
            try
            {
                // If nothing is found, the posted model is rendered as it is.
                var registration = ServiceManagerFactory.CreateRegistrationService(UserGuid).GetRegistrationId(model.Id);
                if (registration != null)
                    model = ModelTransfer.RegistrationTransfer(registration);
            }
            catch (InternalServerError)
            {
                errorMsg = "平台端请求错误，请稍候尝试或者联系管理员。";
            }
            catch (AuthenticationFailedException)
            {
                errorMsg = "该系统无权限访问平台端数据，请联系管理员。";
            }
            catch (PersonalInfoNotFoundException)
            {
                errorMsg = "没有人员相关信息，请先新建档案。";
            }
            catch (ArchiveNotFoundException)
            {
                errorMsg = "没有人员相关信息，请先新建档案。";
            }
            catch (ArchiveExistInOtherStation)
            {
                errorMsg = "该人员在其他浆站存在有效档案，无法登记回迁。";
            }

            // The message from Update is shown only when loading raised no error of its own.
            if (string.IsNullOrEmpty(errorMsg) && TempData.ContainsKey("Message"))
            {
                errorMsg = Convert.ToString(TempData["Message"]);
            }
            ViewBag.ErrorMsg = errorMsg;
           
            return View("Edit", model);
        }

        /// <summary>
        /// 更新信息
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPost]
        public ActionResult Update(RegistrationModel model)
        {
            // Only the transport fee is changed. The service's reply message is passed on through
            // TempData.
            var message = ServiceManagerFactory.CreateRegistrationService(UserGuid).
                UpdateRegistrationTransportFee(new RegistrationDTO { Id = model.Id, TransportFee = model.TransportFee });
            TempData["Message"] = message.Message;

            // The model becomes route values for Edit, which reloads the registration by Id and
            // shows the message.
            return RedirectToAction("Edit", model);
        }

        /// <summary>
        /// 查看信息
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ActionResult Info(Guid id)
        {
            RegistrationModel model = new RegistrationModel();
            string errorMsg = string.Empty;
            try
            {
                // The model stays empty if nothing is found or a handled exception occurs.
                RegistrationDTO registration = ServiceManagerFactory.CreateRegistrationService(UserGuid).GetRegistrationId(id);
                if (registration != null)
                {
                    model = ModelTransfer.RegistrationTransfer(registration);

                    FaceService faceService = new FaceService();
                    // The register picture is looked up by ID number and the registration's
                    // creation time. The model's picture is replaced only when one is found.
                    string t = faceService.GetPictureByCondition(model.Archive.PersonalInfo.IDNum, model.Created, FacePictureTypeEnum.Register);

                    if (t != null)
                    {
                        model.Archive.PersonalInfo.FacePice = t;
                    }
                    //显示献浆次数
                    if (ServiceManagerFactory.CreateSettingService().GetBoolValue(SettingKeyEnum.ShowPlasmaCountInequal))
                    {
                        int donateTimes = ServiceManagerFactory.CreatePlasmaService(UserGuid).GetPlasmaTimesByArchiveId(model.Archive.Id);
                        // A count of 0 shows the never-donated text instead of a number.
                        ViewBag.PlasmaTimes = donateTimes == 0 ? "该浆员未献过血浆" : "献浆次数：【" + donateTimes + "】次";
                    }

                }
            }
            catch (InternalServerError)
            {
                errorMsg = "平台端请求错误，请稍候尝试或者联系管理员。";
            }
            catch (AuthenticationFailedException)
            {
                errorMsg = "该系统无权限访问平台端数据，请联系管理员。";
            }
            catch (PersonalInfoNotFoundException)
            {
                errorMsg = "没有人员相关信息，请先新建档案。";
            }
            catch (ArchiveNotFoundException)
            {
                errorMsg = "没有人员相关信息，请先新建档案。";
            }
            catch (ArchiveExistInOtherStation)
            {
                errorMsg = "该人员在其他浆站存在有效档案，无法登记回迁。";
            }

            //年龄超龄提醒计算
            ISettingService set = ServiceManagerFactory.CreateSettingService();
            // The age limit comes from the regular or the irregular setting, based on the
            // archive's flag.
            var settingKeyage = model.Archive.IsRegular ? set.GetIntValue((SettingKeyEnum.RegularAge).ToString()) : set.GetIntValue((SettingKeyEnum.InRegularAge).ToString());
            var AfterAge = model.Archive.PersonalInfo.Birthday.AddYears(settingKeyage);
            // The warning shows in the 15 days up to the limit date. For example, with a limit of
            // 55 it shows from 15 days before the 55th birthday through that day. It is added
            // after any load error message.
            if (AfterAge.AddDays(-15) <= DateTime.Now && DateTime.Now <= AfterAge)
            {
                errorMsg = errorMsg + "该浆员即将超龄，到" + AfterAge.Year + "年" + AfterAge.Month + "月" + AfterAge.Day + "日开始不能继续献血浆，谢谢您多年来对献浆事业的贡献！";
            }

            ViewBag.ErrorMsg = errorMsg;

            // The face score is filled only when a register face record exists for this
            // registration Id.
            var face =ServiceManagerFactory.CreateFaceDiscernRecordService(UserGuid).GetFaceRecord(id, FacePictureTypeEnum.Register);
            if (face != null)
                model.Score = face.Score;
            return View("Info", model);
        }

        /// <summary>
        /// Looks up the archive by ID number and returns the supply number of its latest
        /// registration as JSON.
        /// </summary>
        [HttpPost]
        public ActionResult GetSupplyNum(string IDNum)
        {
            ArchiveDTO archive = ServiceManagerFactory.CreateArchiveService(UserGuid).GetArchiveByIdNum(IDNum);
            RegistrationDTO registration = ServiceManagerFactory.CreateRegistrationService(UserGuid).GetLastRegistration(archive.Id, true);
            return Json(new { SupplyNum = registration.SupplyNum });
        }

        [HttpPost]
        public ActionResult SetCookie(string Biometric)
        {
            // The value is read by Save when the face setting is 3. Only "1" turns on face capture
            // there.
            Response.Cookies["RegistBiometric"].Value = Biometric;
            return Json("");
        }
    }
}
