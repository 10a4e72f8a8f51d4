/*
 * Adds a per-archive history to the electrophoresis service. It joins protein samples to their
 * archive and applies the optional collection-date bounds. It sorts the matches newest first and
 * then expands each one through the shared Row helper, which adds the sample's registration and
 * latest electrophoresis.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALNELIA.DTO.Plasma.BloodSampleMgmt;
using CALNELIA.Utility.Enum;

namespace CALNELIA.Service.Plasma
{
    public partial interface IBloodSpepService
    {
        IList<BloodsampleSpepDTO> GetSpepsByarchiveId(Guid archiveId, DateTime? from, DateTime? to);
    }

    public partial class BloodSpepService
    {
        /// <summary>The archive's protein samples collected from..to (each bound only when given), newest first, each with its
        /// registration and its electrophoresis.</summary>
        public IList<BloodsampleSpepDTO> GetSpepsByarchiveId(Guid archiveId, DateTime? from, DateTime? to)
        {
            using (var db = NewContext())
            {
                // Archive comes with PersonalInfo included, so Row can map the archive and the
                // registration without loading it separately.
                var q = from s in db.BloodSamples
                        join a in db.Archives.Include("PersonalInfo") on s.Archiveid equals a.Id
                        where s.Archiveid == archiveId && s.SampleType == SampleTypeEnum.ProteinSample
                        select new { s, a };
                // Copying the bound into a plain local lets the lambda capture a DateTime, not the
                // nullable parameter; each bound is inclusive.
                if (from.HasValue) { var f = from.Value; q = q.Where(e => e.s.CollectDate >= f); }
                if (to.HasValue) { var t = to.Value; q = q.Where(e => e.s.CollectDate <= t); }
                // ToList runs the SQL first, because Row is an ordinary method that runs further
                // queries per row on the same open context.
                return q.OrderByDescending(e => e.s.CollectDate).ToList().Select(e => Row(db, e.s, e.a)).ToList();
            }
        }
    }
}
