/*
 * Physical exam query form that turns on the inherited ShowStation and ShowSupplyNum flags when
 * constructed.
 */
using CALNELIA.Web.Models;

namespace CALNELIA.Web.Areas.PhysicalExamination.Models
{
    public class QueryPhysicalExamModel : SupplySnQueryModel
    {
        public QueryPhysicalExamModel()
        {
            ShowStation = true;
            ShowSupplyNum = true;
        }
    }
}
