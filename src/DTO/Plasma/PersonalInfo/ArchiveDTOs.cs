/*
 * Describes a donor archive and the records around it. ArchiveDTO extends DTOBase and nests the
 * identity data as a PersonalInfoDTO and a default-empty list of FingerPrintDTO; each fingerprint
 * links back by PersonalInfoId. Most other types here refer to an archive by ArchiveId, and
 * PlasmaStatusHandleDTO and MigrateArchiveDTO also carry the ArchiveDTO itself. Photos come as two
 * strings, IDPhoto and a Base64 form. The exam summaries carry one TestValidationResultEnum per
 * check.
 */
using System;
using System.Collections.Generic;
using CALNELIA.Utility.Enum;

namespace CALNELIA.DTO.Plasma.PersonalInfo
{
    public class ArchiveDTO : DTOBase
    {
        public string ArchiveCode { get; set; }
        public PersonalInfoDTO PersonalInfo { get; set; }
        /// <summary>
        /// Starts as an empty list, so callers can add fingerprints without a null check.
        /// </summary>
        public IList<FingerPrintDTO> FingerPrints { get; set; } = new List<FingerPrintDTO>();
        public string PlasmaCard { get; set; }
        public string CardSn { get; set; }
        /// <summary>
        /// Nullable, so an archive can carry no blood type. A plain enum would read as its zero
        /// member instead.
        /// </summary>
        public BloodTypeEnum? BloodType { get; set; }
        public AreaTypeEnum AreaType { get; set; }
        public string Job { get; set; }
        public string Phone { get; set; }
        public string MobilePhone { get; set; }
        public int PlasmaType { get; set; }
        public int TemplatePlasmaType { get; set; }
        public int PlasmaTypeTestCount { get; set; }
        public bool IsRegular { get; set; }
        public int Times { get; set; }
        public int PreTimes { get; set; }
        public DateTime Created { get; set; }
        public DateTime DateCollected { get; set; }
        public string Creator { get; set; }
        public string Maintainer { get; set; }
        public string SecondMaintainer { get; set; }
        public ArchiveStatusEnum ArchiveStatus { get; set; }
        public PlasmaStatusEnum PlasmaStatus { get; set; }
        public DateTime Updated { get; set; }
        /// <summary>
        /// Nullable, unlike DateCollected, so an archive can carry no earlier collection date.
        /// </summary>
        public DateTime? PreLastCollectDate { get; set; }
        /// <summary>
        /// Nullable, so an archive can point to no current blood test.
        /// </summary>
        public Guid? CurrentBloodTestId { get; set; }
        public string Remark { get; set; }
        public string ReactionBelongRangeRegion { get; set; }
        /// <summary>
        /// Decimal, so money amounts keep exact base-ten values.
        /// </summary>
        public decimal TransportFee { get; set; }
        public CardStatusEnum CardStatus { get; set; }
        public string AssociatedName { get; set; }
        public string Branch { get; set; }
        /// <summary>
        /// Branch and BranchCode are a name-and-code pair set independently; nothing here keeps
        /// them matched.
        /// </summary>
        public string BranchCode { get; set; }
        /// <summary>
        /// FingerValidStatus, FingerValidNeedApprove and FingerValidReason are three independent
        /// fields that a mapper fills together.
        /// </summary>
        public FingerValidEnum FingerValidStatus { get; set; }
        public bool FingerValidNeedApprove { get; set; }
        public string FingerValidReason { get; set; }
    }

    public class PersonalInfoDTO
    {
        public Guid Id { get; set; }
        public string IDNum { get; set; }
        public string IDType { get; set; }
        public string Name { get; set; }
        public string Race { get; set; }
        public GenderEnum Gender { get; set; }
        public MarriedEnum Married { get; set; }
        /// <summary>
        /// Birthday and IDExpireDate are non-nullable, while IdBeginDate is nullable, so only the
        /// begin date can be absent.
        /// </summary>
        public DateTime Birthday { get; set; }
        public string Province { get; set; }
        public string County { get; set; }
        public string Zipcode { get; set; }
        public string IDAddress { get; set; }
        public string IDPhoto { get; set; }
        /// <summary>
        /// Held beside IDPhoto as a second string; nothing here derives one from the other.
        /// </summary>
        public string IDPhotoBase64 { get; set; }
        public DateTime IDExpireDate { get; set; }
        public DateTime? IdBeginDate { get; set; }
        public string Organization { get; set; }
        public DateTime Updated { get; set; }
    }

    public class FingerPrintDTO
    {
        public Guid Id { get; set; }
        /// <summary>
        /// Holds the Id of the PersonalInfoDTO this fingerprint belongs to, not an archive id.
        /// </summary>
        public Guid PersonalInfoId { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
        /// <summary>
        /// A string here, whereas PlasmaStatusHandleDTO and MigrateArchiveDTO type CreatorId as a
        /// Guid.
        /// </summary>
        public string CreatorId { get; set; }
        public string CreatorName { get; set; }
        public DateTime Created { get; set; }
        public DateTime DateCollected { get; set; }
        public DateTime Updated { get; set; }
    }

    public class IdPhotoDTO
    {
        /// <summary>
        /// Identified only by IdNum and Name; it carries no Guid key.
        /// </summary>
        public string IdNum { get; set; }
        public string Name { get; set; }
        public string IDPhoto { get; set; }
        public string IdPhotoBase64 { get; set; }
    }

    public class RecentPhotoDTO
    {
        public Guid Id { get; set; }
        public Guid ArchiveId { get; set; }
        public string IDPhoto { get; set; }
        public string IDPhotoBase64 { get; set; }
        public DateTime Created { get; set; }
        /// <summary>
        /// A Guid here, whereas in PlasmaStatusHandleDTO Creator is a display string.
        /// </summary>
        public Guid Creator { get; set; }
        public FaceRecordTypeEnum Type { get; set; }
    }

    /// <summary>A registration with the results of its checks (当日检查状况).</summary>
    public class IntradayPlysicalExamDTO
    {
        /// <summary>
        /// The registration is the key; ArchiveId and the name, ID and card fields identify the
        /// donor beside it.
        /// </summary>
        public Guid RegistrationId { get; set; }
        public Guid ArchiveId { get; set; }
        public string Name { get; set; }
        public string IDNum { get; set; }
        public string PlasmaCard { get; set; }
        public string SupplyNum { get; set; }
        public DateTime DateCollected { get; set; }
        /// <summary>
        /// Each check has its own result: X-ray, medical history, exam and blood test, all as
        /// TestValidationResultEnum.
        /// </summary>
        public TestValidationResultEnum XRayResult { get; set; }
        public TestValidationResultEnum MedicalHistoryResult { get; set; }
        public TestValidationResultEnum ExamResult { get; set; }
        public TestValidationResultEnum BloodTestResult { get; set; }
    }

    /// <summary>A donor's latest registration with the results of its checks (最近一次检查结论).</summary>
    public class LatestPersonPhysicalExamDTO : IntradayPlysicalExamDTO
    {
    }

    /// <summary>A change of an archive's plasma status and its audit (浆员状态处理).</summary>
    public class PlasmaStatusHandleDTO
    {
        public Guid Id { get; set; }
        public Guid ArchiveId { get; set; }
        public PlasmaStatusEnum BeforeStatus { get; set; }
        public PlasmaStatusEnum AfterStatus { get; set; }
        /// <summary>
        /// Status is an AvailableOrNotEnum, separate from the before and after plasma statuses.
        /// </summary>
        public AvailableOrNotEnum Status { get; set; }
        public string RejectReason { get; set; }
        public string AuditUser { get; set; }
        /// <summary>
        /// AuditDate and TimeLimit are nullable, so a change can have no audit date and no limit.
        /// </summary>
        public DateTime? AuditDate { get; set; }
        public int? TimeLimit { get; set; }
        public Guid CreatorId { get; set; }
        public string Creator { get; set; }
        public Guid? UpdatorId { get; set; }
        /// <summary>
        /// Updater fields are spelled Updator here but Updater in MigrateArchiveDTO, so mapping by
        /// name must follow each spelling.
        /// </summary>
        public string Updator { get; set; }
        public DateTime Created { get; set; }
        public DateTime Updated { get; set; }
        public ArchiveDTO Archive { get; set; }
    }

    public class MigrateArchiveDTO
    {
        public Guid Id { get; set; }
        public Guid ArchiveId { get; set; }
        public string MigrateReason { get; set; }
        public MigrateStatusEnum MigrateStatus { get; set; }
        public DateTime Created { get; set; }
        public DateTime Updated { get; set; }
        public string Creator { get; set; }
        public string Operator { get; set; }
        public Guid CreatorId { get; set; }
        /// <summary>
        /// Nullable, so a migration never updated carries no UpdaterId.
        /// </summary>
        public Guid? UpdaterId { get; set; }
        public ArchiveDTO Archive { get; set; }
    }

    /// <summary>The cloud platform's answer to a card application (ApplySyncJob takes it from the queue named by
    /// CloudPlatform.Token): the donor by ID number, passed or refused.</summary>
    public class ApproveArchiveDto
    {
        public string IdNum { get; set; }
        /// <summary>
        /// No archive Id is carried, so the receiver has to find the archive from IdNum alone.
        /// </summary>
        public bool Passed { get; set; }
    }
}
