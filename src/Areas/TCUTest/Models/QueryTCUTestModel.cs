/*
 * Query filter for TCU tests that hides the supply number input.
 */
using CALNELIA.Web.Models;

namespace CALNELIA.Web.Areas.TCUTest.Models
{
    public class QueryTCUTestModel : BaseQueryModel
    {
        public QueryTCUTestModel()
        {
            ShowSupplyNum = false;
        }
    }
}
