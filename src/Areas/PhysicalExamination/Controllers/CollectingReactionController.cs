/*
 * Serves pages that list, create and edit collecting-reaction records tied to a registration, and
 * that add or edit follow records under each reaction. Every action builds its services through
 * ServiceManagerFactory with the current UserGuid. It converts service DTOs to view models with
 * ModelTransfer, and converts the posted models back the same way. Status messages pass between
 * requests through TempData["ErrorMsg"]: a POST stores one and redirects, and Index or Create
 * copies it into ViewBag. Follow record pages take a registration id and a reaction id, and the
 * POST actions reload the reaction to rebuild both before redirecting.
 */
using System;
using System.Collections.Generic;
using System.Web.Mvc;

using CALNELIA.Service;
using System.Linq.Expressions;
using CALNELIA.Web.Areas.Regist.Models;
using CALNELIA.Web.Areas.PhysicalExamination.Models;
using CALNELIA.Web.Models;
using CALNELIA.DTO.Plasma;
using CALNELIA.Web.Areas.PlasmaStorageMgmt.Controllers;
using CALNELIA.DTO.Plasma.PersonalInfo;
using CALNELIA.DTO.Plasma.PhysicalInfo;
using CALNELIA.Utility.Exception;

namespace CALNELIA.Web.Areas.PhysicalExamination.Controllers
{
    public class CollectingReactionController : WeighingBaseController
    {
        /// <summary>
        /// Overrides the base controller's ViewPower with this controller's fixed key,
        /// "CollectingReaction".
        /// </summary>
        public override string ViewPower
        {
            get
            {
                return "CollectingReaction";
            }
        }
        public CollectingReactionController()
        {

        }

        /// <summary>
        /// Runs the filtered, paged query from the posted criteria; the service returns one page of
        /// rows and reports the full match count through the out parameter, which becomes
        /// model.Total for paging.
        /// </summary>
        public ActionResult Index(CollectingReactionDisplayModel model)
        {
            var svr = ServiceManagerFactory.CreateCollectingReactionService(UserGuid);
            int total;
            var collectingreactions = svr.GetCollectingReactions(model.SupplySn, model.Crteria, model.From, model.To,
                model.Offset, model.Limit, out total);
            var tempList = new List<CollectingReactionModel>();
            foreach(var temp in collectingreactions)
            {
                // The true flag is passed on every list row, matching the Edit and FollowRecord
                // conversions.
                tempList.Add(ModelTransfer.CollectingReactionTransfer(temp, true));
            }
            model.Total = total;
            model.CollectingReactionModels = tempList;
            // The query model is also put in ViewBag so the view can rebuild its filter and paging
            // state apart from the row data.
            this.ViewBag.QueryModel = model;
           
            // Picks up the message OnEdit leaves in TempData before redirecting here.
            this.ViewBag.ErrorMsg = this.TempData["ErrorMsg"];
            return this.View(model);
        }
        /// <summary>
        /// Prepares a blank reaction form, filled from the person's latest registration when a
        /// lookup key is given. Keys are tried in order PlasmaCard, IdNum, SupplyNum, and only the
        /// first non-blank one is used.
        /// </summary>
        public ActionResult Create(CreateCollectingReactionIdsModel ids)
        {
            var model = new CollectingReactionModel();

            // Starts as a fresh DTO so the Id check below has an object to read even when no key
            // is given or a lookup throws.
            RegistrationDTO rdto = new RegistrationDTO();
            // Copies the message from OnCreate's redirect first; any lookup message set below
            // replaces it.
            this.ViewBag.ErrorMsg = this.TempData["ErrorMsg"];
            try
            {
                
                if (!string.IsNullOrWhiteSpace(ids.PlasmaCard))
                {
                  
                    var ardto = ServiceManagerFactory.CreateArchiveService(UserGuid).GetArchiveByPlasmaCard(ids.PlasmaCard);
                    rdto = ServiceManagerFactory.CreateRegistrationService(UserGuid).GetLastRegistration(ardto.Id, true);
                    // The registration Id is the key here; Edit and FollowRecord use the same
                    // lookup with an id in that role.
                    var ccdto = ServiceManagerFactory.CreateCollectingReactionService(UserGuid).GetCollectingReaction(rdto.Id);//判断该流水是否已存在反应记录
                    if (ccdto != null)
                    {
                        // Clearing the Id makes the check below skip the registration, so an empty
                        // form is shown rather than a second reaction for the same registration.
                        rdto.Id = Guid.Empty;
                        this.ViewBag.ErrorMsg = "该流水已有献浆反应记录";
                    }
                       

                }
                else if (!string.IsNullOrWhiteSpace(ids.IdNum))
                {
                    var ardto = ServiceManagerFactory.CreateArchiveService(UserGuid).GetArchiveByIdNum(ids.IdNum);
                    rdto = ServiceManagerFactory.CreateRegistrationService(UserGuid).GetLastRegistration(ardto.Id, true);
                    var ccdto = ServiceManagerFactory.CreateCollectingReactionService(UserGuid).GetCollectingReaction(rdto.Id);//判断该流水是否已存在反应记录
                    if (ccdto != null)
                    {
                        rdto.Id = Guid.Empty;
                        this.ViewBag.ErrorMsg = "该流水已有献浆反应记录";
                    }
                }
                else if (!string.IsNullOrWhiteSpace(ids.SupplyNum))
                {
                    var ardto = ServiceManagerFactory.CreateArchiveService(UserGuid).GetArchiveBySupplyNum(ids.SupplyNum);
                    rdto = ServiceManagerFactory.CreateRegistrationService(UserGuid).GetLastRegistration(ardto.Id, true);
                    var ccdto = ServiceManagerFactory.CreateCollectingReactionService(UserGuid).GetCollectingReaction(rdto.Id);//判断该流水是否已存在反应记录
                    if (ccdto != null)
                    {
                        rdto.Id = Guid.Empty;
                        this.ViewBag.ErrorMsg = "该流水已有献浆反应记录";
                    }
                }
            }
            catch(NoRegistrationException)
            {
                this.ViewBag.ErrorMsg = "该用户还未登记";
            }
            catch(ArchiveNotFoundException)
            {
                this.ViewBag.ErrorMsg = "无该用户档案";
            }
            catch(NoCollectingReactionException)
            {
                
            }
            

            // Both configuration groups feed the item choices on the shared CollectingReaction
            // view; Edit and FollowRecord load the same two groups.
            var items = ServiceManagerFactory.CreateConfigurationService(UserGuid).GetConfiguratuinByGroup("CollectingReactionItem");
            var handleItems = ServiceManagerFactory.CreateConfigurationService(UserGuid).GetConfiguratuinByGroup("CollectingReactionHandleItem");
            // Create and Edit render the same view, and this value names the POST action that
            // matches the page, OnCreate here and OnEdit in Edit.
            this.ViewBag.Action = "OnCreate";
            this.ViewBag.reactionItems = items;
            this.ViewBag.reactionHandleitmes = handleItems;
            if (rdto.Id != Guid.Empty)
            {
                var regmodel = ModelTransfer.RegistrationTransfer(rdto);
              
                model.Registration = regmodel;
                model.RegistrationId = regmodel.Id;

            }
            else
            {
                model.Registration = new RegistrationModel()
                {
                    Archive = new ArchiveModel()
                };
            }
            // All three times default to the current time so the form opens with usable values.
            model.ReactionStart = DateTime.Now;
            model.HandlingStart = DateTime.Now;
            model.HandlingFinish = DateTime.Now;
            return View("CollectingReaction", model);
        }
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult OnCreate(CollectingReactionModel model)
        {
            var svr = ServiceManagerFactory.CreateCollectingReactionService(UserGuid);
            var ccdto = ModelTransfer.CollectingReactionTransfer(model);
            // One captured time is used for both stamps, so a new record's Create and Update are
            // equal.
            var now = DateTime.Now;
            ccdto.Create = now;
            ccdto.Update = now;
            ccdto.Creator = User.User.Name;
            ccdto.Updater = User.User.Name;
            svr.CreateCollectingReaction(ccdto);
            // TempData outlives the redirect, and Create copies this into ViewBag.ErrorMsg on the
            // next request.
            this.TempData["ErrorMsg"] = "新建成功";
            return this.RedirectToAction("Create");


        }
        /// <summary>
        /// The id goes to the same lookup Create calls with a registration id, not to
        /// GetCollectingReactionById.
        /// </summary>
        public ActionResult Edit(Guid id)
        {
            var items = ServiceManagerFactory.CreateConfigurationService(UserGuid).GetConfiguratuinByGroup("CollectingReactionItem");
            var handleItems = ServiceManagerFactory.CreateConfigurationService(UserGuid).GetConfiguratuinByGroup("CollectingReactionHandleItem");
            this.ViewBag.reactionItems = items;
            this.ViewBag.reactionHandleitmes = handleItems;
            this.ViewBag.Action = "OnEdit";
            var dto= ServiceManagerFactory.CreateCollectingReactionService(UserGuid).GetCollectingReaction(id);
            var model = ModelTransfer.CollectingReactionTransfer(dto,true);
            model.ReactionStart = dto.ReactionStart;
            model.HandlingStart = dto.HandlingStart;
            model.HandlingFinish = dto.HandlingFinish;
            // IsEdit is set only here; Create leaves it at its default.
            model.IsEdit = true;
            return this.View("CollectingReaction", model);
        }
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult OnEdit(CollectingReactionModel model)
        {
            var svr = ServiceManagerFactory.CreateCollectingReactionService(UserGuid);
            var ccdto = ModelTransfer.CollectingReactionTransfer(model);
           
            var now = DateTime.Now;
          
            // Only Update and Updater are stamped on edit, so Create and Creator keep whatever the
            // transfer takes from the posted model.
            ccdto.Update = now;
       
            ccdto.Updater = User.User.Name;
            svr.UpdateCollectingReaction(ccdto);
            this.TempData["ErrorMsg"] = "修改成功";
            return this.RedirectToAction("Index");
        }
        public ActionResult FollowRecord(Guid? reId, Guid? collreId)
        {
            // Both ids are needed: reId selects the reaction by registration, collreId selects its
            // follow records.
            if(!reId.HasValue || !collreId.HasValue)
            {
                throw new NoCollectingReactionException();
            }
            var items = ServiceManagerFactory.CreateConfigurationService(UserGuid).GetConfiguratuinByGroup("CollectingReactionItem");
            var handleItems = ServiceManagerFactory.CreateConfigurationService(UserGuid).GetConfiguratuinByGroup("CollectingReactionHandleItem");
            this.ViewBag.reactionItems = items;
            this.ViewBag.reactionHandleitmes = handleItems;
            this.ViewBag.Action = "AddFollowRecord";
            var dto = ServiceManagerFactory.CreateCollectingReactionService(UserGuid).GetCollectingReaction(reId.Value);
            var collmodel= ModelTransfer.CollectingReactionTransfer(dto, true);
            collmodel.ReactionStart = dto.ReactionStart;
            collmodel.HandlingStart = dto.HandlingStart;
            collmodel.HandlingFinish = dto.HandlingFinish;
            var followdtos = ServiceManagerFactory.CreateCollectingReactionService(UserGuid).GetCollectingReactionFollowRecord(collreId.Value);
            var model = new CollectingReactionFollowRecordDisplayModel();
            model.CollectingReactionFollowRecords = new List<CollectingReactionFollowRecordModel>();
            model.CollectingReaction = collmodel;
            foreach(var temp in followdtos)
            {
                model.CollectingReactionFollowRecords.Add(ModelTransfer.CollectingReactionFollowRecordTransfer(temp));
            }
            // The reaction's own id is stored on the display model so AddFollowRecord receives it
            // back with the posted form.
            model.CollectingReactionId = collreId.Value;
            return this.View("FollowRecord", model);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult AddFollowRecord(CollectingReactionFollowRecordDisplayModel model)
        {
            var svr = ServiceManagerFactory.CreateCollectingReactionService(UserGuid);
            var dto= ModelTransfer.CollectingReactionFollowRecordTransfer(model);
            // The two stamps come from separate DateTime.Now calls; the creator is recorded by
            // user id, not by name as on reactions.
            dto.Create = DateTime.Now;
            dto.Update = DateTime.Now;
            dto.CreatorId = User.User.UserId;
            var result = svr.CreateCollectingReactionFollowRecord(dto);
            this.ViewBag.ErrorMsg = this.TempData["ErrorMsg"];
            // The reaction is reloaded by its own id to get the registration id, since
            // FollowRecord needs both ids to rebuild the page.
            var temp= ServiceManagerFactory.CreateCollectingReactionService(UserGuid).GetCollectingReactionById(model.CollectingReactionId);
            return this.RedirectToAction("FollowRecord", new { reId=temp.RegistrationId ,collreId=temp.Id});
        }
        /// <summary>
        /// Opens the edit form for a single follow record, which is loaded by its own id.
        /// </summary>
        public ActionResult EditFollowRecordIndex(Guid? Id)
        {
            if (!Id.HasValue)
            {
                throw new NoCollectingReactionException();
            }
            var dto = ServiceManagerFactory.CreateCollectingReactionService(UserGuid).GetCollectingReactionFollowRecordById(Id.Value);
            var model = ModelTransfer.CollectingReactionFollowRecordTransfer(dto);

            // The parent reaction supplies the registration id the view needs to link back to
            // FollowRecord, which takes it as reId.
            var rdto= ServiceManagerFactory.CreateCollectingReactionService(UserGuid).GetCollectingReactionById(model.CollectingReactionId);
            this.ViewBag.RegistrationId = rdto.RegistrationId;
            return View("FollowRecordEdit", model);
        }
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult EditFollowRecord(CollectingReactionFollowRecordModel model)
        {
            var id = model.Id;
            var collId = model.CollectingReactionId;
            if(id == null || collId==null)
            {
                throw new NoCollectingReactionException();
            }
            // The reaction is loaded before the update only to build the redirect's reId and
            // collreId.
            var coll = ServiceManagerFactory.CreateCollectingReactionService(UserGuid).GetCollectingReactionById(model.CollectingReactionId);
            var dto = ModelTransfer.CollectingReactionFollowRecordTransfer(model);
            var result = ServiceManagerFactory.CreateCollectingReactionService(UserGuid).UpdateCollectingReactionFollowRecord(dto);
            this.ViewBag.ErrorMsg = this.TempData["ErrorMsg"];
            // Returns to the follow record list for the same reaction, as AddFollowRecord does.
            return this.RedirectToAction("FollowRecord", new { reId = coll.RegistrationId, collreId = coll.Id });
        }
    }
}
