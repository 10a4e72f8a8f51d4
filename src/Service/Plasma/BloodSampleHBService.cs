/*
 * Records and queries HB checks, each tied to a registration and through it to an archive.
 * Creation enforces two limits: at most one check per registration, and at most one per archive
 * since midnight. ExistBloodSampleHBIntraday tests the second limit through the same Today query.
 * The paged list joins checks to registrations and to the archives found by ArchiveService.Search,
 * filters by date and supply number, then maps the page in memory with the archive DTO. The single
 * lookups throw EntityNotExistException when nothing matches.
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
    public partial interface IBloodSampleHBService
    {
        IList<BloodSampleHBDTO> GetAllBloodSampleHBList(string crteria, DateTime from, DateTime to, int offset, int limit, out int total, string supplySn);
        bool ExistBloodSampleHBIntraday(string crteria);
        bool CreateBloodSampleHB(BloodSampleHBDTO dto);
        BloodSampleHBDTO GetSampleHBBySample(Guid id);
        BloodSampleDTO GetSampleBySampleId(Guid sampleId);
    }

    /// <summary>The donors' haemoglobin checks (HB), one a registration.</summary>
    public partial class BloodSampleHBService : ServiceBase, IBloodSampleHBService
    {
        public BloodSampleHBService(Guid userId) : base(userId) { }

        /// <summary>One page of the checks from..to of the matching archives (of the supply number when given), newest
        /// first, with their registrations' supply number and order and their archives.</summary>
        public IList<BloodSampleHBDTO> GetAllBloodSampleHBList(string crteria, DateTime from, DateTime to, int offset, int limit, out int total, string supplySn)
        {
            using (var db = NewContext())
            {
                // Only checks of archives returned by ArchiveService.Search for the criteria are
                // kept, and the date bounds are inclusive.
                var q = from h in db.BloodSampleHBs
                        join r in db.Registrations on h.RegistrationId equals (Guid?)r.Id
                        join a in ArchiveService.Search(db, crteria, null, null) on r.ArchiveId equals a.Id
                        where h.DateCollected >= @from && h.DateCollected <= to
                        select new { h, r.SupplyNum, r.DailyOrder, a, a.PersonalInfo };
                // A blank or null supply number skips the filter. Otherwise it is trimmed and must
                // match exactly.
                if (!string.IsNullOrWhiteSpace(supplySn)) { var sn = supplySn.Trim(); q = q.Where(e => e.SupplyNum == sn); }
                // Total is counted before paging. Offset is a page index: offset 1 with limit 10
                // returns rows 11 to 20.
                total = q.Count();
                return q.OrderByDescending(e => e.h.DateCollected).Skip(offset * limit).Take(limit).ToList().Select(e =>
                {
                    var dto = e.h.CopyTo(new BloodSampleHBDTO());
                    dto.SupplyNum = e.SupplyNum;
                    dto.DailyOrder = e.DailyOrder;
                    dto.Archive = ArchiveService.ToDto(e.a, false);
                    return dto;
                }).ToList();
            }
        }

        /// <summary>
        /// Returns checks of the archive collected at or after midnight today, local time. There is
        /// no upper bound, so a check dated later also counts.
        /// </summary>
        private static IQueryable<BloodSampleHB> Today(PowerContext db, Guid archiveId)
        {
            var today = DateTime.Today;
            return from h in db.BloodSampleHBs
                   join r in db.Registrations on h.RegistrationId equals (Guid?)r.Id
                   where r.ArchiveId == archiveId && h.DateCollected >= today
                   select h;
        }

        /// <summary>Whether the donor of the supply number, ID number, plasma card or archive code has a check today.</summary>
        public bool ExistBloodSampleHBIntraday(string crteria)
        {
            using (var db = NewContext())
            {
                // A supply number is tried first. Only when no registration matches does the
                // fallback search by ID number, plasma card or archive code. The Guid? cast makes
                // a miss yield null rather than an empty Guid, which lets ?? fall through.
                var archiveId = db.Registrations.Where(r => r.SupplyNum == crteria).Select(r => (Guid?)r.ArchiveId).FirstOrDefault()
                                ?? db.Archives.Where(a => a.PersonalInfo.IDNum == crteria || a.PlasmaCard == crteria || a.ArchiveCode == crteria)
                                    .Select(a => (Guid?)a.Id).FirstOrDefault();
                // An unknown criterion gives false instead of throwing.
                return archiveId.HasValue && Today(db, archiveId.Value).Any();
            }
        }

        /// <summary>Saves the check of the registration (the sample's when only the sample is given);
        /// BloodSampleHBExistsExceptions when the registration has one or the donor had one today.</summary>
        public bool CreateBloodSampleHB(BloodSampleHBDTO dto)
        {
            using (var db = NewContext())
            {
                if (dto.SampleId.HasValue)
                {
                    // When a sample is given it must exist, and its registration is used only if
                    // the DTO names none.
                    var sample = db.BloodSamples.FirstOrDefault(s => s.Id == dto.SampleId.Value) ?? throw new SampleNotFoundException(dto.SampleId.ToString());
                    dto.RegistrationId = dto.RegistrationId ?? sample.RegistrationId;
                }
                var registration = db.Registrations.FirstOrDefault(r => r.Id == dto.RegistrationId) ?? throw new NoRegistrationException();
                // For example, a donor checked this morning under one registration is refused a
                // second check under a new registration today.
                if (db.BloodSampleHBs.Any(h => h.RegistrationId == registration.Id) || Today(db, registration.ArchiveId).Any())
                    throw new BloodSampleHBExistsExceptions(registration.SupplyNum);
                var hb = dto.CopyTo(new BloodSampleHB());
                hb.Id = Guid.NewGuid();
                hb.Created = hb.Updated = DateTime.Now;
                // An unset collection date, left at DateTime.MinValue, takes the creation time.
                if (hb.DateCollected == DateTime.MinValue) hb.DateCollected = hb.Created;
                db.BloodSampleHBs.Add(hb);
                return db.SaveChanges() > 0;
            }
        }

        /// <summary>The check; EntityNotExistException ("HBBloodSample") when there is none.</summary>
        public BloodSampleHBDTO GetSampleHBBySample(Guid id)
        {
            using (var db = NewContext())
            {
                // The lookup is by the check's own Id. SupplyNum stays null when no registration
                // matches.
                var dto = db.BloodSampleHBs.FirstOrDefault(h => h.Id == id).CopyTo(new BloodSampleHBDTO()) ?? throw new EntityNotExistException("HBBloodSample " + id);
                dto.SupplyNum = db.Registrations.Where(r => r.Id == dto.RegistrationId).Select(r => r.SupplyNum).FirstOrDefault();
                return dto;
            }
        }

        /// <summary>The sample; EntityNotExistException ("BloodSample") when there is none.</summary>
        public BloodSampleDTO GetSampleBySampleId(Guid sampleId)
        {
            using (var db = NewContext())
                return db.BloodSamples.FirstOrDefault(s => s.Id == sampleId).CopyTo(new BloodSampleDTO()) ?? throw new EntityNotExistException("BloodSample " + sampleId);
        }
    }
}
