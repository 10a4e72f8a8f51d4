/*
 * Describes the finished-goods warehouse bills: an in bill holding boxes as PackageDTOs, and an
 * out bill holding boxes or blood samples. Both carry a bill number, a WarehouseBillStatusEnum
 * status, a type and the branch, and list their contents as nested DTOs.
 */
using System;
using System.Collections.Generic;
using CALNELIA.DTO.Plasma.BloodSampleMgmt;
using CALNELIA.DTO.Plasma.PlasmaStorage;
using CALNELIA.Utility.Enum;

namespace CALNELIA.DTO.Plasma.Warehouse
{
    /// <summary>A warehouse-in bill (成品入库单) of boxes.</summary>
    public class WarehouseInDTO
    {
        public Guid Id { get; set; }
        public string BillNum { get; set; }
        public DateTime Created { get; set; }
        public string Operator { get; set; }
        public WarehouseBillStatusEnum Status { get; set; }
        public DateTime Updated { get; set; }
        public string BranchCode { get; set; }
        /// <summary>
        /// Typed with WarehouseOutTypeEnum, the same enum as the out bill's Type.
        /// </summary>
        public WarehouseOutTypeEnum Type { get; set; }
        public IList<PackageDTO> Packages { get; set; }
    }

    /// <summary>An out bill (出库单) of the warehouse: of boxes, or of samples (Type BloodSample). AddBoxToWarehouseOutId: the bill
    /// the Packages (or BloodSamples) are added to.</summary>
    public class WarehouseOutDTO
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
        /// <summary>
        /// Plain counts set by whoever fills the DTO; nothing here derives them from Packages or
        /// BloodSamples.
        /// </summary>
        public int PlasmaCount { get; set; }
        public int BloodSampleCount { get; set; }
        public string Conclusion { get; set; }
        public Guid AddBoxToWarehouseOutId { get; set; }
        public IList<PackageDTO> Packages { get; set; }
        public IList<BloodSampleDTO> BloodSamples { get; set; }
    }
}
