/*
 * Records of the checks kept per registration or archive: the physical exam, chest X-ray,
 * electrocardiogram, and medical-history inquiry with its answers. It also holds plasma-status
 * changes and the handling and follow-up of adverse donation reactions. The four check records
 * share one shape: a Result of PhysicalExamResultEnum, an ExpireDate, a Used flag and a Status,
 * though Status is text on three of them and AvailableOrNotEnum on MedicalRecord. Child rows such
 * as SubMedicalRecord and the reaction items and follow-ups link to their parent only by a Guid id
 * property.
 */
using System;
using CALNELIA.Utility.Enum;

namespace CALNELIA.Database.Entity
{
    /// <summary>The physical exam (体格检查) of a registration.</summary>
    public class PhysicalExamRecord
    {
        public Guid Id { get; set; }
        public Guid RegistrationId { get; set; }
        /// <summary>
        /// Weight through HB are bare float readings with no normal/abnormal flag of their own. The
        /// NormalOrNotEnum fields below cover the examined body areas instead.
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
        /// others is a free-text field beside the five area flags, and its lower-case name must be
        /// used as it stands.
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
        public string CreatedOrg { get; set; }
        public string RegisterBranchCode { get; set; }
        public string RegisterBranch { get; set; }
        /// <summary>
        /// ExpireDate is non-nullable and Status is a string; nothing in this class sets Status
        /// from the date.
        /// </summary>
        public DateTime ExpireDate { get; set; }
        public string Status { get; set; }
        public DateTime Updated { get; set; }
        public string RejectReason { get; set; }
        public bool Used { get; set; }
    }

    /// <summary>A chest X-ray (胸透) of an archive; valid until ExpireDate.</summary>
    public class XRayRecord
    {
        public Guid Id { get; set; }
        /// <summary>
        /// Carries both ArchiveId and RegistrationId, and both are required.
        /// </summary>
        public Guid ArchiveId { get; set; }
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
        /// <summary>
        /// Holds three image URL strings, ImageUrl, ImageUrla and ImageUrlb, each of which can be
        /// set on its own.
        /// </summary>
        public string ImageUrl { get; set; }
        public string ImageUrla { get; set; }
        public string ImageUrlb { get; set; }
        public bool Used { get; set; }
        public string RejectReason { get; set; }
    }

    /// <summary>An electrocardiogram (心电图) of an archive; valid until ExpireDate.</summary>
    public class Electrocardiogram
    {
        public Guid Id { get; set; }
        public Guid ArchiveId { get; set; }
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
        /// <summary>
        /// There is a single ImageUrl here, where XRayRecord has three.
        /// </summary>
        public string ImageUrl { get; set; }
        public bool Used { get; set; }
        public string RejectReason { get; set; }
    }

    /// <summary>A medical-history inquiry (病史询问) of an archive; valid until ExpireDate.</summary>
    public class MedicalRecord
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
        /// <summary>
        /// CreatedOrgid ends in a lower-case id, unlike CreatedOrgId on PhysicalExamRecord, and C#
        /// property names are case-sensitive.
        /// </summary>
        public string CreatedOrgid { get; set; }
        public string ImageUrl { get; set; }
        public DateTime ExpireDate { get; set; }
        public AvailableOrNotEnum Status { get; set; }
        public string Remark { get; set; }
        public DateTime Updated { get; set; }
        public string BranchCode { get; set; }
        public bool Used { get; set; }
        public string Accendant { get; set; }
    }

    /// <summary>A change of the donor's plasma status made at a registration's exam; TimeLimit days to wait.</summary>
    public class ModifiedPlasmaStatus
    {
        public Guid Id { get; set; }
        public Guid RegistrationId { get; set; }
        public Guid ArchiveId { get; set; }
        public AuthResultType AuthResult { get; set; }
        public PlasmaStatusEnum PlasmaStatus { get; set; }
        public string Reason { get; set; }
        /// <summary>
        /// TimeLimit is a string, so it must be parsed before any date arithmetic. For example,
        /// "30" parsed and added as days to Created gives the date 30 days later.
        /// </summary>
        public string TimeLimit { get; set; }
        public ValudationType ValudationType { get; set; }
        /// <summary>Made by the SPEP (protein) validation rather than the exam-info validation.</summary>
        public bool IsSpep { get; set; }
        public DateTime Created { get; set; }
        public DateTime Updated { get; set; }
        public Guid CreatorId { get; set; }
        public Guid? UpdaterId { get; set; }
    }

    /// <summary>One answer of a medical-history inquiry.</summary>
    public class SubMedicalRecord
    {
        public Guid Id { get; set; }
        /// <summary>
        /// MedicalRecorId holds the owning MedicalRecord's Id and is spelled as it stands.
        /// </summary>
        public Guid MedicalRecorId { get; set; }
        public string Question { get; set; }
        /// <summary>
        /// Each answer is a YesOrNoEnum, and the question text is stored on every row rather than
        /// referenced.
        /// </summary>
        public YesOrNoEnum Result { get; set; }
        public DateTime Updated { get; set; }
    }

    /// <summary>One measure taken while handling an adverse donation reaction.</summary>
    public class CollectingReactionHandlingItem
    {
        public Guid Id { get; set; }
        /// <summary>
        /// Linked to its reaction only by CollectingReactionId, and nothing here stops one reaction
        /// from having many such rows.
        /// </summary>
        public Guid CollectingReactionId { get; set; }
        public string HandlingTitle { get; set; }
    }

    /// <summary>A follow-up (回访) of an adverse donation reaction.</summary>
    public class CollectingReactionFollowRecord
    {
        public Guid Id { get; set; }
        public Guid CollectingReactionId { get; set; }
        /// <summary>
        /// Uses Create and Update for its timestamps, rather than Created and Updated. FollowTime
        /// is a separate field holding the time of the follow-up itself.
        /// </summary>
        public DateTime Create { get; set; }
        public DateTime Update { get; set; }
        public Guid CreatorId { get; set; }
        public string FollowPerson { get; set; }
        public DateTime FollowTime { get; set; }
        public string Context { get; set; }
    }
}
