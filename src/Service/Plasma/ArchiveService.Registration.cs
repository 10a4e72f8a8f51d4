using System;
using System.Linq;
using CALNELIA.DTO.Plasma.PersonalInfo;

namespace CALNELIA.Service
{
    public partial interface IArchiveService
    {
        bool UpdateIsRegular(Guid archiveId, bool isRegular);
        ArchiveDTO GetArchiveBySupplyNum(string supplyNum);
    }
}

namespace CALNELIA.Service.Plasma
{
    public partial class ArchiveService
    {
        /// <summary>Marks the donor a regular (固定) donor or not.</summary>
        public bool UpdateIsRegular(Guid archiveId, bool isRegular)
        {
            using (var db = NewContext())
            {
                var archive = Find(db, archiveId);
                archive.IsRegular = isRegular;
                archive.Updated = DateTime.Now;
                return db.SaveChanges() > 0;
            }
        }

        /// <summary>The archive registered under the supply number, else the archive of a sample of that number (revisit and
        /// SPEP samples have numbers of their own); ArchiveNotFoundException when there is none.</summary>
        public ArchiveDTO GetArchiveBySupplyNum(string supplyNum)
        {
            using (var db = NewContext())
            {
                var archiveId = db.Registrations.Where(r => r.SupplyNum == supplyNum).Select(r => r.ArchiveId).FirstOrDefault();
                return archiveId == Guid.Empty ? GetArchiveBySampleNum(supplyNum) : ToDto(Find(db, archiveId));
            }
        }
    }
}
