/*
 * Codes used across the system: Redis database numbers, setting types, configuration groups, log
 * types, department types, powers, picture categories, per-company switches, small choice lists
 * and report options. Display text comes from ToDescription, which reads the member's
 * [Description] and falls back to the member name, so members without one show their own name. An
 * alias shares its target's number, and ToString may return either name of a shared value, so an
 * alias keeps its target's description to give the same text either way.
 */
using System.ComponentModel;

namespace CALNELIA.Utility.Enum
{
    /// <summary>Redis 数据库编号（0..15）</summary>
    public enum DatabaseIndexEnum
    {
        /// <summary>
        /// Each member is a Redis database number, bounded by the summary to 0..15 (Redis's default
        /// sixteen databases); a new member must stay in that range and take an unused number,
        /// since two members with one number name the same database.
        /// </summary>
        DbDefault = 0,
        Session = 1,
        Registration = 2,
        CacheIndex_Default = 3,
        master = 4,
        BillNum = 5,
        Metadata = 6,
        Number = 7,
        MaterialPurchasingOut = 8,
        AutoIncrease = 9,
        Consume = 10,
        DB11 = 11,
        SerialNumber = 12,
        TemporaryData = 13,
    }

    /// <summary>设置值的类型</summary>
    public enum SettingTypeEnum
    {
        Bool = 0,
        String = 1,
        Account = 2,
        System = 3,
        Other = 4,
        /// <summary>
        /// STRING (5) is a value of its own, not an alias of String (1), so a check for one never
        /// matches the other.
        /// </summary>
        STRING = 5,
        CheckBox = 6,
        References = 7,
    }

    /// <summary>配置项分组</summary>
    public enum ConfigurationGroupEnum
    {
        /// <summary>
        /// Values run 0..23 without gaps, so the next group takes 24. None of these members has
        /// [Permission], so GetPermission returns 1 (normal) for each of them.
        /// </summary>
        [Description("户籍市")] ResidenceCityGroup = 0,
        [Description("户籍县")] ResidenceCountyGroup = 1,
        [Description("户籍乡镇")] ResidenceTownshipGroup = 2,
        [Description("户籍村")] ResidenceVolageGroup = 3,
        [Description("浆员状态处理")] PlasmaStatusHandle = 4,
        [Description("扩展项")] ExtendItem = 5,
        [Description("单位")] Organize = 6,
        [Description("采浆区域")] CollectArea = 7,
        [Description("采浆区域屏蔽词")] CollectAreaBlackWords = 8,
        [Description("县")] County = 9,
        [Description("乡镇")] Township = 10,
        [Description("设备编号")] DeviceNum = 11,
        [Description("屏蔽白名单")] BlockWhiteList = 12,
        [Description("接收单位名称")] IntakeUnitNameConfiguration = 13,
        [Description("疫苗剂量预设")] VaccineDosagePresetConfiguration = 14,
        [Description("酶标审核人")] MicropalteAuditor = 15,
        [Description("冷链监控点")] Monitor = 16,
        [Description("设备类型")] DeviceType = 17,
        [Description("检验医生")] TestDoctors = 18,
        [Description("病史询问问题")] MedicalRecordQuestion = 19,
        [Description("献浆反应症状")] CollectingReactionItem = 20,
        [Description("献浆反应处理措施")] CollectingReactionHandleItem = 21,
        [Description("首页统计")] DashboardReport = 22,
        [Description("指纹手指")] fingerprint = 23,
    }

    /// <summary>系统操作日志类型</summary>
    public enum SysOptionLogTypeEnum
    {
        [Description("个人信息")] PersonalInfo = 0,
        [Description("浆员状态处理")] PlasmaStatusHandle = 1,
        [Description("血浆日志")] PlasmaLog = 2,
        [Description("工作相关")] WorkRelated = 3,
        [Description("前置检查")] FrontCheck = 4,
        [Description("新建付款")] NewPayment = 5,
        [Description("修改付款")] UpdatePayment = 6,
        [Description("体检")] MedicalRecord = 7,
        [Description("新增")] Insert = 8,
        /// <summary>
        /// This member and those numbered 10, 11, 12 and 15 have no [Description], so ToDescription
        /// returns the member's own name as its text.
        /// </summary>
        血袋复称信息修改 = 9,
        血袋复称 = 10,
        新建快速检验信息 = 11,
        审核快速检验信息 = 12,
        [Description("新建档案")] AddNewArchive = 13,
        [Description("登记修改")] RegistrationEdit = 14,
        物料信息覆盖 = 15,
        [Description("采浆")] BloodCollection = 16,
        [Description("入库")] WarehouseIn = 17,
        [Description("血浆入库")] PlasmaStorage = 18,
    }

    /// <summary>部门类型</summary>
    public enum DeptTypeEnum
    {
        [Description("科室")] Department = 0,
        [Description("浆站")] Station = 1,
        [Description("仓库")] Repository = 2,
        [Description("其他")] Other = 3,
    }

    /// <summary>权限</summary>
    public enum PowerEnum
    {
        /// <summary>
        /// No member has a description, so each displays by its Area_Action name, e.g.
        /// MigrateArchive_Create.
        /// </summary>
        ApproveMigrate_Read = 0,
        ApproveMigrate_Approve = 1,
        MigrateArchive_Read = 2,
        MigrateArchive_Create = 3,
    }

    /// <summary>上传图片的分类（决定 /Images/ 下的目录）</summary>
    public enum CategoryEnum
    {
        [Description("档案")] Archive = 0,
        [Description("人脸")] Face = 1,
        [Description("身份证")] IdCard = 2,
        [Description("签名")] Signature = 3,
        [Description("其他")] Other = 4,
    }

    /// <summary>公司（定制功能开关）</summary>
    public enum CompanyNameEnum
    {
        /// <summary>
        /// No member has a description, so ToDescription gives the member name; Other (6) sits
        /// between named members rather than at the end.
        /// </summary>
        DordavexBloodCenter = 0,
        SolsavoBloodCenter = 1,
        GarlaLin = 2,
        Henan = 3,
        JalraNix = 4,
        Central = 5,
        Other = 6,
        ZYPH = 7,
        ck = 8,
        wy = 9,
        SOLTETIX = 10,
        Plasma = 11,
        Weldania = 12,
        ValtaRen = 13,
    }

    /// <summary>性别</summary>
    public enum GenderEnum
    {
        [Description("男")] Male = 0,
        [Description("女")] Female = 1,
    }

    /// <summary>婚姻状况</summary>
    public enum MarriedEnum
    {
        [Description("未婚")] Unmarried = 0,
        [Description("已婚")] Married = 1,
        [Description("离异")] Divorced = 2,
        [Description("丧偶")] Widowed = 3,
    }

    /// <summary>是/否</summary>
    public enum YesOrNoEnum
    {
        [Description("否")] No = 0,
        [Description("是")] Yes = 1,
    }

    /// <summary>正常/异常</summary>
    public enum NormalOrNotEnum
    {
        /// <summary>
        /// Normal (0) and 正常 (2) are different values. Anormal (3) and Abnormal (4) both show 异常
        /// but are also different values, so a test against one misses records holding the other.
        /// </summary>
        [Description("正常")] Normal = 0,
        [Description("不正常")] NotNormal = 1,
        正常 = 2,
        [Description("异常")] Anormal = 3,
        [Description("异常")] Abnormal = 4,
    }

    /// <summary>可用/不可用</summary>
    public enum AvailableOrNotEnum
    {
        [Description("可用")] Available = 0,
        [Description("不可用")] NotAvailable = 1,
        作废 = 2,
        [Description("正常")] Normal = 3,
        [Description("处理中")] Processing = 4,
        [Description("正常")] OK = 5,
        /// <summary>
        /// Disabled and Enabled are aliases of 1 and 0 and repeat those descriptions, so
        /// ToDescription gives 不可用 or 可用 whichever name ToString picks. Normal (3) and OK (5), by
        /// contrast, are separate values that only share the text 正常.
        /// </summary>
        [Description("不可用")] Disabled = NotAvailable,
        [Description("可用")] Enabled = Available,
    }

    /// <summary>是否过期</summary>
    public enum ExpiredOrNotEnum
    {
        已失效 = 0,
        已过期 = 1,
        未过期 = 2,
    }

    /// <summary>报表条件运算符</summary>
    public enum OperatorEnum
    {
        /// <summary>
        /// Expression and FullExpression have no description, so their text is their name; Equal
        /// and Like carry the operator text = and LIKE.
        /// </summary>
        Expression = 0,
        FullExpression = 1,
        [Description("=")] Equal = 2,
        [Description("LIKE")] Like = 3,
    }

    /// <summary>报表条件类型</summary>
    public enum ConditionTypeEnum
    {
        DateTime = 0,
        Number = 1,
        String = 2,
    }

    /// <summary>报表下拉框默认值来源</summary>
    public enum ReportDropDownListDataType
    {
        CurrentUserAttribute = 0,
        SystemSetting = 1,
        Fixed = 2,
    }

    /// <summary>采浆记录打印版式</summary>
    public enum CollectingRecordReportType
    {
        /// <summary>
        /// Adding 4 gives the Nop form of the same layout: FrontWhole 0 becomes NopFrontWhole 4,
        /// and BackSelected 3 becomes NopBackSelected 7.
        /// </summary>
        FrontWhole = 0,
        FrontSelected = 1,
        BackWhole = 2,
        BackSelected = 3,
        NopFrontWhole = 4,
        NopFrontSelected = 5,
        NopBackWhole = 6,
        NopBackSelected = 7,
    }
}
