/*
 * Serves the back-office screens for recording how an unqualified plasma donor and their donations
 * are handled. Each record is a header tied to an archive, plus a list of per-donation detail
 * rows. Create looks up an archive from one of several identifiers and decides whether a new
 * record may be saved. Save, Edit and Delete write the header first and then the detail rows,
 * linking the rows by the header's Id. GetPlasma answers an AJAX lookup that builds one detail row
 * from a supply number. Messages pass between requests through TempData under the "ErrorMsg" and
 * "CreateSuccess" keys.
 */
using Microsoft.Ajax.Utilities;
using CALNELIA.DTO.Plasma.Biological;
using CALNELIA.DTO.Plasma.PersonalInfo;
using CALNELIA.DTO.Plasma.PlasmaStorage;
using CALNELIA.DTO.User;
using CALNELIA.Service;
using CALNELIA.Utility;
using CALNELIA.Utility.Exception;
using CALNELIA.Web.Areas.Collecting.Models;
using CALNELIA.Web.Areas.Regist.Models;
using CALNELIA.Web.Models;
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using System.Web.WebPages;

namespace CALNELIA.Web.Areas.Collecting.Controllers
{
    public class PlasmaHandleManageController : CollectingBaseController
    {
        /// <summary>
        /// Permission key that CollectingBaseController checks for this screen.
        /// </summary>
        public override string ViewPower => "PlasmaHandleManage";

        public ActionResult Index(PlasmaHandleManageQueryModel model)
        {

            // Receives the full match count from GetAllList, while the returned page is limited by
            // model.Offset and model.Limit. The count drives paging in the view.
            int total;
            var unqualifiedArchiveHandleResponses = ServiceManagerFactory.CreateUnqualifiedArchiveHandleResponseService(UserGuid)
                .GetAllList(model.Crteria, model.From, model.To, model.Offset, model.Limit, out total,model.CardSn);
            model.Total = total;

            List<UnqualifiedArchiveHandleResponseModel> list = new List<UnqualifiedArchiveHandleResponseModel>();
            // Each row costs one extra user-service call to turn CreatorId into a display name, so
            // a page of 20 rows makes 20 lookups.
            foreach (UnqualifiedArchiveHandleResponseDto Archives in unqualifiedArchiveHandleResponses)
            {
                var plasmaModel = ModelTransfer.UnqualifiedArchiveHandleResponseTransfer(Archives);
                var user = ServiceManagerFactory.CreateUserManagementService(UserGuid).GetUserByIdOther(plasmaModel.CreatorId);
                plasmaModel.Creator = user.Name;
                list.Add(plasmaModel);
            }
            // Carries over messages that Save, Edit or Delete stored in TempData before
            // redirecting here.
            ViewBag.ErrorMsg = TempData["ErrorMsg"];
            ViewBag.CreateSuccess = TempData["CreateSuccess"];
            ViewBag.List = list;
            ViewBag.QueryModel = model;
            return View();
        }

        public ActionResult Create(IdsModel ids)
        {
            // Stays true unless the request is invalid or the archive already has a handle record.
            // The view reads it through ViewBag.IsCanSave to decide whether saving is offered.
            bool isCanSave = true;
            ViewBag.ErrorMsg = TempData["ErrorMsg"];
            ViewBag.CreateSuccess = TempData["CreateSuccess"];
            UnqualifiedArchiveHandleResponseModel model = new UnqualifiedArchiveHandleResponseModel();
            model.Archive = new ArchiveModel();
            // Defaults the creator and reviewer to the signed-in user's name, because a new record
            // has no stored creator yet.
            model.Creator = User.User.Name;
            model.ReviewUser = User.User.Name;

            //验证请求。
            if (ids.Valid)
            {
                try
                {
                    // Only the first non-blank identifier is used, in this order: IdNum,
                    // PlasmaCard, ArchiveCode, SupplyNum. If IdNum is "  " and PlasmaCard is
                    // filled, the lookup goes by PlasmaCard. If all four are blank, archive stays
                    // null and the form opens empty but still savable.
                    ArchiveDTO archive = null;
                    //身份证档案号优先。
                    if (!(ids.IdNum == null || ids.IdNum.IsNullOrWhiteSpace() || ids.IdNum.IsEmpty()))
                    {
                        var unqualifiedArchiveService = ServiceManagerFactory.CreateArchiveService(UserGuid);
                        archive = unqualifiedArchiveService.GetArchiveByIdNum(ids.IdNum);
                    }
                    else if (!(ids.PlasmaCard == null || ids.PlasmaCard.IsNullOrWhiteSpace() || ids.PlasmaCard.IsEmpty()))
                    {
                        archive = ServiceManagerFactory.CreateArchiveService(UserGuid).GetArchiveByPlasmaCard(ids.PlasmaCard);
                    }
                    else if (!(ids.ArchiveCode == null || ids.ArchiveCode.IsNullOrWhiteSpace() || ids.ArchiveCode.IsEmpty()))
                    {
                        archive = ServiceManagerFactory.CreateArchiveService(UserGuid).GetArchiveByArchiveCode(ids.ArchiveCode);
                    }

                    else if (!(ids.SupplyNum == null || ids.SupplyNum.IsNullOrWhiteSpace() || ids.SupplyNum.IsEmpty()))
                    {
                        archive = ServiceManagerFactory.CreateArchiveService(UserGuid).GetArchiveBySupplyNum(ids.SupplyNum);
                    }

                    if (archive != null)
                    {
                        ViewBag.IsValidated = true;
                        model.Archive = ModelTransfer.ArchiveTransfer(archive);
                        // Looks for an existing handle record for this archive. A non-empty Id
                        // blocks a second record from being created.
                        var uar = ServiceManagerFactory.CreateUnqualifiedArchiveHandleResponseService(UserGuid).GetArchiveHandleByArchiveId(model.Archive.Id);
                        if (uar != null && uar.Id != Guid.Empty)
                        {
                            isCanSave = false;
                            // ViewBag.ErrorMsg was already copied from TempData above, so this
                            // message travels in TempData to a later request rather than into this
                            // view.
                            TempData["ErrorMsg"] = "该浆员当天已存在供浆者信息处理";
                        }
                    }
                }
                catch (NoRegistrationException)
                {
                    //当天无登记记录算不合格在内，即处理了，满足业务需求。
                }
                catch (ArchiveNotFoundException)
                {
                    // Leaves isCanSave true and model.Archive as the blank ArchiveModel created
                    // above.
                    TempData["ErrorMsg"] = "没有该浆员档案";
                }
                catch (SampleNotFoundException)
                {
                    // Discards any archive data already copied into the model, so the form shows
                    // empty archive fields while saving stays allowed.
                    model.Archive = new ArchiveModel();
                }
            }
            else
            {
                // An invalid IdsModel disables saving without attempting any lookup.
                isCanSave = false;
            }

            ViewBag.IsCanSave = isCanSave;
            return View(model);
        }

        [HttpPost]
        public ActionResult Save(UnqualifiedArchiveHandleResponseModel model)
        {
            // A record is only created when at least one detail row was posted. Otherwise the same
            // form is shown again with the posted data.
            if (model.PlasmaHandleDetails != null && model.PlasmaHandleDetails.Count > 0)
            {
                UnqualifiedArchiveHandleResponseDto unqualifiedArchiveHandleResponseDto = ModelTransfer.UnqualifiedArchiveHandleResponseTransfer(model);
                // The header must be created first, because each detail row needs the header's new
                // Id as its UnqualifiedArchiveId.
                UnqualifiedArchiveHandleResponseDto resultDto = ServiceManagerFactory.CreateUnqualifiedArchiveHandleResponseService(UserGuid)
                        .CreateArchiveHandle(unqualifiedArchiveHandleResponseDto);
                if (resultDto != null)
                {
                    // Detail rows are created one at a time. A null resultDto skips all of them,
                    // so no rows are written without a header.
                    foreach (var item in model.PlasmaHandleDetails)
                    {
                        UnqualifiedPlasmaHandleResponseDto unqualifiedPlasmaHandleResponseDto = ModelTransfer.UnqualifiedPlasmaHandleResponseTransfer(item);
                        unqualifiedPlasmaHandleResponseDto.UnqualifiedArchiveId = resultDto.Id;
                        ServiceManagerFactory.CreateUnqualifiedPlasmaHandleResponseService(UserGuid)
                            .CreatePlasmaHandle(unqualifiedPlasmaHandleResponseDto);
                    }
                }
                // Both the success and the failure text go under the "ErrorMsg" key. The Create
                // view shows whichever one is set.
                TempData["ErrorMsg"] = resultDto != null ? "新建供浆者处理信息成功。" : "新建供浆者处理信息失败。";
                return SaveAutoRedirect("Create");
            }
            else
            {
                TempData["ErrorMsg"] = "未获取到明细列表。";
                return View(model);
            }
        }

        public ActionResult Edit(Guid id)
        {
            var errorMsg = string.Empty;
            var unqualifiedArchiveHandleResponseModel = new UnqualifiedArchiveHandleResponseModel();

            // Set to false when loading fails, so the view can hide or disable saving for a record
            // that could not be read.
            ViewBag.isCanSave = true;
            try
            {
                // Any failure while reading the header, the creator or the detail rows falls into
                // the catch. The view then gets whatever the model held at that point, with an
                // error message.
                UnqualifiedArchiveHandleResponseDto unqualifiedArchiveHandleResponseDto = ServiceManagerFactory.CreateUnqualifiedArchiveHandleResponseService(UserGuid)
                    .GetArchiveHandle(id);

                unqualifiedArchiveHandleResponseModel = ModelTransfer.UnqualifiedArchiveHandleResponseTransfer(unqualifiedArchiveHandleResponseDto);
                var user = ServiceManagerFactory.CreateUserManagementService(UserGuid).GetUserByIdOther(unqualifiedArchiveHandleResponseModel.CreatorId);
                unqualifiedArchiveHandleResponseModel.Creator = user.Name;

                IList<UnqualifiedPlasmaHandleResponseDto> unqualifiedPlasmaHandleResponseDto = ServiceManagerFactory.CreateUnqualifiedPlasmaHandleResponseService(UserGuid)
                    .GetPlasmaHandleList(id);

                // Starts from an empty list so the view always gets a non-null collection, even
                // when the record has no detail rows.
                unqualifiedArchiveHandleResponseModel.PlasmaHandleDetails = new List<PlasmaHandleList>();
                foreach (var item in unqualifiedPlasmaHandleResponseDto)
                {
                    unqualifiedArchiveHandleResponseModel.PlasmaHandleDetails.Add(ModelTransfer.UnqualifiedPlasmaHandleResponseTransfer(item));
                }
            }
            catch (Exception)
            {
                errorMsg = "暂未找到该浆员供浆者处理信息。";
                ViewBag.isCanSave = false;
            }

            ViewBag.ErrorMsg = errorMsg;
            return View(unqualifiedArchiveHandleResponseModel);
        }

        [HttpPost]
        public ActionResult Edit(UnqualifiedArchiveHandleResponseModel model)
        {
            try
            {
                UnqualifiedArchiveHandleResponseDto unqualifiedArchiveHandleResponseDto = ModelTransfer.UnqualifiedArchiveHandleResponseTransfer(model);
                // The detail rows are rebuilt only when the header update reports success.
                var result = ServiceManagerFactory.CreateUnqualifiedArchiveHandleResponseService(UserGuid)
                    .UpdateArchiveHandle(unqualifiedArchiveHandleResponseDto);
                if (result)
                {
                    // Removes all existing detail rows for this header, then writes every posted
                    // row again, so the posted list replaces the stored one completely.
                    ServiceManagerFactory.CreateUnqualifiedPlasmaHandleResponseService(UserGuid)
                            .DeletePlasmaHandle(unqualifiedArchiveHandleResponseDto.Id);

                    foreach (var item in model.PlasmaHandleDetails)
                    {
                        UnqualifiedPlasmaHandleResponseDto unqualifiedPlasmaHandleResponseDto = ModelTransfer.UnqualifiedPlasmaHandleResponseTransfer(item);
                        unqualifiedPlasmaHandleResponseDto.UnqualifiedArchiveId = unqualifiedArchiveHandleResponseDto.Id;
                        ServiceManagerFactory.CreateUnqualifiedPlasmaHandleResponseService(UserGuid)
                            .UpdatePlasmaHandle(unqualifiedPlasmaHandleResponseDto);
                    }
                }

                TempData["ErrorMsg"] = result ? "修改供浆者处理信息成功。" : "修改供浆者处理信息失败。";
                // Records the boolean outcome so the Index view can style the message shown after
                // the redirect.
                TempData["CreateSuccess"] = result;
            }
            catch
            {
                TempData["ErrorMsg"] = "修改供浆者处理信息失败，请尝试重新提交，若失败多次请联系管理员。";
                TempData["CreateSuccess"] = false;
            }
            return SaveAutoRedirect("Index");
        }

        /// <summary>
        /// Loads the record the same way the GET Edit action does, for the read-only view.
        /// </summary>
        public ActionResult Info(Guid id)
        {
            var errorMsg = string.Empty;
            var unqualifiedArchiveHandleResponseModel = new UnqualifiedArchiveHandleResponseModel();

            ViewBag.isCanSave = true;
            try
            {
                UnqualifiedArchiveHandleResponseDto unqualifiedArchiveHandleResponseDto = ServiceManagerFactory.CreateUnqualifiedArchiveHandleResponseService(UserGuid)
                    .GetArchiveHandle(id);

                unqualifiedArchiveHandleResponseModel = ModelTransfer.UnqualifiedArchiveHandleResponseTransfer(unqualifiedArchiveHandleResponseDto);
                var user = ServiceManagerFactory.CreateUserManagementService(UserGuid).GetUserByIdOther(unqualifiedArchiveHandleResponseModel.CreatorId);
                unqualifiedArchiveHandleResponseModel.Creator = user.Name;

                IList<UnqualifiedPlasmaHandleResponseDto> unqualifiedPlasmaHandleResponseDto = ServiceManagerFactory.CreateUnqualifiedPlasmaHandleResponseService(UserGuid)
                    .GetPlasmaHandleList(id);

                unqualifiedArchiveHandleResponseModel.PlasmaHandleDetails = new List<PlasmaHandleList>();
                foreach (var item in unqualifiedPlasmaHandleResponseDto)
                {
                    unqualifiedArchiveHandleResponseModel.PlasmaHandleDetails.Add(ModelTransfer.UnqualifiedPlasmaHandleResponseTransfer(item));
                }
            }
            catch (Exception)
            {
                errorMsg = "暂未找到该浆员供浆者处理信息。";
                ViewBag.isCanSave = false;
            }

            ViewBag.ErrorMsg = errorMsg;
            return View(unqualifiedArchiveHandleResponseModel);
        }

        [HttpGet]
        public ActionResult GetPlasma(string supplysn, string archiveId, string handleId)
        {
            PlasmaHandleList model = new PlasmaHandleList();
            try
            {
                // The supply number is trimmed before both lookups, so " 123 " and "123" find the
                // same donation.
                supplysn = supplysn.Trim();
                // Checks whether this supply number already has a detail row. The handleId
                // argument is passed through so the service can apply it.
                UnqualifiedPlasmaHandleResponseDto plasmaHandle = ServiceManagerFactory.CreateUnqualifiedPlasmaHandleResponseService(UserGuid)
                    .GetPlasmaHandleBySupplysn(supplysn, handleId);

                PlasmaDTO plasma = ServiceManagerFactory.CreatePlasmaService(UserGuid).GetPlasma(supplysn);

                //有登记记录则创建！
                model.ResponseId = Guid.NewGuid();
                model.PlasmaId = plasma.Id;
                model.DateCollected = plasma.DateCollected.ToString("yyyy-MM-dd");
                model.SupplySn = plasma.SupplySn;
                model.UnqualifiedPlasmaReason = null;
                // Set to 1 only after the plasma lookup succeeds. NotFoundException sets it to 0
                // and the other fields stay at their defaults.
                model.HavePlasms = 1;
                // Compares the caller's archiveId string with Guid.ToString(), which gives
                // lowercase hyphenated text. An uppercase or brace-wrapped id therefore yields 0
                // even for the same archive.
                model.IsMe = archiveId == plasma.Registration.ArchiveId.ToString() ? 1 : 0;
                // Set to 1 when this supply number already has a stored handle row, so the client
                // can flag it as a duplicate.
                model.IsHandle = (plasmaHandle != null && plasmaHandle.Id != Guid.Empty) ? 1 : 0;
            }
            catch (NotFoundException)
            {
                model.HavePlasms = 0;
            }

            // AllowGet is needed because this action answers GET requests with JSON.
            return Json(model, JsonRequestBehavior.AllowGet);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Delete(Guid id)
        {
            var errorMsg = string.Empty;
            try
            {
                // Detail rows are removed only after the header delete returns true. Both deletes
                // use the same header Id.
                var result = ServiceManagerFactory.CreateUnqualifiedArchiveHandleResponseService(UserGuid)
                            .DeleteArchiveHandle(id);
                if (result)
                {
                    ServiceManagerFactory.CreateUnqualifiedPlasmaHandleResponseService(UserGuid)
                        .DeletePlasmaHandle(id);
                }

                // Shown on Index after the redirect through TempData.
                TempData["ErrorMsg"] = result ? "删除成功" : "删除失败";
                return RedirectToAction("Index");
            }
            catch (Exception)
            {
                errorMsg = "删除失败";
                ViewBag.ErrorMsg = errorMsg;
            }

            return View();
        }
    }
}
