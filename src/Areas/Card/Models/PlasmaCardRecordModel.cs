/*
 * Holds one plasma card record: its archive, current and previous card status, a remark, the
 * creator name and an edit flag.
 */
using CALNELIA.Utility.Enum;
using CALNELIA.Web.Areas.Regist.Models;
using CALNELIA.Web.Models;
using System;

namespace CALNELIA.Web.Areas.Card.Models
{
    public class PlasmaCardRecordModel : ModelFullBase
    {
        public Guid ArchiveId { get; set; }
        public ArchiveModel Archive { get; set; }
        public CardStatusEnum Status { get; set; }
        public string Remark { get; set; }
        public string Creator_Name { get; set; }

        /// <summary>
        /// 应该是个只读的值，不归后台管理
        /// </summary>
        public CardStatusEnum? PreStatus { get; set; }

        /// <summary>
        /// Defaults to false, so a record counts as not modifiable unless code sets it.
        /// </summary>
        public bool CanModify
        {
            get; set;
        } = false;
    }
}
