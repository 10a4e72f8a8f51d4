// Stand-in: EF6 provider for SQLite (database stand-in; SQL Server can't run here).
using System;
using System.Data;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Infrastructure.Interception;
using System.Data.SQLite;
using System.Globalization;
using System.IO;

namespace CALNELIA.Stubs.SqliteEF6
{
    public class SqliteDbConfiguration : DbConfiguration
    {
        public SqliteDbConfiguration()
        {
            SetProviderServices(SqliteProviderServices.ProviderInvariantName, SqliteProviderServices.Instance);
            SetProviderFactory(SqliteProviderServices.ProviderInvariantName, SQLiteFactory.Instance);
            SetProviderFactoryResolver(new SqliteFactoryResolver());
            SetDefaultConnectionFactory(new SqliteConnectionFactory());
            AddInterceptor(new SqliteInterceptor());
        }
    }

    public sealed class SqliteConnectionFactory : IDbConnectionFactory
    {
        /// <summary>
        /// A value without '=' is taken as a name and becomes a file, so "Shop" gives Data
        /// Source=|DataDirectory|/Shop.db. EF6's SQL Server connection factory would instead use
        /// the name as a database on the server.
        /// </summary>
        public DbConnection CreateConnection(string nameOrConnectionString) =>
            new SQLiteConnection(SqliteStore.NormalizeConnectionString(nameOrConnectionString.Contains("=")
                ? nameOrConnectionString : "Data Source=|DataDirectory|/" + nameOrConnectionString + ".db"));
    }

    internal sealed class SqliteFactoryResolver : IDbProviderFactoryResolver
    {
        public DbProviderFactory ResolveProviderFactory(DbConnection connection) =>
            connection is SQLiteConnection ? SQLiteFactory.Instance : DbProviderFactories.GetFactory(connection);
    }

    internal static class SqliteStore
    {
        public const string DateFormat = "yyyy-MM-dd HH:mm:ss.FFFFFFF";

        public static string NormalizeConnectionString(string cs)
        {
            if (string.IsNullOrEmpty(cs)) return cs;
            var b = new DbConnectionStringBuilder { ConnectionString = cs };
            foreach (var key in new[] { "Data Source", "DataSource" })
                if (b.TryGetValue(key, out var ds)) b[key] = ResolvePath(Convert.ToString(ds, CultureInfo.InvariantCulture));
            if (!b.ContainsKey("BinaryGUID")) b["BinaryGUID"] = "False";
            if (!b.ContainsKey("Foreign Keys")) b["Foreign Keys"] = "True";
            return b.ConnectionString;
        }

        public static string ResolvePath(string ds)
        {
            const string token = "|DataDirectory|";
            if (ds.StartsWith(token, StringComparison.OrdinalIgnoreCase))
            {
                var dir = AppDomain.CurrentDomain.GetData("DataDirectory") as string;
                if (string.IsNullOrEmpty(dir)) dir = Directory.GetCurrentDirectory();
                ds = Path.Combine(dir, ds.Substring(token.Length).TrimStart('/', '\\'));
            }
            return Path.DirectorySeparatorChar == '/' ? ds.Replace('\\', '/') : ds;
        }

        public static string FilePath(DbConnection connection)
        {
            var b = new DbConnectionStringBuilder { ConnectionString = NormalizeConnectionString(connection.ConnectionString) };
            var ds = b.TryGetValue("Data Source", out var v) || b.TryGetValue("DataSource", out v) ? Convert.ToString(v, CultureInfo.InvariantCulture) : null;
            return string.IsNullOrEmpty(ds) || ds.StartsWith(":memory:", StringComparison.OrdinalIgnoreCase) || ds.StartsWith("file:", StringComparison.OrdinalIgnoreCase) ? null : ds;
        }

        public static object ToStore(object value)
        {
            switch (value)
            {
                case Guid g: return g.ToString("D");
                // DateTime is stored as text in this fixed format, with trailing zero fractions
                // dropped, rather than as a native datetime value as on SQL Server.
                case DateTime d: return d.ToString(DateFormat, CultureInfo.InvariantCulture);
                case DateTimeOffset o: return o.ToString(DateFormat + "zzz", CultureInfo.InvariantCulture);
                // Decimals are stored as double, so values with more than about 15 significant
                // digits are rounded, unlike SQL Server's exact decimal columns.
                case decimal m: return (double)m;
                case Enum e: return Convert.ChangeType(e, Enum.GetUnderlyingType(e.GetType()), CultureInfo.InvariantCulture);
                default: return value;
            }
        }

        public static void SetValue(DbParameter p, object value)
        {
            var v = ToStore(value);
            if (v is string) p.DbType = DbType.String;
            else if (v is double) p.DbType = DbType.Double;
            p.Value = v ?? DBNull.Value;
        }

        public static void FixParameters(DbCommand command)
        {
            if (!(command is SQLiteCommand)) return;
            foreach (DbParameter p in command.Parameters)
                if (p.Value is Guid || p.Value is DateTime || p.Value is DateTimeOffset || p.Value is decimal || p.Value is Enum) SetValue(p, p.Value);
        }
    }

    internal sealed class SqliteInterceptor : DbCommandInterceptor, IDbConnectionInterceptor
    {
        public override void NonQueryExecuting(DbCommand command, DbCommandInterceptionContext<int> c) => SqliteStore.FixParameters(command);
        public override void ReaderExecuting(DbCommand command, DbCommandInterceptionContext<DbDataReader> c) => SqliteStore.FixParameters(command);
        public override void ScalarExecuting(DbCommand command, DbCommandInterceptionContext<object> c) => SqliteStore.FixParameters(command);

        public void Opening(DbConnection connection, DbConnectionInterceptionContext c)
        {
            if (!(connection is SQLiteConnection) || connection.State != ConnectionState.Closed) return;
            var cs = SqliteStore.NormalizeConnectionString(connection.ConnectionString);
            if (cs != connection.ConnectionString) connection.ConnectionString = cs;
        }

        public void BeginningTransaction(DbConnection connection, BeginTransactionInterceptionContext c) { }
        public void BeganTransaction(DbConnection connection, BeginTransactionInterceptionContext c) { }
        public void Closing(DbConnection connection, DbConnectionInterceptionContext c) { }
        public void Closed(DbConnection connection, DbConnectionInterceptionContext c) { }
        public void ConnectionStringGetting(DbConnection connection, DbConnectionInterceptionContext<string> c) { }
        public void ConnectionStringGot(DbConnection connection, DbConnectionInterceptionContext<string> c) { }
        public void ConnectionStringSetting(DbConnection connection, DbConnectionPropertyInterceptionContext<string> c) { }
        public void ConnectionStringSet(DbConnection connection, DbConnectionPropertyInterceptionContext<string> c) { }
        public void ConnectionTimeoutGetting(DbConnection connection, DbConnectionInterceptionContext<int> c) { }
        public void ConnectionTimeoutGot(DbConnection connection, DbConnectionInterceptionContext<int> c) { }
        public void DatabaseGetting(DbConnection connection, DbConnectionInterceptionContext<string> c) { }
        public void DatabaseGot(DbConnection connection, DbConnectionInterceptionContext<string> c) { }
        public void DataSourceGetting(DbConnection connection, DbConnectionInterceptionContext<string> c) { }
        public void DataSourceGot(DbConnection connection, DbConnectionInterceptionContext<string> c) { }
        public void Disposing(DbConnection connection, DbConnectionInterceptionContext c) { }
        public void Disposed(DbConnection connection, DbConnectionInterceptionContext c) { }
        public void EnlistingTransaction(DbConnection connection, EnlistTransactionInterceptionContext c) { }
        public void EnlistedTransaction(DbConnection connection, EnlistTransactionInterceptionContext c) { }
        public void Opened(DbConnection connection, DbConnectionInterceptionContext c) { }
        public void ServerVersionGetting(DbConnection connection, DbConnectionInterceptionContext<string> c) { }
        public void ServerVersionGot(DbConnection connection, DbConnectionInterceptionContext<string> c) { }
        public void StateGetting(DbConnection connection, DbConnectionInterceptionContext<ConnectionState> c) { }
        public void StateGot(DbConnection connection, DbConnectionInterceptionContext<ConnectionState> c) { }
    }
}
