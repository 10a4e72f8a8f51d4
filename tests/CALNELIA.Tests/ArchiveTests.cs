/*
 * Tests drive the admin site's Regist area through the signed-in admin browser. Each posts forms
 * built with Form and then searches the returned HTML for messages and values, with ids for later
 * steps scraped out of pages by regular expressions. Tests that depend on a setting switch it
 * through the setting service inside try/finally and reset it to "false". The cloud-platform test
 * seeds the cloud service over HTTP before creating the archive.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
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
    /// <summary>
    /// Donor archives over HTTP (the Regist area but registration): archives and their residence permits,
    /// fingerprints, face and card pictures, ID and recent photos, personal-info changes, check results and
    /// collecting records; and the rules an archive is created by (age, cloud platform, blacklist).
    /// </summary>
    [Collection("site")]
    public class ArchiveTests
    {
        /// <summary>
        /// A single admin session serves every request in a test.
        /// </summary>
        private readonly Browser _admin;

        public ArchiveTests(SiteFixture site)
        {
            _admin = site.Open(SiteFixture.Admin, SiteFixture.AdminPassword);
        }

        /// <summary>
        /// Makes a base64 picture whose bytes start with the GIF header followed by the text.
        /// Different texts give different strings, so a page can be searched for the exact value
        /// saved.
        /// </summary>
        private static string Picture(string text) => Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("GIF89a" + text));

        /// <summary>
        /// Reads the word characters after "浆证号 " on the archive info page. It returns an empty
        /// string when the page holds no match.
        /// </summary>
        private string PlasmaCard(string idNum) => Regex.Match(_admin.Get("Regist/Archive/Info/" + idNum), "浆证号 (\\w+)").Groups[1].Value;

        /// <summary>
        /// Creates, finds and edits an archive, then shows that a second archive with the same ID
        /// number is refused.
        /// </summary>
        [Fact]
        public void An_archive_is_created_found_edited_and_a_second_one_of_the_ID_number_refused()
        {
            var idNum = Donors.Create(_admin, name: "建档测试");
            Assert.Contains("建档测试", _admin.Get("Regist/Archive/Index?Crteria=" + idNum));
            Assert.Contains(idNum, _admin.Get("Regist/Archive/Info/" + idNum));

            var archiveId = Donors.ArchiveId(_admin, idNum);
            _admin.Post("Regist/Archive/Update", Form("Id", archiveId, "PersonalInfo.IDNum", idNum, "PersonalInfo.Name", "改名测试",
                "PersonalInfo.Birthday", "1990-01-01", "AreaType", "0", "Job", "教师", "CardStatus", "1"), "Regist/Archive/Edit/" + idNum);
            var info = _admin.Get("Regist/Archive/Info/" + idNum);
            Assert.Contains("改名测试", info);
            // The edited job is checked as a form input value on the info page.
            Assert.Contains("value=\"教师\"", info);

            var again = _admin.Post("Regist/Archive/Create", Form("PersonalInfo.IDNum", idNum, "PersonalInfo.Name", "重复", "PersonalInfo.Birthday", "1990-01-01"));
            Assert.Contains("已存在相同身份证的档案", again);
        }

        /// <summary>
        /// A donor who turns 18 tomorrow is refused, as is one who turned 55 today. One day short
        /// of 55 is accepted, so the upper bound is exclusive at the 55th birthday.
        /// </summary>
        [Fact]
        public void The_age_the_cloud_platform_and_the_blacklist_decide_whether_an_archive_is_created()
        {
            Assert.Contains("年龄超过限制", Donors.TryCreate(_admin, out _, DateTime.Today.AddYears(-18).AddDays(1)));
            Assert.Contains("年龄超过限制", Donors.TryCreate(_admin, out _, DateTime.Today.AddYears(-55)));
            Donors.Create(_admin, DateTime.Today.AddYears(-55).AddDays(1));

            var settings = ServiceManagerFactory.CreateSettingService();
            var key = SettingKeyEnum.IsNotArchiveBefore18thBirthday.ToString();
            // With the setting on, a donor whose 18th birthday is today is also refused. The
            // finally block turns it back off so later tests see the default.
            settings.UpdateSetting(new SettingDTO { Key = key, Value = "true" });
            try
            {
                Assert.Contains("今日刚满十八周岁", Donors.TryCreate(_admin, out _, DateTime.Today.AddYears(-18)));
            }
            finally
            {
                settings.UpdateSetting(new SettingDTO { Key = key, Value = "false" });
            }

            // Adds one ID number to the cloud blacklist and registers another at a different
            // station. The create page then shows each refusal with the station detail that was
            // sent.
            var cloud = ConfigHelper.GetStr("CloudPlatform.BaseUrl");
            var born = new DateTime(1980, 3, 3);
            // The form's Birthday matches the birth date encoded in the ID number.
            var blacklisted = Donors.NewIdNum(born);
            HttpRequestHelper.PostRequest(cloud + "BlackList/Add", new { IdNum = blacklisted, Detail = "甲浆站" });
            var page = _admin.Post("Regist/Archive/Create", Form("PersonalInfo.IDNum", blacklisted, "PersonalInfo.Name", "永拒", "PersonalInfo.Birthday", "1980-03-03"));
            Assert.Contains("永拒：甲浆站", page);

            var elsewhere = Donors.NewIdNum(born);
            HttpRequestHelper.PostRequest(cloud + "Archive/Add", new { IdNum = elsewhere, Detail = "乙浆站" });
            page = _admin.Post("Regist/Archive/Create", Form("PersonalInfo.IDNum", elsewhere, "PersonalInfo.Name", "他站", "PersonalInfo.Birthday", "1980-03-03"));
            Assert.Contains("提交了浆员申请:乙浆站", page);
        }

        /// <summary>
        /// Posts the same edit twice: with the setting off the new expiry is not stored, and with
        /// it on it is.
        /// </summary>
        [Fact]
        public void The_ID_card_expiry_date_is_updated_only_where_the_setting_allows_it()
        {
            var idNum = Donors.Create(_admin);
            var archiveId = Donors.ArchiveId(_admin, idNum);
            // Wrapped in a lambda so the identical form can be posted before and after the setting
            // changes.
            Func<string> update = () => _admin.Post("Regist/Archive/Update", Form("Id", archiveId, "PersonalInfo.IDNum", idNum, "PersonalInfo.Name", "有效期",
                "PersonalInfo.Birthday", "1990-01-01", "PersonalInfo.IDExpireDate", "2040-02-02", "AreaType", "0", "CardStatus", "1"), "Regist/Archive/Edit/" + idNum);
            update();
            // Relies on the setting being off, which is where every test that touches it leaves
            // it.
            Assert.DoesNotContain("2040-02-02", _admin.Get("Regist/Archive/Edit/" + idNum));

            var settings = ServiceManagerFactory.CreateSettingService();
            var key = SettingKeyEnum.IdExpireDateCanBeUpdate.ToString();
            settings.UpdateSetting(new SettingDTO { Key = key, Value = "true" });
            try
            {
                update();
                Assert.Contains("2040-02-02", _admin.Get("Regist/Archive/Edit/" + idNum));
            }
            finally
            {
                settings.UpdateSetting(new SettingDTO { Key = key, Value = "false" });
            }
        }

        /// <summary>
        /// An Id of Guid.Empty asks for a new permit. Its id is then read from the rid= link on the
        /// returned page and used to update and to delete it.
        /// </summary>
        [Fact]
        public void A_residence_permit_is_added_updated_and_removed()
        {
            var idNum = Donors.Create(_admin);
            var archiveId = Donors.ArchiveId(_admin, idNum);
            var page = _admin.Post("Regist/Archive/Residence", Form("Id", Guid.Empty.ToString(), "Archive.Id", archiveId, "Archive.PersonalInfo.IDNum", idNum,
                "ResidencePermitNum", "JZ0001", "Address", "幸福路1号", "County", "某县", "ExpiredDate", "2030-01-01"), "Regist/Archive/Residence/" + idNum);
            // Matches 36 characters of hex digits and hyphens, the length of a GUID string.
            var rid = Regex.Match(page, "rid=([0-9a-f-]{36})").Groups[1].Value;
            Assert.NotEmpty(rid);

            page = _admin.Post("Regist/Archive/Residence", Form("Id", rid, "Archive.Id", archiveId, "Archive.PersonalInfo.IDNum", idNum,
                "ResidencePermitNum", "JZ0002", "Address", "幸福路2号", "ExpiredDate", "2031-01-01"), "Regist/Archive/Residence/" + idNum + "?rid=" + rid);
            Assert.Contains("JZ0002", page);
            Assert.DoesNotContain("JZ0001", page);

            page = _admin.Post("Regist/Archive/DeleteResidence?idNum=" + idNum + "&residenceId=" + rid, Form(), "Regist/Archive/Residence/" + idNum);
            Assert.DoesNotContain("JZ0002", page);
        }

        /// <summary>
        /// Shows that a fresh template passes validation, is added and saved. After saving, the
        /// same template is rejected as a duplicate, and it can be deleted by the id from its
        /// remove link.
        /// </summary>
        [Fact]
        public void A_fingerprint_is_added_validated_saved_and_deleted()
        {
            var idNum = Donors.Create(_admin);
            var archiveId = Donors.ArchiveId(_admin, idNum);
            // The personal-info id is read out of the script on the fingerprint page.
            var personalInfoId = Regex.Match(_admin.Get("Regist/Archive/Finger/" + idNum), "PersonalInfoId: '([^']+)'").Groups[1].Value;
            // A fresh template per run keeps the duplicate check from matching prints left by
            // other tests.
            var template = "TPL-" + Guid.NewGuid().ToString("N");
            var finger = "{\"PersonalInfoId\":\"" + personalInfoId + "\",\"Name\":\"右手食指\",\"Value\":\"" + template + "\"}";

            Assert.Contains("站内对比通过", _admin.Send(HttpMethod.Post, "Regist/Archive/ValidFinger", finger));
            Assert.Contains("添加成功", _admin.Send(HttpMethod.Post, "Regist/Archive/Finger", finger));
            Assert.Contains(template, _admin.Get("Regist/Archive/Finger/" + idNum));

            var saved = _admin.Post("Regist/Archive/SaveFingers", Form("IDNum", idNum, "Fingerprints[0].Name", "右手食指", "Fingerprints[0].Value", template,
                "Fingerprints[1].Name", "左手食指", "Fingerprints[1].Value", template + "-L"), "Regist/Archive/Finger/" + idNum);
            Assert.Contains("保存成功，指纹通过", saved);
            Assert.Contains("已存在相同指纹数据", _admin.Send(HttpMethod.Post, "Regist/Archive/ValidFinger", finger));

            // The fingerprint id is taken from the remove('…') call that the saved page renders.
            var id = Regex.Match(saved, "remove\\('([0-9a-f-]{36})'\\)").Groups[1].Value;
            Assert.Contains("删除成功", _admin.Send(HttpMethod.Delete, "Regist/Archive/Finger?archiveId=" + archiveId + "&id=" + id, "{}"));
            Assert.DoesNotContain("remove('" + id + "')", _admin.Get("Regist/Archive/Finger/" + idNum));
        }

        [Fact]
        public void The_face_and_plasma_card_pictures_are_saved_and_shown()
        {
            var idNum = Donors.Create(_admin);
            Assert.Contains("保存成功", _admin.Post("Regist/Archive/SaveFaces", Form("IDNum", idNum, "Archive.PersonalInfo.PictureBase64", Picture("face")), "Regist/Archive/Face/" + idNum));
            Assert.Contains(Picture("face"), _admin.Get("Regist/Archive/Face/" + idNum));
            Assert.Contains("保存成功", _admin.Post("Regist/Archive/SavePlasmaCard", Form("IDNum", idNum, "Archive.PersonalInfo.PlasmaCardUrlBase64", Picture("card")), "Regist/Archive/PlasmaCard/" + idNum));
            // The card picture is rendered as a data URI, so the page holds "base64," followed by
            // the saved string.
            Assert.Contains("base64," + Picture("card"), _admin.Get("Regist/Archive/PlasmaCard/" + idNum));
        }

        /// <summary>
        /// The JSON carries the enum's numeric value, while the update takes the enum name in the
        /// query string.
        /// </summary>
        [Fact]
        public void The_plasma_status_is_read_and_updated()
        {
            var archiveId = Donors.ArchiveId(_admin, Donors.Create(_admin));
            Assert.Contains("\"PlasmaStatus\":" + (int)PlasmaStatusEnum.New, _admin.Get("Regist/Archive/GetArchiveCurrentPlasmaStatus?archiveId=" + archiveId));
            _admin.Get("Regist/Archive/UpdateArchiveCurrentPlasmaStatus?archiveId=" + archiveId + "&plasmaStatus=Refuse");
            Assert.Contains("\"PlasmaStatus\":" + (int)PlasmaStatusEnum.Refuse, _admin.Get("Regist/Archive/GetArchiveCurrentPlasmaStatus?archiveId=" + archiveId));
        }

        [Fact]
        public void An_ID_photo_is_replaced_and_a_recent_photo_uploaded_and_read_back()
        {
            var idNum = Donors.Create(_admin, name: "照片测试");
            var page = _admin.Post("Regist/IdPhoto/ImgResult", Form("IdNum", idNum, "Name", "照片测试", "IdPhotoBase64", Picture("id")), "Regist/IdPhoto/ImgResult/" + idNum);
            Assert.Contains("更新成功", page);
            // The ID photo is served from storage under a name that starts with the ID number.
            Assert.Matches("storage/File\\?name=" + idNum, page);

            var archiveId = Donors.ArchiveId(_admin, idNum);
            page = _admin.Post("Regist/RecentPhoto/Save", Form("IdNum", idNum, "ArchiveId", archiveId, "Type", "Normal", "IDPhotoBase64", Picture("recent")), "Regist/RecentPhoto/Create?IdNum=" + idNum);
            Assert.Contains("上传成功", page);
            Assert.Contains(Picture("recent"), _admin.Get("Regist/RecentPhoto/GetLastPhoto?ArchiveId=" + archiveId));
        }

        /// <summary>
        /// Info=1 posts an ID-info change and Photo=1 posts a photo change. The index page then
        /// shows both the default picture and the stored photo link.
        /// </summary>
        [Fact]
        public void Personal_info_and_the_ID_photo_are_changed_keeping_the_old_photo()
        {
            var idNum = Donors.Create(_admin, name: "旧名");
            var page = _admin.Post("Regist/UpdatePersonalInfo/Save", Form("PersonalInfo.IDNum", idNum, "PersonalInfo.Name", "新名", "PersonalInfo.IDAddress", "新地址",
                "PersonalInfo.Birthday", "1990-01-01", "PersonalInfo.IDExpireDate", "2040-01-01", "Info", "1"), "Regist/UpdatePersonalInfo/Index");
            Assert.Contains("更新身份证信息成功", page);
            Assert.Contains("新地址", _admin.Post("Regist/UpdatePersonalInfo/GetArchiveInfo", Form("IDNum", idNum), "Regist/UpdatePersonalInfo/Index"));

            page = _admin.Post("Regist/UpdatePersonalInfo/Save", Form("PersonalInfo.IDNum", idNum, "PersonalInfo.IDPhotoBase64", Picture("new"), "Photo", "1"), "Regist/UpdatePersonalInfo/Index");
            Assert.Contains("更新证件照片成功", page);
            page = _admin.Post("Regist/UpdatePersonalInfo/Index", Form("PersonalInfo.IDNum", idNum, "PersonalInfo.Name", "新名", "PersonalInfo.IDAddress", "新地址"));
            Assert.Contains("/Content/default.jpg", page);
            Assert.Matches("storage/File\\?name=" + idNum, page);
        }

        /// <summary>
        /// Seeds two registrations for one donor. The newer has a passed exam, and the second, one
        /// second older and ending in X, has none. The latest-exam page, the collecting records and
        /// the whole report list the newer one, while the latest-exam page and the collecting
        /// records leave out the X one. A selected-report request naming no real supply number
        /// returns empty Data.
        /// </summary>
        [Fact]
        public void Check_results_and_collecting_records_are_listed_and_printed()
        {
            var idNum = Donors.Create(_admin, name: "记录测试");
            var archiveId = Guid.Parse(Donors.ArchiveId(_admin, idNum));
            // An "S" plus 10 random hex characters keeps the supply number unique across runs.
            var supplyNum = "S" + Guid.NewGuid().ToString("N").Substring(0, 10);
            using (var db = new PowerContext())
            {
                db.Registrations.Add(new Registration
                {
                    Id = Guid.NewGuid(), ArchiveId = archiveId, SupplyNum = supplyNum, DateCollected = DateTime.Now,
                    ExamResult = TestValidationResultEnum.Passed, ExamResultId = Guid.NewGuid()
                });
                db.Registrations.Add(new Registration { Id = Guid.NewGuid(), ArchiveId = archiveId, SupplyNum = supplyNum + "X", DateCollected = DateTime.Now.AddSeconds(-1) });
                db.SaveChanges();
            }

            Assert.Contains(supplyNum, _admin.Get("Regist/IntradayPlysicalExam/Index?Crteria=" + idNum));
            var latest = _admin.Get("Regist/LastPsnphysicalExam/Index?Crteria=" + idNum);
            Assert.Contains("Passed", latest);
            Assert.DoesNotContain(supplyNum + "X", latest);

            var card = PlasmaCard(idNum);
            var records = _admin.Get("Regist/CollectingRecord/Index?Crteria=" + card + "&From=2022-07-01");
            Assert.Contains(supplyNum, records);
            Assert.DoesNotContain(supplyNum + "X", records);
            var data = _admin.Get("Regist/CollectingRecord/ReportData?plasmaCard=" + card + "&page=1&type=FrontWhole");
            Assert.Contains("\"SupplyNum\":\"" + supplyNum + "\"", data);
            Assert.Contains("\"Data\":[]", _admin.Get("Regist/CollectingRecord/ReportData?plasmaCard=" + card + "&page=1&type=FrontSelected&supplyNumList=none"));
        }
    }
}
