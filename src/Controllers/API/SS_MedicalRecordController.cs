/*
 * Kiosk endpoints for the medical-history questionnaire: one lists the configured questions, the
 * other stores a donor's answers as one medical record per day. SaveMedicalRecord refuses a second
 * record dated today and then has Model2DTO build a qualified, available record whose expiry is
 * set by the RecordInvalidTime setting. Each answer becomes a sub-record parsed into YesOrNoEnum.
 */
using CALNELIA.Utility;
using CALNELIA.Utility.Enum;
using CALNELIA.Utility.Exception;
using CALNELIA.Service;
using CALNELIA.Web.Models;
using CALNELIA.Web.Models.SelfServerConsult;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using CALNELIA.DTO.Plasma.PhysicalInfo;
using CALNELIA.DTO.Plasma;
using CALNELIA.Redis;
using CALNELIA.Service.Plasma;

namespace CALNELIA.Web.Controllers.API
{
    public class SS_MedicalRecordController : BaseApiController
    {

        /// <summary>
        /// 获取自动询问配置
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public HttpResponseMessage GetMedicalRecordQuestion()
        {
            var resultList = new List<M_MedicalRecord_Get>();
            // Questions come from the MedicalRecordQuestion configuration group. Each entry's
            // Value is its number and its Text is the question, returned in the order the service
            // yields them.
            var questions = ServiceManagerFactory.CreateConfigurationService().GetConfiguratuinByGroup("MedicalRecordQuestion");
            foreach (var item in questions)
            {
                var result = new M_MedicalRecord_Get();
                // Convert.ToInt32 throws on a non-numeric Value, and nothing here catches that.
                result.No = Convert.ToInt32(item.Value);
                result.Question = item.Text;
                resultList.Add(result);
            }
            return SuccessResponse(resultList);
        }



        /// <summary>
        /// 保存病史询问信息
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPost]
        public HttpResponseMessage SaveMedicalRecord(M_MedicalRecord_Post model)
        {
            string msg = "";
            var phs = ServiceManagerFactory.CreatePhysicalExaminationService();
            try
            {
                var lastMedicalRecord = phs.GetLastMedicalRecord(model.ArchiveId);
                // Refuses only when the latest record was created today; the refusal text is still
                // returned through SuccessResponse.
                if (lastMedicalRecord.Created.Date == DateTime.Now.Date)
                {
                    msg = "该浆员今天已录入了病史询问结果，请勿重复录入";
                    return SuccessResponse(msg);
                }

                var MedicalRecord = Model2DTO(model);
                var MedicalRecordResult = phs.CreateMedicalRecord(MedicalRecord);
            }
            catch (Exception ex)
            {
                // Any failure, including one from the last-record lookup or from parsing an
                // answer, is returned as the exception message in a successful response.
                return SuccessResponse(ex.Message);
            }
            msg = "保存成功";
            return SuccessResponse(msg);
        }

        private MedicalRecordDTO Model2DTO(M_MedicalRecord_Post model)
        {
            var phySetting = ServiceManagerFactory.CreateSettingService();

            // RecordInvalidTime is a number of days. Example: 30 makes the record expire 30 days
            // after midnight today.
            var recordInvalidTime = phySetting.GetIntValue(SettingKeyEnum.RecordInvalidTime.ToString());


            var dto = new MedicalRecordDTO
            {
                ArchiveId = model.ArchiveId,
                DateCollected = DateTime.Now,
                Created = DateTime.Now,
                CreatedOrgid = model.CreateOrgId,
                Doctor = "登录人员",
                PermittedDoctor = "执业医生",
                ExpireDate = DateTime.Now.Date.AddDays(recordInvalidTime),
                Remark = null,
                Result = PhysicalExamResultEnum.Qualified,
                ImageUrl = null,
                Status = AvailableOrNotEnum.Available,
                Updated = DateTime.Now,
                SubMedicalRecords = new List<SubMedicalRecordDTO>(),
                PrintDate = null,
                PrintOperator = null,
                Id = default(Guid),
                BranchCode = model.BranchCode,
                Accendant = null
            };
            // Enum.Parse accepts the member name (case-sensitive) or its numeric value; any other
            // Result text throws ArgumentException, and no record is saved.
            foreach (var item in model.MedicalRecordSubList)
            {
                var subItem = new SubMedicalRecordDTO
                {
                    Question = item.Question,
                    Result = (YesOrNoEnum)Enum.Parse(typeof(YesOrNoEnum), item.Result),
                    Updated = DateTime.Now,
                    MedicalRecorId = default(Guid),
                    Id = default(Guid)
                };
                dto.SubMedicalRecords.Add(subItem);
            }
            return dto;

        }


    }
}
