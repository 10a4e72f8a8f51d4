using System;
using CALNELIA.Utility.Enum;
using CALNELIA.Web.Areas.Regist.Models;
using CALNELIA.Web.Models;

namespace CALNELIA.Web.Areas.ArchiveInfo.Models
{
    /// <summary>
    /// 采浆状态变更model
    /// </summary>
    public class PlasmaStatusHandleModel : ModelFullBase
    {
        /// <summary>
        /// 档案唯一标识
        /// </summary>
        public Guid ArchiveId { get; set; }

        /// <summary>
        /// 修改之前的状态
        /// </summary>
        public PlasmaStatusEnum  BeforeStatus { get; set; }

        /// <summary>
        /// 变更后的状态
        /// </summary>
        public PlasmaStatusEnum AfterStatus { get; set; }

        /// <summary>
        /// 状态
        /// </summary>
        public AvailableOrNotEnum Status { get; set; }

        /// <summary>
        /// 申请人
        /// </summary>
        public string Creator { get; set; }

        /// <summary>
        /// 驳回原因
        /// </summary>
        public string RejectReason { get; set; }

        /// <summary>
        /// 审核人
        /// </summary>
        public string AuditUser { get; set; }

        /// <summary>
        /// 审核时间
        /// </summary>
        public DateTime? AuditDate { get; set; }

        /// <summary>
        /// 时长
        /// </summary>
        public int? TimeLimit { get; set; }

        /// <summary>
        /// 档案
        /// </summary>
        public  ArchiveModel Archive { get; set; }
    }
}
