/*
 * Shared abstract base for controllers in the Collecting area, extending BaseController without
 * adding members.
 */
using CALNELIA.Web.Controllers;
using CALNELIA.Web.Models;
using System.CodeDom;
using System.Web;
using System.Web.Mvc;

namespace CALNELIA.Web.Areas.Collecting.Controllers
{
    /// <summary>
    /// Applied at class level, so anonymous requests to derived controllers' actions are rejected.
    /// </summary>
    [Authorize]
    public abstract class CollectingBaseController : BaseController
    {
        protected CollectingBaseController()
        {
        }

    }
}
