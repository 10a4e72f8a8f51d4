/*
 * Entity classes for cold-chain readings and device management. ColdChainRecord rows stand alone,
 * one for each reading of a named point. DeviceInfo describes a device, and a DeviceAccept is a
 * hand-out event. Each DeviceAcceptItem joins one hand-out to one device through DeviceAcceptId
 * and DeviceInfoId, so a single hand-out can cover several devices. DeviceCheck rows record
 * inspections against a device through DeviceInfoId. The classes hold only properties, so
 * IsAccepted and the item links must be kept in step by the writing code.
 */
using System;
using CALNELIA.Utility.Enum;

namespace CALNELIA.Database.Entity
{
    /// <summary>One reading of a cold-chain monitoring point (Name); the values are kept as read.</summary>
    public class ColdChainRecord
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public DateTime RecordTime { get; set; }
        /// <summary>
        /// The readings are strings, so sorting or comparing them compares text: "10.5" sorts
        /// before "9.0".
        /// </summary>
        public string Temperature { get; set; }
        public string TemperatureSetting { get; set; }
        public string Humidity { get; set; }
        public string Remark { get; set; }
        /// <summary>
        /// This class names its creation time Create, while the other classes here use Created.
        /// </summary>
        public DateTime Create { get; set; }
        /// <summary>
        /// Nullable, so a reading can be stored with no user attached.
        /// </summary>
        public Guid? CreatorId { get; set; }
    }

    public class DeviceInfo
    {
        public Guid Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        /// <summary>
        /// Non-nullable here, whereas DeviceAcceptItem.Status uses the same enum type as a nullable
        /// field.
        /// </summary>
        public DeviceStatusEnum Status { get; set; }
        /// <summary>
        /// These four dates are nullable; null means the event has not been recorded.
        /// </summary>
        public DateTime? AcceptDate { get; set; }
        public DateTime? PurchaseDate { get; set; }
        public DateTime? RepairDate { get; set; }
        public DateTime? PreScrapDate { get; set; }
        public string Unit { get; set; }
        public string Brand { get; set; }
        public string TypeNumber { get; set; }
        public string SerialNumber { get; set; }
        public string Manufacturer { get; set; }
        public string TechnicalDescription { get; set; }
        public string Remark { get; set; }
        public bool IsMeterage { get; set; }
        public string MeterageUnit { get; set; }
        /// <summary>
        /// Nothing here derives NextInspectionTime from InspectionCycle. Changing the cycle leaves
        /// the stored next time unchanged until code recomputes it.
        /// </summary>
        public int InspectionCycle { get; set; }
        public DateTime NextInspectionTime { get; set; }
        /// <summary>Handed out; a device is handed out once.</summary>
        public bool IsAccepted { get; set; }
        public DateTime Created { get; set; }
        public DateTime Updated { get; set; }
        public Guid CreatorId { get; set; }
        public Guid? UpdatorId { get; set; }
    }

    /// <summary>A hand-out of devices to a user; its devices are its DeviceAcceptItems.</summary>
    public class DeviceAccept
    {
        public Guid Id { get; set; }
        /// <summary>
        /// Both fields are nullable, so a hand-out can exist before its user or date is set.
        /// </summary>
        public Guid? AcceptUserId { get; set; }
        public DateTime? AcceptDate { get; set; }
        public string Remark { get; set; }
        public DateTime Created { get; set; }
        public DateTime Updated { get; set; }
        public Guid CreatorId { get; set; }
    }

    public class DeviceAcceptItem
    {
        public Guid Id { get; set; }
        /// <summary>
        /// Both links are nullable, so an item can exist without its hand-out or its device, and
        /// code joining the tables must allow for null.
        /// </summary>
        public Guid? DeviceAcceptId { get; set; }
        public Guid? DeviceInfoId { get; set; }
        public DeviceStatusEnum? Status { get; set; }
        public DateTime Created { get; set; }
        public DateTime Updated { get; set; }
    }

    /// <summary>An inspection (点检) of a device.</summary>
    public class DeviceCheck
    {
        public Guid Id { get; set; }
        /// <summary>
        /// Nullable, so a check may be stored with no device linked.
        /// </summary>
        public Guid? DeviceInfoId { get; set; }
        public string CheckUserName { get; set; }
        public DateTime? CheckDate { get; set; }
        public string CheckUnit { get; set; }
        public string CheckCertificate { get; set; }
        public string CheckGist { get; set; }
        /// <summary>
        /// Nullable; null means no handling was chosen for this check.
        /// </summary>
        public DeviceCheckHandleEnum? Handle { get; set; }
        public string Conclusion { get; set; }
        public string Remark { get; set; }
        public DateTime Created { get; set; }
        public DateTime Updated { get; set; }
        public Guid CreatorId { get; set; }
        public Guid? UpdatorId { get; set; }
    }
}
