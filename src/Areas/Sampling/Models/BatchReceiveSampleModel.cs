/*
 * Holds one sample's collection and receipt details, its state and rejection reason, and a list of
 * BloodSampleModel entries, inheriting from ModelBase. It repeats many of BloodSampleModel's own
 * fields but has no test result, donor or package fields, and it carries data only, with no logic.
 */
using System;

namespace CALNELIA.Web.Areas.Sampling.Models
{
    public class BatchReceiveSampleModel : CALNELIA.Web.Models.ModelBase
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
        /// Nullable, unlike CollectDate, so a record can have a collection date but no receipt date
        /// yet.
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

        public CALNELIA.Utility.Enum.SpepResultEnum SpepResult { get; set; }

        /// <summary>
        /// Virtual so subclasses can override it; nothing in this class initializes it, so it stays
        /// null until assigned.
        /// </summary>
        public virtual System.Collections.Generic.IList<BloodSampleModel> BloodSamples { get; set; }
    }
}
