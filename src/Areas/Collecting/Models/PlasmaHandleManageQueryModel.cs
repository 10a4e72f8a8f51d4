/*
 * A query model built on the shared base query model, with ShowSupplyNum switched off at
 * construction.
 */
using System.ComponentModel.DataAnnotations;
using CALNELIA.Utility;

namespace CALNELIA.Web.Areas.Collecting.Models
{
    public class PlasmaHandleManageQueryModel : Web.Models.BaseQueryModel
    {
        public PlasmaHandleManageQueryModel()
        {
            ShowSupplyNum = false;
        }
    }
}
