/*
 * Keeps migration records for donor archives and moves each archive's ArchiveStatus in step with
 * its record, within one SaveChanges so both rows change together. CreateMigrateArchive opens a
 * record in Approving, and Approve acts only on a record still in Approving. The read methods page
 * through records, fetch one by id, or fetch an archive's newest record, each attaching the
 * archive DTO through ArchiveService. Every method opens its own context and disposes it before
 * returning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALNELIA.Database;
using CALNELIA.Database.Entity.ArchiveMigration;
using CALNELIA.DTO.Plasma.PersonalInfo;
using CALNELIA.Utility.Enum;
using CALNELIA.Utility.Exception;

namespace CALNELIA.Service.Plasma
{
    public interface IMigrateArchiveService
    {
        IList<MigrateArchiveDTO> GetAllMigrateArchive(string crteria, DateTime from, DateTime to, int offset, int limit, out int total, string cardSn);
        MigrateArchiveDTO GetMigrateArchiveId(Guid id);
        MigrateArchiveDTO GetMigrateArchive(Guid archiveId);
        bool CreateMigrateArchive(MigrateArchiveDTO dto);
        bool Approve(Guid id, bool approve);
    }

    /// <summary>Archives migrated out of the station (档案迁移): a migration puts its archive in Migrating until it is
    /// approved (the archive is then Outside) or refused (Activated again).</summary>
    public class MigrateArchiveService : ServiceBase, IMigrateArchiveService
    {
        public MigrateArchiveService(Guid userId) : base(userId) { }

        /// <summary>One page of the migrations made from..to of the matching archives, newest first, with their archives.</summary>
        public IList<MigrateArchiveDTO> GetAllMigrateArchive(string crteria, DateTime from, DateTime to, int offset, int limit, out int total, string cardSn)
        {
            using (var db = NewContext())
            {
                // The join with ArchiveService.Search keeps only migrations whose archive matches
                // crteria and cardSn; both date bounds are inclusive.
                var q = from m in db.MigrateArchives
                        join a in ArchiveService.Search(db, crteria, cardSn, null) on m.ArchiveId equals a.Id
                        where m.Created >= @from && m.Created <= to
                        select new { m, a, a.PersonalInfo };
                total = q.Count();
                // offset is a page index, not a row count: offset 2 with limit 20 skips 40 rows.
                // total counts the whole filtered set before paging.
                return q.OrderByDescending(e => e.m.Created).Skip(offset * limit).Take(limit).ToList().Select(e =>
                {
                    var dto = e.m.CopyTo(new MigrateArchiveDTO());
                    dto.Archive = ArchiveService.ToDto(e.a, false);
                    return dto;
                }).ToList();
            }
        }

        private static MigrateArchiveDTO WithArchive(PowerContext db, MigrateArchive m, string key)
        {
            // The throw is reached only when CopyTo yields null; key serves only to name the
            // missing record in the exception.
            var dto = m.CopyTo(new MigrateArchiveDTO()) ?? throw new NotFoundException(key);
            // First rather than FirstOrDefault, so a migration whose archive row is gone throws
            // InvalidOperationException, not NotFoundException.
            dto.Archive = ArchiveService.ToDto(db.Archives.Include("PersonalInfo").First(a => a.Id == m.ArchiveId));
            return dto;
        }

        /// <summary>The migration with its archive; NotFoundException when none.</summary>
        public MigrateArchiveDTO GetMigrateArchiveId(Guid id)
        {
            using (var db = NewContext())
                return WithArchive(db, db.MigrateArchives.FirstOrDefault(m => m.Id == id), id.ToString());
        }

        /// <summary>The archive's latest migration with the archive; NotFoundException when none.</summary>
        public MigrateArchiveDTO GetMigrateArchive(Guid archiveId)
        {
            using (var db = NewContext())
                return WithArchive(db, db.MigrateArchives.Where(m => m.ArchiveId == archiveId).OrderByDescending(m => m.Created).FirstOrDefault(), archiveId.ToString());
        }

        /// <summary>Saves the migration, waiting for approval, and puts its archive in Migrating.</summary>
        public bool CreateMigrateArchive(MigrateArchiveDTO dto)
        {
            using (var db = NewContext())
            {
                // Looking up the archive first means a missing archive throws before any migration
                // row is added.
                var archive = db.Archives.FirstOrDefault(a => a.Id == dto.ArchiveId) ?? throw new ArchiveNotFoundException(dto.ArchiveId.ToString());
                var m = dto.CopyTo(new MigrateArchive());
                m.Id = Guid.NewGuid();
                m.MigrateStatus = MigrateStatusEnum.Approving;
                m.CreatorId = UserId;
                db.MigrateArchives.Add(m);
                archive.ArchiveStatus = ArchiveStatusEnum.Migrating;
                archive.Updated = DateTime.Now;
                // Writes the new id back into the caller's dto so the caller can refer to the
                // saved record.
                dto.Id = m.Id;
                return db.SaveChanges() > 0;
            }
        }

        /// <summary>Approves or refuses a migration that waits for it; false when there is none.</summary>
        public bool Approve(Guid id, bool approve)
        {
            using (var db = NewContext())
            {
                // Matching only Approving makes a decision final: a second call for the same id
                // finds nothing and returns false.
                var m = db.MigrateArchives.FirstOrDefault(e => e.Id == id && e.MigrateStatus == MigrateStatusEnum.Approving);
                if (m == null) return false;
                var archive = db.Archives.First(a => a.Id == m.ArchiveId);
                m.MigrateStatus = approve ? MigrateStatusEnum.Approved : MigrateStatusEnum.Rejected;
                m.UpdaterId = UserId;
                // The migration and its archive share one timestamp.
                m.Updated = archive.Updated = DateTime.Now;
                // A refusal sets Activated whatever status the archive had before it was put in
                // Migrating.
                archive.ArchiveStatus = approve ? ArchiveStatusEnum.Outside : ArchiveStatusEnum.Activated;
                return db.SaveChanges() > 0;
            }
        }
    }
}
