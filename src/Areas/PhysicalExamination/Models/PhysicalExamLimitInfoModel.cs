/*
 * Holds physical exam limits in seven groups, each with a Has flag, a minimum, a maximum and a
 * PhysicalExamConclusitonEnum handler: weight, temperature, pulse, SBP, DBP, their difference, and
 * weight difference. Weight alone has a second handler, OverWeightHandler.
 */
using CALNELIA.Utility.Enum;

namespace CALNELIA.Web.Areas.PhysicalExamination.Models
{
    public class PhysicalExamLimitInfoModel
    {
        /// <summary>
        /// The Has flag is what marks a group as set; all floats default to 0, so Min and Max alone
        /// cannot show whether a limit was given.
        /// </summary>
        public bool HasWeightLimit { get; set; }
        public float MinWeight { get; set; }
        public float MaxWeight { get; set; }
        public PhysicalExamConclusitonEnum WeightHandler { get; set; }
        public PhysicalExamConclusitonEnum OverWeightHandler { get; set; }


        public bool HasTemperatureLimit { get; set; }
        public float MinTemperature { get; set; }
        public float MaxTemperature { get; set; }
        public PhysicalExamConclusitonEnum TemperatureHandler { get; set; }


        public bool HasPulseLimit { get; set; }
        public float MinPulse { get; set; }
        public float MaxPulse { get; set; }
        public PhysicalExamConclusitonEnum PulseHandler { get; set; }


        public bool HasSBPLimit { get; set; }
        public float MinSBP { get; set; }
        public float MaxSBP { get; set; }
        public PhysicalExamConclusitonEnum SBPHandler { get; set; }

        public bool HasDBPLimit { get; set; }
        public float MinDBP { get; set; }
        public float MaxDBP { get; set; }
        public PhysicalExamConclusitonEnum DBPHandler { get; set; }

        public bool HasDiffSBPAndDBPLimit { get; set; }
        public float MinDiffSBPAndDBP { get; set; }
        public float MaxDiffSBPAndDBP { get; set; }
        public PhysicalExamConclusitonEnum DiffSbpAndDbpHandler { get; set; }

        /// <summary>
        /// DiffWeight is a separate group from Weight, with its own range and handler.
        /// </summary>
        public bool HasDiffWeightLimit { get; set; }
        public float MinDiffWeight { get; set; }
        public float MaxDiffWeight { get; set; }
        public PhysicalExamConclusitonEnum DiffWeightHandler { get; set; }
    }
}
