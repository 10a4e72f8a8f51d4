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
        /// <summary>The bag (not deleted) of the supply number with its registration and archive; NotFoundException when there is none.</summary>
        public PlasmaDTO GetPlasma(string supplySn)
        {
            using (var db = NewContext())
                return ToDto(db, db.Plasmas.FirstOrDefault(p => p.SupplySn == supplySn && !p.Deleted) ?? throw new NotFoundException("plasma " + supplySn));
        }
    }
}
