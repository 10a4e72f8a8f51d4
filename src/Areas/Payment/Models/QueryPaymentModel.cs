/*
 * Paging query model whose constructor turns on ShowSupplyNum and ShowStation after the base
 * constructor runs.
 */
using CALNELIA.Web.Models;

namespace CALNELIA.Web.Areas.Payment.Models
{
    public class QueryPaymentModel : BaseQueryModel
    {
        public QueryPaymentModel()
            : base()
        {
            this.ShowSupplyNum = true;
            this.ShowStation = true;
        }
    }
}
