/*
 * Query filter for Spep test lists that turns on the criteria and station inputs and adds supply
 * serial and sample number filters.
 */
using CALNELIA.Web.Models;
using System;
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace CALNELIA.Web.Areas.BloodTest.Models
{
    public class QueryBloodSpepTestModel : BaseQueryModel
    {
        private string SupplySnStr { set; get; }
        public string SupplySnTitle { get; set; } = "供浆流水号";
        public QueryBloodSpepTestModel()
        {
            ShowCrteria = true;
            ShowStation = true;
        }
        public string SupplySn
        {
            get
            {
                return SupplySnStr;
            }
            set
            {
                // Trims on set, so " 001 " is stored as "001"; null stays null.
                SupplySnStr = value?.Trim();
            }
        }
        public string SampleNum { get; set; }
    }
}
