/*
 * Prepares and saves revisit blood samples for a donor in an MVC controller. Create looks up the
 * donor's archive by ID number or plasma card. It then runs a chain of checks and records the
 * outcome in ViewBag.AllowSave, together with messages for the Create view: revisit eligibility,
 * an unreceived revisit sample, days since the last plasma, a pending revisit sample without a
 * test result, pending exam-info validation, and permanent refusal without a positive result. Save
 * repeats part of these checks against settings, refuses same-day duplicates, creates the sample,
 * links it to the archive's latest temporary blood sample and optionally adds an HB record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Web;
using System.Web.Mvc;
using CALNELIA.DTO.Plasma;
using CALNELIA.DTO.Plasma.BloodSampleMgmt;
using CALNELIA.DTO.Plasma.PlasmaStorage;
using CALNELIA.DTO.Plasma.RevisitSampleManage;
using CALNELIA.Service;
using CALNELIA.Service.Plasma;
using CALNELIA.Utility;
using CALNELIA.Utility.Enum;
using CALNELIA.Utility.Exception;
using CALNELIA.Web.Areas.Regist.Models;
using CALNELIA.Web.Areas.RevisitSampleManage.Models;
using CALNELIA.Web.Areas.Sampling.Models;
using CALNELIA.Web.Controllers;
using CALNELIA.Web.Models;

namespace CALNELIA.Web.Areas.RevisitSampleManage.Controllers
{
    /// <summary>
    /// Both actions build their services through ServiceManagerFactory with the current UserGuid on
    /// each request, so the controller holds no state of its own between requests.
    /// </summary>
    public class CreateRevisitSampleController : BaseController
    {
        /// <summary>
        /// Access-right key for this controller, supplied by overriding the base class member.
        /// </summary>
        public override string ViewPower
        {
            get { return "RevisitSampleManage/CreateRevisitSample"; }
        }

        public ActionResult Index()
        {
            return RedirectToAction("Create");
        }

        /// <summary>
        /// Builds the Create view model for the donor found by ID number or plasma card. Lookup
        /// failures become ViewBag.ErrorMsg with an empty archive instead of an error page.
        /// ViewBag.AllowSave is seeded from the eligibility check and later checks mostly clear it.
        /// Only two cases set it back to true: the expired pending revisit sample and the permanent
        /// refusal without a positive result.
        /// </summary>
        public ActionResult Create(IdsModel models)
        {
            string idNum = models.IdNum;
            string plasmaCard = models.PlasmaCard;
            RegistrationDTO reg = null;
            BloodSampleDisplayModel model = new BloodSampleDisplayModel();
            var allowSave = false;
            var samplingServcie = ServiceManagerFactory.CreateSamplingService(UserGuid);
            var registServcie = ServiceManagerFactory.CreateRegistrationService(UserGuid);
            model.Archive = new ArchiveModel();
            model.Archive.ShowReturn = false;
            // With neither identifier the view opens blank, so a first visit runs no service
            // lookup.
            if (string.IsNullOrEmpty(idNum) && string.IsNullOrEmpty(plasmaCard))
            {
                return View("Create", model);
            }
            else
            {
                var archive = new CALNELIA.DTO.Plasma.PersonalInfo.ArchiveDTO();
                try
                {
                    // The ID number wins when both identifiers are given; the plasma card is used
                    // only when the ID number is empty.
                    if (!string.IsNullOrEmpty(idNum))
                    {
                        archive = (ServiceManagerFactory.CreateArchiveService(UserGuid)).GetArchiveByIdNum(idNum);
                    }
                    else if (!string.IsNullOrEmpty(plasmaCard))
                    {
                        archive = (ServiceManagerFactory.CreateArchiveService(UserGuid)).GetArchiveByPlasmaCard(plasmaCard);
                    }
                    else
                    {
                        throw new ArchiveNotFoundException();
                    }

                    model.Archive = ModelTransfer.ArchiveTransfer(archive);
                    // Only today's registration is read, and the view receives it as
                    // CurrentRegistration.
                    reg = registServcie.GetTodayRegistration(archive.Id, true);
                    ViewBag.CurrentRegistration = ModelTransfer.RegistrationTransfer(reg);
                    // This throw hands control to the revisit branch below in every case, whether
                    // or not today's registration exists; a NoRegistrationException from
                    // GetTodayRegistration lands in the same place, while archive lookup failures
                    // go to the later catches and skip the branch.
                    throw new NoRegistrationException();
                }
                catch (NoRegistrationException)
                {
                    // From here the page is fixed to the revisit sample type only.
                    model.OnlyRevist = true;
                    model.SampleType = SampleTypeEnum.Revisit;
                    //判断是否满足两个条件
                    //1、档案状态有效或暂缓状态等
                    try
                    {
                        if (archive != null)
                        {
                            // The eligibility answer is kept in the local allowSave as well as in
                            // ViewBag, because the permanent-refusal check at the end consults the
                            // original answer after ViewBag.AllowSave has been cleared.
                            allowSave = samplingServcie.CanCreateRevisitSample(archive.Id);
                            ViewBag.CanCreateRevistSample = allowSave;
                            ViewBag.AllowSave = allowSave;

                            ViewBag.IgnoreHintInRevist = true;

                            var plasmaService = ServiceManagerFactory.CreatePlasmaService(UserGuid);
                            if (allowSave)
                            {
                                // For one configured CompanyName value, a revisit sample not yet
                                // received blocks creation; the exception skips every remaining
                                // check, including the pending exam-info check, and is handled at
                                // the end of this block.
                                if (ConfigHelper.CompanyName == CompanyNameEnum.SOLTETIX)
                                {
                                    if (samplingServcie.HasRevisitSampleNotReceive(archive.Id))
                                    {
                                        throw new AlreadyHasRevistSampleException();
                                    }
                                }
                                try
                                {
                                    PlasmaDTO lastPalsma = plasmaService.GetLastAvaliablePlasma(archive.Id);
                                    // Only calendar dates are compared, so a plasma collected at
                                    // 23:59 yesterday counts as 1 day; last plasma on the 1st and
                                    // today the 10th gives 9 days.
                                    var days = (DateTime.Now.Date - lastPalsma.DateCollected.Date).TotalDays;
                                    var limitDays = ServiceManagerFactory.CreateSettingService(UserGuid).GetIntValue(SettingKeyEnum.HowDaysFromLastPlasmaCanCreateRevistSample.ToString());
                                    // A limit of zero or less turns off both the day limit and the
                                    // pending-sample check nested in its else branch.
                                    if (limitDays > 0)
                                    {
                                        if (days > limitDays)
                                        {
                                            // Over the limit, for example 400 days against a limit
                                            // of 365, the view gets its flag and saving is
                                            // refused.
                                            ViewBag.LastPlasmaTimeMoreThanOneYear = true;
                                            ViewBag.AllowSave = false;
                                        }
                                        else
                                        {
                                            // The pending revisit-sample check runs for every
                                            // CompanyName value except the one handled above.
                                            if ((ConfigHelper.CompanyName != CompanyNameEnum.SOLTETIX))
                                            {
                                                BloodSampleDTO sample = new BloodSampleDTO();
                                                // Cancelled samples are left out, so a cancelled
                                                // revisit sample never blocks a new one.
                                                var tempSamples = samplingServcie.GetSampleByArchiveId(archive.Id).Where(e => e.SampleState != SampleStateEnum.Canceled && e.SampleType == SampleTypeEnum.Revisit);
                                                if (tempSamples.Count() != 0)
                                                {
                                                    // The newest sample is chosen by CollectDate, but
                                                    // its age below is measured from Created.
                                                    sample = tempSamples.OrderBy(e => e.CollectDate).Last();
                                                    var test = samplingServcie.GetTestResultBySampleId(sample.Id);
                                                    // Only a sample that has no test result yet can
                                                    // block; one with a result is ignored.
                                                    if (test == null)
                                                    {
                                                        var collected = sample.Created;
                                                        var timeTest = ServiceManagerFactory.CreateSettingService(UserGuid).GetIntValue(SettingKeyEnum.RevisitSampleOverTime.ToString());
                                                        // RevisitSampleOverTime is read as hours: a sample
                                                        // created at 08:00 with a setting of 48 stays open
                                                        // until 08:00 two days later.
                                                        var collectedAddHour = collected.AddHours(timeTest);
                                                        var timenow = DateTime.Now;
                                                        // Inside that window the existing sample's time and
                                                        // number are shown and saving is refused; after it,
                                                        // the same details are shown with a request to
                                                        // collect again and saving stays allowed.
                                                        if (timenow < collectedAddHour)
                                                        {
                                                            var Msg = new List<string>();
                                                            Msg.Add("该浆员已存在回访血样");
                                                            Msg.Add(string.Format("采集时间为{0}", collected));
                                                            Msg.Add(string.Format("样品编号为{0}", sample.SampleNum));
                                                            ViewBag.ErrorMsg2 = Msg;

                                                            ViewBag.AllowSave = false;
                                                        }
                                                        else
                                                        {
                                                            var Msg = new List<string>();
                                                            Msg.Add("该浆员已存在回访血样");
                                                            Msg.Add(string.Format("采集时间为{0}已经超过{1}小时，请重新采集", collected, timeTest));
                                                            Msg.Add(string.Format("样品编号为{0}", sample.SampleNum));
                                                            ViewBag.ErrorMsg2 = Msg;
                                                            ViewBag.AllowSave = true;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                catch (PlasmaRecordNotFoundException ex)
                                {
                                    // A donor with no plasma record skips the day and
                                    // pending-sample checks but keeps the eligibility result.
                                    Log.Info(String.Format("{0} has not Plasma。", model.Archive.Id));
                                }
                            }
                        }

                        #region  是否有待审核的状态变更
                        try
                        {
                            // Uses the latest registration rather than only today's one.
                            var currentRegistration = registServcie.GetLastRegistration(model.Archive.Id, true);
                            // Saving is blocked only when exam-info validation is enabled and that
                            // registration's result is still Waiting.
                            if ((ServiceManagerFactory.CreateSettingService(Guid.Empty).GetBoolValue(SettingKeyEnum.NeedValidationExamInfo))
                                    && currentRegistration.ExamInfoValidateionResult == ExamInfoValidationResultEnum.Waiting)
                            {
                                ViewBag.ErrorMsg = @"该浆员有待审核的献浆状态变更，请联系体检医生核查后再操作。";
                                ViewBag.AllowSave = false;
                            }
                        }
                        catch (NoRegistrationException)
                        {
                            // Having no registration at all is only logged and does not block
                            // saving.
                            Log.Info(String.Format("{0} has not Registration。", model.Archive.Id));
                        }



                        #endregion

                    }
                    catch (AlreadyHasRevistSampleException e)
                    {
                        // The archive is replaced with an empty one, so the view shows no donor
                        // details next to the message.
                        ViewBag.ErrorMsg = @"该浆员已采集或接收了回访血样";
                        model.Archive = new Regist.Models.ArchiveModel();
                        ViewBag.AllowSave = false;
                    }
                }
                catch (PersonalInfoNotFoundException ex)
                {
                    // Both lookup failures give the same message asking for a new archive and
                    // leave ViewBag.AllowSave unset.
                    ViewBag.ErrorMsg = @"没有人员相关信息，请先新建档案";
                    model.Archive = new Regist.Models.ArchiveModel();
                }
                catch (ArchiveNotFoundException ex)
                {
                    ViewBag.ErrorMsg = @"没有人员相关信息，请先新建档案";
                    model.Archive = new ArchiveModel();
                }
                // A permanently refused donor is blocked only if earlier checks still allowed
                // saving. Saving is re-enabled when the service had judged the donor eligible and
                // no positive test result exists, with HasPositiveResult set for the view.
                if (model.Archive.PlasmaStatus == PlasmaStatusEnum.Forever && ViewBag.AllowSave)
                {
                    ViewBag.AllowSave = false;
                    if (allowSave)
                    {
                        if (archive != null)
                        {
                            var hasOne = samplingServcie.HasPositiveResult(model.Archive.Id);
                            if (!hasOne)
                            {
                                ViewBag.ErrorMsg = @"该浆员状态为永拒献浆，但是检验信息没有阳性结果";
                                ViewBag.HasPositiveResult = true;
                                ViewBag.AllowSave = true;
                            }
                        }
                    }
                }
                // Re-applied because the catches may have replaced model.Archive with a new
                // instance.
                model.Archive.ShowReturn = false;
                return View("Create", model);
            }
        }

        /// <summary>
        /// 保存血样信息
        /// </summary>
        /// <param name="model">血样信息</param>
        /// <returns>成功页面</returns>

        [HttpPost]
        public ActionResult Save(BloodSampleDisplayModel model)
        {
            // Server-side values overwrite whatever the form posted for timestamps, state and the
            // collecting organization and operator.
            model.Updated = DateTime.Now;
            model.Created = DateTime.Now;
            model.SampleState = SampleStateEnum.New;
            model.CollectOrgId = User.User.DeptCode;
            model.CollectDeptName = User.User.DeptName;
            model.CollectOperator = User.User.Name;

            var samplingServcie = ServiceManagerFactory.CreateSamplingService(UserGuid);
            // The type of the converted DTO drives the later branches; only a revisit DTO receives
            // the collector name.
            var dto = ModelTransfer.BloodSampleTransfer(model);

           
            if (dto is BloodSampleRevisitDTO)
            {
                ((BloodSampleRevisitDTO)dto).RevistCollecter = User.User.Name;
            }

            try
            {
                // With AllowHasAtLeastOneSampleCreateAfterToday off, HasBloodSampleToday for the
                // archive alone decides whether to refuse; with it on, the eligibility and
                // per-type duplicate checks below apply instead.
                if (!ServiceManagerFactory.CreateSettingService(UserGuid).GetBoolValue(SettingKeyEnum.AllowHasAtLeastOneSampleCreateAfterToday))
                {
                    if (samplingServcie.HasBloodSampleToday(dto.Archiveid))
                    {
                        TempData["SamplingMessage"] = @"该浆员今日已录入血样信息，请勿重复录入";
                        return SaveAutoRedirect("Create");
                    }
                }
                else
                {
                    IEnumerable<BloodSampleDTO> samples;
                    // Revisit saves repeat the eligibility and day-limit checks from Create on the
                    // server, but not the pending-sample, exam-info or permanent-refusal checks.
                    if (dto.SampleType == SampleTypeEnum.Revisit)
                    {

                        ISamplingService samplingService = ServiceManagerFactory.CreateSamplingService(UserGuid);
                        var can = samplingService.CanCreateRevisitSample(dto.Archiveid);
                        var plasmaService = ServiceManagerFactory.CreatePlasmaService(UserGuid);
                        if (can)
                        {
                            PlasmaDTO lastPalsma = plasmaService.GetLastAvaliablePlasma(dto.Archiveid);
                            // Same date-only day count as in Create; a limit of zero or less skips
                            // it.
                            var days = (DateTime.Now.Date - lastPalsma.DateCollected.Date).TotalDays;
                            var limitDays = ServiceManagerFactory.CreateSettingService(UserGuid).GetIntValue(SettingKeyEnum.HowDaysFromLastPlasmaCanCreateRevistSample.ToString());
                            if (limitDays > 0)
                            {
                                if (days > limitDays)
                                {
                                    TempData["SamplingMessage"] = string.Format("该浆员最后一次采浆已超过 {0}天，无法创建回访血样。", limitDays);
                                    return SaveAutoRedirect("Create");
                                }
                            }
                        }
                        else
                        {
                            // Ineligible donors are refused with a quarantine-period message
                            // before any duplicate check runs.
                            TempData["SamplingMessage"] = @"未到检疫期，无法创建回访血样。";
                            return SaveAutoRedirect("Create");
                        }
                    }

                    // With LimitsRecordsPerDay on, Regist and UnRegist count as one kind and
                    // cancelled samples are ignored: an UnRegist sample from this morning blocks a
                    // Regist save now, while a cancelled Revisit sample does not block a new
                    // Revisit one.
                    if (ServiceManagerFactory.CreateSettingService(UserGuid).GetBoolValue(SettingKeyEnum.LimitsRecordsPerDay))
                    {
                        samples = samplingServcie.GetSampleByArchiveId(dto.Archiveid)
                             .Where(e => e.Created.Date == DateTime.Now.Date
                             && (e.SampleType == dto.SampleType
                                || (e.SampleType == SampleTypeEnum.UnRegist && dto.SampleType == SampleTypeEnum.Regist)
                                 || (e.SampleType == SampleTypeEnum.Regist && dto.SampleType == SampleTypeEnum.UnRegist))
                             && !(e.SampleState == SampleStateEnum.Canceled));
                    }
                    else
                    {
                        // Without that setting only an exact type match counts, and cancelled
                        // samples are counted too.
                        samples = samplingServcie.GetSampleByArchiveId(dto.Archiveid)
                          .Where(e => e.Created.Date == DateTime.Now.Date
                          && e.SampleType == dto.SampleType);
                    }

                    // Only Regist and Revisit types get a specific message; other types redirect
                    // without setting one here.
                    if (samples.Count() > 0)
                    {
                        if (dto.SampleType == SampleTypeEnum.Regist)
                        {
                            TempData["SamplingMessage"] = @"该浆员今日已录入体检血样信息，请勿重复录入";
                        }
                        if (dto.SampleType == SampleTypeEnum.Revisit)
                        {
                            TempData["SamplingMessage"] = @"该浆员今日已录入回访血样信息，请勿重复录入";
                        }
                        return SaveAutoRedirect("Create");
                    }
                }



            }
            catch (NotFoundException e)
            {
                // After this catch, the save stops and returns to Create, so no sample is created
                // without the checks.
                TempData["SamplingMessage"] = e.ToString();
                return SaveAutoRedirect("Create");
            }

            // Creation happens only after every check passed; the new sample's Id is then written
            // onto the archive's latest temporary blood sample and saved back.
            var sampleDTO = samplingServcie.CreateSample(dto);
            var revistServcie = ServiceManagerFactory.CreateTempBloodSampleService(UserGuid);
            var tempBloodsamples = revistServcie.GetTempBloodSampleByArchiveIdLast(dto.Archiveid);
            tempBloodsamples.SampleId = sampleDTO.Id;
            revistServcie.UpdateTempBloodSample(tempBloodsamples);

            // An empty Id yields no HB record and no success message, but the redirect still
            // happens.
            if (sampleDTO.Id != Guid.Empty)
            {
                //是否要新增hb
                if (model.CreateHB)
                {
                    // The HB record is always marked abnormal and tied to the posted
                    // RegistrationId and the new sample.
                    var hb = new BloodSampleHBDTO()
                   {
                       HB = NormalOrNotEnum.Anormal,
                       DateCollected = DateTime.Now,
                       Doctor = User.User.Name,
                       RegistrationId = model.RegistrationId,
                       SampleId = sampleDTO.Id,
                       RegisterBranchCode = User.User.DeptCode
                   };

                    try
                    {
                        ServiceManagerFactory.CreateBloodSampleHBService(UserGuid).CreateBloodSampleHB(hb);

                    }
                    catch (Exception e)
                    {
                        // Any failure creating the HB record is only written to the console, so
                        // the sample stays saved and the success message still shows.
                        Console.WriteLine(e);

                    }
                }


                TempData["SamplingMessage"] = @"新建血样成功";
                // A registration sample passes its registration's supply number and plasma type to
                // the next page; a revisit sample passes its sample number under SupplyNumRevisit.
                if (sampleDTO is BloodSampleRegistDTO)
                {
                    TempData["SupplyNum"] = ((BloodSampleRegistDTO)sampleDTO).Registration.SupplyNum;
                    TempData["PlasmaType"] = ((BloodSampleRegistDTO)sampleDTO).Registration.PlasmaType;
                }
                else if (sampleDTO is BloodSampleRevisitDTO)
                {
                    TempData["SupplyNumRevisit"] = ((BloodSampleRevisitDTO)sampleDTO).SampleNum;
                    TempData["PlasmaType"] = ((BloodSampleRevisitDTO)sampleDTO).PlasmaType;
                }
            }
            // Every outcome, success or not, returns to Create with its message carried in
            // TempData.
            return SaveAutoRedirect("Create");
        }
    }
}
