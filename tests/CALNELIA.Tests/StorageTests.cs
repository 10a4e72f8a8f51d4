/*
 * Drives the plasma storage and warehouse pages through one logged-in admin browser session, as an
 * HTTP client would. Each test builds its own bags or samples with the Donors helpers and then
 * follows them through weighing, quick freeze, packing, warehouse in and out, and audit. The
 * helpers build request URLs and form posts, and pull box numbers and record ids out of the
 * returned HTML. Results are checked both against page text and against rows read straight from
 * the database, and some tests change settings only for the duration of a WithSetting call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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
    /// <summary>Plasma storage and the warehouse over HTTP: weighing, quick freeze, packing bags and samples into numbered boxes with
    /// the refusals, warehouse in and out with the out bill's audit, samples out on their own bills, stock warnings.</summary>
    [Collection("site")]
    public class StorageTests
    {
        /// <summary>
        /// Route prefixes that every request URL in these tests starts from.
        /// </summary>
        private const string Storage = "PlasmaStorageMgmt/", Warehouse = "WarehouseMgmt/";
        /// <summary>
        /// xUnit creates a new class instance for each test, so each test logs in on its own
        /// session.
        /// </summary>
        private readonly Browser _admin;

        public StorageTests(SiteFixture site) => _admin = site.Open(SiteFixture.Admin, SiteFixture.AdminPassword);

        /// <summary>
        /// Reads the row through a fresh context, so asserts see what the server saved rather than
        /// cached state. Single throws if no bag, or more than one bag, has this supply number.
        /// </summary>
        private static Plasma Plasma(string supplyNum)
        {
            using (var db = new PowerContext()) return db.Plasmas.Single(p => p.SupplySn == supplyNum);
        }

        /// <summary>Scans the bag (or sample) on the packing page into the latest open box; returns the box page.</summary>
        private string Pack(string number, bool sample = false) =>
            _admin.Get($"{Storage}Packaging/Package?{(sample ? "sampleNum" : "plasmaSupplySn")}={number}&packageId={Guid.Empty}&IsRevisit={(sample ? 1 : 0)}");

        /// <summary>
        /// Takes the non-space token between the box-number label and the per-box label. It yields
        /// an empty string when the page has no box, so the caller's assert fails instead of this
        /// helper.
        /// </summary>
        private static string BoxNo(string page) => Regex.Match(page, "箱号 (\\S+) 每箱").Groups[1].Value;

        /// <summary>
        /// Reads the hidden packageId input that the box page carries for later requests.
        /// </summary>
        private static string PackageId(string page) => Regex.Match(page, "name=\"packageId\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;

        /// <summary>
        /// Finds the first link to the given action whose last segment is a 36-character lowercase
        /// hex-and-dash id, which identifies the record to edit or audit.
        /// </summary>
        private static string Id(string page, string action) => Regex.Match(page, action + "/([0-9a-f-]{36})").Groups[1].Value;

        /// <summary>
        /// Posts a one-box inbound bill; the Packages[0] key binds as the first element of the
        /// package list.
        /// </summary>
        private string WarehouseIn(string packageId) =>
            _admin.Post(Warehouse + "WarehouseIn/Create", new Dictionary<string, string> { ["Type"] = "1", ["Packages[0].Id"] = packageId });

        /// <summary>
        /// The outbound bill is dated today and filed under the current year, carrying one box of
        /// plasma type 0.
        /// </summary>
        private string WarehouseOut(string packageId) => _admin.Post(Warehouse + "WarehouseOut/Create", new Dictionary<string, string>
        {
            ["Type"] = "1", ["ReceivdOrg"] = "血液制品厂", ["outDate"] = DateTime.Today.ToString("yyyy-MM-dd"), ["WarehouseOutYear"] = DateTime.Today.Year.ToString(),
            ["Packages[0].Id"] = packageId, ["Packages[0].PlasmaType"] = "0"
        });

        [Fact]
        public void A_collected_plasma_is_weighed_frozen_boxed_and_warehoused_in_and_out_on_an_audited_bill()
        {
            // Weigh returns the page it posts to, and the test checks that page's message.
            Donors.Collected(_admin, out var supplyNum);
            Assert.Contains("已存在有效血样，不需要采血辫", Donors.Weigh(_admin, supplyNum, "585.5"));
            var plasma = Plasma(supplyNum);
            Assert.Equal(585.5f, plasma.ReweightVolume);
            Assert.Equal("复称员", plasma.ReweightOperator);
            Assert.Equal(BloodStatusEnum.Normal, plasma.BloodStatus);
            Assert.Contains("复称量 585.5", _admin.Get(Storage + "Weighing/View?plasmaid=" + plasma.Id));

            // Freeze-in is set an hour back, so out times can be placed either side of it.
            var at = DateTime.Now.AddHours(-1);
            var freeze = Donors.HiddenFields(_admin.Get(Storage + "QuickFreeze/Create?SupplyNum=" + supplyNum));
            freeze["QuickFreezeIn"] = at.ToString("yyyy-MM-dd HH:mm:ss");
            Assert.Contains("新增速冻记录成功", _admin.Post(Storage + "QuickFreeze/Save", freeze));
            // Saving the same fields a second time is refused as a duplicate freeze for this
            // donor.
            Assert.Contains("已存在当前人员的血浆速冻信息", _admin.Post(Storage + "QuickFreeze/Save", freeze));
            // The index is filtered by supply number and by a From date equal to the freeze-in
            // day, so the new record's Edit link is found.
            var freezeId = Id(_admin.Get(Storage + "QuickFreeze/Index?CrteriaStr=" + supplyNum + "&From=" + at.ToString("yyyy-MM-dd")), "QuickFreeze/Edit");
            var freezeOut = Donors.HiddenFields(_admin.Get(Storage + "QuickFreeze/Edit/" + freezeId));
            // An out time one minute before the in time is refused.
            freezeOut["QuickFreezeOut"] = at.AddMinutes(-1).ToString("yyyy-MM-dd HH:mm:ss");
            Assert.Contains("速冻出库时间必须大于速冻入库时间", _admin.Post(Storage + "QuickFreeze/Edit", freezeOut));
            // Thirty minutes after the in time is accepted, and the info page then reports a
            // duration of 30.00 minutes.
            freezeOut["QuickFreezeOut"] = at.AddMinutes(30).ToString("yyyy-MM-dd HH:mm:ss");
            _admin.Post(Storage + "QuickFreeze/Edit", freezeOut);
            Assert.Contains("速冻时长(分钟) 30.00", _admin.Get(Storage + "QuickFreeze/Info/" + freezeId));

            // Passing an empty package id lets the server choose the latest open box.
            var box = Pack(supplyNum);
            Assert.Contains("已移入现有空箱：" + BoxNo(box), box);
            var packageId = PackageId(box);
            Assert.Contains("\"SupplyNum\":\"" + supplyNum + "\"", _admin.Get(Storage + "Packaging/Plasmas?packageId=" + packageId));
            Assert.Contains("入库成功", WarehouseIn(packageId));
            Assert.Contains(supplyNum, _admin.Get(Warehouse + "WarehouseMessage/Index?WarehouseType=0"));
            Assert.Contains("出库成功", WarehouseOut(packageId));
            // Once out, the bag no longer appears in the stock list.
            Assert.DoesNotContain(supplyNum, _admin.Get(Warehouse + "WarehouseMessage/Index?WarehouseType=0"));
            var billId = Id(_admin.Get(Warehouse + "WarehouseOut/Index?SupplySn=" + supplyNum), "WarehouseOut/Audit");
            var audit = $"{Warehouse}WarehouseOut/SaveAudit?id={billId}&IsRevisit=0&conclusion=ok";
            var auditPage = Warehouse + "WarehouseOut/Audit/" + billId;
            // A GET on the audit URL returns 404; the audit only goes through as a POST.
            _admin.Get(audit);
            Assert.Equal(System.Net.HttpStatusCode.NotFound, _admin.Last.StatusCode);
            Assert.Contains("审核成功", _admin.Post(audit, Form(), auditPage));
            // Auditing the same bill a second time fails.
            Assert.Contains("审核失败", _admin.Post(audit, Form(), auditPage));
            Assert.Contains("已审核", _admin.Get(Warehouse + "WarehouseOut/Bill/" + billId));
            Assert.Equal(BloodLocationEnum.客户, Plasma(supplyNum).BloodLocation);
            // The scrap page then refuses the bag because it has already left the warehouse.
            Assert.Contains("已经出库", _admin.Get("Collecting/ScrapPlasma/Record?supplyNum=" + supplyNum));
        }

        [Fact]
        public void A_weighing_is_corrected_before_packing_and_a_scrapped_bag_stays_scrapped_when_weighed()
        {
            Donors.Weighed(_admin, out var supplyNum);
            // The operator is sent with surrounding spaces, and the assert below expects it stored
            // trimmed.
            var edit = new Dictionary<string, string> { ["Id"] = Plasma(supplyNum).Id.ToString(), ["ReweightVolume"] = "590", ["ReweightOperator"] = " 改称员 " };
            Assert.Contains("修改成功", _admin.Post(Storage + "Weighing/EditWeightPlasmaBagSave", edit));
            Assert.Equal(590f, Plasma(supplyNum).ReweightVolume);
            Assert.Equal("改称员", Plasma(supplyNum).ReweightOperator);

            Donors.Collected(_admin, out var scrapped);
            // The status is set straight in the database before weighing, and weighing must leave
            // it as set.
            using (var db = new PowerContext())
            {
                db.Plasmas.Single(p => p.SupplySn == scrapped).BloodStatus = BloodStatusEnum.未审核;
                db.SaveChanges();
            }
            Donors.Weigh(_admin, scrapped);
            Assert.Equal(BloodStatusEnum.未审核, Plasma(scrapped).BloodStatus);
        }

        [Fact]
        public void Boxes_are_numbered_in_sequence_by_department_plasma_type_and_year_and_a_full_box_opens_the_next()
        {
            Donors.Weighed(_admin, out var first);
            Donors.Weighed(_admin, out var second);
            using (var db = new PowerContext())
            {
                // Both bags are made type T, so their box numbers carry the T code.
                foreach (var p in db.Plasmas.Where(p => p.SupplySn == first || p.SupplySn == second).ToList()) p.PlasmaType = (int)PlasmaTypeShortNameEnum.T;
                db.SaveChanges();
            }
            // Box number = department 001, type T, two-digit year, then a four-digit sequence; the
            // first box this year ends in 0001.
            var prefix = "001T" + DateTime.Today.ToString("yy");
            // With one bag per box, the first bag fills box 0001, so packing the second opens
            // 0002.
            WithSetting(SettingKeyEnum.PackageItemNum, "1", () =>
            {
                Assert.Equal(prefix + "0001", BoxNo(Pack(first)));
                Assert.Equal(prefix + "0002", BoxNo(Pack(second)));
            });
        }

        [Fact]
        public void Packing_refuses_an_unknown_unweighed_untested_or_boxed_bag_and_a_bag_is_taken_out_only_where_allowed()
        {
            Donors.Collected(_admin, out var supplyNum);
            // The unknown number is refused first; then a collected but unweighed bag is refused
            // for its status.
            Assert.Contains("找不到此血浆", Pack("no-such-bag"));
            Assert.Contains("血浆状态异常，无法包装", Pack(supplyNum));
            Donors.Weigh(_admin, supplyNum);
            // Only while this setting is on is a bag without test results refused; the next pack,
            // outside it, succeeds.
            WithSetting(SettingKeyEnum.NotCheckNotInBox, "true", () => Assert.Contains("血浆检验未检查，无法包装", Pack(supplyNum)));
            var box = Pack(supplyNum);
            // Packing a bag already in a box is refused and names that box.
            Assert.Contains("添加失败，血浆已入此箱：" + BoxNo(box), Pack(supplyNum));

            var unpack = $"{Storage}Packaging/UnPackage?plasmaId={Plasma(supplyNum).Id}&packageId={PackageId(box)}&BloodSampleId={Guid.Empty}&IsRevisit=0";
            // With unpacking not allowed, the bag keeps its package id.
            _admin.Get(unpack);
            Assert.NotNull(Plasma(supplyNum).PackageId);
            // Once the setting allows it, the same request clears the bag's pack number.
            WithSetting(SettingKeyEnum.CanUnpackagePlasma, "true", () => _admin.Get(unpack));
            Assert.Null(Plasma(supplyNum).PackNum);
        }

        [Fact]
        public void Only_a_box_in_the_warehouse_goes_out_and_it_leaves_its_bill_until_the_bill_is_audited()
        {
            Donors.Weighed(_admin, out var supplyNum);
            var packageId = PackageId(Pack(supplyNum));
            // A box that was never brought in cannot go out.
            Assert.Contains("出库失败", WarehouseOut(packageId));
            Assert.Contains("入库成功", WarehouseIn(packageId));
            // Bringing in the same box twice fails.
            Assert.Contains("入库失败", WarehouseIn(packageId));
            WarehouseOut(packageId);
            // The unaudited bill is found by its Edit link.
            var billId = Id(_admin.Get(Warehouse + "WarehouseOut/Index?SupplySn=" + supplyNum), "WarehouseOut/Edit");
            var edit = Warehouse + "WarehouseOut/Edit/" + billId;
            var remove = $"{Warehouse}WarehouseOut/RemoveBox?packageId={packageId}&id={billId}";
            // Removing the box from the unaudited bill succeeds, and the box is then offered again
            // on the add-box page.
            Assert.Contains("移除成功", _admin.Post(remove, Form(), edit));
            Assert.Contains(packageId, _admin.Get($"{Warehouse}WarehouseOut/AddBox?id={billId}"));
            var add = new Dictionary<string, string> { ["AddBoxToWarehouseOutId"] = billId, ["Packages[0].Id"] = packageId };
            Assert.Contains("添加成功", _admin.Post(Warehouse + "WarehouseOut/SaveAddBox", add));
            // Adding the same box to the bill again fails.
            Assert.Contains("添加失败", _admin.Post(Warehouse + "WarehouseOut/SaveAddBox", add));
            _admin.Post($"{Warehouse}WarehouseOut/SaveAudit?id={billId}&conclusion=ok", Form(), edit);
            // After the audit the bill is locked, so removing the box fails.
            Assert.Contains("移除失败", _admin.Post(remove, Form(), edit));
        }

        [Fact]
        public void A_received_sample_is_boxed_by_the_revisit_box_rule_and_another_goes_out_on_its_own_bill_until_audited()
        {
            // The true argument gives a received sample; the call without it leaves the sample
            // unreceived.
            Donors.Sampled(_admin, out var boxed, out _, true);
            // Under this revisit rule the box number is asserted to be 0001, a dash, then four
            // digits.
            WithSetting(SettingKeyEnum.RevisitSampleBoxNoRule, "Station-####,d", () => Assert.Matches("箱号 0001-\\d{4} 每箱", Pack(boxed, true)));
            Donors.Sampled(_admin, out var notReceived, out _);
            Assert.Contains("添加失败，该血样未接收", Pack(notReceived, true));

            Donors.Sampled(_admin, out var sampleNum, out var sampleId, true);
            Assert.Contains(sampleNum, _admin.Get(Warehouse + "WarehouseSampleOut/Create"));
            var bill = new Dictionary<string, string> { ["BillNum"] = "XY" + sampleNum, ["BloodSamples[0].Id"] = sampleId, ["BloodSamples[0].SampleNum"] = sampleNum };
            Assert.Contains("出库成功", _admin.Post(Warehouse + "WarehouseSampleOut/Create", bill));
            var billId = Id(_admin.Get(Warehouse + "WarehouseSampleOut/Index?SampleNum=" + sampleNum), "WarehouseSampleOut/Edit");
            var edit = Warehouse + "WarehouseSampleOut/Edit/" + billId;
            // Sample bills reuse the packageId parameter, here carrying the sample id.
            var remove = $"{Warehouse}WarehouseSampleOut/RemoveBox?packageId={sampleId}&id={billId}";
            Assert.Contains("移除成功", _admin.Post(remove, Form(), edit));
            var add = new Dictionary<string, string> { ["AddBoxToWarehouseOutId"] = billId, ["BloodSamples[0].Id"] = sampleId, ["BloodSamples[0].SampleNum"] = sampleNum };
            Assert.Contains("添加成功", _admin.Post(Warehouse + "WarehouseSampleOut/SaveAddBox", add));
            // The sample bill is audited with its id in the path rather than in the query string.
            Assert.Contains("审核成功", _admin.Post(Warehouse + "WarehouseSampleOut/SaveAudit/" + billId, Form(), edit));
            Assert.Contains("移除失败", _admin.Post(remove, Form(), edit));
        }

        [Fact]
        public void The_lists_report_a_number_they_cannot_find()
        {
            // Each list is searched for a number that cannot exist and must report that it found
            // nothing.
            Assert.Contains("查询不到此供浆流水号", _admin.Get(Storage + "Packaging/Index?PlasmaSupplySn=none"));
            Assert.Contains("查询不到此箱", _admin.Get(Warehouse + "WarehouseOut/Index?BoxNo=none"));
            Assert.Contains("查询不到此入库单号", _admin.Get(Warehouse + "WarehouseIn/Index?BillNum=none"));
            Assert.Contains("查询不到此血样", _admin.Get(Warehouse + "WarehouseSampleOut/Index?SampleNum=none"));
        }
    }
}
