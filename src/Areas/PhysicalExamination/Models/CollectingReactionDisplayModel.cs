/*
 * Query model for the collecting reaction list, holding the result rows and a supply number
 * filter.
 */
using CALNELIA.Web.Models;
using System.Collections.Generic;

namespace CALNELIA.Web.Areas.PhysicalExamination.Models
{
    public class CollectingReactionDisplayModel : BaseQueryModel
    {
        public CollectingReactionDisplayModel()
        {
            // Sets the inherited ShowSupplyNum flag at construction, so each new instance starts
            // with it on.
            ShowSupplyNum = true;
        }

        public IList<CollectingReactionModel> CollectingReactionModels { get; set; }
        public string SupplySn { get; set; }
    }
}
