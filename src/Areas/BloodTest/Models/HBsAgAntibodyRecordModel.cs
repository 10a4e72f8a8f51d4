using CALNELIA.Utility.Enum;
using CALNELIA.Web.Areas.Regist.Models;
using CALNELIA.Web.Models;
using System;

namespace CALNELIA.Web.Areas.BloodTest.Models
{
    /// <summary>
    /// One HBsAg antibody check result of a donor.
    /// </summary>
    public class HBsAgAntibodyRecordModel : ModelBase
    {
        /// <summary>
        /// 档案编号
        /// </summary>
        public Guid ArchiveId { get; set; }

        /// <summary>
        /// 档案数据
        /// </summary>
        public ArchiveModel Archive { get; set; }

        /// <summary>
        /// 抽检日期
        /// </summary>
        public DateTime CheckDate { get; set; }

        /// <summary>
        /// 创建日期
        /// </summary>
        public DateTime Created { get; set; }

        /// <summary>
        /// HBsAg抗体结果
        /// </summary>
        public HBsAgRecordResultEnum HBsAgAntibodyResult { get; set; }

        /// <summary>
        /// 更新时间
        /// </summary>
        public DateTime Updated { get; set; }

        // 按操作计算获取，用于操作权限控制
        public bool CanModify { get; set; } = false;

    }
}
