/*
 * Sample query model that turns ShowSupplyNum on after the base constructor runs, and adds a
 * sample id.
 */
using CALNELIA.Web.Models;
using System;

namespace CALNELIA.Web.Areas.Payment.Models
{
    public class QueryBloodSampleHBModel : SupplySnQueryModel
    {
        public QueryBloodSampleHBModel()
            : base()
        {
            this.ShowSupplyNum = true;
        }

        /// <summary>
        /// 标本ID
        /// </summary>
        public Guid SampleId { get; set; }
    }
}
