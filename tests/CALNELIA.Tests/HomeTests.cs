/*
 * Checks sign-in end to end over HTTP. An administrator opened through the shared site fixture
 * gets the menu, the dashboard and a true health check. A wrong password is refused, and a later
 * dashboard request ends at the login page.
 */
using System.Net;
using Xunit;

namespace CALNELIA.Tests
{
    [Collection("site")]
    public class HomeTests
    {
        private readonly SiteFixture _site;

        /// <summary>
        /// The site fixture is shared by every class in the "site" collection, so each test opens
        /// its own browser session from it.
        /// </summary>
        public HomeTests(SiteFixture site) => _site = site;

        [Fact]
        public void AdministratorSignsInAndSeesMenuAndDashboard()
        {
            using (var browser = _site.Open(SiteFixture.Admin, SiteFixture.AdminPassword))
            {
                var home = browser.Get("");
                Assert.Contains("系统管理", home);
                Assert.Contains("/Admin/User/Index", home);
                var dashboard = browser.Get("Home/Dashboard");
                Assert.Equal(HttpStatusCode.OK, browser.Last.StatusCode);
                Assert.Contains("用户数", dashboard);
                Assert.Contains("true", browser.Post("Home/HealthCheck", new System.Collections.Generic.Dictionary<string, string>(), "Account/Login"));
            }
        }

        [Fact]
        public void WrongPasswordIsRefusedAndPagesStayClosed()
        {
            using (var browser = _site.Open())
            {
                Assert.Contains("用户名或密码错误", browser.SignIn(SiteFixture.Admin, "wrong"));
                browser.Get("Home/Dashboard");
                // The dashboard request is judged by the URI of the last response's request, which
                // must point at the login page rather than the dashboard.
                Assert.Contains("Account/Login", browser.Last.RequestMessage.RequestUri.ToString());
            }
        }
    }
}
