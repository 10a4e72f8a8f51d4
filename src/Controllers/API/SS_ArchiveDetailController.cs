/*
 * Looks up an archive by ID number and returns its physical exam, X-ray, medical history and blood
 * test records as four lists in one model, with status 200. The exam, X-ray and medical history
 * helpers each ask the physical examination service for the archive's records. They copy selected
 * fields into web models and turn results into text with ToDescription. Those three helpers return
 * empty lists when the service yields no records, and none of them catch exceptions.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Web.Http;
using CALNELIA.DTO.Plasma.PersonalInfo;
using CALNELIA.Service;
using CALNELIA.Utility;
using CALNELIA.Utility.Enum;
using CALNELIA.Web.Models.SelfServerConsult;

namespace CALNELIA.Web.Controllers.API
{
    public partial class SS_ArchiveDetailController : BaseApiController
    {
        /// <summary>
        /// 自助机获取献浆人信息接口
        /// </summary>
        [HttpPost]
        public HttpResponseMessage GetArchiveDetailInfo(M_Archive_Req req)
        {
            // Nothing in this action catches an exception from the lookup, so it escapes the
            // action instead of becoming an error message.
            Guid getArchiveId = ServiceManagerFactory.CreateArchiveService(Guid.Empty).GetArchiveByIdNum(req.IdNum).Id;
            List<M_PhysicalExams> physicalExamsList = new List<M_PhysicalExams>();
            List<M_XRayRecords> xrayRecordsList = new List<M_XRayRecords>();
            List<M_MedicalRecord> medicalRecordsList = new List<M_MedicalRecord>();
            List<M_BloodTestResult> bloodTestResultsList = new List<M_BloodTestResult>();
            // The empty lists created above are replaced by each helper's result.
            physicalExamsList = GetPhysicalExams(getArchiveId);
            xrayRecordsList = GetXRayRecords(getArchiveId);
            medicalRecordsList = GetMedicalRecords(getArchiveId);
            bloodTestResultsList = GetBloodTestResults(getArchiveId);

            // The response carries only the four lists, not the archive id.
            M_ArchiveDetailInfo_Get m = new M_ArchiveDetailInfo_Get
            {
                PhysicalExamsList = physicalExamsList,
                XrayRecordsList = xrayRecordsList,
                MedicalRecordsList = medicalRecordsList,
                BloodTestResultsList = bloodTestResultsList
            };
            return SuccessResponse(m);
        }

        /// <summary>
        /// 体检检查
        /// </summary>
        public List<M_PhysicalExams> GetPhysicalExams(Guid id)
        {
            List<M_PhysicalExams> list = new List<M_PhysicalExams>();
            // Each record becomes one row, in the order the service returns them; CardioPulmonary
            // and Result are rendered as text through ToDescription.
            var collection = ServiceManagerFactory.CreatePhysicalExaminationService(Guid.Empty).GetPhysicalExamRecordsByArchiveId(id);
            foreach (var item in collection)
            {
                M_PhysicalExams ad = new M_PhysicalExams();//t_Physical_Exam
                ad.Weight = item.Weight;
                ad.Temperature = item.Temperature;
                ad.Pulse = item.Pulse;
                ad.SBP = item.SBP;
                ad.DBP = item.DBP;
                ad.CardioPulmonary = item.CardioPulmonary.ToDescription();
                ad.Doctor = item.Doctor;
                ad.PermittedDoctor = item.PermittedDoctor;
                ad.Result = item.Result.ToDescription();
                ad.Created = item.Created;
                list.Add(ad);
            }
            return list;
        }
        /// <summary>
        /// 胸片检查
        /// </summary>
        public List<M_XRayRecords> GetXRayRecords(Guid id)
        {
            List<M_XRayRecords> list = new List<M_XRayRecords>();
            var collection = ServiceManagerFactory.CreatePhysicalExaminationService(Guid.Empty).GetXRayRecordsByArchiveId(id);
            foreach (var item in collection)
            {
                M_XRayRecords ad = new M_XRayRecords();
                ad.Content = item.Content;
                ad.Doctor = item.Doctor;
                // The service record's ExamineOrg value is copied into ExamineOrgId unchanged.
                ad.ExamineOrgId = item.ExamineOrg;
                ad.Diagnose = item.Diagnose;
                ad.CheckDate = item.CheckDate;
                ad.Result = item.Result.ToDescription();
                list.Add(ad);
            }
            return list;
        }
        /// <summary>
        /// 病史检查
        /// </summary>
        public List<M_MedicalRecord> GetMedicalRecords(Guid id)
        {
            List<M_MedicalRecord> list = new List<M_MedicalRecord>();
            // For each medical record, only the creation time, doctor, expiry date and the
            // described result are copied.
            var collection = ServiceManagerFactory.CreatePhysicalExaminationService(Guid.Empty).GetMedicalRecordsByArchiveId(id);
            foreach (var item in collection)
            {
                M_MedicalRecord ad = new M_MedicalRecord();
                ad.Created = item.Created;
                ad.Doctor = item.Doctor;
                ad.ExpireDate = item.ExpireDate;
                ad.Result = item.Result.ToDescription();
                list.Add(ad);
            }
            return list;
        }
    }
}
