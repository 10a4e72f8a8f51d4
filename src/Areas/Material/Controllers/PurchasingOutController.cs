/*
 * Handles purchasing-out stock bills: a paged list, creation with a generated bill number,
 * editing, and auditing. Create and Edit both reject posted details that fail
 * CheckDuplicateDetail, convert the view model with ModelTransfer, stamp timestamps and pass the
 * result to the repository-out service. Audit relies on the application-wide
 * WebApiApplication.ReviewLock flag so that only one audit runs at a time. A POST that finds the
 * flag set redirects to the GET Audit with locked=true, and that page shows a busy message.
 */
namespace CALNELIA.Web.Areas.Material.Controllers
{
    using CALNELIA.DTO;
    using CALNELIA.DTO.Plasma.Materials;
    using CALNELIA.Redis;
    using CALNELIA.Service;
    using CALNELIA.Utility;
    using CALNELIA.Utility.Enum;
    using CALNELIA.Utility.Exception;
    using CALNELIA.Web.Areas.Material.Models;
    using CALNELIA.Web.Models;
    using System;
    using System.Web.Mvc;

    /// <summary>
    /// 采购出库
    /// </summary>
    public class PurchasingOutController : MaterialBaseController
    {
        public override string ViewPower => "PurchasingOutView";

        public ActionResult Index(QueryWithBillNumModel model)
        {
            int count;
            // The query is limited to the PurchasingOut type. The out count is the total number of
            // matches, not the page size, so the view can page with Offset and Limit.
            var result = ServiceManagerFactory.CreateRepositoryOutService(UserGuid).GetRepositoryOuts(RepositoryOutTypeEnum.PurchasingOut, model.Crteria, model.From, model.To, model.Offset, model.Limit, out count);

            model.Total = count;

            ViewBag.Models = ModelTransfer.RepositoryOutsTransfer(result);
            // The query model goes back to the view with Total filled in, so the filter and paging
            // controls keep their values.
            ViewBag.QueryModel = model;

            return View();
        }

        public ActionResult Create()
        {
            // Creator and handler default to the current user and the repository to the main one.
            // All dates start at now, and the empty detail list lets the view render with no rows.
            var model = new RepositoryOutModel()
            {
                Creator = User.User.Name,
                Handler = User.User.Name,
                IsMain = true,
                RepositoryId = ServiceManagerFactory.CreateRepositoryService(UserGuid).GetMainRepo().Id,
                AuditingDate = DateTime.Now,
                OutDate = DateTime.Now,
                Updated = DateTime.Now,
                Created = DateTime.Now,
                RepositoryOutDetails = new System.Collections.Generic.List<RepositoryOutDetailModel>()
            };

            return View(model);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Create(RepositoryOutModel model)
        {

            if (ModelState.IsValid)
            {
                // On a duplicate, the view is re-rendered directly with the message, so the posted
                // data is kept on the form.
                if (!model.CheckDuplicateDetail())
                {
                    ViewBag.ErrorMsg = "请勿在同一订单内添加同物资同批号的记录。";
                    return View(model);
                }

                var input = ModelTransfer.RepositoryOutTransfer(model);


                // The bill number is a fixed prefix, the current date as yyMMdd, and a counter
                // from the cache helper padded to at least three digits. For example, counter 7
                // becomes 007, while 1234 stays 1234 because the format pads but never truncates.
                input.BillNum = string.Format("CGCK{0}{1:000}", DateTime.Now.ToDateString("yyMMdd"), CacheHelper.GetInstance().GetAutoDailyIncrease("PurchasingOut", DatabaseIndexEnum.MaterialPurchasingOut));

                input.AuditingDate = DateTime.Now;
                // An OutDate before the year 2000, such as an unbound default whose year is 1,
                // counts as unset and is replaced with now.
                input.OutDate = model.OutDate.Year < 2000 ? DateTime.Now : model.OutDate;
                input.Created = DateTime.Now;
                input.Updated = DateTime.Now;
                // The type is forced here, whatever was posted.
                input.Type = RepositoryOutTypeEnum.PurchasingOut;

                foreach (var item in input.RepositoryOutDetails)
                {
                    item.Updated = DateTime.Now;
                }

                var result = ServiceManagerFactory.CreateRepositoryOutService(UserGuid).CreateRepositoryOut(input);

                // If the service returns false, control falls through and the form is re-rendered
                // with no error message.
                if (result)
                {
                    return RedirectToAction("Index");
                }
            }

            return View(model);
        }

        public ActionResult Audit(Guid? id, bool locked = false)
        {
            if (id != null)
            {
                // locked is only true after the POST Audit redirect. If the lock has been released
                // since then, the bill loads normally.
                if (locked && WebApiApplication.ReviewLock)
                {
                    ViewBag.ErrorMsg = "有其它审批正在操作，请稍后重新审核";
                }
                else
                {
                    try
                    {
                        var result = ServiceManagerFactory.CreateRepositoryOutService(UserGuid).GetRepositoryOut((Guid)id);

                        var model = ModelTransfer.RepositoryOutTransfer(result);

                        return View(model);
                    }
                    catch (Exception)
                    {
                        ViewBag.ErrorMsg = "无效的出库单号";
                    }
                }
            }
            else
            {
                ViewBag.ErrorMsg = "无效的出库单号";
            }

            return View();
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Audit(RepositoryOutModel model)
        {
            // An empty Id skips auditing and goes straight back to the list.
            if (model.Id != Guid.Empty)
            {
                var msg = string.Empty;

                if (WebApiApplication.ReviewLock)
                {
                    return RedirectToAction("Audit", new { id = model.Id, locked = true });
                }

                bool check = false;

                // The flag is set before the try so the finally block clears it even when an
                // exception not caught here escapes.
                WebApiApplication.ReviewLock = true;

                try
                {
                    //审核并扣减库存
                    check = ServiceManagerFactory.CreateRepositoryOutService(UserGuid).AuditRepositoryOut(model.Id, User.User.Name);
                }
                catch (RepositoryOutAuditedException rex)
                {
                    Log.Error(rex);
                    msg = "该订单已经审核。";
                }
                catch (InvenstoryShortageException sex)
                {
                    Log.Warn(sex);
                    msg = "该订单物资中有项目超出库存，请核对后再审批。";
                }
                finally
                {
                    WebApiApplication.ReviewLock = false;
                }

                // check stays false either when the service returns false, leaving msg empty, or
                // when a caught exception sets msg. The stored bill is then reloaded instead of
                // re-showing the posted model.
                if (!check)
                {
                    ViewBag.ErrorMsg = msg;
                    var result = ServiceManagerFactory.CreateRepositoryOutService(UserGuid).GetRepositoryOut(model.Id);
                    model = ModelTransfer.RepositoryOutTransfer(result);
                    return View(model);
                }

            }

            return RedirectToAction("Index");
        }

        public ActionResult Edit(Guid? id)
        {
            try
            {
                // This message comes from the duplicate check in POST Edit. Reading it through
                // TempData consumes it.
                ViewBag.ErrorMsg = TempData.ContainsKey("DuplicateMessage") ? TempData["DuplicateMessage"] : string.Empty;

                if (id != null)
                {

                    var result = ServiceManagerFactory.CreateRepositoryOutService(UserGuid).GetRepositoryOut((Guid)id);

                    var model = ModelTransfer.RepositoryOutTransfer(result);

                    return View(model);
                }
                else
                {
                    ViewBag.ErrorMsg = "无效的出库单号";
                }
            }
            catch (Exception)
            {
                ViewBag.ErrorMsg = "无效的出库单号";
            }

            return View();
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Edit(RepositoryOutModel model)
        {
            if (ModelState.IsValid)
            {
                if (!model.CheckDuplicateDetail())
                {
                    // The redirect makes GET Edit reload the stored bill, so the rejected changes
                    // are discarded rather than re-shown.
                    TempData["DuplicateMessage"] = "请勿在同一订单内添加同物资同批号的记录。";
                    return RedirectToAction("Edit", new { model.Id });
                }

                var input = ModelTransfer.RepositoryOutTransfer(model);

                // Unlike Create, only Updated is stamped here. Bill number, type and the other
                // dates come from the posted model as they are.
                input.Updated = DateTime.Now;

                foreach (var item in input.RepositoryOutDetails)
                {
                    item.Updated = DateTime.Now;
                }

                var result = ServiceManagerFactory.CreateRepositoryOutService(UserGuid).UpdateRepositoryOut(input);

                if (result)
                {
                    return RedirectToAction("Index");
                }
            }

            return View(model);
        }
    }
}
