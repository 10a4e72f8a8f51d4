/*
 * Turns report and condition DTO sequences into page-model lists. Each item is copied by matching
 * property names through Copy, and a null sequence throws.
 */
using System.Collections.Generic;
using System.Linq;
using CALNELIA.DTO;
using CALNELIA.Web.Areas.Report.Models;

namespace CALNELIA.Web.Models
{
    public static partial class ModelTransfer
    {
        public static IList<ReportModel> ReportTransfer(IEnumerable<ReportDTO> dtos) => dtos.Select(Copy<ReportModel>).ToList();

        public static IList<ConditionModel> ConditionTransfer(IEnumerable<ConditionDTO> dtos) => dtos.Select(Copy<ConditionModel>).ToList();
    }
}
