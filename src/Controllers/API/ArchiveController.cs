/*
 * Web API endpoints that feed sample and archive records to a microplate testing client. They call
 * the sampling and receive services from ServiceManagerFactory and wrap each returned result in
 * SuccessResponse. Most actions catch exceptions and return a MicroplateArchiveDTO or an anonymous
 * object instead, with BloodType set to Unknown and ErrorMsg holding the exception message, so the
 * client must check ErrorMsg rather than the HTTP status. Receive lookups mark found records as
 * plasma-sourced. The time-range queries widen the given dates to whole days before querying.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using CALNELIA.DTO.Microplate;
using CALNELIA.DTO.Plasma.ArchiveInfoForReciveMgmt;
using CALNELIA.DTO.Plasma.BloodSampleMgmt;
using CALNELIA.Service;
using CALNELIA.Utility.Enum;
using CALNELIA.Utility.Exception;
using CALNELIA.Web.Models;
using Newtonsoft.Json;
using Quartz.Util;

namespace CALNELIA.Web.Controllers.API
{
    public class ArchiveController : BaseApiController
    {
        /// <summary>
        /// Returns the dashboard archive list. A SampleNotFoundException becomes a one-element list
        /// carrying its message, while any other exception is not caught here.
        /// </summary>
        [System.Web.Http.HttpPostAttribute]
        public HttpResponseMessage GetMicroplateArchive()
        {
            try
            {
                var result = ServiceManagerFactory.CreateSamplingService().GetArchiveForMicroplateDashBoard();
                return SuccessResponse<IList<MicroplateArchiveDTO>>(result);
            }
            catch (SampleNotFoundException e)
            {
                var list = new List<MicroplateArchiveDTO>()
                {
                    new MicroplateArchiveDTO()
                    {
                        BloodType=BloodTypeEnum.Unknown,
                        ErrorMsg=e.Message,
                    }
                };
                return SuccessResponse(list);
            }
        }
        /// <summary>
        /// Looks up each posted sample by user name, test type and supply number, and returns one
        /// DTO per item. A missing or failed lookup is replaced by an Unknown-blood-type DTO with
        /// the supply number and an error message.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage GetArchiveForReceive(List<MicroplateBloodSampleModel> model)
        {
            List<MicroplateArchiveDTO> retVal = new List<MicroplateArchiveDTO>();
            var taskList = new List<Task>();
            foreach (var item in model)
            {

                var t = Task.Factory.StartNew(() =>
                 {
                     try
                     {
                         var retvalData = ServiceManagerFactory.CreateSamplingService().GetArchiveForMicroplate(item.UserName, item.SampleTestType, item?.SupplyNum);
                         // A null result means the service returned nothing receivable, and the
                         // reply is an error message built around the supply number.
                         if (retvalData == null)
                         {
                             retvalData = new MicroplateArchiveDTO()
                             {
                                 BloodType = BloodTypeEnum.Unknown,
                                 SupplyNum = item.SupplyNum,
                                 ErrorMsg = $"流水号{item.SupplyNum}无法接收，请检查该流水号的检验类型",
                             };
                         }
                         // Only records that reach this line are tagged as plasma-sourced; the
                         // catch branch below leaves SampleSourceType unset.
                         retvalData.SampleSourceType = SampleSourceTypeEnum.Plasma;
                         retVal.Add(retvalData);
                     }
                     catch (Exception e)
                     {
                         var retvalData = new MicroplateArchiveDTO()
                         {
                             BloodType = BloodTypeEnum.Unknown,
                             ErrorMsg = e.Message,
                             SupplyNum = item.SupplyNum,
                         };
                         retVal.Add(retvalData);
                     }

                 });
                taskList.Add(t);
                // Because WaitAll sits inside the loop, each iteration blocks until every task
                // started so far has finished. One lookup therefore completes before the next
                // begins, and results come back in input order.
                Task.WaitAll(taskList.ToArray());
            }

            return SuccessResponse(retVal);
        }
        /// <summary>
        /// Lists samples created within a date range as microplate DTOs, oldest first, skipping
        /// deleted and rejected samples.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage GetMicroplateArchiveByTime(MicroplateBloodSampleByTimeModel model)
        {

            try
            {
                List<MicroplateArchiveDTO> retVal = new List<MicroplateArchiveDTO>();
                // Only the year, month and day of from and to are used, so the range runs from
                // midnight of the first day through 23:59:59 of the last; a from and to on the
                // same day still cover that whole day.
                var formatTime = $"{model.from.Year}/{model.from.Month}/{model.from.Day} 00:00:00";
                DateTime fromTime =DateTime.Parse(formatTime);
                var totimeFormat = $"{model.to.Year}/{model.to.Month}/{model.to.Day} 23:59:59";
                var toTime = DateTime.Parse(totimeFormat);
                var list=ServiceManagerFactory.CreateSamplingService().GetSamplesBytime(fromTime,toTime);
                // Sorting by Created here sets the order of the reply, because the loop below
                // keeps that order while filtering.
                var listNew= list.OrderBy(e=>e.Created).ToList();
                foreach (var tmpSample in listNew)
                {
                    if (tmpSample.SampleState == SampleStateEnum.Deleted||tmpSample.SampleType==SampleTypeEnum.Reject )
                        continue;
                    // SampleTestType is derived, not stored: a Test sample maps to Routine and any
                    // other kept type to Special. RegisterType is PlasmaType cast directly to the
                    // short-name enum, which relies on the two enums sharing numeric values.
                    var data = new MicroplateArchiveDTO()
                    {
                        Name = tmpSample.Archive.PersonalInfo.Name,
                        Code = tmpSample.Archive.ArchiveCode,
                        PlasmaCard = tmpSample.Archive.PlasmaCard,
                        BloodType = tmpSample.Archive.BloodType ?? BloodTypeEnum.Unknown,
                        Gender = tmpSample.Archive.PersonalInfo.Gender,
                        SupplyNum = tmpSample.SupplyNum,
                        SampleNum = tmpSample.SampleNum,
                        SampleType = tmpSample.SampleType,
                        SampleId = tmpSample.Id,
                        SampleTestType = tmpSample.SampleType==SampleTypeEnum.Test?SampleTestTypeEnum.Routine:SampleTestTypeEnum.Special,
                        RegisterType = (PlasmaTypeShortNameEnum)tmpSample.PlasmaType,
                    };
                    retVal.Add(data);
                }
                return SuccessResponse(retVal);
            }
            catch (SampleNotFoundException e)
            {
                var list = new List<MicroplateArchiveDTO>()
                {
                    new MicroplateArchiveDTO()
                    {
                        BloodType=BloodTypeEnum.Unknown,
                        ErrorMsg=e.Message,
                    }
                };
                return SuccessResponse(list);
            }
            catch (Exception e)
            {
               // Unlike the not-found case, other failures are logged with their stack trace
               // before being returned as an error DTO.
               Log.Info(e.Message+e.StackTrace);

                var list = new List<MicroplateArchiveDTO>()
                {
                    new MicroplateArchiveDTO()
                    {
                        BloodType = BloodTypeEnum.Unknown,
                        ErrorMsg = e.Message
                    }
                };
                return SuccessResponse(list);
            }

        }
        /// <summary>
        /// Single-sample counterpart of GetArchiveForReceive that also passes AutoReceive to the
        /// service; every outcome, including exceptions, comes back as one DTO.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage GetArchiveForReceiveForOne(MicroplateBloodSampleForReceiveModel model)
        {
            var retVal=new MicroplateArchiveDTO();
            try
            {
                retVal = ServiceManagerFactory.CreateSamplingService().GetArchiveForMicroplateForOne(model.UserName, model.SampleTestType, model?.SupplyNum,model.AutoReceive);
                if (retVal == null)
                {
                    retVal = new MicroplateArchiveDTO()
                    {
                        BloodType = BloodTypeEnum.Unknown,
                        SupplyNum = model.SupplyNum,
                        ErrorMsg = $"流水号{model.SupplyNum}无法接收",
                    };
                }
                // As in the batch version, only the success path sets the plasma source type.
                retVal.SampleSourceType= SampleSourceTypeEnum.Plasma;
            }
            catch (Exception e)
            {
                // Failures are logged at error level, and the returned DTO keeps the supply number
                // alongside the message.
                Log.Error("检验系统扫码接收失败：" + e.Message);
                retVal = new MicroplateArchiveDTO()
                {
                    BloodType = BloodTypeEnum.Unknown,
                    ErrorMsg = e.Message,
                    SupplyNum = model.SupplyNum,
                };
            }
            return SuccessResponse(retVal);
        }
        /// <summary>
        /// On success the service's reject samples are returned as they are. On failure the
        /// response is a single DTO holding only the error message, so the body has a different
        /// shape in the two cases.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage GetArchiveForReject(List<string> PlasmasNoList)
        {
            MicroplateArchiveDTO retVal = new MicroplateArchiveDTO();
            try
            {
                var sampleList = ServiceManagerFactory.CreateSamplingService().GetRejectSample(PlasmasNoList);
                return SuccessResponse(sampleList);
            }
            catch (Exception e)
            {
                Log.Error("检验系统调用单个接收接口失败:" + e.Message);
                retVal = new MicroplateArchiveDTO()
                {
                    ErrorMsg = e.Message,
                };
            }
            return SuccessResponse(retVal);
        }
        /// <summary>
        /// Passes a batch of receive records to the receive service as one JSON string and returns
        /// the service's completion message.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage GetArchiveForReceiveForMore(List<MicroplateBloodSampleForReceiveModel> input)
        {
            try
            {
                var completeMsg=string.Empty;
                // Nothing is sent unless the list is non-empty and its first item has AutoReceive
                // set. The flag on later items is not checked, and when nothing is sent the reply
                // is an empty string.
                if (input.Count > 0)
                {
                    if (input[0].AutoReceive)
                    {
                        var sampleIdList=input.Select(w=>w.SampleId.ToString()).ToList();
                        // The acting user comes from the first item with a non-empty UserName; if
                        // no item has one, an empty user name is passed.
                        var user = input.Where(w => !string.IsNullOrEmpty(w.UserName)).FirstOrDefault();
                        string username = string.Empty;
                        if (user != null)
                        {
                            username = user.UserName;
                        }

                        // The whole input list is serialized and passed to the service, not only
                        // the sample IDs.
                        var stringJsonModel = JsonConvert.SerializeObject(input);
                        completeMsg = ServiceManagerFactory.CreateArchiveInfoForReciveService().UpdateArchiveInfoReciveList(stringJsonModel, username);
                    }
                }

                return SuccessResponse(completeMsg);

            }
            catch (Exception e)
            {
                Log.Info(e.Message + e.StackTrace);
                var failReason = "接收失败" + e.Message;
                // Failures still go out through SuccessResponse as a message string with a fixed
                // failure prefix, so callers can tell success from failure only by the text.
                return SuccessResponse(failReason);
            }

        }
        /// <summary>
        /// Returns either received or rejected archive records for the whole-day range, chosen by
        /// IsReceive, as a list of plain objects.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage GetFitterMicroplateArchiveByTime(MicroplateBloodSampleByTimeModel model)
        {

            try
            {
                var formatTime = $"{model.from.Year}/{model.from.Month}/{model.from.Day} 00:00:00";
                DateTime fromTime = DateTime.Parse(formatTime);
                var totimeFormat = $"{model.to.Year}/{model.to.Month}/{model.to.Day} 23:59:59";
                var toTime = DateTime.Parse(totimeFormat);
                List<object> retVal = new List<object>();
                // Both branches are converted to List<object> so that they can share one return
                // variable.
                if (model.IsReceive)
                    retVal = ServiceManagerFactory.CreateArchiveInfoForReciveService().GetAllArchiveInfoForReciveList(fromTime, toTime).ToList<object>();
                else
                    retVal = ServiceManagerFactory.CreateArchiveInfoForReciveService().GetAllArchiveInfoForRejectList(fromTime, toTime).ToList<object>();
                return SuccessResponse(retVal);
            }
            catch (SampleNotFoundException e)
            {
                // Errors come back as anonymous objects with the same BloodType and ErrorMsg
                // fields that the DTO-based actions use.
                var list = new List<object>()
                {
                   new { BloodType=BloodTypeEnum.Unknown,ErrorMsg=e.Message}
                };
                return SuccessResponse(list);
            }
            catch (Exception e)
            {
                Log.Info(e.Message + e.StackTrace);

                var list = new List<object>()
                {
                    new { BloodType = BloodTypeEnum.Unknown, ErrorMsg = e.Message }

                };
                return SuccessResponse(list);
            }

        }
    }
}
