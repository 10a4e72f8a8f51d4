/*
 * Serves the list, create, edit, detail and delete pages for Dissension records, each action
 * opening its own PowerContext. Save refuses a record whose da_time already exists, then
 * normalises the two enum-backed text fields and inserts with a fresh Id and timestamps. EditSave
 * applies the same normalisation but no duplicate check, upserts by key and redirects to Info.
 * Delete removes a row by Id and returns to Index. Outcome messages travel to the next request in
 * TempData["ErrorMsg"].
 */
using CALNELIA.Database;
using CALNELIA.Database.Entity;
using CALNELIA.Utility.Enum;
using CALNELIA.Web.Areas.CountryAPI.Models;
using CALNELIA.Web.Controllers;
using System;
using System.Collections.Generic;
using System.Data.Entity.Migrations;
using System.Linq;
using System.Web;
using System.Web.Http.Results;
using System.Web.Mvc;

namespace CALNELIA.Web.Areas.CountryAPI.Controllers
{
    public class DissensionController : BaseController
    {
        public override string ViewPower
        {
            get { return "信访举报"; }
        }

        //首页
        public ActionResult Index(QuerCountryAPIModel model)
        {
            PowerContext context = new PowerContext();
            
            // The whole table is read, then counted, ordered and paged in memory.
            List<Dissension> ld = context.Dissension.ToList();



            // Offset is a zero-based page index, e.g. Offset 1 with Limit 20 skips 20 rows and
            // shows rows 21 to 40, newest first.
            int skip = model.Offset * model.Limit;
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
            Dissension dis = new Dissension();
            return View(dis);
        }
        //创建
        [HttpPost()]
        public ActionResult Save(Dissension dto)
        {

            PowerContext context = new PowerContext();

            // Only an exact da_time match counts as a duplicate, and this check runs before any
            // parsing, so a duplicate returns without touching jfyy or cljg.
            Dissension con = context.Dissension.Where(e => e.da_time == dto.da_time).FirstOrDefault();

            //存在相同的年份，则提示，不生成数据
            if (con != null)
            {
                TempData["ErrorMsg"] = "该统计年份已存在，无法新建";
                return SaveAutoRedirect("Create");
            }
            // Enum.Parse accepts a member name or a numeric string, and ToString stores the member
            // name, so a posted "2" is saved as the name of the member whose value is 2. An
            // unknown name throws ArgumentException and a null value throws ArgumentNullException.
            dto.jfyy = ((DissensionTypeEnum)Enum.Parse(typeof(DissensionTypeEnum), dto.jfyy)).ToString();
            dto.cljg = ((DissensionResultEnum)Enum.Parse(typeof(DissensionResultEnum), dto.cljg)).ToString();
            dto.Created = DateTime.Now;
            dto.Updated = DateTime.Now;
            dto.Id = Guid.NewGuid();
            context.Dissension.Add(dto);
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
            Dissension con = context.Dissension.Where(e => e.Id == Id).FirstOrDefault();

            return View(con);
        }
        //详细信息页面
        public ActionResult Info(Guid Id)
        {
            PowerContext context = new PowerContext();
            Dissension con = context.Dissension.Where(e => e.Id == Id).FirstOrDefault();
           
            
            return View(con);
        }

        //编辑
        public ActionResult EditSave(Dissension dto)
        {
            PowerContext context = new PowerContext();

            dto.Updated = DateTime.Now;
            // The same conversion as in Save runs here, so edited rows store member names too.
            dto.jfyy = ((DissensionTypeEnum)Enum.Parse(typeof(DissensionTypeEnum), dto.jfyy)).ToString();
            dto.cljg = ((DissensionResultEnum)Enum.Parse(typeof(DissensionResultEnum), dto.cljg)).ToString();
            // AddOrUpdate matches on Id: a new Id inserts a row, otherwise every column, Created
            // included, takes the posted value.
            context.Dissension.AddOrUpdate(dto);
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
            Dissension con = context.Dissension.Where(e => e.Id == Id).FirstOrDefault();
            // SaveChanges' row count is not checked here and no message is set before returning to
            // Index.
            context.Dissension.Remove(con);
            context.SaveChanges();
            return RedirectToAction("Index");
        }
    }
}
