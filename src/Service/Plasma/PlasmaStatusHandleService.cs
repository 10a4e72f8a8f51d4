using System;
using System.Linq;
using CALNELIA.DTO.Plasma.PersonalInfo;

namespace CALNELIA.Service.Plasma
{
    public partial interface IPlasmaStatusHandleService
    {
        PlasmaStatusHandleDTO GetLastByArchiveId(Guid archiveId);
    }

    /// <summary>The changes of the donors' plasma status and their audits (浆员状态处理).</summary>
    public partial class PlasmaStatusHandleService : ServiceBase, IPlasmaStatusHandleService
    {
        public PlasmaStatusHandleService(Guid userId) : base(userId) { }

        /// <summary>The archive's latest change; null when none.</summary>
        public PlasmaStatusHandleDTO GetLastByArchiveId(Guid archiveId)
        {
            using (var db = NewContext())
                return db.PlasmaStatusHandles.Where(h => h.ArchiveId == archiveId).OrderByDescending(h => h.Created)
                    .FirstOrDefault().CopyTo(new PlasmaStatusHandleDTO());
        }
    }
}
