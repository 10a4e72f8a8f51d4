/*
 * Handles department requisition records, stored as repository-in records of type KSLY: listing
 * them, creating them, editing them and auditing them. Each action builds or loads a
 * RepositoryInModel and converts it with ModelTransfer. It then calls a repository-in service
 * created for the current UserGuid. Creation stamps a bill number taken from a daily counter in
 * the cache. Auditing is guarded by the application-wide WebApiApplication.ReviewLock flag, which
 * the POST sets, holds across the service call and clears in finally. The GET audit page reports
 * "busy" when redirected with locked=true while that flag is still set.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using CALNELIA.DTO.Plasma.Materials;
using CALNELIA.Redis;
using CALNELIA.Service;
using CALNELIA.Utility.Enum;
using CALNELIA.Web.Areas.Material.Models;
using CALNELIA.Web.Controllers;
using CALNELIA.Web.Models;
using CALNELIA.Utility;
using NLog;
using CALNELIA.Utility.Exception;

namespace CALNELIA.Web.Areas.Material.Controllers
{
    /// <summary>
    /// 领用单据 
    /// </summary>
    public class DeptInController : MaterialBaseController
    {
        public override string ViewPower
        {
            get { return "DeptInView"; }
        }

        /// <summary>
        /// 首页
        /// </summary>
        /// <returns></returns>
        public ActionResult Index(QueryWithBillNumModel model)
        {
            int total;
            // The service returns one Offset/Limit page of KSLY records between From and To,
            // filtered by Crteria. The full match count comes back through the out parameter and
            // is stored on the model for paging.
            var data = ServiceManagerFactory.CreateRepositoryInService(UserGuid)
            .GetRepositoryIns(RepositoryInTypeEnum.KSLY, model.Crteria, model.From, model.To, model.Offset, model.Limit, out total);
            model.Total = total;
            ViewBag.Models = ModelTransfer.RepositoryInsTransfer(data);
            ViewBag.QueryModel = model;
            return View();
        }

        /// <summary>
        /// 新建页面显示
        /// </summary>
        /// <returns></returns>
        public ActionResult Create()
        {
            //默认值
            var model = new RepositoryInModel()
            {
                Creator = User.User.Name,
                Handler = User.User.Name,
                IsMain = true,
                AuditingDate = DateTime.Now,
                InDate = DateTime.Now,
                ReviewDate = DateTime.Now,
                Updated = DateTime.Now,
                Created = DateTime.Now,
                RepositoryInDetails = new List<RepositoryInDetailModel>()
            };
            // The default repository is looked up by the user's department code. Any failure is
            // swallowed, leaving RepositoryId at its default so the form still renders.
            try
            {
                //仓库
                var rep = ServiceManagerFactory.CreateRepositoryService(UserGuid).GetRepositoryByDeptCode(User.User.DeptCode);
                model.RepositoryId = rep.Id;
            }
            catch (Exception)
            { }

            return View(model);
        }

        /// <summary>
        /// 新建保存
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Create(RepositoryInModel model)
        {
            if (ModelState.IsValid)
            {
                // Per the message, CheckDuplicateDetail returns false when two detail lines share
                // the same material and batch number. The posted form is then redisplayed
                // unchanged.
                if (!model.CheckDuplicateDetail())
                {
                    ViewBag.ErrorMsg = "请勿在同一订单内添加同物资同批号的记录。";
                    return View(model);
                }
                // The bill number is "BMCK", then six yyMMdd date digits, then the "DeptIn" daily
                // counter padded to three digits. For example, counter 7 gives "BMCK" + date +
                // "007"; counters above 999 simply widen the number.
                var dto = ModelTransfer.RepositoryInTransfer(model);
                //单号
                dto.BillNum = string.Format("BMCK{0}{1:000}", DateTime.Now.ToDateString("yyMMdd"), CacheHelper.GetInstance().GetAutoDailyIncrease("DeptIn", DatabaseIndexEnum.BillNum));
                dto.AuditingDate = DateTime.Now;
                // A posted InDate before year 2000, such as an unbound DateTime of year 1, is
                // replaced with the current time.
                dto.InDate = model.InDate.Year < 2000 ? DateTime.Now : model.InDate;
                dto.Updated = DateTime.Now;
                dto.ReviewDate = DateTime.Now;
                dto.Created = DateTime.Now;
                // Type is forced to KSLY whatever was posted, so the record appears in this
                // controller's Index.
                dto.Type = RepositoryInTypeEnum.KSLY;
                //更新明细的最后修改时间
                foreach (var item in dto.RepositoryInDetails)
                {
                    item.Updated = DateTime.Now;
                }
                //服务调用
                bool flag = ServiceManagerFactory.CreateRepositoryInService(UserGuid).CreateRepositoryIn(dto);

                // When the service returns false, control falls through and the form is shown
                // again with the posted data.
                if (flag)
                {
                    return RedirectToAction("Index");
                }
            }

            return View(model);
        }

        /// <summary>
        /// 编辑页面显示
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ActionResult Edit(Guid? id)
        {
            // Picks up the duplicate-detail message that the Edit POST leaves in TempData before
            // redirecting here.
            ViewBag.DuplicateMessage = TempData.ContainsKey("DuplicateMessage") ? TempData["DuplicateMessage"] : string.Empty;
            if (id.HasValue)
            {
                try
                {
                    // Any exception while loading or converting the record shows "invalid bill
                    // number" and renders the view without a model.
                    var dto = ServiceManagerFactory.CreateRepositoryInService(UserGuid).GetRepositoryIn(id.Value);
                    var model = ModelTransfer.RepositoryInTransfer(dto);
                    return View(model);
                }
                catch (Exception)
                {
                    ViewBag.ErrorMsg = "无效的单号";
                }
            }
            else
            {
                ViewBag.ErrorMsg = "无效的单号";
            }

            return View();
        }

        /// <summary>
        /// 编辑保存
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Edit(RepositoryInModel model)
        {
            if (ModelState.IsValid)
            {
                if (!model.CheckDuplicateDetail())
                {
                    // Unlike Create, this redirects to the Edit GET. The form is therefore
                    // reloaded from the stored record and the posted changes are discarded.
                    TempData["DuplicateMessage"] = "请勿在同一订单内添加同物资同批号的记录。";
                    return RedirectToAction("Edit", new { id = model.Id });
                }
                var dto = ModelTransfer.RepositoryInTransfer(model);
                dto.Updated = DateTime.Now;
                //更新明细的最后修改时间
                foreach (var item in dto.RepositoryInDetails)
                {
                    item.Updated = DateTime.Now;
                }
                bool flag = ServiceManagerFactory.CreateRepositoryInService(UserGuid).UpdateRepositoryIn(dto);
                if (flag)
                {
                    return RedirectToAction("Index");
                }
            }

            return View(model);
        }

        /// <summary>
        /// 审核页面显示
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ActionResult Audit(Guid? id, bool locked = false)
        {
            if (id.HasValue)
            {
                // locked=true comes from the Audit POST redirect. The busy message appears only if
                // the flag is still set; otherwise the record loads normally.
                if (locked && WebApiApplication.ReviewLock)
                {
                    ViewBag.ErrorMsg = "有其它审批正在操作，请稍后重新审核";
                }
                else
                {
                    try
                    {
                        var dto = ServiceManagerFactory.CreateRepositoryInService(UserGuid).GetRepositoryIn(id.Value);
                        var model = ModelTransfer.RepositoryInTransfer(dto);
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

        /// <summary>
        /// 审核保存
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Audit(RepositoryInModel model)
        {
            // An empty Id skips auditing entirely and goes straight to Index.
            if (model.Id != Guid.Empty)
            {
                string message = string.Empty;
                // If another audit holds the flag, this one redirects back to the audit page with
                // locked=true instead of waiting.
                if (WebApiApplication.ReviewLock)
                {
                    return RedirectToAction("Audit", new { id = model.Id, locked = true });
                }

                bool flag = false;
                // The flag is set before the service call. The finally block clears it even when
                // an exception not caught here propagates.
                WebApiApplication.ReviewLock = true;
                try
                {

                    // The audit is recorded under the current user's name.
                    flag = ServiceManagerFactory.CreateRepositoryInService(UserGuid).AuditRepositoryIn(model.Id, User.User.Name);
                }
                catch (RepositoryInAuditedException exp)
                {
                    Log.Error(exp);
                    message = "该订单已经审核。";
                }
                catch (InvenstoryShortageException exp)
                {
                    Log.Warn(exp);
                    message = "该订单物资中有项目超出库存，请核对后再审批。";
                }
                finally
                {
                    WebApiApplication.ReviewLock = false;
                }

                // flag stays false when a caught exception set a message, or when the service
                // returned false, in which case the message is empty. The record is reloaded so
                // the view shows its stored state rather than the posted model.
                if (!flag)
                {
                    ViewBag.ErrorMsg = message;
                    var dto = ServiceManagerFactory.CreateRepositoryInService(UserGuid).GetRepositoryIn(model.Id);
                    model = ModelTransfer.RepositoryInTransfer(dto);
                    return View(model);
                }
            }

            return RedirectToAction("Index");
        }

    }
}
