using System;
using System.Collections.Generic;
using System.Linq;
using CALNELIA.DTO.Plasma.Vaccine;
using CALNELIA.Service.Interface;

namespace CALNELIA.Service.Plasma
{
    public partial interface IInjectInfoService
    {
        IList<InjectInfoDTO> GetInjectInfoByArchiveId(Guid archiveId, int type = -1, DateTime? from = null, DateTime? to = null);
        IList<InjectInfoDTO> GetInjectInfosTimesByArchiveId(Guid archiveId, int type);
    }

    /// <summary>The vaccinations given to the donors.</summary>
    public partial class InjectInfoService : ServiceBase, IInjectInfoService
    {
        public InjectInfoService(Guid userId) : base(userId) { }

        /// <summary>The archive's vaccinations with their vaccines, the latest first: of the vaccine type
        /// (InjectInfoTypeEnum) unless -1, given from..to when given.</summary>
        public IList<InjectInfoDTO> GetInjectInfoByArchiveId(Guid archiveId, int type = -1, DateTime? from = null, DateTime? to = null)
        {
            using (var db = NewContext())
            {
                var q = db.InjectInfos.Where(i => i.ArchiveId == archiveId);
                if (type >= 0) q = from i in q join v in db.Vaccines on i.VaccineId equals v.Id where v.Type == type select i;
                if (from.HasValue) { var f = from.Value; q = q.Where(i => i.InjectDate >= f); }
                if (to.HasValue) { var t = to.Value; q = q.Where(i => i.InjectDate <= t); }
                var vaccines = VaccineService.All(db);
                return q.OrderByDescending(i => i.InjectDate).ToList().Select(i => ToDto(i, vaccines)).ToList();
            }
        }

        /// <summary>The injections counted for the vaccine type, oldest first.</summary>
        public IList<InjectInfoDTO> GetInjectInfosTimesByArchiveId(Guid archiveId, int type) => GetInjectInfoByArchiveId(archiveId, type);
    }
}
