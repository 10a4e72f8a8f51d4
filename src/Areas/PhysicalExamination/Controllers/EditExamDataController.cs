/*
 * Loads one physical exam edit record and saves changes to it. EditExamDataResult fetches the
 * record by id through the physical examination service, converts it to an edit model, puts the
 * whole model in ViewBag and renders only its current record; a NoPhysicalExamException instead
 * renders an empty record with an error message. SaveExamData converts the posted record, updates
 * it and redirects to the exam validation list, passing the outcome text through TempData.
 */
using CALNELIA.DTO.Plasma.PhysicalInfo;
using CALNELIA.Service;
using CALNELIA.Web.Areas.Regist.Models;
using CALNELIA.Web.Areas.PhysicalExamination.Models;
using CALNELIA.Web.Models;
using System;
using System.Web;
using System.Web.Mvc;
using CALNELIA.Utility.Exception;

namespace CALNELIA.Web.Areas.PhysicalExamination.Controllers
{
    public class EditExamDataController : PhysicalExamBaseController
    {
        public ActionResult EditExamDataResult(Guid Id)
        {
            PhysicalExamInfoEditModel info = new PhysicalExamInfoEditModel
            {
                Archive = new ArchiveModel()
            };
            try
            {
                PhysicalExamInfoEditDTO dto = ServiceManagerFactory.CreatePhysicalExaminationService(UserGuid)
                .GetPhysicalExamInfoEditRecordById(Id);
                info = ModelTransfer.PhysicalExamInfoEditTransfer(dto);
            }
            catch (NoPhysicalExamException)
            {
                ViewBag.ErrorMsg = "没有找到指定胸透信息。";
                return View(new PhysicalExamRecordModel());
            }

            // The view gets the full edit model here, while the record passed to View is only its
            // CurrentRecord.
            ViewBag.PhysicalInfo = info;

            PhysicalExamRecordModel record = info.CurrentRecord;
            return View(record);
        }

        public ActionResult SaveExamData(PhysicalExamRecordModel exam)
        {
            bool result = ServiceManagerFactory.CreatePhysicalExaminationService(UserGuid)
                .UpdatePhysicalExamRecordWithResult(ModelTransfer.PhysicalExamRecordTransfer(exam));
            // TempData outlives the redirect, so ExamInfoValidationController.Index can copy this
            // text into ViewBag.ErrorMsg.
            TempData["ErrorMsg"] = result ? "修改成功" : "修改失败";
            return RedirectToAction("Index", "ExamInfoValidation");
        }

        public override string ViewPower
        {
            get { return "EditExamDataView"; }
        }
    }
}
