/*
 * Defines the status, type and kind codes for donor archives, plasma, cards, fingerprints, face
 * pictures, points and blood types, each stored and compared as its integer value. Many members
 * carry a Description attribute holding their display text. Several enums give one value more than
 * one name: equality checks treat such aliases as the same state, while ToString on that value may
 * return any one of its names.
 */
using System.ComponentModel;

namespace CALNELIA.Utility.Enum
{
    /// <summary>档案状态</summary>
    public enum ArchiveStatusEnum
    {
        /// <summary>
        /// Approving, Effective and Valid below all equal Normal, so each holds 0 and compares
        /// equal to Normal.
        /// </summary>
        [Description("正常")] Normal = 0,
        /// <summary>Normal as the registration screen and the card pages name it: approved, holding the card.</summary>
        [Description("正常")] Approving = Normal,
        [Description("外地")] Outside = 1,
        [Description("已取消")] Canceled = 2,
        [Description("已激活")] Activated = 3,
        [Description("迁移中")] Migrating = 4,
        [Description("已审批")] Approved = 6,
        [Description("拒绝")] Reject = 7,
        [Description("未申请")] Unapply = 8,
        [Description("新建")] New = 9,
        [Description("重置")] Reset = 10,
        /// <summary>
        /// Temp equals New, value 9. This enum's numbers skip 5, 11, 18 and 19, so a value cannot
        /// be worked out from a member's position.
        /// </summary>
        [Description("临时")] Temp = New,
        [Description("已过期")] Expired = 12,
        [Description("已迁移")] Migrated = 13,
        [Description("等待")] Wait = 14,
        [Description("通过")] Passd = 15,
        [Description("恢复建档")] RestoringRecord = 16,
        [Description("非浆员")] NotPlasma = 17,
        [Description("正常")] Effective = Normal,
        [Description("正常")] Valid = Normal,
        [Description("已注销")] Cancelled = 20,
        [Description("已迁出")] Transfered = 21,
        [Description("迁移中")] Transfering = 22,
        [Description("待发卡")] WaitCard = 23,
    }

    /// <summary>浆员状态</summary>
    public enum PlasmaStatusEnum
    {
        /// <summary>
        /// Members without a Description attribute, such as BiologicalTest, carry no display text
        /// of their own.
        /// </summary>
        [Description("永久锁定")] PermanentLocked = 0,
        [Description("受限")] Limited = 1,
        BiologicalTest = 2,
        [Description("拒绝")] Refuse = 3,
        PERMANENT_REJECT = 4,
        未建档 = 5,
        血浆领取卡停用 = 6,
        Eternally = 7,
        CCKXYJJ = 8,
        [Description("新浆员")] New = 9,
        [Description("已拒绝")] Refused = 10,
        [Description("已取消")] Canceled = 11,
        [Description("永久")] Forever = 12,
        [Description("退出")] Withdrawal = 13,
        [Description("不可采浆")] NoBlooding = 14,
        [Description("禁止")] Forbid = 15,
        DEFERRED = 16,
        [Description("暂拒")] TempRefuse = 17,
        [Description("永拒")] PermanentRefuse = 18,
        [Description("暂时拒绝")] TemporarilyRejected = 19,
        [Description("永久拒绝")] PermanentlyRejected = 20,
        [Description("永久")] Permanent = 21,
        [Description("临时")] Temporary = 22,
    }

    /// <summary>血浆类型</summary>
    public enum PlasmaTypeEnum
    {
        [Description("普通")] Normal = 0,
        /// <summary>
        /// None equals Normal, so both hold 0, the only value of this enum.
        /// </summary>
        [Description("普通")] None = Normal,
    }

    /// <summary>血浆类型简称</summary>
    public enum PlasmaTypeShortNameEnum
    {
        [Description("普通")] N = 0,
        [Description("乙肝")] H = 1,
        [Description("狂犬")] R = 2,
        [Description("破伤风")] T = 3,
    }

    /// <summary>血浆类型简称（用于箱号、出库单）</summary>
    public enum WGPlasmaTypeShortNameEnum
    {
        /// <summary>
        /// Values 0 to 3 match PlasmaTypeShortNameEnum one for one, so a cast between the two keeps
        /// the kind and only turns N into P.
        /// </summary>
        P = 0,
        H = 1,
        R = 2,
        T = 3,
    }

    /// <summary>浆员户籍区域类型</summary>
    public enum AreaTypeEnum
    {
        [Description("外区")] Out = 0,
        [Description("本地户籍")] Residence = 1,
        [Description("外地户籍")] ExternalResidence = 2,
        [Description("外籍")] Foreigner = 3,
    }

    /// <summary>登记来源</summary>
    public enum SourceTypeEnum
    {
        [Description("团体")] GroupRAndD = 0,
        [Description("回访")] ReturningRecord = 1,
        [Description("普通")] Ordinary = 2,
        [Description("自助")] SelfService = 3,
        [Description("窗口录入")] WindowInput = 4,
        [Description("新建档")] NewArchive = 5,
    }

    /// <summary>浆员卡状态</summary>
    public enum CardStatusEnum
    {
        [Description("已发卡")] Card = 0,
        [Description("正常")] Normal = 1,
        [Description("挂失")] Lost = 2,
        [Description("停用")] Disabled = 3,
    }

    /// <summary>固定浆员设置方案</summary>
    public enum SetRegluarPlanEnum
    {
        notCount = 0,
        interludeReturn = 1,
        IsPersonPlasmaCardNotRegluar = 2,
        IsPersonPlasmaCardRegluar = 3,
        OnFly = 4,
        UnTakeEffect = 5,
        AutoSet = 6,
        StationSet = 7,
    }

    /// <summary>档案迁移状态</summary>
    public enum MigrateStatusEnum
    {
        [Description("审批中")] Approving = 0,
        [Description("新建")] New = 1,
        [Description("已审批")] Approved = 2,
        [Description("已拒绝")] Rejected = 3,
    }

    /// <summary>当日浆员状态排序条件</summary>
    public enum ArchiveCollectingStatusOrderConditionEnum
    {
        [Description("登记时间")] RegistTime = 0,
        [Description("流水号")] SupplyNum = 1,
        [Description("姓名")] Name = 2,
    }

    /// <summary>不合格档案情况</summary>
    public enum UnqualifiedArchiveSituationEnum
    {
        [Description("无")] None = 0,
        [Description("暂时不合格")] Temporary = 1,
        [Description("永久不合格")] Permanent = 2,
    }

    /// <summary>指纹免校验状态</summary>
    public enum FingerIgnoreStatusEnum
    {
        PASS = 0,
        NOPASS = 1,
        /// <summary>PASS as the sampling, validation and medical-record pages read it: the face check may be skipped.</summary>
        Forbidden = PASS,
        /// <summary>
        /// IgnoreAduit and Allowed equal PASS as well, so a value of 0 matches all four names;
        /// NOPASS (1) and Apply (5) are the only distinct states.
        /// </summary>
        IgnoreAduit = PASS,
        Allowed = PASS,
        Apply = 5,
    }

    /// <summary>指纹校验结果</summary>
    public enum FingerValidEnum
    {
        PASS = 0,
        待核实 = 1,
        校验通过 = 2,
        success = 3,
        Success = 4,
        [Description("失败")] Fail = 5,
    }

    /// <summary>指纹校验方案</summary>
    public enum FingerValidPlanEnum
    {
        站内和平台校验 = 0,
        /// <summary>
        /// ConfigHelper.FingerValidPlan falls back to this member; the Finger.ValidPlan setting may
        /// give a member name, case ignored, or its number.
        /// </summary>
        本地校验 = 1,
        must = 2,
        Fix = 3,
    }

    /// <summary>指纹校验</summary>
    public enum FingerPrintValidationEnum
    {
        [Description("未校验")] NotValidated = 0,
        [Description("已校验")] Validated = 1,
        [Description("免校验")] Ignored = 2,
    }

    /// <summary>人脸照片类型</summary>
    public enum FacePictureTypeEnum
    {
        Face = 0,
        Test = 1,
        Registration = 2,
        Archive = 3,
        /// <summary>
        /// archive differs from Archive only in letter case, and SimgleRegister shares the value
        /// too, so all three are 3 and a case-ignoring parse of either spelling gives 3.
        /// </summary>
        archive = Archive,
        Register = 5,
        SimgleRegister = Archive,
        BloodSampleRegister = 7,
        BloodSampleRevisit = 8,
        BloodSampleHB = 9,
        Ordinary = 10,
        PhysicalExam = 11,
        Question = 12,
        MedicalRecord = 13,
    }

    /// <summary>人脸记录类型</summary>
    public enum FaceRecordTypeEnum
    {
        Normal = 0,
        身份证重注入 = 1,
    }

    /// <summary>积分类型</summary>
    public enum IntegralType
    {
        用户兑换 = 0,
        AdjustmentExpired = 1,
        Normal = 2,
        AdjustmentNormal = 3,
        BirthDay = 4,
        AdjustmentBirthDay = 5,
        Recommand = 6,
        AdjustmentRecommand = 7,
        Comfort = 8,
        AdjustmentComfort = 9,
    }

    /// <summary>血型</summary>
    public enum BloodTypeEnum
    {
        /// <summary>
        /// Unknown is 0, the value an unset field of this type holds.
        /// </summary>
        [Description("未知")] Unknown = 0,
        A = 1,
        B = 2,
        AB = 3,
        O = 4,
    }
}
