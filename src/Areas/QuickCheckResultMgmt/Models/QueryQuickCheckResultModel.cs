/*
 * Query model for quick-check results with an extra sample-number filter and the criteria panel
 * hidden.
 */
using CALNELIA.Web.Models;

namespace CALNELIA.Web.Areas.QuickCheckResultMgmt.Models
{
    public class QueryQuickCheckResultModel : SupplySnQueryModel
    {
        public QueryQuickCheckResultModel()
        {
            ShowCrteria = false;
        }

        public string SampleNum { get; set; }
    }
}
