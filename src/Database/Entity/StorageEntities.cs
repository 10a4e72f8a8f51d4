using System;
using System.Collections.Generic;
using CALNELIA.Utility.Enum;

namespace CALNELIA.Database.Entity
{
    /// <summary>A box (包装箱) of plasma bags or of samples (Type): in the warehouse once WarehouseInId is set, on an out bill once
    /// WarehouseOutId is.</summary>
    public class Package
    {
        public Guid Id { get; set; }
        public string BoxNo { get; set; }
        public int PlasmaType { get; set; }
        public int ItemNum { get; set; }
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
        public Guid? WarehouseOutId { get; set; }
        public virtual ICollection<Plasma> Plasmas { get; set; } = new List<Plasma>();
        public virtual ICollection<BloodSample> BloodSamples { get; set; } = new List<BloodSample>();
    }

    /// <summary>A warehouse-in bill (成品入库单) of boxes.</summary>
    public class WarehouseIn
    {
        public Guid Id { get; set; }
        public string BillNum { get; set; }
        public DateTime Created { get; set; }
        public string Operator { get; set; }
        public WarehouseBillStatusEnum Status { get; set; }
        public DateTime Updated { get; set; }
        public string BranchCode { get; set; }
        public WarehouseOutTypeEnum Type { get; set; }
    }

    /// <summary>A warehouse-out bill (出库单) of boxes, or of samples (Type BloodSample).</summary>
    public class WarehouseOut
    {
        public Guid Id { get; set; }
        public string BillNum { get; set; }
        public string ReceivdOrg { get; set; }
        public DateTime Created { get; set; }
        public string Operator { get; set; }
        public WarehouseBillStatusEnum Status { get; set; }
        public DateTime Updated { get; set; }
        public DateTime TabDate { get; set; }
        public WarehouseOutTypeEnum Type { get; set; }
        public string BranchCode { get; set; }
        public int PlasmaCount { get; set; }
        public int BloodSampleCount { get; set; }
        public string Conclusion { get; set; }
    }

    /// <summary>The quick freeze (速冻) of a registration's plasma: in, and out once QuickFreezeOut is set.</summary>
    public class QuickFreeze
    {
        public Guid Id { get; set; }
        public Guid CreatorId { get; set; }
        public Guid? UpdaterId { get; set; }
        public Guid RegistationId { get; set; }
        public DateTime QuickFreezeIn { get; set; }
        public DateTime? QuickFreezeOut { get; set; }
        public DateTime Created { get; set; }
        public Guid? QuickFreezeOutId { get; set; }
        public DateTime? Updated { get; set; }
    }
}
