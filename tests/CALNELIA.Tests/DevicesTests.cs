/*
 * Creates devices through the Devices pages as the administrator, hands them out by a JSON post,
 * and records inspections. It checks the device info, the hand-out list and the inspection report.
 * Every device carries the instance's unique code, so list filters and name checks match only this
 * test's device. The second test checks that editing a handed-out device doesn't return it to the
 * list of devices available to hand out.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.RegularExpressions;
using Xunit;
using static CALNELIA.Tests.SiteFixture;

namespace CALNELIA.Tests
{
    /// <summary>Devices (Devices area) over HTTP: the device list, hand-outs and inspections.</summary>
    [Collection("site")]
    public class DevicesTests
    {
        private readonly Browser _admin;
        /// <summary>
        /// Used as the device code, as the prefix of its name and in the inspector's name.
        /// </summary>
        private readonly string _code = "D" + Guid.NewGuid().ToString("N").Substring(0, 8);

        public DevicesTests(SiteFixture site)
        {
            _admin = site.Open(SiteFixture.Admin, SiteFixture.AdminPassword);
        }

        private string CreateDevice(string type = "")
        {
            // Status 0 with a 12 inspection cycle. The type is left empty unless given.
            Assert.Contains("新建成功", _admin.Post("Devices/DeviceInfo/Save", Form("Code", _code, "Name", _code + "离心机", "Type", type, "Status", "0", "InspectionCycle", "12")));
            // The list is filtered by the unique code, so the first Info link belongs to the new
            // device.
            var m = Regex.Match(_admin.Get("Devices/DeviceInfo?Crteria=" + _code), "/Info/([0-9a-f-]{36})");
            Assert.True(m.Success, "the new device is not listed");
            return m.Groups[1].Value;
        }

        private void HandOut(string id)
        {
            Assert.Contains(id, _admin.Get("Devices/DeviceAccept/GetDeviceInfoList"));
            // The body lists one item with Status 1. The answer must echo the device id.
            Assert.Contains(id, _admin.Send(HttpMethod.Post, "Devices/DeviceAccept/SaveAccept", "{\"items\":[{\"Id\":\"" + id + "\",\"Status\":1}]}"));
            // A device that has been handed out drops off the list of devices available for
            // hand-out.
            Assert.DoesNotContain(id, _admin.Get("Devices/DeviceAccept/GetDeviceInfoList"));
        }

        [Fact]
        public void A_device_is_created_handed_out_and_inspected()
        {
            var type = "类型" + _code;
            var id = CreateDevice(type);
            HandOut(id);
            var info = _admin.Get("Devices/DeviceInfo/Info/" + id);
            Assert.Contains("领用人：系统管理员", info);
            // After the hand-out the info page shows the administrator as receiver and the status
            // 维修中.
            Assert.Contains("维修中", info);
            Assert.Contains("系统管理员", _admin.Get("Devices/DeviceAccept"));

            Assert.Contains(id, _admin.Get("Devices/DeviceCheck/Create"));
            // Handle 1 is reported as 已维修 in the report below.
            Assert.Contains("新建成功", _admin.Post("Devices/DeviceCheck/Save", Form("DeviceInfoId", id, "CheckUserName", "张三" + _code,
                "CheckDate", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), "Handle", "1", "Conclusion", "合格")));
            var report = _admin.Get("Devices/DeviceCheck/ReportIndex?Type=" + Uri.EscapeDataString(type));
            Assert.Contains("张三" + _code, report);
            Assert.Contains("已维修", report);
            // The report filters by type, so another type hides the inspection.
            Assert.DoesNotContain("张三" + _code, _admin.Get("Devices/DeviceCheck/ReportIndex?Type=other"));
            Assert.Contains("张三" + _code, _admin.Get("Devices/DeviceInfo/Info/" + id));
        }

        [Fact]
        public void Editing_a_handed_out_device_keeps_it_handed_out()
        {
            var id = CreateDevice();
            HandOut(id);
            // The edit sends no receiver fields, yet the hand-out must stay.
            _admin.Post("Devices/DeviceInfo/Edit", Form("Id", id, "Code", _code, "Name", _code + "改名", "Status", "0"));
            var info = _admin.Get("Devices/DeviceInfo/Info/" + id);
            Assert.Contains(_code + "改名", info);
            Assert.Contains("领用人：系统管理员", info);
            Assert.DoesNotContain(id, _admin.Get("Devices/DeviceAccept/GetDeviceInfoList"));
        }
    }
}
