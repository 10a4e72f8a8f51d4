using CALNELIA.DTO;
using CALNELIA.Web.Models;
using System;

namespace CALNELIA.Web.Areas.Payment.Models
{
    /// <summary>
    /// One reward rule row: for a given archive age, award year and award count, the reward fee and
    /// per-500 ml subsidy paid.
    /// </summary>
    public class AwardVindicateModel : ModelBase
    {
        /// <summary>
        /// 档案创建年份
        /// </summary>
        public int ArchiveCreatedYears { get; set; }

        /// <summary>
        /// 第几个领奖年份
        /// </summary>
        public int AwardYears { get; set; }

        /// <summary>
        /// 第几次领奖
        /// </summary>
        public int AwardTimes { get; set; }

        /// <summary>
        /// 领的费用
        /// </summary>
        public decimal AwardFee { get; set; }

        /// <summary>
        /// 领取每500毫升血浆维权补助
        /// </summary>
        public decimal VindicateFee { get; set; }

        /// <summary>
        /// 生效/失效
        /// 生效 = true
        /// 失效 = false
        /// </summary>
        public Boolean Status { get; set; }

        /// <summary>
        /// Set by the controller from the signed-in user on create, so a value posted by the form
        /// is overwritten.
        /// </summary>
        public Guid CreatorId { get; set; }

        public Guid? UpdaterId { get; set; }
    }
}
