/*
 * Drives the card delivery screens. View actions fetch archives or delivery records through
 * services that ServiceManagerFactory builds with the current UserGuid, convert them with
 * ModelTransfer and pass them to views through ViewBag. The card-writing and card-check actions
 * answer with JSON objects that carry a result flag and either a message or data, allowed over
 * GET. Paged lists copy the service's out total onto the query model. Approve puts its outcome in
 * TempData and redirects to CheckArchive, so the outcome is carried across the redirect.
 */
using CALNELIA.Utility;
using CALNELIA.Utility.Enum;
using CALNELIA.Utility.Exception;
using CALNELIA.Web.Areas.Card.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using CALNELIA.Web.Areas.Regist.Models;
using System.Web.Mvc;
using CALNELIA.Service;
using CALNELIA.Web.Models;

namespace CALNELIA.Web.Areas.Card.Controllers
{
    public class DeliverController : CardBaseController
    {
        public override string ViewPower
        {
            get
            {
                return "CardDeliver";
            }
        }

        // GET: Card/Deliver
        public ActionResult Index(QueryDeliverModel model)
        {
            int total = 0;
            // The total comes back through out and is copied to model.Total so the view can page
            // through the list.
            var archives = ServiceManagerFactory.CreateCardService(UserGuid).AllApprovedArchives
                (model.Crteria, model.Station, model.From, model.To, model.Offset, model.Limit, out total);
            ViewBag.Candidates = archives.Select(e => ModelTransfer.ArchiveTransfer(e)).ToList();

            model.Total = total;
            ViewBag.QueryModel = model;

            return View();
        }

        public ActionResult CheckArchive(string idNum)
        {
            // Starts as an empty model holding only the requested ID number, so the view still
            // shows that number when idNum is null or no archive is found.
            ArchiveModel archive = new ArchiveModel();
            archive.PersonalInfo.IDNum = idNum;
            try
            {
                if (idNum != null)
                {
                    var archiveService = ServiceManagerFactory.CreateArchiveService(UserGuid);
                    var tmp = archiveService.GetArchiveByIdNum(idNum);
                    archive = ModelTransfer.ArchiveTransfer(tmp);
                    // The converted model is patched by hand with the photo and created time from
                    // the raw record.
                    archive.PersonalInfo.IDPhotoBase64 = tmp.PersonalInfo.IDPhotoBase64;
                    archive.Created = tmp.Created;

                    // 是否显示居住地址
                    var setService = ServiceManagerFactory.CreateSettingService(UserGuid);
                    var showResidenceAddressInICCard = setService.GetBoolValue(SettingKeyEnum.ShowResidenceAddressInICCard);
                    // 显示居住地址并且户籍为外地的情况下才查询
                    if (showResidenceAddressInICCard && tmp.AreaType == AreaTypeEnum.Out)
                    {
                        // Any failure while loading the residence is swallowed so the page still
                        // renders; ViewBag.Residence then holds an empty ResidenceModel instead of
                        // the joined address string.
                        try
                        {
                            var residenceRaw = archiveService.GetResidence(tmp.Id);
                            var residenceArea = ModelTransfer.ResidenceTransfer(residenceRaw);
                            // Joins the parts with no separator: parts A, B, C, D and E give
                            // "ABCDE".
                            ViewBag.Residence = residenceArea.City + residenceArea.County + residenceArea.Township +
                            residenceArea.Village + residenceArea.Address;

                        }
                        catch (Exception)
                        {
                            ViewBag.Residence = new ResidenceModel();
                        }

                    }
                    ViewBag.ShowResidenceAddressInICCard = showResidenceAddressInICCard;
                }
            }
            catch (ArchiveNotFoundException)
            {
                // Only ArchiveNotFoundException is caught here, and other exceptions propagate.
                // The message, with the ID number filled in, is logged and shown to the view.
                string msg = string.Format("证件号 {0} 找不到对应档案，请核对后再查询。", idNum);
                Log.Error(msg);
                ViewBag.ArchiveNotFound = msg;
            }


            return View(archive);
        }

        public ActionResult Approve(Guid archiveId)
        {
            ArchiveModel archive = new ArchiveModel();
            try
            {
                // 批准档案
                bool result = ServiceManagerFactory.CreateArchiveService(UserGuid).SetArchiveValidated(archiveId, this.User.User.Name);
                // When the archive isn't found, nothing is added, so the next page sees no
                // ApproveResult.
                TempData.Add("ApproveResult", result);

            }
            catch (ArchiveNotFoundException)
            {
                Log.Error(string.Format("ArchiveId {0} 找不到对应档案。", archiveId));
            }

            // Redirects without an idNum, so CheckArchive runs with a null idNum and shows an
            // empty archive.
            return RedirectToAction("CheckArchive");
        }

        public ActionResult CreatePlasmaCard(string cardsn, Guid archiveId)
        {
            // An empty archive id is rejected before any service call, so no card is written.
            if (archiveId.Equals(Guid.Empty))
            {
                return Json(new { result = false, msg = "请先选择用户再写卡" }, JsonRequestBehavior.AllowGet);
            }
            try
            {
                var archiveService = ServiceManagerFactory.CreateArchiveService(UserGuid);
                // 维护新卡
                var archive = archiveService.CreateCardSn(cardsn, archiveId);
                // 维护发卡情况
                archiveService.CreateGrantCardSituation(archiveId, cardsn);

                // The result inside data carries the archive status, while the outer result only
                // says both service calls returned.
                var model = new { result = archive.ArchiveStatus, idNum = archive.PersonalInfo.IDNum, gender = archive.PersonalInfo.Gender, name = archive.PersonalInfo.Name, serial = archive.PlasmaCard };
                return Json(new { result = true, data = model }, JsonRequestBehavior.AllowGet);
            }
            catch (CardSnDuplicatedException)
            {
                // Only a duplicate card serial and a missing archive become JSON failures; any
                // other exception propagates.
                var msg = "该卡已使用，请勿重复使用。";
                return Json(new { result = false, msg = msg }, JsonRequestBehavior.AllowGet);
            }
            catch (ArchiveNotFoundException)
            {
                var msg = "没有该档案信息。";
                return Json(new { result = false, msg = msg }, JsonRequestBehavior.AllowGet);
            }
        }

        public ActionResult CheckIcCard(string cardSn, string plasmaCard)
        {
            var archiveService = ServiceManagerFactory.CreateArchiveService(UserGuid);
            if (archiveService.CheckIcCard(cardSn, plasmaCard))
            {
                return Json(new { result = true, msg = "该IC卡存在档案" }, JsonRequestBehavior.AllowGet);
            }
            else
            {
                return Json(new { result = false, msg = "该IC卡不存在档案" }, JsonRequestBehavior.AllowGet);
            }
        }

        public ActionResult Info(QueryDeliverModel model)
        {
            int total = 0;
            // Same paging pattern as Index, but Station is passed last and each record is
            // converted into a view model.
            var deliverRecords = ServiceManagerFactory.CreateCardService(UserGuid).GetDeliverRecords
                (model.Crteria, model.From, model.To, model.Offset, model.Limit, out total, model.Station);

            var ViewList = new List<DeliverRecordModel>();

            foreach (var item in deliverRecords)
            {
                ViewList.Add(ModelTransfer.DeliverRecordTransfer(item));
            }

            model.Total = total;
            ViewBag.ViewLists = ViewList;
            ViewBag.QueryModel = model;

            return View("Info", model);
        }
    }
}
