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
        [Description("已出库")] 客户 = 1,
        [Description("浆站")] PlasmaStation = 2,
        [Description("在库")] InStorage = 3,
    }

    /// <summary>包装箱位置: the BloodLocationEnum value of a box in the warehouse, and of one gone out of it.</summary>
    public enum PackageLocationEnum
    {
        [Description("在库")] InStorage = (int)BloodLocationEnum.InStorage,
        [Description("已出库")] OutStorage = (int)BloodLocationEnum.客户,
    }

    /// <summary>
    /// 箱子/出入库单类型: a box (and a bill of boxes) of plasma or of samples, under the several names the pages
    /// give them; BloodSample: a bill of samples out one by one (血样出库).
    /// </summary>
    public enum WarehouseOutTypeEnum
    {
        [Description("血样")] Sample = 0,
        [Description("血浆")] Plasma = 1,
        [Description("血样")] ResBloodOut = Sample,
        [Description("血浆")] Common = Plasma,
        [Description("血样")] Revisit = Sample,
        [Description("血浆")] Output = Plasma,
        [Description("血样出库")] BloodSample = 2,
    }

    /// <summary>出入库单状态</summary>
    public enum WarehouseBillStatusEnum
    {
        [Description("未审批")] NotApprove = 0,
        [Description("待审核")] WaitAudit = 1,
        [Description("正常")] Normal = 2,
        [Description("已审核")] Audit = 3,
        [Description("未审核")] Unaudit = 4,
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
