/*
 * Handles entry, lookup, viewing and editing of TCU test results, each with three item values and
 * three verdicts. Create looks up a donor's archive and today's registration from one of three
 * identifiers, and its view then posts to Save. Save rejects a second entry on the same day for an
 * archive, parses the three verdicts, stores a new record and redirects back to Create. Info and
 * Edit load a record through GetTCUTestBySample and attach its archive, and the Edit post
 * overwrites only the items whose verdicts were sent. Status and error text pass between requests
 * in TempData under the single key "ErrorMsg".
 */
using CALNELIA.Service;
using CALNELIA.Web.Areas.TCUTest.Models;
using CALNELIA.Web.Controllers;
using CALNELIA.Web.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;

namespace CALNELIA.Web.Areas.BloodTest.Controllers
{
    public class TCUTestController : BaseController
    {
        /// <summary>
        /// Name this controller reports through the ViewPower override of BaseController; how it is
        /// used is decided there.
        /// </summary>
        public override string ViewPower
        {
            get
            {
                return "TCUTest";
            }
        }
        [HttpGet]
        public ActionResult Index(QueryTCUTestModel model)
        {
            int total;
            // The service returns one page of records filtered by criteria, date range, offset and
            // limit, and reports the full match count through total so the view can build paging.
            var list = ServiceManagerFactory.CreateTCUTestService(UserGuid).GetAllTCUTestList(model.Crteria, model.From, model.To, model.Offset, model.Limit, out total);
            var testList = new List<TCUTestModel>();
            foreach (var item in list)
            {
                // Each service DTO is converted to a view model one by one, in the order the
                // service returned them.
                testList.Add(ModelTransfer.TCUTestTransfer(item));
            }
            model.Total = total;
            ViewBag.TCUTestList = testList;
            ViewBag.QueryModel = model;
            // Picks up a message left by an earlier request under this key; it is null when
            // nothing was left.
            ViewBag.ErrorMsg = TempData["ErrorMsg"];
            return View();
        }
        
        public ActionResult Save(TCUTestModel model, string hidDgcResult, string hidNsResult, string hidXzResult)
        {
            var testService = ServiceManagerFactory.CreateTCUTestService(UserGuid);
            // The duplicate check is per archive per day, so a second Save for the same archive on
            // the same day only sets the message and writes nothing.
            var todayTcu = testService.GetTodayTCUTest(model.ArchiveId);
            if (todayTcu!=null)
            {
                TempData["ErrorMsg"] = "当前人员今天已录入过TCU的结果信息";
            }else
            {
                // The verdicts come from hidden fields as enum names or numbers; null, empty or
                // unknown text sends the user back to Create with a message and writes nothing.
                CALNELIA.Utility.Enum.TCUItemTesult parsed;
                if (!Enum.TryParse(hidDgcResult, out parsed) || !Enum.TryParse(hidNsResult, out parsed) || !Enum.TryParse(hidXzResult, out parsed))
                {
                    TempData["ErrorMsg"] = "TCU结果信息不完整";
                    return SaveAutoRedirect("Create");
                }
                // These Parse calls take the same strings that passed TryParse above, so none of
                // them throws.
                model.DgcResult = (CALNELIA.Utility.Enum.TCUItemTesult)Enum.Parse(typeof(CALNELIA.Utility.Enum.TCUItemTesult), hidDgcResult);
                model.NsResult = (CALNELIA.Utility.Enum.TCUItemTesult)Enum.Parse(typeof(CALNELIA.Utility.Enum.TCUItemTesult), hidNsResult);
                model.XzResult = (CALNELIA.Utility.Enum.TCUItemTesult)Enum.Parse(typeof(CALNELIA.Utility.Enum.TCUItemTesult), hidXzResult);
                // Created uses local server time, and the registration id on the model is not
                // copied into the record.
                var dto = new CALNELIA.DTO.Plasma.TCU.TCUTestDto
                {
                    Created = DateTime.Now,
                    ArchiveId = model.ArchiveId,
                    DgcValue = model.DgcValue,
                    DgcResult = model.DgcResult,
                    NsValue = model.NsValue,
                    NsResult = model.NsResult,
                    PlasmaTime = model.PlasmaTime,
                    XzValue = model.XzValue,
                    XzResult = model.XzResult,
                };
                var result = testService.CreateTCUTest(dto);
                // The success text goes under the same "ErrorMsg" key as the error messages.
                TempData["ErrorMsg"] = "新增记录成功";
            }
            // Both the duplicate case and the success case end in this same redirect to Create.
            return SaveAutoRedirect("Create");
        }

        [HttpGet]
        public ActionResult Create(TCUTestModel model)
        {
            // Starts false so the view sees a lookup as unconfirmed unless one of the branches
            // below completes.
            ViewBag.IsValidated = false;
            ViewBag.ErrorMsg = TempData["ErrorMsg"];
            // Only the first non-null identifier is used, in the order SupplyNum, PlasmaCard,
            // IdNum; for example, with both SupplyNum and IdNum filled in, IdNum is ignored.
            if (model.SupplyNum!=null)
            {
                try
                {
                    var archiveDTO = ServiceManagerFactory.CreateArchiveService(UserGuid).GetArchiveBySupplyNum(model.SupplyNum);
                    model.Archive = ModelTransfer.ArchiveTransfer(archiveDTO);
                    // IsValidated is set only after the registration is found, so if GetRegistration
                    // throws NoRegistrationException it stays false.
                    model.RegistrationId = ServiceManagerFactory.CreateRegistrationService(UserGuid).GetRegistration(model.SupplyNum).Id;
                    ViewBag.IsValidated = true;


                }
                catch (CALNELIA.Utility.Exception.NoRegistrationException)
                {
                    // Each catch sets an empty archive so the view always gets a non-null Archive,
                    // and the ViewBag message replaces any message taken from TempData above.
                    model.Archive = new Regist.Models.ArchiveModel();
                    ViewBag.ErrorMsg = "没有相关登记信息";
                }
                catch (CALNELIA.Utility.Exception.SampleNotFoundException)
                {
                    model.Archive = new Regist.Models.ArchiveModel();
                    ViewBag.ErrorMsg = "该流水号未采样";
                }
            }else if (model.PlasmaCard != null)
            {
                try
                {
                    var archiveDTO = ServiceManagerFactory.CreateArchiveService(UserGuid).GetArchiveByPlasmaCard(model.PlasmaCard);
                    // The archive must be found first because its Id is the key for today's
                    // registration; Archive and RegistrationId are set only after both lookups
                    // succeed.
                    var registDTO = ServiceManagerFactory.CreateRegistrationService(UserGuid).GetTodayRegistration(archiveDTO.Id, true);
                    model.Archive = ModelTransfer.ArchiveTransfer(archiveDTO);
                    model.RegistrationId = registDTO.Id;
                    ViewBag.IsValidated = true;

                }
                catch (CALNELIA.Utility.Exception.ArchiveNotFoundException)
                {
                    model.Archive = new Regist.Models.ArchiveModel();
                    ViewBag.ErrorMsg = "没有相关档案";
                }
                catch (CALNELIA.Utility.Exception.NoRegistrationException)
                {
                    model.Archive = new Regist.Models.ArchiveModel();
                    ViewBag.ErrorMsg = "浆员未登记";
                }
                catch (CALNELIA.Utility.Exception.SampleNotFoundException)
                {
                    model.Archive = new Regist.Models.ArchiveModel();
                    ViewBag.ErrorMsg = "该流水号未采样";
                }
            }else if(model.IdNum!=null) {
                try
                {
                    // Same steps as the plasma-card branch, but the archive is found by IdNum.
                    var archiveDTO = ServiceManagerFactory.CreateArchiveService(UserGuid).GetArchiveByIdNum(model.IdNum);
                    var registDTO = ServiceManagerFactory.CreateRegistrationService(UserGuid).GetTodayRegistration(archiveDTO.Id, true);
                    model.Archive = ModelTransfer.ArchiveTransfer(archiveDTO);
                    model.RegistrationId = registDTO.Id;
                    ViewBag.IsValidated = true;
                }catch(CALNELIA.Utility.Exception.ArchiveNotFoundException)
                {
                    model.Archive = new Regist.Models.ArchiveModel();
                    ViewBag.ErrorMsg = "没有相关档案";
                }
                catch (CALNELIA.Utility.Exception.NoRegistrationException)
                {
                    model.Archive = new Regist.Models.ArchiveModel();
                    ViewBag.ErrorMsg = "浆员未登记";
                }
                catch (CALNELIA.Utility.Exception.SampleNotFoundException)
                {
                    model.Archive = new Regist.Models.ArchiveModel();
                    ViewBag.ErrorMsg = "该流水号未采样";
                }

            }else{
                // With no identifier at all, an empty form is shown with IsValidated still false.
                model.Archive = new Regist.Models.ArchiveModel();
            }
            return View(model);
        }

        [HttpGet]
        public ActionResult Info(Guid id)
        {
            var model = new TCUTestModel();
            try
            {
                // The id is passed as a sample key; a missing record arrives as
                // EntityNotExistException, caught below.
                var testDTO = ServiceManagerFactory.CreateTCUTestService(UserGuid).GetTCUTestBySample(id);
                model = ModelTransfer.TCUTestTransfer(testDTO);
                var archiveDTO = new CALNELIA.DTO.Plasma.PersonalInfo.ArchiveDTO();
                try
                {
                    // An empty ArchiveId skips the archive lookup, so Archive is whatever the
                    // conversion produced.
                    if(model.ArchiveId != Guid.Empty)
                    {
                        archiveDTO = ServiceManagerFactory.CreateArchiveService(UserGuid).GetArchiveByArchiveId(model.ArchiveId);
                        model.Archive = ModelTransfer.ArchiveTransfer(archiveDTO);
                    }
                    
                }
                catch
                {
                    model.Archive = new Regist.Models.ArchiveModel();
                    TempData["ErrorMsg"] = "数据错误";
                }
            }
            catch (CALNELIA.Utility.Exception.EntityNotExistException ex)
            {
                // Only a not-found message that mentions "TCUTestSample" gets the create-sample
                // message; any other EntityNotExistException is swallowed, and the blank model
                // from the start is shown.
                if(ex.Message.Contains("TCUTestSample"))
                {
                    TempData["ErrorMsg"] = "该流水号没有血样,请先建血样";
                    model.Archive = new Regist.Models.ArchiveModel();
                    return View("Info",model);
                }
            }
            return View(model);
        }

        [HttpGet]
        public ActionResult Edit(Guid id)
        {
            ViewBag.IsValidated = false;
            var model = new TCUTestModel();
            try
            {
                var testDTO = ServiceManagerFactory.CreateTCUTestService(UserGuid).GetTCUTestBySample(id);
                model = ModelTransfer.TCUTestTransfer(testDTO);
                var archiveDTO = new CALNELIA.DTO.Plasma.PersonalInfo.ArchiveDTO();
                try
                {
                    if (model.ArchiveId != Guid.Empty)
                    {
                        archiveDTO = ServiceManagerFactory.CreateArchiveService(UserGuid).GetArchiveByArchiveId(model.ArchiveId);
                        model.Archive = ModelTransfer.ArchiveTransfer(archiveDTO);
                    }
                    // IsValidated becomes true once the archive step finishes, including when the
                    // lookup was skipped for an empty ArchiveId; it stays false if that step
                    // threw.
                    ViewBag.IsValidated = true;
                }
                catch
                {
                    model.Archive = new Regist.Models.ArchiveModel();
                    TempData["ErrorMsg"] = "数据错误";
                }
            }
            catch (CALNELIA.Utility.Exception.EntityNotExistException ex)
            {
                if (ex.Message.Contains("TCUTestSample"))
                {
                    TempData["ErrorMsg"] = "该流水号没有血样,请先建血样";
                    model.Archive = new Regist.Models.ArchiveModel();
                    // A missing sample sends the user to the read-only Info view, not the Edit
                    // form.
                    return View("Info", model);
                }
            }
            return View(model);
        }
        [HttpPost]
        public ActionResult Edit(TCUTestModel model, string hidDgcResult, string hidNsResult, string hidXzResult)
        {
            try
            {
                var service = ServiceManagerFactory.CreateTCUTestService(UserGuid);
                // The stored record is loaded and changed in place, so fields not touched below
                // keep their saved values.
                var testDTO = service.GetTCUTestBySample(model.Id);
                // Updated is stamped even when no verdict was sent and nothing else changes.
                testDTO.Updated = DateTime.Now;
                // Each item's value and verdict are written together only when its hidden verdict
                // is non-blank; a changed value posted with a blank verdict is dropped. Enum.Parse
                // throws for text that is neither a name nor a number of the enum, and only
                // ArchiveNotFoundException is caught here.
                if (!string.IsNullOrWhiteSpace(hidDgcResult))
                {
                    model.DgcResult = (CALNELIA.Utility.Enum.TCUItemTesult)Enum.Parse(typeof(CALNELIA.Utility.Enum.TCUItemTesult), hidDgcResult);
                    testDTO.DgcValue = model.DgcValue;
                    testDTO.DgcResult = model.DgcResult;
                }
                if (!string.IsNullOrWhiteSpace(hidNsResult))
                {
                    model.NsResult = (CALNELIA.Utility.Enum.TCUItemTesult)Enum.Parse(typeof(CALNELIA.Utility.Enum.TCUItemTesult), hidNsResult);
                    testDTO.NsValue = model.NsValue;
                    testDTO.NsResult = model.NsResult;
                }
                if (!string.IsNullOrWhiteSpace(hidXzResult))
                {
                    model.XzResult = (CALNELIA.Utility.Enum.TCUItemTesult)Enum.Parse(typeof(CALNELIA.Utility.Enum.TCUItemTesult), hidXzResult);
                    testDTO.XzValue = model.XzValue;
                    testDTO.XzResult = model.XzResult;
                }

                var actionResult = service.UpdateTCUTest(testDTO);
                // UpdateTCUTest reports success as a boolean, which chooses between the failure
                // and success messages.
                if (!actionResult)
                {
                    TempData["ErrorMsg"] = "修改记录失败";
                }
                else
                {
                    TempData["ErrorMsg"] = "修改记录成功";
                }
            }
            catch (CALNELIA.Utility.Exception.ArchiveNotFoundException)
            {
                TempData["ErrorMsg"] = "找不到对应的信息";
            }
            // Redirects to the GET Edit for the same id, so a browser refresh does not resubmit;
            // TempData keeps the message across this one redirect.
            return RedirectToAction("Edit", new { id = model.Id });
        }

    }
}
