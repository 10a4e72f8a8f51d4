/*
 * Manages Worker rows for the CountryAPI area, using the Worker entity itself as the form model
 * instead of a separate view model. Index pages all rows newest first, and Save inserts a row
 * unless its da_time already exists. Edit and Info pass the stored entity to the view, EditSave
 * writes the posted entity back through AddOrUpdate, and Delete removes one row on a POST that
 * passes the anti-forgery check.
 */
using CALNELIA.Database;
using CALNELIA.Database.Entity;
using CALNELIA.Web.Areas.CountryAPI.Models;
using CALNELIA.Web.Controllers;
using System;
using System.Collections.Generic;
using System.Data.Entity.Migrations;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace CALNELIA.Web.Areas.CountryAPI.Controllers
{
    public class WorkerController : BaseController
    {
        public override string ViewPower => "WorkerManage";
        /// <summary>
        /// 负责返回主页面
        /// </summary>
        /// <returns></returns>
        public ActionResult Index(QuerCountryAPIModel model)
        {
            var ctx = new PowerContext();
            // ToList loads every Worker row first, so the count, sorting and paging below all
            // happen in memory. Skip uses the same page arithmetic as the station summary list:
            // Offset 2 with Limit 10 skips 20 rows.
            var Equipments = ctx.Worker.ToList();
            var skip = model.Offset * model.Limit;
            model.Total = Equipments.Count();
            ViewBag.Equipments = Equipments.OrderByDescending(e => e.Created).Skip(skip).Take(model.Limit).ToList();
            ViewBag.QueryModel = model;
            return View();
        }
        public ActionResult Create()
        {
            var dto = new Worker();
            return View(dto);
        }
        [HttpPostAttribute]
        public ActionResult Save(Worker dto)
        {
            var ctx = new PowerContext();
            // As with station summaries, an existing row with the posted da_time blocks the insert
            // and sends the user back to Create.
            var Equipment = ctx.Worker.Where(e => e.da_time == dto.da_time).FirstOrDefault();
            if (Equipment != null)
            {
                TempData["ErrorMsg"] = "该统计年份已存在，无法新建";
                return SaveAutoRedirect("Create");
            }

            // The posted entity itself is saved: its timestamps are set to now and its Id is
            // replaced with a new Guid before it is added, so a posted Id never reaches the
            // database.
            dto.Created = DateTime.Now;
            dto.Updated = DateTime.Now;
            dto.Id = Guid.NewGuid();
            ctx.Worker.Add(dto);
            if (ctx.SaveChanges() > 0)
            {
                TempData["ErrorMsg"] = "新建成功";
            }
            else
            {
                TempData["ErrorMsg"] = "新建失败";
            }
            return SaveAutoRedirect("Create");
        }
        public ActionResult Edit(Guid Id)
        {
            PowerContext ctx = new PowerContext();
            var item = ctx.Worker.Where(e => e.Id == Id).FirstOrDefault();
            return View(item);
        }

        public ActionResult Info(Guid Id)
        {
            PowerContext ctx = new PowerContext();
            var item = ctx.Worker.Where(e => e.Id == Id).FirstOrDefault();
            return View(item);
        }
        public ActionResult EditSave(Worker dto)
        {
            var ctx = new PowerContext();
            // Only Updated is set here; Id and Created are used as posted, and AddOrUpdate updates
            // the row with that Id or inserts one if none matches.
            dto.Updated = DateTime.Now;
            ctx.Worker.AddOrUpdate(dto);
            if (ctx.SaveChanges() > 0)
            {
                TempData["ErrorMsg"] = "编辑成功";
            }
            else
            {
                TempData["ErrorMsg"] = "编辑失败";
            }
            return RedirectToAction("Info", new { Id = dto.Id });
        }
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Delete(Guid Id)
        {
            var ctx = new PowerContext();
            var Equipment = ctx.Worker.Where(e => e.Id == Id).FirstOrDefault();
            ctx.Worker.Remove(Equipment);
            ctx.SaveChanges();

            return RedirectToAction("Index");
        }
    }
}
