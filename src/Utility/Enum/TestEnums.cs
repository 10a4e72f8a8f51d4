/*
 * Codes for sample testing: sample types, states and sources, test kinds and results, detection
 * methods, immunisation and vaccine codes, dissent handling and reported equipment state. Many
 * members are aliases, some naming a value declared further down, which C# allows inside one enum.
 * Each alias shares its target's number and repeats its description, so ToDescription yields the
 * same text whichever name ToString returns.
 */
using System.ComponentModel;

namespace CALNELIA.Utility.Enum
{
    /// <summary>样本类型</summary>
    public enum SampleTypeEnum
    {
        /// <summary>
        /// RevisitBS, Revisit, BASELINE_SAMPLE and RevisitSample all hold 4; ProteinSample, Pooled
        /// and Spep hold 1; Check, Regist, Registration and Test hold 11. No member is 0, so a
        /// default SampleTypeEnum has no name and ToDescription returns "0".
        /// </summary>
        [Description("回访血样")] RevisitBS = Revisit,
        [Description("蛋白电泳血样")] ProteinSample = 1,
        CirculatSample = 2,
        Common = 3,
        [Description("回访血样")] Revisit = 4,
        [Description("蛋白电泳血样")] Pooled = ProteinSample,
        [Description("体检血样")] Check = Registration,
        UnRegist = 7,
        [Description("体检血样")] Regist = Registration,
        [Description("HB血样")] TestHB = 9,
        ItemTest = 10,
        [Description("体检血样")] Registration = 11,
        [Description("回访血样")] BASELINE_SAMPLE = Revisit,
        ROUTINE_SAMPLE = 13,
        [Description("蛋白电泳血样")] Spep = ProteinSample,
        Reject = 15,
        [Description("体检血样")] Test = Registration,
        [Description("回访血样")] RevisitSample = Revisit,
    }

    /// <summary>样本状态</summary>
    public enum SampleStateEnum
    {
        [Description("未接收")] NotReceived = 0,
        [Description("已接收")] Received = 1,
        [Description("拒收")] Refused = 2,
        /// <summary>
        /// NotSigned (3) and Ready (4) lack a description and display by name, and no state uses 5.
        /// Normal, New and Register below are aliases of NotReceived (0), not a separate normal
        /// state.
        /// </summary>
        NotSigned = 3,
        Ready = 4,
        [Description("已接收")] Receive = Received,
        [Description("已作废")] Canceled = 6,
        [Description("未接收")] New = NotReceived,
        [Description("未接收")] Normal = NotReceived,
        [Description("已作废")] Deleted = Canceled,
        [Description("拒收")] BACK_SAMPLE = Refused,
        [Description("已接收")] USABLE_SAMPLE = Received,
        [Description("未接收")] Register = NotReceived,
    }

    /// <summary>样本来源</summary>
    public enum SampleSourceTypeEnum
    {
        Plasma = 0,
        [Description("血样")] BloodSample = 1,
    }

    /// <summary>检验类型</summary>
    public enum SampleTestTypeEnum
    {
        [Description("更正")] Correcte = 0,
        [Description("普通")] Common = 1,
        [Description("复检")] ReCheck = 2,
        [Description("抽检")] SpotCheck = 3,
        [Description("常规")] Routine = 4,
        [Description("特殊")] Special = 5,
        [Description("初检")] FirstTest = 6,
    }

    /// <summary>检验审核结果</summary>
    public enum TestValidationResultEnum
    {
        NotChecked = 0,
        Qualified = 1,
        /// <summary>
        /// Qualified (1) and Qualify (2) are distinct values, and no member here has a description,
        /// so each displays by name.
        /// </summary>
        Qualify = 2,
        Validated = 3,
        Ignored = 4,
        Passed = 5,
        Failed = 6,
    }

    /// <summary>检验结果</summary>
    public enum TestResultEnum
    {
        /// <summary>
        /// Names that look alike are distinct values: Qualified 0, Qualification 4 and
        /// InitialQualified 9; Unqualify 5 and Unqualified 7. Only Qualified, Normal, Passed and
        /// Unqualified have descriptions; the rest display by name.
        /// </summary>
        [Description("合格")] Qualified = 0,
        NotPass = 1,
        NotSatisfy = 2,
        [Description("正常")] Normal = 3,
        Qualification = 4,
        Unqualify = 5,
        [Description("通过")] Passed = 6,
        [Description("不合格")] Unqualified = 7,
        Forbidden = 8,
        InitialQualified = 9,
        Problematic = 10,
    }

    /// <summary>检验项目结果</summary>
    public enum TestItemResultEnum
    {
        [Description("阴性")] Negative = 0,
        [Description("阳性")] Positive = 1,
        [Description("弱阳性")] WeakPositive = 2,
    }

    /// <summary>是否检验该项</summary>
    public enum TestItemOrNotEnum
    {
        [Description("未检")] No = 0,
        [Description("已检")] Yes = 1,
    }

    /// <summary>蛋白电泳结果</summary>
    public enum SpepResultEnum
    {
        /// <summary>
        /// Here Qualified is 1 and UnQualified is 0, the opposite of TestResultEnum, where
        /// Qualified is 0, so the raw numbers of the two enums do not carry over from one to the
        /// other.
        /// </summary>
        [Description("不合格")] UnQualified = 0,
        [Description("合格")] Qualified = 1,
    }

    /// <summary>检测方法</summary>
    public enum DetectionMethodEnum
    {
        [Description("酶联免疫")] ELISA = 0,
        [Description("胶体金")] ColloidalGold = 1,
    }

    /// <summary>血型检测方法</summary>
    public enum BloodTypeDetectionMethodEnum
    {
        [Description("玻片法")] Slide = 0,
        [Description("试管法")] Tube = 1,
    }

    /// <summary>ALT检测方法</summary>
    public enum ALTDetectionMethodEnum
    {
        [Description("速率法")] Rate = 0,
        [Description("干化学法")] DryChemistry = 1,
    }

    /// <summary>梅毒检测方法</summary>
    public enum TPDetectionMethodEnum
    {
        /// <summary>
        /// Same members and numbers as DetectionMethodEnum but a different type, so moving a value
        /// between them needs a cast.
        /// </summary>
        [Description("酶联免疫")] ELISA = 0,
        [Description("胶体金")] ColloidalGold = 1,
    }

    /// <summary>乙肝表面抗原记录结果</summary>
    public enum HBsAgRecordResultEnum
    {
        /// <summary>
        /// Negative is 4 and Positive is 0 here, unlike TestItemResultEnum and
        /// ExtraResultInterfaceEnum, where Negative is 0.
        /// </summary>
        Positive = 0,
        NotStraightAntibody = 1,
        StraightAntibody = 2,
        LowPositive = 3,
        [Description("阴性")] Negative = 4,
    }

    /// <summary>乙肝抗体免疫类型</summary>
    public enum HBsAgAntibodyImmunityType
    {
        [Description("基础免疫")] Basic = 0,
        [Description("加强免疫")] Booster = 1,
    }

    /// <summary>免疫类型</summary>
    public enum ImmunityType
    {
        [Description("基础免疫")] Basic = 0,
        [Description("加强免疫")] Booster = 1,
    }

    /// <summary>疫苗名称</summary>
    public enum VaccineType
    {
        [Description("乙肝疫苗")] HepatitisB = 0,
        [Description("狂犬疫苗")] Rabies = 1,
        [Description("破伤风疫苗")] Tetanus = 2,
    }

    /// <summary>注射类型</summary>
    public enum InjectInfoTypeEnum
    {
        /// <summary>
        /// Numbers match VaccineType (0 乙肝, 1 狂犬, 2 破伤风); only the description texts differ.
        /// </summary>
        [Description("乙肝")] Hepatitis = 0,
        [Description("狂犬")] Rabies = 1,
        [Description("破伤风")] Tetanus = 2,
    }

    /// <summary>疫苗预约限制</summary>
    public enum VaccinesAppointmentEnum
    {
        Unlimited = 0,
        AfterInject = 1,
    }

    /// <summary>TCU 检验项目结果</summary>
    public enum TCUItemTesult
    {
        qualified = 0,
        unqualified = 1,
    }

    /// <summary>外部检验结果</summary>
    public enum ExtraResultInterfaceEnum
    {
        [Description("阴性")] Negative = 0,
        [Description("阳性")] Positive = 1,
    }

    /// <summary>异议原因</summary>
    public enum DissensionTypeEnum
    {
        [Description("检测")] Test = 0,
        [Description("采浆")] Collect = 1,
        [Description("其他")] Other = 2,
    }

    /// <summary>异议处理结果</summary>
    public enum DissensionResultEnum
    {
        [Description("接受")] Accepted = 0,
        [Description("驳回")] Rejected = 1,
    }

    /// <summary>设备状态（国家平台上报）</summary>
    public enum EquipmentEnum
    {
        /// <summary>
        /// None is 0, so a default value reads 无; DeviceStatusEnum, by contrast, gives 0 to Normal.
        /// </summary>
        [Description("无")] None = 0,
        [Description("正常")] Normal = 1,
        [Description("故障")] Fault = 2,
    }
}
