// Stand-in for SQL Server: the T-SQL data types that go over the wire, and the conversions between
// SQLite's stored values (integer, real, text, blob) and the values SQL Server would return.
using System;
using System.Globalization;

namespace SqlServerStandIn
{
    /// <summary>
    /// Maps T-SQL type names to SqlType descriptors and converts values between SQLite's stored
    /// forms and the .NET values or text a SQL Server reply needs. Parse gives a shared or new
    /// SqlType, whose Kind, Scale, Len, Fixed and Time fields steer ToClr and Cast through Long,
    /// Double, Decimal or TryDate. Failures surface as SqlError carrying a SQL Server error number,
    /// and ToSqlite turns parameter values back into stored form.
    /// </summary>
    public enum TK { Int, BigInt, TinyInt, Bit, Float, Decimal, DateTime, NVarChar, Guid }

    /// <summary>A declared T-SQL type: kind, length (nvarchar, -1 = MAX) and precision/scale.</summary>
    public sealed class SqlType
    {
        public TK Kind; public int Len; public byte Prec, Scale; public bool Fixed, Time;
        public SqlType(TK k, int len = 0, byte p = 0, byte s = 0) { Kind = k; Len = len; Prec = p; Scale = s; }

        public static readonly SqlType Int = new SqlType(TK.Int), BigInt = new SqlType(TK.BigInt), Bit = new SqlType(TK.Bit),
            Float = new SqlType(TK.Float), DateTime = new SqlType(TK.DateTime), NVarChar = new SqlType(TK.NVarChar, 4000),
            NVarMax = new SqlType(TK.NVarChar, -1), Guid = new SqlType(TK.Guid),
            Identity = new SqlType(TK.Decimal, 0, 38, 0), TinyInt = new SqlType(TK.TinyInt);

        public bool IsText => Kind == TK.NVarChar;
        public bool IsInteger => Kind == TK.Int || Kind == TK.BigInt || Kind == TK.TinyInt || Kind == TK.Bit;

        /// <summary>Parses a T-SQL type name such as "nvarchar(50)", "decimal(18, 2)", "INTEGER" (SQLite's, for identity columns); null if unknown.</summary>
        public static SqlType Parse(string s)
        {
            if (string.IsNullOrWhiteSpace(s)) return null;
            s = s.Trim().ToLowerInvariant().Replace("[", "").Replace("]", "");
            string name = s, args = null;
            int p = s.IndexOf('(');
            if (p >= 0) { name = s.Substring(0, p).Trim(); args = s.Substring(p + 1).TrimEnd(')', ' '); }
            string[] a = args?.Split(',');
            int A(int i, int d) => a != null && a.Length > i && int.TryParse(a[i].Trim(), out int v) ? v : (a != null && a.Length > i && a[i].Trim() == "max" ? -1 : d);
            switch (name.Split(' ')[0])
            {
                case "int": case "integer": return Int;
                case "bigint": return BigInt;
                case "tinyint": return TinyInt;
                case "bit": return Bit;
                case "float": return Float;
                case "decimal": return new SqlType(TK.Decimal, 0, (byte)A(0, 18), (byte)A(1, 0));
                case "datetime": return DateTime;
                // varchar and char become Unicode nvarchar here, and any length over 4000 becomes
                // max, whereas SQL Server keeps them as separate non-Unicode types of up to 8000
                // characters.
                case "nvarchar": case "varchar": case "nchar": case "char":
                    { int l = A(0, 1); return l == -1 || l > 4000 ? NVarMax : new SqlType(TK.NVarChar, l) { Fixed = !name.Contains("var") }; }
                case "time": return new SqlType(TK.NVarChar, 16) { Time = true };
                case "uniqueidentifier": return Guid;
                default: return null;
            }
        }

        public override string ToString()
        {
            switch (Kind)
            {
                case TK.Decimal: return "decimal(" + Prec + "," + Scale + ")";
                case TK.NVarChar: return Len < 0 ? "nvarchar(max)" : "nvarchar(" + Len + ")";
                case TK.Guid: return "uniqueidentifier";
                default: return Kind.ToString().ToLowerInvariant();
            }
        }

        // Order used to pick the result type of an arithmetic expression (higher wins), as SQL Server's precedence.
        public int Rank => Kind switch { TK.DateTime => 9, TK.Float => 8, TK.Decimal => 6, TK.BigInt => 5, TK.Int => 4, TK.TinyInt => 2, TK.Bit => 1, _ => 0 };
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

        /// <summary>
        /// Milliseconds are kept exactly and any year is accepted, while SQL Server's datetime
        /// rounds to steps of about 3 ms and rejects years before 1753.
        /// </summary>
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
            // Only the scale is applied, and the declared precision is never checked, whereas SQL
            // Server raises an arithmetic overflow error when a value has more digits than the
            // precision allows.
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
                // Out-of-range values wrap through the byte cast (256 gives 0), whereas SQL Server
                // raises an arithmetic overflow error for tinyint outside 0 to 255.
                case TK.TinyInt: return (byte)Long(v, "tinyint");
                case TK.Bit: return Long(v, "bit") != 0;
                case TK.Float: return Double(v);
                case TK.Decimal: return Decimal(v, t.Scale);
                case TK.DateTime: if (TryDate(v, out DateTime d)) return d; throw new SqlError(241, "Conversion failed when converting date and/or time from character string.");
                case TK.Guid:
                    if (System.Guid.TryParse(Str(v), out Guid g)) return g;
                    throw new SqlError(8169, "Conversion failed when converting from a character string to uniqueidentifier.");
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
                case byte or int or long: return Convert.ToInt64(v);
                case decimal m: return m == Math.Truncate(m) && Math.Abs(m) < long.MaxValue ? (object)(long)m : (double)m;
                case DateTime d: return DateText(d);
                case Guid g: return g.ToString("D").ToUpperInvariant();
                default: return v;
            }
        }

        /// <summary>T-SQL CAST/CONVERT to a type, giving the value as SQLite stores it.</summary>
        public static object Cast(object v, SqlType t)
        {
            if (v == null) return null;
            switch (t.Kind)
            {
                case TK.Int: case TK.BigInt: case TK.TinyInt:
                    if (v is string s0 && !long.TryParse(s0.Trim(), out _)) { if (double.TryParse(s0.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out _)) throw Fail(v, t.ToString()); throw Fail(v, t.ToString()); }
                    return Long(v is double dd ? Math.Truncate(dd) : v, t.ToString());
                case TK.Bit: return Long(v, "bit") != 0 ? 1L : 0L;
                case TK.Float: return Double(v);
                case TK.Decimal: { decimal m = Decimal(v, t.Scale); return m == Math.Truncate(m) ? (object)(long)m : (double)m; }
                case TK.DateTime:
                    if (TryDate(v, out DateTime d)) return DateText(d);
                    throw new SqlError(241, "Conversion failed when converting date and/or time from character string.");
                case TK.Guid: return Str(ToClr(v, t)).ToUpperInvariant();
                default:
                    if (t.Time)
                    {
                        if (v is string ts && Conv.TryDate(ts, out DateTime tv)) return tv.ToString("HH:mm:ss.fffffff", CultureInfo.InvariantCulture);
                        throw new SqlError(241, "Conversion failed when converting date and/or time from character string.");
                    }
                    string r = v is double f ? FloatText(f) : Str(v);
                    return t.Len > 0 && r.Length > t.Len ? r.Substring(0, t.Len) : r;
            }
        }

        static string FloatText(double f) => f == Math.Floor(f) && Math.Abs(f) < 1e15 ? ((long)f).ToString(CultureInfo.InvariantCulture) : f.ToString("G6", CultureInfo.InvariantCulture);

        /// <summary>The T-SQL type of a value when nothing declared says otherwise.</summary>
        public static SqlType TypeOfValue(object v) => v switch
        {
            long l => l >= int.MinValue && l <= int.MaxValue ? SqlType.Int : SqlType.BigInt,
            double _ => SqlType.Float,
            _ => SqlType.NVarChar,
        };
    }
}
