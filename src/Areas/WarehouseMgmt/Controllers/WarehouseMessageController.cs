/*
 * Shows one page of plasma records. Index asks the plasma service for a page by From/To, offset,
 * limit and warehouse type, then converts each record to a PlasmaModel. It passes the list, the
 * query model with its total and any TempData message to the view.
 */
using CALNELIA.Service;
using CALNELIA.Service.Plasma;
using System;
using System.Collections.Generic;
using System.Web.Mvc;
using CALNELIA.Web.Areas.Collecting.Models;
using CALNELIA.Web.Areas.WarehouseMgmt.Models;
using CALNELIA.Web.Models;
using CALNELIA.DTO.Plasma;

namespace CALNELIA.Web.Areas.WarehouseMgmt.Controllers
{
    public class WarehouseMessageController : WarehouseMgmtBaseController
    {
        //查看中心库库存预警详情

        public override string ViewPower
        {
            get
            {
                return "WarehouseMessageView";
            }
        }
        public ActionResult Index(WarehouseMessageModel model)
        {
            int total = 0;
            IPlasmaService service = ServiceManagerFactory.CreatePlasmaService(UserGuid);

            // The service fills total through the out parameter; the query model keeps it for
            // paging.
            var result = service.GetPlasmaList(model.From,model.To, model.Offset, model.Limit, out total, model.WarehouseType);

            IList<PlasmaModel> list = new List<PlasmaModel>();

            if(result.Count>0)
            {
                foreach(var item in result)
                {
                    list.Add(ModelTransfer.PlasmaTransfer(item));
                }
            }

            
            model.Total = total;

            ViewBag.List = list;
            ViewBag.QueryModel = model;
            // Reading TempData["success"] marks it for removal, so the message shows once, as
            // ErrorMsg.
            ViewBag.ErrorMsg = TempData["success"];

            return View(model);
        }

    }
}
