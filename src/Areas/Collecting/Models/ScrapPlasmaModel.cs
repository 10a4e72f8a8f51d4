/*
 * Carries a scrap request for one plasma record: who handled it, when and why, optional audit
 * details, and flags telling the view whether the plasma is already scrapped, can be scrapped, or
 * can go back into its package.
 */
using CALNELIA.DTO.Plasma;
using CALNELIA.Utility;
using CALNELIA.Web.Models;
using System;

namespace CALNELIA.Web.Areas.Collecting.Models
{
    public class ScrapPlasmaModel : ModelBase
    {
        public Guid PlasmaId { get; set; }
        public string Handler { get; set; }
        public string Name { get; set; }
        public DateTime ScrapDate { get; set; }
        public DateTime Created { get; set; }
        public string Reason { get; set; }
        public string Remark { get; set; }

        /// <summary>
        /// 操作NeoZTrac时自动还原到箱子时的箱号
        /// </summary>
        public Guid? PackageId { get; set; }

       /// <summary>
       /// This is a nullable int here, while PlasmaModel.PackNum is a string.
       /// </summary>
       public int? PackNum { get; set; }

        public bool AlreadyScrapped { get; set; }

        public bool CanScrapped { get; set; }

        /// <summary>
        /// 表示该血浆可以在点击确认报废后重新装入包装箱
        /// </summary>
        public bool CanRestoreToPackage { get; set; }

        public Guid? AuditUserId { get; set; }
        public DateTime? AuditTime { get; set; }

        public string HandleInfo { get; set; }

        public string HandleImg { get; set; }

        public string AuditUserName { get; set; }

        /// <summary>
        /// IsAudit starts false. DoAudit and the nullable audit user and time are set separately.
        /// </summary>
        public bool IsAudit { get; set; } = false ;

        public bool DoAudit { get; set; }

        public PlasmaModel Plasma { get; set; }
    }
}
