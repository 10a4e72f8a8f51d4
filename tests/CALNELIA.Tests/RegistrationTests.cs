/*
 * Exercises daily registration against the running site, creating donors with the Donors helpers
 * and reading results from the returned HTML. Each refusal test first sets up a condition, through
 * the database context, WithSetting, the archive service, the cloud blacklist endpoint or an
 * archive status page. It then checks that TryRegister shows the reason and no link to
 * Regist/Registration/Save. Where the condition can be lifted, the test lifts it and calls
 * Donors.Register to show registration then succeeds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using CALNELIA.Database;
using CALNELIA.Database.Entity;
using CALNELIA.DTO;
using CALNELIA.Service;
using CALNELIA.Utility;
using CALNELIA.Utility.Enum;
using CALNELIA.Utility.Helper;
using Xunit;
using static CALNELIA.Tests.SiteFixture;

namespace CALNELIA.Tests
{
    /// <summary>Daily registration over HTTP: the eligibility screen, saving with the supply number and the queue
    /// number, today's list, the transport fee; and the rules a registration is refused by.</summary>
    [Collection("site")]
    public class RegistrationTests
    {
        private readonly Browser _admin;

        public RegistrationTests(SiteFixture site)
        {
            _admin = site.Open(SiteFixture.Admin, SiteFixture.AdminPassword);
        }

        /// <summary>
        /// Reads the plasma card that follows the label on the archive info page; if the label is
        /// missing, an empty string comes back.
        /// </summary>
        private string PlasmaCard(string idNum) => Regex.Match(_admin.Get("Regist/Archive/Info/" + idNum), "浆证号 (\\w+)").Groups[1].Value;

        [Fact]
        public void A_new_donor_is_registered_today_and_shows_in_the_list_with_the_transport_fee()
        {
            var idNum = Donors.Create(_admin, name: "登记测试");
            var supplyNum = Donors.Register(_admin, idNum);
            // The supply number is the plasma card followed by today's date as yyMMdd, that is,
            // six digits appended to the card.
            Assert.Equal(PlasmaCard(idNum) + DateTime.Today.ToString("yyMMdd"), supplyNum);

            var list = _admin.Get("Regist/Registration/Index?Crteria=" + idNum);
            Assert.Contains(supplyNum, list);
            Assert.Contains("登记测试", list);
            // The registration id is the GUID in the first Info link of the filtered list.
            var id = Regex.Match(list, "/Regist/Registration/Info/([0-9a-f-]{36})").Groups[1].Value;

            Assert.Contains("车费保存成功", _admin.Post("Regist/Registration/Update", new Dictionary<string, string> { ["Id"] = id, ["TransportFee"] = "12.5" }));
            var info = _admin.Get("Regist/Registration/Info/" + id);
            Assert.Contains(supplyNum, info);
            Assert.Contains("车费 12.5", info);
        }

        [Fact]
        public void A_second_registration_the_same_day_is_refused()
        {
            var idNum = Donors.Create(_admin);
            Donors.Register(_admin, idNum);
            Assert.Contains("今天已经登记过了", Donors.TryRegister(_admin, idNum));

            var archiveId = Donors.ArchiveId(_admin, idNum);
            // Posting Save directly with the archive id skips the eligibility screen, and the save
            // itself still refuses a second registration that day.
            var again = _admin.Post("Regist/Registration/Save", new Dictionary<string, string> { ["Archive.Id"] = archiveId, ["Archive.PlasmaCard"] = PlasmaCard(idNum) });
            Assert.Contains("该浆员今日已登记，请勿重复登记", again);
        }

        [Fact]
        public void A_donor_is_refused_until_the_least_interval_since_the_last_plasma_has_passed()
        {
            var idNum = Donors.Create(_admin);
            var archiveId = Guid.Parse(Donors.ArchiveId(_admin, idNum));
            Action<int> collectedDaysAgo = days =>
            {
                using (var db = new PowerContext())
                {
                    // Each inserted registration gets its own random supply number, and its plasma
                    // is dated at 09:00 of the same day.
                    var registration = new Registration { Id = Guid.NewGuid(), ArchiveId = archiveId, SupplyNum = "P" + Guid.NewGuid().ToString("N").Substring(0, 10), DateCollected = DateTime.Today.AddDays(-days) };
                    db.Registrations.Add(registration);
                    db.Plasmas.Add(new Plasma { Id = Guid.NewGuid(), ArchiveId = archiveId, RegistrationId = registration.Id, DateCollected = DateTime.Today.AddDays(-days).AddHours(9) });
                    db.SaveChanges();
                }
            };

            collectedDaysAgo(20);
            collectedDaysAgo(5);
            var page = Donors.TryRegister(_admin, idNum);
            // With plasmas 20 and 5 days ago, the latest is 5 days back and 9 days remain, so the
            // interval in force is 5 + 9 = 14 days.
            Assert.Contains("距上一次献浆的限制时间还有9天才能登记", page);
            Assert.DoesNotContain("/Regist/Registration/Save", page);
            Assert.Contains("献浆总次数：【2】次", page);

            using (var db = new PowerContext())
            {
                var recent = DateTime.Today.AddDays(-6);
                // Only the 5-day-old plasma is newer than 6 days. Moving it to 14 days ago meets
                // the 14-day interval, so registration then goes through.
                foreach (var plasma in db.Plasmas.Where(p => p.ArchiveId == archiveId && p.DateCollected > recent)) plasma.DateCollected = DateTime.Today.AddDays(-14);
                db.SaveChanges();
            }
            Donors.Register(_admin, idNum);
        }

        [Fact]
        public void A_donor_at_the_maximum_age_is_refused_unless_a_regular_donor_under_the_regular_maximum()
        {
            // Born exactly 40 years ago, the donor is at the MaxAge of 40 set below.
            var idNum = Donors.Create(_admin, DateTime.Today.AddYears(-40));
            var archiveId = Guid.Parse(Donors.ArchiveId(_admin, idNum));
            WithSetting(SettingKeyEnum.MaxAge, "40", () =>
            {
                var page = Donors.TryRegister(_admin, idNum);
                Assert.Contains("年龄超过限制(献浆人员年龄需要大于18岁,小于40岁)", page);
                Assert.DoesNotContain("/Regist/Registration/Save", page);

                // Marking the archive regular lifts the age refusal.
                ServiceManagerFactory.CreateArchiveService().UpdateIsRegular(archiveId, true);
                Donors.Register(_admin, idNum);
            });
        }

        [Fact]
        public void In_face_mode_a_donor_needs_the_face_picture_of_the_archive_pages()
        {
            var idNum = Donors.Create(_admin);
            WithSetting(SettingKeyEnum.RegistrationBiometricRecognitionType, "1", () =>
            {
                var page = Donors.TryRegister(_admin, idNum);
                Assert.Contains("该浆员没有人脸照，请更新", page);
                Assert.DoesNotContain("/Regist/Registration/Save", page);

                // The face picture is the GIF signature followed by the id number, base64-encoded,
                // so each donor gets distinct bytes.
                var face = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("GIF89a" + idNum));
                _admin.Post("Regist/Archive/SaveFaces", new Dictionary<string, string> { ["IDNum"] = idNum, ["Archive.PersonalInfo.PictureBase64"] = face }, "Regist/Archive/Face/" + idNum);
                Donors.Register(_admin, idNum);
            });
        }

        [Fact]
        public void With_calling_on_a_registration_gets_the_next_queue_number_of_the_exam_room()
        {
            var first = Donors.Create(_admin);
            var second = Donors.Create(_admin);
            WithSetting(SettingKeyEnum.CallWhendoRegist, "true", () =>
            {
                // The queue number is read from the success text; the next donor's number must be
                // exactly one higher.
                var number = int.Parse(Regex.Match(Donors.TryRegister(_admin, first), "登记成功，排队号：(\\d+)").Groups[1].Value);
                Assert.Contains("登记成功，排队号：" + (number + 1), Donors.TryRegister(_admin, second));
            });
        }

        [Fact]
        public void A_donor_on_the_blacklist_is_refused_with_the_stations_that_refused_him()
        {
            var idNum = Donors.Create(_admin);
            // Blacklists the donor on the cloud platform at CloudPlatform.BaseUrl, with a detail
            // text that the refusal page must repeat.
            HttpRequestHelper.PostRequest(ConfigHelper.GetStr("CloudPlatform.BaseUrl") + "BlackList/Add", new { IdNum = idNum, Detail = "丙浆站永拒" });
            var page = Donors.TryRegister(_admin, idNum);
            Assert.Contains("丙浆站永拒", page);
            Assert.DoesNotContain("/Regist/Registration/Save", page);
        }

        [Fact]
        public void A_cancelled_donor_without_a_reject_reason_is_refused()
        {
            var idNum = Donors.Create(_admin);
            // Only the plasma status is set to Canceled and no reject reason is given, yet
            // registration is refused.
            _admin.Get("Regist/Archive/UpdateArchiveCurrentPlasmaStatus?archiveId=" + Donors.ArchiveId(_admin, idNum) + "&plasmaStatus=Canceled");
            var page = Donors.TryRegister(_admin, idNum);
            Assert.Contains("该浆员已经被永拒献浆，无法登记", page);
            Assert.DoesNotContain("/Regist/Registration/Save", page);
        }
    }
}
