/*
 * Checks donor payment through the Payment area pages as the admin, reading stored payments,
 * plasma and points back through a new PowerContext. Forms are rebuilt from the served pages with
 * Form, which keeps the values the service filled in and overrides the named ones, so a test
 * states only the fees it changes. Settings are written through the setting service or the
 * settings page and set back in finally blocks, since other tests run on the same site.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using CALNELIA.Database;
using CALNELIA.Database.Entity;
using CALNELIA.DTO;
using CALNELIA.Service;
using CALNELIA.Utility.Enum;
using Xunit;

namespace CALNELIA.Tests
{
    /// <summary>Donor payment over HTTP: a donor collected today paid with his fees and points, the points redeemed and
    /// adjusted, the edit offered by the permission setting, and the fees the award rules, standards and vaccinations give.</summary>
    [Collection("site")]
    public class PaymentTests
    {
        private const string Area = "Payment/";
        private readonly Browser _admin;

        public PaymentTests(SiteFixture site)
        {
            _admin = site.Open(SiteFixture.Admin, SiteFixture.AdminPassword);
        }

        /// <summary>The page's hidden and text fields with the given ones over them.</summary>
        private static Dictionary<string, string> Form(string page, params string[] fields)
        {
            // Scrapes inputs written with name, type and value in that order, keeping hidden and
            // text ones, HTML-decoded. Each override is split at its first '=', so "TotalFee=120"
            // sets TotalFee to 120, and a value may itself contain '='.
            var values = new Dictionary<string, string>();
            foreach (Match m in Regex.Matches(page, "name=\"([^\"]+)\" type=\"(?:hidden|text)\" value=\"([^\"]*)\""))
                values[m.Groups[1].Value] = WebUtility.HtmlDecode(m.Groups[2].Value);
            foreach (var f in fields) values[f.Substring(0, f.IndexOf('='))] = f.Substring(f.IndexOf('=') + 1);
            return values;
        }

        /// <summary>
        /// Reads a text input's value as a decimal with the invariant culture, so 11.6 parses with
        /// a dot whatever the machine's culture.
        /// </summary>
        private static decimal Field(string page, string name) =>
            decimal.Parse(Regex.Match(page, "name=\"" + name + "\" type=\"text\" value=\"([^\"]*)\"").Groups[1].Value, CultureInfo.InvariantCulture);

        /// <summary>Sets the setting (made with the default its reader gives when it has no row yet).</summary>
        private static void Setting(string key, string value)
        {
            var settings = ServiceManagerFactory.CreateSettingService();
            settings.GetStringValue(key, new SettingDTO { Key = key, Value = "0" });
            settings.UpdateSetting(new SettingDTO { Key = key, Value = value });
        }

        /// <summary>Posts the new-payment form of the supply number as the service filled it in, with the fields given.</summary>
        private string Pay(string supplyNum, params string[] fields) =>
            _admin.Post(Area + "Payment/Save", Form(_admin.Get(Area + "Payment/Create?SupplyNum=" + supplyNum), fields));

        /// <summary>
        /// The payment of the registration with this supply number; Single requires exactly one.
        /// </summary>
        private static Payment Payment(string supplyNum)
        {
            using (var db = new PowerContext())
                return db.Payments.Single(p => db.Registrations.Any(r => r.Id == p.RegistrationId && r.SupplyNum == supplyNum));
        }

        [Fact]
        public void A_donor_collected_today_is_paid_once_and_the_ledger_shows_his_points()
        {
            var idNum = Donors.Collected(_admin, out var supplyNum);
            Assert.Contains(supplyNum, _admin.Get(Area + "Payment/Index"));

            // Pays 120 in lost income, online; the saved view shows the payment and its total.
            var view = Pay(supplyNum, "LostIncome=120", "TotalFee=120", "IsOnlinePaid=true");
            Assert.Contains("付费信息", view);
            Assert.Contains("补助合计 120", view);
            using (var db = new PowerContext()) Assert.True(db.Plasmas.Single(p => p.SupplySn == supplyNum).IsPaid);
            // The payment service's bill list for the donor's ID number shows the same total, and
            // the paid bag leaves the batch list.
            Assert.Contains("\"TotalFee\": 120", new WebClient { Encoding = System.Text.Encoding.UTF8 }.DownloadString("http://127.0.0.1:8070/pay/Bills?IdNum=" + idNum));
            Assert.DoesNotContain(supplyNum, _admin.Get(Area + "Payment/Batch"));

            // A second save for the same registration is refused, and the error is shown on the
            // list the post returns to.
            var again = new Dictionary<string, string> { ["RegistrationId"] = Payment(supplyNum).RegistrationId.ToString(), ["SupplyNum"] = supplyNum, ["TotalFee"] = "1" };
            _admin.Post(Area + "Payment/Save", again);
            var list = _admin.Get(Area + "Payment/Index?Crteria=" + idNum);
            Assert.Contains("新建失败,该流水号已付费", list);
            Assert.Contains(supplyNum, list);

            // Searching the points ledger by ID number lands on the donor's edit page, which shows
            // the 10 points this payment earned.
            var ledger = _admin.Get(Area + "Integral/Index?Crteria=" + idNum);
            Assert.EndsWith("/Integral/Edit", _admin.Last.RequestMessage.RequestUri.AbsolutePath);
            Assert.Contains("可用积分 10", ledger);
        }

        [Fact]
        public void With_the_setting_on_the_donations_are_counted_over_the_last_twelve_months()
        {
            // A second bag for the same donor is dated two years back, so counting only the last
            // twelve months leaves it out and shows 1.
            Donors.Collected(_admin, out var supplyNum);
            using (var db = new PowerContext())
            {
                var bag = db.Plasmas.Single(p => p.SupplySn == supplyNum);
                db.Plasmas.Add(new Plasma { Id = Guid.NewGuid(), ArchiveId = bag.ArchiveId, RegistrationId = bag.RegistrationId, SupplySn = "0" + supplyNum, DateCollected = DateTime.Today.AddYears(-2) });
                db.SaveChanges();
            }
            SiteFixture.WithSetting(SettingKeyEnum.IsStatisticsPlasmaNumByLast12Month, "true", () => Assert.Contains("献浆次数 1", _admin.Get(Area + "Payment/Create?SupplyNum=" + supplyNum)));
        }

        [Fact]
        public void Points_are_redeemed_and_deducted_from_the_available_ones_first_to_expire_and_never_beyond_them()
        {
            var idNum = Donors.Collected(_admin, out var supplyNum);
            // Paying credits the collection's points; adding them again for the same registration
            // throws AlreadyExistException.
            Pay(supplyNum);
            var archiveId = Donors.ArchiveId(_admin, idNum);
            Assert.Throws<Utility.Exception.AlreadyExistException>(() =>
                ServiceManagerFactory.CreateIntegralService().AddIntegralAfterCollectingPlasma(Payment(supplyNum).RegistrationId, "x", "x"));
            Func<string, string, Dictionary<string, string>> change = (marks, expired) =>
                new Dictionary<string, string> { ["useIntegral"] = marks, ["note"] = "测试", ["expiredDate"] = expired, ["archiveId"] = archiveId };

            // Worked through: 10 points from the payment plus 5 adjusted with a 30-day expiry give
            // 15. Redeeming 7 leaves 8. The check for a single unexchanged Normal row of 8 expects
            // the 5 adjusted points to be used up first, then 2 of the 10.
            _admin.Post(Area + "Integral/AdjustmentIntegral", change("5", DateTime.Today.AddDays(30).ToString("yyyy-MM-dd")));
            Assert.Contains("可用积分 15", _admin.Get(Area + "Integral/Edit?IdNum=" + idNum));
            var page = _admin.Post(Area + "Integral/UseIntegral", change("7", ""));
            Assert.Contains("可用积分 8", page);
            Assert.Contains("已兑换 -7", page);
            using (var db = new PowerContext())
            {
                var id = Guid.Parse(archiveId);
                var left = db.Integrals.Single(i => i.ArchiveId == id && i.ExchangeFlag == null);
                Assert.Equal(8, left.IntegralMarks);
                Assert.Equal(IntegralType.Normal, left.IntegralType);
            }
            // Neither redeeming nor deducting may go past the 8 points left; deducting exactly 8
            // leaves 0.
            Assert.Contains("兑换数额太大，积分不足", _admin.Post(Area + "Integral/UseIntegral", change("9", "")));
            Assert.Contains("扣除数额太大，积分不足", _admin.Post(Area + "Integral/AdjustmentIntegral", change("-9", DateTime.Today.ToString("yyyy-MM-dd"))));
            Assert.Contains("可用积分 0", _admin.Post(Area + "Integral/AdjustmentIntegral", change("-8", DateTime.Today.ToString("yyyy-MM-dd"))));
        }

        [Fact]
        public void A_payment_is_edited_only_by_the_users_the_permission_setting_names()
        {
            var idNum = Donors.Collected(_admin, out var supplyNum);
            Pay(supplyNum, "TransportFee=20", "TotalFee=20");
            var payment = Payment(supplyNum);
            // The edit form is built before the setting changes, with the transport fee and the
            // total raised to 30.
            var edit = Area + "Payment/Edit/" + payment.Id;
            var form = Form(_admin.Get(edit + "?CollectedVolume=580&supplyNum=" + supplyNum), "TransportFee=30", "TotalFee=30");
            try
            {
                // With only another user named, the admin sees no edit link, and his posted edit
                // leaves the total at 20. Naming him as well brings the link back.
                Setting("SupplyPayModificationPermission", "cashier");
                Assert.DoesNotContain(edit, _admin.Get(Area + "Payment/Index?Crteria=" + idNum));
                _admin.Post(Area + "Payment/Edit", form);
                Assert.Equal(20m, Payment(supplyNum).TotalFee);
                Setting("SupplyPayModificationPermission", "cashier,admin");
                var list = _admin.Get(Area + "Payment/Index?Crteria=" + idNum);
                Assert.Contains(edit, list);
            }
            finally
            {
                // The setting is put back to All even if an assertion fails; the last edit below
                // relies on that value letting the admin save.
                Setting("SupplyPayModificationPermission", "All");
            }
            Assert.Contains("修改成功", _admin.Post(Area + "Payment/Edit", form));
            Assert.Equal(30m, Payment(supplyNum).TotalFee);
        }

        [Fact]
        public void An_award_rule_the_standards_and_the_year_s_vaccinations_give_the_fees_and_the_total()
        {
            var idNum = Donors.Collected(_admin, out var supplyNum);
            var year = DateTime.Today.Year.ToString();
            // A rule for archives created this year: after one year and one donation, an award of
            // 50 and a VindicateFee of 10, enabled. An identical second rule is refused.
            var rule = new Dictionary<string, string> { ["ArchiveCreatedYears"] = year, ["AwardYears"] = "1", ["AwardTimes"] = "1", ["AwardFee"] = "50", ["VindicateFee"] = "10", ["Status"] = "true" };
            Assert.Contains("新建成功", _admin.Post(Area + "AwardVindicate/Create", rule));
            Assert.Contains("新建失败", _admin.Post(Area + "AwardVindicate/Create", rule));
            // The rule's id is taken from its edit link on the filtered list.
            var id = Regex.Match(_admin.Get(Area + "AwardVindicate/Index?ArchiveCreatedYears=" + year + "&AwardTimes=1"), "AwardVindicate/Edit/([0-9a-f-]{36})").Groups[1].Value;
            var payments = ServiceManagerFactory.CreatePaymentService();
            try
            {
                var settings = _admin.Get("Admin/Setting");
                // Lost income is set through the settings page: the regex finds its row by label
                // and key, then takes the id from its edit link.
                var lostIncome = Regex.Match(settings, "<td>误工补助标准</td>\\s*<td>LostIncome</td>.*?/Admin/Setting/Edit/(\\d+)", RegexOptions.Singleline).Groups[1].Value;
                _admin.Post("Admin/Setting/Edit", Form(_admin.Get("Admin/Setting/Edit/" + lostIncome), "Value=100"));
                // Sets a vaccine subsidy of 30 and the flag that adds it, and records an injection
                // this year directly in the database.
                Setting("VaccineSubvention", "30");
                Setting(SettingKeyEnum.Is194AddVaccineSubvention.ToString(), "true");
                using (var db = new PowerContext())
                {
                    db.InjectInfos.Add(new InjectInfo { Id = Guid.NewGuid(), ArchiveId = Guid.Parse(Donors.ArchiveId(_admin, idNum)), VaccineId = Guid.NewGuid(), InjectDate = DateTime.Now });
                    db.SaveChanges();
                }
                // The create page fills the fee fields so that 100 + 50 + 11.6 + 30 = 191.6, the
                // total the saved payment keeps.
                var page = _admin.Get(Area + "Payment/Create?SupplyNum=" + supplyNum);
                Assert.Equal(100m, Field(page, "LostIncome"));
                Assert.Equal(50m, Field(page, "Awarded"));
                Assert.Equal(11.6m, Field(page, "Awarded2"));
                Assert.Equal(30m, Field(page, "VaccineSubvention"));
                Assert.Equal(191.6m, Field(page, "TotalFee"));
                Pay(supplyNum);
                Assert.Equal(191.6m, Payment(supplyNum).TotalFee);
                // Once the donor is paid, the year's award and vaccine subsidy left for him are
                // both 0.
                Assert.Equal(0m, payments.GetAwardedOfThisYear(idNum, ""));
                Assert.Equal(0m, payments.GetVaccineSubvention(idNum, ""));

                // Raising the rule's award to 80 leaves 30 for the year, which is 80 less the 50
                // already paid.
                var edit = Form(_admin.Get(Area + "AwardVindicate/Edit/" + id), "AwardFee=80", "Status=true");
                Assert.Contains("修改成功", _admin.Post(Area + "AwardVindicate/Update", edit));
                Assert.Equal(30m, payments.GetAwardedOfThisYear(idNum, ""));
            }
            finally
            {
                // Resets lost income and the vaccine flag, and deletes the rule, even when an
                // assertion fails.
                Setting("LostIncome", "0");
                Setting(SettingKeyEnum.Is194AddVaccineSubvention.ToString(), "false");
                Assert.Contains("删除成功", _admin.Post(Area + "AwardVindicate/Delete/" + id, SiteFixture.Form(), Area + "AwardVindicate/Edit/" + id));
            }
            // The deleted rule's id is gone from the rule list.
            Assert.DoesNotContain(id, _admin.Get(Area + "AwardVindicate/Index"));
        }
    }
}
