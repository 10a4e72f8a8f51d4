/*
 * Lists one page of blood samples for intraday testing, filtered by date range, supply number,
 * sample number and an optional sample type. The service is always also passed CirculatSample as a
 * fixed argument. Each result is mapped to a BloodSampleModel, and the page and total count reach
 * the view through ViewBag.
 */
using CALNELIA.Service;
using CALNELIA.Utility.Enum;
using CALNELIA.Web.Areas.Sampling.Models;
using CALNELIA.Web.Controllers;
using CALNELIA.Web.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Http;
using System.Web.Mvc;

namespace CALNELIA.Web.Areas.BloodTest.Controllers
{
    public class IntradayTestController : BaseController
    {
        public override string ViewPower
        {
            get { return "IntradayTest"; }
        }

        public ActionResult Index(IntradayTestQueryModel model)
        {
            var sampleNum = model.SampleNum;
            ISamplingService bloodSampleService = ServiceManagerFactory.CreateSamplingService(UserGuid);
            int total;
            // sampleType stays null when no type is chosen, leaving that filter unset for the
            // service.
            SampleTypeEnum? sampleType = null;
            if (model.SampleType != null)
                sampleType = (SampleTypeEnum?)model.SampleType;
            var result = bloodSampleService.GetIntradayTestList(model.From, model.To, model.SupplySn, sampleNum, model.Offset, model.Limit, out total, sampleType, SampleTypeEnum.CirculatSample).ToList();
            // The capacity is preset to the result count because each result maps to exactly one
            // model.
            var bloodSamples = new List<BloodSampleModel>(result.Count);
            foreach (var r in result)
            {
                // BloodSampleTransfer is called with true for every row.
                var bloodSampleModel = r.BloodSampleTransfer(true);
                bloodSamples.Add(bloodSampleModel);

            }
            model.Total = total;
            ViewBag.bloodSampleModel = bloodSamples;            
            ViewBag.QueryModel = model;
            // The view is named explicitly as "index" rather than resolved from the action.
            return View("index");
        }
    }
}
