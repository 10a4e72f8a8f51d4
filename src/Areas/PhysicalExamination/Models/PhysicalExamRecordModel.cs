/*
 * Holds one physical exam record for a registration: vital measurements, normal-or-not findings
 * for five body areas, free text, doctors, result, print and expiry details, status and HB. Flags
 * such as IsEdit, AutoCreateMedicalRecord, CanModify and ReturnToIntradayPlysicalExam travel with
 * the record, and the three that have initializers start false.
 */
using CALNELIA.Utility.Enum;
using CALNELIA.Web.Areas.Regist.Models;
using CALNELIA.Web.Models;
using System;

namespace CALNELIA.Web.Areas.PhysicalExamination.Models
{
    public class PhysicalExamRecordModel : ModelBase
    {
        public RegistrationModel Registration { get; set; }
        /// <summary>
        /// The measurements are floats that default to 0, so a value never entered cannot be told
        /// apart from a real 0 in this model.
        /// </summary>
        public float Weight { get; set; }
        public float Temperature { get; set; }
        public float Pulse { get; set; }
        public float SBP { get; set; }
        public float DBP { get; set; }
        public NormalOrNotEnum CardioPulmonary { get; set; }
        public NormalOrNotEnum Hepatolienal { get; set; }
        public NormalOrNotEnum Skin { get; set; }
        public NormalOrNotEnum ENT { get; set; }
        public NormalOrNotEnum Limbs { get; set; }
        public string others { get; set; }
        public DateTime Created { get; set; }
        public DateTime DateCollected { get; set; }
        public string Doctor { get; set; }
        public string PermittedDoctor { get; set; }
        public PhysicalExamResultEnum Result { get; set; }
        /// <summary>
        /// Nullable, so a record that has not been printed keeps null rather than a default date.
        /// </summary>
        public DateTime? PrintDate { get; set; }
        public string PrintOperator { get; set; }
        public string CreatedOrgId { get; set; }
        public string CreatedOrg { get; set; }
        public string RegisterBranchCode { get; set; }
        public string RegisterBranch { get; set; }
        public DateTime ExpireDate { get; set; }
        public string Status { get; set; }
        public DateTime Updated { get; set; }
        public string RejectReason { get; set; }
        public bool IsEdit { get; set; }
        public bool Used { get; set; }
        public bool AutoCreateMedicalRecord { get; set; }=false;
        public bool CanModify { get; set; } = false;
        public bool ReturnToIntradayPlysicalExam { get; set; } = false;
        public string IDNum { get; set; }
        public float HB { get; set; }
        public string ImageBase64 { get; set; }
        /// <summary>
        /// Score is nullable here, while HB is a plain float that defaults to 0.
        /// </summary>
        public double? Score { get; set; }
    }
}
