using CALNELIA.Utility.Enum;

namespace CALNELIA.Service
{
    public partial interface ISettingService
    {
        bool GetShowHivRealStatus();
    }

    public partial class SettingService
    {
        /// <summary>Whether HIV is shown as its real result (是否启用HIV真实状态, the switch the archive lookup reads too).</summary>
        public bool GetShowHivRealStatus() => GetBoolValue(SettingKeyEnum.FingerPrintInterfaceAlwaysValidate);
    }
}
