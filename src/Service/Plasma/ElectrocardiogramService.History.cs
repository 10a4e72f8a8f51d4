/*
 * Lists one archive's electrocardiograms for a history view, filtering on CheckDate with optional
 * bounds and mapping each loaded row to a DTO.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALNELIA.DTO.Plasma.PhysicalInfo;

namespace CALNELIA.Service.Plasma
{
    public partial interface IElectrocardiogramService
    {
        IList<ElectrocardiogramDto> GetAllElectrocardiogramsByArchiveId(Guid archiveId, DateTime? from, DateTime? to);
    }

    public partial class ElectrocardiogramService
    {
        /// <summary>The archive's electrocardiograms checked from..to (each bound only when given), newest first.</summary>
        public IList<ElectrocardiogramDto> GetAllElectrocardiogramsByArchiveId(Guid archiveId, DateTime? from, DateTime? to)
        {
            using (var db = NewContext())
            {
                var q = db.Electrocardiograms.Where(e => e.ArchiveId == archiveId);
                // Each given bound is copied into a local and is inclusive. A null bound adds no
                // filter, so with both null every row of the archive is returned.
                if (from.HasValue) { var f = from.Value; q = q.Where(e => e.CheckDate >= f); }
                if (to.HasValue) { var t = to.Value; q = q.Where(e => e.CheckDate <= t); }
                // ToList runs the ordered query before CopyTo, so the mapping works on loaded
                // rows.
                return q.OrderByDescending(e => e.CheckDate).ToList().Select(e => e.CopyTo(new ElectrocardiogramDto())).ToList();
            }
        }
    }
}
