using System;
using CALNELIA.Utility.Enum;

namespace CALNELIA.Database.Entity
{
    /// <summary>A blood sample taken from a donor (血样), at a registration when RegistrationId is set.</summary>
    public class BloodSample
    {
        public Guid Id { get; set; }
        public Guid Archiveid { get; set; }
        public Guid? RegistrationId { get; set; }
        public string SupplyNum { get; set; }
        public string SampleNum { get; set; }
        public SampleTypeEnum SampleType { get; set; }
        public SampleStateEnum SampleState { get; set; }
        public int PlasmaType { get; set; }
        public float? CollectedVolume { get; set; }
        public string CollectedAddress { get; set; }
        public string CollectOperator { get; set; }
        public string CollectOrgId { get; set; }
        public string CollectDeptId { get; set; }
        public string CollectDeptName { get; set; }
        public DateTime CollectDate { get; set; }
        public string Receiver { get; set; }
        public string ReceiveOrgId { get; set; }
        public string ReceiveDeptId { get; set; }
        public string ReceiveDeptName { get; set; }
        public DateTime? ReceiveDate { get; set; }
        public string RejectedReason { get; set; }
        public DateTime Created { get; set; }
        public DateTime Updated { get; set; }
    }
}
