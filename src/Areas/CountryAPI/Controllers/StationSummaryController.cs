/*
 * Lists, creates, shows, edits and deletes StationSummary rows for the CountryAPI area. Each
 * action opens its own PowerContext and copies the same set of columns between the StationSummary
 * entity and StationSummaryModel. Index returns one page, newest first. Save inserts a row unless
 * one with the same da_time exists; Info and Edit load one row into the model; EditSave writes the
 * posted model back by Id and returns to Info; Delete removes a row on a POST that passes the
 * anti-forgery check. Outcome messages reach the next request through TempData["ErrorMsg"], for
 * successes as well as failures.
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
    public class StationSummaryController : BaseController
    {
        public override string ViewPower => "EnterpriseSummary";
        /// <summary>
        /// 负责返回主页面
        /// </summary>
        /// <returns></returns>
        public ActionResult Index(QuerCountryAPIModel model)
        {
            var ctx = new PowerContext();
            // The projection stays an IQueryable, so the Count and the ordered page below both run
            // as database queries rather than over loaded rows. The same column list is repeated
            // in Save, Info, Edit and EditSave, so a new StationSummary column has to be added in
            // all five places.
            var _stationSummarys = ctx.StationSummary.Select(s => new StationSummaryModel
            {
                Id = s.Id,
                da_time = s.da_time,
                jgmc = s.jgmc,
                shxydm = s.shxydm,
                pzsj = s.pzsj,
                pzwh = s.pzwh,
                pzjg = s.pzjg,
                jlsj = s.jlsj,
                gqynzyzt = s.gqynzyzt,
                tyqssj = s.tyqssj,
                tyjzsj = s.tyjzsj,
                tyyy = s.tyyy,
                tyyyms = s.tyyyms,
                sz_unit = s.sz_unit,
                fr = s.fr,
                phone = s.phone,
                address = s.address,
                xzqhdm = s.xzqhdm,
                zdzmj = s.zdzmj,
                zjzmj = s.zjzmj,
                xzyfjzmj = s.xzyfjzmj,
                ywyfjzmj = s.ywyfjzmj,
                zydcxjjsl = s.zydcxjjsl,
                ywfw = s.ywfw,
                gdcjqyfw = s.gdcjqyfw,
                gdcjqyzmj = s.gdcjqyzmj,
                gdcjqyhjrk = s.gdcjqyhjrk,
                Created = s.Created,
                Updated = s.Updated
            });
            // Offset counts pages, not rows: with Offset 2 and Limit 10, skip is 20 and the page
            // holds rows 21 to 30 of the sorted list.
            var skip = model.Offset * model.Limit;
            // Total counts every row, not just the page about to be shown.
            model.Total = _stationSummarys.Count();
            // Sorting by Created descending comes before Skip and Take, so pages are cut from the
            // newest-first order; the query only runs at ToList.
            ViewBag.stationSummaries = _stationSummarys.OrderByDescending(e => e.Created).Skip(skip).Take(model.Limit).ToList();
            ViewBag.QueryModel = model;
            return View();
        }
        public ActionResult Create()
        {
            var vm = new StationSummaryModel();
            return View(vm);
        }
        public ActionResult Save(StationSummaryModel model)
        {
            var ctx = new PowerContext();
            // da_time acts as a unique key for creation: if any row already has the posted
            // da_time, nothing is inserted and the user is sent back to Create with a message.
            var stationSummary = ctx.StationSummary.Where(e => e.da_time == model.da_time).FirstOrDefault();
            if (stationSummary != null)
            {
                TempData["ErrorMsg"] = "该统计年份已存在，无法新建";
                return SaveAutoRedirect("Create");
            }

            // Id is generated here and both timestamps are set to the current local time, so any
            // Id, Created or Updated posted in the model is ignored.
            var _stationSummary = new StationSummary()
            {
                Id = Guid.NewGuid(),
                da_time = model.da_time,
                jgmc = model.jgmc,
                shxydm = model.shxydm,
                pzsj = model.pzsj,
                pzwh = model.pzwh,
                pzjg = model.pzjg,
                jlsj = model.jlsj,
                gqynzyzt = model.gqynzyzt,
                tyqssj = model.tyqssj,
                tyjzsj = model.tyjzsj,
                tyyy = model.tyyy,
                tyyyms = model.tyyyms,
                sz_unit = model.sz_unit,
                fr = model.fr,
                phone = model.phone,
                address = model.address,
                xzqhdm = model.xzqhdm,
                zdzmj = model.zdzmj,
                zjzmj = model.zjzmj,
                xzyfjzmj = model.xzyfjzmj,
                ywyfjzmj = model.ywyfjzmj,
                zydcxjjsl = model.zydcxjjsl,
                ywfw = model.ywfw,
                gdcjqyfw = model.gdcjqyfw,
                gdcjqyzmj = model.gdcjqyzmj,
                gdcjqyhjrk = model.gdcjqyhjrk,
                Created = DateTime.Now,
                Updated = DateTime.Now
            };

            ctx.StationSummary.Add(_stationSummary);
            // SaveChanges returns the number of rows written; after a single Add a successful save
            // gives 1, so zero is reported as failure. The success text goes under the same
            // ErrorMsg key.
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
        public ActionResult Info(Guid Id)
        {
            PowerContext ctx = new PowerContext();
            var item = ctx.StationSummary.Where(e => e.Id == Id).FirstOrDefault();
            // Copies every column, Created and Updated included, so the read-only view has both
            // timestamps.
            var vm = new StationSummaryModel()
            {
                Id = item.Id,
                da_time = item.da_time,
                jgmc = item.jgmc,
                shxydm = item.shxydm,
                pzsj = item.pzsj,
                pzwh = item.pzwh,
                pzjg = item.pzjg,
                jlsj = item.jlsj,
                gqynzyzt = item.gqynzyzt,
                tyqssj = item.tyqssj,
                tyjzsj = item.tyjzsj,
                tyyy = item.tyyy,
                tyyyms = item.tyyyms,
                sz_unit = item.sz_unit,
                fr = item.fr,
                phone = item.phone,
                address = item.address,
                xzqhdm = item.xzqhdm,
                zdzmj = item.zdzmj,
                zjzmj = item.zjzmj,
                xzyfjzmj = item.xzyfjzmj,
                ywyfjzmj = item.ywyfjzmj,
                zydcxjjsl = item.zydcxjjsl,
                ywfw = item.ywfw,
                gdcjqyfw = item.gdcjqyfw,
                gdcjqyzmj = item.gdcjqyzmj,
                gdcjqyhjrk = item.gdcjqyhjrk,
                Created = item.Created,
                Updated = item.Updated
            };
            return View(vm);
        }
        public ActionResult Edit(Guid Id)
        {
            PowerContext ctx = new PowerContext();
            var item = ctx.StationSummary.Where(e => e.Id == Id).FirstOrDefault();
            // EditSave takes Created from the posted model and not from the database, so the edit
            // form has to send this value back for it to be kept.
            var vm = new StationSummaryModel()
            {
                Id = item.Id,
                da_time = item.da_time,
                jgmc = item.jgmc,
                shxydm = item.shxydm,
                pzsj = item.pzsj,
                pzwh = item.pzwh,
                pzjg = item.pzjg,
                jlsj = item.jlsj,
                gqynzyzt = item.gqynzyzt,
                tyqssj = item.tyqssj,
                tyjzsj = item.tyjzsj,
                tyyy = item.tyyy,
                tyyyms = item.tyyyms,
                sz_unit = item.sz_unit,
                fr = item.fr,
                phone = item.phone,
                address = item.address,
                xzqhdm = item.xzqhdm,
                zdzmj = item.zdzmj,
                zjzmj = item.zjzmj,
                xzyfjzmj = item.xzyfjzmj,
                ywyfjzmj = item.ywyfjzmj,
                zydcxjjsl = item.zydcxjjsl,
                ywfw = item.ywfw,
                gdcjqyfw = item.gdcjqyfw,
                gdcjqyzmj = item.gdcjqyzmj,
                gdcjqyhjrk = item.gdcjqyhjrk,
                Created = item.Created,
                Updated = item.Updated
            };
            return View(vm);
        }
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Delete(Guid Id)
        {
            var ctx = new PowerContext();
            // Delete runs only for a POST with a valid anti-forgery token. It loads the row by Id,
            // removes it, saves, and returns to Index without setting a message.
            var stationSummary = ctx.StationSummary.Where(e => e.Id == Id).FirstOrDefault();
            ctx.StationSummary.Remove(stationSummary);
            ctx.SaveChanges();

            return RedirectToAction("Index");
        }
        public ActionResult EditSave(StationSummaryModel model)
        {
            var ctx = new PowerContext();
            // A fresh entity is built from the posted model instead of loading the stored row, so
            // every column is overwritten with the posted values; only Updated is set here, to the
            // current time.
            var _stationSummary = new StationSummary()
            {
                Id = model.Id,
                da_time = model.da_time,
                jgmc = model.jgmc,
                shxydm = model.shxydm,
                pzsj = model.pzsj,
                pzwh = model.pzwh,
                pzjg = model.pzjg,
                jlsj = model.jlsj,
                gqynzyzt = model.gqynzyzt,
                tyqssj = model.tyqssj,
                tyjzsj = model.tyjzsj,
                tyyy = model.tyyy,
                tyyyms = model.tyyyms,
                sz_unit = model.sz_unit,
                fr = model.fr,
                phone = model.phone,
                address = model.address,
                xzqhdm = model.xzqhdm,
                zdzmj = model.zdzmj,
                zjzmj = model.zjzmj,
                xzyfjzmj = model.xzyfjzmj,
                ywyfjzmj = model.ywyfjzmj,
                zydcxjjsl = model.zydcxjjsl,
                ywfw = model.ywfw,
                gdcjqyfw = model.gdcjqyfw,
                gdcjqyzmj = model.gdcjqyzmj,
                gdcjqyhjrk = model.gdcjqyhjrk,
                Created = model.Created,
                Updated = DateTime.Now
            };

            // AddOrUpdate matches on the primary key Id: it updates the row with that Id, or
            // inserts a new row when none exists.
            ctx.StationSummary.AddOrUpdate(_stationSummary);
            if (ctx.SaveChanges() > 0)
            {
                TempData["ErrorMsg"] = "编辑成功";
            }
            else
            {
                TempData["ErrorMsg"] = "编辑失败";
            }
            // Whatever the outcome, the user goes to the Info page for the same Id, and the
            // TempData message is carried to that request.
            return RedirectToAction("Info", new { Id = model.Id });
        }
    }
}
