/*
 * Tests of the physical-examination pages, driven through one admin Browser. Posts are built by
 * scraping each form page's hidden and text inputs and laying the test's own fields over them, so
 * a post carries what the page itself would send. Each test makes its own donor with the Donors
 * helpers and usually registers them for today. It checks the page text for messages, then reads
 * the Registration row straight from the database to confirm the result fields the pages set.
 * Change and direct PowerContext edits back-date records or add rows the UI cannot make, to reach
 * the expiry and duplicate rules. A setting changed for a test is put back afterwards, by
 * WithSetting or by try/finally.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using CALNELIA.Database;
using CALNELIA.Database.Entity;
using CALNELIA.DTO;
using CALNELIA.DTO.Plasma;
using CALNELIA.DTO.Plasma.PhysicalInfo;
using CALNELIA.Service;
using CALNELIA.Utility.Enum;
using CALNELIA.Utility.Exception;
using Xunit;

namespace CALNELIA.Tests
{
    /// <summary>The physical-examination pages over HTTP on donors registered today: medical records, X-rays and
    /// electrocardiograms, the exam-info and SPEP validations with their status-change lists, the exam data edit and
    /// collecting reactions; and the rules on expiry and on failed records.</summary>
    [Collection("site")]
    public class PhysicalExaminationTests
    {
        /// <summary>
        /// Route prefix for this area. Post adds it to both the target and the form page, and Get
        /// calls add it by hand; the face-record list is fetched without it.
        /// </summary>
        private const string Area = "PhysicalExamination/";
        /// <summary>
        /// Assigned in the constructor, which xUnit runs once for each test.
        /// </summary>
        private readonly Browser _admin;

        public PhysicalExaminationTests(SiteFixture site)
        {
            _admin = site.Open(SiteFixture.Admin, SiteFixture.AdminPassword);
        }

        /// <summary>The page's hidden and text fields with the given ones over them: a form posted as the page fills it in.</summary>
        private static Dictionary<string, string> Form(string page, params string[] fields)
        {
            var values = new Dictionary<string, string>();
            // The pattern only matches inputs whose attributes appear in the order name, type,
            // value with type hidden or text. Selects, textareas and inputs written another way
            // are never picked up, so their values must be passed in fields. Values are
            // HTML-decoded because the page encodes them.
            foreach (Match m in Regex.Matches(page, "name=\"([^\"]+)\" type=\"(?:hidden|text)\" value=\"([^\"]*)\""))
                values[m.Groups[1].Value] = WebUtility.HtmlDecode(m.Groups[2].Value);
            // Each field is split at its first '=', so the value keeps any later '=' (for example
            // base64 "abc==" stays "abc=="). A field with no '=' makes Substring throw. Given
            // fields replace scraped ones with the same name.
            foreach (var f in fields) values[f.Substring(0, f.IndexOf('='))] = f.Substring(f.IndexOf('=') + 1);
            return values;
        }

        /// <summary>
        /// Loads the form page fresh, so the form carries the page's current hidden values, and
        /// passes that page as the third argument to Browser.Post.
        /// </summary>
        private string Post(string url, string formUrl, params string[] fields) => _admin.Post(Area + url, Form(_admin.Get(Area + formUrl), fields), Area + formUrl);

        private static Registration Registration(string supplyNum)
        {
            // A new context each time, so the row reflects what the HTTP calls committed; Single
            // throws if the supply number matches no row or more than one.
            using (var db = new PowerContext()) return db.Registrations.Single(r => r.SupplyNum == supplyNum);
        }

        /// <summary>
        /// find and change share one context, so an entity fetched by find is tracked and its
        /// change is saved. When find itself adds an entity, a no-op change is passed and
        /// SaveChanges persists the add.
        /// </summary>
        private static void Change<T>(Func<PowerContext, T> find, Action<T> change)
        {
            using (var db = new PowerContext())
            {
                change(find(db));
                db.SaveChanges();
            }
        }

        [Fact]
        public void A_medical_record_is_made_on_the_question_list_for_a_donor_registered_today_once_a_day()
        {
            // Adds a question so the create page lists it; SubMedicalRecords[0] in the post
            // answers it.
            _admin.Post("Admin/Config/Add", SiteFixture.Form("Enum", "MedicalRecordQuestion", "Value", "1", "Text", "近期是否献过血"));
            var idNum = Donors.Create(_admin, name: "病史测试");
            var supplyNum = Donors.Register(_admin, idNum);
            var archiveId = Guid.Parse(Donors.ArchiveId(_admin, idNum));
            // An earlier record, made 30 days ago and expired yesterday, makes the create page
            // show the expired-record notice.
            Change(db => db.MedicalRecords.Add(new MedicalRecord { Id = Guid.NewGuid(), ArchiveId = archiveId, Created = DateTime.Today.AddDays(-30), ExpireDate = DateTime.Today.AddDays(-1) }), _ => { });

            var create = "MedicalRecord/Create?IdNum=" + idNum;
            var page = _admin.Get(Area + create);
            Assert.Contains("该浆员的病史询问记录已过期", page);
            Assert.Contains("近期是否献过血", page);
            // The answer 1 to the question shows as "是" on the info page, and Result=0 is stored
            // as Qualify on the registration.
            var saved = Post("MedicalRecord/Save", create, "Result=0", "Doctor=王医生", "SubMedicalRecords[0].Result=1");
            Assert.Contains("新建成功", saved);
            Assert.Contains("王医生", _admin.Get(Area + "MedicalRecord/Index?Crteria=" + idNum));

            var registration = Registration(supplyNum);
            Assert.Equal(TestValidationResultEnum.Qualify, registration.MedicalHistoryResult);
            Assert.Contains("<td>近期是否献过血</td><td>是</td>", _admin.Get(Area + "MedicalRecord/Info/" + registration.MedicalHistoryResultId));
            // A second create on the same day shows the duplicate notice and offers no save
            // action.
            Assert.Contains("该浆员今天已经录入病史询问，请勿重复录入。", _admin.Get(Area + create));
            Assert.DoesNotContain("MedicalRecord/Save", _admin.Get(Area + create));
        }

        [Fact]
        public void With_the_face_check_on_a_medical_record_shows_the_face_saved_on_the_archive_and_saves_with_a_score()
        {
            _admin.Post("Admin/Config/Add", SiteFixture.Form("Enum", "MedicalRecordQuestion", "Value", "1", "Text", "近期是否献过血"));
            var idNum = Donors.Create(_admin, name: "病史人脸");
            var noFace = Donors.Create(_admin, name: "病史无脸");
            Donors.Register(_admin, idNum);
            Donors.Register(_admin, noFace);
            // Not a real picture: base64 of a GIF header plus the id number, which makes each
            // donor's face distinct.
            var face = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("GIF89a" + idNum));
            _admin.Post("Regist/Archive/SaveFaces", new Dictionary<string, string> { ["IDNum"] = idNum, ["Archive.PersonalInfo.PictureBase64"] = face }, "Regist/Archive/Face/" + idNum);
            // Medical-record recognition type 1 is in force only inside the lambda.
            SiteFixture.WithSetting(SettingKeyEnum.MedicalRecordBiometricRecognitionType, "1", () =>
            {
                Assert.Contains("该浆员没有人脸照", _admin.Get(Area + "MedicalRecord/Create?IdNum=" + noFace));
                var create = "MedicalRecord/Create?IdNum=" + idNum;
                Assert.Contains("base64," + face + "\" height=\"120\" alt=\"人脸\"", _admin.Get(Area + create));
                // The score 0.874 is listed on the face-record page rounded to two places as 0.87.
                Assert.Contains("新建成功", Post("MedicalRecord/Save", create, "Result=0", "Doctor=王医生", "SubMedicalRecords[0].Result=1", "Archive.PersonalInfo.PictureBase64=" + face, "Score=0.874"));
            });
            Assert.Contains("<td>0.87</td>", _admin.Get("FaceRecord/FaceRecord/Index?Crteria=" + idNum));
        }

        [Fact]
        public void An_xray_counts_for_todays_registration_and_one_about_to_run_out_is_warned_of()
        {
            var idNum = Donors.Create(_admin);
            var supplyNum = Donors.Register(_admin, idNum);
            var create = "XRay/Create?IdNum=" + idNum;
            // The list shows an expiry of one year after this date, i.e. 10 days ahead.
            var checkDate = DateTime.Today.AddDays(-355);
            Assert.Contains("新建成功", Post("XRay/Save", create, "CheckDate=" + checkDate.ToString("yyyy-MM-dd"), "Result=2", "Doctor=李医生"));

            var list = _admin.Get(Area + "XRay/Index?Crteria=" + idNum);
            Assert.Contains("李医生", list);
            Assert.Contains(checkDate.AddYears(1).ToString("yyyy-MM-dd"), list);
            var registration = Registration(supplyNum);
            Assert.Equal(TestValidationResultEnum.Qualify, registration.XRayResult);
            Assert.Contains("该浆员今日已录入胸片", _admin.Get(Area + create));
            // A second X-ray post on the same day is refused.
            Assert.Contains("该浆员今日已录入胸片信息，请勿重复录入", Post("XRay/Save", create, "Result=2"));

            // Moving Created back 355 days brings up the about-to-expire warning on the create
            // page.
            Change(db => db.XRayRecords.Single(x => x.Id == registration.XRayResultId), x => x.Created = DateTime.Today.AddDays(-355));
            Assert.Contains("该浆员胸片即将过期", _admin.Get(Area + create));
        }

        [Fact]
        public void A_failed_xray_or_electrocardiogram_needs_a_registration_today_but_a_passed_one_does_not()
        {
            var idNum = Donors.Create(_admin);
            // This donor has no registration. A recheck or failed result (3 for X-ray, 1 for ECG)
            // is refused, while the passed ECG (0) saves anyway.
            Assert.Contains("无法录入复查或不合格的胸片信息", Post("XRay/Save", "XRay/Create?IdNum=" + idNum, "Result=3"));
            Assert.Contains("无法录入复查或不合格的心电信息", Post("Electrocardiogram/Save", "Electrocardiogram/Create?IdNum=" + idNum, "Result=1"));
            Assert.Contains("新建成功", Post("Electrocardiogram/Save", "Electrocardiogram/Create?IdNum=" + idNum, "Result=0"));
        }

        [Fact]
        public void An_electrocardiogram_is_listed_and_shown_with_its_expiry_on_the_next_visit()
        {
            var idNum = Donors.Create(_admin);
            Donors.Register(_admin, idNum);
            var create = "Electrocardiogram/Create?IdNum=" + idNum;
            // Expires 20 days from today, which the later warning depends on.
            Assert.Contains("新建成功", Post("Electrocardiogram/Save", create, "CheckDate=" + DateTime.Today.ToString("yyyy-MM-dd"), "ExpireDate=" + DateTime.Today.AddDays(20).ToString("yyyy-MM-dd"), "Result=0", "Doctor=赵医生"));
            Assert.Contains("赵医生", _admin.Get(Area + "Electrocardiogram/Index?Crteria=" + idNum));
            Assert.Contains("该浆员今天已经录入心电信息，请勿重复录入。", _admin.Get(Area + create));

            var archiveId = Guid.Parse(Donors.ArchiveId(_admin, idNum));
            // Moving Created to yesterday clears the "already entered today" state, so the page
            // reports the existing valid ECG with its expiry.
            Change(db => db.Electrocardiograms.Single(e => e.ArchiveId == archiveId), e => e.Created = DateTime.Today.AddDays(-1));
            Assert.Contains("该浆员已存在有效心电信息,【有效日期:" + DateTime.Today.AddDays(20).ToString("yyyy-MM-dd"), _admin.Get(Area + create));
            var settings = ServiceManagerFactory.CreateSettingService();
            // With 30 expire days and only 20 days left, the warning shows; the finally block sets
            // the value back to 0 even if the assert fails.
            settings.UpdateSetting(new SettingDTO { Key = SettingKeyEnum.ElectrocardiogramExpireDays.ToString(), Value = "30" });
            try { Assert.Contains("该浆员心电信息即将过期", _admin.Get(Area + create)); }
            finally { settings.UpdateSetting(new SettingDTO { Key = SettingKeyEnum.ElectrocardiogramExpireDays.ToString(), Value = "0" }); }

            // Random ids reach the not-found message on both the info and validate-edit pages.
            Assert.Contains("没有找到指定心电信息。", _admin.Get(Area + "Electrocardiogram/Info/" + Guid.NewGuid()));
            Assert.Contains("没有找到指定心电信息。", _admin.Get(Area + "Electrocardiogram/ValidateEdit?elecId=" + Guid.NewGuid() + "&registrationId=" + Guid.NewGuid()));
        }

        [Fact]
        public void The_exam_info_validation_passes_the_donor_on_once_and_lists_the_status_change()
        {
            var idNum = Donors.Create(_admin, name: "审核测试");
            var supplyNum = Donors.Register(_admin, idNum);
            Assert.Contains(supplyNum, _admin.Get(Area + "ExamInfoValidation/Index?Crteria=" + idNum));

            // Once passed, the registration leaves the pending list and appears in the
            // status-change list, but not in the SPEP one.
            Donors.Validate(_admin, idNum);
            Assert.Equal(ExamInfoValidationResultEnum.Pass, Registration(supplyNum).ExamInfoValidateionResult);
            Assert.DoesNotContain(supplyNum, _admin.Get(Area + "ExamInfoValidation/Index?Crteria=" + idNum));
            var changes = _admin.Get(Area + "ModifiedView/Index?Crteria=" + idNum);
            Assert.Contains(supplyNum, changes);
            Assert.Contains("通过", changes);
            Assert.DoesNotContain(supplyNum, _admin.Get(Area + "SpepModifiedView/Index?Crteria=" + idNum));

            var id = Registration(supplyNum).Id;
            // A second validation of the same registration is refused.
            Assert.Contains("该浆员已审核", Post("ExamInfoValidation/Save", "ExamInfoValidation/Create/" + id, "RegistrationId=" + id, "Result=9"));
        }

        [Fact]
        public void The_spep_validation_lists_registrations_with_a_protein_sample_and_rejects_with_the_fixed_reason()
        {
            var idNum = Donors.Create(_admin);
            var supplyNum = Donors.Register(_admin, idNum);
            var registration = Registration(supplyNum);
            // A registration is listed for SPEP validation only once it has a protein sample,
            // which this row adds.
            Assert.DoesNotContain(supplyNum, _admin.Get(Area + "SpepInfoValidation/Index?Crteria=" + idNum));
            Change(db => db.BloodSamples.Add(new BloodSample { Id = Guid.NewGuid(), Archiveid = registration.ArchiveId, RegistrationId = registration.Id, SupplyNum = supplyNum, SampleType = SampleTypeEnum.ProteinSample }), _ => { });
            Assert.Contains(supplyNum, _admin.Get(Area + "SpepInfoValidation/Index?Crteria=" + idNum));

            // Result=3 stores 血清不合格. The info page shows the fixed protein-electrophoresis reason
            // rather than the posted "别的".
            Assert.Contains("审核成功", Post("SpepInfoValidation/Save", "SpepInfoValidation/Create/" + registration.Id, "RegistrationId=" + registration.Id, "Result=3", "RejectReason=别的"));
            Assert.Equal(ExamInfoValidationResultEnum.血清不合格, Registration(supplyNum).SpepInfoValidationResult);
            var changes = _admin.Get(Area + "SpepModifiedView/Index?Crteria=" + idNum);
            Assert.Contains(supplyNum, changes);
            Assert.Contains("不通过", changes);
            // Takes the first 36-character record id linked from the change list.
            var info = _admin.Get(Area + "SpepModifiedView/Info?modifiedRecordId=" + Regex.Match(changes, "modifiedRecordId=([0-9a-f-]{36})").Groups[1].Value);
            Assert.Contains("蛋白电泳结果不合格", info);
            Assert.DoesNotContain(supplyNum, _admin.Get(Area + "ModifiedView/Index?Crteria=" + idNum));
        }

        [Fact]
        public void A_record_put_right_in_the_validation_changes_the_registrations_result()
        {
            var idNum = Donors.Create(_admin);
            var supplyNum = Donors.Register(_admin, idNum);
            // A passed X-ray, so the review page has an X-ray record to edit.
            Post("XRay/Save", "XRay/Create?IdNum=" + idNum, "Result=2");
            var registration = Registration(supplyNum);
            // An exam record made through the service, which gives the registration the
            // ExamResultId used below.
            ServiceManagerFactory.CreatePhysicalExaminationService().CreatePhysicalExamRecord(new PhysicalExamRecordDTO
            {
                Registration = new RegistrationDTO { Id = registration.Id }, Weight = 60, Result = PhysicalExamResultEnum.Passed, Created = DateTime.Now
            });

            var review = _admin.Get(Area + "ExamInfoValidation/Create/" + registration.Id);
            // The edit link is taken from the review page, with &amp; decoded so its query string
            // works as a URL.
            var xray = Regex.Match(review, "XRay/ValidateEdit\\?[^\"]+").Value.Replace("&amp;", "&");
            // Failing the X-ray with a reason turns the registration's XRayResult to Failed and
            // returns the review page.
            Assert.Contains("体征信息审核", Post("XRay/ValidateEdit", xray, "Result=3", "RejectReason=阴影"));
            Assert.Equal(TestValidationResultEnum.Failed, Registration(supplyNum).XRayResult);

            var edit = "EditExamData/EditExamDataResult/" + Registration(supplyNum).ExamResultId;
            // Weight 45 with Result=1 turns ExamResult to Failed, and the edit page then shows the
            // new weight.
            Assert.Contains("修改成功", Post("EditExamData/SaveExamData", edit, "Weight=45", "Result=1"));
            Assert.Equal(TestValidationResultEnum.Failed, Registration(supplyNum).ExamResult);
            Assert.Contains("value=\"45\"", _admin.Get(Area + edit));
        }

        [Fact]
        public void A_collecting_reaction_is_recorded_once_a_registration_with_its_symptoms_and_followed_up()
        {
            // Adds the reaction item through the service so the create page lists it.
            ServiceManagerFactory.CreateConfigurationService().AddConfiguration("CollectingReactionItem", "头晕", "头晕");
            var idNum = Donors.Create(_admin);
            var supplyNum = Donors.Register(_admin, idNum);
            var create = "CollectingReaction/Create?IdNum=" + idNum;
            var page = _admin.Get(Area + create);
            // The item's list index is read from its ReactionTitle input, because other configured
            // items may come before it.
            var index = Regex.Match(page, "CollectingReactionItems\\[(\\d+)\\]\\.ReactionTitle\" value=\"头晕\"").Groups[1].Value;
            // CollectingReactionItems.Index tells the MVC binder which non-sequential index to
            // bind.
            Assert.Contains("新建成功", Post("CollectingReaction/OnCreate", create, "CollectingReactionItems.Index=" + index,
                "CollectingReactionItems[" + index + "].ReactionTitle=头晕", "Handler=护士甲", "ReactionStart=" + DateTime.Now.ToString("yyyy-MM-dd HH:mm")));
            // A registration takes only one reaction record.
            Assert.Contains("该流水已有献浆反应记录", _admin.Get(Area + create));

            var list = _admin.Get(Area + "CollectingReaction/Index?SupplySn=" + supplyNum);
            Assert.Contains("头晕", list);
            Assert.Contains("护士甲", list);
            // The follow-up link is HTML-decoded before it is used as the form page.
            var follow = WebUtility.HtmlDecode(Regex.Match(list, "CollectingReaction/FollowRecord\\?[^\"]+").Value);
            Assert.Contains("回访内容甲", Post("CollectingReaction/AddFollowRecord", follow, "FollowPerson=回访人", "FollowTime=" + DateTime.Now.ToString("yyyy-MM-dd HH:mm"), "Context=回访内容甲"));
        }
    }
}
