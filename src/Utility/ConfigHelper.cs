/*
 * Reads appSettings values through ConfigurationManager and turns them into typed values with
 * fall-back defaults. GetStr is the base: GetInt, GetBool and GetEnum parse its trimmed result and
 * return their default when parsing fails. Every named property calls one of them again on each
 * read, so a value is never cached.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using CALNELIA.Utility.Enum;

namespace CALNELIA.Utility
{
    /// <summary>
    /// Reads appSettings of Web.config; every key has a default used when it is missing or empty.
    /// </summary>
    public static class ConfigHelper
    {
        public static string GetStr(string key, string defaultValue = "")
        {
            var value = ConfigurationManager.AppSettings[key];
            // Whitespace-only counts as missing; a value of " 45 " comes back as "45".
            return string.IsNullOrWhiteSpace(value) ? defaultValue : value.Trim();
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            // GetStr without a default yields an empty string for a missing key, which fails
            // parsing and falls back to defaultValue; a non-numeric value such as "abc" does the
            // same.
            return int.TryParse(GetStr(key), out var value) ? value : defaultValue;
        }

        public static bool GetBool(string key, bool defaultValue = false)
        {
            // bool.TryParse accepts "true" or "false" in any letter case; anything else, including
            // "1", gives the default.
            return bool.TryParse(GetStr(key), out var value) ? value : defaultValue;
        }

        public static T GetEnum<T>(string key, T defaultValue) where T : struct
        {
            // Parsing ignores case and also accepts a numeric string, which Enum.TryParse converts
            // even when no member has that number.
            return System.Enum.TryParse(GetStr(key), true, out T value) ? value : defaultValue;
        }

        public static string StationCode => GetStr("Station.Code", "0001");
        public static string StationName => GetStr("Station.Name", "单采血浆站");
        public static CompanyNameEnum CompanyName => GetEnum("CompanyName", CompanyNameEnum.Other);
        public static string CurrentEnv => GetStr("CurrentEnv", "PROD");
        public static int SessionExpiredMinutes => GetInt("SessionExpiredMinutes", 30);

        public static string CallingBaseUrl => GetStr("Calling.BaseUrl", "http://127.0.0.1/stubs/calling/");
        public static string CallingToken => GetStr("Calling.Token", "calling-token");
        public static string CloudPlatformToken => GetStr("CloudPlatform.Token", "cloud-platform");

        public static bool JobEmailEnable => GetBool("Job.Email.Enable", false);
        public static string JobEmailToList => GetStr("Job.Email.ToList", "");
        public static string JobEmailCCList => GetStr("Job.Email.CCList", "");

        public static FingerValidPlanEnum FingerValidPlan => GetEnum("Finger.ValidPlan", FingerValidPlanEnum.本地校验);

        /// <summary>Names of the fingers that must be enrolled (comma separated setting).</summary>
        public static List<string> GetValidFingers => GetStr("Finger.ValidFingers", "")
            .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(f => f.Trim()).ToList();

        public static bool UnCheckWhenTMPack => GetBool("UnCheckWhenTMPack", false);
        public static bool UnCleanInjectTimes => GetBool("UnCleanInjectTimes", false);
        public static bool CanUpdatePlasmaType => GetBool("CanUpdatePlasmaType", false);

        public static string CollectingRecordKeyNew => GetStr("CollectingRecord.KeyNew", "CollectingRecordNew");
        public static string CollectingRecordKeyOld => GetStr("CollectingRecord.KeyOld", "CollectingRecordOld");

        /// <summary>
        /// Permission type configured for a setting key ("SettingPermission.{key}"), -1 when not configured.
        /// </summary>
        public static int GetSettingPermission(string key)
        {
            // Key X reads "SettingPermission.X"; a missing or non-numeric value returns -1.
            return GetInt("SettingPermission." + key, -1);
        }

        public static string RedisConnection => GetStr("Redis.Connection", "127.0.0.1:6379,allowAdmin=true,abortConnect=false");

        public static string RabbitMQHost => GetStr("RabbitMQ.Host", "127.0.0.1");
        public static int RabbitMQPort => GetInt("RabbitMQ.Port", 5672);
        public static string RabbitMQUser => GetStr("RabbitMQ.User", "guest");
        public static string RabbitMQPassword => GetStr("RabbitMQ.Password", "guest");
        public static string RabbitMQVirtualHost => GetStr("RabbitMQ.VirtualHost", "/");
    }
}
