/*
 * Plain data classes for lab-side results on donors: lab tests and quick checks of blood samples,
 * protein electrophoresis, hepatitis B antibody checks and injections, TCU tests and biological
 * responses. None of them holds behaviour. Each links to others only through Guid id properties
 * such as SampleId, ArchiveId or RegistrationId, with no navigation properties, so reading a
 * related row takes a separate query or join. Results are held mostly as enums from
 * CALNELIA.Utility.Enum, with measured values stored beside them as decimal or double.
 */
using System;
using CALNELIA.Utility.Enum;

namespace CALNELIA.Database.Entity
{
    /// <summary>The lab test (检验) of a blood sample; valid until ExpiredDate.</summary>
    public class BloodTestResult
    {
        public Guid Id { get; set; }
        /// <summary>
        /// SampleId and RegistrationId are non-nullable Guids; if left unset they read as
        /// Guid.Empty, not null.
        /// </summary>
        public Guid SampleId { get; set; }
        public Guid RegistrationId { get; set; }
        public string SupplyNum { get; set; }
        public SampleTestTypeEnum TestType { get; set; }
        public int PlasmaType { get; set; }
        public BloodTypeEnum BloodType { get; set; }
        public TestResultEnum RHType { get; set; }
        /// <summary>
        /// TPValue, ALTValue and HBValue are decimal readings. The NormalOrNotEnum verdicts TP, ALT
        /// and HB below are separate columns, and nothing in this class keeps a value and its
        /// verdict in step.
        /// </summary>
        public decimal TPValue { get; set; }
        public decimal ALTValue { get; set; }
        public decimal HBValue { get; set; }
        /// <summary>
        /// A nullable bool gives three states: true, false, or null for not recorded.
        /// BloodSample.IsAnticoagulant, by contrast, is a plain bool.
        /// </summary>
        public bool? IsAnticoagulant { get; set; }
        public TestItemResultEnum HBsAg { get; set; }
        public TestItemResultEnum HCVAb { get; set; }
        public TestItemResultEnum HIVAb { get; set; }
        public TestItemResultEnum Syphilis { get; set; }
        /// <summary>
        /// Titre is a required double, while TenaneTitre is double? and may be null.
        /// </summary>
        public double Titre { get; set; }
        public double? TenaneTitre { get; set; }
        public string Quote { get; set; }
        public NormalOrNotEnum HB { get; set; }
        public NormalOrNotEnum ALT { get; set; }
        public NormalOrNotEnum TP { get; set; }
        /// <summary>
        /// PRO has a verdict flag but, unlike HB, ALT and TP, no numeric value column.
        /// </summary>
        public NormalOrNotEnum PRO { get; set; }
        public TestResultEnum Result { get; set; }
        /// <summary>
        /// ReviewTestId and ReviewResult are both nullable, so a row with no review can leave both
        /// null.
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
        /// <summary>
        /// ExpiredDate, Status and Used are independent stored fields; nothing in this class
        /// derives Status or Used from ExpiredDate.
        /// </summary>
        public DateTime ExpiredDate { get; set; }
        public AvailableOrNotEnum Status { get; set; }
        public bool Used { get; set; }
        public DateTime Updated { get; set; }
    }

    /// <summary>The serum protein electrophoresis (蛋白电泳) of a sample.</summary>
    public class BloodSpep
    {
        public Guid Id { get; set; }
        public Guid SampleId { get; set; }
        /// <summary>
        /// Links to both a sample and an archive by id, and neither link is nullable.
        /// </summary>
        public Guid ArchiveId { get; set; }
        public string SupplySn { get; set; }
        public string SpepCode { get; set; }
        public TestResultEnum SpepResult { get; set; }
        /// <summary>
        /// SpepNum is the decimal reading and SpepResult its enum verdict.
        /// </summary>
        public decimal SpepNum { get; set; }
        public DateTime CheckDate { get; set; }
        public string CheckDoc { get; set; }
        public string CheckBranch { get; set; }
        public string Creator { get; set; }
        public bool IsUsed { get; set; }
        public DateTime Created { get; set; }
        public DateTime Updated { get; set; }
    }

    /// <summary>The quick check (快检) of a sample; valid until ExpiredDate.</summary>
    public class QuickCheckResult
    {
        public Guid Id { get; set; }
        public Guid SampleId { get; set; }
        public AvailableOrNotEnum Status { get; set; }
        public BloodTypeEnum BloodType { get; set; }
        public NormalOrNotEnum HB { get; set; }
        public NormalOrNotEnum ALT { get; set; }
        public NormalOrNotEnum TP { get; set; }
        public TestItemResultEnum HBsAg { get; set; }
        public TestItemResultEnum HCVAb { get; set; }
        public TestItemResultEnum HIVAb { get; set; }
        public TestItemResultEnum Syphilis { get; set; }
        /// <summary>
        /// HBsAb uses TestItemOrNotEnum, not the TestItemResultEnum of the four items above it.
        /// </summary>
        public TestItemOrNotEnum HBsAb { get; set; }
        public TestResultEnum Result { get; set; }
        /// <summary>
        /// Each tested item has its own detection-method field. Blood type, ALT and TP each have a
        /// dedicated enum type, while HBsAg, HCVAb, HIVAb, Syphilis and HBsAb share
        /// DetectionMethodEnum. HB has no method field.
        /// </summary>
        public BloodTypeDetectionMethodEnum BloodTypeDetectionMethod { get; set; }
        public ALTDetectionMethodEnum ALTDetectionMethod { get; set; }
        public TPDetectionMethodEnum TPDetectionMethod { get; set; }
        public DetectionMethodEnum HBsAgDetectionMethod { get; set; }
        public DetectionMethodEnum HCVAbDetectionMethod { get; set; }
        public DetectionMethodEnum HIVAbDetectionMethod { get; set; }
        public DetectionMethodEnum SyphilisDetectionMethod { get; set; }
        public DetectionMethodEnum HBsAbDetectionMethod { get; set; }
        public DateTime Created { get; set; }
        public DateTime Updated { get; set; }
        public DateTime DateCollected { get; set; }
        public string Doctor { get; set; }
        public string RegisterBranchCode { get; set; }
        public string RegisterBranch { get; set; }
        /// <summary>
        /// Unlike BloodTestResult, there is no Used flag and there are no review fields.
        /// ExpiredDate and Status are both stored exactly as given.
        /// </summary>
        public DateTime ExpiredDate { get; set; }
    }

    /// <summary>A hepatitis B antibody check (乙肝抗体) of an archive.</summary>
    public class HBsAgAntibodyRecord
    {
        public Guid Id { get; set; }
        public Guid ArchiveId { get; set; }
        public DateTime CheckDate { get; set; }
        public HBsAgRecordResultEnum HBsAgAntibodyResult { get; set; }
        public DateTime Created { get; set; }
        public DateTime Updated { get; set; }
    }

    /// <summary>A cholesterol, uric acid and blood lipid test (TCU) of an archive.</summary>
    public class TCUTest
    {
        public Guid Id { get; set; }
        public Guid ArchiveId { get; set; }
        /// <summary>
        /// RegistrationId is nullable, so a TCU test can be stored against an archive with no
        /// registration.
        /// </summary>
        public Guid? RegistrationId { get; set; }
        public DateTime PlasmaTime { get; set; }
        /// <summary>
        /// Holds three value/verdict pairs, Dgc, Ns and Xz, each a decimal reading with a
        /// TCUItemTesult result.
        /// </summary>
        public decimal DgcValue { get; set; }
        public TCUItemTesult DgcResult { get; set; }
        public decimal NsValue { get; set; }
        public TCUItemTesult NsResult { get; set; }
        public decimal XzValue { get; set; }
        public TCUItemTesult XzResult { get; set; }
        public DateTime Created { get; set; }
        /// <summary>
        /// Updated is nullable here, unlike most entities, so a row that was never updated can hold
        /// null.
        /// </summary>
        public DateTime? Updated { get; set; }
    }

    /// <summary>A hepatitis B vaccination (乙肝注射) of an archive.</summary>
    public class HBsAgAntibodyInject
    {
        public Guid Id { get; set; }
        public Guid ArchiveId { get; set; }
        public HBsAgAntibodyImmunityType Type { get; set; }
        public VaccineType VaccineName { get; set; }
        public int InjectTimes { get; set; }
        /// <summary>
        /// Dose is a float and its unit is a free-text string, so a dose only means something when
        /// read together with Unit.
        /// </summary>
        public float Dose { get; set; }
        public string Unit { get; set; }
        public string VaccineBatch { get; set; }
        public string Producer { get; set; }
        /// <summary>
        /// The vaccine's ExpiredDate is nullable, while InjectDate is required.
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

    /// <summary>A biological response (生物反应) of an archive.</summary>
    public class BiologicalResponse
    {
        public Guid Id { get; set; }
        public Guid ArchiveId { get; set; }
        public BiologicalResponseEnum ResponseType { get; set; }
        public DateTime ResponseDate { get; set; }
        /// <summary>
        /// The creator is named twice, as text in Creator and as a Guid in CreatorId. There is a
        /// Created field but no Updated field.
        /// </summary>
        public string Creator { get; set; }
        public Guid CreatorId { get; set; }
        public DateTime Created { get; set; }
    }
}
