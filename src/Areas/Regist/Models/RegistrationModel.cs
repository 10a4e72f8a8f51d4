/*
 * Holds one registration: the archive being registered, daily order, supply number, branch, dates
 * and the validation state gathered for it. Each check (X-ray, medical history, exam, blood test,
 * SPEP, electrocardiogram, quick check) is kept as a TestValidationResultEnum, and most have a
 * nullable id of the record behind it. Exam and SPEP info have their own
 * ExamInfoValidationResultEnum, and fingerprint checking adds a status, an ignore flag, a remark
 * and an ignore-record id.
 */
using CALNELIA.Utility;
using CALNELIA.Utility.Enum;
using CALNELIA.Web.Areas.BloodTest.Models;
using CALNELIA.Web.Areas.Sampling.Models;
using CALNELIA.Web.Models;
using System;

namespace CALNELIA.Web.Areas.Regist.Models
{
    public class RegistrationModel : ModelBase
    {
        /// <summary>
        /// Created eagerly, and ArchiveModel creates its own PersonalInfo, so Archive.PersonalInfo
        /// can be read on a new registration without null checks.
        /// </summary>
        public ArchiveModel Archive { get; set; } = new ArchiveModel();

        public BloodSampleModel LastSpepSample { get; set; }
        public BloodSpepModel LastBloodSpep { get; set; }

        public int DailyOrder { get; set; }

        public string SupplyNum { get; set; }

        public int PlasmaType { get; set; }

        public int RegisterType { get; set; }

        public string Creator { get; set; }

        public string RegisterBranchCode { get; set; }

        public string RegisterBranch { get; set; }

        /// <summary>
        /// ExpiredDate and Status are plain strings here, not dates or enums, so their content
        /// follows no fixed format in this model.
        /// </summary>
        public string ExpiredDate { get; set; }

        public string Status { get; set; }

        public DateTime Created { get; set; }

        public DateTime DateCollected { get; set; }

        public DateTime Updated { get; set; }

        public SourceTypeEnum SourceType { get; set; }

        public TestValidationResultEnum XRayResult { get; set; }

        public TestValidationResultEnum MedicalHistoryResult { get; set; }

        public TestValidationResultEnum ExamResult { get; set; }

        public TestValidationResultEnum BloodTestResult { get; set; }

        public TestValidationResultEnum SpepResult { get; set; }
        
        public ExamInfoValidationResultEnum ExamInfoValidateionResult { get; set; }
        
        public ExamInfoValidationResultEnum SpepInfoValidationResult { get; set; }
        public ValidationStatusEnum ValidationResult { get; set; }
        /// <summary>
        /// BloodTestResultId and BloodTestResultRecord are separate properties; neither is filled
        /// from the other here.
        /// </summary>
        public Guid? BloodTestResultId { get; set; }
        public BloodTestResultModel BloodTestResultRecord { get; set; }
        public Guid? BloodSampleId { get; set; }
        public Guid? XRayResultId { get; set; }
        public Guid? MedicalHistoryResultId { get; set; }
        public Guid? ExamResultId { get; set; }
        public Guid? ElectrocardiogramId { get; set; }
        public TestValidationResultEnum ElectrocardiogramResult { get; set; }
        public FingerPrintValidationEnum FingerValidated { get; set; }
        public decimal TransportFee { get; set; }
        
        public FingerIgnoreStatusEnum FingerIgnoreStatus { get; set; }
        public string FingerIgnoreRemark { get; set; }
        /// <summary>
        /// Not nullable, so an absent ignore record reads as Guid.Empty rather than null, unlike
        /// the other ids.
        /// </summary>
        public Guid FingerIngnoreId { get; set; }
        
        public bool FingerIgnore { get; set; } = false;
        
        public Guid? QuickCheckResultId { get; set; }
        
        public TestValidationResultEnum QuickCheckResult { get; set; }
        
        public double? Score { get; set; }
        
        public string AddressFrom { get; set; } = null;

        public bool Chartered { get; set; } = false;
    }
}
