using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;

namespace CALNELIA.Tests
{
    /// <summary>New donors for the tests, made through the archive pages.</summary>
    public static class Donors
    {
        private static readonly Random Random = new Random();

        /// <summary>A valid 18-digit ID number (with its check digit) of someone born on the day.</summary>
        public static string NewIdNum(DateTime birthday)
        {
            var body = "110101" + birthday.ToString("yyyyMMdd") + Random.Next(1000).ToString("D3");
            int[] weights = { 7, 9, 10, 5, 8, 4, 2, 1, 6, 3, 7, 9, 10, 5, 8, 4, 2 };
            var sum = 0;
            for (var i = 0; i < 17; i++) sum += (body[i] - '0') * weights[i];
            return body + "10X98765432"[sum % 11];
        }

        /// <summary>Posts the new-archive form for a new ID number (born on the day, or about 30 years ago);
        /// returns the page it leads to. The ID number is given back in idNum.</summary>
        public static string TryCreate(Browser browser, out string idNum, DateTime? birthday = null, string name = "测试浆员")
        {
            var born = birthday ?? new DateTime(1990, 1, 1).AddDays(Random.Next(3000));
            idNum = NewIdNum(born);
            return browser.Post("Regist/Archive/Create", new Dictionary<string, string>
            {
                ["PersonalInfo.IDNum"] = idNum, ["PersonalInfo.Name"] = name, ["PersonalInfo.Gender"] = "0", ["PersonalInfo.Race"] = "汉",
                ["PersonalInfo.Birthday"] = born.ToString("yyyy-MM-dd"), ["PersonalInfo.IDExpireDate"] = DateTime.Today.AddYears(10).ToString("yyyy-MM-dd"),
                ["PersonalInfo.IDAddress"] = "测试地址", ["AreaType"] = "0", ["CardStatus"] = "1", ["MobilePhone"] = "13800000000",
            });
        }

        /// <summary>Creates the archive of a new donor; returns the ID number.</summary>
        public static string Create(Browser browser, DateTime? birthday = null, string name = "测试浆员")
        {
            TryCreate(browser, out var idNum, birthday, name);
            if (!browser.Last.RequestMessage.RequestUri.AbsolutePath.EndsWith("/" + idNum))
                throw new InvalidOperationException("the archive of " + idNum + " was not created");
            return idNum;
        }

        /// <summary>Posts the registration screen's form of the donor as it is filled in; returns the page it leads
        /// to, or the screen when it offers no form (the donor can't be registered).</summary>
        public static string TryRegister(Browser browser, string idNum)
        {
            var page = browser.Get("Regist/Registration/Create?IdNum=" + idNum);
            if (!page.Contains("/Regist/Registration/Save")) return page;
            var fields = HiddenFields(page);
            fields["SourceType"] = "2";
            return browser.Post("Regist/Registration/Save", fields);
        }

        /// <summary>Registers the donor today; returns the supply number.</summary>
        public static string Register(Browser browser, string idNum)
        {
            if (!TryRegister(browser, idNum).Contains("登记成功"))
                throw new InvalidOperationException(idNum + " was not registered");
            var answer = browser.Post("Regist/Registration/GetSupplyNum", new Dictionary<string, string> { ["IDNum"] = idNum });
            return Regex.Match(answer, "\"SupplyNum\":\"([^\"]+)\"").Groups[1].Value;
        }

        /// <summary>Passes the exam-info validation of the donor's registration of today.</summary>
        public static void Validate(Browser browser, string idNum)
        {
            var id = Regex.Match(browser.Get("PhysicalExamination/ExamInfoValidation/Index?Crteria=" + idNum), "ExamInfoValidation/Create/([0-9a-f-]{36})").Groups[1].Value;
            var page = browser.Post("PhysicalExamination/ExamInfoValidation/Save", new Dictionary<string, string> { ["RegistrationId"] = id, ["Result"] = "1" },
                "PhysicalExamination/ExamInfoValidation/Create/" + id);
            if (!page.Contains("审核成功")) throw new InvalidOperationException(idNum + " did not pass the exam-info validation");
        }

        /// <summary>The hidden fields of the page's forms.</summary>
        public static Dictionary<string, string> HiddenFields(string page)
        {
            var fields = new Dictionary<string, string>();
            foreach (Match m in Regex.Matches(page, "name=\"([^\"]+)\" type=\"hidden\" value=\"([^\"]*)\""))
                fields[m.Groups[1].Value] = WebUtility.HtmlDecode(m.Groups[2].Value);
            return fields;
        }

        /// <summary>Posts the new-sample form of a donor registered today as it is filled in (an exam sample collected
        /// now); returns the page it leads to, or the form's page when it offers no form.</summary>
        public static string TrySample(Browser browser, string idNum)
        {
            var page = browser.Get("Sampling/BloodSample/Create?IdNum=" + idNum);
            if (!page.Contains("/Sampling/BloodSample/Save")) return page;
            var fields = HiddenFields(page);
            fields["SampleType"] = "11";
            fields["CollectDate"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            return browser.Post("Sampling/BloodSample/Save", fields, "Sampling/BloodSample/Create?IdNum=" + idNum);
        }

        /// <summary>Takes the exam sample of a donor registered today; returns the sample's id.</summary>
        public static string Sample(Browser browser, string idNum)
        {
            TrySample(browser, idNum);
            var id = Regex.Match(browser.Get("Sampling/BloodSample/Index?Crteria=" + idNum), "/Sampling/BloodSample/Info/([0-9a-f-]{36})").Groups[1].Value;
            return id != "" ? id : throw new InvalidOperationException("no sample of " + idNum + " was taken");
        }

        /// <summary>Receives the sample.</summary>
        public static void Receive(Browser browser, string sampleId)
        {
            var fields = new Dictionary<string, string> { ["BloodSample.Id"] = sampleId, ["BloodSample.SampleState"] = "1" };
            if (!browser.Post("Sampling/ReceiveSample/Receive", fields, "Sampling/ReceiveSample/Index").Contains("接收成功"))
                throw new InvalidOperationException("sample " + sampleId + " was not received");
        }

        /// <summary>A new donor registered today whose exam sample is taken (and received when receive); returns the
        /// ID number; supplyNum: the supply number (the sample's number too), sampleId: the sample's id.</summary>
        public static string Sampled(Browser browser, out string supplyNum, out string sampleId, bool receive = false)
        {
            var idNum = Create(browser);
            supplyNum = Register(browser, idNum);
            sampleId = Sample(browser, idNum);
            if (receive) Receive(browser, sampleId);
            return idNum;
        }

        /// <summary>A new donor whose card was applied for, approved and delivered (a card holder, 正常); returns the ID number.</summary>
        public static string Carded(Browser browser)
        {
            var idNum = Create(browser);
            var archiveId = ArchiveId(browser, idNum);
            browser.Post("Card/Apply/Create/" + archiveId, new Dictionary<string, string>(), "Card/Apply/Index");
            browser.Get("Card/Deliver/Approve?archiveId=" + archiveId);
            if (!browser.Get($"Card/Deliver/CreatePlasmaCard?cardsn=IC{Guid.NewGuid():N}&archiveId={archiveId}").Contains("\"result\":true"))
                throw new InvalidOperationException("no card was delivered to " + idNum);
            return idNum;
        }

        /// <summary>Posts the pre-collection validation (采前核查) of a donor registered today when the page offers it; returns the
        /// page it leads to, or the page.</summary>
        public static string TryValidateCollecting(Browser browser, string idNum)
        {
            var page = browser.Get("Collecting/Validation/Create?IdNum=" + idNum);
            if (!page.Contains("/Collecting/Validation/FingerPrint")) return page;
            return browser.Post("Collecting/Validation/FingerPrint", HiddenFields(page), "Collecting/Validation/Create");
        }

        /// <summary>Posts the collecting form of the donor as it is filled in (580 ml collected now) when the page offers it;
        /// returns the page it leads to, or the page.</summary>
        public static string TryCollect(Browser browser, string idNum)
        {
            var page = browser.Get("Collecting/Collecting/Create?IdNum=" + idNum);
            if (!page.Contains("/Collecting/Collecting/Save")) return page;
            var fields = HiddenFields(page);
            fields["DateCollected"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            fields["CollectedVolume"] = "580";
            fields["Creator"] = "采浆护士";
            return browser.Post("Collecting/Collecting/Save", fields, "Collecting/Collecting/Create");
        }

        /// <summary>A new card holder whose plasma is collected today (registered, exam information validated, sampled and
        /// validated before collection); returns the ID number; supplyNum: the bag's supply number.</summary>
        public static string Collected(Browser browser, out string supplyNum)
        {
            var idNum = Carded(browser);
            supplyNum = Register(browser, idNum);
            Validate(browser, idNum);
            Sample(browser, idNum);
            if (!TryValidateCollecting(browser, idNum).Contains("验证成功")) throw new InvalidOperationException(idNum + " did not pass the pre-collection validation");
            if (!TryCollect(browser, idNum).Contains("血浆采集信息录入成功")) throw new InvalidOperationException("no plasma of " + idNum + " was collected");
            return idNum;
        }

        /// <summary>Posts the test form of the received sample of the supply number (a first test, every item negative, of the
        /// result given, default 合格); returns the page it leads to. Without the setting NeedValidateTest it needs no review.</summary>
        public static string Test(Browser browser, string supplyNum, string result = "0")
        {
            var fields = HiddenFields(browser.Get("BloodTest/Test/Create?sampleId=" + supplyNum));
            foreach (var item in new[] { "HBsAg", "HCVAb", "HIVAb", "Syphilis" }) fields[item] = "0";
            fields["TestType"] = "1";
            fields["BloodType"] = "1";
            fields["Result"] = result;
            fields["Doctor"] = "检验医生";
            fields["DateCollected"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            return browser.Post("BloodTest/Test/Create", fields, "BloodTest/Test/Index");
        }

        /// <summary>A new donor registered today whose exam sample is received and has a qualified test; returns the ID number.</summary>
        public static string Tested(Browser browser, out string supplyNum, out string sampleId)
        {
            var idNum = Sampled(browser, out supplyNum, out sampleId, true);
            if (!Test(browser, supplyNum).Contains("新建检验信息成功。"))
                throw new InvalidOperationException("no test of " + supplyNum + " was entered");
            return idNum;
        }

        /// <summary>Posts the weighing form of the bag of the supply number (the volume, by 复称员); returns the page it leads to.</summary>
        public static string Weigh(Browser browser, string supplyNum, string volume = "585")
        {
            var fields = HiddenFields(browser.Get("PlasmaStorageMgmt/Weighing/WeighPlasma?supplySn=" + supplyNum));
            fields["ReweightVolume"] = volume;
            fields["ReweightOperator"] = "复称员";
            return browser.Post("PlasmaStorageMgmt/Weighing/OnWeigh", fields);
        }

        /// <summary>A new card holder whose plasma is collected and weighed today (待打包); returns the ID number.</summary>
        public static string Weighed(Browser browser, out string supplyNum)
        {
            var idNum = Collected(browser, out supplyNum);
            if (!Weigh(browser, supplyNum).Contains("保存成功")) throw new InvalidOperationException("the plasma " + supplyNum + " was not weighed");
            return idNum;
        }

        /// <summary>The archive's id, from its edit form.</summary>
        public static string ArchiveId(Browser browser, string idNum) =>
            Regex.Match(browser.Get("Regist/Archive/Edit/" + idNum), "name=\"Id\" value=\"([^\"]+)\"").Groups[1].Value;
    }
}
