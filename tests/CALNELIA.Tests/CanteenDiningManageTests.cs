/*
 * Runs the canteen-meal, face-record and message pages as the administrator and checks the HTML
 * each one returns. Where the site has no page to create a row, the test writes it directly: a
 * Plasma or Message row through PowerContext, or a face record through the face-record service.
 * The meal test relies on a fixed order: register the donor, see the meal refused, insert today's
 * plasma, save the meal, then see a second meal refused.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using CALNELIA.Database;
using CALNELIA.Database.Entity;
using CALNELIA.DTO.Plasma.Face;
using CALNELIA.Service;
using CALNELIA.Utility.Enum;
using Xunit;

namespace CALNELIA.Tests
{
    /// <summary>Canteen meals, face-recognition records and messages over HTTP.</summary>
    [Collection("site")]
    public class CanteenDiningManageTests
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so each test gets its own
        /// administrator Browser from the shared fixture.
        /// </summary>
        private readonly Browser _admin;

        public CanteenDiningManageTests(SiteFixture site)
        {
            _admin = site.Open(SiteFixture.Admin, SiteFixture.AdminPassword);
        }

        /// <summary>
        /// Single throws when no registration has the supply number or when more than one does, so
        /// a duplicate fails the test here. The context is disposed before the caller reads Id and
        /// ArchiveId.
        /// </summary>
        private static Registration Registration(string supplyNum)
        {
            using (var db = new PowerContext())
                return db.Registrations.Single(r => r.SupplyNum == supplyNum);
        }

        [Fact]
        public void A_donor_who_gave_plasma_today_gets_one_meal()
        {
            var idNum = Donors.Create(_admin, name: "用餐测试");
            var supplyNum = Donors.Register(_admin, idNum);
            // There is no plasma yet, so the create page only shows the notice that the donor has
            // not given plasma today.
            Assert.Contains("当前人员今日还未献浆", _admin.Get("CanteenDiningManage/Canteen/Create?SupplyNum=" + supplyNum));

            var registration = Registration(supplyNum);
            using (var db = new PowerContext())
            {
                // DateCollected is now so the row counts as today's plasma. It is tied to the
                // registration by Id, archive and supply number.
                db.Plasmas.Add(new Plasma { Id = Guid.NewGuid(), ArchiveId = registration.ArchiveId, RegistrationId = registration.Id, SupplySn = supplyNum, DateCollected = DateTime.Now });
                db.SaveChanges();
            }
            // This time the same create page is looked up by IdNum instead of SupplyNum.
            var form = _admin.Get("CanteenDiningManage/Canteen/Create?IdNum=" + idNum);
            Assert.Contains("/CanteenDiningManage/Canteen/Save", form);
            var saved = _admin.Post("CanteenDiningManage/Canteen/Save", new Dictionary<string, string> { ["RegistrationId"] = registration.Id.ToString() });
            Assert.Contains("新增记录成功", saved);
            Assert.Contains(supplyNum, saved);
            // Takes the new record's id from the 36-character guid in its Info link. The Info page
            // must show the donor's name.
            Assert.Contains("用餐测试", _admin.Get("CanteenDiningManage/Canteen/Info/" + Regex.Match(saved, "/Canteen/Info/([0-9a-f-]{36})").Groups[1].Value));

            // The second request for the same day is refused and offers no Save form.
            var again = _admin.Get("CanteenDiningManage/Canteen/Create?SupplyNum=" + supplyNum);
            Assert.Contains("当前人员今日已创建过用餐记录", again);
            Assert.DoesNotContain("/CanteenDiningManage/Canteen/Save", again);
        }

        [Fact]
        public void A_face_record_of_a_registration_is_listed_with_its_score()
        {
            var idNum = Donors.Create(_admin, name: "人脸测试");
            var registration = Registration(Donors.Register(_admin, idNum));
            ServiceManagerFactory.CreateFaceDiscernRecordService().CreateFaceDiscernRecord(new FaceDiscernRecordDto
            {
                EventId = registration.Id, FaceType = FacePictureTypeEnum.Register, Score = 0.876, Created = DateTime.Now, ImgUrl = "http://127.0.0.1/face.jpg"
            });
            var list = _admin.Get("FaceRecord/FaceRecord/Index?SupplySn=" + registration.SupplyNum);
            Assert.Contains("人脸测试", list);
            // The score 0.876 appears in the list as 0.88. The score endpoint below answers the
            // JSON string "0.87" for the same record.
            Assert.Contains("<td>0.88</td>", list);
            Assert.Equal("\"0.87\"", _admin.Get($"FaceRecord/FaceRecord/GetFaceScoreByEventId?EventId={registration.Id}&FaceType={(int)FacePictureTypeEnum.Register}"));
        }

        [Fact]
        public void A_message_is_listed_by_plasma_card()
        {
            // The unique card value ensures that only this test's message matches the filter.
            var card = "MSG" + Guid.NewGuid().ToString("N").Substring(0, 8);
            using (var db = new PowerContext())
            {
                db.Messages.Add(new Message { Id = Guid.NewGuid(), Created = DateTime.Now, Name = "消息测试", PlasmaCard = card, Content = "检验合格", Result = "合格", CollectedTime = DateTime.Today, ReportTime = DateTime.Now });
                db.SaveChanges();
            }
            var list = _admin.Get("Message/Message/Index?Crteria=" + card);
            Assert.Contains("检验合格", list);
            // A criterion that matches no card must hide the message.
            Assert.DoesNotContain("检验合格", _admin.Get("Message/Message/Index?Crteria=none"));
        }
    }
}
