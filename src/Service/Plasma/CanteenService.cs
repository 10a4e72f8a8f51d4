/*
 * Stores and lists canteen meal records tied to donor registrations, and each call uses its own
 * context. The listing joins meals to their registrations and to archives found by
 * ArchiveService.Search, then pages newest first and maps each meal with its registration. Single
 * reads fetch a meal by id or by registration within the current local day.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALNELIA.Database.Entity;
using CALNELIA.DTO.Plasma.CanteenDiningManage;
using CALNELIA.Utility.Exception;

namespace CALNELIA.Service.Plasma
{
    public interface ICanteenService
    {
        IList<CanteenDto> GetAllCanteenList(string crteria, DateTime from, DateTime to, int offset, int limit, out int total);
        CanteenDto GetCanteenById(Guid id);
        CanteenDto GetTodayCanteen(Guid registrationId);
        bool CreateCanteen(CanteenDto dto);
    }

    /// <summary>The donors' canteen meals, one a registration.</summary>
    public class CanteenService : ServiceBase, ICanteenService
    {
        public CanteenService(Guid userId) : base(userId) { }

        /// <summary>One page of the meals from..to of the matching archives, the latest first, with their registrations.</summary>
        public IList<CanteenDto> GetAllCanteenList(string crteria, DateTime from, DateTime to, int offset, int limit, out int total)
        {
            using (var db = NewContext())
            {
                // Meals whose registration is missing or whose archive doesn't match crteria drop
                // out of the inner joins; PersonalInfo is projected alongside to fetch it in the
                // same query.
                var q = from c in db.Canteens
                        join r in db.Registrations on c.RegistrationId equals r.Id
                        join a in ArchiveService.Search(db, crteria, null, null) on r.ArchiveId equals a.Id
                        where c.Created >= @from && c.Created <= to
                        select new { c, r, a, a.PersonalInfo };
                total = q.Count();
                // offset is a page number (offset 1, limit 10 skips 10 rows); ToList ends the SQL
                // so RegistrationService.ToDto runs in memory.
                return q.OrderByDescending(x => x.c.Created).Skip(offset * limit).Take(limit).ToList().Select(x =>
                {
                    var dto = x.c.CopyTo(new CanteenDto());
                    dto.Registration = RegistrationService.ToDto(x.r, x.a);
                    return dto;
                }).ToList();
            }
        }

        /// <summary>EntityNotExistException (NotFindCanteenInfo) when there is no such meal.</summary>
        public CanteenDto GetCanteenById(Guid id)
        {
            using (var db = NewContext())
                return db.Canteens.FirstOrDefault(c => c.Id == id).CopyTo(new CanteenDto()) ?? throw new EntityNotExistException("NotFindCanteenInfo");
        }

        /// <summary>The registration's meal of today; null when none.</summary>
        public CanteenDto GetTodayCanteen(Guid registrationId)
        {
            // The window is the local calendar day, today 00:00 up to but excluding tomorrow
            // 00:00: a meal at 23:59 counts, one at midnight belongs to the next day.
            var today = DateTime.Today;
            var tomorrow = today.AddDays(1);
            using (var db = NewContext())
                return db.Canteens.FirstOrDefault(c => c.RegistrationId == registrationId && c.Created >= today && c.Created < tomorrow).CopyTo(new CanteenDto());
        }

        public bool CreateCanteen(CanteenDto dto)
        {
            using (var db = NewContext())
            {
                // Every field comes from the DTO except Id, which is always newly generated; the
                // result tells whether the insert wrote a row.
                var e = dto.CopyTo(new Canteen());
                e.Id = Guid.NewGuid();
                db.Canteens.Add(e);
                return db.SaveChanges() > 0;
            }
        }
    }
}
