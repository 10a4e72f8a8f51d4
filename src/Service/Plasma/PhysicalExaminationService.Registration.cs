/*
 * Reads and writes a donor's exam-stage records: physical exams tied to registrations, X-rays,
 * medical-history inquiries and plasma-status changes. Each method opens its own context and, when
 * it looks up one record, takes the newest matching row by its date, throwing a specific exception
 * where having no record should stop the caller. CreatePhysicalExamRecord is the only writer: it
 * links the new exam to its registration through ExamResultId and ExamResult, and its check flag
 * reads ExamResultId.
 */
using System;
using System.Linq;
using CALNELIA.Database.Entity;
using CALNELIA.DTO.Plasma;
using CALNELIA.DTO.Plasma.PhysicalInfo;
using CALNELIA.Utility.Enum;
using CALNELIA.Utility.Exception;

namespace CALNELIA.Service.Plasma
{
    public partial interface IPhysicalExaminationService
    {
        PhysicalExamRecordDTO GetLastPhysicalExamRecord(Guid archiveId);
        PhysicalExamRecordDTO GetPhysicalExamInfoByRegistrationId(Guid registrationId);
        bool CreatePhysicalExamRecord(PhysicalExamRecordDTO dto, bool check = true);
        XRayRecordDTO GetLastesXRayRecord(Guid archiveId);
        bool HasXrayRecordWillExpired(Guid archiveId);
        MedicalRecordDTO GetLastMedicalRecord(Guid archiveId);
        ModifiedPlasmaStatusDTO GetModifyInfoByRegistrationId(Guid registrationId);
    }

    public partial class PhysicalExaminationService
    {
        /// <summary>Days before its expiry from which an X-ray is shown as running out.</summary>
        private const int XRayWillExpireDays = 30;

        /// <summary>
        /// Shared by both exam readers, so the returned exam always carries the registration it was
        /// made at.
        /// </summary>
        private static PhysicalExamRecordDTO ToDto(PhysicalExamRecord e, Registration r)
        {
            var dto = e.CopyTo(new PhysicalExamRecordDTO());
            dto.Registration = RegistrationService.ToDto(r);
            return dto;
        }

        /// <summary>The exam of the archive's latest registration that has one; NoPhysicalExamException when none.</summary>
        public PhysicalExamRecordDTO GetLastPhysicalExamRecord(Guid archiveId)
        {
            using (var db = NewContext())
            {
                // Cancelled registrations are left out, and the newest exam is picked by when the
                // exam was created, not by when the registration was made.
                var last = (from e in db.PhysicalExamRecords
                            join r in db.Registrations on e.RegistrationId equals r.Id
                            where r.ArchiveId == archiveId && !r.IsCanceled
                            orderby e.Created descending
                            select new { e, r }).FirstOrDefault() ?? throw new NoPhysicalExamException(archiveId.ToString());
                return ToDto(last.e, last.r);
            }
        }

        /// <summary>The registration's exam; NoPhysicalExamException when it has none.</summary>
        public PhysicalExamRecordDTO GetPhysicalExamInfoByRegistrationId(Guid registrationId)
        {
            using (var db = NewContext())
            {
                // Takes the newest exam because calling CreatePhysicalExamRecord with check false
                // can leave several exams on one registration.
                var e = db.PhysicalExamRecords.Where(x => x.RegistrationId == registrationId).OrderByDescending(x => x.Created).FirstOrDefault()
                        ?? throw new NoPhysicalExamException(registrationId.ToString());
                // First throws if the registration row is missing, even though an exam refers to
                // it.
                return ToDto(e, db.Registrations.First(r => r.Id == registrationId));
            }
        }

        /// <summary>
        /// Saves the exam for dto.Registration and sets the registration's exam result (通过/合格: Qualify, else
        /// Failed). check: false without saving when the registration has an exam already.
        /// </summary>
        public bool CreatePhysicalExamRecord(PhysicalExamRecordDTO dto, bool check = true)
        {
            using (var db = NewContext())
            {
                // A missing registration throws instead of returning false, so false only ever
                // means "already examined".
                var registration = db.Registrations.FirstOrDefault(r => r.Id == dto.Registration.Id) ?? throw new NoRegistrationException(dto.Registration.Id.ToString());
                // A non-null ExamResultId is the mark that an exam was saved. With check false a
                // further exam is added and the registration is pointed at the newest one.
                if (check && registration.ExamResultId != null) return false;
                var record = dto.CopyTo(new PhysicalExamRecord());
                record.Id = Guid.NewGuid();
                record.RegistrationId = registration.Id;
                db.PhysicalExamRecords.Add(record);
                // The new Guid is assigned here rather than by the database, so the registration
                // can refer to the record before SaveChanges.
                registration.ExamResultId = record.Id;
                // Both Passed and Qualified count as a pass. Every other exam result, including
                // any value added to the enum later, marks the registration Failed.
                registration.ExamResult = record.Result == PhysicalExamResultEnum.Passed || record.Result == PhysicalExamResultEnum.Qualified
                    ? TestValidationResultEnum.Qualify : TestValidationResultEnum.Failed;
                registration.Updated = DateTime.Now;
                // Set before saving so the caller gets the new record's id even though it passed
                // in only the DTO.
                dto.Id = record.Id;
                return db.SaveChanges() > 0;
            }
        }

        /// <summary>The archive's latest X-ray; NoXRayRecordException when none.</summary>
        public XRayRecordDTO GetLastesXRayRecord(Guid archiveId)
        {
            using (var db = NewContext())
                return db.XRayRecords.Where(x => x.ArchiveId == archiveId).OrderByDescending(x => x.CheckDate).FirstOrDefault()
                    .CopyTo(new XRayRecordDTO()) ?? throw new NoXRayRecordException(archiveId.ToString());
        }

        /// <summary>Whether the latest X-ray runs out within 30 days; XrayRecordExpiredException when it has run
        /// out; false when there is none.</summary>
        public bool HasXrayRecordWillExpired(Guid archiveId)
        {
            using (var db = NewContext())
            {
                // Only the X-ray with the latest CheckDate counts, even if an older one expires
                // later. The cast to DateTime? makes FirstOrDefault give null when there is no
                // X-ray, instead of DateTime's default value.
                var expires = db.XRayRecords.Where(x => x.ArchiveId == archiveId).OrderByDescending(x => x.CheckDate)
                    .Select(x => (DateTime?)x.ExpireDate).FirstOrDefault();
                if (expires == null) return false;
                // Checked before the 30-day test because a date that has already passed would also
                // satisfy it. Only dates are compared, so an X-ray that expires today is still
                // valid.
                if (expires.Value.Date < DateTime.Today) throw new XrayRecordExpiredException(archiveId.ToString());
                // For example, with 30 days, an X-ray expiring in 20 days gives true, one expiring
                // in 39 days gives false, and one that expired yesterday threw above.
                return expires.Value.Date <= DateTime.Today.AddDays(XRayWillExpireDays);
            }
        }

        /// <summary>The archive's latest medical-history inquiry that is not void; NoMedicalRecordException when none.</summary>
        public MedicalRecordDTO GetLastMedicalRecord(Guid archiveId)
        {
            // Void inquiries are skipped, so a voided newer inquiry lets an older valid one be
            // returned.
            using (var db = NewContext())
                return db.MedicalRecords.Where(m => m.ArchiveId == archiveId && m.Status != AvailableOrNotEnum.作废)
                    .OrderByDescending(m => m.Created).FirstOrDefault()
                    .CopyTo(new MedicalRecordDTO()) ?? throw new NoMedicalRecordException(archiveId.ToString());
        }

        /// <summary>The latest plasma-status change made at the registration; null when none.</summary>
        public ModifiedPlasmaStatusDTO GetModifyInfoByRegistrationId(Guid registrationId)
        {
            // Newest change by Created. Older changes at the same registration are ignored.
            using (var db = NewContext())
                return db.ModifiedPlasmaStatuses.Where(m => m.RegistrationId == registrationId).OrderByDescending(m => m.Created)
                    .FirstOrDefault().CopyTo(new ModifiedPlasmaStatusDTO());
        }
    }
}
