/*
 * Manages the plasma bags collected at registrations: paged search, single and monthly lookups,
 * creation, edits from the collecting form, and checks of a box place. A bag belongs to one
 * registration and takes its archive and supply number from that registration when it is created.
 * Bags are soft-deleted through the Deleted flag, and every query here ignores deleted bags, so a
 * deleted bag neither blocks a new bag for its registration nor holds its place in a box. Reads
 * build DTOs with their related registration and archive, and writes return whether SaveChanges
 * stored anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALNELIA.Database;
using CALNELIA.DTO.Plasma.PhysicalInfo;
using CALNELIA.DTO.Plasma.PlasmaStorage;
using CALNELIA.Utility.Exception;

namespace CALNELIA.Service.Plasma
{
    public partial interface IPlasmaService
    {
        IList<PlasmaDTO> GetPlasmaList(string crteria, bool? isPaied, string station, DateTime from, DateTime to, int offset, int limit, out int total,
            string cardSn, string supplySn);
        PlasmaDTO GetPlasma(Guid id);
        bool AlreadyCreatedPlasmaRecordOnToday(Guid archiveId);
        int GetPlasmaDaysSinceLastTime(Guid archiveId);
        IList<PlasmaDTO> GetPlasmasByArchiveIdAndMonth(DateTime date, Guid archiveId);
        bool CreatePlasma(PlasmaDTO dto);
        bool UpdateCollectingPlasmaInfo(PlasmaDTO dto);
        CollectingReactionDTO GetCollectingReactions(Guid registrationId);
        bool CheckPackageLocEmpty(Guid packageId, int packNum);
    }

    public partial class PlasmaService
    {
        /// <summary>The bag with its registration and the registration's archive, its box and its test.</summary>
        internal static PlasmaDTO ToDto(PowerContext db, Database.Entity.Plasma p)
        {
            // Builds the DTO with separate queries for the registration, the archive, the box and
            // the test result, so each bag costs several round trips. For that reason the list
            // methods join what they need instead of calling this.
            var dto = p.CopyTo(new PlasmaDTO());
            var r = db.Registrations.FirstOrDefault(e => e.Id == p.RegistrationId);
            // A bag whose registration row is gone keeps Registration unset instead of failing.
            if (r != null) dto.Registration = RegistrationService.ToDto(r, db.Archives.Include("PersonalInfo").FirstOrDefault(a => a.Id == r.ArchiveId));
            dto.Package = PackagingService.ToDto(db, db.Packages.FirstOrDefault(e => e.Id == p.PackageId));
            dto.BloodTestResult = db.BloodTestResults.FirstOrDefault(t => t.Id == p.BloodTestResultId).CopyTo(new DTO.Plasma.BloodSampleMgmt.BloodTestResultDTO());
            return dto;
        }

        /// <summary>One page of the bags (not deleted) collected from..to of the matching archives (paid or not, of the
        /// supply number when given), newest first.</summary>
        public IList<PlasmaDTO> GetPlasmaList(string crteria, bool? isPaied, string station, DateTime from, DateTime to, int offset, int limit, out int total,
            string cardSn, string supplySn)
        {
            using (var db = NewContext())
            {
                // The archive is joined through the bag's own ArchiveId. Both ends of the date
                // range are inclusive.
                var q = from p in db.Plasmas
                        join r in db.Registrations on p.RegistrationId equals r.Id
                        join a in ArchiveService.Search(db, crteria, cardSn, station) on p.ArchiveId equals a.Id
                        where !p.Deleted && p.DateCollected >= @from && p.DateCollected <= to
                        select new { p, r, a, a.PersonalInfo };
                // Null isPaied returns paid and unpaid bags alike. The value is copied into a
                // local so the query captures a plain bool.
                if (isPaied.HasValue) { var paid = isPaied.Value; q = q.Where(e => e.p.IsPaid == paid); }
                // A blank or whitespace-only supply number adds no filter. Otherwise the number is
                // trimmed and must match exactly.
                if (!string.IsNullOrWhiteSpace(supplySn)) { var sn = supplySn.Trim(); q = q.Where(e => e.p.SupplySn == sn); }
                // Counted before paging, so total is the full match count, not the size of the
                // page.
                total = q.Count();
                // offset is a page index, not a row count: offset 2 with limit 20 skips 40 rows.
                // Only the page is loaded, and the DTOs are built in memory after ToList.
                return q.OrderByDescending(e => e.p.DateCollected).Skip(offset * limit).Take(limit).ToList().Select(e =>
                {
                    var dto = e.p.CopyTo(new PlasmaDTO());
                    dto.Registration = RegistrationService.ToDto(e.r, e.a);
                    return dto;
                }).ToList();
            }
        }

        /// <summary>The bag (not deleted); PlasmaRecordNotFoundException when there is none.</summary>
        public PlasmaDTO GetPlasma(Guid id)
        {
            using (var db = NewContext())
                return ToDto(db, db.Plasmas.FirstOrDefault(p => p.Id == id && !p.Deleted) ?? throw new PlasmaRecordNotFoundException(id.ToString()));
        }

        /// <summary>Whether a bag of the archive was entered today.</summary>
        public bool AlreadyCreatedPlasmaRecordOnToday(Guid archiveId)
        {
            // Tests Created, when the row was entered, not DateCollected, so a bag entered today
            // for an earlier collection still counts.
            var today = DateTime.Today;
            using (var db = NewContext())
                return db.Plasmas.Any(p => p.ArchiveId == archiveId && !p.Deleted && p.Created >= today);
        }

        /// <summary>Whole days since the last bag was collected; 0 when there is none (a first donation).</summary>
        public int GetPlasmaDaysSinceLastTime(Guid archiveId) => GetPlasmaDaySinceLastTimeForPayment(archiveId);

        /// <summary>The bags of the date's month, oldest first.</summary>
        public IList<PlasmaDTO> GetPlasmasByArchiveIdAndMonth(DateTime date, Guid archiveId)
        {
            // The day is dropped, so any date in a month gives the same result. The range given to
            // Plasmas runs from the month's first day to the next month's first day.
            var month = new DateTime(date.Year, date.Month, 1);
            using (var db = NewContext())
                return Plasmas(db, archiveId, month, month.AddMonths(1));
        }

        /// <summary>Saves the bag of dto.RegistrationId's registration (its archive and supply number); false when the
        /// registration is missing or cancelled or has a bag already.</summary>
        public bool CreatePlasma(PlasmaDTO dto)
        {
            using (var db = NewContext())
            {
                // Cancelled registrations are treated as missing.
                var r = db.Registrations.FirstOrDefault(e => e.Id == dto.RegistrationId && !e.IsCanceled);
                // Only bags that are not deleted block creation, so a registration whose bag was
                // deleted can get a new one.
                if (r == null || db.Plasmas.Any(p => p.RegistrationId == r.Id && !p.Deleted)) return false;
                var plasma = dto.CopyTo(new Database.Entity.Plasma());
                plasma.Id = Guid.NewGuid();
                // ArchiveId and SupplySn always come from the registration and overwrite anything
                // in the DTO, so the bag matches its registration.
                plasma.ArchiveId = r.ArchiveId;
                plasma.SupplySn = r.SupplyNum;
                // The test result given in the DTO wins. Without one, the bag takes the
                // registration's test result.
                plasma.BloodTestResultId = plasma.BloodTestResultId ?? r.BloodTestResultId;
                db.Plasmas.Add(plasma);
                // Gives the caller the new id, since the Guid is made here rather than by the
                // database.
                dto.Id = plasma.Id;
                return db.SaveChanges() > 0;
            }
        }

        /// <summary>Saves what the collecting form edits; false when the bag is missing.</summary>
        public bool UpdateCollectingPlasmaInfo(PlasmaDTO dto)
        {
            using (var db = NewContext())
            {
                var p = db.Plasmas.FirstOrDefault(e => e.Id == dto.Id && !e.Deleted);
                if (p == null) return false;
                // Fields are copied one by one so that payment state (IsPaid, PaidDate), box
                // placement, archive and supply number are never changed from the collecting form.
                // IsOnlinePaid is the one payment field it does set.
                p.DateCollected = dto.DateCollected;
                p.CollectedVolume = dto.CollectedVolume;
                p.Creator = dto.Creator;
                p.AnticoagulantDosage = dto.AnticoagulantDosage;
                p.AnticoagulantBatch = dto.AnticoagulantBatch;
                p.ExtracorporealCirculationBloodVolume = dto.ExtracorporealCirculationBloodVolume;
                p.CirculationTimes = dto.CirculationTimes;
                p.SuppliesBatch = dto.SuppliesBatch;
                p.MachineNum = dto.MachineNum;
                p.StartTime = dto.StartTime;
                p.EndTime = dto.EndTime;
                p.PlasmaDuration = dto.PlasmaDuration;
                p.PlasmaType = dto.PlasmaType;
                p.IsOnlinePaid = dto.IsOnlinePaid;
                p.Updated = DateTime.Now;
                return db.SaveChanges() > 0;
            }
        }

        /// <summary>The reaction at the registration; null when there is none.</summary>
        public CollectingReactionDTO GetCollectingReactions(Guid registrationId)
        {
            // Turns the reaction service's not-found exception into null, so having no reaction is
            // not an error for callers.
            try { return new CollectingReactionService(UserId).GetCollectingReaction(registrationId); }
            catch (NoCollectingReactionException) { return null; }
        }

        /// <summary>Whether no bag (not deleted) takes the place in the box.</summary>
        public bool CheckPackageLocEmpty(Guid packageId, int packNum)
        {
            // The place is a box plus an order number in it. A deleted bag does not occupy it.
            using (var db = NewContext())
                return !db.Plasmas.Any(p => p.PackageId == packageId && p.PackageOrderNum == packNum && !p.Deleted);
        }
    }
}
