/*
 * Keeps a table of yearly equipment statistics through MVC actions: a paged list, a blank create
 * form, a create post, a read-only detail view, an edit form, an edit post and a delete post. Each
 * action opens its own PowerContext, so requests share nothing except the TempData message carried
 * across a redirect. Rows are copied field by field between the Equipment entity and
 * EquipmentModel in both directions. Four fields (slgd_ss, wscl_ss, wwcl_ss, yjfd_ss) are stored
 * as int and carried as EquipmentEnum, and are cast at every copy. Save refuses a second row for a
 * da_time already present, while EditSave overwrites by Id through AddOrUpdate.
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
    public class EquipmentController : BaseController
    {
        /// <summary>
        /// Overrides the base ViewPower with the name text of a VPower member, so renaming that
        /// enum member changes the string this controller reports.
        /// </summary>
        public override string ViewPower { get { return VPower.设备情况.ToString(); } }
        public ActionResult Index(QuerCountryAPIModel model)
        {
            PowerContext pc = new PowerContext();
            // The query is deferred. Entity Framework translates the projection, including the
            // int-to-EquipmentEnum casts, into SQL, and nothing runs until the Count and ToList
            // calls below.
            IQueryable<EquipmentModel> query = from p in pc.Equipment
                                               select new EquipmentModel()
                                               {
                                                   Id = p.Id,
                                                   cjqy_mj = p.cjqy_mj,
                                                   da_time = p.da_time,
                                                   jz_mj = p.jz_mj,
                                                   kysy_xjj_num = p.kysy_xjj_num,
                                                   lk_num = p.lk_num,
                                                   mby_num = p.mby_num,
                                                   mmjc_num = p.mmjc_num,
                                                   other_mj = p.other_mj,
                                                   sdj_num = p.sdj_num,
                                                   shfx_num = p.shfx_num,
                                                   shyf_jz_mj = p.shyf_jz_mj,
                                                   slgd_ss = (EquipmentEnum)p.slgd_ss,
                                                   tjqy_mj = p.tjqy_mj,
                                                   tyqy_mj = p.tyqy_mj,
                                                   wscl_ss = (EquipmentEnum)p.wscl_ss,
                                                   wwcl_ss = (EquipmentEnum)p.wwcl_ss,
                                                   xbj_num = p.xbj_num,
                                                   xxb_num = p.xxb_num,
                                                   xzyf_jz_mj = p.xzyf_jz_mj,
                                                   yjfd_ss = (EquipmentEnum)p.yjfd_ss,
                                                   ywyf_jz_mj = p.ywyf_jz_mj,
                                                   zd_mj = p.zd_mj,
                                                   Created = p.Created,
                                                   Updated = p.Updated
                                               };

            // Offset works as a page index multiplied by the page size. With Offset 2 and Limit
            // 10, skip is 20 and the page holds rows 21 to 30 in newest-first order. Total is
            // counted on the whole unpaged table, and a Limit of 0 gives an empty page.
            int skip = model.Offset * model.Limit;
            //计算总条数
            model.Total = query.Count();
            //将我们查询的信息存放在ViewBag中方便页面调取数据。
            ViewBag.Equipments = query.OrderByDescending(e => e.Created).Skip(skip).Take(model.Limit).ToList();
            // The same query model goes back to the view with Total filled in, next to the page of
            // rows.
            ViewBag.QueryModel = model;
            return View();
        }
        public ActionResult Create()
        {
            // A fresh model gives the create form default values to bind against.
            EquipmentModel model = new EquipmentModel();
            return View(model);
        }
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Save(EquipmentModel model )
        {
            PowerContext pc = new PowerContext();
            // A row is refused if any existing row has the same da_time, which limits this action
            // to one record per da_time value. The refusal text travels to the next request in
            // TempData.
            Equipment Oldmodel = pc.Equipment.Where(e=>e.da_time==model.da_time).FirstOrDefault();
            if(Oldmodel!=null)
            {
                TempData["ErrorMsg"] = "该统计年份已存在，无法新建";
                return SaveAutoRedirect("Create");
            }
            // The entity gets a new Guid, and Created and Updated are both stamped with the
            // current time. The enum fields are stored as their int values.
            Equipment pModel = new Equipment()
            {
                Id = Guid.NewGuid(),
                cjqy_mj = model.cjqy_mj,
                da_time = model.da_time,
                jz_mj = model.jz_mj,
                kysy_xjj_num = model.kysy_xjj_num,
                lk_num = model.lk_num,
                mby_num = model.mby_num,
                mmjc_num = model.mmjc_num,
                other_mj = model.other_mj,
                sdj_num = model.sdj_num,
                shfx_num = model.shfx_num,
                shyf_jz_mj = model.shyf_jz_mj,
                slgd_ss = (int)model.slgd_ss,
                tjqy_mj = model.tjqy_mj,
                tyqy_mj = model.tyqy_mj,
                wscl_ss = (int)model.wscl_ss,
                wwcl_ss = (int)model.wwcl_ss,
                xbj_num = model.xbj_num,
                xxb_num = model.xxb_num,
                xzyf_jz_mj = model.xzyf_jz_mj,
                yjfd_ss = (int)model.yjfd_ss,
                ywyf_jz_mj = model.ywyf_jz_mj,
                zd_mj = model.zd_mj,
                Created = DateTime.Now,
                Updated = DateTime.Now
            };
            pc.Equipment.Add(pModel);
            // SaveChanges returns the number of entries written, so a positive count means the
            // insert succeeded. The ErrorMsg key carries both the success and the failure text.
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
        /// <summary>
        /// Loads one row by Id for the read-only detail page and casts the stored ints back to
        /// EquipmentEnum.
        /// </summary>
        public ActionResult Info(Guid Id)
        {
            PowerContext pc = new PowerContext();
            Equipment m = pc.Equipment.Where(e => e.Id == Id).FirstOrDefault();
            EquipmentModel pm = new EquipmentModel()
            {
                Id = m.Id,
                cjqy_mj = m.cjqy_mj,
                da_time = m.da_time,
                jz_mj = m.jz_mj,
                kysy_xjj_num = m.kysy_xjj_num,
                lk_num = m.lk_num,
                mby_num = m.mby_num,
                mmjc_num = m.mmjc_num,
                other_mj = m.other_mj,
                sdj_num = m.sdj_num,
                shfx_num = m.shfx_num,
                shyf_jz_mj = m.shyf_jz_mj,
                slgd_ss = (EquipmentEnum)m.slgd_ss,
                tjqy_mj = m.tjqy_mj,
                tyqy_mj = m.tyqy_mj,
                wscl_ss = (EquipmentEnum)m.wscl_ss,
                wwcl_ss = (EquipmentEnum)m.wwcl_ss,
                xbj_num = m.xbj_num,
                xxb_num = m.xxb_num,
                xzyf_jz_mj = m.xzyf_jz_mj,
                yjfd_ss = (EquipmentEnum)m.yjfd_ss,
                ywyf_jz_mj = m.ywyf_jz_mj,
                zd_mj = m.zd_mj,
                Created = m.Created,
                Updated = m.Updated
            };
            return View(pm);
        }
        /// <summary>
        /// Fills the edit form with the same mapping as Info. It accepts only a POST with a valid
        /// antiforgery token, so it is reached by submitting a form.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Edit(Guid Id)
        {
            PowerContext pc = new PowerContext();
            Equipment m = pc.Equipment.Where(e => e.Id == Id).FirstOrDefault();
            EquipmentModel pm = new EquipmentModel()
            {
                Id = m.Id,
                cjqy_mj = m.cjqy_mj,
                da_time = m.da_time,
                jz_mj = m.jz_mj,
                kysy_xjj_num = m.kysy_xjj_num,
                lk_num = m.lk_num,
                mby_num = m.mby_num,
                mmjc_num = m.mmjc_num,
                other_mj = m.other_mj,
                sdj_num = m.sdj_num,
                shfx_num = m.shfx_num,
                shyf_jz_mj = m.shyf_jz_mj,
                slgd_ss = (EquipmentEnum)m.slgd_ss,
                tjqy_mj = m.tjqy_mj,
                tyqy_mj = m.tyqy_mj,
                wscl_ss = (EquipmentEnum)m.wscl_ss,
                wwcl_ss = (EquipmentEnum)m.wwcl_ss,
                xbj_num = m.xbj_num,
                xxb_num = m.xxb_num,
                xzyf_jz_mj = m.xzyf_jz_mj,
                yjfd_ss = (EquipmentEnum)m.yjfd_ss,
                ywyf_jz_mj = m.ywyf_jz_mj,
                zd_mj = m.zd_mj,
                Created = m.Created,
                Updated = m.Updated
            };
            return View(pm);
        }

        /// <summary>
        /// Removes the row matched by Id and returns to the list. The SaveChanges result is not
        /// checked, so no message is set.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Delete(Guid Id)
        {
            PowerContext pc = new PowerContext();
            Equipment m = pc.Equipment.Where(e => e.Id == Id).FirstOrDefault();
            pc.Equipment.Remove(m);
            pc.SaveChanges();
            return RedirectToAction("Index");
        }
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult EditSave(EquipmentModel model)
        {
            PowerContext pc = new PowerContext();
            // A detached entity is rebuilt entirely from the posted model. Id selects the row and
            // Created comes from the form, so the form has to carry the original Created value
            // back. Updated is reset to now.
            Equipment pModel = new Equipment()
            {
                Id = model.Id,
                cjqy_mj = model.cjqy_mj,
                da_time = model.da_time,
                jz_mj = model.jz_mj,
                kysy_xjj_num = model.kysy_xjj_num,
                lk_num = model.lk_num,
                mby_num = model.mby_num,
                mmjc_num = model.mmjc_num,
                other_mj = model.other_mj,
                sdj_num = model.sdj_num,
                shfx_num = model.shfx_num,
                shyf_jz_mj = model.shyf_jz_mj,
                slgd_ss = (int)model.slgd_ss,
                tjqy_mj = model.tjqy_mj,
                tyqy_mj = model.tyqy_mj,
                wscl_ss = (int)model.wscl_ss,
                wwcl_ss = (int)model.wwcl_ss,
                xbj_num = model.xbj_num,
                xxb_num = model.xxb_num,
                xzyf_jz_mj = model.xzyf_jz_mj,
                yjfd_ss = (int)model.yjfd_ss,
                ywyf_jz_mj = model.ywyf_jz_mj,
                zd_mj = model.zd_mj,
                Created = model.Created,
                Updated = DateTime.Now
            };
            // AddOrUpdate matches on the key Id. An existing row has every property overwritten
            // with these values, and an Id not found is inserted as a new row.
            pc.Equipment.AddOrUpdate(pModel);
            if (pc.SaveChanges() > 0)
            {
                TempData["ErrorMsg"] = "编辑成功";
            }
            else
            {
                TempData["ErrorMsg"] = "编辑失败";
            }
            // Redirects to Info with the same Id, and TempData holds the outcome message for that
            // next request.
            return RedirectToAction("Info", new { model.Id });
        }
    }
}
