/*
 * Lists every HB check of one archive, newest first, with the supply number of the registration it
 * belongs to. Unlike the paged list, it returns all rows and no total.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALNELIA.DTO.Plasma.BloodSampleMgmt;

namespace CALNELIA.Service.Plasma
{
    public partial interface IBloodSampleHBService
    {
        IList<BloodSampleHBDTO> GetBloodSampleHBListByArchiveId(Guid archiveId, DateTime? from, DateTime? to);
    }

    public partial class BloodSampleHBService
    {
        /// <summary>The HB checks of the archive's registrations made from..to (each bound only when given), newest first,
        /// with their supply numbers.</summary>
        public IList<BloodSampleHBDTO> GetBloodSampleHBListByArchiveId(Guid archiveId, DateTime? from, DateTime? to)
        {
            using (var db = NewContext())
            {
                var q = from h in db.BloodSampleHBs
                        join r in db.Registrations on h.RegistrationId equals (Guid?)r.Id
                        where r.ArchiveId == archiveId
                        select new { h, r.SupplyNum };
                // Each bound is applied only when given and is inclusive. Copying the value to a
                // local keeps a plain DateTime in the query.
                if (from.HasValue) { var f = from.Value; q = q.Where(e => e.h.DateCollected >= f); }
                if (to.HasValue) { var t = to.Value; q = q.Where(e => e.h.DateCollected <= t); }
                // The rows are loaded before mapping, so the supply number is set on each DTO in
                // memory.
                return q.OrderByDescending(e => e.h.DateCollected).ToList().Select(e =>
                {
                    var dto = e.h.CopyTo(new BloodSampleHBDTO());
                    dto.SupplyNum = e.SupplyNum;
                    return dto;
                }).ToList();
            }
        }
    }
}
