/*
 * Manages quick checks of donors' blood samples and their consumables. A check is created only for
 * a sample in the Received state and is linked at once to the sample's registration with the
 * result NotChecked. ValidateCheckResult later moves a Processing check to OK and gives that
 * registration Passed or Failed. The paged lists share Page, which joins checks to samples and
 * archives, counts, then pages. SaveConsumables stages consumables in the caller's context so they
 * are saved together with the check, and each public method opens its own context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALNELIA.Database;
using CALNELIA.Database.Entity;
using CALNELIA.DTO.Plasma.BloodSampleMgmt;
using CALNELIA.DTO.Plasma.QuickCheckResultManage;
using CALNELIA.Utility.Enum;
using CALNELIA.Utility.Exception;

namespace CALNELIA.Service.Plasma
{
    public partial interface IQuickCheckResultService
    {
        QuickCheckResultDto GetCheckResultByArchiveId(Guid archiveId);
        IList<QuickCheckResultDto> GetAllList(DateTime from, DateTime to, int offset, int limit, out int total, string supplySn);
        IList<QuickCheckResultDto> GetBatchResultList(DateTime from, DateTime to, int offset, int limit, TestResultEnum? result, out int total);
        QuickCheckResultDto GetTodayQuickCheckResult(Guid sampleId);
        QuickCheckResultDto GetCheckResultById(Guid id);
        bool CreateQuickCheckResult(QuickCheckResultDto dto);
        bool UpdateCheckResult(QuickCheckResultDto dto);
        bool ValidateCheckResult(Guid id);
        BloodTestConsumablesDTO GetBloodTestConsumables(Guid quickCheckResultId);
        bool UpdateBloodTestConsumables(BloodTestConsumablesDTO dto);
    }

    /// <summary>The quick checks (快检) of the donors' received samples: entered (Processing), then reviewed (OK),
    /// which gives the sample's registration its quick-check result.</summary>
    public partial class QuickCheckResultService : ServiceBase, IQuickCheckResultService
    {
        public QuickCheckResultService(Guid userId) : base(userId) { }

        /// <summary>The latest quick check of the archive's samples; NoQuickCheckResultException when none.</summary>
        public QuickCheckResultDto GetCheckResultByArchiveId(Guid archiveId)
        {
            // The latest check is chosen by Created, not DateCollected, across all samples of the
            // archive.
            using (var db = NewContext())
                return (from q in db.QuickCheckResults
                        join s in db.BloodSamples on q.SampleId equals s.Id
                        where s.Archiveid == archiveId
                        orderby q.Created descending
                        select q).FirstOrDefault().CopyTo(new QuickCheckResultDto()) ?? throw new NoQuickCheckResultException(archiveId.ToString());
        }

        /// <summary>The checks collected from..to, newest first, with their samples and archives.</summary>
        private static IList<QuickCheckResultDto> Page(PowerContext db, IQueryable<QuickCheckResult> checks, int offset, int limit, out int total)
        {
            // The inner joins drop checks whose sample or archive row is missing, so total counts
            // only checks that can be shown. PersonalInfo is selected with the archive for
            // SamplingService.ToDto.
            var q = from c in checks
                    join s in db.BloodSamples on c.SampleId equals s.Id
                    join a in db.Archives on s.Archiveid equals a.Id
                    select new { c, s, a, a.PersonalInfo };
            // total is counted on the whole filtered query before paging. offset is a page index:
            // offset 3 with limit 25 skips 75 rows and returns rows 76 to 100.
            total = q.Count();
            return q.OrderByDescending(e => e.c.DateCollected).Skip(offset * limit).Take(limit).ToList()
                .Select(e => ToDto(e.c, SamplingService.ToDto(e.s, e.a))).ToList();
        }

        /// <summary>
        /// sample may be null; GetCheckResultById passes null when the sample row is missing.
        /// </summary>
        private static QuickCheckResultDto ToDto(QuickCheckResult c, BloodSampleDTO sample)
        {
            var dto = c.CopyTo(new QuickCheckResultDto());
            dto.Sample = sample;
            return dto;
        }

        public IList<QuickCheckResultDto> GetAllList(DateTime from, DateTime to, int offset, int limit, out int total, string supplySn)
        {
            using (var db = NewContext())
            {
                // Both bounds on DateCollected are inclusive.
                var checks = db.QuickCheckResults.Where(c => c.DateCollected >= @from && c.DateCollected <= to);
                if (!string.IsNullOrWhiteSpace(supplySn))
                {
                    // The trimmed text matches either the supply number or the sample number.
                    // Empty or whitespace-only text leaves the list unfiltered by sample.
                    var sn = supplySn.Trim();
                    checks = from c in checks join s in db.BloodSamples on c.SampleId equals s.Id where s.SupplyNum == sn || s.SampleNum == sn select c;
                }
                return Page(db, checks, offset, limit, out total);
            }
        }

        /// <summary>The checks from..to that wait for review, of the result when given.</summary>
        public IList<QuickCheckResultDto> GetBatchResultList(DateTime from, DateTime to, int offset, int limit, TestResultEnum? result, out int total)
        {
            using (var db = NewContext())
            {
                // Only Processing checks are listed, those not yet moved to OK by
                // ValidateCheckResult. The optional result narrows them further.
                var checks = db.QuickCheckResults.Where(c => c.DateCollected >= @from && c.DateCollected <= to && c.Status == AvailableOrNotEnum.Processing);
                if (result.HasValue) { var r = result.Value; checks = checks.Where(c => c.Result == r); }
                return Page(db, checks, offset, limit, out total);
            }
        }

        /// <summary>The sample's latest check; NoQuickCheckResultException when none.</summary>
        public QuickCheckResultDto GetTodayQuickCheckResult(Guid sampleId)
        {
            // No date filter applies here: the latest check of the sample by Created is returned,
            // whatever day it was made.
            using (var db = NewContext())
                return db.QuickCheckResults.Where(c => c.SampleId == sampleId).OrderByDescending(c => c.Created).FirstOrDefault()
                    .CopyTo(new QuickCheckResultDto()) ?? throw new NoQuickCheckResultException(sampleId.ToString());
        }

        /// <summary>The check with its sample (and archive) and consumables; NoQuickCheckResultException when none.</summary>
        public QuickCheckResultDto GetCheckResultById(Guid id)
        {
            using (var db = NewContext())
            {
                // Only a missing check throws. A missing sample leaves Sample null, and the
                // archive lookup uses FirstOrDefault, so a missing archive is handed on as null.
                var c = db.QuickCheckResults.FirstOrDefault(e => e.Id == id) ?? throw new NoQuickCheckResultException(id.ToString());
                var s = db.BloodSamples.FirstOrDefault(e => e.Id == c.SampleId);
                var dto = ToDto(c, s == null ? null : SamplingService.ToDto(s, db.Archives.Include("PersonalInfo").FirstOrDefault(a => a.Id == s.Archiveid)));
                // Consumables are found by QuickCheckResultId, the link SaveConsumables writes.
                dto.Consumables = db.BloodTestConsumables.FirstOrDefault(e => e.QuickCheckResultId == id).CopyTo(new BloodTestConsumablesDTO());
                return dto;
            }
        }

        /// <summary>Saves the check of a received sample with its consumables; it becomes the quick check of the
        /// sample's registration.</summary>
        public bool CreateQuickCheckResult(QuickCheckResultDto dto)
        {
            using (var db = NewContext())
            {
                // A sample in any state other than Received is treated as not found, and nothing
                // is saved.
                var sample = db.BloodSamples.FirstOrDefault(s => s.Id == dto.SampleId && s.SampleState == SampleStateEnum.Received)
                             ?? throw new SampleNotFoundException(dto.SampleId.ToString());
                var check = dto.CopyTo(new QuickCheckResult());
                check.Id = Guid.NewGuid();
                // Created is always the server time. Example: a DTO whose DateCollected was left
                // at DateTime.MinValue gets the same time as Created.
                check.Created = DateTime.Now;
                if (check.DateCollected == DateTime.MinValue) check.DateCollected = check.Created;
                db.QuickCheckResults.Add(check);
                // SaveConsumables only stages its row. The check, its consumables and the
                // registration change are all written by the one SaveChanges at the end.
                SaveConsumables(db, dto.Consumables, check.Id);
                var registration = db.Registrations.FirstOrDefault(r => r.Id == sample.RegistrationId);
                // With no registration the check is still saved, only unlinked. Otherwise the
                // registration now points at this check, and its result is reset to NotChecked
                // until ValidateCheckResult runs.
                if (registration != null)
                {
                    registration.QuickCheckResultId = check.Id;
                    registration.QuickCheckResult = TestValidationResultEnum.NotChecked;
                }
                return db.SaveChanges() > 0;
            }
        }

        private static void SaveConsumables(PowerContext db, BloodTestConsumablesDTO dto, Guid checkId)
        {
            if (dto == null) return;
            // On create the check id is new, so no row exists yet and one is added. On update the
            // existing row is reused, so repeated edits do not add rows.
            var consumables = db.BloodTestConsumables.FirstOrDefault(e => e.QuickCheckResultId == checkId);
            if (consumables == null)
            {
                // Id, Created and Creator are set only when the row is added, and those names are
                // passed to the CopyTo below along with BloodTestResultId.
                consumables = db.BloodTestConsumables.Add(new BloodTestConsumables { Id = Guid.NewGuid(), Created = DateTime.Now, Creator = dto.Creator });
            }
            dto.CopyTo(consumables, "Id", "Created", "Creator", "BloodTestResultId");
            // Assigned after the copy, so the row is tied to this check whatever
            // QuickCheckResultId the dto carries.
            consumables.QuickCheckResultId = checkId;
            consumables.Updated = DateTime.Now;
        }

        /// <summary>Changes the items and methods of the check and its consumables; NoQuickCheckResultException when
        /// there is no such check.</summary>
        public bool UpdateCheckResult(QuickCheckResultDto dto)
        {
            using (var db = NewContext())
            {
                var check = db.QuickCheckResults.FirstOrDefault(c => c.Id == dto.Id) ?? throw new NoQuickCheckResultException(dto.Id.ToString());
                // Id, SampleId, Status, Created, DateCollected, ExpiredDate and Doctor are the
                // names passed to CopyTo here. No Status test is made, so a check already reviewed
                // to OK can still be edited.
                dto.CopyTo(check, "Id", "SampleId", "Status", "Created", "DateCollected", "ExpiredDate", "Doctor");
                check.Updated = DateTime.Now;
                // Consumables go through the same SaveConsumables as creation and are written by
                // the same SaveChanges as the check.
                SaveConsumables(db, dto.Consumables, check.Id);
                return db.SaveChanges() > 0;
            }
        }

        /// <summary>Reviews a check that waits for it (Processing becomes OK) and gives the sample's registration its
        /// result (Passed when the check passed); false when it was reviewed already. NoRegistrationException when the
        /// sample has no registration.</summary>
        public bool ValidateCheckResult(Guid id)
        {
            using (var db = NewContext())
            {
                var check = db.QuickCheckResults.FirstOrDefault(c => c.Id == id) ?? throw new NoQuickCheckResultException(id.ToString());
                // This test runs before the registration lookup, so a second validation returns
                // false even if the registration no longer exists.
                if (check.Status != AvailableOrNotEnum.Processing) return false;
                // The sample's RegistrationId is nullable, hence the Guid? cast. A sample without
                // a matching registration throws NoRegistrationException, and nothing is saved.
                var registration = (from s in db.BloodSamples
                                    join r in db.Registrations on s.RegistrationId equals (Guid?)r.Id
                                    where s.Id == check.SampleId
                                    select r).FirstOrDefault() ?? throw new NoRegistrationException(check.SampleId.ToString());
                check.Status = AvailableOrNotEnum.OK;
                check.Updated = DateTime.Now;
                // Relinks the registration to this check, replacing whichever check it pointed at
                // before.
                registration.QuickCheckResultId = check.Id;
                // Example: a Result of Qualified, Passed or Normal gives Passed, and any other
                // TestResultEnum value gives Failed.
                registration.QuickCheckResult = check.Result == TestResultEnum.Qualified || check.Result == TestResultEnum.Passed || check.Result == TestResultEnum.Normal
                    ? TestValidationResultEnum.Passed : TestValidationResultEnum.Failed;
                return db.SaveChanges() > 0;
            }
        }

        /// <summary>The consumables of the check; SampleTestResultNotFoundException when none.</summary>
        public BloodTestConsumablesDTO GetBloodTestConsumables(Guid quickCheckResultId)
        {
            // The row is found by the check's id, whereas UpdateBloodTestConsumables looks it up
            // by the row's own Id.
            using (var db = NewContext())
                return db.BloodTestConsumables.FirstOrDefault(e => e.QuickCheckResultId == quickCheckResultId).CopyTo(new BloodTestConsumablesDTO())
                       ?? throw new SampleTestResultNotFoundException(quickCheckResultId.ToString());
        }

        public bool UpdateBloodTestConsumables(BloodTestConsumablesDTO dto)
        {
            using (var db = NewContext())
            {
                // A missing row returns false without saving.
                var consumables = db.BloodTestConsumables.FirstOrDefault(e => e.Id == dto.Id);
                if (consumables == null) return false;
                // Unlike in SaveConsumables, QuickCheckResultId is among the names passed to
                // CopyTo here.
                dto.CopyTo(consumables, "Id", "Created", "Creator", "BloodTestResultId", "QuickCheckResultId");
                consumables.Updated = DateTime.Now;
                return db.SaveChanges() > 0;
            }
        }
    }
}
