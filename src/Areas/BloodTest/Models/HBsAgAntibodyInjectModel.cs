using CALNELIA.Utility.Enum;
using CALNELIA.Web.Areas.Regist.Models;
using CALNELIA.Web.Models;
using System;

namespace CALNELIA.Web.Areas.BloodTest.Models
{
    /// <summary>
    /// One HBsAg antibody vaccination given to a donor.
    /// </summary>
    public class HBsAgAntibodyInjectModel : ModelBase
    {
        /// <summary>
        /// 档案Id
        /// </summary>
        public Guid ArchiveId { get; set; }

        /// <summary>
        /// 档案数据
        /// </summary>
        public ArchiveModel Archive { get; set; } = new ArchiveModel();

        /// <summary>
        /// 注射类型（随访/预防性）
        /// </summary>
        public HBsAgAntibodyImmunityType Type { get; set; }

        /// <summary>
        /// 疫苗名称
        /// </summary>
        public VaccineType VaccineName { get; set; }

        /// <summary>
        /// 接种次数
        /// </summary>
        public int InjectTimes { get; set; }

        /// <summary>
        /// 剂量
        /// </summary>
        public float Dose { get; set; }

        /// <summary>
        /// 单位
        /// </summary>
        public string Unit { get; set; }

        /// <summary>
        /// 生产批号
        /// </summary>
        public string VaccineBatch { get; set; }

        /// <summary>
        /// 生产厂家
        /// </summary>
        public string Producer { get; set; }

        /// <summary>
        /// 过期日期
        /// </summary>
        public DateTime? ExpiredDate { get; set; }

        /// <summary>
        /// 检查医师
        /// </summary>
        public string Doctor { get; set; }

        /// <summary>
        /// 接种日期
        /// </summary>
        public DateTime InjectDate { get; set; }

        /// <summary>
        /// 护士
        /// </summary>
        public string Nurse { get; set; }

        /// <summary>
        /// 创建人
        /// </summary>
        public string Creator { get; set; }

        /// <summary>
        /// 更新时间
        /// </summary>
        public DateTime Updated { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime Created { get; set; }

        /// <summary>
        /// 操作血站编码
        /// </summary>
        public string BranchCode { get; set; }

        /// <summary>
        /// 血站是否补录
        /// </summary>
        public bool Handled { get; set; } = false;


    }
}
