using CALNELIA.Utility.Enum;

namespace CALNELIA.Service
{
    public partial interface IConfigurationService
    {
        bool AddConfiguration(ConfigurationGroupEnum group, string value);
    }

    public partial class ConfigurationService
    {
        /// <summary>Adds the value (its own text) to the group's list unless it is there.</summary>
        public bool AddConfiguration(ConfigurationGroupEnum group, string value) => AddConfiguration(group.ToString(), value, null);
    }
}
