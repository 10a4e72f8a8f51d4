/*
 * Carries the outcome of validating one registration's exam information: the registration id, the
 * result enum, a rejection reason and a time limit kept as text.
 */
using CALNELIA.Utility.Enum;
using System;

namespace CALNELIA.Web.Areas.Regist.Models
{
    public class ExamValidationModel
    {
        public Guid RegistrationId { get; set; }
        public ExamInfoValidationResultEnum Result { get; set; }
        public string RejectReason { get; set; }
        public string TimeLimit { get; set; }
    }
}
