/*
 * MVC controller for injection records: a paged list, a guarded create form, editing, and two JSON
 * lookups used by the form. Index asks the inject info service for one page of records plus a
 * total count, converts each one through ModelTransfer and hands them to the view via ViewBag. The
 * GET Create finds an archive by ID number or plasma card, then checks its status, any pending
 * appointment and same-day entries before proposing the next injection count. The POST Create
 * saves a record and returns a blank form. The POST Edit stores its success message in TempData,
 * which Index shows after the redirect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using CALNELIA.DTO.Plasma.PersonalInfo;
using CALNELIA.DTO.Plasma.Vaccine;
using CALNELIA.Service;
using CALNELIA.Utility;
using CALNELIA.Utility.Enum;
using CALNELIA.Utility.Exception;
using CALNELIA.Web.Areas.Regist.Models;
using CALNELIA.Web.Areas.Vaccine.Models;
using CALNELIA.Web.Controllers;
using CALNELIA.Web.Models;

namespace CALNELIA.Web.Areas.Vaccine.Controllers
{
    public class InjectInfoController : BaseController
    {
        public override string ViewPower
        {
            get { return "InjectInfo"; }
        }

        //
        // GET: /Vaccine/InjectInfo/
        public ActionResult Index(QueryVaccineModel model)
        {
            // Created before the try block so both catch branches can still give the view an empty
            // list instead of null.
            var InjectInfos = new List<InjectInfoModel>();
            model.ShowStation = true;
            try
            {
                int total;
                // total comes back separately from items: items holds only the page selected by
                // Offset and Limit, while total counts every match for paging.
                var items = ServiceManagerFactory.CreateInjectInfoService(this.UserGuid).GetAllInjectInfos(model.Crteria, model.From, model.To, model.Offset, model.Limit, out total, model.Station, model.PlasmaTypeValue, model.CardSn);
                foreach (var item in items)
                {
                    var injectinfo = ModelTransfer.InjectInfoTransfer(item);
                    // A record without an appointment gets an empty AppointmentModel, so the view
                    // can read appointment fields without a null check.
                    if (injectinfo.Appointment == null)
                    {
                        injectinfo.Appointment = new AppointmentModel();
                    }
                    InjectInfos.Add(injectinfo);
                }
                model.Total = total;
                ViewBag.InjectInfos = InjectInfos;
                ViewBag.QueryModel = model;
            }
            catch (ArchiveNotFoundException)
            {
                // A missing archive clears the total and shows a specific message. Any other
                // exception, in the branch below, does the same but with an empty message.
                model.Total = 0;
                ViewBag.InjectInfos = InjectInfos;
                ViewBag.QueryModel = model;
                ViewBag.ErrorMsg = "没有该档案信息";
                return View();
            }
            catch (Exception)
            {
                model.Total = 0;
                ViewBag.InjectInfos = InjectInfos;
                ViewBag.QueryModel = model;
                ViewBag.ErrorMsg = "";
                return View();
            }
            // Reached only on success; picks up the message that the POST Edit put in TempData
            // before redirecting here.
            ViewBag.ErrorMsg = TempData["ErrorMsg"];
            return View();
        }

        //
        // GET: /Vaccine/InjectInfo/Create
        public ActionResult Create(IdsModel ids)
        {
            var model = new InjectInfoModel();
            model.ShowDoctorInjectInfo = ServiceManagerFactory.CreateSettingService(this.UserGuid).GetBoolValue(SettingKeyEnum.SYS_SHOW_DOCTOR_INJECT_INFO);
            model.Archive = new ArchiveModel();
            var CanRegister = false;
            // The vaccine dropdown is built before the ids check, so even the blank form returned
            // for invalid ids has its categories.
            var vaccines = ServiceManagerFactory.CreateVaccineService(Guid.Empty).GetAllVaccines();
            ViewBag.categories = vaccines.Select(e => new { id = e.Id, name = e.Name });
            // Invalid ids return early, leaving ViewBag.HasArchive and ViewBag.ErrorMsg unset.
            if (!ids.Valid)
            {
                return View(model);
            }
            var ErrorMsg = string.Empty;
            ViewBag.AlreadyHaveTodayRegistration = false;
            try
            {
                ArchiveDTO archive = null;
                ViewBag.CanRegister = true;
                // IdNum takes precedence over PlasmaCard. If both are empty, archive stays null
                // and the view gets HasArchive false with an empty message.
                if (!string.IsNullOrEmpty(ids.IdNum))
                {
                    archive = ServiceManagerFactory.CreateArchiveService(this.UserGuid).GetArchiveByIdNum(ids.IdNum);
                }
                else if (!string.IsNullOrEmpty(ids.PlasmaCard))
                {
                    archive = ServiceManagerFactory.CreateArchiveService(this.UserGuid).GetArchiveByPlasmaCard(ids.PlasmaCard);
                }

                if (archive != null)
                {
                    // A deferred donor only gets a message: model.Archive stays the empty model
                    // and CanRegister stays false.
                    if (archive.PlasmaStatus == PlasmaStatusEnum.DEFERRED)
                    {
                        ErrorMsg = "该浆员被永拒，无法注射。";
                    }
                    else
                    {
                        model.Archive = ModelTransfer.ArchiveTransfer(archive);
                        var appointment = ServiceManagerFactory.CreateAppointmentService(this.UserGuid).GetAppointmentByArchiveId(model.Archive.Id);
                        //获取上次注射信息
                        InjectInfoDTO lastinjectinfo = null;
                        // For this station code the latest record is the one with the newest
                        // InjectDate. Everywhere else it is the one with the highest InjectTimes.
                        if (ConfigHelper.StationCode == "44017")
                        {
                            lastinjectinfo = ServiceManagerFactory.CreateInjectInfoService(this.UserGuid).GetInjectInfoByArchiveId(model.Archive.Id).OrderByDescending(e => e.InjectDate).FirstOrDefault();
                        }
                        else
                        {
                            lastinjectinfo = ServiceManagerFactory.CreateInjectInfoService(this.UserGuid).GetInjectInfoByArchiveId(model.Archive.Id).OrderByDescending(e => e.InjectTimes).FirstOrDefault();
                        }
                        //检查是否有预约信息
                        if (appointment != null && !appointment.HandleFlag)
                        {
                            // An appointment dated in the future sets a message, but its unit,
                            // dose, type and vaccine are still copied into the form, and
                            // registration stays allowed.
                            if (DateTime.Today < appointment.AppointmentDate)
                            {
                                ErrorMsg = $"未到预约注射时间，预约注射时间为{Extensions.ToDateString(appointment.AppointmentDate, "yyyy-MM-dd")}";
                            }
                            model.Unit = appointment.Unit;
                            model.Dose = appointment.Dose;
                            model.Type = appointment.Type;
                            model.VaccineId = appointment.VaccineId;
                            model.AppointmentId = appointment.Id;
                            model.AppointmentDate = appointment.AppointmentDate;
                        }
                        else
                        {
                            // With no unhandled appointment, the form fields keep their defaults.
                            ErrorMsg = "此次打针没有预约";
                        }

                        //检查当天是否已经录入免疫信息
                        var existinjectinfo = ServiceManagerFactory.CreateInjectInfoService(this.UserGuid).IsExistInjectInfoThatDay(model.Archive.Id);
                        // This check runs after the appointment check, so a blocking same-day
                        // message replaces any appointment message. The setting decides between
                        // blocking, where CanCreate is set false, and a separate warning in
                        // ErrorMsg2 that leaves ErrorMsg alone.
                        if (existinjectinfo)
                        {
                            if (ServiceManagerFactory.CreateSettingService(UserGuid).GetBoolValue(SettingKeyEnum.SYS_ALLOW_ONLY_ONCE_REGISTRATION_EVERY_DAY))
                            {
                                ErrorMsg = "该浆员今日已录入免疫信息，不允许再次录入";
                                ViewBag.CanCreate = false;
                            }
                            else
                            {
                                ViewBag.ErrorMsg2 = new List<string>() { "该浆员今日已录入免疫信息." };
                            }
                        }

                        if (lastinjectinfo != null)
                        {
                            // Unless UnCleanInjectTimes is on, the count wraps at the vaccine's
                            // Times. For example, with Times 3, a last count of 3 resets to 0 and
                            // the form proposes 1, while a last count of 2 proposes 3. With the
                            // flag on, 3 becomes 4.
                            if (!ConfigHelper.UnCleanInjectTimes)
                            {
                                //如果上次注射次数为最大数，则注射次数重置为0
                                if (lastinjectinfo.InjectTimes >= lastinjectinfo.VaccineDto.Times)
                                {
                                    lastinjectinfo.InjectTimes = 0;
                                }
                            }
                            model.InjectTimes = lastinjectinfo.InjectTimes + 1;
                        }
                        else
                        {
                            model.InjectTimes = 1;
                        }
                        // Set even when a message was produced above, so HasArchive is true for
                        // any archive that is not deferred.
                        CanRegister = true;
                    }
                }
            }
            catch (PersonalInfoNotFoundException)
            {
                // Both not-found cases give the same message. Other exceptions are not caught
                // here.
                ErrorMsg = "没有人员相关信息，请先新建档案。";
            }
            catch (ArchiveNotFoundException)
            {
                ErrorMsg = "没有人员相关信息，请先新建档案。";
            }

            ViewBag.HasArchive = CanRegister;
            ViewBag.ErrorMsg = ErrorMsg;
            return View(model);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Create(InjectInfoModel model)
        {
            // ExpiredDate is overwritten with the current time on every save, whatever the form
            // posted.
            model.ExpiredDate = DateTime.Now;
            var dto = ModelTransfer.InjectInfoTransfer(model);
            // The branch comes from the logged-in user's department, not from the form.
            dto.BranchCode = User.User.DeptCode;
            ServiceManagerFactory.CreateInjectInfoService(UserGuid).CreateInjectInfo(dto);

            ViewBag.ErrorMsg = "新建成功";
            // After saving, the form re-renders with a fresh model and an empty archive, ready for
            // the next entry.
            model = new InjectInfoModel() { Archive = new ArchiveModel() };

            return View(model);
        }

        public ActionResult Edit(Guid id)
        {
            var dto = ServiceManagerFactory.CreateInjectInfoService(this.UserGuid).GetInjectInfoById(id);
            var model = ModelTransfer.InjectInfoTransfer(dto);
            model.ShowDoctorInjectInfo = ServiceManagerFactory.CreateSettingService(this.UserGuid).GetBoolValue(SettingKeyEnum.SYS_SHOW_DOCTOR_INJECT_INFO);
            // HasArchive is set only when the record has an archive; otherwise it stays unset.
            if (dto.ArchiveDto != null)
            {
                ViewBag.HasArchive = true;
            }
            var vaccines = ServiceManagerFactory.CreateVaccineService(Guid.Empty).GetAllVaccines();
            ViewBag.categories = vaccines.Select(e => new { id = e.Id, name = e.Name });
            return View(model);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Edit(InjectInfoModel model)
        {
            // After the update, the redirect carries the success message to Index through
            // TempData.
            ServiceManagerFactory.CreateInjectInfoService(this.UserGuid).UpdateInjectInfo(ModelTransfer.InjectInfoTransfer(model));
            TempData["ErrorMsg"] = "修改成功";
            return RedirectToAction("Index");
        }

        public ActionResult RepositoryVaccinesList(Guid? repositoryId, Guid categoryId, string repositoryName)
        {
            try
            {
                // categoryId is looked up as a vaccine, and that vaccine's name is then matched
                // against inventory goods in the repository named by repositoryName.
                var category = ServiceManagerFactory.CreateVaccineService(this.UserGuid).GetVaccineById(categoryId);
                var goodsname = category.Name;
                // Each option's value is the inventory detail Id, and its text joins goods group,
                // batch and producer with hyphens.
                var items = ServiceManagerFactory.CreateInventoryService(Guid.Empty).GetInventoryDetailByGoodsAndRepositoryName(goodsname, repositoryName).Select(e =>
                    new SelectListItem()
                    {
                        Value = e.Id.ToString(),
                        Text = $"{e.Goods.GoodsGroup.Name}-{e.Batch}-{e.Goods.Producer.Name}"
                    });
                var list = items.ToList();
                return Json(list, JsonRequestBehavior.AllowGet);
            }
            catch (NotFoundException)
            {
                // A vaccine or inventory that is not found returns JSON null instead of an error.
                return Json(null, JsonRequestBehavior.AllowGet);
            }
        }

        public ActionResult GetinjectTime(Guid archiveId, Guid vaccineId)
        {
            var service = ServiceManagerFactory.CreateInjectInfoService(this.UserGuid);
            var vaccine = ServiceManagerFactory.CreateVaccineService(this.UserGuid).GetVaccineById(vaccineId);
            // The vaccine's Type narrows the history, and the method takes whatever record the
            // service returns first.
            var lastinjectinfo = service.GetInjectInfoByArchiveId(archiveId, vaccine.Type).FirstOrDefault();
            if (lastinjectinfo == null)
            {
                return Json(null, JsonRequestBehavior.AllowGet);
            }
            // The count is raised by one to stand for the current injection, with no reset against
            // the vaccine's Times as in Create. The change lives only in this copy sent back as
            // JSON.
            lastinjectinfo.InjectTimes = lastinjectinfo.InjectTimes+1;//current
            var injectinfo = ModelTransfer.InjectInfoTransfer(lastinjectinfo);
            return Json(injectinfo, JsonRequestBehavior.AllowGet);
        }
    }
}
