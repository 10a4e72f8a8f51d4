/*
 * Landing and utility controller with no power restriction. It renders the admin shell with the
 * user's menu and builds dashboard counts from configured reports. It also publishes screen info
 * to a queue, reports on and restarts the shared queue subscription held by Singleton, and
 * refreshes the user's session timestamp. A password-strength pattern sits here too, along with
 * endpoints that only render views or echo TempData as JSON.
 */
using CALNELIA.DTO.User;
using CALNELIA.Service;
using CALNELIA.Service.Report;
using CALNELIA.Utility;
using CALNELIA.Utility.Exception;
using CALNELIA.Web.Areas.Regist.Models;
using CALNELIA.Web.Models;
using CALNELIA.Web.Models.Report;
using CALNELIA.Web.ViewModels.Report;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using System.Web.UI;
using System.Web.WebPages;

namespace CALNELIA.Web.Controllers
{
    [Authorize]
    public class HomeController : BaseController
    {
        public override string ViewPower
        {
            // Empty, so BaseController skips the power check for every action here.
            get { return ""; }

        }

        private static readonly string REG_CONTAIN_LOWERCASE_ASSERTION = "(?=.*[a-z])";
        private static readonly string REG_CONTAIN_UPPERCASE_ASSERTION = "(?=.*[A-Z])";
        private static readonly string REG_CONTAIN_DIGIT_ASSERTION = @"(?=.*\d)";
        private static readonly string REG_CONTAIN_SPECIAL_CHAR_ASSERTION = @"(?=.*[ !""#$%&'()*+,-./:;<=>?@\[\]\^_`{|}~])";
        /// <summary>
        /// Four lookaheads require a lowercase letter, an uppercase letter, a digit and a special
        /// character, then the whole input must be 10 to 32 characters; e.g. "Abcdefgh1!" matches
        /// while "abcdefgh1!" fails for lack of an uppercase letter.
        /// </summary>
        public readonly string PASSWORD_STRENGTH_1 = $@"{REG_CONTAIN_LOWERCASE_ASSERTION}{REG_CONTAIN_UPPERCASE_ASSERTION}{REG_CONTAIN_DIGIT_ASSERTION}{REG_CONTAIN_SPECIAL_CHAR_ASSERTION}^.{{10,32}}$";
        public ActionResult Index()
        {
            // Menu is null for an unauthenticated user or one the menu service does not know.
            ViewBag.Menu = Menu;
            return View("Admin");
        }

        public string About()
        {
            throw new AuthenticationFailedException();
        }

        public ActionResult Dashboard()
        {
            // Each "DashboardReport" entry's Value selects a report and its Text becomes the card
            // label.
            var dashboartconfig = ServiceManagerFactory.CreateConfigurationService(UserGuid).GetConfiguratuinByGroup("DashboardReport");
            var models = new List<DasbboardreportModel>();

            var reportDataService = ServiceManagerFactory.CreateReportDataService();
            foreach (var reportdata in dashboartconfig)
            {
                // Only the first row is used; reports returning no rows add no card.
                var data = reportDataService.GetReportData(reportdata.Value).FirstOrDefault();
                if (data != null)
                {
                    var row = (IDictionary<string, object>)data;
                    // The COUNT cell is unboxed with an int cast, so the report must return that
                    // column as a 32-bit integer; any other numeric type throws.
                    models.Add(new DasbboardreportModel { Text = reportdata.Text, Count = (int)row["COUNT"] });
                }
            }

            // Constant false, so the view always receives the reminder message rather than the
            // confirmation.
            var mapPswRule = false;
            TempData["MapPswRule"] = mapPswRule;
            ViewBag.PswRuleMsg = mapPswRule ? "恭喜您，密码已按照强制规则完成修改" : "请您及时按照强制规则修改登录密码";
            return View(models);
        }

        private bool Test(string input)
        {
            var _regex = new Regex(PASSWORD_STRENGTH_1);
            return _regex.IsMatch(input);
        }

        public ActionResult DemoView()
        {
            return View(new ArchiveModel());
        }

        [AllowAnonymous]
        public ActionResult UploadView()
        {
            return View(new PersonModel());
        }

        public ActionResult Admin()
        {
            return View();
        }

        [HttpPost]
        public ActionResult ScreenInfo(ScreenInfo model)
        {
            using (var queueHelper = new Utility.Queue.QueueHelper())
            {
                // The server time is stamped just before publishing to the "ScreenInfo" queue; the
                // helper is disposed when the using block ends.
                model.Created = DateTime.Now;

                queueHelper.Publish(new Utility.Queue.QueueImpl("ScreenInfo"), model);
            }

            return Json(true, JsonRequestBehavior.AllowGet);
        }

        [HttpGet]
        public ActionResult Set()
        {
            TempData["a"] = "Hello World";
            TempData["b"] = 1234;
            TempData["c"] = new UrlModel();
            TempData["d"] = new BaseQueryModel();

            // TempData is serialized as a list of key/value pairs, so the JSON holds the four
            // entries set above.
            var objs = TempData.ToList();

            var json = JsonConvert.SerializeObject(objs);

            return Content(json, "application/json");
        }

        [HttpGet]
        public ActionResult Get()
        {
            return View();
        }

        [HttpGet]
        public ActionResult Status()
        {
            return Json(Singleton.Instance.QueueStatus, JsonRequestBehavior.AllowGet);
        }

        [HttpGet]
        public ActionResult Restart()
        {
            // Cancels the current subscription task and starts a new one, then shows the fresh
            // status.
            Singleton.Instance.Restart();
            return RedirectToAction("Status");
        }


        protected IList<MenuDTO> Menu
        {
            get
            {
                // An unknown user is reported as null rather than as an error.
                if (UserId.IsEmpty()) return null;
                try
                {
                    var menu = ServiceManagerFactory.CreateMenuService().GetMenu(Guid.Parse(UserId));
                    return menu;
                }
                catch (UserNotExistException)
                {
                    return null;
                }
            }
        }

        [HttpPost]
        public ActionResult HealthCheck()
        {
            if (Request.IsAuthenticated)
            {
                var userName = User.UserName;

                // Rewrites the cache entry SetLogin keeps, restarting its session expiry;
                // unauthenticated callers just get result false.
                SetLogin(userName);

                return Json(new { result = true }, JsonRequestBehavior.AllowGet);
            }
            return Json(new { result = false }, JsonRequestBehavior.AllowGet);
        }
    }

    /// <summary>
    /// Model handed to the UploadView page.
    /// </summary>
    public class PersonModel
    {
        public string PersonId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
    }
}
