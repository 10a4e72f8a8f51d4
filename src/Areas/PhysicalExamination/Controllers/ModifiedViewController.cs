/*
 * Serves a filtered, paged list of plasma-status modification records and the detail of one
 * record. Index reads a config flag and a stored setting onto the query model, then asks the
 * examination service for one page of records. It converts each record into a view model and
 * passes the list, the query model and any pending messages through ViewBag. Info loads a single
 * record by id and renders it directly as the view model.
 */
using CALNELIA.DTO;
using CALNELIA.DTO.Plasma.PhysicalInfo;
using CALNELIA.Service;
using CALNELIA.Utility;
using CALNELIA.Utility.Enum;
using CALNELIA.Web.Areas.PhysicalExamination.Models;
using CALNELIA.Web.Areas.Regist.Models;
using CALNELIA.Web.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using NPOI.SS.Formula.Functions;

namespace CALNELIA.Web.Areas.PhysicalExamination.Controllers
{
    public class ModifiedViewController : PhysicalExamBaseController
    {
        public ActionResult Index(ModifiedViewIndexModel model)
        {
            // Receives the count reported by the service through its out parameter and ends up in
            // model.Total.
            int total;

            //修改浆态原因
            var physicalInfoChangePlasmaDsecription = ConfigHelper.GetBool("ChangePlasmaStatusDescription");
            model.ChangePlasmaStatusDescription = physicalInfoChangePlasmaDsecription;

            model.ShowArchiveStatusQueryInModifiedView = ServiceManagerFactory.CreateSettingService(UserGuid).GetBoolValue(SettingKeyEnum.ShowArchiveStatusQueryInModifiedView);

            var service = ServiceManagerFactory.CreatePhysicalExaminationService(UserGuid);
            var lists = service.GetExamInfoViewList(model.Crteria, model.From, model.To, model.Offset, model.Limit, out total, 
                model.BeginArchiveStatusModifiedQuery, model.EndArchiveStatusModifiedQuery, model.CardSn, model.Station);

            var viewLists = new List<ModifiedPlasmaStatusModel>();

            // The foreach casts each element to ModifiedPlasmaStatusDTO, so an element of any
            // other type throws InvalidCastException.
            foreach (ModifiedPlasmaStatusDTO regist in lists)
            {
                viewLists.Add(ModelTransfer.ModifiedPlasmaStatusTransfer(regist));
            }

            model.Total = total;

            // Reading TempData marks these entries for removal, so the messages show only on this
            // render.
            ViewBag.ErrorMsg = TempData["ErrorMsg"];
            ViewBag.CreateSuccessed = TempData["CreateSuccessed"];
            ViewBag.ViewLists = viewLists;
            // View() gets no model, so the view must read the query model, now holding Total and
            // both flags, from ViewBag.
            ViewBag.QueryModel = model;

            return View();
        }

        public ActionResult Info(Guid modifiedRecordId)
        {
            var model = new RegistrationModel();

            var reg = ServiceManagerFactory.CreateModifiedPlasmaStatusService(UserGuid).GetModifiedPlasmaStatus(modifiedRecordId);
            var info = ModelTransfer.ModifiedPlasmaStatusTransfer(reg);

            return View(info);
        }

        public override string ViewPower => "ModifiedView";
        
    }
}
