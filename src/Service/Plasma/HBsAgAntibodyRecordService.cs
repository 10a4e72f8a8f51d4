using System;
using System.Linq;
using CALNELIA.DTO.Plasma.BloodSampleMgmt;
using CALNELIA.Utility.Exception;

namespace CALNELIA.Service.Plasma
{
    public partial interface IHBsAgAntibodyRecordService
    {
        HBsAgAntibodyRecordDto GetLastRecord(Guid archiveId);
    }

    /// <summary>The donors' hepatitis B antibody checks.</summary>
    public partial class HBsAgAntibodyRecordService : ServiceBase, IHBsAgAntibodyRecordService
    {
        public HBsAgAntibodyRecordService(Guid userId) : base(userId) { }

        /// <summary>The archive's latest check; NoHBsAgAntibodyRecordException when none.</summary>
        public HBsAgAntibodyRecordDto GetLastRecord(Guid archiveId)
        {
            using (var db = NewContext())
                return db.HBsAgAntibodyRecords.Where(r => r.ArchiveId == archiveId).OrderByDescending(r => r.CheckDate).ThenByDescending(r => r.Created)
                    .FirstOrDefault().CopyTo(new HBsAgAntibodyRecordDto()) ?? throw new NoHBsAgAntibodyRecordException(archiveId.ToString());
        }
    }
}
