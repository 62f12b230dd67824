// Stand-in for SQL Server: the database behind the TDS listener. It keeps the data in one SQLite
// file, a catalog of the T-SQL objects (tables with their declared column types, views, procedures
// and functions), the sessions and their variables, and the T-SQL built-in functions that SQLite
// lacks. Statements arrive already translated (Translator.cs) or interpreted (Interpreter.cs).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Microsoft.Data.Sqlite;
using SQLitePCL;

namespace SqlServerStandIn
{
    public sealed class ColInfo
    {
        public string Name; public SqlType Type; public string TypeText; public bool Identity, Nullable = true;
    }

    public sealed class ObjInfo
    {
        public string Name, Kind, Definition; public int Id; public DateTime Created = DateTime.Now;
        public List<ColInfo> Cols = new List<ColInfo>();
        public Routine Routine;
        public ColInfo Col(string n) => Cols.Find(c => string.Equals(c.Name, n, StringComparison.OrdinalIgnoreCase));
        public ColInfo IdentityCol => Cols.Find(c => c.Identity);
        public bool IsTable => Kind == "U" || Kind == "TT";
    }

    public sealed class Var { public string Name; public SqlType Type; public object Value; public string Table; }

    public sealed class Session
    {
        public Engine E; public object LastIdentity; public string IdentityInsert;
        public Session(Engine e) { E = e; }
    }

    /// <summary>A batch, procedure or function body: its variables and SCOPE_IDENTITY().</summary>
    public sealed class Scope : IDisposable
    {
        public Session S; public ISink Sink; public Engine E => S.E;
        public Dictionary<string, Var> Vars = new Dictionary<string, Var>(StringComparer.OrdinalIgnoreCase);
        public object ScopeIdentity; public bool InFunction;
        public bool Returned; public object ReturnValue;
        public List<string> Temps = new List<string>();
        public Scope(Session s, ISink sink) { S = s; Sink = sink; }
        public Var Find(string name) => Vars.TryGetValue(name, out var v) ? v : null;
        public void Dispose() { foreach (var t in Temps) E.DropTemp(t); Temps.Clear(); }
    }

    public sealed class RawResult
    {
        public string[] Names, Decl, Tables, Origins; public List<object[]> Rows = new List<object[]>(); public int Changes;
    }

    public sealed class Engine
    {
        public readonly object Lock = new object();
        public readonly SqliteConnection Conn; readonly sqlite3 db;
        public readonly Dictionary<string, ObjInfo> Objects = new Dictionary<string, ObjInfo>(StringComparer.OrdinalIgnoreCase);
        public readonly HashSet<string> Schemas = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "dbo" };
        public Scope Current;                 // the scope whose statement is running (for UDF callbacks)
        public SqlError Pending;              // an error thrown inside a UDF callback
        int nextId = 1000, tempSeq;

        public Engine(string path)
        {
            Batteries_V2.Init();
            Conn = new SqliteConnection("Data Source=" + path + ";Pooling=False");
            Conn.Open(); db = Conn.Handle;
            Exec("PRAGMA journal_mode=WAL"); Exec("PRAGMA synchronous=NORMAL");
            Exec("CREATE TABLE IF NOT EXISTS __tsql_objects(name TEXT PRIMARY KEY COLLATE NOCASE, id INTEGER, kind TEXT, definition TEXT, created TEXT)");
            Exec("CREATE TABLE IF NOT EXISTS __tsql_columns(obj TEXT COLLATE NOCASE, col TEXT COLLATE NOCASE, ord INTEGER, type TEXT, ident INTEGER, nullable INTEGER)");
            Builtins.Register(this);
            Load();
            SystemViews();
        }

        // ---- catalog ----

        void Load()
        {
            foreach (var r in Run("SELECT name, id, kind, definition, created FROM __tsql_objects", null).Rows)
            {
                var o = new ObjInfo { Name = (string)r[0], Id = (int)(long)r[1], Kind = (string)r[2], Definition = r[3] as string };
                if (r[4] is string c && Conv.TryDate(c, out var d)) o.Created = d;
                Objects[o.Name] = o; nextId = Math.Max(nextId, o.Id + 1);
            }
            foreach (var r in Run("SELECT obj, col, type, ident, nullable FROM __tsql_columns ORDER BY obj, ord", null).Rows)
                if (Objects.TryGetValue((string)r[0], out var o))
                    o.Cols.Add(new ColInfo { Name = (string)r[1], TypeText = (string)r[2], Type = SqlType.Parse((string)r[2]), Identity = (long)r[3] != 0, Nullable = (long)r[4] != 0 });
            foreach (var o in Objects.Values.Where(o => o.Kind == "FN")) Builtins.RegisterUdf(this, o.Name);
        }

        public ObjInfo Find(string name) => name != null && Objects.TryGetValue(name, out var o) ? o : null;

        public void AddObject(ObjInfo o, bool persist = true)
        {
            if (o.Id == 0) o.Id = nextId++;
            Objects[o.Name] = o;
            if (!persist) return;
            Run("INSERT OR REPLACE INTO __tsql_objects VALUES (@n, @i, @k, @d, @c)", null, P("@n", o.Name), P("@i", (long)o.Id), P("@k", o.Kind), P("@d", o.Definition), P("@c", Conv.DateText(o.Created)));
            SaveColumns(o);
        }

        public void SaveColumns(ObjInfo o)
        {
            Run("DELETE FROM __tsql_columns WHERE obj = @n", null, P("@n", o.Name));
            int ord = 0;
            foreach (var c in o.Cols)
                Run("INSERT INTO __tsql_columns VALUES (@o, @c, @r, @t, @i, @n)", null, P("@o", o.Name), P("@c", c.Name), P("@r", (long)ord++),
                    P("@t", c.TypeText ?? c.Type?.ToString()), P("@i", c.Identity ? 1L : 0L), P("@n", c.Nullable ? 1L : 0L));
        }

        public string NewTempName() => "__tv" + (++tempSeq);

        public void DropTemp(string name)
        {
            Objects.Remove(name);
            try { Run("DROP TABLE IF EXISTS temp.[" + name + "]", null); } catch (SqlError) { }
        }

        /// <summary>Views over the catalog that stand for SQL Server's system views (sysobjects, INFORMATION_SCHEMA.TABLES).</summary>
        void SystemViews()
        {
            string xt = "CASE kind WHEN 'TT' THEN 'U' ELSE kind END";
            // In this stub the INFORMATION_SCHEMA view is named INFORMATION_SCHEMA_TABLES. It
            // gives 'dnn' as the catalog and 'dbo' as the schema on every row, and it lists only
            // tables and views stored in __tsql_objects. SQL Server reports the real database and
            // schema.
            var views = new (string name, string sql, string cols)[] {
                ("sysobjects", "SELECT name, id, " + xt + " AS xtype, " + xt + " AS type, 0 AS parent_obj, created AS crdate, 0 AS category FROM __tsql_objects",
                    "name nvarchar(128), id int, xtype nvarchar(2), type nvarchar(2), parent_obj int, crdate datetime, category int"),
                ("INFORMATION_SCHEMA_TABLES", "SELECT 'dnn' AS TABLE_CATALOG, 'dbo' AS TABLE_SCHEMA, name AS TABLE_NAME, CASE kind WHEN 'V' THEN 'VIEW' ELSE 'BASE TABLE' END AS TABLE_TYPE FROM __tsql_objects WHERE kind IN ('U', 'V')",
                    "TABLE_CATALOG nvarchar(128), TABLE_SCHEMA nvarchar(128), TABLE_NAME nvarchar(128), TABLE_TYPE nvarchar(10)"),
            };
            foreach (var v in views)
            {
                Exec("DROP VIEW IF EXISTS [" + v.name + "]");
                Exec("CREATE VIEW [" + v.name + "] AS " + v.sql);
                var o = new ObjInfo { Name = v.name, Kind = "S", Id = 1 };
                foreach (var c in v.cols.Split(", ")) { var p = c.Split(' '); o.Cols.Add(new ColInfo { Name = p[0], TypeText = p[1], Type = SqlType.Parse(p[1]) }); }
                Objects[v.name] = o;
            }
        }

        // ---- running SQLite statements ----

        public static KeyValuePair<string, object> P(string n, object v) => new KeyValuePair<string, object>(n, v);

        void Exec(string sql) => Run(sql, null);

        /// <summary>Runs one SQLite statement; @names are bound from the given pairs or from the scope's variables.</summary>
        public RawResult Run(string sql, Scope sc, params KeyValuePair<string, object>[] ps)
        {
            var res = new RawResult();
            int rc = raw.sqlite3_prepare_v2(db, sql, out sqlite3_stmt st);
            if (rc != raw.SQLITE_OK) throw MapError(raw.sqlite3_errmsg(db).utf8_to_string(), sql);
            try
            {
                int pc = raw.sqlite3_bind_parameter_count(st);
                for (int i = 1; i <= pc; i++)
                {
                    string name = raw.sqlite3_bind_parameter_name(st, i).utf8_to_string();
                    object v = null; bool found = false;
                    foreach (var p in ps) if (string.Equals(p.Key, name, StringComparison.OrdinalIgnoreCase)) { v = p.Value; found = true; }
                    if (!found && sc != null)
                    {
                        switch (name.ToLowerInvariant())
                        {
                            case "@__scope_identity": v = sc.ScopeIdentity; found = true; break;
                            case "@__identity": v = sc.S.LastIdentity; found = true; break;
                            default: var var = sc.Find(name); if (var != null) { v = var.Value; found = true; } break;
                        }
                    }
                    if (!found) throw new SqlError(137, "Must declare the scalar variable \"" + name + "\".", 15);
                    Bind(st, i, v);
                }
                int n = raw.sqlite3_column_count(st);
                res.Names = new string[n]; res.Decl = new string[n]; res.Tables = new string[n]; res.Origins = new string[n];
                for (int i = 0; i < n; i++)
                {
                    res.Names[i] = raw.sqlite3_column_name(st, i).utf8_to_string();
                    res.Decl[i] = raw.sqlite3_column_decltype(st, i).utf8_to_string();
                    res.Tables[i] = raw.sqlite3_column_table_name(st, i).utf8_to_string();
                    res.Origins[i] = raw.sqlite3_column_origin_name(st, i).utf8_to_string();
                }
                var prev = Current; if (sc != null) Current = sc;
                try
                {
                    Pending = null;
                    while ((rc = raw.sqlite3_step(st)) == raw.SQLITE_ROW)
                    {
                        var row = new object[n];
                        for (int i = 0; i < n; i++) row[i] = Column(st, i);
                        res.Rows.Add(row);
                    }
                }
                finally { Current = prev; }
                if (rc != raw.SQLITE_DONE)
                {
                    var p = Pending; Pending = null;
                    throw p ?? MapError(raw.sqlite3_errmsg(db).utf8_to_string(), sql);
                }
                res.Changes = raw.sqlite3_changes(db);
            }
            finally { raw.sqlite3_finalize(st); }
            return res;
        }

        public long LastRowId => raw.sqlite3_last_insert_rowid(db);

        static void Bind(sqlite3_stmt st, int i, object v)
        {
            v = Conv.ToSqlite(v);
            switch (v)
            {
                case null: raw.sqlite3_bind_null(st, i); break;
                case long l: raw.sqlite3_bind_int64(st, i, l); break;
                case double d: raw.sqlite3_bind_double(st, i, d); break;
                default: raw.sqlite3_bind_text(st, i, Conv.Str(v)); break;
            }
        }

        static object Column(sqlite3_stmt st, int i)
        {
            switch (raw.sqlite3_column_type(st, i))
            {
                case raw.SQLITE_INTEGER: return raw.sqlite3_column_int64(st, i);
                case raw.SQLITE_FLOAT: return raw.sqlite3_column_double(st, i);
                case raw.SQLITE_TEXT: return raw.sqlite3_column_text(st, i).utf8_to_string();
                default: return null;
            }
        }

        /// <summary>Turns a SQLite error message into the SQL Server error a caller would see.</summary>
        public static SqlError MapError(string m, string sql = null)
        {
            string After(string prefix) => m.Substring(m.IndexOf(prefix, StringComparison.Ordinal) + prefix.Length).Trim();
            string Last(string s) => s.Contains('.') ? s.Substring(s.LastIndexOf('.') + 1) : s;
            if (Program.Verbose && sql != null) Console.Error.WriteLine("sqlite error: " + m + "\n  in: " + sql);
            if (m.StartsWith("no such table: ")) return new SqlError(208, "Invalid object name '" + Last(After("no such table: ")) + "'.");
            if (m.StartsWith("no such column: ")) return new SqlError(207, "Invalid column name '" + Last(After("no such column: ")) + "'.");
            if (m.StartsWith("no such function: ")) return new SqlError(195, "'" + After("no such function: ") + "' is not a recognized built-in function name.", 15);
            if (m.StartsWith("ambiguous column name: ")) return new SqlError(209, "Ambiguous column name '" + Last(After("ambiguous column name: ")) + "'.");
            // Every SQLite UNIQUE failure becomes error 2627 for a constraint named PK_ plus the
            // table name. The "duplicate key value" part shows table.column names. SQL Server
            // names the real constraint and shows the key values.
            if (m.StartsWith("UNIQUE constraint failed: ")) { var c = After("failed: "); var t = c.Split('.')[0]; return new SqlError(2627, "Violation of PRIMARY KEY constraint 'PK_" + t + "'. Cannot insert duplicate key in object 'dbo." + t + "'. The duplicate key value is (" + c + ")."); }
            // The database name in this message is always dnn, whatever database the client uses.
            if (m.StartsWith("NOT NULL constraint failed: ")) { var c = After("failed: ").Split('.'); return new SqlError(515, "Cannot insert the value NULL into column '" + c[c.Length - 1] + "', table 'dnn.dbo." + c[0] + "'; column does not allow nulls. INSERT fails."); }
            if (m.StartsWith("CHECK constraint failed: ")) { var c = After("failed: ").Replace("__len_", ""); return new SqlError(8152, "String or binary data would be truncated (column '" + c + "')."); }
            if (m.Contains("syntax error")) { int a = m.IndexOf('"'), b = m.LastIndexOf('"'); return new SqlError(102, "Incorrect syntax near '" + (a >= 0 && b > a ? m.Substring(a + 1, b - a - 1) : m) + "'.", 15); }
            if (m.Contains("already exists")) return new SqlError(2714, "There is already an object named '" + m.Split(' ').Skip(1).FirstOrDefault() + "' in the database.");
            if (m.StartsWith("misuse of aggregate")) return new SqlError(147, "An aggregate may not appear in the WHERE clause unless it is in a subquery contained in a HAVING clause or a select list. (" + m + ")", 15);
            if (m == "datatype mismatch") return new SqlError(1060, "The number of rows provided for a TOP or FETCH clauses row count parameter must be an integer.");
            if (m.Contains("ORDER BY term does not match")) return new SqlError(104, "ORDER BY items must appear in the select list if the statement contains a UNION, INTERSECT or EXCEPT operator.", 15);
            if (m.Contains("wrong number of arguments")) return new SqlError(174, "The function requires a different number of arguments. (" + m + ")", 15);
            return new SqlError(50000, m);
        }

        // ---- requests ----

        public void Batch(Session s, string sql, ISink sink)
        {
            // One lock covers every batch and RPC of all sessions, so requests never run at the
            // same time here, unlike SQL Server, which runs sessions concurrently.
            lock (Lock)
            {
                using var sc = new Scope(s, sink);
                try { Interp.RunBatch(sql, sc); }
                catch (SqlError e) { sink.Error(e); }
                catch (Exception e) when (!(e is OutOfMemoryException)) { Console.Error.WriteLine(e); sink.Error(new SqlError(50000, "Internal error in the SQL Server stand-in: " + e.Message)); }
            }
        }

        public int Rpc(Session s, string name, List<Param> ps, ISink sink)
        {
            lock (Lock)
            {
                using var sc = new Scope(s, sink);
                try
                {
                    string n = Interp.StripSchema(name);
                    if (n.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
                    {
                        if (ps.Count == 0) throw new SqlError(201, "Procedure or function 'sp_executesql' expects parameter '@statement', which was not supplied.");
                        // The second RPC parameter, the parameter definition text, is never read.
                        // The parameters after it become variables under their own names and types
                        // with no check against the declared list, which SQL Server does check.
                        foreach (var p in ps.Skip(2)) sc.Vars[p.Name] = new Var { Name = p.Name, Type = p.Type, Value = Conv.ToSqlite(p.Value) };
                        Interp.RunBatch(ps[0].Value as string ?? "", sc);
                        return 0;
                    }
                    var args = ps.Where(p => !p.Default).Select(p => (p.Name, (object)Conv.ToSqlite(p.Value), p.Type)).ToList();
                    return Interp.CallProcedure(n, args, sc);
                }
                catch (SqlError e) { sink.Error(e); return 0; }
                catch (Exception e) when (!(e is OutOfMemoryException)) { Console.Error.WriteLine(e); sink.Error(new SqlError(50000, "Internal error in the SQL Server stand-in: " + e.Message)); return 0; }
            }
        }
    }

    /// <summary>T-SQL built-in functions that SQLite lacks, registered on the connection (names start with tsql_).</summary>
    public static class Builtins
    {
        static object N(object v) => v is DBNull ? null : v;
        static object R(object v) => v ?? DBNull.Value;

        static void F(SqliteConnection c, string name, Func<object[], object> f) =>
            c.CreateFunction<object>(name, a => { for (int i = 0; i < a.Length; i++) a[i] = N(a[i]); return R(f(a)); }, false);

        static bool AnyNull(object[] a, int n) { for (int i = 0; i < n && i < a.Length; i++) if (a[i] == null) return true; return false; }

        public static void RegisterUdf(Engine e, string name) =>
            F(e.Conn, name, a =>
            {
                try { return Interp.CallScalar(e, name, a); }
                catch (SqlError x) { e.Pending = x; throw; }
            });

        public static void Register(Engine e)
        {
            var c = e.Conn;
            F(c, "tsql_getdate", a => Conv.DateText(DateTime.Now));
            F(c, "tsql_newid", a => Guid.NewGuid().ToString("D").ToUpperInvariant());
            F(c, "tsql_cast", a => Conv.Cast(a[0], SqlType.Parse((string)a[1])));
            F(c, "tsql_trycast", a => { try { return Conv.Cast(a[0], SqlType.Parse((string)a[1])); } catch (SqlError) { return null; } });
            F(c, "tsql_len", a => a[0] == null ? null : (object)(long)Conv.Str(a[0]).TrimEnd(' ').Length);
            F(c, "tsql_charindex", a =>
            {
                if (AnyNull(a, 2)) return null;
                string sub = Conv.Str(a[0]), s = Conv.Str(a[1]); int start = a.Length > 2 && a[2] != null ? Math.Max(1, (int)Conv.Long(a[2])) : 1;
                if (start > s.Length + 1) return 0L;
                return (long)(s.IndexOf(sub, start - 1, StringComparison.OrdinalIgnoreCase) + 1);
            });
            F(c, "tsql_substring", a =>
            {
                if (AnyNull(a, 3)) return null;
                string s = Conv.Str(a[0]); long st = Conv.Long(a[1]), len = Conv.Long(a[2]);
                if (len < 0) throw new SqlError(537, "Invalid length parameter passed to the LEFT or SUBSTRING function.");
                long from = Math.Max(1, st), to = Math.Min(s.Length + 1, st + len);
                return to <= from ? "" : s.Substring((int)from - 1, (int)(to - from));
            });
            F(c, "tsql_concat", a => string.Concat(a.Select(x => x == null ? "" : Conv.Str(x))));
            Math1(c, "tsql_sin", Math.Sin); Math1(c, "tsql_cos", Math.Cos); Math1(c, "tsql_acos", Math.Acos);
            Math1(c, "tsql_radians", x => x * Math.PI / 180, true);
            F(c, "tsql_datediff", a => AnyNull(a, 3) ? null : (object)DateDiff((string)a[0], D(a[1]), D(a[2])));
            F(c, "tsql_xmlattr", a =>
            {
                if (a[0] == null) return null;
                string v = Conv.Str(a[0]);
                if (v.Length == 23 && v[4] == '-' && v[10] == ' ' && v[19] == '.' && Conv.TryDate(v, out _)) v = v.Substring(0, 10) + "T" + v.Substring(11).Replace(".000", "");
                return System.Security.SecurityElement.Escape(v);
            });
        }

        static void Math1(SqliteConnection c, string name, Func<double, double> f, bool keepInt = false) =>
            F(c, name, a => a[0] == null ? null : keepInt && a[0] is long ? (object)(long)f(Conv.Long(a[0])) : f(Conv.Double(a[0])));

        static DateTime D(object v)
        {
            if (Conv.TryDate(v, out var d)) return d;
            throw new SqlError(241, "Conversion failed when converting date and/or time from character string.");
        }

        // DATEDIFF in seconds is the only form this project's SQL uses.
        static long DateDiff(string unit, DateTime a, DateTime b)
        {
            switch (unit.ToLowerInvariant())
            {
                case "second": case "ss": case "s": return (Trunc(b, TimeSpan.TicksPerSecond) - Trunc(a, TimeSpan.TicksPerSecond)) / TimeSpan.TicksPerSecond;
                // DATEDIFF with any other datepart, such as minute or day, gives error 155 in this
                // stub, while SQL Server accepts those dateparts.
                default: throw new SqlError(155, "'" + unit + "' is not a recognized datepart option.", 15);
            }
        }

        static long Trunc(DateTime d, long unit) => d.Ticks / unit * unit;
    }
}
