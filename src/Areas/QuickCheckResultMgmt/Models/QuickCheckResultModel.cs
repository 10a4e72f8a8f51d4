using CALNELIA.Utility.Enum;
using CALNELIA.Web.Areas.BloodTest.Models;
using CALNELIA.Web.Areas.Sampling.Models;
using CALNELIA.Web.Models;
using System;

namespace CALNELIA.Web.Areas.QuickCheckResultMgmt.Models
{
    /// <summary>
    /// One quick-check result for a blood sample. SampleId and Sample are set independently, and
    /// nothing here keeps them in step.
    /// </summary>
    public class QuickCheckResultModel : ModelBase
    {
        public Guid SampleId { get; set; }
        /// <summary>
        /// 样本
        /// </summary>
        public BloodSampleModel Sample { get; set; }
        //是否弃浆
        public AvailableOrNotEnum Status { get; set; }
        /// <summary>
        /// 血型
        /// </summary>
        public BloodTypeEnum BloodType { get; set; }
        /// <summary>
        /// 血红蛋白
        /// </summary>
        public NormalOrNotEnum HB { get; set; }
        /// <summary>
        /// ALT
        /// </summary>
        public NormalOrNotEnum ALT { get; set; }
        /// <summary>
        /// TP
        /// </summary>
        public NormalOrNotEnum TP { get; set; }
        /// <summary>
        /// HBsAg
        /// </summary>
        public TestItemResultEnum HBsAg { get; set; }
        /// <summary>
        /// HCV抗体
        /// </summary>
        public TestItemResultEnum HCVAb { get; set; }
        /// <summary>
        /// HIV抗体
        /// </summary>
        public TestItemResultEnum HIVAb { get; set; }
        /// <summary>
        /// 梅毒抗体
        /// </summary>
        public TestItemResultEnum Syphilis { get; set; }
        /// <summary>
        /// 检验结果
        /// </summary>
        public TestResultEnum Result { get; set; }
        /// <summary>
        /// ABO血型检验方法
        /// </summary>
        public BloodTypeDetectionMethodEnum BloodTypeDetectionMethod { get; set; }
        /// <summary>
        /// ALT检验方法
        /// </summary>
        public ALTDetectionMethodEnum ALTDetectionMethod { get; set; }
        /// <summary>
        /// TP检验方法
        /// </summary>
        public TPDetectionMethodEnum TPDetectionMethod { get; set; }
        /// <summary>
        /// HBsAg检验方法
        /// </summary>
        public DetectionMethodEnum HBsAgDetectionMethod { get; set; }
        /// <summary>
        /// HCV抗体检测方法
        /// </summary>
        public DetectionMethodEnum HCVAbDetectionMethod { get; set; }
        /// <summary>
        /// HIV抗体检测方法
        /// </summary>
        public DetectionMethodEnum HIVAbDetectionMethod { get; set; }
        /// <summary>
        /// 梅毒抗体检测方法
        /// </summary>
        public DetectionMethodEnum SyphilisDetectionMethod { get; set; }
        //记录创建时间
        public DateTime Created { get; set; }
        //记录更新时间
        public DateTime Updated { get; set; }
        //取样时间
        public DateTime DateCollected { get; set; }
        //医生名
        public string Doctor { get; set; }
        public string RegisterBranchCode { get; set; }
        public string RegisterBranch { get; set; }

        /// <summary>
        /// 是否可以编辑
        /// </summary>
        public bool CanModify { get; set; }
        /// <summary>
        /// Non-nullable like Created and Updated, so a value that is not posted stays
        /// DateTime.MinValue.
        /// </summary>
        public DateTime ExpiredDate { get; set; }
        /// <summary>
        /// 血液检测耗材（保存时传递过来）
        /// </summary>
        public BloodTestConsumablesModel BloodTestConsumables { get; set; }
        /// <summary>
        /// HBsAb 抗体
        /// </summary>
        public TestItemOrNotEnum HBsAb { get; set; }
        /// <summary>
        /// HBsAb 检验方法
        /// </summary>
        public DetectionMethodEnum HBsAbDetectionMethod { get; set; }

    }
    /// <summary>
    /// A posted batch of results under one ConnectId. List stays null when no items are bound.
    /// </summary>
    public class BatchQuickCheckResultModel
    {
        public Guid ConnectId { get; set; }
        public System.Collections.Generic.List<QuickCheckResultModel> List { get; set; }
    }
}
