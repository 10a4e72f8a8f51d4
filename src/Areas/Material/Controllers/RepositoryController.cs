/*
 * Serves the list, create and edit pages for repositories. Each action gets a repository service
 * for the current UserGuid from ServiceManagerFactory. View models and DTOs are converted through
 * the RepositoryTransfer and RepositoriesTransfer extensions. Index pages its results with the
 * query model's Offset and Limit, then writes the total count back into that same model for the
 * view.
 */
using System;
using System.Web.Mvc;
using CALNELIA.Service;
using CALNELIA.Web.Areas.Material.Models;
using CALNELIA.Web.Models;

namespace CALNELIA.Web.Areas.Material.Controllers
{
    public class RepositoryController : MaterialBaseController
    {
        // GET: Material/Repository
        public ActionResult Index(QueryWithoutCrteriaModel model)
        {
            int recordCount;
            // The service returns only the requested page and reports the full match count through
            // the out parameter. That count becomes model.Total so the view can build its paging.
            var repositorys = ServiceManagerFactory.CreateRepositoryService(UserGuid)
                .GetRepositories(
                                     model.Crteria,
                                     model.From,
                                     model.To,
                                     model.Offset,
                                     model.Limit,
                                     out recordCount
                                 );
            model.Total = recordCount;
            ViewBag.Models = repositorys.RepositoriesTransfer();
            ViewBag.QueryModel = model;
            return View();
        }

        public ActionResult Create()
        {
            return View(new RepositoryModel());
        }
        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult Create(RepositoryModel model)
        {
            if (ModelState.IsValid)
            {
                var dto = model.RepositoryTransfer();
                // Both timestamps are set here on the server, overwriting any values posted from
                // the form.
                dto.Created = DateTime.Now;
                dto.Updated = DateTime.Now;
                ServiceManagerFactory.CreateRepositoryService(UserGuid).Create(dto);
                return RedirectToAction("Index");
            }
            // Invalid input redisplays the posted model with an error message instead of
            // redirecting.
            ViewBag.ErrorMsg = "数据不完整";
            return View(model);
        }

        public ActionResult Edit(Guid id)
        {
            try
            {
                // Only RepositoryNotFoundException is caught. Any other failure from Get or the
                // transfer propagates to the caller.
                var dto = ServiceManagerFactory.CreateRepositoryService(UserGuid).Get(id);
                var model = dto.RepositoryTransfer();
                return View(model);
            }
            catch (CALNELIA.Utility.Exception.RepositoryNotFoundException)
            {
                return RedirectToAction("Index");
            }
        }

        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult Edit(RepositoryModel model)
        {
            // This action does not consult ModelState; it only checks for a null model. A false
            // result from Update falls through and redisplays the posted values.
            if (model != null)
            {
                var dto = model.RepositoryTransfer();
                var success = ServiceManagerFactory.CreateRepositoryService(UserGuid).Update(dto);
                if (success)
                {
                    return RedirectToAction("Index");
                }
            }
            return View(model);
        }

        public override string ViewPower { get { return "RepositoryView"; } }
    }
}
