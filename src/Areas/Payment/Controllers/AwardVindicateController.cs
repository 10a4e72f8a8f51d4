/*
 * Lists, creates, edits and deletes award/vindicate fee records through the award vindicate
 * service, and converts between service DTOs and view models with ModelTransfer. Each write action
 * stores a result message in TempData and redirects to Index. Index then moves that message into
 * ViewBag.ErrorMsg next to the converted list and the query model.
 */
using CALNELIA.DTO.User;
using CALNELIA.Web.Areas.Payment.Models;
using CALNELIA.Web.Models;
using CALNELIA.Service;
using System;
using System.Collections.Generic;
using System.Web.Mvc;
using CALNELIA.Utility.Exception;

namespace CALNELIA.Web.Areas.Payment.Controllers
{
    public class AwardVindicateController : CALNELIA.Web.Controllers.BaseController
    {
        /// <summary>
        /// Gives the base controller this controller's permission name.
        /// </summary>
        public override string ViewPower { get; } = "AwardVindicate";

        public ActionResult Index(QueryAwardVindicateModel model)
        {
            int total;
            // The query model's filters default to -1 when no value is bound, and they go to the
            // service unchanged. The out parameter total is later copied into model.Total.
            var list = ServiceManagerFactory.CreateAwardVindicateService(UserGuid).GetAllAwardVindicates(model.Offset, model.Limit, out total, model.ArchiveCreatedYears, model.AwardYears, model.AwardTimes, model.Status);
            var bloodsamples = new List<AwardVindicateModel>();
            foreach (AwardVindicateDTO o in list)
            {
                bloodsamples.Add(ModelTransfer.AwardVindicateTransfer(o));
            }
            // TempData holds the message across the redirect from Create, Edit, Update or Delete.
            // Reading it through the indexer marks it for removal, so it shows only once.
            if (TempData.ContainsKey("Message"))
            {
                ViewBag.ErrorMsg = TempData["Message"];
            }
            model.Total = total;
            ViewBag.AwardVindicate = bloodsamples;
            ViewBag.QueryModel = model;

            return View();
        }

        public ActionResult Create()
        {
            var model = new AwardVindicateModel();
            return View(model);
        }

        [HttpPost]
        public ActionResult Create(AwardVindicateModel model)
        {
            var DTO = ModelTransfer.AwardVindicateTransfer(model);
            // On create, the creator and the updater are both the current user.
            DTO.CreatorId = this.UserGuid;
            DTO.UpdaterId = this.UserGuid;
            var success = ServiceManagerFactory.CreateAwardVindicateService(UserGuid).CreateAwardVindicate(DTO);
            if (success)
            {
                TempData["Message"] = "新建成功";
            }
            else
            {
                TempData["Message"] = "新建失败";
            }
            return RedirectToAction("Index");
        }

        public ActionResult Edit(Guid id)
        {
            try
            {
                // A missing record throws NoAwardVindicateException instead of returning null.
                // That sends the user back to the list with a message instead of an empty form.
                var model = ServiceManagerFactory.CreateAwardVindicateService(UserGuid).GetAwardVindicate(id);
                return View(ModelTransfer.AwardVindicateTransfer(model));
            }
            catch (NoAwardVindicateException)
            {
                TempData["Message"] = "很遗憾,这条记录消失了";
            }
            return RedirectToAction("Index");
        }

        [HttpPost]
        public ActionResult Update(AwardVindicateModel model)
        {
            var DTO = ModelTransfer.AwardVindicateTransfer(model);
            // The outcome comes only from the service's boolean. The user sees it as the TempData
            // message on the list after the redirect.
            var success = ServiceManagerFactory.CreateAwardVindicateService(UserGuid).UpdateAwardVindicate(DTO);
            if (success)
            {
                TempData["Message"] = "修改成功";
            }
            else
            {
                TempData["Message"] = "修改失败";
            }
            return RedirectToAction("Index");
        }

        /// <summary>
        /// Runs on a POST carrying an anti-forgery token; the result message shows on the list.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Delete(Guid id)
        {
            // Runs only after the anti-forgery token on the POST is checked.
            var success = ServiceManagerFactory.CreateAwardVindicateService(UserGuid).DeleteAwardVindicate(id);
            if (success)
            {
                TempData["Message"] = "删除成功";
            }
            else
            {
                TempData["Message"] = "删除失败";
            }
            return RedirectToAction("Index");

        }
    }
}
