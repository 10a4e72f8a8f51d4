/*
 * Entity classes for plasma collection. A Plasma row is one bag tied to an archive and a
 * registration, and it carries collection, reweigh, payment, test, packing and timing data in one
 * flat record. CollectingReaction belongs to a registration and owns two item lists, and each
 * CollectingReactionItem links back by CollectingReactionId. ScrapPlasmaRecord and
 * UnqualifiedPlasmaHandleResponse each point at a bag by PlasmaId. UnqualifiedPlasmaHandleResponse
 * also points at its UnqualifiedArchiveHandleResponse through UnqualifiedArchiveId. Nothing here
 * enforces these links or the audit flags.
 */
using System;
using System.Collections.Generic;
using CALNELIA.Utility.Enum;

namespace CALNELIA.Database.Entity
{
    /// <summary>A bag of plasma collected at a registration (血浆); SupplySn is the registration's supply number.</summary>
    public class Plasma
    {
        public Guid Id { get; set; }
        public Guid ArchiveId { get; set; }
        public Guid RegistrationId { get; set; }
        public string SupplySn { get; set; }
        /// <summary>
        /// Volumes are float, so a value such as 0.1 is held only approximately. An equality test
        /// between CollectedVolume and ReweightVolume can therefore fail by a tiny fraction even
        /// when both print alike.
        /// </summary>
        public float CollectedVolume { get; set; }
        /// <summary>
        /// Non-nullable, so a bag that has not been reweighed reads 0 here, not null; ReweightDate
        /// is the field that can tell the cases apart.
        /// </summary>
        public float ReweightVolume { get; set; }
        public DateTime Created { get; set; }
        public DateTime DateCollected { get; set; }
        public string Creator { get; set; }
        public string CollectedBranchCode { get; set; }
        public string CollectedBranch { get; set; }
        public float AnticoagulantDosage { get; set; }
        public float ExtracorporealCirculationBloodVolume { get; set; }
        public float CirculationTimes { get; set; }
        public string AnticoagulantBatch { get; set; }
        public string SuppliesBatch { get; set; }
        /// <summary>
        /// Null means no reweigh has been recorded. The three reweigh fields below are then
        /// normally empty as well, but nothing here forces that.
        /// </summary>
        public DateTime? ReweightDate { get; set; }
        public string ReweightOperator { get; set; }
        public string ReweightBranchCode { get; set; }
        public string ReweightBranch { get; set; }
        public DateTime ExpiredDate { get; set; }
        public int PlasmaType { get; set; }
        /// <summary>
        /// IsPaid and PaidDate are set independently, so a true flag with a null date can be
        /// stored.
        /// </summary>
        public bool IsPaid { get; set; }
        public DateTime? PaidDate { get; set; }
        public bool IsOnlinePaid { get; set; }
        public BloodLocationEnum BloodLocation { get; set; }
        public BloodStatusEnum BloodStatus { get; set; }
        public DateTime Updated { get; set; }
        /// <summary>
        /// Both fields use TestValidationResultEnum, so the quarantine state and the test result
        /// share one set of values.
        /// </summary>
        public TestValidationResultEnum QuarantineStatus { get; set; }
        public TestValidationResultEnum TestResult { get; set; }
        public Guid? BloodTestResultId { get; set; }
        /// <summary>
        /// PackNum is a string here but an int? on ScrapPlasmaRecord, so copying a bag's place
        /// between the two needs a conversion.
        /// </summary>
        public Guid? PackageId { get; set; }
        public string PackNum { get; set; }
        public int? PackageOrderNum { get; set; }
        public DateTime? PackDate { get; set; }
        public string Packer { get; set; }
        public DateTime? ScanTime { get; set; }
        /// <summary>
        /// Setting this flag does not remove the row, so any read that should skip such bags must
        /// test it.
        /// </summary>
        public bool Deleted { get; set; }
        public string MachineNum { get; set; }
        /// <summary>
        /// Nothing here computes PlasmaDuration from StartTime and EndTime, so all three must be
        /// written together to stay consistent.
        /// </summary>
        public DateTime? StartTime { get; set; }
        public DateTime? EndTime { get; set; }
        public float? PlasmaDuration { get; set; }
    }

    /// <summary>An adverse reaction of a donor at a registration (献浆反应) and how it was handled.</summary>
    public class CollectingReaction
    {
        public Guid Id { get; set; }
        /// <summary>
        /// Required, so every reaction belongs to exactly one registration.
        /// </summary>
        public Guid RegistrationId { get; set; }
        public string Creator { get; set; }
        /// <summary>
        /// Named Create and Update, unlike the Created and Updated fields of the other classes in
        /// this file.
        /// </summary>
        public DateTime Create { get; set; }
        public DateTime Update { get; set; }
        public string Updater { get; set; }
        /// <summary>
        /// These start and finish times are nullable, so a reaction can be saved before its
        /// handling is timed.
        /// </summary>
        public DateTime? ReactionStart { get; set; }
        public string OtherReaction { get; set; }
        public string Reason { get; set; }
        public DateTime? HandlingStart { get; set; }
        public string OtherHandlingActivity { get; set; }
        public DateTime? HandlingFinish { get; set; }
        public string Handler { get; set; }
        /// <summary>
        /// Non-nullable enum, so an unset result reads as the enum's zero value.
        /// </summary>
        public CollectingReactionHandlingResultEnum HandlingResult { get; set; }
        public string OtherResult { get; set; }
        public string Witness { get; set; }
        public string Remark { get; set; }
        /// <summary>
        /// Both lists start empty, so items can be added to a new reaction without a null check.
        /// </summary>
        public virtual ICollection<CollectingReactionItem> CollectingReactionItems { get; set; } = new List<CollectingReactionItem>();
        public virtual ICollection<CollectingReactionHandlingItem> CollectingReactionHandlingItems { get; set; } = new List<CollectingReactionHandlingItem>();
    }

    /// <summary>
    /// One reaction title attached to a CollectingReaction through CollectingReactionId.
    /// </summary>
    public class CollectingReactionItem
    {
        public Guid Id { get; set; }
        public Guid CollectingReactionId { get; set; }
        public string ReactionTitle { get; set; }
    }

    /// <summary>A scrapped bag (血浆报废); PackageId/PackNum: the box and place it left, IsAudit once audited.</summary>
    public class ScrapPlasmaRecord
    {
        public Guid Id { get; set; }
        /// <summary>
        /// Required, so a scrap record always names one bag.
        /// </summary>
        public Guid PlasmaId { get; set; }
        public string Handler { get; set; }
        public string Reason { get; set; }
        public string Remark { get; set; }
        public DateTime ScrapDate { get; set; }
        public DateTime Created { get; set; }
        public Guid CreatorId { get; set; }
        public Guid? PackageId { get; set; }
        /// <summary>
        /// An int? here, while Plasma.PackNum is a string.
        /// </summary>
        public int? PackNum { get; set; }
        public string HandleInfo { get; set; }
        public string HandleImg { get; set; }
        /// <summary>
        /// The flag sits beside a nullable auditor and time, so the flag and the two fields must be
        /// set together.
        /// </summary>
        public bool IsAudit { get; set; }
        public Guid? AuditUserId { get; set; }
        public DateTime? AuditTime { get; set; }
    }

    /// <summary>The handling of an unqualified donor (不合格供浆者处理), with a row for each of his bags concerned.</summary>
    public class UnqualifiedArchiveHandleResponse
    {
        public Guid Id { get; set; }
        public Guid ArchiveId { get; set; }
        public string UnqualifiedArchiveReason { get; set; }
        public DateTime UnqualifiedResponseDate { get; set; }
        /// <summary>
        /// Non-nullable PlasmaStatusEnum; an unset value reads as the enum's zero value.
        /// </summary>
        public PlasmaStatusEnum ChangeToStatus { get; set; }
        public UnqualifiedArchiveSituationEnum UnqualifiedArchiveSituation { get; set; }
        public LaboratoryInvestigationEnum LaboratoryInvestigation { get; set; }
        public QualityCheckEnum QualityCheck { get; set; }
        public string HandleMode { get; set; }
        public DateTime HandleDate { get; set; }
        public DateTime ResponseDate { get; set; }
        public string ReviewUser { get; set; }
        public Guid CreatorId { get; set; }
        public DateTime Created { get; set; }
    }

    /// <summary>
    /// One bag within an unqualified-donor handling. UnqualifiedArchiveId holds the Id of an
    /// UnqualifiedArchiveHandleResponse, PlasmaId names the bag, and the reason applies to that bag
    /// alone.
    /// </summary>
    public class UnqualifiedPlasmaHandleResponse
    {
        public Guid Id { get; set; }
        public Guid UnqualifiedArchiveId { get; set; }
        public Guid PlasmaId { get; set; }
        public string UnqualifiedPlasmaReason { get; set; }
    }
}
