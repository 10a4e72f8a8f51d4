/*
 * Holds two query models. The scrap query searches by one criterion with its own title and
 * placeholder and hides the card-reading, payment and station options. The plasma query shows
 * payment, station and supply number.
 */
using System.Web;

namespace CALNELIA.Web.Areas.Collecting.Models
{
    public class QueryScrapPlasmaModel : Web.Models.SupplySnQueryModel
    {
        public QueryScrapPlasmaModel()
        {
            ShowCrteria = true;
            CrteriaTitle = "箱号";
            CrteriaPlaceHolder = "箱号";
            ShowReadCardButton = false;
            ShowIsPaied = false;
            ShowStation = false;
        }
    }

    public class QueryPlasmaModel : Web.Models.BaseQueryModel
    {
        public QueryPlasmaModel()
        {
            ShowIsPaied = true;
            ShowStation = true;
            ShowSupplyNum = true;
        }
    }
}
