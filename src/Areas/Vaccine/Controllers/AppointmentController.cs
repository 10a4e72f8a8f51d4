/*
 * Serves the vaccine appointment pages: a paged, filtered list, a create form that first looks up
 * a donor archive, an edit form, and a JSON check for an existing same-day appointment. Every
 * action gets a fresh service from ServiceManagerFactory for the current UserGuid, and the
 * services do the data work. Messages reach views through ViewBag.ErrorMsg, except after an edit.
 * There the result is put in TempData["Message"] so it survives the redirect, and Index reads it
 * back. Unit and dose values entered on create or edit are also saved as configuration entries.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.WebPages;

using CALNELIA.DTO.Plasma.Vaccine;
using CALNELIA.Utility.Enum;
using CALNELIA.Service;
using CALNELIA.Web.Areas.Regist.Models;
using CALNELIA.Web.Areas.Vaccine.Models;
using CALNELIA.Web.Models;
using CALNELIA.DTO.Plasma.PersonalInfo;
using CALNELIA.Utility.Exception;

namespace CALNELIA.Web.Areas.Vaccine.Controllers
{
    public class AppointmentController : CALNELIA.Web.Controllers.BaseController
    {
        /// <summary>
        /// Fixed power name that this controller supplies to BaseController through the override.
        /// </summary>
        public override string ViewPower
        {
            get
            {
                return "Appointment";
            }
        }

        public ActionResult Index(QueryVaccineModel model)
        {
            // The service fills totalCount through the out parameter with the full match count,
            // while dtos holds only the page chosen by Offset and Limit.
            var totalCount = 0;
            var dtos = ServiceManagerFactory.CreateAppointmentService(UserGuid).GetAppointment(model.From, model.To, model.Crteria, offset: model.Offset, limit: model.Limit, total: out totalCount, station: model.Station, plasmaType: model.PlasmaTypeValue,plasmaCard:model.CardSn);
            ViewBag.Appointments = ModelTransfer.AppointmentsTransfer(dtos);
            // Copied onto the query model so the view has the full count to build paging from.
            model.Total = totalCount;
            ViewBag.QueryModel = model;

            model.ShowStation = true;
            // Holds the update result that the Edit post stores before redirecting here; it is an
            // empty string when no message was left.
            ViewBag.ErrorMsg = TempData.ContainsKey("Message") ? TempData["Message"] : string.Empty;
            return View();
        }

        public ActionResult Create(IdsModel ids)
        {
            var model = new AppointmentModel();
            model.Archive = new ArchiveModel();
            bool hasArchive = false;
            // Invalid ids render a blank form with an empty Archive and skip the lookup, so none
            // of the ViewBag flags below are set.
            if (!ids.Valid)
            {
                return View(model);
            }
            string msg = string.Empty;
            ViewBag.AlreadyHaveTodayRegistration = false;
            try
            {
                ViewBag.CanRegister = true;
                ArchiveDTO personalInfo = null;
                // IdNum takes precedence, and PlasmaCard is used only when IdNum is empty. If both
                // are empty, personalInfo stays null, no message is set and HasArchive stays
                // false.
                if (!string.IsNullOrEmpty(ids.IdNum))
                {
                    personalInfo = ServiceManagerFactory.CreateArchiveService(UserGuid).GetArchiveByIdNum(ids.IdNum);
                }
                else if (!string.IsNullOrEmpty(ids.PlasmaCard))
                {
                    personalInfo = ServiceManagerFactory.CreateArchiveService(UserGuid).GetArchiveByPlasmaCard(ids.PlasmaCard);
                }

                if (personalInfo != null)
                {
                    // A Forbid status blocks booking: the message is set and the archive is not
                    // loaded, so HasArchive stays false.
                    if (personalInfo.PlasmaStatus==PlasmaStatusEnum.Forbid)
                    {
                        msg = "该浆员被永拒，无法预约。";
                    }
                    else
                    {
                        var archiveModel = ModelTransfer.ArchiveTransfer(personalInfo);
                        model.Archive = archiveModel;
                        model.ArchiveId = archiveModel.Id;
                        hasArchive = true;
                    }

                }
            }
            catch (PersonalInfoNotFoundException)
            {
                msg = "没有人员相关信息，请先新建档案。";
            }
            catch (ArchiveNotFoundException)
            {
                msg = "没有人员相关信息，请先新建档案。";
            }


            ViewBag.HasArchive = hasArchive;
            ViewBag.ErrorMsg = msg;
            return View(model);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Create(AppointmentModel model)
        {
            var dto = new AppointmentDTO
            {
                AppointmentDate = model.AppointmentDate,
                VaccineId = model.VaccineId,
                Type = model.Type,
                Dose = model.Dose,
                Unit = model.Unit,
                ArchiveId = model.ArchiveId,
                Creator = User.UserName,
                BranchCode = User.User.DeptCode
            };
            // Unit and dose are stored as configuration entries before the booking is attempted,
            // so they are recorded even when the booking is later blocked or fails. A dose of 0
            // counts as not given.
            if (!string.IsNullOrWhiteSpace(dto.Unit))
            {
                ServiceManagerFactory.CreateConfigurationService(UserGuid).AddConfiguration(ConfigurationGroupEnum.IntakeUnitNameConfiguration, dto.Unit.ToString());
            }

            if (dto.Dose!=0)
            {
                ServiceManagerFactory.CreateConfigurationService(UserGuid).AddConfiguration(ConfigurationGroupEnum.VaccineDosagePresetConfiguration, dto.Dose.ToString());
            }

            // The setting is read as a string and parsed. Enum.TryParse accepts a member name or a
            // numeric string. An unparseable value, including an empty one, shows a configuration
            // error and nothing is saved.
            var vaccinesAppointmentEnumValue = ServiceManagerFactory.CreateSettingService(base.UserGuid).GetStringValue(SettingKeyEnum.VaccinesAppointment.ToString());
            VaccinesAppointmentEnum vaccinesAppointmentEnum;
            if(!Enum.TryParse(vaccinesAppointmentEnumValue, out vaccinesAppointmentEnum))
            {
                ViewBag.ErrorMsg = "未配置正确的疫苗预约方案，请联系管理员！";
            }
            else
            {
                string warningMsg = string.Empty;
                // Unlimited leaves warningMsg empty, so the appointment is saved. AfterInject sets
                // a warning, so nothing is saved. Any other parsed value also leaves warningMsg
                // empty and saves.
                switch (vaccinesAppointmentEnum)
                {
                    case VaccinesAppointmentEnum.Unlimited:
                        break;
                    case VaccinesAppointmentEnum.AfterInject:
                        warningMsg = "当天未进行注射，无法进行预约操作！";
                        break;
                }
                if (string.IsNullOrWhiteSpace(warningMsg))
                {
                    var appointment = ServiceManagerFactory.CreateAppointmentService(UserGuid).AddAppointment(dto);
                    // A null result from AddAppointment is reported as a failed creation.
                    if(appointment!=null)
                    {
                        ViewBag.ErrorMsg = "新建成功";
                    }
                    else
                    {
                        ViewBag.ErrorMsg = "新建失败";
                    }
                }
                else
                {
                    ViewBag.ErrorMsg = warningMsg;
                }
            }
            // The posted model is replaced with an empty one so the form renders cleared, and only
            // the message carries over.
            model = new AppointmentModel
            {
                Archive = new ArchiveModel()
            };
            return View(model);
        }

        public ActionResult Edit(Guid id)
        {
            var appointmentDto = ServiceManagerFactory.CreateAppointmentService(UserGuid).GetAppointment(id);

            var model = ModelTransfer.AppointmentTransfer(appointmentDto);
            return View(model);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Edit(AppointmentModel model)
        {
            // Only these fields go to Update; Creator and ArchiveId are not copied from the posted
            // model.
            var dto = new AppointmentDTO
            {
                Id = model.Id,
                VaccineId = model.VaccineId,
                AppointmentDate = model.AppointmentDate,
                Type = model.Type,
                Dose = model.Dose,
                Unit = model.Unit,
                BranchCode = User.User.DeptCode
            };
            if (!string.IsNullOrWhiteSpace(dto.Unit))
            {
                ServiceManagerFactory.CreateConfigurationService(UserGuid).AddConfiguration(ConfigurationGroupEnum.IntakeUnitNameConfiguration, dto.Unit.ToString());
            }

            if (dto.Dose != 0)
            {
                ServiceManagerFactory.CreateConfigurationService(UserGuid).AddConfiguration(ConfigurationGroupEnum.VaccineDosagePresetConfiguration, dto.Dose.ToString());
            }

            // Update's boolean result picks the TempData message, which survives the redirect
            // below and is shown by Index.
            var flag = ServiceManagerFactory.CreateAppointmentService(UserGuid).Update(dto);
            if (flag)
            {
                TempData["Message"] = "更新成功";
            }
            else
            {
                TempData["Message"] = "更新失败";
            }
            model = new AppointmentModel
            {
                Archive = new ArchiveModel()
            };
            ViewBag.ErrorMsg = "更新成功";
            return RedirectToAction("Index");
        }

        /// <summary>
        /// Maps the DTO field by field into a model. Archive and Vaccine are left null.
        /// </summary>
        private AppointmentModel GetAppointment(Guid id)
        {
            var dto = ServiceManagerFactory.CreateAppointmentService(UserGuid).GetAppointment(id);
            var appointment = new AppointmentModel
            {
                Id = dto.Id,
                VaccineId = dto.VaccineId,
                Type = dto.Type,
                Dose = dto.Dose,
                Unit = dto.Unit,
                Creator = dto.Creator,
                HandleFlag = dto.HandleFlag,
                AppointmentDate = dto.AppointmentDate,
                BranchCode = dto.BranchCode
            };

            return appointment;
        }

        /// <summary>
        /// Returns JSON true when the archive already has an appointment on the calendar day of
        /// appointmentDate, otherwise false.
        /// </summary>
        public ActionResult CheckAppointment(string archiveId,string appointmentDate)
        {
            var exists = false;
            // new Guid throws FormatException when archiveId is not a valid GUID string.
            var appointments = ServiceManagerFactory.CreateAppointmentService(UserGuid).GetAppointments(new Guid(archiveId));
            // Only the .Date parts are compared, so a booking at 09:30 matches a request for the
            // same day at any time. AsDateTime gives the default DateTime when the string won't
            // parse, and a null list yields false.
            if(appointments!=null&& appointments.Any(a=>a.AppointmentDate.Date== appointmentDate.AsDateTime().Date))
            {
                exists = true;
            }
            return Json(exists);
        }
    }
}
