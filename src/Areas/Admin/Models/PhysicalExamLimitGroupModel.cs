/*
 * Pairs a PhysicalExamLimitEnum value with its description as Name; Index leaves Limits null,
 * while Edit fills it.
 */
using System.Collections.Generic;
using CALNELIA.Utility.Enum;

namespace CALNELIA.Web.Areas.Admin.Models
{
    public class PhysicalExamLimitGroupModel
    {
        public string Name { get; set; }

        public PhysicalExamLimitEnum Enum { get; set; }

        public IList<PhysicalExamLimitModel> Limits { get; set; }
    }
}
