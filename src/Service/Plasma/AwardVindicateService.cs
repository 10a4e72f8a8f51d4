using System;
using System.Collections.Generic;
using System.Linq;
using CALNELIA.Database.Entity;
using CALNELIA.DTO.User;
using CALNELIA.Utility.Exception;

namespace CALNELIA.Service.Plasma
{
    public interface IAwardVindicateService
    {
        IList<AwardVindicateDTO> GetAllAwardVindicates(int offset, int limit, out int total, int archiveCreatedYears, int awardYears, int awardTimes, int status);
        AwardVindicateDTO GetAwardVindicate(Guid id);
        AwardVindicateDTO GetAwardVindicate(int awardTimes, int archiveCreatedYear, int collectedYear);
        bool CreateAwardVindicate(AwardVindicateDTO dto);
        bool UpdateAwardVindicate(AwardVindicateDTO dto);
        bool DeleteAwardVindicate(Guid id);
    }

    /// <summary>The award rules; one rule for each archive year, award year and award count.</summary>
    public class AwardVindicateService : ServiceBase, IAwardVindicateService
    {
        public AwardVindicateService(Guid userId) : base(userId) { }

        /// <summary>One page of the rules; a filter of -1 takes any value (status: 1 in force, 0 not).</summary>
        public IList<AwardVindicateDTO> GetAllAwardVindicates(int offset, int limit, out int total, int archiveCreatedYears, int awardYears, int awardTimes, int status)
        {
            using (var db = NewContext())
            {
                IQueryable<AwardVindicate> q = db.AwardVindicates;
                if (archiveCreatedYears != -1) q = q.Where(a => a.ArchiveCreatedYears == archiveCreatedYears);
                if (awardYears != -1) q = q.Where(a => a.AwardYears == awardYears);
                if (awardTimes != -1) q = q.Where(a => a.AwardTimes == awardTimes);
                if (status != -1) { var inForce = status == 1; q = q.Where(a => a.Status == inForce); }
                total = q.Count();
                return q.OrderBy(a => a.ArchiveCreatedYears).ThenBy(a => a.AwardYears).ThenBy(a => a.AwardTimes)
                    .Skip(offset * limit).Take(limit).ToList().Select(a => a.CopyTo(new AwardVindicateDTO())).ToList();
            }
        }

        public AwardVindicateDTO GetAwardVindicate(Guid id)
        {
            using (var db = NewContext())
                return db.AwardVindicates.FirstOrDefault(a => a.Id == id).CopyTo(new AwardVindicateDTO()) ?? throw new NoAwardVindicateException(id.ToString());
        }

        /// <summary>The rule in force for the awardTimes-th plasma of the collected year of an archive created in archiveCreatedYear
        /// (whose first award year is that year); NoAwardVindicateException when there is none.</summary>
        public AwardVindicateDTO GetAwardVindicate(int awardTimes, int archiveCreatedYear, int collectedYear)
        {
            var awardYears = collectedYear - archiveCreatedYear + 1;
            using (var db = NewContext())
                return db.AwardVindicates.FirstOrDefault(a => a.Status && a.AwardTimes == awardTimes && a.ArchiveCreatedYears == archiveCreatedYear && a.AwardYears == awardYears)
                    .CopyTo(new AwardVindicateDTO()) ?? throw new NoAwardVindicateException();
        }

        /// <summary>False when a rule of the same archive year, award year and count exists.</summary>
        public bool CreateAwardVindicate(AwardVindicateDTO dto)
        {
            using (var db = NewContext())
            {
                if (db.AwardVindicates.Any(a => a.ArchiveCreatedYears == dto.ArchiveCreatedYears && a.AwardYears == dto.AwardYears && a.AwardTimes == dto.AwardTimes)) return false;
                var e = dto.CopyTo(new AwardVindicate());
                e.Id = Guid.NewGuid();
                e.Created = e.Updated = DateTime.Now;
                db.AwardVindicates.Add(e);
                return db.SaveChanges() > 0;
            }
        }

        /// <summary>False when the rule is gone or another one has its archive year, award year and count.</summary>
        public bool UpdateAwardVindicate(AwardVindicateDTO dto)
        {
            using (var db = NewContext())
            {
                var e = db.AwardVindicates.FirstOrDefault(a => a.Id == dto.Id);
                if (e == null || db.AwardVindicates.Any(a => a.Id != dto.Id && a.ArchiveCreatedYears == dto.ArchiveCreatedYears && a.AwardYears == dto.AwardYears && a.AwardTimes == dto.AwardTimes))
                    return false;
                dto.CopyTo(e, "Id", "CreatorId");
                e.UpdaterId = UserId;
                e.Updated = DateTime.Now;
                return db.SaveChanges() > 0;
            }
        }

        public bool DeleteAwardVindicate(Guid id)
        {
            using (var db = NewContext())
            {
                var e = db.AwardVindicates.FirstOrDefault(a => a.Id == id);
                if (e == null) return false;
                db.AwardVindicates.Remove(e);
                return db.SaveChanges() > 0;
            }
        }
    }
}
