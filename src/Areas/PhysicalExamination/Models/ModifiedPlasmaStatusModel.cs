/*
 * Records a change of plasma status for a registration, with archive and registration models,
 * authorization result, reason, creator and updater ids, a time limit and a validation type.
 */
using CALNELIA.Utility.Enum;
using CALNELIA.Web.Areas.Regist.Models;
using CALNELIA.Web.Models;
using System;

namespace CALNELIA.Web.Areas.PhysicalExamination.Models
{
    public class ModifiedPlasmaStatusModel : ModelBase
    {
        public RegistrationModel Registration { get; set; }
        public ArchiveModel Archive { get; set; }
        public Guid RegistrationId { get; set; }
        public AuthResultType AuthResult { get; set; }
        public DateTime Created { get; set; }
        public PlasmaStatusEnum PlasmaStatus { get; set; }
        public string Reason { get; set; }
        public DateTime Updated { get; set; }
        public Guid CreatorId { get; set; }
        /// <summary>
        /// Nullable, unlike CreatorId, so a record with no updater keeps null here.
        /// </summary>
        public Guid? UpdaterId { get; set; }
        public Guid Id { get; set; }

        public string TimeLimit { get; set; }
        public ValudationType ValudationType { get; set; }
    }
}
