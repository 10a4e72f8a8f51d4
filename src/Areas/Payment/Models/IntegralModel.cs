using CALNELIA.Utility.Enum;
using CALNELIA.Web.Areas.Regist.Models;
using CALNELIA.Web.Models;
using System;

namespace CALNELIA.Web.Areas.Payment.Models
{
    /// <summary>
    /// 积分
    /// </summary>
    public class IntegralModel : ModelBase
    {
        /// <summary>
        /// 档案ID
        /// </summary>
        public Guid ArchiveId { get; set; }

        /// <summary>
        /// 浆站采集记录ID
        /// </summary>
        public Guid? RegistrationId { get; set; }

        /// <summary>
        /// 获取日期
        /// </summary>
        public DateTime CreateDate { get; set; }

        /// <summary>
        /// 第几次采浆
        /// </summary>
        public int Times { get; set; }

        /// <summary>
        /// 获取方式
        /// </summary>
        public IntegralType IntegralType { get; set; }

        /// <summary>
        /// 积分
        /// </summary>
        public decimal IntegralMarks { get; set; }

        /// <summary>
        /// 办理人员
        /// </summary>
        public string IntergralOperator { get; set; }

        /// <summary>
        /// 办理人员部门
        /// </summary>
        public string IntegralOperatorBranchName { get; set; }

        /// <summary>
        /// 过期日期
        /// </summary>
        public DateTime ExpiredDate { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string Note { get; set; }

        /// <summary>
        /// 兑换标志
        /// </summary>
        public string ExchangeFlag { get; set; }

        /// <summary>
        /// 兑换时间
        /// </summary>
        public DateTime? ExchangeDate { get; set; }

        /// <summary>
        /// 兑换人员
        /// </summary>
        public string ExchangeOperator { get; set; }

        /// <summary>
        /// Navigation models filled by the transfer layer; TotalIntegralModel reads Archive from
        /// the first entry to show the donor.
        /// </summary>
        public RegistrationModel Registration { get; set; }

        public ArchiveModel Archive { get; set; }
    }
}
