using System;
using System.Linq;
using CALNELIA.DTO.Plasma.PlasmaStorage;
using CALNELIA.Utility.Exception;

namespace CALNELIA.Service.Plasma
{
    public partial interface IPlasmaService
    {
        PlasmaDTO GetPlasma(string supplySn);
    }

    public partial class PlasmaService
    {
        /// <summary>The bag (not deleted) of the supply number with its registration; NotFoundException when there is none.</summary>
        public PlasmaDTO GetPlasma(string supplySn)
        {
            using (var db = NewContext())
            {
                var archiveId = db.Plasmas.Where(p => p.SupplySn == supplySn && !p.Deleted).Select(p => (Guid?)p.ArchiveId).FirstOrDefault()
                                ?? throw new NotFoundException(supplySn);
                return Plasmas(db, archiveId, DateTime.MinValue, DateTime.MaxValue).LastOrDefault(p => p.SupplySn == supplySn)
                       ?? throw new NotFoundException(supplySn);
            }
        }
    }
}
