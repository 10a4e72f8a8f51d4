/*
 * Reads a donor's history lists; each list is optionally bounded by a date, inclusive at both
 * ends, and sorted by that same date. Exams are reached by joining the archive's registrations,
 * while X-rays and medical records are filtered by their own ArchiveId. Each of the latter two
 * lists reads the archive once through ArchiveOf and attaches that one DTO to every row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALNELIA.DTO.Plasma;
using CALNELIA.DTO.Plasma.PhysicalInfo;

namespace CALNELIA.Service.Plasma
{
    public partial interface IPhysicalExaminationService
    {
        IList<PhysicalExamRecordDTO> GetPhysicalExamRecordsByArchiveId(Guid archiveId, DateTime? from = null, DateTime? to = null);
        IList<XRayRecordDTO> GetXRayRecordsByArchiveId(Guid archiveId, DateTime? from = null, DateTime? to = null);
        IList<MedicalRecordDTO> GetMedicalRecordsByArchiveId(Guid archiveId, DateTime? from = null, DateTime? to = null);
    }

    /// <summary>A donor's exams, X-rays and medical records, newest first, made from..to when given (the archive's history).</summary>
    public partial class PhysicalExaminationService
    {
        public IList<PhysicalExamRecordDTO> GetPhysicalExamRecordsByArchiveId(Guid archiveId, DateTime? from = null, DateTime? to = null)
        {
            using (var db = NewContext())
            {
                // An exam belongs to the archive when its registration does, and that registration
                // is passed along with the exam to ToDto.
                var q = db.PhysicalExamRecords.Join(db.Registrations.Where(r => r.ArchiveId == archiveId), e => e.RegistrationId, r => r.Id, (e, r) => new { e, r });
                // Exams are bounded and ordered by their DateCollected.
                if (from.HasValue) q = q.Where(x => x.e.DateCollected >= from.Value);
                if (to.HasValue) q = q.Where(x => x.e.DateCollected <= to.Value);
                return q.OrderByDescending(x => x.e.DateCollected).ToList().Select(x => ToDto(x.e, x.r)).ToList();
            }
        }

        public IList<XRayRecordDTO> GetXRayRecordsByArchiveId(Guid archiveId, DateTime? from = null, DateTime? to = null)
        {
            using (var db = NewContext())
            {
                // The archive is read before the records, so a missing archive throws from First
                // even when no X-rays would match.
                var archive = ArchiveOf(db, archiveId);
                var q = db.XRayRecords.Where(x => x.ArchiveId == archiveId);
                // X-rays are bounded and ordered by CheckDate rather than by creation time.
                if (from.HasValue) q = q.Where(x => x.CheckDate >= from.Value);
                if (to.HasValue) q = q.Where(x => x.CheckDate <= to.Value);
                return q.OrderByDescending(x => x.CheckDate).ToList()
                    .Select(x => { var dto = x.CopyTo(new XRayRecordDTO()); dto.Archive = archive; return dto; }).ToList();
            }
        }

        public IList<MedicalRecordDTO> GetMedicalRecordsByArchiveId(Guid archiveId, DateTime? from = null, DateTime? to = null)
        {
            using (var db = NewContext())
            {
                // As with X-rays, a missing archive throws here before any record is read.
                var archive = ArchiveOf(db, archiveId);
                var q = db.MedicalRecords.Where(m => m.ArchiveId == archiveId);
                // Medical records are bounded and ordered by their DateCollected.
                if (from.HasValue) q = q.Where(m => m.DateCollected >= from.Value);
                if (to.HasValue) q = q.Where(m => m.DateCollected <= to.Value);
                return q.OrderByDescending(m => m.DateCollected).ToList()
                    .Select(m => { var dto = m.CopyTo(new MedicalRecordDTO()); dto.Archive = archive; return dto; }).ToList();
            }
        }
    }
}
