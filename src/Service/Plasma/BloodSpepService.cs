using System;
using System.Linq;
using CALNELIA.DTO.Plasma.BloodSampleMgmt;
using CALNELIA.Utility.Exception;

namespace CALNELIA.Service.Plasma
{
    public partial interface IBloodSpepService
    {
        BloodSpepDTO GetLastBloodSpepByArchiveId(Guid archiveId, DateTime? before = null, bool earlier = false);
        BloodSpepDTO GetSpepBySampleId(Guid sampleId);
    }

    /// <summary>The serum protein electrophoresis (蛋白电泳) of the donors' samples.</summary>
    public partial class BloodSpepService : ServiceBase, IBloodSpepService
    {
        public BloodSpepService(Guid userId) : base(userId) { }

        /// <summary>The archive's latest electrophoresis with its sample, made up to before (earlier: before it) when given;
        /// NotFoundException when none.</summary>
        public BloodSpepDTO GetLastBloodSpepByArchiveId(Guid archiveId, DateTime? before = null, bool earlier = false)
        {
            using (var db = NewContext())
            {
                var q = db.BloodSpeps.Where(b => b.ArchiveId == archiveId);
                if (before.HasValue)
                {
                    var at = before.Value;
                    q = earlier ? q.Where(b => b.Created < at) : q.Where(b => b.Created <= at);
                }
                var spep = q.OrderByDescending(b => b.Created).FirstOrDefault().CopyTo(new BloodSpepDTO()) ?? throw new NotFoundException(archiveId.ToString());
                spep.Sample = db.BloodSamples.FirstOrDefault(e => e.Id == spep.SampleId).CopyTo(new BloodSampleDTO());
                return spep;
            }
        }

        /// <summary>The electrophoresis of the sample, with it; SampleNotFoundException when none.</summary>
        public BloodSpepDTO GetSpepBySampleId(Guid sampleId)
        {
            using (var db = NewContext())
            {
                var spep = db.BloodSpeps.Where(b => b.SampleId == sampleId).OrderByDescending(b => b.Created).FirstOrDefault()
                    .CopyTo(new BloodSpepDTO()) ?? throw new SampleNotFoundException(sampleId.ToString());
                spep.Sample = db.BloodSamples.FirstOrDefault(e => e.Id == sampleId).CopyTo(new BloodSampleDTO());
                return spep;
            }
        }
    }
}
