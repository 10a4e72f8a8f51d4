/*
 * Signs users in and out with forms authentication. The POST login hashes the password with SHA-1
 * and checks it through the user management service. It serializes the user's details to JSON as
 * the ticket's user data and writes the encrypted ticket as an HttpOnly cookie before redirecting.
 * Bad credentials redisplay the form with an error.
 */
using System;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;
using CALNELIA.Service;
using CALNELIA.Utility;
using CALNELIA.Utility.Exception;
using CALNELIA.Web.Infrastructure;
using CALNELIA.Web.Models;
using Newtonsoft.Json;

namespace CALNELIA.Web.Controllers
{
    /// <summary>
    /// 登录 / 退出
    /// </summary>
    public class AccountController : BaseController
    {
        public override string ViewPower => "";

        [AllowAnonymous]
        public ActionResult Login(string returnUrl)
        {
            ViewBag.ReturnUrl = returnUrl;
            return View();
        }

        [HttpPost]
        [AllowAnonymous]
        [ValidateAntiForgeryToken]
        public ActionResult Login(string userName, string password, string returnUrl)
        {
            ViewBag.ReturnUrl = returnUrl;
            try
            {
                // A null password is hashed as an empty string instead of throwing. Only the two
                // exception types caught below become the error message, and any other exception
                // propagates.
                var user = ServiceManagerFactory.CreateUserManagementService(Guid.Empty).CheckLogin(userName, (password ?? "").EncryptSha1());
                var model = new CustomPrincipalSerializeModel
                {
                    UserName = user.UserName,
                    IsAdmin = user.UserName.Contains("admin"),
                    User = new UserModel { Id = user.Id.ToString(), UserId = user.Id, UserName = user.UserName, Name = user.Name, DeptName = user.DeptName, DeptCode = user.DeptCode, TopDeptCode = user.TopDeptCode }
                };
                // The ticket is not persistent and expires one configured forms timeout after now.
                // Its user data is the JSON of the principal model built above.
                var ticket = new FormsAuthenticationTicket(1, user.UserName, DateTime.Now, DateTime.Now.Add(FormsAuthentication.Timeout),
                    false, JsonConvert.SerializeObject(model));
                Response.Cookies.Add(new HttpCookie(FormsAuthentication.FormsCookieName, FormsAuthentication.Encrypt(ticket)) { HttpOnly = true });
                SetLogin(user.UserName);
                // Url.IsLocalUrl keeps returnUrl from pointing off-site; a missing or external
                // returnUrl goes to Home/Index instead.
                return Url.IsLocalUrl(returnUrl) ? (ActionResult)Redirect(returnUrl) : RedirectToAction("Index", "Home");
            }
            catch (Exception ex) when (ex is AuthenticationFailedException || ex is UserNotExistException)
            {
                ViewBag.ErrorMsg = "用户名或密码错误";
                return View();
            }
        }

        public ActionResult Logout()
        {
            SetLogout();
            // SignOut removes the forms cookie, so the next request is anonymous and lands on the
            // login page.
            FormsAuthentication.SignOut();
            return RedirectToAction("Login");
        }
    }
}
