/*
 * Handles the web screens for consumption bills, which are repository-out records of type Other.
 * Each action gets a repository-out service from ServiceManagerFactory for the current UserGuid
 * and converts between view models and DTOs with ModelTransfer. Create and Edit reject bills that
 * CheckDuplicateDetail flags, stamp timestamps, then save; Create also builds a bill number from
 * the date and a cache counter. Audit passes approval through an application-wide ReviewLock flag
 * and turns the service's audited and shortage exceptions into messages on the re-rendered bill.
 */
using CALNELIA.DTO.Plasma.Materials;
using CALNELIA.Redis;
using CALNELIA.Service;
using CALNELIA.Utility;
using CALNELIA.Utility.Enum;
using CALNELIA.Utility.Exception;
using CALNELIA.Web.Areas.Material.Models;
using System;
using System.Web.Mvc;

namespace CALNELIA.Web.Areas.Material.Controllers
{
    public class ConsumeController : MaterialBaseController
    {
        public ActionResult Index(QueryWithBillNumandBatchModel model)
        {
            int total;
            // Lists only Other-type bills between From and To, filtered by both criteria and paged
            // by Offset and Limit. The service returns the unpaged match count through total,
            // which is stored on the query model for the view.
            var dto = ServiceManagerFactory.CreateRepositoryOutService(UserGuid).GetRepositoryOutsByOutDate(
                RepositoryOutTypeEnum.Other, model.Crteria, model.nCrteria, model.From, model.To, model.Offset, model.Limit, out total);

            model.Total = total;

            ViewBag.Models = CALNELIA.Web.Models.ModelTransfer.RepositoryOutsTransfer(dto);
            ViewBag.QueryModel = model;

            return View();
        }
        public ActionResult Create()
        {
            // Prefills a blank bill with the signed-in user as creator and handler and every date
            // set to now. The detail list starts empty so the view can add lines.
            var model = new RepositoryOutModel
            {
                Creator = User.User.Name,
                Handler = User.User.Name,
                IsMain = true,
                AuditingDate = DateTime.Now,
                OutDate = DateTime.Now,
                Updated = DateTime.Now,
                Created = DateTime.Now,
                RepositoryOutDetails = new System.Collections.Generic.List<RepositoryOutDetailModel>()
            };
            // If the user id is not a valid Guid, the exception is swallowed and UserId keeps its
            // default.
            try
            {
                model.UserId = Guid.Parse(User.User.Id);
            }
            catch (Exception) { }
            return View(model);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Create(RepositoryOutModel model)
        {
            if (ModelState.IsValid)
            {
                // A false result from CheckDuplicateDetail re-renders the form with the message in
                // ViewBag. This works because the response is rendered directly, with no redirect.
                if (!model.CheckDuplicateDetail())
                {
                    ViewBag.DuplicateMessage = "请勿在同一订单内添加同物资同批号的记录。";
                    return View(model);
                }
                var dto = CALNELIA.Web.Models.ModelTransfer.RepositoryOutTransfer(model);
                // The bill number is XH, then the current date as yyMMdd, then the Consume counter
                // from the Redis cache padded to at least three digits. A counter of 7 gives XH,
                // six date digits and 007, while 1234 keeps all four digits.
                dto.BillNum = string.Format("XH{0}{1:000}", DateTime.Now.ToDateString("yyMMdd"),
                     CALNELIA.Redis.CacheHelper.GetInstance().GetAutoDailyIncrease("Consume", DatabaseIndexEnum.Consume));
                dto.AuditingDate = DateTime.Now;
                // A posted date before the year 2000 is replaced by now; this includes the default
                // DateTime when no date was bound.
                dto.OutDate = model.OutDate.Year < 2000 ? DateTime.Now : model.OutDate;
                dto.Updated = DateTime.Now;
                dto.Created = DateTime.Now;
                // Type is forced to Other, so the saved bill appears in the list that Index shows.
                dto.Type = RepositoryOutTypeEnum.Other;
                foreach (var item in dto.RepositoryOutDetails)
                {
                    item.Updated = DateTime.Now;
                }
                var flag = ServiceManagerFactory.CreateRepositoryOutService(UserGuid).CreateRepositoryOut(dto);
                if (flag)
                {
                    return RedirectToAction("Index");
                }
            }
            return View(model);
        }

        public ActionResult Edit(Guid? id)
        {
            try
            {
                // Picks up the duplicate message that the Edit POST left in TempData before
                // redirecting; a missing or failing id then overwrites it.
                ViewBag.ErrorMsg = TempData.ContainsKey("DuplicateMessage") ? TempData["DuplicateMessage"] : string.Empty;
                if (id.HasValue)
                {
                    var dto = ServiceManagerFactory.CreateRepositoryOutService(UserGuid).GetRepositoryOut(id.Value);
                    var model = CALNELIA.Web.Models.ModelTransfer.RepositoryOutTransfer(dto);
                    return View(model);
                }
                else
                {
                    ViewBag.ErrorMsg = "无效的单号";
                }
            }
            catch (Exception)
            {
                ViewBag.ErrorMsg = "无效的单号";
            }

            return View();
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Edit(RepositoryOutModel model)
        {
            if (ModelState.IsValid)
            {
                // Unlike Create, this sends the message through TempData and redirects to the Edit
                // GET, so the form reloads the stored bill rather than the posted edits.
                if (!model.CheckDuplicateDetail())
                {
                    TempData["DuplicateMessage"] = "请勿在同一订单内添加同物资同批号的记录。";
                    return RedirectToAction("Edit", new { model.Id });
                }
                var dto = CALNELIA.Web.Models.ModelTransfer.RepositoryOutTransfer(model);
                dto.Updated = DateTime.Now;
                foreach (var item in dto.RepositoryOutDetails)
                {
                    item.Updated = DateTime.Now;
                }
                var flag = ServiceManagerFactory.CreateRepositoryOutService(UserGuid).UpdateRepositoryOut(dto);
                if (flag)
                {
                    return RedirectToAction("Index");
                }
            }

            return View(model);
        }

        public ActionResult Audit(Guid? id, bool locked = false)
        {
            try
            {
                if (id.HasValue)
                {
                    var dto = ServiceManagerFactory.CreateRepositoryOutService(UserGuid).GetRepositoryOut(id.Value);
                    var model = CALNELIA.Web.Models.ModelTransfer.RepositoryOutTransfer(dto);

                    return View(model);
                }
                else
                {
                    ViewBag.ErrorMsg = "无效的单号";
                }
            }
            catch (Exception)
            {
                ViewBag.ErrorMsg = "无效的单号";
            }
            return View();
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Audit(RepositoryOutModel model)
        {
            if (model.Id != Guid.Empty)
            {
                string errString = string.Empty;
                // ReviewLock is a static flag that all requests share. While it is set, the user
                // is sent back to the Audit page with locked set to true.
                if (WebApiApplication.ReviewLock == true)
                    return RedirectToAction("Audit", new { model.Id, locked = true });
                bool flag = false;
                WebApiApplication.ReviewLock = true;
                try
                {
                    flag = ServiceManagerFactory.CreateRepositoryOutService(UserGuid).AuditRepositoryOut(model.Id, User.User.Name);
                }
                catch (RepositoryOutAuditedException ex)
                {
                    Log.Error(ex);
                    errString = "该订单已经审核。";
                }
                catch (InvenstoryShortageException ex1)
                {
                    Log.Warn(ex1);
                    errString = "该订单物资中有项目超出库存，请核对后再审批。";
                }
                finally
                {
                    // Clearing the flag in finally releases it even when the service throws an
                    // exception not caught above; that exception still propagates.
                    WebApiApplication.ReviewLock = false;
                }

                // On failure the bill is reloaded from the service, so the page shows its stored
                // state next to the message.
                if (!flag)
                {
                    ViewBag.ErrorMsg = errString;
                    var dto = ServiceManagerFactory.CreateRepositoryOutService(UserGuid).GetRepositoryOut(model.Id);
                    model = CALNELIA.Web.Models.ModelTransfer.RepositoryOutTransfer(dto);
                    return View(model);
                }
            }

            return RedirectToAction("Index");
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Delete(Guid id)
        {
            string errString = string.Empty;
            var flag = ServiceManagerFactory.CreateRepositoryOutService(UserGuid).DeleteRepositoryOut(id);
            if (flag)
            {
                return RedirectToAction("Index");
            }
            else
            {
                ViewBag.ErrorMsg = errString;
                return View();
            }
        }

        public override string ViewPower
        {
            get
            {
                return "ConsumeView";
            }
        }
    }
}
