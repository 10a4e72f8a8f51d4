/*
 * Data shapes for blood samples and what is measured on them. A sample carries its collection,
 * reception and packing fields and has registration and revisit variants; there are also a batch
 * receipt, HB readings, consumables, test results, protein electrophoresis (SPEP) and HBsAg
 * antibody checks and injections. A sample lists its test results, and each result points back
 * through SampleId. BloodTestResultDTO also exposes read-only aliases of its own fields.
 */
using System;
using System.Collections.Generic;
using CALNELIA.Utility.Enum;
using CALNELIA.DTO.Plasma.PersonalInfo;

namespace CALNELIA.DTO.Plasma.BloodSampleMgmt
{
    /// <summary>
    /// A blood sample with its collection, reception and packing details, its archive and its test
    /// results.
    /// </summary>
    public class BloodSampleDTO
    {
        public Guid Id { get; set; }
        /// <summary>
        /// Archiveid is the donor archive key, and Archive may carry the loaded archive itself.
        /// </summary>
        public Guid Archiveid { get; set; }
        /// <summary>
        /// Nullable because a sample need not come from a registration. BloodSampleRegistDTO reads
        /// a null here back as Guid.Empty.
        /// </summary>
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
        /// ReceiveDate is nullable while CollectDate is not, so a sample has a collection time from
        /// the start but may have no reception time yet.
        /// </summary>
        public DateTime? ReceiveDate { get; set; }
        public string RejectedReason { get; set; }
        public string Creator { get; set; }
        public string RegisterBranch { get; set; }
        public bool IsAnticoagulant { get; set; }
        public DateTime Created { get; set; }
        public DateTime Updated { get; set; }
        public ArchiveDTO Archive { get; set; }
        /// <summary>
        /// These are the sample's test results, and each one's SampleId is expected to equal this
        /// Id.
        /// </summary>
        public IList<BloodTestResultDTO> BloodTestResults { get; set; }
        /// <summary>
        /// PackageId and PackageOrderNum are nullable, so a sample need not be packed, and Package
        /// may carry the package record itself.
        /// </summary>
        public Guid? PackageId { get; set; }
        public string PackNum { get; set; }
        public int? PackageOrderNum { get; set; }
        public DateTime? PackDate { get; set; }
        public string Packer { get; set; }
        public PlasmaStorage.PackageDTO Package { get; set; }
    }

    /// <summary>A sample taken at a registration.</summary>
    public class BloodSampleRegistDTO : BloodSampleDTO
    {
        /// <summary>
        /// The new keyword hides the nullable base property with a non-nullable one over the same
        /// storage. Reading gives Guid.Empty when the base value is null, and writing always stores
        /// a value. Code that holds the object as BloodSampleDTO still sees the nullable property;
        /// for example, a fresh object reads null there but Guid.Empty here.
        /// </summary>
        public new Guid RegistrationId { get => base.RegistrationId ?? Guid.Empty; set => base.RegistrationId = value; }
        public RegistrationDTO Registration { get; set; }
    }

    /// <summary>A revisit sample (回访血样).</summary>
    public class BloodSampleRevisitDTO : BloodSampleDTO
    {
        /// <summary>
        /// RevistCollecter is the only field the revisit sample adds to the base sample.
        /// </summary>
        public string RevistCollecter { get; set; }
    }

    /// <summary>Samples received together: the receipt's fields apply to each.</summary>
    public class BatchReceiveSampleDTO
    {
        public string Receiver { get; set; }
        public string ReceiveOrgId { get; set; }
        public string ReceiveDeptId { get; set; }
        public string ReceiveDeptName { get; set; }
        public DateTime? ReceiveDate { get; set; }
        public SampleStateEnum SampleState { get; set; }
        public IList<BloodSampleDTO> BloodSamples { get; set; }
    }

    /// <summary>
    /// One HB reading with its verdict and optional number, the donor archive, the collection date
    /// and the day's order number.
    /// </summary>
    public class BloodSampleHBDTO
    {
        public Guid Id { get; set; }
        /// <summary>
        /// SampleId and RegistrationId are both nullable, so an HB reading can be tied to a
        /// registration only, to a sample only, or to both.
        /// </summary>
        public Guid? SampleId { get; set; }
        public Guid? RegistrationId { get; set; }
        public NormalOrNotEnum HB { get; set; }
        /// <summary>
        /// HB holds the normal-or-not verdict and HBValue the measured number, which may be null
        /// when none is entered.
        /// </summary>
        public double? HBValue { get; set; }
        public DateTime DateCollected { get; set; }
        public string Doctor { get; set; }
        public string RegisterBranchCode { get; set; }
        public DateTime Created { get; set; }
        public DateTime Updated { get; set; }
        public string SupplyNum { get; set; }
        public int DailyOrder { get; set; }
        public ArchiveDTO Archive { get; set; }
    }

    /// <summary>
    /// Records which consumables were used for a test result or a quick check.
    /// </summary>
    public class BloodTestConsumablesDTO
    {
        public Guid Id { get; set; }
        /// <summary>
        /// BloodTestResultId and QuickCheckResultId are both nullable, so one consumables record
        /// can belong to either a test result or a quick check.
        /// </summary>
        public Guid? BloodTestResultId { get; set; }
        public Guid? QuickCheckResultId { get; set; }
        /// <summary>
        /// There is one nullable id per item, following the item order of the result fields. A null
        /// means no consumable is recorded for that item.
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

    /// <summary>
    /// One test of a sample: its measured values, a verdict per item, the overall Result with an
    /// optional review, and status and print details.
    /// </summary>
    public class BloodTestResultDTO
    {
        public Guid Id { get; set; }
        public Guid SampleId { get; set; }
        public Guid RegistrationId { get; set; }
        public string SupplyNum { get; set; }
        public SampleTestTypeEnum TestType { get; set; }
        public int PlasmaType { get; set; }
        public BloodTypeEnum BloodType { get; set; }
        public TestResultEnum RHType { get; set; }
        /// <summary>
        /// TPValue, ALTValue and HBValue hold measured numbers, while TP, ALT and HB further down
        /// hold the normal-or-not verdict of the same items.
        /// </summary>
        public decimal TPValue { get; set; }
        public decimal ALTValue { get; set; }
        public decimal HBValue { get; set; }
        public bool? IsAnticoagulant { get; set; }
        /// <summary>
        /// The infection markers share TestItemResultEnum, and ToDescription turns each into its
        /// display text in the self-service API and the archive history.
        /// </summary>
        public TestItemResultEnum HBsAg { get; set; }
        public TestItemResultEnum HCVAb { get; set; }
        public TestItemResultEnum HIVAb { get; set; }
        public TestItemResultEnum Syphilis { get; set; }
        public double Titre { get; set; }
        public double? TenaneTitre { get; set; }
        public string Quote { get; set; }
        public NormalOrNotEnum HB { get; set; }
        public NormalOrNotEnum ALT { get; set; }
        public NormalOrNotEnum TP { get; set; }
        public NormalOrNotEnum PRO { get; set; }
        public TestResultEnum Result { get; set; }
        /// <summary>
        /// ReviewTestId and ReviewResult are nullable, so a test without a review leaves both null.
        /// </summary>
        public Guid? ReviewTestId { get; set; }
        public TestResultEnum? ReviewResult { get; set; }
        public DateTime Created { get; set; }
        public DateTime DateCollected { get; set; }
        public string Doctor { get; set; }
        public string RegisterBranchCode { get; set; }
        public string RegisterBranch { get; set; }
        public DateTime? PrintDate { get; set; }
        public string PrintOperator { get; set; }
        public string TestOrgId { get; set; }
        public string TestOrgName { get; set; }
        public DateTime ExpiredDate { get; set; }
        /// <summary>
        /// The self-service API keeps only Available results, and Deleted below reads true when
        /// Status is 作废.
        /// </summary>
        public AvailableOrNotEnum Status { get; set; }
        public bool Used { get; set; }
        public DateTime Updated { get; set; }
        /// <summary>
        /// Sample and Consumables may carry the related records loaded with the test.
        /// </summary>
        public BloodSampleDTO Sample { get; set; }
        public BloodTestConsumablesDTO Consumables { get; set; }

        // The archive history's names (ArchiveInfo): the sample with its registration, the items' signs, and the
        // reader-interface values (AntiHav ... speedPerformDate) that no page of this program records.
        public BloodSampleRegistDTO BloodSample { get; set; }
        /// <summary>
        /// These getters store nothing and return fields of this same object, e.g. BloodSampleId
        /// returns SampleId, TestDate returns Created and DataGetTime returns Updated. Setting
        /// SampleId therefore changes BloodSampleId as well.
        /// </summary>
        public Guid BloodSampleId => SampleId;
        public Guid BloodTestResultId => Id;
        public DateTime TestDate => Created;
        public DateTime DataGetTime => Updated;
        public string Operator => Doctor;
        /// <summary>
        /// Derived rather than stored: true only when Status is 作废, so an Available result gives
        /// false.
        /// </summary>
        public bool Deleted => Status == AvailableOrNotEnum.作废;
        public ExtraResultInterfaceEnum? Hbv { get; set; }
        public ExtraResultInterfaceEnum? Hcv { get; set; }
        public ExtraResultInterfaceEnum? Hiv { get; set; }
        public ExtraResultInterfaceEnum? Trep { get; set; }
        public ExtraResultInterfaceEnum? HivForNoCall { get; set; }
        public ExtraResultInterfaceEnum? AntiHav { get; set; }
        public ExtraResultInterfaceEnum? DHav { get; set; }
        public TestItemResultEnum? Hbsab { get; set; }
        public TestItemResultEnum? HbcIgm { get; set; }
        public string PackNum { get; set; }
        public int? TIN { get; set; }
        public string RackCoord { get; set; }
        public int? RackNum { get; set; }
        public string speedData { get; set; }
        public DateTime? speedPerformDate { get; set; }
    }

    /// <summary>
    /// One protein electrophoresis (SPEP) of a sample, keyed by SampleId and ArchiveId, with the
    /// bag's SupplySn.
    /// </summary>
    public class BloodSpepDTO
    {
        public Guid Id { get; set; }
        public Guid SampleId { get; set; }
        public Guid ArchiveId { get; set; }
        public string SupplySn { get; set; }
        public string SpepCode { get; set; }
        /// <summary>
        /// SpepResult holds the verdict and SpepNum the measured number, with CheckDoc and
        /// CheckBranch naming who checked it and where.
        /// </summary>
        public TestResultEnum SpepResult { get; set; }
        public decimal SpepNum { get; set; }
        public DateTime CheckDate { get; set; }
        public string CheckDoc { get; set; }
        public string CheckBranch { get; set; }
        public string Creator { get; set; }
        public bool IsUsed { get; set; }
        public DateTime Created { get; set; }
        public DateTime Updated { get; set; }
        public BloodSampleDTO Sample { get; set; }
    }

    /// <summary>
    /// One HBsAg antibody check of a donor archive, with its date and result.
    /// </summary>
    public class HBsAgAntibodyRecordDto
    {
        public Guid Id { get; set; }
        public Guid ArchiveId { get; set; }
        public DateTime CheckDate { get; set; }
        public HBsAgRecordResultEnum HBsAgAntibodyResult { get; set; }
        public DateTime Created { get; set; }
        public DateTime Updated { get; set; }
        public ArchiveDTO Archive { get; set; }
    }

    /// <summary>A protein (SPEP) sample with its registration and its electrophoresis, null while it has none.</summary>
    public class BloodsampleSpepDTO
    {
        public BloodSampleRegistDTO Sample { get; set; }
        public BloodSpepDTO SpepResult { get; set; }
    }

    /// <summary>
    /// One HBsAg antibody immunization of a donor archive: its type and vaccine, the injection
    /// count, dose, batch, producer and expiry, and who gave it where.
    /// </summary>
    public class HBsAgAntibodyInjectDto
    {
        public Guid Id { get; set; }
        public Guid ArchiveId { get; set; }
        public ArchiveDTO ArchiveDto { get; set; }
        public HBsAgAntibodyImmunityType Type { get; set; }
        public VaccineType VaccineName { get; set; }
        public int InjectTimes { get; set; }
        /// <summary>
        /// Dose is a bare float, and its unit is the separate Unit string.
        /// </summary>
        public float Dose { get; set; }
        public string Unit { get; set; }
        public string VaccineBatch { get; set; }
        public string Producer { get; set; }
        /// <summary>
        /// ExpiredDate is nullable, so a vaccine without a recorded expiry keeps null.
        /// </summary>
        public DateTime? ExpiredDate { get; set; }
        public string Doctor { get; set; }
        public DateTime InjectDate { get; set; }
        public string Nurse { get; set; }
        public string Creator { get; set; }
        public string BranchCode { get; set; }
        public bool Handled { get; set; }
        public DateTime Created { get; set; }
        public DateTime Updated { get; set; }
    }
}
