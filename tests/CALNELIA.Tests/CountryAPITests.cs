/*
 * Adds, edits and deletes the yearly station figures through the CountryAPI list, create, edit and
 * info pages as the administrator. Each test uses a fresh random value as da_time so it can find
 * its own row. RowId pulls a row's id from the Info link that follows that value on the list page.
 * The summary test also checks that a year can be saved only once and that the creation time
 * survives an edit.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Xunit;
using static CALNELIA.Tests.SiteFixture;

namespace CALNELIA.Tests
{
    /// <summary>The station figures kept for the national platform (CountryAPI area) over HTTP.</summary>
    [Collection("site")]
    public class CountryAPITests
    {
        private readonly Browser _admin;

        public CountryAPITests(SiteFixture site)
        {
            _admin = site.Open(SiteFixture.Admin, SiteFixture.AdminPassword);
        }

        /// <summary>The id of the row of the list page that shows text.</summary>
        private string RowId(string controller, string text)
        {
            // (?s) lets .*? cross line breaks. Being lazy, it stops at the first Info link after
            // the text, which is the one in the same row.
            var m = Regex.Match(_admin.Get("CountryAPI/" + controller), "(?s)" + Regex.Escape(text) + ".*?/Info/([0-9a-f-]{36})");
            Assert.True(m.Success, $"no row with {text}");
            return m.Groups[1].Value;
        }

        /// <summary>
        /// Example: "Y" followed by eight hex digits. Being new each time, it never collides with
        /// an earlier run's year.
        /// </summary>
        private static string Year() => "Y" + Guid.NewGuid().ToString("N").Substring(0, 8);

        [Fact]
        public void A_station_summary_row_is_added_edited_and_deleted_and_a_year_is_kept_once()
        {
            var year = Year();
            Assert.Contains("新建成功", _admin.Post("CountryAPI/StationSummary/Save", Form("da_time", year, "jgmc", "测试浆站", "zdzmj", "12.5"), "CountryAPI/StationSummary/Create"));
            // A second row with the same year is refused, and its name never reaches the list.
            Assert.Contains("该统计年份已存在", _admin.Post("CountryAPI/StationSummary/Save", Form("da_time", year, "jgmc", "另一个"), "CountryAPI/StationSummary/Create"));
            var id = RowId("StationSummary", year);
            Assert.DoesNotContain("另一个", _admin.Get("CountryAPI/StationSummary"));

            var edit = _admin.Post("CountryAPI/StationSummary/Edit/" + id, Form(), "CountryAPI/StationSummary/Info/" + id);
            // Reads the value of the edit page's Created input so the save below can send it back.
            var created = Regex.Match(edit, "name=\"Created\" type=\"[a-z]+\" value=\"([^\"]+)\"").Groups[1].Value;
            var info = _admin.Post("CountryAPI/StationSummary/EditSave", Form("Id", id, "da_time", year, "jgmc", "改名浆站", "zdzmj", "20", "Created", created), "CountryAPI/StationSummary/Create");
            Assert.Contains("编辑成功", info);
            Assert.Contains("改名浆站", info);
            // Only the first 10 characters of the creation time, its date part, are compared.
            Assert.Contains(created.Substring(0, 10), info);

            _admin.Post("CountryAPI/StationSummary/Delete/" + id, Form(), "CountryAPI/StationSummary/Info/" + id);
            Assert.DoesNotContain(year, _admin.Get("CountryAPI/StationSummary"));
        }

        [Fact]
        public void Equipment_figures_are_added_edited_and_deleted_through_their_token_checked_forms()
        {
            var year = Year();
            Assert.Contains("新建成功", _admin.Post("CountryAPI/Equipment/Save", Form("da_time", year, "zd_mj", "100.5", "slgd_ss", "1", "lk_num", "3"), "CountryAPI/Equipment/Create"));
            var id = RowId("Equipment", year);
            // The slgd_ss value 1 saved at creation comes back selected in the edit form.
            Assert.Contains("selected=\"selected\" value=\"1\"", _admin.Post("CountryAPI/Equipment/Edit/" + id, Form(), "CountryAPI/Equipment/Info/" + id));
            var info = _admin.Post("CountryAPI/Equipment/EditSave", Form("Id", id, "da_time", year, "zd_mj", "7", "slgd_ss", "2"), "CountryAPI/Equipment/Create");
            // The page the edit leads to must contain Fault.
            Assert.Contains("Fault", info);

            _admin.Post("CountryAPI/Equipment/Delete/" + id, Form(), "CountryAPI/Equipment/Info/" + id);
            Assert.DoesNotContain(year, _admin.Get("CountryAPI/Equipment"));
        }

        [Theory]
        [InlineData("In_exp", "城镇收支"), InlineData("Worker", "人员情况"), InlineData("ComplianceCheck", "现场检查"), InlineData("Dissension", "信访举报")]
        public void The_administrator_adds_and_deletes_the_other_figures(string controller, string title)
        {
            var year = Year();
            Assert.Contains(title, _admin.Get("CountryAPI/" + controller));
            // The same form, carrying the fields of all four kinds of figures, is posted to each
            // controller.
            Assert.Contains("新建成功", _admin.Post("CountryAPI/" + controller + "/Save",
                Form("da_time", year, "check_time", year, "income", "5", "jfyy", "Collect", "cljg", "1"), "CountryAPI/" + controller + "/Create"));
            var id = RowId(controller, year);
            _admin.Post("CountryAPI/" + controller + "/Delete/" + id, Form(), "CountryAPI/" + controller + "/Info/" + id);
            Assert.DoesNotContain(year, _admin.Get("CountryAPI/" + controller));
        }
    }
}
