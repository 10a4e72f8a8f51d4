/*
 * Abstract base adding an Authorize requirement to BaseController for every controller deriving
 * from it.
 */
using System.Web;
using System.Web.Mvc;

namespace CALNELIA.Web.Areas.Regist.Controllers
{
    [Authorize]
    public abstract class RegistBaseController : CALNELIA.Web.Controllers.BaseController
    {
    }
}
