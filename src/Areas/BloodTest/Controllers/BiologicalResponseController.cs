/*
 * Lists, looks up and records biological responses for blood-test users. Index turns an optional
 * integer filter into the enum and fetches one page of DTOs with a total count. It maps that page
 * to view models for the view. Create pre-fills an archive from an ID number or a plasma card.
 * Save stores the response as a reject reason and redirects to Create, passing a message through
 * TempData that Create reads back into ViewBag.
 */
using CALNELIA.DTO.Plasma.Biological;
using CALNELIA.Service;
using CALNELIA.Utility.Enum;
using CALNELIA.Web.Areas.BloodTest.Models;
using CALNELIA.Web.Areas.Regist.Models;
using CALNELIA.Web.Models;
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;

namespace CALNELIA.Web.Areas.BloodTest.Controllers
{
    public class BiologicalResponseController : BloodTestBaseController
    {
        public ActionResult Index(BiologicalResponseQueryModel model)
        {
            int total;
            // enumValue stays null unless a response type value is supplied, so the service then
            // gets no response-type filter.
            var enumValue = new BiologicalResponseEnum?();
            if (model.ResponTypeValue != null)
                enumValue = (BiologicalResponseEnum?)model.ResponTypeValue;
            // total is filled by the service as the overall match count, independent of Offset and
            // Limit, and is copied to the model for paging.
            IList<BiologicalResponseDTO> result = ServiceManagerFactory.CReateBiologicalResponseService(UserGuid)
                .GetBiologicalResponseDtos(model.From, model.To, model.Offset, model.Limit,out total,enumValue);
            var list = new List<BiologicalResponseModel>();
            foreach (var item in result)
            {
                list.Add(item.BiologicalResponseTransfer());
            }
            model.Total = total;
            ViewBag.Responses = list;
            ViewBag.QueryModel = model;
            return View();
        }

        public ActionResult Create(IdsModel ids)
        {
            ViewBag.ErrorMsg = TempData["ErrorMsg"];
            var model = new BiologicalResponseModel();
            // When both identifiers are blank, an empty archive is shown without calling the
            // service.
            if (string.IsNullOrWhiteSpace(ids.IdNum) && string.IsNullOrWhiteSpace(ids.PlasmaCard))
                model.Archive = new ArchiveModel();
            else
            {
                CALNELIA.DTO.Plasma.PersonalInfo.ArchiveDTO archive = null;
                try
                {
                    // The ID number takes precedence, so the plasma card is only used when the ID
                    // number is blank.
                    if (!string.IsNullOrWhiteSpace(ids.IdNum))
                        archive = ServiceManagerFactory.CreateArchiveService(UserGuid).GetArchiveByIdNum(ids.IdNum);
                    else if (!string.IsNullOrWhiteSpace(ids.PlasmaCard))
                    {
                        archive = ServiceManagerFactory.CreateArchiveService(UserGuid).GetArchiveByPlasmaCard(ids.PlasmaCard);
                    }
                    model.Archive = archive == null ? new ArchiveModel() : archive.ArchiveTransfer();
                }
                catch (CALNELIA.Utility.Exception.ArchiveNotFoundException)
                {
                    // A missing archive falls back to an empty model and replaces any message
                    // carried over from TempData.
                    model.Archive = new ArchiveModel();
                    ViewBag.ErrorMsg = "没有该用户档案信息";
                }
            }
            return View(model);
        }

        [HttpPost]
        public ActionResult Save(BiologicalResponseModel model)
        {
            var dto = model.BiologicalResponseTransfer();
            // The creation time is taken from the server's local clock, and the creator fields
            // come from the signed-in user.
            dto.Created = DateTime.Now;
            dto.Creator = User.User.Name;
            dto.CreatorId = UserGuid;
            // The service receives the BiologicalTest plasma status together with the response.
            ServiceManagerFactory.CreateArchiveService(UserGuid).CreateRejectReasonByBiologicalResponse(dto, PlasmaStatusEnum.BiologicalTest);
            // The message survives the redirect through TempData and is shown by Create.
            TempData["ErrorMsg"] = "保存成功";
            return RedirectToAction("Create");
        }

        public override string ViewPower
        {
            get { return "ResponseView"; }
        }
    }
}
