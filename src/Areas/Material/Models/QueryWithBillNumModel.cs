/*
 * Query settings for bill-number search: shows the criteria box with a bill-number title and hint,
 * and hides the paid, station and card-reader controls.
 */
using CALNELIA.Utility.Enum;
using System.Web;
using CALNELIA.Web.Models;

namespace CALNELIA.Web.Areas.Material.Models
{
    public class QueryWithBillNumModel : BaseQueryModel
    {
        public QueryWithBillNumModel()
        {
            this.ShowCrteria = true;
            this.ShowIsPaied = false;
            this.ShowStation = false;
            this.ShowReadCardButton = false;

            this.CrteriaTitle = "单号";
            this.CrteriaPlaceHolder = "单号";
        }
    }
}
