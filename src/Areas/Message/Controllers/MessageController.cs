/*
 * Lists stored messages created within a date window, optionally matching a plasma card or name
 * exactly, and pages them newest first into the view.
 */
using CALNELIA.Database;
using CALNELIA.Web.Areas.Message.Models;
using CALNELIA.Web.Controllers;
using System;
using System.Linq;
using System.Web.Mvc;

namespace CALNELIA.Web.Areas.Message.Controllers
{
    public class MessageController : BaseController
    {
        public override string ViewPower
        {
            get { return null; }
        }

        public ActionResult Index(QuerMessageModel model)
        {
            PowerContext db = new PowerContext();
            // Both bounds are exclusive, so a message created exactly at From or To is left out.
            var query = db.Messages.Where(m => m.Created > model.From && m.Created < model.To);
            if (!string.IsNullOrWhiteSpace(model.Crteria))
                query = query.Where(t => t.PlasmaCard == model.Crteria || t.Name == model.Crteria);
            var query2 = query.Select(p => new MessageModel
            {
                Created = p.Created,
                Content = p.Content,
                Name = p.Name,
                SupplyNum = p.SupplyNum,
                CollectedTime = p.CollectedTime ?? DateTime.MinValue,
                ReportTime = p.ReportTime ?? DateTime.MinValue,
                PlasmaCard = p.PlasmaCard,
                Result = p.Result
            });

            // The total is counted before paging. Offset acts as a page index, so Offset 2 with
            // Limit 20 skips 40 rows.
            model.Total = query2.Count();
            int no = (model.Offset) * model.Limit;

            ViewBag.MessageList = query2.OrderByDescending(e => e.Created).Skip(no).Take(model.Limit).ToList();
            ViewBag.QueryModel = model;
            return View();
        }
    }   
}
