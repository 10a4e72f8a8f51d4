using System;
using CALNELIA.Utility.Enum;

namespace CALNELIA.Database.Entity
{
    /// <summary>One change of a row: its table and id, who made it, its values before and after (JSON).</summary>
    public class History
    {
        public Guid Id { get; set; }
        public string TableName { get; set; }
        public string TargetId { get; set; }
        public string OperatorName { get; set; }
        public DateTime Created { get; set; }
        public string DataBefore { get; set; }
        public string DataAfter { get; set; }
    }
}

namespace CALNELIA.Database.Entity.ArchiveMigration
{
    /// <summary>An archive's migration out of the station, waiting for approval (迁移审批).</summary>
    public class MigrateArchive
    {
        public Guid Id { get; set; }
        public Guid ArchiveId { get; set; }
        public string MigrateReason { get; set; }
        public MigrateStatusEnum MigrateStatus { get; set; }
        public DateTime Created { get; set; }
        public DateTime Updated { get; set; }
        public string Creator { get; set; }
        public string Operator { get; set; }
        public Guid CreatorId { get; set; }
        public Guid? UpdaterId { get; set; }
    }
}
