/*
 * Lists one archive's quick checks by joining each check to its blood sample on SampleId and
 * keeping samples of that archive. Each optional bound filters the check's own DateCollected and
 * is inclusive. A missing bound leaves that side open, so with neither bound every check of the
 * archive comes back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALNELIA.DTO.Plasma.QuickCheckResultManage;

namespace CALNELIA.Service.Plasma
{
    public partial interface IQuickCheckResultService
    {
        IList<QuickCheckResultDto> GetResultListByArchiveId(Guid archiveId, DateTime? from, DateTime? to);
    }

    public partial class QuickCheckResultService
    {
        /// <summary>The quick checks of the archive's samples collected from..to (each bound only when given), newest first.</summary>
        public IList<QuickCheckResultDto> GetResultListByArchiveId(Guid archiveId, DateTime? from, DateTime? to)
        {
            using (var db = NewContext())
            {
                var q = from c in db.QuickCheckResults
                        join s in db.BloodSamples on c.SampleId equals s.Id
                        where s.Archiveid == archiveId
                        select new { c, s };
                // The bounds are copied into locals so each filter compares against a plain
                // DateTime rather than the nullable parameter.
                if (from.HasValue) { var f = from.Value; q = q.Where(e => e.c.DateCollected >= f); }
                if (to.HasValue) { var t = to.Value; q = q.Where(e => e.c.DateCollected <= t); }
                return q.OrderByDescending(e => e.c.DateCollected).ToList().Select(e => ToDto(e.c, SamplingService.ToDto(e.s))).ToList();
            }
        }
    }
}
