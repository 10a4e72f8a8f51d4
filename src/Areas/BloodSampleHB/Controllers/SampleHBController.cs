/*
 * Serves the pages that list, enter and show HB results tied to a blood sample or a registration.
 * Index pages through stored results. Create finds an archive and registration from one entered
 * key and sets ViewBag.IsValidated, which shows or hides the entry button. Save checks the
 * sample's age and that the result is linked to something, then creates the record. Info rebuilds
 * the archive behind an existing result. Messages cross requests through TempData["ErrorMsg"],
 * which Index and Create copy into ViewBag.ErrorMsg.
 */
using CALNELIA.DTO.Plasma.BloodSampleMgmt;
using CALNELIA.DTO.Plasma.PersonalInfo;
using CALNELIA.Service;
using CALNELIA.Utility.Enum;
using CALNELIA.Utility.Exception;
using CALNELIA.Web.Areas.BloodTest.Models;
using CALNELIA.Web.Areas.Payment.Models;
using CALNELIA.Web.Areas.Regist.Models;
using CALNELIA.Web.Controllers;
using CALNELIA.Web.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace CALNELIA.Web.Areas.BloodSampleHB.Controllers
{
    public class SampleHBController : BaseController
    {
        public override string ViewPower
        {
            get
            {
                return "SampleHB";
            }
        }
        [HttpGet]
        public ActionResult Index(QueryBloodSampleHBModel model)
        {
            int total;
            // total is filled through the out parameter with the full match count, while list
            // holds only the page chosen by Offset and Limit.
            var list = ServiceManagerFactory.CreateBloodSampleHBService(UserGuid).GetAllBloodSampleHBList(model.Crteria, model.From, model.To, model.Offset, model.Limit, out total, model.SupplySn);
            bool sampleWithHB = ServiceManagerFactory.CreateSettingService(UserGuid).GetBoolValue(SettingKeyEnum.HbShowAsOrder);
            // When HbShowAsOrder is on, sorting by DailyOrder happens in memory after paging, so
            // it reorders only the current page, not the whole result set.
            if (sampleWithHB)
            {
                list = list.OrderBy(e => e.DailyOrder).ToList();//根据当天血浆编号排序
            }
            var resultList = new List<BloodTest.Models.BloodSampleHBModel>();
            foreach (var item in list)
            {
                resultList.Add(item.BloodSampleHbTransfer());
            }
            // The count goes back into the query model so the view can build paging from it.
            model.Total = total;
            ViewBag.BloodSampleHBs = resultList;
            ViewBag.QueryModel = model;
            // Picks up a message left by Save's redirect.
            ViewBag.ErrorMsg = TempData["ErrorMsg"];
            return View();
        }

        [HttpGet]
        public ActionResult Create(BloodSampleHBModel model)
        {
            // Only a successful lookup below turns this on; the HbNoRepeatInDay check further down
            // can turn it off again.
            ViewBag.IsValidated = false;//页面默认隐藏“录入结果”按钮
            ViewBag.ErrorMsg = TempData["ErrorMsg"];

            // The keys are tried in this order: SupplyNum, then PlasmaCard, then IdNum. Only the
            // first non-null one is used, even if others were posted.
            if (model.SupplyNum != null)
            {
                try
                {
                    // By supply number, both the archive and the registration come from that
                    // number rather than from today's registration.
                    var archive = ServiceManagerFactory.CreateArchiveService(UserGuid).GetArchiveBySupplyNum(model.SupplyNum);
                    model.Archive = archive.ArchiveTransfer();
                    ViewBag.IsValidated = true;//记录取得，页面显示“录入结果”按钮
                    model.RegistrationId = ServiceManagerFactory.CreateRegistrationService(UserGuid).GetRegistration(model.SupplyNum).Id;
                }
                catch (NoRegistrationException ex)
                {
                    // Each caught failure leaves an empty ArchiveModel so later code reading
                    // model.Archive has an object. Exception types not listed here propagate.
                    model.Archive = new Regist.Models.ArchiveModel();
                    ViewBag.ErrorMsg = "没有相关登记信息";
                }
                catch (SampleNotFoundException ex)
                {
                    model.Archive = new Regist.Models.ArchiveModel();
                    ViewBag.ErrorMsg = "该流水号未采样";
                }
                catch (AlreadyExistException ex)
                {
                    model.Archive = new Regist.Models.ArchiveModel();
                    ViewBag.ErrorMsg = "该流水号已录入HB结果";
                }
            }
            else if (model.PlasmaCard != null)
            {
                try
                {
                    var archive = ServiceManagerFactory.CreateArchiveService(UserGuid).GetArchiveByPlasmaCard(model.PlasmaCard);
                    // By card or ID number, the registration must be today's for the found
                    // archive; if there is none, NoRegistrationException leads to the "not
                    // registered" message.
                    var registration = ServiceManagerFactory.CreateRegistrationService(UserGuid).GetTodayRegistration(archive.Id, true);
                    model.Archive = archive.ArchiveTransfer();
                    model.RegistrationId = registration.Id;
                    ViewBag.IsValidated = true;
                }
                catch (ArchiveNotFoundException ex)
                {
                    model.Archive = new Regist.Models.ArchiveModel();
                    ViewBag.ErrorMsg = "没有相关档案";
                }
                catch (NoRegistrationException ex)
                {
                    model.Archive = new Regist.Models.ArchiveModel();
                    ViewBag.ErrorMsg = "浆员未登记";
                }
                catch (SampleNotFoundException ex)
                {
                    model.Archive = new Regist.Models.ArchiveModel();
                    ViewBag.ErrorMsg = "该流水号未采样";
                }
                catch (AlreadyExistException ex)
                {
                    model.Archive = new Regist.Models.ArchiveModel();
                    ViewBag.ErrorMsg = "该流水号已录入HB结果";
                }
            }
            else if (model.IdNum != null)
            {
                try
                {
                    var archive = ServiceManagerFactory.CreateArchiveService(UserGuid).GetArchiveByIdNum(model.IdNum);
                    var registration = ServiceManagerFactory.CreateRegistrationService(UserGuid).GetTodayRegistration(archive.Id, true);
                    model.Archive = archive.ArchiveTransfer();
                    model.RegistrationId = registration.Id;
                    ViewBag.IsValidated = true;
                }
                catch (ArchiveNotFoundException ex)
                {
                    model.Archive = new Regist.Models.ArchiveModel();
                    ViewBag.ErrorMsg = "没有相关档案";
                }
                catch (NoRegistrationException ex)
                {
                    model.Archive = new Regist.Models.ArchiveModel();
                    ViewBag.ErrorMsg = "浆员未登记";
                }
                catch (SampleNotFoundException ex)
                {
                    model.Archive = new Regist.Models.ArchiveModel();
                    ViewBag.ErrorMsg = "该流水号未采样";
                }
            }
            else
            {
                // With no key at all, the form opens empty and IsValidated stays false.
                model.Archive = new Regist.Models.ArchiveModel();
            }
            // The form always starts with HB preset to Normal.
            model.HB = NormalOrNotEnum.Normal;

            // When HbNoRepeatInDay is on, a second HB entry for the same donor on the same day is
            // blocked here, before the user can submit.
            bool isNoRepeat = ServiceManagerFactory.CreateSettingService(UserGuid).GetBoolValue(SettingKeyEnum.HbNoRepeatInDay);
            if (isNoRepeat)
            {
                // The check runs only when the resolved archive carries a plasma card.
                if (!String.IsNullOrEmpty(model.Archive.PlasmaCard))
                {
                    bool isExist;
                    try
                    {
                        // The same key priority as the lookup picks the criterion. The raw entered
                        // key is passed, not the archive's card number.
                        string Crteria = null;
                        if (model.SupplyNum != null)
                        {
                            Crteria = model.SupplyNum;
                        }
                        else if (model.PlasmaCard != null)
                        {
                            Crteria = model.PlasmaCard;
                        }
                        else if (model.IdNum != null)
                        {
                            Crteria = model.IdNum;
                        }
                        isExist = ServiceManagerFactory.CreateBloodSampleHBService(UserGuid).ExistBloodSampleHBIntraday(Crteria);
                    }
                    catch (NotEmptyException ex)
                    {
                        isExist = true;
                    }
                    if (isExist)
                    {
                        ViewBag.IsValidated = false;
                        // An earlier message is kept and joined with a semicolon, for example
                        // "该流水号已录入HB结果;该浆员今日已录入HB"; otherwise the new text stands alone.
                        if (ViewBag.ErrorMsg != "" && ViewBag.ErrorMsg != null)
                        {
                            ViewBag.ErrorMsg = ViewBag.ErrorMsg + ";该浆员今日已录入HB";
                        }
                        else
                        {
                            ViewBag.ErrorMsg = ViewBag.ErrorMsg + "该浆员今日已录入HB";
                        }
                    }
                }
            }
            return View(model);
        }

        /// <summary>
        /// 保存HB结果
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPost]
        public ActionResult Save(BloodSampleHBModel model)
        {
            // The branch code comes from the logged-in user's department, not from the posted
            // form.
            var dto = model.BloodSampleHbTransfer();
            dto.RegisterBranchCode = this.User.User.DeptCode;
            try
            {
                // A linked sample is rejected once it is older than SampleHBMaxTime hours. For
                // example, with a limit of 24 and a sample created 25.5 hours ago, 25.5 > 24, so
                // the save fails and the message names 24. This path redirects straight to Create
                // instead of using SaveAutoRedirect.
                if (model.SampleId.HasValue)
                {
                    var sample = ServiceManagerFactory.CreateSamplingService(UserGuid).GetSample((Guid)model.SampleId);
                    // This setting is read with Guid.Empty and the key's string name, unlike the
                    // other setting reads, which pass UserGuid and the enum.
                    int time = ServiceManagerFactory.CreateSettingService(Guid.Empty).GetIntValue(SettingKeyEnum.SampleHBMaxTime.ToString());
                    if ((DateTime.Now - sample.Created).TotalHours > time)
                    {
                        TempData["ErrorMsg"] = string.Format("新建HB结果失败，血样采集已超过{0}小时。", time);
                        return RedirectToAction("Create");
                    }
                }


                // A result must point to a sample or a registration; with neither, nothing is
                // saved.
                if (!model.SampleId.HasValue && !model.RegistrationId.HasValue)
                {
                    TempData["ErrorMsg"] = "保存失败";
                    return SaveAutoRedirect("Create");
                }

                ServiceManagerFactory.CreateBloodSampleHBService(UserGuid).CreateBloodSampleHB(dto);

                // The success text also goes into the ErrorMsg slot, so the next page shows it
                // where errors appear.
                TempData["ErrorMsg"] = "保存成功";
            }
            catch (BloodSampleHBExistsExceptions ex)
            {
                TempData["ErrorMsg"] = "今日已录入HB结果或该流水号已经存在HB结果";
            }
            catch (SampleNotFoundException ex)
            {
                TempData["ErrorMsg"] = "该流水号没有血样,请先建血样";
            }
            catch (NotImplementedException ex)
            {
                TempData["ErrorMsg"] = "保存失败";
            }
            // Every caught outcome and the success path end in the same redirect; only an uncaught
            // exception leaves another way.
            return SaveAutoRedirect("Create");
        }

        public ActionResult Info(Guid id)
        {
            var model = new BloodSampleHBModel();
            ViewBag.IsValidated = false;//页面默认隐藏“录入结果”按钮

            try
            {
                // The id from the route is handed to GetSampleHBBySample, and the archive is then
                // traced from the result it returns.
                var bloodSampleHB = ServiceManagerFactory.CreateBloodSampleHBService(UserGuid).GetSampleHBBySample(id);
                model = bloodSampleHB.BloodSampleHbTransfer();
                // This starts as an empty ArchiveDTO; the Guid.Empty test below tells whether any
                // branch replaced it.
                var arcchive = new ArchiveDTO();
                try
                {
                    // A sample link wins: sample, then its archive id, then the archive. Only
                    // without one is the registration's embedded Archive used.
                    if (bloodSampleHB.SampleId != null)
                    {
                        var sample = ServiceManagerFactory.CreateBloodSampleHBService(UserGuid).GetSampleBySampleId((Guid)bloodSampleHB.SampleId);
                        arcchive = ServiceManagerFactory.CreateArchiveService(UserGuid).GetArchiveByArchiveId(sample.Archiveid);
                    }
                    else if (bloodSampleHB.RegistrationId!=null)
                    {
                        var registration = ServiceManagerFactory.CreateRegistrationService(UserGuid).GetRegistration((Guid)bloodSampleHB.RegistrationId, false);
                        arcchive = registration.Archive;
                    }
                }
                catch (EntityNotExistException ex)
                {
                    // If the sample lookup fails with a message containing "BloodSample", the
                    // archive is reloaded by id through the registration instead. Any other
                    // EntityNotExistException raised here is swallowed, and arcchive keeps its
                    // earlier value.
                    if(ex.Message.Contains("BloodSample"))
                    {
                        if (bloodSampleHB.RegistrationId != null)
                        {
                            try
                            {
                                var registration = ServiceManagerFactory.CreateRegistrationService(UserGuid).GetRegistration((Guid)bloodSampleHB.RegistrationId, false);
                                arcchive = ServiceManagerFactory.CreateArchiveService(UserGuid).GetArchiveByArchiveId(registration.Archive.Id);
                            }
                            catch(NoRegistrationException)
                            {
                                // A missing registration ends the request at once with an empty
                                // archive and a data error.
                                model.Archive = new Regist.Models.ArchiveModel();
                                TempData["ErrorMsg"] = "数据错误";
                                return View("Info", model);
                            }
                            
                        }
                    }
                }                
                
                // Guid.Empty means no path loaded an archive, so the page shows a data error
                // instead of blank donor details.
                if (arcchive.Id != Guid.Empty)
                {
                    model.Archive = arcchive.ArchiveTransfer();
                }
                else
                {
                    model.Archive = new Regist.Models.ArchiveModel();
                    TempData["ErrorMsg"] = "数据错误";
                    return View("Info", model);
                }
                
            }
            catch (EntityNotExistException ex)
            {
                // The checks are substring tests. "HBBloodSample" also contains "BloodSample", so
                // both branches fire for it, and the second one returns with an empty archive. A
                // message containing only "BloodSample" falls through to the final return without
                // setting model.Archive.
                if (ex.Message.Contains("BloodSample"))
                {
                    TempData["ErrorMsg"] = "该流水号没有血样,请先建血样";
                }
                if (ex.Message.Contains("HBBloodSample"))
                {
                    TempData["ErrorMsg"] = "该流水号没有血样,请先建血样";
                    model.Archive = new Regist.Models.ArchiveModel();
                    return View("Info", model);
                }                
            }

            return View("Info",model);
        }
    }
}
