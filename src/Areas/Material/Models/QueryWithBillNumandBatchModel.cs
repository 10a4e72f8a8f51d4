/*
 * Sets up the query form for bill number and batch searches. Both criteria fields are shown with
 * their titles and placeholders, and the paid, station and card-reader flags are switched off.
 */
using CALNELIA.Web.Models;

namespace CALNELIA.Web.Areas.Material.Models
{
    public class QueryWithBillNumandBatchModel : BaseQueryModel
    {
        public QueryWithBillNumandBatchModel()
        {
            ShowCrteria = true;
            ShownCrteria = true;
            ShowIsPaied = false;
            ShowStation = false;
            ShowReadCardButton = false;
            CrteriaTitle = "单号";
            nCrteriaTitle = "批号";
            CrteriaPlaceHolder = "单号";
            nCrteriaPlaceHolder = "批号";
        }
    }
}
