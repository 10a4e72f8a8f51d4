/*
 * Records and lists changes of donors' plasma card status, each change tied to an archive. The
 * paged list covers a time window, keeps only archives that ArchiveService.Search finds for the
 * criteria and can filter by status. The archive list returns one archive's full history. Creation
 * stamps the id and creator, and every method uses its own short-lived context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALNELIA.Database.Entity;
using CALNELIA.DTO.Plasma.Card;
using CALNELIA.Utility.Enum;
using CALNELIA.Utility.Exception;

namespace CALNELIA.Service.Plasma
{
    public interface IPlasmaCardRecordService
    {
        IList<PlasmaCardRecordDTO> GetAllPlasmaCardRecord(DateTime from, DateTime to, int offset, int limit, out int total, CardStatusEnum? status, string crteria);
        IList<PlasmaCardRecordDTO> GetAllByArchiveId(Guid archiveId);
        PlasmaCardRecordDTO CreatePlasmaCardRecord(PlasmaCardRecordDTO dto);
        PlasmaCardRecordDTO GetById(Guid id);
    }

    /// <summary>The changes of the donors' plasma card status.</summary>
    public class PlasmaCardRecordService : ServiceBase, IPlasmaCardRecordService
    {
        public PlasmaCardRecordService(Guid userId) : base(userId) { }

        /// <summary>One page of the changes made from..to (to the status when given) of the matching archives, the latest first.</summary>
        public IList<PlasmaCardRecordDTO> GetAllPlasmaCardRecord(DateTime from, DateTime to, int offset, int limit, out int total, CardStatusEnum? status, string crteria)
        {
            using (var db = NewContext())
            {
                // Both bounds on Created are inclusive, so a to of midnight leaves out the rest of
                // that day. a.PersonalInfo is selected alongside the archive so it is at hand for
                // ArchiveService.ToDto.
                var q = from c in db.PlasmaCardRecords
                        join a in ArchiveService.Search(db, crteria, null, null) on c.ArchiveId equals a.Id
                        where c.Created >= @from && c.Created <= to
                        select new { c, a, a.PersonalInfo };
                if (status.HasValue)
                {
                    var s = status.Value;
                    q = q.Where(x => x.c.Status == s);
                }
                // total counts every match before paging. offset is a page index: offset 2 with
                // limit 20 skips 40 rows and returns rows 41 to 60.
                total = q.Count();
                // The page is materialized before the Select because CopyTo and
                // ArchiveService.ToDto run in memory, not in the database query.
                return q.OrderByDescending(x => x.c.Created).Skip(offset * limit).Take(limit).ToList().Select(x =>
                {
                    var dto = x.c.CopyTo(new PlasmaCardRecordDTO());
                    dto.Archive = ArchiveService.ToDto(x.a, false);
                    return dto;
                }).ToList();
            }
        }

        /// <summary>The archive's changes, the oldest first.</summary>
        public IList<PlasmaCardRecordDTO> GetAllByArchiveId(Guid archiveId)
        {
            using (var db = NewContext())
                return db.PlasmaCardRecords.Where(c => c.ArchiveId == archiveId).OrderBy(c => c.Created).ToList()
                    .Select(c => c.CopyTo(new PlasmaCardRecordDTO())).ToList();
        }

        public PlasmaCardRecordDTO CreatePlasmaCardRecord(PlasmaCardRecordDTO dto)
        {
            using (var db = NewContext())
            {
                // Id and CreatorId are overwritten after the copy, so posted values for them do
                // not matter. Updated starts equal to the posted Created.
                var e = dto.CopyTo(new PlasmaCardRecord());
                e.Id = Guid.NewGuid();
                e.CreatorId = UserId;
                e.Updated = e.Created;
                db.PlasmaCardRecords.Add(e);
                db.SaveChanges();
                return e.CopyTo(new PlasmaCardRecordDTO());
            }
        }

        /// <summary>NotFoundException when there is no such change.</summary>
        public PlasmaCardRecordDTO GetById(Guid id)
        {
            using (var db = NewContext())
                return db.PlasmaCardRecords.FirstOrDefault(c => c.Id == id).CopyTo(new PlasmaCardRecordDTO()) ?? throw new NotFoundException(id.ToString());
        }
    }
}
