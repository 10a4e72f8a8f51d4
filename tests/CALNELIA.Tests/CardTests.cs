/*
 * Walks a donor card through apply, approve and deliver as the administrator, and checks how
 * registration answers at each stage. Before approval, registration is blocked as pending. After
 * approval it asks for the card to be collected. After delivery it succeeds. The card tests also
 * check IC card lookups, reuse of a card already given out, delivery records, and a status change
 * shown against the archive's previous status.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Xunit;

namespace CALNELIA.Tests
{
    /// <summary>Donor cards over HTTP: apply, approve and deliver (after which the donor is registered again), IC card
    /// checks, delivery records and card status changes.</summary>
    [Collection("site")]
    public class CardTests
    {
        private readonly Browser _admin;

        public CardTests(SiteFixture site)
        {
            _admin = site.Open(SiteFixture.Admin, SiteFixture.AdminPassword);
        }

        /// <summary>
        /// Posts an empty form, so the only input to the application is the archive id in the path.
        /// </summary>
        private string Apply(string archiveId) => _admin.Post("Card/Apply/Create/" + archiveId, new Dictionary<string, string>());

        [Fact]
        public void A_card_is_applied_for_approved_and_delivered_and_the_donor_registered_again()
        {
            var idNum = Donors.Create(_admin, name: "发卡测试");
            var archiveId = Donors.ArchiveId(_admin, idNum);
            // A second donor gives the list more than one row, so Limit=1 shows a next-page link.
            Donors.Create(_admin);
            Assert.Contains("下一页", _admin.Get("Card/Apply/Index?Limit=1"));
            Assert.DoesNotContain("正在申请中", Apply(archiveId));
            // A repeat application for the same archive is refused while the first one is pending.
            Assert.Contains("该浆员正在申请中", Apply(archiveId));
            Assert.Contains("等待审批中，无法登记", Donors.TryRegister(_admin, idNum));

            Assert.Contains("/Card/Deliver/Approve?archiveId=" + archiveId, _admin.Get("Card/Deliver/CheckArchive?idNum=" + idNum));
            Assert.Contains("审批成功", _admin.Get("Card/Deliver/Approve?archiveId=" + archiveId));
            // Approving the same archive a second time fails.
            Assert.Contains("审批失败", _admin.Get("Card/Deliver/Approve?archiveId=" + archiveId));
            Assert.Contains("发卡测试", _admin.Get("Card/Deliver/Index?Crteria=" + idNum));
            Assert.Contains("请先领取献浆证", Donors.TryRegister(_admin, idNum));

            // A fresh IC number so no earlier run has used this card.
            var cardSn = "IC" + Guid.NewGuid().ToString("N").Substring(0, 10);
            Assert.Contains("\"result\":true", _admin.Get($"Card/Deliver/CreatePlasmaCard?cardsn={cardSn}&archiveId={archiveId}"));
            Assert.Contains("该IC卡存在档案", _admin.Get($"Card/Deliver/CheckIcCard?cardSn={cardSn}&plasmaCard="));
            Assert.Contains("该IC卡不存在档案", _admin.Get("Card/Deliver/CheckIcCard?cardSn=IC-none&plasmaCard="));
            var other = Donors.ArchiveId(_admin, Donors.Create(_admin));
            // Giving the same card to a different archive is refused.
            Assert.Contains("该卡已使用", _admin.Get($"Card/Deliver/CreatePlasmaCard?cardsn={cardSn}&archiveId={other}"));

            var records = _admin.Get("Card/Deliver/Info?Crteria=" + idNum);
            Assert.Contains(cardSn, records);
            // The delivery record names the operator as 系统管理员.
            Assert.Contains("系统管理员", records);
            Assert.Contains("登记成功", Donors.TryRegister(_admin, idNum));
        }

        [Fact]
        public void A_card_status_change_is_recorded_on_the_archive_with_its_previous_status()
        {
            var idNum = Donors.Create(_admin, name: "挂失测试");
            var archiveId = Donors.ArchiveId(_admin, idNum);
            // Status 2 is posted with a remark. The list and the create page then show it as 挂失.
            _admin.Post("Card/PlasmaCardRecord/Save", new Dictionary<string, string> { ["Archive.Id"] = archiveId, ["Status"] = "2", ["Remark"] = "丢失" });
            var list = _admin.Get("Card/PlasmaCardRecord/Index?Crteria=" + idNum);
            Assert.Contains("挂失", list);
            Assert.Contains("卡状态 挂失", _admin.Get("Card/PlasmaCardRecord/Create?IdNum=" + idNum));

            var id = Regex.Match(list, "/Card/PlasmaCardRecord/Info/([0-9a-f-]{36})").Groups[1].Value;
            // The Info page shows the previous status 已发卡, the new one, the remark and the
            // operator.
            Assert.Contains("已发卡 → 挂失 备注 丢失 操作人 系统管理员", _admin.Get("Card/PlasmaCardRecord/Info/" + id));
        }
    }
}
