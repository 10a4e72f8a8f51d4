/*
 * Query model for a quick-check result search that labels its time filter as 检验时间, hides the
 * criteria and card-reader controls, and filters by an optional result.
 */
using CALNELIA.Web.Models;

namespace CALNELIA.Web.Areas.QuickCheckResultMgmt.Models
{
    public class QueryBathValidateQuickCheckResultModel : BaseQueryModel
    {
        public QueryBathValidateQuickCheckResultModel()
        {
            TimeTitle = "检验时间";
            ShowCrteria = false;
            ShowReadCardButton = false;
        }

        /// <summary>
        /// 检测结果
        /// </summary>
        public int? Result { get; set; }
    }
}
