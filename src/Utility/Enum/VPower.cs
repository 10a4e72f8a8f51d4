namespace CALNELIA.Utility.Enum
{
    /// <summary>Powers named by their member's name (ViewPower returns ToString()).</summary>
    public enum VPower
    {
        设备情况,
        城镇收支,
    }
}
