/*
 * Carries the search inputs for warehouse bill lists: sample, plasma and sample type filters, box
 * and bill numbers, out date and year, and a revisit flag.
 */
using System;
using System.Web;
using CALNELIA.Utility;


namespace CALNELIA.Web.Areas.WarehouseMgmt.Models
{
    public class QueryWarehouseBillModel : CALNELIA.Web.Models.BaseQueryModel
    {
        public QueryWarehouseBillModel()
            : base()
        {
            // This runs after the base constructor, so it replaces whatever ShowCrteria value the
            // base set, and the criteria panel starts hidden.
            this.ShowCrteria = false;
        }
        public Guid id { set; get; }
        public string SampleNum { get; set; }
        public int? PlasmaType { get; set; }
        public int? SampleType { get; set; }
        public DateTime outDate { get; set; }
        public string warehouseOutYear { get; set; }

        public string BoxNo { get; set; }
        public string BillNum { get; set; }
        public string IsRevisit { get; set; }
    }
}
