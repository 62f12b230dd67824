// Stand-in for SQL Server: the T-SQL data types that go over the wire, and the conversions between
// SQLite's stored values (integer, real, text, blob) and the values SQL Server would return.
using System;
using System.Globalization;
using System.Text;

namespace SqlServerStandIn
{
    public enum TK { Int, BigInt, SmallInt, TinyInt, Bit, Float, Real, Decimal, DateTime, NVarChar, Guid, Binary }

    /// <summary>A declared T-SQL type: kind, length (nvarchar/varbinary, -1 = MAX) and precision/scale.</summary>
    public sealed class SqlType
    {
        public TK Kind; public int Len; public byte Prec, Scale; public bool Fixed, Time, DateOnly;
        public SqlType(TK k, int len = 0, byte p = 0, byte s = 0) { Kind = k; Len = len; Prec = p; Scale = s; }

        public static readonly SqlType Int = new SqlType(TK.Int), BigInt = new SqlType(TK.BigInt), Bit = new SqlType(TK.Bit),
            Float = new SqlType(TK.Float), DateTime = new SqlType(TK.DateTime), NVarChar = new SqlType(TK.NVarChar, 4000),
            NVarMax = new SqlType(TK.NVarChar, -1), Guid = new SqlType(TK.Guid), Binary = new SqlType(TK.Binary, -1),
            Identity = new SqlType(TK.Decimal, 0, 38, 0), TinyInt = new SqlType(TK.TinyInt), SmallInt = new SqlType(TK.SmallInt);

        public bool IsText => Kind == TK.NVarChar;
        public bool IsInteger => Kind == TK.Int || Kind == TK.BigInt || Kind == TK.SmallInt || Kind == TK.TinyInt || Kind == TK.Bit;
        public bool IsNumeric => IsInteger || Kind == TK.Float || Kind == TK.Real || Kind == TK.Decimal;

        /// <summary>Parses a T-SQL type name such as "nvarchar(50)", "decimal(18, 2)", "INTEGER"; null if unknown.</summary>
        public static SqlType Parse(string s)
        {
            if (string.IsNullOrWhiteSpace(s)) return null;
            s = s.Trim().ToLowerInvariant().Replace("[", "").Replace("]", "");
            if (s.StartsWith("dbo.")) s = s.Substring(4);
            string name = s, args = null;
            int p = s.IndexOf('(');
            if (p >= 0) { name = s.Substring(0, p).Trim(); args = s.Substring(p + 1).TrimEnd(')', ' '); }
            string[] a = args?.Split(',');
            int A(int i, int d) => a != null && a.Length > i && int.TryParse(a[i].Trim(), out int v) ? v : (a != null && a.Length > i && a[i].Trim() == "max" ? -1 : d);
            Cov.Hit("type:" + name.Split(' ')[0]);
            switch (name.Split(' ')[0])
            {
                case "int": case "integer": return Int;
                case "bigint": return BigInt;
                case "smallint": return SmallInt;
                case "tinyint": return TinyInt;
                case "bit": case "boolean": return Bit;
                case "float": case "double": return Float;
                case "real": return new SqlType(TK.Real);
                case "decimal": case "numeric": case "dec": return new SqlType(TK.Decimal, 0, (byte)A(0, 18), (byte)A(1, 0));
                case "money": return new SqlType(TK.Decimal, 0, 19, 4);
                case "smallmoney": return new SqlType(TK.Decimal, 0, 10, 4);
                case "date": return new SqlType(TK.DateTime) { DateOnly = true };
                case "datetime": case "datetime2": case "smalldatetime": case "datetimeoffset": return DateTime;
                case "nvarchar": case "varchar": case "nchar": case "char": case "sysname": case "character":
                    { int l = A(0, name == "sysname" ? 128 : 1); return l == -1 || l > 4000 ? NVarMax : new SqlType(TK.NVarChar, l) { Fixed = name.EndsWith("char") && !name.Contains("var") }; }
                case "time": return new SqlType(TK.NVarChar, 16) { Time = true };
                case "text": case "ntext": case "xml": return NVarMax;
                case "uniqueidentifier": return Guid;
                case "varbinary": case "binary": case "image": case "timestamp": case "rowversion": case "blob": return Binary;
                default: return null;
            }
        }

        public override string ToString()
        {
            switch (Kind)
            {
                case TK.Decimal: return "decimal(" + Prec + "," + Scale + ")";
                case TK.NVarChar: return Len < 0 ? "nvarchar(max)" : "nvarchar(" + Len + ")";
                case TK.Binary: return "varbinary(max)";
                case TK.Guid: return "uniqueidentifier";
                default: return Kind.ToString().ToLowerInvariant();
            }
        }

        // Order used to pick the result type of an arithmetic expression (higher wins), as SQL Server's precedence.
        public int Rank => Kind switch { TK.DateTime => 9, TK.Float => 8, TK.Real => 7, TK.Decimal => 6, TK.BigInt => 5, TK.Int => 4, TK.SmallInt => 3, TK.TinyInt => 2, TK.Bit => 1, _ => 0 };
    }

    /// <summary>Thrown for errors that reach the client as a SQL Server error (number, message).</summary>
    public sealed class SqlError : Exception
    {
        public int Number; public byte Class;
        public SqlError(int number, string msg, byte cls = 16) : base(msg) { Number = number; Class = cls; }
    }

    public static class Conv
    {
        public const string DateFormat = "yyyy-MM-dd HH:mm:ss.fff";
        static readonly DateTime Base1900 = new DateTime(1900, 1, 1);

        public static string DateText(DateTime d) => d.ToString(DateFormat, CultureInfo.InvariantCulture);

        static readonly string[] DateForms = {
            "yyyy-MM-dd HH:mm:ss.FFFFFFF", "yyyy-MM-ddTHH:mm:ss.FFFFFFF", "yyyy-MM-dd HH:mm", "yyyy-MM-dd", "yyyyMMdd", "yyyyMMdd HH:mm:ss.FFF",
            "yyyy-MM-ddTHH:mm:ss.FFFFFFFK", "M/d/yyyy", "M/d/yyyy H:mm:ss", "M/d/yyyy h:mm:ss tt", "M/d/yyyy H:mm", "M.d.yyyy", "M.d.yyyy H:mm:ss",
            "d.M.yyyy H:mm:ss", "d.M.yyyy", "M-d-yyyy", "yyyy/MM/dd", "yyyy/MM/dd HH:mm:ss", "MMM d yyyy h:mmtt", "MMM d yyyy", "d MMM yyyy", "HH:mm:ss", "HH:mm" };

        /// <summary>Reads a date as SQL Server would from text (ISO, yyyymmdd, m/d/yyyy...) or from a number of days since 1900.</summary>
        public static bool TryDate(object v, out DateTime d)
        {
            d = default;
            switch (v)
            {
                case DateTime dt: d = dt; return true;
                case long l: d = Base1900.AddDays(l); return true;
                case double f: d = Base1900.AddDays(f); return true;
                case string s:
                    s = s.Trim();
                    if (s.Length == 0) { d = Base1900; return true; }
                    if (System.DateTime.TryParseExact(s, DateForms, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out d)) return true;
                    return System.DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out d);
            }
            return false;
        }

        public static SqlError Fail(object v, string type) =>
            new SqlError(245, "Conversion failed when converting the " + (v is string ? "nvarchar" : "value") + " value '" + Str(v) + "' to data type " + type + ".");

        public static string Str(object v)
        {
            switch (v)
            {
                case null: return null;
                case string s: return s;
                case double d: return d.ToString("R", CultureInfo.InvariantCulture);
                case byte[] b: return Encoding.UTF8.GetString(b);
                case IFormattable f: return f.ToString(null, CultureInfo.InvariantCulture);
                default: return v.ToString();
            }
        }

        public static long Long(object v, string type = "int")
        {
            switch (v)
            {
                case long l: return l;
                case double d: return (long)d;
                case bool b: return b ? 1 : 0;
                case decimal m: return (long)m;
                case string s:
                    s = s.Trim();
                    if (long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out long r)) return r;
                    if (type == "bit" && s.Equals("true", StringComparison.OrdinalIgnoreCase)) return 1;
                    if (type == "bit" && s.Equals("false", StringComparison.OrdinalIgnoreCase)) return 0;
                    if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double f) && type != "int") return (long)f;
                    throw Fail(v, type);
            }
            throw Fail(v, type);
        }

        public static double Double(object v)
        {
            switch (v)
            {
                case long l: return l;
                case double d: return d;
                case decimal m: return (double)m;
                case string s when double.TryParse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double r): return r;
            }
            throw Fail(v, "float");
        }

        public static decimal Decimal(object v, int scale)
        {
            decimal m;
            switch (v)
            {
                case long l: m = l; break;
                case double d: m = (decimal)d; break;
                case decimal x: m = x; break;
                case string s when decimal.TryParse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out decimal r): m = r; break;
                default: throw Fail(v, "numeric");
            }
            return Math.Round(m, Math.Min(scale, 28), MidpointRounding.AwayFromZero);
        }

        /// <summary>Converts a value held by SQLite into the .NET value of the given T-SQL type (null for NULL).</summary>
        public static object ToClr(object v, SqlType t)
        {
            if (v == null || v is DBNull) return null;
            switch (t.Kind)
            {
                case TK.Int: { long l = Long(v); if (l < int.MinValue || l > int.MaxValue) throw new SqlError(8115, "Arithmetic overflow error converting expression to data type int."); return (int)l; }
                case TK.BigInt: return Long(v, "bigint");
                case TK.SmallInt: return (short)Long(v, "smallint");
                case TK.TinyInt: return (byte)Long(v, "tinyint");
                case TK.Bit: return Long(v, "bit") != 0;
                case TK.Float: return Double(v);
                case TK.Real: return (float)Double(v);
                case TK.Decimal: return Decimal(v, t.Scale);
                case TK.DateTime: Cov.Hit("toclr-dt:" + v.GetType().Name); if (TryDate(v, out DateTime d)) return d; throw new SqlError(241, "Conversion failed when converting date and/or time from character string.");
                case TK.Guid:
                    if (v is byte[] gb && gb.Length == 16) return new Guid(gb);
                    if (System.Guid.TryParse(Str(v), out Guid g)) return g;
                    throw new SqlError(8169, "Conversion failed when converting from a character string to uniqueidentifier.");
                case TK.Binary: return v is byte[] b ? b : Encoding.Unicode.GetBytes(Str(v));
                default: return t.Fixed ? Str(v).PadRight(t.Len) : Str(v);
            }
        }

        /// <summary>Converts a .NET value (from an RPC parameter) into what SQLite stores.</summary>
        public static object ToSqlite(object v)
        {
            switch (v)
            {
                case null: return null;
                case DBNull _: return null;
                case bool b: return b ? 1L : 0L;
                case byte or short or int or long: return Convert.ToInt64(v);
                case float or double: return Convert.ToDouble(v);
                case decimal m: return m == Math.Truncate(m) && Math.Abs(m) < long.MaxValue ? (object)(long)m : (double)m;
                case DateTime d: return DateText(d);
                case Guid g: return g.ToString("D").ToUpperInvariant();
                default: return v;
            }
        }

        /// <summary>T-SQL CAST/CONVERT to a type, giving the value as SQLite stores it.</summary>
        public static object Cast(object v, SqlType t, int style = 0)
        {
            if (v == null) return null; Cov.Hit("cast:" + t.Kind + (t.Time ? " time" : t.DateOnly ? " date" : "") + " style" + style + " from " + v.GetType().Name);
            switch (t.Kind)
            {
                case TK.Int: case TK.BigInt: case TK.SmallInt: case TK.TinyInt:
                    if (v is string s0 && !long.TryParse(s0.Trim(), out _)) { if (double.TryParse(s0.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out _)) throw Fail(v, t.ToString()); throw Fail(v, t.ToString()); }
                    return Long(v is double dd ? Math.Truncate(dd) : v, t.ToString());
                case TK.Bit: return Long(v, "bit") != 0 ? 1L : 0L;
                case TK.Float: case TK.Real: return Double(v);
                case TK.Decimal: { decimal m = Decimal(v, t.Scale); return m == Math.Truncate(m) ? (object)(long)m : (double)m; }
                case TK.DateTime:
                    if (TryDate(v, out DateTime d)) return DateText(t.DateOnly ? d.Date : d);
                    throw new SqlError(241, "Conversion failed when converting date and/or time from character string.");
                case TK.Guid: return Str(ToClr(v, t)).ToUpperInvariant();
                case TK.Binary: return v is byte[] ? v : Encoding.Unicode.GetBytes(Str(v));
                default:
                    if (t.Time)
                    {
                        if (v is string ts && Conv.TryDate(ts, out DateTime tv)) return tv.ToString("HH:mm:ss.fffffff", CultureInfo.InvariantCulture);
                        throw new SqlError(241, "Conversion failed when converting date and/or time from character string.");
                    }
                    string r = v is double f ? FloatText(f, style) : Str(v);
                    if (v is string ds && style > 0 && TryDate(ds, out DateTime dv) && ds.Length >= 10 && ds[4] == '-') r = DateStyle(dv, style);
                    return t.Len > 0 && r.Length > t.Len ? r.Substring(0, t.Len) : r;
            }
        }

        static string FloatText(double f, int style) => f == Math.Floor(f) && Math.Abs(f) < 1e15 ? ((long)f).ToString(CultureInfo.InvariantCulture) : f.ToString("G6", CultureInfo.InvariantCulture);

        static string DateStyle(DateTime d, int style)
        {
            switch (style)
            {
                case 101: return d.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture);
                case 103: return d.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
                case 104: return d.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture);
                case 112: return d.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
                case 108: return d.ToString("HH:mm:ss", CultureInfo.InvariantCulture);
                case 120: return d.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                case 126: return d.ToString("yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture);
                default: return d.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
            }
        }

        /// <summary>The T-SQL type of a value when nothing declared says otherwise.</summary>
        public static SqlType TypeOfValue(object v) => v switch
        {
            long l => l >= int.MinValue && l <= int.MaxValue ? SqlType.Int : SqlType.BigInt,
            double _ => SqlType.Float,
            byte[] _ => SqlType.Binary,
            _ => SqlType.NVarChar,
        };
    }
}
