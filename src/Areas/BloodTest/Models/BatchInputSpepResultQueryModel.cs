/*
 * Sets the inherited BaseQueryModel defaults for batch SPEP result input: ShowCrteria and
 * ShowReadCardButton turn off, and TimeTitle becomes the collection-time label "采集时间".
 */
using System.Web;
using CALNELIA.Web.Models;

namespace CALNELIA.Web.Areas.BloodTest.Models
{
    public class BatchInputSpepResultQueryModel : BaseQueryModel
    {
        public BatchInputSpepResultQueryModel()
        {
            ShowCrteria = false;
            ShowReadCardButton = false;
            TimeTitle = "采集时间";
        }
    }
}
