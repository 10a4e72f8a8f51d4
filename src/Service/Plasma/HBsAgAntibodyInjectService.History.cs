/*
 * Lists one archive's hepatitis B vaccinations for a history view, filtering on InjectDate with
 * optional bounds. ToDto receives no archive, so ArchiveDto stays null in every item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALNELIA.DTO.Plasma.BloodSampleMgmt;

namespace CALNELIA.Service.Plasma
{
    public partial interface IHBsAgAntibodyInjectService
    {
        List<HBsAgAntibodyInjectDto> GetListInfoByArchiveId(Guid archiveId, DateTime? from, DateTime? to);
    }

    public partial class HBsAgAntibodyInjectService
    {
        /// <summary>The archive's vaccinations given from..to (each bound only when given), newest first.</summary>
        public List<HBsAgAntibodyInjectDto> GetListInfoByArchiveId(Guid archiveId, DateTime? from, DateTime? to)
        {
            using (var db = NewContext())
            {
                var q = db.HBsAgAntibodyInjects.Where(i => i.ArchiveId == archiveId);
                // A null bound adds no filter. Each given bound is inclusive, so a row dated
                // exactly at from or to is kept.
                if (from.HasValue) { var f = from.Value; q = q.Where(i => i.InjectDate >= f); }
                if (to.HasValue) { var t = to.Value; q = q.Where(i => i.InjectDate <= t); }
                return q.OrderByDescending(i => i.InjectDate).ToList().Select(i => ToDto(i, null)).ToList();
            }
        }
    }
}
