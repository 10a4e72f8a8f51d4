/*
 * Holds one donor's entry in a revisit-sample list, tied to an archive by ArchiveId, with a
 * temporary supply number. Creator and Updater are both non-nullable Guids, so Updater holds a
 * value even on an entry that was never updated.
 */
using System;
using CALNELIA.DTO.Plasma.BloodSampleMgmt;
using CALNELIA.DTO.Plasma.PersonalInfo;

namespace CALNELIA.DTO.Plasma.RevisitSampleManage
{
    /// <summary>A donor queued for a revisit sample; Sample once it is taken.</summary>
    public class TempBloodSampleDTO
    {
        public Guid Id { get; set; }
        public Guid ArchiveId { get; set; }
        public Guid? SampleId { get; set; }
        public string TempSupplyNum { get; set; }
        public DateTime Created { get; set; }
        public Guid Creator { get; set; }
        public DateTime Updated { get; set; }
        public Guid Updater { get; set; }
        public BloodSampleDTO Sample { get; set; }
        public ArchiveDTO Archive { get; set; }
    }
}
