/*
 * An MVC controller for purchasing stock-in bills: listing, creating, auditing, editing and
 * deleting them. Every action gets a repository-in service from ServiceManagerFactory for the
 * current UserGuid, and ModelTransfer converts between view models and DTOs in both directions.
 * Creation and editing go through the duplicate-detail check before anything is saved. Auditing is
 * serialized through the shared WebApiApplication.ReviewLock flag, which the GET Audit action also
 * reads to show a busy message.
 */
using CALNELIA.DTO.Plasma.Materials;
using CALNELIA.Redis;
using CALNELIA.Service;
using CALNELIA.Utility;
using CALNELIA.Utility.Exception;
using CALNELIA.Web.Areas.Material.Models;
using CALNELIA.Web.Controllers;
using CALNELIA.Web.Models;
using System;
using System.Web.Mvc;
using CALNELIA.Utility.Enum;

namespace CALNELIA.Web.Areas.Material.Controllers
{
    public class PurchasingInController : MaterialBaseController
    {
        /// <summary>
        /// Lists only bills of the Purchasing type, paged by Offset and Limit and filtered by
        /// criteria and date range; the service reports the unpaged match count through the out
        /// parameter.
        /// </summary>
        public ActionResult Index(QueryWithBillNumModel model)
        {
            int total;
            var ins = ServiceManagerFactory.CreateRepositoryInService(UserGuid).GetRepositoryIns(
                    RepositoryInTypeEnum.Purchasing,
                    model.Crteria,
                    model.From,
                    model.To,
                    model.Offset,
                    model.Limit,
                    out total);
            model.Total = total;
            ViewBag.Models = ModelTransfer.RepositoryInsTransfer(ins);
            ViewBag.QueryModel = model;
            // The query model is also put in TempData so the next request can read these filter
            // and paging values.
            TempData["QueryWithBillNumModel"] = model;
            return View();
        }


        /// <summary>
        /// Pre-fills a new bill with the current user as creator and handler, the main repository,
        /// and the current time for every date field.
        /// </summary>
        public ActionResult Create()
        {
            try
            {
                var model = new RepositoryInModel()
                {
                    Creator = User.User.Name,
                    Handler = User.User.Name,
                    IsMain = true,
                    RepositoryId = ServiceManagerFactory.CreateRepositoryService(UserGuid).GetMainRepo().Id,
                    AuditingDate = DateTime.Now,
                    InDate = DateTime.Now,
                    ReviewDate = DateTime.Now,
                    Updated = DateTime.Now,
                    Created = DateTime.Now,
                    RepositoryInDetails = new System.Collections.Generic.List<RepositoryInDetailModel>()
                };
                // GetMainRepo throws when no main repository exists or more than one does; both
                // cases fall through to a view with no model and an error message.
                return View(model);
            }
            catch (NotFoundMainRepositoryException ex)
            {
                ViewBag.ErrorMsg = "未设置主仓库";
            }
            catch (MoreThanOneMainRepositoryException ex)
            {
                ViewBag.ErrorMsg = "主仓库只能有一个";
            }
            return View();
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Create(RepositoryInModel model)
        {
            if (ModelState.IsValid)
            {
                // Rejects a bill whose details repeat the same material and batch number; the
                // posted model is returned so the user keeps their input.
                if (!model.CheckDuplicateDetail())
                {
                    ViewBag.ErrorMsg = @"请勿在同一订单内添加同物资同批号的记录。";
                    return View(model);
                }
                var dto = ModelTransfer.RepositoryInTransfer(model);
                // The bill number is "CGRK", the date as yyMMdd, then a daily counter from Redis
                // padded to at least three digits, so counter 7 gives "007" and counter 1234 gives
                // "1234".
                dto.BillNum = $"CGRK{DateTime.Now.ToDateString("yyMMdd")}{CacheHelper.GetInstance().GetAutoDailyIncrease("PurchasingIn", DatabaseIndexEnum.AutoIncrease):000}";
                dto.AuditingDate = DateTime.Now;
                dto.InDate = model.InDate;
                dto.Updated = DateTime.Now;
                dto.ReviewDate = DateTime.Now;
                dto.Created = DateTime.Now;
                // The type is always Purchasing here, whatever the posted model held.
                dto.Type = RepositoryInTypeEnum.Purchasing;//All created by front end is purchasing 
                foreach (var detail in dto.RepositoryInDetails)
                {
                    detail.Updated = DateTime.Now;
                }
                var isCreated = ServiceManagerFactory.CreateRepositoryInService(UserGuid).CreateRepositoryIn(dto);
                if (isCreated)
                {
                    return RedirectToAction("Index");
                }
            }
            // Reached when validation fails or the service reports it did not create the bill.
            return View(model);
        }

        /// <summary>
        /// locked is set by the POST Audit redirect; the busy message shows only if the lock is
        /// still held when this page loads.
        /// </summary>
        public ActionResult Audit(Guid? id, bool locked = false)
        {
            if (id == null)
            {
                ViewBag.ErrorMsg = @"无效的入库单号";
            }
            else
            {
                if (locked && WebApiApplication.ReviewLock)
                {
                    ViewBag.ErrorMsg = @"有其它审批正在操作，请稍后重新审核";
                }
                else
                {
                    try
                    {
                        // A missing or unloadable bill is caught below and shown as an invalid
                        // bill number.
                        var dto = ServiceManagerFactory.CreateRepositoryInService(UserGuid).GetRepositoryIn(id.Value);
                        var model = ModelTransfer.RepositoryInTransfer(dto);
                        return View(model);
                    }
                    catch (Exception ex)
                    {
                        ViewBag.ErrorMsg = "无效的入库单号";
                    }
                }
            }
            return View();
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Audit(RepositoryInModel model)
        {
            // An empty Id skips auditing and just redirects to the list.
            if (model.Id != Guid.Empty)
            {
                string errMsg = string.Empty;
                // If another audit holds the lock, redirect back to the GET page with locked=true
                // instead of waiting.
                if (WebApiApplication.ReviewLock)
                {
                    return RedirectToAction("Audit", new { model.Id, locked = true });
                }
                var isAudited = false;
                // The flag is cleared in finally, so it is released even when the service throws,
                // including exception types not caught here.
                WebApiApplication.ReviewLock = true;
                try
                {
                    isAudited = ServiceManagerFactory.CreateRepositoryInService(UserGuid)
                                    .AuditRepositoryIn(model.Id, User.User.Name);
                }
                catch (RepositoryInAuditedException ex)
                {
                    Log.Error(ex);
                    errMsg = "该订单已经审核。";
                }
                catch (InvenstoryShortageException ex)
                {
                    Log.Warn(ex);
                    errMsg = "该订单物资中有项目超出库存，请核对后再审批。";
                }
                finally
                {
                    WebApiApplication.ReviewLock = false;
                }
                // Covers both caught exceptions and a plain false from the service; in that last
                // case errMsg stays empty.
                if (!isAudited)
                {
                    ViewBag.ErrorMsg = errMsg;
                    // The view is rebuilt from the stored bill, not from the posted model, so it
                    // shows its current state.
                    var model1 = ServiceManagerFactory.CreateRepositoryInService(UserGuid).GetRepositoryIn(model.Id);
                    model = ModelTransfer.RepositoryInTransfer(model1);
                    return View(model);
                }
            }
            return RedirectToAction("Index");
        }

        public ActionResult Edit(Guid? id)
        {
            try
            {
                // Shows the duplicate-detail message that POST Edit passes through TempData across
                // its redirect.
                ViewBag.ErrorMsg = TempData.ContainsKey("DuplicateMessage") ? TempData["DuplicateMessage"]:string.Empty;
                if (id != null)
                {
                    var dto = ServiceManagerFactory.CreateRepositoryInService(UserGuid).GetRepositoryIn(id.Value);
                    var model = ModelTransfer.RepositoryInTransfer(dto);
                    return View(model);
                }
                else
                {
                    ViewBag.ErrorMsg = @"无效的入库单号";
                }

            }
            catch (Exception ex)
            {
                ViewBag.ErrorMsg = @"无效的入库单号";
            }
            return View();
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Edit(RepositoryInModel model)
        {
            if (ModelState.IsValid)
            {
                // Unlike Create, a duplicate here redirects to GET Edit, so the form reloads the
                // stored bill and the posted changes are dropped.
                if (!model.CheckDuplicateDetail())
                {
                    TempData["DuplicateMessage"] = @"请勿在同一订单内添加同物资同批号的记录。";
                    return RedirectToAction("Edit", new {model.Id});
                }
                var dto = ModelTransfer.RepositoryInTransfer(model);
                // Only the Updated timestamps are refreshed; other dates and the bill number come
                // from the posted model.
                dto.Updated = DateTime.Now;
                foreach (var detail in dto.RepositoryInDetails)
                {
                    detail.Updated = DateTime.Now;
                }
                var isUpdated = ServiceManagerFactory.CreateRepositoryInService(UserGuid).UpdateRepositoryIn(dto);
                if (isUpdated)
                {
                    return RedirectToAction("Index");
                }
            }
            return View(model);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Delete(Guid id)
        {
            string errMsg = string.Empty;
            // On success the user returns to the list; otherwise the Delete view is rendered.
            var isDeleted = ServiceManagerFactory.CreateRepositoryInService(UserGuid).DeleteRepositoryIn(id);
            if (isDeleted)
            {
                return RedirectToAction("Index");
            }
            else
            {
                ViewBag.ErrorMsg = errMsg;
                return View();
            }
        }

        /// <summary>
        /// Overrides the base controller's ViewPower with this controller's permission key.
        /// </summary>
        public override string ViewPower => "PurchasingInView";
    }
}
