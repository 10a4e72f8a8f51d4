using System.Web.Mvc;
using CALNELIA.Web.Controllers;

namespace CALNELIA.Web.Areas.WarehouseMgmt.Controllers
{
    /// <summary>
    /// Every controller in this area requires a signed-in user; anonymous requests are rejected
    /// before any action runs.
    /// </summary>
    [Authorize]
    public abstract class WarehouseMgmtBaseController : BaseController
    {
        /// <summary>The most items an operation log names one by one.</summary>
        protected const int BatchBounceBoxMaxNum = 10;
    }
}
