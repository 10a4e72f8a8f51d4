/*
 * Handles scrap bills, which are repository-out records fixed to RepositoryOutTypeEnum.Scrap,
 * through list, create, edit and audit actions. Create and Edit POST both reject a bill whose
 * details repeat a material with the same batch, using CheckDuplicateDetail. Create redisplays the
 * form directly in that case. Edit instead redirects to GET Edit and carries the message in
 * TempData, which GET Edit copies into ViewBag.ErrorMsg. Audit declines to start while the
 * application-wide WebApiApplication.ReviewLock flag is set. On failure it reloads the bill from
 * the service so the page shows its stored state.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using CALNELIA.DTO.Plasma.Materials;
using CALNELIA.Redis;
using CALNELIA.Service;
using CALNELIA.Utility;
using CALNELIA.Utility.Enum;
using CALNELIA.Utility.Exception;
using CALNELIA.Web.Areas.Material.Models;
using CALNELIA.Web.Controllers;
using CALNELIA.Web.Models;

namespace CALNELIA.Web.Areas.Material.Controllers
{
    public class ScrapController : MaterialBaseController
    {
        // GET: Material/Scrap
        public ActionResult Index(QueryWithBillNumModel model)
        {
            int recordCount;
            // The type filter limits the shared repository-out store to scrap bills. The total
            // match count comes back through recordCount and is stored on the query model for
            // paging.
            var repositoryOuts = ServiceManagerFactory.CreateRepositoryOutService(UserGuid)
                                     .GetRepositoryOuts(
                                                        RepositoryOutTypeEnum.Scrap,
                                                        model.Crteria,
                                                        model.From,
                                                        model.To,
                                                        model.Offset,
                                                        model.Limit,
                                                        out recordCount
                                                       );
            model.Total = recordCount;
            ViewBag.Models = repositoryOuts.RepositoryOutsTransfer();
            ViewBag.QueryModel = model;
            return View();
        }

        public ActionResult Create()
        {
            // Prefills the form with the current user's name as both creator and handler and the
            // current time for every date. The detail list starts empty so the view can add rows.
            var model = new RepositoryOutModel
                        {
                            Creator = User.User.Name,
                            Handler = User.User.Name,
                            IsMain = true,
                            AuditingDate = DateTime.Now,
                            OutDate = DateTime.Now,
                            Updated = DateTime.Now,
                            Created = DateTime.Now,
                            RepositoryOutDetails = new List<RepositoryOutDetailModel>()
                        };
            try
            {
                // If the user id is not a valid Guid, Guid.Parse throws and the empty catch leaves
                // UserId at its default, so the form still renders.
                model.UserId = Guid.Parse(User.User.Id);
            }
            catch (Exception) { }
            return View(model);
        }

        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult Create(RepositoryOutModel model)
        {
            if (ModelState.IsValid)
            {
                if (!model.CheckDuplicateDetail())
                {
                    ViewBag.ErrorMsg = "请勿在同一订单内添加同物资同批号的记录。";
                    return View(model);
                }
                var dto = model.RepositoryOutTransfer();
                // The bill number is "BF", then the yyMMdd-formatted date, then the cache counter
                // keyed "Scrap" padded to three digits. For example, a counter of 7 gives the date
                // digits followed by 007. The :000 format only pads, so a counter of 1234 keeps
                // all four digits.
                dto.BillNum = string.Format("BF{0}{1:000}", DateTime.Now.ToDateString("yyMMdd"), CacheHelper.GetInstance().GetAutoDailyIncrease("Scrap", DatabaseIndexEnum.Metadata));
                dto.AuditingDate = DateTime.Now;
                // A posted OutDate before year 2000, such as the default value from an empty
                // field, is treated as unset and replaced by the current time.
                dto.OutDate = (model.OutDate.Year < 2000) ? DateTime.Now : model.OutDate;
                dto.Updated = DateTime.Now;
                dto.Created = DateTime.Now;
                // Type is set on the server so the saved bill matches the Scrap filter that Index
                // uses.
                dto.Type = RepositoryOutTypeEnum.Scrap;
                foreach (var repositoryOutDetail in dto.RepositoryOutDetails)
                {
                    repositoryOutDetail.Updated = DateTime.Now;
                }
                var success = ServiceManagerFactory.CreateRepositoryOutService(UserGuid).CreateRepositoryOut(dto);
                if (success)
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
                // Picks up the message left by a rejected Edit POST. Reading a TempData entry
                // marks it for removal, so the message appears once.
                ViewBag.ErrorMsg = TempData.ContainsKey("DuplicateMessage") ? TempData["DuplicateMessage"] : string.Empty;
                if (id.HasValue)
                {
                    var dto = ServiceManagerFactory.CreateRepositoryOutService(UserGuid).GetRepositoryOut(id.Value);
                    var model = dto.RepositoryOutTransfer();
                    try
                    {
                        model.UserId = Guid.Parse(User.User.Id);
                    }
                    catch (Exception) { }
                    return View(model);
                }
                // Reached when no id was supplied. It shares the empty view and invalid-bill
                // message used when loading or converting the bill throws.
                ViewBag.ErrorMsg = "无效的单号";
            }
            catch (Exception)
            {
                ViewBag.ErrorMsg = "无效的单号";
            }
            return View();
        }

        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult Edit(RepositoryOutModel model)
        {
            if (ModelState.IsValid)
            {
                if (!model.CheckDuplicateDetail())
                {
                    // The message goes in TempData rather than ViewBag because only TempData
                    // survives the redirect. The redirect reloads the stored bill, so the posted
                    // changes are not shown again.
                    TempData["DuplicateMessage"] = "请勿在同一订单内添加同物资同批号的记录。";
                    return RedirectToAction("Edit", new { id = model.Id });
                }
                var dto = model.RepositoryOutTransfer();
                dto.Updated = DateTime.Now;
                foreach (var repositoryOutDetail in dto.RepositoryOutDetails)
                {
                    repositoryOutDetail.Updated = DateTime.Now;
                }
                var success = ServiceManagerFactory.CreateRepositoryOutService(UserGuid).UpdateRepositoryOut(dto);
                if (success)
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
                    var model = dto.RepositoryOutTransfer();
                    return View(model);
                }
                ViewBag.ErrorMsg = "无效的单号";
            }
            catch (Exception)
            {
                ViewBag.ErrorMsg = "无效的单号";
            }
            return View();
        }

        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult Audit(RepositoryOutModel model)
        {
            // An empty Id means no bill was posted, so the action goes straight back to Index.
            if (model.Id != Guid.Empty)
            {
                var msg = string.Empty;
                // While another audit has set the flag, the user is sent back to the audit page
                // with locked=true instead of waiting.
                if (WebApiApplication.ReviewLock)
                {
                    return RedirectToAction("Audit", new { id = model.Id, locked = true });
                }
                var success = false;
                WebApiApplication.ReviewLock = true;
                try
                {
                    // Only the already-audited and inventory-shortage exceptions are turned into
                    // messages. Any other exception propagates once the finally block has cleared
                    // the flag.
                    success = ServiceManagerFactory.CreateRepositoryOutService(UserGuid)
                                  .AuditRepositoryOut(model.Id, User.User.Name);
                }
                catch (RepositoryOutAuditedException roae)
                {
                    Log.Error(roae);
                    msg = "该订单已经审核。";
                }
                catch (InvenstoryShortageException ves)
                {
                    Log.Warn(ves);
                    msg = "该订单物资中有项目超出库存，请核对后再审批。";
                }
                finally
                {
                    // Clearing the flag in finally keeps any exception, caught or not, from
                    // leaving later audits blocked.
                    WebApiApplication.ReviewLock = false;
                }
                // A false return without an exception leaves msg empty. In either case the bill is
                // reloaded so the view shows stored values rather than posted ones.
                if (!success)
                {
                    ViewBag.ErrorMsg = msg;
                    var dto = ServiceManagerFactory.CreateRepositoryOutService(UserGuid).GetRepositoryOut(model.Id);
                    model = dto.RepositoryOutTransfer();
                    return View(model);
                }
            }
            return RedirectToAction("Index");
        }

        public override string ViewPower { get { return "ScrapView"; } }
    }
}
