/*
 * Defines the codes for physical exam limits and conclusions, exam and blood-routine results,
 * collection reactions, audit methods and outcomes, lab and quality checks and pre-collection
 * validation. Each is compared by integer value, and most members carry a Description with their
 * display text.
 */
using System.ComponentModel;

namespace CALNELIA.Utility.Enum
{
    /// <summary>体检限值项目（每项一组限值）</summary>
    public enum PhysicalExamLimitEnum
    {
        [Description("体重")] Weight = 0,
        [Description("体温")] Temperature = 1,
        [Description("脉搏")] Pulse = 2,
        [Description("收缩压")] SBP = 3,
        [Description("舒张压")] DBP = 4,
        [Description("脉压差")] DiffSBPAndDBP = 5,
        [Description("体重变化")] DiffWeight = 6,
    }

    /// <summary>超出体检限值时的结论</summary>
    public enum PhysicalExamConclusitonEnum
    {
        [Description("合格")] Pass = 0,
        [Description("提示")] Warning = 1,
        [Description("暂时拒绝")] TemporaryReject = 2,
        [Description("永久拒绝")] PermanentReject = 3,
    }

    /// <summary>体检结果</summary>
    public enum PhysicalExamResultEnum
    {
        /// <summary>
        /// Passed and Qualified are separate values (0 and 2), not aliases, so a check for one does
        /// not match the other; the same holds for Unpassed and Unqualified.
        /// </summary>
        [Description("通过")] Passed = 0,
        [Description("未通过")] Unpassed = 1,
        [Description("合格")] Qualified = 2,
        [Description("不合格")] Unqualified = 3,
    }

    /// <summary>体检信息校验结果</summary>
    public enum ExamInfoValidationResultEnum
    {
        /// <summary>
        /// Failed is 0, so an unset field of this type reads as Failed.
        /// </summary>
        Failed = 0,
        Pass = 1,
        Skip = 2,
        血清不合格 = 3,
        费用未付 = 4,
        NotValidated = 5,
        Waiting = 6,
        HistoryPassed = 7,
        NoHistory = 8,
        UncorrectReject = 9,
    }

    /// <summary>检查结果</summary>
    public enum ExamResultEnum
    {
        /// <summary>
        /// NotExam is 0, so an unset field of this type reads as not examined.
        /// </summary>
        [Description("未检查")] NotExam = 0,
        [Description("合格")] Qualified = 1,
        [Description("不合格")] Unqualified = 2,
    }

    /// <summary>血常规结果</summary>
    public enum BloodRoutineResultEnum
    {
        [Description("正常")] Normal = 0,
        [Description("异常")] Abnormal = 1,
    }

    /// <summary>献浆反应处理结果</summary>
    public enum CollectingReactionHandlingResultEnum
    {
        [Description("恢复")] Recovered = 0,
        [Description("观察")] Observe = 1,
        [Description("送医")] Hospital = 2,
    }

    /// <summary>生物反应</summary>
    public enum BiologicalResponseEnum
    {
        [Description("无")] None = 0,
        [Description("轻度")] Mild = 1,
        [Description("中度")] Moderate = 2,
        [Description("重度")] Severe = 3,
    }

    /// <summary>浆员状态修改审核方式</summary>
    public enum ValudationType
    {
        [Description("密码")] Password = 0,
        [Description("指纹")] Fingerprint = 1,
    }

    /// <summary>审核结果</summary>
    public enum AuthResultType
    {
        [Description("通过")] Passed = 0,
        [Description("不通过")] Failed = 1,
    }

    /// <summary>化验调查</summary>
    public enum LaboratoryInvestigationEnum
    {
        [Description("无")] None = 0,
        [Description("合格")] Qualified = 1,
        [Description("不合格")] Unqualified = 2,
    }

    /// <summary>质量检查</summary>
    public enum QualityCheckEnum
    {
        [Description("无")] None = 0,
        [Description("合格")] Qualified = 1,
        [Description("不合格")] Unqualified = 2,
    }

    /// <summary>采前核查结果 (one passed state, named three ways by the code)</summary>
    public enum ValidationStatusEnum
    {
        [Description("未核查")] NotValidated = 0,
        [Description("通过")] Success = 1,
        /// <summary>
        /// Qualified and Succeeded equal Success, value 1, and compare equal to it; no member has
        /// the value 2, so Failed is 3.
        /// </summary>
        [Description("通过")] Qualified = Success,
        [Description("通过")] Succeeded = Success,
        [Description("失败")] Failed = 3,
    }
}
