/*
 * Serves the blood test pages: listing test results, entering a first test for a received blood
 * sample, reviewing and editing results, batch entry and batch review, and deleting results.
 * Actions get their services from ServiceManagerFactory, mostly scoped to the current UserGuid,
 * and convert service DTOs to view models and back with ModelTransfer. Outcomes go into the
 * TempData keys ErrorMsg and CreateSuccess before a redirect to Index or Create, whose GET actions
 * copy those keys into ViewBag. Settings read from the setting service switch steps on and off,
 * such as review before a result becomes available, quick-check lookup, HB prefill and consumables
 * capture. Actions that render the result form call InitBloodTestRule first, and batch review
 * pushes progress to a SignalR client named by the posted connection id.
 */
using Microsoft.AspNet.SignalR;
using CALNELIA.DTO;
using CALNELIA.DTO.Plasma;
using CALNELIA.DTO.Plasma.BloodSampleMgmt;
using CALNELIA.DTO.Plasma.QuickCheckResultManage;
using CALNELIA.DTO.Plasma.SysOptionLog;
using CALNELIA.Redis;
using CALNELIA.Service;
using CALNELIA.Service.Plasma;
using CALNELIA.Utility;
using CALNELIA.Utility.Enum;
using CALNELIA.Utility.Exception;
using CALNELIA.Web.Areas.BloodTest.Models;
using CALNELIA.Web.Areas.Regist.Models;
using CALNELIA.Web.Areas.Sampling.Models;
using CALNELIA.Web.Controllers;
using CALNELIA.Web.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.WebPages;

namespace CALNELIA.Web.Areas.BloodTest.Controllers
{
    /// <summary>
    /// Controller for blood test results; it inherits BloodTestBaseController and supplies that
    /// class's ViewPower value.
    /// </summary>
    public class TestController : BloodTestBaseController
    {
        /// <summary>
        /// Overrides the base class's power string; the value holds two names separated by a comma,
        /// and the base class decides how it is used.
        /// </summary>
        public override string ViewPower
        {

            get
            {
                return "BloodTestView,ExamInfoValidation";
            }
        }
        /// <summary>
        /// 血样列表页
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public ActionResult Index(QueryBloodTestModel model)
        {
            // Stays null for the normal list so the service returns results of every test type; it
            // is set to Correcte only in revisit mode.
            SampleTestTypeEnum? sampleTestType = null;

            //回访血样列表
            ViewBag.IsRevisit = string.IsNullOrEmpty(Request["IsRevisit"])?"0" : Request["IsRevisit"];
            // Either source being "1" switches to revisit mode, and both the model and ViewBag are
            // forced to "1" so the view and the stored query keep the mode for later pages.
            if (ViewBag.IsRevisit =="1" || model.IsRevisit == "1") {

                model.IsRevisit = "1";
                ViewBag.IsRevisit = "1";
                // Correcte is the test type batch entry assigns to revisit samples, so the revisit
                // list shows only results of that type.
                sampleTestType = SampleTestTypeEnum.Correcte;
            }

            // The service fills this through the ref parameter with the total number of matching
            // rows, used for paging and independent of the page size in Limit.
            int total = 0;
            // The service returns one page (Offset, Limit) filtered by criteria, date range,
            // supply number and the optional test type; the orderby then sorts only that page by
            // collection date, newest first.
            var results = from e in CALNELIA.Service.ServiceManagerFactory.CreateSamplingService(UserGuid).GetTestResultList(model.Crteria, model.From, model.To, model.Offset, model.Limit, ref total, model.SupplySn, sampleTestType)
                          orderby e.DateCollected descending
                          select e;
            model.Total = total;
            IList<BloodTestResultModel> bloodTestResults = new List<BloodTestResultModel>();
            // Read once before the loop, since the same setting applies to every row on the page.
            var needRecheckItem = CALNELIA.Service.ServiceManagerFactory.CreateSettingService(UserGuid).GetBoolValue(SettingKeyEnum.ConDitionDelTestInfo);
            foreach (var result in results)
            {
                var resultModel = ModelTransfer.BloodTestResultTransfer(result, true);
                //判断能否修改跟删除
                JudgeCanModifyOrDelete(needRecheckItem, result, resultModel);
                bloodTestResults.Add(resultModel);
            }

            // Messages left by a redirecting action (Create, Edit, Delete, reviews) are shown once
            // here; CreateSuccess defaults to false when nothing was set.
            ViewBag.ErrorMsg = TempData["ErrorMsg"];
            ViewBag.CreateSuccess = TempData["CreateSuccess"] ?? false;
            ViewBag.Results = bloodTestResults;
            ViewBag.QueryModel = model;
            // Keeps the current query in TempData so it survives into the next request.
            TempData["BloodTestQueryModel"] = model;
            // Whether the view shows the real HIV status comes from the setting service.
            ViewBag.ShowHivStatus = CALNELIA.Service.ServiceManagerFactory.CreateSettingService(UserGuid).GetShowHivRealStatus();
            return View();
        }


        /// <summary>
        /// 判断能否修改或删除,复检信息不能修改,待审查的能修改,未复检信息可以删除
        /// </summary>
        /// <param name="needRecheckItem">默认True("是否需要写复检信息")</param>
        /// <param name="dto"></param>
        /// <param name="resultModel"></param>
        /// <returns></returns>
        private void JudgeCanModifyOrDelete(bool needRecheckItem, BloodTestResultDTO dto, BloodTestResultModel resultModel)
        {

            //默认无复检信息
            if (CALNELIA.Service.ServiceManagerFactory.CreateSamplingService(UserGuid).JudgeTestResultCanDelete(dto.SampleId, dto.Id))
            {
                //可删除
                resultModel.CanDelete = true;
            }

            //默认需要复检信息
            if (needRecheckItem) {

                //无复检信息
                resultModel.CanModify = false;
            }

            //审查，修改条件任一
            if (CALNELIA.Service.ServiceManagerFactory.CreateSamplingService(UserGuid).JudgeTestResultCanModify(dto.Id, dto.SampleId))
            {
                //可修改
                resultModel.CanModify = true;
            }

        }



        /// <summary>
        /// 录入初检
        /// </summary>
        /// <param name="sampleId"></param>
        /// <param name="IntradayTest"></param>
        /// <returns></returns>
        public ActionResult Create(string sampleId,bool IntradayTest=false)
        {
            // The IsSpecial setting is exposed to the view under the name
            // SpotCheckDisqualificationPrompt; the setting of that actual name is read separately
            // in the duplicate-first-test handler below.
            var isSpecial = CALNELIA.Service.ServiceManagerFactory.CreateSettingService().GetBoolValue(SettingKeyEnum.IsSpecial);
            ViewBag.SpotCheckDisqualificationPrompt = isSpecial;

            // IsEdit false marks the form as a new entry; this model is returned to the view at
            // the end whatever the lookups below find.
            BloodTestResultModel bloodTestResultModel = new BloodTestResultModel() { IsEdit = false };
            ViewBag.IntradayTest = IntradayTest;
            bloodTestResultModel.IntradayTest = IntradayTest;

            // Defaults to false and becomes true only when a first test already exists, was
            // created today, and the SpotCheckDisqualificationPrompt setting is on.
            ViewBag.IsCreateSpotCheckInToday = false;

            // Prefills consumables from the cache entry the POST Create writes after each save, or
            // uses an empty model when nothing is cached; the key is a fixed string with no user
            // part.
            var bloodTestConsumablesModel = CacheHelper.GetInstance().Get<BloodTestConsumablesModel>("bloodtestconsumables");

            bloodTestResultModel.BloodTestConsumables = bloodTestConsumablesModel ?? new BloodTestConsumablesModel();

            // Holds the newest existing result for the sample; it is declared outside the try
            // because the catch blocks below read it to choose their messages.
            BloodTestResultModel testResult = null;

            //去空格
            if (!string.IsNullOrWhiteSpace(sampleId))
            {
                // The trimmed value is used both as a sample lookup key and as a supply number in
                // the quick-check lookup.
                sampleId = sampleId.Trim();

            }
            // Messages from a redirecting POST are shown first; any catch below overwrites
            // ErrorMsg.
            ViewBag.ErrorMsg = TempData["ErrorMsg"];
            ViewBag.CreateSuccess = TempData["CreateSuccess"] ?? false;
            var hasSample = false;
            // Holds the enum default at first, becomes Common once an id is given, and takes the
            // sample's real type after lookup; the expiry handler uses it to word its message, so
            // a sample that fails lookup keeps Common.
            SampleTypeEnum sampleType = new SampleTypeEnum();
            // With no id the form opens empty, with a blank sample and archive so the view can
            // bind without nulls; HasSample stays false.
            if (string.IsNullOrEmpty(sampleId))
            {
                ViewBag.Sample = new BloodSampleModel() { Archive = new ArchiveModel() };
            }
            else
            {
                sampleType = SampleTypeEnum.Common;
                try
                {
                    // Throws SampleNotFoundException when the sample is missing or not yet
                    // received; the handler below shows a blank sample in that case.
                    var bloodsample = CALNELIA.Service.ServiceManagerFactory.CreateSamplingService(UserGuid).GetRecievedSample(sampleId);
                    sampleType = bloodsample.SampleType;
                    // Picks the newest result by Created; when BloodTestResults is null the ?.
                    // chain yields null.
                    var lastTestResult = bloodsample.BloodTestResults?.ToList().OrderByDescending(e => e.Created).FirstOrDefault();
                    bloodTestResultModel.Sample = ModelTransfer.BloodSampleTransfer(bloodsample, true);
                    testResult = ModelTransfer.BloodTestResultTransfer(lastTestResult, false);
                    //是否显示快检
                    if (CALNELIA.Service.ServiceManagerFactory.CreateSettingService(UserGuid).GetBoolValue(SettingKeyEnum.ShowQuickCheck)
                        && bloodTestResultModel.Sample.SampleType != SampleTypeEnum.Revisit)
                    {

                        QuickCheckResultDto quickCheckResultDto;

                        //先判断样本号
                        if (CALNELIA.Service.ServiceManagerFactory.CreateSettingService(UserGuid).GetBoolValue(SettingKeyEnum.CheckSampleNo)
                            && ConfigHelper.CompanyName == CompanyNameEnum.GarlaLin)
                        {
                            quickCheckResultDto = CALNELIA.Service.ServiceManagerFactory.CreateQuickCheckResultService(UserGuid).GetCheckResultByBloodSampleId(bloodsample.Id);

                        }
                        else
                        {
                            try
                            {
                                // The entered id is first tried as a supply number; any exception
                                // falls back to the supply number of the registration linked to
                                // the sample, and an exception from that fallback passes to the
                                // outer handlers.
                                quickCheckResultDto = CALNELIA.Service.ServiceManagerFactory.CreateQuickCheckResultService(UserGuid).GetCheckResultBySupplyNum(sampleId);
                            }
                            catch (Exception)
                            {
                                var registration = CALNELIA.Service.ServiceManagerFactory.CreateRegistrationService(UserGuid).GetRegistrationBySampleId(bloodsample.Id);
                                quickCheckResultDto = CALNELIA.Service.ServiceManagerFactory.CreateQuickCheckResultService(UserGuid).GetCheckResultBySupplyNum(registration.SupplyNum);
                            }
                        }

                        // No quick check for this draw: the latest quick check for the donor's
                        // archive is used instead, but only for blood type and only when it is
                        // newer than the donor's last test.
                        if (quickCheckResultDto == null)
                        {
                            try
                            {
                                var checkResultByArhivedId = CALNELIA.Service.ServiceManagerFactory.CreateQuickCheckResultService(UserGuid).GetCheckResultByArchiveId(bloodTestResultModel.Sample.ArchiveId);
                                try
                                {
                                    var lastCheck = CALNELIA.Service.ServiceManagerFactory.CreateSamplingService(UserGuid).GetLastTestResult(bloodsample.Archiveid);
                                    // Only calendar dates are compared. A quick check on day 5
                                    // after a last test on day 3 copies the blood type; both on
                                    // the same day does not.
                                    if (checkResultByArhivedId.Created.Date > lastCheck.Created.Date)//快检信息录入时间大于该身份证号血样最后检验信息录入的时间
                                    {
                                        bloodTestResultModel.BloodType = checkResultByArhivedId.BloodType;
                                    }
                                }
                                catch (SampleTestResultNotFoundException)
                                {
                                    // The donor has no earlier test, so the archive's quick-check
                                    // blood type is used without a date comparison.
                                    bloodTestResultModel.BloodType = checkResultByArhivedId.BloodType;
                                }
                            }
                            catch (NoQuickCheckResultException)
                            {
                                // A missing archive quick check is only logged; the form still
                                // opens.
                                Log.Error("检验信息模块获取不到快检信息");
                            }
                        
                        }
                        else
                        {
                            // Tells the view that a quick check exists for this draw.
                            ViewBag.IsHaveQuickResult = true;
                        }
                    }

                    #region 审核
                    // When review is required and the newest result is still NotAvailable
                    // (awaiting review), entry of another result is blocked until that one is
                    // reviewed.
                    var needValidate = CALNELIA.Service.ServiceManagerFactory.CreateSettingService(UserGuid).GetBoolValue(SettingKeyEnum.NeedValidateTest);
                    if (needValidate)
                    {
                        if (testResult != null && testResult.Status == AvailableOrNotEnum.NotAvailable)
                        {
                            ViewBag.ErrorMsg2 = new List<string> { "该血样存在尚未审查的检验信息，请先进行审查" };
                            ViewBag.Disable = true;
                        }
                    }
                    #endregion

                    #region TP
                    // When DetermineTP is on, the TP value from the donor's last test prefills the
                    // form; any failure, including no earlier test, leaves it unset.
                    var determinTP = CALNELIA.Service.ServiceManagerFactory.CreateSettingService(UserGuid).GetBoolValue(SettingKeyEnum.DetermineTP);
                    if (determinTP)
                    {
                        try
                        {
                            var lastCheck = CALNELIA.Service.ServiceManagerFactory.CreateSamplingService(UserGuid).GetLastTestResult(bloodsample.Archiveid);
                            bloodTestResultModel.TPValue = lastCheck.TPValue;
                        }
                        catch (Exception)
                        {
                        }
                    }

                    #endregion

                    // Set before the duplicate checks, so when a duplicate exception is caught the
                    // view still shows the sample and its last result with HasSample true.
                    ViewBag.Sample = bloodTestResultModel.Sample;
                    ViewBag.TestResult = testResult;
                    hasSample = true;
                    // With CollectDetectionSupport on, revisit samples are blocked from result
                    // entry; a later catch can still replace this message.
                    if (CALNELIA.Service.ServiceManagerFactory.CreateSettingService(UserGuid).GetBoolValue(SettingKeyEnum.CollectDetectionSupport))
                    {
                        if (bloodsample.SampleType == SampleTypeEnum.Revisit)
                        {
                            ViewBag.ErrorMsg = "回访血样不录检验结果，请勿重复操作";
                            ViewBag.Disable = true;
                        }
                    }
                    #region 检测重复数据填充
                    // The checks run in this order, so a sample holding both a first test and a
                    // recheck reports the first-test duplicate; the Correcte check looks only at
                    // the newest result.
                    var testInfos = bloodsample.BloodTestResults;
                    if (testInfos != null && testInfos.Count > 0)
                    {
                        if (testInfos.Any(e => e.TestType == SampleTestTypeEnum.Common))
                        {
                            // Caught below, where the view is limited to spot-check entry for this
                            // sample.
                            throw new FirstBloodTestDuplicatedException();
                        }
                        if (testInfos.Any(e => e.TestType == SampleTestTypeEnum.ReCheck))
                        {
                            throw new ReCheckTestDuplicatedException();
                        }
                        if (testInfos.Any(e => e.TestType == SampleTestTypeEnum.SpotCheck))
                        {
                            throw new SpotCheckTestDuplicatedException();
                        }
                        if (testResult?.TestType == SampleTestTypeEnum.Correcte)
                        {
                            throw new RevistTestDuplicatedException();
                        }
                    }


                    #endregion
                    #region 默认数据
                    // For non-revisit samples, a newest result that is a failed or unsatisfactory
                    // first test, or a recheck, also counts as a duplicate, and HB may be
                    // prefilled.
                    if (bloodsample.SampleType != SampleTypeEnum.Revisit)
                    {
                        if (testResult != null && testResult.TestType == SampleTestTypeEnum.Common &&
                              (testResult.Result == TestResultEnum.NotPass || testResult.Result == TestResultEnum.NotSatisfy))
                        {
                            throw new FirstBloodTestDuplicatedException();
                        }
                        if (testResult?.TestType == SampleTestTypeEnum.ReCheck)
                        {
                            throw new ReCheckTestDuplicatedException();
                        }
                        // With AutoHBToYang on, HB comes from the sample's HB record, or failing
                        // that from the HB record of the sample's registration; if neither exists,
                        // or there is no registration, HB stays unset.
                        if (CALNELIA.Service.ServiceManagerFactory.CreateSettingService(UserGuid).GetBoolValue(SettingKeyEnum.AutoHBToYang))
                        {
                            try
                            {
                                bloodTestResultModel.HB = CALNELIA.Service.ServiceManagerFactory.CreateBloodSampleHBService(UserGuid).GetSampleHBBySampleId(bloodsample.Id).HB;
                            }
                            catch (EntityNotExistException)
                            {
                                try
                                {
                                    var rigistraion = CALNELIA.Service.ServiceManagerFactory.CreateRegistrationService(UserGuid).GetRegistrationBySampleId(bloodsample.Id);
                                    bloodTestResultModel.HB = CALNELIA.Service.ServiceManagerFactory.CreateBloodSampleHBService(UserGuid).GetSampleHBByRegistrationId(rigistraion.Id).HB;
                                }
                                catch (EntityNotExistException)
                                { }
                                catch (NoRegistrationException)
                                { }
                            }
                        }
                    }
                    #endregion
                    #region 过期血样
                    // The alarm setting is a number of hours. With 72 and a sample created 80
                    // hours ago, 80 > 72 throws SampleExpiredException; at exactly 72 hours it
                    // does not.
                    var expiredTime = CALNELIA.Service.ServiceManagerFactory.CreateSettingService(UserGuid).GetIntValue(SettingKeyEnum.SampleExpirationAlarm.ToString());
                    // Revisit and other samples are measured against the same threshold here; only
                    // the handler's wording differs by sample type.
                    if (bloodsample.SampleType == SampleTypeEnum.Revisit)
                    {
                        if ((DateTime.Now - bloodsample.Created).TotalHours > expiredTime)
                        {
                            throw new SampleExpiredException();
                        }
                    }
                    else
                    {
                        if ((DateTime.Now - bloodsample.Created).TotalHours > expiredTime)
                        {
                            throw new SampleExpiredException();
                        }

                    }
                        #endregion
                    }
                catch (FirstBloodTestDuplicatedException)
                {
                    // A first test already exists, so the view is limited to spot-check entry.
                    ViewBag.ErrorMsg = "已有初检信息，请勿重复添加，如需修改，请直接编辑对应的检验信息。";
                    ViewBag.OnlySpotCheck = true;
                    // When the SpotCheckDisqualificationPrompt setting is on, the view is told
                    // whether that newest result was entered today; any exception here, such as a
                    // null testResult, is ignored.
                    if (CALNELIA.Service.ServiceManagerFactory.CreateSettingService(UserGuid).GetBoolValue(SettingKeyEnum.SpotCheckDisqualificationPrompt))
                    {
                        try
                        {
                            if (testResult.Created.Date == DateTime.Today.Date)
                                ViewBag.IsCreateSpotCheckInToday = true;
                        }
                        catch (Exception)
                        { 
                        }
                      
                    }
                }
                catch (RevistTestDuplicatedException)
                {
                    ViewBag.ErrorMsg = "已有回访信息，请勿重复添加，如需修改，请直接编辑对应的检验信息。";
                }
                catch (ReCheckTestDuplicatedException)
                {
                    ViewBag.ErrorMsg = "已有复检信息，请勿重复添加，如需修改，请直接编辑对应的检验信息。";
                }
                catch (SampleNotFoundException)
                {
                    // No received sample was found: HasSample stays false and the form is blanked.
                    ViewBag.ErrorMsg = "没找到对应血样或者血样未接收，请核对再试。";
                    ViewBag.Sample = new BloodSampleModel() { Archive = new ArchiveModel() };
                }
                catch (SpotCheckTestDuplicatedException)
                {
                    ViewBag.ErrorMsg = "已有抽检信息，请勿重复添加，如需修改，请直接编辑对应的检验信息。";
                }
                catch (SampleExpiredException)
                {
                    // The sample is past the alarm window; the setting is read again because the
                    // value from the try block is out of scope here.
                    ViewBag.TestExpired = true;

                    var expiredTime = CALNELIA.Service.ServiceManagerFactory.CreateSettingService().GetIntValue(SettingKeyEnum.SampleExpirationAlarm.ToString());

                    // With no earlier result a first test is being blocked, and the wording
                    // depends on whether the sample is a revisit sample.
                    if (testResult == null)
                    {
                        if (sampleType == SampleTypeEnum.Revisit)
                        {
                            ViewBag.ErrorMsg = string.Format("回访血样采集超过{0}小时，无法录入初检", expiredTime);
                        }
                        else
                        {
                            ViewBag.ErrorMsg = string.Format("血样采集超过{0}小时，无法录入初检", expiredTime);
                        }

                        ViewBag.Disable = true;
              
                    }

                    // When the newest result is a qualified first test the next entry would be a
                    // recheck, so the recheck-expired message is shown; other existing results
                    // only set TestExpired.
                    if(testResult!=null && testResult.TestType == SampleTestTypeEnum.Common
                        && testResult?.Result == TestResultEnum.Qualified)
                    {
                        ViewBag.ErrorMsg = string.Format("血样采集超过{0}小时，无法录入复检", expiredTime);
                        ViewBag.Disable = true;
  
                    }
          }
            }
            // True only when the lookup succeeded and the try block got past setting the sample
            // fields.
            ViewBag.HasSample = hasSample;
            ViewBag.ShowHivStatus = CALNELIA.Service.ServiceManagerFactory.CreateSettingService(UserGuid).GetShowHivRealStatus();
            // Runs before the view is returned so ViewBag.BloodTestRuleModel is set for the form.
            InitBloodTestRule();

            return View(bloodTestResultModel);
        }

        [HttpPostAttribute]
        public ActionResult Create(BloodTestResultModel model)
        {
            // A post without a sample id goes back to the empty entry form.
            if (model.SampleId == Guid.Empty)
            {
                return RedirectToAction("Create");
            }
            var isSpecial = CALNELIA.Service.ServiceManagerFactory.CreateSettingService().GetBoolValue(SettingKeyEnum.IsSpecial);
            ViewBag.SpotCheckDisqualificationPrompt = isSpecial;

            // Loads the received sample again for its creation time and type, so the expiry window
            // is also checked when the form is saved.
            var bloodTestResultDTO = CALNELIA.Service.ServiceManagerFactory.CreateSamplingService(UserGuid).GetRecievedSample(model.SampleId);
            var testInfos = bloodTestResultDTO.BloodTestResults.ToList();
            //比较时间
            if (bloodTestResultDTO.SampleType != SampleTypeEnum.Revisit)
            {
                if (model.TestType == SampleTestTypeEnum.Common || model.TestType == SampleTestTypeEnum.ReCheck)
                {
                    var expiredTime = CALNELIA.Service.ServiceManagerFactory.CreateSettingService().GetIntValue(SettingKeyEnum.SampleExpirationAlarm.ToString());
                    // Same window rule as the GET action, applied only to first tests and rechecks
                    // of non-revisit samples; the two branches differ only in their message, and
                    // both return to Create with it in TempData.
                    if ((DateTime.Now - bloodTestResultDTO.Created).TotalHours > expiredTime && model.TestType == SampleTestTypeEnum.Common)
                    {
                        TempData["ErrorMsg"] = string.Format("新建检验初检信息失败，血样采集已超过{0}小时。", expiredTime);
                        TempData["CreateSuccess"] = false;
                        return RedirectToAction("Create");
                    }
                    else if ((DateTime.Now - bloodTestResultDTO.Created).TotalHours > expiredTime && model.TestType == SampleTestTypeEnum.ReCheck)
                    {
                        TempData["ErrorMsg"] = string.Format("新建检验复检信息失败，血样采集已超过{0}小时。", expiredTime);
                        TempData["CreateSuccess"] = false;
                        return RedirectToAction("Create");
                    }
                }
            }

            // Server-side fields are set after conversion (branch from the current user,
            // timestamps, status, PRO) and override whatever the form posted.
            var bloodTestResultDto = ModelTransfer.BloodTestResultTransfer(model);
            bloodTestResultDto.RegisterBranchCode = User.User.DeptCode;
            bloodTestResultDto.RegisterBranch = User.User.DeptName;
            // Adds 14 days to the posted date, so a posted ExpiredDate of the 1st is stored as the
            // 15th.
            bloodTestResultDto.ExpiredDate = model.ExpiredDate.AddDays(14);

            bloodTestResultDto.Updated = DateTime.Now;
            // When review is required, the new result is stored NotAvailable and becomes Available
            // only through ValidateBloodTest, Edit with IsValidate, or batch review.
            var needValidate = CALNELIA.Service.ServiceManagerFactory.CreateSettingService(UserGuid).GetBoolValue(SettingKeyEnum.NeedValidateTest);
            if (needValidate)
            {
                bloodTestResultDto.Status = AvailableOrNotEnum.NotAvailable;
            }
            else
            {
                bloodTestResultDto.Status = AvailableOrNotEnum.Available;
            }

            bloodTestResultDto.Created = DateTime.Now;
            bloodTestResultDto.PRO = NormalOrNotEnum.Normal;
            //检验耗材录入
            if (CALNELIA.Service.ServiceManagerFactory.CreateSettingService().GetBoolValue(SettingKeyEnum.EnableBloodTestConsumables))
            {
                bloodTestResultDto.Consumables = ModelTransfer.BloodTestConsumablesTransfer(model.BloodTestConsumables);
                bloodTestResultDto.Consumables.Creator = User.User.Name;
                bloodTestResultDto.Consumables.Created = DateTime.Now;
                bloodTestResultDto.Consumables.Updated = DateTime.Now;
            }

            try
            {
                var message = "";
                // The service reports failure through its return value and message, and duplicates
                // through the exceptions caught below.
                var success = CALNELIA.Service.ServiceManagerFactory.CreateSamplingService(UserGuid).CreateTestResult(bloodTestResultDto, ref message,User.User.Name);
                //存到缓存
                CacheHelper.GetInstance().Set("bloodtestconsumables", model.BloodTestConsumables);

                // Entries made from the intraday page write an operation log and return to that
                // page.
                if (model.IntradayTest)
                {
                    // On this path CreateSuccess holds the message text rather than a bool.
                    TempData["CreateSuccess"] = success ? "新建检验信息成功。" : "新建检验信息失败。";
                    try
                    {
                        #region 记录日志
                        var iPlasmaService = ServiceManagerFactory.CreatePlasmaService(UserGuid);
                        // The log reads the plasma record by supply number, with its registration,
                        // archive and test result; any failure is only logged, so a logging error
                        // does not undo the saved result.
                        var plasmaDTO = iPlasmaService.GetPlasma(bloodTestResultDTO.SupplyNum);
                        ISysOptionLogService objService = ServiceManagerFactory.CreateSysOptionLogService(UserGuid);
                        SysOptionLogDto sysLogDto = objService.GetLogOptionDto(SysOptionLogTypeEnum.PlasmaLog, false);
                        sysLogDto.LogContent = string.Format("账号{0}在{1}新建了快速检验信息，快检信息【身份证：{2}，姓名：{3}，供浆证号：{4}，供浆流水号：{5}，血型：{6}，检验医生：{7}，检验结论：{8}，检验日期：{9}】"
                                        , User.UserName
                                        , DateTime.Now.ToString()
                                        , plasmaDTO.Registration.Archive.PersonalInfo.IDNum
                                        , plasmaDTO.Registration.Archive.PersonalInfo.Name
                                        , plasmaDTO.Registration.Archive.PlasmaCard ?? "无"
                                        , plasmaDTO.Registration.SupplyNum
                                        , plasmaDTO.BloodTestResult.PlasmaType
                                        , plasmaDTO.BloodTestResult.Doctor
                                        , plasmaDTO.BloodTestResult.Result.ToDescription()
                                        , plasmaDTO.BloodTestResult.DateCollected.ToDateString("yyyy-MM-dd"));
                        objService.CreateSysOptionLog(sysLogDto);
                        #endregion
                    }
                    catch (Exception ex)
                    {
                        Log.Error("记录新建检验信息日志失败:" + ex.Message);
                    }
                    // Returns to the intraday list filtered to blood tests.
                    return RedirectToAction("Index", "IntradayTest", new { searchType = "BloodTest" });
                }
                else
                {
                    TempData["ErrorMsg"] = success ? "新建检验信息成功。" : "新建检验信息失败。";
                    TempData["CreateSuccess"] = success;
                }

                // Otherwise the base controller's SaveAutoRedirect is given Create to decide the
                // next page.
                return SaveAutoRedirect("Create");
            }
            catch (FirstBloodTestDuplicatedException)
            {
                // A duplicate exception re-renders the form with the posted model and a message,
                // but with an empty sample model.
                ViewBag.ErrorMsg = "已有初检信息，请勿重复添加，如需修改，请直接编辑对应的检验信息。";
            }
            catch (SpotCheckTestDuplicatedException)
            {
                ViewBag.ErrorMsg = "已有抽检信息，请勿重复添加，如需修改，请直接编辑对应的检验信息。";
            }
            catch (RevistTestDuplicatedException)
            {
                ViewBag.ErrorMsg = "已有回访信息，请勿重复添加，如需修改，请直接编辑对应的检验信息。";
            }
            catch (ReCheckTestDuplicatedException)
            {
                ViewBag.ErrorMsg = "已有复检信息，请勿重复添加，如需修改，请直接编辑对应的检验信息。";
            }
            ViewBag.Sample = new BloodSampleModel() { Archive = new ArchiveModel() };

            ViewBag.HasSample = true;
            ViewBag.ShowHivStatus = CALNELIA.Service.ServiceManagerFactory.CreateSettingService(UserGuid).GetShowHivRealStatus();
            // Rule flags are needed again because the form is rendered here rather than
            // redirected.
            InitBloodTestRule();
            return View(model);
        }

        /// <summary>
        /// 单条数据审核
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        [HttpPostAttribute]
        [ValidateAntiForgeryTokenAttribute]
        public ActionResult ValidateBloodTest(Guid Id,DateTime queryFrom,DateTime queryTo,int limit,int offset)
        {
            // Reviews one result: it is loaded, converted to a model and back so that only Status
            // changes to Available, then saved with the first update flag true, as every review
            // path here passes it.
            var bloodTestResultDTO = CALNELIA.Service.ServiceManagerFactory.CreateSamplingService(UserGuid).GetTestResult(Id);
            //无论是初检还是复检直接审核成功
            var bloodTestResultModel = ModelTransfer.BloodTestResultTransfer(bloodTestResultDTO, true);
            bloodTestResultModel.Status = AvailableOrNotEnum.Available;

            //暂时只改变状态为有效
            var bloodTestResultNewDTO = ModelTransfer.BloodTestResultTransfer(bloodTestResultModel);
            // The sample DTO is rebuilt from the model's sample for the update call.
            var bloodSampleDTO = ModelTransfer.BloodSampleTransfer(bloodTestResultModel.Sample);
            var success = CALNELIA.Service.ServiceManagerFactory.CreateSamplingService(UserGuid).UpdateTestResult(bloodTestResultNewDTO, bloodSampleDTO, true, false, false);
            // The outcome message goes into TempData and is also written into the log entry below.
            TempData["ErrorMsg"] = success ? "审核成功" : "审核失败";
            TempData["CreateSuccess"] = success;

            //获取供浆证件
            var registration = CALNELIA.Service.ServiceManagerFactory.CreateRegistrationService(UserGuid).GetLastRegistration(bloodSampleDTO.Archiveid, true);
            #region 记录审核日志
            ISysOptionLogService objService = ServiceManagerFactory.CreateSysOptionLogService(UserGuid);
            SysOptionLogDto sysLogDto = objService.GetLogOptionDto(SysOptionLogTypeEnum.PlasmaLog, false);
            sysLogDto.LogContent = string.Format("账号{0}在{1}审查了检验信息，审查信息【身份证：{2}，姓名：{3}，供浆证号：{4}，供浆流水号：{5}，审查结果：{6}】"
                                , User.UserName
                                , DateTime.Now.ToString()
                                , registration.Archive.PersonalInfo.IDNum
                                , registration.Archive.PersonalInfo.Name
                                , registration.Archive.PlasmaCard ?? "无"
                                , registration.SupplyNum
                                , TempData["ErrorMsg"].ToString());
            objService.CreateSysOptionLog(sysLogDto);
            #endregion
            // Only the date range and paging are carried back to Index; other list filters are
            // not.
            var queryModel = new QueryBloodTestModel() {

                From = queryFrom,
                To = queryTo,
                Limit = limit,
                Offset = offset


            };
            return RedirectToAction("Index", queryModel);

        }
        
        /// <summary>
        /// 这次改检验信息无需再次审核
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        [HttpGetAttribute]
        public ActionResult Edit(Guid Id)
        {
            BloodTestResultDTO bloodTestResultDto;
            BloodTestResultModel model;
            try
            {
                // Loads the result together with its sample; IsEdit true tells the form it is
                // editing an existing result.
                bloodTestResultDto = CALNELIA.Service.ServiceManagerFactory.CreateSamplingService(UserGuid).GetTestResult(Id);
                model = ModelTransfer.BloodTestResultTransfer(bloodTestResultDto, true);
                model.IsEdit = true;
                ViewBag.ShowHivStatus = CALNELIA.Service.ServiceManagerFactory.CreateSettingService(UserGuid).GetShowHivRealStatus();
                ViewBag.Sample = model.Sample;
                InitBloodTestRule();
            }
            catch (SampleNotFoundException)
            {
                // A missing sample returns to the list and shows this message there.
                TempData["ErrorMsg"] = "没找到对应血样或者血样未接收，请核对再试。";
                TempData["CreateSuccess"] = false;
                ViewBag.Sample = new BloodSampleModel() { Archive = new ArchiveModel() };
                return RedirectToAction("Index");
            }


            return View(model);
        }
        /// <summary>
        /// 这次改检验信息需要再次审核
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        [HttpGetAttribute]
        public ActionResult Info(Guid Id ,bool IntradayTest=false)
        {
            // Read-only display: OnlyCheck is set for the view, and consumables are loaded when
            // they exist.
            ViewBag.OnlyCheck = true;

            ViewBag.IntradayTest = IntradayTest;
            var bloodTestResultModel2 = new BloodTestResultModel();
            bloodTestResultModel2.IsEdit = false;
            BloodTestResultDTO bloodTestResultDto;
            BloodTestResultModel model;
            try
            {
                bloodTestResultDto = CALNELIA.Service.ServiceManagerFactory.CreateSamplingService(UserGuid).GetTestResult(Id);
                model = ModelTransfer.BloodTestResultTransfer(bloodTestResultDto, true);
                try
                {
                    // A result without consumables throws SampleTestResultNotFoundException, which
                    // is ignored so the page still opens.
                    var bloodTestConsumables = CALNELIA.Service.ServiceManagerFactory.CreateSamplingService(UserGuid).GetBloodTestConsumables(Id);
                    model.BloodTestConsumables = ModelTransfer.BloodTestConsumablesTransfer(bloodTestConsumables);

                }
                catch (SampleTestResultNotFoundException)
                { }


                ViewBag.ShowHivStatus = CALNELIA.Service.ServiceManagerFactory.CreateSettingService(UserGuid).GetShowHivRealStatus();

                InitBloodTestRule();


                return View(model);
            }
            catch (SampleNotFoundException)
            {
                // A missing sample returns to the list with the message in TempData.
                TempData["ErrorMsg"] = "没找到对应血样或者血样未接收，请核对再试。";
                TempData["CreateSuccess"] = false;
                ViewBag.Sample = new BloodSampleModel() { Archive = new ArchiveModel() };
                return RedirectToAction("Index");
            }
        }

        /// <summary>
        /// 单条数据审核
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        [HttpGetAttribute]
        public ActionResult ValidateInfo(Guid Id, Guid registrationId, Guid? modifiedRecordId)
        {
            // Renders the Info view in review-edit mode and passes the registration id and the
            // optional modified-record id on to it.
            ViewBag.IsValidateEdit = true;
            ViewBag.ModifiedRecordId = modifiedRecordId;
            BloodTestResultDTO bloodTestResultDto;
            BloodTestResultModel model;
            try
            {
                bloodTestResultDto = CALNELIA.Service.ServiceManagerFactory.CreateSamplingService(UserGuid).GetTestResult(Id);
                model = ModelTransfer.BloodTestResultTransfer(bloodTestResultDto, true);

                ViewBag.ShowHivStatus = CALNELIA.Service.ServiceManagerFactory.CreateSettingService(UserGuid).GetShowHivRealStatus();

                InitBloodTestRule();
                model.RegistrationId = registrationId;

                return View("Info", model);
            }
            catch (SampleNotFoundException)
            {
                TempData["ErrorMsg"] = "没找到对应血样或者血样未接收，请核对再试。";
                TempData["CreateSuccess"] = false;
                ViewBag.Sample = new BloodSampleModel() { Archive = new ArchiveModel() };
                // When the result is not found, the Info view still renders with an empty model
                // that keeps the registration id, instead of redirecting.
                return View("Info", new BloodTestResultModel() { RegistrationId = registrationId });
            }


        }


        /// <summary>
        /// 录入改检验信息  手动审核
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPostAttribute]
        [ValidateAntiForgeryTokenAttribute]
        public ActionResult Edit(BloodTestResultModel model)
        {
            try
            {
                // A result already Used by a plasma certificate application may not be changed; a
                // missing result also returns to the list.
                var bloodTest = CALNELIA.Service.ServiceManagerFactory.CreateSamplingService(UserGuid).GetTestResult(model.Id);
                if (bloodTest.Used)
                {
                    TempData["ErrorMsg"] = "这条检验信息已被应用到申请供血浆证，不能进行修改操作";
                    TempData["CreateSuccess"] = false;
                    return RedirectToAction("Index");
                }
            }
            catch (SampleTestResultNotFoundException)
            {
                TempData["ErrorMsg"] = "没找到对应血样或者血样未接收，请核对再试。";
                TempData["CreateSuccess"] = false;
                return RedirectToAction("Index");
            }
            // Both the result and its sample are rebuilt from the posted form and saved together.
            var bloodTestResultDto = ModelTransfer.BloodTestResultTransfer(model);
            var bloodSampleDto = ModelTransfer.BloodSampleTransfer(model.Sample);

            bloodTestResultDto.PRO = NormalOrNotEnum.Normal;
            bloodTestResultDto.RegisterBranchCode = User.User.DeptCode;
            bloodTestResultDto.RegisterBranch = User.User.DeptName;

            var success = false;
            // IsValidate saves and reviews in one step: Status becomes Available and the first
            // update flag is true. A plain save passes false and keeps Status as posted.
            if (model.IsValidate)
            {
                bloodTestResultDto.Status = AvailableOrNotEnum.Available;
                success = CALNELIA.Service.ServiceManagerFactory.CreateSamplingService(UserGuid).UpdateTestResult(bloodTestResultDto, bloodSampleDto, true, false, false);
                TempData["ErrorMsg"] = success ? "审核成功" : "审核失败";
            }
            else
            {
                success = CALNELIA.Service.ServiceManagerFactory.CreateSamplingService(UserGuid).UpdateTestResult(bloodTestResultDto, bloodSampleDto, false, false, false);
                TempData["ErrorMsg"] = success ? "保存成功" : "保存失败";
            }

            TempData["CreateSuccess"] = success;
            return RedirectToAction("Index");
        }

        public BloodSampleModel GetSampleById(string sampleId)
        {
            Guid guid;
            // Text that is not a Guid is reported as SampleNotFoundException, the same exception
            // as a missing sample.
            if (Guid.TryParse(sampleId, out guid))
            {
                return GetSampleById(guid);
            }
            else
                throw new SampleNotFoundException();
        }

        public BloodSampleModel GetSampleById(Guid sampleId)
        {
            // The sample comes from GetRecievedSample, the same lookup the entry form uses.
            var sample = CALNELIA.Service.ServiceManagerFactory.CreateSamplingService(UserGuid).GetRecievedSample(sampleId);
            return ModelTransfer.BloodSampleTransfer(sample, true);
        }

        public void InitBloodTestRule()
        {
            // Reads the ALT, HB, PRO and TP enable settings into one model placed in ViewBag; the
            // setting service here is created with a new Guid rather than UserGuid.
            var settingService = ServiceManagerFactory.CreateSettingService(Guid.NewGuid());
            var rule = new BloodTestRuleModel
            {
                EnableALT = settingService.GetBoolValue(SettingKeyEnum.ALT),
                EnableHB = settingService.GetBoolValue(SettingKeyEnum.Hb),
                EnablePRO = settingService.GetBoolValue(SettingKeyEnum.PRO),
                EnableTP = settingService.GetBoolValue(SettingKeyEnum.TP)
            };
            ViewBag.BloodTestRuleModel = rule;
        }

        /// <summary>
        /// 编辑检验耗材信息
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpGetAttribute]
        public ActionResult EditConsumables(Guid id)
        {
            BloodTestConsumablesDTO btcDTO;
            BloodTestConsumablesModel btcModel;
            try
            {
                // The id goes to GetBloodTestConsumables, the call Info makes with a test result
                // id; a missing record falls through to the redirect with a message.
                btcDTO = CALNELIA.Service.ServiceManagerFactory.CreateSamplingService(UserGuid).GetBloodTestConsumables(id);
                btcModel = ModelTransfer.BloodTestConsumablesTransfer(btcDTO);

                return View(btcModel);
            }
            catch (SampleTestResultNotFoundException)
            {
                TempData["ErrorMsg"] = "没有找到对应的检验耗材信息，请核对后再试";
                TempData["CreateSuccess"] = false;
            }

            return RedirectToAction("Index");
        }

        public ActionResult EditConsumables(BloodTestConsumablesModel model)
        {
            // Saves the posted consumables and returns to the list with the outcome in TempData.
            BloodTestConsumablesDTO btcDTO = ModelTransfer.BloodTestConsumablesTransfer(model);
            var success = CALNELIA.Service.ServiceManagerFactory.CreateSamplingService(UserGuid).UpdateBloodTestConsumables(btcDTO);
            TempData["ErrorMsg"] = success ? "保存成功" : "保存失败";
            TempData["CreateSuccess"] = success;
            return RedirectToAction("Index");
        }

        #region 跳转到二级标签页对批量录入和批量审核的处理

        /// <summary>
        /// 批量录入检验信息
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public ActionResult BatchInputTest(BathInputTestModel model)
        {
            int total;//总条数
            // Lists one page of samples for batch entry, starting from model.From with no end
            // date; total is the full count for paging.
            var bloodSampleDTOs = CALNELIA.Service.ServiceManagerFactory.CreateSamplingService(UserGuid).GetSamplesForBatchInputTest(model.From, null, model.Offset, model.Limit, out total).ToList();
            List<BloodSampleModel> bloodSamples = new List<BloodSampleModel>(bloodSampleDTOs.Count);
            foreach (BloodSampleDTO bloodsampleDto in bloodSampleDTOs)
            {
                //ModelTransfer封装返回给客户端的数据
                bloodSamples.Add(ModelTransfer.BloodSampleTransfer(bloodsampleDto, true));
            }
            model.Total = total;
            ViewBag.BloodSamples = bloodSamples;
            ViewBag.QueryModel = model;
            return View();
        }

        /// <summary>
        /// 批量保存,快捷检验结论默认保存为合格
        /// </summary>
        /// <param name="model"></param>
        /// <param name="batchInputTestDoctor"></param>
        /// <returns></returns>
        [HttpPost]
        public ActionResult SaveBatchInputTest(BloodTestResultModel model, string batchInputTestDoctor)
        {
            // falg ends true only when at least one sample was sent and every one of them was
            // saved.
            bool falg = false;
            int savedCount = 0;
            //初始化model
            model.Result = TestResultEnum.Qualified;
            model.RegisterBranchCode = User.User.DeptCode;
            model.RegisterBranch = User.User.DeptName;
            model.ExpiredDate = DateTime.Now.Date.AddDays(14);
            model.Updated = DateTime.Now;
            var needValidate = CALNELIA.Service.ServiceManagerFactory.CreateSettingService(UserGuid).GetBoolValue(SettingKeyEnum.NeedValidateTest);
            if (needValidate)
            {
                model.Status = AvailableOrNotEnum.NotAvailable;
            }
            else
            {
                model.Status = AvailableOrNotEnum.Available;
            }

            model.Created = DateTime.Now;
            model.PRO = NormalOrNotEnum.Normal;
            model.HB = NormalOrNotEnum.Normal;
            model.HBsAg = TestItemResultEnum.Negative;
            model.HCVAb = TestItemResultEnum.Negative;
            model.HIVAb = TestItemResultEnum.Negative;
            model.Syphilis = TestItemResultEnum.Negative;
            model.ALT = NormalOrNotEnum.Normal;
            model.TP = NormalOrNotEnum.Normal;

            // Only a null doctor falls back to the current user's name; an empty string is kept.
            model.Doctor = batchInputTestDoctor ?? User.User.Name;
            model.DateCollected = DateTime.Now;

            //存到数据库
            foreach (var item in model.BloodSamples)
            {
                // A fresh DTO is made from the shared model for each sample, so the per-sample
                // fields set below do not carry over between iterations.
                var bloodTestResultDto = ModelTransfer.BloodTestResultTransfer(model);

                var bloodSample = CALNELIA.Service.ServiceManagerFactory.CreateSamplingService().TransferBloodSample(item.Id);
                bloodTestResultDto.SampleId = item.Id;
                // Revisit samples get a Correcte test and all other samples a first test.
                bloodTestResultDto.TestType = bloodSample.SampleType == SampleTypeEnum.Revisit ? SampleTestTypeEnum.Correcte : SampleTestTypeEnum.Common;
                bloodTestResultDto.PlasmaType = 0;
                // Blood type is copied from the donor's archive only when the archive has one.
                if (bloodSample.Archive.BloodType.HasValue) bloodTestResultDto.BloodType = bloodSample.Archive.BloodType.Value;
                string reason = "";
                try
                {
                    // A duplicate is skipped with a message in ViewBag, which the JSON response
                    // does not carry; any other exception ends the request.
                    if (CALNELIA.Service.ServiceManagerFactory.CreateSamplingService(UserGuid).CreateTestResult(bloodTestResultDto, ref reason)) savedCount++;
                }
                catch (FirstBloodTestDuplicatedException)
                {
                    ViewBag.ErrorMsg = "已有初检信息，请勿重复添加，如需修改，请直接编辑对应的检验信息。";
                }
                catch (SpotCheckTestDuplicatedException)
                {
                    ViewBag.ErrorMsg = "已有抽检信息，请勿重复添加，如需修改，请直接编辑对应的检验信息。";
                }
                catch (RevistTestDuplicatedException)
                {
                    ViewBag.ErrorMsg = "已有回访信息，请勿重复添加，如需修改，请直接编辑对应的检验信息。";
                }
            }
            // With 5 samples and 3 saved, falg is false and the message reports 3 saved and 2
            // failed; an empty list gives false with 0 and 0.
            falg = savedCount > 0 && savedCount == model.BloodSamples.Count();
            // TempData records the saved count for the next page load, whether or not every sample
            // succeeded.
            TempData["BatchInputStatus"] = "已成功录入" + savedCount + "条检验信息,检验结论为【合格】";
            return Json(new { success = falg, message = falg ? "成功录入" + savedCount + "条检验信息" : "录入失败，成功录入" + savedCount + "条，失败" + (model.BloodSamples.Count() - savedCount) + "条" });
        }

        /// <summary>
        /// 批量审核的查询结果
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public ActionResult BatchValidateBloodTest(BathValidateTestModel model)
        {
            int total;
            // A null TestType means no test-type filter.
            SampleTestTypeEnum? _testType = null;
            if (model.TestType != null)
            {
                _testType = (SampleTestTypeEnum)model.TestType;
            }
            // Result defaults to Qualified, so without a posted Result only qualified results are
            // listed.
            TestResultEnum? _result = TestResultEnum.Qualified;
            if (model.Result != null)
            {
                _result = (TestResultEnum)model.Result;
            }
            // Returns one page of results plus the total count for paging.
            var bloodTestResultDtos = CALNELIA.Service.ServiceManagerFactory.CreateSamplingService(UserGuid).GetBatchTestResultList(model.From, model.To, model.Offset, model.Limit, _testType, _result, out total).ToList();

            List<BloodTestResultModel> bloodTestResults = new List<BloodTestResultModel>(bloodTestResultDtos.Count);
            foreach (var bloodTestResultDto in bloodTestResultDtos)
            {
                //封装返回给客户端的数据
                bloodTestResults.Add(ModelTransfer.BloodTestResultTransfer(bloodTestResultDto, true));
            }
            model.Total = total;
            ViewBag.BloodTestResults = bloodTestResults;
            ViewBag.QueryModel = model;

            return View();
        }

        /// <summary>
        /// 批量审查的保存
        /// </summary>
        /// <param name="results">检验信息表</param>
        /// <param name="connId"></param>
        /// <returns></returns>
        [HttpPost]
        public ActionResult SaveBatchValidateTest(List<BloodTestResultModel> results, string connId)
        {
            // Hub context used to push progress to the browser connection named by connId.
            var context = GlobalHost.ConnectionManager.GetHubContext<MessageHub>();
            int itemCompleted = 0;
            int itemTotal = results.Count;
            var ErrorMsg = "";
            var sysOptionLog = ServiceManagerFactory.CreateSysOptionLogService(UserGuid);
            ISamplingService _samplingService = ServiceManagerFactory.CreateSamplingService(UserGuid);
            RegistrationDTO registration = new RegistrationDTO();

            // An empty connection id is only logged; review goes on, and the progress pushes fail
            // silently.
            if (connId.IsEmpty())
                Log.Error("批量审查进度条加载失败！");
            //批量审核
            foreach (var item in results)
            {
                try
                {
                    // Incremented before any work, so it counts attempts, failed items included,
                    // and serves as the n in the log's n/total.
                    itemCompleted++;
                    //获取供浆证件
                    registration = ServiceManagerFactory.CreateRegistrationService(UserGuid).GetLastRegistration(item.Sample.ArchiveId, true);
                    //修改
                    var bloodTestResult = _samplingService.GetTestResult(item.Id);
                    // Status becomes Available and the update runs with the first flag true, as in
                    // single review.
                    bloodTestResult.Status = AvailableOrNotEnum.Available;
                    var success = _samplingService.UpdateTestResult(bloodTestResult, bloodTestResult.Sample, true, false, false);
                    #region 记录审核日志
                    var sysOptionLogDto = sysOptionLog.GetLogOptionDto(SysOptionLogTypeEnum.PlasmaLog, false);
                    sysOptionLogDto.LogContent = string.Format("账号{0}在{1}批量审查了检验信息（{8}/{9}），审查信息【身份证：{2}，姓名：{3}，供浆证号：{4}，供浆流水号：{5}，检验结果：{6}，批量审查执行结果：{7}】"
                                    , User.UserName
                                    , System.DateTime.Now.ToString()
                                    , item.Sample.Archive.PersonalInfo.IDNum
                                    , item.Sample.Archive.PersonalInfo.Name
                                    , item.Sample.Archive.PlasmaCard ?? "无"
                                    , item.Sample.SupplyNum
                                    , bloodTestResult.Result.ToDescription()
                                    , success ? "成功" : "失败"
                                    , itemCompleted
                                    , itemTotal);
                    sysOptionLog.CreateSysOptionLog(sysOptionLogDto);
                    #endregion
                    // A failed save is recorded and skips this item's progress push; the next push
                    // reports the higher percentage.
                    if (!success)
                    {
                        ErrorMsg += "流水号" + registration.SupplyNum + "审查失败；";
                        continue;
                    }
                }
                catch (Exception ex)
                {
                    // An exception for one item is logged and appended to the message, and the
                    // loop moves on to the next item.
                    Log.Error("批量审查异常：" + ex.Message);
                    ErrorMsg += string.Format("流水号{0}审查异常:{1}；", registration.SupplyNum, ex.Message);
                }

                try
                {
                    // The percentage uses integer division, so item 2 of 3 sends 66; push failures
                    // are ignored.
                    context.Clients.Client(connId.ToString()).setProgress(itemTotal, itemCompleted * 100 / itemTotal);
                }
                catch (Exception)
                {
                }
            }
            // With no errors the message reports the attempt count; otherwise only the error list
            // is returned, as JSON and in TempData.
            TempData["ErrorMsg"] = ErrorMsg == "" ? "成功审查" + itemCompleted + "条检验信息!" + ErrorMsg : ErrorMsg;
            return Json(TempData["ErrorMsg"]);
        }

        /// <summary>
        /// 逐条调用单个审核方法
        /// </summary>
        /// <param name="args"></param>
        private void MethodE(object args)
        {
            //调用单个审核方法
            var items = args as IList<BloodSampleModel>;
            // Returns quietly when args is not a list of BloodSampleModel; each item's Id is
            // passed to GetTestResult and that result is reviewed, with the outcome discarded.
            if (items == null) return;
            foreach (var item in items)
            {
                var bloodTestResultDTO = CALNELIA.Service.ServiceManagerFactory.CreateSamplingService(UserGuid).GetTestResult(item.Id);
                var flag = ValidateTestSync(bloodTestResultDTO);
            }
        }

        /// <summary>
        /// 可复用审核方法
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        private bool ValidateTestSync(BloodTestResultDTO dto)
        {
            // Same review as elsewhere: Status becomes Available and the DTO is saved with its own
            // sample and the first flag true.
            dto.Status = AvailableOrNotEnum.Available;
            return CALNELIA.Service.ServiceManagerFactory.CreateSamplingService(UserGuid).UpdateTestResult(dto, dto.Sample, true, false, false);
        }
        #endregion

        /// <summary>
        /// 删除检验信息(改为物理删除)
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpPostAttribute]
        [ValidateAntiForgeryTokenAttribute]
        public ActionResult Delete(Guid id)
        {
            // Passes true to the service's delete along with the id; the outcome goes to TempData
            // and the base SaveAutoRedirect is given Index.
            var success = CALNELIA.Service.ServiceManagerFactory.CreateSamplingService(UserGuid).DeleteTestInfoById(id, true);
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

            return SaveAutoRedirect("Index");
        }

        /// <summary>
        /// 判断当前样本下可报废的检验信息
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        [AllowAnonymousAttribute]
        public ActionResult GetCount(Guid Id)
        {
            // Open to anonymous GET requests; returns as JSON the scrap count the sampling service
            // reports for the given id, with the service created without a user guid.
            var iSamplingService = CALNELIA.Service.ServiceManagerFactory.CreateSamplingService();
            var count = iSamplingService.GetScrapCount(Id);
            return Json(count, JsonRequestBehavior.AllowGet);
        }

        #region 检验信息特殊操作
        /// <summary>
        /// 这次改检验信息无需再次审核
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        [HttpGetAttribute]
        public ActionResult SpecialEdit(Guid Id, bool IntradayTest=false)
        {
            // Loads the same data as Info: the result, its consumables if any, the HIV display
            // setting and the rule flags.
            ViewBag.OnlyCheck = true;

            ViewBag.IntradayTest = IntradayTest;
            var bloodTestResultModel2 = new BloodTestResultModel();
            bloodTestResultModel2.IsEdit = false;
            BloodTestResultDTO bloodTestResultDto;
            BloodTestResultModel model;
            try
            {
                bloodTestResultDto = CALNELIA.Service.ServiceManagerFactory.CreateSamplingService(UserGuid).GetTestResult(Id);
                model = ModelTransfer.BloodTestResultTransfer(bloodTestResultDto, true);
                try
                {
                    var bloodTestConsumables = CALNELIA.Service.ServiceManagerFactory.CreateSamplingService(UserGuid).GetBloodTestConsumables(Id);
                    model.BloodTestConsumables = ModelTransfer.BloodTestConsumablesTransfer(bloodTestConsumables);

                }
                catch (SampleTestResultNotFoundException)
                { }


                ViewBag.ShowHivStatus = CALNELIA.Service.ServiceManagerFactory.CreateSettingService(UserGuid).GetShowHivRealStatus();

                InitBloodTestRule();
                return View(model);
            }
            catch (SampleNotFoundException)
            {
                TempData["ErrorMsg"] = "没找到对应血样或者血样未接收，请核对再试。";
                TempData["CreateSuccess"] = false;
                ViewBag.Sample = new BloodSampleModel() { Archive = new ArchiveModel() };
                return RedirectToAction("Index");
            }
        }

        /// <summary>
        /// 录入改检验信息  手动审核
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPostAttribute]
        public ActionResult SpecialEdit(BloodTestResultModel model)
        {
            try
            {
                // The same Used and not-found guards as Edit apply before anything is saved.
                var bloodTest = CALNELIA.Service.ServiceManagerFactory.CreateSamplingService(UserGuid).GetTestResult(model.Id);
                if (bloodTest.Used)
                {
                    TempData["ErrorMsg"] = "这条检验信息已被应用到申请供血浆证，不能进行修改操作";
                    TempData["CreateSuccess"] = false;
                    return RedirectToAction("Index");
                }
            }
            catch (SampleTestResultNotFoundException)
            {
                TempData["ErrorMsg"] = "没找到对应血样或者血样未接收，请核对再试。";
                TempData["CreateSuccess"] = false;
                return RedirectToAction("Index");
            }

            // Only the id, plasma type and the two titre values are sent, so
            // UpdateTestResultBySpecial receives a DTO whose other fields hold defaults; Status is
            // not set here.
            var bloodTestResultDto = new BloodTestResultDTO();
            bloodTestResultDto.Id=model.Id;
            bloodTestResultDto.PlasmaType = model.PlasmaType;
            bloodTestResultDto.Titre=model.Titre;
            bloodTestResultDto.TenaneTitre = model.TenaneTitre;
            bool success = CALNELIA.Service.ServiceManagerFactory.CreateSamplingService(UserGuid).UpdateTestResultBySpecial(bloodTestResultDto);
            TempData["ErrorMsg"] = success ? "保存成功" : "保存失败";
            TempData["CreateSuccess"] = success;
            return RedirectToAction("Index");
        }
        #endregion
    }
}
