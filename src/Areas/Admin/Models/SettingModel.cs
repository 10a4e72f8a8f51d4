using CALNELIA.Utility.Enum;

namespace CALNELIA.Web.Areas.Admin.Models
{
    /// <summary>A system setting as edited in Admin; BoolValue mirrors Value for Bool settings.</summary>
    public class SettingModel
    {
        public short Id { get; set; }
        public string Key { get; set; }
        public SettingKeyEnum? KeyEnmu { get; set; }
        public string Title { get; set; }
        public SettingTypeEnum Type { get; set; }
        public string Value { get; set; }
        public bool BoolValue { get; set; }
        public string Description { get; set; }
    }

    /// <summary>One value of a configuration group (drop-down lists and the like).</summary>
    public class ConfigurationModel
    {
        public int Id { get; set; }
        /// <summary>The group the value belongs to (posted by the group's edit page).</summary>
        public ConfigurationGroupEnum Enum { get; set; }
        public string Group { get; set; }
        public string Value { get; set; }
        public string Text { get; set; }
        public int Order { get; set; }
    }
}
