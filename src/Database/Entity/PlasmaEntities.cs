/*
 * Entities around a donation visit. Registration holds one visit's state, including each check's
 * validation result next to the id of the record behind it. PhysicalExamLimit holds numeric limits
 * for exam items by gender and age, and Residence holds a residence permit. FingerIgnore,
 * StationInfo and Vaccine are small rows. Everything links by Guid ids, with no navigation
 * properties.
 */
using System;
using CALNELIA.Utility.Enum;

namespace CALNELIA.Database.Entity
{
    /// <summary>
    /// A limit row for one exam item and gender over an age band counted in months; for example,
    /// MinAgeMonth 216 and MaxAgeMonth 660 span 18 to 55 years. MinValue and MaxValue bound the
    /// measured value, and the two PhysicalExamConclusitonEnum fields, ContrelFlag and
    /// OverContrelFlag, are stored beside them.
    /// </summary>
    public class PhysicalExamLimit
    {
        public Guid Id { get; set; }
        public PhysicalExamLimitEnum ItemName { get; set; }
        public GenderEnum Gender { get; set; }
        public int MinAgeMonth { get; set; }
        public int MaxAgeMonth { get; set; }
        public float MinValue { get; set; }
        public float MaxValue { get; set; }
        public PhysicalExamConclusitonEnum ContrelFlag { get; set; }
        public PhysicalExamConclusitonEnum OverContrelFlag { get; set; }
        public DateTime Updated { get; set; }
    }

    /// <summary>居住证 of an archive.</summary>
    public class Residence
    {
        public Guid Id { get; set; }
        public Guid ArchiveId { get; set; }
        public string ResidencePermitNum { get; set; }
        public string Address { get; set; }
        public string City { get; set; }
        public string County { get; set; }
        public string Township { get; set; }
        public string Village { get; set; }
        public string ResidencePhoto { get; set; }
        public DateTime ExpiredDate { get; set; }
        public string ResidenceFront { get; set; }
        public string ResidenceBack { get; set; }
        public string AuthorityOrg { get; set; }
        public DateTime Created { get; set; }
        public DateTime DateCollected { get; set; }
        public string Creator { get; set; }
        public string CreatedOrgId { get; set; }
        public string CreatedOrg { get; set; }
        /// <summary>
        /// The status property is named StatusEnum here, where other entities call it Status.
        /// </summary>
        public AvailableOrNotEnum StatusEnum { get; set; }
        public DateTime Updated { get; set; }
    }

    /// <summary>
    /// One donation visit. Each check appears as a TestValidationResultEnum, and most also have a
    /// nullable id of the record behind them: XRayResult/XRayResultId,
    /// MedicalHistoryResult/MedicalHistoryResultId, ExamResult/ExamResultId,
    /// BloodTestResult/BloodTestResultId, ElectrocardiogramResult/ElectrocardiogramId and
    /// QuickCheckResult/QuickCheckResultId. SpepResult has no id. A null id leaves its check with
    /// no record attached.
    /// </summary>
    public class Registration
    {
        public Guid Id { get; set; }
        public Guid ArchiveId { get; set; }
        public string SupplyNum { get; set; }
        public DateTime DateCollected { get; set; }
        public bool IsCanceled { get; set; }
        public TestValidationResultEnum XRayResult { get; set; }
        public TestValidationResultEnum MedicalHistoryResult { get; set; }
        public TestValidationResultEnum ExamResult { get; set; }
        /// <summary>
        /// Inside Registration, the simple name BloodTestResult binds to this enum property, not to
        /// the BloodTestResult entity. The same holds for QuickCheckResult and FingerIgnore, so
        /// code in this class must fully qualify those entity types to reach them.
        /// </summary>
        public TestValidationResultEnum BloodTestResult { get; set; }
        public Guid? ExamResultId { get; set; }
        public Guid? BloodTestResultId { get; set; }
        public int DailyOrder { get; set; }
        public int RegisterType { get; set; }
        public SourceTypeEnum SourceType { get; set; }
        public string Status { get; set; }
        public string ExpiredDate { get; set; }
        public string Creator { get; set; }
        public string RegisterBranchCode { get; set; }
        public string RegisterBranch { get; set; }
        public DateTime Created { get; set; }
        public DateTime Updated { get; set; }
        public TestValidationResultEnum SpepResult { get; set; }
        public ExamInfoValidationResultEnum ExamInfoValidateionResult { get; set; }
        public ExamInfoValidationResultEnum SpepInfoValidationResult { get; set; }
        public ValidationStatusEnum ValidationResult { get; set; }
        public Guid? BloodSampleId { get; set; }
        public Guid? XRayResultId { get; set; }
        public Guid? MedicalHistoryResultId { get; set; }
        public Guid? ElectrocardiogramId { get; set; }
        public TestValidationResultEnum ElectrocardiogramResult { get; set; }
        public Guid? QuickCheckResultId { get; set; }
        public TestValidationResultEnum QuickCheckResult { get; set; }
        /// <summary>
        /// FingerIgnore and FingerIgnoreRemark sit beside FingerValidated on this row. The
        /// FingerIgnore entity separately keeps a FingerIgnoreStatusEnum per registration id in its
        /// own rows.
        /// </summary>
        public FingerPrintValidationEnum FingerValidated { get; set; }
        public bool FingerIgnore { get; set; }
        public string FingerIgnoreRemark { get; set; }
        /// <summary>
        /// TransportFee is a decimal, as is Payment.TransportFee; the two are separate stored
        /// values.
        /// </summary>
        public decimal TransportFee { get; set; }
        public string AddressFrom { get; set; }
        public bool Chartered { get; set; }
    }

    /// <summary>
    /// Rows are keyed by RegistrationId, and nothing here limits a registration to one row. Several
    /// statuses can be stored, and Created orders them.
    /// </summary>
    public class FingerIgnore
    {
        public Guid Id { get; set; }
        public Guid RegistrationId { get; set; }
        public FingerIgnoreStatusEnum FingerIgnoreStatus { get; set; }
        public DateTime Created { get; set; }
    }

    public class StationInfo
    {
        public Guid Id { get; set; }
        public string StationName { get; set; }
    }

    public class Vaccine
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        /// <summary>The kind of vaccine (InjectInfoTypeEnum's value).</summary>
        public int Type { get; set; }
        /// <summary>The injections of a full course.</summary>
        public int Times { get; set; }
    }
}
