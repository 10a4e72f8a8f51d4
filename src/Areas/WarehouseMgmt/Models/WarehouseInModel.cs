/*
 * Holds one warehouse-in bill: its number, operator, status, created and updated times, branch
 * code and type, plus the packages it lists. Status and Type use shared utility enums, and Type is
 * the same enum the warehouse-out model uses.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Web;
using CALNELIA.Utility;
using System.ComponentModel.DataAnnotations;
using CALNELIA.Web.Models;
using CALNELIA.Web.Areas.PlasmaStorageMgmt.Models;

namespace CALNELIA.Web.Areas.WarehouseMgmt.Models
{
    public class WarehouseInModel : ModelBase
    {
        public string BillNum { get; set; }
        public DateTime Created { get; set; }
        public string Operator { get; set; }
        public Utility.Enum.WarehouseBillStatusEnum Status { get; set; }
        public DateTime Updated { get; set; }
        public string BranchCode { get; set; }
      
        public virtual IList<PackageModel> Packages { get; set; }
        public Utility.Enum.WarehouseOutTypeEnum Type { get; set; }
    }
}
