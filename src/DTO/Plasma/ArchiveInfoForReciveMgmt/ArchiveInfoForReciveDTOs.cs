/*
 * A flat view of one sample at reception. It copies the donor's name, code and plasma card beside
 * the sample numbers and type, with who received it.
 */
using System;
using CALNELIA.Utility.Enum;

namespace CALNELIA.DTO.Plasma.ArchiveInfoForReciveMgmt
{
    /// <summary>A sample received or refused, with its donor.</summary>
    public class ArchiveInfoForReciveDTO
    {
        public Guid SampleId { get; set; }
        public string SupplyNum { get; set; }
        public string SampleNum { get; set; }
        public SampleTypeEnum SampleType { get; set; }
        public string Name { get; set; }
        public string Code { get; set; }
        public string PlasmaCard { get; set; }
        public string Receiver { get; set; }
        /// <summary>
        /// ReceiveDate is nullable, so a sample without a reception keeps null there, while
        /// RejectedReason carries the refusal text.
        /// </summary>
        public DateTime? ReceiveDate { get; set; }
        public string RejectedReason { get; set; }
    }
}
