/*
 * Serves the list, create, edit, detail and delete pages for ComplianceCheck records, each action
 * opening its own PowerContext. Create shows an empty form that posts to Save, which stamps a
 * fresh Id and both timestamps before inserting. Edit's form goes to EditSave, which upserts by
 * key and redirects to Info, while Delete removes a row by Id and returns to Index. Success or
 * failure text is passed to the next request in TempData["ErrorMsg"].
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
    public class ComplianceCheckController : BaseController
    {
        public override string ViewPower
        {
            get { return "现场检查"; }
        }

        //首页
        public ActionResult Index(QuerCountryAPIModel model)
        {
            PowerContext context = new PowerContext();
            // Every row is loaded into memory, so the count and the paging below run in memory
            // rather than in the query.
            List<ComplianceCheck> ld = context.ComplianceCheck.ToList();

            // Offset is a zero-based page index, e.g. Offset 2 with Limit 10 skips 20 rows and
            // shows rows 21 to 30, newest first.
            int skip = model.Offset * model.Limit;
            // Total is the full row count, written back onto the model the view receives as
            // QueryModel.
            model.Total = ld.Count();

            ViewBag.Equipments = ld.OrderByDescending(e => e.Created).Skip(skip).Take(model.Limit).ToList();
            //回填搜索值
            ViewBag.QueryModel = model;
            return View();
        }
        #region 创建信息
        //创建信息页面
        public ActionResult Create()
        {
            ComplianceCheck com = new ComplianceCheck();
            return View(com);
        }
        //创建
        [HttpPost()]
        public ActionResult Save(ComplianceCheck dto)
        {

            PowerContext context = new PowerContext();
            ComplianceCheck con = context.ComplianceCheck.Where(e => e.check_time == dto.check_time).FirstOrDefault();
            // Created, Updated and Id are set here, so any values posted for them are discarded.
            dto.Created = DateTime.Now;
            dto.Updated = DateTime.Now;
            dto.Id = Guid.NewGuid();
            context.ComplianceCheck.Add(dto);
            // SaveChanges returns the number of rows written, so zero is treated as failure.
            if (context.SaveChanges() > 0)
            {
                TempData["ErrorMsg"] = "新建成功";
            }
            else
            {
                TempData["ErrorMsg"] = "新建失败";
            }

            return SaveAutoRedirect("Create");
        }
        #endregion

        #region 详细信息
        //编辑信息页面
        public ActionResult Edit(Guid Id)
        {
            PowerContext context = new PowerContext();
            ComplianceCheck con = context.ComplianceCheck.Where(e => e.Id == Id).FirstOrDefault();

            return View(con);
        }
        //详细信息页面
        public ActionResult Info(Guid Id)
        {
            PowerContext context = new PowerContext();
            ComplianceCheck con = context.ComplianceCheck.Where(e => e.Id == Id).FirstOrDefault();


            return View(con);
        }

        //编辑
        public ActionResult EditSave(ComplianceCheck dto)
        {
            PowerContext context = new PowerContext();

            dto.Updated = DateTime.Now;

            // AddOrUpdate matches on the entity key (Id): it inserts if no row has that Id,
            // otherwise it overwrites the stored row with every posted value, Created included.
            context.ComplianceCheck.AddOrUpdate(dto);
            if (context.SaveChanges() > 0)
            {
                TempData["ErrorMsg"] = "编辑成功";
            }
            else
            {
                TempData["ErrorMsg"] = "编辑失败";
            }
            return RedirectToAction("Info", new { dto.Id });
        }
        #endregion
        //删除信息
        [HttpPost()]
        [ValidateAntiForgeryToken]
        public ActionResult Delete(Guid Id)
        {
            PowerContext context = new PowerContext();
            ComplianceCheck con = context.ComplianceCheck.Where(e => e.Id == Id).FirstOrDefault();
            context.ComplianceCheck.Remove(con);
            context.SaveChanges();
            return RedirectToAction("Index");
        }
    }
}
