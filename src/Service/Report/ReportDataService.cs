using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Text.RegularExpressions;
using CALNELIA.DTO;

namespace CALNELIA.Service.Report
{
    public partial interface IReportDataService
    {
        IList<dynamic> GetReportData(string sql);
        IList<string> GetTableColumnData(string dbName, string tableName, string columnName);
        IList<ReportDTO> GetReportList(string group = null);
        IList<ConditionDTO> GetReportConditions(string key);
        IList<dynamic> GetReportData(string key, Dictionary<string, string> conditions);
        IList<dynamic> GetLabelReportData(string key, string para, string userName);
    }

    public partial class ReportDataService : ServiceBase, IReportDataService
    {
        private static readonly Regex Identifier = new Regex(@"^[A-Za-z_][A-Za-z0-9_]*$");
        // a string literal in a condition's expression, N'...' as the search writes it
        private static readonly Regex Literal = new Regex(@"(?<![\w'])N?'((?:[^']|'')*)'");

        public ReportDataService(Guid userId) : base(userId) { }

        /// <summary>
        /// Runs report SQL taken from the configuration (e.g. the DashboardReport group) and returns one
        /// ExpandoObject per row (cast it to IDictionary&lt;string, object&gt;). DBNull becomes null and
        /// integers that fit into Int32 become int, as SQL Server would give them.
        /// </summary>
        public IList<dynamic> GetReportData(string sql) => Query(sql, new Dictionary<string, object>());

        private IList<dynamic> Query(string sql, IDictionary<string, object> parameters)
        {
            var rows = new List<dynamic>();
            using (var db = NewContext())
            {
                var connection = db.Database.Connection;
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = sql;
                    foreach (var p in parameters)
                    {
                        var parameter = command.CreateParameter();
                        parameter.ParameterName = p.Key;
                        parameter.Value = p.Value ?? DBNull.Value;
                        command.Parameters.Add(parameter);
                    }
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

        /// <summary>The reports of the menu (those with a group), of one group when it is given.</summary>
        public IList<ReportDTO> GetReportList(string group = null)
        {
            using (var db = NewContext())
                return db.Reports.Where(r => r.Group != null && r.Group != "" && (group == null || r.Group == group))
                    .OrderBy(r => r.Group).ThenBy(r => r.SortIndex)
                    .Select(r => new ReportDTO { Key = r.Key, Title = r.Title, Group = r.Group, SortIndex = r.SortIndex }).ToList();
        }

        public IList<ConditionDTO> GetReportConditions(string key)
        {
            using (var db = NewContext())
                return (from c in db.ReportConditions
                        join r in db.Reports on c.ReportId equals r.Id
                        where r.Key == key
                        orderby c.Idx
                        select c).ToList().Select(c => c.CopyTo(new ConditionDTO())).ToList();
        }

        /// <summary>
        /// Runs the report with its conditions (placeholder to SQL expression, as the search makes them).
        /// A placeholder written in quotes in the report SQL ('{from}') stands for a value; the values and the
        /// expressions' string literals are handed to SQLite as parameters.
        /// </summary>
        public IList<dynamic> GetReportData(string key, Dictionary<string, string> conditions)
        {
            var sql = GetReportSql(key);
            if (sql == null) return new List<dynamic>();
            var parameters = new Dictionary<string, object>();
            Func<string, string> bind = value =>
            {
                var name = "@p" + parameters.Count;
                parameters[name] = value;
                return name;
            };
            foreach (var condition in conditions)
            {
                var value = condition.Value ?? "";
                if (sql.Contains("'" + condition.Key + "'")) sql = sql.Replace("'" + condition.Key + "'", bind(value));
                else if (sql.Contains(condition.Key)) sql = sql.Replace(condition.Key, Literal.Replace(value, m => bind(m.Groups[1].Value.Replace("''", "'"))));
            }
            return Query(sql, parameters);
        }

        /// <summary>The rows of a label report, whose SQL takes @para and the printing user's @userName.</summary>
        public IList<dynamic> GetLabelReportData(string key, string para, string userName)
        {
            var sql = GetReportSql(key);
            if (sql == null) return new List<dynamic>();
            return Query(sql, new Dictionary<string, object> { ["@para"] = para, ["@userName"] = userName });
        }
    }
}
