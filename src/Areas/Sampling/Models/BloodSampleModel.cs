/*
 * Carries one blood sample's fields: collection and receipt details, state and rejection reason,
 * donor identity and contact strings, an optional test result, and optional packaging data. It has
 * no logic of its own. BloodSampleDisplayModel and BloodSampleRevisitModel extend it, and
 * BatchReceiveSampleModel holds a list of it.
 */
using CALNELIA.Web.Areas.BloodTest.Models;
using CALNELIA.Web.Areas.PlasmaStorageMgmt.Models;
using CALNELIA.Web.Areas.Regist.Models;
using System;
using System.ComponentModel.DataAnnotations;

namespace CALNELIA.Web.Areas.Sampling.Models
{
    public class BloodSampleModel : CALNELIA.Web.Models.ModelBase
    {
        public System.Guid ArchiveId { get; set; }

        public CALNELIA.Utility.Enum.SampleTypeEnum SampleType { get; set; }

        public string CollectOperator { get; set; }

        public string CollectOrgId { get; set; }

        public string CollectDeptId { get; set; }

        public string CollectDeptName { get; set; }

        public System.DateTime CollectDate { get; set; }

        public System.DateTime Created { get; set; }

        public string Receiver { get; set; }

        public string ReceiveOrgId { get; set; }

        public string ReceiveDeptId { get; set; }

        public string ReceiveDeptName { get; set; }

        /// <summary>
        /// Nullable, unlike CollectDate, so a sample that has not been received carries null here
        /// rather than a default date.
        /// </summary>
        public System.DateTime? ReceiveDate { get; set; }

        public int PlasmaType { get; set; }

        public CALNELIA.Utility.Enum.SampleStateEnum SampleState { get; set; }

        public string RejectedReason { get; set; }

        public System.DateTime Updated { get; set; }

        public string SampleNum { get; set; }

        public float? CollectedVolume { get; set; }

        public CALNELIA.Web.Areas.Regist.Models.ArchiveModel Archive { get; set; }

        public bool HasFirstTest { get; set; }

        /// <summary>
        /// A nested model that stays null until assigned.
        /// </summary>
        public BloodTestResultModel BloodTestResult { get; set; }

        public CALNELIA.Utility.Enum.SpepResultEnum SpepResult { get; set; }

        public string SupplyNum { get; set; }

        public string CollectedAddress { get; set; }

        public string MobilePhone { get; set; }

        public int? OrderNUm { get; set; }

        public string PlasmaCard { get; set; }

        public string IDNum { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// PackageId, PackageOrderNum and PackDate are nullable, so a sample that is not packed
        /// carries nulls here. Nothing in this class keeps PackageId in step with the Package
        /// object below.
        /// </summary>
        public System.Nullable<Guid> PackageId { get; set; }

        public System.Nullable<int> PackageOrderNum { get; set; }

        public System.Nullable<DateTime> PackDate { get; set; }

        public string Packer { get; set; }

        public string PackNum { get; set; }

        public PackageModel Package { get; set; }
    }
}
