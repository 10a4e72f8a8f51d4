/*
 * Holds the core plasma-donor DTOs, split over several namespaces: an archive's residence permit,
 * the vaccine list, stations, a daily registration with the outcome and record id of each check, a
 * chest X-ray, a payment and an award. They carry no logic, and nested DTOs such as ArchiveDTO and
 * RegistrationDTO link them.
 */
using System;
using CALNELIA.Utility.Enum;

namespace CALNELIA.DTO.Plasma.PersonalInfo
{
    /// <summary>居住证 (residence permit) of an archive.</summary>
    public class ResidenceDTO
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
        /// <summary>
        /// Not nullable, unlike the string ExpiredDate on RegistrationDTO.
        /// </summary>
        public DateTime ExpiredDate { get; set; }
        public string ResidenceFront { get; set; }
        public string ResidenceBack { get; set; }
        public string AuthorityOrg { get; set; }
        public DateTime Created { get; set; }
        public DateTime DateCollected { get; set; }
        public string Creator { get; set; }
        public string CreatedOrgId { get; set; }
        public string CreatedOrg { get; set; }
        public AvailableOrNotEnum StatusEnum { get; set; }
        public DateTime Updated { get; set; }
    }
}

namespace CALNELIA.DTO.Plasma.Vaccine
{
    public class VaccineDTO
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// An int, not an enum: DbInitializer stores the int of an InjectInfoTypeEnum here and
        /// seeds Times as 3, 5 and 3 for its three vaccines.
        /// </summary>
        public int Type { get; set; }
        public int Times { get; set; }
    }
}

namespace CALNELIA.DTO.Plasma
{
    public class StationInfoDTO
    {
        public Guid Id { get; set; }
        public string StationName { get; set; }
    }

    public class RegistrationDTO
    {
        public Guid Id { get; set; }
        public Guid ArchiveId { get; set; }
        public PersonalInfo.ArchiveDTO Archive { get; set; }
        /// <summary>
        /// SupplyNum is the column CollectingRecordSql matches against its supplyNumList when only
        /// selected rows are printed.
        /// </summary>
        public string SupplyNum { get; set; }
        public int DailyOrder { get; set; }
        public int RegisterType { get; set; }
        public int PlasmaType { get; set; }
        public SourceTypeEnum SourceType { get; set; }
        public string Status { get; set; }
        /// <summary>
        /// A string here, while the other dates of this class are DateTime.
        /// </summary>
        public string ExpiredDate { get; set; }
        public string Creator { get; set; }
        public string RegisterBranchCode { get; set; }
        public string RegisterBranch { get; set; }
        public DateTime DateCollected { get; set; }
        public DateTime Created { get; set; }
        public DateTime Updated { get; set; }
        /// <summary>
        /// Canceled registrations are left out of the seeded dashboard count of today's
        /// registrations and of the collecting-record SQL, which both test IsCanceled = 0.
        /// </summary>
        public bool IsCanceled { get; set; }
        /// <summary>
        /// Each check comes as a pair: a nullable id of its record (ExamResultId, XRayResultId and
        /// so on, below) and a TestValidationResultEnum outcome; CollectingRecordSql keeps a
        /// registration only when ExamResultId or BloodTestResultId is set.
        /// </summary>
        public TestValidationResultEnum XRayResult { get; set; }
        public TestValidationResultEnum MedicalHistoryResult { get; set; }
        public TestValidationResultEnum ExamResult { get; set; }
        public TestValidationResultEnum BloodTestResult { get; set; }
        public TestValidationResultEnum SpepResult { get; set; }
        /// <summary>
        /// Spelled ExamInfoValidateionResult; mappers must use that name as it stands.
        /// </summary>
        public ExamInfoValidationResultEnum ExamInfoValidateionResult { get; set; }
        public ExamInfoValidationResultEnum SpepInfoValidationResult { get; set; }
        public ValidationStatusEnum ValidationResult { get; set; }
        public Guid? ExamResultId { get; set; }
        public Guid? BloodTestResultId { get; set; }
        public Guid? BloodSampleId { get; set; }
        public Guid? XRayResultId { get; set; }
        public Guid? MedicalHistoryResultId { get; set; }
        public Guid? ElectrocardiogramId { get; set; }
        public TestValidationResultEnum ElectrocardiogramResult { get; set; }
        public Guid? QuickCheckResultId { get; set; }
        public TestValidationResultEnum QuickCheckResult { get; set; }
        public FingerPrintValidationEnum FingerValidated { get; set; }
        public bool FingerIgnore { get; set; }
        public string FingerIgnoreRemark { get; set; }
        public FingerIgnoreStatusEnum FingerIgnoreStatus { get; set; }
        /// <summary>
        /// TransportFee also appears on PaymentDTO; the two are separate fields, and nothing here
        /// copies one to the other.
        /// </summary>
        public decimal TransportFee { get; set; }
        public string AddressFrom { get; set; }
        public bool Chartered { get; set; }
    }

    /// <summary>A chest X-ray (胸透) of an archive.</summary>
    public class XRayRecordDTO
    {
        public Guid Id { get; set; }
        public Guid ArchiveId { get; set; }
        /// <summary>
        /// Not nullable here, unlike RegistrationId on TCUTestDto.
        /// </summary>
        public Guid RegistrationId { get; set; }
        public DateTime CheckDate { get; set; }
        public DateTime Created { get; set; }
        public string Creator { get; set; }
        public string Doctor { get; set; }
        public string Content { get; set; }
        public string Diagnose { get; set; }
        public PhysicalExamResultEnum Result { get; set; }
        public string RegisterBranchCode { get; set; }
        public string RegisterBranch { get; set; }
        public DateTime ExpireDate { get; set; }
        public string Status { get; set; }
        public string ExamineOrgId { get; set; }
        public string ExamineOrg { get; set; }
        public DateTime Updated { get; set; }
        public string Quote { get; set; }
        public string ImageUrl { get; set; }
        public string FileName { get; set; }
        public string ImageUrla { get; set; }
        public string ImageUrlb { get; set; }
        public bool Used { get; set; }
        public string RejectReason { get; set; }
        public PersonalInfo.ArchiveDTO Archive { get; set; }
    }

    /// <summary>The payment (付费) of a registration's plasma; Count: the donor's payments of its year, FindIndex: those before it.</summary>
    public class PaymentDTO
    {
        public Guid Id { get; set; }
        public Guid RegistrationId { get; set; }
        public RegistrationDTO RegistrationDto { get; set; }
        /// <summary>
        /// LostIncome, ExtendFee1 to ExtendFee3 and VaccineSubvention have the same names as number
        /// settings that DbInitializer seeds with the default 0.
        /// </summary>
        public decimal LostIncome { get; set; }
        public decimal TransportFee { get; set; }
        public decimal Awarded { get; set; }
        public decimal Awarded2 { get; set; }
        public decimal VaccineSubvention { get; set; }
        public decimal ExtendFee1 { get; set; }
        public decimal ExtendFee2 { get; set; }
        public decimal ExtendFee3 { get; set; }
        /// <summary>
        /// TotalFee is a stored value; nothing here sums it from the fee fields above.
        /// </summary>
        public decimal TotalFee { get; set; }
        public bool IsOnlinePaid { get; set; }
        public string Payer { get; set; }
        public string Dept { get; set; }
        public DateTime Created { get; set; }
        public DateTime Updated { get; set; }
        /// <summary>
        /// Example: a donor with five payments in the year, whose current payment is the third, has
        /// Count 5 and FindIndex 2.
        /// </summary>
        public int Count { get; set; }
        public int FindIndex { get; set; }
    }

    /// <summary>A collection's award by the award rules and its per-volume subsidy.</summary>
    public class AwardDTO
    {
        public decimal Award { get; set; }
        public decimal AdditionalAwardDraveLia { get; set; }
    }
}
