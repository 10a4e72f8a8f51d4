/*
 * Stores and reads the handlings of unqualified donors, each row tied to one archive by ArchiveId.
 * Each method opens its own context and disposes it before returning, so no entity is shared
 * between calls. Reads copy the entity into a DTO with CopyTo. Where an archive is attached,
 * ArchiveService.ToDto builds it. The list joins ArchiveService.Search, so the criteria and card
 * number filter handlings by their archive. Creation stamps the id, creator and time itself, and
 * updates keep those fields and the archive link unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALNELIA.Database.Entity;
using CALNELIA.DTO.Plasma.Biological;
using CALNELIA.Utility.Exception;

namespace CALNELIA.Service.Plasma
{
    public interface IUnqualifiedArchiveHandleResponseService
    {
        IList<UnqualifiedArchiveHandleResponseDto> GetAllList(string crteria, DateTime from, DateTime to, int offset, int limit, out int total, string cardSn);
        UnqualifiedArchiveHandleResponseDto GetArchiveHandleByArchiveId(Guid archiveId);
        UnqualifiedArchiveHandleResponseDto GetArchiveHandle(Guid id);
        UnqualifiedArchiveHandleResponseDto CreateArchiveHandle(UnqualifiedArchiveHandleResponseDto dto);
        bool UpdateArchiveHandle(UnqualifiedArchiveHandleResponseDto dto);
        bool DeleteArchiveHandle(Guid id);
    }

    /// <summary>The handlings of unqualified donors (不合格供浆者处理); their bags are UnqualifiedPlasmaHandleResponseService's.</summary>
    public class UnqualifiedArchiveHandleResponseService : ServiceBase, IUnqualifiedArchiveHandleResponseService
    {
        public UnqualifiedArchiveHandleResponseService(Guid userId) : base(userId) { }

        /// <summary>One page of the handlings made from..to of the matching archives, newest first, with the archives.</summary>
        public IList<UnqualifiedArchiveHandleResponseDto> GetAllList(string crteria, DateTime from, DateTime to, int offset, int limit, out int total, string cardSn)
        {
            using (var db = NewContext())
            {
                // The join keeps only handlings whose archive matches crteria and cardSn, and both
                // ends of the from..to range are inclusive on Created.
                var q = from e in db.UnqualifiedArchiveHandleResponses
                        join a in ArchiveService.Search(db, crteria, cardSn, null) on e.ArchiveId equals a.Id
                        where e.Created >= @from && e.Created <= to
                        select new { e, a, a.PersonalInfo };
                // total counts every matching row before paging, so the caller can size its pager.
                total = q.Count();
                // offset is a page index, not a row count: offset 2 with limit 20 skips 40 rows
                // and returns rows 41 to 60. ToList runs the query before the Select, because
                // CopyTo and ArchiveService.ToDto run in memory.
                return q.OrderByDescending(x => x.e.Created).Skip(offset * limit).Take(limit).ToList().Select(x =>
                {
                    var dto = x.e.CopyTo(new UnqualifiedArchiveHandleResponseDto());
                    dto.Archive = ArchiveService.ToDto(x.a, false);
                    return dto;
                }).ToList();
            }
        }

        /// <summary>The archive's handling made today; null when there is none.</summary>
        public UnqualifiedArchiveHandleResponseDto GetArchiveHandleByArchiveId(Guid archiveId)
        {
            // DateTime.Today is midnight, so only handlings created since the start of today
            // match. A handling of the same archive from yesterday is not returned.
            var today = DateTime.Today;
            using (var db = NewContext())
                return db.UnqualifiedArchiveHandleResponses.FirstOrDefault(e => e.ArchiveId == archiveId && e.Created >= today)
                    .CopyTo(new UnqualifiedArchiveHandleResponseDto());
        }

        /// <summary>The handling with its archive; NotFoundException when there is none.</summary>
        public UnqualifiedArchiveHandleResponseDto GetArchiveHandle(Guid id)
        {
            using (var db = NewContext())
            {
                var e = db.UnqualifiedArchiveHandleResponses.FirstOrDefault(x => x.Id == id) ?? throw new NotFoundException(id.ToString());
                var dto = e.CopyTo(new UnqualifiedArchiveHandleResponseDto());
                // First rather than FirstOrDefault, so this throws when the handling's archive row
                // is gone. Include loads PersonalInfo for ToDto.
                dto.Archive = ArchiveService.ToDto(db.Archives.Include("PersonalInfo").First(a => a.Id == e.ArchiveId), false);
                return dto;
            }
        }

        /// <summary>Saves the handling of dto.ArchiveId, made by the user now; the saved one.</summary>
        public UnqualifiedArchiveHandleResponseDto CreateArchiveHandle(UnqualifiedArchiveHandleResponseDto dto)
        {
            using (var db = NewContext())
            {
                // Nothing is saved when no archive has dto.ArchiveId, and the caller gets null.
                if (!db.Archives.Any(a => a.Id == dto.ArchiveId)) return null;
                var e = dto.CopyTo(new UnqualifiedArchiveHandleResponse());
                // Id, creator and creation time overwrite whatever the dto carried, so a client
                // cannot choose them.
                e.Id = Guid.NewGuid();
                e.CreatorId = UserId;
                e.Created = DateTime.Now;
                db.UnqualifiedArchiveHandleResponses.Add(e);
                db.SaveChanges();
                return e.CopyTo(new UnqualifiedArchiveHandleResponseDto());
            }
        }

        /// <summary>Saves what the form edits (not the archive, author or time made).</summary>
        public bool UpdateArchiveHandle(UnqualifiedArchiveHandleResponseDto dto)
        {
            using (var db = NewContext())
            {
                var e = db.UnqualifiedArchiveHandleResponses.FirstOrDefault(x => x.Id == dto.Id);
                if (e == null) return false;
                // The four named properties are excluded from the copy, so the stored archive
                // link, author and creation time survive an edit.
                dto.CopyTo(e, nameof(e.Id), nameof(e.ArchiveId), nameof(e.CreatorId), nameof(e.Created));
                db.SaveChanges();
                return true;
            }
        }

        public bool DeleteArchiveHandle(Guid id)
        {
            using (var db = NewContext())
            {
                var e = db.UnqualifiedArchiveHandleResponses.FirstOrDefault(x => x.Id == id);
                if (e == null) return false;
                db.UnqualifiedArchiveHandleResponses.Remove(e);
                // The result is whether SaveChanges wrote at least one row.
                return db.SaveChanges() > 0;
            }
        }
    }
}
