/*
 * Records of blood samples and what is used or measured on them: the sample itself with its
 * collect, receive and packing details, a haemoglobin check, a queue row for revisit samples, and
 * the consumables used per test item. Many links are nullable Guid ids, so a row can be stored
 * without its partner. These include BloodSample.RegistrationId, BloodSampleHB.SampleId and
 * RegistrationId, TempBloodSample.SampleId, and every id on BloodTestConsumables.
 */
using System;
using CALNELIA.Utility.Enum;

namespace CALNELIA.Database.Entity
{
    /// <summary>A blood sample taken from a donor (血样), at a registration when RegistrationId is set.</summary>
    public class BloodSample
    {
        public Guid Id { get; set; }
        /// <summary>
        /// The archive id is spelled Archiveid, with a lower-case id, unlike ArchiveId elsewhere.
        /// </summary>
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
        /// <summary>
        /// ReceiveDate is nullable while CollectDate is not, so a sample can be stored before it is
        /// received.
        /// </summary>
        public DateTime? ReceiveDate { get; set; }
        public string RejectedReason { get; set; }
        public string Creator { get; set; }
        public string RegisterBranch { get; set; }
        public string RevistCollecter { get; set; }
        public bool IsAnticoagulant { get; set; }
        public DateTime Created { get; set; }
        public DateTime Updated { get; set; }
        /// <summary>
        /// The packing fields, PackageId, PackNum, PackageOrderNum, PackDate and Packer, are all
        /// nullable or text, so a sample can be stored with none of them set. WarehouseOutId is
        /// nullable too.
        /// </summary>
        public Guid? PackageId { get; set; }
        public string PackNum { get; set; }
        public int? PackageOrderNum { get; set; }
        public DateTime? PackDate { get; set; }
        public string Packer { get; set; }
        public Guid? WarehouseOutId { get; set; }
    }

    /// <summary>The haemoglobin check (HB) of a donor at a registration, of a sample when SampleId is set.</summary>
    public class BloodSampleHB
    {
        public Guid Id { get; set; }
        public Guid? SampleId { get; set; }
        public Guid? RegistrationId { get; set; }
        public NormalOrNotEnum HB { get; set; }
        /// <summary>
        /// HBValue is a double? and HB is the verdict, so a verdict can be recorded without a
        /// value.
        /// </summary>
        public double? HBValue { get; set; }
        public DateTime DateCollected { get; set; }
        public string Doctor { get; set; }
        public string RegisterBranchCode { get; set; }
        public DateTime Created { get; set; }
        public DateTime Updated { get; set; }
    }

    /// <summary>A donor queued for a revisit sample (回访血样); SampleId is set once the sample is taken.</summary>
    public class TempBloodSample
    {
        public Guid Id { get; set; }
        public Guid ArchiveId { get; set; }
        public Guid? SampleId { get; set; }
        public string TempSupplyNum { get; set; }
        public DateTime Created { get; set; }
        /// <summary>
        /// Creator and Updater are Guids here, not names as on most entities.
        /// </summary>
        public Guid Creator { get; set; }
        public DateTime Updated { get; set; }
        public Guid Updater { get; set; }
    }

    /// <summary>The consumables (goods) used for each item of a lab test or a quick check.</summary>
    public class BloodTestConsumables
    {
        public Guid Id { get; set; }
        /// <summary>
        /// BloodTestResultId and QuickCheckResultId are both nullable, so one row may point to
        /// either kind of check. Nothing here stops both, or neither, from being set.
        /// </summary>
        public Guid? BloodTestResultId { get; set; }
        public Guid? QuickCheckResultId { get; set; }
        /// <summary>
        /// There is one nullable id per item, and an item with nothing recorded stays null. PROId
        /// has no counterpart item on QuickCheckResult, which has no PRO.
        /// </summary>
        public Guid? HBId { get; set; }
        public Guid? ALTId { get; set; }
        public Guid? TPId { get; set; }
        public Guid? PROId { get; set; }
        public Guid? HBsAgId { get; set; }
        public Guid? HCVAbId { get; set; }
        public Guid? HIVAbId { get; set; }
        public Guid? SyphilisId { get; set; }
        public string Creator { get; set; }
        public DateTime Created { get; set; }
        public DateTime Updated { get; set; }
    }
}
