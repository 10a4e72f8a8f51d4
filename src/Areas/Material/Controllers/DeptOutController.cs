/*
 * Lists, creates, edits and audits department stock-out bills through the repository-out service;
 * saved bills are given the department type, which the list query filters on. Posted forms are
 * checked for repeated item/lot rows, and timestamps are set here rather than taken from the form.
 * Audits are serialized by an application-wide flag that is checked and set under a static lock,
 * so a second audit meanwhile is redirected with a wait message.
 */
using CALNELIA.DTO.Plasma.Materials;
using CALNELIA.Redis;
using CALNELIA.Service;
using CALNELIA.Utility;
using CALNELIA.Utility.Enum;
using CALNELIA.Web.Areas.Material.Models;
using CALNELIA.Web.Models;
using System;
using System.Web.Mvc;

namespace CALNELIA.Web.Areas.Material.Controllers
{
    public class DeptOutController : MaterialBaseController
    {
        public override string ViewPower => "DeptOutView";

        /// <summary>
        /// Static so every instance shares it; it makes only the read-then-set of
        /// WebApiApplication.ReviewLock atomic, not the audit itself.
        /// </summary>
        private static readonly object ReviewLockSync = new object();

        // GET: DeptOut
        public ActionResult Index(QueryWithBillNumModel model)
        {
            // The service fills this with the full match count so the view can page, though at
            // most Limit rows return.
            int total;
            var repositoryOuts = ServiceManagerFactory.CreateRepositoryOutService(UserGuid).GetRepositoryOuts(RepositoryOutTypeEnum.Department,
                    model.Crteria, model.From, model.To, model.Offset, model.Limit, out total);

            model.Total = total;

            ViewBag.Models = ModelTransfer.RepositoryOutsTransfer(repositoryOuts);
            ViewBag.QueryModel = model;

            return View();
        }

        /// <summary>创建出库订单</summary>
        public ActionResult Create()
        {
            // Blank-form defaults: current user as creator and handler, all dates now, and an
            // empty detail list for the view to add rows to.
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

            return View(model);
        }

        /// <summary>创建出库订单</summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Create(RepositoryOutModel model)
        {
            if (ModelState.IsValid)
            {
                // Rejects two rows with the same item and lot number; the form is redisplayed with
                // its entries kept.
                if (!model.CheckDuplicateDetail()) //检查重复
                {
                    ViewBag.ErrorMsg = "请勿在同一订单内添加同物资同批号的记录。";
                    return View(model);
                }
                // Prefix, yyMMdd date, then the cache's per-day counter padded to three digits:
                // counter 7 gives "007", while 1234 stays four digits because the format pads but
                // never truncates.
                var billNum = string.Format("BMTK{0}{1:000}", DateTime.Now.ToDateString("yyMMdd"),
                    CacheHelper.GetInstance().GetAutoDailyIncrease("DeptOut", DatabaseIndexEnum.Number));
                var repositoryOut = ModelTransfer.RepositoryOutTransfer(model);
                repositoryOut.BillNum = billNum;
                repositoryOut.AuditingDate = DateTime.Now;
                // A year before 2000, such as an unset DateTime of year 1, counts as no date and
                // becomes now.
                repositoryOut.OutDate = model.OutDate.Year < 2000 ? DateTime.Now : model.OutDate;
                repositoryOut.Updated = DateTime.Now;
                repositoryOut.Created = DateTime.Now;
                repositoryOut.Type = RepositoryOutTypeEnum.Department;

                foreach (var repositoryOutDetailDto in repositoryOut.RepositoryOutDetails)
                {
                    repositoryOutDetailDto.Updated = DateTime.Now;
                }

                var result = ServiceManagerFactory.CreateRepositoryOutService(UserGuid).CreateRepositoryOut(repositoryOut);
                if (result)
                {
                    return RedirectToAction("Index");
                }
            }
            // Also reached when the service reports failure, which redisplays the form without any
            // message.
            return View(model);
        }

        /// <summary>编辑出库订单</summary>
        public ActionResult Edit(Guid? id)
        {
            try
            {
                // Picks up the duplicate-row message that POST Edit stored before redirecting
                // here.
                ViewBag.ErrorMsg = TempData.ContainsKey("DuplicateMessage") ? TempData["DuplicateMessage"] : string.Empty;

                if (id.HasValue)
                {
                    var repositoryOut = ServiceManagerFactory.CreateRepositoryOutService(UserGuid).GetRepositoryOut(id.Value);
                    var model = ModelTransfer.RepositoryOutTransfer(repositoryOut);
                    return View(model);
                }
                else
                {
                    ViewBag.ErrorMsg = "无效的单号";
                }
            }
            catch (Exception)
            {
                // Any failure loading or converting the bill, including an unknown id, gives the
                // same message and an empty view.
                ViewBag.ErrorMsg = "无效的单号";
            }
            return View();
        }

        /// <summary>编辑出库订单</summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Edit(RepositoryOutModel model)
        {
            if (ModelState.IsValid)
            {
                if (!model.CheckDuplicateDetail()) //检查重复
                {
                    // TempData carries the message across the redirect into GET Edit; the posted
                    // edits are discarded and the stored bill is reloaded.
                    TempData["DuplicateMessage"] = "请勿在同一订单内添加同物资同批号的记录。";
                    return RedirectToAction("Edit", new { model.Id });
                }
                var repositoryOut = ModelTransfer.RepositoryOutTransfer(model);
                repositoryOut.Updated = DateTime.Now;

                foreach (var repositoryOutDetailDto in repositoryOut.RepositoryOutDetails)
                {
                    repositoryOutDetailDto.Updated = DateTime.Now;
                }

                var result = ServiceManagerFactory.CreateRepositoryOutService(UserGuid).UpdateRepositoryOut(repositoryOut);
                if (result)
                {
                    return RedirectToAction("Index");
                }
            }
            return View(model);
        }

        /// <summary>出库审核</summary>
        public ActionResult Audit(Guid? id, bool locked = false)
        {
            if (id.HasValue)
            {
                // locked comes only from the POST Audit redirect; if the flag has cleared since,
                // the bill is shown so the user can retry.
                if (locked && WebApiApplication.ReviewLock)
                {
                    ViewBag.ErrorMsg = "有其它审批正在操作，请稍后重新审核";
                }
                else
                {
                    try
                    {
                        var repositoryInDTO = ServiceManagerFactory.CreateRepositoryOutService(UserGuid).GetRepositoryOut(id.Value);
                        var model = ModelTransfer.RepositoryOutTransfer(repositoryInDTO);
                        return View(model);
                    }
                    catch (Exception)
                    {
                        ViewBag.ErrorMsg = "无效的单号";
                    }
                }
            }
            else
            {
                ViewBag.ErrorMsg = "无效的单号";
            }
            return View();
        }

        /// <summary>出库审核</summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Audit(RepositoryOutModel model)
        {
            if (model.Id != Guid.Empty)
            {
                var msg = string.Empty;
                // Only the check and set are under the lock; the service call runs outside it, and
                // the flag alone keeps other audits out meanwhile.
                lock (ReviewLockSync)
                {
                    if (WebApiApplication.ReviewLock) //其它审批正在操作，本次审批取消，返回提醒页面等待主页面回复
                    {
                        return RedirectToAction("Audit", new { id = model.Id, locked = true });
                    }

                    WebApiApplication.ReviewLock = true;//锁定
                }

                var result = false;
                try
                {
                    result = ServiceManagerFactory.CreateRepositoryOutService(UserGuid).AuditRepositoryOut(model.Id, User.User.Name);
                }
                catch (CALNELIA.Utility.Exception.RepositoryOutAuditedException ex)
                {
                    Log.Error(ex);
                    msg = "该订单已经审核。";
                }
                catch (CALNELIA.Utility.Exception.InvenstoryShortageException sex)
                {
                    Log.Warn(sex);
                    msg = "该订单物资中有项目超出库存，请核对后再审批。";
                }
                finally
                {
                    // Runs on every exit from the try, so the flag is cleared even when an
                    // uncaught exception propagates.
                    WebApiApplication.ReviewLock = false; //释放锁定
                }

                if (!result)
                {
                    // msg stays empty when the service returned false without throwing.
                    ViewBag.ErrorMsg = msg;

                    // Reloads the stored bill instead of the posted model, so the page shows the
                    // saved state.
                    var repositoryInDTO = ServiceManagerFactory.CreateRepositoryOutService(UserGuid).GetRepositoryOut(model.Id);
                    model = ModelTransfer.RepositoryOutTransfer(repositoryInDTO);
                    return View(model);
                }
            }
            // An empty Id skips auditing and lands here too.
            return RedirectToAction("Index");
        }
    }
}
