/*
 * Query filter for blood test lists that hides the criteria input and adds supply serial, sample
 * number and a revisit filter held as a string.
 */
using CALNELIA.Web.Models;
using System;
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace CALNELIA.Web.Areas.BloodTest.Models
{
    public class QueryBloodTestModel : BaseQueryModel
    {
        private string SupplySnStr { set; get; }
        public string SupplySnTitle { get; set; } = "供浆流水号";
        public QueryBloodTestModel()
        {
            ShowCrteria = false;
        }
        public string SupplySn
        {
            get
            {
                return SupplySnStr;
            }
            set
            {
                // The null-conditional trim keeps a null filter null instead of throwing and
                // strips the surrounding spaces from any other value.
                SupplySnStr = value?.Trim();
            }
        }
        public string SampleNum { get; set; }
        /// <summary>
        /// 是否为复检样本
        /// </summary>
        public string IsRevisit { set; get; }
    }
}
