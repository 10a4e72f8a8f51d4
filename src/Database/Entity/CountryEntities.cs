/*
 * Entity classes for yearly statistics, each row labelled by its da_time string, plus compliance
 * checks labelled by check_time. Equipment, In_exp and StationSummary hold flat figures as Single,
 * Double and decimal respectively. Worker and ComplianceCheck carry only their label and
 * timestamps. Every class here pairs a required Created with a nullable Updated.
 */
using System;

namespace CALNELIA.Database.Entity
{
    /// <summary>Equipment and area figures of one statistics year (da_time) for the national platform;
    /// the *_ss columns hold EquipmentEnum values.</summary>
    public class Equipment
    {
        public Guid Id { get; set; }
        /// <summary>
        /// A string, so which year a row belongs to is decided by text, and nothing in this class
        /// stops two rows from sharing the same da_time.
        /// </summary>
        public string da_time { get; set; }
        /// <summary>
        /// These figures are Single, which keeps about seven significant digits, so large values
        /// with many decimals lose their last digits.
        /// </summary>
        public Single zd_mj { get; set; }
        public Single jz_mj { get; set; }
        public Single xzyf_jz_mj { get; set; }
        public Single ywyf_jz_mj { get; set; }
        public Single tjqy_mj { get; set; }
        public Single cjqy_mj { get; set; }
        public Single tyqy_mj { get; set; }
        public Single other_mj { get; set; }
        public Single shyf_jz_mj { get; set; }
        /// <summary>
        /// Stored as int rather than the enum type, so any int can be saved, including one outside
        /// EquipmentEnum; cast when reading.
        /// </summary>
        public int slgd_ss { get; set; }
        public int yjfd_ss { get; set; }
        public int wscl_ss { get; set; }
        public int wwcl_ss { get; set; }
        /// <summary>
        /// Plain counts, each 0 on a new row until it is filled.
        /// </summary>
        public int kysy_xjj_num { get; set; }
        public int mby_num { get; set; }
        public int xbj_num { get; set; }
        public int mmjc_num { get; set; }
        public int shfx_num { get; set; }
        public int xxb_num { get; set; }
        public int sdj_num { get; set; }
        public int lk_num { get; set; }
        public DateTime Created { get; set; }
        public DateTime? Updated { get; set; }
    }

    /// <summary>Income and spending of one statistics year.</summary>
    public class In_exp
    {
        public Guid Id { get; set; }
        public string da_time { get; set; }
        /// <summary>
        /// These are double, not decimal, so money sums can carry binary rounding: 0.1 + 0.2 gives
        /// 0.30000000000000004.
        /// </summary>
        public Double income { get; set; }
        public Double xjcj_income { get; set; }
        public Double xxzp_unit_paying { get; set; }
        public Double other_income { get; set; }
        public Double outlay { get; set; }
        public Double rygz_outlay { get; set; }
        public Double haoc_outlay { get; set; }
        public Double shij_outlay { get; set; }
        public Double gjz_yyf_outlay { get; set; }
        public Double gjz_other_outlay { get; set; }
        public Double build_outlay { get; set; }
        public Double other_outlay { get; set; }
        public Double xjgy_price { get; set; }
        public Double xjgy_nothaoc_price { get; set; }
        public Double gjz_yyf_bz_once_outlay { get; set; }
        public DateTime Created { get; set; }
        public DateTime? Updated { get; set; }
    }

    /// <summary>The station's summary (enterprise overview) of one statistics year.</summary>
    public class StationSummary
    {
        public Guid Id { get; set; }
        public string da_time { get; set; }
        public string jgmc { get; set; }
        public string shxydm { get; set; }
        public string pzsj { get; set; }
        public string pzwh { get; set; }
        public string pzjg { get; set; }
        public string jlsj { get; set; }
        /// <summary>
        /// An int among string fields; this class sets no range for it.
        /// </summary>
        public int gqynzyzt { get; set; }
        public string tyqssj { get; set; }
        public string tyjzsj { get; set; }
        public string tyyy { get; set; }
        public string tyyyms { get; set; }
        public string sz_unit { get; set; }
        public string fr { get; set; }
        public string phone { get; set; }
        public string address { get; set; }
        public string xzqhdm { get; set; }
        /// <summary>
        /// These are decimal, exact in base ten, unlike the Single figures in Equipment and the
        /// Double ones in In_exp.
        /// </summary>
        public decimal zdzmj { get; set; }
        public decimal zjzmj { get; set; }
        public decimal xzyfjzmj { get; set; }
        public decimal ywyfjzmj { get; set; }
        public int zydcxjjsl { get; set; }
        public string ywfw { get; set; }
        public string gdcjqyfw { get; set; }
        public decimal gdcjqyzmj { get; set; }
        public decimal gdcjqyhjrk { get; set; }
        public DateTime Created { get; set; }
        public DateTime? Updated { get; set; }
    }

    /// <summary>The staff figures of one statistics year.</summary>
    public class Worker
    {
        /// <summary>
        /// Holds only its year label and timestamps; no figures are stored on this class.
        /// </summary>
        public Guid Id { get; set; }
        public string da_time { get; set; }
        public DateTime Created { get; set; }
        public DateTime? Updated { get; set; }
    }

    /// <summary>An on-site compliance check (现场检查).</summary>
    public class ComplianceCheck
    {
        public Guid Id { get; set; }
        /// <summary>
        /// A string, not a DateTime, so ordering by it compares text and works only if every row
        /// uses one format.
        /// </summary>
        public string check_time { get; set; }
        public DateTime Created { get; set; }
        public DateTime? Updated { get; set; }
    }

    /// <summary>The complaints (信访举报) of one statistics year: jfyy a DissensionTypeEnum name, cljg a
    /// DissensionResultEnum name.</summary>
    public class Dissension
    {
        public Guid Id { get; set; }
        public string da_time { get; set; }
        /// <summary>
        /// Enum names stored as strings: renaming a DissensionTypeEnum or DissensionResultEnum
        /// member leaves stored rows that no longer parse back to the enum.
        /// </summary>
        public string jfyy { get; set; }
        public string cljg { get; set; }
        public DateTime Created { get; set; }
        /// <summary>
        /// Nullable, so a row can exist with only its Created time.
        /// </summary>
        public DateTime? Updated { get; set; }
    }
}
