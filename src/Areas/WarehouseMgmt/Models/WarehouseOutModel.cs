/*
 * Holds one warehouse-out bill: its number, receiving organisation, operator, status, timestamps,
 * type and branch. It carries both package and blood sample lists, each with a count, and a single
 * Package and BloodSample. It also holds the out date and year, a revisit flag and a conclusion.
 * Packages and BloodSamples are virtual, so a subclass may override them.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Web;
using CALNELIA.Utility;
using System.ComponentModel.DataAnnotations;
using CALNELIA.Web.Models;
using CALNELIA.Web.Areas.PlasmaStorageMgmt.Models;
using CALNELIA.Web.Areas.Sampling.Models;

namespace CALNELIA.Web.Areas.WarehouseMgmt.Models
{
    public class WarehouseOutModel : ModelBase
    {
        public string BillNum { get; set; }
        public string ReceivdOrg { get; set; }
        public DateTime Created { get; set; }
        public string Operator { get; set; }
        public Utility.Enum.WarehouseBillStatusEnum Status { get; set; }
        public DateTime Updated { get; set; }
        public DateTime TabDate { get; set; }
        public Utility.Enum.WarehouseOutTypeEnum Type { get; set; }
        public string BranchCode { get; set; }
        public virtual IList<PackageModel> Packages { get; set; }
        public virtual IList<BloodSampleModel> BloodSamples { get; set; }
        public string WarehouseOutYear { get; set; }
        public DateTime outDate { get; set; }
        public int PlasmaCount { set; get; }
        public Guid AddBoxToWarehouseOutId { set; get; }
        /// <summary>
        /// These single items sit beside the lists, and nothing in this class keeps them,
        /// PlasmaCount or BloodSampleCount in step with the lists' contents.
        /// </summary>
        public PackageModel Package { get; set; }
        public BloodSampleModel BloodSample { get; set; }
        public int BloodSampleCount { set; get; }
        public string IsRevisit { set; get; }
        public string Conclusion { set; get; }
    }
}
