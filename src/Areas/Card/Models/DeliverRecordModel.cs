/*
 * Carries one delivery record for display: the archive and personal info it belongs to, the
 * archive id, its creation time and the handler name.
 */
using CALNELIA.Utility.Enum;
using CALNELIA.Web.Areas.Regist.Models;
using CALNELIA.Web.Models;
using System;

namespace CALNELIA.Web.Areas.Card.Models
{
    public class DeliverRecordModel : ModelBase
    {
        public ArchiveModel Archive { get; set; }

        public PersonalInfoModel PersonalInfo { get; set; }

        public Guid ArchiveId { get; set; }

        public DateTime Created { get; set; }

        public string HandlerName { get; set; }
    }
}
