/*
 * Handles the collecting side of donors' blood samples: reading them by archive, id or number,
 * paged lists, creating exam, revisit and protein samples, and receiving or refusing them. Each
 * public method opens its own context through NewContext, and a method that writes saves before
 * that context is disposed. ReceiveSample and BatchReceiveSamples only act on NotReceived samples,
 * while the lab methods of this class only accept Received ones. ToDto converts a sample and
 * attaches its archive when given, and the sample readers attach tests through the shared Tests
 * helper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALNELIA.Database;
using CALNELIA.Database.Entity;
using CALNELIA.DTO.Plasma.BloodSampleMgmt;
using CALNELIA.Utility.Enum;
using CALNELIA.Utility.Exception;

namespace CALNELIA.Service
{
    public partial interface ISamplingService
    {
        BloodSampleDTO GetLastSample(Guid archiveId);
        BloodTestResultDTO GetLastTestResult(Guid archiveId);
        IList<BloodSampleDTO> GetSampleList(DateTime? from, DateTime? to, string crteria, string supplySn, string sampleNum, int offset, int limit,
            out int total, bool withArchive, SampleTypeEnum? sampleType, string station, SampleTypeEnum exceptType);
        IList<BloodSampleDTO> GetSpepSampleList(DateTime from, DateTime to, string crteria, int offset, int limit, out int total, bool withArchive, string station);
        IList<BloodSampleDTO> GetSamplesForBatchReceiveSample(DateTime from, DateTime to, SampleTypeEnum? sampleType);
        IList<BloodSampleDTO> GetSampleByArchiveId(Guid archiveId);
        BloodSampleDTO GetSample(Guid id);
        BloodSampleDTO GetSpepSample(Guid id);
        BloodSampleDTO GetLastSampleSpep(Guid archiveId, DateTime? before = null);
        BloodSampleDTO GetRecievedSample(string supplyNum);
        BloodTestResultDTO GetTestResultBySampleId(Guid sampleId);
        BloodTestResultDTO GetTestResult(Guid id);
        bool HasBloodSampleToday(Guid archiveId);
        bool CanCreateRevisitSample(Guid archiveId);
        bool HasRevisitSampleNotReceive(Guid archiveId);
        bool HasPositiveResult(Guid archiveId);
        BloodSampleDTO CreateSample(BloodSampleDTO dto);
        BloodSampleDTO CreateSpepSample(BloodSampleDTO dto);
        bool ReceiveSample(BloodSampleDTO dto);
        bool BatchReceiveSamples(BatchReceiveSampleDTO dto);
    }
}

namespace CALNELIA.Service.Plasma
{
    /// <summary>The donors' blood samples (collected, then received or refused) and their lab tests.</summary>
    public partial class SamplingService : ServiceBase, ISamplingService
    {
        /// <summary>
        /// The user id goes to ServiceBase; UserId is later passed on to the other services this
        /// class creates.
        /// </summary>
        public SamplingService(Guid userId) : base(userId) { }

        /// <summary>
        /// Copies the sample's fields into a new DTO. The archive is converted only when one is
        /// given, so callers without an archive pass nothing.
        /// </summary>
        internal static BloodSampleDTO ToDto(BloodSample s, Archive a = null)
        {
            var dto = s.CopyTo(new BloodSampleDTO());
            if (a != null) dto.Archive = ArchiveService.ToDto(a, false);
            return dto;
        }

        /// <summary>The archive's latest sample; NotFoundException when none.</summary>
        public BloodSampleDTO GetLastSample(Guid archiveId)
        {
            // Returns the latest sample by CollectDate, without its archive or tests.
            using (var db = NewContext())
                return db.BloodSamples.Where(s => s.Archiveid == archiveId).OrderByDescending(s => s.CollectDate).FirstOrDefault()
                    .CopyTo(new BloodSampleDTO()) ?? throw new NotFoundException(archiveId.ToString());
        }

        /// <summary>The latest test (not void) of the archive's samples, with its sample;
        /// SampleTestResultNotFoundException when none.</summary>
        public BloodTestResultDTO GetLastTestResult(Guid archiveId)
        {
            using (var db = NewContext())
            {
                // Ordered by creation time, not by test date, so a test entered later wins even
                // when its DateCollected is older.
                var last = (from t in db.BloodTestResults
                            join s in db.BloodSamples on t.SampleId equals s.Id
                            where s.Archiveid == archiveId && t.Status != AvailableOrNotEnum.作废
                            orderby t.Created descending
                            select new { t, s }).FirstOrDefault() ?? throw new SampleTestResultNotFoundException(archiveId.ToString());
                var dto = last.t.CopyTo(new BloodTestResultDTO());
                // The sample is returned without its archive.
                dto.Sample = last.s.CopyTo(new BloodSampleDTO());
                return dto;
            }
        }

        /// <summary>The samples (with their archives) of the archives that match the criteria and station,
        /// collected from..to when given; newest first, one page when limit is above 0.</summary>
        public IList<BloodSampleDTO> GetSampleList(DateTime? from, DateTime? to, string crteria, string supplySn, string sampleNum, int offset, int limit,
            out int total, bool withArchive, SampleTypeEnum? sampleType, string station, SampleTypeEnum exceptType)
        {
            using (var db = NewContext())
            {
                // The archive search with crteria and station is joined in even when withArchive
                // is false, so those filters always apply. exceptType is always excluded, and
                // samples without a matching archive drop out.
                var q = from s in db.BloodSamples
                        join a in ArchiveService.Search(db, crteria, null, station) on s.Archiveid equals a.Id
                        where s.SampleType != exceptType
                        select new { s, a, a.PersonalInfo };
                // Each filter is added only when given. The date bounds are inclusive, and the
                // numbers are trimmed and matched exactly.
                if (from.HasValue) { var f = from.Value; q = q.Where(e => e.s.CollectDate >= f); }
                if (to.HasValue) { var t = to.Value; q = q.Where(e => e.s.CollectDate <= t); }
                if (!string.IsNullOrWhiteSpace(supplySn)) { var sn = supplySn.Trim(); q = q.Where(e => e.s.SupplyNum == sn); }
                if (!string.IsNullOrWhiteSpace(sampleNum)) { var n = sampleNum.Trim(); q = q.Where(e => e.s.SampleNum == n); }
                if (sampleType.HasValue) { var type = sampleType.Value; q = q.Where(e => e.s.SampleType == type); }
                // total counts every match before paging.
                total = q.Count();
                q = q.OrderByDescending(e => e.s.CollectDate);
                // offset is a page index: offset 1 with limit 10 returns rows 11 to 20. A limit of
                // 0 or less returns every row.
                if (limit > 0) q = q.Skip(offset * limit).Take(limit);
                // The archive is always loaded but attached only when withArchive is set.
                return q.ToList().Select(e => ToDto(e.s, withArchive ? e.a : null)).ToList();
            }
        }

        /// <summary>
        /// With sampleType ProteinSample, excluding TestHB removes nothing, so the result is the
        /// protein samples collected from..to, newest first.
        /// </summary>
        public IList<BloodSampleDTO> GetSpepSampleList(DateTime from, DateTime to, string crteria, int offset, int limit, out int total, bool withArchive, string station) =>
            GetSampleList(from, to, crteria, null, null, offset, limit, out total, withArchive, SampleTypeEnum.ProteinSample, station, SampleTypeEnum.TestHB);

        /// <summary>The samples collected from..to (of the type when given) that are not received yet, oldest first.</summary>
        public IList<BloodSampleDTO> GetSamplesForBatchReceiveSample(DateTime from, DateTime to, SampleTypeEnum? sampleType)
        {
            using (var db = NewContext())
            {
                // Only NotReceived samples that have a matching archive are returned, with
                // inclusive dates, every row and no paging, oldest first.
                var q = from s in db.BloodSamples
                        join a in db.Archives on s.Archiveid equals a.Id
                        where s.SampleState == SampleStateEnum.NotReceived && s.CollectDate >= @from && s.CollectDate <= to
                        select new { s, a, a.PersonalInfo };
                if (sampleType.HasValue) { var type = sampleType.Value; q = q.Where(e => e.s.SampleType == type); }
                return q.OrderBy(e => e.s.CollectDate).ToList().Select(e => ToDto(e.s, e.a)).ToList();
            }
        }

        /// <summary>
        /// Returns all of the archive's samples of every type and state, oldest first, without the
        /// archive.
        /// </summary>
        public IList<BloodSampleDTO> GetSampleByArchiveId(Guid archiveId)
        {
            using (var db = NewContext())
                return db.BloodSamples.Where(s => s.Archiveid == archiveId).OrderBy(s => s.CollectDate).ToList().Select(s => ToDto(s)).ToList();
        }

        /// <summary>The sample with its archive and tests; SampleNotFoundException when there is none.</summary>
        public BloodSampleDTO GetSample(Guid id)
        {
            using (var db = NewContext())
            {
                // Any state is accepted here, whereas GetRecievedSample(Guid) requires Received.
                var s = db.BloodSamples.FirstOrDefault(e => e.Id == id) ?? throw new SampleNotFoundException(id.ToString());
                var dto = ToDto(s, db.Archives.Include("PersonalInfo").FirstOrDefault(a => a.Id == s.Archiveid));
                // Tests leaves out void tests.
                dto.BloodTestResults = Tests(db, s.Id);
                return dto;
            }
        }

        /// <summary>
        /// Loads the sample as GetSample does, tests included, and throws the same exception when
        /// it is not a protein sample.
        /// </summary>
        public BloodSampleDTO GetSpepSample(Guid id)
        {
            var sample = GetSample(id);
            return sample.SampleType == SampleTypeEnum.ProteinSample ? sample : throw new SampleNotFoundException(id.ToString());
        }

        /// <summary>The archive's latest protein (SPEP) sample, collected up to before when given; SampleNotFoundException when none.</summary>
        public BloodSampleDTO GetLastSampleSpep(Guid archiveId, DateTime? before = null)
        {
            using (var db = NewContext())
            {
                // Without before there is no upper bound, since DateTime.MaxValue lets every
                // collection date through; a given bound is inclusive.
                var at = before ?? DateTime.MaxValue;
                return db.BloodSamples.Where(s => s.Archiveid == archiveId && s.SampleType == SampleTypeEnum.ProteinSample && s.CollectDate <= at)
                    .OrderByDescending(s => s.CollectDate).FirstOrDefault().CopyTo(new BloodSampleDTO()) ?? throw new SampleNotFoundException(archiveId.ToString());
            }
        }

        /// <summary>The latest received sample of the supply (or sample) number, with its archive and tests;
        /// SampleNotFoundException when there is none.</summary>
        public BloodSampleDTO GetRecievedSample(string supplyNum)
        {
            using (var db = NewContext())
            {
                // The string matches either the supply number or the sample number; among received
                // hits the latest CollectDate wins.
                var s = db.BloodSamples.Where(e => (e.SupplyNum == supplyNum || e.SampleNum == supplyNum) && e.SampleState == SampleStateEnum.Received)
                    .OrderByDescending(e => e.CollectDate).FirstOrDefault() ?? throw new SampleNotFoundException(supplyNum);
                var dto = ToDto(s, db.Archives.Include("PersonalInfo").FirstOrDefault(a => a.Id == s.Archiveid));
                // Unlike Tests, this list has no status filter, so void tests are included, oldest
                // first.
                dto.BloodTestResults = db.BloodTestResults.Where(t => t.SampleId == s.Id).OrderBy(t => t.Created).ToList()
                    .Select(t => t.CopyTo(new BloodTestResultDTO())).ToList();
                return dto;
            }
        }

        /// <summary>The sample's latest test that is not void; null when none.</summary>
        public BloodTestResultDTO GetTestResultBySampleId(Guid sampleId)
        {
            // Returns the latest test by creation time; a sample with only void tests gives no
            // result.
            using (var db = NewContext())
                return db.BloodTestResults.Where(t => t.SampleId == sampleId && t.Status != AvailableOrNotEnum.作废)
                    .OrderByDescending(t => t.Created).FirstOrDefault().CopyTo(new BloodTestResultDTO());
        }

        /// <summary>The test with its sample and the sample's archive; SampleTestResultNotFoundException when none.</summary>
        public BloodTestResultDTO GetTestResult(Guid id)
        {
            using (var db = NewContext())
            {
                // The sample lookup can miss, in which case Sample is null. An archive that can't
                // be found is left out by ToDto.
                var dto = db.BloodTestResults.FirstOrDefault(t => t.Id == id).CopyTo(new BloodTestResultDTO()) ?? throw new SampleTestResultNotFoundException(id.ToString());
                var sample = db.BloodSamples.FirstOrDefault(e => e.Id == dto.SampleId);
                dto.Sample = sample == null ? null : ToDto(sample, db.Archives.Include("PersonalInfo").FirstOrDefault(a => a.Id == sample.Archiveid));
                return dto;
            }
        }

        /// <summary>Whether a sample of any type or state was entered for the archive today.</summary>
        public bool HasBloodSampleToday(Guid archiveId)
        {
            // Created is compared with today's midnight, so any sample created from midnight on
            // counts, whatever its type or state.
            var today = DateTime.Today;
            using (var db = NewContext())
                return db.BloodSamples.Any(s => s.Archiveid == archiveId && s.Created >= today);
        }

        /// <summary>Plasma still in quarantine (检疫期) waits for a revisit sample of its donor.</summary>
        internal static IQueryable<Database.Entity.Plasma> Quarantined(PowerContext db) =>
            db.Plasmas.Where(p => !p.Deleted && p.QuarantineStatus == TestValidationResultEnum.NotChecked);

        /// <summary>
        /// True when the donor has plasma that is not deleted and whose QuarantineStatus is still
        /// NotChecked.
        /// </summary>
        public bool CanCreateRevisitSample(Guid archiveId)
        {
            using (var db = NewContext())
                return Quarantined(db).Any(p => p.ArchiveId == archiveId);
        }

        public bool HasRevisitSampleNotReceive(Guid archiveId)
        {
            // Only revisit samples still NotReceived count; received or refused ones don't.
            using (var db = NewContext())
                return db.BloodSamples.Any(s => s.Archiveid == archiveId && s.SampleType == SampleTypeEnum.Revisit && s.SampleState == SampleStateEnum.NotReceived);
        }

        /// <summary>Whether a test of the archive's samples found HBsAg, HCV, HIV or syphilis (weakly) positive.</summary>
        public bool HasPositiveResult(Guid archiveId)
        {
            // Void tests are ignored. Any item other than Negative counts, so one weak-positive
            // item is enough.
            using (var db = NewContext())
                return (from t in db.BloodTestResults
                        join s in db.BloodSamples on t.SampleId equals s.Id
                        where s.Archiveid == archiveId && t.Status != AvailableOrNotEnum.作废
                              && (t.HBsAg != TestItemResultEnum.Negative || t.HCVAb != TestItemResultEnum.Negative
                                  || t.HIVAb != TestItemResultEnum.Negative || t.Syphilis != TestItemResultEnum.Negative)
                        select t.Id).Any();
        }

        /// <summary>Saves a new sample of the archive. A sample of a registration takes its supply number; the exam
        /// sample (体检血样) takes it as its sample number too and becomes the registration's sample; other samples are
        /// numbered by type, plasma card (or archive code) and time. Returns it with its archive, as BloodSampleRegistDTO (with
        /// the registration) or BloodSampleRevisitDTO.</summary>
        public BloodSampleDTO CreateSample(BloodSampleDTO dto)
        {
            using (var db = NewContext())
            {
                // The archive must exist. Its PersonalInfo is included for the archive DTO
                // returned at the end.
                var archive = db.Archives.Include("PersonalInfo").FirstOrDefault(a => a.Id == dto.Archiveid) ?? throw new ArchiveNotFoundException(dto.Archiveid.ToString());
                // A registration id that matches no row leaves the sample without a registration
                // instead of failing.
                var registration = dto.RegistrationId.HasValue ? db.Registrations.FirstOrDefault(r => r.Id == dto.RegistrationId.Value) : null;
                var sample = dto.CopyTo(new BloodSample());
                sample.Id = Guid.NewGuid();
                sample.RegistrationId = registration?.Id;
                sample.SupplyNum = registration?.SupplyNum;
                // The registration's type takes precedence over the archive's plasma type.
                sample.PlasmaType = registration?.RegisterType ?? archive.PlasmaType;
                // Example: an exam sample with a registration is numbered with the supply number.
                // A revisit sample becomes R, plus the plasma card (or the archive code when the
                // card is null), plus the minute stamp in yyMMddHHmm form. Protein samples use S,
                // and every other sample uses B, including an exam sample without a registration.
                sample.SampleNum = registration != null && sample.SampleType == SampleTypeEnum.Registration
                    ? registration.SupplyNum
                    : (sample.SampleType == SampleTypeEnum.Revisit ? "R" : sample.SampleType == SampleTypeEnum.ProteinSample ? "S" : "B")
                      + (archive.PlasmaCard ?? archive.ArchiveCode) + DateTime.Now.ToString("yyMMddHHmm");
                // MinValue means the dto left Created unset.
                if (sample.Created == DateTime.MinValue) sample.Created = DateTime.Now;
                sample.Updated = DateTime.Now;
                // The link on the tracked registration is written by the same SaveChanges as the
                // new sample.
                if (registration != null && sample.SampleType == SampleTypeEnum.Registration) registration.BloodSampleId = sample.Id;
                db.BloodSamples.Add(sample);
                db.SaveChanges();

                // The returned type is chosen in order: Revisit first, even when there is a
                // registration, then a sample with a registration, otherwise a plain DTO.
                BloodSampleDTO result;
                if (sample.SampleType == SampleTypeEnum.Revisit) result = new BloodSampleRevisitDTO { RevistCollecter = sample.RevistCollecter };
                else if (registration != null)
                {
                    var r = RegistrationService.ToDto(registration, archive);
                    // The registration DTO shows the sample's plasma type.
                    r.PlasmaType = sample.PlasmaType;
                    result = new BloodSampleRegistDTO { Registration = r };
                }
                else result = new BloodSampleDTO();
                // Copied last, so the sample's fields, including its new id and number, fill
                // whichever DTO was chosen.
                sample.CopyTo(result);
                result.Archive = ArchiveService.ToDto(archive, false);
                return result;
            }
        }

        /// <summary>Saves a protein electrophoresis (SPEP) sample of the archive, at today's registration when there is one.</summary>
        public BloodSampleDTO CreateSpepSample(BloodSampleDTO dto)
        {
            var today = DateTime.Today;
            // Only today's registrations that are not canceled are candidates, and the one with
            // the latest collection time is taken. Without one the id is null, and CreateSample
            // makes an S-numbered sample without a registration.
            using (var db = NewContext())
                dto.RegistrationId = db.Registrations.Where(r => r.ArchiveId == dto.Archiveid && !r.IsCanceled && r.DateCollected >= today)
                    .OrderByDescending(r => r.DateCollected).Select(r => (Guid?)r.Id).FirstOrDefault();
            // The type is forced, so the new sample is a protein sample whatever the dto carried.
            // This context is already disposed when CreateSample opens its own.
            dto.SampleType = SampleTypeEnum.ProteinSample;
            return CreateSample(dto);
        }

        /// <summary>
        /// Shared by single and batch receiving. The state comes from the caller, so the same step
        /// also records a refusal; a missing date becomes now.
        /// </summary>
        private static void Receive(BloodSample sample, SampleStateEnum state, string receiver, string orgId, string deptId, string deptName, DateTime? date)
        {
            sample.SampleState = state;
            sample.Receiver = receiver;
            sample.ReceiveOrgId = orgId;
            sample.ReceiveDeptId = deptId;
            sample.ReceiveDeptName = deptName;
            sample.ReceiveDate = date ?? DateTime.Now;
            sample.Updated = DateTime.Now;
        }

        /// <summary>Receives (state Received) or refuses (Refused, with the reason) a sample that is not received yet.</summary>
        public bool ReceiveSample(BloodSampleDTO dto)
        {
            using (var db = NewContext())
            {
                var sample = db.BloodSamples.FirstOrDefault(s => s.Id == dto.Id);
                // Only a NotReceived sample can be received or refused; a missing or already
                // handled sample gives false.
                if (sample == null || sample.SampleState != SampleStateEnum.NotReceived) return false;
                Receive(sample, dto.SampleState, dto.Receiver, dto.ReceiveOrgId, dto.ReceiveDeptId, dto.ReceiveDeptName, dto.ReceiveDate);
                // The reason is copied whatever the new state is.
                sample.RejectedReason = dto.RejectedReason;
                return db.SaveChanges() > 0;
            }
        }

        /// <summary>Receives the samples together; none when one of them is missing or no longer waiting.</summary>
        public bool BatchReceiveSamples(BatchReceiveSampleDTO dto)
        {
            // Duplicate ids are removed first so they don't break the count comparison below; a
            // null list counts as empty.
            var ids = (dto.BloodSamples ?? new List<BloodSampleDTO>()).Select(s => s.Id).Distinct().ToList();
            using (var db = NewContext())
            {
                var samples = db.BloodSamples.Where(s => ids.Contains(s.Id) && s.SampleState == SampleStateEnum.NotReceived).ToList();
                // All or nothing: an empty list, or any id that is missing or not NotReceived,
                // returns false before anything changes.
                if (ids.Count == 0 || samples.Count != ids.Count) return false;
                // Every sample gets the same state, receiver, department and date; no rejected
                // reason is set here.
                foreach (var sample in samples)
                    Receive(sample, dto.SampleState, dto.Receiver, dto.ReceiveOrgId, dto.ReceiveDeptId, dto.ReceiveDeptName, dto.ReceiveDate);
                return db.SaveChanges() > 0;
            }
        }
    }
}
