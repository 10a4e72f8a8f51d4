/*
 * Integration tests that drive the site's JSON API the way its kiosk, card-reader, Android and lab
 * clients do. Each call serializes an anonymous object with Newtonsoft, posts it through an
 * unsigned browser, and reads the reply as a JToken. Setup goes through the admin browser's Donors
 * helpers, through service-factory calls, or through direct PowerContext writes. Results are then
 * checked through the API, the admin pages or the database. Settings are switched only inside
 * WithSetting, and rows are kept apart by fresh donors, random suffixes or GUIDs because every
 * test shares one database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using CALNELIA.Database;
using CALNELIA.DTO;
using CALNELIA.Service;
using CALNELIA.Utility.Enum;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;
using static CALNELIA.Tests.SiteFixture;

namespace CALNELIA.Tests
{
    /// <summary>The Web API (api/{controller}/{action}) of the self-service kiosks, the card-reader kiosk, the Android app and
    /// the microplate (lab) clients, called with JSON as they call it.</summary>
    [Collection("site")]
    public class ApiTests
    {
        /// <summary>
        /// Sent wherever an Android endpoint takes an image; no test inspects the image content.
        /// </summary>
        private const string Photo = "aGVsbG8=";
        /// <summary>
        /// _admin is signed in as the fixture's admin and serves setup helpers and page checks.
        /// _api carries no credentials and carries every api/ call, and its Last response is read
        /// where a status code matters.
        /// </summary>
        private readonly Browser _admin, _api;

        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own pair of browsers
        /// opened from the shared fixture.
        /// </summary>
        public ApiTests(SiteFixture site)
        {
            _admin = site.Open(SiteFixture.Admin, SiteFixture.AdminPassword);
            _api = site.Open();
        }

        /// <summary>
        /// Posts the serialized body to api/ plus url and parses the reply. A reply that is a bare
        /// JSON string or bool parses as a JValue, which is why callers cast the whole result, as
        /// in (string)Api(...). A reply that is not JSON makes JToken.Parse throw.
        /// </summary>
        private JToken Api(string url, object body) => JToken.Parse(_api.Send(HttpMethod.Post, "api/" + url, JsonConvert.SerializeObject(body)));

        /// <summary>
        /// Finds the archive id through the admin pages, then marks it regular through the archive
        /// service rather than over HTTP. The card-reader and Android endpoints refuse a donor who
        /// is not regular.
        /// </summary>
        private void Regular(string idNum) => ServiceManagerFactory.CreateArchiveService().UpdateIsRegular(Guid.Parse(Donors.ArchiveId(_admin, idNum)), true);

        /// <summary>
        /// Single throws when the sample has no result row or more than one. Callers therefore also
        /// prove that an upload leaves exactly one row for the sample. The match is on the string
        /// form of SampleId.
        /// </summary>
        private static Database.Entity.BloodTestResult TestOf(string sampleId)
        {
            using (var db = new PowerContext())
                return db.BloodTestResults.Single(t => t.SampleId.ToString() == sampleId);
        }

        /// <summary>
        /// Opens a new context on each call, so it reads what the site has committed up to that
        /// moment.
        /// </summary>
        private static TestValidationResultEnum RegistrationResult(string supplyNum)
        {
            using (var db = new PowerContext())
                return db.Registrations.Single(r => r.SupplyNum == supplyNum).BloodTestResult;
        }

        /// <summary>The microplate client's upload of a first test of the sample, every item negative, TP as given.</summary>
        private static object Upload(string sampleId, string supplyNum, NormalOrNotEnum tp) => new
        {
            UserName = SiteFixture.Admin,
            BloodTestResults = new[] { new { SampleId = sampleId, SupplyNum = supplyNum, TestType = SampleTestTypeEnum.FirstTest, BloodType = BloodTypeEnum.A, TP = tp, Doctor = "酶标仪", DateCollected = DateTime.Now } }
        };

        /// <summary>
        /// The GetArchiveInfo reply is posted back unchanged as the CreateRegistration request, so
        /// one endpoint's output is the other's input.
        /// </summary>
        [Fact]
        public void The_kiosk_registers_a_donor_with_an_archive_once_a_day_and_refuses_an_expired_ID_card()
        {
            var idNum = Donors.Create(_admin);
            var info = Api("SS_ArchiveInfo/GetArchiveInfo", new { IdNum = idNum });
            Assert.True((bool)info["IsAllowRegister"], (string)info["NotAllowReason"]);
            var created = Api("SS_ArchiveInfo/CreateRegistration", info);
            Assert.True((bool)created["Success"], (string)created["Msg"]);
            Assert.Contains(idNum, _admin.Get("Regist/Registration/Index?Crteria=" + idNum));
            // The same info posted a second time on the same day is refused.
            Assert.Contains("今天已经登记过了", (string)Api("SS_ArchiveInfo/CreateRegistration", info)["Msg"]);

            var expired = Donors.Create(_admin);
            using (var db = new PowerContext())
            {
                // The expiry date is set straight in the database to yesterday, since the kiosk
                // flow offers no way to age an ID card.
                db.PersonalInfos.Single(p => p.IDNum == expired).IDExpireDate = DateTime.Today.AddDays(-1);
                db.SaveChanges();
            }
            info = Api("SS_ArchiveInfo/GetArchiveInfo", new { IdNum = expired });
            Assert.False((bool)info["IsAllowRegister"]);
            Assert.Contains("身份证信息过期", (string)info["NotAllowReason"]);
            // Forcing the flag to true shows that CreateRegistration checks the expiry itself and
            // does not rely on the flag the client sends back.
            info["IsAllowRegister"] = true;
            created = Api("SS_ArchiveInfo/CreateRegistration", info);
            Assert.False((bool)created["Success"]);
            Assert.Contains("身份证信息过期", (string)created["Msg"]);
        }

        /// <summary>
        /// Registers the question, checks the kiosk lists it, then proves a same-day duplicate is
        /// refused.
        /// </summary>
        [Fact]
        public void The_kiosk_saves_a_medical_record_once_a_day()
        {
            // Adds the question under the MedicalRecordQuestion group, which
            // GetMedicalRecordQuestion then returns.
            ServiceManagerFactory.CreateConfigurationService().AddConfiguration("MedicalRecordQuestion", "1", "近期是否献过血");
            Assert.Contains("近期是否献过血", Api("SS_MedicalRecord/GetMedicalRecordQuestion", new { }).ToString());
            var idNum = Donors.Create(_admin);
            var record = new
            {
                ArchiveId = Donors.ArchiveId(_admin, idNum), CreateOrgId = "001", BranchCode = "001",
                MedicalRecordSubList = new[] { new { Question = "近期是否献过血", Result = "No" } }
            };
            // A record dated yesterday is created through the service. The test shows it does not
            // block the first kiosk save, while a second save on the same day is refused.
            ServiceManagerFactory.CreatePhysicalExaminationService().CreateMedicalRecord(new DTO.Plasma.PhysicalInfo.MedicalRecordDTO
            {
                ArchiveId = Guid.Parse(record.ArchiveId), Created = DateTime.Now.AddDays(-1), ExpireDate = DateTime.Today, Doctor = "询问医生",
                SubMedicalRecords = new List<DTO.Plasma.PhysicalInfo.SubMedicalRecordDTO>()
            });
            // SaveMedicalRecord answers with a bare string, not an object.
            Assert.Equal("保存成功", (string)Api("SS_MedicalRecord/SaveMedicalRecord", record));
            Assert.Contains("请勿重复录入", (string)Api("SS_MedicalRecord/SaveMedicalRecord", record));
        }

        /// <summary>
        /// The refusal before Regular and the success after it show that the regular flag alone
        /// decides this endpoint.
        /// </summary>
        [Fact]
        public void The_card_reader_kiosk_registers_a_regular_card_holder_once_a_day()
        {
            var idNum = Donors.Carded(_admin);
            var request = new { IdNum = idNum, Creator = "自助机" };
            Assert.Contains("非固定浆员", (string)Api("SRCard_ArchiveInfo/CreateRegistration", request)["Msg"]);
            Regular(idNum);
            var created = Api("SRCard_ArchiveInfo/CreateRegistration", request);
            Assert.True((bool)created["Success"], (string)created["Msg"]);
            // The supply number returned in Data must show on the admin registration list for the
            // ID number.
            Assert.Contains((string)created["Data"]["SupplyNum"], _admin.Get("Regist/Registration/Index?Crteria=" + idNum));
            Assert.Contains("该浆员今日已登记", (string)Api("SRCard_ArchiveInfo/CreateRegistration", request)["Msg"]);
        }

        /// <summary>
        /// Walks the Android steps in order: registration, physical exam, medical inquiry, then
        /// consult. Each Allow endpoint refuses until the step before it is done; for example,
        /// AllowAsk answers "请先前往体检" before the exam is submitted.
        /// </summary>
        [Fact]
        public void The_android_app_takes_a_regular_card_holder_through_registration_exam_inquiry_and_validation()
        {
            var idNum = Donors.Carded(_admin);
            var request = new { IdNum = idNum, ScenePhoto = Photo, FaceGrade = "90" };
            Assert.Contains("非固定浆员", (string)Api("AndroidSelfServer/AllowRegister", request)["Msg"]);
            Regular(idNum);
            Assert.True((bool)Api("AndroidSelfServer/AllowRegister", request)["Success"]);
            var registered = Api("AndroidSelfServer/SubmitRegister", request);
            Assert.True((bool)registered["Success"], (string)registered["Msg"]);
            Assert.Contains((string)registered["Data"]["SupplyNum"], _admin.Get("Regist/Registration/Index?Crteria=" + idNum));
            Assert.Contains("当天已经存在登记记录", (string)Api("AndroidSelfServer/AllowRegister", request)["Msg"]);

            Assert.Contains("请先前往体检", (string)Api("AndroidSelfServer/AllowAsk", request)["Msg"]);
            Assert.True((bool)Api("AndroidSelfServer/AllowHealth", request)["Success"]);
            var exam = Api("AndroidSelfServer/SubmitHealth", new
            {
                IDNum = idNum, ImageBase64 = Photo, Score = 90, Weight = 60, Temperature = 36.5, Pulse = 72, SBP = 120, DBP = 80,
                Result = PhysicalExamResultEnum.Qualified, Doctor = "体检医生", Created = DateTime.Now, DateCollected = DateTime.Now
            });
            Assert.True((bool)exam["Success"], (string)exam["Msg"]);
            // Once the exam is submitted, AllowHealth refuses a second exam.
            Assert.False((bool)Api("AndroidSelfServer/AllowHealth", request)["Success"]);
            Assert.Contains("请先前往病史询问", (string)Api("AndroidSelfServer/AllowConsult", request)["Msg"]);
            Assert.True((bool)Api("AndroidSelfServer/AllowAsk", request)["Success"]);
            var inquiry = Api("AndroidSelfServer/SubmitMedicalRecordAnswerList", new
            {
                IDNum = idNum, ImageBase64 = Photo, Doctor = "询问医生", Result = PhysicalExamResultEnum.Qualified,
                SubMedicalRecords = new[] { new { Question = "近期是否献过血", Result = YesOrNoEnum.No } }
            });
            Assert.True((bool)inquiry["Success"], (string)inquiry["Msg"]);
            Assert.True((bool)Api("AndroidSelfServer/AllowConsult", request)["Success"]);

            // The admin-side Validate and Sample helpers run before SubmitConsult. Afterwards
            // AllowConsult reports that the pre-collection check has passed.
            Donors.Validate(_admin, idNum);
            Donors.Sample(_admin, idNum);
            Assert.True((bool)Api("AndroidSelfServer/SubmitConsult", new { IDNum = idNum, ImageBase64 = Photo, Score = 90 })["Success"]);
            Assert.Contains("已通过了采前核查", (string)Api("AndroidSelfServer/AllowConsult", request)["Msg"]);
        }

        /// <summary>
        /// Covers sign-in, sample receipt and a first test upload, then checks that the admin test
        /// page and the registration show the result.
        /// </summary>
        [Fact]
        public void The_lab_client_signs_in_receives_a_sample_and_uploads_its_test_which_the_blood_test_pages_show()
        {
            // A good password returns the user with a UserName, and a wrong one returns a null
            // UserName.
            Assert.Equal(SiteFixture.Admin, (string)Api("User/CheckLogin", new { UserName = SiteFixture.Admin, Password = SiteFixture.AdminPassword })["UserName"]);
            Assert.Null((string)Api("User/CheckLogin", new { UserName = SiteFixture.Admin, Password = "wrong" })["UserName"]);

            Donors.Sampled(_admin, out var supplyNum, out var sampleId);
            var receipt = new { UserName = SiteFixture.Admin, SupplyNum = supplyNum, SampleTestType = SampleTestTypeEnum.Routine, AutoReceive = true };
            // GetArchiveForReceive takes and returns arrays, one entry for each receipt.
            Assert.Equal(sampleId, (string)Api("Archive/GetArchiveForReceive", new[] { receipt })[0]["SampleId"]);
            // The same sample asked for as a special test is refused with "无法接收".
            Assert.Contains("无法接收", (string)Api("Archive/GetArchiveForReceiveForOne", new { receipt.UserName, receipt.SupplyNum, SampleTestType = SampleTestTypeEnum.Special, AutoReceive = true })["ErrorMsg"]);
            Assert.Equal(sampleId, (string)Api("Archive/GetArchiveForReceiveForOne", receipt)["SampleId"]);
            // Receiving the same routine sample a second time through the single endpoint is
            // refused.
            Assert.Contains("无法接收", (string)Api("Archive/GetArchiveForReceiveForOne", receipt)["ErrorMsg"]);
            // Both ends of the range are today, formatted as yyyy-MM-dd.
            var today = DateTime.Today.ToString("yyyy-MM-dd");
            Assert.Contains(supplyNum, Api("Archive/GetFitterMicroplateArchiveByTime", new { from = today, to = today }).ToString());
            Assert.Contains(sampleId, Api("Archive/GetMicroplateArchive", new { }).ToString());

            // An empty array means every uploaded item was accepted; refused items come back with
            // an ErrMsg.
            Assert.Empty(Api("Test/CreateTests", Upload(sampleId, supplyNum, NormalOrNotEnum.Normal)));
            Assert.Contains("酶标仪", _admin.Get("BloodTest/Test/Index?SupplySn=" + supplyNum));
            // With every item negative and TP normal, the registration's test result becomes
            // Qualify.
            Assert.Equal(TestValidationResultEnum.Qualify, RegistrationResult(supplyNum));
            // A second upload of the same first test is refused because the result has already
            // been audited.
            Assert.Contains("已被审核", (string)Api("Test/CreateTests", Upload(sampleId, supplyNum, NormalOrNotEnum.Normal))[0]["ErrMsg"]);
        }

        /// <summary>
        /// CreateTest answers with plain strings: "Success", or an "Error$..." message.
        /// </summary>
        [Fact]
        public void A_single_upload_is_refused_for_a_sample_that_is_not_received_and_counted_once()
        {
            Donors.Sampled(_admin, out var supplyNum, out var sampleId);
            // The upload is refused because the sample has not yet been received.
            Assert.StartsWith("Error$未查到血样信息", (string)Api("Test/CreateTest", Upload(sampleId, supplyNum, NormalOrNotEnum.Normal)));
            Donors.Receive(_admin, sampleId);
            Assert.Equal("Success", (string)Api("Test/CreateTest", Upload(sampleId, supplyNum, NormalOrNotEnum.Normal)));
            Assert.Contains("已被审核", (string)Api("Test/CreateTest", Upload(sampleId, supplyNum, NormalOrNotEnum.Normal)));
        }

        /// <summary>
        /// Under AutoAuditTest both uploads are accepted, and the second, with abnormal TP,
        /// replaces the first. TestOf still finds one row, now Problematic and not available. Until
        /// the audit the registration stays NotChecked, collection ordering is refused and the
        /// kiosk detail lists nothing. After the audit all three change.
        /// </summary>
        [Fact]
        public void Under_AutoAuditTest_an_upload_waits_for_the_auditor_is_replaced_until_then_and_shows_at_the_kiosk_once_audited()
        {
            WithSetting(SettingKeyEnum.AutoAuditTest, "true", () =>
            {
                var idNum = Donors.Sampled(_admin, out var supplyNum, out var sampleId, true);
                Assert.Empty(Api("Test/CreateTests", Upload(sampleId, supplyNum, NormalOrNotEnum.Normal)));
                Assert.Empty(Api("Test/CreateTests", Upload(sampleId, supplyNum, NormalOrNotEnum.Abnormal)));
                var test = TestOf(sampleId);
                Assert.Equal(AvailableOrNotEnum.NotAvailable, test.Status);
                Assert.Equal(TestResultEnum.Problematic, test.Result);
                Assert.Equal(TestValidationResultEnum.NotChecked, RegistrationResult(supplyNum));
                Assert.False((bool)Api("PersonalVerify/CanSampleOrder", new { SampleNum = supplyNum }));
                Assert.Empty(Api("SS_ArchiveDetail/GetArchiveDetailInfo", new { IdNum = idNum })["BloodTestResultsList"]);

                // The audit is looked up by the test row's Id read from the database.
                Assert.Equal("审查成功", (string)Api("ValidateBloodTest/Audit", new { test.Id }));
                Assert.Equal(TestValidationResultEnum.Failed, RegistrationResult(supplyNum));
                Assert.True((bool)Api("PersonalVerify/CanSampleOrder", new { SampleNum = supplyNum }));
                Assert.Equal(supplyNum, (string)Api("SS_ArchiveDetail/GetArchiveDetailInfo", new { IdNum = idNum })["BloodTestResultsList"][0]["SupplyNum"]);
            });
        }

        /// <summary>
        /// Pairs each setting value with its expected result. Under "true" an abnormal TP gives
        /// Unqualified; under "false" it gives Problematic.
        /// </summary>
        [Fact]
        public void A_high_TP_fails_an_uploaded_test_only_under_FailIfTPIsHigh()
        {
            foreach (var (fail, result) in new[] { ("true", TestResultEnum.Unqualified), ("false", TestResultEnum.Problematic) })
                WithSetting(SettingKeyEnum.FailIfTPIsHigh, fail, () =>
                {
                    Donors.Sampled(_admin, out var supplyNum, out var sampleId, true);
                    Assert.Empty(Api("Test/CreateTests", Upload(sampleId, supplyNum, NormalOrNotEnum.Abnormal)));
                    Assert.Equal(result, TestOf(sampleId).Result);
                });
        }

        /// <summary>
        /// Builds a chain of category, goods group, producer, goods, repository and a batch of
        /// quantity 5. Each name carries an 8-character random suffix so the lookups below match
        /// only this test's rows.
        /// </summary>
        [Fact]
        public void The_lab_client_reads_its_test_materials_in_stock()
        {
            var suffix = Guid.NewGuid().ToString("N").Substring(0, 8);
            var (repository, goods, batch, batchId) = ("检验科" + suffix, "试剂" + suffix, "B" + suffix, Guid.NewGuid());
            using (var db = new PowerContext())
            {
                var category = db.Categories.Add(new Database.Entity.Category { Id = Guid.NewGuid(), Code = suffix, Name = suffix, Created = DateTime.Now, Updated = DateTime.Now });
                var group = db.GoodsGroups.Add(new Database.Entity.GoodsGroup { Id = Guid.NewGuid(), Code = suffix, Name = goods, CategoryId = category.Id, Created = DateTime.Now, Updated = DateTime.Now });
                var producer = db.Producers.Add(new Database.Entity.Producer { Id = Guid.NewGuid(), Code = suffix, Name = "厂商", Created = DateTime.Now, Updated = DateTime.Now });
                var item = db.Goods.Add(new Database.Entity.Goods { Id = Guid.NewGuid(), Name = goods, GoodsGroupId = group.Id, ProducerId = producer.Id, Created = DateTime.Now });
                var store = db.Repositories.Add(new Database.Entity.Repository { Id = Guid.NewGuid(), Name = repository, Code = suffix, Available = true, Created = DateTime.Now, Updated = DateTime.Now });
                db.InventoryDetails.Add(new Database.Entity.InventoryDetail
                {
                    Id = batchId, Batch = batch, Quantity = 5, GoodsId = item.Id, RepositoryId = store.Id, Created = DateTime.Now, Update = DateTime.Now,
                    ProducedDate = DateTime.Today, ExpiredDate = DateTime.Today.AddYears(1)
                });
                db.SaveChanges();
            }
            // With BloodTestDeptRepo unset, the Message names that missing setting.
            Assert.Contains("BloodTestDeptRepo", (string)Api("LibMaterial/GetMaterialInventoriesInfo", new { BatchNum = batch })["Message"]);
            WithSetting(SettingKeyEnum.BloodTestDeptRepo, repository, () =>
            {
                var info = Api("LibMaterial/GetMaterialInventoriesInfo", new { BatchNum = batch });
                // GoodsName joins the goods and producer names with a dash, for example "试剂" plus
                // the suffix, followed by "-厂商".
                Assert.Equal(goods + "-厂商", (string)info["LibAsyncMaterialInventoriesDatas"].Single()["GoodsName"]);
            });
            // Checks stock by batch id. An unknown GUID makes Success false.
            var check = Api("LibMaterial/CheckMaterialInventoriesQuantity", new { BatchIdList = new[] { batchId.ToString() } });
            Assert.True((bool)check["Success"], (string)check["ErrorMsg"]);
            // Quantity is read as a float and compared with the 5 seeded above.
            Assert.Equal(5, (float)check["Inventories"].Single()["Quantity"]);
            Assert.False((bool)Api("LibMaterial/CheckMaterialInventoriesQuantity", new { BatchIdList = new[] { Guid.NewGuid().ToString() } })["Success"]);

            // Batch/Batch finds the batch only while both the inventory repository name and the HB
            // material name point at this test's rows.
            WithSetting(SettingKeyEnum.MK_INSPECT_INVENTORY_REPOSITORY_NAME, repository, () => WithSetting(SettingKeyEnum.MK_INSPECT_HB_MATERIAL_NAME, goods,
                () => Assert.Equal(batch, (string)Api("Batch/Batch", new { }).Single()["Batch"])));
            Assert.Equal(batch, (string)Api("Batch/Inventory", new { RepositoryName = repository }).Single()["Batch"]);
            Assert.Contains(goods, Api("Batch/GoodsGroup", new { }).ToString());
        }

        /// <summary>
        /// Posts two runs for the same board and test item. Afterwards the board has a single run
        /// row holding only the second post's row "C", so the later post replaces the earlier
        /// details.
        /// </summary>
        [Fact]
        public void A_microplate_run_is_kept_once_a_plate_and_test_item()
        {
            var board = "LC7-" + Guid.NewGuid().ToString("N");
            // Serializes the request directly so the raw response is available through _api.Last;
            // every row shares column 1 and the same result.
            string Run(params string[] rows) => JsonConvert.SerializeObject(new
            {
                OD_Data = new { BoardNum = board, TestItem = "HBV-S", MachineName = "LChroma.T", CheckDate = DateTime.Now, Created = DateTime.Now },
                OD_DataDetails = rows.Select(r => new { ColNum = "1", RowNum = r, Result = "0.05" })
            });
            _api.Send(HttpMethod.Post, "api/MicroplateData/CreateMicroplateData", Run("A", "B"));
            // A successful save answers 201 Created.
            Assert.Equal(HttpStatusCode.Created, _api.Last.StatusCode);
            _api.Send(HttpMethod.Post, "api/MicroplateData/CreateMicroplateData", Run("C"));
            Assert.Equal(HttpStatusCode.Created, _api.Last.StatusCode);
            using (var db = new PowerContext())
            {
                var run = db.MicroplateDatas.Single(d => d.BoardNum == board);
                Assert.Equal(new[] { "C" }, db.MicroplateDataDetails.Where(d => d.MicroplateDataId == run.Id).Select(d => d.RowNum).ToArray());
            }
        }

        /// <summary>
        /// Each name carries a random suffix so it is told apart from entries left by other runs.
        /// </summary>
        [Fact]
        public void The_lab_client_lists_its_doctors_and_auditors_and_hears_its_heartbeat()
        {
            var suffix = Guid.NewGuid().ToString("N").Substring(0, 8);
            ServiceManagerFactory.CreateConfigurationService().AddConfiguration("TestDoctors", "检验" + suffix, "检验医生");
            // The auditor group name is the enum's own name, spelled as it stands.
            ServiceManagerFactory.CreateConfigurationService().AddConfiguration(ConfigurationGroupEnum.MicropalteAuditor.ToString(), "审核" + suffix, "审核员");
            Assert.Contains("检验" + suffix, Api("TestDoctor/GetTestDoctors", new { }).Select(d => (string)d["DoctorName"]));
            Assert.Contains("审核" + suffix, Api("MicroplateAuditor/GetMicroplateAuditor", new { }).Select(d => (string)d["MicropalteAuditorName"]));
            // Only the OK status is checked; the heartbeat's body is not read.
            Api("ClientHeartBeat/TestClientHeartBeat", new { });
            Assert.Equal(HttpStatusCode.OK, _api.Last.StatusCode);
        }

        /// <summary>
        /// Files a card application from the admin site. The first approval returns true, a second
        /// returns false, and the archive stays Passd.
        /// </summary>
        [Fact]
        public void The_cloud_platform_approves_a_card_application_once()
        {
            var idNum = Donors.Create(_admin);
            _admin.Post("Card/Apply/Create/" + Donors.ArchiveId(_admin, idNum), new Dictionary<string, string>(), "Card/Apply/Index");
            Assert.True((bool)Api("Approve/Post", new { IdNum = idNum, Passed = true }));
            Assert.False((bool)Api("Approve/Post", new { IdNum = idNum, Passed = false }));
            using (var db = new PowerContext())
                Assert.Equal(ArchiveStatusEnum.Passd, db.Archives.Single(a => a.PersonalInfo.IDNum == idNum).ArchiveStatus);
        }
    }
}
