/*
 * Serves the web pages for plasma donors' quick check results: a paged list, entry of a new result
 * for a received Check-type sample, editing, viewing, review of one or many results, and editing
 * of the consumables attached to a result. Each action creates a service through
 * ServiceManagerFactory for the current UserGuid, maps between DTOs and view models with
 * ModelTransfer, and hands data to views through ViewBag. Actions that redirect leave a message in
 * TempData["ErrorMsg"] and a CreateSuccess flag, and Index reads the message back on the next
 * request. Creating and reviewing a result also write an operation log entry built from the
 * donor's latest registration. The batch review splits the chosen results into chunks of two,
 * reviews them on parallel tasks and pushes progress to the browser over SignalR.
 */
using CALNELIA.DTO.Plasma.QuickCheckResultManage;
using CALNELIA.Service;
using CALNELIA.Utility.Exception;
using CALNELIA.Web.Areas.Regist.Models;
using CALNELIA.Web.Areas.Sampling.Models;
using CALNELIA.Web.Areas.QuickCheckResultMgmt.Models;
using CALNELIA.Web.Controllers;
using CALNELIA.Web.Models;
using Microsoft.AspNet.SignalR;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Web.Mvc;
using CALNELIA.DTO.Plasma.SysOptionLog;
using CALNELIA.Utility;
using CALNELIA.Utility.Enum;
using CALNELIA.Service.Plasma;
using CALNELIA.Web.Areas.BloodTest.Models;
using CALNELIA.DTO.Plasma.BloodSampleMgmt;

namespace CALNELIA.Web.Areas.QuickCheckResultMgmt.Controllers
{
    /// <summary>
    /// Controller with no fields of its own; each request gets its data from the bound model, the
    /// services, ViewBag and TempData.
    /// </summary>
    public class QuickCheckResultController : BaseController
    {
       public override string ViewPower { get { return "KJ001"; } }
        
        /// <summary>
        /// Shows one page of quick check results for the query held in the bound model.
        /// </summary>
        public ActionResult Index(QueryQuickCheckResultModel model)
        {
            int total;

            // The service applies the date range, Offset, Limit and the optional SupplySn filter,
            // and returns the full match count through total; the descending DateCollected sort
            // reorders only the page that came back.
            var quickCheckResultList = ServiceManagerFactory.CreateQuickCheckResultService(UserGuid).GetAllList(model.From, model.To, model.Offset, model.Limit, out total, model.SupplySn).OrderByDescending(e => e.DateCollected);
            IList<QuickCheckResultModel> list = new List<QuickCheckResultModel>();
            foreach (QuickCheckResultDto quickCheckResultDto in quickCheckResultList)
            {
                QuickCheckResultModel quickModel = ModelTransfer.QuickCheckResultTransfer(quickCheckResultDto);
                list.Add(quickModel);
            }
            // Total receives the count from the service, not list.Count, so it covers every match
            // and not just this page.
            model.Total = total;
            ViewBag.Results = list;
            ViewBag.QueryModel = model;
            // Picks up a message left by an action that redirected here, such as Edit,
            // ValidateResult or EditQuickConsumables.
            ViewBag.ErrorMsg = TempData["ErrorMsg"];
            // Keeps the current query in TempData so it is still available to the next request.
            TempData["QuickCheckQueryModel"] = model;
            return View();
        }
        /// <summary>
        /// Prepares the entry form for a supply number. The sample is looked up first, then today's
        /// quick check result. Each failed check clears isCanSave, sets a message and swaps
        /// ViewBag.Sample for an empty placeholder, so no donor data is shown.
        /// </summary>
        public ActionResult Create(string supplyNum)
        {
            QuickCheckResultModel quickCheckResultModel = new QuickCheckResultModel();
            bool isCanSave = true;
            // A missing or empty supply number renders the blank form with saving disabled.
            if (string.IsNullOrEmpty(supplyNum))
            {
                // Placeholder sample with an empty archive, used on every path where no donor
                // should be shown.
                ViewBag.Sample = new BloodSampleModel() { Archive = new ArchiveModel() } ;
                isCanSave = false;
            }
            else
            {
                // Trimmed before the lookup, so " 123 " and "123" find the same sample.
                supplyNum = supplyNum.Trim();
                try
                {
                    // Lookup failures come back as NoRegistrationException or
                    // SampleNotFoundException, which are handled in the catch blocks below.
                    BloodSampleDTO bloodSampleDto = ServiceManagerFactory.CreateSamplingService(UserGuid).GetRecievedSample(supplyNum);
                    quickCheckResultModel.Sample = ModelTransfer.BloodSampleTransfer(bloodSampleDto, true);
                    ViewBag.Sample = quickCheckResultModel.Sample;
                    // The blood type is prefilled from the donor archive only when sample, archive
                    // and blood type are all present; otherwise the model keeps its default.
                    if (quickCheckResultModel.Sample != null && quickCheckResultModel.Sample.Archive != null && quickCheckResultModel.Sample.Archive.BloodType != null)
                    {
                        quickCheckResultModel.BloodType = quickCheckResultModel.Sample.Archive.BloodType.Value;
                    }
                    // Either returns a result for the sample or throws
                    // NoQuickCheckResultException; when it throws, the sample-type check below is
                    // skipped and the catch block decides instead.
                    QuickCheckResultDto dto = ServiceManagerFactory.CreateQuickCheckResultService(UserGuid).GetTodayQuickCheckResult(quickCheckResultModel.Sample.Id);
                    // Only a result collected today blocks entry, and an older result lets the
                    // form through. Comparing .Date values ignores the time, so 08:00 and 17:30 on
                    // the same day both match.
                    if (dto.DateCollected.Date == DateTime.Now.Date)
                    {
                        ViewBag.ErrorMsg = "该浆员今日已录入过快检信息，请进行修改。";
                        isCanSave = false;
                        ViewBag.Sample = new BloodSampleModel() { Archive = new ArchiveModel() };
                    }
                    // Runs after the same-day test, so when both fail, this message replaces the
                    // earlier one.
                    if (bloodSampleDto.SampleType != SampleTypeEnum.Check)
                    {
                        ViewBag.ErrorMsg = "该浆员血样类型不是体检，无法录入。";
                        isCanSave = false;
                        ViewBag.Sample = new BloodSampleModel() { Archive = new ArchiveModel() };
                    }
                }
                catch (NoRegistrationException)
                {
                    ViewBag.ErrorMsg = "没有相关登记信息。";
                    isCanSave = false;
                    ViewBag.Sample = new BloodSampleModel() { Archive = new ArchiveModel() };
                }
                catch (SampleNotFoundException)
                {
                    ViewBag.ErrorMsg = "没找到对应血样或者血样未接收，请核对再试。";
                    isCanSave = false;
                    ViewBag.Sample = new BloodSampleModel() { Archive = new ArchiveModel() };
                }
                catch (NoQuickCheckResultException)
                {
                    //说明查询不到该样本快速检验信息,可以新增
                    if (quickCheckResultModel.Sample.BloodTestResult != null)
                    {
                        // No quick check result exists, but the sample already carries a blood
                        // test result, so entry is refused.
                        ViewBag.ErrorMsg = "该浆员已有检验信息，请勿录入快检信息。";
                        isCanSave = false;
                        ViewBag.Sample = new BloodSampleModel() { Archive = new ArchiveModel() };
                    }
                }
            }
            // Saving stays enabled only if no branch above cleared isCanSave.
            ViewBag.IsCanSave = isCanSave;
            // TP and ALT start as normal on every form, whichever branch was taken.
            quickCheckResultModel.TP = NormalOrNotEnum.正常;
            quickCheckResultModel.ALT = NormalOrNotEnum.正常;
            return View(quickCheckResultModel);
        }

        /// <summary>
        /// Stores a new quick check result from the posted form. The DTO is stamped with the user's
        /// department, a processing status and the consumables' audit fields, then saved. On
        /// success, an operation log entry is written from the stored result and the donor's latest
        /// registration.
        /// </summary>
        [HttpPost]
        public ActionResult Save(QuickCheckResultModel model)
        {
            // SampleId is the empty Guid when the form carried no sample id; nothing is saved and
            // the user is sent back to Create.
            if (model.SampleId == System.Guid.Empty)
            {
                TempData["ErrorMsg"] = "未获取到信息，请重新提交。";
                TempData["CreateSuccess"] = false;
                return RedirectToAction("Create");
            }
            else
            {
                QuickCheckResultDto quickCheckResultDto = ModelTransfer.QuickCheckResultTransfer(model);
                // Branch code and name come from the signed-in user's department, not from the
                // form.
                quickCheckResultDto.RegisterBranchCode = User.User.DeptCode;
                quickCheckResultDto.RegisterBranch = User.User.DeptName;
                // Expiry is stored as 14 days after the posted ExpiredDate: a form value of day D
                // is saved as D plus 14 days.
                quickCheckResultDto.ExpiredDate = model.ExpiredDate.AddDays(14);
                quickCheckResultDto.Updated = DateTime.Now;
                // New results are saved in the Processing state.
                quickCheckResultDto.Status = CALNELIA.Utility.Enum.AvailableOrNotEnum.Processing;
                // Consumables are mapped from the nested form model, and the creator name plus
                // creation and update times are set here rather than taken from the form.
                quickCheckResultDto.Consumables = ModelTransfer.BloodTestConsumablesTransfer(model.BloodTestConsumables);
                quickCheckResultDto.Consumables.Creator = User.User.Name;
                quickCheckResultDto.Consumables.Created = DateTime.Now;
                quickCheckResultDto.Consumables.Updated = DateTime.Now;
                try
                {
                    bool ret = ServiceManagerFactory.CreateQuickCheckResultService(UserGuid).CreateQuickCheckResult(quickCheckResultDto);
                    TempData["ErrorMsg"] = ret ? "新建快速检验信息成功。" : "新建快速检验信息失败。";

                    //创建快速检验日志
                    if (ret)
                    {
                        // 新建快速检验日志记录
                        QuickCheckResultDto dto = ServiceManagerFactory.CreateQuickCheckResultService(UserGuid).GetTodayQuickCheckResult(model.SampleId);
                        // The registration is reached through the sample's archive id. The result
                        // was re-read just above so the log shows the stored blood type, doctor,
                        // result and date.
                        var bloodSampleDto = ServiceManagerFactory.CreateSamplingService(UserGuid).GetSample(model.SampleId);
                        var registInfo = ServiceManagerFactory.CreateRegistrationService(UserGuid).GetLastRegistration(bloodSampleDto.Archiveid, true);
                        ISysOptionLogService optionLogService = ServiceManagerFactory.CreateSysOptionLogService(UserGuid);
                        SysOptionLogDto optionLog = optionLogService.GetLogOptionDto(SysOptionLogTypeEnum.新建快速检验信息, false);
                        // A null PlasmaCard prints as 无, the result enum goes through
                        // ToDescription, and the date is written as yyyy-MM-dd.
                        optionLog.LogContent = String.Format("账号{0}在{1}新建了快速检验信息，信息【身份证：{2}，姓名：{3}，供浆证号：{4}，供浆流水号：{5}，血型：{6}，检验医生：{7}，检验结论：{8}，检验日期：{9}】",
                                                       User.UserName,
                                                       DateTime.Now.ToString(),
                                                       registInfo.Archive.PersonalInfo.IDNum,
                                                       registInfo.Archive.PersonalInfo.Name,
                                                       registInfo.Archive.PlasmaCard == null ? "无" : registInfo.Archive.PlasmaCard,
                                                       registInfo.SupplyNum,
                                                       dto.BloodType,
                                                       dto.Doctor,
                                                       dto.Result.ToDescription(),
                                                       dto.DateCollected.ToDateString("yyyy-MM-dd")
                                                       );
                        optionLogService.CreateSysOptionLog(optionLog);
                    }
                    // Reached after any completed create call; when ret is false it still
                    // redirects, with the failure message in TempData.
                    return SaveAutoRedirect("Create");
                }
                catch (Exception e)
                {
                    // Any exception from the create or logging steps lands here; it is logged, and
                    // the posted model is shown again with an empty sample placeholder.
                    ViewBag.ErrorMsg = "新增失败，请重新尝试提交，如果多次失败，请联系管理员。";
                    Log.Error(e);
                }
            }
            ViewBag.Sample = new BloodSampleModel() { Archive = new ArchiveModel() };
            return View(model);
        }

        /// <summary>
        /// Loads one result by id for editing. isCanSave is cleared only when the service throws
        /// NoQuickCheckResultException; a result without a sample leaves it true but shows the
        /// not-found message.
        /// </summary>
        public ActionResult Edit(System.Guid id)
        {
            string errResult = string.Empty;
            QuickCheckResultModel model = new QuickCheckResultModel();
            ViewBag.isCanSave = true;
            try
            {
                QuickCheckResultDto dto = ServiceManagerFactory.CreateQuickCheckResultService(UserGuid).GetCheckResultById(id);
                model = ModelTransfer.QuickCheckResultTransfer(dto);
                if (model.Sample != null)
                {
                    ViewBag.isCanSave = true;
                    ViewBag.Sample = model.Sample;
                }
                else
                {
                    errResult = "暂未找到该浆员快速检验信息。";
                }
            }
            catch (NoQuickCheckResultException)
            {
                errResult = "暂未找到该浆员快速检验信息。";
                ViewBag.isCanSave = false;
            }
            ViewBag.ErrorMsg = errResult;
            return View(model);
        }
       
        /// <summary>
        /// Saves changes to an existing result, again taking the branch from the signed-in user and
        /// stamping only the consumables' update time. Each handled outcome redirects to Index,
        /// which shows the TempData message; other exception types are not caught here.
        /// </summary>
        [HttpPost]
        public ActionResult Edit(QuickCheckResultModel model)
        {
            try
            {
                QuickCheckResultDto quickCheckResultDto = ModelTransfer.QuickCheckResultTransfer(model);
                quickCheckResultDto.RegisterBranchCode = User.User.DeptCode;
                quickCheckResultDto.RegisterBranch = User.User.DeptName;
                quickCheckResultDto.Consumables = ModelTransfer.BloodTestConsumablesTransfer(model.BloodTestConsumables);
                quickCheckResultDto.Consumables.Updated = DateTime.Now;

                bool ret = ServiceManagerFactory.CreateQuickCheckResultService(UserGuid).UpdateCheckResult(quickCheckResultDto);
                TempData["ErrorMsg"] = ret ? "保存成功" : "保存失败";
                TempData["CreateSuccess"] = ret;
            }
            catch (NoQuickCheckResultException)
            {
                TempData["ErrorMsg"] = "暂未找到该浆员的快速检验信息。";
                TempData["CreateSuccess"] = false;
            }
            catch (SampleNotFoundException)
            {
                TempData["ErrorMsg"] = "没找到对应血样或者血样未接收，请核对再试。";
                TempData["CreateSuccess"] = false;
            }
            return RedirectToAction("Index");
        }

        /// <summary>
        /// Same lookup and messages as the Edit page, rendered by the Info view for viewing.
        /// </summary>
        public ActionResult Info(System.Guid id)
        {
            string errResult = string.Empty;
            QuickCheckResultModel model = new QuickCheckResultModel();
            try
            {
                QuickCheckResultDto dto = ServiceManagerFactory.CreateQuickCheckResultService(UserGuid).GetCheckResultById(id);
                model = ModelTransfer.QuickCheckResultTransfer(dto);
                if (model.Sample != null)
                {
                    ViewBag.isCanSave = true;
                    ViewBag.Sample = model.Sample;
                }
                else
                {
                    errResult = "暂未找到该浆员快速检验信息。";
                }
            }
            catch (NoQuickCheckResultException)
            {
                errResult = "暂未找到该浆员快速检验信息。";
                ViewBag.isCanSave = false;
            }
            ViewBag.ErrorMsg = errResult;
            return View(model);
        }

        /// <summary>
        /// 审查
        /// </summary>
        /// <param name="id">快速检验ID</param>
        /// <returns></returns>
        public ActionResult ValidateResult(System.Guid id)
        {
            // The review outcome is stored in TempData. The two not-found exceptions return at
            // once with no log entry, while any other exception is logged and still falls through
            // to the operation log below.
            try
            {
                bool ret = ServiceManagerFactory.CreateQuickCheckResultService(UserGuid).ValidateCheckResult(id);
                TempData["ErrorMsg"] = ret ? "审查成功" : "审查失败";
                TempData["CreateSuccess"] = ret;
            }
            catch (NoQuickCheckResultException)
            {
                TempData["ErrorMsg"] = "暂未找到该浆员的快速检验信息。";
                TempData["CreateSuccess"] = false;
                return RedirectToAction("Index");
            }
            catch (NoRegistrationException)
            {
                TempData["ErrorMsg"] = "暂未找到该浆员的登记信息。";
                TempData["CreateSuccess"] = false;
                return RedirectToAction("Index");
            }
            catch (Exception e)
            {
                TempData["ErrorMsg"] = "审查失败，请重新尝试提交，如果多次失败，请联系管理员。"; ;
                TempData["CreateSuccess"] = false;
                Log.Error(e);
            }

            // 新建快速检验日志记录
            QuickCheckResultDto dto = ServiceManagerFactory.CreateQuickCheckResultService(Guid.Empty).GetCheckResultById(id);
            var registInfo = ServiceManagerFactory.CreateRegistrationService(UserGuid).GetLastRegistration(dto.Sample.Archiveid, true);
            ISysOptionLogService optionLogService = ServiceManagerFactory.CreateSysOptionLogService(UserGuid);
            SysOptionLogDto optionLog = optionLogService.GetLogOptionDto(SysOptionLogTypeEnum.审核快速检验信息, false);
            // The review result in the log is the message just placed in TempData: the success
            // text, the failure text or the general error text.
            optionLog.LogContent = String.Format("账号{0}在{1}审查了快速检验信息，审查信息【身份证：{2}，姓名：{3}，供浆证号：{4}，供浆流水号：{5}，审查结果：{6}】",
                                                       User.UserName,
                                                       DateTime.Now.ToString(),
                                                       registInfo.Archive.PersonalInfo.IDNum,
                                                       registInfo.Archive.PersonalInfo.Name,
                                                       registInfo.Archive.PlasmaCard == null ? "无" : registInfo.Archive.PlasmaCard,
                                                       registInfo.SupplyNum,
                                                       TempData["ErrorMsg"].ToString()
                                                       );
            optionLogService.CreateSysOptionLog(optionLog);

            return RedirectToAction("Index");
        }
        #region 批量快检结果审查
        /// <summary>
        /// 审查
        /// </summary>
        /// <param name="model">查询条件</param>
        /// <returns></returns>
        public ActionResult BatchValidateResult(QueryBathValidateQuickCheckResultModel model)
        {
            // Lists results for batch review with the same date range and paging as Index, plus an
            // optional result filter.
            int total;
            TestResultEnum? result = default(TestResultEnum);
            // The numeric Result filter is cast to TestResultEnum only when the query supplies
            // one.
            if (model.Result.HasValue)
                result = (TestResultEnum)model.Result.Value;
            // The service applies the range, paging and result filter and returns the full count
            // in total; the sort reorders only the returned page.
            var quickCheckResultList = ServiceManagerFactory.CreateQuickCheckResultService(UserGuid).GetBatchResultList(model.From, model.To, model.Offset, model.Limit, result, out total).OrderByDescending(e => e.DateCollected);
            model.Total = total;
            IList<QuickCheckResultModel> list = new List<QuickCheckResultModel>();
            foreach (QuickCheckResultDto quickCheckResultDto in quickCheckResultList)
            {
                QuickCheckResultModel quickModel = ModelTransfer.QuickCheckResultTransfer(quickCheckResultDto);
                list.Add(quickModel);
            }
            model.Total = total;
            ViewBag.ResultList = list;
            ViewBag.QueryModel = model;
            return View();
        }

        #endregion
        #region 快检耗材
        /// <summary>
        /// 快检耗材修改界面
        /// </summary>
        /// <param name="id">获取到快速检验ID</param>
        /// <returns></returns>
        [HttpGet]
        public ActionResult EditQuickConsumables(System.Guid id)
        {
            // Loads the consumables recorded for a quick check result id. If the service throws
            // SampleTestResultNotFoundException, the user goes to Index with a message instead of
            // seeing the form.
            try
            {
                BloodTestConsumablesDTO dto = ServiceManagerFactory.CreateQuickCheckResultService(UserGuid).GetBloodTestConsumables(id);
                BloodTestConsumablesModel model = ModelTransfer.BloodTestConsumablesTransfer(dto);
                return View(model);
            }
            catch (SampleTestResultNotFoundException)
            {
                TempData["ErrorMsg"] = "没有找到对应的检验耗材信息，请核对后再试";
                TempData["CreateSuccess"] = false;
            }
            return RedirectToAction("Index");
        }
        /// <summary>
        /// 快检耗材修改保存
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public ActionResult EditQuickConsumables(BloodTestConsumablesModel model)
        {
            // Saves the edited consumables and returns to Index with a success or failure message;
            // exceptions from the service are not caught.
            BloodTestConsumablesDTO dto = ModelTransfer.BloodTestConsumablesTransfer(model);
            bool ret = ServiceManagerFactory.CreateQuickCheckResultService(UserGuid).UpdateBloodTestConsumables(dto);
            TempData["ErrorMsg"] = ret ? "保存成功" : "保存失败";
            TempData["CreateSuccess"] = ret;
            return RedirectToAction("Index");
        }
        #endregion
        /// <summary>
        /// Reviews every result in model.List and reports progress to one SignalR connection.
        /// Results are cut into chunks of take items, each reviewed on its own task. A separate
        /// thread polls the tasks once a second, sends setProgress(total, percent) to the client
        /// named by ConnectId, and then sends a final 100. The request waits for all tasks and
        /// returns no content.
        /// </summary>
        [HttpPost]
        public void SaveBatchValidateResult(BatchQuickCheckResultModel model)
        {
            try
            {
                var hubContext = GlobalHost.ConnectionManager.GetHubContext<MessageHub>();
                List<System.Threading.Tasks.Task> tasks = new List<System.Threading.Tasks.Task>();
                int sum = 0;
                // Chunk size: two results per task.
                int take = 2;
                int pageCount = 0;
                var count = model.List.Count;
                // Ceiling division: 5 items give 5/2 = 2 full chunks plus 1 for the remainder, so
                // 3 tasks covering items 0-1, 2-3 and 4. 4 items give exactly 2 tasks, and an
                // empty list gives none.
                pageCount = (count % take == 0) ? (count / take) : ((count / take) + 1);
                for (var j = 0; j < pageCount; j++)
                {
                    int index = j;
                    // The chunk is made into a list with ToList before its task starts, so each
                    // task works on its own fixed slice.
                    IList<QuickCheckResultModel> list = model.List.Skip(take * index).Take(take).ToList();
                    System.Threading.Tasks.Task task = System.Threading.Tasks.Task.Run(() =>
                    {                  
                        foreach (var entity in list)
                        {
                            // For each item, the result and the donor's latest registration are
                            // read before the review so the log entry can name the donor.
                            QuickCheckResultDto dto = ServiceManagerFactory.CreateQuickCheckResultService(Guid.Empty).GetCheckResultById(entity.Id);
                            var registInfo = ServiceManagerFactory.CreateRegistrationService(UserGuid).GetLastRegistration(dto.Sample.Archiveid, true);
                            ISysOptionLogService optionLogService = ServiceManagerFactory.CreateSysOptionLogService(UserGuid);
                            SysOptionLogDto optionLog = optionLogService.GetLogOptionDto(SysOptionLogTypeEnum.审核快速检验信息, false);
                            // The review goes through the private helper; only successes add to
                            // sum, which drives the progress percentage.
                            if (BatchValidateResult(entity.Id))
                            {
                                sum = sum + 1;
                                var resultText = "审查成功";
                                optionLog.LogContent = String.Format("账号{0}在{1}审查了快速检验信息，审查信息【身份证：{2}，姓名：{3}，供浆证号：{4}，供浆流水号：{5}，审查结果：{6}】",
                                                                       User.UserName,
                                                                       DateTime.Now.ToString(),
                                                                       registInfo.Archive.PersonalInfo.IDNum,
                                                                       registInfo.Archive.PersonalInfo.Name,
                                                                       registInfo.Archive.PlasmaCard == null ? "无" : registInfo.Archive.PlasmaCard,
                                                                       registInfo.SupplyNum,
                                                                       resultText
                                                                       );
                            }
                            else
                            {
                                var resultText = "审查失败";
                                optionLog.LogContent = String.Format("账号{0}在{1}审查了快速检验信息，审查信息【身份证：{2}，姓名：{3}，供浆证号：{4}，供浆流水号：{5}，审查结果：{6}】",
                                                                       User.UserName,
                                                                       DateTime.Now.ToString(),
                                                                       registInfo.Archive.PersonalInfo.IDNum,
                                                                       registInfo.Archive.PersonalInfo.Name,
                                                                       registInfo.Archive.PlasmaCard == null ? "无" : registInfo.Archive.PlasmaCard,
                                                                       registInfo.SupplyNum,
                                                                       resultText
                                                                       );
                            }
                            // One log entry is written for each item, success or failure. An
                            // exception on an item ends the remaining items of that chunk, other
                            // tasks keep running, and WaitAll rethrows it as an
                            // AggregateException.
                            optionLogService.CreateSysOptionLog(optionLog);
                        }                        
                    });
                    tasks.Add(task);
                }
                // Percent is sum*100/count in integer math, so 3 of 7 done gives 300/7 = 42. With
                // an empty list, All over no tasks is true, the loop never runs (so there is no
                // division by zero) and only the final 100 is sent.
                Thread thread = new Thread(() =>
                {
                    while (!tasks.All(e => e.IsCompleted))
                    {
                        hubContext.Clients.Client(model.ConnectId.ToString()).setProgress(model.List.Count, sum * 100 / model.List.Count);
                        System.Threading.Thread.Sleep(1000);
                    }
                    // Sent once every task has completed, whatever sum reached, so the client's
                    // last update reads 100.
                    hubContext.Clients.Client(model.ConnectId.ToString()).setProgress(model.List.Count, 100);
                });
                thread.Start();
                // Blocks the request until every chunk has finished; the progress thread runs on
                // its own and may send its last update after this returns.
                System.Threading.Tasks.Task.WaitAll(tasks.ToArray());
            }
            catch (Exception ex)
            {
                // Errors from setup or from any task (rethrown by WaitAll) are only logged, and
                // the client gets no error response from this void action.
                Log.Error("批量审查快检信息错误：" + ex);
            }
        }

        #region  私有方法
        /// <summary>
        /// Private overload sharing the listing action's name but taking a Guid; it returns the
        /// service's review outcome for one result.
        /// </summary>
        private bool BatchValidateResult(Guid id)
        {
            return ServiceManagerFactory.CreateQuickCheckResultService(UserGuid).ValidateCheckResult(id);
        }
        #endregion
    }
}
