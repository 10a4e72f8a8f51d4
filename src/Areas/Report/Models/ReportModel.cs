/*
 * Holds a report's key, title, group and sort position.
 */
using System.Web;

namespace CALNELIA.Web.Areas.Report.Models
{
    public class ReportModel
    {
        public string Key { get; set; }

        public string Title { get; set; }

        public string Group { get; set; }

        public int SortIndex { get; set; }    
    }
}
