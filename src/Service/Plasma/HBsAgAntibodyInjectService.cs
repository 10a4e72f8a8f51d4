/*
 * Manages hepatitis B vaccination records per archive. The paged list joins to the archives found
 * by ArchiveService.Search and maps each row through ToDto with its archive, while the
 * single-record read loads the archive with PersonalInfo. Lookups by archive pick the newest
 * InjectDate and break ties by the highest InjectTimes. Create and update stamp their own
 * timestamps, and update leaves ownership fields as stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALNELIA.Database;
using CALNELIA.Database.Entity;
using CALNELIA.DTO.Plasma.BloodSampleMgmt;
using CALNELIA.Utility.Exception;

namespace CALNELIA.Service.Plasma
{
    public partial interface IHBsAgAntibodyInjectService
    {
        IList<HBsAgAntibodyInjectDto> GetAllList(string crteria, DateTime from, DateTime to, int offset, int limit, out int total, string station, string cardSn);
        HBsAgAntibodyInjectDto GetInjectInfoByArchiveId(Guid archiveId);
        HBsAgAntibodyInjectDto GetInfoById(Guid id);
        bool CreateHBsAgAntibodyInject(HBsAgAntibodyInjectDto dto);
        bool UpdateInfo(HBsAgAntibodyInjectDto dto);
    }

    /// <summary>The donors' hepatitis B vaccinations (乙肝注射), counted by InjectTimes.</summary>
    public partial class HBsAgAntibodyInjectService : ServiceBase, IHBsAgAntibodyInjectService
    {
        public HBsAgAntibodyInjectService(Guid userId) : base(userId) { }

        /// <summary>
        /// Shared mapper that copies the entity and attaches the archive as a DTO, leaving
        /// ArchiveDto null when no archive is given.
        /// </summary>
        private static HBsAgAntibodyInjectDto ToDto(HBsAgAntibodyInject e, Archive a)
        {
            var dto = e.CopyTo(new HBsAgAntibodyInjectDto());
            dto.ArchiveDto = a == null ? null : ArchiveService.ToDto(a, false);
            return dto;
        }

        /// <summary>One page of the vaccinations given from..to to the matching archives, newest first, with their archives.</summary>
        public IList<HBsAgAntibodyInjectDto> GetAllList(string crteria, DateTime from, DateTime to, int offset, int limit, out int total, string station, string cardSn)
        {
            using (var db = NewContext())
            {
                var q = from i in db.HBsAgAntibodyInjects
                        join a in ArchiveService.Search(db, crteria, cardSn, station) on i.ArchiveId equals a.Id
                        where i.InjectDate >= @from && i.InjectDate <= to
                        select new { i, a, a.PersonalInfo };
                // total counts every match before paging. offset is a page index, so offset 3 with
                // limit 10 skips 30 rows.
                total = q.Count();
                return q.OrderByDescending(e => e.i.InjectDate).Skip(offset * limit).Take(limit).ToList().Select(e => ToDto(e.i, e.a)).ToList();
            }
        }

        /// <summary>The archive's latest vaccination; NoHBsAgAntibodyInjectException when none.</summary>
        public HBsAgAntibodyInjectDto GetInjectInfoByArchiveId(Guid archiveId)
        {
            // When two vaccinations share an InjectDate, the higher InjectTimes wins; for example,
            // times 2 and 3 on the same day return the one with 3.
            using (var db = NewContext())
                return db.HBsAgAntibodyInjects.Where(i => i.ArchiveId == archiveId).OrderByDescending(i => i.InjectDate).ThenByDescending(i => i.InjectTimes)
                    .FirstOrDefault().CopyTo(new HBsAgAntibodyInjectDto()) ?? throw new NoHBsAgAntibodyInjectException(archiveId.ToString());
        }

        /// <summary>The vaccination with its archive; NoHBsAgAntibodyInjectException when none.</summary>
        public HBsAgAntibodyInjectDto GetInfoById(Guid id)
        {
            using (var db = NewContext())
            {
                var inject = db.HBsAgAntibodyInjects.FirstOrDefault(i => i.Id == id) ?? throw new NoHBsAgAntibodyInjectException(id.ToString());
                // A missing archive row passes null to ToDto, so the vaccination is still
                // returned, with ArchiveDto null.
                return ToDto(inject, db.Archives.Include("PersonalInfo").FirstOrDefault(a => a.Id == inject.ArchiveId));
            }
        }

        public bool CreateHBsAgAntibodyInject(HBsAgAntibodyInjectDto dto)
        {
            using (var db = NewContext())
            {
                var inject = dto.CopyTo(new HBsAgAntibodyInject());
                // A new Guid replaces any Id on the DTO, and Created and Updated get the same
                // current time.
                inject.Id = Guid.NewGuid();
                inject.Created = inject.Updated = DateTime.Now;
                // DateTime.MinValue is what an unset InjectDate holds, so a vaccination without a
                // date is dated at its creation time.
                if (inject.InjectDate == DateTime.MinValue) inject.InjectDate = inject.Created;
                db.HBsAgAntibodyInjects.Add(inject);
                return db.SaveChanges() > 0;
            }
        }

        /// <summary>Changes the vaccination's details; NoHBsAgAntibodyInjectException when there is none.</summary>
        public bool UpdateInfo(HBsAgAntibodyInjectDto dto)
        {
            using (var db = NewContext())
            {
                var inject = db.HBsAgAntibodyInjects.FirstOrDefault(i => i.Id == dto.Id) ?? throw new NoHBsAgAntibodyInjectException(dto.Id.ToString());
                // The listed properties keep their stored values, so an update cannot move the
                // vaccination to another archive or change its creator, branch or creation time.
                dto.CopyTo(inject, "Id", "ArchiveId", "Creator", "BranchCode", "Created");
                inject.Updated = DateTime.Now;
                return db.SaveChanges() > 0;
            }
        }
    }
}
