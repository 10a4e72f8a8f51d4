using System;

namespace CALNELIA.Web.Areas.CountryAPI.Models
{
    /// <summary>
    /// Income and expense figures for one period, all held as Double.
    /// </summary>
    public class In_expModel
    {
        /// <summary>
        /// Id
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// da_time
        /// </summary>
        public string da_time { get; set; }

        /// <summary>
        /// income
        /// </summary>
        public Double income { get; set; }

        /// <summary>
        /// xjcj_income
        /// </summary>
        public Double xjcj_income { get; set; }

        /// <summary>
        /// xxzp_unit_paying
        /// </summary>
        public Double xxzp_unit_paying { get; set; }

        /// <summary>
        /// other_income
        /// </summary>
        public Double other_income { get; set; }

        /// <summary>
        /// outlay
        /// </summary>
        public Double outlay { get; set; }

        /// <summary>
        /// rygz_outlay
        /// </summary>
        public Double rygz_outlay { get; set; }

        /// <summary>
        /// haoc_outlay
        /// </summary>
        public Double haoc_outlay { get; set; }

        /// <summary>
        /// shij_outlay
        /// </summary>
        public Double shij_outlay { get; set; }

        /// <summary>
        /// gjz_yyf_outlay
        /// </summary>
        public Double gjz_yyf_outlay { get; set; }

        /// <summary>
        /// gjz_other_outlay
        /// </summary>
        public Double gjz_other_outlay { get; set; }

        /// <summary>
        /// build_outlay
        /// </summary>
        public Double build_outlay { get; set; }

        /// <summary>
        /// other_outlay
        /// </summary>
        public Double other_outlay { get; set; }

        /// <summary>
        /// xjgy_price
        /// </summary>
        public Double xjgy_price { get; set; }

        /// <summary>
        /// xjgy_nothaoc_price
        /// </summary>
        public Double xjgy_nothaoc_price { get; set; }

        /// <summary>
        /// gjz_yyf_bz_once_outlay
        /// </summary>
        public Double gjz_yyf_bz_once_outlay { get; set; }

        /// <summary>
        /// Created
        /// </summary>
        public DateTime Created { get; set; }

        /// <summary>
        /// Updated
        /// </summary>
        public DateTime? Updated { get; set; }
    }
}
