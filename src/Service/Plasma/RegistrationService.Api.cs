using System;
using System.Linq;

namespace CALNELIA.Service.Plasma
{
    public partial interface IRegistrationService
    {
        int CheckTodayRegistrationForSelfServer(Guid archiveId);
    }

    public partial class RegistrationService
    {
        /// <summary>For the card-reader kiosk: 1 when the archive was registered today, 0 when it has no plasma card, else 2.</summary>
        public int CheckTodayRegistrationForSelfServer(Guid archiveId)
        {
            using (var db = NewContext())
            {
                if (Today(db, archiveId).Any()) return 1;
                return string.IsNullOrWhiteSpace(db.Archives.Where(a => a.Id == archiveId).Select(a => a.PlasmaCard).FirstOrDefault()) ? 0 : 2;
            }
        }
    }
}
