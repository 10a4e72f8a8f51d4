using System.ComponentModel;

namespace CALNELIA.Web.Infrastructure.Enum
{
    /// <summary>Which inventory rows a user sees (value of the InventoryDataPowerLimitation setting).</summary>
    public enum InventoryDataPower
    {
        [Description("全部数据查看(含管理员)")] AllData = 0,
        [Description("本部门数据查看")] DeptData = 1,
        [Description("本部门及子部门数据查看")] DeptTreeData = 2,
    }
}
