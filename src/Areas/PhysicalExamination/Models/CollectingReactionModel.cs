/*
 * Describes one reaction during collection for a registration: when it started, its items, the
 * reason, how it was handled and by whom, the handling result and a witness. Reaction and handling
 * items come as DTO lists, while ReactionItem, HandlingItem and IsEdit sit beside them as flat
 * fields.
 */
using CALNELIA.DTO.Plasma.PhysicalInfo;
using CALNELIA.Utility.Enum;
using CALNELIA.Web.Areas.Regist.Models;
using CALNELIA.Web.Models;
using System;
using System.Collections.Generic;

namespace CALNELIA.Web.Areas.PhysicalExamination.Models
{
    public class CollectingReactionModel : ModelBase
    {
        public Guid RegistrationId { get; set; }
        public string Creator { get; set; }
        public DateTime Create { get; set; }
        public DateTime Update { get; set; }
        public string Updater { get; set; }
        /// <summary>
        /// Nullable, so an unset start time stays null instead of defaulting to DateTime.MinValue.
        /// </summary>
        public DateTime? ReactionStart { get; set; }
        public string OtherReaction { get; set; }
        public string Reason { get; set; }
        public DateTime? HandlingStart { get; set; }
        public string OtherHandlingActivity { get; set; }
        public DateTime? HandlingFinish { get; set; }
        public string Handler { get; set; }
        public CollectingReactionHandlingResultEnum HandlingResult { get; set; }
        public string OtherResult { get; set; }
        public string Witness { get; set; }

        public virtual RegistrationModel Registration { get; set; }
        /// <summary>
        /// Starts as an empty list, so a new model can be enumerated or added to without a null
        /// check; assigning null still replaces it.
        /// </summary>
        public IList<CollectingReactionItemDTO> CollectingReactionItems { get; set; } = new List<CollectingReactionItemDTO>();

        public IList<CollectingReactionHandlingItemDTO> CollectingReactionHandlingItems { get; set; } = new List<CollectingReactionHandlingItemDTO>();

        public bool IsEdit { get; set; }
        public string ReactionItem { get; set; }
        public string HandlingItem { get; set; }
        public string Remark { get; set; }
    }
}
