using System;
using System.Linq;
using CALNELIA.DTO.Plasma.PhysicalInfo;
using CALNELIA.Utility.Exception;

namespace CALNELIA.Service.Plasma
{
    public partial interface IElectrocardiogramService
    {
        ElectrocardiogramDto GetLastesElectrocardiogram(Guid archiveId);
        bool HasElectrocardiogramWillExpired(Guid archiveId);
    }

    /// <summary>The donors' electrocardiograms (心电图).</summary>
    public partial class ElectrocardiogramService : ServiceBase, IElectrocardiogramService
    {
        /// <summary>Days before its expiry from which an electrocardiogram is shown as running out.</summary>
        private const int WillExpireDays = 30;

        public ElectrocardiogramService(Guid userId) : base(userId) { }

        /// <summary>The archive's latest electrocardiogram; NoElectrocardiogramException when none.</summary>
        public ElectrocardiogramDto GetLastesElectrocardiogram(Guid archiveId)
        {
            using (var db = NewContext())
                return db.Electrocardiograms.Where(e => e.ArchiveId == archiveId).OrderByDescending(e => e.CheckDate).FirstOrDefault()
                    .CopyTo(new ElectrocardiogramDto()) ?? throw new NoElectrocardiogramException(archiveId.ToString());
        }

        /// <summary>Whether the latest electrocardiogram runs out within 30 days; ElectrocardiogramExpiredException
        /// when it has run out; false when there is none.</summary>
        public bool HasElectrocardiogramWillExpired(Guid archiveId)
        {
            using (var db = NewContext())
            {
                var expires = db.Electrocardiograms.Where(e => e.ArchiveId == archiveId).OrderByDescending(e => e.CheckDate)
                    .Select(e => (DateTime?)e.ExpireDate).FirstOrDefault();
                if (expires == null) return false;
                if (expires.Value.Date < DateTime.Today) throw new ElectrocardiogramExpiredException(archiveId.ToString());
                return expires.Value.Date <= DateTime.Today.AddDays(WillExpireDays);
            }
        }
    }
}
