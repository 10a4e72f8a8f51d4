/*
 * Drives the blood-sample screens of the sampling area: a paged list, a create form that decides
 * whether a new sample may be saved, the save action itself, a detail view and a cookie setter.
 * Create runs a chain of lookups (archive, today's registration, settings, existing samples,
 * plasma records, face photo, HB records) and leaves its verdict in ViewBag.AllowSave and ViewBag
 * error messages for the view. Save repeats part of those checks on the server before it creates
 * the sample, stores an optional face image and recognition record, and can notify an external
 * calling queue. Create and Save share the BloodSampleBiometric cookie that SetCookie writes, and
 * both read the same FingerIgnores row for the registration.
 */
using CALNELIA.DTO;
using CALNELIA.DTO.Plasma;
using CALNELIA.DTO.Plasma.BloodSampleMgmt;
using CALNELIA.DTO.Plasma.Face;
using CALNELIA.DTO.Plasma.PersonalInfo;
using CALNELIA.Service;
using CALNELIA.Utility;
using CALNELIA.Utility.Enum;
using CALNELIA.Utility.Exception;
using CALNELIA.Utility.Face;
using CALNELIA.Utility.Helper;
using CALNELIA.Web.Areas.Regist.Models;
using CALNELIA.Web.Areas.Sampling.Models;
using CALNELIA.Web.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace CALNELIA.Web.Areas.Sampling.Controllers
{
    /// <summary>
    /// 血样管理Controller
    /// </summary>
    public class BloodSampleController : SamplingBaseController
    {
        /// <summary>
        /// 实现BaseController的抽象属性
        /// </summary>
        public override string ViewPower { get { return "SamplingView"; } }

        /// <summary>
        /// 血样首页
        /// </summary>
        /// <param name="queryModel">查询参数模型</param>
        /// <returns>显示结果</returns>
        public ActionResult Index(BloodSampleQueryModel queryModel)
        {
            // The request parameter wins over the bound model for the view flag, and a missing or
            // empty value becomes "0".
            ViewBag.IsRevisit = string.IsNullOrEmpty(Request["IsRevisit"]) ? "0" : Request["IsRevisit"];
            // The model's SampleNum is passed to GetSampleList in the slot after SupplySn,
            // separately from queryModel.Station further along.
            var station = queryModel.SampleNum;

            var samplingService = ServiceManagerFactory.CreateSamplingService(UserGuid);
            var resultCount = 0;
            // Stays null when no type is selected, so the list is not filtered by sample type.
            SampleTypeEnum? sampleType = null;
            if (queryModel.SampleType != null)
            {
                sampleType = queryModel.SampleType == null ? (SampleTypeEnum?)null : (SampleTypeEnum)queryModel.SampleType;
            }

            var hasSetRevisitDefault = ViewBag.IsRevisit == "1";
            // Revisit mode can come from the raw request or from the bound model; either one
            // forces the type filter to Revisit and hides the type selector, overriding any type
            // the user picked.
            if (hasSetRevisitDefault || queryModel.IsRevisit == "1")
            {
                queryModel.IsRevisit = "1";
                ViewBag.IsRevisit = "1";
                queryModel.ShowSampleType = false;
                sampleType = SampleTypeEnum.Revisit;
            }

            // resultCount receives the total match count, while Offset and Limit select the page
            // that is returned; TestHB is passed as an extra type argument to the service.
            var sampleList = samplingService.GetSampleList(queryModel.From, queryModel.To, queryModel.Crteria,
                queryModel.SupplySn, station, queryModel.Offset, queryModel.Limit, out resultCount, true, sampleType,
                queryModel.Station, SampleTypeEnum.TestHB).ToList();

            var list = new List<BloodSampleModel>(sampleList.Count);
            foreach (var item in sampleList)
            {
                // Each DTO is mapped into the view model using the same transfer call that Info
                // uses.
                list.Add(ModelTransfer.BloodSampleTransfer(item, true));
            }

            // The total is written back onto the query model so the view can build its pager from
            // it.
            queryModel.Total = resultCount;
            ViewBag.bloodSampleModel = list;
            ViewBag.QueryModel = queryModel;

            return View("index");
        }

        /// <summary>
        /// 新建血样
        /// </summary>
        /// <param name="ids">Ids Model</param>
        /// <returns>显示结果</returns>
        public ActionResult Create(IdsModel ids)
        {

            // On the first visit the cookie is created with "1", so biometric checking defaults to
            // on until SetCookie posts another value.
            if (Request.Cookies["BloodSampleBiometric"] != null)
            {
                // The cookie value is HTML-encoded before it is kept, and the code later compares
                // it with "1" and "2" as text.
                TempData["Biometric"] = Server.HtmlEncode(Request.Cookies["BloodSampleBiometric"].Value);
            }
            else
            {
                Response.Cookies["BloodSampleBiometric"].Value = "1";
                // Stored as the integer 1 here and as a string in the other branch; the ToString
                // below makes both compare as "1".
                TempData["Biometric"] = 1;
            }

            var IsCrossQR = TempData["Biometric"].ToString();


            // With calling turned on, the view receives the queue data for this station's
            // blood-sample queue.
            var enableCalling = ServiceManagerFactory.CreateSettingService(UserGuid).GetBoolValue(SettingKeyEnum.EnableCalling);
            ViewBag.CanCalling = enableCalling;

            if (enableCalling)
            {
                var queue = new CALNELIA.Utility.CallQueue.CallQueueService();
                // The queue key is the station code followed by "_BloodSample"; Save uses the same
                // key when it confirms a call.
                var number = queue.GetClientQueueNumber(ConfigHelper.StationCode + "_" + "BloodSample");
                var callModel = new CallModel()
                {
                    Queue = ConfigHelper.StationCode + "_" + "BloodSample",
                    Token = ConfigHelper.CallingToken,
                    MAC = ConfigHelper.StationCode + "_" + UserGuid,
                    QueueNumbers = number,
                    QueueName = "采集室"
                };

                ViewBag.CallModel = callModel;
            }

            //for Biometric type 
            var Biometric = ServiceManagerFactory.CreateSettingService(UserGuid).GetIntValue(SettingKeyEnum.BloodSampleBiometricRecognitionType.ToString());
            // Read once here and compared again further down: value 1 always checks the face
            // photo, value 3 checks it only while the cookie holds "1".
            ViewBag.BloodSampleBiometricRecognitionType = Biometric;

            var model = new BloodSampleDisplayModel();

            var samplingService = ServiceManagerFactory.CreateSamplingService(UserGuid);
            var registrationService = ServiceManagerFactory.CreateRegistrationService(UserGuid);

            // Set only on the no-registration path, and read in the withdrawal check at the end of
            // the method.
            bool rrecanCreateRSample = false;
            bool existBloodSampleHBIntraday = false;
            ViewBag.existBloodSampleHBIntraday = false;

            // Declared outside the try so the catch blocks can tell whether an archive was found
            // before the exception was thrown.
            ArchiveDTO archive = null;

            try
            {
                // With no usable identifier, an empty archive is shown with the card-reader
                // control so the operator can scan one.
                if (!ids.Valid)
                {
                    model.Archive = new ArchiveModel();
                    model.Archive.ShowReadArchiveCode = true;
                }
                else
                {
                    var registration = (RegistrationDTO)null;

                    try
                    {
                        // The identifiers are tried in a fixed order (ID number, plasma card,
                        // archive code, supply number), and only the first non-blank one is used.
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
                        else if (!string.IsNullOrWhiteSpace(ids.SupplyNum))
                        {
                            archive = ServiceManagerFactory.CreateArchiveService(UserGuid).GetArchiveBySupplyNum(ids.SupplyNum);
                        }
                    }
                    catch (ArchiveNotFoundException)
                    {
                        // The empty model is replaced almost at once: archive is still null, so
                        // the next check throws PersonalInfoNotFoundException and the outer catch
                        // takes over.
                        model.Archive = new ArchiveModel(); //回访不需要档案
                    }

                    if (archive == null)
                    {
                        throw new PersonalInfoNotFoundException();
                    }

                    model.Archive = ModelTransfer.ArchiveTransfer(archive);

                    // Today's registration decides the normal path; the last registration is
                    // loaded only to be shown in the view.
                    registration = registrationService.GetTodayRegistration(archive.Id, true);
                    var lastRegistration = registrationService.GetLastRegistration(archive.Id, true);
                    ViewBag.FingerPrints = archive?.FingerPrints;
                    ViewBag.CurrentRegistration = ModelTransfer.RegistrationTransfer(registration);
                    ViewBag.lastRegistration = ModelTransfer.RegistrationTransfer(lastRegistration);

                    // Set to false before the registration check, so the no-registration path
                    // starts from false unless the revisit logic turns saving on.
                    ViewBag.AllowSave = false;

                    if (registration == null)
                    {
                        // This exception moves control to the revisit-only branch of the outer
                        // catch.
                        throw new NoRegistrationException();
                    }

                    var count = 0;
                    // Offset 0 and limit 0 with this registration's supply number load the samples
                    // already linked to the registration.
                    var sampleexistuser = samplingService.GetSampleList(null, null, null, registration.SupplyNum, null, 0, 0, out count,true, null, "",SampleTypeEnum.TestHB);
                    // Revisit samples are ignored, and so are samples in any state other than
                    // Normal or Received.
                    if (sampleexistuser.Any(d => d.SampleType != SampleTypeEnum.Revisit && (d.SampleState == SampleStateEnum.Normal || d.SampleState == SampleStateEnum.Received)))
                    {
                        ViewBag.ErrorMsg = "此登记已存在有效血样";
                    }
                    // AllowSave starts out true at this point; each check that follows can switch
                    // it back off and leave its own message.
                    ViewBag.AllowSave = true;


                    var drawlimit流感 = ServiceManagerFactory.CreateSettingService(default(Guid)).GetBoolValue(SettingKeyEnum.Drawlimit, null);
                    // When the draw limit setting is on, saving is blocked unless the exam info
                    // result is HistoryPassed or NoHistory, or unless the blood test result is
                    // Ignored.
                    if (drawlimit流感 && registration.ExamInfoValidateionResult != ExamInfoValidationResultEnum.HistoryPassed && registration.ExamInfoValidateionResult != ExamInfoValidationResultEnum.NoHistory && registration.BloodTestResult != TestValidationResultEnum.Ignored)
                    {
                        ViewBag.ErrorMsg = "该浆员状态变更已审核，无法新建血样";
                        ViewBag.AllowSave = false;
                    }

                    // A SettingDTO is passed in alongside the key; its Value is the draw limit
                    // result in lowercase text, so both settings carry the same default value.
                    var IsHealthCheckAvailable = ServiceManagerFactory.CreateSettingService(default(Guid))
                   .GetBoolValue(SettingKeyEnum.IsHealthCheckAvailable, new SettingDTO
                   {
                       Key = SettingKeyEnum.IsHealthCheckAvailable.ToString(),
                       Value = drawlimit流感.ToString().ToLower(),
                       Type = SettingTypeEnum.CheckBox,
                       Title = SettingKeyEnum.IsHealthCheckAvailable.ToDescription(),
                       Description = SettingKeyEnum.IsHealthCheckAvailable.ToDescription()
                   });

                    if (IsHealthCheckAvailable)
                    {
                        // The physical exam check runs first; if the medical history check also
                        // fails, its message replaces this one.
                        if (registration.ExamResult != TestValidationResultEnum.Passed)
                        {
                            ViewBag.ErrorMsg = registration.ExamResult == TestValidationResultEnum.Ignored ? "该浆员今日未做体检检查，无法新建血样" : "该浆员今日体检检查未通过，无法新建血样";
                            ViewBag.AllowSave = false;
                        }

                        if (registration.MedicalHistoryResult != TestValidationResultEnum.Passed)
                        {
                            ViewBag.ErrorMsg = registration.MedicalHistoryResult == TestValidationResultEnum.Ignored ? "该浆员今日未做健康征询，无法新建血样" : "该浆员今日健康征询未通过，无法新建血样";
                            ViewBag.AllowSave = false;
                        }

                        // 验证结果都不通过的情况
                        if (registration.ExamResult != TestValidationResultEnum.Passed &&
                            registration.MedicalHistoryResult != TestValidationResultEnum.Passed)
                        {
                            // 1.都未检查
                            if (registration.ExamResult == TestValidationResultEnum.Ignored &&
                                registration.MedicalHistoryResult == TestValidationResultEnum.Ignored)
                            {
                                ViewBag.ErrorMsg = "该浆员今日未做体检检查、未做健康征询，无法新建血样";
                            }


                            // 2.都未通过
                            if (registration.ExamResult == TestValidationResultEnum.Failed &&
                                registration.MedicalHistoryResult == TestValidationResultEnum.Failed)
                            {
                                ViewBag.ErrorMsg = "该浆员今日体检检查未通过、健康征询未通过，无法新建血样";
                            }

                            // 3.未体检，征询未通过
                            if (registration.ExamResult == TestValidationResultEnum.Ignored &&
                                registration.MedicalHistoryResult == TestValidationResultEnum.Failed)
                            {
                                ViewBag.ErrorMsg = "该浆员今日未做体检检查、健康征询未通过，无法新建血样";
                            }

                            // 4.体检未通过，未征询
                            if (registration.ExamResult == TestValidationResultEnum.Failed &&
                                registration.MedicalHistoryResult == TestValidationResultEnum.Ignored)
                            {
                                ViewBag.ErrorMsg = "该浆员今日体检检查未通过、未做健康征询，无法新建血样";
                            }

                        }
                    }



                    // This prompt is separate from ErrorMsg and does not change AllowSave.
                    ViewBag.ReceiveMessage = string.Empty;
                    //标记回访血样
                    var model1 = new BloodSampleDTO();
                    // Only revisit samples that are not deleted count; the one with the latest
                    // CollectDate is the one inspected.
                    var samples = samplingService.GetSampleByArchiveId(archive.Id).Where(e =>
                        e.SampleState != SampleStateEnum.Deleted && e.SampleType == SampleTypeEnum.Revisit);
                    if (samples.Count() != 0)
                    {
                        model1 = (BloodSampleDTO)samples.OrderBy(e => e.CollectDate).Last();
                        var result = samplingService.GetTestResultBySampleId(model1.Id);
                        // A revisit sample with no test result yet that was created today makes
                        // the view ask whether a physical-exam sample should still be taken.
                        if (result == null)
                        {
                            if (DateTime.Now.Date == model1.Created.Date)
                            {
                                ViewBag.ReceiveMessage = "该浆员存在回访血样，是否再采集体检血样";
                            }
                        }
                    }



                    // 判断是否存在未使用的血浆
                    try
                    {
                        // The call is used only for its exception: a NotFoundException means no
                        // plasma record exists for this supply number.
                        ServiceManagerFactory.CreatePlasmaService(UserGuid).GetPlasma(registration.SupplyNum);
                    }
                    catch (NotFoundException)
                    {
                        // The flag is set only for regular donors, and only after the plasma
                        // lookup has failed.
                        if (model.Archive.IsRegular)
                        {
                            ViewBag.IsRegularAndNoPlasma = true;
                        }
                    }


                    // The archive model is built again here, so any change made to the earlier
                    // model is discarded.
                    model.Archive = ModelTransfer.ArchiveTransfer(archive);
                    model.ArchiveId = model.Archive.Id;
                    model.Archive.ShowReadArchiveCode = true; // 是否显示读卡控件

                    model.RegistrationId = registration.Id;

                    // When material status checking is on, an archive that is NotPlasma or has no
                    // plasma card must have had a physical exam today before saving.
                    if (ServiceManagerFactory.CreateSettingService(UserGuid).GetBoolValue(SettingKeyEnum.BloodsampleValidateMaterialsStatus)
                        && (archive.ArchiveStatus == ArchiveStatusEnum.NotPlasma ||
                        string.IsNullOrWhiteSpace(archive.PlasmaCard)))
                    {
                        if (registration.ExamResult == TestValidationResultEnum.Ignored)
                        {
                            ViewBag.ErrorMsg = "请先体检";
                            ViewBag.AllowSave = false;
                        }
                    }
                }

                // This lookup runs for the invalid-identifier path as well; there
                // model.RegistrationId keeps its default value.
                var fingerIgnore = false;
                var context = new CALNELIA.Database.PowerContext();
                var fingerignore = context.FingerIgnores.Where(e => e.RegistrationId == model.RegistrationId).FirstOrDefault();
                if (fingerignore == null)
                {
                    fingerIgnore = false;
                }
                else
                {
                    // Only the Allowed status lets this registration skip the face-photo
                    // requirement.
                    fingerIgnore = fingerignore.FingerIgnoreStatus == FingerIgnoreStatusEnum.Allowed;
                }

                //Biometric 为1登记发现验证指  为2 不验证  为3,手动开启验证指纹
                if ((Biometric == 1) || (Biometric == 3 && IsCrossQR == "1"))
                {

                    // Archives without an ID number skip the face check, since the photo lookup is
                    // keyed on that number.
                    if (model.Archive.PersonalInfo.IDNum != null && !fingerIgnore)
                    {

                        var faceService = new FaceService();
                        var PicturePath = faceService.GetPictureByCondition(model.Archive.PersonalInfo.IDNum, null,
                               FacePictureTypeEnum.SimgleRegister
                               );
                        // With no registration photo on file, saving is blocked and the operator
                        // is asked to update the photo.
                        if (PicturePath == null)
                        {
                            ViewBag.ErrorMsg = "该浆员没有人脸照，请更新";
                            ViewBag.AllowSave = false;
                        }

                        {
                            // The path is written to the model whether or not a photo was found.
                            model.Archive.PersonalInfo.FacePice = PicturePath;
                        }


                    }
                }



                // A withdrawn donor cannot save on the normal path. The check at the end of the
                // method covers the revisit path separately.
                if (model.Archive.PlasmaStatus == PlasmaStatusEnum.Withdrawal)
                {
                    ViewBag.AllowSave = false;
                }

                var IsHaveBloodSampleHB = ServiceManagerFactory.CreateSettingService(UserGuid).GetBoolValue(SettingKeyEnum.IsHaveBloodSampleHB);

                // When HB records are enabled, the view is told whether one already exists today
                // for this donor.
                if (IsHaveBloodSampleHB)
                {
                    try
                    {                        
                        // Unlike the archive lookup, this uses null checks instead of blank checks
                        // and never falls back to the supply number, so it can stay null.
                        string idnum = null;
                        if (ids.IdNum != null)
                        {
                            idnum = ids.IdNum;
                        }
                        else if (ids.PlasmaCard != null)
                        {
                            idnum = ids.PlasmaCard;
                        }
                        else if (ids.ArchiveCode != null)
                        {
                            idnum = ids.ArchiveCode;
                        }                                                                            

                        existBloodSampleHBIntraday = ServiceManagerFactory.CreateBloodSampleHBService(UserGuid).ExistBloodSampleHBIntraday(idnum);                        
                        
                    }
                    catch(NotEmptyException)
                    {
                        // The service's NotEmptyException is treated as meaning that an HB record
                        // exists today.
                        existBloodSampleHBIntraday = true;
                    }
                    ViewBag.existBloodSampleHBIntraday = existBloodSampleHBIntraday;
                }
                // Successful normal path. The catch blocks below fall through to the shared
                // withdrawal check and the final View call.
                return View(model);
               

                
            }
            catch (NoRegistrationException)
            {
                ViewBag.ErrorMsg = "浆员还没有登记";
                // With no registration for today, only a revisit sample can be created, and the
                // model is switched to that type.
                model.OnlyRevist = true;
                model.SampleType = SampleTypeEnum.Revisit;
                try
                {
                    if (archive != null)
                    {
                        // Saving is allowed only if the service says a revisit sample can be
                        // created for this archive.
                        rrecanCreateRSample = samplingService.CanCreateRevisitSample(archive.Id);
                        ViewBag.CanCreateRevistSample = rrecanCreateRSample;

                        ViewBag.AllowSave = rrecanCreateRSample;
                        ViewBag.IgnoreHintInRevist = true;

                        var plasmaService = ServiceManagerFactory.CreatePlasmaService(UserGuid);

                        if (rrecanCreateRSample)
                        {
                            try
                            {
                                var lastPlasma = plasmaService.GetLastAvaliablePlasma(archive.Id);
                                // The number of whole days since the last available plasma
                                // collection, counted on dates only. For example, collected 400
                                // days ago with RevistTimeInterval 365 gives 400 > 365, so saving
                                // is blocked.
                                var days = (int)(DateTime.Now.Date - lastPlasma.DateCollected.Date).TotalDays;
                                var revisitDays = ServiceManagerFactory.CreateSettingService(UserGuid).GetIntValue(SettingKeyEnum.RevistTimeInterval.ToString());
                                // A RevistTimeInterval of zero or less turns the day limit off
                                // entirely.
                                if (revisitDays > 0)
                                {
                                    if (days > revisitDays)
                                    {
                                        ViewBag.LastPlasmaTimeMoreThanOneYear = true;
                                        ViewBag.AllowSave = false;

                                    }
                                    else
                                    {

                                        // The configured company decides between two rules: reject
                                        // any revisit sample that has not been received yet, or
                                        // apply the hour window below.
                                        if (ConfigHelper.CompanyName == CompanyNameEnum.Plasma)
                                        {
                                            if (samplingService.HasRevisitSampleNotReceive(archive.Id))
                                            {
                                                // 若存在回访血样，则不允许再创建。
                                                throw new AlreadyHasRevistSampleException();
                                            }
                                        }
                                        else
                                        {
                                            //存在时限内的回访血样不允许创建
                                            var lastsamples = new BloodSampleDTO();
                                            var samples = samplingService.GetSampleByArchiveId(archive.Id).Where(e =>
                                                e.SampleState != SampleStateEnum.Deleted && e.SampleType == SampleTypeEnum.Revisit);

                                            // Only the latest non-deleted revisit sample is
                                            // checked, and only while it has no test result yet.
                                            if (samples.Count() != 0)
                                            {
                                                lastsamples = (BloodSampleDTO)samples.OrderBy(e => e.CollectDate).Last();

                                                var result = samplingService.GetTestResultBySampleId(lastsamples.Id);
                                                if (result == null)
                                                {
                                                    var dfre = lastsamples.Created;
                                                    var sampleHour = ServiceManagerFactory.CreateSettingService(UserGuid).GetIntValue(SettingKeyEnum.RevisitSampleTimeIntervalInHours.ToString());

                                                    // The window ends at Created plus
                                                    // RevisitSampleTimeIntervalInHours. For example,
                                                    // created at 10:00 with the setting at 72 means
                                                    // saving stays blocked until 10:00 three days later.
                                                    var code = dfre.AddHours(sampleHour);
                                                    var curent = DateTime.Now;
                                                    var flag60 = curent < code;
                                                    //时限内不允许采集
                                                    if (flag60)
                                                    {
                                                        List<string> tip = new List<string>();
                                                        tip.Add($"该浆员已存在回访血样");
                                                        tip.Add($"采集时间为{dfre}");
                                                        tip.Add($"样品编号为{lastsamples.SampleNum}");
                                                        // Both branches store the three-line notice in
                                                        // ErrorMsg2; only AllowSave differs between them.
                                                        ViewBag.ErrorMsg2 = tip;
                                                        ViewBag.AllowSave = false;
                                                    }
                                                    else
                                                    {

                                                        List<string> tip = new List<string>();
                                                        tip.Add($"该浆员已存在回访血样");
                                                        tip.Add($"采集时间为{dfre}已经超过{sampleHour}小时，请重新采集");
                                                        tip.Add($"样品编号为{lastsamples.SampleNum}");
                                                        ViewBag.ErrorMsg2 = tip;
                                                        // Past the window the old sample no longer blocks,
                                                        // and the notice asks for a new collection.
                                                        ViewBag.AllowSave = true;
                                                    }

                                                }



                                            }

                                        }

                                    }

                                }

                            }
                            catch (PlasmaRecordNotFoundException)
                            {
                                // A donor with no plasma record keeps the AllowSave value set from
                                // CanCreateRevisitSample; the missing record is only logged.
                                Log.Info($"{model.Archive.Id} has not Plasma。");


                            }


                        }
                    }

                    try
                    {
                        // This uses model.Archive.Id and not the local archive, so it still runs
                        // when archive was null.
                        var registration = registrationService.GetLastRegistration(model.Archive.Id, true);
                        if (ServiceManagerFactory.CreateSettingService(default(Guid)).GetBoolValue(SettingKeyEnum.Drawlimit, null))
                        {
                            // With the draw limit setting on, a last registration whose exam info
                            // result is HistoryPassed needs its plasma status validated first, so
                            // saving is blocked.
                            if (registration.ExamInfoValidateionResult == ExamInfoValidationResultEnum.HistoryPassed)
                            {
                                ViewBag.NeedValidatePlasmaStatus = true;
                                ViewBag.AllowSave = false;
                            }
                        }


                    }
                    catch (NoRegistrationException)
                    {
                        Log.Info($"{model.Archive.Id} has not Registration。");
                    }
                }
                catch (AlreadyHasRevistSampleException)
                {
                    ViewBag.ErrorMsg = "该浆员已采集或接收了回访血样";
                    model.Archive = new ArchiveModel();
                    ViewBag.AllowSave = false;
                }

                //是否 忽略识别
                if (ViewBag.AllowSave == true)
                {
                    var ConfigStation =  CALNELIA.Utility.ConfigHelper.CompanyName;
                    
                    // Only one configured company keeps face recognition required here; every
                    // other company ignores it.
                    if (ConfigStation == CompanyNameEnum.Weldania)
                    {
                        ViewBag.IgnoreRecognition = false;
                    }
                    else
                    {
                        ViewBag.IgnoreRecognition = true;
                    }

                    var faceService = new FaceService();
                    var PicturePath = faceService.GetPictureByCondition(model.Archive.PersonalInfo.IDNum, null,
                           FacePictureTypeEnum.SimgleRegister
                           );
                    // Unlike the normal path, the photo path is written only when a photo was
                    // found.
                    if (PicturePath!=null)
                    {
                        model.Archive.PersonalInfo.FacePice = PicturePath;
                    }

                }
            }
            catch (PersonalInfoNotFoundException)
            {
                // Reached when none of the identifiers matched an archive, including the case
                // where the archive lookup threw ArchiveNotFoundException.
                ViewBag.ErrorMsg = "没有人员相关信息，请先新建档案";
                model.Archive = new ArchiveModel();
            }

            // Runs after the catch paths. A withdrawn donor is blocked again unless a revisit
            // sample is allowed and the sampling service reports no positive result.
            if (model.Archive.PlasmaStatus == PlasmaStatusEnum.Withdrawal && ViewBag.AllowSave)
            {
                ViewBag.AllowSave = false;

                if (rrecanCreateRSample)
                {
                    if (archive != null)
                    {
                        var hasPositiveResult = ServiceManagerFactory.CreateSamplingService(UserGuid)
                                    .HasPositiveResult(model.Archive.Id);
                        if (!hasPositiveResult)
                        {
                            // The view flag is set to true when HasPositiveResult returned false,
                            // and saving is re-enabled in that same case.
                            ViewBag.HasPositiveResult = true;
                            ViewBag.AllowSave = true;
                        }
                    }
                }
            }

            return View(model);
        }


        /// <summary>
        /// 保存血样
        /// </summary>
        /// <param name="model">保存血样参数</param>
        /// <returns>执行结果</returns>
        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult Save(BloodSampleDisplayModel model)
        {
            // The same setting as in Create decides below whether a face image must be uploaded.
            var Biometric = ServiceManagerFactory.CreateSettingService(UserGuid).GetIntValue(SettingKeyEnum.BloodSampleBiometricRecognitionType.ToString());
            model.Updated = DateTime.Now; //添加修改时间
            model.Created = DateTime.Now; //添加创建时间

            var currentTime = DateTime.Now;
            // 172800 seconds is 48 hours. For example, a CollectDate 49 hours ago gives 176400
            // seconds and the save is refused.
            double totalSeconds = (currentTime - model.CollectDate).TotalSeconds;
            //添加血样时限限制
            if (totalSeconds > 172800)
            {
                TempData["SamplingMessage"] = "采集时间超过48小时无法采样";
                return SaveAutoRedirect("Create");
            }
            else
            {

                // Every saved sample starts in Normal state; collection org and department come
                // from the logged-in user, not from the form.
                model.SampleState = SampleStateEnum.Normal;

                model.CollectOrgId = this.User.User.DeptCode;
                model.CollectDeptName = this.User.User.DeptName;

                if (string.IsNullOrEmpty(model.CollectOperator))
                {
                    // The form value is kept when present, and the current user's name is used
                    // only as a fallback.
                    model.CollectOperator = this.User.User.Name;
                }

                var service = ServiceManagerFactory.CreateSamplingService(UserGuid);
                // The transfer picks the DTO subtype from the model; revisit samples also record
                // the current user as collector.
                var dto = ModelTransfer.BloodSampleTransfer(model);

                if (dto is BloodSampleRevisitDTO)
                {
                    ((BloodSampleRevisitDTO)dto).RevistCollecter = User.User.Name;
                }

                try
                {
                    // With UseTest off, any blood sample created today blocks another one,
                    // whatever its type.
                    if (!ServiceManagerFactory.CreateSettingService(UserGuid).GetBoolValue(SettingKeyEnum.UseTest))
                    {
                        if (service.HasBloodSampleToday(dto.Archiveid))
                        {
                            TempData["SamplingMessage"] = "该浆员今日已录入血样信息，请勿重复录入";
                            return SaveAutoRedirect("Create");
                        }
                    }
                    else
                    {
                        var archiveId = dto.Archiveid;

                        IEnumerable<BloodSampleDTO> samples;

                        // 1 如果是回访，存在同种类型不通过血样则跳转，不存在则允许保存。
                        if (dto.SampleType == SampleTypeEnum.Revisit)
                        {
                            var samplingService = ServiceManagerFactory.CreateSamplingService(UserGuid);

                            // Repeats Create's revisit rules on the server, since the posted form
                            // alone does not prove they were met.
                            var canCreate = samplingService.CanCreateRevisitSample(dto.Archiveid);


                            var plasmaService = ServiceManagerFactory.CreatePlasmaService(UserGuid);

                            if (canCreate)
                            {
                                // Same day count as in Create. For example, 400 days since the
                                // last plasma with the limit at 365 is refused.
                                var lastPlasma = plasmaService.GetLastAvaliablePlasma(dto.Archiveid);
                                var days = (int)(DateTime.Now.Date - lastPlasma.DateCollected.Date).TotalDays;
                                var revisitDays = ServiceManagerFactory.CreateSettingService(UserGuid).GetIntValue(SettingKeyEnum.RevistTimeInterval.ToString());
                                if (revisitDays > 0)
                                {
                                    if (days > revisitDays)
                                    {
                                        TempData["SamplingMessage"] = $"该浆员最后一次采浆已超过 {revisitDays}天，无法创建回访血样。";
                                        return SaveAutoRedirect("Create");
                                    }
                                }

                            }
                            else
                            {
                                TempData["SamplingMessage"] = "未到检疫期，无法创建回访血样。";
                                return SaveAutoRedirect("Create");
                            }
                        }

                        // 过滤掉测试过程中被关闭的血样
                        if (ServiceManagerFactory.CreateSettingService(UserGuid).GetBoolValue(SettingKeyEnum.IsShwoitemtest))
                        {
                            samples = service.GetSampleByArchiveId(dto.Archiveid).Where(e => e.Created.Date == DateTime.Now.Date && (e.SampleType == dto.SampleType || (e.SampleType == SampleTypeEnum.ItemTest && dto.SampleType == SampleTypeEnum.Registration) || (e.SampleType == SampleTypeEnum.Registration && dto.SampleType == SampleTypeEnum.ItemTest)) && !(e.SampleState==SampleStateEnum.Deleted));
                        }
                        else
                        {
                            samples = service.GetSampleByArchiveId(dto.Archiveid).Where(e => e.Created.Date == DateTime.Now.Date && e.SampleType == dto.SampleType);
                        }

                        // A duplicate only gets a message for Registration or Revisit types; every
                        // type redirects without saving.
                        if (samples.Count() > 0)
                        {
                            if (dto.SampleType == SampleTypeEnum.Registration)
                            {
                                TempData["SamplingMessage"] = "该浆员今日已录入体检血样信息，请勿重复录入";
                            }

                            if (dto.SampleType == SampleTypeEnum.Revisit)
                            {
                                TempData["SamplingMessage"] = "该浆员今日已录入回访血样信息，请勿重复录入";
                            }

                            return SaveAutoRedirect("Create");


                        }

                    }
                }
                catch (NotFoundException e)
                {
                    // After a NotFoundException the message is stored, but the save continues.
                    TempData["SamplingMessage"] = e.ToString();
                }

                var fingerIgnore = false;

                var context = new CALNELIA.Database.PowerContext();
                // The same FingerIgnores lookup as in Create; an Allowed row for the registration
                // lifts the face upload requirement.
                var fingerignore = context.FingerIgnores.Where(e => e.RegistrationId == model.RegistrationId).FirstOrDefault();
                if (fingerignore == null)
                {
                    fingerIgnore = false;
                }
                else
                {

                    if (fingerignore.FingerIgnoreStatus == FingerIgnoreStatusEnum.Allowed)//多次失败后允许忽略
                    {
                        fingerIgnore = true;
                    }
                    else
                    {
                        fingerIgnore = false;
                    }


                }
                var UploadFace = false;

                string FacePath = "";

                var IsCrossQR = "";
                if (Request.Cookies["BloodSampleBiometric"] != null)
                {
                    // The cookie written by SetCookie decides, together with the Biometric
                    // setting, whether the face is captured.
                    IsCrossQR = Server.HtmlEncode(Request.Cookies["BloodSampleBiometric"].Value).ToString();
                }
                // Biometric 1 uploads unless ignoring is allowed or the cookie is "2"; Biometric 3
                // uploads only with the cookie at "1"; any other value never uploads.
                if (Biometric == 1)//登记校验
                {

                    if (!fingerIgnore)
                    {
                        UploadFace = true;

                        if (IsCrossQR == "2")//手工跳过验证
                            UploadFace = false;

                    }

                }
                else if (Biometric == 3)
                {
                    if (!fingerIgnore)
                    {
                        if (IsCrossQR == "1")
                            UploadFace = true;
                    }

                }


                // Registration samples map to BloodSampleRegister and revisit samples to
                // BloodSampleRevisit; every other type uses BloodSampleHB. Info uses the same
                // mapping to find the picture again.
                var FacetType = dto.SampleType == SampleTypeEnum.Registration ? FacePictureTypeEnum.BloodSampleRegister : (dto.SampleType == SampleTypeEnum.Revisit ? FacePictureTypeEnum.BloodSampleRevisit : FacePictureTypeEnum.BloodSampleHB);

                if (UploadFace)
                {
                    var faceService = new FaceService();
                    bool inserstatus = false;
                    // The image is stored before the sample exists, so a failure here redirects
                    // without creating a sample; FacePath receives the stored location.
                    inserstatus = faceService.InsertPic(model.Archive.PersonalInfo.IDNum, FacetType, model.Archive.PersonalInfo.PictureBase64, out FacePath);
                    if (inserstatus == false)
                    {
                        TempData["SamplingMessage"] = "新建血样失败，人脸图片保存错误";
                        return SaveAutoRedirect("Create");
                    }



                }

                // The returned DTO supplies the Id that links the log entry, the face record, the
                // temp sample and the HB record.
                var sampledto = service.CreateSample(dto); //添加血样
                #region 记录采集血样操作日志
                // Log failures are caught and logged, so they never undo or block a sample that
                // has already been created.
                try
                {
                    var sysOptionLogService = ServiceManagerFactory.CreateSysOptionLogService(UserGuid);
                    var logDto = sysOptionLogService.GetLogOptionDto(SysOptionLogTypeEnum.BloodCollection);
                    logDto.LogContent = $"账号{this.User.UserName}在{DateTime.Now.ToString()}新建了血样采集，采样信息【身份证：{sampledto.Archive.PersonalInfo.IDNum}，姓名：{sampledto.Archive.PersonalInfo.Name}，供浆证号：{sampledto.Archive.PlasmaCard ?? "无"}，供浆流水号：{sampledto.SupplyNum}，血样编号：{sampledto.SampleNum}】";
                    sysOptionLogService.CreateSysOptionLog(logDto);
                }
                catch (Exception ex)
                {
                    Log.Error($"记录血样采集操作日志失败:{ex.Message}");
                }
                #endregion

                #region 人脸记录保存
                try
                {
                    if (UploadFace)
                    {
                        // The recognition record points at the new sample's Id and the image path
                        // from InsertPic, with the score taken from the form.
                        var bRecord = ServiceManagerFactory.CreateFaceDiscernRecordService(UserGuid).CreateFaceDiscernRecord(new FaceDiscernRecordDto
                        {
                            EventId = sampledto.Id,
                            Score = model.Score,
                            FaceType = FacetType,
                            Created = DateTime.Now,
                            CreatorId = UserGuid,
                            ImgUrl = FacePath,

                        });
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex.Message);
                }

                #endregion

                // 临时血样关联新建的血样
                var tempBloodSample = ServiceManagerFactory.CreateTempBloodSampleService(UserGuid).GetTempBloodSampleByArchiveIdLast(dto.Archiveid);
                if (tempBloodSample != null)
                {
                    tempBloodSample.SampleId = sampledto.Id;
                    ServiceManagerFactory.CreateTempBloodSampleService(UserGuid).UpdateTempBloodSample(tempBloodSample);
                }

                // Success data is stored only when the service returned a non-empty Id.
                if (sampledto.Id != Guid.Empty)
                {
                    // The HB record is always created as Normal; a failure is written to the
                    // console and does not affect the result.
                    if (model.CreateHB)
                    {
                        var bloodsamplehbtemp = new BloodSampleHBDTO
                        {
                            HB = NormalOrNotEnum.Normal,
                            DateCollected = DateTime.Now,
                            Doctor = User.User.Name,
                            RegistrationId = model.RegistrationId,
                            SampleId = sampledto.Id,
                            RegisterBranchCode = this.User.User.DeptCode
                        };

                        try
                        {
                            ServiceManagerFactory.CreateBloodSampleHBService(UserGuid).CreateBloodSampleHB(bloodsamplehbtemp);
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine(ex);
                        }

                    }

                    TempData["SamplingMessage"] = "新建血样成功";

                    // The supply number and plasma type are passed on to the next page; revisit
                    // samples pass their sample number under a separate key.
                    if (sampledto is BloodSampleRegistDTO)
                    {
                        TempData["SupplyNum"] = ((BloodSampleRegistDTO)sampledto).Registration.SupplyNum;
                        TempData["PlasmaType"] = ((BloodSampleRegistDTO)sampledto).Registration.PlasmaType;
                    }
                    else if (sampledto is BloodSampleRevisitDTO)
                    {
                        TempData["SupplyNumRevisit"] = ((BloodSampleRevisitDTO)sampledto).SampleNum;
                        TempData["PlasmaType"] = ((BloodSampleRevisitDTO)sampledto).PlasmaType;
                    }
                }


                // Revisit samples never confirm a call; other samples confirm the current queue
                // entry with the calling service.
                if (ServiceManagerFactory.CreateSettingService(UserGuid).GetBoolValue(SettingKeyEnum.EnableCalling) && (sampledto.SampleType != SampleTypeEnum.Revisit))
                {
                    object token = null;

                    // NextQueue is sent only when the archive has a plasma card, which passes the
                    // donor on to the station's plasma queue.
                    if (sampledto.Archive.PlasmaCard == null)
                    {
                        token = new
                        {
                            Queue = ConfigHelper.StationCode + "_" + "BloodSample",
                            Token = ConfigHelper.CallingToken,
                            Params = model.Archive.PersonalInfo.IDNum,
                            MAC = ConfigHelper.StationCode + "_" + UserGuid
                        };
                    }
                    else
                    {
                        token = new
                        {
                            Queue = ConfigHelper.StationCode + "_" + "BloodSample",
                            Token = ConfigHelper.CallingToken,
                            NextQueue = ConfigHelper.StationCode + "_" + "Plasma",
                            Params = model.Archive.PersonalInfo.IDNum,
                            MAC = ConfigHelper.StationCode + "_" + UserGuid
                        };
                    }


                    string url = ConfigHelper.CallingBaseUrl + "queue/ConfirmForStation";
                    string responseResult = CALNELIA.Utility.Helper.HttpRequestHelper.PostRequest(url, token);
                    // The body is parsed twice, once to a token whose text is then bound to
                    // CallResultModel, so both a plain JSON object and a JSON-encoded string are
                    // accepted.
                    string result = Newtonsoft.Json.JsonConvert.DeserializeObject(responseResult).ToString();
                    CallResultModel callResult = Newtonsoft.Json.JsonConvert.DeserializeObject<CallResultModel>(result);

                    // Any code other than "1" keeps the saved sample but changes the message to
                    // say the call failed.
                    if (callResult.code != "1")
                    {
                        TempData["SamplingMessage"] = "新建血样成功，叫号失败，请联系系统管理员";
                    }

                }

                // Every outcome returns to the create form, with the result carried in TempData.
                return SaveAutoRedirect("Create");
            }
        }



        /// <summary>
        /// 血样详情
        /// </summary>
        /// <param name="id">血样Id</param>
        /// <returns>显示结果</returns>
        public ActionResult Info(Guid id)
        {
            var model = new BloodSampleModel();
            try
            {
                // A null result leaves the empty model in place and the view still renders.
                var dto = ServiceManagerFactory.CreateSamplingService(UserGuid).GetSample(id);

                if (dto != null)
                {
                    model = ModelTransfer.BloodSampleTransfer(dto, true);

                    var faceService = new FaceService();

                    var FaceType = dto.SampleType == SampleTypeEnum.Registration ? FacePictureTypeEnum.BloodSampleRegister : (dto.SampleType == SampleTypeEnum.Revisit ? FacePictureTypeEnum.BloodSampleRevisit : FacePictureTypeEnum.BloodSampleHB);

                    // The photo is matched by ID number, the sample's created date and the face
                    // type chosen from the sample type, the same mapping Save used when storing
                    // it.
                    var picturePath = faceService.GetPictureByCondition(model.Archive.PersonalInfo.IDNum, model.Created, FaceType);

                    if (picturePath != null)
                    {
                        model.Archive.PersonalInfo.FacePice = picturePath;
                    }

                }



            }
            catch (NoRegistrationException)
            {
                ViewBag.ErrorMsg = "浆员还没有登记";
                model.SampleType = SampleTypeEnum.Revisit;
                ViewBag.AllowSave = true;
            }
            catch (PersonalInfoNotFoundException)
            {
                ViewBag.ErrorMsg = "没有人员相关信息，请先新建档案";
                model.Archive = new ArchiveModel();
            }

            return View("Info", model);
        }



        /// <summary>
        /// Stores the posted value in the BloodSampleBiometric cookie; Create and Save treat "1" as
        /// verify and "2" as manual skip.
        /// </summary>
        [HttpPost]

        public ActionResult SetCookie(string Biometric)
        {
            Response.Cookies["BloodSampleBiometric"].Value = Biometric;
            return Json("");
        }




    }
}
