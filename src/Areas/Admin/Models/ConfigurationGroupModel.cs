/*
 * Holds a display name, a ConfigurationGroupEnum value and the configuration entries that belong
 * to that group.
 */
using System.Collections.Generic;
using CALNELIA.Utility.Enum;

namespace CALNELIA.Web.Areas.Admin.Models
{
    public class ConfigurationGroupModel
    {
        public string Name { get; set; }

        public ConfigurationGroupEnum Enum { get; set; }

        public IList<ConfigurationModel> Configurations { get; set; }
    }
}
