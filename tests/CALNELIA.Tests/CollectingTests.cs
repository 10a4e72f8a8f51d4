/*
 * Drives plasma collection as the administrator over HTTP, using Donors to bring each donor to the
 * stage under test. Each test then checks page texts, reads or changes Plasma and Registration
 * rows through PowerContext, or calls the services from ServiceManagerFactory directly. Change
 * writes states that no page can reach, such as a failed quick check, a boxed bag or an older
 * collection date. Those written states are what set up the scrap, refusal and auto-scrap cases.
 * Form copies a page's own fields so that an edit posts everything the page carried, with only the
 * named fields replaced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using CALNELIA.Database;
using CALNELIA.Database.Entity;
using CALNELIA.DTO;
using CALNELIA.Service;
using CALNELIA.Utility.Enum;
using Xunit;
using static CALNELIA.Tests.SiteFixture;

namespace CALNELIA.Tests
{
    /// <summary>Plasma collection over HTTP: the pre-collection validation and the collection of a donor sampled today with
    /// their refusals, the scrap of a bag with its audit (and the automatic scrap past quarantine), and the handling of an
    /// unqualified donor.</summary>
    [Collection("site")]
    public class CollectingTests
    {
        /// <summary>
        /// Prefix of the collecting area's routes, joined onto each relative URL.
        /// </summary>
        private const string Area = "Collecting/";
        private readonly Browser _admin;

        public CollectingTests(SiteFixture site)
        {
            _admin = site.Open(SiteFixture.Admin, SiteFixture.AdminPassword);
        }

        /// <summary>The page's hidden and text fields with the given ones over them.</summary>
        private static Dictionary<string, string> Form(string page, params string[] fields)
        {
            // Unlike Donors.HiddenFields, text inputs are read too, so edit pages post back their
            // current visible values.
            var values = new Dictionary<string, string>();
            // The pattern needs name, type and value in that order inside the tag; inputs written
            // in any other order are not picked up.
            foreach (Match m in Regex.Matches(page, "name=\"([^\"]+)\" type=\"(?:hidden|text)\" value=\"([^\"]*)\""))
                values[m.Groups[1].Value] = WebUtility.HtmlDecode(m.Groups[2].Value);
            // Each argument splits at its first '='. For example, "Reason=破袋" sets Reason to 破袋,
            // and a value may itself contain '='.
            foreach (var f in fields) values[f.Substring(0, f.IndexOf('='))] = f.Substring(f.IndexOf('=') + 1);
            return values;
        }

        private static Plasma Plasma(string supplyNum)
        {
            // Throws unless exactly one bag has the supply number.
            using (var db = new PowerContext()) return db.Plasmas.Single(p => p.SupplySn == supplyNum);
        }

        private static void Change(string supplyNum, Action<Plasma, Registration> change)
        {
            using (var db = new PowerContext())
            {
                // The plasma may be null when nothing was collected, so a change that only touches
                // the registration works before collection. The registration must exist.
                change(db.Plasmas.SingleOrDefault(p => p.SupplySn == supplyNum), db.Registrations.Single(r => r.SupplyNum == supplyNum));
                db.SaveChanges();
            }
        }

        private static string RegistrationId(string supplyNum)
        {
            using (var db = new PowerContext()) return db.Registrations.Single(r => r.SupplyNum == supplyNum).Id.ToString();
        }

        [Fact]
        public void A_card_holder_sampled_today_is_validated_and_his_plasma_collected_edited_and_shown()
        {
            var idNum = Donors.Carded(_admin);
            var supplyNum = Donors.Register(_admin, idNum);
            Donors.Validate(_admin, idNum);
            Donors.Sample(_admin, idNum);
            // Before validation the page asks for the fingerprint check.
            Assert.Contains("请核对指纹信息", _admin.Get(Area + "Validation/Create?IdNum=" + idNum));
            Assert.Contains("验证成功", Donors.TryValidateCollecting(_admin, idNum));
            // A second validation on the same day is refused.
            Assert.Contains("该浆员已通过采前核查，请勿重复核查", _admin.Get(Area + "Validation/Create?IdNum=" + idNum));
            var list = _admin.Get(Area + "Validation/Index?Crteria=" + idNum);
            Assert.Contains(supplyNum, list);
            // Follows the first check link in the list and expects the record to read as passed.
            Assert.Contains("通过", _admin.Get("/" + Regex.Match(list, "Collecting/Validation/CheckValidation/[0-9a-f-]{36}").Value));

            Assert.Contains("该浆员是首次献浆", _admin.Get(Area + "Collecting/Create?IdNum=" + idNum));
            Assert.Contains("血浆采集信息录入成功", Donors.TryCollect(_admin, idNum));
            var plasma = Plasma(supplyNum);
            // TryCollect posts 580, and a fresh bag has no blood status yet.
            Assert.Equal(580f, plasma.CollectedVolume);
            Assert.Equal(BloodStatusEnum.NoBlood, plasma.BloodStatus);
            // The bag expires one day short of three years after its collection day.
            Assert.Equal(plasma.DateCollected.Date.AddYears(3).AddDays(-1), plasma.ExpiredDate.Date);
            Assert.Contains(supplyNum, _admin.Get(Area + "Collecting/Index?Crteria=" + idNum));

            // Only the volume and machine number change; every other field is posted back as the
            // page showed it.
            var edit = Form(_admin.Get(Area + "Collecting/Edit/" + plasma.Id), "CollectedVolume=600", "MachineNum=M-7");
            Assert.Contains("血浆采集信息更新成功", _admin.Post(Area + "Collecting/Edit", edit, Area + "Collecting/Edit/" + plasma.Id));
            var view = _admin.Get(Area + "Collecting/View/" + plasma.Id);
            Assert.Contains("机采量 600", view);
            Assert.Contains("M-7", view);
            Assert.Contains("采浆护士", view);
        }

        [Fact]
        public void Collection_is_refused_twice_a_day_and_within_the_days_between_two_plasmas()
        {
            var idNum = Donors.Collected(_admin, out var supplyNum);
            var archiveId = Guid.Parse(Donors.ArchiveId(_admin, idNum));
            Assert.True(ServiceManagerFactory.CreatePlasmaService().AlreadyCreatedPlasmaRecordOnToday(archiveId));
            // With the default interval, the 14-day rule between two plasmas is checked before the
            // same-day rule.
            Assert.Contains("距上一次献浆的限制时间14天才能登记", Donors.TryCollect(_admin, idNum));
            // With the interval at 0 the interval rule passes, so the same-day refusal appears
            // instead.
            WithSetting(SettingKeyEnum.NearestTimeBetweenTwoPlasma, "0",
                () => Assert.Contains("该浆员今天已经录入了采浆信息，请勿重复录入", Donors.TryCollect(_admin, idNum)));
            // Posting straight to Save skips the create page, yet the server still refuses a
            // second bag for today.
            var again = new Dictionary<string, string> { ["Registration.Id"] = RegistrationId(supplyNum), ["SupplySn"] = supplyNum, ["DateCollected"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") };
            Assert.Contains("该浆员今日已录入血浆信息，请勿重复录入", _admin.Post(Area + "Collecting/Save", again, Area + "Collecting/Create"));
            using (var db = new PowerContext()) Assert.Equal(1, db.Plasmas.Count(p => p.ArchiveId == archiveId));
        }

        [Fact]
        public void Validation_refuses_a_donor_without_a_card_not_registered_not_validated_not_sampled_or_with_a_failed_check_and_collection_needs_it()
        {
            var newcomer = Donors.Create(_admin);
            // An unregistered donor is stopped at the first check.
            Assert.Contains("该浆员当天未登记，请先登记。", Donors.TryValidateCollecting(_admin, newcomer));
            Donors.Register(_admin, newcomer);
            Donors.Validate(_admin, newcomer);
            Donors.Sample(_admin, newcomer);
            // Registered, validated and sampled, but with no card, the donor is still refused.
            Assert.Contains("该浆员未通过审批或者没有有效浆证号，无法采浆", Donors.TryValidateCollecting(_admin, newcomer));

            var idNum = Donors.Carded(_admin);
            var supplyNum = Donors.Register(_admin, idNum);
            // Each step that follows removes one reason for refusal in turn: exam validation, then
            // sampling, then the quick check.
            Assert.Contains("该浆员体征信息审核未通过，无法采浆", Donors.TryValidateCollecting(_admin, idNum));
            Donors.Validate(_admin, idNum);
            Assert.Contains("该浆员今日未采集血样，无法采浆", Donors.TryValidateCollecting(_admin, idNum));
            Assert.Contains("浆员未有有效献浆登记 或 未通过采前验证，无法献浆", Donors.TryCollect(_admin, idNum));
            Donors.Sample(_admin, idNum);
            // Only the registration is changed, because no plasma exists yet.
            Change(supplyNum, (p, r) => r.QuickCheckResult = TestValidationResultEnum.Failed);
            Assert.Contains("该浆员今日检查不合格，无法采浆", Donors.TryValidateCollecting(_admin, idNum));
            // The refusal page leaves the registration's validation result unchanged.
            Assert.Equal(ValidationStatusEnum.NotValidated, ServiceManagerFactory.CreateRegistrationService().GetRegistration(supplyNum).ValidationResult);
            // Calling the service directly returns false and marks the registration Failed.
            Assert.False(ServiceManagerFactory.CreateValidationService().SetCollectingAvailable(Guid.Parse(Donors.ArchiveId(_admin, idNum))));
            Assert.Equal(ValidationStatusEnum.Failed, ServiceManagerFactory.CreateRegistrationService().GetRegistration(supplyNum).ValidationResult);
            Assert.Contains("浆员未有有效献浆登记 或 未通过采前验证，无法献浆", Donors.TryCollect(_admin, idNum));
        }

        [Fact]
        public void A_usable_plasma_is_scrapped_and_audited_and_restored_once_the_audit_is_taken_back()
        {
            Donors.Collected(_admin, out var supplyNum);
            // A bag just collected, with no blood status yet, cannot be scrapped by hand.
            Assert.Contains("无法手动报废", _admin.Get(Area + "ScrapPlasma/Record?supplyNum=" + supplyNum));
            var box = new Package { Id = Guid.NewGuid(), BoxNo = "SCRAP" + supplyNum };
            using (var db = new PowerContext())
            {
                db.Packages.Add(box);
                db.SaveChanges();
            }
            // Marks the bag Normal in slot 3 of a new box, so the scrap can record the position it
            // must return to.
            Change(supplyNum, (p, r) => { p.BloodStatus = BloodStatusEnum.Normal; p.PackageId = box.Id; p.PackageOrderNum = 3; });
            var page = _admin.Get(Area + "ScrapPlasma/Record?supplyNum=" + supplyNum);
            Assert.Contains("/Collecting/ScrapPlasma/ScrapAndAudit", page);
            var fields = Form(page, "Reason=破袋");
            Assert.Contains("报废信息审核成功", _admin.Post(Area + "ScrapPlasma/ScrapAndAudit", fields, Area + "ScrapPlasma/Record"));
            var plasma = Plasma(supplyNum);
            // The scrap waits in 未审核 and takes the bag out of its box.
            Assert.Equal(BloodStatusEnum.未审核, plasma.BloodStatus);
            Assert.Null(plasma.PackageId);
            // A second scrap record for the same bag is not created.
            Assert.Null(ServiceManagerFactory.CreateScrapPlasmaService().Create(new DTO.Plasma.ScrapPlasma.ScrapPlasmaRecordDTO { PlasmaId = plasma.Id, Handler = "h", Reason = "r" }));

            page = _admin.Get(Area + "ScrapPlasma/Record?supplyNum=" + supplyNum);
            // The original slot, 3, is kept after the bag leaves the box.
            Assert.Contains("该血浆已经报废，还原该血浆后，该血浆将还原到原箱第3号位置", page);
            Assert.Contains("破袋", _admin.Get(Area + "ScrapPlasma/Index?SupplySn=" + supplyNum));
            var id = Regex.Match(page, "/Collecting/ScrapPlasma/ReSave/([0-9a-f-]{36})").Groups[1].Value;
            var record = Area + "ScrapPlasma/Record/" + id;
            // The restore fails while the scrap audit still stands.
            Assert.Contains("血浆恢复失败", _admin.Post(Area + "ScrapPlasma/Restore/" + id, new Dictionary<string, string>(), record));
            _admin.Get(Area + "ScrapPlasma/ReSave/" + id);
            // A GET of ReSave is answered with NotFound; only the POST below reverses the audit.
            Assert.Equal(HttpStatusCode.NotFound, _admin.Last.StatusCode);
            // The audit has to be taken back before the restore can succeed.
            Assert.Contains("报废信息还原成功", _admin.Post(Area + "ScrapPlasma/ReSave/" + id, new Dictionary<string, string>(), record));
            Assert.Contains("血浆恢复成功", _admin.Post(Area + "ScrapPlasma/Restore/" + id, new Dictionary<string, string>(), record));
            plasma = Plasma(supplyNum);
            Assert.Equal(BloodStatusEnum.Normal, plasma.BloodStatus);
            // The bag returns to Normal in its old slot, and its scrap records are removed.
            Assert.Equal(3, plasma.PackageOrderNum);
            using (var db = new PowerContext()) Assert.False(db.ScrapPlasmaRecords.Any(s => s.PlasmaId == plasma.Id));
        }

        [Fact]
        public void Plasma_in_quarantine_whose_donor_gave_none_within_the_revisit_days_is_scrapped_automatically()
        {
            Donors.Collected(_admin, out var old);
            Donors.Collected(_admin, out var recent);
            // The bags sit one day apart around the 90-day mark.
            Change(old, (p, r) => p.DateCollected = DateTime.Today.AddDays(-91));
            Change(recent, (p, r) => p.DateCollected = DateTime.Today.AddDays(-90));
            // Under the default settings neither bag is scrapped.
            Assert.Equal(0, ServiceManagerFactory.CreateScrapPlasmaService().AutoScrapPlasma());
            WithSetting(SettingKeyEnum.HowDaysFromLastPlasmaCanCreateRevistSample, "90", () => ServiceManagerFactory.CreateScrapPlasmaService().AutoScrapPlasma());
            // With 90 revisit days, the bag from 91 days ago is scrapped and waits for audit,
            // while the bag from exactly 90 days ago stays untouched.
            Assert.Equal(BloodStatusEnum.未审核, Plasma(old).BloodStatus);
            Assert.Equal(BloodStatusEnum.NoBlood, Plasma(recent).BloodStatus);
            Assert.Equal("超过检疫期自动报废", ServiceManagerFactory.CreateScrapPlasmaService().GetScrapPlasmaRecord(old).Reason);
        }

        [Fact]
        public void An_unqualified_donors_handling_is_made_with_his_plasma_once_a_day_edited_and_deleted()
        {
            var idNum = Donors.Collected(_admin, out var supplyNum);
            var archiveId = Donors.ArchiveId(_admin, idNum);
            // An empty handleId asks about the bag outside any existing handling.
            Func<string> lookup = () => _admin.Get(Area + "PlasmaHandleManage/GetPlasma?supplysn=" + supplyNum + "&archiveId=" + archiveId + "&handleId=");
            var plasma = lookup();
            // The bag exists, belongs to this archive and is not yet handled.
            Assert.Contains("\"HavePlasms\":1", plasma);
            Assert.Contains("\"IsMe\":1", plasma);
            Assert.Contains("\"IsHandle\":0", plasma);
            Assert.Contains("\"HavePlasms\":0", _admin.Get(Area + "PlasmaHandleManage/GetPlasma?supplysn=none&archiveId=" + archiveId));

            var fields = Form(_admin.Get(Area + "PlasmaHandleManage/Create?IdNum=" + idNum), "UnqualifiedArchiveReason=HBsAg阳性", "HandleMode=永久淘汰",
                "PlasmaHandleDetails[0].ResponseId=" + Regex.Match(plasma, "\"ResponseId\":\"([^\"]+)\"").Groups[1].Value,
                "PlasmaHandleDetails[0].PlasmaId=" + Regex.Match(plasma, "\"PlasmaId\":\"([^\"]+)\"").Groups[1].Value,
                "PlasmaHandleDetails[0].UnqualifiedPlasmaReason=隔离");
            // Dropping every key that starts with PlasmaHandle removes the detail rows, and the
            // save is refused for lacking them.
            Assert.Contains("未获取到明细列表。", _admin.Post(Area + "PlasmaHandleManage/Save", fields.Where(f => !f.Key.StartsWith("PlasmaHandle")).ToDictionary(f => f.Key, f => f.Value), Area + "PlasmaHandleManage/Create"));
            Assert.Contains("新建供浆者处理信息成功。", _admin.Post(Area + "PlasmaHandleManage/Save", fields, Area + "PlasmaHandleManage/Create"));
            // After the save the bag reads as handled, and the create page no longer offers a
            // form.
            Assert.Contains("\"IsHandle\":1", lookup());
            Assert.DoesNotContain("/Collecting/PlasmaHandleManage/Save", _admin.Get(Area + "PlasmaHandleManage/Create?IdNum=" + idNum));

            var id = Regex.Match(_admin.Get(Area + "PlasmaHandleManage/Index?Crteria=" + idNum), "/Collecting/PlasmaHandleManage/Info/([0-9a-f-]{36})").Groups[1].Value;
            // The edit changes the mode and the first detail's reason, and posts every other field
            // as shown.
            var edit = Form(_admin.Get(Area + "PlasmaHandleManage/Edit/" + id), "HandleMode=暂时屏蔽", "PlasmaHandleDetails[0].UnqualifiedPlasmaReason=复检阳性");
            Assert.Contains("修改供浆者处理信息成功。", _admin.Post(Area + "PlasmaHandleManage/Edit", edit, Area + "PlasmaHandleManage/Edit/" + id));
            var info = _admin.Get(Area + "PlasmaHandleManage/Info/" + id);
            Assert.Contains("暂时屏蔽", info);
            Assert.Contains("复检阳性", info);
            Assert.Contains(supplyNum, info);
            Assert.Contains("系统管理员", info);
            // Must be qualified because the class's own Form(string, ...) hides SiteFixture.Form,
            // and that overload cannot take no arguments.
            Assert.Contains("删除成功", _admin.Post(Area + "PlasmaHandleManage/Delete/" + id, SiteFixture.Form(), Area + "PlasmaHandleManage/Index?Crteria=" + idNum));
            Assert.DoesNotContain("/Collecting/PlasmaHandleManage/Info/", _admin.Get(Area + "PlasmaHandleManage/Index?Crteria=" + idNum));
            var handle = Guid.Parse(id);
            // Deleting the handling also removes its response rows.
            using (var db = new PowerContext()) Assert.False(db.UnqualifiedPlasmaHandleResponses.Any(p => p.UnqualifiedArchiveId == handle));
        }
    }
}
