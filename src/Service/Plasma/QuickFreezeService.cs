/*
 * Stores and pages the quick-freeze records of plasma registrations, at most one per registration.
 * Each public method opens its own context through NewContext and disposes it before returning.
 * Every read passes its rows through ToDto, which looks up the freeze's registration and that
 * registration's archive with PersonalInfo in the same open context. Creation refuses a second
 * freeze for a registration, and an update rewrites only the times, the out id and the updater
 * fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALNELIA.Database;
using CALNELIA.DTO.Plasma.PlasmaStorage;

namespace CALNELIA.Service.Plasma
{
    public interface IQuickFreezeService
    {
        /// <summary>
        /// offset is a page index, not a row count: the implementation skips offset times limit
        /// rows, and total is counted before paging.
        /// </summary>
        IList<QuickFreezeDTO> GetAllQuickFreezes(string crteria, DateTime from, DateTime to, int offset, int limit, out int total);
        QuickFreezeDTO GetQuickFreezeEntityById(Guid id);
        QuickFreezeDTO GetQuickFreezeEntityByRegistrationId(Guid registrationId);
        bool CreateQuickFreeze(QuickFreezeDTO dto);
        bool UpdateQuickFreeze(QuickFreezeDTO dto);
    }

    /// <summary>The quick freezes (速冻) of the registrations' plasma, one a registration.</summary>
    public class QuickFreezeService : ServiceBase, IQuickFreezeService
    {
        public QuickFreezeService(Guid userId) : base(userId) { }

        private static QuickFreezeDTO ToDto(PowerContext db, Database.Entity.QuickFreeze e)
        {
            var dto = e.CopyTo(new QuickFreezeDTO());
            // ToDto makes two lookups for each freeze on the caller's open context: the
            // registration by the freeze's RegistationId, then its archive with PersonalInfo. When
            // no registration is found, Registration is not set here.
            var r = e == null ? null : db.Registrations.FirstOrDefault(x => x.Id == e.RegistationId);
            if (r != null) dto.Registration = RegistrationService.ToDto(r, db.Archives.Include("PersonalInfo").FirstOrDefault(a => a.Id == r.ArchiveId));
            return dto;
        }

        /// <summary>One page of the freezes in from..to of the archives that match the criteria (or of the supply number), newest first.</summary>
        public IList<QuickFreezeDTO> GetAllQuickFreezes(string crteria, DateTime from, DateTime to, int offset, int limit, out int total)
        {
            using (var db = NewContext())
            {
                var q = from f in db.QuickFreezes
                        join r in db.Registrations on f.RegistationId equals r.Id
                        where f.QuickFreezeIn >= @from && f.QuickFreezeIn <= to
                        select new { f, r };
                if (!string.IsNullOrWhiteSpace(crteria))
                {
                    var c = crteria.Trim();
                    // The archive search runs once and its ids are brought into memory. The filter
                    // below then keeps a row on an exact match of the trimmed supply number or on
                    // any archive the search found.
                    var archives = ArchiveService.Search(db, c, null, null).Select(a => a.Id).ToList();
                    q = q.Where(e => e.r.SupplyNum == c || archives.Contains(e.r.ArchiveId));
                }
                total = q.Count();
                // Paging runs in the query, newest freeze-in first. For example, offset 2 and
                // limit 20 skip 40 rows and return rows 41 to 60. ToList comes before ToDto
                // because ToDto issues its own queries and cannot be part of the database query.
                return q.OrderByDescending(e => e.f.QuickFreezeIn).Skip(offset * limit).Take(limit).ToList().Select(e => ToDto(db, e.f)).ToList();
            }
        }

        /// <summary>The freeze with its registration; null when there is none.</summary>
        public QuickFreezeDTO GetQuickFreezeEntityById(Guid id)
        {
            using (var db = NewContext())
                return ToDto(db, db.QuickFreezes.FirstOrDefault(f => f.Id == id));
        }

        public QuickFreezeDTO GetQuickFreezeEntityByRegistrationId(Guid registrationId)
        {
            using (var db = NewContext())
                return ToDto(db, db.QuickFreezes.FirstOrDefault(f => f.RegistationId == registrationId));
        }

        /// <summary>Saves the freeze-in; false when the registration is missing or frozen already.</summary>
        public bool CreateQuickFreeze(QuickFreezeDTO dto)
        {
            using (var db = NewContext())
            {
                // Keeps one freeze per registration: the registration must exist and must not have
                // a freeze yet.
                if (!db.Registrations.Any(r => r.Id == dto.RegistationId) || db.QuickFreezes.Any(f => f.RegistationId == dto.RegistationId)) return false;
                var e = dto.CopyTo(new Database.Entity.QuickFreeze());
                // A new id is always assigned, whatever Id the dto carried.
                e.Id = Guid.NewGuid();
                db.QuickFreezes.Add(e);
                return db.SaveChanges() > 0;
            }
        }

        /// <summary>Saves the freeze's times (the freeze-out) and who changed it; false when it is missing.</summary>
        public bool UpdateQuickFreeze(QuickFreezeDTO dto)
        {
            using (var db = NewContext())
            {
                var e = db.QuickFreezes.FirstOrDefault(f => f.Id == dto.Id);
                if (e == null) return false;
                // Only these five fields are copied. The freeze's Id and RegistationId stay as
                // stored, and other dto fields are ignored.
                e.QuickFreezeIn = dto.QuickFreezeIn;
                e.QuickFreezeOut = dto.QuickFreezeOut;
                e.QuickFreezeOutId = dto.QuickFreezeOutId;
                e.UpdaterId = dto.UpdaterId;
                e.Updated = dto.Updated;
                return db.SaveChanges() > 0;
            }
        }
    }
}
