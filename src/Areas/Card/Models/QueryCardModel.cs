/*
 * Card list query; the constructor turns on the card status field, whose value CardStatus holds.
 */
using CALNELIA.Utility.Enum;
using CALNELIA.Web.Models;

namespace CALNELIA.Web.Areas.Card.Models
{
    public class QueryCardModel : BaseQueryModel
    {
        public CardStatusEnum? CardStatus { get; set; }

        public QueryCardModel() {
            this.ShowCardStatus = true;
        }
    }
}
