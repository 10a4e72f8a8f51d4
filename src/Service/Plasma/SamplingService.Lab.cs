/*
 * Handles the lab side of received samples: list queries page tests or untested samples, create
 * and update write a test, and delete removes or voids it. The shared step is Apply, which runs in
 * the same context just before SaveChanges, so a test's result reaches its registration and plasma
 * in one save. With clear set, Apply unlinks only rows that point at that test. Passed decides
 * which results count as qualifying. Page and Samples share counting and paging, and in both
 * offset is a page index, not a row count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALNELIA.Database;
using CALNELIA.Database.Entity;
using CALNELIA.DTO.Plasma;
using CALNELIA.DTO.Plasma.BloodSampleMgmt;
using CALNELIA.Utility.Enum;
using CALNELIA.Utility.Exception;

namespace CALNELIA.Service
{
    public partial interface ISamplingService
    {
        IList<BloodTestResultDTO> GetTestResultList(string crteria, DateTime from, DateTime to, int offset, int limit, ref int total, string supplySn,
            SampleTestTypeEnum? testType);
        IList<BloodTestResultDTO> GetBatchTestResultList(DateTime from, DateTime to, int offset, int limit, SampleTestTypeEnum? testType,
            TestResultEnum? result, out int total);
        bool JudgeTestResultCanDelete(Guid sampleId, Guid id);
        bool JudgeTestResultCanModify(Guid id, Guid sampleId);
        BloodSampleDTO GetRecievedSample(Guid sampleId);
        BloodSampleDTO TransferBloodSample(Guid id);
        BloodSampleDTO GetBloodSampleBySupplyNum(string supplyNum, SampleTypeEnum sampleType);
        BloodSampleDTO GetSpepSample(string sampleNum);
        IList<BloodSampleDTO> GetSamplesForBatchInputTest(DateTime from, DateTime? to, int offset, int limit, out int total);
        IList<BloodSampleDTO> GetSpepSampleForBatchInput(DateTime from, DateTime to, int offset, int limit, out int total);
        IList<BloodSampleDTO> GetIntradayTestList(DateTime from, DateTime to, string supplySn, string sampleNum, int offset, int limit, out int total,
            SampleTypeEnum? sampleType, SampleTypeEnum exceptType);
        bool CreateTestResult(BloodTestResultDTO dto, ref string message, string userName = null);
        bool UpdateTestResult(BloodTestResultDTO dto, BloodSampleDTO sample, bool validate, bool allowOtherProject, bool isSpecial = false);
        bool UpdateTestResultBySpecial(BloodTestResultDTO dto);
        bool DeleteTestInfoById(Guid id, bool physical);
        int GetScrapCount(Guid sampleId);
        BloodTestConsumablesDTO GetBloodTestConsumables(Guid bloodTestResultId);
        bool UpdateBloodTestConsumables(BloodTestConsumablesDTO dto);
    }
}

namespace CALNELIA.Service.Plasma
{
    /// <summary>The lab tests (检验) of the received samples: entered, reviewed (审核: the test becomes Available and gives the
    /// sample's registration and plasma its result), edited and deleted.</summary>
    public partial class SamplingService
    {
        /// <summary>
        /// Four results count as passing. Every other value makes Apply mark the registration and
        /// plasma Failed.
        /// </summary>
        private static bool Passed(TestResultEnum r) =>
            r == TestResultEnum.Qualified || r == TestResultEnum.Passed || r == TestResultEnum.Normal || r == TestResultEnum.InitialQualified;

        /// <summary>The tests from..to (by test date) with their samples and archives, newest first.</summary>
        private static IList<BloodTestResultDTO> Page(PowerContext db, IQueryable<BloodTestResult> tests, IQueryable<Archive> archives, int offset, int limit, out int total)
        {
            // Tests are inner-joined to their sample and to the given archive query, so that query
            // acts as a filter: only tests whose sample belongs to one of those archives remain.
            // PersonalInfo is projected so it is fetched by the same query as the archive.
            var q = from t in tests
                    join s in db.BloodSamples on t.SampleId equals s.Id
                    join a in archives on s.Archiveid equals a.Id
                    select new { t, s, a, a.PersonalInfo };
            // total counts every match before paging.
            total = q.Count();
            // Example: offset 2 with limit 20 skips 40 rows and returns rows 41 to 60, newest test
            // date first. Materialising before the Select lets CopyTo and ToDto run in memory.
            return q.OrderByDescending(e => e.t.DateCollected).Skip(offset * limit).Take(limit).ToList().Select(e =>
            {
                var dto = e.t.CopyTo(new BloodTestResultDTO());
                dto.Sample = ToDto(e.s, e.a);
                return dto;
            }).ToList();
        }

        /// <summary>
        /// Returns non-void tests whose DateCollected lies in from..to, both bounds inclusive. They
        /// are narrowed by a trimmed, exact supply number and by test type when given, and by the
        /// archives that ArchiveService.Search matches for crteria. The result is one page, newest
        /// first, with total set through the ref parameter.
        /// </summary>
        public IList<BloodTestResultDTO> GetTestResultList(string crteria, DateTime from, DateTime to, int offset, int limit, ref int total, string supplySn,
            SampleTestTypeEnum? testType)
        {
            using (var db = NewContext())
            {
                var tests = db.BloodTestResults.Where(t => t.Status != AvailableOrNotEnum.作废 && t.DateCollected >= @from && t.DateCollected <= to);
                if (!string.IsNullOrWhiteSpace(supplySn)) { var sn = supplySn.Trim(); tests = tests.Where(t => t.SupplyNum == sn); }
                if (testType.HasValue) { var type = testType.Value; tests = tests.Where(t => t.TestType == type); }
                return Page(db, tests, ArchiveService.Search(db, crteria, null, null), offset, limit, out total);
            }
        }

        /// <summary>The tests from..to that wait for review, of the type and result when given.</summary>
        public IList<BloodTestResultDTO> GetBatchTestResultList(DateTime from, DateTime to, int offset, int limit, SampleTestTypeEnum? testType,
            TestResultEnum? result, out int total)
        {
            using (var db = NewContext())
            {
                // Only NotAvailable tests, the ones awaiting review, are listed. Every archive
                // qualifies, so db.Archives only serves the join.
                var tests = db.BloodTestResults.Where(t => t.Status == AvailableOrNotEnum.NotAvailable && t.DateCollected >= @from && t.DateCollected <= to);
                if (testType.HasValue) { var type = testType.Value; tests = tests.Where(t => t.TestType == type); }
                if (result.HasValue) { var r = result.Value; tests = tests.Where(t => t.Result == r); }
                return Page(db, tests, db.Archives, offset, limit, out total);
            }
        }

        /// <summary>A test that is not used yet may be deleted while its sample has no recheck (复检) besides it.</summary>
        public bool JudgeTestResultCanDelete(Guid sampleId, Guid id)
        {
            // Returns false when the test is missing or Used, or when another non-void ReCheck
            // exists on the sample. sampleId is not checked against the test's own sample, so the
            // caller must pass the matching pair.
            using (var db = NewContext())
                return db.BloodTestResults.Any(t => t.Id == id && !t.Used)
                       && !db.BloodTestResults.Any(t => t.SampleId == sampleId && t.Id != id && t.TestType == SampleTestTypeEnum.ReCheck && t.Status != AvailableOrNotEnum.作废);
        }

        /// <summary>A test that waits for review (待审查) may be modified, unless it is a recheck or used.</summary>
        public bool JudgeTestResultCanModify(Guid id, Guid sampleId)
        {
            // Everything is checked on one row: the test must belong to sampleId, be unused, not
            // be a ReCheck and have status NotAvailable. A reviewed, disabled or void test is
            // never modifiable.
            using (var db = NewContext())
                return db.BloodTestResults.Any(t => t.Id == id && t.SampleId == sampleId && !t.Used
                                                    && t.TestType != SampleTestTypeEnum.ReCheck && t.Status == AvailableOrNotEnum.NotAvailable);
        }

        /// <summary>
        /// Returns the sample's non-void tests in creation order, oldest first; the sample readers
        /// use it to attach their tests.
        /// </summary>
        private static IList<BloodTestResultDTO> Tests(PowerContext db, Guid sampleId) =>
            db.BloodTestResults.Where(t => t.SampleId == sampleId && t.Status != AvailableOrNotEnum.作废).OrderBy(t => t.Created).ToList()
                .Select(t => t.CopyTo(new BloodTestResultDTO())).ToList();

        /// <summary>The received sample with its archive and tests; SampleNotFoundException when there is none.</summary>
        public BloodSampleDTO GetRecievedSample(Guid sampleId)
        {
            using (var db = NewContext())
            {
                // Only a Received sample qualifies, so a sample that is not yet received or was
                // refused also throws.
                var s = db.BloodSamples.FirstOrDefault(e => e.Id == sampleId && e.SampleState == SampleStateEnum.Received) ?? throw new SampleNotFoundException(sampleId.ToString());
                // The archive lookup can find nothing, in which case ToDto gets null and leaves
                // the archive out.
                var dto = ToDto(s, db.Archives.Include("PersonalInfo").FirstOrDefault(a => a.Id == s.Archiveid));
                dto.BloodTestResults = Tests(db, s.Id);
                return dto;
            }
        }

        /// <summary>
        /// Same as GetSample(Guid): a sample in any state, with its archive and its non-void tests.
        /// </summary>
        public BloodSampleDTO TransferBloodSample(Guid id) => GetSample(id);

        /// <summary>The latest sample of the type with the supply (or sample) number, with its archive (and its registration
        /// as a BloodSampleRegistDTO); null when there is none.</summary>
        public BloodSampleDTO GetBloodSampleBySupplyNum(string supplyNum, SampleTypeEnum sampleType)
        {
            using (var db = NewContext())
            {
                // The one string is matched against both the supply number and the sample number;
                // among several hits the latest CollectDate wins.
                var s = db.BloodSamples.Where(e => (e.SupplyNum == supplyNum || e.SampleNum == supplyNum) && e.SampleType == sampleType)
                    .OrderByDescending(e => e.CollectDate).FirstOrDefault();
                if (s == null) return null;
                var archive = db.Archives.Include("PersonalInfo").FirstOrDefault(a => a.Id == s.Archiveid);
                var registration = db.Registrations.FirstOrDefault(r => r.Id == s.RegistrationId);
                // The registration part is added only when the sample's registration row exists;
                // otherwise a plain BloodSampleDTO is returned.
                var dto = registration == null ? new BloodSampleDTO() : new BloodSampleRegistDTO { Registration = RegistrationService.ToDto(registration, archive) };
                s.CopyTo(dto);
                dto.Archive = ArchiveService.ToDto(archive, false);
                return dto;
            }
        }

        /// <summary>
        /// Only protein samples are searched, and it throws where GetBloodSampleBySupplyNum would
        /// return null.
        /// </summary>
        public BloodSampleDTO GetSpepSample(string sampleNum) =>
            GetBloodSampleBySupplyNum(sampleNum, SampleTypeEnum.ProteinSample) ?? throw new SampleNotFoundException(sampleNum);

        /// <summary>
        /// Works like Page but for samples: an inner join with archives, total counted before
        /// paging, offset as a page index, and oldest CollectDate first.
        /// </summary>
        private static IList<BloodSampleDTO> Samples(PowerContext db, IQueryable<BloodSample> samples, int offset, int limit, out int total)
        {
            var q = from s in samples join a in db.Archives on s.Archiveid equals a.Id select new { s, a, a.PersonalInfo };
            total = q.Count();
            return q.OrderBy(e => e.s.CollectDate).Skip(offset * limit).Take(limit).ToList().Select(e => ToDto(e.s, e.a)).ToList();
        }

        /// <summary>The received exam and revisit samples collected from..to (now when not given) that have no test, oldest first.</summary>
        public IList<BloodSampleDTO> GetSamplesForBatchInputTest(DateTime from, DateTime? to, int offset, int limit, out int total)
        {
            // A missing upper bound becomes the current moment, so only samples collected up to
            // now are included.
            var until = to ?? DateTime.Now;
            using (var db = NewContext())
                return Samples(db, db.BloodSamples.Where(s => s.SampleState == SampleStateEnum.Received && s.CollectDate >= @from && s.CollectDate <= until
                    && (s.SampleType == SampleTypeEnum.Registration || s.SampleType == SampleTypeEnum.Revisit)
                    && !db.BloodTestResults.Any(t => t.SampleId == s.Id && t.Status != AvailableOrNotEnum.作废)), offset, limit, out total);
        }

        /// <summary>The received protein samples collected from..to that have no electrophoresis, oldest first.</summary>
        public IList<BloodSampleDTO> GetSpepSampleForBatchInput(DateTime from, DateTime to, int offset, int limit, out int total)
        {
            // Any BloodSpep row takes the sample off the list, whatever its result.
            using (var db = NewContext())
                return Samples(db, db.BloodSamples.Where(s => s.SampleState == SampleStateEnum.Received && s.SampleType == SampleTypeEnum.ProteinSample
                    && s.CollectDate >= @from && s.CollectDate <= to && !db.BloodSpeps.Any(b => b.SampleId == s.Id)), offset, limit, out total);
        }

        /// <summary>The samples collected from..to (see GetSampleList) with their tests.</summary>
        public IList<BloodSampleDTO> GetIntradayTestList(DateTime from, DateTime to, string supplySn, string sampleNum, int offset, int limit, out int total,
            SampleTypeEnum? sampleType, SampleTypeEnum exceptType)
        {
            // crteria and station are null and withArchive is true. A limit of 0 or less returns
            // every row, as GetSampleList defines.
            var samples = GetSampleList(from, to, null, supplySn, sampleNum, offset, limit, out total, true, sampleType, null, exceptType);
            // A second context loads the tests, with one query per sample of the page.
            using (var db = NewContext())
                foreach (var s in samples) s.BloodTestResults = Tests(db, s.Id);
            return samples;
        }

        /// <summary>Gives the test's registration (合格: Qualify) and the plasma of its supply number (合格: Qualified) its result;
        /// clear: takes it from them.</summary>
        private static void Apply(PowerContext db, BloodTestResult test, bool clear = false)
        {
            // Computed once from the test; when clear is set it is ignored and NotChecked is
            // written instead.
            var passed = Passed(test.Result);
            // id is what the rows get linked to: the test's own id, or null when clearing.
            Guid? id = clear ? (Guid?)null : test.Id;
            // The values are copied into locals before the queries, so the filters capture plain
            // values rather than the entity.
            var testId = test.Id;
            var registrationId = test.RegistrationId;
            var supplyNum = test.SupplyNum ?? "";
            // When clearing, a registration is touched only if it still points at this test, so a
            // registration linked to another test keeps its result. The plasma query below keeps
            // the same guard.
            foreach (var r in db.Registrations.Where(r => r.Id == registrationId && (!clear || r.BloodTestResultId == testId)).ToList())
            {
                r.BloodTestResultId = id;
                // Example: a Normal result gives Qualify, any non-passing result gives Failed, and
                // clear gives NotChecked.
                r.BloodTestResult = clear ? TestValidationResultEnum.NotChecked : passed ? TestValidationResultEnum.Qualify : TestValidationResultEnum.Failed;
                r.Updated = DateTime.Now;
            }
            // Every non-deleted plasma with the test's supply number is updated, not only the
            // first one found.
            foreach (var p in db.Plasmas.Where(p => p.SupplySn == supplyNum && !p.Deleted && (!clear || p.BloodTestResultId == testId)).ToList())
            {
                p.BloodTestResultId = id;
                // Plasma uses the enum's Qualified member where the registration above uses
                // Qualify.
                p.TestResult = clear ? TestValidationResultEnum.NotChecked : passed ? TestValidationResultEnum.Qualified : TestValidationResultEnum.Failed;
                p.Updated = DateTime.Now;
            }
        }

        /// <summary>
        /// Maps a test type to its duplicate exception. Correcte gives
        /// RevistTestDuplicatedException; Common and every type not listed give
        /// FirstBloodTestDuplicatedException.
        /// </summary>
        private static Exception Duplicated(SampleTestTypeEnum type)
        {
            switch (type)
            {
                case SampleTestTypeEnum.ReCheck: return new ReCheckTestDuplicatedException();
                case SampleTestTypeEnum.SpotCheck: return new SpotCheckTestDuplicatedException();
                case SampleTestTypeEnum.Correcte: return new RevistTestDuplicatedException();
                default: return new FirstBloodTestDuplicatedException();
            }
        }

        /// <summary>Saves a test of a received sample (one of each type a sample; the duplicate exception of the type when it has
        /// one, message "UPDATE" when that one still waits for review) with its consumables. An Available test gives the sample's
        /// registration and plasma its result at once.</summary>
        public bool CreateTestResult(BloodTestResultDTO dto, ref string message, string userName = null)
        {
            using (var db = NewContext())
            {
                // Tests can only be added to a Received sample.
                var sample = db.BloodSamples.FirstOrDefault(s => s.Id == dto.SampleId && s.SampleState == SampleStateEnum.Received)
                             ?? throw new SampleNotFoundException(dto.SampleId.ToString());
                // FirstTest and Common share one slot: a FirstTest is checked as Common, and a
                // Common test collides with an existing FirstTest. Example: a sample with a
                // non-void FirstTest rejects a new Common test with
                // FirstBloodTestDuplicatedException.
                var type = dto.TestType == SampleTestTypeEnum.FirstTest ? SampleTestTypeEnum.Common : dto.TestType;
                var same = db.BloodTestResults.FirstOrDefault(t => t.SampleId == sample.Id && t.Status != AvailableOrNotEnum.作废
                    && (t.TestType == type || (type == SampleTestTypeEnum.Common && t.TestType == SampleTestTypeEnum.FirstTest)));
                if (same != null)
                {
                    // message is a ref parameter, so the caller still sees UPDATE after catching
                    // the exception. A duplicate that is already Available leaves message
                    // unchanged.
                    if (same.Status == AvailableOrNotEnum.NotAvailable || same.Status == AvailableOrNotEnum.Disabled) message = "UPDATE";
                    throw Duplicated(type);
                }
                // The test's registration and supply number are taken from the sample, not from
                // the dto, so they always match the sample.
                var test = dto.CopyTo(new BloodTestResult());
                test.Id = Guid.NewGuid();
                // A sample without a registration gives Guid.Empty here.
                test.RegistrationId = sample.RegistrationId ?? Guid.Empty;
                test.SupplyNum = sample.SupplyNum;
                test.Doctor = test.Doctor ?? userName;
                // DateTime.MinValue means the dto left the date unset; an unset collection date
                // then takes the creation time.
                if (test.Created == DateTime.MinValue) test.Created = DateTime.Now;
                if (test.DateCollected == DateTime.MinValue) test.DateCollected = test.Created;
                test.Updated = DateTime.Now;
                db.BloodTestResults.Add(test);
                if (dto.Consumables != null)
                {
                    // The consumables are copied with QuickCheckResultId named to CopyTo, and they
                    // get their own id pointing at the new test.
                    var consumables = dto.Consumables.CopyTo(new BloodTestConsumables(), "QuickCheckResultId");
                    consumables.Id = Guid.NewGuid();
                    consumables.BloodTestResultId = test.Id;
                    db.BloodTestConsumables.Add(consumables);
                }
                // Only a test saved as Available is applied now; a pending test waits for
                // UpdateTestResult with validate.
                if (test.Status == AvailableOrNotEnum.Available) Apply(db, test);
                // The test, its consumables and any changes from Apply are all written by this
                // single SaveChanges.
                return db.SaveChanges() > 0;
            }
        }

        /// <summary>Saves the test's items (its plasma type and titres too when allowOtherProject; only these when isSpecial).
        /// validate: reviews it (Available), which gives its registration and plasma its result.</summary>
        public bool UpdateTestResult(BloodTestResultDTO dto, BloodSampleDTO sample, bool validate, bool allowOtherProject, bool isSpecial = false)
        {
            using (var db = NewContext())
            {
                // A missing test throws rather than returning false.
                var test = db.BloodTestResults.FirstOrDefault(t => t.Id == dto.Id) ?? throw new SampleTestResultNotFoundException(dto.Id.ToString());
                // The listed names cover the identity, state and print fields together with the
                // plasma type and titres; isSpecial skips this general copy altogether.
                if (!isSpecial)
                    dto.CopyTo(test, "Id", "SampleId", "RegistrationId", "SupplyNum", "TestType", "Created", "Status", "Used", "ExpiredDate",
                        "PrintDate", "PrintOperator", "PlasmaType", "Titre", "TenaneTitre");
                // UpdateTestResultBySpecial arrives here with isSpecial set, so for it only these
                // three fields change.
                if (allowOtherProject || isSpecial)
                {
                    test.PlasmaType = dto.PlasmaType;
                    test.Titre = dto.Titre;
                    test.TenaneTitre = dto.TenaneTitre;
                }
                test.Updated = DateTime.Now;
                // Status is among the names withheld from the copy, so only validate can make a
                // test Available. A test that is already Available is re-applied on every edit, so
                // a changed Result reaches its registration and plasma.
                if (validate) test.Status = AvailableOrNotEnum.Available;
                if (test.Status == AvailableOrNotEnum.Available) Apply(db, test);
                return db.SaveChanges() > 0;
            }
        }

        /// <summary>
        /// Writes only PlasmaType, Titre and TenaneTitre, without review.
        /// </summary>
        public bool UpdateTestResultBySpecial(BloodTestResultDTO dto) => UpdateTestResult(dto, null, false, false, true);

        /// <summary>Removes the test and its consumables (physical), or voids it; its registration and plasma lose it.</summary>
        public bool DeleteTestInfoById(Guid id, bool physical)
        {
            using (var db = NewContext())
            {
                // A missing test returns false.
                var test = db.BloodTestResults.FirstOrDefault(t => t.Id == id);
                if (test == null) return false;
                if (physical)
                {
                    // The consumables are removed together with the test, so no consumables row is
                    // left pointing at it.
                    db.BloodTestConsumables.RemoveRange(db.BloodTestConsumables.Where(c => c.BloodTestResultId == id));
                    db.BloodTestResults.Remove(test);
                }
                else test.Status = AvailableOrNotEnum.作废;
                // Apply still reads the removed entity's in-memory values. With clear set, it
                // unlinks only registration and plasma rows that point at this test.
                Apply(db, test, true);
                return db.SaveChanges() > 0;
            }
        }

        /// <summary>The sample's tests that may still be voided (报废): not void and not used.</summary>
        public int GetScrapCount(Guid sampleId)
        {
            // Void tests and used tests are both left out of the count.
            using (var db = NewContext())
                return db.BloodTestResults.Count(t => t.SampleId == sampleId && t.Status != AvailableOrNotEnum.作废 && !t.Used);
        }

        /// <summary>The test's consumables; SampleTestResultNotFoundException when none.</summary>
        public BloodTestConsumablesDTO GetBloodTestConsumables(Guid bloodTestResultId)
        {
            using (var db = NewContext())
                return db.BloodTestConsumables.FirstOrDefault(e => e.BloodTestResultId == bloodTestResultId).CopyTo(new BloodTestConsumablesDTO())
                       ?? throw new SampleTestResultNotFoundException(bloodTestResultId.ToString());
        }

        /// <summary>
        /// Delegates to QuickCheckResultService under the same user.
        /// </summary>
        public bool UpdateBloodTestConsumables(BloodTestConsumablesDTO dto) => new QuickCheckResultService(UserId).UpdateBloodTestConsumables(dto);
    }
}
