/*
 * Common base for Material-area controllers; adds nothing to BaseController.
 */
using CALNELIA.Web.Controllers;

namespace CALNELIA.Web.Areas.Material.Controllers
{
    public abstract class MaterialBaseController : BaseController
    {
    }
}
