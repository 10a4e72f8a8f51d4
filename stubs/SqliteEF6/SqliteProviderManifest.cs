// Stand-in: EF6 provider for SQLite (database stand-in; SQL Server can't run here).
using System;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Metadata.Edm;
using System.IO;
using System.Linq;
using System.Xml;

namespace CALNELIA.Stubs.SqliteEF6
{
    public sealed class SqliteProviderManifest : DbXmlEnabledProviderManifest
    {
        public const string Token = "SQLite3";
        static readonly (string Name, PrimitiveTypeKind Kind)[] Types =
        {
            ("bit", PrimitiveTypeKind.Boolean), ("tinyint", PrimitiveTypeKind.Byte), ("smallint", PrimitiveTypeKind.Int16),
            ("int", PrimitiveTypeKind.Int32), ("bigint", PrimitiveTypeKind.Int64), ("integer", PrimitiveTypeKind.Int64),
            ("real", PrimitiveTypeKind.Single), ("float", PrimitiveTypeKind.Double), ("double", PrimitiveTypeKind.Double),
            ("decimal", PrimitiveTypeKind.Decimal), ("numeric", PrimitiveTypeKind.Decimal), ("money", PrimitiveTypeKind.Decimal), ("smallmoney", PrimitiveTypeKind.Decimal),
            ("datetime", PrimitiveTypeKind.DateTime), ("datetime2", PrimitiveTypeKind.DateTime), ("date", PrimitiveTypeKind.DateTime), ("smalldatetime", PrimitiveTypeKind.DateTime),
            ("uniqueidentifier", PrimitiveTypeKind.Guid),
            ("nvarchar", PrimitiveTypeKind.String), ("varchar", PrimitiveTypeKind.String), ("nchar", PrimitiveTypeKind.String), ("char", PrimitiveTypeKind.String),
            ("text", PrimitiveTypeKind.String), ("ntext", PrimitiveTypeKind.String), ("xml", PrimitiveTypeKind.String),
            ("blob", PrimitiveTypeKind.Binary), ("varbinary", PrimitiveTypeKind.Binary), ("binary", PrimitiveTypeKind.Binary), ("image", PrimitiveTypeKind.Binary),
            ("timestamp", PrimitiveTypeKind.Binary), ("rowversion", PrimitiveTypeKind.Binary),
        };

        public static readonly SqliteProviderManifest Instance = new SqliteProviderManifest();

        public SqliteProviderManifest() : base(XmlReader.Create(new StringReader(BuildXml()))) { }

        static string BuildXml()
        {
            string Facets(PrimitiveTypeKind k) =>
                k == PrimitiveTypeKind.String ? "<FacetDescriptions><MaxLength Minimum=\"1\" Maximum=\"2147483647\" DefaultValue=\"2147483647\" Constant=\"false\"/><Unicode DefaultValue=\"true\" Constant=\"false\"/><FixedLength DefaultValue=\"false\" Constant=\"false\"/></FacetDescriptions>"
                : k == PrimitiveTypeKind.Binary ? "<FacetDescriptions><MaxLength Minimum=\"1\" Maximum=\"2147483647\" DefaultValue=\"2147483647\" Constant=\"false\"/><FixedLength DefaultValue=\"false\" Constant=\"false\"/></FacetDescriptions>"
                : k == PrimitiveTypeKind.Decimal ? "<FacetDescriptions><Precision Minimum=\"1\" Maximum=\"38\" DefaultValue=\"18\" Constant=\"false\"/><Scale Minimum=\"0\" Maximum=\"38\" DefaultValue=\"2\" Constant=\"false\"/></FacetDescriptions>"
                : k == PrimitiveTypeKind.DateTime ? "<FacetDescriptions><Precision Minimum=\"0\" Maximum=\"7\" DefaultValue=\"7\" Constant=\"false\"/></FacetDescriptions>"
                : "";
            return "<ProviderManifest Namespace=\"SQLite\" xmlns=\"http://schemas.microsoft.com/ado/2006/04/edm/providermanifest\"><Types>"
                + string.Concat(Types.Select(t => $"<Type Name=\"{t.Name}\" PrimitiveTypeKind=\"{t.Kind}\">{Facets(t.Kind)}</Type>"))
                + "</Types><Functions/></ProviderManifest>";
        }

        /// <summary>
        /// No store schema information is given, so schema reading has nothing to work from here,
        /// unlike the SQL Server provider manifest, which supplies those definitions.
        /// </summary>
        protected override XmlReader GetDbInformation(string informationType) => null;

        public override bool SupportsEscapingLikeArgument(out char escapeCharacter)
        {
            escapeCharacter = '~';
            return true;
        }

        public override string EscapeLikeArgument(string argument) => argument.Replace("~", "~~").Replace("%", "~%").Replace("_", "~_");

        public override TypeUsage GetEdmType(TypeUsage storeType)
        {
            var name = storeType.EdmType.Name.ToLowerInvariant();
            var kind = Types.FirstOrDefault(t => t.Name == name).Name != null ? Types.First(t => t.Name == name).Kind
                : throw new NotSupportedException("SQLite provider: unknown store type " + name);
            var edm = PrimitiveType.GetEdmPrimitiveType(kind);
            switch (kind)
            {
                case PrimitiveTypeKind.String:
                    return MaxLength(storeType) is int len
                        ? TypeUsage.CreateStringTypeUsage(edm, true, name == "nchar" || name == "char", len)
                        : TypeUsage.CreateStringTypeUsage(edm, true, false);
                case PrimitiveTypeKind.Binary:
                    return MaxLength(storeType) is int blen ? TypeUsage.CreateBinaryTypeUsage(edm, name == "binary", blen) : TypeUsage.CreateBinaryTypeUsage(edm, false);
                case PrimitiveTypeKind.Decimal:
                    return TypeUsage.CreateDecimalTypeUsage(edm, Facet(storeType, "Precision", (byte)18), Facet(storeType, "Scale", (byte)2));
                case PrimitiveTypeKind.DateTime:
                    return TypeUsage.CreateDateTimeTypeUsage(edm, null);
                default:
                    return TypeUsage.CreateDefaultTypeUsage(edm);
            }
        }

        public override TypeUsage GetStoreType(TypeUsage edmType)
        {
            var kind = (edmType.EdmType as PrimitiveType)?.PrimitiveTypeKind
                ?? throw new NotSupportedException("SQLite provider: no store type for " + edmType.EdmType.FullName);
            string name;
            switch (kind)
            {
                case PrimitiveTypeKind.Boolean: name = "bit"; break;
                case PrimitiveTypeKind.Byte: name = "tinyint"; break;
                case PrimitiveTypeKind.SByte: case PrimitiveTypeKind.Int16: name = "smallint"; break;
                case PrimitiveTypeKind.Int32: name = "int"; break;
                case PrimitiveTypeKind.Int64: name = "bigint"; break;
                case PrimitiveTypeKind.Single: name = "real"; break;
                case PrimitiveTypeKind.Double: name = "float"; break;
                case PrimitiveTypeKind.Decimal: name = "decimal"; break;
                case PrimitiveTypeKind.DateTime: name = "datetime"; break;
                case PrimitiveTypeKind.Guid: name = "uniqueidentifier"; break;
                // Every string becomes nvarchar with Unicode on and fixed length off, whatever the
                // EDM facets say. EF6's SQL Server provider instead gives varchar or nchar when
                // those facets ask for it.
                case PrimitiveTypeKind.String: name = "nvarchar"; break;
                case PrimitiveTypeKind.Binary: name = "blob"; break;
                // Time, DateTimeOffset and spatial kinds throw here, while the SQL Server provider
                // maps them to time, datetimeoffset, geography and geometry.
                default: throw new NotSupportedException("SQLite provider: type " + kind + " is not supported");
            }
            var store = StoreTypeNameToStorePrimitiveType[name];
            switch (kind)
            {
                case PrimitiveTypeKind.String:
                    return MaxLength(edmType) is int len ? TypeUsage.CreateStringTypeUsage(store, true, false, len) : TypeUsage.CreateStringTypeUsage(store, true, false);
                case PrimitiveTypeKind.Binary:
                    return MaxLength(edmType) is int blen ? TypeUsage.CreateBinaryTypeUsage(store, false, blen) : TypeUsage.CreateBinaryTypeUsage(store, false);
                case PrimitiveTypeKind.Decimal:
                    return TypeUsage.CreateDecimalTypeUsage(store, Facet(edmType, "Precision", (byte)18), Facet(edmType, "Scale", (byte)2));
                default:
                    return TypeUsage.CreateDefaultTypeUsage(store);
            }
        }

        static int? MaxLength(TypeUsage t) =>
            t.Facets.TryGetValue("MaxLength", false, out var f) && !f.IsUnbounded && f.Value is int i && i < int.MaxValue ? i : (int?)null;

        static byte Facet(TypeUsage t, string name, byte fallback) =>
            t.Facets.TryGetValue(name, false, out var f) && f.Value is byte b ? b : fallback;
    }
}
