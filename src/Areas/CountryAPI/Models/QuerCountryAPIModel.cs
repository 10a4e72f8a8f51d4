/*
 * Sets the base query flags so the criteria input is hidden and ShowTime is on.
 */
using CALNELIA.Utility.Enum;
using System.Web;
using CALNELIA.Web.Models;

namespace CALNELIA.Web.Areas.CountryAPI.Models
{
    public class QuerCountryAPIModel : BaseQueryModel
    {
        public QuerCountryAPIModel()
        {
            this.ShowCrteria = false;
            this.ShowTime = true;
        }
    }
}
