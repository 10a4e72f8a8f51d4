// Stand-in: EF6 provider for SQLite (database stand-in; SQL Server can't run here).
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Infrastructure.Annotations;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Text;

namespace CALNELIA.Stubs.SqliteEF6
{
    public sealed class SqliteProviderServices : DbProviderServices
    {
        public const string ProviderInvariantName = "System.Data.SQLite";
        public static readonly SqliteProviderServices Instance = new SqliteProviderServices();

        static SqliteProviderServices() => SQLiteFunction.RegisterFunction(typeof(SqliteReverseFunction));

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
        {
            var command = new SQLiteCommand(SqliteSqlGenerator.Generate(commandTree, out var parameters));
            foreach (var p in commandTree.Parameters)
                command.Parameters.Add(new SQLiteParameter(p.Key, DbTypeOf(p.Value)));
            command.Parameters.AddRange(parameters.ToArray());
            return new Definition(command);
        }

        sealed class Definition : DbCommandDefinition
        {
            readonly SQLiteCommand _prototype;
            public Definition(SQLiteCommand prototype) { _prototype = prototype; }

            public override DbCommand CreateCommand()
            {
                var n = new SQLiteCommand(_prototype.CommandText);
                foreach (SQLiteParameter p in _prototype.Parameters)
                    n.Parameters.Add(new SQLiteParameter(p.ParameterName, p.DbType) { Value = p.Value, Direction = p.Direction, IsNullable = p.IsNullable });
                return n;
            }
        }

        static DbType DbTypeOf(TypeUsage t)
        {
            switch ((t.EdmType as PrimitiveType)?.PrimitiveTypeKind)
            {
                case PrimitiveTypeKind.Boolean: return DbType.Boolean;
                case PrimitiveTypeKind.Byte: return DbType.Byte;
                case PrimitiveTypeKind.Int16: return DbType.Int16;
                case PrimitiveTypeKind.Int32: return DbType.Int32;
                case PrimitiveTypeKind.Int64: return DbType.Int64;
                // Single, Double and Decimal parameters are all bound as Double here, so decimal
                // values lose exact precision. The SQL Server provider of EF6 binds decimals as
                // decimal.
                case PrimitiveTypeKind.Single: case PrimitiveTypeKind.Double: case PrimitiveTypeKind.Decimal: return DbType.Double;
                case PrimitiveTypeKind.Binary: return DbType.Binary;
                case null: return DbType.Object;
                default: return DbType.String;
            }
        }

        protected override void SetDbParameterValue(DbParameter parameter, TypeUsage parameterType, object value) => SqliteStore.SetValue(parameter, value);

        /// <summary>
        /// The token is fixed and the connection is never opened. The SQL Server provider of EF6
        /// instead reads the server version from the connection to choose its token.
        /// </summary>
        protected override string GetDbProviderManifestToken(DbConnection connection) => SqliteProviderManifest.Token;

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken) => SqliteProviderManifest.Instance;

        protected override string DbCreateDatabaseScript(string providerManifestToken, StoreItemCollection storeItemCollection) => SqliteDdl.Script(storeItemCollection);

        protected override void DbCreateDatabase(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection)
        {
            var path = SqliteStore.FilePath(connection);
            var dir = path == null ? null : Path.GetDirectoryName(Path.GetFullPath(path));
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            Run(connection, commandTimeout, SqliteDdl.Script(storeItemCollection), c => c.ExecuteNonQuery());
        }

        protected override bool DbDatabaseExists(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection)
        {
            var path = SqliteStore.FilePath(connection);
            if (path != null && !File.Exists(path)) return false;
            // A database file that exists but holds no table counts as missing here, so the
            // database is reported absent until a table is created. The SQL Server provider of EF6
            // looks up the database itself rather than counting its tables.
            return Convert.ToInt64(Run(connection, commandTimeout, "SELECT count(*) FROM sqlite_master WHERE type = 'table'", c => c.ExecuteScalar())) > 0;
        }

        protected override void DbDeleteDatabase(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection)
        {
            var path = SqliteStore.FilePath(connection);
            if (connection.State != ConnectionState.Closed) connection.Close();
            if (path == null) return;
            SQLiteConnection.ClearAllPools();
            GC.Collect();
            GC.WaitForPendingFinalizers();
            foreach (var f in new[] { path, path + "-journal", path + "-wal", path + "-shm" })
                if (File.Exists(f)) File.Delete(f);
        }

        static object Run(DbConnection connection, int? timeout, string sql, Func<DbCommand, object> action)
        {
            var opened = connection.State == ConnectionState.Closed;
            if (opened)
            {
                connection.ConnectionString = SqliteStore.NormalizeConnectionString(connection.ConnectionString);
                connection.Open();
            }
            try
            {
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = sql;
                    if (timeout.HasValue) command.CommandTimeout = timeout.Value;
                    return action(command);
                }
            }
            finally { if (opened) connection.Close(); }
        }
    }

    internal static class SqliteDdl
    {
        const string IndexAnnotation = "http://schemas.microsoft.com/ado/2013/11/edm/customannotation:Index";

        public static string Q(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";

        public static string Table(EntitySetBase set) => set.Table ?? set.Name;

        public static string Script(StoreItemCollection items)
        {
            var sb = new StringBuilder();
            var container = items.GetItems<EntityContainer>().Single();
            var constraints = container.BaseEntitySets.OfType<AssociationSet>()
                .SelectMany(a => a.ElementType.ReferentialConstraints.Select(c => (Set: a, C: c))).ToList();
            var indexes = new List<(string Table, string Name, bool Unique, string[] Columns)>();
            foreach (var set in container.BaseEntitySets.OfType<EntitySet>())
            {
                var type = set.ElementType;
                var table = Table(set);
                var keys = type.KeyMembers.Cast<EdmProperty>().ToList();
                var rowidKey = keys.Count == 1 && keys[0].StoreGeneratedPattern == StoreGeneratedPattern.Identity
                    && (keys[0].PrimitiveType.PrimitiveTypeKind == PrimitiveTypeKind.Int32 || keys[0].PrimitiveType.PrimitiveTypeKind == PrimitiveTypeKind.Int64
                        || keys[0].PrimitiveType.PrimitiveTypeKind == PrimitiveTypeKind.Int16);
                var lines = type.Properties.Select(p => Column(p, rowidKey && p == keys[0])).ToList();
                if (!rowidKey) lines.Add("PRIMARY KEY (" + string.Join(", ", keys.Select(k => Q(k.Name))) + ")");
                foreach (var (aset, c) in constraints.Where(x => x.Set.AssociationSetEnds[x.C.ToRole.Name].EntitySet == set))
                {
                    var principal = aset.AssociationSetEnds[c.FromRole.Name].EntitySet;
                    lines.Add("FOREIGN KEY (" + string.Join(", ", c.ToProperties.Select(p => Q(p.Name))) + ") REFERENCES " + Q(Table(principal))
                        + " (" + string.Join(", ", c.FromProperties.Select(p => Q(p.Name))) + ")"
                        + (((AssociationEndMember)c.FromRole).DeleteBehavior == OperationAction.Cascade ? " ON DELETE CASCADE" : ""));
                    indexes.Add((table, "IX_" + table + "_" + string.Join("_", c.ToProperties.Select(p => p.Name)), false, c.ToProperties.Select(p => p.Name).ToArray()));
                }
                sb.Append("CREATE TABLE IF NOT EXISTS ").Append(Q(table)).Append(" (\n  ").Append(string.Join(",\n  ", lines)).Append("\n);\n");
                indexes.AddRange(type.Properties
                    .SelectMany(p => p.MetadataProperties.Where(m => m.Name == IndexAnnotation).Select(m => m.Value).OfType<IndexAnnotation>()
                        .SelectMany(a => a.Indexes).Select(i => (Prop: p.Name, Index: i)))
                    .GroupBy(x => x.Index.Name ?? "IX_" + x.Prop)
                    .Select(g => (table, table + "_" + g.Key, g.Any(x => x.Index.IsUniqueConfigured && x.Index.IsUnique),
                        g.OrderBy(x => x.Index.Order).Select(x => x.Prop).ToArray())));
            }
            foreach (var ix in indexes.GroupBy(i => i.Table + "|" + string.Join(",", i.Columns)).Select(g => g.OrderByDescending(i => i.Unique).First()))
                sb.Append("CREATE ").Append(ix.Unique ? "UNIQUE " : "").Append("INDEX IF NOT EXISTS ").Append(Q(ix.Name)).Append(" ON ").Append(Q(ix.Table))
                    .Append(" (").Append(string.Join(", ", ix.Columns.Select(Q))).Append(");\n");
            return sb.ToString();
        }

        static string Column(EdmProperty p, bool rowidKey)
        {
            if (rowidKey) return Q(p.Name) + " INTEGER PRIMARY KEY AUTOINCREMENT";
            var type = p.TypeName;
            if (p.MaxLength is int len && !p.IsMaxLength && (p.PrimitiveType.PrimitiveTypeKind == PrimitiveTypeKind.String)) type += "(" + len + ")";
            if (p.PrimitiveType.PrimitiveTypeKind == PrimitiveTypeKind.Decimal && p.Precision is byte pr) type += "(" + pr + "," + (p.Scale ?? 0) + ")";
            var sb = new StringBuilder(Q(p.Name) + " " + type);
            if (!p.Nullable) sb.Append(" NOT NULL");
            if (p.PrimitiveType.PrimitiveTypeKind == PrimitiveTypeKind.String) sb.Append(" COLLATE NOCASE");
            if (p.StoreGeneratedPattern != StoreGeneratedPattern.None)
            {
                if (p.PrimitiveType.PrimitiveTypeKind == PrimitiveTypeKind.Guid) sb.Append(" DEFAULT (" + SqliteSqlGenerator.NewGuidSql + ")");
                else if (p.PrimitiveType.PrimitiveTypeKind == PrimitiveTypeKind.Binary) sb.Append(" DEFAULT (randomblob(8))");
                else if (p.PrimitiveType.PrimitiveTypeKind == PrimitiveTypeKind.DateTime) sb.Append(" DEFAULT (" + SqliteSqlGenerator.NowSql(true) + ")");
            }
            return sb.ToString();
        }
    }
}
