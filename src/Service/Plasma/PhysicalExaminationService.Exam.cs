/*
 * Keeps the medical records, X-rays and electrocardiograms of an archive in step with the
 * registration they count for. Each create links the new record to today's registration when there
 * is one. The medical record, X-ray and exam updates copy their Qualify/Failed result into the
 * registration that points at them. Each delete here resets such a registration to NotChecked. The
 * list methods join records to ArchiveService.Search, count all matches, then take one page and
 * build DTOs in memory. Each write in this file calls SaveChanges once, so a record and the
 * registration fields it drives are saved together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALNELIA.Database;
using CALNELIA.Database.Entity;
using CALNELIA.DTO.Plasma;
using CALNELIA.DTO.Plasma.PhysicalInfo;
using CALNELIA.Utility.Enum;
using CALNELIA.Utility.Exception;

namespace CALNELIA.Service.Plasma
{
    public partial interface IPhysicalExaminationService
    {
        IList<MedicalRecordDTO> GetMedicalRecords(string crteria, DateTime from, DateTime to, int offset, int limit, out int total,
            string cardSn, string station, string supplySn);
        MedicalRecordDTO GetMedicalRecordById(Guid id);
        MedicalRecordDTO CreateMedicalRecord(MedicalRecordDTO dto);
        bool UpdateMedicalRecord(MedicalRecordDTO dto);
        bool DeleteMedicalRecord(Guid id);
        IList<XRayRecordDTO> GetAllXRayRecords(string crteria, DateTime from, DateTime to, int offset, int limit, out int total,
            string cardSn, string station, string supplySn);
        XRayRecordDTO GetXRayRecord(Guid id);
        XRayRecordDTO CreateXRayRecord(XRayRecordDTO dto);
        bool UpdateXrayRecord(XRayRecordDTO dto);
        bool UpdateXrayRecordSome(XRayRecordDTO dto);
        bool DeleteXrayRecord(Guid id);
        bool CreateElectrocardiogram(ElectrocardiogramDto dto);
        bool UpdateElectrocardiogram(ElectrocardiogramDto dto);
        bool DeleteElectrocardiogram(Guid id);
        IList<ModifiedPlasmaStatusDTO> GetExamInfoViewList(string crteria, DateTime from, DateTime to, int offset, int limit, out int total,
            DateTime? modifiedFrom, DateTime? modifiedTo, string cardSn, string station, bool spep = false);
        PhysicalExamInfoEditDTO GetPhysicalExamInfoEditRecordById(Guid id);
        bool UpdatePhysicalExamRecordWithResult(PhysicalExamRecordDTO dto);
    }

    /// <summary>
    /// Medical records, X-rays and electrocardiograms belong to the archive; one made while the donor has a
    /// registration today counts for it: the registration keeps the record's id and result (通过/合格: Qualify,
    /// else Failed). A failed X-ray or electrocardiogram needs such a registration.
    /// </summary>
    public partial class PhysicalExaminationService
    {
        /// <summary>
        /// Only Passed and Qualified map to Qualify; every other value of the enum maps to Failed,
        /// which is what the failed-record checks in the X-ray and electrocardiogram creates test
        /// for.
        /// </summary>
        internal static TestValidationResultEnum ResultOf(PhysicalExamResultEnum result) =>
            result == PhysicalExamResultEnum.Passed || result == PhysicalExamResultEnum.Qualified ? TestValidationResultEnum.Qualify : TestValidationResultEnum.Failed;

        /// <summary>
        /// Returns null when the archive has no uncanceled registration collected today by the
        /// local clock.
        /// </summary>
        internal static Registration TodayRegistration(PowerContext db, Guid archiveId)
        {
            // The window runs from midnight, inclusive, to the next midnight, exclusive, so a
            // registration at 23:59 counts and one at the following 00:00 does not.
            var today = DateTime.Today;
            var tomorrow = today.AddDays(1);
            // When several registrations remain, the one collected latest wins; registrations at
            // 08:00 and 14:00 give the 14:00 one.
            return db.Registrations.Where(r => r.ArchiveId == archiveId && !r.IsCanceled && r.DateCollected >= today && r.DateCollected < tomorrow)
                .OrderByDescending(r => r.DateCollected).FirstOrDefault();
        }

        /// <summary>The ids of the registrations with the supply number; null when none is given.</summary>
        internal static IQueryable<Guid> Supplied(PowerContext db, string supplySn)
        {
            // Trimming turns a blank or whitespace-only number into no filter and lets " S1 "
            // match S1. The result is a query rather than a list, so callers compose it into their
            // own query.
            var sn = supplySn?.Trim();
            return string.IsNullOrEmpty(sn) ? null : db.Registrations.Where(r => r.SupplyNum == sn).Select(r => r.Id);
        }

        /// <summary>
        /// First throws an InvalidOperationException for a missing archive rather than returning
        /// null. PersonalInfo is included so it is loaded along with the archive.
        /// </summary>
        internal static DTO.Plasma.PersonalInfo.ArchiveDTO ArchiveOf(PowerContext db, Guid archiveId) =>
            ArchiveService.ToDto(db.Archives.Include("PersonalInfo").First(a => a.Id == archiveId), false);

        /// <summary>One page of the medical records made from..to of the matching archives, newest first.</summary>
        public IList<MedicalRecordDTO> GetMedicalRecords(string crteria, DateTime from, DateTime to, int offset, int limit, out int total,
            string cardSn, string station, string supplySn)
        {
            using (var db = NewContext())
            {
                // The inner join drops records whose archive is not among those
                // ArchiveService.Search returns for crteria, cardSn and station. Both ends of
                // from..to are inclusive, and PersonalInfo is projected with the archive so it
                // comes back in the same query.
                var q = from m in db.MedicalRecords
                        join a in ArchiveService.Search(db, crteria, cardSn, station) on m.ArchiveId equals a.Id
                        where m.Created >= @from && m.Created <= to
                        select new { m, a, a.PersonalInfo };
                var supplied = Supplied(db, supplySn);
                // Applied only when a supply number is given; it keeps records whose
                // RegistrationId is one of the registrations with that number.
                if (supplied != null) q = q.Where(e => supplied.Contains(e.m.RegistrationId));
                // total counts all matches, not only the rows on the returned page.
                total = q.Count();
                // offset is a page index, not a row count: offset 2 with limit 20 skips 40 rows
                // and returns rows 41 to 60. ToList ends the database query, so CopyTo and ToDto
                // run in memory.
                return q.OrderByDescending(e => e.m.Created).Skip(offset * limit).Take(limit).ToList().Select(e =>
                {
                    var dto = e.m.CopyTo(new MedicalRecordDTO());
                    dto.Archive = ArchiveService.ToDto(e.a, false);
                    return dto;
                }).ToList();
            }
        }

        /// <summary>The medical record with its answers and archive; NoMedicalRecordException when there is none.</summary>
        public MedicalRecordDTO GetMedicalRecordById(Guid id)
        {
            using (var db = NewContext())
            {
                var dto = db.MedicalRecords.FirstOrDefault(m => m.Id == id).CopyTo(new MedicalRecordDTO()) ?? throw new NoMedicalRecordException(id.ToString());
                // The answers are selected by MedicalRecorId and copied after the query has run.
                dto.SubMedicalRecords = db.SubMedicalRecords.Where(s => s.MedicalRecorId == id).ToList().Select(s => s.CopyTo(new SubMedicalRecordDTO())).ToList();
                // The archive is read by the record's ArchiveId; if that archive is gone, First
                // throws.
                dto.Archive = ArchiveOf(db, dto.ArchiveId);
                return dto;
            }
        }

        /// <summary>Saves the medical record with its answers; returns it with its archive.</summary>
        public MedicalRecordDTO CreateMedicalRecord(MedicalRecordDTO dto)
        {
            var record = dto.CopyTo(new MedicalRecord());
            // The id is made before the context opens so the registration can point at the record
            // before either one is saved.
            record.Id = Guid.NewGuid();
            using (var db = NewContext())
            {
                var registration = TodayRegistration(db, record.ArchiveId);
                // Without a registration today, the record is saved unlinked whatever its result;
                // a failed medical record is not refused, unlike a failed X-ray or
                // electrocardiogram.
                if (registration != null)
                {
                    record.RegistrationId = registration.Id;
                    // The registration keeps the record id, which the later update and delete look
                    // it up by, along with the derived result.
                    registration.MedicalHistoryResultId = record.Id;
                    registration.MedicalHistoryResult = ResultOf(record.Result);
                }
                db.MedicalRecords.Add(record);
                // Every answer gets a fresh id and is tied to the new record, whatever ids the DTO
                // carried.
                foreach (var sub in dto.SubMedicalRecords)
                {
                    var answer = sub.CopyTo(new SubMedicalRecord());
                    answer.Id = Guid.NewGuid();
                    answer.MedicalRecorId = record.Id;
                    db.SubMedicalRecords.Add(answer);
                }
                // One SaveChanges writes the record, its answers and the registration change
                // together.
                db.SaveChanges();
            }
            // The record is read back in a new context, which also loads its answers and archive.
            return GetMedicalRecordById(record.Id);
        }

        /// <summary>Saves the record's fields and answers as posted; its registration takes the result.</summary>
        public bool UpdateMedicalRecord(MedicalRecordDTO dto)
        {
            using (var db = NewContext())
            {
                var record = db.MedicalRecords.FirstOrDefault(m => m.Id == dto.Id) ?? throw new NoMedicalRecordException(dto.Id.ToString());
                // Id, ArchiveId, RegistrationId, Created and Used are passed to CopyTo as names to
                // leave out; Updated is then stamped with the local time.
                dto.CopyTo(record, "Id", "ArchiveId", "RegistrationId", "Created", "Used");
                record.Updated = DateTime.Now;
                foreach (var sub in dto.SubMedicalRecords)
                {
                    // An answer is changed only if its id belongs to this record. Posted answers
                    // with unknown ids are not added, and stored answers missing from the DTO are
                    // kept.
                    var answer = db.SubMedicalRecords.FirstOrDefault(s => s.Id == sub.Id && s.MedicalRecorId == record.Id);
                    if (answer != null) sub.CopyTo(answer, "Id", "MedicalRecorId");
                }
                // The registration is found through MedicalHistoryResultId, the link set by
                // CreateMedicalRecord, so a record made with no registration that day changes no
                // registration.
                var registration = db.Registrations.FirstOrDefault(r => r.MedicalHistoryResultId == record.Id);
                if (registration != null) registration.MedicalHistoryResult = ResultOf(record.Result);
                db.SaveChanges();
                // Returns true whenever nothing throws, even if no field changed.
                return true;
            }
        }

        /// <summary>Deletes the record and its answers; a registration it counted for has no medical record again.</summary>
        public bool DeleteMedicalRecord(Guid id)
        {
            using (var db = NewContext())
            {
                var record = db.MedicalRecords.FirstOrDefault(m => m.Id == id) ?? throw new NoMedicalRecordException(id.ToString());
                // The answers are removed in the same save as the record.
                foreach (var answer in db.SubMedicalRecords.Where(s => s.MedicalRecorId == id).ToList()) db.SubMedicalRecords.Remove(answer);
                // Every registration whose MedicalHistoryResultId is this record, not only the one
                // in RegistrationId, loses the link and goes back to NotChecked.
                foreach (var r in db.Registrations.Where(r => r.MedicalHistoryResultId == id).ToList())
                {
                    r.MedicalHistoryResultId = null;
                    r.MedicalHistoryResult = TestValidationResultEnum.NotChecked;
                }
                db.MedicalRecords.Remove(record);
                // Returns true when the save wrote any row; the removal of the record is one of
                // those rows.
                return db.SaveChanges() > 0;
            }
        }

        /// <summary>One page of the X-rays made from..to of the matching archives, newest first.</summary>
        public IList<XRayRecordDTO> GetAllXRayRecords(string crteria, DateTime from, DateTime to, int offset, int limit, out int total,
            string cardSn, string station, string supplySn)
        {
            using (var db = NewContext())
            {
                // Uses the same archive join, inclusive Created range, supply filter, count and
                // page-index paging as GetMedicalRecords, applied to X-rays.
                var q = from x in db.XRayRecords
                        join a in ArchiveService.Search(db, crteria, cardSn, station) on x.ArchiveId equals a.Id
                        where x.Created >= @from && x.Created <= to
                        select new { x, a, a.PersonalInfo };
                var supplied = Supplied(db, supplySn);
                if (supplied != null) q = q.Where(e => supplied.Contains(e.x.RegistrationId));
                total = q.Count();
                return q.OrderByDescending(e => e.x.Created).Skip(offset * limit).Take(limit).ToList().Select(e =>
                {
                    var dto = e.x.CopyTo(new XRayRecordDTO());
                    dto.Archive = ArchiveService.ToDto(e.a, false);
                    return dto;
                }).ToList();
            }
        }

        /// <summary>The X-ray with its archive; NoXRayRecordException when there is none.</summary>
        public XRayRecordDTO GetXRayRecord(Guid id)
        {
            using (var db = NewContext())
            {
                var dto = db.XRayRecords.FirstOrDefault(x => x.Id == id).CopyTo(new XRayRecordDTO()) ?? throw new NoXRayRecordException(id.ToString());
                dto.Archive = ArchiveOf(db, dto.ArchiveId);
                return dto;
            }
        }

        /// <summary>Saves the X-ray, valid for a year from its check when no expiry is given; CanNotCreateFailedXrayRecordException
        /// for a failed one while the donor has no registration today.</summary>
        public XRayRecordDTO CreateXRayRecord(XRayRecordDTO dto)
        {
            var record = dto.CopyTo(new XRayRecord());
            record.Id = Guid.NewGuid();
            // An unset expiry (default DateTime) becomes CheckDate plus one year; a posted expiry
            // is kept as it is.
            if (record.ExpireDate == default(DateTime)) record.ExpireDate = record.CheckDate.AddYears(1);
            record.Updated = DateTime.Now;
            using (var db = NewContext())
            {
                var registration = TodayRegistration(db, record.ArchiveId);
                // This is checked before anything is added, so a refused failed X-ray leaves the
                // database unchanged; a qualifying X-ray with no registration today is saved
                // unlinked.
                if (registration == null && ResultOf(record.Result) == TestValidationResultEnum.Failed)
                    throw new CanNotCreateFailedXrayRecordException(record.ArchiveId.ToString());
                if (registration != null)
                {
                    record.RegistrationId = registration.Id;
                    // XRayResultId is the link that UpdateXrayRecord and DeleteXrayRecord later
                    // use to find the registration.
                    registration.XRayResultId = record.Id;
                    registration.XRayResult = ResultOf(record.Result);
                }
                db.XRayRecords.Add(record);
                db.SaveChanges();
            }
            // The X-ray is read back in a new context so it comes with its archive.
            return GetXRayRecord(record.Id);
        }

        /// <summary>Saves the X-ray's fields as posted; its registration takes the result.</summary>
        public bool UpdateXrayRecord(XRayRecordDTO dto)
        {
            using (var db = NewContext())
            {
                var record = db.XRayRecords.FirstOrDefault(x => x.Id == dto.Id) ?? throw new NoXRayRecordException(dto.Id.ToString());
                // The same names as in UpdateMedicalRecord are left out of the copy, and Updated
                // is stamped with the local time.
                dto.CopyTo(record, "Id", "ArchiveId", "RegistrationId", "Created", "Used");
                record.Updated = DateTime.Now;
                // Only the registration whose XRayResultId is this X-ray takes the new result.
                var registration = db.Registrations.FirstOrDefault(r => r.XRayResultId == record.Id);
                if (registration != null) registration.XRayResult = ResultOf(record.Result);
                db.SaveChanges();
                return true;
            }
        }

        /// <summary>Saves the X-ray's pictures only.</summary>
        public bool UpdateXrayRecordSome(XRayRecordDTO dto)
        {
            using (var db = NewContext())
            {
                var record = db.XRayRecords.FirstOrDefault(x => x.Id == dto.Id) ?? throw new NoXRayRecordException(dto.Id.ToString());
                // Only the three image fields and Updated change; the result is not passed on, so
                // no registration is touched.
                record.ImageUrl = dto.ImageUrl;
                record.ImageUrla = dto.ImageUrla;
                record.ImageUrlb = dto.ImageUrlb;
                record.Updated = DateTime.Now;
                // Returns true when the save reports a written row.
                return db.SaveChanges() > 0;
            }
        }

        /// <summary>
        /// Removes the X-ray, and in the same save every registration linked to it by XRayResultId
        /// loses the link and goes back to NotChecked.
        /// </summary>
        public bool DeleteXrayRecord(Guid id)
        {
            using (var db = NewContext())
            {
                var record = db.XRayRecords.FirstOrDefault(x => x.Id == id) ?? throw new NoXRayRecordException(id.ToString());
                foreach (var r in db.Registrations.Where(r => r.XRayResultId == id).ToList())
                {
                    r.XRayResultId = null;
                    r.XRayResult = TestValidationResultEnum.NotChecked;
                }
                db.XRayRecords.Remove(record);
                return db.SaveChanges() > 0;
            }
        }

        /// <summary>Saves the electrocardiogram, valid for a year from its check when no expiry is given;
        /// CanNotCreateFailedElectrocardiogramException for a failed one while the donor has no registration today.</summary>
        public bool CreateElectrocardiogram(ElectrocardiogramDto dto)
        {
            var record = dto.CopyTo(new Electrocardiogram());
            record.Id = Guid.NewGuid();
            // As with X-rays, an unset expiry becomes CheckDate plus one year.
            if (record.ExpireDate == default(DateTime)) record.ExpireDate = record.CheckDate.AddYears(1);
            record.Updated = DateTime.Now;
            using (var db = NewContext())
            {
                var registration = TodayRegistration(db, record.ArchiveId);
                // A failed electrocardiogram needs a registration today; the throw comes before
                // the add, so nothing is saved.
                if (registration == null && ResultOf(record.Result) == TestValidationResultEnum.Failed)
                    throw new CanNotCreateFailedElectrocardiogramException(record.ArchiveId.ToString());
                if (registration != null)
                {
                    record.RegistrationId = registration.Id;
                    registration.ElectrocardiogramId = record.Id;
                    registration.ElectrocardiogramResult = ResultOf(record.Result);
                }
                db.Electrocardiograms.Add(record);
                // The method returns a bool, so the new id reaches the caller through its own DTO.
                dto.Id = record.Id;
                return db.SaveChanges() > 0;
            }
        }

        /// <summary>
        /// The update is handed to ElectrocardiogramService under the same UserId, and no
        /// registration is touched here.
        /// </summary>
        public bool UpdateElectrocardiogram(ElectrocardiogramDto dto) => new ElectrocardiogramService(UserId).UpdateElectrocardiogram(dto);

        /// <summary>
        /// Removes the electrocardiogram, and in the same save every registration linked to it by
        /// ElectrocardiogramId loses the link and goes back to NotChecked.
        /// </summary>
        public bool DeleteElectrocardiogram(Guid id)
        {
            using (var db = NewContext())
            {
                var record = db.Electrocardiograms.FirstOrDefault(e => e.Id == id) ?? throw new NoElectrocardiogramException(id.ToString());
                foreach (var r in db.Registrations.Where(r => r.ElectrocardiogramId == id).ToList())
                {
                    r.ElectrocardiogramId = null;
                    r.ElectrocardiogramResult = TestValidationResultEnum.NotChecked;
                }
                db.Electrocardiograms.Remove(record);
                return db.SaveChanges() > 0;
            }
        }

        /// <summary>One page of the validations' status changes (of the SPEP validation when spep) of registrations
        /// from..to of the matching archives, made modifiedFrom..modifiedTo when given; newest first.</summary>
        public IList<ModifiedPlasmaStatusDTO> GetExamInfoViewList(string crteria, DateTime from, DateTime to, int offset, int limit, out int total,
            DateTime? modifiedFrom, DateTime? modifiedTo, string cardSn, string station, bool spep = false)
        {
            using (var db = NewContext())
            {
                // Each status change is joined to its registration and then to the matching
                // archives. from..to bounds the registration's DateCollected, inclusive at both
                // ends, and spep keeps either the SPEP changes or the other changes only.
                var q = from m in db.ModifiedPlasmaStatuses
                        join r in db.Registrations on m.RegistrationId equals r.Id
                        join a in ArchiveService.Search(db, crteria, cardSn, station) on r.ArchiveId equals a.Id
                        where m.IsSpep == spep && r.DateCollected >= @from && r.DateCollected <= to
                        select new { m, r, a, a.PersonalInfo };
                // The optional modifiedFrom and modifiedTo bounds apply to the change's own
                // Created time, and each is applied only when given.
                if (modifiedFrom.HasValue) q = q.Where(e => e.m.Created >= modifiedFrom.Value);
                if (modifiedTo.HasValue) q = q.Where(e => e.m.Created <= modifiedTo.Value);
                total = q.Count();
                // Results are ordered by change time. offset is a page index as in
                // GetMedicalRecords, and the DTOs are built in memory after ToList.
                return q.OrderByDescending(e => e.m.Created).Skip(offset * limit).Take(limit).ToList()
                    .Select(e => ModifiedPlasmaStatusService.ToDto(e.m, RegistrationService.ToDto(e.r, e.a))).ToList();
            }
        }

        /// <summary>The exam with its registration's donor and the donor's exam before it; NoPhysicalExamException when
        /// there is none.</summary>
        public PhysicalExamInfoEditDTO GetPhysicalExamInfoEditRecordById(Guid id)
        {
            using (var db = NewContext())
            {
                var record = db.PhysicalExamRecords.FirstOrDefault(e => e.Id == id) ?? throw new NoPhysicalExamException(id.ToString());
                // First throws when the exam's registration is missing.
                var registration = db.Registrations.First(r => r.Id == record.RegistrationId);
                // The previous exam is the latest one of the same archive, through any of its
                // registrations, created strictly before this one; it is null for the donor's
                // first exam.
                var last = (from e in db.PhysicalExamRecords
                            join r in db.Registrations on e.RegistrationId equals r.Id
                            where r.ArchiveId == registration.ArchiveId && e.Created < record.Created
                            orderby e.Created descending
                            select new { e, r }).FirstOrDefault();
                var archive = ArchiveOf(db, registration.ArchiveId);
                return new PhysicalExamInfoEditDTO
                {
                    Archive = archive,
                    CurrentRegistration = RegistrationService.ToDto(registration),
                    CurrentRecord = ToDto(record, registration),
                    LastRecord = last == null ? null : ToDto(last.e, last.r),
                };
            }
        }

        /// <summary>Saves the exam's fields as posted; its registration takes the result.</summary>
        public bool UpdatePhysicalExamRecordWithResult(PhysicalExamRecordDTO dto)
        {
            using (var db = NewContext())
            {
                var record = db.PhysicalExamRecords.FirstOrDefault(e => e.Id == dto.Id) ?? throw new NoPhysicalExamException(dto.Id.ToString());
                // Id, RegistrationId, Created and Used are passed to CopyTo as names to leave out;
                // Updated is then stamped with the local time.
                dto.CopyTo(record, "Id", "RegistrationId", "Created", "Used");
                record.Updated = DateTime.Now;
                // The registration is found through ExamResultId and takes Qualify only for a
                // Passed or Qualified result.
                var registration = db.Registrations.FirstOrDefault(r => r.ExamResultId == record.Id);
                if (registration != null) registration.ExamResult = ResultOf(record.Result);
                // Returns the save's row check rather than the constant true that the medical
                // record and X-ray updates return.
                return db.SaveChanges() > 0;
            }
        }
    }
}
