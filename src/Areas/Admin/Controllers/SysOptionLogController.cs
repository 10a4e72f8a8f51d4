/*
 * Lists operation log entries for admins: the query model's keyword, date range, paging and log
 * type go to the log service, each returned record becomes a view model, and the list, total and
 * query model reach the view.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using CALNELIA.DTO.Plasma.SysOptionLog;
using CALNELIA.Web.Areas.Admin.Models;
using CALNELIA.Web.Models;

namespace CALNELIA.Web.Areas.Admin.Controllers
{
    [Authorize]
    public class SysOptionLogController : AdminBaseController
    {
        public override string ViewPower
        {
            get { return "SysOptionLogView"; }
        }

        public ActionResult Index(SysOptionLogModel model)
        {
            int total;
            // The service fills total through the out parameter, giving the count behind the
            // returned page.
            var userlist = CALNELIA.Service.ServiceManagerFactory.CreateSysOptionLogService(UserGuid).GetAllSysOptionLogList(model.Keyword, model.From, model.To, model.Offset, model.Limit, out total, model.LogType);
            var source = new List<SysOptionLogModel>();
            if (userlist.Count != 0)
            {
                foreach (var dto in userlist)
                {
                    var tmpModel = ModelTransfer.SysOptionLogTransfer(dto);
                    source.Add(tmpModel);
                }
            }
            model.Total = total;
            ViewBag.list = source;
            ViewBag.QueryModel = model;
            // A success message from TempData is passed on under the ErrorMsg name.
            ViewBag.ErrorMsg = TempData["success"];
            return View(model);
        }
    }
}
