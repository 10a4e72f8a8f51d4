using System.Linq;
using System.Web.Mvc;
using CALNELIA.Service;
using CALNELIA.Utility.Enum;
using CALNELIA.Web.Infrastructure;

namespace CALNELIA.Web.Controllers
{
    public static class PowerConstant
    {
        /// <summary>The power of the fingerprint and finger-ignore reviews (Approve/Review).</summary>
        public const string IDCHECKING_INDEX_VIEW_POWER = "IdChecking";
    }

    /// <summary>The action is open only to a user who holds the power of the given name.</summary>
    public class PowerAuthAttribute : ActionFilterAttribute
    {
        public PowerEnum Power { get; }

        public PowerAuthAttribute(PowerEnum power)
        {
            Power = power;
        }

        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            var user = filterContext.HttpContext.User as CustomPrincipal;
            var name = Power.ToString();
            if (user == null || !ServiceManagerFactory.CreatePowerService().GetUserPowers(user.User.UserId).Any(p => p.Name == name))
                filterContext.Result = new HttpUnauthorizedResult("You donot have power to view this page.");
        }
    }
}
