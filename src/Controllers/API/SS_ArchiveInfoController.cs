/*
 * Kiosk endpoints for looking up a donor archive by ID number, deciding whether that donor may
 * register today, and creating the registration. GetArchiveInfo loads the archive and passes it to
 * CanRegister, which runs a chain of status, blacklist, residence, protein electrophoresis,
 * physical-exam, age and interval checks. It returns the archive model along with an allow flag
 * and a reason text. The kiosk sends the resulting M_ArchiveInfo back to CreateRegistration, which
 * checks the posted IsAllowRegister flag and then runs CanRegister again on a freshly loaded
 * archive. Only after that does it save the registration, so a check that fails after the lookup
 * still blocks creation. The IsRegular value that CanRegister works out on the model comes back in
 * the posted M_ArchiveInfo, and CreateRegistration may write it to the archive.
 */
using CALNELIA.Utility;
using CALNELIA.Utility.Enum;
using CALNELIA.Utility.Exception;
using CALNELIA.Service;
using CALNELIA.DTO.Plasma.PersonalInfo;
using CALNELIA.Web.Areas.Regist.Models;
using CALNELIA.Web.Models;
using CALNELIA.Web.Models.SelfServerConsult;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using System.Web.WebPages;
using CALNELIA.DTO.Plasma;
using CALNELIA.Redis;
using CALNELIA.Service.Plasma;

namespace CALNELIA.Web.Controllers.API
{
    /// <summary>
    /// 自助机使用的档案接口
    /// </summary>
    public class SS_ArchiveInfoController : BaseApiController
    {
        /// <summary>
        /// 获取档案信息
        /// </summary>
        /// <param name="req">请求参数</param>
        /// <returns></returns>
        [HttpPost]
        public HttpResponseMessage GetArchiveInfo(M_Archive_Req req)
        {
            // Stays null until the whole lookup succeeds; any exception in the try block replaces
            // it with a plain not-found message.
            M_ArchiveInfo return_Archive = null;
            try
            {
                bool isshow;
                string reason;
                // Nothing here checks for a missing archive; any failure during the lookup or the
                // checks ends up in the catch below.
                var ArchiveDTO = ServiceManagerFactory.CreateArchiveService().GetArchiveByIdNum(req.IdNum);

                // Every displayed field below is read from registerInfo.Archive, the model
                // CanRegister builds, and not from ArchiveDTO; a regular flag that CanRegister
                // recomputes is therefore what the kiosk receives.
                var registerInfo = CanRegister(ArchiveDTO, out isshow, out reason);

                // Collects only the stored fingerprint template values, in archive order, for the
                // kiosk's fingerprint matching list.
                List<string> fingerlist = new List<string>();
                foreach (var item in ArchiveDTO?.FingerPrints)
                {
                    fingerlist.Add(item.Value);
                };

                return_Archive = new M_ArchiveInfo
                {
                    ArchiveId = registerInfo.Archive.Id,
                    IdNum = registerInfo.Archive.PersonalInfo.IDNum,
                    PlasmaCard = registerInfo.Archive.PlasmaCard,
                    IsRegular = registerInfo.Archive.IsRegular,
                    Name = registerInfo.Archive.PersonalInfo.Name,
                    ArchiveType = ((PlasmaTypeShortNameEnum)Convert.ToInt32(registerInfo.PlasmaType)).ToDescription(),
                    Birthday = registerInfo.Archive.PersonalInfo.Birthday.ToDateString("yyyy-MM-dd"),
                    ExpireDate = registerInfo.Archive.PersonalInfo.IDExpireDate.ToDateString("yyyy-MM-dd"),
                    Sex = registerInfo.Archive.PersonalInfo.Gender.ToDescription(),
                    BloodType = registerInfo.Archive.BloodType.ToString(),
                    Age = ((DateTime.Now.Year - ArchiveDTO.PersonalInfo.Birthday.Year - 1) + ((DateTime.Now.Month > ArchiveDTO.PersonalInfo.Birthday.Month || (DateTime.Now.Month == ArchiveDTO.PersonalInfo.Birthday.Month && DateTime.Now.Day >= ArchiveDTO.PersonalInfo.Birthday.Day)) ? 1 : 0)).ToString(),
                    PlasmaStatus = registerInfo.Archive.PlasmaStatus.ToString(),
                    Telphone = registerInfo.Archive.MobilePhone != "无" ? registerInfo.Archive.MobilePhone : registerInfo.Archive.Phone,
                    Job = registerInfo.Archive.Job,
                    Remark = registerInfo.Archive.Remark,
                    Nation = registerInfo.Archive.PersonalInfo.Race,
                    CreateTime = registerInfo.Archive.Created.ToDateString("yyyy-MM-dd"),
                    Address = registerInfo.Archive.PersonalInfo.IDAddress,
                    RegisterArchiveTypeP = ((PlasmaTypeShortNameEnum)Convert.ToInt32(registerInfo.Archive.TemplatePlasmaType)).ToDescription(),
                    IDPhotoAddress = registerInfo.Archive.PersonalInfo.IDPhoto,
                    FingerMsgList = fingerlist,
                    IsAllowRegister = isshow,
                    NotAllowReason = reason
                };
            }
            catch (Exception ex)
            {
                // Every exception, whatever its type, is reported as a successful HTTP response
                // whose body is this not-found text, so the caller has to tell the two response
                // shapes apart by content.
                return SuccessResponse("未找到档案信息，请检查证件是否正确");
            }
            // The response carries the allow flag and reason text next to the archive data, so the
            // kiosk can show why registration is blocked without a second call.
            return SuccessResponse(return_Archive);

        }

        /// <summary>
        /// Runs every registration rule against one archive and returns the converted archive
        /// model. createRegistration reports whether registration may go ahead, and reason holds
        /// the accumulated explanation text. Blocking rules set finalCanRegister or their own flag,
        /// and the final decision at the end combines those flags. A first-level block (bad status,
        /// expired ID, permanent refusal, blacklist) skips the remaining checks.
        /// </summary>
        public RegistrationModel CanRegister(ArchiveDTO archive, out Boolean createRegistration, out string reason)
        {
            // Starts false and is set to true in only one place at the end, so any exception that
            // escapes this method leaves the out parameter false.
            createRegistration = false;
            var allowRegister = "";
            var isInvaildZone = false;
            var isInvaildWhiteList = false;
            var isInvaildPlasmaStatus = false;
            var isInvaildSPEP = false;
            var isInvaildIllegal = false;
            var MedicalRecordResult = false;
            // These three start true and are only ever cleared; the other flags start false and
            // are only ever set, so the order of the checks cannot undo an earlier block.
            var finalCanRegister = true;
            var AttemptResult = true;
            var ValidSettingResult = true;
            var settingService = ServiceManagerFactory.CreateSettingService();
            var registrationService = ServiceManagerFactory.CreateRegistrationService();
            var archiveService = ServiceManagerFactory.CreateArchiveService();
            var bloodSpepServcie = ServiceManagerFactory.CreateBloodSpepService();
            var PhysicalExamService = ServiceManagerFactory.CreatePhysicalExaminationService();
            var plasnamaService = ServiceManagerFactory.CreatePlasmaService();

            var registration = new RegistrationModel();
            // All three switches are read before the try block, so a settings failure here
            // propagates to the caller instead of being turned into a reason text.
            var isCheckIllegal = settingService.GetBoolValue(SettingKeyEnum.IsCheckIllegal);
            var isCheckPhyStatus = settingService.GetBoolValue(SettingKeyEnum.IsCheckPhyStatus); //是否需要检测体检医生的判断
            var isCheckSPEP = settingService.GetBoolValue(SettingKeyEnum.IsCheckSpep);


            try
            {
                var message = string.Empty;

                // Under the Fix fingerprint plan, an archive whose fingerprint validation has not
                // succeeded is blocked. The flag only feeds the final decision and a reason line;
                // it doesn't stop the later checks.
                if (ConfigHelper.FingerValidPlan == FingerValidPlanEnum.Fix && (archive.FingerValidStatus != FingerValidEnum.Success))
                {
                    ValidSettingResult = false;
                }

                // Hard stops: an ID document that expired before today, a cancelled, transferred,
                // approving or approved archive, or a permanent refusal. Any of these skips every
                // later rule.
                if (archive.PersonalInfo.IDExpireDate.Date < DateTime.Now.Date || (archive.ArchiveStatus == ArchiveStatusEnum.Cancelled || archive.ArchiveStatus == ArchiveStatusEnum.Transfered || archive.ArchiveStatus == ArchiveStatusEnum.Approving || archive.ArchiveStatus == ArchiveStatusEnum.Approved) || archive.PlasmaStatus == PlasmaStatusEnum.Permanent)
                {
                    // The switch picks a message from the archive status first. The
                    // permanent-refusal and expired-ID texts are reached only through default, so
                    // a cancelled archive with an expired ID reports the cancellation.
                    switch (archive.ArchiveStatus)
                    {
                        case ArchiveStatusEnum.Cancelled:
                            message = "浆员档案已取消，无法登记";
                            break;
                        case ArchiveStatusEnum.Transfered:
                            message = "浆员档案已迁移，无法登记";
                            break;
                        case ArchiveStatusEnum.Approving:
                            message = "浆员档案已提交审批，等待审批中，无法登记";
                            break;
                        case ArchiveStatusEnum.Approved:
                            message = "浆员已审批通过，请先领取献浆证后进行登记";
                            break;
                        default:
                            if (archive.PlasmaStatus == PlasmaStatusEnum.Permanent)
                                message = "该浆员已经被永拒献浆，无法登记";
                            else if (archive.PersonalInfo.IDExpireDate.Date < DateTime.Now.Date)
                                message = "该浆员身份证信息过期，无法登记。请更新身份证信息";
                            else
                                message = "浆员档案数据有误，请联系管理员";
                            break;
                    }
                    allowRegister = message;
                    finalCanRegister = false;
                    // Every exit path that doesn't throw sets registration.Archive, because
                    // GetArchiveInfo reads the archive fields from the returned model.
                    registration.Archive = archive.ArchiveTransfer();
                }
                else if (archiveService.IsInBlackList(archive.PersonalInfo.IDNum, ref message))
                {
                    finalCanRegister = false;
                    allowRegister = message;
                    registration.Archive = archive.ArchiveTransfer();
                }
                else
                {
                    // An archive in transfer may register here, and saving brings it back, unless
                    // the cloud platform reports a valid archive at another station.
                    if (archive.ArchiveStatus == ArchiveStatusEnum.Transfering)
                    {
                        if (archiveService.HasArchiveInCloudPlatform(archive.PersonalInfo.IDNum, ref message))
                        {
                            finalCanRegister = false;
                            allowRegister = message;
                            // Throwing leaves the whole rule chain; the ArchiveExistInOtherStation
                            // handler below overwrites the platform's message with its own text.
                            throw new ArchiveExistInOtherStation();
                        }
                        // Informational text only; any later reason assigned with plain = (already
                        // registered today, age, interval) replaces it instead of adding to it.
                        allowRegister = "该档案已办理迁移，保存登记后会自动回迁";
                    }
                    // Foreign donors need a residence permit that has not expired. A missing
                    // residence record raises EntityNotExistException, which is treated exactly
                    // like an expired permit.
                    if (archive.AreaType == AreaTypeEnum.Foreigner)
                    {
                        try
                        {
                            isInvaildZone = false;
                            if (archiveService.GetResidence(archive.Id).ExpiredDate.Date < DateTime.Now.Date)
                            {
                                finalCanRegister = false;
                                isInvaildZone = true;
                            }
                        }
                        catch (EntityNotExistException ex)
                        {
                            finalCanRegister = false;
                            isInvaildZone = true;
                        }
                    }
                    // A false result blocks registration only through the final condition;
                    // finalCanRegister is left unchanged.
                    AttemptResult = registrationService.CheckTodayRegistration(archive.Id);

                    // When enabled, the latest electrophoresis result blocks registration only if
                    // it is unqualified and the donor is temporarily deferred. A
                    // NotFoundException, meaning no result, is ignored.
                    if (isCheckSPEP)
                    {
                        try
                        {
                            var spepinfo = bloodSpepServcie.GetLastBloodSpepByArchiveId(archive.Id);
                            if (spepinfo != null && spepinfo.SpepResult == TestResultEnum.Unqualified && archive.PlasmaStatus == PlasmaStatusEnum.Temporary)
                            {
                                isInvaildSPEP = true;
                                finalCanRegister = false;
                            }
                        }
                        catch (NotFoundException ex)
                        {
                        }
                    }


                    try
                    {
                        // Loads the latest registration. If none exists, NoRegistrationException
                        // jumps to the handler below, which repeats only the
                        // electrophoresis-registration checks.
                        var registrationString = registrationService.GetLastRegistration(archive.Id, true);
                        var modifyInfo = PhysicalExamService.GetModifyInfoByRegistrationId(registrationString.Id);
                        if (isCheckPhyStatus && modifyInfo?.TimeLimit != null)
                        {
                            // The hold lasts TimeLimit days counted from midnight of the day the
                            // change was made. Example: a change made on day 1 with TimeLimit 7
                            // gives a limit at the start of day 8, so registration stays blocked
                            // through day 7.
                            if (modifyInfo.Created.Date.AddDays(modifyInfo.TimeLimit.AsInt()) > DateTime.Now)
                            {
                                isInvaildIllegal = true;
                                finalCanRegister = false;
                            }
                        }

                        // For an archive with no card yet, or waiting for one, four qualified
                        // results on the last registration mean it is waiting for audit. It can
                        // then register only when IsAllowRegisterAudit is on.
                        if (archive.ArchiveStatus == ArchiveStatusEnum.WaitCard || string.IsNullOrWhiteSpace(archive.PlasmaCard))
                        {
                            if (registrationString.BloodTestResult == TestValidationResultEnum.Qualified && registrationString.ExamResult == TestValidationResultEnum.Qualified && registrationString.MedicalHistoryResult == TestValidationResultEnum.Qualified && registrationString.XRayResult == TestValidationResultEnum.Qualified)
                            {
                                MedicalRecordResult = true;
                                finalCanRegister = finalCanRegister && settingService.GetBoolValue(SettingKeyEnum.IsAllowRegisterAudit);
                            }
                        }
                        // The physical-status checks run only when IsCheckPhyStatus is on;
                        // IsCheckIllegal adds the electrophoresis-registration checks inside it.
                        if (isCheckPhyStatus)
                        {
                            if (isCheckIllegal)
                            {
                                try
                                {
                                    var registrationinfo = registrationService.GetLastSpepRegistration(archive.Id);
                                    // A rejected electrophoresis info validation on the last such
                                    // registration blocks registration and reuses the
                                    // physical-status reason flag.
                                    if (registrationinfo.SpepInfoValidationResult == ExamInfoValidationResultEnum.UncorrectReject)
                                    {
                                        isInvaildPlasmaStatus = true;
                                        finalCanRegister = false;
                                    }
                                    else
                                    {
                                        try
                                        {

                                            // Otherwise the latest electrophoresis result is
                                            // loaded through the overload with null and false
                                            // arguments. Unqualified or Forbidden sets the
                                            // electrophoresis reason flag, and a missing result is
                                            // ignored.
                                            var spepinfo = bloodSpepServcie.GetLastBloodSpepByArchiveId(archive.Id, null, false);
                                            if (spepinfo.SpepResult == TestResultEnum.Unqualified || spepinfo.SpepResult == TestResultEnum.Forbidden)
                                            {
                                                finalCanRegister = false;
                                                isInvaildWhiteList = true;
                                            }
                                        }
                                        catch (NotFoundException ex)
                                        {

                                        }
                                    }
                                }
                                catch (NoRegistrationException ex)
                                {
                                }
                            }


                            // Also checked against the last ordinary registration: a rejected exam
                            // info validation blocks registration.
                            if (registrationString.ExamInfoValidateionResult == ExamInfoValidationResultEnum.UncorrectReject)
                            {
                                isInvaildPlasmaStatus = true;
                                finalCanRegister = false;
                            }
                        }
                    }
                    catch (NoRegistrationException)
                    {
                        // Only reached when there is no previous registration. The hold-days,
                        // audit and exam-validation checks all need one, so only the
                        // electrophoresis checks are repeated.
                        Log.Info($"Archive {archive.Id} has no registration before.");
                        if (isCheckPhyStatus)
                        {
                            if (isCheckIllegal)
                            {
                                try
                                {
                                    var registrationinfo = registrationService.GetLastSpepRegistration(archive.Id);
                                    if (registrationinfo.SpepInfoValidationResult == ExamInfoValidationResultEnum.UncorrectReject)
                                    {
                                        isInvaildPlasmaStatus = true;
                                        finalCanRegister = false;
                                    }
                                    else
                                    {
                                        try
                                        {

                                            var spepinfo = bloodSpepServcie.GetLastBloodSpepByArchiveId(archive.Id, null, false);
                                            if (spepinfo.SpepResult == TestResultEnum.Unqualified || spepinfo.SpepResult == TestResultEnum.Forbidden)
                                            {
                                                finalCanRegister = false;
                                                isInvaildWhiteList = true;
                                            }
                                        }
                                        catch (NotFoundException ex)
                                        {

                                        }
                                    }
                                }
                                catch (NoRegistrationException ex)
                                {
                                }
                            }
                        }
                    }

                    if (!AttemptResult)
                    {
                        // Overwrites any earlier reason text; the block itself comes from
                        // AttemptResult in the final condition.
                        allowRegister = $"当前浆员{archive.PersonalInfo.Name}今天已经登记过了";
                    }

                    registration.Archive = archive.ArchiveTransfer();
                    // A PlasmaType of 0 means no type has been set yet, so the template type is
                    // used as the registration type.
                    registration.RegisterType = registration.Archive.PlasmaType == 0 ? registration.Archive.TemplatePlasmaType : registration.Archive.PlasmaType;
                    var MinPlasmaAge = settingService.GetIntValue(SettingKeyEnum.MinPlasmaAge.ToString());
                    var MaxTempPlasmaAge = settingService.GetIntValue(SettingKeyEnum.MaxTempPlasmaAge.ToString());
                    var MaxRegularPlasmaAge = settingService.GetIntValue(SettingKeyEnum.MaxRegularPlasmaAge.ToString());
                    // Regular donors are checked against the regular maximum age, all others
                    // against the temporary one.
                    var targetMaxPlasmaAge = registration.Archive.IsRegular ? MaxRegularPlasmaAge : MaxTempPlasmaAge;
                    var isInvaildAge = false;
                    // The lower bound is inclusive and the upper bound exclusive. Example: with
                    // minimum 18 and maximum 55, age 18 passes and age 55 is blocked.
                    if (registration.Archive.PersonalInfo.Age < MinPlasmaAge || registration.Archive.PersonalInfo.Age >= targetMaxPlasmaAge)
                    {
                        isInvaildAge = true;
                        allowRegister = $"年龄超过限制(献浆人员年龄需要大于{MinPlasmaAge}岁,小于{targetMaxPlasmaAge}岁)，无法登记献浆";
                        finalCanRegister = false;
                    }
                    try
                    {
                        // The regular status is recomputed only for donors of valid age. The
                        // change goes to registration.Archive.IsRegular, which GetArchiveInfo
                        // returns and CreateRegistration may later save.
                        if (!isInvaildAge)
                        {
                            var lastplasma = plasnamaService.GetLastAvaliablePlasma(archive.Id);

                            // Whole days between the calendar dates, so the time of day of the
                            // last collection doesn't matter.
                            var plasmaDays = (DateTime.Now.Date - lastplasma.DateCollected.Date).TotalDays;

                            var isCheckPlamaDay = settingService.GetBoolValue(SettingKeyEnum.IsCheckPlamaDay);
                            var checkPlamaDay = settingService.GetIntValue(SettingKeyEnum.RegularLimitDay.ToString());

                            // Regular status is kept despite a long gap only when the check is
                            // enabled, the archive is regular, and the age is at or above the
                            // temporary maximum but below the regular maximum.
                            if (isCheckPlamaDay && plasmaDays > checkPlamaDay && archive.IsRegular && registration.Archive.PersonalInfo.Age >= MaxTempPlasmaAge && registration.Archive.PersonalInfo.Age < MaxRegularPlasmaAge)
                            {
                                registration.Archive.IsRegular = true;
                            }
                            else
                            {
                                // Otherwise, a gap longer than RegularLimitDay makes the donor
                                // non-regular. Example: a limit of 180 and a gap of 181 days gives
                                // false; a gap of exactly 180 falls through to the plan switch.
                                if (plasmaDays > checkPlamaDay)
                                {
                                    registration.Archive.IsRegular = false;
                                }
                                else
                                {
                                    var plamaRegularPlan = (SetRegluarPlanEnum)settingService.GetIntValue(SettingKeyEnum.SetRegluarPlan.ToString());
                                    // Within the limit, AutoSet keeps the stored flag and
                                    // StationSet marks the donor regular; any other plan value
                                    // changes nothing.
                                    switch (plamaRegularPlan)
                                    {
                                        case SetRegluarPlanEnum.AutoSet:
                                            break;
                                        case SetRegluarPlanEnum.StationSet:
                                            registration.Archive.IsRegular = true;
                                            break;
                                    }
                                }
                            }

                        }

                    }
                    catch (PlasmaRecordNotFoundException ex)
                    {
                        // No valid collection yet: the archive keeps its stored regular flag and
                        // the interval check below still runs.
                        Log.Info($"新建登记的档案{archive.Id}未有有效的献浆记录");
                    }


                    var day = 0;
                    // HasPlasmaRecordInDays reports through day how many days remain before the
                    // next donation is allowed; the text replaces any earlier reason.
                    if (plasnamaService.HasPlasmaRecordInDays(archive.Id, out day))
                    {
                        allowRegister = $"距上一次献浆的限制时间还有{day}天才能登记，暂时无法献浆";
                        finalCanRegister = false;
                    }
                }

            }
            catch (InternalServerError ise)
            {
                // The three platform-communication failures block registration and replace the
                // reason with a connection or permission message.
                finalCanRegister = false;
                allowRegister = "平台端请求错误，请稍候尝试或者联系管理员";
            }
            catch (AuthenticationFailedException ise)
            {
                finalCanRegister = false;
                allowRegister = "该系统无权限访问平台端数据，请联系管理员";
            }
            catch (NetworkFailedError ise)
            {
                finalCanRegister = false;
                allowRegister = "无法连接平台端系统，请稍候尝试或者联系管理员";
            }
            catch (PersonalInfoNotFoundException ex)
            {
                // The two missing-information handlers and the other-station handler below only
                // set the reason text. finalCanRegister keeps whatever value it had when the
                // exception was thrown.
                allowRegister = "没有人员相关信息，请先新建档案";
            }
            catch (ArchiveNotFoundException ex)
            {
                allowRegister = "没有人员相关信息，请先新建档案";
            }
            catch (ArchiveExistInOtherStation ex)
            {
                allowRegister = "该人员在其他浆站存在有效档案，无法登记回迁";
            }


            // The remaining reasons are appended, each starting with CRLF. If no main reason was
            // set earlier, the text therefore begins with a line break.
            if (isInvaildZone)
            {
                allowRegister += "\r\n该浆员没有有效居住证信息，无法登记献浆";
            }
            if (isInvaildPlasmaStatus)
            {
                allowRegister += "\r\n该浆员有待审核的献浆状态变更，请联系体检医生核查后再操作";
            }
            if (isInvaildWhiteList)
            {
                allowRegister += "\r\n该浆员蛋白电泳不合格，请先录入合格蛋白电泳后再操作";
            }
            if (!ValidSettingResult)
            {
                allowRegister += "\r\n浆员的指纹信息不符合指纹验证方案，无法登记，请前往档案页面完善指纹信息";
            }
            // The audit setting is read a second time here; this is the text that explains the
            // audit block set at the qualified-results check.
            if (MedicalRecordResult && !settingService.GetBoolValue(SettingKeyEnum.IsAllowRegisterAudit))
            {
                allowRegister += "\r\n浆员的指纹信息不符合指纹验证方案，无法登记，请前往档案页面完善指纹信息";
            }
            // A temporary deferral only adds text here; it blocks registration only through the
            // electrophoresis check above.
            if (registration.Archive?.PlasmaStatus == PlasmaStatusEnum.Temporary)
            {
                allowRegister += "\r\n该浆员为暂时拒绝/暂缓献浆状态，需检查通过后才可献浆";
            }
            if (isInvaildIllegal)
            {
                allowRegister += "\r\n该浆员由于状态变更暂缓限制的天数未到，不能进行登记操作";
            }
            if (isInvaildSPEP)
            {
                allowRegister += "\r\n该浆员由于蛋白电泳结果异常，不能进行登记操作";
            }
            reason = allowRegister;
            // Final decision: the residence, fingerprint-plan and already-registered-today results
            // are tested here again, because those three don't always clear finalCanRegister.
            if (!isInvaildZone && finalCanRegister && AttemptResult && ValidSettingResult)
            {
                createRegistration = true;
            }
            return registration;
        }
        /// <summary>
        /// 新建登记
        /// </summary>
        /// <param name="archive"></param>
        /// <returns></returns>
        [HttpPost]
        public HttpResponseMessage CreateRegistration(M_ArchiveInfo archive)
        {
            // Starts as a success response; every failure path switches Success to false and puts
            // the reason into Msg.
            var returnmodel = new ApiReponseBase { Success = true, Msg = "登记新建成功" };
            var Register_Data = new M_Archive_Res();
            // The posted flag is checked first, and CanRegister then runs again on the archive
            // loaded by ArchiveId. Data changed since the lookup, or a posted model with a forced
            // flag, still goes through every rule.
            if (archive.IsAllowRegister)
            {
                try
                {
                    var registrationService = ServiceManagerFactory.CreateRegistrationService();
                    var ArchiveDTO = ServiceManagerFactory.CreateArchiveService().GetArchiveByArchiveId(archive.ArchiveId);
                    bool isAllowRegister;
                    string notAllowReason;
                    CanRegister(ArchiveDTO, out isAllowRegister, out notAllowReason);
                    if (!isAllowRegister)
                    {
                        returnmodel.Success = false;
                        returnmodel.Msg = $"登记创建失败{notAllowReason}";
                        return SuccessResponse(returnmodel);
                    }
                    // SupplyNum and SourceType set here are defaults that the card check below may
                    // replace. ExpiredDate holds today's date as a yyMMdd string.
                    var resgistrartionDTO = new CALNELIA.DTO.Plasma.RegistrationDTO
                    {
                        Archive = new CALNELIA.DTO.Plasma.PersonalInfo.ArchiveDTO { Id = ArchiveDTO.Id },
                        DateCollected = DateTime.Now,
                        Created = DateTime.Now,
                        Creator = "SelfServer",
                        ExpiredDate = DateTime.Now.ToString("yyMMdd"),
                        RegisterBranchCode = ArchiveDTO.BranchCode,
                        RegisterBranch = ArchiveDTO.Branch,
                        RegisterType = ArchiveDTO.PlasmaType == 0 ? ArchiveDTO.TemplatePlasmaType : ArchiveDTO.PlasmaType,
                        SourceType = SourceTypeEnum.WindowInput,
                        Status = ArchiveDTO.ArchiveStatus.ToDescription(),
                        SupplyNum = ArchiveDTO.ArchiveCode + DateTime.Now.ToString("yyMMdd"),
                        DailyOrder = 0,
                        Updated = DateTime.Now,
                        FingerIgnore = false,
                        FingerIgnoreRemark = string.Empty,
                        AddressFrom = null,
                        Chartered = false,
                        TransportFee = 0M
                    };
                    // Without a usable card, the supply number is built from the archive code and
                    // the source is marked as a new archive; otherwise the plasma card number is
                    // used. Example: card C1 on a day formatted 240315 gives C1240315.
                    if (string.IsNullOrEmpty(ArchiveDTO.PlasmaCard) || ArchiveDTO.ArchiveStatus == ArchiveStatusEnum.WaitCard)
                    {
                        resgistrartionDTO.SupplyNum = ArchiveDTO.ArchiveCode + DateTime.Now.ToString("yyMMdd");
                        resgistrartionDTO.SourceType = SourceTypeEnum.NewArchive;
                    }
                    else
                    {
                        resgistrartionDTO.SupplyNum = ArchiveDTO.PlasmaCard + DateTime.Now.ToString("yyMMdd");
                    }
                    // The daily order comes from the cache counter. nameof gives the constant text
                    // "SupplyNum", so the counter key is the same for every archive and not the
                    // supply number value.
                    resgistrartionDTO.DailyOrder = (int)CacheHelper.GetInstance().GetAutoDailyIncrease(nameof(resgistrartionDTO.SupplyNum), DatabaseIndexEnum.Registration);

                    ServiceManagerFactory.CreateRegistrationService().CreateRegistration(resgistrartionDTO, null);

                    // Only the daily order is returned to the kiosk as registration data.
                    Register_Data.DailyOrder = resgistrartionDTO.DailyOrder;
                    // With IsSyncPhyExam on, today's physical exam from the applied registration
                    // is copied into a new record. That record is linked to the latest
                    // registration, as returned by GetLastRegistration. If there is no application
                    // today, this is logged and the registration still counts as created.
                    if (ServiceManagerFactory.CreateSettingService().GetBoolValue(SettingKeyEnum.IsSyncPhyExam))
                    {
                        try
                        {
                            //进行体检信息的转移
                            //找到当天的体检申请
                            var phyRegistration =
                                    registrationService.HasApplyRegistrationOnToday(resgistrartionDTO.Archive.Id);
                            var reg = registrationService.GetLastRegistration(resgistrartionDTO.Archive.Id, true);
                            var phyExam = ServiceManagerFactory.CreatePhysicalExaminationService().GetPhysicalExamInfoByRegistrationId(phyRegistration.Id);
                            phyExam.Created = DateTime.Now;
                            phyExam.Updated = DateTime.Now;
                            // Only the registration link and the timestamps change; the rest of
                            // the exam record is saved as loaded.
                            phyExam.Registration.Id = reg.Id;
                            ServiceManagerFactory.CreatePhysicalExaminationService().CreatePhysicalExamRecord(phyExam);

                        }
                        catch (NoRegistrationException ex)
                        {
                            Log.Info($"Registration {resgistrartionDTO.Archive.Id} 当天没有申请登记的信息");
                        }
                    }


                    // For these station codes, the regular flag is saved directly from the days
                    // since the last collection: 180 or fewer gives true, more gives false.
                    // Example: 180 days gives true and 181 gives false. No collection record
                    // leaves the flag unchanged.
                    if (ConfigHelper.StationCode == "44003" || ConfigHelper.StationCode == "QA")
                    {
                        var plasnamaService = ServiceManagerFactory.CreatePlasmaService();
                        var lastplasma = plasnamaService.GetLastPlasmasByArchiveId(archive.ArchiveId);
                        if (lastplasma != null)
                        {
                            var archiveInfo = ServiceManagerFactory.CreateArchiveService();
                            // Whole days from the start of the collection day to now, so a
                            // collection yesterday counts as 1 day whatever the hour.
                            var days = (DateTime.Now.Subtract(lastplasma.DateCollected.Date)).Days;
                            if (days <= 180)
                            {
                                archiveInfo.UpdateIsRegular(archive.ArchiveId, true);
                            }
                            else if (days > 180)
                            {
                                archiveInfo.UpdateIsRegular(archive.ArchiveId, false);
                            }

                        }

                    }
                    else
                    {
                        // Other stations save the posted IsRegular, which came from CanRegister
                        // during the lookup. AutoSet writes it only when it is false; StationSet
                        // always writes it.
                        var plamaRegularPlan = (SetRegluarPlanEnum)(ServiceManagerFactory.CreateSettingService().GetIntValue(SettingKeyEnum.SetRegluarPlan.ToString()));
                        switch (plamaRegularPlan)
                        {
                            case SetRegluarPlanEnum.AutoSet:
                                if (!archive.IsRegular)
                                {
                                    ServiceManagerFactory.CreateArchiveService().UpdateIsRegular(archive.ArchiveId, archive.IsRegular);
                                }
                                break;
                            case SetRegluarPlanEnum.StationSet:
                                ServiceManagerFactory.CreateArchiveService().UpdateIsRegular(archive.ArchiveId, archive.IsRegular);
                                break;
                        }
                    }



                    returnmodel.Data = Register_Data;
                    return SuccessResponse(returnmodel);
                }
                catch (Exception ex)
                {
                    // When the innermost of two nested exceptions mentions IX_SupplyNum, the call
                    // is answered as a success with the data built so far. Register_Data may still
                    // hold a daily order of 0 at that point.
                    if (ex.InnerException?.InnerException != null && ex.InnerException.InnerException.Message.Contains("IX_SupplyNum"))
                    {
                        returnmodel.Data = Register_Data;
                        return SuccessResponse(returnmodel);
                    }
                    returnmodel.Success = false;
                    // The success flag lives in the body; the HTTP response itself is always
                    // SuccessResponse.
                    returnmodel.Msg = "登记创建失败，错误信息：" + ex.Message;
                    return SuccessResponse(returnmodel);
                }
            }
            else
            {
                returnmodel.Success = false;
                // Uses the reason posted by the kiosk, which GetArchiveInfo returned earlier.
                returnmodel.Msg = $"登记创建失败{archive.NotAllowReason}";
                return SuccessResponse(returnmodel);
            }
        }
    }
}
