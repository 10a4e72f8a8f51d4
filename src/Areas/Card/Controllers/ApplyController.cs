/*
 * Lists the archives that need a plasma card applied for and lets an operator apply for one. Index
 * builds the candidate list in one of two ways: from every pending archive between model.From and
 * model.To, or from the single archive found by a search criterion. It then narrows the list by
 * station and status, pages it, and attaches each archive's latest test result when a setting
 * allows. Create applies for a card under a process-wide lock and records the archive in the
 * shared WebApiApplication.ApplyList so that repeated submissions are refused. It passes its
 * message back through TempData["ApplyError"] on the redirect, and Index reads that message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using Microsoft.Ajax.Utilities;
using CALNELIA.DTO.Plasma.BloodSampleMgmt;
using CALNELIA.DTO.Plasma.PersonalInfo;
using CALNELIA.Service;
using CALNELIA.Utility;
using CALNELIA.Utility.Enum;
using CALNELIA.Utility.Exception;
using CALNELIA.Web.Areas.Card.Models;
using CALNELIA.Web.Areas.Regist.Models;
using CALNELIA.Web.Controllers;
using CALNELIA.Web.Models;

namespace CALNELIA.Web.Areas.Card.Controllers
{
    /// <summary>
    /// 浆员申领页面
    /// </summary>
    public class ApplyController : CardBaseController
    {
        #region 属性
        /// <summary>
        /// 当前视图对象的权限
        /// </summary>
        public override string ViewPower { get { return "CardApply"; } }
        #endregion

        #region Action

        #region 首页（查询操作）
        /// <summary>
        /// 查询操作
        /// </summary>
        /// <param name="model">查询模型</param>
        public ActionResult Index(QueryApplyModel model)
        {
            //获取错误信息
            ViewBag.ErrorMsg = TempData.ContainsKey("ApplyError") ? TempData["ApplyError"] : string.Empty;

            // 获取系统当前的所有档案
            List<ArchiveDTO> list = new List<ArchiveDTO>();

            //浆员血浆领取卡状态修改为血浆领取卡停用参数
            var IsChangePlasmaStatus = ConfigHelper.GetBool("ChangePlasmaStatusDescription", false);

            // An empty criterion loads every archive that still needs an application in the
            // From–To range; otherwise the search is a lookup of one archive.
            if (model.Crteria.IsNullOrWhiteSpace())
            {
                list = ServiceManagerFactory.CreateCardService(UserGuid).AllNeedApplyArchives(model.From, model.To).ToList();
            }
            else
            {
                // A criterion that matches no archive leaves the list empty instead of failing the
                // page.
                try
                {
                    list.Add(ServiceManagerFactory.CreateArchiveService(UserGuid).GetArchiveByCrteria(model.Crteria));
                }
                catch (ArchiveNotFoundException)
                {
                }
            }

            // 根据站点搜索
            if (!model.Station.IsNullOrWhiteSpace())
            {
                list = list.Where(a => a.BranchCode == model.Station).ToList();
            }

            #region 根据状态搜索

            // The separate plasma and archive filters below also run, so both conditions end up
            // applied whether one or both values are given.
            if (model.PlasmaStatusValue != null && model.ArchiveStatusValue != null)
            {
                // With the ChangePlasmaStatusDescription setting on, a plasma status value of 1
                // matches both 未建档 and 血浆领取卡停用 rather than a single enum value.
                if (IsChangePlasmaStatus)
                {
                    list = model.PlasmaStatusValue == 1 ? list.Where(e => (e.PlasmaStatus == PlasmaStatusEnum.未建档|| e.PlasmaStatus == PlasmaStatusEnum.血浆领取卡停用) && (int)e.ArchiveStatus == model.ArchiveStatusValue).ToList() :
                    list.Where(e => (int)e.PlasmaStatus == model.PlasmaStatusValue && (int)e.ArchiveStatus == model.ArchiveStatusValue).ToList();
                }
                else
                {
                    list = list.Where(e => (int)e.PlasmaStatus == model.PlasmaStatusValue && (int)e.ArchiveStatus == model.ArchiveStatusValue).ToList();
                }
            }
            if (model.PlasmaStatusValue != null)
            {
                if (IsChangePlasmaStatus)
                {
                    list = model.PlasmaStatusValue == 1 ? list.Where(e => e.PlasmaStatus == PlasmaStatusEnum.未建档 || e.PlasmaStatus == PlasmaStatusEnum.血浆领取卡停用).ToList() :
                    list.Where(e => (int)e.PlasmaStatus == model.PlasmaStatusValue).ToList();
                }
                else
                {
                    list = list.Where(e => (int)e.PlasmaStatus == model.PlasmaStatusValue).ToList();
                }
            }
            if (model.ArchiveStatusValue != null)
            {
                list = list.Where(e => (int)e.ArchiveStatus == model.ArchiveStatusValue).ToList();
            }

            #endregion

            #region 计算页数

            // Offset is a page index; for example, Offset 2 with Limit 20 skips 40 archives and
            // takes the 41st to the 60th.
            var pageList = list.ToList().Skip(model.Offset * model.Limit).Take(model.Limit).ToList();

            #endregion

            var _collection = new List<ApplyArchiveModel>();
            foreach (var l in pageList)
            {
                var _model = new ApplyArchiveModel();
                _model.ArchiveModel = ModelTransfer.ArchiveTransfer(l);
                // Any exception while building a row drops that archive from the page, so a page
                // can show fewer than Limit rows while Total still counts the archive.
                try
                {
                    // S293 is read for every row; when it is false, the archive's last blood test
                    // result is attached for display.
                    var isdonated = ServiceManagerFactory.CreateSettingService(UserGuid).GetBoolValue(SettingKeyEnum.S293, null);
                    if (!isdonated)
                    {
                        var lastTestResult = ServiceManagerFactory.CreateSamplingService(UserGuid).GetLastTestResult(l.Id);
                        _model.BloodTestResultModel = ModelTransfer.BloodTestResultTransfer(lastTestResult, false);
                    }
                    _collection.Add(_model);
                }
                catch (Exception)
                {

                }
            }



            // This counts every archive that matched the filters, across all pages.
            model.Total = list.Count;

            ViewBag.Candidates = _collection;
            ViewBag.QueryModel = model;

            return View();
        }
        #endregion

        /// <summary>
        /// 开卡操作
        /// </summary>
        [HttpPost]
        public ActionResult Create(Guid id)
        {
            //添加锁，同时只有只有一个浆员的卡在申请状态
            lock (ApplyLock)
            {
                // Holds ApplyCard's message or the in-progress notice; it stays empty when id is
                // Guid.Empty, so the redirect then carries no error.
                string msg = string.Empty;

                //当输入为空时不执行任何操作
                if (id != Guid.Empty)
                {
                    ///申请放到队列中，表示申请中
                    ///判断这个申请是否正在申请中
                    if (WebApiApplication.ApplyList.Contains(id.ToString()))
                    {
                        msg = "该浆员正在申请中，请重新刷新列表";
                    }
                    else
                    {
                        // ApplyCard is only reached for ids not yet in ApplyList; the lock keeps
                        // this check and the later Add together, so two concurrent requests cannot
                        // both apply for the same archive.
                        bool result = ServiceManagerFactory.CreateCardService(UserGuid).ApplyCard(id, User.User.Name, out msg);
                        if (result)
                        {
                            //添加卡成功后，判断系统参数是不是自动打印
                            bool isautoprint = ServiceManagerFactory.CreateSettingService(UserGuid).GetBoolValue(SettingKeyEnum.S59, null);
                            //卡申领成功后自动打印卡
                            if (isautoprint)
                            {
                                //根据id获取档案
                                var archiveDTO = ServiceManagerFactory.CreateArchiveService(UserGuid).GetArchiveByArchiveId(id);
                                // The ID number is kept in TempData for the following request
                                // rather than printed here.
                                TempData["AutoPrintApplyPlamsaCard"] = archiveDTO.PersonalInfo.IDNum;
                            }

                            // Only successful applications are recorded, so a failed one can be
                            // retried, while a second submit for the same archive gets the
                            // in-progress message.
                            WebApiApplication.ApplyList.Add(id.ToString());
                        }
                    }
                }

                // Index copies this key into ViewBag.ErrorMsg on the page the redirect lands on.
                TempData["ApplyError"] = msg;

                // Without a referrer the redirect falls back to Index; otherwise the operator
                // returns to the exact URL they came from, including its query filters.
                if (Request.UrlReferrer == null)
                {
                    return RedirectToAction("Index");
                }

                return Redirect(Request.UrlReferrer.ToString());
            }


        }

        #endregion
        /// <summary>
        /// Static, so one lock object is shared by every ApplyController instance and serializes
        /// all Create requests in the process.
        /// </summary>
        static readonly Object ApplyLock = new Object();
    }
}
