using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Text.RegularExpressions;

namespace CALNELIA.Service.Report
{
    public partial interface IReportDataService
    {
        IList<dynamic> GetReportData(string sql);
        IList<string> GetTableColumnData(string dbName, string tableName, string columnName);
    }

    public partial class ReportDataService : ServiceBase, IReportDataService
    {
        private static readonly Regex Identifier = new Regex(@"^[A-Za-z_][A-Za-z0-9_]*$");

        public ReportDataService(Guid userId) : base(userId) { }

        /// <summary>
        /// Runs report SQL taken from the configuration (e.g. the DashboardReport group) and returns one
        /// ExpandoObject per row (cast it to IDictionary&lt;string, object&gt;). DBNull becomes null and
        /// integers that fit into Int32 become int, as SQL Server would give them.
        /// </summary>
        public IList<dynamic> GetReportData(string sql)
        {
            var rows = new List<dynamic>();
            using (var db = NewContext())
            {
                var connection = db.Database.Connection;
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = sql;
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            IDictionary<string, object> row = new ExpandoObject();
                            for (var i = 0; i < reader.FieldCount; i++)
                            {
                                var value = reader.IsDBNull(i) ? null : reader.GetValue(i);
                                if (value is long l && l >= int.MinValue && l <= int.MaxValue) value = (int)l;
                                row[reader.GetName(i)] = value;
                            }
                            rows.Add(row);
                        }
                    }
                }
            }
            return rows;
        }

        /// <summary>
        /// The distinct non-empty values of a column ("db.table.column" in the configuration). Table and
        /// column must be plain identifiers; they are quoted into the SQL, the database name is the one
        /// PowerContext opens.
        /// </summary>
        public IList<string> GetTableColumnData(string dbName, string tableName, string columnName)
        {
            if (!Identifier.IsMatch(dbName ?? "") || !Identifier.IsMatch(tableName ?? "") || !Identifier.IsMatch(columnName ?? ""))
                return new List<string>();
            var sql = $"SELECT DISTINCT \"{columnName}\" AS Value FROM \"{tableName}\" WHERE \"{columnName}\" IS NOT NULL ORDER BY 1";
            return GetReportData(sql).Select(r => Convert.ToString(((IDictionary<string, object>)r)["Value"]))
                .Where(v => !string.IsNullOrEmpty(v)).ToList();
        }
    }
}
