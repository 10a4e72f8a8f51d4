/*
 * Builds the registration page for a plasma donor. When the incoming ids are valid, it finds the
 * archive by ID number or plasma card, runs a long series of eligibility checks driven by settings
 * and related records, and fills ViewBag with flags and messages. When the ids are not valid, it
 * shows an empty form carrying messages from TempData. Checks record their outcome instead of
 * returning early: many set ViewBag.CanRegister to false, many write the local img text that
 * becomes ViewBag.ErrorMsg, and warnings collect in the ypMessage list shown as ViewBag.ErrorMsg2.
 * Platform, network, permission and missing-archive exceptions are caught and turned into one
 * error message.
 */
using CALNELIA.DTO;
using CALNELIA.DTO.Plasma;
using CALNELIA.DTO.Plasma.BloodSampleMgmt;
using CALNELIA.DTO.Plasma.PersonalInfo;
using CALNELIA.DTO.Plasma.PhysicalInfo;
using CALNELIA.DTO.Plasma.PlasmaStorage;
using CALNELIA.DTO.Plasma.Vaccine;
using CALNELIA.Service;
using CALNELIA.Service.Plasma;
using CALNELIA.Utility;
using CALNELIA.Utility.Enum;
using CALNELIA.Utility.Exception;
using CALNELIA.Utility.Face;
using CALNELIA.Web.Areas.BloodTest.Models;
using CALNELIA.Web.Areas.PhysicalExamination.Models;
using CALNELIA.Web.Areas.QuickCheckResultMgmt.Models;
using CALNELIA.Web.Areas.Regist.Models;
using CALNELIA.Web.Areas.TCUTest.Models;
using CALNELIA.Web.Areas.Vaccine.Models;
using CALNELIA.Web.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.WebPages;
using CALNELIA.Web.Areas.Collecting.Models;
using NLog;

namespace CALNELIA.Web.Areas.Regist.Controllers
{
    public partial class RegistrationController : RegistBaseController
    {
        /// <summary>
        /// GET action for the registration form. ids.Valid chooses between the archive lookup with
        /// all its checks and the blank form. The biometric cookie matters only when the
        /// recognition-type setting is 3; it then picks between the fingerprint rule and the face
        /// photo check.
        /// </summary>
        public ActionResult Create(IdsModel ids)
        {
            // Main error text published as ViewBag.ErrorMsg at the end. Checks assign it with =,
            // so a later failing check replaces an earlier message. Only the few places using +=
            // keep what was already there.
            string img;

            // Receives the remaining wait days through the out parameter of HasPlasmaRecordInDays
            // further down.
            var def = default(int);

            // The RegistBiometric cookie keeps the operator's biometric choice between requests.
            // An existing value is HTML-encoded before it goes into TempData.
            if (HttpContext.Request.Cookies["RegistBiometric"] != null)
            {
                TempData["Biometric"] = Server.HtmlEncode(HttpContext.Request.Cookies["RegistBiometric"].Value);
            }
            else
            {
                // No cookie yet: it is created with "1" so the next request finds it, and this
                // request behaves as if "1" had been read.
                HttpContext.Response.Cookies["RegistBiometric"].Value = "1";
                TempData["Biometric"] = 1;
            }
            
            // Compared below against the strings "0" and "1". With recognition type 3, "0" applies
            // the finger-validation rule and "1" applies the face photo lookup.
            var Biometric = TempData["Biometric"].ToString();

            ViewBag.CanCalling = ServiceManagerFactory.CreateSettingService(UserGuid).GetBoolValue(SettingKeyEnum.IsAllowToCalling);
            // Recognition type read as an int. Value 0 turns on the finger-validation rule and
            // value 1 the face photo lookup. Value 3 defers to the cookie, and other values turn
            // on neither.
            var configuration = ServiceManagerFactory.CreateSettingService(UserGuid).GetIntValue(SettingKeyEnum.RegistrationBiometricRecognitionType.ToString());
            ViewBag.RegistrationBiometricRecognitionType = configuration;
            // Warning lines gathered across checks. Whenever lines are added, this same list
            // instance is assigned to ViewBag.ErrorMsg2, so lines added later also show up.
            List<string> ypMessage = new List<string>();
            ViewBag.ShowXrayWarning = false;
            ISettingService settingService = ServiceManagerFactory.CreateSettingService(UserGuid);
            // model.Archive stays null unless the archive reaches the eligible branch below. The
            // summary block near the end runs only when model.Archive is not null.
            RegistrationModel model = new RegistrationModel();

            ViewBag.RegistImmunePlans = settingService.GetBoolValue(SettingKeyEnum.RegistImmunePlanFeature);

            // Flags read once and used deep in the eligible branch: whether a plasma card is not
            // required, whether identification mode is on, and whether the blood-type limit
            // applies.
            var notHavePlasmaCard = settingService.GetBoolValue(SettingKeyEnum.IsNeedNotPlasmaCardToRegister);
            var isIdentificationPlasma = settingService.GetBoolValue(SettingKeyEnum.IsIdentificationPlasma);
            var isNeedLimitBloodPlasma = settingService.GetBoolValue(SettingKeyEnum.IsNeedLimitBloodPlasmaType);
            // Hepatitis injection records for the view, filled only when model.Archive is set.
            List<InjectInfoModel> injcetsModel = new List<InjectInfoModel>();
            // Lookup path. An invalid IdsModel goes to the else branch and renders an empty form.
            if (ids.Valid)
            {
                img = string.Empty;
                // Defaults before any check runs. Most later checks can only turn CanRegister to
                // false; the temporary-card rule further down assigns it from a setting instead.
                ViewBag.AlreadyHaveTodayRegistration = false;
                try
                {
                    IArchiveService archiveService = ServiceManagerFactory.CreateArchiveService(UserGuid);
                    ArchiveDTO archiveDto = null;
                    ViewBag.CanRegister = true;
                    ViewBag.HasNoResidence = false;
                    ViewBag.PassFingerValidPlan = true;
                    string content = "";
                    // The ID number takes precedence. The plasma card is used only when the ID
                    // number is null or empty.
                    if (!string.IsNullOrEmpty(ids.IdNum))
                    {
                        archiveDto = archiveService.GetArchiveByIdNum(ids.IdNum);
                    }
                    else if (!string.IsNullOrEmpty(ids.PlasmaCard))
                    {

                        archiveDto = archiveService.GetArchiveByPlasmaCard(ids.PlasmaCard);
                    }
                    if (archiveDto != null)
                    {
                        // Finger validation matters only when the global plan is "must" and
                        // fingerprint mode applies (type 0, or type 3 with cookie "0"). An archive
                        // without a successful status only clears PassFingerValidPlan; it does not
                        // touch CanRegister here.
                        if (ConfigHelper.FingerValidPlan == FingerValidPlanEnum.must && (configuration == 0 || (configuration == 3 && Biometric == "0")))
                        {
                            if (archiveDto.FingerValidStatus != FingerValidEnum.success)
                            {
                                ViewBag.PassFingerValidPlan = false;
                            }
                        }
                        var daysSinceLastTime = 0;

                        // When this setting is on, the number of days since the last payment is
                        // shown. A value of 0 gives the first-donation-today text; for example, 14
                        // gives the interval text containing 【14】.
                        var daysPlasma = settingService.GetBoolValue(SettingKeyEnum.DaysSinceLastTimeForPlasmaPayment);
                        if (daysPlasma)
                        {
                            daysSinceLastTime = ServiceManagerFactory.CreatePlasmaService(UserGuid)
                                .GetPlasmaDaySinceLastTimeForPayment(archiveDto.Id);
                            ViewBag.DaysSinceLastTime = daysSinceLastTime == 0
                                ? "该浆员今天首次献浆"
                                : $"该浆员距离上一次献浆天数间隔为【{daysSinceLastTime}】天";
                        }
                        // Date part of the ID expiry. The default switch branch below uses it to
                        // pick the expired-ID message.
                        var dateOfExpiry = archiveDto.PersonalInfo.IDExpireDate.Date;
                        // A Refused archive only gets warning lines here; it is not blocked at
                        // this point. The setting changes only the adjective used in the first
                        // line.
                        if (archiveDto.PlasmaStatus == PlasmaStatusEnum.Refused)
                        {
                            //暂拒或永拒原因（根据最新时间）
                            var isTemporary = settingService.GetBoolValue(SettingKeyEnum.IsTemporaryBanShowButton);

                            // Newest reject reason first, by Created descending. With no reasons,
                            // FirstOrDefault returns null and a single no-reason line is added.
                            var rejectPlasmaReasonReason = ServiceManagerFactory.CreateRejectPlasmaReasonService(UserGuid)
                                .GetRejectPlasmaReasonByArchiveId(archiveDto.Id, null, null)
                                .OrderByDescending(e => e.Created).FirstOrDefault();

                            if (rejectPlasmaReasonReason == null)
                            {
                                ypMessage.Add($"该浆员已被暂缓献浆，但无暂拒原因");
                            }
                            else
                            {
                                ypMessage.Add($"该浆员为{(isTemporary ? "暂时" : "暂缓")}拒绝状态，需检查通过后才可献浆");
                                // The regex removes everything from an optional full-width
                                // question mark, then any one character, then 时间, through the end.
                                // For example, "原因A，时间xx" becomes "原因A".
                                ypMessage.Add($"拒绝原因：{System.Text.RegularExpressions.Regex.Replace(rejectPlasmaReasonReason.Reason, "？?.时间.*", "")}");
                                ypMessage.Add($"拒绝时间：{rejectPlasmaReasonReason.Created.ToDateString("yyyy-MM-dd")}");
                            }

                            ViewBag.ErrorMsg2 = ypMessage;
                        }

                        //身份证失效或档案状态不可登记
                        if (archiveDto.PersonalInfo.IDExpireDate < DateTime.Now.Date || !(new List<ArchiveStatusEnum> {
                                ArchiveStatusEnum.Approving,
                                ArchiveStatusEnum.Reset,
                                ArchiveStatusEnum.Temp,
                                ArchiveStatusEnum.Expired }).Contains(archiveDto.ArchiveStatus)
                            ||
                            archiveDto.PlasmaStatus == PlasmaStatusEnum.Canceled)//或者 状态为注销
                        {
                            // Entered when the ID has expired, when the archive status is outside
                            // the four registrable ones (Approving, Reset, Temp, Expired), or when
                            // plasma status is Canceled. Named statuses win over the expiry text:
                            // a Migrated archive with an expired ID shows the migrated message.
                            // None of these cases sets CanRegister to false.
                            switch (archiveDto.ArchiveStatus)
                            {
                                case ArchiveStatusEnum.Canceled:
                                    img = "浆员档案已取消，无法登记。";
                                    break;
                                case ArchiveStatusEnum.Migrated:
                                    img = "浆员档案已迁移，无法登记。";
                                    break;
                                case ArchiveStatusEnum.Wait:
                                    img = "浆员档案已提交审批，等待审批中，无法登记。";
                                    break;
                                case ArchiveStatusEnum.Passd:
                                    img = "浆员已审批通过，请先领取献浆证后进行登记。";
                                    break;
                                default:
                                    // Canceled plasma status means a permanent refusal. When no
                                    // reject reason exists, FirstOrDefault returns null and the
                                    // reason line is left out.
                                    if (archiveDto.PlasmaStatus == PlasmaStatusEnum.Canceled)
                                    {
                                        var rejectPlasmaReasonReason =
                                        ServiceManagerFactory.CreateRejectPlasmaReasonService(UserGuid)
                                            .GetRejectPlasmaReasonByArchiveId(archiveDto.Id, null, null)
                                            .OrderByDescending(e => e.Created).FirstOrDefault();
                                        // The permanent-refusal case only fills ErrorMsg2 and
                                        // refusePlasma. img keeps its current value, which is
                                        // empty unless set earlier.
                                        ypMessage.Add($"该浆员已经被永拒献浆，无法登记");
                                        if (rejectPlasmaReasonReason != null)
                                            ypMessage.Add($"拒绝原因：{System.Text.RegularExpressions.Regex.Replace(rejectPlasmaReasonReason.Reason, "？?.时间.*", "")}");
                                        ViewBag.ErrorMsg2 = ypMessage;
                                        ViewBag.refusePlasma = true;
                                    }                                                 
                                    else if (dateOfExpiry < DateTime.Now.Date)
                                    {
                                        // Reached when the status is registrable but the ID expiry
                                        // date is before today; an ID expiring today passes.
                                        img = "该浆员身份证信息过期，无法登记。请更新身份证信息。";
                                    }
                                    else
                                    {
                                        // Any status not matched by a named case, with no other
                                        // condition explaining the block, is reported as bad
                                        // archive data.
                                        img = "浆员档案数据有误，请联系管理员。";
                                    }



                                    break;
                            }
                        }
                        else if (archiveService.IsInBlackList(archiveDto.PersonalInfo.IDNum, ref content))
                        {
                            // IsInBlackList fills content with the text to show. Registration is
                            // blocked and that text becomes the main message; the eligible branch
                            // below is skipped.
                            ViewBag.CanRegister = false;
                            img = content;
                        }
                        else //其他情况下浆员可以登记
                        {
                            // Expired archive. If the cloud platform reports a live archive at
                            // another station, the throw ends all remaining checks. The catch at
                            // the end then replaces img with the other-station message, so the
                            // content assigned just before it does not reach the view.
                            if (archiveDto.ArchiveStatus == ArchiveStatusEnum.Expired)
                            {
                                if (archiveService.HasArchiveInCloudPlatform(archiveDto.PersonalInfo.IDNum, ref content))
                                {
                                    ViewBag.CanRegister = false;
                                    img = content;
                                    throw new ArchiveExistInOtherStation();
                                }
                                else
                                {
                                    // Notice that saving will move the archive back. Later checks
                                    // that assign img replace this text.
                                    img = "该档案已办理迁移，保存登记后会自动回迁。";
                                }
                            }

                            // External-residence donors need a residence record. If the record is
                            // missing (EntityNotExistException) or its ExpiredDate is before
                            // today, registration is blocked and HasNoResidence is set. The
                            // will-expire flag uses a day window read from settings.
                            if (archiveDto.AreaType == AreaTypeEnum.ExternalResidence)
                            {
                                try
                                {
                                    ViewBag.ResidenceWillExpired = ServiceManagerFactory.CreateRegistrationService(default(Guid))
                                        .HasResidenceWillExpiredInDays(archiveDto.Id, settingService.GetIntValue(SettingKeyEnum.RegistrationResidenceWillWxpiredInDays.ToString()));
                                    ViewBag.HasNoResidence = false;
                                    var residence = archiveService.GetResidence(archiveDto.Id);
                                    ViewBag.ResidenceInfo = ModelTransfer.ResidenceTransfer(residence);
                                    // Compared by date only, so a residence expiring today is
                                    // still accepted.
                                    if (residence.ExpiredDate.Date < DateTime.Now.Date)
                                    {
                                        ViewBag.CanRegister = false;
                                        ViewBag.HasNoResidence = true;
                                    }
                                }
                                catch (EntityNotExistException)
                                {
                                    ViewBag.CanRegister = false;
                                    ViewBag.HasNoResidence = true;
                                }
                            }

                            var registrationService = ServiceManagerFactory.CreateRegistrationService(UserGuid);
                            var plasmaService = ServiceManagerFactory.CreatePlasmaService(UserGuid);
                            // Result of the today-registration check. It is compared to false
                            // further down to produce the already-registered message.
                            ViewBag.NoRegistration = registrationService.CheckTodayRegistration(archiveDto.Id);

                            // Blood-type limit: a last SPEP result of Qualification together with
                            // a Refused plasma status flags the review case and blocks. A missing
                            // record (NotFoundException) changes nothing.
                            if (isNeedLimitBloodPlasma)
                            {
                                try
                                {
                                    var bloodSpepDto = ServiceManagerFactory.CreateBloodSpepService(UserGuid).
                                        GetLastBloodSpepByArchiveId(archiveDto.Id, null, false);
                                    if (bloodSpepDto != null)
                                    {
                                        if ((bloodSpepDto.SpepResult == TestResultEnum.Qualification) &&
                                            (archiveDto.PlasmaStatus == PlasmaStatusEnum.Refused))
                                        {
                                            ViewBag.BloodSpepResultIsReview = true;
                                            ViewBag.CanRegister = false;
                                        }
                                    }
                                }
                                catch (CALNELIA.Utility.Exception.NotFoundException)
                                {
                                    //回收检测
                                }
                            }

                            try
                            {
                                var lastMedicalRecordDto = ServiceManagerFactory.CreatePhysicalExaminationService(UserGuid)
                                    .GetLastMedicalRecord(archiveDto.Id);
                                // Only sets the over-expired flag, and a record expiring today is
                                // not over-expired. A missing record is accepted. The same record
                                // is fetched again below for display.
                                if (lastMedicalRecordDto.ExpireDate < DateTime.Now.Date)
                                {
                                    ViewBag.MedicalRecordOverExpired = true;
                                }
                            }
                            catch (NoMedicalRecordException)
                            {

                            }

                            // Everything in this try depends on the last registration. If there is
                            // none, NoRegistrationException jumps to the catch, which repeats only
                            // the SPEP part of the identification checks.
                            try
                            {
                                //查询上一次登记是不是回收前的登记
                                var registrationDto = registrationService.GetLastRegistration(archiveDto.Id, true);
                                // Both the modification tied to that registration and the newest
                                // status-handle entry may be null, hence the ?. tests below.
                                var originPlasmaStatusDto = ServiceManagerFactory.CreatePhysicalExaminationService(UserGuid)
                                    .GetModifyInfoByRegistrationId(registrationDto.Id);
                                PlasmaStatusHandleDTO plasmaStatusHandleDTO = ServiceManagerFactory
                                    .CreatePlasmaStatusHandleService(UserGuid).GetLastByArchiveId(archiveDto.Id);

                                // Waiting period. In identification mode with a TimeLimit,
                                // registration stays blocked until Created.Date plus TimeLimit
                                // days. Example: created on day 10 with TimeLimit 7 gives day 17
                                // at midnight, so all of day 16 is blocked and day 17 is open. The
                                // status-handle rule applies only when this first condition is
                                // false and the handle is Available.
                                if (isIdentificationPlasma && originPlasmaStatusDto?.TimeLimit != null)
                                {
                                    if (originPlasmaStatusDto.Created.Date.AddDays(originPlasmaStatusDto.TimeLimit.AsInt()) > DateTime.Now)// 等待通过时间
                                    {
                                        ViewBag.CanRegister = false;

                                        ViewBag.PlasmaStatusLimit = originPlasmaStatusDto.TimeLimit.AsInt();
                                    }
                                }
                                else if (plasmaStatusHandleDTO?.TimeLimit != null && plasmaStatusHandleDTO.Status == AvailableOrNotEnum.Available)
                                {
                                    if (plasmaStatusHandleDTO.Created.Date
                                            .AddDays(plasmaStatusHandleDTO.TimeLimit.Value) > DateTime.Now)// 等待通过时间
                                    {
                                        ViewBag.CanRegister = false;
                                        ViewBag.PlasmaStatusLimit = plasmaStatusHandleDTO.TimeLimit;
                                    }
                                }

                                // Address taken from the last registration for the view.
                                ViewBag.Address = registrationDto.AddressFrom;
                                // Reset archives, and archives without a plasma card, count as
                                // temporary. When all four results of the last registration are
                                // Qualify, CanRegister is replaced by the
                                // TempPlasmaCardRegistration setting. An earlier false from this
                                // method can therefore become true here.
                                if (archiveDto.ArchiveStatus == ArchiveStatusEnum.Reset || string.IsNullOrWhiteSpace(archiveDto.PlasmaCard)) //临时浆员档案
                                {
                                    //非过期浆员判断条件：体检，检验，既往病史，检查
                                    //过期浆员判断条件：至少已做过一次初始体检信息
                                    if (registrationDto.BloodTestResult == TestValidationResultEnum.Qualify
                                        && registrationDto.ExamResult == TestValidationResultEnum.Qualify
                                        && registrationDto.MedicalHistoryResult == TestValidationResultEnum.Qualify
                                        && registrationDto.XRayResult == TestValidationResultEnum.Qualify)
                                    {
                                        ViewBag.AlreadyCanApply = true;
                                        ViewBag.CanRegister = settingService.GetBoolValue(SettingKeyEnum.TempPlasmaCardRegistration);
                                    }
                                }
                                
                                // Identification mode. When no plasma card is required, the last
                                // SPEP registration must be validated, and then the last SPEP
                                // result must be neither Unqualify nor Qualification. The exam
                                // info of the last registration must also be validated. Each
                                // unvalidated state sets NeedValidatePlasmaStatus and blocks.
                                if (isIdentificationPlasma)
                                {
                                    if (notHavePlasmaCard) 
                                    {
                                        try
                                        {

                                            // An archive with no SPEP registration throws
                                            // NoRegistrationException. It is caught at the end of
                                            // this inner try, and the archive goes on without
                                            // these checks.
                                            var current = ServiceManagerFactory.CreateRegistrationService(UserGuid).GetLastSpepRegistration(archiveDto.Id);
                                            if (current.SpepInfoValidationResult == ExamInfoValidationResultEnum.NotValidated)
                                            {
                                                ViewBag.NeedValidatePlasmaStatus = true;
                                                ViewBag.CanRegister = false;
                                            }
                                            else
                                            {
                                                try
                                                {
                                                    // A missing SPEP result (NotFoundException) leaves
                                                    // registration open.
                                                    var bloodSpepDto = ServiceManagerFactory.CreateBloodSpepService(UserGuid).GetLastBloodSpepByArchiveId(archiveDto.Id, null, false);
                                                    if (bloodSpepDto.SpepResult == TestResultEnum.Unqualify || bloodSpepDto.SpepResult == TestResultEnum.Qualification)
                                                    {
                                                        ViewBag.CanRegister = false;
                                                        ViewBag.SpepIsQualification = false;
                                                    }
                                                }
                                                catch (NotFoundException)
                                                {
                                                }
                                            }
                                        }
                                        catch (NoRegistrationException)
                                        {
                                            //该档案从没有登记过 走正常流程
                                        }
                                    }
                                    // Checked even when the SPEP part above has already blocked,
                                    // so both flags can end up set.
                                    if (registrationDto.ExamInfoValidateionResult == ExamInfoValidationResultEnum.NotValidated)
                                    {
                                        ViewBag.NeedValidatePlasmaStatus = true;
                                        ViewBag.CanRegister = false;
                                    }
                                }
                            
                            }
                            catch (NoRegistrationException)
                            {
                                // No earlier registration: the waiting-period, temporary-card and
                                // exam-validation checks are skipped. Only the SPEP block of
                                // identification mode runs, with the same rules as above.
                                Log.Info(string.Format("Archive {0} has no registration before.", archiveDto.Id));
                                if (isIdentificationPlasma)
                                {
                                    if (notHavePlasmaCard)
                                    {
                                        try
                                        {

                                            var current = ServiceManagerFactory.CreateRegistrationService(UserGuid).GetLastSpepRegistration(archiveDto.Id);
                                            if (current.SpepInfoValidationResult == ExamInfoValidationResultEnum.NotValidated)
                                            {
                                                ViewBag.NeedValidatePlasmaStatus = true;
                                                ViewBag.CanRegister = false;
                                            }
                                            else
                                            {
                                                try
                                                {
                                                    var bloodSpepDto = ServiceManagerFactory.CreateBloodSpepService(UserGuid).GetLastBloodSpepByArchiveId(archiveDto.Id, null, false);
                                                    if (bloodSpepDto.SpepResult == TestResultEnum.Unqualify || bloodSpepDto.SpepResult == TestResultEnum.Qualification)
                                                    {
                                                        ViewBag.CanRegister = false;
                                                        ViewBag.SpepIsQualification = false;
                                                    }
                                                }
                                                catch (NotFoundException)
                                                {
                                                }
                                            }
                                        }
                                        catch (NoRegistrationException)
                                        {
                                            //该档案从没有登记过 走正常流程
                                        }
                                    }
                                }
                            }

                            // Today's registration check returned false, so the already-registered
                            // message replaces img.
                            if (ViewBag.NoRegistration == false)
                            {
                                img = string.Format("当前浆员{0}今天已经登记过了", archiveDto.PersonalInfo.Name);
                            }


                            // The exam, X-ray, ECG and medical history records below are all
                            // optional. Each one's own not-found exception is logged, and its
                            // ViewBag entry stays unset.
                            var physicalService = ServiceManagerFactory.CreatePhysicalExaminationService(UserGuid);


                            try
                            {
                                PhysicalExamRecordDTO dto =
                                    physicalService.GetLastPhysicalExamRecord(archiveDto.Id);
                                ViewBag.LastExamRecord =
                                    ModelTransfer.PhysicalExamRecordTransfer(dto, false);
                            }
                            catch (NoPhysicalExamException)
                            {
                                Log.Info(string.Format("新建登记的档案{0}未有体检记录。", archiveDto.Id));
                            }


                            try
                            {
                                XRayRecordDTO dto = physicalService
                                    .GetLastesXRayRecord(archiveDto.Id);
                                ViewBag.LastXRayRecord = ModelTransfer.XRayTransfer(dto);
                            }
                            catch (NoXRayRecordException)
                            {
                                Log.Info(string.Format("新建登记的档案{0}未有胸透记录。", archiveDto.Id));
                            }

                            // ECG data is loaded only when the IsNeedElectrocardiogram config is
                            // true, with false as the default. An expired ECG is signalled by an
                            // exception instead of a return value, so each path sets both flags
                            // itself.
                            var sIsNeedElectrocardiogram = ConfigHelper.GetBool("IsNeedElectrocardiogram", false);
                            if (sIsNeedElectrocardiogram)
                            {
                                var electrocardiogramService = ServiceManagerFactory.CreateIElectrocardiogramService(UserGuid);
                                try
                                {
                                    ElectrocardiogramDto dto =
                                        electrocardiogramService.GetLastesElectrocardiogram(archiveDto.Id);
                                    ViewBag.LasElectrocardiogram =
                                        ModelTransfer.ElectrocardiogramTransfer(dto);
                                }
                                catch (NoElectrocardiogramException)
                                {
                                    Log.Info(string.Format("新建登记的档案{0}未有心电记录。", archiveDto.Id));
                                }

                                try
                                {
                                    ViewBag.HasElectrocardiogramWillExpired = electrocardiogramService.HasElectrocardiogramWillExpired(archiveDto.Id);
                                    ViewBag.HasElectrocardiogramExpired = false;
                                }
                                catch (ElectrocardiogramExpiredException)
                                {
                                    ViewBag.HasElectrocardiogramWillExpired = false;
                                    ViewBag.HasElectrocardiogramExpired = true;
                                }
                            }


                            try
                            {
                                MedicalRecordDTO dto =
                                    physicalService.GetLastMedicalRecord(archiveDto.Id);
                                ViewBag.LastMedicalRecord = ModelTransfer.MedicalRecordTransfer(dto, false);
                            }
                            catch (NoMedicalRecordException)
                            {
                                Log.Info(string.Format("新建登记的档案{0}未有病史记录。", archiveDto.Id));
                            }

                            // Starts as an empty model whose Id is Guid.Empty. That empty Id is
                            // how the code below tells "no quick check" from a loaded result.
                            var quickCheckResulEntity = new QuickCheckResultModel();

                            var isQuickCheckFlag = ServiceManagerFactory.CreateSettingService(UserGuid).GetBoolValue(CALNELIA.Utility.Enum.SettingKeyEnum.QuickChecks);

                            var samplingService = ServiceManagerFactory.CreateSamplingService(UserGuid);

                            // Local flag that is separate from ViewBag.CanRegister. Nothing in
                            // this method changes it, so the test-result block below runs.
                            var canRegister = true;

                            if (isQuickCheckFlag)
                            {
                                try
                                {
                                    quickCheckResulEntity = ModelTransfer.QuickCheckResultTransfer(ServiceManagerFactory.CreateQuickCheckResultService(UserGuid).GetCheckResultByArchiveId(archiveDto.Id));
                                }
                                catch (NoQuickCheckResultException)
                                {
                                    // 快检查找不到不做任何事
                                }
                            }

                            DateTime? expireDateTime = null;

                            if (canRegister == true)
                            {
                                // Chooses between the quick check and the last lab test for
                                // display and for expireDateTime. When a quick check exists, the
                                // one with the newer Created date wins, and a tie goes to the
                                // quick check. Example: a quick check on day 5 and a lab test on
                                // day 7 show the lab result and use its ExpiredDate.
                                try
                                {
                                    expireDateTime = quickCheckResulEntity.ExpiredDate;
                                    var lastestTestResult = samplingService.GetLastTestResult(archiveDto.Id);
                                    if (quickCheckResulEntity.Id != Guid.Empty)
                                    {
                                        if (lastestTestResult.Created.Date > quickCheckResulEntity.Created.Date)
                                        {
                                            expireDateTime = lastestTestResult.ExpiredDate;
                                            ViewBag.LastTestResult =
                                            ModelTransfer.BloodTestResultTransfer(lastestTestResult, false);
                                        }
                                        else
                                        {
                                            ViewBag.LastQuickTestResult = quickCheckResulEntity;
                                        }
                                    }
                                    else
                                    {
                                        expireDateTime = lastestTestResult.ExpiredDate;
                                        ViewBag.LastTestResult =
                                            ModelTransfer.BloodTestResultTransfer(lastestTestResult, false);
                                    }
                                }
                                catch (SampleTestResultNotFoundException)
                                {
                                    // No lab result and no quick check: hasSample becomes false,
                                    // so the sample lookup below is skipped. If a quick check
                                    // exists, hasSample stays null and the sample check still
                                    // runs.
                                    if (quickCheckResulEntity == null || quickCheckResulEntity.Id == Guid.Empty)
                                    {
                                        ViewBag.hasSample = false;
                                        ViewBag.LastTestResult = null;
                                        ViewBag.LastQuickTestResult = null;
                                    }
                                    Log.Info(string.Format("新建登记的档案{0}未有检验记录。", archiveDto.Id));
                                }

                                // Runs only while hasSample is still undecided. A received sample
                                // older than 48 hours whose expiry has passed sets sampleExpired
                                // and leaves hasSample null. Otherwise a sample counts if its
                                // expiry lies ahead or it was collected under 48 hours ago; for
                                // example, collected 30 hours ago gives true. Comparisons with a
                                // null expireDateTime are false.
                                if (ViewBag.hasSample == null)
                                {
                                    try
                                    {
                                        BloodSampleDTO sample = samplingService
                                            .GetLastSample(archiveDto.Id);
                                        if (sample.SampleState == SampleStateEnum.Receive && (DateTime.Now - sample.CollectDate).TotalHours > 48 && expireDateTime < DateTime.Now)
                                        {
                                            ViewBag.sampleExpired = true;
                                        }
                                        else
                                        {
                                            if (expireDateTime > DateTime.Now || (DateTime.Now - sample.CollectDate).TotalHours < 48)
                                            {
                                                ViewBag.hasSample = true;
                                            }
                                            else
                                            {
                                                ViewBag.hasSample = false;
                                            }
                                        }
                                    }
                                    catch (NotFoundException)
                                    {
                                        ViewBag.hasSample = false;
                                    }
                                }
                            }

                            var appointmentService = ServiceManagerFactory.CreateAppointmentService(UserGuid);
                            // Appointment shown as the last appointment when one is found. It is
                            // fetched again after the status branches for the appointment tip.
                            var appointmentDto = appointmentService.GetAppointmentByArchiveId(archiveDto.Id);

                            if (appointmentDto != null)
                            {
                                ViewBag.LastAppointment =
                                    ModelTransfer.AppointmentTransfer(appointmentDto);
                            }


                            // The archive model is created only on this eligible path. Blocked
                            // status, blacklist and exception paths therefore skip the summary
                            // block near the end.
                            model.Archive = ModelTransfer.ArchiveTransfer(archiveDto);
                            // Face mode (type 1, or type 3 with cookie "1"). A missing archive
                            // face picture blocks registration. The picture, even when null, and
                            // its URL, when present, are copied onto the model.
                            if (configuration == 1 || (configuration == 3 && Biometric == "1"))
                            {
                                //查询档案人脸照
                                FaceService faceService = new FaceService();
                                var oldImg = faceService.GetPictureByCondition(archiveDto.PersonalInfo.IDNum,null, FacePictureTypeEnum.archive);
                                if (oldImg == null)
                                {
                                    img = "该浆员没有人脸照，请更新";
                                    ViewBag.CanRegister = false;
                                }
                                model.Archive.PersonalInfo.FacePice = oldImg;

                                var oldImgUrl = faceService.GetPictureByConditionUrl(archiveDto.PersonalInfo.IDNum, null, FacePictureTypeEnum.archive);
                                if (oldImgUrl != null)
                                {
                                    model.Archive.PersonalInfo.PicUrl = oldImgUrl;
                                }
                            }
                            // A PlasmaType of 0 falls back to TemplatePlasmaType for the
                            // registration type.
                            model.RegisterType = model.Archive.PlasmaType == 0
                                ? model.Archive.TemplatePlasmaType
                                : model.Archive.PlasmaType;
                            ViewBag.FingerPrints = archiveDto?.FingerPrints;
                            // When this setting is on, an archive whose fingerprint list has zero
                            // entries is blocked.
                            if (settingService.GetBoolValue(SettingKeyEnum.FingerprintedCannotBeRegisteredAsBlood))
                            {
                                //登记不了
                                if (archiveDto?.FingerPrints.Count == 0)
                                {
                                    img = "没有录入指纹数据，请重新添加指纹数据";
                                    ViewBag.CanRegister = false;
                                }
                            }

                            var minAge = settingService.GetIntValue(SettingKeyEnum.MinAge.ToString());
                            var maxAge = settingService.GetIntValue(SettingKeyEnum.MaxAge.ToString());
                            var regularPlasmaMaxAge = settingService.GetIntValue(SettingKeyEnum.RegularPlasmaMaxAge.ToString());
                            // The upper age limit is RegularPlasmaMaxAge for regular donors and
                            // MaxAge otherwise.
                            var resultMaxAge = model.Archive.IsRegular ? regularPlasmaMaxAge : maxAge;


                            var ageExceed = false;
                            // Age must satisfy minAge <= Age < resultMaxAge. Example with minAge
                            // 18, MaxAge 55 and regular max 60: a regular donor aged 57 passes and
                            // a non-regular donor aged 55 is blocked.
                            if (model.Archive.PersonalInfo.Age < minAge || model.Archive.PersonalInfo.Age >= resultMaxAge)
                            {
                                ageExceed = true;
                                img = $"年龄超过限制(献浆人员年龄需要大于{minAge}岁,小于{resultMaxAge}岁)，无法登记献浆。";
                                ViewBag.CanRegister = false;
                            }


                            try
                            {
                                // Runs after the age check, so changes to IsRegular here do not
                                // revisit it. They do change the limit used for the near-overage
                                // notice further down.
                                if (!ageExceed)
                                {
                                    PlasmaDTO dto = plasmaService
                                        .GetLastAvaliablePlasma(archiveDto.Id);
                                    ViewBag.LastPlasmaRecord =
                                        ModelTransfer.PlasmaTransfer(dto, true, false);
                                    // Whole days between today and the collection date. Example:
                                    // collected 200 days ago with a limit of 180 sets
                                    // LastCollectingOverHalfYear.
                                    var passDays = (int)(DateTime.Now.Date - dto.DateCollected.Date).TotalDays;
                                    var hurryUp = settingService.GetBoolValue(SettingKeyEnum.HurryUpPlautyPlasmaPlan);
                                    var hurryUpDays = settingService.GetIntValue(SettingKeyEnum.SameDayCollectingPlasmaLimitTime
                                        .ToString());
                                    ViewBag.LastCollectingOverHalfYear = (passDays > hurryUpDays);
                                    // Past the limit, a regular donor whose age falls in [MaxAge,
                                    // RegularPlasmaMaxAge) stays regular when the hurry-up setting
                                    // is on. Any other long gap clears IsRegular. Within the
                                    // limit, the SetRegluarPlan setting either keeps the archive
                                    // value or forces regular.
                                    if (hurryUp && passDays > hurryUpDays && archiveDto.IsRegular &&
                                        model.Archive.PersonalInfo.Age >= maxAge &&
                                        model.Archive.PersonalInfo.Age < regularPlasmaMaxAge)
                                    {
                                        model.Archive.IsRegular = true;
                                    }
                                    else
                                    {
                                        if (passDays > hurryUpDays)
                                        {
                                            model.Archive.IsRegular = false;
                                        }
                                        else
                                        {
                                            switch ((SetRegluarPlanEnum)settingService.GetIntValue(SettingKeyEnum.SetRegluarPlan.ToString()))
                                            {
                                                case SetRegluarPlanEnum.notCount:
                                                    //不改变规则，按原来档案设定的规则
                                                    break;
                                                case SetRegluarPlanEnum.interludeReturn:
                                                    //按规则设定
                                                    model.Archive.IsRegular = true;
                                                    break;
                                                default:
                                                    break;
                                            }
                                        }

                                    }
                                }

                            }
                            catch (PlasmaRecordNotFoundException)
                            {
                                Log.Info(string.Format("新建登记的档案{0}未有有效的献浆记录。", archiveDto.Id));
                            }


                            // A positive result blocks, and def holds the remaining days; for
                            // example, 3 gives the message with 3 days.
                            if (plasmaService.HasPlasmaRecordInDays(archiveDto.Id, out def))
                            {
                                img = $"距上一次献浆的限制时间还有{def}天才能登记，暂时无法献浆";
                                ViewBag.CanRegister = false;
                            }

                            // X-ray expiry is also signalled by an exception, so each path sets
                            // both flags.
                            try
                            {
                                ViewBag.HasXrayRecordWillExpired = physicalService.HasXrayRecordWillExpired(archiveDto.Id);
                                ViewBag.HasXrayRecordExpired = false;
                            }
                            catch (XrayRecordExpiredException)
                            {
                                ViewBag.HasXrayRecordWillExpired = false;
                                ViewBag.HasXrayRecordExpired = true;
                            }

                            // Set only on this eligible path; all other paths keep the false set
                            // at the start.
                            ViewBag.ShowXrayWarning = true;


                            var collectingReactionService = ServiceManagerFactory.CreateCollectingReactionService(UserGuid);
                            var collectingReactions = collectingReactionService.GetCollectingReactionsByArchiveId(archiveDto.Id);
                            // Each reaction becomes "[start date]title1、title2", and reactions are
                            // joined with ";". A null ReactionStart gives "[]".
                            var collectingReactionItemTitles = collectingReactions.Select(x => $"[{x.ReactionStart?.ToString("yyyy-MM-dd")}]{string.Join("、", x.CollectingReactionItems.Select(r => r.ReactionTitle))}");
                            ViewBag.Reactions = string.Join(";", collectingReactionItemTitles);
                        }
                    }
                    // Runs after the status branches for every outcome that did not throw. The
                    // appointment is flagged when its date is today or earlier.
                    var isHaveAppointmentTip = ServiceManagerFactory.CreateSettingService(UserGuid).GetBoolValue(SettingKeyEnum.IsHaveAppointmentTip);
                    if (isHaveAppointmentTip)
                    {
                        var appointmentDto = ServiceManagerFactory.CreateAppointmentService(UserGuid).GetAppointmentByArchiveId(archiveDto.Id);
                        if (appointmentDto != null && DateTime.Now.Date >= appointmentDto.AppointmentDate.Date)
                        {
                            ViewBag.HasAppointment = true;
                            ViewBag.AppointmentDate = appointmentDto.AppointmentDate.Date;
                        }
                    }
                    var nextdateStr = "";
                    var day = ServiceManagerFactory.CreateSettingService(UserGuid).GetIntValue(SettingKeyEnum.NearestTimeBetweenTwoPlasma);//间隔天数
                    var plasmasInTwelveMonth = ServiceManagerFactory.CreatePlasmaService(UserGuid).GetPlasmasByArchiveIdInTwelveMonth(archiveDto.Id);

                    // Twelve-month count rules: 24 or more blocks, and exactly 22 only adds a
                    // notice. Exactly 23 takes the first returned record's collection date plus 12
                    // months and one day. If that is fewer than day days away, it is pushed to
                    // today plus day. Example: 5 days away with day 14 gives today plus 14.
                    if (plasmasInTwelveMonth.Count >= 24)
                    {
                        nextdateStr = "12个月内献浆次数不得超过24次";
                        ViewBag.CanRegister = false;
                    }
                    else if (plasmasInTwelveMonth.Count == 22)
                    {
                        nextdateStr = "12个月内献浆次数已达22次";
                    }
                    else if (plasmasInTwelveMonth.Count == 23)
                    {
                        var finalDate = plasmasInTwelveMonth.First().DateCollected.Date.AddMonths(12).AddDays(1);
                        if ((finalDate - DateTime.Today).Days < day)
                        {
                            finalDate = DateTime.Today.AddDays(day);
                        }
                        nextdateStr += string.Format("12个月内献血浆次数已达24次,下次献血浆最早预约时间为{0}", finalDate.ToDateString("yyyy-MM-dd"));
                    }
                    ViewBag.PlasmaCountErr = nextdateStr;
                    // BlockState 0 turns the address check off. isoutstation ends true when the ID
                    // address contains a DeviceNum value and no BlockWhiteList value, or when the
                    // whitelist is empty. The loop stops at the first station value that leaves it
                    // true.
                    int punCheck = settingService.GetIntValue(SettingKeyEnum.BlockState.ToString());
                    if (punCheck != 0)
                    {
                        var stationList =
                            ServiceManagerFactory.CreateConfigurationService(UserGuid)
                                .GetConfiguratuinByGroup(ConfigurationGroupEnum.DeviceNum.ToString());

                        var specialList =
                            ServiceManagerFactory.CreateConfigurationService(UserGuid)
                            .GetConfiguratuinByGroup(ConfigurationGroupEnum.BlockWhiteList.ToString());
                        bool isoutstation = false;
                        if (archiveDto.PersonalInfo.IDAddress != null && stationList.Count() != 0)
                        {
                            foreach (var stationName in stationList)
                            {
                                if (archiveDto.PersonalInfo.IDAddress.Contains(stationName.Value))
                                {
                                    isoutstation = true;
                                    foreach (var sp in specialList)
                                    {
                                        if (archiveDto.PersonalInfo.IDAddress.Contains(sp.Value))
                                        {
                                            isoutstation = false;
                                            break;
                                        }
                                    }
                                    if (specialList.Count == 0)
                                    {
                                        isoutstation = true;
                                    }
                                    if (isoutstation)
                                    {
                                        break;
                                    }
                                }
                            }                           
                        }
                        // An external-residence donor whose address matched gets an extra notice
                        // appended.
                        if (archiveDto.AreaType == AreaTypeEnum.ExternalResidence & isoutstation)
                        {
                            ViewBag.FieldPulpinglimitmsg += "该浆员为外地浆员，请核对身份证信息";
                        }
                        // Mode 1 only warns when isoutstation is false, replacing any notice
                        // above. Mode 2 appends to img and blocks.
                        if (punCheck == 1)
                        {
                            if (!isoutstation)
                            {
                                ViewBag.FieldPulpinglimitmsg = "该浆员身份证信息不在浆站采浆范围内，请确定是否外地浆员？";
                            }
                        }
                        else if (punCheck == 2)
                        {
                            if (!isoutstation)
                            {
                                img += "该浆员身份证信息不在浆站采浆范围内，无法献浆";
                                ViewBag.CanRegister = false;
                            }
                        }
                    }
                }
                catch (InternalServerError)
                {
                    // Any exception from the checks above ends the lookup path at that point. img
                    // is replaced with the matching message, while ViewBag values set before the
                    // throw remain.
                    img = "平台端请求错误，请稍候尝试或者联系管理员。";
                }
                catch (AuthenticationFailedException)
                {
                    img = "该系统无权限访问平台端数据，请联系管理员。";
                }
                catch (NetworkFailedError)
                {
                    img = "无法连接平台端系统，请稍候尝试或者联系管理员。";
                }
                catch (PersonalInfoNotFoundException)
                {
                    img = "没有人员相关信息，请先新建档案。";
                    ViewBag.HiddenSampleTips = true;
                }
                catch (ArchiveNotFoundException)
                {
                    img = "没有人员相关信息，请先新建档案。";
                    ViewBag.HiddenSampleTips = true;
                }
                catch (ArchiveExistInOtherStation)
                {
                    img = "该人员在其他浆站存在有效档案，无法登记回迁。";
                }
                // Summary for a displayed archive: total donation count, hepatitis injection
                // records, the count returned by GetPlasmasByArchiveIdAndYear, and the transport
                // fee.
                if (model.Archive != null)
                {
                    int plasmaTimes = ServiceManagerFactory.CreatePlasmaService(UserGuid)
                        .GetPlasmaTimesByArchiveId(model.Archive.Id);
                    var injectlist = ServiceManagerFactory.CreateInjectInfoService(UserGuid).GetInjectInfosTimesByArchiveId(model.Archive.Id, (int)InjectInfoTypeEnum.Hepatitis);
                    if (injectlist.Count != 0)
                    {
                        foreach (var inject in injectlist)
                        {
                            injcetsModel.Add(ModelTransfer.InjectInfoTransfer(inject));
                        }
                    }
                    // A count of 0 shows the never-donated text; otherwise the total appears
                    // inside 【】.
                    ViewBag.PlasmaTimes = plasmaTimes == 0 ? "该浆员未献过血浆" : "该浆员献浆总次数：【" + plasmaTimes + "】次";

                    var plasmaTimesByYear = ServiceManagerFactory.CreatePlasmaService(UserGuid)
                        .GetPlasmasByArchiveIdAndYear(DateTime.Now, model.Archive.Id);
                    ViewBag.PlasmaTimesByYear = plasmaTimesByYear.Count == 0 ? "该浆员12个月内未献过血浆" : "该浆员12个月内献浆次数：【" + plasmaTimesByYear.Count + "】次";
                    model.TransportFee = model.Archive.TransportFee;

                    // Near-overage notice. The limit date is the birthday plus the applicable max
                    // age, using IsRegular as possibly changed above. The text is appended while
                    // now falls between 15 days before that date and the date itself.
                    var limitAge = model.Archive.IsRegular ? settingService.GetIntValue(Convert.ToString(SettingKeyEnum.RegularPlasmaMaxAge), null) : settingService.GetIntValue(Convert.ToString(SettingKeyEnum.MaxAge), null);
                    var limitTime = model.Archive.PersonalInfo.Birthday.AddYears(limitAge);
                    if (limitTime.AddDays(-15) <= System.DateTime.Now && System.DateTime.Now <= limitTime)
                    {
                        img += $"该浆员即将超龄，到{limitTime.Year}年{limitTime.Month}月{limitTime.Day}日开始不能继续献血浆，谢谢您多年来对献浆事业的贡献！";
                    }

                    try
                    {
                        var TCUTest = ServiceManagerFactory.CreateTCUTestService(UserGuid).GetTCUTestByArchiveId(model.Archive.Id);
                        TCUTestModel tCUModel = ModelTransfer.TCUTestTransfer(TCUTest);
                        // Any of the three TCU items not qualified produces one message listing
                        // all three values and results. No record is ignored.
                        if (!(tCUModel.DgcResult == TCUItemTesult.qualified && tCUModel.NsResult == TCUItemTesult.qualified && tCUModel.XzResult == TCUItemTesult.qualified))
                        {
                            ViewBag.TCUMes = $"该浆员需做尿酸检测，上一次检测结果：【胆固醇：{tCUModel.DgcValue} {tCUModel.DgcResult.ToDescription()}; 尿酸:{tCUModel.NsValue} {tCUModel.NsResult.ToDescription()}; 血脂：{tCUModel.XzValue} {tCUModel.XzResult.ToDescription()}】";
                        }
                    }
                    catch (EntityNotExistException)
                    { }

                    try
                    {
                        var HBsAgAntibodyRecord = ServiceManagerFactory.CreateHBsAgAntibodyRecordService().GetLastRecord(model.Archive.Id);
                        // A LowPositive last antibody result sets the warning. With no record at
                        // all, NotHBsAgAntibody is set only for a donor with zero donations.
                        ViewBag.HBsAgAntibodyLowPositiveWarning = HBsAgAntibodyRecord.HBsAgAntibodyResult == HBsAgRecordResultEnum.LowPositive ? true : false;
                    }
                    catch (NoHBsAgAntibodyRecordException)
                    {
                        // 没有抗体记录,且首次献浆 下一次献浆 需要有疫苗记录
                        if (plasmaTimes == 0)
                        {
                            ViewBag.NotHBsAgAntibody = true;
                        }
                    }

                }

                // InjectCount holds "times,days" and defaults to "0,0". Both parts go through
                // int.Parse, so a value without a comma or with non-numeric text throws here.
                var RecycleInjectCount = settingService.GetStringValue(SettingKeyEnum.InjectCount, new SettingDTO { Key = SettingKeyEnum.InjectCount.ToString(), Value = "0,0", Type = SettingTypeEnum.STRING, Title = SettingKeyEnum.InjectCount.ToDescription(), Description = SettingKeyEnum.InjectCount.ToDescription() }).Split(',');
                var RecycleInjectCounttimes = int.Parse(RecycleInjectCount[0]);
                var RecycleInjectCountday = int.Parse(RecycleInjectCount[1]);

                // Booster reminder for archives with PlasmaType 0 and a non-zero times value. With
                // injections ordered by date, the times-th one (1-based) is taken. Its date plus
                // days must be today or earlier, and no injection may be Strengthen. Example:
                // "3,30" with the third injection on day 100 warns from day 130 onward.
                if (model.Archive != null && model.Archive.PlasmaType == 0 && !RecycleInjectCounttimes.Equals(0))
                {
                    var injectList = ServiceManagerFactory.CreateInjectInfoService().GetInjectInfoByArchiveId(model.Archive.Id).OrderBy(i => i.InjectDate);
                    if (injectList.Count() > 0)
                    {
                        int index = RecycleInjectCounttimes - 1;
                        if (index < injectList.Count() && index >= 0)
                        {
                            var temp = injectList.ToArray()[index].InjectDate.AddDays(RecycleInjectCountday).Date;
                            if (DateTime.Now.Date >= temp && !injectList.Any(i => i.Strengthen == true))
                            {
                                ypMessage.Add("该浆员需要注射免疫加强针");
                                ViewBag.ErrorMsg2 = ypMessage;
                            }
                        }
                    }
                }
                // Both message channels are published only here, after every check has had its
                // chance to change img.
                ViewBag.InjectsModel = injcetsModel;
                ViewBag.ErrorMsg = img;
                return View(model);
            }
            else
            {
                // Blank-form path. hasSample is set true, and the message plus, when
                // RegistKeepSupplyNum is on, the supply number and plasma type come from TempData
                // entries if present.
                ViewBag.hasSample = true;
                ViewBag.ErrorMsg = TempData["Registmessage"];
                if (settingService.GetBoolValue(SettingKeyEnum.RegistKeepSupplyNum) && TempData.ContainsKey("SupplyNum"))
                {
                    ViewBag.SupplyNum = TempData["SupplyNum"];
                    if (TempData.ContainsKey("PlasmaType"))
                    {
                        ViewBag.PlasmaType = TempData["PlasmaType"];
                    }
                }
                return View(model);
            }
        }
    }
}
