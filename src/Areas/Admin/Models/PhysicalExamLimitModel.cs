/*
 * View model for one limit row, copied field by field to and from PhysicalExamLimitDTO by the
 * limits controller.
 */
using System;
using CALNELIA.Utility.Enum;

namespace CALNELIA.Web.Areas.Admin.Models
{
    public class PhysicalExamLimitModel
    {
        public Guid Id { get; set; }

        /// <summary>
        /// ItemName holds the group enum, and Add also uses it as the redirect target.
        /// </summary>
        public PhysicalExamLimitEnum ItemName { get; set; }

        public GenderEnum Gender { get; set; }

        public int MinAgeMonth { get; set; }

        public int MaxAgeMonth { get; set; }

        public float MinValue { get; set; }

        public float MaxValue { get; set; }

        public PhysicalExamConclusitonEnum ContrelFlag { get; set; }

        public PhysicalExamConclusitonEnum OverContrelFlag { get; set; }

        public DateTime Updated { get; set; }
    }
}
