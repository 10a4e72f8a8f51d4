/*
 * Serves the exam validation workflow: a paged list of registrations to validate, a detail page
 * for one registration, and a save action that records the validation result. Index and Create
 * read ErrorMsg and CreateSuccessed from TempData. Save, and EditExamDataController.SaveExamData
 * for ErrorMsg, set these values before redirecting, so a message set in one request is shown on
 * the next page. The detail page also shows the last modified plasma status of the registration's
 * archive, when one exists.
 */
using CALNELIA.DTO.Plasma;
using CALNELIA.DTO.Plasma.PhysicalInfo;
using CALNELIA.Service;
using CALNELIA.Web.Areas.Regist.Models;
using CALNELIA.Web.Areas.PhysicalExamination.Models;
using CALNELIA.Web.Models;
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using CALNELIA.Utility.Exception;

namespace CALNELIA.Web.Areas.PhysicalExamination.Controllers
{
    public class ExamInfoValidationController : PhysicalExamBaseController
    {
        public override string ViewPower { get; } = "ExamInfoValidation";

        public ActionResult Index(ModifiedViewModel model)
        {
            int count;
            // The service returns one page, selected by Offset and Limit, and writes the total
            // number of matches to count. That total is stored on the query model so the view can
            // page through it.
            IList<RegistrationDTO> registration = ServiceManagerFactory
                .CreateRegistrationService(UserGuid).GetExamValidationRegistration(model.Crteria, model.From, model.To, model.Offset, model.Limit, out count, model.CardSn, model.Station);
            IList<RegistrationModel> list = new List<RegistrationModel>();
            foreach (RegistrationDTO item in registration)
            {
                list.Add(ModelTransfer.RegistrationTransfer(item));
            }
            model.Total = count;
            ViewBag.ErrorMsg = TempData["ErrorMsg"];
            ViewBag.CreateSuccessed = TempData["CreateSuccessed"];
            ViewBag.Registrations = list;
            // The query model goes back to the view so the filter form keeps the values the user
            // searched with.
            ViewBag.QueryModel = model;
            return View();
        }

        public ActionResult Create(Guid id)
        {
            RegistrationModel registration = new RegistrationModel();
            ModifiedPlasmaStatusModel modified = new ModifiedPlasmaStatusModel();
            RegistrationDTO dto = ServiceManagerFactory.CreateRegistrationService(UserGuid)
                     .GetRegistrationId(id);
            // An unknown id leaves the empty RegistrationModel made above, and the status lookup
            // below is skipped.
            if (dto != null)
            {
                registration = ModelTransfer.RegistrationTransfer(dto);
            }
            // The status lookup needs the registration's archive id. A NotFoundException from it
            // is ignored, so the view still gets the empty ModifiedPlasmaStatusModel.
            try
            {
                if (dto != null)
                {
                    ModifiedPlasmaStatusDTO modifiedDto =
                       ServiceManagerFactory.CreateModifiedPlasmaStatusService(UserGuid)
                       .GetLastModifiedPlasmaStatusByArchiveId(dto.Archive.Id);
                    modified = ModelTransfer.ModifiedPlasmaStatusTransfer(modifiedDto);
                }
            }
            catch (NotFoundException)
            {
            }

            ViewBag.ErrorMsg = TempData["ErrorMsg"];
            ViewBag.CreateSuccessed = TempData["CreateSuccessed"];
            ViewBag.Registration = registration;
            ViewBag.Modified = modified;
            return View();
        }

        public ActionResult Save(ExamValidationModel model)
        {
            try
            {
                bool result = ServiceManagerFactory.CreateRegistrationService(UserGuid)
                    .ValidateExamInfo(model.RegistrationId, model.Result, model.RejectReason, model.TimeLimit);
                // A false result and a missing registration both set CreateSuccessed to false, so
                // the next page can tell success from failure without parsing the message text.
                if (result)
                {
                    TempData["ErrorMsg"] = "审核成功";
                    TempData["CreateSuccessed"] = true;
                }
                else
                {
                    TempData["ErrorMsg"] = "审核失败，该浆员已审核，请查正。如未审核，请重新尝试提交，如果多次失败，请联系管理员。";
                    TempData["CreateSuccessed"] = false;
                }
            }
            catch (NoRegistrationException)
            {
                TempData["ErrorMsg"] = "找不到对应的登记信息。";
                TempData["CreateSuccessed"] = false;
            }

            // Every path through Save reaches this redirect, so the TempData values set above are
            // always available to the next request.
            return SaveAutoRedirect("Index");
        }
    }
}
