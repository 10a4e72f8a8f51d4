/*
 * Reads the refusal reasons recorded against a donor archive and maps each one to
 * RejectPlasmaReasonDTO.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALNELIA.DTO.Plasma.PhysicalInfo;

namespace CALNELIA.Service.Plasma
{
    public partial interface IRejectPlasmaReasonService
    {
        IList<RejectPlasmaReasonDTO> GetRejectPlasmaReasonByArchiveId(Guid archiveId, DateTime? from, DateTime? to);
    }

    /// <summary>Why the donors were refused (暂拒/永拒).</summary>
    public partial class RejectPlasmaReasonService : ServiceBase, IRejectPlasmaReasonService
    {
        public RejectPlasmaReasonService(Guid userId) : base(userId) { }

        /// <summary>The archive's refusals made from..to (each bound only when given), newest first.</summary>
        public IList<RejectPlasmaReasonDTO> GetRejectPlasmaReasonByArchiveId(Guid archiveId, DateTime? from, DateTime? to)
        {
            using (var db = NewContext())
            {
                var q = db.RejectPlasmaReasons.Where(r => r.ArchiveId == archiveId);
                // Each bound applies only when given and is inclusive. For example, with from null
                // and to set, every refusal created up to to is returned. The values are copied
                // into non-nullable locals so the query compares plain DateTime values.
                if (from.HasValue) { var f = from.Value; q = q.Where(r => r.Created >= f); }
                if (to.HasValue) { var t = to.Value; q = q.Where(r => r.Created <= t); }
                // Filtering and sorting run in the query; CopyTo runs on the rows after ToList
                // loads them.
                return q.OrderByDescending(r => r.Created).ToList().Select(r => r.CopyTo(new RejectPlasmaReasonDTO())).ToList();
            }
        }
    }
}
