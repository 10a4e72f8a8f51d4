/*
 * Tests of the sampling pages through one admin Browser. The Donors helpers create, register,
 * sample and receive donors, and QuickCheck fills in a quick-check form and returns the new row's
 * id, read from the database. Tests check page messages and confirm state by querying PowerContext
 * directly, back-dating Created or collect times to reach the 48-hour limits. Two tests poll
 * instead of reading once: the batch review reads the MessageHub's SignalR messages, and the
 * revisit test rereads the queue after asking for a refill. Settings are switched for one lambda
 * with WithSetting, imported statically from SiteFixture.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using CALNELIA.Database;
using CALNELIA.Database.Entity;
using CALNELIA.DTO;
using CALNELIA.Service;
using CALNELIA.Utility;
using CALNELIA.Utility.Enum;
using CALNELIA.Utility.Helper;
using Newtonsoft.Json.Linq;
using Xunit;
using static CALNELIA.Tests.SiteFixture;

namespace CALNELIA.Tests
{
    /// <summary>Blood samples over HTTP: taking, receiving (one or a batch), SPEP samples, HB, quick checks with their
    /// review (one or a batch, the progress pushed through the message hub) and the revisit-sample queue.</summary>
    [Collection("site")]
    public class SamplingTests
    {
        private readonly Browser _admin;

        public SamplingTests(SiteFixture site)
        {
            _admin = site.Open(SiteFixture.Admin, SiteFixture.AdminPassword);
        }

        /// <summary>
        /// Throws FormatException on text that is not a Guid, such as an empty regex match.
        /// </summary>
        private static Guid Id(string id) => Guid.Parse(id);

        /// <summary>
        /// Needs a received sample. Otherwise the create page shows the not-found message, the
        /// SampleId match is empty and Id throws.
        /// </summary>
        private string QuickCheck(string supplyNum)
        {
            var page = _admin.Get("QuickCheckResultMgmt/QuickCheckResult/Create?supplyNum=" + supplyNum);
            var fields = Donors.HiddenFields(page);
            // Every result field is 0 and the HB consumable is left empty.
            foreach (var item in new[] { "HB", "ALT", "TP", "HBsAg", "HCVAb", "HIVAb", "Syphilis", "Result", "BloodTestConsumables.HBId" }) fields[item] = item == "BloodTestConsumables.HBId" ? "" : "0";
            fields["BloodType"] = "1";
            fields["DateCollected"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            fields["Doctor"] = "快检医生";
            Assert.Contains("新建快速检验信息成功。", _admin.Post("QuickCheckResultMgmt/QuickCheckResult/Save", fields, "QuickCheckResultMgmt/QuickCheckResult/Index"));
            // SampleId comes from the page fetched before the save, so the new row is found by its
            // sample; Single assumes one quick check per sample.
            var sampleId = Id(Regex.Match(page, "name=\"SampleId\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value);
            using (var db = new PowerContext())
                return db.QuickCheckResults.Single(q => q.SampleId == sampleId).Id.ToString();
        }

        [Fact]
        public void A_sample_of_a_donor_registered_today_is_received_and_gets_a_reviewed_quick_check()
        {
            // Sampled gives back a donor registered and sampled today, but not yet received.
            var idNum = Donors.Sampled(_admin, out var supplyNum, out var sampleId);
            Assert.Contains(supplyNum, _admin.Get("Sampling/BloodSample/Index?Crteria=" + idNum));
            Assert.Contains("未接收", _admin.Get("Sampling/BloodSample/Info/" + sampleId));
            // Until the sample is received, no quick check can be entered.
            Assert.Contains("没找到对应血样或者血样未接收", _admin.Get("QuickCheckResultMgmt/QuickCheckResult/Create?supplyNum=" + supplyNum));

            Donors.Receive(_admin, sampleId);
            Assert.Contains("已接收", _admin.Get("Sampling/BloodSample/Info/" + sampleId));

            var id = QuickCheck(supplyNum);
            Assert.Contains("该浆员今日已录入过快检信息", _admin.Get("QuickCheckResultMgmt/QuickCheckResult/Create?supplyNum=" + supplyNum));
            Assert.Contains("快检医生", _admin.Get("QuickCheckResultMgmt/QuickCheckResult/Info/" + id));
            var edit = Donors.HiddenFields(_admin.Get("QuickCheckResultMgmt/QuickCheckResult/Edit/" + id));
            edit["BloodType"] = "4";
            Assert.Contains("保存成功", _admin.Post("QuickCheckResultMgmt/QuickCheckResult/Edit", edit, "QuickCheckResultMgmt/QuickCheckResult/Index"));
            var consumables = Donors.HiddenFields(_admin.Get("QuickCheckResultMgmt/QuickCheckResult/EditQuickConsumables/" + id));
            Assert.Contains("保存成功", _admin.Post("QuickCheckResultMgmt/QuickCheckResult/EditQuickConsumables", consumables, "QuickCheckResultMgmt/QuickCheckResult/Index"));

            // The first review succeeds, and the same review again fails.
            Assert.Contains("审查成功", _admin.Get("QuickCheckResultMgmt/QuickCheckResult/ValidateResult/" + id));
            Assert.Contains("审查失败", _admin.Get("QuickCheckResultMgmt/QuickCheckResult/ValidateResult/" + id));
            Assert.Contains("暂未找到该浆员的快速检验信息。", _admin.Get("QuickCheckResultMgmt/QuickCheckResult/ValidateResult/" + Guid.NewGuid()));
            using (var db = new PowerContext())
            {
                var registration = db.Registrations.Single(r => r.SupplyNum == supplyNum);
                Assert.Equal(Id(sampleId), registration.BloodSampleId);
                Assert.Equal(TestValidationResultEnum.Passed, registration.QuickCheckResult);
                // The BloodType 4 posted in the edit is expected back as O.
                Assert.Equal(BloodTypeEnum.O, db.QuickCheckResults.Single(q => q.Id.ToString() == id).BloodType);
            }
        }

        [Fact]
        public void A_second_sample_the_same_day_is_refused()
        {
            var idNum = Donors.Sampled(_admin, out _, out _);
            // A second sample for the same donor on the same day is refused, and the count below
            // shows no row was added.
            Assert.Contains("该浆员今日已录入血样信息，请勿重复录入", Donors.TrySample(_admin, idNum));
            var archiveId = Id(Donors.ArchiveId(_admin, idNum));
            using (var db = new PowerContext())
                Assert.Equal(1, db.BloodSamples.Count(s => s.Archiveid == archiveId));
        }

        [Fact]
        public void With_calling_on_a_sample_confirms_the_donor_in_the_sampling_rooms_queue()
        {
            var idNum = Donors.Create(_admin);
            Donors.Register(_admin, idNum);
            WithSetting(SettingKeyEnum.EnableCalling, "true", () =>
            {
                Assert.Contains("采集室 等候", _admin.Get("Sampling/BloodSample/Create?IdNum=" + idNum));
                // Puts the donor's id number in this station's sampling-room queue on the calling
                // service, so saving the sample confirms the call without the call-failure
                // message.
                HttpRequestHelper.PostRequest(ConfigHelper.CallingBaseUrl + "queue/Add", new { NowRoom = ConfigHelper.StationCode + "_BloodSample", name = "叫号", Token = ConfigHelper.CallingToken, GuId = idNum });
                var page = Donors.TrySample(_admin, idNum);
                Assert.Contains("新建血样成功", page);
                Assert.DoesNotContain("叫号失败", page);
            });
        }

        [Fact]
        public void In_face_mode_a_sample_needs_the_donors_face_unless_his_finger_ignore_is_allowed_and_its_face_check_is_listed()
        {
            var idNum = Donors.Create(_admin);
            var supplyNum = Donors.Register(_admin, idNum);
            var face = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("GIF89a" + idNum));
            // Recognition type 1 for blood samples is on only inside the lambda, so the face-check
            // rule applies there.
            WithSetting(SettingKeyEnum.BloodSampleBiometricRecognitionType, "1", () =>
            {
                var page = _admin.Get("Sampling/BloodSample/Create?IdNum=" + idNum);
                Assert.Contains("该浆员没有人脸照，请更新", page);
                Assert.DoesNotContain("/Sampling/BloodSample/Save", page);

                using (var db = new PowerContext())
                {
                    // An allowed finger-ignore on today's registration brings back the save action
                    // without a face. It is removed again so the face path below is the one
                    // tested.
                    var ignore = db.FingerIgnores.Add(new FingerIgnore { Id = Guid.NewGuid(), RegistrationId = db.Registrations.Single(r => r.SupplyNum == supplyNum).Id, FingerIgnoreStatus = FingerIgnoreStatusEnum.Allowed, Created = DateTime.Now });
                    db.SaveChanges();
                    Assert.Contains("/Sampling/BloodSample/Save", _admin.Get("Sampling/BloodSample/Create?IdNum=" + idNum));
                    db.FingerIgnores.Remove(ignore);
                    db.SaveChanges();
                }

                // Saves the face on the archive, after which the create page allows the sample.
                _admin.Post("Regist/Archive/SaveFaces", new Dictionary<string, string> { ["IDNum"] = idNum, ["Archive.PersonalInfo.PictureBase64"] = face }, "Regist/Archive/Face/" + idNum);
                var fields = Donors.HiddenFields(_admin.Get("Sampling/BloodSample/Create?IdNum=" + idNum));
                fields["SampleType"] = "11";
                fields["CollectDate"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                fields["Archive.PersonalInfo.PictureBase64"] = face;
                // Listed as 0.91 both by id number and by supply number.
                fields["Score"] = "0.913";
                Assert.Contains("新建血样成功", _admin.Post("Sampling/BloodSample/Save", fields, "Sampling/BloodSample/Create?IdNum=" + idNum));
            });
            foreach (var query in new[] { "Crteria=" + idNum, "SupplySn=" + supplyNum })
                Assert.Contains("<td>0.91</td>", _admin.Get("FaceRecord/FaceRecord/Index?" + query));
            var id = Regex.Match(_admin.Get("Sampling/BloodSample/Index?Crteria=" + idNum), "/Sampling/BloodSample/Info/([0-9a-f-]{36})").Groups[1].Value;
            // The sample's info page shows the face that was posted with it.
            Assert.Contains("base64," + face, _admin.Get("Sampling/BloodSample/Info/" + id));
        }

        [Fact]
        public void An_HB_is_entered_once_a_day_and_a_sample_past_the_time_limit_refuses_it()
        {
            Donors.Sampled(_admin, out var supplyNum, out var sampleId);
            var fields = Donors.HiddenFields(_admin.Get("BloodSampleHB/SampleHB/Create?SupplyNum=" + supplyNum));
            fields["HB"] = "0";
            fields["HBValue"] = "135";
            Assert.Contains("保存成功", _admin.Post("BloodSampleHB/SampleHB/Save", fields, "BloodSampleHB/SampleHB/Index"));
            var list = _admin.Get("BloodSampleHB/SampleHB/Index?SupplySn=" + supplyNum);
            Assert.Contains("135", list);
            Assert.Contains(supplyNum, _admin.Get("BloodSampleHB/SampleHB/Info/" + Regex.Match(list, "/BloodSampleHB/SampleHB/Info/([0-9a-f-]{36})").Groups[1].Value));
            // The same form posted again is refused, since the supply number already has an HB.
            Assert.Contains("今日已录入HB结果或该流水号已经存在HB结果", _admin.Post("BloodSampleHB/SampleHB/Save", fields, "BloodSampleHB/SampleHB/Index"));

            using (var db = new PowerContext())
            {
                var sample = db.BloodSamples.Single(s => s.Id.ToString() == sampleId);
                // 49 hours back is past the 48-hour limit named in the refusal.
                sample.Created = DateTime.Now.AddHours(-49);
                db.SaveChanges();
            }
            // Points the post at the back-dated sample.
            fields["SampleId"] = sampleId;
            Assert.Contains("新建HB结果失败，血样采集已超过48小时。", _admin.Post("BloodSampleHB/SampleHB/Save", fields, "BloodSampleHB/SampleHB/Index"));
        }

        [Fact]
        public void Samples_are_received_together_unless_one_was_collected_past_the_limit()
        {
            var samples = new[] { Donors.Sampled(_admin, out var first, out var firstId), Donors.Sampled(_admin, out var second, out var secondId) };
            var page = _admin.Get("Sampling/ReceiveSample/BatchReceiveSample");
            Assert.Contains(first, page);
            Assert.Contains(second, page);

            // Builds a two-sample batch. Only the second sample's collect time varies, so the
            // refusal can be traced to it.
            Func<DateTime, Dictionary<string, string>> batch = collected => new Dictionary<string, string>
            {
                ["BloodSamples[0].Id"] = firstId, ["BloodSamples[0].SampleType"] = "11", ["BloodSamples[0].SampleNum"] = first, ["BloodSamples[0].CollectDate"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                ["BloodSamples[1].Id"] = secondId, ["BloodSamples[1].SampleType"] = "11", ["BloodSamples[1].SampleNum"] = second, ["BloodSamples[1].CollectDate"] = collected.ToString("yyyy-MM-dd HH:mm:ss"),
            };
            // With the second sample 49 hours old, the batch is refused and the message names that
            // sample.
            var refused = JObject.Parse(_admin.Post("Sampling/ReceiveSample/SaveBatchReceiveSample", new FormUrlEncodedContent(batch(DateTime.Now.AddHours(-49)))));
            Assert.False((bool)refused["result"]);
            Assert.Equal("血样" + second + "采集时间已超过48小时无法接收", (string)refused["message"]);

            var received = JObject.Parse(_admin.Post("Sampling/ReceiveSample/SaveBatchReceiveSample", new FormUrlEncodedContent(batch(DateTime.Now))));
            Assert.Equal("接收成功", (string)received["message"]);
            using (var db = new PowerContext())
                Assert.True(new[] { Id(firstId), Id(secondId) }.All(id => db.BloodSamples.Single(s => s.Id == id).SampleState == SampleStateEnum.Received));
            // Posting samples that are already received fails.
            Assert.False((bool)JObject.Parse(_admin.Post("Sampling/ReceiveSample/SaveBatchReceiveSample", new FormUrlEncodedContent(batch(DateTime.Now))))["result"]);
        }

        [Fact]
        public void Quick_checks_are_reviewed_in_a_batch_with_the_progress_pushed_to_the_page()
        {
            // Two received samples, each with a quick check, make up the batch.
            var ids = Enumerable.Range(0, 2).Select(i =>
            {
                Donors.Sampled(_admin, out var supplyNum, out _, receive: true);
                return QuickCheck(supplyNum);
            }).ToList();
            Assert.Contains(ids[0], _admin.Get("QuickCheckResultMgmt/QuickCheckResult/BatchValidateResult"));

            // Asks the hub for a connection and keeps its id. The review posts progress to that
            // connection, and its messages are read back by polling.
            var connection = (string)JObject.Parse(_admin.Get("signalr?hub=MessageHub"))["id"];
            var fields = new Dictionary<string, string> { ["ConnectId"] = connection, ["List[0].Id"] = ids[0], ["List[1].Id"] = ids[1] };
            // Polls up to 20 times, sleeping 500 ms after each miss, for a setProgress message
            // with args (count, 100). Returns null if none arrives in about 10 seconds.
            JToken Finished(int count)
            {
                JToken progress = null;
                for (var i = 0; i < 20 && progress == null; i++, Thread.Sleep(500))
                    progress = JObject.Parse(_admin.Get("signalr?id=" + connection))["messages"].FirstOrDefault(m => (string)m["method"] == "setProgress" && (int)m["args"][0] == count && (int)m["args"][1] == 100);
                return progress;
            }
            _admin.Post("QuickCheckResultMgmt/QuickCheckResult/SaveBatchValidateResult", new FormUrlEncodedContent(fields));
            Assert.NotNull(Finished(2));
            using (var db = new PowerContext())
                Assert.True(ids.All(id => db.QuickCheckResults.Single(q => q.Id.ToString() == id).Status == AvailableOrNotEnum.OK));

            // An unknown quick-check id still reports finished progress for a batch of one.
            fields = new Dictionary<string, string> { ["ConnectId"] = connection, ["List[0].Id"] = Guid.NewGuid().ToString() };
            _admin.Post("QuickCheckResultMgmt/QuickCheckResult/SaveBatchValidateResult", new FormUrlEncodedContent(fields));
            Assert.NotNull(Finished(1));
        }

        [Fact]
        public void An_SPEP_sample_is_taken_once_a_day()
        {
            var idNum = Donors.Create(_admin);
            Donors.Register(_admin, idNum);
            var form = Donors.HiddenFields(_admin.Get("Sampling/SpepSample/Create?IdNum=" + idNum));
            form["CollectDate"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            // A GET to the save route returns 404, so saving only works by POST.
            _admin.Get("Sampling/SpepSample/Save?ArchiveId=" + form["ArchiveId"]);
            Assert.Equal(System.Net.HttpStatusCode.NotFound, _admin.Last.StatusCode);
            Assert.Contains("保存成功", _admin.Post("Sampling/SpepSample/Save", form, "Sampling/SpepSample/Create?IdNum=" + idNum));
            Assert.Contains("蛋白电泳血样", _admin.Get("Sampling/SpepSample/Index?Crteria=" + idNum));

            // A second SPEP sample on the same day is refused, and the page has no save action.
            var again = _admin.Get("Sampling/SpepSample/Create?IdNum=" + idNum);
            Assert.Contains("浆员今日已建蛋白电泳血样，不能采蛋白电泳血样", again);
            Assert.DoesNotContain("/Sampling/SpepSample/Save", again);
        }

        [Fact]
        public void A_donor_with_plasma_in_quarantine_is_queued_and_his_revisit_sample_fills_the_queue_and_finds_his_archive()
        {
            var idNum = Donors.Create(_admin);
            var archiveId = Id(Donors.ArchiveId(_admin, idNum));
            // A donor with no collected plasma is not yet due for a revisit sample.
            Assert.Contains("未到检疫期", _admin.Get("RevisitSampleManage/CreateRevisitSample/Create?IdNum=" + idNum));
            using (var db = new PowerContext())
            {
                // A registration from 30 days ago with plasma collected that day. The "Q" plus 10
                // hex digits makes a supply number that differs on each run.
                var registration = db.Registrations.Add(new Registration { Id = Guid.NewGuid(), ArchiveId = archiveId, SupplyNum = "Q" + Guid.NewGuid().ToString("N").Substring(0, 10), DateCollected = DateTime.Today.AddDays(-30) });
                db.Plasmas.Add(new Plasma { Id = Guid.NewGuid(), ArchiveId = archiveId, RegistrationId = registration.Id, DateCollected = registration.DateCollected.AddHours(9) });
                db.SaveChanges();
            }

            // Asks the site to refill the revisit queue; the loop then rereads the list, about 10
            // seconds at most, until the donor appears.
            _admin.Get("RevisitSampleManage/RevisitSampleManage/Get");
            var queue = "";
            for (var i = 0; i < 20 && !queue.Contains(idNum); i++, Thread.Sleep(500))
                queue = _admin.Get("RevisitSampleManage/RevisitSampleManage/Index?Crteria=" + idNum);
            Assert.Contains("/RevisitSampleManage/CreateRevisitSample/Create?IdNum=" + idNum, queue);

            var form = Donors.HiddenFields(_admin.Get("RevisitSampleManage/CreateRevisitSample/Create?IdNum=" + idNum));
            form["CollectDate"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            Assert.Contains("新建血样成功", _admin.Post("RevisitSampleManage/CreateRevisitSample/Save", form, "RevisitSampleManage/RevisitSampleManage/Index"));
            using (var db = new PowerContext())
            {
                var sample = db.BloodSamples.Single(s => s.Archiveid == archiveId);
                Assert.Equal(SampleTypeEnum.Revisit, sample.SampleType);
                // The queue entry is linked to the new revisit sample, and the sample number then
                // finds both the queue entry and the archive.
                Assert.Equal(sample.Id, db.TempBloodSamples.Single(t => t.ArchiveId == archiveId).SampleId);
                Assert.Contains(sample.SampleNum, _admin.Get("RevisitSampleManage/RevisitSampleManage/Index?Crteria=" + idNum));
                Assert.Contains(idNum, _admin.Get("ArchiveInfo/Archive/GetInfoBySampleIdOrSupplyNum?SampleNumOrSupplyNum=" + sample.SampleNum));
            }
        }
    }
}
