/*
 * Query form for blood routine lists with no fields beyond those of BaseQueryModel.
 */
using CALNELIA.Web.Models;

namespace CALNELIA.Web.Areas.PhysicalExamination.Models
{
    public class QueryBloodRoutineModel : BaseQueryModel
    {
    }
}
