/*
 * Only hides the criteria input, leaving the other base query options unchanged.
 */
using CALNELIA.Utility.Enum;
using System.Web;
using CALNELIA.Web.Models;

namespace CALNELIA.Web.Areas.Material.Models
{
    public class QueryWithoutCrteriaModel : BaseQueryModel
    {
        public QueryWithoutCrteriaModel()
        {
            this.ShowCrteria = false;
        }
    }
}
