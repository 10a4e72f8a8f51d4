/*
 * Lists, creates and edits material categories through a category service built per request from
 * UserGuid. Index passes the query's criteria, date range and paging to the service, writes the
 * total count back onto the query model, and hands the converted rows and the query model to the
 * view through ViewBag. Create and Edit convert between CategoryModel and the service DTO with
 * ModelTransfer. When the service throws during either action, the posted form is returned with an
 * error message instead of redirecting.
 */
using System;
using System.Web;
using System.Web.Mvc;
using CALNELIA.Web.Areas.Material.Models;
using CALNELIA.Utility.Exception;
using CALNELIA.Service;
using CALNELIA.Web.Models;

namespace CALNELIA.Web.Areas.Material.Controllers
{
    public class CategoryController : MaterialBaseController
    {
        public ActionResult Index(QueryWithoutCrteriaModel model)
        {
            var count = 0;
            // The out parameter fills count. Unlike the goods and producer lists, the From and To
            // posted in the query are passed through unchanged.
            var categories = ServiceManagerFactory.CreateCategoryService(UserGuid).GetCategories(model.Crteria, model.From, model.To, model.Offset, model.Limit, out count);
            model.Total = count;
            ViewBag.Models = ModelTransfer.CategoriesTransfer(categories);
            ViewBag.QueryModel = model;
            return View();
        }

        public ActionResult Create()
        {
            return View();
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Create(CategoryModel model)
        {
            var msg = string.Empty;
            try
            {
                if (model != null)
                {
                    var dto = ModelTransfer.CategoryTransfer(model);
                    // Both timestamps are set from server-local time on creation only; Edit sets
                    // neither.
                    dto.Created = DateTime.Now;
                    dto.Updated = DateTime.Now;
                    ServiceManagerFactory.CreateCategoryService(UserGuid).Create(dto);
                }
            }
            catch (CategoryNotFoundException)
            {
                msg = "分类编码,分类编码名字已存在,不能重复";
                ViewBag.ErrorMsg = msg;
                return View(model);
            }

            return RedirectToAction("Index");
        }

        public ActionResult Edit(Guid id)
        {
            try
            {
                var category = ServiceManagerFactory.CreateCategoryService(UserGuid).Get(id);

                return View(ModelTransfer.CategoryTransfer(category));

            }
            catch (CategoryNotFoundException)
            {
                return RedirectToAction("Index");
            }
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Edit(CategoryModel model)
        {
            var msg = string.Empty;
            try
            {
                if (model != null)
                {
                    var dto = ModelTransfer.CategoryTransfer(model);
                    var r = ServiceManagerFactory.CreateCategoryService(UserGuid).Update(dto);

                    // A false result from Update skips this redirect and redisplays the posted
                    // form without any message.
                    if (r)
                    {
                        return RedirectToAction("Index");
                    }
                }
            }
            catch (CategoryNotFoundException)
            {
                 msg = "分类编码,分类编码名字已存在,不能重复";
                ViewBag.ErrorMsg = msg;
                return View(model);
            }
            return View(model);
        }

        public override string ViewPower
        {
            get { return "CategoryView"; }
        }
    }
}
