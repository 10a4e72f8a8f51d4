/*
 * Drives the lab pages of the BloodTest area as the admin and checks both the pages and the rows
 * they write. Samples and donors come from the Donors helpers. Forms are either scraped from the
 * pages with HiddenFields and overridden, or built field by field. After each post, the stored
 * rows are reread through a fresh PowerContext. Settings a flow depends on, such as test review or
 * LoanDebtSystem, are switched with the fixture's WithSetting around the steps that need them. The
 * batch review test also opens a message hub connection and polls it for the progress the server
 * pushes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using CALNELIA.Database;
using CALNELIA.DTO;
using CALNELIA.Service;
using CALNELIA.Utility.Enum;
using Newtonsoft.Json.Linq;
using Xunit;
using static CALNELIA.Tests.SiteFixture;

namespace CALNELIA.Tests
{
    /// <summary>The lab pages over HTTP (area BloodTest): blood tests entered, reviewed (one or a batch, the progress pushed
    /// through the message hub), edited and deleted; SPEP results and their rule; TCU tests; hepatitis B antibody records and
    /// vaccinations; biological responses; today's tests.</summary>
    [Collection("site")]
    public class LabTests
    {
        /// <summary>
        /// Route prefix of the area every lab page here lives in.
        /// </summary>
        private const string Area = "BloodTest/";
        private readonly Browser _admin;

        /// <summary>
        /// Each test runs on its own admin session opened on the shared site.
        /// </summary>
        public LabTests(SiteFixture site)
        {
            _admin = site.Open(SiteFixture.Admin, SiteFixture.AdminPassword);
        }

        /// <summary>
        /// Rereads the registration by supply number through a new context, so it shows what the
        /// last request wrote.
        /// </summary>
        private static Database.Entity.Registration Registration(string supplyNum)
        {
            using (var db = new PowerContext())
                return db.Registrations.Single(r => r.SupplyNum == supplyNum);
        }

        /// <summary>
        /// Returns the test row of a sample, or null when none exists, which the delete test relies
        /// on. The id is compared as text because the helpers hand out sample ids as strings.
        /// </summary>
        private static Database.Entity.BloodTestResult TestOf(string sampleId)
        {
            using (var db = new PowerContext())
                return db.BloodTestResults.SingleOrDefault(t => t.SampleId.ToString() == sampleId);
        }

        [Fact]
        public void A_received_sample_is_tested_and_reviewed_and_the_donor_shows_the_result()
        {
            // With review required, a new test is saved as not yet available, and its registration
            // stays unchecked until the review.
            WithSetting(SettingKeyEnum.NeedValidateTest, "true", () =>
            {
                var idNum = Donors.Sampled(_admin, out var supplyNum, out var sampleId, true);
                Assert.Contains("新建检验信息成功。", Donors.Test(_admin, supplyNum));
                Assert.Equal(AvailableOrNotEnum.NotAvailable, TestOf(sampleId).Status);
                Assert.Equal(TestValidationResultEnum.NotChecked, Registration(supplyNum).BloodTestResult);

                var list = _admin.Get(Area + "Test/Index?SupplySn=" + supplyNum);
                // The review form's action is taken from the list page and HTML-decoded, because
                // the attribute value is HTML-encoded in the page.
                var review = WebUtility.HtmlDecode(Regex.Match(list, "action=\"/(BloodTest/Test/ValidateBloodTest/[^\"]+)\"").Groups[1].Value);
                Assert.Contains("审核成功", _admin.Post(review, Form(), Area + "Test/Index?SupplySn=" + supplyNum));
                Assert.Equal(AvailableOrNotEnum.Available, TestOf(sampleId).Status);
                // The review makes the test available and attaches it to the registration.
                Assert.Equal(TestOf(sampleId).Id, Registration(supplyNum).BloodTestResultId);
                Assert.Contains("检验医生", _admin.Get(Area + "Test/Info/" + TestOf(sampleId).Id));
                // The donor's last physical exam page then shows the qualified result.
                Assert.Contains("Qualify", _admin.Get("Regist/LastPsnphysicalExam/Index?Crteria=" + idNum));
            });
        }

        [Fact]
        public void A_sample_gets_one_first_test()
        {
            // A sample whose first test is already entered. A second entry, even with another
            // result, is refused and the stored result stays Qualified; the create page refuses as
            // well.
            Donors.Tested(_admin, out var supplyNum, out var sampleId);
            Assert.Contains("已有初检信息，请勿重复添加", Donors.Test(_admin, supplyNum, "7"));
            Assert.Equal(TestResultEnum.Qualified, TestOf(sampleId).Result);
            Assert.Contains("已有初检信息，请勿重复添加", _admin.Get(Area + "Test/Create?sampleId=" + supplyNum));
        }

        [Fact]
        public void A_test_waiting_for_review_is_edited_and_reviewed_then_deleted_and_its_registration_loses_it()
        {
            WithSetting(SettingKeyEnum.NeedValidateTest, "true", () =>
            {
                Donors.Sampled(_admin, out var supplyNum, out var sampleId, true);
                // The test is waiting for review, so the list still offers its edit link.
                Donors.Test(_admin, supplyNum);
                var id = TestOf(sampleId).Id.ToString();
                Assert.Contains("Test/Edit/" + id, _admin.Get(Area + "Test/Index?SupplySn=" + supplyNum));
                // Uses the edit form as served, zeroes the test items except HBsAg, which is set
                // positive, and sets IsValidate so the same post also reviews the test.
                var fields = Donors.HiddenFields(_admin.Get(Area + "Test/Edit/" + id));
                foreach (var item in new[] { "HBsAg", "HCVAb", "HIVAb", "Syphilis", "BloodType", "TestType" }) fields[item] = "0";
                fields["HBsAg"] = "1";
                fields["Result"] = "7";
                fields["Doctor"] = "复核医生";
                fields["DateCollected"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                fields["IsValidate"] = "true";
                Assert.Contains("审核成功", _admin.Post(Area + "Test/Edit", fields, Area + "Test/Edit/" + id));
                // The positive HBsAg is stored, TestType 0 is stored as Common, and the
                // registration's review result becomes Failed.
                Assert.Equal(TestItemResultEnum.Positive, TestOf(sampleId).HBsAg);
                Assert.Equal(SampleTestTypeEnum.Common, TestOf(sampleId).TestType);
                Assert.Equal(TestValidationResultEnum.Failed, Registration(supplyNum).BloodTestResult);

                // A reviewed test is no longer offered for edit but can still be deleted. Deletion
                // removes the row, clears the registration's link and puts its result back to
                // NotChecked.
                Assert.DoesNotContain("Test/Edit/" + id, _admin.Get(Area + "Test/Index?SupplySn=" + supplyNum));
                Assert.Contains("删除成功", _admin.Post(Area + "Test/Delete/" + id, Form(), Area + "Test/Index?SupplySn=" + supplyNum));
                Assert.Null(TestOf(sampleId));
                Assert.Null(Registration(supplyNum).BloodTestResultId);
                Assert.Equal(TestValidationResultEnum.NotChecked, Registration(supplyNum).BloodTestResult);
            });
        }

        [Fact]
        public void Tests_are_entered_and_reviewed_in_a_batch_with_the_progress_pushed_to_the_page()
        {
            WithSetting(SettingKeyEnum.NeedValidateTest, "true", () =>
            {
                // Two sampled donors, whose sample ids are kept as strings.
                var samples = Enumerable.Range(0, 2).Select(i => { Donors.Sampled(_admin, out _, out var sampleId, true); return sampleId; }).ToList();
                using (var db = new PowerContext())
                {
                    // the first donor's blood type is known, the second's is not: each test keeps its own
                    var ids = samples.Select(Guid.Parse).ToList();
                    // Each sample leads to its archive through the sample's archive id.
                    var archives = ids.Select(id => db.Archives.Find(db.BloodSamples.Find(id).Archiveid)).ToList();
                    archives[0].BloodType = BloodTypeEnum.B;
                    archives[1].BloodType = null;
                    db.SaveChanges();
                }
                // The batch input page lists the waiting samples.
                Assert.Contains(samples[0], _admin.Get(Area + "Test/BatchInputTest"));
                // Batch input posts only the doctor and the two sample ids; the success flag in
                // the JSON answer must be true.
                var input = new Dictionary<string, string> { ["batchInputTestDoctor"] = "批量医生", ["BloodSamples[0].Id"] = samples[0], ["BloodSamples[1].Id"] = samples[1] };
                Assert.True((bool)JObject.Parse(_admin.Post(Area + "Test/SaveBatchInputTest", new FormUrlEncodedContent(input)))["success"]);
                Assert.True(samples.All(s => TestOf(s).Status == AvailableOrNotEnum.NotAvailable && TestOf(s).Doctor == "批量医生"));
                // Each test takes its donor's blood type, and the donor with none gets Unknown.
                Assert.Equal(new[] { BloodTypeEnum.B, BloodTypeEnum.Unknown }, samples.Select(s => TestOf(s).BloodType).ToArray());

                var page = _admin.Get(Area + "Test/BatchValidateBloodTest");
                // Opens a message hub connection; its id is passed as connId so the server can
                // push the review progress to it.
                var connection = (string)JObject.Parse(_admin.Get("signalr?hub=MessageHub"))["id"];
                var fields = new Dictionary<string, string> { ["connId"] = connection };
                // Each test row on the page carries its form values in a data-fields attribute: an
                // HTML-encoded query string that starts with its Id. Each pair is split at the
                // first '=', URL-decoded and posted as results[i].name, so the two rows bind as a
                // list.
                for (var i = 0; i < 2; i++)
                    foreach (var f in WebUtility.HtmlDecode(Regex.Match(page, "data-fields=\"(Id=" + TestOf(samples[i]).Id + "[^\"]*)\"").Groups[1].Value).Split('&'))
                        fields["results[" + i + "]." + f.Split('=')[0]] = WebUtility.UrlDecode(f.Substring(f.IndexOf('=') + 1));
                // The answer is a JSON string reporting two tests reviewed.
                Assert.Equal("成功审查2条检验信息!", (string)JToken.Parse(_admin.Post(Area + "Test/SaveBatchValidateTest", new FormUrlEncodedContent(fields))));
                JToken progress = null;
                // Polls the connection up to 20 times, 500 ms apart, for a setProgress message
                // whose second argument is 100. That message's first argument is the number of
                // tests reviewed, here 2. If no such message arrives, progress stays null and the
                // test fails.
                for (var i = 0; i < 20 && progress == null; i++, Thread.Sleep(500))
                    progress = JObject.Parse(_admin.Get("signalr?id=" + connection))["messages"].FirstOrDefault(m => (string)m["method"] == "setProgress" && (int)m["args"][1] == 100);
                Assert.Equal(2, (int)progress?["args"][0]);
                Assert.True(samples.All(s => TestOf(s).Status == AvailableOrNotEnum.Available));
            });
        }

        [Fact]
        public void An_SPEP_result_follows_the_protein_value_rule_when_LoanDebtSystem_is_on()
        {
            // A registered donor whose protein sample is created through the sampling page, then
            // found as the ProteinSample row of the supply number.
            var idNum = Donors.Create(_admin);
            var supplyNum = Donors.Register(_admin, idNum);
            var form = Donors.HiddenFields(_admin.Get("Sampling/SpepSample/Create?IdNum=" + idNum));
            form["CollectDate"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            _admin.Post("Sampling/SpepSample/Save", form, "Sampling/SpepSample/Create?IdNum=" + idNum);
            string sampleId;
            using (var db = new PowerContext())
                sampleId = db.BloodSamples.Single(s => s.SupplyNum == supplyNum && s.SampleType == SampleTypeEnum.ProteinSample).Id.ToString();
            // Rereads the stored SPEP result through a new context on each call.
            Func<TestResultEnum> result = () => { using (var db = new PowerContext()) return db.BloodSpeps.Single(b => b.SampleId.ToString() == sampleId).SpepResult; };
            WithSetting(SettingKeyEnum.LoanDebtSystem, "true", () =>
            {
                // With LoanDebtSystem on, the create page offers the save form.
                Assert.Contains("/BloodTest/BloodSpep/Save", _admin.Get(Area + "BloodSpep/Create?spepSampleNum=" + supplyNum));
                // The first save posts value 45 with result 1, which is stored as Unqualified.
                // Saving again is refused because the sample already has a result.
                var fields = new Dictionary<string, string> { ["SampleId"] = sampleId, ["SpepNum"] = "45", ["SpepResult"] = "1", ["LastSpepNum"] = "0", ["CheckDoc"] = "电泳医生" };
                Assert.Contains("保存成功", _admin.Post(Area + "BloodSpep/Save", fields, Area + "BloodSpep/Create?spepSampleNum=" + supplyNum));
                Assert.Equal(TestResultEnum.Unqualified, result());
                Assert.Contains("保存失败，该蛋白电泳血样已有检验结果", _admin.Post(Area + "BloodSpep/Save", fields, Area + "BloodSpep/Edit/" + sampleId));

                // The edit form is taken from the page. Value 60 with result 0 is stored as
                // Qualified, and the same value with a last value of 30 and result 1 is stored as
                // Unqualified.
                fields = Donors.HiddenFields(_admin.Get(Area + "BloodSpep/Edit/" + sampleId));
                fields["SpepNum"] = "60";
                fields["SpepResult"] = "0";
                fields["CheckDate"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                fields["CheckDoc"] = "复核医生";
                Assert.Contains("保存成功", _admin.Post(Area + "BloodSpep/Edit", fields, Area + "BloodSpep/Edit/" + sampleId));
                Assert.Equal(TestResultEnum.Qualified, result());
                fields["LastSpepNum"] = "30";
                fields["SpepResult"] = "1";
                _admin.Post(Area + "BloodSpep/Edit", fields, Area + "BloodSpep/Edit/" + sampleId);
                Assert.Equal(TestResultEnum.Unqualified, result());
            });
            // Outside the setting's block, the list still shows the reviewing doctor and the info
            // page shows the unqualified result.
            Assert.Contains("复核医生", _admin.Get(Area + "BloodSpep/Index2?Crteria=" + idNum));
            Assert.Contains("不合格", _admin.Get(Area + "BloodSpep/Info/" + sampleId));
        }

        [Fact]
        public void A_TCU_test_is_entered_once_a_day_and_edited()
        {
            var idNum = Donors.Create(_admin);
            Donors.Register(_admin, idNum);
            var archiveId = Donors.ArchiveId(_admin, idNum);
            Assert.Contains("/BloodTest/TCUTest/Save", _admin.Get(Area + "TCUTest/Create?IdNum=" + idNum));
            var fields = new Dictionary<string, string>
            {
                ["ArchiveId"] = archiveId, ["PlasmaTime"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), ["DgcValue"] = "4.5", ["NsValue"] = "300", ["XzValue"] = "1.2",
                ["hidDgcResult"] = "qualified", ["hidNsResult"] = "qualified", ["hidXzResult"] = "qualified",
            };
            // The same form with one result field blank is refused as incomplete.
            var blank = new Dictionary<string, string>(fields) { ["hidNsResult"] = "" };
            Assert.Contains("TCU结果信息不完整", _admin.Post(Area + "TCUTest/Save", blank, Area + "TCUTest/Index"));
            // The full form saves, and a second save the same day for the same donor is refused.
            Assert.Contains("新增记录成功", _admin.Post(Area + "TCUTest/Save", fields, Area + "TCUTest/Index"));
            Assert.Contains("当前人员今天已录入过TCU的结果信息", _admin.Post(Area + "TCUTest/Save", fields, Area + "TCUTest/Index"));
            // The record's id is taken from the edit link on the filtered list.
            var id = Regex.Match(_admin.Get(Area + "TCUTest/Index?Crteria=" + idNum), "TCUTest/Edit/([0-9a-f-]{36})").Groups[1].Value;

            // The edit posts only the id and the changed value and result; the stored row keeps
            // the other values, as the DgcValue check shows.
            var edit = new Dictionary<string, string> { ["Id"] = id, ["NsValue"] = "520", ["hidNsResult"] = "unqualified" };
            Assert.Contains("修改记录成功", _admin.Post(Area + "TCUTest/Edit", edit, Area + "TCUTest/Edit/" + id));
            using (var db = new PowerContext())
            {
                var test = db.TCUTests.Single(t => t.ArchiveId.ToString() == archiveId);
                Assert.Equal(TCUItemTesult.unqualified, test.NsResult);
                Assert.Equal(520m, test.NsValue);
                Assert.Equal(4.5m, test.DgcValue);
            }
        }

        [Fact]
        public void Hepatitis_B_antibody_records_and_vaccinations_are_kept_once_a_day()
        {
            var idNum = Donors.Create(_admin);
            Donors.Register(_admin, idNum);
            var archiveId = Donors.ArchiveId(_admin, idNum);
            // Result 4 is saved on today's date; the create page then reports today's record and
            // offers no save form.
            var record = new Dictionary<string, string> { ["ArchiveId"] = archiveId, ["CheckDate"] = DateTime.Today.ToString("yyyy-MM-dd"), ["HBsAgAntibodyResult"] = "4" };
            Assert.Contains("新建成功", _admin.Post(Area + "HBsAgAntibodyRecord/Save", record, Area + "HBsAgAntibodyRecord/Index"));
            var again = _admin.Get(Area + "HBsAgAntibodyRecord/Create?IdNum=" + idNum);
            Assert.Contains("浆员今天已存在乙肝抗体记录", again);
            Assert.DoesNotContain("/BloodTest/HBsAgAntibodyRecord/Save", again);
            // The record's id comes from its edit link. Result 2 is then shown as StraightAntibody
            // on the info page, and the record is deleted.
            var id = Regex.Match(_admin.Get(Area + "HBsAgAntibodyRecord/Index?Crteria=" + idNum), "HBsAgAntibodyRecord/Edit/([0-9a-f-]{36})").Groups[1].Value;
            record["Id"] = id;
            record["HBsAgAntibodyResult"] = "2";
            Assert.Contains("更新成功", _admin.Post(Area + "HBsAgAntibodyRecord/Edit", record, Area + "HBsAgAntibodyRecord/Index"));
            Assert.Contains("StraightAntibody", _admin.Get(Area + "HBsAgAntibodyRecord/Info/" + id));
            Assert.Contains("删除成功", _admin.Post(Area + "HBsAgAntibodyRecord/Delete/" + id, Form(), Area + "HBsAgAntibodyRecord/Index?Crteria=" + idNum));

            // The first injection is entered from the create form as served. The next create page
            // reports today's injection, numbers the next one as the second and offers no create
            // form.
            var inject = Donors.HiddenFields(_admin.Get(Area + "HBsAgAntibodyInject/Create?IdNum=" + idNum));
            inject["InjectTimes"] = "1";
            inject["Dose"] = "10";
            inject["InjectDate"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            Assert.Contains("新建成功", _admin.Post(Area + "HBsAgAntibodyInject/Create", inject, Area + "HBsAgAntibodyInject/Index"));
            var next = _admin.Get(Area + "HBsAgAntibodyInject/Create?IdNum=" + idNum);
            Assert.Contains("当前人员今日已录入过乙肝注射信息", next);
            Assert.Contains("本次为第 2 针", next);
            Assert.DoesNotContain("/BloodTest/HBsAgAntibodyInject/Create\" method=\"post\"", next);
            Assert.Contains("HBsAgAntibodyInject/Info/", _admin.Get(Area + "HBsAgAntibodyInject/Index?Crteria=" + idNum));
        }

        [Fact]
        public void A_biological_response_refuses_the_donor_with_its_reason()
        {
            var idNum = Donors.Create(_admin);
            var archiveId = Donors.ArchiveId(_admin, idNum);
            Assert.Contains("/BloodTest/BiologicalResponse/Save", _admin.Get(Area + "BiologicalResponse/Create?IdNum=" + idNum));
            // Saving response type 3 for the donor sets his archive's plasma status to
            // BiologicalTest and adds a refusal reason containing the asserted text.
            var fields = new Dictionary<string, string> { ["ArchiveId"] = archiveId, ["IdNum"] = idNum, ["ResponseType"] = "3", ["ResponseDate"] = DateTime.Today.ToString("yyyy-MM-dd") };
            Assert.Contains("保存成功", _admin.Post(Area + "BiologicalResponse/Save", fields, Area + "BiologicalResponse/Index"));
            using (var db = new PowerContext())
            {
                Assert.Equal(PlasmaStatusEnum.BiologicalTest, db.Archives.Single(a => a.Id.ToString() == archiveId).PlasmaStatus);
                Assert.Contains("重度", db.RejectPlasmaReasons.Single(r => r.ArchiveId.ToString() == archiveId).Reason);
            }
            // The response list filtered by type 3 shows the donor.
            Assert.Contains(idNum, _admin.Get(Area + "BiologicalResponse/Index?ResponTypeValue=3"));
        }

        [Fact]
        public void Todays_tests_list_the_samples_and_a_test_entered_from_there_returns_to_them()
        {
            Donors.Sampled(_admin, out var supplyNum, out var sampleId, true);
            // Today's list links each sample to test entry by its supply number, which is passed
            // as sampleId.
            var list = _admin.Get(Area + "IntradayTest/Index?SupplySn=" + supplyNum);
            Assert.Contains("Test/Create?sampleId=" + supplyNum, list);
            // Opening entry with IntradayTest=true carries the flag in a hidden field, compared
            // ignoring case. Posting the form back lands on a page with the new test's info link.
            var fields = Donors.HiddenFields(_admin.Get(Area + "Test/Create?sampleId=" + supplyNum + "&IntradayTest=true"));
            fields["TestType"] = "1";
            fields["Result"] = "0";
            Assert.Equal("true", fields["IntradayTest"], true);
            var page = _admin.Post(Area + "Test/Create", fields, Area + "Test/Index");
            Assert.Contains("新建检验信息成功。", page);
            Assert.Contains("Test/Info/" + TestOf(sampleId).Id, page);
        }
    }
}
