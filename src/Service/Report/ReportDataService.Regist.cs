using System.Linq;

namespace CALNELIA.Service.Report
{
    public partial interface IReportDataService
    {
        string GetReportSql(string key);
    }

    public partial class ReportDataService
    {
        /// <summary>The SQL of the report with the key (null when there is none).</summary>
        public string GetReportSql(string key)
        {
            using (var db = NewContext())
                return db.Reports.Where(r => r.Key == key).Select(r => r.Sql).FirstOrDefault();
        }
    }
}
