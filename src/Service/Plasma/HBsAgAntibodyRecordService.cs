/*
 * Reads and edits donors' hepatitis B antibody check records, opening a fresh context per call.
 * The latest check of an archive is chosen by CheckDate, then by Created when two share a date.
 * The paged list joins to archives found by ArchiveService.Search using the criteria alone, while
 * the archive history filters on Created. Update, unlike create, touches only the date and result.
 * Lookups, updates and deletes of a missing id throw NoHBsAgAntibodyRecordException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALNELIA.DTO.Plasma.BloodSampleMgmt;
using CALNELIA.Utility.Exception;

namespace CALNELIA.Service.Plasma
{
    public partial interface IHBsAgAntibodyRecordService
    {
        HBsAgAntibodyRecordDto GetLastRecord(Guid archiveId);
        IList<HBsAgAntibodyRecordDto> GetAllList(string crteria, DateTime from, DateTime to, int offset, int limit, out int total);
        List<HBsAgAntibodyRecordDto> GetListByArchiveId(Guid archiveId, DateTime? from, DateTime? to);
        HBsAgAntibodyRecordDto GetHBsAgAntibodyRecord(Guid id);
        bool CreateHBsAgAntibodyRecord(HBsAgAntibodyRecordDto dto);
        bool UpdateHBsAgAntibodyRecord(HBsAgAntibodyRecordDto dto);
        bool DeleteHBsAgAntibodyRecord(Guid id);
    }

    /// <summary>The donors' hepatitis B antibody checks.</summary>
    public partial class HBsAgAntibodyRecordService : ServiceBase, IHBsAgAntibodyRecordService
    {
        public HBsAgAntibodyRecordService(Guid userId) : base(userId) { }

        /// <summary>The archive's latest check; NoHBsAgAntibodyRecordException when none.</summary>
        public HBsAgAntibodyRecordDto GetLastRecord(Guid archiveId)
        {
            // Ties on CheckDate go to the most recently created row, so a check entered later on
            // the same date wins.
            using (var db = NewContext())
                return db.HBsAgAntibodyRecords.Where(r => r.ArchiveId == archiveId).OrderByDescending(r => r.CheckDate).ThenByDescending(r => r.Created)
                    .FirstOrDefault().CopyTo(new HBsAgAntibodyRecordDto()) ?? throw new NoHBsAgAntibodyRecordException(archiveId.ToString());
        }

        /// <summary>One page of the checks made from..to of the matching archives, newest first, with their archives.</summary>
        public IList<HBsAgAntibodyRecordDto> GetAllList(string crteria, DateTime from, DateTime to, int offset, int limit, out int total)
        {
            using (var db = NewContext())
            {
                // Card number and station are passed to Search as null, so only the criteria
                // narrows the archives. The date range applies to CheckDate.
                var q = from r in db.HBsAgAntibodyRecords
                        join a in ArchiveService.Search(db, crteria, null, null) on r.ArchiveId equals a.Id
                        where r.CheckDate >= @from && r.CheckDate <= to
                        select new { r, a, a.PersonalInfo };
                // total counts all matches before paging, and offset is a page index, so offset 1
                // with limit 20 skips the first 20.
                total = q.Count();
                return q.OrderByDescending(e => e.r.CheckDate).Skip(offset * limit).Take(limit).ToList().Select(e =>
                {
                    var dto = e.r.CopyTo(new HBsAgAntibodyRecordDto());
                    dto.Archive = ArchiveService.ToDto(e.a, false);
                    return dto;
                }).ToList();
            }
        }

        /// <summary>The archive's checks created from..to (each bound only when given), newest first.</summary>
        public List<HBsAgAntibodyRecordDto> GetListByArchiveId(Guid archiveId, DateTime? from, DateTime? to)
        {
            // Missing bounds widen to DateTime.MinValue and MaxValue, so with both null every
            // check of the archive passes. Given bounds are inclusive.
            var f = from ?? DateTime.MinValue;
            var t = to ?? DateTime.MaxValue;
            using (var db = NewContext())
                return db.HBsAgAntibodyRecords.Where(r => r.ArchiveId == archiveId && r.Created >= f && r.Created <= t).OrderByDescending(r => r.Created)
                    .ToList().Select(r => r.CopyTo(new HBsAgAntibodyRecordDto())).ToList();
        }

        /// <summary>The check with its archive; NoHBsAgAntibodyRecordException when none.</summary>
        public HBsAgAntibodyRecordDto GetHBsAgAntibodyRecord(Guid id)
        {
            using (var db = NewContext())
            {
                var dto = db.HBsAgAntibodyRecords.FirstOrDefault(r => r.Id == id).CopyTo(new HBsAgAntibodyRecordDto()) ?? throw new NoHBsAgAntibodyRecordException(id.ToString());
                var archive = db.Archives.Include("PersonalInfo").FirstOrDefault(a => a.Id == dto.ArchiveId);
                // When the archive row is missing, the check is still returned with Archive null.
                dto.Archive = archive == null ? null : ArchiveService.ToDto(archive, false);
                return dto;
            }
        }

        public bool CreateHBsAgAntibodyRecord(HBsAgAntibodyRecordDto dto)
        {
            using (var db = NewContext())
            {
                var record = dto.CopyTo(new Database.Entity.HBsAgAntibodyRecord());
                // A new Guid replaces any Id carried by the DTO.
                record.Id = Guid.NewGuid();
                db.HBsAgAntibodyRecords.Add(record);
                return db.SaveChanges() > 0;
            }
        }

        /// <summary>Changes the check's date and result; NoHBsAgAntibodyRecordException when there is none.</summary>
        public bool UpdateHBsAgAntibodyRecord(HBsAgAntibodyRecordDto dto)
        {
            using (var db = NewContext())
            {
                var record = db.HBsAgAntibodyRecords.FirstOrDefault(r => r.Id == dto.Id) ?? throw new NoHBsAgAntibodyRecordException(dto.Id.ToString());
                // Only CheckDate, HBsAgAntibodyResult and Updated change; every other field of the
                // DTO is ignored.
                record.CheckDate = dto.CheckDate;
                record.HBsAgAntibodyResult = dto.HBsAgAntibodyResult;
                record.Updated = DateTime.Now;
                return db.SaveChanges() > 0;
            }
        }

        public bool DeleteHBsAgAntibodyRecord(Guid id)
        {
            using (var db = NewContext())
            {
                var record = db.HBsAgAntibodyRecords.FirstOrDefault(r => r.Id == id) ?? throw new NoHBsAgAntibodyRecordException(id.ToString());
                // The row is removed outright rather than flagged. An unknown id throws before
                // anything is removed.
                db.HBsAgAntibodyRecords.Remove(record);
                return db.SaveChanges() > 0;
            }
        }
    }
}
