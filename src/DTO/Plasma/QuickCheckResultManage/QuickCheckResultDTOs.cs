/*
 * Holds one quick-check result for a blood sample. The sample is named by SampleId and Sample. The
 * result holds a blood type, three NormalOrNotEnum values, four TestItemResultEnum values and one
 * TestItemOrNotEnum, each paired with its detection method, plus an overall TestResultEnum Result.
 */
using System;
using CALNELIA.DTO.Plasma.BloodSampleMgmt;
using CALNELIA.Utility.Enum;

namespace CALNELIA.DTO.Plasma.QuickCheckResultManage
{
    public class QuickCheckResultDto
    {
        public Guid Id { get; set; }
        public Guid SampleId { get; set; }
        public AvailableOrNotEnum Status { get; set; }
        /// <summary>
        /// A plain enum here, while ArchiveDTO.BloodType is nullable, so an unset value reads as
        /// the enum's zero member.
        /// </summary>
        public BloodTypeEnum BloodType { get; set; }
        public NormalOrNotEnum HB { get; set; }
        public NormalOrNotEnum ALT { get; set; }
        public NormalOrNotEnum TP { get; set; }
        public TestItemResultEnum HBsAg { get; set; }
        public TestItemResultEnum HCVAb { get; set; }
        public TestItemResultEnum HIVAb { get; set; }
        public TestItemResultEnum Syphilis { get; set; }
        public TestItemOrNotEnum HBsAb { get; set; }
        /// <summary>
        /// Its own field, not computed here from the item results, so a mapper must set it
        /// alongside them.
        /// </summary>
        public TestResultEnum Result { get; set; }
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
        /// Non-nullable, like the created and collected dates, so a result always carries some
        /// expiry date.
        /// </summary>
        public DateTime ExpiredDate { get; set; }
        public BloodSampleDTO Sample { get; set; }
        public BloodTestConsumablesDTO Consumables { get; set; }
    }
}
