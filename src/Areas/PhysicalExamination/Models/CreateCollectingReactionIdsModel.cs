/*
 * Carries the ids from IdsModel together with a supply number.
 */
using CALNELIA.Web.Areas.Regist.Models;

namespace CALNELIA.Web.Areas.PhysicalExamination.Models
{
    public class CreateCollectingReactionIdsModel : IdsModel
    {
        public string SupplySn { get; set; }
    }
}
