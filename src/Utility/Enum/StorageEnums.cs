using System.ComponentModel;

namespace CALNELIA.Utility.Enum
{
    /// <summary>血浆状态</summary>
    public enum BloodStatusEnum
    {
        NoBlood = 0,
        /// <summary>Scrapped (报废), the scrap not yet undone.</summary>
        [Description("已报废")] 未审核 = 2,
        /// <summary>Usable, in the station: what packaging takes and a manual scrap needs.</summary>
        [Description("待打包")] Normal = 3,
        [Description("待打包")] 待打包 = Normal,
        MKS_Input = 4,
        Storaged = 5,
        QuickFreezed = 6,
        Quarantined = 7,
    }

    /// <summary>血浆所在位置</summary>
    public enum BloodLocationEnum
    {
        Nowhere = 0,
        客户 = 1,
        PlasmaStation = 2,
    }

    /// <summary>包装箱位置</summary>
    public enum PackageLocationEnum
    {
        InStorage = 0,
        [Description("已出库")] OutStorage = 1,
    }

    /// <summary>出库类型</summary>
    public enum WarehouseOutTypeEnum
    {
        Sample = 0,
        Plasma = 1,
        ResBloodOut = 2,
        Common = 3,
        Revisit = 4,
        Output = 5,
        BloodSample = 6,
    }

    /// <summary>出入库单状态</summary>
    public enum WarehouseBillStatusEnum
    {
        NotApprove = 0,
        WaitAudit = 1,
        Normal = 2,
        Audit = 3,
        Unaudit = 4,
    }

    /// <summary>物料入库类型</summary>
    public enum RepositoryInTypeEnum
    {
        KSLY = 0,
        Purchasing = 1,
        [Description("其他")] Other = 2,
    }

    /// <summary>物料出库类型</summary>
    public enum RepositoryOutTypeEnum
    {
        Other = 0,
        Department = 1,
        PurchasingOut = 2,
        Scrap = 3,
    }

    /// <summary>物料特殊标记</summary>
    public enum SpecialFlagEnum
    {
        [Description("无")] None = 0,
        [Description("试剂")] Reagent = 1,
        [Description("耗材")] Consumable = 2,
    }

    /// <summary>设备状态</summary>
    public enum DeviceStatusEnum
    {
        [Description("正常")] Normal = 0,
        [Description("维修中")] Repairing = 1,
        [Description("报废")] Scrapped = 2,
    }

    /// <summary>设备检查处理</summary>
    public enum DeviceCheckHandleEnum
    {
        [Description("无需处理")] None = 0,
        [Description("已维修")] Repaired = 1,
        [Description("已更换")] Replaced = 2,
    }
}
