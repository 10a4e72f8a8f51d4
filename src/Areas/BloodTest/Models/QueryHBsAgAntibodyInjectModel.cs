/*
 * Query filter for HBsAg antibody injection records that hides the station input.
 */
using CALNELIA.Web.Models;

namespace CALNELIA.Web.Areas.BloodTest.Models
{
    public class QueryHBsAgAntibodyInjectModel : BaseQueryModel
    {
        public QueryHBsAgAntibodyInjectModel()
        {
            ShowStation = false;
        }
    }
}
