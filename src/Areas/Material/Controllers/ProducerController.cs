/*
 * Lists, creates and edits producers through a producer service made per request from UserGuid,
 * converting between ProducerModel and the service DTO with ModelTransfer. Index widens the query
 * to every date and switches ShowTime off before it asks for one page of producers and the total
 * count. A ProducerFoundException from Create or Edit returns the posted form with an error
 * message, so the user can change the code or the name.
 */
using System;
using System.Web;
using System.Web.Mvc;
using CALNELIA.Web.Areas.Material.Models;
using CALNELIA.Web.Models;
using CALNELIA.Utility.Exception;
using CALNELIA.Service;

namespace CALNELIA.Web.Areas.Material.Controllers
{
    public class ProducerController : MaterialBaseController
    {

        public ActionResult Index(QueryWithoutCrteriaModel model)
        {
           
            model.From = DateTime.MinValue;
            model.To = DateTime.MaxValue;
            model.ShowTime = false;
            var count = 0;
            var producers = ServiceManagerFactory.CreateProducerService(UserGuid).GetProducers(model.Crteria,model.From,model.To,model.Offset,model.Limit,out count);
            model.Total = count;
            ViewBag.Models = ModelTransfer.ProducersTransfer(producers);
            ViewBag.QueryModel = model;
            return View();
        }

        public ActionResult Create()
        {
            return View();
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Create(ProducerModel model)
        {
            var msg = string.Empty;
            try
            {
                if (model != null)
                {
                    var dto = ModelTransfer.ProducerTransfer(model);
                    // Created and Updated are set on the DTO after conversion, so they replace
                    // whatever values the conversion put there.
                    dto.Created = DateTime.Now;
                    dto.Updated = DateTime.Now;
                    ServiceManagerFactory.CreateProducerService(UserGuid).Create(dto);
                }
            }
            catch (ProducerFoundException)
            {
                msg = "生产厂商编码,生产厂商名字已存在,不能重复";
                ViewBag.ErrorMsg = msg;
                return View(model);
            }
            return RedirectToAction("Index");
        }

        public ActionResult Edit(Guid id)
        {
            try
            {
                var producer = ServiceManagerFactory.CreateProducerService(UserGuid).Get(id);

                return View(ModelTransfer.ProducerTransfer(producer));

            }
            catch (ProducerNotFoundException)
            {
                // An unknown id sends the user back to the list instead of showing an empty form.
                return RedirectToAction("Index");
            }

        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Edit(ProducerModel model)
        {
            var msg = string.Empty;
            try
            {

                if (model != null)
                {
                    var dto = ModelTransfer.ProducerTransfer(model);
                    var r = ServiceManagerFactory.CreateProducerService(UserGuid).Update(dto);

                    // Only a true result from Update redirects; a false result redisplays the
                    // posted form with no message.
                    if (r)
                    {
                        return RedirectToAction("Index");
                    }
                }
            }
            catch (ProducerFoundException)
            {
                msg = "生产厂商编码,生产厂商名字已存在,不能重复";
                ViewBag.ErrorMsg = msg;
                return View(model);
            }
           
            return View(model);
        }

        public override string ViewPower
        {
            // This controller reports a single power name, unlike the comma-separated list in the
            // goods controller.
            get { return "ProducerView"; }
        }
    }
}
