/*
 * Lists, creates, edits, deletes and shows HBsAg antibody records tied to plasma donor archives.
 * It calls services built by ServiceManagerFactory and maps between DTOs and view models with
 * ModelTransfer. Create finds an archive from whichever identifier is filled first, then blocks
 * entry for permanently rejected donors and for donors who already have a record today. Save, the
 * Edit POST and Delete put a message and a success flag in TempData and then redirect. Index,
 * Create and Info copy those TempData entries into ViewBag, so the message outlives one redirect.
 */
using CALNELIA.DTO.Plasma;
using CALNELIA.DTO.Plasma.BloodSampleMgmt;
using CALNELIA.DTO.Plasma.PersonalInfo;
using CALNELIA.Service;
using CALNELIA.Utility.Enum;
using CALNELIA.Utility.Exception;
using CALNELIA.Web.Areas.BloodTest.Models;
using CALNELIA.Web.Areas.Regist.Models;
using CALNELIA.Web.Areas.TCUTest.Models;
using CALNELIA.Web.Models;
using Microsoft.Ajax.Utilities;
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using System.Web.WebPages;

namespace CALNELIA.Web.Areas.BloodTest.Controllers
{
    public class HBsAgAntibodyRecordController : BloodTestBaseController
    {
        public override string ViewPower => "HBsAgAntibodyRecord";
        public ActionResult Index(QueryTCUTestModel model)
        {
            int total;
            // GetAllList returns the page picked by Offset and Limit and reports a count through
            // total. That count goes into model.Total so the view can page through the results.
            var recordList = ServiceManagerFactory.CreateHBsAgAntibodyRecordService(UserGuid).GetAllList(model.Crteria, model.From, model.To, model.Offset, model.Limit, out total);
            List<HBsAgAntibodyRecordModel> rs = new List<HBsAgAntibodyRecordModel>();
            foreach (HBsAgAntibodyRecordDto item in recordList)
            {
                rs.Add(ModelTransfer.HBsAgAntibodyRecordTransfer(item));
            }
            model.Total = total;
            ViewBag.RecordList = rs;
            ViewBag.QueryModel = model;
            // Edit POST and Delete redirect here, so their TempData message is shown on this page.
            ViewBag.ErrorMsg = this.TempData["ErrorMsg"];
            return View();
        }

        public ActionResult Create(IdsModel ids)
        {
            ViewBag.IsValidated = false;
            ViewBag.ErrorMsg = this.TempData["ErrorMsg"];
            ViewBag.CreateSuccess = this.TempData["CreateSuccess"];
            ViewBag.HasNoRegistion = false;
            HBsAgAntibodyRecordModel model = new HBsAgAntibodyRecordModel();
            model.CheckDate = DateTime.Now.Date;
            model.Archive = new ArchiveModel();
            model.Archive.ShowReadArchiveCode = true;
            ArchiveDTO archives = null;
            // When ids.Valid is false, no lookup runs and the form starts with an empty archive
            // and IsValidated false.
            if(ids.Valid)
            {
                try
                {
                    // Only the first filled identifier is used, in this order: IdNum, PlasmaCard,
                    // ArchiveCode, SupplyNum. A blank or whitespace value skips to the next one.
                    if (!ids.IdNum.IsNullOrWhiteSpace() && !ids.IdNum.IsEmpty())
                    {
                       archives = ServiceManagerFactory.CreateArchiveService(UserGuid).GetArchiveByIdNum(ids.IdNum);
                    }
                    else if (!ids.PlasmaCard.IsNullOrWhiteSpace() && !ids.PlasmaCard.IsEmpty())
                    {
                       archives = ServiceManagerFactory.CreateArchiveService(UserGuid).GetArchiveByPlasmaCard(ids.PlasmaCard);
                    }
                    else if (!ids.ArchiveCode.IsNullOrWhiteSpace() && !ids.ArchiveCode.IsEmpty())
                    {
                        archives = ServiceManagerFactory.CreateArchiveService(UserGuid).GetArchiveByArchiveCode(ids.ArchiveCode);
                    }
                    else if (!ids.SupplyNum.IsNullOrWhiteSpace() && !ids.SupplyNum.IsEmpty())
                    {
                        archives = ServiceManagerFactory.CreateArchiveService(UserGuid).GetArchiveBySupplyNum(ids.SupplyNum);
                    }
                    // If no identifier matched, archives stays null, and every later check is
                    // skipped.
                    if(archives!=null)
                    {
                        ViewBag.IsValidated = true;
                        model.Archive = ModelTransfer.ArchiveTransfer(archives);
                        DateTime startTime = DateTime.Now.Date;
                        // These registration lookups run only after an archive is found. If they
                        // throw NoRegistrationException, the catch below sets IsValidated back to
                        // false after it was set to true here.
                        var registrations = ServiceManagerFactory.CreateRegistrationService(UserGuid).GetRegistrations(archives.Id, startTime, System.DateTime.Now);
                        var todayRegistration = ServiceManagerFactory.CreateRegistrationService(UserGuid).GetTodayRegistration(archives.Id, check: true);
                    }
                }
                catch (NoRegistrationException)
                {
                    ViewBag.ErrorMsg = "浆员还没有登记";
                    ViewBag.IsValidated = false;
                }
                catch(ArchiveNotFoundException)
                {
                    ViewBag.ErrorMsg = "没有该浆员档案";
                }
                catch (SampleNotFoundException)
                {
                    // The displayed archive is cleared, but archives keeps any value found before
                    // the exception, so the status checks below still run.
                    model.Archive = new ArchiveModel();
                    ViewBag.ErrorMsg = "该流水号未采样";
                }
            }
            if (archives != null)
            {
                // A permanent reject overrides any earlier success and disables the form.
                if (archives.PlasmaStatus == PlasmaStatusEnum.PERMANENT_REJECT)
                {
                    ViewBag.ErrorMsg = "该浆员已被永拒，无法录入乙肝抗体记录。";
                    ViewBag.IsValidated = false;
                }
                else
                {
                    // The window is today 00:00:00 through 23:59:59, from Today.AddDays(1) minus
                    // one second. Any record in it counts as a same-day duplicate.
                    IList<HBsAgAntibodyRecordDto> list = ServiceManagerFactory.CreateHBsAgAntibodyRecordService(UserGuid).GetListByArchiveId(archives.Id,DateTime.Today,DateTime.Today.AddDays(1).AddSeconds(-1));
                    if (list.Count>0)
                    {
                        ViewBag.ErrorMsg = "浆员今天已存在乙肝抗体记录";
                        ViewBag.IsValidated = false;
                    }
                }
            }
            // Set again because the SampleNotFoundException path replaces Archive with a fresh
            // model.
            model.Archive.ShowReadArchiveCode = true;
            return View(model);
        }

        [HttpPost]
        public ActionResult Save(HBsAgAntibodyRecordModel model)
        {
            // Created and Updated are stamped here, so values posted from the form are
            // overwritten.
            model.Created = DateTime.Now;
            model.Updated = DateTime.Now;
            try
            {
                // This second duplicate guard compares the date of the donor's latest record with
                // today. For example, a record created today at 09:15 blocks a save at 16:00, but
                // one from yesterday does not.
                var last = ServiceManagerFactory.CreateHBsAgAntibodyRecordService().GetLastRecord(model.ArchiveId);
                if (last.Created.Date == DateTime.Now.Date)
                {
                    this.TempData["ErrorMsg"] = "该浆员今日已录入乙肝抗体记录，请勿重复录入";
                    this.TempData["CreateSuccess"] = false;
                    // Both outcomes redirect back to Create, which reads ErrorMsg and
                    // CreateSuccess from TempData.
                    return SaveAutoRedirect("Create");
                }
            }
            catch(NoHBsAgAntibodyRecordException)
            {
                //ignore
            }
            try
            {
                var result = ServiceManagerFactory.CreateHBsAgAntibodyRecordService(UserGuid).CreateHBsAgAntibodyRecord(ModelTransfer.HBsAgAntibodyRecordTransfer(model));
                this.TempData["ErrorMsg"] = "新建成功";
                this.TempData["CreateSuccess"] = true;
            }
            catch (Exception e)
            {
                // The timestamp and the exception are logged as two separate entries.
                Log.Error(DateTime.Now);
                Log.Error(e);
                this.TempData["ErrorMsg"] = "新建失败，请重新尝试提交，如果多次失败，请联系管理员。";
                this.TempData["CreateSuccess"] = false;
            }
            return SaveAutoRedirect("Create");
        }
        
        public ActionResult Edit(System.Guid id)
        {
            try
            {
                var record = ServiceManagerFactory.CreateHBsAgAntibodyRecordService(UserGuid).GetHBsAgAntibodyRecord(id);
                // A null record falls through to the empty model below, the same as a missing
                // record.
                if(record!=null)
                {
                    var model = ModelTransfer.HBsAgAntibodyRecordTransfer(record);

                    return View(model);
                }
            }
            catch(NoHBsAgAntibodyRecordException)
            {
                ViewBag.ErrorMsg = "没有找到指定乙肝抗体记录信息。";
            }
            // Archive is set so the view gets a non-null archive even when no record was found.
            return View(new HBsAgAntibodyRecordModel
            {
                Archive= new ArchiveModel()
            });
        }
        [HttpPost]
        public ActionResult Edit(HBsAgAntibodyRecordModel model)
        {
            try
            {
                // The service reports a missing record with NoHBsAgAntibodyRecordException, which
                // gets its own message. Any other failure is logged and shown as a generic update
                // failure.
                var result = ServiceManagerFactory.CreateHBsAgAntibodyRecordService(UserGuid).UpdateHBsAgAntibodyRecord(ModelTransfer.HBsAgAntibodyRecordTransfer(model));
                this.TempData["ErrorMsg"] = "更新成功";
                this.TempData["CreateSuccess"] = true;
            }
            catch (NoHBsAgAntibodyRecordException)
            {
                this.TempData["ErrorMsg"] = "没有找到指定乙肝抗体记录信息";
                this.TempData["CreateSuccess"] = false;
            }
            catch (Exception e)
            {
                Log.Error(e);
                this.TempData["ErrorMsg"] = "更新失败，请重新尝试提交，如果多次失败，请联系管理员。";
                this.TempData["CreateSuccess"] = false;
            }
            // Index reads only ErrorMsg from TempData, so CreateSuccess is not shown there.
            return SaveAutoRedirect("Index");
        }
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Delete(System.Guid id)
        {
            try
            {
                // A false result means the service did not delete the record. Exceptions other
                // than NoHBsAgAntibodyRecordException are not caught here.
                var result = ServiceManagerFactory.CreateHBsAgAntibodyRecordService(UserGuid).DeleteHBsAgAntibodyRecord(id);
                if(result)
                {
                    this.TempData["ErrorMsg"] = "删除成功";
                    this.TempData["CreateSuccess"] = true;
                }
                else
                {
                    this.TempData["ErrorMsg"] = "删除失败，请重新尝试提交，如果多次失败，请联系管理员。";
                    this.TempData["CreateSuccess"] = false;
                }
            }
            catch (NoHBsAgAntibodyRecordException)
            {
                this.TempData["ErrorMsg"] = "没有找到指定乙肝抗体记录信息";
                this.TempData["CreateSuccess"] = false;
            }
            return SaveAutoRedirect("Index");
        }

        public ActionResult Info(System.Guid id)
        {

            ViewBag.ErrorMsg = this.TempData["ErrorMsg"];
            ViewBag.CreateSuccess = this.TempData["CreateSuccess"];
            ViewBag.HasNoRegistion = false;
            // These defaults, including a Positive result and an empty archive, are what the view
            // shows when the lookup fails or returns null.
            HBsAgAntibodyRecordModel model = new HBsAgAntibodyRecordModel() { CheckDate = DateTime.Now.Date, HBsAgAntibodyResult = HBsAgRecordResultEnum.Positive, Archive = new ArchiveModel() };
            try
            {
                HBsAgAntibodyRecordDto record = ServiceManagerFactory.CreateHBsAgAntibodyRecordService(UserGuid).GetHBsAgAntibodyRecord(id);
                if (record != null)
                {
                    model = ModelTransfer.HBsAgAntibodyRecordTransfer(record);
                }
            }
            catch (NoHBsAgAntibodyRecordException)
            {
                ViewBag.ErrorMsg = "没有找到指定乙肝抗体记录信息";
            }
            catch (NoRegistrationException)
            {
                ViewBag.ErrorMsg = "浆员还没有登记";
            }
            catch (ArchiveNotFoundException)
            {
                ViewBag.ErrorMsg = "没有该浆员档案";
            }
            model.Archive.ShowReadArchiveCode = true;
            // The view is named explicitly, so Info always renders the Info view.
            return View(nameof(Info), model);
        }
    }
}
