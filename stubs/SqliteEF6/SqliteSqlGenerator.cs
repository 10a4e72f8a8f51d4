// Stand-in: EF6 provider for SQLite (database stand-in; SQL Server can't run here).
using System;
using System.Collections.Generic;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.SQLite;
using System.Globalization;
using System.Linq;
using System.Text;

namespace CALNELIA.Stubs.SqliteEF6
{
    [SQLiteFunction(Name = "reverse", Arguments = 1, FuncType = FunctionType.Scalar)]
    internal sealed class SqliteReverseFunction : SQLiteFunction
    {
        public override object Invoke(object[] args) => args[0] is string s ? new string(s.Reverse().ToArray()) : args[0];
    }

    internal sealed class SqliteSqlGenerator
    {
        public const string NewGuidSql = "lower(hex(randomblob(4)) || '-' || hex(randomblob(2)) || '-4' || substr(hex(randomblob(2)), 2) || '-' || substr('89ab', 1 + (abs(random()) % 4), 1) || substr(hex(randomblob(2)), 2) || '-' || hex(randomblob(6)))";
        public static string NowSql(bool local) => Norm("strftime('%Y-%m-%d %H:%M:%f', 'now'" + (local ? ", 'localtime')" : ")"));
        static string Norm(string date) => "rtrim(rtrim(" + date + ", '0'), '.')";
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        abstract class Shape { }
        sealed class ColumnShape : Shape { public string Alias; public string[] Path = new string[0]; }
        sealed class RecordShape : Shape { public Dictionary<string, Shape> Fields = new Dictionary<string, Shape>(); }

        sealed class Stmt
        {
            public string From, Where, GroupBy, OrderBy, Limit, Offset;
            public bool Distinct, IsJoin;
            public Shape Element;
            public TypeUsage ElementType;
            public List<KeyValuePair<string, string>> Columns;
            public bool Plain => Columns == null && Where == null && GroupBy == null && OrderBy == null && Limit == null && Offset == null && !Distinct;
            public bool Open => Columns == null && GroupBy == null && Limit == null && Offset == null && !Distinct;
        }

        readonly List<KeyValuePair<string, Shape>> _scope = new List<KeyValuePair<string, Shape>>();
        readonly List<SQLiteParameter> _parameters = new List<SQLiteParameter>();
        bool _dml;
        int _aliases;

        public static string Generate(DbCommandTree tree, out List<SQLiteParameter> parameters)
        {
            var g = new SqliteSqlGenerator();
            string sql;
            switch (tree)
            {
                case DbQueryCommandTree q: sql = g.ToSql(g.Translate(q.Query)); break;
                case DbInsertCommandTree i: g._dml = true; sql = g.Insert(i); break;
                case DbUpdateCommandTree u: g._dml = true; sql = g.Update(u); break;
                case DbDeleteCommandTree d: g._dml = true; sql = g.Delete(d); break;
                // Function command trees, which EF6 builds for stored procedures and mapped
                // functions, throw here. The SQL Server provider of EF6 turns them into procedure
                // or function calls.
                default: throw new NotSupportedException("SQLite provider: command tree " + tree.GetType().Name + " (stored procedures/functions) is not supported");
            }
            parameters = g._parameters;
            return sql;
        }

        static string Q(string name) => SqliteDdl.Q(name);
        static string ColName(IEnumerable<string> path) { var s = string.Join(".", path); return s.Length == 0 ? "_" : s; }
        static TypeUsage ElementTypeOf(DbExpression e) => ((CollectionType)e.ResultType.EdmType).TypeUsage;
        static bool IsScalar(TypeUsage t) => t.EdmType is PrimitiveType || t.EdmType is EnumType;
        static string[] Add(string[] a, IEnumerable<string> b) => a.Concat(b).ToArray();
        string NewAlias() => "t" + _aliases++;
        void Push(string name, Shape s) => _scope.Add(new KeyValuePair<string, Shape>(name, s));
        void Pop(int n = 1) => _scope.RemoveRange(_scope.Count - n, n);
        static NotSupportedException NotSupported(string what) => new NotSupportedException("SQLite provider: " + what + " is not supported");

        static IEnumerable<string[]> Leaves(TypeUsage t)
        {
            if (IsScalar(t)) return new[] { new string[0] };
            var st = t.EdmType as StructuralType ?? throw NotSupported("a value of type " + t.EdmType.FullName);
            var props = st is EntityType et ? et.Properties.AsEnumerable() : st.Members.OfType<EdmProperty>();
            return props.SelectMany(p => Leaves(p.TypeUsage).Select(l => Add(new[] { p.Name }, l)));
        }

        Shape Lookup(string name)
        {
            for (var i = _scope.Count - 1; i >= 0; i--) if (_scope[i].Key == name) return _scope[i].Value;
            throw new InvalidOperationException("SQLite provider: unbound variable " + name);
        }

        static string Resolve(Shape s, string[] path)
        {
            var i = 0;
            while (s is RecordShape r)
            {
                if (i >= path.Length) throw NotSupported("a structured value in a scalar position");
                s = r.Fields[path[i++]];
            }
            var c = (ColumnShape)s;
            return c.Alias + "." + Q(ColName(c.Path.Concat(path.Skip(i))));
        }

        bool TryPath(DbExpression e, out Shape root, out string[] path)
        {
            switch (e)
            {
                case DbVariableReferenceExpression v: root = Lookup(v.VariableName); path = new string[0]; return true;
                case DbPropertyExpression p when TryPath(p.Instance, out root, out var inner): path = Add(inner, new[] { p.Property.Name }); return true;
                default: root = null; path = null; return false;
            }
        }

        string ToSql(Stmt s, IList<string> names = null)
        {
            var cols = s.Columns ?? Leaves(s.ElementType).Select(p => new KeyValuePair<string, string>(ColName(p), Resolve(s.Element, p))).ToList();
            var sb = new StringBuilder("SELECT ");
            if (s.Distinct) sb.Append("DISTINCT ");
            sb.Append(string.Join(", ", cols.Select((c, i) => c.Value + " AS " + Q(names != null ? names[i] : c.Key))));
            if (s.From != null) sb.Append(" FROM ").Append(s.From);
            if (s.Where != null) sb.Append(" WHERE ").Append(s.Where);
            if (s.GroupBy != null) sb.Append(" GROUP BY ").Append(s.GroupBy);
            if (s.OrderBy != null) sb.Append(" ORDER BY ").Append(s.OrderBy);
            if (s.Limit != null || s.Offset != null) sb.Append(" LIMIT ").Append(s.Limit ?? "-1");
            if (s.Offset != null) sb.Append(" OFFSET ").Append(s.Offset);
            return sb.ToString();
        }

        Stmt Wrap(Stmt s)
        {
            var alias = NewAlias();
            return new Stmt { From = "(" + ToSql(s) + ") AS " + alias, Element = new ColumnShape { Alias = alias }, ElementType = s.ElementType };
        }

        Stmt Input(DbExpressionBinding b, Func<Stmt, bool> canMerge)
        {
            var s = Translate(b.Expression);
            if (!canMerge(s)) s = Wrap(s);
            Push(b.VariableName, s.Element);
            return s;
        }

        Stmt Translate(DbExpression e)
        {
            switch (e)
            {
                case DbScanExpression scan:
                {
                    var alias = NewAlias();
                    var from = scan.Target.DefiningQuery != null ? "(" + scan.Target.DefiningQuery + ")" : Q(SqliteDdl.Table(scan.Target));
                    return new Stmt { From = from + " AS " + alias, Element = new ColumnShape { Alias = alias }, ElementType = ElementTypeOf(e) };
                }
                case DbFilterExpression f:
                {
                    var s = Input(f.Input, x => x.Open);
                    s.Where = s.Where == null ? Sql(f.Predicate) : s.Where + " AND " + Sql(f.Predicate);
                    Pop();
                    return s;
                }
                case DbProjectExpression p:
                {
                    var s = Input(p.Input, x => x.Columns == null && !x.Distinct);
                    s.Columns = Expand(p.Projection).Select(c => new KeyValuePair<string, string>(ColName(c.Key), c.Value)).ToList();
                    Pop();
                    s.ElementType = ElementTypeOf(p);
                    s.Element = null;
                    return s;
                }
                case DbSortExpression so:
                {
                    var s = Input(so.Input, x => x.Open);
                    s.OrderBy = OrderBy(so.SortOrder);
                    Pop();
                    return s;
                }
                case DbSkipExpression sk:
                {
                    var s = Input(sk.Input, x => x.Open);
                    s.OrderBy = OrderBy(sk.SortOrder);
                    Pop();
                    s.Offset = Sql(sk.Count);
                    return s;
                }
                case DbLimitExpression l:
                {
                    var s = Translate(l.Argument);
                    if (s.Limit != null) s = Wrap(s);
                    s.Limit = Sql(l.Limit);
                    return s;
                }
                case DbDistinctExpression d:
                {
                    var s = Translate(d.Argument);
                    if (s.Limit != null || s.Offset != null || s.Distinct) s = Wrap(s);
                    s.Distinct = true;
                    return s;
                }
                case DbGroupByExpression g:
                {
                    var s = Translate(g.Input.Expression);
                    if (!s.Open) s = Wrap(s);
                    Push(g.Input.VariableName, s.Element);
                    Push(g.Input.GroupVariableName, s.Element);
                    var keys = g.Keys.Select(Sql).ToList();
                    var values = keys.Concat(g.Aggregates.Select(Aggregate)).ToList();
                    Pop(2);
                    var names = ((RowType)ElementTypeOf(g).EdmType).Properties.Select(p => p.Name).ToList();
                    s.Columns = names.Select((n, i) => new KeyValuePair<string, string>(n, values[i])).ToList();
                    s.GroupBy = keys.Count > 0 ? string.Join(", ", keys) : null;
                    s.OrderBy = null;
                    s.ElementType = ElementTypeOf(g);
                    s.Element = null;
                    return s;
                }
                case DbJoinExpression j:
                {
                    var l = Translate(j.Left.Expression);
                    if (!l.Plain) l = Wrap(l);
                    var r = Translate(j.Right.Expression);
                    if (!r.Plain || r.IsJoin) r = Wrap(r);
                    Push(j.Left.VariableName, l.Element);
                    Push(j.Right.VariableName, r.Element);
                    var on = Sql(j.JoinCondition);
                    Pop(2);
                    var kind = j.ExpressionKind == DbExpressionKind.InnerJoin ? " INNER JOIN " : j.ExpressionKind == DbExpressionKind.LeftOuterJoin ? " LEFT OUTER JOIN " : " FULL OUTER JOIN ";
                    var rec = new RecordShape();
                    rec.Fields[j.Left.VariableName] = l.Element;
                    rec.Fields[j.Right.VariableName] = r.Element;
                    return new Stmt { From = l.From + kind + r.From + " ON " + on, Element = rec, ElementType = ElementTypeOf(j), IsJoin = true };
                }
                case DbCrossJoinExpression cj:
                {
                    var rec = new RecordShape();
                    var froms = new List<string>();
                    foreach (var input in cj.Inputs)
                    {
                        var s = Translate(input.Expression);
                        if (!s.Plain || (froms.Count > 0 && s.IsJoin)) s = Wrap(s);
                        froms.Add(s.From);
                        rec.Fields[input.VariableName] = s.Element;
                    }
                    return new Stmt { From = string.Join(" CROSS JOIN ", froms), Element = rec, ElementType = ElementTypeOf(cj), IsJoin = true };
                }
                case DbApplyExpression _:
                    // Apply expressions always throw here. The SQL Server provider of EF6 writes
                    // them as CROSS APPLY or OUTER APPLY, so a query that runs on SQL Server can
                    // fail against this stub.
                    throw NotSupported("CROSS/OUTER APPLY (e.g. First()/Take() inside a projection or Include); rewrite the query");
                case DbUnionAllExpression _:
                case DbIntersectExpression _:
                case DbExceptExpression _:
                {
                    var b = (DbBinaryExpression)e;
                    var names = Leaves(ElementTypeOf(e)).Select(ColName).ToList();
                    var op = e is DbUnionAllExpression ? " UNION ALL " : e is DbIntersectExpression ? " INTERSECT " : " EXCEPT ";
                    var alias = NewAlias();
                    var sql = "SELECT * FROM (" + ToSql(Translate(b.Left), names) + ")" + op + "SELECT * FROM (" + ToSql(Translate(b.Right), names) + ")";
                    return new Stmt { From = "(" + sql + ") AS " + alias, Element = new ColumnShape { Alias = alias }, ElementType = ElementTypeOf(e) };
                }
                case DbNewInstanceExpression n when n.ResultType.EdmType is CollectionType:
                {
                    var type = ElementTypeOf(n);
                    var rows = n.Arguments.Select(a => "SELECT " + string.Join(", ", Expand(a).Select(c => c.Value + " AS " + Q(ColName(c.Key))))).ToList();
                    if (rows.Count == 0) rows.Add("SELECT " + string.Join(", ", Leaves(type).Select(l => "NULL AS " + Q(ColName(l)))) + " WHERE 0");
                    var alias = NewAlias();
                    return new Stmt { From = "(" + string.Join(" UNION ALL ", rows) + ") AS " + alias, Element = new ColumnShape { Alias = alias }, ElementType = type };
                }
                default:
                    throw NotSupported("query expression " + e.ExpressionKind);
            }
        }

        string OrderBy(IEnumerable<DbSortClause> keys) => string.Join(", ", keys.Select(k => Sql(k.Expression) + (k.Ascending ? "" : " DESC")));

        string Aggregate(DbAggregate a)
        {
            var fa = a as DbFunctionAggregate ?? throw NotSupported("group aggregate " + a.GetType().Name);
            var arg = (fa.Distinct ? "DISTINCT " : "") + string.Join(", ", fa.Arguments.Select(Sql));
            switch (fa.Function.Name)
            {
                case "Count": case "BigCount": return "COUNT(" + arg + ")";
                case "Sum": return "SUM(" + arg + ")";
                case "Avg": return "AVG(" + arg + ")";
                case "Min": return "MIN(" + arg + ")";
                case "Max": return "MAX(" + arg + ")";
                // Only COUNT, SUM, AVG, MIN and MAX are mapped, so canonical aggregates such as
                // StDev or Var throw here. The SQL Server provider of EF6 translates them.
                default: throw NotSupported("aggregate " + fa.Function.Name);
            }
        }

        IEnumerable<KeyValuePair<string[], string>> Expand(DbExpression e)
        {
            if (IsScalar(e.ResultType)) return new[] { new KeyValuePair<string[], string>(new string[0], Sql(e)) };
            switch (e)
            {
                case DbNewInstanceExpression n:
                {
                    var st = (StructuralType)n.ResultType.EdmType;
                    var props = (st is EntityType et ? et.Properties.AsEnumerable() : st.Members.OfType<EdmProperty>()).ToList();
                    return props.SelectMany((p, i) => Expand(n.Arguments[i]).Select(c => new KeyValuePair<string[], string>(Add(new[] { p.Name }, c.Key), c.Value))).ToList();
                }
                case DbNullExpression _:
                    return Leaves(e.ResultType).Select(l => new KeyValuePair<string[], string>(l, "NULL")).ToList();
                case DbCaseExpression c:
                {
                    var whens = c.When.Select(Sql).ToList();
                    var thens = c.Then.Select(t => Expand(t).ToList()).ToList();
                    var other = Expand(c.Else).ToList();
                    return other.Select((o, i) => new KeyValuePair<string[], string>(o.Key,
                        "CASE" + string.Concat(whens.Select((w, k) => " WHEN " + w + " THEN " + thens[k][i].Value)) + " ELSE " + o.Value + " END")).ToList();
                }
                default:
                    if (TryPath(e, out var root, out var path))
                        return Leaves(e.ResultType).Select(l => new KeyValuePair<string[], string>(l, Resolve(root, Add(path, l)))).ToList();
                    throw NotSupported("structured expression " + e.ExpressionKind);
            }
        }

        string Sql(DbExpression e)
        {
            switch (e)
            {
                case DbConstantExpression c: return _dml ? Parameter(c.Value) : Literal(c.Value);
                case DbNullExpression _: return "NULL";
                case DbParameterReferenceExpression p: return "@" + p.ParameterName;
                case DbVariableReferenceExpression _:
                case DbPropertyExpression _:
                    if (TryPath(e, out var root, out var path)) return Resolve(root, path);
                    if (e is DbPropertyExpression pe && pe.Instance is DbNewInstanceExpression ni)
                        return Sql(ni.Arguments[((StructuralType)ni.ResultType.EdmType).Members.IndexOf(pe.Property)]);
                    throw NotSupported("property access on " + ((DbPropertyExpression)e).Instance.ExpressionKind);
                case DbComparisonExpression c:
                {
                    var op = c.ExpressionKind == DbExpressionKind.Equals ? " = " : c.ExpressionKind == DbExpressionKind.NotEquals ? " <> "
                        : c.ExpressionKind == DbExpressionKind.LessThan ? " < " : c.ExpressionKind == DbExpressionKind.LessThanOrEquals ? " <= "
                        : c.ExpressionKind == DbExpressionKind.GreaterThan ? " > " : " >= ";
                    return "(" + Sql(c.Left) + op + Sql(c.Right) + ")";
                }
                case DbAndExpression a: return "(" + Sql(a.Left) + " AND " + Sql(a.Right) + ")";
                case DbOrExpression o: return "(" + Sql(o.Left) + " OR " + Sql(o.Right) + ")";
                case DbNotExpression n: return "(NOT " + Sql(n.Argument) + ")";
                case DbIsNullExpression n:
                    return IsScalar(n.Argument.ResultType) ? "(" + Sql(n.Argument) + " IS NULL)" : "(" + string.Join(" AND ", Expand(n.Argument).Select(c => c.Value + " IS NULL")) + ")";
                case DbLikeExpression l:
                    return "(" + Sql(l.Argument) + " LIKE " + Sql(l.Pattern) + (l.Escape is DbNullExpression ? "" : " ESCAPE " + Sql(l.Escape)) + ")";
                case DbArithmeticExpression a:
                {
                    if (a.ExpressionKind == DbExpressionKind.UnaryMinus) return "(-" + Sql(a.Arguments[0]) + ")";
                    var l = Sql(a.Arguments[0]);
                    var r = Sql(a.Arguments[1]);
                    switch (a.ExpressionKind)
                    {
                        case DbExpressionKind.Plus: return "(" + l + " + " + r + ")";
                        case DbExpressionKind.Minus: return "(" + l + " - " + r + ")";
                        case DbExpressionKind.Multiply: return "(" + l + " * " + r + ")";
                        case DbExpressionKind.Modulo: return "(" + l + " % " + r + ")";
                        default: return IsIntegral(a.ResultType) ? "(" + l + " / " + r + ")" : "(CAST(" + l + " AS REAL) / " + r + ")";
                    }
                }
                case DbCaseExpression c:
                    return "CASE" + string.Concat(c.When.Select((w, i) => " WHEN " + Sql(w) + " THEN " + Sql(c.Then[i]))) + " ELSE " + Sql(c.Else) + " END";
                case DbCastExpression c: return Cast(Sql(c.Argument), c.ResultType);
                case DbFunctionExpression f: return Function(f);
                case DbElementExpression el: return "(" + ToSql(Translate(el.Argument)) + ")";
                case DbIsEmptyExpression ie: return "(NOT EXISTS (" + ToSql(Translate(ie.Argument)) + "))";
                case DbInExpression i: return "(" + Sql(i.Item) + " IN (" + string.Join(", ", i.List.Select(Sql)) + "))";
                case DbQuantifierExpression q:
                {
                    var s = Input(q.Input, x => x.Open);
                    var pred = Sql(q.Predicate);
                    Pop();
                    var cond = q.ExpressionKind == DbExpressionKind.Any ? pred : "(NOT " + pred + " OR " + pred + " IS NULL)";
                    s.Where = s.Where == null ? cond : s.Where + " AND " + cond;
                    s.Columns = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("_", "1") };
                    return "(" + (q.ExpressionKind == DbExpressionKind.Any ? "" : "NOT ") + "EXISTS (" + ToSql(s) + "))";
                }
                default:
                    throw NotSupported("expression " + e.ExpressionKind);
            }
        }

        static bool IsIntegral(TypeUsage t)
        {
            var k = (t.EdmType as PrimitiveType)?.PrimitiveTypeKind;
            return k == PrimitiveTypeKind.Byte || k == PrimitiveTypeKind.SByte || k == PrimitiveTypeKind.Int16 || k == PrimitiveTypeKind.Int32 || k == PrimitiveTypeKind.Int64 || t.EdmType is EnumType;
        }

        static string Cast(string sql, TypeUsage t)
        {
            switch ((t.EdmType as PrimitiveType)?.PrimitiveTypeKind)
            {
                case PrimitiveTypeKind.Boolean: case PrimitiveTypeKind.Byte: case PrimitiveTypeKind.SByte:
                case PrimitiveTypeKind.Int16: case PrimitiveTypeKind.Int32: case PrimitiveTypeKind.Int64:
                    return "CAST(" + sql + " AS INTEGER)";
                case PrimitiveTypeKind.Single: case PrimitiveTypeKind.Double: case PrimitiveTypeKind.Decimal:
                    return "CAST(" + sql + " AS REAL)";
                case PrimitiveTypeKind.String:
                    return "CAST(" + sql + " AS TEXT)";
                default:
                    return sql;
            }
        }

        string Parameter(object value)
        {
            var p = new SQLiteParameter("p" + _parameters.Count);
            SqliteStore.SetValue(p, value);
            if (value is byte[]) p.DbType = System.Data.DbType.Binary;
            _parameters.Add(p);
            return "@" + p.ParameterName;
        }

        static string Literal(object v)
        {
            switch (SqliteStore.ToStore(v))
            {
                case null: return "NULL";
                case string s: return "'" + s.Replace("'", "''") + "'";
                case bool b: return b ? "1" : "0";
                case byte[] bytes: return "X'" + string.Concat(bytes.Select(x => x.ToString("X2"))) + "'";
                case double d: return Real(d.ToString("R", Inv));
                case float f: return Real(f.ToString("R", Inv));
                case TimeSpan ts: return "'" + ts.ToString("c", Inv) + "'";
                case IFormattable n: return n.ToString(null, Inv);
                case object o: throw NotSupported("constant of type " + o.GetType().Name);
            }
        }

        static string Real(string s) => s.Contains("Infinity") || s == "NaN" ? "NULL" : s.IndexOfAny(new[] { '.', 'E', 'e' }) < 0 ? s + ".0" : s;

        string Function(DbFunctionExpression f)
        {
            var a = f.Arguments.Select(Sql).ToList();
            var name = f.Function.Name;
            if (f.Function.NamespaceName != "Edm") return name + "(" + string.Join(", ", a) + ")";
            string Part(string fmt) => "CAST(strftime('" + fmt + "', " + a[0] + ") AS INTEGER)";
            string AddTo(string unit, string amount = null) => Norm("strftime('%Y-%m-%d %H:%M:%f', " + a[0] + ", (" + (amount ?? a[1]) + ") || ' " + unit + "')");
            string Diff(string fmt, int factor) => "CAST(round((julianday(strftime('" + fmt + "', " + a[1] + ")) - julianday(strftime('" + fmt + "', " + a[0] + "))) * " + factor + ") AS INTEGER)";
            switch (name)
            {
                case "Concat": return "(" + a[0] + " || " + a[1] + ")";
                case "Contains": return Like(f.Arguments[0], f.Arguments[1], true, true);
                case "StartsWith": return Like(f.Arguments[0], f.Arguments[1], false, true);
                case "EndsWith": return Like(f.Arguments[0], f.Arguments[1], true, false);
                case "IndexOf": return "instr(" + a[1] + ", " + a[0] + ")";
                case "Length": return "length(" + a[0] + ")";
                case "ToLower": return "lower(" + a[0] + ")";
                case "ToUpper": return "upper(" + a[0] + ")";
                case "Trim": return "trim(" + a[0] + ")";
                case "LTrim": return "ltrim(" + a[0] + ")";
                case "RTrim": return "rtrim(" + a[0] + ")";
                case "Substring": return "substr(" + a[0] + ", " + a[1] + ", " + a[2] + ")";
                case "Left": return "substr(" + a[0] + ", 1, " + a[1] + ")";
                case "Right": return "CASE WHEN " + a[1] + " >= length(" + a[0] + ") THEN " + a[0] + " ELSE substr(" + a[0] + ", length(" + a[0] + ") - " + a[1] + " + 1) END";
                case "Reverse": return "reverse(" + a[0] + ")";
                case "Replace": return "replace(" + a[0] + ", " + a[1] + ", " + a[2] + ")";
                case "Abs": return "abs(" + a[0] + ")";
                case "Round": return "round(" + string.Join(", ", a) + ")";
                case "Floor": return "(CAST(" + a[0] + " AS INTEGER) - (" + a[0] + " < CAST(" + a[0] + " AS INTEGER)))";
                case "Ceiling": return "(CAST(" + a[0] + " AS INTEGER) + (" + a[0] + " > CAST(" + a[0] + " AS INTEGER)))";
                case "Power": return "power(" + a[0] + ", " + a[1] + ")";
                case "Year": return Part("%Y");
                case "Month": return Part("%m");
                case "Day": return Part("%d");
                case "Hour": return Part("%H");
                case "Minute": return Part("%M");
                case "Second": return Part("%S");
                case "DayOfYear": return Part("%j");
                case "Millisecond": return "(CAST(strftime('%f', " + a[0] + ") * 1000 AS INTEGER) % 1000)";
                case "CurrentDateTime": return NowSql(true);
                case "CurrentUtcDateTime": return NowSql(false);
                case "TruncateTime": return "(date(" + a[0] + ") || ' 00:00:00')";
                case "AddYears": return AddTo("years");
                case "AddMonths": return AddTo("months");
                case "AddDays": return AddTo("days");
                case "AddHours": return AddTo("hours");
                case "AddMinutes": return AddTo("minutes");
                case "AddSeconds": return AddTo("seconds");
                case "AddMilliseconds": return AddTo("seconds", a[1] + " / 1000.0");
                case "DiffDays": return "CAST(julianday(date(" + a[1] + ")) - julianday(date(" + a[0] + ")) AS INTEGER)";
                case "DiffHours": return Diff("%Y-%m-%d %H:00:00", 24);
                case "DiffMinutes": return Diff("%Y-%m-%d %H:%M:00", 1440);
                case "DiffSeconds": return Diff("%Y-%m-%d %H:%M:%S", 86400);
                case "DiffYears": return "(" + Part("%Y").Replace(a[0], a[1]) + " - " + Part("%Y") + ")";
                case "DiffMonths": return "((" + Part("%Y").Replace(a[0], a[1]) + " - " + Part("%Y") + ") * 12 + " + Part("%m").Replace(a[0], a[1]) + " - " + Part("%m") + ")";
                case "CreateDateTime": return "printf('%04d-%02d-%02d %02d:%02d:%02d', " + string.Join(", ", a.Take(5)) + ", CAST(" + a[5] + " AS INTEGER))";
                case "NewGuid": return NewGuidSql;
                case "BitwiseAnd": return "(" + a[0] + " & " + a[1] + ")";
                case "BitwiseOr": return "(" + a[0] + " | " + a[1] + ")";
                case "BitwiseXor": return "((" + a[0] + " | " + a[1] + ") - (" + a[0] + " & " + a[1] + "))";
                case "BitwiseNot": return "(~" + a[0] + ")";
                // Canonical functions not listed above throw here, such as DiffMilliseconds,
                // AddMicroseconds or the DateTimeOffset functions. The SQL Server provider of EF6
                // translates them.
                default: throw NotSupported("function Edm." + name);
            }
        }

        string Like(DbExpression target, DbExpression pattern, bool leading, bool trailing)
        {
            string p;
            if (pattern is DbConstantExpression c && c.Value is string s)
                p = "'" + (leading ? "%" : "") + s.Replace("~", "~~").Replace("%", "~%").Replace("_", "~_").Replace("'", "''") + (trailing ? "%" : "") + "'";
            else
                p = (leading ? "'%' || " : "") + "replace(replace(replace(" + Sql(pattern) + ", '~', '~~'), '%', '~%'), '_', '~_')" + (trailing ? " || '%'" : "");
            return "(" + Sql(target) + " LIKE " + p + " ESCAPE '~')";
        }

        string BindTarget(DbExpressionBinding target, out EntitySetBase set)
        {
            set = ((DbScanExpression)target.Expression).Target;
            var table = Q(SqliteDdl.Table(set));
            Push(target.VariableName, new ColumnShape { Alias = table });
            return table;
        }

        static string Column(DbExpression property) => Q(((DbPropertyExpression)property).Property.Name);

        string Returning(DbExpression returning, string table, string where) =>
            returning == null ? "" : ";\nSELECT " + string.Join(", ", Expand(returning).Select(c => c.Value + " AS " + Q(ColName(c.Key)))) + " FROM " + table + " WHERE " + where;

        string Insert(DbInsertCommandTree t)
        {
            var table = BindTarget(t.Target, out _);
            var sets = t.SetClauses.Cast<DbSetClause>().ToList();
            var sql = "INSERT INTO " + table + (sets.Count == 0 ? " DEFAULT VALUES"
                : " (" + string.Join(", ", sets.Select(s => Column(s.Property))) + ") VALUES (" + string.Join(", ", sets.Select(s => Sql(s.Value))) + ")");
            return sql + Returning(t.Returning, table, table + ".rowid = last_insert_rowid()");
        }

        string Update(DbUpdateCommandTree t)
        {
            var table = BindTarget(t.Target, out var set);
            var sets = t.SetClauses.Cast<DbSetClause>().Select(s => Column(s.Property) + " = " + Sql(s.Value)).ToList();
            if (sets.Count == 0) { var k = Q(set.ElementType.KeyMembers[0].Name); sets.Add(k + " = " + k); }
            var where = Sql(t.Predicate);
            var keyNames = new HashSet<string>(set.ElementType.KeyMembers.Select(m => m.Name));
            var keys = Conjuncts(t.Predicate).OfType<DbComparisonExpression>()
                .Where(c => c.ExpressionKind == DbExpressionKind.Equals && c.Left is DbPropertyExpression p && keyNames.Contains(p.Property.Name))
                .Select(Sql).ToList();
            return "UPDATE " + table + " SET " + string.Join(", ", sets) + " WHERE " + where
                + Returning(t.Returning, table, "changes() > 0 AND " + (keys.Count == keyNames.Count ? string.Join(" AND ", keys) : where));
        }

        static IEnumerable<DbExpression> Conjuncts(DbExpression e) =>
            e is DbAndExpression a ? Conjuncts(a.Left).Concat(Conjuncts(a.Right)) : new[] { e };

        string Delete(DbDeleteCommandTree t)
        {
            var table = BindTarget(t.Target, out _);
            return "DELETE FROM " + table + " WHERE " + Sql(t.Predicate);
        }
    }
}
