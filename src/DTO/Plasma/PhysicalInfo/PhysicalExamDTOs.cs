/*
 * Describes the medical checks tied to a registration and what follows from them.
 * PhysicalExamRecordDTO, ElectrocardiogramDto and MedicalRecordDTO each carry a
 * PhysicalExamResultEnum result, a non-nullable ExpireDate and a Used flag. MedicalRecordDTO keeps
 * its questions as a default-empty list of SubMedicalRecordDTO linked back by MedicalRecorId.
 * CollectingReactionDTO keeps its chosen symptoms and measures as two default-empty lists that
 * link back by CollectingReactionId. Status changes and refusals are recorded in
 * ModifiedPlasmaStatusDTO and RejectPlasmaReasonDTO. The last two types wrap registration and exam
 * data for a page.
 */
using System;
using System.Collections.Generic;
using CALNELIA.Utility.Enum;

namespace CALNELIA.DTO.Plasma.PhysicalInfo
{
    public class PhysicalExamRecordDTO
    {
        public Guid Id { get; set; }
        public Guid RegistrationId { get; set; }
        /// <summary>
        /// The measurements are plain floats, so a value that is never set reads as 0, the same as
        /// a measured zero.
        /// </summary>
        public float Weight { get; set; }
        public float Temperature { get; set; }
        public float Pulse { get; set; }
        public float SBP { get; set; }
        public float DBP { get; set; }
        public float HB { get; set; }
        public NormalOrNotEnum CardioPulmonary { get; set; }
        public NormalOrNotEnum Hepatolienal { get; set; }
        public NormalOrNotEnum Skin { get; set; }
        public NormalOrNotEnum ENT { get; set; }
        public NormalOrNotEnum Limbs { get; set; }
        /// <summary>
        /// Lowercase others, unlike every other property, so mapping by name must use this
        /// spelling.
        /// </summary>
        public string others { get; set; }
        public DateTime Created { get; set; }
        public DateTime DateCollected { get; set; }
        public string Doctor { get; set; }
        public string PermittedDoctor { get; set; }
        public PhysicalExamResultEnum Result { get; set; }
        public DateTime? PrintDate { get; set; }
        public string PrintOperator { get; set; }
        public string CreatedOrgId { get; set; }
        /// <summary>
        /// CreatedOrgId and CreatedOrg are an id-and-name pair; MedicalRecordDTO spells its id
        /// CreatedOrgid and has no name field.
        /// </summary>
        public string CreatedOrg { get; set; }
        public string RegisterBranchCode { get; set; }
        public string RegisterBranch { get; set; }
        public DateTime ExpireDate { get; set; }
        /// <summary>
        /// A string here, whereas MedicalRecordDTO types its Status as AvailableOrNotEnum.
        /// </summary>
        public string Status { get; set; }
        public DateTime Updated { get; set; }
        public string RejectReason { get; set; }
        /// <summary>
        /// A plain flag with no date or user, so it records only whether the exam was used.
        /// </summary>
        public bool Used { get; set; }
        public RegistrationDTO Registration { get; set; }
    }

    public class ElectrocardiogramDto
    {
        public Guid Id { get; set; }
        public Guid ArchiveId { get; set; }
        /// <summary>
        /// Carries both ArchiveId and RegistrationId, plus the Archive object; nothing here keeps
        /// the object matched to the id.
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
        public bool Used { get; set; }
        public string RejectReason { get; set; }
        public PersonalInfo.ArchiveDTO Archive { get; set; }
    }

    public class MedicalRecordDTO
    {
        public Guid Id { get; set; }
        public Guid ArchiveId { get; set; }
        public Guid RegistrationId { get; set; }
        public DateTime Created { get; set; }
        public DateTime DateCollected { get; set; }
        public string Doctor { get; set; }
        public string PermittedDoctor { get; set; }
        public PhysicalExamResultEnum Result { get; set; }
        public DateTime? PrintDate { get; set; }
        public string PrintOperator { get; set; }
        public string CreatedOrgid { get; set; }
        public string ImageUrl { get; set; }
        public DateTime ExpireDate { get; set; }
        /// <summary>
        /// An enum here, unlike the string Status of PhysicalExamRecordDTO and
        /// ElectrocardiogramDto.
        /// </summary>
        public AvailableOrNotEnum Status { get; set; }
        public string Remark { get; set; }
        public DateTime Updated { get; set; }
        public string BranchCode { get; set; }
        public bool Used { get; set; }
        public string Accendant { get; set; }
        public PersonalInfo.ArchiveDTO Archive { get; set; }
        /// <summary>
        /// Starts empty, so questions can be added without a null check.
        /// </summary>
        public IList<SubMedicalRecordDTO> SubMedicalRecords { get; set; } = new List<SubMedicalRecordDTO>();
    }

    public class SubMedicalRecordDTO
    {
        public Guid Id { get; set; }
        /// <summary>
        /// Spelled MedicalRecorId; it holds the Id of the owning MedicalRecordDTO.
        /// </summary>
        public Guid MedicalRecorId { get; set; }
        public string Question { get; set; }
        public YesOrNoEnum Result { get; set; }
        public DateTime Updated { get; set; }
    }

    public class ModifiedPlasmaStatusDTO
    {
        public Guid Id { get; set; }
        public Guid RegistrationId { get; set; }
        public Guid ArchiveId { get; set; }
        public AuthResultType AuthResult { get; set; }
        public PlasmaStatusEnum PlasmaStatus { get; set; }
        public string Reason { get; set; }
        /// <summary>
        /// A string here, whereas PlasmaStatusHandleDTO.TimeLimit is a nullable int.
        /// </summary>
        public string TimeLimit { get; set; }
        public ValudationType ValudationType { get; set; }
        public DateTime Created { get; set; }
        public DateTime Updated { get; set; }
        public Guid CreatorId { get; set; }
        /// <summary>
        /// Nullable, so a record never updated carries no UpdaterId.
        /// </summary>
        public Guid? UpdaterId { get; set; }
        public RegistrationDTO Registration { get; set; }
    }

    public class RejectPlasmaReasonDTO
    {
        public Guid Id { get; set; }
        public Guid ArchiveId { get; set; }
        /// <summary>
        /// Nullable, so a refusal can be recorded for an archive without any registration.
        /// </summary>
        public Guid? RegistrationId { get; set; }
        /// <summary>
        /// The refusal kind is typed as PlasmaStatusEnum, the same enum as the archive's plasma
        /// status.
        /// </summary>
        public PlasmaStatusEnum RejectType { get; set; }
        public string Reason { get; set; }
        public string Creator { get; set; }
        public DateTime Created { get; set; }
    }

    public class CollectingReactionDTO
    {
        public Guid Id { get; set; }
        public Guid RegistrationId { get; set; }
        public string Creator { get; set; }
        /// <summary>
        /// Named Create and Update here, not Created and Updated.
        /// </summary>
        public DateTime Create { get; set; }
        public DateTime Update { get; set; }
        public string Updater { get; set; }
        /// <summary>
        /// ReactionStart, HandlingStart and HandlingFinish are nullable, so each stage's time can
        /// be absent independently.
        /// </summary>
        public DateTime? ReactionStart { get; set; }
        /// <summary>
        /// Free text beside the chosen CollectingReactionItems; OtherHandlingActivity and
        /// OtherResult do the same for the measures and HandlingResult.
        /// </summary>
        public string OtherReaction { get; set; }
        public string Reason { get; set; }
        public DateTime? HandlingStart { get; set; }
        public string OtherHandlingActivity { get; set; }
        public DateTime? HandlingFinish { get; set; }
        public string Handler { get; set; }
        public CollectingReactionHandlingResultEnum HandlingResult { get; set; }
        public string OtherResult { get; set; }
        public string Witness { get; set; }
        public string Remark { get; set; }
        /// <summary>
        /// Both item lists start empty, so items can be added at once.
        /// </summary>
        public IList<CollectingReactionItemDTO> CollectingReactionItems { get; set; } = new List<CollectingReactionItemDTO>();
        public IList<CollectingReactionHandlingItemDTO> CollectingReactionHandlingItems { get; set; } = new List<CollectingReactionHandlingItemDTO>();
        public RegistrationDTO Registration { get; set; }
    }

    public class CollectingReactionFollowRecordDTO
    {
        public Guid Id { get; set; }
        /// <summary>
        /// Links one follow-up to a reaction; nothing here limits how many follow-ups share one
        /// CollectingReactionId.
        /// </summary>
        public Guid CollectingReactionId { get; set; }
        public DateTime Create { get; set; }
        public DateTime Update { get; set; }
        public Guid CreatorId { get; set; }
        public string FollowPerson { get; set; }
        public DateTime FollowTime { get; set; }
        public string Context { get; set; }
    }

    /// <summary>A physical exam to edit, with its registration's donor and the donor's exam before it.</summary>
    public class PhysicalExamInfoEditDTO
    {
        public PersonalInfo.ArchiveDTO Archive { get; set; }
        public RegistrationDTO CurrentRegistration { get; set; }
        /// <summary>
        /// Same type as CurrentRecord, so each carries its own Registration, which a mapper fills
        /// separately.
        /// </summary>
        public PhysicalExamRecordDTO LastRecord { get; set; }
        public PhysicalExamRecordDTO CurrentRecord { get; set; }
    }

    /// <summary>What the exam page shows of a donor: his registration of today.</summary>
    public class PhysicalExamInfoDTO
    {
        public RegistrationDTO CurrentRegistration { get; set; }
    }
}
