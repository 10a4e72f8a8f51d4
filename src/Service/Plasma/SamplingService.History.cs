/*
 * Reads an archive's history: its tests, each joined with its sample and registration, and its
 * samples of one type. Each list can be bounded by a collection date and is returned newest first.
 * Both queries run in the database and are materialised before mapping, so CopyTo, ToDto and Sign
 * run in memory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALNELIA.DTO.Plasma.BloodSampleMgmt;
using CALNELIA.Utility.Enum;

namespace CALNELIA.Service
{
    public partial interface ISamplingService
    {
        IList<BloodTestResultDTO> GetTestResultListByArchiveId(Guid archiveId, DateTime? from, DateTime? to);
        IList<BloodSampleDTO> GetSamplesByArchiveIdAndSampleType(Guid archiveId, SampleTypeEnum sampleType, DateTime? from, DateTime? to);
    }
}

namespace CALNELIA.Service.Plasma
{
    public partial class SamplingService
    {
        /// <summary>
        /// Any value other than Negative maps to Positive, including a weak positive; each test's
        /// four infection flags are set this way.
        /// </summary>
        private static ExtraResultInterfaceEnum Sign(TestItemResultEnum item) =>
            item == TestItemResultEnum.Negative ? ExtraResultInterfaceEnum.Negative : ExtraResultInterfaceEnum.Positive;

        /// <summary>The tests (void ones too) of the archive's samples collected from..to (each bound only when given), newest
        /// first, each with its sample and the sample's registration.</summary>
        public IList<BloodTestResultDTO> GetTestResultListByArchiveId(Guid archiveId, DateTime? from, DateTime? to)
        {
            using (var db = NewContext())
            {
                // These are inner joins, so a test whose sample or registration row is absent is
                // dropped, for example one whose RegistrationId was left as Guid.Empty. Void tests
                // are kept.
                var q = from t in db.BloodTestResults
                        join s in db.BloodSamples on t.SampleId equals s.Id
                        join r in db.Registrations on t.RegistrationId equals r.Id
                        where s.Archiveid == archiveId
                        select new { t, s, r };
                // The bounds are copied into plain locals so the filters capture a DateTime. Both
                // bounds are inclusive and apply to the test's DateCollected, not to the sample's
                // date.
                if (from.HasValue) { var f = from.Value; q = q.Where(e => e.t.DateCollected >= f); }
                if (to.HasValue) { var x = to.Value; q = q.Where(e => e.t.DateCollected <= x); }
                return q.OrderByDescending(e => e.t.DateCollected).ToList().Select(e =>
                {
                    var dto = e.t.CopyTo(new BloodTestResultDTO());
                    // The sample part is a BloodSampleRegistDTO that carries the registration; the
                    // sample's own fields are then copied into it as a BloodSampleDTO.
                    dto.BloodSample = new BloodSampleRegistDTO { Registration = RegistrationService.ToDto(e.r) };
                    e.s.CopyTo<BloodSampleDTO>(dto.BloodSample);
                    dto.Hbv = Sign(e.t.HBsAg);
                    dto.Hcv = Sign(e.t.HCVAb);
                    dto.Hiv = Sign(e.t.HIVAb);
                    dto.Trep = Sign(e.t.Syphilis);
                    return dto;
                }).ToList();
            }
        }

        /// <summary>The archive's samples of the type collected from..to (each bound only when given), newest first.</summary>
        public IList<BloodSampleDTO> GetSamplesByArchiveIdAndSampleType(Guid archiveId, SampleTypeEnum sampleType, DateTime? from, DateTime? to)
        {
            using (var db = NewContext())
            {
                // Samples of every state are included.
                var q = db.BloodSamples.Where(s => s.Archiveid == archiveId && s.SampleType == sampleType);
                if (from.HasValue) { var f = from.Value; q = q.Where(s => s.CollectDate >= f); }
                if (to.HasValue) { var t = to.Value; q = q.Where(s => s.CollectDate <= t); }
                return q.OrderByDescending(s => s.CollectDate).ToList().Select(s => ToDto(s)).ToList();
            }
        }
    }
}
