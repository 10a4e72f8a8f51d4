/*
 * Delivery query whose constructor turns on the base model's station field.
 */
using CALNELIA.Utility.Enum;
using CALNELIA.Web.Models;

namespace CALNELIA.Web.Areas.Card.Models
{
    public class QueryDeliverModel : BaseQueryModel
    {
        public QueryDeliverModel() {
            base.ShowStation = true;
        }
    }
}
