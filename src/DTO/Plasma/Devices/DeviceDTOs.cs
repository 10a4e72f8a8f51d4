/*
 * Device management records: a device with its purchase, status and inspection fields, a hand-out
 * whose items each name a device and its status, and inspections per device. A DeviceInfoDTO can
 * carry its inspections and its hand-out. Items and inspections can point back to a device through
 * DeviceInfo, so a loaded set of objects may refer back to itself.
 */
using System;
using System.Collections.Generic;
using CALNELIA.Utility.Enum;

namespace CALNELIA.DTO.Plasma.Devices
{
    public class DeviceInfoDTO
    {
        public Guid Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public DeviceStatusEnum Status { get; set; }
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
        /// InspectionCycle is a bare int with no unit given here, and NextInspectionTime is kept as
        /// its own field rather than computed in this class.
        /// </summary>
        public int InspectionCycle { get; set; }
        public DateTime NextInspectionTime { get; set; }
        public bool IsAccepted { get; set; }
        public DateTime Created { get; set; }
        public DateTime Updated { get; set; }
        public Guid CreatorId { get; set; }
        public Guid? UpdatorId { get; set; }
        /// <summary>The device's inspections, newest first (filled by GetDeviceInfo).</summary>
        public List<DeviceCheckDTO> DeviceChecks { get; set; }
        /// <summary>The hand-out of the device (filled by GetDeviceInfo; null when never handed out).</summary>
        public DeviceAcceptDTO DeviceAccept { get; set; }
    }

    public class DeviceAcceptDTO
    {
        public Guid Id { get; set; }
        /// <summary>
        /// AcceptUserId and AcceptDate are nullable, so a hand-out may be recorded without a
        /// receiving user or date.
        /// </summary>
        public Guid? AcceptUserId { get; set; }
        public DateTime? AcceptDate { get; set; }
        public string Remark { get; set; }
        public DateTime Created { get; set; }
        public DateTime Updated { get; set; }
        public Guid CreatorId { get; set; }
        /// <summary>
        /// These are the items of this hand-out; each item's DeviceAcceptId is expected to equal
        /// this Id, and its DeviceInfoId names the device.
        /// </summary>
        public List<DeviceAcceptItemDTO> DeviceAcceptItems { get; set; }
    }

    public class DeviceAcceptItemDTO
    {
        public Guid Id { get; set; }
        public Guid? DeviceAcceptId { get; set; }
        public Guid? DeviceInfoId { get; set; }
        /// <summary>
        /// Status is nullable, so an item may carry no status for the device it hands out.
        /// </summary>
        public DeviceStatusEnum? Status { get; set; }
        public DeviceInfoDTO DeviceInfo { get; set; }
    }

    public class DeviceCheckDTO
    {
        public Guid Id { get; set; }
        public Guid? DeviceInfoId { get; set; }
        public string CheckUserName { get; set; }
        public DateTime? CheckDate { get; set; }
        public string CheckUnit { get; set; }
        public string CheckCertificate { get; set; }
        public string CheckGist { get; set; }
        /// <summary>
        /// Handle is the nullable handling chosen after the inspection, while Conclusion and Remark
        /// are free text.
        /// </summary>
        public DeviceCheckHandleEnum? Handle { get; set; }
        public string Conclusion { get; set; }
        public string Remark { get; set; }
        public DateTime Created { get; set; }
        public DateTime Updated { get; set; }
        public Guid CreatorId { get; set; }
        public Guid? UpdatorId { get; set; }
        public DeviceInfoDTO DeviceInfo { get; set; }
    }
}
