/*
 * Keeps the queue of archives that owe a revisit sample: Create adds an entry with a temporary
 * supply number, and Update later links the entry to its blood sample. Reads map each entry
 * through ToDto, which attaches the archive DTO and, when the entry has a sample, that sample with
 * its test results. The list pages the entries of the archives matched by ArchiveService.Search,
 * newest first, and the single read returns an archive's latest entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALNELIA.Database;
using CALNELIA.Database.Entity;
using CALNELIA.DTO.Plasma.BloodSampleMgmt;
using CALNELIA.DTO.Plasma.RevisitSampleManage;
using CALNELIA.Utility.Exception;

namespace CALNELIA.Service.Plasma
{
    public interface ITempBloodSampleService
    {
        IList<TempBloodSampleDTO> GetTempBloodSampleList(string crteria, int offset, int limit, out int total);
        TempBloodSampleDTO GetTempBloodSampleByArchiveIdLast(Guid archiveId);
        bool CreateTempBloodSample(TempBloodSampleDTO dto);
        bool UpdateTempBloodSample(TempBloodSampleDTO dto);
    }

    /// <summary>The queue of donors who owe a revisit sample (回访血样); each entry gets the sample once it is taken.</summary>
    public class TempBloodSampleService : ServiceBase, ITempBloodSampleService
    {
        public TempBloodSampleService(Guid userId) : base(userId) { }

        /// <summary>
        /// a may be null, and then Archive stays null and the sample is built without an archive;
        /// each call runs up to two more queries, so a page of n entries costs up to 2n of them.
        /// </summary>
        private static TempBloodSampleDTO ToDto(PowerContext db, TempBloodSample t, Archive a)
        {
            var dto = t.CopyTo(new TempBloodSampleDTO());
            dto.Archive = a == null ? null : ArchiveService.ToDto(a, false);
            // A null SampleId means the sample is not taken yet; a SampleId with no matching row
            // also leaves Sample unset.
            var sample = t.SampleId.HasValue ? db.BloodSamples.FirstOrDefault(s => s.Id == t.SampleId.Value) : null;
            if (sample != null)
            {
                dto.Sample = SamplingService.ToDto(sample, a);
                // Results are listed oldest first.
                dto.Sample.BloodTestResults = db.BloodTestResults.Where(r => r.SampleId == sample.Id).OrderBy(r => r.Created).ToList()
                    .Select(r => r.CopyTo(new BloodTestResultDTO())).ToList();
            }
            return dto;
        }

        /// <summary>One page of the entries of the matching archives (ID number, plasma card ...), newest first.</summary>
        public IList<TempBloodSampleDTO> GetTempBloodSampleList(string crteria, int offset, int limit, out int total)
        {
            using (var db = NewContext())
            {
                // The inner join drops entries whose archive does not match crteria.
                var q = from t in db.TempBloodSamples
                        join a in ArchiveService.Search(db, crteria, null, null) on t.ArchiveId equals a.Id
                        select new { t, a, a.PersonalInfo };
                total = q.Count();
                // offset is a page index (offset 1, limit 20 skips 20 rows); ToList runs first
                // because ToDto queries db for each entry.
                return q.OrderByDescending(e => e.t.Created).Skip(offset * limit).Take(limit).ToList().Select(e => ToDto(db, e.t, e.a)).ToList();
            }
        }

        /// <summary>The archive's latest entry with its sample and the sample's tests; null when none.</summary>
        public TempBloodSampleDTO GetTempBloodSampleByArchiveIdLast(Guid archiveId)
        {
            using (var db = NewContext())
            {
                // Only the newest entry by Created is returned; older entries stay in the table.
                var t = db.TempBloodSamples.Where(e => e.ArchiveId == archiveId).OrderByDescending(e => e.Created).FirstOrDefault();
                // When the archive row is missing, the entry is still returned with no Archive.
                return t == null ? null : ToDto(db, t, db.Archives.Include("PersonalInfo").FirstOrDefault(a => a.Id == archiveId));
            }
        }

        /// <summary>Queues the archive; the entry's temporary supply number is its plasma card (or archive code) and the day.</summary>
        public bool CreateTempBloodSample(TempBloodSampleDTO dto)
        {
            using (var db = NewContext())
            {
                // An unknown archive throws ArchiveNotFoundException rather than returning false.
                var archive = db.Archives.FirstOrDefault(a => a.Id == dto.ArchiveId) ?? throw new ArchiveNotFoundException(dto.ArchiveId.ToString());
                // TempSupplyNum is PlasmaCard, or ArchiveCode when the card is null, then "R" and
                // the local day as yyMMdd; for example, card P123 gives P123R followed by six
                // digits.
                db.TempBloodSamples.Add(new TempBloodSample
                {
                    Id = Guid.NewGuid(), ArchiveId = archive.Id, SampleId = dto.SampleId,
                    TempSupplyNum = (archive.PlasmaCard ?? archive.ArchiveCode) + "R" + DateTime.Now.ToString("yyMMdd"),
                    Created = DateTime.Now, Creator = UserId, Updated = DateTime.Now, Updater = UserId
                });
                return db.SaveChanges() > 0;
            }
        }

        /// <summary>Links the entry to its sample.</summary>
        public bool UpdateTempBloodSample(TempBloodSampleDTO dto)
        {
            using (var db = NewContext())
            {
                var t = db.TempBloodSamples.FirstOrDefault(e => e.Id == dto.Id);
                if (t == null) return false;
                // Only SampleId and the update stamps change, and a null dto.SampleId unlinks the
                // sample.
                t.SampleId = dto.SampleId;
                t.Updated = DateTime.Now;
                t.Updater = UserId;
                return db.SaveChanges() > 0;
            }
        }
    }
}
