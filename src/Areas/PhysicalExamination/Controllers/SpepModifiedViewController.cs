/*
 * Lists plasma-status modification records and shows a single one. Index copies a config switch
 * into the query model and queries the physical examination service with paging, date,
 * archive-change range, card and station filters. It maps each result to ModifiedPlasmaStatusModel
 * and returns the total on the same model. Info loads one record by id and falls back to an empty
 * model with an error message when none is found.
 */
using CALNELIA.Service;
using CALNELIA.Utility;
using CALNELIA.Utility.Exception;
using CALNELIA.Web.Areas.PhysicalExamination.Models;
using CALNELIA.Web.Areas.Regist.Models;
using CALNELIA.Web.Models;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;

namespace CALNELIA.Web.Areas.PhysicalExamination.Controllers
{
    public class SpepModifiedViewController : PhysicalExamBaseController
    {
        public override string ViewPower { get => "SpepModifiedView"; }
        public ActionResult Index(ModifiedViewIndexModel model)
        {
            int total;
            //添加前台页面显示“归档状态更改”查询条件的条件
            var changeArchiveStatus = ConfigHelper.GetBool("ChangePlasmaStatusDescription", false);
            model.ChangePlasmaStatusDescription = changeArchiveStatus;
            // Always false here, overriding any value bound from the request.
            model.ShowArchiveStatusQueryInModifiedView = false;
            var views = ServiceManagerFactory.CreatePhysicalExaminationService(UserGuid).GetExamInfoViewList(model.Crteria, model.From, model.To, model.Offset, model.Limit, out total, model.BeginArchiveStatusModifiedQuery, model.EndArchiveStatusModifiedQuery, model.CardSn, model.Station, true);
            List<ModifiedPlasmaStatusModel> list = new List<ModifiedPlasmaStatusModel>();
            foreach (var item in views)
            {
                list.Add(ModelTransfer.ModifiedPlasmaStatusTransfer(item));
            }
            model.Total = total;
            // These pass along any message another action left in TempData before redirecting
            // here.
            ViewBag.ErrorMsg = TempData["ErrorMsg"];
            ViewBag.CreateSuccessed = TempData["CreateSuccessed"];
            ViewBag.ViewLists = list;
            ViewBag.QueryModel = model;
            return View();
        }

        public ActionResult Info(System.Guid modifiedRecordId)
        {
            // Preset so the view receives a non-null model when the lookup throws
            // NotFoundException.
            ModifiedPlasmaStatusModel modified = new ModifiedPlasmaStatusModel();
            try
            {
                var lists = ServiceManagerFactory.CreateModifiedPlasmaStatusService(UserGuid).GetModifiedPlasmaStatus(modifiedRecordId);
                modified = ModelTransfer.ModifiedPlasmaStatusTransfer(lists);
            }
            catch (NotFoundException)
            {
                // Written straight to ViewBag because this action renders its view directly
                // instead of redirecting.
                ViewBag.ErrorMsg = "数据获取错误";
            }
            return View(modified);
        }
    }
}
