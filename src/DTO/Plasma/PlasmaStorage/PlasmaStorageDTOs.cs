/*
 * Tracks collected plasma bags and their packing. PlasmaDTO describes one bag tied to an archive
 * and a registration: its collection, reweigh, payment, location and test data, with optional
 * links to its box, reaction, registration and test result. PackageDTO is a box that lists its
 * bags and blood samples and can point to warehouse in and out bills. QuickFreezeDTO records a
 * registration's freeze-in and freeze-out times, and LastTwoPlasmaRecordDTO holds two bags side by
 * side.
 */
using System;
using System.Collections.Generic;
using CALNELIA.Utility.Enum;

namespace CALNELIA.DTO.Plasma.PlasmaStorage
{
    public class PlasmaDTO
    {
        public Guid Id { get; set; }
        public Guid ArchiveId { get; set; }
        public Guid RegistrationId { get; set; }
        public string SupplySn { get; set; }
        public float CollectedVolume { get; set; }
        /// <summary>
        /// A plain float while ReweightDate is nullable, so a bag with no reweigh date still shows
        /// a volume: 0 if never set.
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
        public DateTime? ReweightDate { get; set; }
        public string ReweightOperator { get; set; }
        public string ReweightBranchCode { get; set; }
        public string ReweightBranch { get; set; }
        public DateTime ExpiredDate { get; set; }
        /// <summary>
        /// An int, as on ArchiveDTO and PackageDTO; the three values are copies, not links.
        /// </summary>
        public int PlasmaType { get; set; }
        public bool IsPaid { get; set; }
        /// <summary>
        /// Nullable, so an unpaid bag carries no date; IsPaid and IsOnlinePaid are separate flags.
        /// </summary>
        public DateTime? PaidDate { get; set; }
        public bool IsOnlinePaid { get; set; }
        public BloodLocationEnum BloodLocation { get; set; }
        public BloodStatusEnum BloodStatus { get; set; }
        /// <summary>BloodStatus as the archive history names it.</summary>
        public BloodStatusEnum BloodStatus1 => BloodStatus;
        /// <summary>Whole days since the donor's collection before (archive history); null for his first.</summary>
        public int? SpaceDays { get; set; }
        public DateTime Updated { get; set; }
        public TestValidationResultEnum QuarantineStatus { get; set; }
        public TestValidationResultEnum TestResult { get; set; }
        /// <summary>
        /// BloodTestResultId and BloodTestResult are filled separately, as are PackageId and
        /// Package.
        /// </summary>
        public Guid? BloodTestResultId { get; set; }
        public Guid? PackageId { get; set; }
        public string PackNum { get; set; }
        /// <summary>
        /// Nullable, so a bag outside any box carries no order number; PackNum is a separate copy
        /// of the box number.
        /// </summary>
        public int? PackageOrderNum { get; set; }
        public DateTime? PackDate { get; set; }
        public string Packer { get; set; }
        public DateTime? ScanTime { get; set; }
        /// <summary>
        /// A flag on the record, so deleted bags remain in the data and are not filtered out here.
        /// </summary>
        public bool Deleted { get; set; }
        public string MachineNum { get; set; }
        public DateTime? StartTime { get; set; }
        public DateTime? EndTime { get; set; }
        /// <summary>
        /// Stored, not computed from StartTime and EndTime, so the three can disagree.
        /// </summary>
        public float? PlasmaDuration { get; set; }
        public PackageDTO Package { get; set; }
        public PhysicalInfo.CollectingReactionDTO CollectingReaction { get; set; }
        public RegistrationDTO Registration { get; set; }
        public BloodSampleMgmt.BloodTestResultDTO BloodTestResult { get; set; }
    }

    /// <summary>The box (包装箱) a bag or a sample is packed in.</summary>
    public class PackageDTO
    {
        public Guid Id { get; set; }
        public string BoxNo { get; set; }
        public int PlasmaType { get; set; }
        public int ItemNum { get; set; }
        /// <summary>
        /// ItemNum and CountWeight are stored values, not counted from the Plasma or BloodSamples
        /// lists.
        /// </summary>
        public float CountWeight { get; set; }
        public DateTime Created { get; set; }
        public DateTime DateCollected { get; set; }
        public string FirstPackOperator { get; set; }
        public BloodLocationEnum BloodLocation { get; set; }
        public BloodStatusEnum BloodStatus { get; set; }
        public string PackAddressCode { get; set; }
        public DateTime LastModified { get; set; }
        public WarehouseOutTypeEnum Type { get; set; }
        public Guid? WarehouseInId { get; set; }
        /// <summary>
        /// Both ids are nullable; WareHouseOutBill, with that spelling, carries the out bill
        /// itself.
        /// </summary>
        public Guid? WarehouseOutId { get; set; }
        /// <summary>
        /// Neither list has an initializer, so both are null unless a mapper sets them. Each bag's
        /// Package can point back here, which makes the graph cyclic.
        /// </summary>
        public IList<PlasmaDTO> Plasma { get; set; }
        public IList<BloodSampleMgmt.BloodSampleDTO> BloodSamples { get; set; }
        public Warehouse.WarehouseOutDTO WareHouseOutBill { get; set; }
    }

    public class QuickFreezeDTO
    {
        public Guid Id { get; set; }
        public Guid CreatorId { get; set; }
        public Guid? UpdaterId { get; set; }
        /// <summary>
        /// Spelled RegistationId.
        /// </summary>
        public Guid RegistationId { get; set; }
        public DateTime QuickFreezeIn { get; set; }
        /// <summary>
        /// Nullable together with QuickFreezeOutId, so a record can hold only the freeze-in time.
        /// </summary>
        public DateTime? QuickFreezeOut { get; set; }
        public DateTime Created { get; set; }
        public Guid? QuickFreezeOutId { get; set; }
        public DateTime? Updated { get; set; }
        public RegistrationDTO Registration { get; set; }
    }

    /// <summary>A supply number's bag and the donor's bag before it (null when it is his first).</summary>
    public class LastTwoPlasmaRecordDTO
    {
        public PlasmaDTO LastPlasma { get; set; }
        public PlasmaDTO CurrentPlasma { get; set; }
    }
}
