using CALNELIA.Web.Models;

namespace CALNELIA.Web.Areas.Payment.Models
{
    /// <summary>
    /// Each filter defaults to -1, which the list query receives unchanged; a field left unset
    /// therefore carries -1 rather than 0.
    /// </summary>
    public class QueryAwardVindicateModel : BaseQueryModel
    {
        /// <summary>
        /// 档案创建年份
        /// </summary>
        public int ArchiveCreatedYears { get; set; } = -1;

        /// <summary>
        /// 第几个领奖年份
        /// </summary>
        public int AwardYears { get; set; } = -1;

        /// <summary>
        /// 第几次领奖
        /// </summary>
        public int AwardTimes { get; set; } = -1;

        /// <summary>
        /// 生效/失效
        /// 生效 = 1
        /// 失效 = 0
        /// </summary>
        public int Status { get; set; } = -1;
    }
}
