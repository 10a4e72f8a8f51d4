/*
 * Serves the current-day examination status page: Index turns the query model into a paged call on
 * the archive service created for the current user. The returned rows and the updated query model
 * go to the view through ViewBag.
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

namespace CALNELIA.Web.Areas.Regist.Controllers
{
    /// <summary>
    /// 当日检查状况
    /// </summary>
    public class IntradayPlysicalExamController : CALNELIA.Web.Controllers.BaseController
    {

        public override string ViewPower
        {
            get { return "IntradayPlysicalExam"; }
        }

        public ActionResult Index(QueryArchiveCollectingStatusModel model)
        {
            int totalCount = 0;

            // Stays null when the query carries no order condition, so the service receives null;
            // otherwise the model's value is cast directly to the enum.
            ArchiveCollectingStatusOrderConditionEnum? OrderCoditionValue = null;

            if (model.OrderCoditionValue != null)
            {
                OrderCoditionValue = (ArchiveCollectingStatusOrderConditionEnum)model.OrderCoditionValue.Value;
            }

            IList<IntradayPlysicalExamDTO> Archives = CALNELIA.Service.ServiceManagerFactory.CreateArchiveService(this.UserGuid).GetAllIntradayPlysicalExam(
          model.From,
             model.Crteria,
         model.Offset,
        model.Limit,
        out totalCount,
        model.CardSn,
        OrderCoditionValue,
        model.SupplySn);
            // Total comes back through the out parameter so the view can page against it, and
            // ShowTime is switched off for this page.
            model.Total = totalCount;
            model.ShowTime = false;
            ViewBag.Archives = Archives;
            ViewBag.QueryModel = model;
            return View();
        }
    }
}
