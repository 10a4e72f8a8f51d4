/*
 * Records microplate blood test results posted for a batch of samples, in two variants. Both
 * resolve a station name from the posting user's first department, split the results into groups
 * of ten, and check each sample's id, receipt and collection age. They then grade an overall
 * result, build a test result, save the sample's anticoagulant flag, and create the result through
 * the sampling service. On a duplicate first-test error, the result falls back to overwriting an
 * unaudited result of the same test type. CreateTests runs the groups as parallel tasks and
 * returns the failed samples as SampleInfo items; CreateTest runs them in turn and returns one
 * "$"-joined string headed by "Success" or "Error".
 */
using CALNELIA.DTO.Plasma;
using CALNELIA.DTO.Plasma.BloodSampleMgmt;
using CALNELIA.DTO.Plasma.PersonalInfo;
using CALNELIA.DTO.User;
using CALNELIA.Redis;
using CALNELIA.Service;
using CALNELIA.Service.UserMgm;
using CALNELIA.Utility;
using CALNELIA.Utility.Enum;
using CALNELIA.Utility.Exception;
using CALNELIA.Web.Areas.BloodTest.Models;
using CALNELIA.Web.Models;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using System.Web.WebPages;

namespace CALNELIA.Web.Controllers.API
{
    /// <summary>
    /// Web API endpoints that turn a posted plate of test results into stored blood test results.
    /// </summary>
    public class TestController : BaseApiController
    {
        /// <summary>
        /// Returns a list of SampleInfo holding one entry per sample that was rejected or could not
        /// be saved; samples that were stored add nothing to the list.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage CreateTests(MicroplateTestResultModel models)
        {
            // The ConcurrentBag collects rejections because several tasks add to it at the same
            // time; a plain List would not tolerate parallel adds.
            List<string> info;
            //出错血样的流水号及错误信息
            ConcurrentBag<SampleInfo> infos = new ConcurrentBag<SampleInfo>();
            info = new List<string>();
            string msg = null;
            bool isAllowOtherProject = models.IsAllowOtherProject;
            // These service instances are created once per request and are shared by every task
            // started below.
            var registrationService = ServiceManagerFactory.CreateRegistrationService(Guid.Empty);
            var bloodSampleHbService = ServiceManagerFactory.CreateBloodSampleHBService(Guid.Empty);
            var samplingService = ServiceManagerFactory.CreateSamplingService(Guid.Empty);
            var settingService = ServiceManagerFactory.CreateSettingService(Guid.Empty);
            string stationName = "";
            int i = 0;
            // When a user name is posted, the branch name written onto each result comes from that
            // user's first department; with no user, no department or an unknown user it stays an
            // empty string.
            if (!models.UserName.IsEmpty())
            {
                //获取用户所属采样站
                var deptService = ServiceManagerFactory.CreateDeptService(Guid.Empty);
                var userService = ServiceManagerFactory.CreateUserManagementService(Guid.Empty);
                UserDTO user = userService.GetUser(models.UserName);
                if (user != null && user.Depts.Count > 0)
                {
                    stationName = user.Depts[0].Name;
                    // A parent department takes precedence: a first department with a parent
                    // stores the parent's name instead of its own.
                    if (user.Depts[0].Parent != null)
                    {
                        stationName = user.Depts[0].Parent.Name;
                    }
                }
            }
            int sampleCount = 10;
            //a.每10个血样录入检验信息作为一个任务去做
            int count = models.BloodTestResults.Count;
            // Ceiling division of the results into groups of ten. For example, 25 results give 25
            // % 10 = 5, so 2 + 1 = 3 groups, and 20 results give exactly 2. With no results no
            // task starts and an empty list is returned.
            int taskCount = count % sampleCount == 0 ? count / sampleCount : count / sampleCount + 1;
            List<Task> tasks = new List<Task>();
            for (int t = 0; t < taskCount; t++)
            {
                int item = t;
                // The slice is materialised with ToList before its task starts, so each task owns
                // its own list. For example, group 2 takes results 20 to 29.
                var bloodTestResult = models.BloodTestResults.Skip(sampleCount * item).Take(sampleCount).ToList();
                // Each group runs on the thread pool, so groups proceed concurrently while the
                // samples inside one group are handled in order.
                var task = Task.Run(() =>
                {
                    //循环创建血样检测结果
                    foreach (var model in bloodTestResult)
                    {
                        // An empty SampleId means the posted row matched no sample, so it is
                        // rejected under its SupplyNum without touching the services.
                        if (model.SampleId == Guid.Empty)
                        {
                            infos.Add(new SampleInfo()
                            {
                                SupplyNum = model.SupplyNum,
                                ErrMsg = "血样不存在，无法录入检验信息"
                            });
                        }
                        else
                        {
                            //验证该id下的血样是否已经接收并存入数据库
                            BloodSampleDTO sampleDTO = null;
                            try
                            {
                                // The lookup throws SampleNotFoundException when the sample is
                                // missing or has not been received; that sample is then reported
                                // and skipped.
                                sampleDTO = samplingService.GetRecievedSample(model.SampleId);
                            }
                            catch (SampleNotFoundException)
                            {
                                infos.Add(new SampleInfo()
                                {
                                    SupplyNum = model.SupplyNum,
                                    ErrMsg = "未查到血样信息或血样未接收"
                                });
                                continue;
                            }

                            // Revisit samples use the RevisitTestHours window whatever the test
                            // type. For example, with a setting of 72, a sample created 80 hours
                            // ago is older than now minus 72 hours and is rejected.
                            if (sampleDTO.SampleType == SampleTypeEnum.RevisitSample)
                            {
                                int setting82value = settingService.GetIntValue(SettingKeyEnum.RevisitTestHours.ToString());
                                var makeTime = DateTime.Now.AddHours(-setting82value);
                                if (sampleDTO.Created < makeTime)
                                {
                                    infos.Add(new SampleInfo()
                                    {
                                        SupplyNum = sampleDTO.SupplyNum,
                                        ErrMsg = string.Format("回访血样采集已超过{0}小时", setting82value)
                                    });
                                    continue;
                                }
                            }
                            else
                            {
                                // For other samples, only first tests and rechecks are
                                // age-limited, using NormalTestHours; any other test type skips
                                // the age check.
                                if (model.TestType == SampleTestTypeEnum.FirstTest || model.TestType == SampleTestTypeEnum.ReCheck)
                                {
                                    int hours = settingService.GetIntValue(SettingKeyEnum.NormalTestHours.ToString());
                                    var makeTime = DateTime.Now.AddHours(-hours);
                                    if (sampleDTO.Created < makeTime)
                                    {
                                        infos.Add(new SampleInfo()
                                        {
                                            SupplyNum = sampleDTO.SupplyNum,
                                            ErrMsg = string.Format("血样采集已超过{0}小时", hours)
                                        });
                                        continue;
                                    }
                                }
                            }
                            #region 验检结果
                            // FailIfTPIsHigh decides whether an abnormal ALT, TP or HB fails the
                            // sample outright or only marks it problematic.
                            bool compareSettingValue = settingService.GetBoolValue(SettingKeyEnum.FailIfTPIsHigh);
                            try
                            {
                                // Grading starts from InitialQualified, and the biochemistry check
                                // may lower it. Any positive or weak-positive infection marker
                                // then forces Unqualified, whatever came before. For example, an
                                // abnormal ALT with the setting off gives Problematic, and adding
                                // a weak-positive HCVAb turns that into Unqualified.
                                model.Result = TestResultEnum.InitialQualified;
                                if (model.ALT == NormalOrNotEnum.Abnormal || model.TP == NormalOrNotEnum.Abnormal || model.HB == NormalOrNotEnum.Abnormal)
                                {
                                    if (compareSettingValue)
                                    {
                                        model.Result = TestResultEnum.Unqualified;
                                    }
                                    else if (model.Result != TestResultEnum.Unqualified)
                                    {
                                        model.Result = TestResultEnum.Problematic;
                                    }
                                }
                                // HBsAg, HCVAb, HIVAb and Syphilis are checked for both Positive
                                // and WeakPositive.
                                if (model.HBsAg == TestItemResultEnum.Positive || model.HCVAb == TestItemResultEnum.Positive || model.HIVAb == TestItemResultEnum.Positive || model.Syphilis == TestItemResultEnum.Positive || model.HBsAg == TestItemResultEnum.WeakPositive || model.HCVAb == TestItemResultEnum.WeakPositive || model.HIVAb == TestItemResultEnum.WeakPositive || model.Syphilis == TestItemResultEnum.WeakPositive)
                                {
                                    model.Result = TestResultEnum.Unqualified;
                                }
                            }
                            catch (NoRegistrationException)
                            {
                            }
                            #endregion

                            #region 生成血样检验信息并计算结果
                            //生产血样检验信息
                            BloodTestResultDTO bloodTestResultDto = ModelTransfer.BloodTestResultTransfer(model);
                            // The sample is reloaded and its IsAnticoagulant flag is saved before
                            // the result is created, so the flag persists even when creation then
                            // fails as a duplicate. A null flag on the result counts as false.
                            BloodSampleDTO sample = ServiceManagerFactory.CreateSamplingService(Guid.Empty).GetSample(model.SampleId);
                            sample.IsAnticoagulant = bloodTestResultDto.IsAnticoagulant == true;
                            ServiceManagerFactory.CreateSamplingService(Guid.Empty).UpdateSample(sample);
                            //检验信息的血浆类型从血样档案中取得
                            bloodTestResultDto.PlasmaType = sample.Archive.PlasmaType;
                            // When other projects are allowed, the plasma type posted with the
                            // result replaces the one taken from the sample's archive.
                            if (isAllowOtherProject)
                            {
                                bloodTestResultDto.Titre = bloodTestResultDto.Titre;
                                bloodTestResultDto.PlasmaType = model.PlasmaType;
                            }
                            // Results expire 14 days after the sample's collection time; a sample
                            // collected at noon expires at noon two weeks later.
                            bloodTestResultDto.ExpiredDate = sampleDTO.CollectDate.AddDays(14);

                            // Created carries the collection date from the posted result rather
                            // than the current time, while Updated records when this request ran.
                            bloodTestResultDto.Created = bloodTestResultDto.DateCollected;
                            bloodTestResultDto.Updated = DateTime.Now;
                            // New results start Disabled. The update fallback below treats only
                            // Disabled results as still editable and reports any other result as
                            // already audited.
                            bloodTestResultDto.Status = AvailableOrNotEnum.Disabled;
                            //pro 默认正常
                            bloodTestResultDto.PRO = NormalOrNotEnum.Normal;

                            // Consumables are copied only when the ConsumablesOpened setting is on
                            // and the row carries them; they are stamped with the posting user and
                            // the current time.
                            if (settingService.GetBoolValue(SettingKeyEnum.ConsumablesOpened) && model.BloodTestConsumables != null)
                            {
                                bloodTestResultDto.Consumables = ModelTransfer.BloodTestConsumablesTransfer(model.BloodTestConsumables);
                                bloodTestResultDto.Consumables.Creator = model.UserName;
                                bloodTestResultDto.Consumables.Created = DateTime.Now;
                                bloodTestResultDto.Consumables.Updated = DateTime.Now;
                            }

                            //是否自动核对检验信息
                            var autoAuditTestEnabled = settingService.GetBoolValue(SettingKeyEnum.AutoAuditTest);
                            // With automatic audit switched off, the result is stored Enabled
                            // straight away, so a later repost of the same test type finds no
                            // Disabled result to overwrite.
                            if (!autoAuditTestEnabled)
                            {
                                bloodTestResultDto.Status = AvailableOrNotEnum.Enabled;
                            }
                            #region 保存血样检验信息
                            // Branch code and name are written for every configured company except
                            // the one enum value tested here; CreateTest writes them
                            // unconditionally.
                            if (!(ConfigHelper.CompanyName == CompanyNameEnum.ValtaRen))
                            {
                                bloodTestResultDto.RegisterBranchCode = ConfigHelper.StationCode;
                                bloodTestResultDto.RegisterBranch = stationName;
                            }
                            #endregion

                            //创建血样检验信息
                            string type = "MBY";
                            // The type string is passed by reference, so CreateTestResult can
                            // change it. The duplicate handler reads the returned value to choose
                            // between updating, reporting an audited result, or reporting a plain
                            // duplicate.
                            try
                            {
                                samplingService.CreateTestResult(bloodTestResultDto, ref type, model.UserName);
                                i++;
                                // After each successful create, the row's consumables are cached
                                // under one fixed key; with parallel groups, whichever task writes
                                // last leaves its value there.
                                CacheHelper.GetInstance().Set("bloodtestconsumables", model.BloodTestConsumables);
                            }
                            catch (FirstBloodTestDuplicatedException)
                            {
                                //回退到更新
                                if (!string.IsNullOrWhiteSpace(type))
                                {
                                    // The sample is reloaded to reach its current list of test
                                    // results.
                                    BloodSampleDTO sampleData = samplingService.GetSample(bloodTestResultDto.SampleId);
                                    // On "UPDATE", the first Disabled result with the same test
                                    // type is overwritten in place with the newly posted values
                                    // and grade.
                                    if (type == "UPDATE")
                                    {
                                        if (sampleData != null)
                                        {
                                            //修改本次检验信息
                                            BloodTestResultDTO existingResult = sampleData.BloodTestResults.FirstOrDefault(r => r.TestType == model.TestType && r.Status == AvailableOrNotEnum.Disabled);
                                            // No Disabled result of this test type means every
                                            // matching result has already left the editable state,
                                            // so the row is rejected as already audited.
                                            if (existingResult != null)
                                            {
                                                existingResult.TPValue = model.TPValue;
                                                existingResult.TP = bloodTestResultDto.TP;
                                                existingResult.HB = bloodTestResultDto.HB;
                                                existingResult.PRO = bloodTestResultDto.PRO;
                                                existingResult.BloodType = bloodTestResultDto.BloodType;
                                                existingResult.HBsAg = bloodTestResultDto.HBsAg;
                                                existingResult.HCVAb = bloodTestResultDto.HCVAb;
                                                existingResult.HIVAb = bloodTestResultDto.HIVAb;
                                                existingResult.ALT = bloodTestResultDto.ALT;
                                                existingResult.Syphilis = bloodTestResultDto.Syphilis;
                                                // Result comes from the grade computed above for
                                                // this row, not from the converted DTO.
                                                existingResult.Result = model.Result;
                                                existingResult.Updated = bloodTestResultDto.Updated;
                                                existingResult.DateCollected = bloodTestResultDto.DateCollected;
                                                existingResult.TPValue = bloodTestResultDto.TPValue;
                                                existingResult.ALTValue = bloodTestResultDto.ALTValue;
                                                existingResult.HBValue = bloodTestResultDto.HBValue;
                                                //血样是否开启可覆盖检验信息。
                                                if (isAllowOtherProject)
                                                {
                                                    existingResult.PlasmaType = bloodTestResultDto.PlasmaType;
                                                    existingResult.Titre = bloodTestResultDto.Titre;
                                                }

                                                if (settingService.GetBoolValue(SettingKeyEnum.ConsumablesOpened) && model.BloodTestConsumables != null)
                                                {
                                                    // Only the HB consumable id is carried onto the
                                                    // existing result's consumables record.
                                                    existingResult.Consumables.HBId = model.BloodTestConsumables.HBId;
                                                }
                                                // Persists the overwritten result against its
                                                // reloaded sample; isAllowOtherProject is passed
                                                // through so the service receives the same
                                                // plasma-type permission.
                                                samplingService.UpdateTestResult(existingResult, sampleData, false, isAllowOtherProject);
                                                i++;
                                            }
                                            else
                                            {
                                                infos.Add(new SampleInfo()
                                                {
                                                    SupplyNum = model.SupplyNum,
                                                    ErrMsg = string.Format("检验类型为 {0} 的检验信息已被审核({1})，无法再次修改", model.TestType.ToDescription(), sampleData.SampleNum)
                                                });
                                            }
                                        }
                                    }
                                    else if (type == "MBY")
                                    {
                                        // On "MBY", an audited-result message is recorded only
                                        // when the sample can be loaded; otherwise the row
                                        // produces no entry.
                                        if (sampleData != null)
                                        {
                                            infos.Add(new SampleInfo()
                                            {
                                                SupplyNum = model.SupplyNum,
                                                ErrMsg = string.Format("检验类型为 {0} 的检验信息已被审核({1})，无法再次修改.", model.TestType.ToDescription(), sampleData.SampleNum)
                                            });
                                        }
                                    }
                                }
                                else
                                {
                                    // A blank type means no update path applies, so the row is
                                    // reported as a duplicate first test.
                                    infos.Add(new SampleInfo()
                                    {
                                        SupplyNum = sampleDTO.SupplyNum,
                                        ErrMsg = string.Format("已有初检信息，请勿重复添加,血样流水号 {0}", sampleDTO.SupplyNum)
                                    });
                                    info.Add(msg);
                                }
                            }
                            catch (SpotCheckTestDuplicatedException)
                            {
                                // A spot-check duplicate is reported and the sample moves on; no
                                // update is attempted for this kind.
                                infos.Add(new SampleInfo()
                                {
                                    SupplyNum = sampleDTO.SupplyNum,
                                    ErrMsg = string.Format("已有抽检信息，请勿重复添加,血样流水号 {0}", sampleDTO.SupplyNum)
                                });
                                info.Add(msg);
                            }
                            catch (RevistTestDuplicatedException)
                            {
                                // Revisit duplicates are reported in the same way, with no update
                                // attempted.
                                infos.Add(new SampleInfo()
                                {
                                    SupplyNum = sampleDTO.SupplyNum,
                                    ErrMsg = string.Format("已有回访信息，请勿重复添加,血样流水号 {0}", sampleDTO.SupplyNum)
                                });
                                info.Add(msg);
                            }
                            catch (ReCheckTestDuplicatedException)
                            {
                                // Recheck duplicates are reported in the same way, with no update
                                // attempted.
                                infos.Add(new SampleInfo()
                                {
                                    SupplyNum = sampleDTO.SupplyNum,
                                    ErrMsg = string.Format("已有复检信息，请勿重复添加,血样流水号 {0}", sampleDTO.SupplyNum)
                                });
                                info.Add(msg);
                            }
                            #endregion
                        }
                    }
                });

                tasks.Add(task);
            }
            // The request blocks until every group finishes. An exception not caught inside a task
            // surfaces here as an AggregateException.
            Task.WaitAll(tasks.ToArray());


            // The bag is snapshotted into a list, and the order of entries across groups is not
            // fixed.
            return SuccessResponse(infos.ToList());


        }
        /// <summary>
        /// Sequential variant. It returns "Success" or "Error" followed by the messages, joined
        /// with "$", and writes that string to the log.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage CreateTest(MicroplateTestResultModel models)
        {
            List<string> info;
            info = new List<string>();
            string msg = null;
            bool isAllowOtherProject = models.IsAllowOtherProject;
            var registrationService = ServiceManagerFactory.CreateRegistrationService(Guid.Empty);
            var bloodSampleHbService = ServiceManagerFactory.CreateBloodSampleHBService(Guid.Empty);
            var samplingService = ServiceManagerFactory.CreateSamplingService(Guid.Empty);
            var settingService = ServiceManagerFactory.CreateSettingService(Guid.Empty);

            //循环创建血样检测结果
            int i = 0;
            // The TP setting is read once per request here, whereas CreateTests reads it once per
            // sample.
            bool compareSettingValue = settingService.GetBoolValue(SettingKeyEnum.FailIfTPIsHigh);
            string stationName = "";
            if (!string.IsNullOrEmpty(models.UserName))
            {   //获取用户所属采样站
                var deptService = ServiceManagerFactory.CreateDeptService(Guid.Empty);
                var userService = ServiceManagerFactory.CreateUserManagementService(Guid.Empty);
                UserDTO user = userService.GetUser(models.UserName);
                if (user != null && user.Depts.Count > 0)
                {
                    stationName = user.Depts[0].Name;
                    if (user.Depts[0].Parent != null)
                    {
                        stationName = user.Depts[0].Parent.Name;
                    }

                }
            }
            int sampleCount = 10;
            //每10个血样为一组录入检验信息
            int count = models.BloodTestResults.Count;
            int taskCount = count % sampleCount == 0 ? count / sampleCount : count / sampleCount + 1;
            List<Task> tasks = new List<Task>();
            // Groups are processed one after another on the request thread; the slicing only
            // changes the order in which rows are visited, not the outcome.
            for (int t = 0; t < taskCount; t++)
            {
                int item = t;
                var bloodTestResult = models.BloodTestResults.Skip(sampleCount * item).Take(sampleCount).ToList();
                foreach (var model in bloodTestResult)
                {
                    if (model.SampleId == Guid.Empty)
                    {
                        // This variant reports failures as plain strings without a SupplyNum, so
                        // an empty-id row cannot be traced back to a sample.
                        info.Add("血样不存在，无法录入检验信息");
                    }
                    else
                    {
                        //验证该id下的血样是否已经接收并存入数据库
                        BloodSampleDTO sampleDTO = null;
                        try
                        {
                            sampleDTO = samplingService.GetRecievedSample(model.SampleId);

                        }
                        catch (SampleNotFoundException)
                        {
                            // The message includes the sample id, because no supply number is
                            // available when the lookup fails.
                            info.Add(string.Format("未查到血样信息或存在血样未接收:{0}", model.SampleId));
                            continue;
                        }
                        if (sampleDTO.SampleType == SampleTypeEnum.RevisitSample)
                        {
                            int setting82value = settingService.GetIntValue(SettingKeyEnum.RevisitTestHours.ToString());

                            var makeTime = DateTime.Now.AddHours(-setting82value);
                            if (sampleDTO.Created < makeTime)
                            {
                                // Age failures include the supply number in the text and are
                                // prefixed as failed creations.
                                msg = "新建检验信息失败，" + string.Format("回访血样采集已超过{0}小时,血样流水号 {1}", setting82value, sampleDTO.SupplyNum);
                                info.Add(msg);
                                continue;
                            }
                        }
                        else
                        {
                            if (model.TestType == SampleTestTypeEnum.FirstTest || model.TestType == SampleTestTypeEnum.ReCheck)
                            {
                                int hours = settingService.GetIntValue(SettingKeyEnum.NormalTestHours.ToString());
                                var makeTime = DateTime.Now.AddHours(-hours);
                                if (sampleDTO.Created < makeTime)
                                {
                                    msg = "新建检验信息失败，" + string.Format("血样采集已超过{0}小时,血样流水号 {1}", hours, sampleDTO.SupplyNum);
                                    info.Add(msg);
                                    continue;
                                }
                            }
                        }

                        #region 验检结果
                        try
                        {
                            // Grading runs as a chain: all normal and all negative gives
                            // InitialQualified; otherwise any positive or weak-positive marker
                            // gives Unqualified; otherwise an abnormal HB, ALT, PRO or TP gives
                            // Unqualified or Problematic depending on the setting. A row matching
                            // none of these keeps the Result it was posted with.
                            if (model.HB == NormalOrNotEnum.Normal && model.ALT == NormalOrNotEnum.Normal && model.TP == NormalOrNotEnum.Normal && model.PRO == NormalOrNotEnum.Normal && model.HBsAg == TestItemResultEnum.Negative && model.HCVAb == TestItemResultEnum.Negative && model.HIVAb == TestItemResultEnum.Negative && model.Syphilis == TestItemResultEnum.Negative)
                            {
                                model.Result = TestResultEnum.InitialQualified;
                            }
                            else if (model.HBsAg == TestItemResultEnum.Positive || model.HCVAb == TestItemResultEnum.Positive || model.HIVAb == TestItemResultEnum.Positive || model.Syphilis == TestItemResultEnum.Positive
                                || model.HBsAg == TestItemResultEnum.WeakPositive || model.HCVAb == TestItemResultEnum.WeakPositive || model.HIVAb == TestItemResultEnum.WeakPositive
                                || (model.Syphilis == TestItemResultEnum.WeakPositive))
                            {
                                model.Result = TestResultEnum.Unqualified;
                            }
                            else if ((model.HB == NormalOrNotEnum.Abnormal || model.ALT == NormalOrNotEnum.Abnormal || model.PRO == NormalOrNotEnum.Abnormal) || model.TP == NormalOrNotEnum.Abnormal)
                            {
                                if (compareSettingValue)
                                {
                                    model.Result = TestResultEnum.Unqualified;
                                }
                                else
                                {
                                    model.Result = TestResultEnum.Problematic;
                                }
                            }
                        }
                        catch (NoRegistrationException)
                        {
                        }
                        #endregion

                        #region 生成血样检验信息并计算结果
                        //生产血样检验信息
                        BloodTestResultDTO bloodTestResultDto = ModelTransfer.BloodTestResultTransfer(model);
                        // Defaults are created so that archive is set on both paths below. The
                        // registration path finds the archive through the registration's supply
                        // number.
                        RegistrationDTO regDTO = new RegistrationDTO();
                        ArchiveDTO archive = new ArchiveDTO();
                        try
                        {
                            regDTO = registrationService.GetRegistrationBySampleId(model.SampleId);
                            var archiveService = ServiceManagerFactory.CreateArchiveService(Guid.Empty);
                            archive = archiveService.GetArchiveBySupplyNum(regDTO.SupplyNum);

                        }
                        catch (NoRegistrationException)//回访样本没有登记
                        {
                            //回访样本默认血浆类型
                            BloodSampleDTO sampleData = ServiceManagerFactory.CreateSamplingService(Guid.Empty).GetSample(model.SampleId);
                            //获得血样类型
                            archive = sampleData.Archive;

                        }
                        //检验信息的血浆类型从登记信息中取得
                        bloodTestResultDto.PlasmaType = archive.PlasmaType;
                        if (isAllowOtherProject)
                        {
                            bloodTestResultDto.Titre = bloodTestResultDto.Titre;
                            bloodTestResultDto.PlasmaType = model.PlasmaType;
                        }
                        bloodTestResultDto.ExpiredDate = sampleDTO.CollectDate.AddDays(14);

                        bloodTestResultDto.Created = bloodTestResultDto.DateCollected;
                        bloodTestResultDto.Updated = DateTime.Now;
                        bloodTestResultDto.Status = AvailableOrNotEnum.Disabled;
                        //pro 默认正常
                        bloodTestResultDto.PRO = NormalOrNotEnum.Normal;

                        if (settingService.GetBoolValue(SettingKeyEnum.ConsumablesOpened) && model.BloodTestConsumables != null)
                        {
                            bloodTestResultDto.Consumables = ModelTransfer.BloodTestConsumablesTransfer(model.BloodTestConsumables);
                            bloodTestResultDto.Consumables.Creator = model.UserName;
                            bloodTestResultDto.Consumables.Created = DateTime.Now;
                            bloodTestResultDto.Consumables.Updated = DateTime.Now;
                        }

                        //是否自动核对检验信息
                        bool auto253 = settingService.GetBoolValue(SettingKeyEnum.AutoAuditTest);
                        if (!auto253)
                        {
                            bloodTestResultDto.Status = AvailableOrNotEnum.Enabled;
                        }
                        #region 保存血样检验信息
                        // Unlike CreateTests, branch code and name are written here whatever the
                        // configured company is.
                        bloodTestResultDto.RegisterBranchCode = ConfigHelper.StationCode;
                        bloodTestResultDto.RegisterBranch = stationName;
                        #endregion

                        var sampleService = ServiceManagerFactory.CreateSamplingService(Guid.Empty);
                        var source = sampleService.GetSample(bloodTestResultDto.SampleId);
                        var tmpData = source;
                        // Evaluates to true only when the result's nullable flag is true; false
                        // and null both store false.
                        tmpData.IsAnticoagulant = (bool)(bloodTestResultDto.IsAnticoagulant == true ? bloodTestResultDto.IsAnticoagulant : false);
                        // The sample update happens before the create, so it is kept even when the
                        // create is rejected as a duplicate.
                        sampleService.UpdateSample(tmpData);

                        //创建血样检验信息
                        string type = "MBY";
                        try
                        {
                            samplingService.CreateTestResult(bloodTestResultDto, ref type, model.UserName);
                            i++;
                            CacheHelper.GetInstance().Set("bloodtestconsumables", model.BloodTestConsumables);
                        }
                        catch (FirstBloodTestDuplicatedException)
                        {
                            //回退到更新
                            if (!string.IsNullOrWhiteSpace(type))
                            {
                                BloodSampleDTO sampleData = samplingService.GetSample(bloodTestResultDto.SampleId);
                                if (type == "UPDATE")
                                {
                                    if (sampleData != null)
                                    {
                                        //修改本次检验信息
                                        BloodTestResultDTO existingResult = sampleData.BloodTestResults.FirstOrDefault(r => r.TestType == model.TestType && r.Status == AvailableOrNotEnum.Disabled);
                                        if (existingResult != null)
                                        {
                                            existingResult.TPValue = model.TPValue;
                                            existingResult.TP = bloodTestResultDto.TP;
                                            existingResult.HB = bloodTestResultDto.HB;
                                            existingResult.PRO = bloodTestResultDto.PRO;
                                            existingResult.BloodType = bloodTestResultDto.BloodType;
                                            existingResult.HBsAg = bloodTestResultDto.HBsAg;
                                            existingResult.HCVAb = bloodTestResultDto.HCVAb;
                                            existingResult.HIVAb = bloodTestResultDto.HIVAb;
                                            existingResult.ALT = bloodTestResultDto.ALT;
                                            existingResult.Syphilis = bloodTestResultDto.Syphilis;
                                            existingResult.Result = model.Result;
                                            existingResult.Updated = bloodTestResultDto.Updated;
                                            existingResult.DateCollected = bloodTestResultDto.DateCollected;
                                            existingResult.TPValue = bloodTestResultDto.TPValue;
                                            existingResult.ALTValue = bloodTestResultDto.ALTValue;
                                            existingResult.HBValue = bloodTestResultDto.HBValue;
                                            //血样是否开启可覆盖检验信息。
                                            if (isAllowOtherProject)
                                            {
                                                existingResult.PlasmaType = bloodTestResultDto.PlasmaType;
                                                existingResult.Titre = bloodTestResultDto.Titre;
                                            }

                                            samplingService.UpdateTestResult(existingResult, sampleData, false, isAllowOtherProject);
                                            // A successful overwrite adds the bare supply number
                                            // to the messages, and it also counts toward the
                                            // success total.
                                            info.Add(string.Format("{0}", sampleDTO.SupplyNum));
                                            i++;
                                        }
                                        else
                                        {
                                            // The message names the test type's description
                                            // together with the sample's supply number.
                                            info.Add(string.Format("检验类型为 {0} 的检验信息已被审核，无法再次修改，血样流水号 {1}", model.TestType.ToDescription(), sampleData.SupplyNum));
                                        }
                                    }
                                }
                                else if (type == "MBY")
                                {
                                    if (sampleData != null)
                                    {
                                        info.Add(string.Format("样本号 {0} 的检验信息已被审核，无法再次修改，血样流水号 {1}", sampleData.SampleNum, sampleData.SupplyNum));
                                    }
                                }
                            }
                            else
                            {
                                msg = string.Format("已有初检信息，请勿重复添加,血样流水号 {0}", sampleDTO.SupplyNum);
                                info.Add(msg);
                            }
                        }
                        catch (SpotCheckTestDuplicatedException)
                        {
                            msg = string.Format("已有抽检信息，请勿重复添加,血样流水号 {0}", sampleDTO.SupplyNum);
                            info.Add(msg);
                        }
                        catch (RevistTestDuplicatedException)
                        {
                            msg = string.Format("已有回访信息，请勿重复添加,血样流水号 {0}", sampleDTO.SupplyNum);
                            info.Add(msg);
                        }
                        catch (ReCheckTestDuplicatedException)
                        {
                            msg = string.Format("已有复检信息，请勿重复添加,血样流水号 {0}", sampleDTO.SupplyNum);
                            info.Add(msg);
                        }
                        #endregion
                    }
                }
            }
            Task.WaitAll(tasks.ToArray());
            // "Success" requires creates plus overwrites to equal the posted row count. For
            // example, 12 rows with 11 saved and one rejected as too old give "Error" followed by
            // that one message.
            if (i == models.BloodTestResults.Count)
            {
                info.Insert(0, "Success");
            }
            else { info.Insert(0, "Error"); }

            // Entries are joined with "$", so ["Error", "a", "b"] becomes "Error$a$b". Callers
            // split on "$" to recover the status and the messages.
            string blood = string.Join("$", info);
            Log.Info("检验结果发布回执信息：" + blood);
            return SuccessResponse(blood);

        }
    }




    /// <summary>
    /// One rejected sample in the CreateTests response: the supply number it was posted under and a
    /// message describing why it was not stored.
    /// </summary>
    public class SampleInfo
    {
        public string SupplyNum { get; set; }
        public string ErrMsg { get; set; }
    }
}
