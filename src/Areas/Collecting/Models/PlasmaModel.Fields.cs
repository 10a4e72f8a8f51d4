/*
 * Declares the data half of the partial PlasmaModel: one plasma record with its collection,
 * reweighing, packing, payment, test and status details, plus the registration, blood test result
 * and collecting reaction it links to. The other part, in PlasmaModel.cs, adds the ModelBase base
 * class and two editing switches.
 */
using System;
using CALNELIA.Utility;
using CALNELIA.Utility.Enum;

namespace CALNELIA.Web.Areas.Collecting.Models
{
    public partial class PlasmaModel
    {
        public Web.Areas.Regist.Models.RegistrationModel Registration { get; set; }
        public Web.Areas.BloodTest.Models.BloodTestResultModel BloodTestResult { get; set; }
        public string SupplySn { get; set; }
        /// <summary>
        /// Volumes and dosage figures are plain floats, so they default to 0 when not set.
        /// </summary>
        public float CollectedVolume { get; set; }
        public float ReweightVolume { get; set; }
        public DateTime Created { get; set; }
        public DateTime DateCollected { get; set; }
        public string Creator { get; set; }
        public string CollectedBranchCode { get; set; }
        public string CollectedBranch { get; set; }
        public float AnticoagulantDosage { get; set; }
        public float ExtracorporealCirculationBloodVolume { get; set; }
        public float CirculationTimes { get; set; }
        public string AnticoagulantBatch { get; set; }
        public string SuppliesBatch { get; set; }
        /// <summary>
        /// ReweightDate is nullable, unlike Created and DateCollected, so a record can exist with
        /// no reweigh date.
        /// </summary>
        public DateTime? ReweightDate { get; set; }
        public string ReweightOperator { get; set; }
        public string ReweightBranchCode { get; set; }
        public DateTime ExpiredDate { get; set; }
        public int PlasmaType { get; set; }
        /// <summary>
        /// IsPaid is a plain flag and PaidDate beside it is nullable. IsOnlinePaid below is a
        /// separate flag.
        /// </summary>
        public bool IsPaid { get; set; }
        public DateTime? PaidDate { get; set; }
        public BloodLocationEnum BloodLocation { get; set; }
        public BloodStatusEnum BloodStatus { get; set; }
        public DateTime Updated { get; set; }
        /// <summary>
        /// QuarantineStatus and TestResult share TestValidationResultEnum but are stored
        /// separately.
        /// </summary>
        public TestValidationResultEnum QuarantineStatus { get; set; }
        public TestValidationResultEnum TestResult { get; set; }
        /// <summary>
        /// BloodTestResultId and PackageId are nullable, so a plasma record can have no linked test
        /// result or package.
        /// </summary>
        public Guid? BloodTestResultId { get; set; }
        public Guid? PackageId { get; set; }
        /// <summary>
        /// PackNum is a string here but an int? on ScrapPlasmaModel, so copying between them needs
        /// a conversion.
        /// </summary>
        public string PackNum { get; set; }
        public bool Deleted { get; set; }
        public DateTime? PackDate { get; set; }
        public string Packer { get; set; }
        public string ReweightBranch { get; set; }
        public int? PackageOrderNum { get; set; }
        public string MachineNum { get; set; }
        /// <summary>
        /// StartTime, EndTime and PlasmaDuration are all nullable and are set independently of one
        /// another.
        /// </summary>
        public DateTime? StartTime { get; set; }
        public DateTime? EndTime { get; set; }
        public float? PlasmaDuration { get; set; }

        public PhysicalExamination.Models.CollectingReactionModel CollectingReaction { get; set; }

        /// <summary>
        /// 是否已经线上缴费
        /// </summary>
        public bool IsOnlinePaid { get; set; }

        /// <summary>
        /// 打包扫码时间
        /// </summary>
        public DateTime? ScanTime { get; set; }
    }
}
