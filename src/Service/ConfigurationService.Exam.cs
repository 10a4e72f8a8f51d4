using System.Linq;
using CALNELIA.DTO;

namespace CALNELIA.Service
{
    public partial interface IConfigurationService
    {
        ConfigurationDTO GetConfiguration(string group, string value);
    }

    public partial class ConfigurationService
    {
        /// <summary>The group's row of the value; null when there is none.</summary>
        public ConfigurationDTO GetConfiguration(string group, string value) =>
            GetConfiguratuinByGroup(group).FirstOrDefault(c => c.Value == value);
    }
}
