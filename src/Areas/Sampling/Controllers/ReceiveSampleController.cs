/*
 * Serves the Sampling area's sample-reception screens: a list of samples awaiting receipt,
 * receiving or rejecting one sample, and receiving a batch. Index and BatchReceiveSample read
 * filters from SampleReceiveModel and the IsRevisit request value and choose a sample-type filter.
 * They then query the sampling service, convert each DTO through ModelTransfer, and pass the
 * results to the view in ViewBag. Receive stamps the logged-in user's details onto one posted
 * sample, saves it, leaves the outcome in TempData and redirects back to Index.
 * SaveBatchReceiveSample checks every sample's collection age against hour limits from the
 * settings service before saving, and answers with JSON.
 */
using CALNELIA.DTO;
using CALNELIA.DTO.Plasma.BloodSampleMgmt;
using CALNELIA.Service;
using CALNELIA.Service.Plasma;
using CALNELIA.Utility;
using CALNELIA.Utility.Enum;
using CALNELIA.Web.Areas.Sampling.Models;
using CALNELIA.Web.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Quartz.Util;

namespace CALNELIA.Web.Areas.Sampling.Controllers
{
    public class ReceiveSampleController : SamplingBaseController
    {
        public override string ViewPower => "ReceiveSampleView";

        public ActionResult Index(SampleReceiveModel model)
        {
            // A missing or empty IsRevisit request value becomes "0", so the later checks against
            // "1" always compare two strings.
            ViewBag.IsRevisit = string.IsNullOrEmpty(Request["IsRevisit"]) ? "0" : Request["IsRevisit"];
            //采集后接收时，隐藏样本类型，获取默认值
            SampleTypeEnum? sampleType = null;
            if (model.SampleType != null)
            {
                sampleType = (SampleTypeEnum?)model.SampleType;
            }
            // This runs only when the request flags a revisit but the model does not yet. It then
            // marks the model, hides the sample type, and forces the filter to BASELINE_SAMPLE,
            // overriding any posted type. If the model already had IsRevisit "1", the posted
            // SampleType is used.
            if (ViewBag.IsRevisit == "1" && (model.IsRevisit != "1"))
            {
                ViewBag.IsRevisit = "1";
                model.IsRevisit = "1";
                model.ShowSampleType = false;
                sampleType = SampleTypeEnum.BASELINE_SAMPLE;
            }
            ISamplingService service = ServiceManagerFactory.CreateSamplingService(UserGuid);
            int totalRecord = 0;
            DateTime? beginDate = null;
            DateTime? endDate = null;
            IList<BloodSampleDTO> bloodSampleDTOs;
            // Without a SampleId the page is a paged search. A From or To equal to
            // DateTime.MinValue, the value of an unbound date, means no bound and is passed as
            // null.
            if (model.SampleId == Guid.Empty)
            {
                if (model.From != DateTime.MinValue)
                {
                    beginDate = model.From;
                }
                if (model.To != DateTime.MinValue)
                {
                    endDate = model.To;
                }
                
                bloodSampleDTOs = service.GetSampleList(beginDate, endDate, model.Crteria, model.SupplySn, model.SampleNum, model.Offset, model.Limit,
                    out totalRecord, true, sampleType, "", SampleTypeEnum.ROUTINE_SAMPLE);
                // totalRecord is filled by the service for paging; model.Total keeps it for the
                // view.
                model.Total = totalRecord;
            }
            else
            {
                // With a SampleId the list holds just that sample, and model.Total is left as
                // posted.
                bloodSampleDTOs = new List<BloodSampleDTO>();
                bloodSampleDTOs.Add(service.GetSample(model.SampleId));
            }
            IList<BloodSampleModel> bloodSamples = new List<BloodSampleModel>(bloodSampleDTOs.Count);
            foreach (var item in bloodSampleDTOs)
            {
                bloodSamples.Add(ModelTransfer.BloodSampleTransfer(item, true));
            }
            ViewBag.bloodSampleModel = bloodSamples;
            ViewBag.QueryModel = model;
            return View();
        }

        /// <summary>
        /// 单个接收或者是退回血样
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPost]
        public ActionResult Receive(SampleReceiveModel model)
        {
            try
            {
                // An empty sample Id means nothing to receive. The list is rendered directly, with
                // no redirect and no TempData message.
                if (model.BloodSample.Id == Guid.Empty)
                {
                    return Index(model);
                }
                // The receive date and receiver fields come from the server clock and the
                // logged-in user, replacing any posted values.
                model.BloodSample.ReceiveDate = DateTime.Now;
                model.BloodSample.ReceiveOrgId = User.User.DeptCode;
                model.BloodSample.ReceiveDeptName = User.User.DeptName;
                model.BloodSample.Receiver = User.User.Name;
                BloodSampleDTO dto = ModelTransfer.BloodSampleTransfer(model.BloodSample);
                ISamplingService service = ServiceManagerFactory.CreateSamplingService(UserGuid);
                // A rejection (BACK_SAMPLE) with a blank RejectedReason never reaches the service.
                // A failure message is stored instead, with its wording picked from the posted
                // sample state.
                if (dto.SampleState == SampleStateEnum.BACK_SAMPLE && dto.RejectedReason.IsNullOrWhiteSpace())
                {
                    TempData.Add("ReceiveSampleError", (model.BloodSample.SampleState == CALNELIA.Utility.Enum.SampleStateEnum.USABLE_SAMPLE ? "接收失败" : "拒收失败"));
                }
                else
                {
                    bool result = service.ReceiveSample(dto);
                    if (result)
                    {
                        // TempData keeps the message across the redirect below.
                        TempData.Add("message", (model.BloodSample.SampleState == SampleStateEnum.USABLE_SAMPLE ? "接收成功" : "拒收成功"));
                    }
                    else
                    {
                        TempData.Add("ReceiveSampleError", (model.BloodSample.SampleState == SampleStateEnum.USABLE_SAMPLE ? "接收失败" : "拒收失败"));
                    }
                }
            }
            catch (Exception e)
            {
                // The exception text is stored under ReceiveSampleError whichever sample type was
                // posted.
                if (model.BloodSample.SampleType == SampleTypeEnum.BASELINE_SAMPLE)
                {
                    TempData.Add("ReceiveSampleError", e.Message);
                }
                else
                {
                    TempData.Add("ReceiveSampleError", e.Message);
                }
            }
            // The search fields are cleared so the redirected list is not narrowed to the number
            // that was just scanned.
            model.SupplySn = "";
            model.SampleNum = "";
            // Index takes no sample as a route value (it would go as the type's name).
            model.BloodSample = null;
            return RedirectToAction("Index", model);
        }

        /// <summary>
        /// 批量接受血样
        /// </summary>
        /// <returns></returns>
        public ActionResult BatchReceiveSample(SampleReceiveModel model)
        {
            ViewBag.IsRevisit = string.IsNullOrEmpty(Request["IsRevisit"]) ? "0" : Request["IsRevisit"];
            // The batch screen hides the supply-number field.
            model.ShowSupplyNum = false;
            SampleTypeEnum? sampleType = null;
            // Unlike Index, either revisit flag forces the baseline filter; otherwise ViewBag is
            // normalised to "0" and the posted type, which may be null, is used.
            if (ViewBag.IsRevisit == "1" || (model.IsRevisit == "1"))
            {
                ViewBag.IsRevisit = "1";
                model.ShowSampleType = false;
                sampleType = SampleTypeEnum.BASELINE_SAMPLE;
            }
            else
            {
                ViewBag.IsRevisit = "0";
                if (model.SampleType != null)
                {
                    sampleType = (SampleTypeEnum?)model.SampleType;
                }

            }

            ISamplingService service = ServiceManagerFactory.CreateSamplingService(UserGuid);
            // From and To are passed as bound, with no DateTime.MinValue check.
            IList<BloodSampleDTO> bloodSampleDTOs = service.GetSamplesForBatchReceiveSample(model.From, model.To, sampleType);
            List<BloodSampleModel> bloodSamples = new List<BloodSampleModel>();
            foreach (var item in bloodSampleDTOs)
            {
                bloodSamples.Add(ModelTransfer.BloodSampleTransfer(item, true));
            }
            ViewBag.BloodSamples = bloodSamples;
            ViewBag.QueryModel = model;
            return View();
        }

        /// <summary>
        /// 保存批量接收血样
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public ActionResult SaveBatchReceiveSample(BatchReceiveSampleModel model)
        {
            // Two limits are read: the Y setting applies to ordinary samples and the R setting to
            // BASELINE_SAMPLE (revisit) samples.
            var limitHours = ServiceManagerFactory.CreateSettingService(UserGuid).GetIntValue(SettingKeyEnum.Y_LIMIT_RECEIVE_HOURS.ToString());
            var limitHoursRevisit = ServiceManagerFactory.CreateSettingService(UserGuid).GetIntValue(SettingKeyEnum.R_LIMIT_RECEIVE_HOURS.ToString());
            bool result = false;
            List<string> errs = new List<string>();
            // Every sample is checked before anything is saved, so one late sample blocks the
            // whole batch. Example: with a 4-hour limit, a sample collected at 09:00 gives 09:00 +
            // 4 = 13:00; at 13:30 that is earlier than now, so an error is recorded.
            model.BloodSamples.ToList().ForEach(sample =>
            {
                if (sample.SampleType == SampleTypeEnum.BASELINE_SAMPLE)
                {
                    if (sample.CollectDate.AddHours(limitHoursRevisit) < DateTime.Now)
                    {
                        errs.Add($"回访血样{sample.SampleNum}采集时间已超过{limitHoursRevisit}小时无法接收");
                    }
                }
                else
                {
                    if (sample.CollectDate.AddHours(limitHours) < DateTime.Now)
                    {
                        errs.Add($"血样{sample.SampleNum}采集时间已超过{limitHours}小时无法接收");
                    }
                }
            });
            if (errs.Count > 0)
            {
                // The errors are joined with a full-width semicolon, and result is still false.
                return Json(new { result = result, message = string.Join("；", errs) });
            }
            try
            {
                model.Receiver = User.User.Name;
                model.ReceiveOrgId = User.User.DeptCode;
                // ReceiveOrgId and ReceiveDeptId both take the department code.
                model.ReceiveDeptId = User.User.DeptCode;
                model.ReceiveDeptName = User.User.DeptName;
                model.ReceiveDate = DateTime.Now;
                // A batch is always received as usable; this path has no rejection.
                model.SampleState = SampleStateEnum.USABLE_SAMPLE;
                BatchReceiveSampleDTO dto = ModelTransfer.BatchReceiveSampleTransfer(model);
                ISamplingService service = ServiceManagerFactory.CreateSamplingService(UserGuid);
                result = service.BatchReceiveSamples(dto);
            }
            catch (Exception e)
            {
                // result is assigned only by the last statement of the try, so any exception
                // leaves it false. The message therefore always reports failure, with the
                // exception text appended.
                return Json(new { result = result, message = result ? "接收成功" : "接收失败:" + e.Message });
            }
            return Json(new { result = result, message = result ? "接收成功" : "接收失败" });
        }

    }
}
