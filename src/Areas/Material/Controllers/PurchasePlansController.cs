/*
 * Handles the list, create, edit and audit pages for purchase plans in the Material area. Each
 * action gets a purchase plan service for the current user from ServiceManagerFactory and uses
 * ModelTransfer to convert between the page model and the business model in both directions.
 * Create gives a new plan a bill number built from today's date and a counter kept in the cache.
 * Audit uses the shared WebApiApplication.ReviewLock flag so that a second audit posted while one
 * is running is sent back to the audit page instead of reaching the service.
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
    /// <summary>
    /// 采购计划
    /// </summary>
    public class PurchasePlansController : MaterialBaseController
    {
        /// <summary>
        /// Permission name this controller returns in place of the base class's ViewPower.
        /// </summary>
        public override string ViewPower
        {
            get { return "PurchasePlanView"; }
        }

        /// <summary>
        /// 采购计划
        /// </summary>
        /// <returns></returns>
        public ActionResult Index(QueryWithBillNumModel model)
        {
            // The service fills total through the out parameter; it is copied into model.Total so
            // the view can page over the whole result, not only the Offset/Limit slice.
            int total;
            var purchasePlans = ServiceManagerFactory.CreatePurchasePlanService(UserGuid).
                GetPurchasePlans(model.Crteria, model.From, model.To, model.Offset, model.Limit, out total);
            model.Total = total;
            ViewBag.Models = ModelTransfer.PurchasePlansTransfer(purchasePlans);
            ViewBag.QueryModel = model;
            return View();
        }

        /// <summary>
        /// 添加
        /// </summary>
        public ActionResult Create()
        {
            // The current user is filled in as both creator and planner, and both dates start at
            // the current time.
            var model = new PurchasePlanModel()
            {
                Creator = User.User.Name,
                Planner = User.User.Name,
                Created = DateTime.Now,
                PlanningDate = DateTime.Now
            };

            return View(model);
        }

        /// <summary>
        /// 添加
        /// </summary>
        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult Create(PurchasePlanModel model)
        {
            if (ModelState.IsValid)
            {
                //获取业务模型
                var purchasePlan = ModelTransfer.PurchasePlanTransfer(model);
                // The number is "CGJH", then the date as yyMMdd, then the cache counter for key
                // "PurchasePlan" padded to at least three digits, so a counter of 7 gives "007"
                // and 1234 prints in full.
                purchasePlan.BillNum = string.Format("CGJH{0}{1:000}", DateTime.Now.ToDateString("yyMMdd"),
                       CacheHelper.GetInstance().GetAutoDailyIncrease("PurchasePlan", DatabaseIndexEnum.AutoIncrease));
                purchasePlan.Updated = DateTime.Now;
                purchasePlan.AuditingDate = DateTime.Now;

                //明细修改时间
                foreach (var purchasePlanDetail in purchasePlan.PurchasePlanDetails)
                {
                    // Every detail line gets the same update time as its header.
                    purchasePlanDetail.Update = DateTime.Now;
                }

                var newPurchasePlan = ServiceManagerFactory.
                    CreatePurchasePlanService(UserGuid).CreatePurchasePlan(purchasePlan);
                return RedirectToAction("Index");
            }
            // Reached only when validation fails, so the posted values are shown again.
            return View(model);
        }

        /// <summary>
        /// 更新
        /// </summary>
        public ActionResult Edit(Guid? id)
        {
            // A missing id and any exception while loading both end in the same error message and
            // a view with no model.
            if (id != null)
            {
                try
                {
                    var purchasePlan = ServiceManagerFactory.
                        CreatePurchasePlanService(UserGuid).GetPurchasePlan(id.Value);

                    //获取到前端模型
                    var model = ModelTransfer.PurchasePlanTransfer(purchasePlan);

                    return View(model);
                }
                catch (Exception)
                {
                    ViewBag.ErrorMsg = "无效的采购单号";
                    return View();
                }
            }


            ViewBag.ErrorMsg = "无效的采购单号";
            return View();
        }

        /// <summary>
        /// 更新
        /// </summary>
        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult Edit(PurchasePlanModel model)
        {
            if (ModelState.IsValid)
            {
                //获取业务模型
                var purchasePlan = ModelTransfer.PurchasePlanTransfer(model);
                purchasePlan.Updated = DateTime.Now;
                purchasePlan.AuditingDate = DateTime.Now;

                //明细修改时间
                foreach (var purchasePlanDetail in purchasePlan.PurchasePlanDetails)
                {
                    purchasePlanDetail.Update = DateTime.Now;
                }

                var bol = ServiceManagerFactory.CreatePurchasePlanService(UserGuid).
                    UpdatePurchasePlan(purchasePlan);

                // When the service returns false, execution falls through and the form is shown
                // again with the posted values.
                if (bol)
                {
                    return RedirectToAction("Index");
                }
            }
            return View(model);
        }

        /// <summary>
        /// 审核
        /// </summary>
        public ActionResult Audit(Guid? id, bool locked = false)
        {
            if (id != null)
            {
                // locked is true only when the POST action redirected here because the flag was
                // set; if the flag has been cleared by now, the plan loads normally.
                if (locked && WebApiApplication.ReviewLock)
                {
                    ViewBag.ErrorMsg = "有其它审批正在操作，请稍后重新审核";
                }
                else
                {
                    try
                    {
                        var purchasePlan = ServiceManagerFactory.
                            CreatePurchasePlanService(UserGuid).GetPurchasePlan(id.Value);

                        var model = ModelTransfer.PurchasePlanTransfer(purchasePlan);

                        return View(model);
                    }
                    catch (Exception)
                    {
                        ViewBag.ErrorMsg = "无效的采购单号";
                        return View();
                    }
                }
            }
            else
            {
                ViewBag.ErrorMsg = "无效的采购单号";
            }

            // Reached with a null id or while the lock is still held; either way the view gets no
            // model.
            return View();
        }

        /// <summary>
        /// 审核
        /// </summary>
        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult Audit(PurchasePlanModel model)
        {
            // An empty Id skips the audit and goes straight back to the list.
            if (model.Id != Guid.Empty)
            {
                if (WebApiApplication.ReviewLock)
                {
                    // Another audit holds the flag, so the user is sent to the GET action with
                    // locked=true, which shows the wait message.
                    return RedirectToAction("Audit",new {id=model.Id,locked=true});
                }
                bool bol = false;
                WebApiApplication.ReviewLock = true;
                try
                {
                    bol = ServiceManagerFactory.CreatePurchasePlanService(UserGuid).
                    AuditPurchasePlan(model.Id, User.User.Name);
                }
                finally
                {
                    // The finally block clears the flag even if the service throws, so later
                    // audits are not blocked.
                    WebApiApplication.ReviewLock = false;
                }
               
                if (!bol)
                {
                    // A failed audit reopens the audit page for the same plan.
                    return RedirectToAction("Audit",new { id=model.Id});
                }
            }
            return RedirectToAction("Index");
        }

    }
}
