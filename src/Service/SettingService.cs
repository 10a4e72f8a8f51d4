/*
 * Reads and writes key/value settings in the Settings table, using one context per call. All the
 * typed getters go through GetStringValue. It maps a described key to its enum name and returns
 * the stored value; when no row exists and a dto is given, it inserts the dto as the row.
 * GetIntValue and GetBoolValue then parse the trimmed text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALNELIA.Database.Entity;
using CALNELIA.DTO;
using CALNELIA.Utility;
using CALNELIA.Utility.Enum;

namespace CALNELIA.Service
{
    public partial interface ISettingService
    {
        IList<SettingDTO> GetAllSettings();
        SettingDTO GetSetting(short id);
        bool UpdateSetting(SettingDTO setting);
        string GetStringValue(string key, SettingDTO dto = null);
        string GetStringValue(SettingKeyEnum key, SettingDTO dto = null);
        int GetIntValue(string key, SettingDTO dto = null);
        int GetIntValue(SettingKeyEnum key, SettingDTO dto = null);
        bool GetBoolValue(SettingKeyEnum key, SettingDTO dto = null);
    }

    /// <summary>
    /// Settings are key/value rows. A getter given a dto uses it as the default: when the key has no
    /// row yet, the dto is saved as that row and its value returned. Without a dto a missing key reads
    /// as ""/0/false. A key may also be given as the description of its SettingKeyEnum member.
    /// </summary>
    public partial class SettingService : ServiceBase, ISettingService
    {
        public SettingService(Guid userId) : base(userId) { }

        /// <summary>
        /// The row's Id is cast to short to fit SettingDTO.Id.
        /// </summary>
        private static SettingDTO ToDto(Setting s) => new SettingDTO
        {
            Id = (short)s.Id, Key = s.Key, Title = s.Title, Type = s.Type, Value = s.Value, Description = s.Description
        };

        public IList<SettingDTO> GetAllSettings()
        {
            using (var db = NewContext())
                return db.Settings.OrderBy(s => s.Id).ToList().Select(ToDto).ToList();
        }

        public SettingDTO GetSetting(short id)
        {
            using (var db = NewContext())
            {
                var setting = db.Settings.FirstOrDefault(s => s.Id == id);
                // A missing id throws instead of returning null.
                if (setting == null) throw new ArgumentException("Setting not found: " + id);
                return ToDto(setting);
            }
        }

        /// <summary>Saves the value of the setting (found by id, else by key).</summary>
        public bool UpdateSetting(SettingDTO dto)
        {
            using (var db = NewContext())
            {
                // The id is copied into a local int for the query. If no row has this id, for
                // example a dto with Id 0, the row is found by Key instead.
                int id = dto.Id;
                var setting = db.Settings.FirstOrDefault(s => s.Id == id) ?? db.Settings.FirstOrDefault(s => s.Key == dto.Key);
                if (setting == null) return false;
                // Only Value is saved, and a null value is stored as an empty string. When neither
                // id nor key matches, nothing is saved and the method returns false.
                setting.Value = dto.Value ?? string.Empty;
                db.SaveChanges();
                return true;
            }
        }

        public string GetStringValue(string key, SettingDTO dto = null)
        {
            key = ResolveKey(key);
            using (var db = NewContext())
            {
                var setting = db.Settings.FirstOrDefault(s => s.Key == key);
                if (setting != null) return setting.Value ?? string.Empty;
                // Without a dto, a missing key reads as an empty string and nothing is stored.
                if (dto == null) return string.Empty;
                // The new row takes its Title from the dto or, if that is null, from the key
                // itself.
                db.Settings.Add(new Setting
                {
                    Key = key, Title = dto.Title ?? key, Type = dto.Type, Value = dto.Value ?? string.Empty,
                    Description = dto.Description ?? string.Empty
                });
                db.SaveChanges();
                return dto.Value ?? string.Empty;
            }
        }

        public string GetStringValue(SettingKeyEnum key, SettingDTO dto = null) => GetStringValue(key.ToString(), dto);

        public int GetIntValue(string key, SettingDTO dto = null)
        {
            int value;
            // An empty, missing or non-numeric value gives 0. For example, " 12 " gives 12 and
            // "12a" gives 0.
            return int.TryParse(GetStringValue(key, dto).Trim(), out value) ? value : 0;
        }

        public int GetIntValue(SettingKeyEnum key, SettingDTO dto = null) => GetIntValue(key.ToString(), dto);

        public bool GetBoolValue(SettingKeyEnum key, SettingDTO dto = null)
        {
            var value = GetStringValue(key.ToString(), dto).Trim();
            // After trimming, only "true" in any letter case, or "1", counts as true. "yes", "0"
            // or an empty value gives false.
            return value.Equals("true", StringComparison.OrdinalIgnoreCase) || value == "1";
        }

        /// <summary>A SettingKeyEnum description (e.g. "库存数据权限限制") stands for its member name.</summary>
        private static string ResolveKey(string key)
        {
            // A null or empty key, or one that already names a SettingKeyEnum member, is returned
            // unchanged. The enum overloads always take this path.
            if (string.IsNullOrEmpty(key) || System.Enum.IsDefined(typeof(SettingKeyEnum), key)) return key;
            foreach (SettingKeyEnum k in System.Enum.GetValues(typeof(SettingKeyEnum)))
                if (k.ToDescription() == key && k.ToString() != key) return k.ToString();
            return key;
        }
    }
}
