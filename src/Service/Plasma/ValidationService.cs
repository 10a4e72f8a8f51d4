using System;
using System.Linq;
using CALNELIA.Database;
using CALNELIA.Database.Entity;
using CALNELIA.Utility.Enum;
using CALNELIA.Utility.Exception;

namespace CALNELIA.Service.Plasma
{
    public interface IValidationService
    {
        bool ValidateCollectingPermit(Guid archiveId, ref string errorMsg, ref bool ignoreFaceDiscern);
        bool SetCollectingAvailable(Guid archiveId);
    }

    /// <summary>
    /// The pre-collection validation (采前核查) of a donor registered today: he may give plasma when his archive is in
    /// force with a plasma card, his exam information passed its validation, none of today's checks failed, his blood
    /// sample is taken and no bag was collected at this registration yet.
    /// </summary>
    public class ValidationService : ServiceBase, IValidationService
    {
        public ValidationService(Guid userId) : base(userId) { }

        private static string Refusal(PowerContext db, Archive a, Registration r)
        {
            if (a.ArchiveStatus != ArchiveStatusEnum.Normal || string.IsNullOrWhiteSpace(a.PlasmaCard))
                return "该浆员未通过审批或者没有有效浆证号，无法采浆";
            var info = r.ExamInfoValidateionResult;
            if (info != ExamInfoValidationResultEnum.Pass && info != ExamInfoValidationResultEnum.Skip
                && info != ExamInfoValidationResultEnum.HistoryPassed && info != ExamInfoValidationResultEnum.NoHistory)
                return "该浆员体征信息审核未通过，无法采浆";
            if (new[] { r.ExamResult, r.XRayResult, r.MedicalHistoryResult, r.ElectrocardiogramResult, r.QuickCheckResult, r.BloodTestResult }
                .Contains(TestValidationResultEnum.Failed))
                return "该浆员今日检查不合格，无法采浆";
            if (r.BloodSampleId == null) return "该浆员今日未采集血样，无法采浆";
            if (db.Plasmas.Any(p => p.RegistrationId == r.Id && !p.Deleted)) return "该浆员今日已采浆";
            return null;
        }

        /// <summary>Whether the donor may give plasma today; errorMsg: why not, or "请核对指纹信息" when he may;
        /// ignoreFaceDiscern: his fingerprint (face) check was allowed to be skipped at registration.
        /// NoRegistrationException when he is not registered today.</summary>
        public bool ValidateCollectingPermit(Guid archiveId, ref string errorMsg, ref bool ignoreFaceDiscern)
        {
            using (var db = NewContext())
            {
                var a = db.Archives.FirstOrDefault(e => e.Id == archiveId) ?? throw new ArchiveNotFoundException(archiveId.ToString());
                var r = PhysicalExaminationService.TodayRegistration(db, archiveId) ?? throw new NoRegistrationException(archiveId.ToString());
                errorMsg = Refusal(db, a, r);
                if (errorMsg != null) return false;
                ignoreFaceDiscern = db.FingerIgnores.Any(f => f.RegistrationId == r.Id && f.FingerIgnoreStatus == FingerIgnoreStatusEnum.Allowed);
                errorMsg = "请核对指纹信息";
                return true;
            }
        }

        /// <summary>Validates the donor again and keeps the result on today's registration; whether he passed.</summary>
        public bool SetCollectingAvailable(Guid archiveId)
        {
            using (var db = NewContext())
            {
                var a = db.Archives.FirstOrDefault(e => e.Id == archiveId);
                var r = PhysicalExaminationService.TodayRegistration(db, archiveId);
                if (a == null || r == null) return false;
                var passed = Refusal(db, a, r) == null;
                r.ValidationResult = passed ? ValidationStatusEnum.Success : ValidationStatusEnum.Failed;
                r.Updated = DateTime.Now;
                db.SaveChanges();
                return passed;
            }
        }
    }
}
