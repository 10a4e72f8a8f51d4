using System;
using System.Linq;
using CALNELIA.DTO.Plasma.Register;
using CALNELIA.Utility.Exception;

namespace CALNELIA.Service.Plasma
{
    public partial interface ITCUTestService
    {
        TCUTestDto GetTCUTestByArchiveId(Guid archiveId);
    }

    /// <summary>The donors' cholesterol, uric acid and blood lipid tests (TCU).</summary>
    public partial class TCUTestService : ServiceBase, ITCUTestService
    {
        public TCUTestService(Guid userId) : base(userId) { }

        /// <summary>The archive's latest test; EntityNotExistException when none.</summary>
        public TCUTestDto GetTCUTestByArchiveId(Guid archiveId)
        {
            using (var db = NewContext())
                return db.TCUTests.Where(t => t.ArchiveId == archiveId).OrderByDescending(t => t.PlasmaTime).ThenByDescending(t => t.Created)
                    .FirstOrDefault().CopyTo(new TCUTestDto()) ?? throw new EntityNotExistException(archiveId.ToString());
        }
    }
}
