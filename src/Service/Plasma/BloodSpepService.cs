/*
 * Reads and writes serum protein electrophoresis records for donor samples, and each call opens
 * its own context through NewContext. When a sample or archive has several records, the reads take
 * the newest by Created. The paged listing here and the per-archive history in the History partial
 * both build their rows through Row, which gathers the sample, its registration, its archive and
 * its latest record. CreateSpep ties a new record to its sample's archive and supply number.
 * UpdateBloodSpep rewrites only the result and checker fields.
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

namespace CALNELIA.Service.Plasma
{
    public partial interface IBloodSpepService
    {
        BloodSpepDTO GetLastBloodSpepByArchiveId(Guid archiveId, DateTime? before = null, bool earlier = false);
        BloodSpepDTO GetSpepBySampleId(Guid sampleId);
        IList<BloodsampleSpepDTO> GetSpepsOldPlay(string crteria, string sampleNum, DateTime from, DateTime to, int offset, int limit, out int total,
            string supplySn, string station);
        bool CreateSpep(BloodSpepDTO dto);
        bool UpdateBloodSpep(BloodSpepDTO dto);
    }

    /// <summary>The serum protein electrophoresis (蛋白电泳) of the donors' samples.</summary>
    public partial class BloodSpepService : ServiceBase, IBloodSpepService
    {
        public BloodSpepService(Guid userId) : base(userId) { }

        /// <summary>The archive's latest electrophoresis with its sample, made up to before (earlier: before it) when given;
        /// NotFoundException when none.</summary>
        public BloodSpepDTO GetLastBloodSpepByArchiveId(Guid archiveId, DateTime? before = null, bool earlier = false)
        {
            using (var db = NewContext())
            {
                var q = db.BloodSpeps.Where(b => b.ArchiveId == archiveId);
                if (before.HasValue)
                {
                    var at = before.Value;
                    // With earlier set the bound is strict: given before 10:00 and a record
                    // created at 10:00, that record is returned only when earlier is false.
                    q = earlier ? q.Where(b => b.Created < at) : q.Where(b => b.Created <= at);
                }
                // Ordering by Created descending before FirstOrDefault makes the latest qualifying
                // record the one returned.
                var spep = q.OrderByDescending(b => b.Created).FirstOrDefault().CopyTo(new BloodSpepDTO()) ?? throw new NotFoundException(archiveId.ToString());
                // The sample is fetched by the record's own SampleId, so it is the exact sample
                // the record was made from, not just any sample of the archive.
                spep.Sample = db.BloodSamples.FirstOrDefault(e => e.Id == spep.SampleId).CopyTo(new BloodSampleDTO());
                return spep;
            }
        }

        /// <summary>The electrophoresis of the sample, with it and its archive; SampleNotFoundException when none.</summary>
        public BloodSpepDTO GetSpepBySampleId(Guid sampleId)
        {
            using (var db = NewContext())
            {
                // Several records can exist for one sample; the newest by Created is the one
                // returned.
                var spep = db.BloodSpeps.Where(b => b.SampleId == sampleId).OrderByDescending(b => b.Created).FirstOrDefault()
                    .CopyTo(new BloodSpepDTO()) ?? throw new SampleNotFoundException(sampleId.ToString());
                var sample = db.BloodSamples.FirstOrDefault(e => e.Id == sampleId);
                // If the sample row is gone, the record is still returned with Sample null;
                // otherwise the sample is mapped together with its archive and PersonalInfo.
                spep.Sample = sample == null ? null : SamplingService.ToDto(sample, db.Archives.Include("PersonalInfo").FirstOrDefault(a => a.Id == sample.Archiveid));
                return spep;
            }
        }

        /// <summary>One page of the protein samples collected from..to of the matching archives (of the sample and supply number
        /// when given), newest first, each with its registration (an empty one when it has none) and its electrophoresis.</summary>
        public IList<BloodsampleSpepDTO> GetSpepsOldPlay(string crteria, string sampleNum, DateTime from, DateTime to, int offset, int limit, out int total,
            string supplySn, string station)
        {
            using (var db = NewContext())
            {
                // Only samples of archives returned by ArchiveService.Search for crteria and
                // station are listed; both collection-date bounds are inclusive and, unlike the
                // history query, required.
                var q = from s in db.BloodSamples
                        join a in ArchiveService.Search(db, crteria, null, station) on s.Archiveid equals a.Id
                        where s.SampleType == SampleTypeEnum.ProteinSample && s.CollectDate >= @from && s.CollectDate <= to
                        select new { s, a, a.PersonalInfo };
                // Blank sample and supply filters are skipped; given ones are trimmed and matched
                // exactly.
                if (!string.IsNullOrWhiteSpace(sampleNum)) { var n = sampleNum.Trim(); q = q.Where(e => e.s.SampleNum == n); }
                if (!string.IsNullOrWhiteSpace(supplySn)) { var sn = supplySn.Trim(); q = q.Where(e => e.s.SupplyNum == sn); }
                // total counts every match before paging, so the caller can size its pager.
                total = q.Count();
                // offset is a page number: offset 2 with limit 20 skips 40 rows. ToList runs the
                // SQL before Row issues its own per-row queries.
                return q.OrderByDescending(e => e.s.CollectDate).Skip(offset * limit).Take(limit).ToList().Select(e => Row(db, e.s, e.a)).ToList();
            }
        }

        /// <summary>
        /// Builds one listing row on the caller's open context. It loads the registration only when
        /// RegistrationId is set and uses an empty RegistrationDTO otherwise. It copies the
        /// sample's fields onto the DTO, attaches the archive DTO and adds the sample's newest
        /// electrophoresis.
        /// </summary>
        private static BloodsampleSpepDTO Row(PowerContext db, BloodSample s, Archive a)
        {
            var registration = s.RegistrationId.HasValue ? db.Registrations.FirstOrDefault(r => r.Id == s.RegistrationId.Value) : null;
            var sample = new BloodSampleRegistDTO { Registration = registration == null ? new RegistrationDTO() : RegistrationService.ToDto(registration, a) };
            s.CopyTo<BloodSampleDTO>(sample);
            sample.Archive = ArchiveService.ToDto(a, false);
            var spep = db.BloodSpeps.Where(b => b.SampleId == s.Id).OrderByDescending(b => b.Created).FirstOrDefault().CopyTo(new BloodSpepDTO());
            // A sample with no electrophoresis yet still gives a row, with SpepResult null;
            // otherwise the record's Sample points back to the same DTO.
            if (spep != null) spep.Sample = sample;
            return new BloodsampleSpepDTO { Sample = sample, SpepResult = spep };
        }

        /// <summary>Saves the electrophoresis of the sample (of its archive and supply number); SampleNotFoundException when
        /// there is no such sample.</summary>
        public bool CreateSpep(BloodSpepDTO dto)
        {
            using (var db = NewContext())
            {
                var sample = db.BloodSamples.FirstOrDefault(s => s.Id == dto.SampleId) ?? throw new SampleNotFoundException(dto.SampleId.ToString());
                // ArchiveId and SupplySn are set from the sample after the copy, overriding
                // whatever the DTO carried, so the record always matches its sample.
                var spep = dto.CopyTo(new BloodSpep());
                spep.Id = Guid.NewGuid();
                spep.ArchiveId = sample.Archiveid;
                spep.SupplySn = sample.SupplyNum;
                // An unset Created (DateTime.MinValue) becomes now, and an unset CheckDate then
                // falls back to Created, so these two lines must stay in this order.
                if (spep.Created == DateTime.MinValue) spep.Created = DateTime.Now;
                if (spep.CheckDate == DateTime.MinValue) spep.CheckDate = spep.Created;
                spep.Updated = DateTime.Now;
                db.BloodSpeps.Add(spep);
                return db.SaveChanges() > 0;
            }
        }

        /// <summary>Changes the result, value, code and checker of the electrophoresis.</summary>
        public bool UpdateBloodSpep(BloodSpepDTO dto)
        {
            using (var db = NewContext())
            {
                var spep = db.BloodSpeps.FirstOrDefault(b => b.Id == dto.Id);
                // A missing record yields false rather than an exception, unlike the reads above.
                if (spep == null) return false;
                spep.SpepResult = dto.SpepResult;
                spep.SpepNum = dto.SpepNum;
                spep.SpepCode = dto.SpepCode;
                spep.CheckDate = dto.CheckDate;
                spep.CheckDoc = dto.CheckDoc;
                spep.CheckBranch = dto.CheckBranch;
                // ArchiveId, SampleId, SupplySn and Created are not touched here; only the fields
                // listed above and Updated change.
                spep.Updated = DateTime.Now;
                return db.SaveChanges() > 0;
            }
        }
    }
}
