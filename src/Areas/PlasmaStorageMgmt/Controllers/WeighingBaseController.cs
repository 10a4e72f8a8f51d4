/*
 * Declares an empty abstract base for weighing controllers, adding the MVC Authorize attribute to
 * BaseController so derived actions require an authenticated user.
 */
using CALNELIA.Web.Controllers;

namespace CALNELIA.Web.Areas.PlasmaStorageMgmt.Controllers
{
    using CALNELIA.Service;
    using CALNELIA.DTO.Plasma.PlasmaStorage;
    using CALNELIA.Utility.Enum;

    using CALNELIA.Web.Models;
    using CALNELIA.Web.Controllers;
    using CALNELIA.Web.Areas.Regist.Models;
    using CALNELIA.Web.Areas.PlasmaStorageMgmt.Models;
    using CALNELIA.Utility.Exception;
    using CALNELIA.DTO;

    [System.Web.Mvc.Authorize]
    public abstract class WeighingBaseController : BaseController
    {
    }
}
