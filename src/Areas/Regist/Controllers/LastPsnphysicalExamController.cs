/*
 * Serves the latest-examination-conclusion page: Index passes the query's criteria, From/To range,
 * paging and card number to the archive service for the current user. It returns the default view
 * with the rows and query model in ViewBag.
 */
using CALNELIA.DTO.Plasma.PersonalInfo;
using CALNELIA.Service;
using CALNELIA.Service.Plasma;
using CALNELIA.Utility.Enum;
using CALNELIA.Web.Areas.Regist.Models;
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using CALNELIA.Web;

namespace CALNELIA.Web.Areas.Regist.Controllers
{
    /// <summary>
    /// 最近一次检查结论
    /// </summary>
    public class LastPsnphysicalExamController : CALNELIA.Web.Controllers.BaseController
    {
        public override string ViewPower
        {
            get { return "LastPsnphysicalExam"; }
        }

        public ActionResult Index(QueryLastPsnphysicalExamModel model)
        {
            int totalCount = 0;
            IList<LatestPersonPhysicalExamDTO> Archives = CALNELIA.Service.ServiceManagerFactory.CreateArchiveService(this.UserGuid).GetAllLatestPersonPhysicalExam(
            model.Crteria,
            model.From,
            model.To,
            model.Offset,
            model.Limit,
            out totalCount,
            model.CardSn);
            // The count from the out parameter is written back to the model; ShowLatestExamInfo is
            // turned on here while ShowTime stays off.
            model.Total = totalCount;
            model.ShowTime = false;
            model.ShowLatestExamInfo = true;
            ViewBag.Archives = Archives;
            ViewBag.QueryModel = model;
            return View();
        }
    }
}
