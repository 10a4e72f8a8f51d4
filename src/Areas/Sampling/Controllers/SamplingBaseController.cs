/*
 * Abstract base for Sampling-area controllers, built on the site-wide base controller.
 */
using System.Web;
using System.Web.Mvc;

namespace CALNELIA.Web.Areas.Sampling.Controllers
{
    /// <summary>
    /// Subclasses inherit this, so their actions require an authenticated user.
    /// </summary>
    [Authorize]
    public abstract class SamplingBaseController: CALNELIA.Web.Controllers.BaseController
    {
    }
}
