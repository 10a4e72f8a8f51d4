/*
 * Runs the archive screens as the administrator, with each test building its own donor through the
 * Donors helpers over HTTP and then checking the text of the returned pages and JSON. Where no
 * page can produce the state a test needs, the test opens a PowerContext and writes archive fields
 * directly. It does the same to read ids that the pages do not show. Queries that take a To date
 * use yesterday, so they leave out every row made during the test itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using CALNELIA.Database;
using CALNELIA.DTO;
using CALNELIA.Service;
using CALNELIA.Utility;
using CALNELIA.Utility.Enum;
using CALNELIA.Utility.Helper;
using Xunit;
using static CALNELIA.Tests.SiteFixture;

namespace CALNELIA.Tests
{
    /// <summary>Archive lookup with its history, plasma status changes, fingerprint and finger-ignore reviews, archive
    /// migration and the change history, over HTTP.</summary>
    [Collection("site")]
    public class ArchiveInfoTests
    {
        /// <summary>
        /// Logged in as the administrator, whom the history pages list as the operator.
        /// </summary>
        private readonly Browser _admin;

        public ArchiveInfoTests(SiteFixture site)
        {
            _admin = site.Open(SiteFixture.Admin, SiteFixture.AdminPassword);
        }

        /// <summary>
        /// Gives the archive id as a Guid, read from the database rather than from the edit form as
        /// Donors.ArchiveId does. Single throws unless exactly one archive carries the ID number,
        /// so the donor must already have been created.
        /// </summary>
        private static Guid ArchiveId(string idNum)
        {
            using (var db = new PowerContext())
                return db.Archives.Single(a => a.PersonalInfo.IDNum == idNum).Id;
        }

        [Fact]
        public void A_donors_registration_sample_and_test_are_in_his_archive_history()
        {
            // Tested leaves a donor registered today with a received sample and a qualified test,
            // so every list below has one row.
            var idNum = Donors.Tested(_admin, out var supplyNum, out var sampleId);
            var archiveId = Donors.ArchiveId(_admin, idNum);
            // The lookup page links to the archive by its id, so finding "?Id=" plus the id shows
            // that the ID number resolved to this archive.
            Assert.Contains("?Id=" + archiveId, _admin.Get("ArchiveInfo/Archive/Create?IdNum=" + idNum));
            Assert.Contains(idNum, _admin.Get("ArchiveInfo/Archive/GetInfoBySampleIdOrSupplyNum?SampleNumOrSupplyNum=" + supplyNum));

            Assert.Contains("\"SupplyNum\":\"" + supplyNum + "\"", _admin.Get("ArchiveInfo/Archive/Registrations?Id=" + archiveId));
            var tests = _admin.Get("ArchiveInfo/Archive/BloodTests?Id=" + archiveId);
            Assert.Contains("\"BloodSampleId\":\"" + sampleId + "\"", tests);
            Assert.Contains("\"Result\":\"合格\"", tests);
            // A To of yesterday leaves out today's registration, so the JSON list comes back
            // empty.
            Assert.Equal("[]", _admin.Get($"ArchiveInfo/Archive/Registrations?Id={archiveId}&To={DateTime.Today.AddDays(-1):yyyy-MM-dd}"));
            // A valid ID number that was never posted has no archive, and the page answers with
            // its not-found message.
            Assert.Contains("没有找到相关档案。", _admin.Get("ArchiveInfo/Archive/Create?IdNum=" + Donors.NewIdNum(new DateTime(1990, 1, 1))));
        }

        [Fact]
        public void Each_change_of_a_donors_rows_is_in_the_change_history_with_its_values()
        {
            var idNum = Donors.Tested(_admin, out var supplyNum, out _);
            var archives = _admin.Get("History/History/Index?work=archives&idnum=" + idNum);
            // The row lists the table, the archive id and the operator in that order, so all three
            // must sit in adjacent cells.
            Assert.Contains("<td>Archive</td><td>" + ArchiveId(idNum) + "</td><td>系统管理员</td>", archives);

            var tests = _admin.Get("History/History/Index?work=test&idnum=" + idNum);
            // A tested donor touches all three tables, and each one shows up in the test history.
            foreach (var table in new[] { "Registration", "BloodSample", "BloodTestResult" }) Assert.Contains("<td>" + table + "</td>", tests);
            // Without Singleline the match stays on one line, so it picks the search link on the
            // same line as the first Registration row.
            var entry = Regex.Match(tests, "<td>Registration</td>.*?/History/History/search/([0-9a-f-]{36})").Groups[1].Value;
            // The entry shows the row's values as HTML-encoded JSON, which is why the quotes
            // appear as &quot;.
            Assert.Contains("&quot;SupplyNum&quot;:&quot;" + supplyNum + "&quot;", _admin.Get("History/History/search/" + entry));
            Assert.DoesNotContain("<td>Archive</td>", _admin.Get("History/History/Index?work=archives&idnum=" + idNum + "&To=" + DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd")));
        }

        [Fact]
        public void An_approved_finger_ignore_lets_sampling_take_a_donor_without_a_face_and_a_fingerprint_review_passes()
        {
            var idNum = Donors.Create(_admin);
            var page = _admin.Get("Regist/Registration/Create?IdNum=" + idNum);
            var fields = Donors.HiddenFields(page);
            // SourceType 2 with FingerIgnore set registers the donor without a fingerprint and
            // files the remark that the review list shows.
            fields["SourceType"] = "2";
            fields["FingerIgnore"] = "true";
            fields["FingerIgnoreRemark"] = "指纹磨损";
            Assert.Contains("登记成功", _admin.Post("Regist/Registration/Save", fields));
            // With biometric recognition type 1, sampling checks the face photo, which this new
            // donor lacks.
            WithSetting(SettingKeyEnum.BloodSampleBiometricRecognitionType, "1", () =>
            {
                Assert.Contains("该浆员没有人脸照，请更新", _admin.Get("Sampling/BloodSample/Create?IdNum=" + idNum));
                var list = _admin.Get("Approve/Review/FingerIgnore?Crteria=" + idNum);
                Assert.Contains("指纹磨损", list);
                var registrationId = Regex.Match(list, "/Approve/Review/ApproveFingerIgnore/([0-9a-f-]{36})").Groups[1].Value;
                Assert.Contains("指纹忽略通过成功", _admin.Post("Approve/Review/ApproveFingerIgnore/" + registrationId, new Dictionary<string, string> { ["returnUrl"] = "http://example.invalid/" }));
                // After the approval, the sampling page offers its save form instead of the
                // refusal.
                Assert.Contains("/Sampling/BloodSample/Save", _admin.Get("Sampling/BloodSample/Create?IdNum=" + idNum));
            });

            var archiveId = ArchiveId(idNum);
            using (var db = new PowerContext())
            {
                var archive = db.Archives.Find(archiveId);
                // No page here puts an archive into fingerprint review, so the two fields are set
                // directly.
                archive.FingerValidNeedApprove = true; // as the fingerprint save leaves an archive short of fingers (站内和平台校验)
                archive.FingerValidStatus = FingerValidEnum.待核实;
                db.SaveChanges();
            }
            Assert.Contains("/Approve/Review/ApproveFingerValid/" + archiveId, _admin.Get("Approve/Review/FingerValid?Crteria=" + idNum));
            Assert.Contains("指纹审核成功", _admin.Post("Approve/Review/ApproveFingerValid/" + archiveId, new Dictionary<string, string>()));
            // After approval the archive's link drops out of the review list.
            Assert.DoesNotContain(archiveId.ToString(), _admin.Get("Approve/Review/FingerValid?Crteria=" + idNum));
        }

        [Fact]
        public void A_plasma_status_change_waits_for_its_audit_and_then_changes_the_donor()
        {
            var idNum = Donors.Create(_admin);
            var page = _admin.Get("ArchiveInfo/PlasmaStatusHandle/Create?IdNum=" + idNum);
            var fields = Donors.HiddenFields(page);
            // The enum's number is posted because the form field carries the numeric status.
            fields["AfterStatus"] = ((int)PlasmaStatusEnum.Limited).ToString();
            fields["RejectReason"] = "暂拒观察";
            fields["TimeLimit"] = "30";
            Assert.Contains("新建成功", _admin.Post("ArchiveInfo/PlasmaStatusHandle/Save", fields, "ArchiveInfo/PlasmaStatusHandle/Create?IdNum=" + idNum));
            // While a change waits for audit, the create page refuses a second change for the same
            // donor.
            Assert.Contains("浆员已存未审核状态变更信息", _admin.Get("ArchiveInfo/PlasmaStatusHandle/Create?IdNum=" + idNum));
            Assert.Contains(PlasmaStatusEnum.Limited.ToDescription(), _admin.Get("ArchiveInfo/PlasmaStatusHandle/BatchAudit?Crteria=" + idNum));

            Guid id;
            using (var db = new PowerContext())
            {
                var archiveId = ArchiveId(idNum);
                // Single relies on the donor having exactly the one handle saved above.
                id = db.PlasmaStatusHandles.Single(h => h.ArchiveId == archiveId).Id;
            }
            // Form() here binds to SiteFixture.Form through the using static import.
            Assert.Contains("审核成功!", _admin.Post("ArchiveInfo/PlasmaStatusHandle/AuditSave/" + id, Form()));
            // Only after the audit does the archive page show the donor's status as Limited.
            Assert.Contains("浆员状态 " + PlasmaStatusEnum.Limited.ToDescription(), _admin.Get("ArchiveInfo/Archive/Create?IdNum=" + idNum));
            // Auditing the same handle a second time is refused.
            Assert.Contains("审核失败", _admin.Post("ArchiveInfo/PlasmaStatusHandle/AuditSave/" + id, Form()));
        }

        [Fact]
        public void A_migration_of_an_activated_archive_on_the_new_platform_is_approved_and_the_archive_moves_out()
        {
            var idNum = Donors.Create(_admin);
            // A fresh archive that is not on the cloud platform cannot be migrated.
            Assert.Contains("该浆员暂时无法迁移", _admin.Get("MigrateArchive/MigrateArchive/Create?IdNum=" + idNum));
            // Adds the ID number to the cloud platform's new-archive list directly. After that,
            // the refusal changes to one about the archive's status.
            HttpRequestHelper.PostRequest(ConfigHelper.GetStr("CloudPlatform.BaseUrl") + "NewArchive/Add", new { IdNum = idNum, Detail = "NA" + idNum });
            Assert.Contains("用户状态错误", _admin.Get("MigrateArchive/MigrateArchive/Create?IdNum=" + idNum));

            var archiveId = ArchiveId(idNum);
            using (var db = new PowerContext())
            {
                // Activated is the archive status that lets the migration form appear.
                db.Archives.Find(archiveId).ArchiveStatus = ArchiveStatusEnum.Activated; // the state the migration admits (已激活)
                db.SaveChanges();
            }
            var fields = Donors.HiddenFields(_admin.Get("MigrateArchive/MigrateArchive/Create?IdNum=" + idNum));
            fields["MigrateReason"] = "外省迁入";
            Assert.Contains("新建成功", _admin.Post("MigrateArchive/MigrateArchive/Save", fields, "MigrateArchive/MigrateArchive/Create?IdNum=" + idNum));
            // While the migration waits for approval, the create page refuses a new one.
            Assert.Contains("该用户处于迁移审核状态", _admin.Get("MigrateArchive/MigrateArchive/Create?IdNum=" + idNum));

            var list = _admin.Get("MigrateArchive/ApproveMigrate/Index");
            // Singleline lets the match run from the ID number across lines to the approve link
            // that follows it in the list.
            var id = Regex.Match(list, idNum + ".*?/MigrateArchive/ApproveMigrate/Approve/([0-9a-f-]{36})\\?approve=True", RegexOptions.Singleline).Groups[1].Value;
            Assert.Contains("外省迁入", _admin.Get("MigrateArchive/MigrateArchive/Info/" + id));
            Assert.Contains("操作成功", _admin.Get("MigrateArchive/ApproveMigrate/Approve/" + id + "?approve=True"));
            // Once approved, the archive counts as moved out and cannot be migrated again.
            Assert.Contains("该用户已经登记并审核迁出", _admin.Get("MigrateArchive/MigrateArchive/Create?IdNum=" + idNum));
        }
    }
}
