/*
 * Query parameters for canteen listings; the constructor switches off the inherited ShowSupplyNum
 * flag.
 */
using System.Web;
using CALNELIA.Web.Models;

namespace CALNELIA.Web.Areas.CanteenDiningManage.Models
{
    public class QueryCanteenModel : BaseQueryModel
    {
        public QueryCanteenModel()
        {
            ShowSupplyNum = false;
        }
    }
}
