using System;
using System.Collections.Generic;
using System.Linq;
using CALNELIA.Redis.Cache;
using CALNELIA.Utility;
using CALNELIA.Utility.Enum;
using Newtonsoft.Json;
using StackExchange.Redis;

namespace CALNELIA.Redis
{
    /// <summary>
    /// Redis cache over StackExchange.Redis. Values are stored as JSON (strings as they are), each
    /// in the Redis database numbered by DatabaseIndexEnum.
    /// </summary>
    public class CacheHelper
    {
        private static readonly CacheHelper Instance = new CacheHelper();

        private CacheHelper() { }

        public static CacheHelper GetInstance() => Instance;

        /// <summary>Folder of cached request files that jobs replay (appSetting "Redis.FilePath", empty = none).</summary>
        public static string FilePath => ConfigHelper.GetStr("Redis.FilePath", "");

        private static IDatabase Db(DatabaseIndexEnum db) => RedisConnection.Database((int)db);

        private static string Serialize<T>(T value) => value is string s ? s : JsonConvert.SerializeObject(value);

        public bool Set<T>(string key, T value, TimeSpan? expiry = null, DatabaseIndexEnum db = DatabaseIndexEnum.DbDefault)
        {
            return Db(db).StringSet(key, Serialize(value), expiry);
        }

        public T Get<T>(string key, DatabaseIndexEnum db = DatabaseIndexEnum.DbDefault)
        {
            var value = Db(db).StringGet(key);
            if (value.IsNullOrEmpty) return default(T);
            if (typeof(T) == typeof(string)) return (T)(object)(string)value;
            return JsonConvert.DeserializeObject<T>(value);
        }

        public string GetStr(string key, DatabaseIndexEnum db = DatabaseIndexEnum.DbDefault)
        {
            return Db(db).StringGet(key);
        }

        public bool Remove<T>(DatabaseIndexEnum db, string key)
        {
            return Db(db).KeyDelete(key);
        }

        /// <summary>Deletes the keys; returns how many existed.</summary>
        public long Remove(DatabaseIndexEnum db, params string[] keys)
        {
            if (keys == null || keys.Length == 0) return 0;
            return Db(db).KeyDelete(keys.Select(k => (RedisKey)k).ToArray());
        }

        public IEnumerable<RedisKey> ListKeys(string pattern, DatabaseIndexEnum db = DatabaseIndexEnum.DbDefault)
        {
            return RedisConnection.Server().Keys((int)db, string.IsNullOrWhiteSpace(pattern) ? "*" : pattern);
        }

        /// <summary>A counter that starts again at 1 every day ("{key}:yyyyMMdd").</summary>
        public long GetAutoDailyIncrease(string key, DatabaseIndexEnum db = DatabaseIndexEnum.DbDefault)
        {
            var today = DateTime.Today;
            return Increase($"{key}:{today:yyyyMMdd}", today.AddDays(1), db);
        }

        /// <summary>A counter that starts again at 1 every month ("{key}:yyyyMM").</summary>
        public long GetAutoMonthlyIncrease(string key, DatabaseIndexEnum db = DatabaseIndexEnum.DbDefault)
        {
            var month = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            return Increase($"{key}:{month:yyyyMM}", month.AddMonths(1), db);
        }

        /// <summary>A counter that starts again at 1 every year ("{key}:yyyy").</summary>
        public long GetAutoAnnualIncrease(string key, DatabaseIndexEnum db = DatabaseIndexEnum.DbDefault)
        {
            var year = new DateTime(DateTime.Today.Year, 1, 1);
            return Increase($"{key}:{year:yyyy}", year.AddYears(1), db);
        }

        private static long Increase(string key, DateTime periodEnd, DatabaseIndexEnum db)
        {
            var database = Db(db);
            var value = database.StringIncrement(key);
            if (value == 1)
            {
                // Kept one hour past the end of its period, then Redis drops it.
                database.KeyExpire(key, periodEnd.AddHours(1) - DateTime.Now);
            }
            return value;
        }

        /// <summary>The number of plasma bags counted for a box ("{key}:{boxNo}"), null when none is kept.</summary>
        public string GetPackNumForNoChange(string key, string boxNo, DatabaseIndexEnum db = DatabaseIndexEnum.DbDefault)
        {
            return GetStr($"{key}:{boxNo}", db);
        }
    }
}
