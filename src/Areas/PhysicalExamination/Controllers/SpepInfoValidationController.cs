/*
 * Lists registrations from the Spep validation query, shows one registration for review, and
 * records a validation result. Index and Create read filters or an id, call the registration
 * service, map entities to RegistrationModel and hand them to the view through ViewBag. Save sends
 * the result to the service and stores a message and success flag in TempData. It then redirects
 * to Index, which moves those TempData values into ViewBag so the outcome shows after the
 * redirect.
 */
using CALNELIA.DTO.Plasma;
using CALNELIA.Service;
using CALNELIA.Utility.Enum;
using CALNELIA.Utility.Exception;
using CALNELIA.Web.Areas.PhysicalExamination.Models;
using CALNELIA.Web.Areas.Regist.Models;
using CALNELIA.Web.Models;
using System;
using System.Collections.Generic;
using System.Web.Mvc;

namespace CALNELIA.Web.Areas.PhysicalExamination.Controllers
{
    public class SpepInfoValidationController : PhysicalExamBaseController
    {
        public override string ViewPower { get; } = "SpepInfoValidation";
        public ActionResult Index(ModifiedViewModel model)
        {
            // The service returns the matching total through this out parameter, separately from
            // the page of rows selected by Offset and Limit.
            int count;
            var registrations = ServiceManagerFactory.CreateRegistrationService(UserGuid).GetSpepValidationRegistration(model.Crteria, model.From, model.To, model.Offset, model.Limit, out count, model.CardSn, model.Station);
            IList<RegistrationModel> list = new List<RegistrationModel>();
            foreach (var entity in registrations)
            {
                list.Add(ModelTransfer.RegistrationTransfer(entity));
            }
            model.Total = count;
            // Save sets these TempData entries just before redirecting here, so reading them after
            // the redirect is what shows its outcome.
            ViewBag.ErrorMsg = TempData["ErrorMsg"];
            ViewBag.CreateSuccessed = TempData["CreateSuccessed"];
            ViewBag.Registrations = list;
            ViewBag.QueryModel = model;
            return View();
        }

        public ActionResult Create(Guid id)
        {
            // Starts empty so the view still gets a non-null registration when the id matches
            // nothing.
            RegistrationModel registration = new RegistrationModel();
            ModifiedPlasmaStatusModel model = new ModifiedPlasmaStatusModel();
            var RegintrationInfo = ServiceManagerFactory.CreateRegistrationService(UserGuid).GetRegistrationId(id);
            if (RegintrationInfo != null)
            {
                registration = (ModelTransfer.RegistrationTransfer(RegintrationInfo));
            }
            ViewBag.ErrorMsg = TempData["ErrorMsg"];
            ViewBag.CreateSuccessed = TempData["CreateSuccessed"];
            ViewBag.Registration = registration;
            ViewBag.Modified = model;
            return View();
        }

        public ActionResult Save(ExamValidationModel model)
        {
            try
            {
                // For these two results the submitted RejectReason is replaced by a fixed text;
                // any other result passes the form's reason through unchanged.
                if (model.Result == ExamInfoValidationResultEnum.血清不合格 || model.Result == ExamInfoValidationResultEnum.费用未付)
                {
                    model.RejectReason = "蛋白电泳结果不合格";
                }

                var success = ServiceManagerFactory.CreateRegistrationService(UserGuid).ValidateSpepInfo(model.RegistrationId, model.Result, model.RejectReason);

                if (success)
                {
                    TempData["ErrorMsg"] = "审核成功";
                    TempData["CreateSuccessed"] = true;
                }
                else
                {
                    TempData["ErrorMsg"] = "审核失败，请重新尝试提交，如果多次失败，请联系管理员。";
                    TempData["CreateSuccessed"] = false;
                }
            }
            catch (NoRegistrationException)
            {
                TempData["ErrorMsg"] = "找不到对应的登记信息。";
                TempData["CreateSuccessed"] = false;
            }

            return SaveAutoRedirect("Index");
        }
    }
}
