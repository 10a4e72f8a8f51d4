/*
 * Base for Payment controllers; [Authorize] requires an authenticated user for every action.
 */
using System.Web.Mvc;

namespace CALNELIA.Web.Areas.Payment.Controllers
{
    [Authorize]
    public abstract class PaymentBaseController : CALNELIA.Web.Controllers.BaseController
    {
    }
}
