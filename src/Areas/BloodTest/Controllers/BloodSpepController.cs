/*
 * Lists, creates, edits, shows and batch-enters Spep test results for blood samples, reaching data
 * only through services from ServiceManagerFactory and turning DTOs into view models with
 * ModelTransfer. The IsOldLis setting picks how a sample is looked up in Create and whether
 * actions return to Index or Index2. The LoanDebtSystem setting turns on automatic grading in Save
 * and the posted Edit, comparing SpepNum with a threshold and with the archive's previous SpepNum.
 * Post actions end in a redirect, and TempData carries their status messages and the last used
 * check doctor and branch to the GET page that follows.
 */
using CALNELIA.DTO;
using CALNELIA.DTO.Plasma.BloodSampleMgmt;
using CALNELIA.Service;
using CALNELIA.Utility;
using CALNELIA.Utility.Enum;
using CALNELIA.Utility.Exception;
using CALNELIA.Web.Areas.BloodTest.Models;
using CALNELIA.Web.Areas.Regist.Models;
using CALNELIA.Web.Areas.Sampling.Models;
using CALNELIA.Web.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;


namespace CALNELIA.Web.Areas.BloodTest.Controllers
{
    /// <summary>
    /// Controller for Spep results; its view permission key comes from ViewPower.
    /// </summary>
    public class BloodSpepController : BloodTestBaseController
    {
        /// <summary>
        /// Overrides the base controller's permission name so these actions require the Spep view
        /// permission.
        /// </summary>
        public override string ViewPower
        {
            get
            {
                return "BloodSpepView";
            }
        }


        /// <summary>
        /// Passes the query model on as route values, so both entry points end in the same Index2
        /// listing.
        /// </summary>
        public ActionResult Index(QueryBloodSpepTestModel model)
        {
            return RedirectToAction("Index2", model);
        }

        public ActionResult Index2(QueryBloodSpepTestModel model)
        {
            int total;
            // Fetches one page of samples, each with its Spep result if there is one; the total
            // row count comes back through the out parameter for paging.
            var spepSamples = ServiceManagerFactory.CreateBloodSpepService(UserGuid).GetSpepsOldPlay(model.Crteria, model.SampleNum, model.From, model.To, model.Offset, model.Limit, out total, model.SupplySn, model.Station);
            IList<BloodSpepModel> spepModels = new List<BloodSpepModel>();
            BloodSpepModel transferModel;
            foreach (var spep in spepSamples)
            {
                // A sample without a result still gets a row, built from the sample and archive
                // with HasResult false; a sample with a result is built from the result itself.
                if (spep.SpepResult == null)
                    spepModels.Add(new BloodSpepModel() { Archive = ModelTransfer.ArchiveTransfer(spep.Sample.Archive), HasResult = false, Sample = ModelTransfer.BloodSampleTransfer(spep.Sample, true), SupplySn = spep.Sample.Registration.SupplyNum });
                else
                {
                    transferModel = ModelTransfer.BloodSpepTransfer(spep.SpepResult);
                    transferModel.SupplySn = spep.Sample.Registration.SupplyNum;
                    spepModels.Add(transferModel);
                }
            }
            ViewBag.ShowShortDateFormat = ServiceManagerFactory.CreateSettingService(UserGuid).GetBoolValue(SettingKeyEnum.LisShowShortDateFormat);
            model.Total = total;

            // Sorting by collection date, newest first, applies only within the page already
            // fetched, not across all pages.
            ViewBag.Results = spepModels.OrderByDescending(e => e.Sample.CollectDate).ToList();
            ViewBag.QueryModel = model;
            ViewBag.ErrorMsg = TempData["ErrorMsg"];
            // The query is kept in TempData so the next request can read the current filters.
            TempData["QueryBloodSpepTestModel"] = model;
            return View();
        }

        /// <summary>
        /// Shows the entry form for one sample, looked up by the number the user typed; it
        /// redirects to Info instead when that sample already has a result.
        /// </summary>
        public ActionResult Create(string spepSampleNum)
        {
            // Doctor and branch saved by the last Save are read here to prefill the next entry.
            ViewBag.SpepDoctor = TempData["SpepDoctor"];
            ViewBag.SpepOrg = TempData["SpepOrg"];
            ViewBag.HasSpepResult = TempData["HasSpepResult"];
            bool isOldLis = ServiceManagerFactory.CreateSettingService(UserGuid).GetBoolValue(SettingKeyEnum.IsOldLis);
            ViewBag.HiddenCreated = ServiceManagerFactory.CreateSettingService(UserGuid).GetBoolValue(SettingKeyEnum.HiddenCreated);
            BloodSpepModel model = new BloodSpepModel();
            // Path used when IsOldLis is off: the sample is found by supply number and protein
            // sample type, and the registration is checked too.
            if (!isOldLis)
            {
                ViewBag.AllowSave = true;
                ViewBag.sampleIsHas = true;
                ViewBag.ReigstrationSupplyNum = null;
                model.LastSpepNum = 0;
                var bloodSpepService = ServiceManagerFactory.CreateBloodSpepService(UserGuid);
                try
                {
                    // With no number given, an empty form is shown along with any message Save
                    // left in TempData.
                    if (!string.IsNullOrWhiteSpace(spepSampleNum))
                    {
                        BloodSpepDTO spepDTO = new BloodSpepDTO();
                        var sampleDTO = ServiceManagerFactory.CreateSamplingService(UserGuid).GetBloodSampleBySupplyNum(spepSampleNum, SampleTypeEnum.ProteinSample);
                        if (sampleDTO != null)
                        {
                            // A missing result is expected here; spepDTO then stays the newly
                            // built DTO and the checks below compare its Id with Guid.Empty.
                            try
                            {
                                spepDTO = bloodSpepService.GetSpepBySampleId(sampleDTO.Id);
                            }
                            catch (SampleNotFoundException)
                            {

                            }
                            try
                            {
                                // When the registration is found, its supply number goes to the
                                // view; a NoRegistrationException skips to the catch below
                                // instead.
                                var registrationDTO = ServiceManagerFactory.CreateRegistrationService(UserGuid).GetRegistration(spepSampleNum);
                                ViewBag.ReigstrationSupplyNum = registrationDTO.SupplyNum;
                                // An existing result sends the user to Info with a message saying
                                // the sample already has a result.
                                if (spepDTO.Id != Guid.Empty)
                                {
                                    TempData["EditToInfo"] = "该蛋白电泳血样已有检验结果";
                                    TempData["EditToInfoSupplyNum"] = registrationDTO.SupplyNum;
                                    return RedirectToAction("Info", new { Id = sampleDTO.Id });
                                }
                                model.Sample = ModelTransfer.BloodSampleTransfer(sampleDTO, true);
                            }
                            catch (NoRegistrationException)
                            {
                                // When the number has no registration, the registration is reached
                                // through the sample's own RegistrationId, if the DTO carries one.
                                if (sampleDTO is BloodSampleRegistDTO)
                                {
                                    try
                                    {
                                        var registrationDTO = ServiceManagerFactory.CreateRegistrationService(UserGuid).GetRegistrationId(((BloodSampleRegistDTO)sampleDTO).RegistrationId);
                                        ViewBag.ReigstrationSupplyNum = registrationDTO.SupplyNum;
                                        // Looks the sample up again by the same number and type
                                        // and checks whether it has a result; if so, the user is
                                        // sent to Info with a message about the latest sample.
                                        var lastSampleDTO = ServiceManagerFactory.CreateSamplingService(UserGuid).GetBloodSampleBySupplyNum(spepSampleNum, SampleTypeEnum.ProteinSample);
                                        if (lastSampleDTO != null)
                                        {
                                            try
                                            {
                                                var latestSpepDTO = bloodSpepService.GetSpepBySampleId(lastSampleDTO.Id);
                                                if (latestSpepDTO.Id != Guid.Empty)
                                                {
                                                    TempData["EditToInfo"] = "最新蛋白电泳血样已有检验结果";
                                                    TempData["EditToInfoSupplyNum"] = registrationDTO.SupplyNum;
                                                    return RedirectToAction("Info", new { Id = sampleDTO.Id });
                                                }
                                            }
                                            catch (SampleNotFoundException)
                                            {

                                            }
                                        }
                                    }
                                    catch (NoRegistrationException)
                                    {

                                    }
                                }
                                DateTime today = DateTime.Today;
                                // The setting is read as two comma-separated day counts, with
                                // "365,345" used when it is not present.
                                string expDays = ServiceManagerFactory.CreateSettingService(UserGuid).GetStringValue(SettingKeyEnum.SomeDayCanNotSave.ToString(), new SettingDTO { Key = SettingKeyEnum.SomeDayCanNotSave.ToString(), Value = "365,345", Type = SettingTypeEnum.String, Title = SettingKeyEnum.SomeDayCanNotSave.ToDescription(), Description = SettingKeyEnum.SomeDayCanNotSave.ToDescription() });
                                // If either part is not an integer, int.Parse throws, and none of
                                // the surrounding catches handle that exception type.
                                int days = int.Parse(expDays.Split(',').FirstOrDefault());
                                int maxdays = int.Parse(expDays.Split(',').LastOrDefault());
                                // Blocks saving when a Qualified result exists whose Created date
                                // plus days is more than (days - maxdays) days ahead of today.
                                // Example with "365,345": the limit is 365 - 345 = 20; a result
                                // created 300 days ago ends 65 days ahead, 65 > 20, so saving is
                                // blocked; one created 350 days ago ends 15 days ahead and does
                                // not block.
                                if (spepDTO.Id != Guid.Empty && ((spepDTO.Created.AddDays(days).Date - today).TotalDays > (days - maxdays)) && spepDTO.SpepResult == TestResultEnum.Qualified)
                                {
                                    ViewBag.ErrorMsg = string.Format("已有合格的蛋白电泳检验结果,采样时间为：{0}", sampleDTO.CollectDate.ToDateString("yyyy-MM-dd"));
                                    ViewBag.sampleIsHas = false;
                                    ViewBag.AllowSave = false;
                                }
                                model.Sample = ModelTransfer.BloodSampleTransfer(sampleDTO, true);
                            }
                        }
                        else
                        {
                            // No sample matched the number; empty sample and archive models keep
                            // the view from reading through null.
                            model.Sample = new BloodSampleModel();
                            model.Sample.Archive = new ArchiveModel();
                            ViewBag.ErrorMsg = "没找到对应血样，请核对再试。";
                        }
                    }
                    else
                    {
                        ViewBag.ErrorMsg = TempData["ErrorMsg"];
                        model.Sample = new BloodSampleModel();
                        model.Sample.Archive = new ArchiveModel();
                        ViewBag.Sample = model;
                        return View(model);
                    }
                }
                catch (SampleNotFoundException)
                {
                    ViewBag.ErrorMsg = "没找到对应血样，请核对再试。";
                    model.Sample = new BloodSampleModel();
                    model.Sample.Archive = new ArchiveModel();
                    ViewBag.Sample = model;
                    ViewBag.AllowSave = false;
                    return View(model);
                }
                catch (NoRegistrationException)
                {
                    ViewBag.ErrorMsg = "流水号错误，清核对再试。";
                    model.Sample = new BloodSampleModel();
                    model.Sample.Archive = new ArchiveModel();
                    ViewBag.Sample = model;
                    ViewBag.AllowSave = false;
                    return View(model);
                }
                ViewBag.Sample = model;
                // When LoanDebtSystem is on, the archive's most recent SpepNum is prefilled so
                // Save can compare with it; any failure leaves 0, which Save treats as no previous
                // value.
                bool loanDebtSystem = ServiceManagerFactory.CreateSettingService(UserGuid).GetBoolValue(SettingKeyEnum.LoanDebtSystem);
                if (loanDebtSystem)
                {
                    try
                    {
                        model.LastSpepNum = bloodSpepService.GetLastBloodSpepByArchiveId(model.Sample.Archive.Id, null, false).SpepNum;
                    }
                    catch (Exception) { }
                }
                return View(model);
            }
            else
            {
                // Path used when IsOldLis is on: the sample comes from GetSpepSample, and no
                // registration or date-limit checks are made.
                ViewBag.sampleIsHas = true;
                model.LastSpepNum = 0;
                ViewBag.AllowSave = true;
                var bloodSpepService = ServiceManagerFactory.CreateBloodSpepService(UserGuid);
                if (!string.IsNullOrWhiteSpace(spepSampleNum))
                {
                    try
                    {
                        var sample = ServiceManagerFactory.CreateSamplingService(UserGuid).GetSpepSample(spepSampleNum);
                        try
                        {
                            // A result returned without an exception means one already exists, so
                            // the user goes to Info; SampleNotFoundException here means none
                            // exists and the form is filled from the sample.
                            var SpepDTO = ServiceManagerFactory.CreateBloodSpepService(UserGuid).GetSpepBySampleId(sample.Id);
                            TempData["EditToInfo"] = "该蛋白电泳血样已有检验结果";
                            return RedirectToAction("Info", new { Id = sample.Id });
                        }
                        catch (SampleNotFoundException)
                        {
                            model.Sample = ModelTransfer.BloodSpepSampleTransfer(sample);
                        }
                    }
                    catch (SampleNotFoundException)
                    {
                        model.Sample = new BloodSampleModel();
                        model.Sample.Archive = new ArchiveModel();
                        ViewBag.ErrorMsg = "没找到对应血样，请核对再试。";
                        ViewBag.AllowSave = false;
                    }
                }
                else
                {
                    ViewBag.ErrorMsg = TempData["ErrorMsg"];
                    model.Sample = new BloodSampleModel();
                    model.Sample.Archive = new ArchiveModel();
                    ViewBag.Sample = model;
                    return View(model);
                }
                ViewBag.Sample = model;
                bool loanDebtSystem = ServiceManagerFactory.CreateSettingService(UserGuid).GetBoolValue(SettingKeyEnum.LoanDebtSystem);
                if (loanDebtSystem)
                {
                    try
                    {
                        model.LastSpepNum = bloodSpepService.GetLastBloodSpepByArchiveId(model.Sample.Archive.Id, null, false).SpepNum;
                    }
                    catch (Exception) { }
                }
                return View(model);
            }
        }

        /// <summary>
        /// Saves a new result and then returns to Create, which shows the outcome stored in
        /// TempData["ErrorMsg"].
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Save(BloodSpepModel model)
        {
            bool loanDebtSystem = ServiceManagerFactory.CreateSettingService(UserGuid).GetBoolValue(SettingKeyEnum.LoanDebtSystem);
            // The sample is reloaded by the posted SampleId, not taken from the form fields.
            var sampleDTO = ServiceManagerFactory.CreateSamplingService(UserGuid).GetSample(model.SampleId);
            model.Sample = ModelTransfer.BloodSampleTransfer(sampleDTO, true);
            try
            {
                // Duplicate guard: the lookup throws SampleNotFoundException when no result
                // exists, so a normal return means a result is already stored and the save is
                // refused.
                var previousSpepDTO = ServiceManagerFactory.CreateBloodSpepService(Guid.Empty).GetSpepBySampleId(model.Sample.Id);
                TempData["ErrorMsg"] = "保存失败，该蛋白电泳血样已有检验结果";
                return RedirectToAction("Create");
            }
            catch (SampleNotFoundException) { }
            // Grading when LoanDebtSystem is on: a SpepNum below 50 is UnQualified; at 50 or above
            // it is Qualified unless a previous value exists and differs by more than 20. Example:
            // 62 against a previous 85 differs by 23, so UnQualified; 70 against 85 differs by 15,
            // so Qualified. When the setting is off, the posted SpepResult is kept.
            if (loanDebtSystem && model.SpepNum >= 50)
            {
                if (model.LastSpepNum != 0)
                    model.SpepResult = Math.Abs(model.SpepNum - model.LastSpepNum) > 20 ? SpepResultEnum.UnQualified : SpepResultEnum.Qualified;
                else
                    model.SpepResult = model.SpepNum >= 50 ? SpepResultEnum.Qualified : SpepResultEnum.UnQualified;

            }
            if (loanDebtSystem && model.SpepNum < 50)
            {
                model.SpepResult = SpepResultEnum.UnQualified;
            }
            // The doctor and branch are kept so the next Create form opens with them filled in.
            TempData["SpepDoctor"] = model.CheckDoc;
            TempData["SpepOrg"] = model.CheckBranch;
            var spepDTO = ModelTransfer.BloodSpepTransfer(model);
            var createSpepSuccess = ServiceManagerFactory.CreateBloodSpepService(UserGuid).CreateSpep(spepDTO);
            TempData["ErrorMsg"] = createSpepSuccess ? "保存成功" : "保存失败";
            return RedirectToAction("Create");
        }

        /// <summary>
        /// Loads the result stored for the sample Id for editing and, with LoanDebtSystem on, the
        /// archive's previous SpepNum for the posted Edit to compare against.
        /// </summary>
        [HttpGet]
        public ActionResult Edit(Guid Id)
        {
            bool isOldLis = ServiceManagerFactory.CreateSettingService(UserGuid).GetBoolValue(SettingKeyEnum.IsOldLis);
            ViewBag.HiddenCreated = ServiceManagerFactory.CreateSettingService(UserGuid).GetBoolValue(SettingKeyEnum.HiddenCreated);
            if (!isOldLis)
            {
                try
                {
                    BloodSpepDTO spepDTO = ServiceManagerFactory.CreateBloodSpepService(UserGuid).GetSpepBySampleId(Id);
                    BloodSpepModel model = ModelTransfer.BloodSpepTransfer(spepDTO);
                    bool loanDebtSystem = ServiceManagerFactory.CreateSettingService(UserGuid).GetBoolValue(SettingKeyEnum.LoanDebtSystem);
                    if (loanDebtSystem)
                    {
                        try
                        {
                            // Unlike Create, this lookup passes the record's own Created time and
                            // true, so the previous value is chosen relative to this record.
                            var spepLastDTO = ServiceManagerFactory.CreateBloodSpepService(UserGuid).GetLastBloodSpepByArchiveId(model.Sample.Archive.Id, model.Created, true);
                            model.LastSpepNum = spepLastDTO.SpepNum;
                        }
                        catch (Exception)
                        {
                            // With no previous value, LastSpepNum stays 0 and the posted Edit
                            // grades by the 50 threshold alone.
                            model.LastSpepNum = 0;
                        }
                    }
                    return View(model);
                }
                catch (SampleNotFoundException)
                {
                    TempData["ErrorMsg"] = "没找到对应血样，请核对再试。";
                    TempData["CreateSuccess"] = false;
                }
                // A missing sample sends the user back to the list with the error stored in
                // TempData.
                return RedirectToAction("Index2");
            }
            else
            {
                // Same steps as above; only the list redirected to on failure differs, which here
                // is Index.
                try
                {
                    BloodSpepDTO spepDTO = ServiceManagerFactory.CreateBloodSpepService(UserGuid).GetSpepBySampleId(Id);
                    BloodSpepModel model = ModelTransfer.BloodSpepTransfer(spepDTO);
                    bool loanDebtSystem = ServiceManagerFactory.CreateSettingService(UserGuid).GetBoolValue(SettingKeyEnum.LoanDebtSystem);
                    if (loanDebtSystem)
                    {
                        try
                        {
                            var spepLastDTO = ServiceManagerFactory.CreateBloodSpepService(UserGuid).GetLastBloodSpepByArchiveId(model.Sample.Archive.Id, model.Created, true);
                            model.LastSpepNum = spepLastDTO.SpepNum;
                        }
                        catch (Exception)
                        {
                            model.LastSpepNum = 0;
                        }
                    }
                    return View(model);
                }
                catch (SampleNotFoundException)
                {
                    TempData["ErrorMsg"] = "没找到对应血样，请核对再试。";
                    TempData["CreateSuccess"] = false;
                }
                return RedirectToAction("Index");
            }
        }

        /// <summary>
        /// Shows a stored result read-only; Create redirects here when a result already exists.
        /// </summary>
        [HttpGet]
        public ActionResult Info(Guid Id)
        {
            bool isOldLis = ServiceManagerFactory.CreateSettingService(UserGuid).GetBoolValue(SettingKeyEnum.IsOldLis);
            ViewBag.HiddenCreated = ServiceManagerFactory.CreateSettingService(UserGuid).GetBoolValue(SettingKeyEnum.HiddenCreated);
            try
            {
                BloodSpepDTO spepDTO = ServiceManagerFactory.CreateBloodSpepService(UserGuid).GetSpepBySampleId(Id);
                BloodSpepModel model = ModelTransfer.BloodSpepTransfer(spepDTO);
                // Messages Create put in TempData before redirecting are passed on to the view.
                if (TempData.ContainsKey("EditToInfo"))
                {
                    ViewBag.ErrorMsg = TempData["EditToInfo"];
                }
                if (TempData.ContainsKey("EditToInfoSupplyNum"))
                {
                    ViewBag.EditToInfoSupplyNum = TempData["EditToInfoSupplyNum"];
                }
                return View(model);
            }
            catch (SampleNotFoundException)
            {
                TempData["ErrorMsg"] = "没找到对应血样，请核对再试。";
                TempData["CreateSuccess"] = false;
            }
            // When no result is found, the user returns to the list matching the IsOldLis setting.
            if (!isOldLis)
            {
                return RedirectToAction("Index2");
            }
            return RedirectToAction("Index");
        }

        /// <summary>
        /// Updates an existing result with the same grading rules as Save, then returns to the list
        /// matching IsOldLis.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Edit(BloodSpepModel model)
        {
            bool loanDebtSystem = ServiceManagerFactory.CreateSettingService(UserGuid).GetBoolValue(SettingKeyEnum.LoanDebtSystem);
            var isOldLis = ServiceManagerFactory.CreateSettingService(UserGuid).GetBoolValue(SettingKeyEnum.IsOldLis);
            try
            {
                // The sample is reloaded from the posted SampleId; if it is gone, nothing is
                // updated.
                var sampleDTO = ServiceManagerFactory.CreateSamplingService(UserGuid).GetSample(model.SampleId);
                model.Sample = ModelTransfer.BloodSampleTransfer(sampleDTO, true);
            }
            catch (SampleNotFoundException)
            {
                TempData["ErrorMsg"] = "没有找到对应的血样";
                return RedirectToAction(!isOldLis ? "Index2" : "Index");
            }
            // Same grading as in Save: below 50 is UnQualified, and at 50 or above a difference of
            // more than 20 from a nonzero LastSpepNum is UnQualified.
            if (loanDebtSystem && model.SpepNum >= 50)
            {
                if (model.LastSpepNum != 0)
                    model.SpepResult = Math.Abs(model.SpepNum - model.LastSpepNum) > 20 ? SpepResultEnum.UnQualified : SpepResultEnum.Qualified;
                else
                    model.SpepResult = model.SpepNum >= 50 ? SpepResultEnum.Qualified : SpepResultEnum.UnQualified;

            }
            if (loanDebtSystem && model.SpepNum < 50)
            {
                model.SpepResult = SpepResultEnum.UnQualified;
            }

            var spepDTO = ModelTransfer.BloodSpepTransfer(model);
            // The result is written back, and the outcome message is read by the list page after
            // the redirect.
            var updatesuccess = ServiceManagerFactory.CreateBloodSpepService(UserGuid).UpdateBloodSpep(spepDTO);
            TempData["ErrorMsg"] = updatesuccess ? "保存成功" : "保存失败";
            if (!isOldLis)
            {
                return RedirectToAction("Index2");
            }
            return RedirectToAction("Index");
        }

        /// <summary>
        /// Lists one page of samples waiting for batch entry, with the doctor and branch from the
        /// last batch save filled in.
        /// </summary>
        public ActionResult BatchInputSpepResult(BatchInputSpepResultQueryModel model)
        {
            int total;
            var samples = ServiceManagerFactory.CreateSamplingService(UserGuid)
                .GetSpepSampleForBatchInput(model.From, model.To, model.Offset, model.Limit, out total);
            List<BloodSampleModel> sampleModels = new List<BloodSampleModel>();
            foreach (var sample in samples)
            {
                sampleModels.Add(ModelTransfer.BloodSpepSampleTransfer(sample));
            }
            ViewBag.SpepDoctor = TempData["SpepDoctor"];
            ViewBag.SpepOrg = TempData["SpepOrg"];
            model.Total = total;
            ViewBag.SpepSamples = sampleModels;
            ViewBag.QueryModel = model;
            return View();
        }

        /// <summary>
        /// Gives every posted sample a Qualified result under one doctor and branch and returns
        /// JSON, not a redirect.
        /// </summary>
        [HttpPost]
        public ActionResult SaveBatchInputSpepResult(BatchReceiveSampleModel model)
        {
            bool success = false;
            // The success text is built first from the posted sample count and stored in TempData
            // even if validation then fails.
            string msg = "已成功录入" + model.BloodSamples.Count() + "条蛋白电泳检验信息,检验结论为【合格】";
            TempData["SpepDoctor"] = model.Receiver;
            TempData["SpepOrg"] = model.ReceiveDeptName;
            TempData["BatchInputStatus"] = msg;
            // A blank doctor or branch rejects the whole batch before any record is written.
            if (string.IsNullOrEmpty(model.Receiver) || string.IsNullOrEmpty(model.ReceiveDeptName))
            {
                msg = "检验医生或者检验单位为空，保存失败";
                TempData["BatchInputStatus"] = msg;
                return Json(new { Success = success, Message = msg });
            }
            bool allSaved = true;
            foreach (var sample in model.BloodSamples)
            {
                BloodSpepModel spepmodel = new BloodSpepModel();
                // Each record takes its check date from the posted Created value, its creation and
                // update times from the current clock, and its creator from the signed-in user's
                // name.
                var sampleDTO = ServiceManagerFactory.CreateSamplingService(UserGuid).GetSample(sample.Id);
                spepmodel.Sample = ModelTransfer.BloodSampleTransfer(sampleDTO, true);
                spepmodel.CheckBranch = model.ReceiveDeptName;
                spepmodel.CheckDate = model.Created;
                spepmodel.Created = DateTime.Now;
                spepmodel.Updated = DateTime.Now;
                spepmodel.CheckDoc = model.Receiver;
                spepmodel.Creator = User.User.Name;
                spepmodel.CheckBranch = model.ReceiveDeptName;
                spepmodel.SampleId = sample.Id;
                spepmodel.SpepResult = SpepResultEnum.Qualified;
                var spepDTO = ModelTransfer.BloodSpepTransfer(spepmodel);
                // Each sample is saved on its own, so the ones that succeed stay saved even if a
                // later one fails.
                success = ServiceManagerFactory.CreateBloodSpepService(UserGuid).CreateSpep(spepDTO);
                allSaved &= success;
            }
            // Success needs both the last save and every earlier one to succeed. Example: with
            // three samples where only the second fails, allSaved is false, so the reply is a
            // failure; with an empty list the loop never runs, success stays false, and the reply
            // is also a failure.
            success = success && allSaved;
            return Json(new { Success = success, Message = success ? msg : "录入失败" });
        }
    }
}
