/*
 * Builds the registration list page. The request model's filter and paging values go to the
 * registration service, and each returned record becomes a view model. The list, the query model
 * and any pending message then reach the view through ViewBag.
 */
using CALNELIA.DTO.Plasma;
using CALNELIA.Service;
using System.Web.Http;
using CALNELIA.Utility;
using NPOI.SS.Formula.Functions;
using System.Web.Mvc;
using CALNELIA.Web.Enums;
using CALNELIA.Web.Models;
using System.Collections.Generic;
using System;
using System.Web;
using CALNELIA.Web.Areas.Regist.Models;

namespace CALNELIA.Web.Areas.Regist.Controllers
{
    public partial class RegistrationController : RegistBaseController
    {
        public override string ViewPower => GlobalEnum.Controllers.RegistrationView.ToString();
        public ActionResult Index(QueryRegistrationModel model )
        {
            int Total;

            // The service reports the overall match count through the out parameter Total.
            var list = ServiceManagerFactory.CreateRegistrationService(UserGuid).GetAllRegistration(model.Crteria, model.From, model.To, model.Offset, model.Limit, out Total, model.CardSn, model.Station, model.SupplySn);
            IList<RegistrationModel> regists = new List<RegistrationModel>();
            foreach (RegistrationDTO dto in list)
            {
                regists.Add(ModelTransfer.RegistrationTransfer(dto));
               
            }
           
            // The count rides back on the query model, so the view gets it with the filters.
            model.Total = Total;
            ViewBag.Registrations = regists;
            ViewBag.QueryModel = model;
            // Reading TempData here consumes a message stored before a redirect.
            ViewBag.ErrorMsg = TempData["Registmessage"];
            return View();
        }
       
      
    }
}
