/*
 * Lists the registrations awaiting the exam-info or SPEP validation and records a validation's
 * outcome. The two list methods pre-filter registrations by their result column (SPEP also needs a
 * protein sample) and hand that query to Pending, which adds the archive search, the date range
 * and cancellation, then counts and pages. Both validate methods run through Validate, which sets
 * one result column and adds a ModifiedPlasmaStatus row in a single SaveChanges.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALNELIA.Database;
using CALNELIA.Database.Entity;
using CALNELIA.DTO.Plasma;
using CALNELIA.Utility.Enum;
using CALNELIA.Utility.Exception;

namespace CALNELIA.Service.Plasma
{
    public partial interface IRegistrationService
    {
        IList<RegistrationDTO> GetExamValidationRegistration(string crteria, DateTime from, DateTime to, int offset, int limit, out int total,
            string cardSn, string station);
        IList<RegistrationDTO> GetSpepValidationRegistration(string crteria, DateTime from, DateTime to, int offset, int limit, out int total,
            string cardSn, string station);
        bool ValidateExamInfo(Guid registrationId, ExamInfoValidationResultEnum result, string rejectReason, string timeLimit);
        bool ValidateSpepInfo(Guid registrationId, ExamInfoValidationResultEnum result, string rejectReason);
        IList<RegistrationDTO> GetRegistrations(Guid archiveId, DateTime from, DateTime to);
    }

    /// <summary>
    /// The exam-info and SPEP validations (审核) of a registration. A registration waits for one while its result is
    /// Failed (as registered, not yet validated) or NotValidated; a validation sets the result once and records the
    /// donor's plasma-status change (passed for Pass, Skip, HistoryPassed and NoHistory) with its reason and the
    /// days (TimeLimit) the donor waits before registering again.
    /// </summary>
    public partial class RegistrationService
    {
        /// <summary>
        /// Validate's guard; the list queries below spell out the same two values inline, so
        /// changing the waiting set means changing all three places.
        /// </summary>
        private static bool Waiting(ExamInfoValidationResultEnum result) =>
            result == ExamInfoValidationResultEnum.Failed || result == ExamInfoValidationResultEnum.NotValidated;

        /// <summary>
        /// offset is a page index, not a row count: offset 2 with limit 20 skips 40 rows and
        /// returns rows 41 to 60. Both date bounds are inclusive.
        /// </summary>
        private IList<RegistrationDTO> Pending(IQueryable<Registration> registrations, PowerContext db, string crteria, DateTime from, DateTime to,
            int offset, int limit, out int total, string cardSn, string station)
        {
            var q = from r in registrations
                    join a in ArchiveService.Search(db, crteria, cardSn, station) on r.ArchiveId equals a.Id
                    where !r.IsCanceled && r.DateCollected >= @from && r.DateCollected <= to
                    select new { r, a, a.PersonalInfo };
            // Counted before Skip and Take, so total is every matching row, not the page size.
            total = q.Count();
            // ToList ends the database query; ToDto then maps each row in memory.
            return q.OrderBy(e => e.r.DateCollected).Skip(offset * limit).Take(limit).ToList().Select(e => ToDto(e.r, e.a)).ToList();
        }

        /// <summary>One page of the registrations from..to waiting for the exam-info validation, first come first.</summary>
        public IList<RegistrationDTO> GetExamValidationRegistration(string crteria, DateTime from, DateTime to, int offset, int limit, out int total,
            string cardSn, string station)
        {
            using (var db = NewContext())
                return Pending(db.Registrations.Where(r => r.ExamInfoValidateionResult == ExamInfoValidationResultEnum.Failed
                    || r.ExamInfoValidateionResult == ExamInfoValidationResultEnum.NotValidated), db, crteria, from, to, offset, limit, out total, cardSn, station);
        }

        /// <summary>One page of the registrations from..to with a protein (SPEP) sample waiting for the SPEP validation.</summary>
        public IList<RegistrationDTO> GetSpepValidationRegistration(string crteria, DateTime from, DateTime to, int offset, int limit, out int total,
            string cardSn, string station)
        {
            // Any requires at least one protein sample, and a registration with several protein
            // samples still appears only once.
            using (var db = NewContext())
                return Pending(db.Registrations.Where(r => (r.SpepInfoValidationResult == ExamInfoValidationResultEnum.Failed
                    || r.SpepInfoValidationResult == ExamInfoValidationResultEnum.NotValidated)
                    && db.BloodSamples.Any(s => s.RegistrationId == r.Id && s.SampleType == SampleTypeEnum.ProteinSample)),
                    db, crteria, from, to, offset, limit, out total, cardSn, station);
        }

        /// <summary>Sets the registration's exam-info validation result; false when it was validated already.
        /// NoRegistrationException when there is no such registration.</summary>
        public bool ValidateExamInfo(Guid registrationId, ExamInfoValidationResultEnum result, string rejectReason, string timeLimit) =>
            Validate(registrationId, result, rejectReason, timeLimit, false);

        /// <summary>
        /// Passes no time limit, so a SPEP change never records waiting days; the return value and
        /// the exception are the same as ValidateExamInfo's.
        /// </summary>
        public bool ValidateSpepInfo(Guid registrationId, ExamInfoValidationResultEnum result, string rejectReason) =>
            Validate(registrationId, result, rejectReason, null, true);

        /// <summary>
        /// spep picks which result column is checked and set, and becomes the record's IsSpep flag.
        /// </summary>
        private bool Validate(Guid registrationId, ExamInfoValidationResultEnum result, string reason, string timeLimit, bool spep)
        {
            using (var db = NewContext())
            {
                var r = db.Registrations.FirstOrDefault(e => e.Id == registrationId) ?? throw new NoRegistrationException(registrationId.ToString());
                // A second validation of the same kind returns false and saves nothing; for
                // example, after Pass the column no longer holds a waiting value.
                if (!Waiting(spep ? r.SpepInfoValidationResult : r.ExamInfoValidateionResult)) return false;
                // Only the chosen column changes; the other validation keeps its own state.
                if (spep) r.SpepInfoValidationResult = result;
                else r.ExamInfoValidateionResult = result;
                r.Updated = DateTime.Now;
                // A result of Failed or NotValidated is recorded as a failed audit and leaves the
                // column waiting, so the registration stays listed and can be validated again.
                var passed = result == ExamInfoValidationResultEnum.Pass || result == ExamInfoValidationResultEnum.Skip
                    || result == ExamInfoValidationResultEnum.HistoryPassed || result == ExamInfoValidationResultEnum.NoHistory;
                // PlasmaStatus snapshots the archive's current status; First throws when the
                // registration's archive does not exist. A blank time limit is stored as null, any
                // other is trimmed.
                db.ModifiedPlasmaStatuses.Add(new ModifiedPlasmaStatus
                {
                    Id = Guid.NewGuid(), RegistrationId = r.Id, ArchiveId = r.ArchiveId, IsSpep = spep,
                    AuthResult = passed ? AuthResultType.Passed : AuthResultType.Failed,
                    PlasmaStatus = db.Archives.Where(a => a.Id == r.ArchiveId).Select(a => a.PlasmaStatus).First(),
                    Reason = reason, TimeLimit = string.IsNullOrWhiteSpace(timeLimit) ? null : timeLimit.Trim(),
                    Created = DateTime.Now, Updated = DateTime.Now, CreatorId = UserId
                });
                // Both the result change and the status record go through this one SaveChanges, so
                // neither is written without the other.
                return db.SaveChanges() > 0;
            }
        }

        /// <summary>The archive's registrations from..to (not cancelled), newest first.</summary>
        public IList<RegistrationDTO> GetRegistrations(Guid archiveId, DateTime from, DateTime to)
        {
            // Both bounds are inclusive; GetRegistrationByArchiveId passes MinValue and MaxValue
            // when a bound is missing.
            using (var db = NewContext())
                return Valid(db, archiveId).Where(r => r.DateCollected >= @from && r.DateCollected <= to).OrderByDescending(r => r.DateCollected)
                    .ToList().Select(r => ToDto(r)).ToList();
        }
    }
}
