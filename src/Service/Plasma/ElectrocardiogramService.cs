/*
 * Reads and edits donors' electrocardiogram records, with each call opening its own context from
 * NewContext and disposing it before returning. Lookups by archive take the row with the latest
 * CheckDate. The paged list joins rows to the archives found by ArchiveService.Search and can
 * narrow them to a supply through PhysicalExaminationService.Supplied. An update also rewrites the
 * result on the registration that points at the electrocardiogram, and both changes go out in one
 * SaveChanges.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALNELIA.DTO.Plasma.PhysicalInfo;
using CALNELIA.Utility.Exception;

namespace CALNELIA.Service.Plasma
{
    public partial interface IElectrocardiogramService
    {
        ElectrocardiogramDto GetLastesElectrocardiogram(Guid archiveId);
        bool HasElectrocardiogramWillExpired(Guid archiveId);
        IList<ElectrocardiogramDto> GetAllElectrocardiograms(string crteria, DateTime from, DateTime to, int offset, int limit, out int total,
            string cardSn, string station, string supplySn);
        ElectrocardiogramDto GetElectrocardiogram(Guid id);
        bool UpdateElectrocardiogram(ElectrocardiogramDto dto);
    }

    /// <summary>The donors' electrocardiograms (心电图).</summary>
    public partial class ElectrocardiogramService : ServiceBase, IElectrocardiogramService
    {
        /// <summary>Days before its expiry from which an electrocardiogram is shown as running out.</summary>
        private const int WillExpireDays = 30;

        public ElectrocardiogramService(Guid userId) : base(userId) { }

        /// <summary>The archive's latest electrocardiogram; NoElectrocardiogramException when none.</summary>
        public ElectrocardiogramDto GetLastesElectrocardiogram(Guid archiveId)
        {
            using (var db = NewContext())
                return db.Electrocardiograms.Where(e => e.ArchiveId == archiveId).OrderByDescending(e => e.CheckDate).FirstOrDefault()
                    .CopyTo(new ElectrocardiogramDto()) ?? throw new NoElectrocardiogramException(archiveId.ToString());
        }

        /// <summary>Whether the latest electrocardiogram runs out within 30 days; ElectrocardiogramExpiredException
        /// when it has run out; false when there is none.</summary>
        public bool HasElectrocardiogramWillExpired(Guid archiveId)
        {
            using (var db = NewContext())
            {
                // Projecting ExpireDate as a nullable lets FirstOrDefault return null when the
                // archive has no electrocardiogram, which tells that case apart from a stored
                // date.
                var expires = db.Electrocardiograms.Where(e => e.ArchiveId == archiveId).OrderByDescending(e => e.CheckDate)
                    .Select(e => (DateTime?)e.ExpireDate).FirstOrDefault();
                if (expires == null) return false;
                // Only date parts are compared, with WillExpireDays at 30. An expiry yesterday
                // throws, one 20 days ahead returns true, one exactly 30 days ahead still returns
                // true, and one 40 days ahead returns false.
                if (expires.Value.Date < DateTime.Today) throw new ElectrocardiogramExpiredException(archiveId.ToString());
                return expires.Value.Date <= DateTime.Today.AddDays(WillExpireDays);
            }
        }

        /// <summary>One page of the electrocardiograms made from..to of the matching archives, newest first.</summary>
        public IList<ElectrocardiogramDto> GetAllElectrocardiograms(string crteria, DateTime from, DateTime to, int offset, int limit, out int total,
            string cardSn, string station, string supplySn)
        {
            using (var db = NewContext())
            {
                // The date range here is on Created, not CheckDate. The join keeps only rows whose
                // archive matches the criteria, card number and station, and PersonalInfo is
                // projected so it is loaded with the archive.
                var q = from e in db.Electrocardiograms
                        join a in ArchiveService.Search(db, crteria, cardSn, station) on e.ArchiveId equals a.Id
                        where e.Created >= @from && e.Created <= to
                        select new { e, a, a.PersonalInfo };
                // A null result applies no supply filter; otherwise only rows whose RegistrationId
                // is in the returned set remain.
                var supplied = PhysicalExaminationService.Supplied(db, supplySn);
                if (supplied != null) q = q.Where(x => supplied.Contains(x.e.RegistrationId));
                // total counts every match before paging. offset is a page index, so offset 2 with
                // limit 20 skips 40 rows.
                total = q.Count();
                return q.OrderByDescending(x => x.e.Created).Skip(offset * limit).Take(limit).ToList().Select(x =>
                {
                    var dto = x.e.CopyTo(new ElectrocardiogramDto());
                    dto.Archive = ArchiveService.ToDto(x.a, false);
                    return dto;
                }).ToList();
            }
        }

        /// <summary>The electrocardiogram with its archive; NoElectrocardiogramException when there is none.</summary>
        public ElectrocardiogramDto GetElectrocardiogram(Guid id)
        {
            using (var db = NewContext())
            {
                var dto = db.Electrocardiograms.FirstOrDefault(e => e.Id == id).CopyTo(new ElectrocardiogramDto()) ?? throw new NoElectrocardiogramException(id.ToString());
                // The archive is filled by PhysicalExaminationService.ArchiveOf within the same
                // context.
                dto.Archive = PhysicalExaminationService.ArchiveOf(db, dto.ArchiveId);
                return dto;
            }
        }

        /// <summary>Saves the electrocardiogram's fields as given; its registration takes the result.</summary>
        public bool UpdateElectrocardiogram(ElectrocardiogramDto dto)
        {
            using (var db = NewContext())
            {
                var record = db.Electrocardiograms.FirstOrDefault(e => e.Id == dto.Id) ?? throw new NoElectrocardiogramException(dto.Id.ToString());
                // The listed property names are left as stored, so an update cannot move the
                // record to another archive or registration, or change its creation time or Used
                // value.
                dto.CopyTo(record, "Id", "ArchiveId", "RegistrationId", "Created", "Used");
                record.Updated = DateTime.Now;
                // The registration that references this electrocardiogram gets its result
                // recomputed through ResultOf. When none references it, only the record changes.
                var registration = db.Registrations.FirstOrDefault(r => r.ElectrocardiogramId == record.Id);
                if (registration != null) registration.ElectrocardiogramResult = PhysicalExaminationService.ResultOf(record.Result);
                db.SaveChanges();
                // Returns true whenever SaveChanges completes, whatever row count it reports.
                return true;
            }
        }
    }
}
