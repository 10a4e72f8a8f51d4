/*
 * Request parameters for a collecting-record report: a plasma card, a supply number list held as
 * one string, a page number, a report type and a template switch.
 */
using CALNELIA.Utility.Enum;

namespace CALNELIA.Web.Areas.Regist.Models
{
    public class CollectingRecordReportModel
    {
        public string PlasmaCard { get; set; }
        public string SupplyNumList { get; set; }
        public int Page { get; set; }
        public CollectingRecordReportType Type { get; set; }

        public bool IsNewTemplate { get; set; }
    }
}
