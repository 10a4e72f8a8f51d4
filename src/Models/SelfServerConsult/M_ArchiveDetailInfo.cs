/*
 * Shapes the self-service kiosk's responses. A success flag and message wrap any result. A donor
 * record holds four lists of exam, X-ray, medical-record and lab-test rows, whose flat fields are
 * ready for JSON.
 */
using System;
using System.Collections.Generic;

namespace CALNELIA.Web.Models.SelfServerConsult
{
    /// <summary>The kiosks' answer: Data is the action's result when Success.</summary>
    public class ApiReponseBase
    {
        public bool Success { get; set; }
        public string Msg { get; set; }
        /// <summary>
        /// Typed as object, so the payload is serialized as whatever runtime type is assigned.
        /// </summary>
        public object Data { get; set; }
    }

    /// <summary>A donor's exams, X-rays, medical records and lab tests, shown by the kiosk.</summary>
    public class M_ArchiveDetailInfo_Get
    {
        /// <summary>
        /// These lists are null until set, not empty.
        /// </summary>
        public List<M_PhysicalExams> PhysicalExamsList { get; set; }
        public List<M_XRayRecords> XrayRecordsList { get; set; }
        public List<M_MedicalRecord> MedicalRecordsList { get; set; }
        public List<M_BloodTestResult> BloodTestResultsList { get; set; }
    }

    public class M_PhysicalExams
    {
        /// <summary>
        /// Numeric and date fields here are not nullable, so an unset value reads as 0 or
        /// DateTime.MinValue rather than as missing.
        /// </summary>
        public float Weight { get; set; }
        public float Temperature { get; set; }
        public float Pulse { get; set; }
        public float SBP { get; set; }
        public float DBP { get; set; }
        public string CardioPulmonary { get; set; }
        public string Doctor { get; set; }
        public string PermittedDoctor { get; set; }
        public string Result { get; set; }
        public DateTime Created { get; set; }
    }

    public class M_XRayRecords
    {
        public string Content { get; set; }
        public string Doctor { get; set; }
        public string ExamineOrgId { get; set; }
        public string Diagnose { get; set; }
        public DateTime CheckDate { get; set; }
        public string Result { get; set; }
    }

    public class M_MedicalRecord
    {
        public DateTime Created { get; set; }
        public string Doctor { get; set; }
        public DateTime ExpireDate { get; set; }
        public string Result { get; set; }
    }

    public class M_BloodTestResult
    {
        public DateTime DateCollected { get; set; }
        public string SupplyNum { get; set; }
        public string TestType { get; set; }
        /// <summary>
        /// Lab values are kept as text, as given, so no numeric range is enforced here.
        /// </summary>
        public string ALT { get; set; }
        public string TP { get; set; }
        public string HBsAg { get; set; }
        public string HCVAb { get; set; }
        public string Syphilis { get; set; }
        public string Result { get; set; }
    }
}
