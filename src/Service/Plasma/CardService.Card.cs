using System;
using System.Collections.Generic;
using System.Linq;
using CALNELIA.Database;
using CALNELIA.Database.Entity;
using CALNELIA.DTO.Plasma.Card;
using CALNELIA.DTO.Plasma.PersonalInfo;
using CALNELIA.Utility;
using CALNELIA.Utility.Enum;

namespace CALNELIA.Service.Plasma
{
    public partial interface ICardService
    {
        IList<ArchiveDTO> AllNeedApplyArchives(DateTime from, DateTime to);
        bool ApplyCard(Guid archiveId, string userName, out string msg);
        IList<ArchiveDTO> AllApprovedArchives(string crteria, string station, DateTime from, DateTime to, int offset, int limit, out int total);
        IList<DeliverRecordDTO> GetDeliverRecords(string crteria, DateTime from, DateTime to, int offset, int limit, out int total, string station);
    }

    /// <summary>A card is applied for (the archive waits, Wait), approved (Passd) and delivered (the archive can be
    /// registered again, Approving), as the registration screen reads these states.</summary>
    public partial class CardService
    {
        /// <summary>New, reset and expired archives: those without a card in force.</summary>
        private static IQueryable<Archive> NeedApply(PowerContext db) => db.Archives.Include("PersonalInfo").Where(a =>
            a.ArchiveStatus == ArchiveStatusEnum.New || a.ArchiveStatus == ArchiveStatusEnum.Reset || a.ArchiveStatus == ArchiveStatusEnum.Expired);

        /// <summary>The archives created from..to that need a card, the oldest first.</summary>
        public IList<ArchiveDTO> AllNeedApplyArchives(DateTime from, DateTime to)
        {
            using (var db = NewContext())
                return NeedApply(db).Where(a => a.Created >= @from && a.Created <= to).OrderBy(a => a.Created).ToList()
                    .Select(a => ArchiveService.ToDto(a, false)).ToList();
        }

        /// <summary>Applies for the archive's card (it waits for approval); false with the reason in msg when the
        /// archive is missing or needs no card.</summary>
        public bool ApplyCard(Guid archiveId, string userName, out string msg)
        {
            using (var db = NewContext())
            {
                var archive = db.Archives.FirstOrDefault(a => a.Id == archiveId);
                if (archive == null)
                {
                    msg = "没有该档案信息";
                    return false;
                }
                if (!NeedApply(db).Any(a => a.Id == archiveId))
                {
                    msg = $"该浆员档案状态为{archive.ArchiveStatus.ToDescription()}，无需申领";
                    return false;
                }
                archive.ArchiveStatus = ArchiveStatusEnum.Wait;
                archive.Updated = DateTime.Now;
                db.SaveChanges();
                msg = string.Empty;
                return true;
            }
        }

        /// <summary>One page of the archives approved from..to that wait for their card, the oldest first.</summary>
        public IList<ArchiveDTO> AllApprovedArchives(string crteria, string station, DateTime from, DateTime to, int offset, int limit, out int total)
        {
            using (var db = NewContext())
            {
                var q = ArchiveService.Search(db, crteria, null, station)
                    .Where(a => a.ArchiveStatus == ArchiveStatusEnum.Passd && a.Updated >= @from && a.Updated <= to);
                total = q.Count();
                return q.OrderBy(a => a.Updated).Skip(offset * limit).Take(limit).ToList().Select(a => ArchiveService.ToDto(a, false)).ToList();
            }
        }

        /// <summary>One page of the cards delivered from..to to the matching archives, the latest first.</summary>
        public IList<DeliverRecordDTO> GetDeliverRecords(string crteria, DateTime from, DateTime to, int offset, int limit, out int total, string station)
        {
            using (var db = NewContext())
            {
                var q = from d in db.DeliverRecords
                        join a in ArchiveService.Search(db, crteria, null, station) on d.ArchiveId equals a.Id
                        where d.Created >= @from && d.Created <= to
                        select new { d, a, a.PersonalInfo };
                total = q.Count();
                return q.OrderByDescending(x => x.d.Created).Skip(offset * limit).Take(limit).ToList().Select(x =>
                {
                    var dto = x.d.CopyTo(new DeliverRecordDTO());
                    dto.Archive = ArchiveService.ToDto(x.a, false);
                    return dto;
                }).ToList();
            }
        }
    }
}
