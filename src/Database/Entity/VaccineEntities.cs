using System;
using CALNELIA.Utility.Enum;

namespace CALNELIA.Database.Entity
{
    /// <summary>A donor's appointment for a vaccination; HandleFlag once it was handled.</summary>
    public class Appointment
    {
        public Guid Id { get; set; }
        public Guid ArchiveId { get; set; }
        public DateTime AppointmentDate { get; set; }
        public Guid VaccineId { get; set; }
        public ImmunityType Type { get; set; }
        public float Dose { get; set; }
        public string Unit { get; set; }
        public string Creator { get; set; }
        public bool HandleFlag { get; set; }
        public string BranchCode { get; set; }
        public DateTime Created { get; set; }
        public DateTime Updated { get; set; }
    }

    /// <summary>A vaccination (注射) given to a donor.</summary>
    public class InjectInfo
    {
        public Guid Id { get; set; }
        public Guid ArchiveId { get; set; }
        public Guid? AppointmentId { get; set; }
        public Guid VaccineId { get; set; }
        public ImmunityType Type { get; set; }
        public int InjectTimes { get; set; }
        public float Dose { get; set; }
        public string Unit { get; set; }
        public string VaccineBatch { get; set; }
        public string Producer { get; set; }
        public string Specification { get; set; }
        public DateTime? ExpiredDate { get; set; }
        public DateTime? BatchExpiredDate { get; set; }
        public DateTime InjectDate { get; set; }
        public string Nurse { get; set; }
        public string Doctor { get; set; }
        public bool Strengthen { get; set; }
        public bool UntowardEffect { get; set; }
        public string BranchCode { get; set; }
        public string SuperviseNum { get; set; }
        public string Location { get; set; }
        public Guid CreatorId { get; set; }
        public Guid? UpdaterId { get; set; }
        /// <summary>Taken by PlasmaStatusSyncJob (the archive's plasma type follows a full course).</summary>
        public bool HandleFlag { get; set; }
    }
}

namespace CALNELIA.Database.Entity
{
    /// <summary>A donor's meal in the canteen on the day of a registration.</summary>
    public class Canteen
    {
        public Guid Id { get; set; }
        public Guid RegistrationId { get; set; }
        public DateTime Created { get; set; }
        public DateTime? Updated { get; set; }
    }

    /// <summary>A change of a donor's plasma card status (挂失, 停用 ...).</summary>
    public class PlasmaCardRecord
    {
        public Guid Id { get; set; }
        public Guid ArchiveId { get; set; }
        public CardStatusEnum Status { get; set; }
        public string Remark { get; set; }
        public Guid CreatorId { get; set; }
        public DateTime Created { get; set; }
        public DateTime Updated { get; set; }
    }

    /// <summary>A card (IC card serial) handed to a donor (发卡).</summary>
    public class DeliverRecord
    {
        public Guid Id { get; set; }
        public Guid ArchiveId { get; set; }
        public string CardSn { get; set; }
        public string HandlerName { get; set; }
        public DateTime Created { get; set; }
    }

    /// <summary>A message sent to a donor about a result (the message list).</summary>
    public class Message
    {
        public Guid Id { get; set; }
        public DateTime Created { get; set; }
        public string Content { get; set; }
        public string Name { get; set; }
        public string PlasmaCard { get; set; }
        public string SupplyNum { get; set; }
        public DateTime? CollectedTime { get; set; }
        public DateTime? ReportTime { get; set; }
        public string Result { get; set; }
    }
}
