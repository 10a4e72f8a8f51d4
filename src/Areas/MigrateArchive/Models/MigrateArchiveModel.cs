/*
 * Carries one archive migration request between the views and ModelTransfer: its audit fields, its
 * reason, its status and the donor archive it concerns.
 */
using CALNELIA.Utility.Enum;
using CALNELIA.Web.Models;
using System;
using System.ComponentModel.DataAnnotations;
using System.Web;
using CALNELIA.Web.Areas.Regist.Models;
using CALNELIA.DTO.Plasma;

namespace CALNELIA.Web.Areas.MigrateArchive.Models
{
    public class MigrateArchiveModel : ModelBase
    {
        public Guid ArchiveId { get; set; }
        public DateTime Created { get; set; }
        public DateTime Updated { get; set; }
        public string Creator { get; set; }
        public string Operator { get; set; }
        public string MigrateReason { get; set; }
        /// <summary>
        /// Index on ApproveMigrateController lists only records whose status is Approving.
        /// </summary>
        public MigrateStatusEnum MigrateStatus { get; set; }
        public Guid CreatorId { get; set; }
        public Guid? UpdaterId { get; set; }
        /// <summary>
        /// MigrateArchiveController fills this from the archive service. Create sets it to an empty
        /// ArchiveModel when no archive is found.
        /// </summary>
        public ArchiveModel Archive { get; set; }

    }

}
