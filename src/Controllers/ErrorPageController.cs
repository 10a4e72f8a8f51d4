/*
 * Renders the error view with the given HTTP status code, a status message carrying the supplied
 * marker, and the exception wrapped in a HandleErrorInfo.
 */
namespace CALNELIA.Web.Controllers
{
    using System;
    using System.Net.Mail;
    using System.Web.Configuration;
    using System.Web.Mvc;

    public class ErrorPageController : Controller
    {
        public ActionResult Error(int statusCode, Exception exception, string marker)
        {
            this.Response.StatusCode = statusCode;
            this.ViewBag.StatusCode = statusCode + " 错误，请联系管理员并提供以下标识符 " + marker;
            HandleErrorInfo model = new HandleErrorInfo(exception, "ControllName", "ActionName");
            return base.View(model);
        }
    }
}
