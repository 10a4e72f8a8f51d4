/*
 * Carries one blood routine check for a registration: image, diagnosis, enum result, doctor, check
 * date and creator, plus a registration model.
 */
using CALNELIA.Utility.Enum;
using CALNELIA.Web.Areas.Regist.Models;
using CALNELIA.Web.Models;
using System;

namespace CALNELIA.Web.Areas.PhysicalExamination.Models
{
    public class BloodRoutineModel : ModelFullBase
    {
        /// <summary>
        /// The registration's key; Registration below is a separate property that this class does
        /// not fill from this id.
        /// </summary>
        public Guid RegistrationId { get; set; }
        public string ImageUrl { get; set; }
        public string Diagnose { get; set; }
        public BloodRoutineResultEnum Result { get; set; }
        public string Doctor { get; set; }
        public DateTime CheckDate { get; set; }
        public string Creator { get; set; }
        public RegistrationModel Registration { get; set; }
    }
}
