using System;
using System.Collections.Generic;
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

        /// <summary>The archive's id, from its edit form.</summary>
        public static string ArchiveId(Browser browser, string idNum) =>
            Regex.Match(browser.Get("Regist/Archive/Edit/" + idNum), "name=\"Id\" value=\"([^\"]+)\"").Groups[1].Value;
    }
}
