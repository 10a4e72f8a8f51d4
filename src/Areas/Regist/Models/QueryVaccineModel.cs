/*
 * Presets a vaccine query form by turning the inherited station flag off and the plasma-type flag
 * on.
 */
using CALNELIA.Web.Models;
using System.ComponentModel.DataAnnotations;

namespace CALNELIA.Web.Areas.Regist.Models
{
    public class QueryVaccineModel : BaseQueryModel
    {
        public QueryVaccineModel()
        {
            ShowStation = false; //这二个是用来判断是否显示批次站点查询框的
            ShowPlasmaType = true;
        }
    }
}
