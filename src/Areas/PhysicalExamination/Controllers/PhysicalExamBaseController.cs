/*
 * Shared base for controllers in this area, adding only an authentication requirement.
 */
using System.Web;
using System.Web.Mvc;

using CALNELIA.DTO;
using CALNELIA.Service;
using CALNELIA.Web.Controllers;

namespace CALNELIA.Web.Areas.PhysicalExamination.Controllers
{
    /// <summary>
    /// Inherited, so derived controllers' actions require a signed-in user by default.
    /// </summary>
    [Authorize]
    public abstract class PhysicalExamBaseController : BaseController
    {      

    }
}
