/*
 * Carries one blood test result to and from the views. It holds the sample and registration it
 * belongs to, blood type and RH, numeric TP, ALT and HB values, per-item results for HBsAg, HCVAb,
 * HIVAb and Syphilis, and the overall result with an optional review result. Print, testing org,
 * expiry and status data complete the record. The flags IsEdit, CanModify, CanDelete, IsValidate
 * and IntradayTest all default to false, so anything not set explicitly stays off. Linked
 * consumables and a list of samples come along as nested models.
 */
using CALNELIA.Utility;
using CALNELIA.Utility.Enum;
using CALNELIA.Web.Areas.Regist.Models;
using CALNELIA.Web.Areas.Sampling.Models;
using CALNELIA.Web.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace CALNELIA.Web.Areas.BloodTest.Models
{
    public class BloodTestResultModel : ModelBase
    {
        public BloodTestConsumablesModel BloodTestConsumables { get; set; }

        public Guid SampleId { set; get; }

        public Guid RegistrationId { set; get; }

        public BloodSampleModel Sample { set; get; }

        public SampleTestTypeEnum TestType { set; get; }

        public int PlasmaType { set; get; }

        public BloodTypeEnum BloodType { set; get; }

        public TestResultEnum RHType { set; get; }

        public decimal TPValue { set; get; }

        public decimal ALTValue { set; get; }

        public decimal HBValue { set; get; }

        /// <summary>
        /// Nullable, so null is a third state distinct from true and false.
        /// </summary>
        public bool? IsAnticoagulant { set; get; }

        public TestItemResultEnum HBsAg { set; get; }

        public TestItemResultEnum HCVAb { set; get; }

        public double Titre { set; get; }

        public string Quote { set; get; }

        public TestItemResultEnum HIVAb { set; get; }

        public TestItemResultEnum Syphilis { set; get; }

        public DateTime Created { set; get; }

        public DateTime DateCollected { set; get; }

        public string Doctor { set; get; }

        public string RegisterBranchCode { set; get; }

        public string RegisterBranch { set; get; }

        public TestResultEnum Result { set; get; }

        /// <summary>
        /// ReviewTestId and ReviewResult are both nullable and stay null when no review id or
        /// review result is set.
        /// </summary>
        public Guid? ReviewTestId { get; set; }

        public TestResultEnum? ReviewResult { get; set; }

        public bool ShowHivStatus { get; set; }

        public DateTime? PrintDate { get; set; }

        public string PrintOperator { get; set; }

        public string TestOrgId { get; set; }

        public string TestOrgName { get; set; }

        public DateTime ExpiredDate { get; set; }

        public AvailableOrNotEnum Status { get; set; }

        public DateTime Updated { get; set; }

        public bool IsEdit { get; set; } = false;

        // 按操作计算获取，用于操作权限控制
        public bool CanModify { get; set; } = false;

        public bool Used { get; set; }

        public bool IntradayTest { get; set; } = false;

        public bool CanDelete { get; set; } = false;

        // 是否审核
        public bool IsValidate { get; set; } = false;

        /// <summary>
        /// Virtual, so a derived type may override it; it starts null, so callers must check it
        /// before iterating.
        /// </summary>
        public virtual IList<BloodSampleModel> BloodSamples { set; get; }

        /// <summary>
        /// The four NormalOrNot flags default to Normal, so an item left unset reads as normal
        /// rather than abnormal.
        /// </summary>
        public NormalOrNotEnum HB { set; get; } = NormalOrNotEnum.Normal;

        public NormalOrNotEnum ALT { set; get; } = NormalOrNotEnum.Normal;

        public NormalOrNotEnum TP { set; get; } = NormalOrNotEnum.Normal;

        public NormalOrNotEnum PRO { set; get; } = NormalOrNotEnum.Normal;

        /// <summary>
        /// 检验者
        /// </summary>
        public string UserName { set; get; }

        /// <summary>
        /// 放行用Token
        /// </summary>
        public string Token { get; set; }

        // 弱阳效价
        public double? TenaneTitre { set; get; }

        /// <summary>
        /// 供浆流水号
        /// </summary>
        public string SupplyNum { get; set; }
    }
}
