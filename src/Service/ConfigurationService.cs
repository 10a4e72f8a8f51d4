/*
 * Reads and edits grouped configuration rows. Single-group reads try Redis first, then the
 * database ordered by Order and Id, and store what they read. Writes touch only the database and
 * end by dropping the cache key of the group they changed. Prefix reads never use the cache, and
 * CleanCacheForGroupStart drops many groups' keys at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALNELIA.Database.Entity;
using CALNELIA.DTO;
using CALNELIA.Redis;
using CALNELIA.Utility.Enum;

namespace CALNELIA.Service
{
    public partial interface IConfigurationService
    {
        IList<ConfigurationDTO> GetConfiguratuinByGroup(string group);
        IList<ConfigurationDTO> GetConfiguratuinByGroupStart(string groupStart);
        bool AddConfiguration(string group, string value, string text);
        bool DeleteConfiguration(ConfigurationGroupEnum group, string value, string text);
        bool RemoveConfigurationWithGroup(string group);
        void CleanCacheForGroupStart(string groupStart);
    }

    /// <summary>
    /// Configuration rows are (group, value, text) lists. A group's list is cached in Redis under
    /// "Configuration:&lt;group&gt;" for ten minutes; every change drops the cached list. When Redis cannot be
    /// reached the database is read directly.
    /// </summary>
    public partial class ConfigurationService : ServiceBase, IConfigurationService
    {
        private const string CachePrefix = "Configuration:";

        public ConfigurationService(Guid userId) : base(userId) { }

        private static ConfigurationDTO ToDto(Configuration c) =>
            new ConfigurationDTO { Id = c.Id, Group = c.Group, Value = c.Value, Text = c.Text, Order = c.Order };

        public IList<ConfigurationDTO> GetConfiguratuinByGroup(string group)
        {
            var key = CachePrefix + group;
            try
            {
                var cached = CacheHelper.GetInstance().Get<List<ConfigurationDTO>>(key);
                // An empty group is cached as "[]" and comes back as an empty list, not null, so
                // it is also served from the cache.
                if (cached != null) return cached;
            }
            catch (Exception) { }

            List<ConfigurationDTO> list;
            // ToList runs the query before ToDto maps the rows in memory, since Entity Framework
            // cannot translate that method into SQL.
            using (var db = NewContext())
                list = db.Configurations.Where(c => c.Group == group).OrderBy(c => c.Order).ThenBy(c => c.Id)
                    .ToList().Select(ToDto).ToList();
            // A failed cache write is ignored, and the list is still returned.
            try { CacheHelper.GetInstance().Set(key, list, TimeSpan.FromMinutes(10), DatabaseIndexEnum.DbDefault); } catch (Exception) { }
            return list;
        }

        /// <summary>Rows of every group whose name starts with groupStart (e.g. all county lists).</summary>
        public IList<ConfigurationDTO> GetConfiguratuinByGroupStart(string groupStart)
        {
            // Not cached, so each call queries the database.
            using (var db = NewContext())
                return db.Configurations.Where(c => c.Group.StartsWith(groupStart)).OrderBy(c => c.Group)
                    .ThenBy(c => c.Order).ThenBy(c => c.Id).ToList().Select(ToDto).ToList();
        }

        /// <summary>Adds the row at the end of its group unless the group already holds the value;
        /// an empty value is not added. The text defaults to the value.</summary>
        public bool AddConfiguration(string group, string value, string text)
        {
            if (string.IsNullOrWhiteSpace(value)) return false;
            using (var db = NewContext())
            {
                // Duplicates are judged by value alone; the text is ignored.
                if (db.Configurations.Any(c => c.Group == group && c.Value == value)) return false;
                // Max is taken over int?, so an empty group gives null and its first row gets
                // Order 1. A group whose highest Order is 7 gives the new row 8.
                var order = db.Configurations.Where(c => c.Group == group).Select(c => (int?)c.Order).Max() ?? 0;
                db.Configurations.Add(new Configuration { Group = group, Value = value, Text = text ?? value, Order = order + 1 });
                db.SaveChanges();
            }
            CleanCache(group);
            return true;
        }

        public bool DeleteConfiguration(ConfigurationGroupEnum group, string value, string text)
        {
            var name = group.ToString();
            using (var db = NewContext())
            {
                // Only rows matching both value and text exactly are removed. A text mismatch
                // leaves the row in place and returns false.
                var rows = db.Configurations.Where(c => c.Group == name && c.Value == value && c.Text == text).ToList();
                if (rows.Count == 0) return false;
                db.Configurations.RemoveRange(rows);
                db.SaveChanges();
            }
            CleanCache(name);
            return true;
        }

        public bool RemoveConfigurationWithGroup(string group)
        {
            using (var db = NewContext())
            {
                db.Configurations.RemoveRange(db.Configurations.Where(c => c.Group == group).ToList());
                db.SaveChanges();
            }
            CleanCache(group);
            // Returns true even when the group held no rows.
            return true;
        }

        /// <summary>Drops the cached lists of every group whose name starts with groupStart.</summary>
        public void CleanCacheForGroupStart(string groupStart)
        {
            try
            {
                var cache = CacheHelper.GetInstance();
                // A Redis glob over key names: groupStart "Area" matches "Configuration:Area*",
                // and glob characters inside groupStart keep their meaning. Keys are listed from
                // the first server only.
                var keys = cache.ListKeys(CachePrefix + groupStart + "*", DatabaseIndexEnum.DbDefault)
                    .Select(k => k.ToString()).ToArray();
                if (keys.Length > 0) cache.Remove(DatabaseIndexEnum.DbDefault, keys);
            }
            catch (Exception) { }
        }

        private static void CleanCache(string group)
        {
            // If this fails, the old list stays cached until its ten minutes run out.
            try { CacheHelper.GetInstance().Remove(DatabaseIndexEnum.DbDefault, CachePrefix + group); }
            catch (Exception) { }
        }
    }
}
