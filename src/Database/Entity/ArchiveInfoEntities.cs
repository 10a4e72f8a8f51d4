using System;
using CALNELIA.Utility.Enum;

namespace CALNELIA.Database.Entity
{
    /// <summary>A change of an archive's plasma status and its audit; registration waits TimeLimit days.</summary>
    public class PlasmaStatusHandle
    {
        public Guid Id { get; set; }
        public Guid ArchiveId { get; set; }
        public PlasmaStatusEnum BeforeStatus { get; set; }
        public PlasmaStatusEnum AfterStatus { get; set; }
        public AvailableOrNotEnum Status { get; set; }
        public string RejectReason { get; set; }
        public string AuditUser { get; set; }
        public DateTime? AuditDate { get; set; }
        public int? TimeLimit { get; set; }
        public Guid CreatorId { get; set; }
        public string Creator { get; set; }
        public Guid? UpdatorId { get; set; }
        public string Updator { get; set; }
        public DateTime Created { get; set; }
        public DateTime Updated { get; set; }
    }

    /// <summary>Why a donor was refused (暂拒/永拒): RejectType is the plasma status the refusal set.</summary>
    public class RejectPlasmaReason
    {
        public Guid Id { get; set; }
        public Guid ArchiveId { get; set; }
        public Guid? RegistrationId { get; set; }
        public PlasmaStatusEnum RejectType { get; set; }
        public string Reason { get; set; }
        public string Creator { get; set; }
        public DateTime Created { get; set; }
    }
}
