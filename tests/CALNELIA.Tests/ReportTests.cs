/*
 * Drives the report module of the running site through one signed-in admin Browser that every test
 * in the class shares. SearchArchives posts a search form and then reads the data feed in a second
 * request that carries no conditions, so the rows returned depend on state the site keeps for the
 * browser's session. Dashboard scrapes one counter from the home dashboard table. The last test
 * reads that counter before and after creating a donor and a registration through the Donors
 * helpers.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.RegularExpressions;
using Xunit;

namespace CALNELIA.Tests
{
    /// <summary>Reports over HTTP: the report menu, searches with conditions, report and print pages, label
    /// reports and the dashboard figures.</summary>
    [Collection("site")]
    public class ReportTests
    {
        private readonly Browser _admin;

        /// <summary>
        /// xUnit passes in the shared SiteFixture and creates a new instance of the class for every
        /// test, so each test gets its own admin sign-in.
        /// </summary>
        public ReportTests(SiteFixture site)
        {
            _admin = site.Open(SiteFixture.Admin, SiteFixture.AdminPassword);
        }

        /// <summary>Searches the archive report (created from/to, name) and returns its data feed.</summary>
        private string SearchArchives(DateTime from, DateTime to, string name)
        {
            // Each condition pairs a ReplaceName placeholder with its value, and dates are sent as
            // yyyy-MM-dd, so only the date part counts. This uses the raw HttpContent overload, so
            // no anti-forgery token is fetched or sent.
            var page = _admin.Post("Report/Report/Search", new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["Key"] = "ArchiveList", ["Title"] = "浆员建档明细",
                ["Conditions[0].ReplaceName"] = "{from}", ["Conditions[0].Value"] = from.ToString("yyyy-MM-dd"),
                ["Conditions[1].ReplaceName"] = "{to}", ["Conditions[1].Value"] = to.ToString("yyyy-MM-dd"),
                ["Conditions[2].ReplaceName"] = "{name}", ["Conditions[2].Value"] = name,
            }));
            // The search answer must link to the ArchiveList feed. The feed itself is then posted
            // with an empty body and returned as the JSON text.
            Assert.Contains("ReportData?key=ArchiveList", page);
            return _admin.Post("Report/Report/ReportData?key=ArchiveList", new StringContent(""));
        }

        /// <summary>
        /// Matches the label cell followed by a number cell, so "...&lt;/td&gt;&lt;td&gt;42" gives
        /// 42. If the label is missing, the empty group makes int.Parse throw FormatException.
        /// </summary>
        private int Dashboard(string text) =>
            int.Parse(Regex.Match(_admin.Get("Home/Dashboard"), text + "</td><td>(\\d+)").Groups[1].Value);

        [Fact]
        public void The_menu_lists_the_reports_and_a_report_without_conditions_opens_with_its_print_page()
        {
            // The full menu lists the archive and user-list titles but not 采浆记录, and the menu
            // filtered to group 系统 leaves out the archive report.
            var menu = _admin.Get("Report/Report/Index");
            Assert.Contains("浆员建档明细", menu);
            Assert.Contains("用户清单", menu);
            Assert.DoesNotContain("采浆记录", menu);
            Assert.DoesNotContain("浆员建档明细", _admin.Get("Report/Report/Index/系统"));

            // A report with no conditions goes straight through: the final URI after redirects
            // ends in Report/Report/Report. That page links to its print page, which links to the
            // JSON feed that holds the admin user.
            var report = _admin.Get("Report/Report/Search?key=UserList&group=系统&title=用户清单");
            Assert.EndsWith("/Report/Report/Report", _admin.Last.RequestMessage.RequestUri.AbsolutePath);
            Assert.Contains("Print?key=UserList", report);
            Assert.Contains("GetReportData?key=UserList", _admin.Get("Report/Report/Print?key=UserList"));
            Assert.Contains("\"用户名\":\"admin\"", _admin.Get("Report/Report/GetReportData?key=UserList"));
        }

        [Fact]
        public void A_search_returns_the_rows_its_conditions_select()
        {
            // Six hex digits of a new GUID make the name unique across runs, so the name condition
            // selects only this donor.
            var name = "报表" + Guid.NewGuid().ToString("N").Substring(0, 6);
            var idNum = Donors.Create(_admin, name: name);
            var other = Donors.Create(_admin, name: "报表其他");

            var found = SearchArchives(DateTime.Today, DateTime.Today, name);
            Assert.Contains(idNum, found);
            Assert.DoesNotContain(other, found);

            // An empty name matches every donor created today, so both appear.
            var all = SearchArchives(DateTime.Today, DateTime.Today, "");
            Assert.Contains(idNum, all);
            Assert.Contains(other, all);

            // A date range ending yesterday leaves out today's donor. A name value carrying quotes
            // and an OR clause must give an empty data array, so the value is compared as text and
            // not joined into the query.
            Assert.DoesNotContain(idNum, SearchArchives(DateTime.Today.AddDays(-3), DateTime.Today.AddDays(-1), ""));
            Assert.Equal("{\"data\":[]}", SearchArchives(DateTime.Today, DateTime.Today, name + "' OR '1'='1"));
        }

        [Fact]
        public void A_label_report_prints_the_donor_of_its_parameter()
        {
            var idNum = Donors.Create(_admin, name: "标签测试");
            // The archive search page links the label print for the donor with para set to the
            // returned value, with & written as &amp; in the HTML. The print page then points at
            // LabelReportData, whose JSON carries the donor's name and the printer field.
            Assert.Contains("ReportPrint?key=ArchiveLabel&amp;para=" + idNum, _admin.Get("Regist/Archive/Index?Crteria=" + idNum));
            Assert.Contains("LabelReportData?key=ArchiveLabel", _admin.Get("Report/Report/ReportPrint?key=ArchiveLabel&para=" + idNum));
            var label = _admin.Get("Report/Report/LabelReportData?key=ArchiveLabel&para=" + idNum);
            Assert.Contains("\"姓名\":\"标签测试\"", label);
            Assert.Contains("\"打印人\":\"系统管理员\"", label);
        }

        [Fact]
        public void The_dashboard_counts_a_new_donor()
        {
            // Each counter is read before the change and must rise by exactly one, so nothing else
            // may create donors or registrations between the reads. The shared collection makes
            // the site's tests run one after another.
            var archives = Dashboard("浆员档案数");
            var registrations = Dashboard("今日登记");
            var idNum = Donors.Create(_admin);
            Assert.Equal(archives + 1, Dashboard("浆员档案数"));
            Donors.Register(_admin, idNum);
            Assert.Equal(registrations + 1, Dashboard("今日登记"));
        }
    }
}
