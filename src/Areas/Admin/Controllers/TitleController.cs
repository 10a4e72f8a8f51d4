/*
 * Admin pages list, edit, create and delete job titles through a title service created per request
 * for the current UserGuid. Posted TitleModel values are mapped to a TitleDTO by GetTitleDTO. Each
 * post action stores its outcome in TempData["Message"] and then redirects to Index, so the
 * message outlives the redirect. Exceptions are logged and turned into a failure message instead
 * of being rethrown.
 */
using CALNELIA.DTO.User;
using CALNELIA.Service;
using CALNELIA.Utility.Exception;
using System;
using System.Web.Mvc;
using CALNELIA.Web.Areas.Admin.Models;
using CALNELIA.Web.Controllers;
using CALNELIA.Database;
using CALNELIA.Redis.Cache;

namespace CALNELIA.Web.Areas.Admin.Controllers
{
    [Authorize]
    public class TitleController : AdminBaseController
    {
        public override string ViewPower => "TitleView";

        public ActionResult Index()
        {       
            ViewBag.Titles = ServiceManagerFactory.CreateTitleService(UserGuid).GetAllTitles(); 
            return View();
        }

        public ActionResult Edit(Guid id)
        {
            var model = GetTitleModel(id);
            return View(model);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Edit(TitleModel model)
        {
            try
            {
                // An invalid model redisplays the edit form with the posted values instead of
                // redirecting, so no message is set.
                if (!ModelState.IsValid)
                    return View(model);

                var result = ServiceManagerFactory.CreateTitleService(UserGuid)
                    .UpdateTitle(GetTitleDTO(model));

                // A false result from UpdateTitle gives the same failure message as an exception
                // does.
                TempData["Message"] = result ? "更新成功" : "更新失败";
            }
            catch (Exception e)
            {
                Log.Error(e);
                TempData["Message"] = "更新失败";
            }
            return RedirectToAction("Index");
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Create(TitleModel model)
        {
            try
            {
                // Any exception here is logged and reported as a failure, including a
                // FormatException from Guid.Parse inside GetTitleDTO.
                ServiceManagerFactory.CreateTitleService(UserGuid)
                   .AddTitle(GetTitleDTO(model));
                TempData["Message"] = "新建成功";
            }
            catch (Exception e)
            {
                Log.Error(e);
                TempData["Message"] = "新建失败";
            };
            return RedirectToAction("Index");
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Delete(Guid id)
        {
            try
            {
                var title = ServiceManagerFactory.CreateTitleService(UserGuid).DeleteTitle(id);
                TempData["Message"] = "删除成功";
            }
            catch (TitleBeenUsedException)
            {
                // This clause sits before the general Exception clause so that a title still
                // assigned to users gets its own message, and that case is not logged.
                TempData["Message"] = "该职位下存在用户，不能删除";
            }

            catch (Exception e)
            {
                Log.Error(e);
                TempData["Message"] = "删除失败";
            };
            return RedirectToAction("Index");
        }

        /// <summary>
        /// Copies the service's title into the form model, turning the Guid Id into its string form
        /// for the view.
        /// </summary>
        public TitleModel GetTitleModel(Guid id)
        {
            var title = ServiceManagerFactory.CreateTitleService(UserGuid).GetTitle(id);
            var titleModel = new TitleModel
            {
                Id = title.Id.ToString(),
                Name = title.Name,
                Description = title.Description,
            };
            return titleModel;
        }

        public TitleDTO GetTitleDTO(TitleModel model)
        {
            var title = new TitleDTO();
            // A null Id, as from the create form, leaves the DTO Id unset. An empty or malformed
            // string makes Guid.Parse throw.
            if (model.Id != null)
            {
                title.Id = Guid.Parse(model.Id);
            }
            title.Name = model.Name;
            title.Description = model.Description;
            return title;
        }

    }
}
