/*
 * Base for the site's authorized controllers. It exposes the signed-in user, gives each derived
 * controller its own NLog logger and logs the start and end of every action. It turns away
 * authenticated users whose powers match nothing in the controller's ViewPower list. Helpers pick
 * the redirect after a save from a per-user setting, and write or remove a per-user session
 * timestamp in the cache's Session database.
 */
using CALNELIA.DTO.User;
using CALNELIA.Redis;
using CALNELIA.Service;
using CALNELIA.Utility;
using CALNELIA.Web.Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Script.Serialization;
using System.Xml.Serialization;
using NLog;
using CALNELIA.Utility.Enum;
using CALNELIA.DTO;
using CALNELIA.Web.Models;

namespace CALNELIA.Web.Controllers
{
    [Authorize]
    public abstract class BaseController : Controller
    {
        /// <summary>
        /// Comma-separated power names allowed to view the controller; an empty string turns the
        /// power check off.
        /// </summary>
        public abstract string ViewPower { get;}

        /// <summary>
        /// Null when the request's principal is not a CustomPrincipal.
        /// </summary>
        protected new CustomPrincipal User
        {
            get { return HttpContext.User as CustomPrincipal; }
        }

        protected string UserId
        {
            // Empty when unauthenticated; OnActionExecuting passes this to Guid.Parse, so an
            // authenticated user's Id must be GUID text.
            get { return Request.IsAuthenticated ? User.User.Id.ToLowerInvariant() : ""; }
        }

        protected Guid UserGuid
        {
            get { return Request.IsAuthenticated ? User.User.UserId : Guid.Empty; }
        }

        protected Logger Log { get; private set; }

        protected BaseController()
        {
            // Uses the runtime type, so each derived controller logs under its own name.
            Log = LogManager.GetLogger(GetType().FullName);
        }

        protected override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            var routedata = RouteData;
            var con = routedata.Values["controller"];
            var act = routedata.Values["action"];
            Log.Log(LogLevel.Info, "Action Start," + con + "," + act);
            if (Request.IsAuthenticated)
            {
                // Only authenticated requests with a non-empty ViewPower are checked; the
                // class-level Authorize filter runs first, so unauthenticated requests get here
                // only on AllowAnonymous actions.
                if (ViewPower.NotNullOrEmpty())
                {
                    var userpower = ServiceManagerFactory.CreatePowerService().GetUserPowers(Guid.Parse(this.UserId));
                    // Entries are lowercased but not trimmed, so "Admin, Report" yields " report",
                    // which only a power whose name has a leading space would match.
                    var viewPower = ViewPower.Split(',').Select(m => m.ToLowerInvariant()).ToList();
                    var per = false;
                    foreach (var p in userpower)
                    {
                        // One matching power is enough; e.g. ViewPower "Admin,Report" lets in a
                        // user holding only "REPORT".
                        if (viewPower.Contains(p.Name.ToLowerInvariant()))
                        {
                            per = true;
                            break;
                        }
                    }
                    if (!per)
                    {
                        Log.Warn(string.Format("User {0} try to view {1} but do not have power to view it.", this.User.UserName, this.ViewPower));
                        TempData["UnauthorizedMessage"] = "You donot have power to view this page.";
                        // Setting Result stops the action from running, and returning before
                        // base.OnActionExecuting keeps that result.
                        filterContext.Result = new HttpUnauthorizedResult("You donot have power to view this page.");
                        return;
                    }
                }
            }

            base.OnActionExecuting(filterContext);
        }

        protected override void OnActionExecuted(ActionExecutedContext filterContext)
        {
            var routedata = RouteData;
            var con = routedata.Values["controller"];
            var act = routedata.Values["action"];
            Log.Log(LogLevel.Info, "Action End," + con + "," + act);
            base.OnActionExecuted(filterContext);
        }

        /// <summary>
        /// After a save, redirects to actionName (default "Create") when the user's
        /// AutoRedirectToCreate setting is true, otherwise to Index.
        /// </summary>
        protected ActionResult SaveAutoRedirect(string actionName = "Create")
        {
            var autoContinue = ServiceManagerFactory.CreateSettingService(this.UserGuid).GetBoolValue(SettingKeyEnum.AutoRedirectToCreate);

            if (autoContinue)
            {
                return RedirectToAction(actionName);
            }
            else
            {
                return RedirectToAction("Index");
            }
        }

        protected void SetLogin(string userName)
        {
            // Stores the current time in milliseconds under the user name, expiring after the
            // configured session minutes; HealthCheck calls this again to push the expiry forward.
            CacheHelper.GetInstance().Set(userName, DateTime.Now.TotalMilliseconds(), TimeSpan.FromMinutes(ConfigHelper.SessionExpiredMinutes), DatabaseIndexEnum.Session);
        }

        protected void SetLogout()
        {
            if (User != null)
                CacheHelper.GetInstance().Remove<long>(DatabaseIndexEnum.Session, User.UserName);
        }
    }
}
