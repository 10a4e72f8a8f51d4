/*
 * Holds one Spep check for a blood sample: its code, result enum, current and last numeric values,
 * check date, doctor and branch. It also carries the linked sample and archive, the supply serial
 * and a used flag.
 */
using CALNELIA.Utility.Enum;
using CALNELIA.Web.Areas.Regist.Models;
using CALNELIA.Web.Areas.Sampling.Models;
using CALNELIA.Web.Models;
using System;
using System.Web;

namespace CALNELIA.Web.Areas.BloodTest.Models
{
    public class BloodSpepModel : ModelBase
    {
        public string SpepCode { set; get; }
        public SpepResultEnum SpepResult { get; set; }
        public DateTime CheckDate { get; set; }
        public DateTime Created { get; set; }
        public DateTime Updated { get; set; }
        public string CheckDoc { set; get; }
        public string Creator { set; get; }
        public string CheckBranch { set; get; }
        public Guid SampleId { get; set; }
        public BloodSampleModel Sample { get; set; }
        public ArchiveModel Archive { get; set; }
        public string SupplySn { get; set; }
        /// <summary>
        /// Defaults to true, so a newly built instance reports a result until code sets it to
        /// false.
        /// </summary>
        public bool HasResult { get; set; } = true;
        public decimal SpepNum { get; set; }

        /// <summary>
        /// Backs LastSpepNum directly; the property applies no check or conversion.
        /// </summary>
        private decimal lastpepnum;

        public decimal LastSpepNum
        {
            get { return lastpepnum; }
            set { lastpepnum = value; }
        }
        public bool IsUsed { get; set; }

    }
}
