/*
 * Turns on the station, time and supply-number flags inherited from SupplySnQueryModel and sets
 * the criteria title and placeholder text.
 */
using CALNELIA.Web.Models;

namespace CALNELIA.Web.Areas.Regist.Models
{
    public class QueryRegistrationModel : SupplySnQueryModel
    {
        public QueryRegistrationModel()
        {
            ShowStation = true;
            ShowTime = true;
            ShowSupplyNum = true;
            CrteriaTitle = "查询条件";
            CrteriaPlaceHolder = "身份证/浆证号/档案号/姓名";
        }
    }
}
