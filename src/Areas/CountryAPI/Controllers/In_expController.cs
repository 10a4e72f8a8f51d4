/*
 * Keeps yearly income and outlay figures through MVC actions: a paged list, a blank create form, a
 * create post, a detail view, an edit form, an edit post and a delete post. Each action opens its
 * own PowerContext, and outcome messages reach the next request through TempData. Rows are copied
 * field by field between the In_exp entity and In_expModel with no conversions. da_time is kept
 * unique on both paths: Save refuses any existing match, and EditSave refuses a match only when it
 * belongs to a different Id. Edits are written back by key through AddOrUpdate.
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
using System.Web.Mvc;

namespace CALNELIA.Web.Areas.CountryAPI.Controllers
{
    public class In_expController : BaseController
    {
        /// <summary>
        /// Overrides the base ViewPower with the name text of a VPower member, so renaming that
        /// member changes the string this controller reports.
        /// </summary>
        public override string ViewPower { get { return VPower.城镇收支.ToString(); } }
        public ActionResult Index(QuerCountryAPIModel model)
        {
            PowerContext pc = new PowerContext();
            // The query is deferred, and the database is hit only by the Count and ToList calls
            // below.
            IQueryable<In_expModel> query = from p in pc.In_exp
                                            select new In_expModel()
                                            {
                                                Id = p.Id,
                                                da_time = p.da_time,
                                                income = p.income,
                                                xjcj_income = p.xjcj_income,
                                                xxzp_unit_paying = p.xxzp_unit_paying,
                                                other_income = p.other_income,
                                                outlay = p.outlay,
                                                rygz_outlay = p.rygz_outlay,
                                                haoc_outlay = p.haoc_outlay,
                                                shij_outlay = p.shij_outlay,
                                                gjz_yyf_outlay = p.gjz_yyf_outlay,
                                                gjz_other_outlay = p.gjz_other_outlay,
                                                build_outlay = p.build_outlay,
                                                other_outlay = p.other_outlay,
                                                xjgy_price = p.xjgy_price,
                                                xjgy_nothaoc_price = p.xjgy_nothaoc_price,
                                                gjz_yyf_bz_once_outlay = p.gjz_yyf_bz_once_outlay,
                                                Created = p.Created,
                                                Updated = p.Updated
                                            };

            // Offset is a page index. With Offset 3 and Limit 20, skip is 60 and the page shows
            // rows 61 to 80 in newest-first Created order. Total counts the whole table before
            // paging.
            int skip = model.Offset * model.Limit;
            //计算总条数
            model.Total = query.Count();
            //将我们查询的信息存放在ViewBag中方便页面调取数据。
            ViewBag.in_Exps = query.OrderByDescending(e => e.Created).Skip(skip).Take(model.Limit).ToList();
            ViewBag.QueryModel = model;
            return View();
        }
        public ActionResult Create()
        {
            // A new model gives the create form default values to bind against.
            In_expModel model = new In_expModel();
            return View(model);
        }
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Save(In_expModel model)
        {
            PowerContext pc = new PowerContext();
            // If any row already has this da_time, the new record is refused before the entity is
            // built, and the refusal message goes through TempData to the Create redirect.
            In_exp Oldmodel = pc.In_exp.Where(e => e.da_time == model.da_time).FirstOrDefault();
            if (Oldmodel != null)
            {
                TempData["ErrorMsg"] = "该统计年份已存在，无法新建";
                return SaveAutoRedirect("Create");
            }
            // The entity gets a new Guid, and Created and Updated both take the current time.
            In_exp pModel = new In_exp()
            {
                Id = Guid.NewGuid(),
                da_time = model.da_time,
                income = model.income,
                xjcj_income = model.xjcj_income,
                xxzp_unit_paying = model.xxzp_unit_paying,
                other_income = model.other_income,
                outlay = model.outlay,
                rygz_outlay = model.rygz_outlay,
                haoc_outlay = model.haoc_outlay,
                shij_outlay = model.shij_outlay,
                gjz_yyf_outlay = model.gjz_yyf_outlay,
                gjz_other_outlay = model.gjz_other_outlay,
                build_outlay = model.build_outlay,
                other_outlay = model.other_outlay,
                xjgy_price = model.xjgy_price,
                xjgy_nothaoc_price = model.xjgy_nothaoc_price,
                gjz_yyf_bz_once_outlay = model.gjz_yyf_bz_once_outlay,
                Created = DateTime.Now,
                Updated = DateTime.Now
            };
            pc.In_exp.Add(pModel);
            // A positive SaveChanges count means the row was written. Both outcomes use the
            // ErrorMsg key.
            if (pc.SaveChanges() > 0)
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
            PowerContext pc = new PowerContext();
            // Loads one row by Id and copies every field into the view model for the detail page.
            In_exp m = pc.In_exp.Where(e => e.Id == Id).FirstOrDefault();
            In_expModel pm = new In_expModel()
            {
                Id = m.Id,
                da_time = m.da_time,
                income = m.income,
                xjcj_income = m.xjcj_income,
                xxzp_unit_paying = m.xxzp_unit_paying,
                other_income = m.other_income,
                outlay = m.outlay,
                rygz_outlay = m.rygz_outlay,
                haoc_outlay = m.haoc_outlay,
                shij_outlay = m.shij_outlay,
                gjz_yyf_outlay = m.gjz_yyf_outlay,
                gjz_other_outlay = m.gjz_other_outlay,
                build_outlay = m.build_outlay,
                other_outlay = m.other_outlay,
                xjgy_price = m.xjgy_price,
                xjgy_nothaoc_price = m.xjgy_nothaoc_price,
                gjz_yyf_bz_once_outlay = m.gjz_yyf_bz_once_outlay,
                Created = m.Created,
                Updated = m.Updated
            };
            return View(pm);
        }
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Delete(Guid Id)
        {
            // Deletes the row matched by Id and redirects to the list without checking the
            // SaveChanges result.
            PowerContext pc = new PowerContext();
            In_exp m = pc.In_exp.Where(e => e.Id == Id).FirstOrDefault();
            pc.In_exp.Remove(m);
            pc.SaveChanges();
            return RedirectToAction("Index");
        }
        public ActionResult Edit(Guid Id)
        {
            // A plain GET here, filling the edit form with the same field copy as Info.
            PowerContext pc = new PowerContext();
            In_exp m = pc.In_exp.Where(e => e.Id == Id).FirstOrDefault();
            In_expModel pm = new In_expModel()
            {
                Id = m.Id,
                da_time = m.da_time,
                income = m.income,
                xjcj_income = m.xjcj_income,
                xxzp_unit_paying = m.xxzp_unit_paying,
                other_income = m.other_income,
                outlay = m.outlay,
                rygz_outlay = m.rygz_outlay,
                haoc_outlay = m.haoc_outlay,
                shij_outlay = m.shij_outlay,
                gjz_yyf_outlay = m.gjz_yyf_outlay,
                gjz_other_outlay = m.gjz_other_outlay,
                build_outlay = m.build_outlay,
                other_outlay = m.other_outlay,
                xjgy_price = m.xjgy_price,
                xjgy_nothaoc_price = m.xjgy_nothaoc_price,
                gjz_yyf_bz_once_outlay = m.gjz_yyf_bz_once_outlay,
                Created = m.Created,
                Updated = m.Updated
            };
            return View(pm);
        }
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult EditSave(In_expModel model)
        {
            PowerContext pc = new PowerContext();
            // Excluding the row's own Id lets an unchanged da_time pass. For example, editing
            // record A while keeping its year succeeds, but changing A to the year held by record
            // B is refused, and the user goes back to Info.
            In_exp Oldmodel = pc.In_exp.Where(e => e.da_time == model.da_time && e.Id != model.Id).FirstOrDefault();
            if (Oldmodel != null)
            {
                TempData["ErrorMsg"] = "该统计年份已存在，无法编辑";
                return RedirectToAction("Info", new { model.Id });
            }
            // Built only from the posted model, so Created must arrive with the form, while
            // Updated is set to now.
            In_exp pModel = new In_exp()
            {
                Id = model.Id,
                da_time = model.da_time,
                income = model.income,
                xjcj_income = model.xjcj_income,
                xxzp_unit_paying = model.xxzp_unit_paying,
                other_income = model.other_income,
                outlay = model.outlay,
                rygz_outlay = model.rygz_outlay,
                haoc_outlay = model.haoc_outlay,
                shij_outlay = model.shij_outlay,
                gjz_yyf_outlay = model.gjz_yyf_outlay,
                gjz_other_outlay = model.gjz_other_outlay,
                build_outlay = model.build_outlay,
                other_outlay = model.other_outlay,
                xjgy_price = model.xjgy_price,
                xjgy_nothaoc_price = model.xjgy_nothaoc_price,
                gjz_yyf_bz_once_outlay = model.gjz_yyf_bz_once_outlay,
                Created = model.Created,
                Updated = DateTime.Now
            };
            // AddOrUpdate matches on Id, overwriting every property of an existing row or
            // inserting the row if the Id is not found.
            pc.In_exp.AddOrUpdate(pModel);
            if (pc.SaveChanges() > 0)
            {
                TempData["ErrorMsg"] = "编辑成功";
            }
            else
            {
                TempData["ErrorMsg"] = "编辑失败";
            }
            // Both outcomes land on Info for the same Id, with the message waiting in TempData.
            return RedirectToAction("Info", new { model.Id });
        }
    }
}
