using System;
using System.Web;
using System.Web.Mvc;

namespace CALNELIA.Web.Infrastructure
{
    /// <summary>
    /// Names the owner of TempData kept in Redis: the signed-in user's name, otherwise an anonymous
    /// id kept in a cookie (made on the first request that needs it).
    /// </summary>
    public class DefaultITempDataUserProvider : ITempDataUserProvider
    {
        private const string CookieName = "TempDataUser";

        public string GetUser(ControllerContext context)
        {
            var http = context.HttpContext;
            var identity = http.User?.Identity;
            if (identity != null && identity.IsAuthenticated && !string.IsNullOrEmpty(identity.Name))
            {
                return identity.Name;
            }

            var cookie = http.Request.Cookies[CookieName];
            if (!string.IsNullOrEmpty(cookie?.Value))
            {
                return cookie.Value;
            }

            var id = Guid.NewGuid().ToString("N");
            http.Response.Cookies.Add(new HttpCookie(CookieName, id) { HttpOnly = true });
            return id;
        }
    }
}
