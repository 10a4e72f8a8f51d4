/*
 * Backs the plasma card record pages: a filtered, paged list, a lookup form that loads a donor
 * archive with its card history, a save action, and a detail view. Save creates the record first
 * and then updates the donor archive with that record's status. Each action gets fresh services
 * from ServiceManagerFactory, scoped by UserGuid, and shares no state between requests.
 */
using CALNELIA.Service;
using CALNELIA.Utility;
using CALNELIA.Web.Areas.Card.Models;
using CALNELIA.Web.Areas.Regist.Models;
using CALNELIA.Web.Models;
using System;
using System.Linq;
using System.Web.Mvc;
using System.Web.WebPages;

namespace CALNELIA.Web.Areas.Card.Controllers
{
    public class PlasmaCardRecordController : CardBaseController
    {
        public override string ViewPower => "PlasmaCardRecordView";
        public ActionResult Index(QueryCardModel model)
        {
            int total;
            var service = ServiceManagerFactory.CreatePlasmaCardRecordService(UserGuid);
            // The total count comes back through the out parameter and is copied to model.Total so
            // the view can page over the full result, not just this page.
            var _Historys = service.GetAllPlasmaCardRecord(model.From, model.To, model.Offset, model.Limit, out total, model.CardStatus, model.Crteria);

            var PlasmaCardRecords = _Historys.Select(x => ModelTransfer.PlasmaCardRecordTransfer(x)).ToList();
            model.Total = total;
            ViewBag.QueryModel = model;
            ViewBag.PlasmaCardRecordList = PlasmaCardRecords;
            return View(model);
        }
        public ActionResult Create(IdsModel ids)
        {
            var cardRecordModel = new PlasmaCardRecordModel();
            cardRecordModel.Archive = new ArchiveModel();
            DTO.Plasma.PersonalInfo.ArchiveDTO _archiveDto = null;
            var _Arservice = ServiceManagerFactory.CreateArchiveService(UserGuid);
            // With neither identifier supplied, the empty form is returned with a blank
            // ArchiveModel and no lookup is made.
            if (string.IsNullOrEmpty(ids.IdNum) && string.IsNullOrEmpty(ids.PlasmaCard))
            {
                return View(cardRecordModel);
            }
            try
            {
                // IdNum takes precedence; the plasma card is used only when IdNum is empty.
                if (!string.IsNullOrEmpty(ids.IdNum))
                {
                    _archiveDto = _Arservice.GetArchiveByIdNum(ids.IdNum);
                }
                else if (!string.IsNullOrEmpty(ids.PlasmaCard))
                {
                    _archiveDto = _Arservice.GetArchiveByPlasmaCard(ids.PlasmaCard);
                }
            }
            catch (CALNELIA.Utility.Exception.ArchiveNotFoundException)
            {
                ViewBag.ErrorMsg = "浆员信息不存在";
                return View(cardRecordModel);
            }

            cardRecordModel.Archive = ModelTransfer.ArchiveTransfer(_archiveDto);

            // A missing plasma card only sets a message; the history is still loaded and the form
            // still shown.
            if (cardRecordModel.Archive.PlasmaCard.IsEmpty())
            {
                ViewBag.ErrorMsg = "浆员暂无供浆证信息";
            }

            //查找浆员供浆证历史
            var _Historys = ServiceManagerFactory.CreatePlasmaCardRecordService(UserGuid).GetAllByArchiveId(_archiveDto.Id);

            var HistoryChange = _Historys.Select(x => ModelTransfer.PlasmaCardRecordTransfer(x)).ToList();

            ViewBag.HistoryChange = HistoryChange;
            return View(cardRecordModel);
        }
        public ActionResult Save(PlasmaCardRecordModel model)
        {
            try
            {
                // ArchiveId is taken from the posted nested Archive, and Created is stamped on the
                // server rather than trusted from the form.
                model.ArchiveId = model.Archive.Id;
                model.Created = DateTime.Now;
                var PlasmaCardRecordDto = ServiceManagerFactory.CreatePlasmaCardRecordService(UserGuid).CreatePlasmaCardRecord(ModelTransfer.PlasmaCardRecordTransfer(model));

                var _arservice = ServiceManagerFactory.CreateArchiveService(UserGuid);
                // The archive update carries only the Id of the saved record's archive, passed
                // together with the saved record's status.
                var archiveDto = new DTO.Plasma.PersonalInfo.ArchiveDTO
                {
                    Id = PlasmaCardRecordDto.ArchiveId

                };
                var archiverecord = _arservice.UpdateSomeForArchive(archiveDto, PlasmaCardRecordDto.Status);

                // The message goes into TempData as well, because TempData survives the redirect
                // that follows.
                TempData["ErrorMsg"] = "新建成功";
                ViewBag.ErrorMsg = "新建成功";
                return SaveAutoRedirect("Create");
            }
            catch (Exception e)
            {
                // Any failure while creating or updating is logged, and the user is sent back to
                // Index with a default query.
                Log.Error(e);
                ViewBag.ErrorMsg = "新建失败，请重新尝试提交，如果多次失败，请联系管理员。";
                return RedirectToAction("Index", new QueryCardModel());
            }
        }
        public ActionResult Info(Guid id)
        {
            var service = ServiceManagerFactory.CreatePlasmaCardRecordService(UserGuid);
            var _entity = service.GetById(id);
            var model = ModelTransfer.PlasmaCardRecordTransfer(_entity);

            model.Creator_Name = ServiceManagerFactory.CreateUserManagementService(UserGuid).GetUserById(model.CreatorId).Name;

            // Sorting by Created ascending lets LastOrDefault below pick the newest record that is
            // strictly earlier.
            var _Historys = ServiceManagerFactory.CreatePlasmaCardRecordService(UserGuid).GetAllByArchiveId(model.ArchiveId).OrderBy(x => x.Created);
            var HistoryChange = _Historys.Select(x => ModelTransfer.PlasmaCardRecordTransfer(x)).ToList();

            ViewBag.HistoryChange = HistoryChange;

            // With records created at times 1, 2 and 3, and this record at 3, PreRecord is the one
            // at 2; if no record is earlier, PreStatus defaults to Card.
            var PreRecord = HistoryChange.LastOrDefault(x => x.Created < model.Created);
            if (PreRecord == null)
                model.PreStatus = Utility.Enum.CardStatusEnum.Card;
            else
                model.PreStatus = PreRecord.Status;

            return View(model);
        }
    }
}
