// Stand-in for SQL Server: the DDL that install scripts use. CREATE TABLE (IDENTITY, defaults,
// keys; the declared column types are kept in the catalog and as SQLite declared types),
// CREATE VIEW (translated), CREATE PROCEDURE / FUNCTION (kept as text, run when called),
// CREATE INDEX / SCHEMA, ALTER TABLE ADD / DROP / ALTER COLUMN, DROP, TRUNCATE, sp_rename.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SqlServerStandIn
{
    public static class Ddl
    {
        static SqlError Syntax(Tok x) => new SqlError(102, "Incorrect syntax near '" + (x?.S ?? "end of statement") + "'.", 15);
        static SqlError Exists(string n) => new SqlError(2714, "There is already an object named '" + n + "' in the database.");
        static string Q(string n) => "[" + n + "]";
        static string Lite(string type) => type.Replace("(max)", "(-1)");

        public static void Run(DdlS d, Scope sc)
        {
            var t = d.Toks; var e = sc.E;
            var w = t[0].Upper;
            if (w == "TRUNCATE")
            {
                int i = 1; if (t.Count > i && t[i].Is("TABLE")) i++;
                var name = Name(t, ref i); var o = Table(e, name);
                e.Run("DELETE FROM " + Q(o.Name), sc);
                e.Run("DELETE FROM sqlite_sequence WHERE name = @n", null, Engine.P("@n", o.Name));
                return;
            }
            if (w == "DROP") { Drop(t, sc); return; }
            int j = 1; bool alter = w == "ALTER";
            if (t.Count > j + 1 && t[j].Is("OR") && t[j + 1].Is("ALTER")) { j += 2; alter = true; }
            if (t.Count <= j) throw Syntax(null);
            var what = t[j].Upper; Cov.Hit("ddl:" + w + " " + what);
            switch (what)
            {
                case "TABLE":
                    {
                        int i = j + 1; var name = Name(t, ref i);
                        if (w == "ALTER") { AlterTable(name, t, i, sc); return; }
                        if (i >= t.Count || t[i].K != T.LP) throw Syntax(t.ElementAtOrDefault(i));
                        int end = Close(t, i);
                        if (e.Find(name) != null) throw Exists(name);
                        CreateTable(name, t.GetRange(i + 1, end - i - 1), sc, false);
                        return;
                    }
                case "VIEW": CreateView(d, j, alter, sc); return;
                case "PROC": case "PROCEDURE": case "FUNCTION": CreateRoutine(d, alter, sc); return;
                case "UNIQUE": case "CLUSTERED": case "NONCLUSTERED": case "INDEX": CreateIndex(t, j, sc); return;
                case "SCHEMA":
                    {
                        string name = t[j + 1].S;
                        if (e.Find(name) != null || name.Equals("dbo", StringComparison.OrdinalIgnoreCase)) throw Exists(name);
                        e.Schemas.Add(name); e.AddObject(new ObjInfo { Name = name, Kind = "SCHEMA" });
                        return;
                    }
                case "TRIGGER": throw new SqlError(50000, "CREATE TRIGGER is not supported by the SQL Server stand-in.");
                default: throw new SqlError(343, "Unknown object type '" + t[j].S + "' used in a CREATE, DROP, or ALTER statement.", 15);
            }
        }

        public static string Name(List<Tok> t, ref int i)
        {
            if (i >= t.Count || !t[i].IsIdent) throw Syntax(t.ElementAtOrDefault(i));
            string n = t[i++].S;
            while (i + 1 < t.Count && t[i].K == T.Dot && t[i + 1].IsIdent) { n = t[i + 1].S; i += 2; }
            return n;
        }

        static int Close(List<Tok> t, int i)
        {
            int d = 0;
            for (int k = i; k < t.Count; k++) { if (t[k].K == T.LP) d++; else if (t[k].K == T.RP && --d == 0) return k; }
            throw Syntax(null);
        }

        static ObjInfo Table(Engine e, string name)
        {
            var o = e.Find(name);
            if (o == null || !o.IsTable) throw new SqlError(4701, "Cannot find the object \"" + name + "\" because it does not exist or you do not have permissions.");
            return o;
        }

        /// <summary>Reads a type at i ("[nvarchar](50)", "decimal(18, 2)", "int") and returns its canonical text.</summary>
        static string TypeText(List<Tok> t, ref int i)
        {
            if (i >= t.Count || !t[i].IsIdent) throw Syntax(t.ElementAtOrDefault(i));
            string n = t[i++].S.ToLowerInvariant();
            while (i + 1 < t.Count && t[i].K == T.Dot && t[i + 1].IsIdent) { n = t[i + 1].S.ToLowerInvariant(); i += 2; }
            if (n == "double" && i < t.Count && t[i].Is("PRECISION")) i++;
            if (i < t.Count && t[i].K == T.LP)
            {
                int c = Close(t, i);
                n += "(" + string.Join(",", t.GetRange(i + 1, c - i - 1).Where(x => x.K != T.Comma).Select(x => x.S.ToLowerInvariant())) + ")";
                i = c + 1;
            }
            if (SqlType.Parse(n) == null) throw new SqlError(2715, "Column, parameter, or variable #1: Cannot find data type " + n + ".");
            return n;
        }

        /// <summary>Translates a DEFAULT / computed expression into SQLite text.</summary>
        static string Expr(List<Tok> x, Scope sc, SqlType target)
        {
            while (x.Count > 2 && x[0].K == T.LP && Close(x, 0) == x.Count - 1) x = x.GetRange(1, x.Count - 2);
            if (target != null && x.Count == 1 && x[0].K == T.Str)
            {
                if (target.Kind == TK.Bit) return Conv.Long(x[0].S, "bit").ToString();
                if (target.Kind == TK.DateTime && Conv.TryDate(x[0].S, out var dt)) return "'" + Conv.DateText(dt) + "'";
            }
            var toks = new List<Tok> { new Tok(T.Word, "SELECT") }; toks.AddRange(x);
            var sql = new Translator(sc.E, sc).Translate(toks).Sql;
            return sql.Substring(sql.IndexOf("SELECT", StringComparison.Ordinal) + 6).Trim();
        }

        /// <summary>CREATE TABLE (also used for table variables and table function results).</summary>
        public static ObjInfo CreateTable(string name, List<Tok> def, Scope sc, bool temp)
        {
            var e = sc.E; var o = new ObjInfo { Name = name, Kind = temp ? "TT" : "U" };
            var cols = new List<string>(); var cons = new List<string>(); List<string> pk = null; string inlinePk = null; long seed = 1;
            foreach (var part in Parser.Split(def))
            {
                if (part.Count == 0) continue;
                int i = 0;
                if (part[0].Is("CONSTRAINT")) i = 2;
                var k = part[i]; Cov.Hit("ctpart:" + (i > 0 ? "CONSTRAINT " : "") + (k.Is("PRIMARY") || k.Is("UNIQUE") || k.Is("FOREIGN") || k.Is("CHECK") || k.Is("INDEX") ? k.S : "col"));
                if (k.Is("PRIMARY") || k.Is("UNIQUE"))
                {
                    int g = part.FindIndex(i, x => x.K == T.LP); if (g < 0) throw Syntax(k);
                    var names = part.GetRange(g + 1, Close(part, g) - g - 1).Where(x => x.IsIdent && !x.Is("ASC") && !x.Is("DESC")).Select(x => x.S).ToList();
                    if (k.Is("PRIMARY")) pk = names; else cons.Add("UNIQUE (" + string.Join(", ", names.Select(Q)) + ")");
                    continue;
                }
                if (k.Is("FOREIGN") || k.Is("CHECK") || k.Is("INDEX")) continue;
                var c = new ColInfo { Name = k.S }; i++;
                var sb = new StringBuilder(Q(c.Name));
                if (i < part.Count && part[i].Is("AS")) Cov.Hit("computed");
                if (i < part.Count && part[i].Is("AS"))
                {
                    var expr = part.GetRange(i + 1, part.Count - i - 1).TakeWhile(x => !x.Is("PERSISTED")).ToList();
                    var et = new Translator(e, sc).ExprType(expr);
                    c.Type = et ?? SqlType.NVarChar; c.TypeText = c.Type.ToString();
                    sb.Append(" " + c.TypeText + " GENERATED ALWAYS AS (" + Expr(expr, sc, null) + ") VIRTUAL");
                    o.Cols.Add(c); cols.Add(sb.ToString()); continue;
                }
                c.TypeText = TypeText(part, ref i); c.Type = SqlType.Parse(c.TypeText);
                string dflt = null; bool notNull = false, colPk = false;
                while (i < part.Count)
                {
                    var x = part[i]; Cov.Hit("ctopt:" + x.S.ToUpperInvariant() + (x.Is("DEFAULT") && i + 1 < part.Count ? " " + part[i + 1].K : ""));
                    if (x.Is("IDENTITY"))
                    {
                        c.Identity = true; i++;
                        if (i < part.Count && part[i].K == T.LP) { if (part[i + 1].K == T.Num) seed = long.Parse(part[i + 1].S); i = Close(part, i) + 1; }
                    }
                    else if (x.Is("NOT") && i + 1 < part.Count && part[i + 1].Is("NULL")) { notNull = true; i += 2; }
                    else if (x.Is("NOT") && i + 3 < part.Count && part[i + 1].Is("FOR")) i += 3;
                    else if (x.Is("NULL")) i++;
                    else if (x.Is("CONSTRAINT")) i += 2;
                    else if (x.Is("DEFAULT"))
                    {
                        int a = ++i;
                        if (i < part.Count && part[i].K == T.Op && (part[i].S == "-" || part[i].S == "+")) i++;
                        if (i < part.Count && part[i].K == T.LP) i = Close(part, i) + 1;
                        else if (i + 1 < part.Count && part[i].IsIdent && part[i + 1].K == T.LP) i = Close(part, i + 1) + 1;
                        else i++;
                        dflt = Expr(part.GetRange(a, i - a), sc, c.Type);
                    }
                    else if (x.Is("PRIMARY")) { colPk = true; i += 2; while (i < part.Count && (part[i].Is("CLUSTERED") || part[i].Is("NONCLUSTERED") || part[i].Is("ASC") || part[i].Is("DESC"))) i++; }
                    else if (x.Is("UNIQUE")) { i++; cons.Add("UNIQUE (" + Q(c.Name) + ")"); }
                    else if (x.Is("CLUSTERED") || x.Is("NONCLUSTERED") || x.Is("ROWGUIDCOL") || x.Is("SPARSE") || x.Is("FILESTREAM")) i++;
                    else if (x.Is("COLLATE")) i += 2;
                    else if (x.Is("ON") && i + 1 < part.Count && (part[i + 1].Is("DELETE") || part[i + 1].Is("UPDATE"))) { i += 2; while (i < part.Count && (part[i].Is("CASCADE") || part[i].Is("NO") || part[i].Is("ACTION") || part[i].Is("SET") || part[i].Is("NULL") || part[i].Is("DEFAULT"))) i++; }
                    else if (x.Is("REFERENCES") || x.Is("FOREIGN"))
                    {
                        i++; if (part[i - 1].Is("FOREIGN")) i++;
                        if (i < part.Count && part[i].Is("REFERENCES")) i++;
                        Name(part, ref i); if (i < part.Count && part[i].K == T.LP) i = Close(part, i) + 1;
                    }
                    else if (x.Is("CHECK")) { i++; if (i < part.Count && part[i].K == T.LP) i = Close(part, i) + 1; }
                    else if (x.Is("WITH") && i + 1 < part.Count && part[i + 1].K == T.LP) i = Close(part, i + 1) + 1;
                    else throw Syntax(x);
                }
                c.Nullable = !notNull && !c.Identity;
                if (c.Identity)
                {
                    if (!c.Type.IsInteger && c.Type.Kind != TK.Decimal) throw new SqlError(2749, "Identity column '" + c.Name + "' must be of data type int, bigint, smallint, tinyint, or decimal or numeric with a scale of 0, and constrained to be nonnullable.");
                    sb.Append(" INTEGER PRIMARY KEY" + (temp ? "" : " AUTOINCREMENT"));
                }
                else
                {
                    sb.Append(" " + Lite(c.TypeText));
                    if (notNull) sb.Append(" NOT NULL");
                    if (dflt != null) sb.Append(" DEFAULT (" + dflt + ")");
                    if (c.Type.IsText || c.Type.Kind == TK.Guid) sb.Append(" COLLATE NOCASE");
                    if (colPk) inlinePk = c.Name;
                    if (c.Type.IsText && c.Type.Len > 0) cons.Add("CONSTRAINT [__len_" + c.Name + "] CHECK (length(" + Q(c.Name) + ") <= " + c.Type.Len + ")");
                }
                o.Cols.Add(c); cols.Add(sb.ToString());
            }
            if (inlinePk != null) pk = new List<string> { inlinePk };
            var id = o.IdentityCol;
            if (pk != null && !(id != null && pk.Count == 1 && pk[0].Equals(id.Name, StringComparison.OrdinalIgnoreCase)))
                cons.Insert(0, (id != null ? "UNIQUE (" : "PRIMARY KEY (") + string.Join(", ", pk.Select(Q)) + ")");
            if (pk != null) foreach (var n in pk) { var c = o.Col(n); if (c != null) c.Nullable = false; }
            string sql = "CREATE " + (temp ? "TEMP " : "") + "TABLE " + Q(name) + " (" + string.Join(", ", cols.Concat(cons)) + ")";
            e.Run(sql, sc);
            if (seed != 1) Cov.Hit("seed");
            if (seed != 1 && !temp) e.Run("INSERT INTO sqlite_sequence (name, seq) VALUES (@n, @s)", null, Engine.P("@n", name), Engine.P("@s", seed - 1));
            e.AddObject(o, !temp);
            return o;
        }

        static void CreateView(DdlS d, int j, bool alter, Scope sc)
        {
            var t = d.Toks; var e = sc.E; int i = j + 1;
            string name = Name(t, ref i);
            List<string> colNames = null;
            if (i < t.Count && t[i].K == T.LP) Cov.Hit("viewcols");
            if (i < t.Count && t[i].Is("WITH")) Cov.Hit("viewwith");
            if (i < t.Count && t[i].K == T.LP) { int c = Close(t, i); colNames = t.GetRange(i + 1, c - i - 1).Where(x => x.IsIdent).Select(x => x.S).ToList(); i = c + 1; }
            if (i < t.Count && t[i].Is("WITH")) { i++; while (i < t.Count && !t[i].Is("AS")) i++; }
            if (i >= t.Count || !t[i].Is("AS")) throw Syntax(t.ElementAtOrDefault(i));
            var body = t.GetRange(i + 1, t.Count - i - 1);
            while (body.Count > 0 && body[body.Count - 1].K == T.Semi) body.RemoveAt(body.Count - 1);
            var old = e.Find(name);
            if (old != null && !alter) throw Exists(name);
            var tr = new Translator(e, sc) { ViewBody = true }.Translate(body);
            if (tr.Kind != "SELECT" || tr.Assign != null) throw Syntax(body.FirstOrDefault());
            if (old != null) { e.Run("DROP VIEW IF EXISTS " + Q(name), sc); e.RemoveObject(name); }
            string sql = tr.Sql;
            if (colNames != null) sql = "SELECT * FROM (" + sql + ")";
            e.Run("CREATE VIEW " + Q(name) + (colNames != null ? " (" + string.Join(", ", colNames.Select(Q)) + ")" : "") + " AS " + sql, sc);
            var o = new ObjInfo { Name = name, Kind = "V", Definition = d.Text };
            var info = e.Run("PRAGMA table_info(" + Q(name) + ")", null);
            var items = tr.Items ?? new List<Item>();
            for (int k = 0; k < info.Rows.Count; k++)
            {
                string cn = (string)info.Rows[k][1], decl = info.Rows[k][2] as string;
                var it = items.Count == info.Rows.Count ? items[k] : items.FirstOrDefault(x => !x.Star && string.Equals(x.Name, cn, StringComparison.OrdinalIgnoreCase));
                SqlType ty = !string.IsNullOrEmpty(decl) ? (decl == "INTEGER" ? SqlType.Int : SqlType.Parse(decl)) : null;
                ty = ty ?? it?.Type ?? tr.NameType(null, cn);
                o.Cols.Add(new ColInfo { Name = cn, Type = ty, TypeText = ty?.ToString() });
            }
            e.AddObject(o);
        }

        static void CreateRoutine(DdlS d, bool alter, Scope sc)
        {
            var e = sc.E;
            var r = new Parser(d.Toks, d.Text).Routine();
            var old = e.Find(r.Name);
            if (old != null && !alter) throw Exists(r.Name);
            if (alter && old == null && !(d.Toks[1].Is("OR"))) throw new SqlError(208, "Invalid object name '" + r.Name + "'.");
            string text = d.Text;
            if (d.Toks[0].Is("ALTER")) text = "CREATE" + text.Substring(5);
            var o = new ObjInfo { Name = r.Name, Kind = r.Kind, Definition = text, Routine = r };
            if (old != null) o.Id = old.Id;
            if (r.Kind == "TF")
            {
                foreach (var part in Parser.Split(r.ReturnTable))
                {
                    if (part.Count < 2 || part[0].Is("PRIMARY") || part[0].Is("UNIQUE") || part[0].Is("CONSTRAINT") || part[0].Is("CHECK") || part[0].Is("INDEX")) continue;
                    int i = 1; var tt = TypeText(part, ref i);
                    o.Cols.Add(new ColInfo { Name = part[0].S, TypeText = tt, Type = SqlType.Parse(tt) });
                }
            }
            else if (r.Kind == "IF")
            {
                var tr = new Translator(e, sc) { Params = r.Params }.Analyze(r.InlineBody);
                foreach (var it in tr) if (!it.Star) o.Cols.Add(new ColInfo { Name = it.Name, Type = it.Type, TypeText = it.Type?.ToString() });
            }
            e.AddObject(o);
            if (r.Kind == "FN") Builtins.RegisterUdf(e, r.Name);
        }

        static void CreateIndex(List<Tok> t, int j, Scope sc)
        {
            bool unique = false; int i = j;
            while (i < t.Count && !t[i].Is("INDEX")) { if (t[i].Is("UNIQUE")) unique = true; i++; }
            i++; string name = t[i++].S;
            if (!t[i].Is("ON")) throw Syntax(t[i]);
            i++; string table = Name(t, ref i);
            var o = Table(sc.E, table);
            if (t[i].K != T.LP) throw Syntax(t[i]);
            int c = Close(t, i);
            var cols = t.GetRange(i + 1, c - i - 1);
            string sql = "CREATE " + (unique ? "UNIQUE " : "") + "INDEX IF NOT EXISTS " + Q(o.Name + "__" + name) + " ON " + Q(o.Name) + " (" +
                string.Join(", ", Parser.Split(cols).Select(p => string.Join(" ", p.Select(x => x.IsIdent && !x.Is("ASC") && !x.Is("DESC") ? Q(x.S) : x.S)))) + ")";
            sc.E.Run(sql, sc);
        }

        static void Drop(List<Tok> t, Scope sc)
        {
            var e = sc.E; int i = 1;
            string what = t[i++].Upper;
            bool ifExists = false;
            if (i + 1 < t.Count && t[i].Is("IF") && t[i + 1].Is("EXISTS")) { ifExists = true; i += 2; }
            while (i < t.Count)
            {
                if (what == "INDEX")
                {
                    string a = Name(t, ref i), table = null;
                    if (i < t.Count && t[i].Is("ON")) { i++; table = Name(t, ref i); }
                    else { var parts = t.Skip(1).Where(x => x.IsIdent && !x.Is("IF") && !x.Is("EXISTS")).Select(x => x.S).ToList(); if (parts.Count >= 2) { table = parts[parts.Count - 2]; a = parts[parts.Count - 1]; } }
                    e.Run("DROP INDEX IF EXISTS " + Q((table ?? "") + "__" + a), sc);
                }
                else
                {
                    string name = Name(t, ref i);
                    var o = e.Find(name);
                    string kinds = what switch { "TABLE" => "U", "VIEW" => "V", "PROC" => "P", "PROCEDURE" => "P", "FUNCTION" => "FN IF TF", "SCHEMA" => "SCHEMA", _ => throw Syntax(t[1]) };
                    if (o == null || !kinds.Split(' ').Contains(o.Kind))
                    {
                        if (ifExists) { if (i < t.Count && t[i].K == T.Comma) { i++; continue; } break; }
                        throw new SqlError(3701, "Cannot drop the " + what.ToLowerInvariant() + " '" + name + "', because it does not exist or you do not have permission.");
                    }
                    if (o.Kind == "U") { e.Run("DROP TABLE " + Q(o.Name), sc); e.Run("DELETE FROM sqlite_sequence WHERE name = @n", null, Engine.P("@n", o.Name)); }
                    if (o.Kind == "V") e.Run("DROP VIEW " + Q(o.Name), sc);
                    if (o.Kind == "SCHEMA") e.Schemas.Remove(o.Name);
                    e.RemoveObject(o.Name);
                }
                if (i < t.Count && t[i].K == T.Comma) i++; else break;
            }
        }

        static void AlterTable(string name, List<Tok> t, int i, Scope sc)
        {
            var e = sc.E; var o = Table(e, name);
            if (i < t.Count && t[i].Is("WITH")) i += 2;
            if (i >= t.Count) throw Syntax(null);
            var w = t[i].Upper; i++;
            if (w == "NOCHECK" || w == "CHECK") return;
            if (w == "ADD")
            {
                foreach (var part in Parser.Split(t.GetRange(i, t.Count - i)))
                {
                    var p = part; if (p.Count > 0 && p[0].Is("COLUMN")) p = p.GetRange(1, p.Count - 1);
                    if (p.Count == 0) throw Syntax(null);
                    if (p[0].Is("CONSTRAINT") || p[0].Is("PRIMARY") || p[0].Is("UNIQUE") || p[0].Is("FOREIGN") || p[0].Is("CHECK") || p[0].Is("DEFAULT"))
                    {
                        int u = p.FindIndex(x => x.Is("UNIQUE"));
                        int g = p.FindIndex(x => x.K == T.LP);
                        if (u >= 0 && g > u)
                            e.Run("CREATE UNIQUE INDEX IF NOT EXISTS " + Q(o.Name + "__u" + e.NewTempName()) + " ON " + Q(o.Name) + " (" +
                                string.Join(", ", p.GetRange(g + 1, Close(p, g) - g - 1).Where(x => x.IsIdent && !x.Is("ASC") && !x.Is("DESC")).Select(x => Q(x.S))) + ")", sc);
                        int df = p.FindIndex(x => x.Is("DEFAULT")), f = p.FindIndex(x => x.Is("FOR"));
                        if (df >= 0 && f > df) SetDefault(o, p[f + 1].S, Expr(p.GetRange(df + 1, f - df - 1), sc, o.Col(p[f + 1].S)?.Type), sc);
                        continue;
                    }
                    if (o.Col(p[0].S) != null) throw new SqlError(2705, "Column names in each table must be unique. Column name '" + p[0].S + "' in table '" + name + "' is specified more than once.");
                    var tmp = CreateTable(e.NewTempName(), p, sc, true);
                    e.DropTemp(tmp.Name);
                    var c = tmp.Cols[0];
                    var def = ColumnSql(p, sc, c);
                    e.Run("ALTER TABLE " + Q(o.Name) + " ADD COLUMN " + def.sql, sc);
                    if (def.nonConstDefault != null) e.Run("UPDATE " + Q(o.Name) + " SET " + Q(c.Name) + " = " + def.nonConstDefault, sc);
                    o.Cols.Add(c); e.SaveColumns(o);
                }
                return;
            }
            if (w == "DROP")
            {
                if (t[i].Is("CONSTRAINT")) return;
                if (t[i].Is("COLUMN")) i++;
                foreach (var part in Parser.Split(t.GetRange(i, t.Count - i)))
                {
                    var c = o.Col(part[0].S) ?? throw new SqlError(4924, "ALTER TABLE DROP COLUMN failed because column '" + part[0].S + "' does not exist in table '" + name + "'.");
                    e.Run("ALTER TABLE " + Q(o.Name) + " DROP COLUMN " + Q(c.Name), sc);
                    o.Cols.Remove(c); e.SaveColumns(o);
                }
                return;
            }
            if (w == "ALTER" && t[i].Is("COLUMN"))
            {
                i++; var c = o.Col(t[i].S) ?? throw new SqlError(4924, "ALTER TABLE ALTER COLUMN failed because column '" + t[i].S + "' does not exist in table '" + name + "'.");
                i++; c.TypeText = TypeText(t, ref i); c.Type = SqlType.Parse(c.TypeText);
                if (i + 1 < t.Count && t[i].Is("NOT") && t[i + 1].Is("NULL")) c.Nullable = false; else if (i < t.Count && t[i].Is("NULL")) c.Nullable = true;
                Rebuild(o, sc);
                return;
            }
            throw Syntax(t[i - 1]);
        }

        static (string sql, string nonConstDefault) ColumnSql(List<Tok> p, Scope sc, ColInfo c)
        {
            var sb = new StringBuilder(Q(c.Name) + " " + Lite(c.TypeText));
            int d = p.FindIndex(x => x.Is("DEFAULT")); string dflt = null;
            if (d >= 0)
            {
                int i = d + 1;
                if (i < p.Count && p[i].K == T.Op) i++;
                if (i < p.Count && p[i].K == T.LP) i = Close(p, i) + 1; else if (i + 1 < p.Count && p[i + 1].K == T.LP) i = Close(p, i + 1) + 1; else i++;
                dflt = Expr(p.GetRange(d + 1, i - d - 1), sc, c.Type);
            }
            bool constant = dflt == null || !dflt.Contains("(");
            bool notNull = p.Any(x => x.Is("NOT")) && p.Any(x => x.Is("NULL"));
            if (notNull && dflt != null && constant) sb.Append(" NOT NULL");
            if (dflt != null && constant) sb.Append(" DEFAULT (" + dflt + ")");
            if (c.Type.IsText || c.Type.Kind == TK.Guid) sb.Append(" COLLATE NOCASE");
            return (sb.ToString(), constant ? null : dflt);
        }

        static void SetDefault(ObjInfo o, string col, string expr, Scope sc)
        {
            var c = o.Col(col) ?? throw new SqlError(1752, "Column '" + col + "' in table '" + o.Name + "' is invalid for creating a default constraint.");
            var r = sc.E.Run("SELECT sql FROM sqlite_master WHERE type = 'table' AND name = @n", null, Engine.P("@n", o.Name));
            string sql = (string)r.Rows[0][0];
            // Rewrite the column definition inside the stored CREATE TABLE text, then copy the data over.
            string head = Q(c.Name) + " " + Lite(c.TypeText);
            int at = sql.IndexOf(head, StringComparison.OrdinalIgnoreCase);
            if (at < 0) return;
            int end = at + head.Length;
            string rest = sql.Substring(end);
            int cut = rest.IndexOf(", ", StringComparison.Ordinal); if (cut < 0) cut = rest.LastIndexOf(')');
            string coldef = rest.Substring(0, cut);
            int dp = coldef.IndexOf(" DEFAULT (", StringComparison.Ordinal);
            if (dp >= 0) { int close = coldef.IndexOf(" COLLATE", dp, StringComparison.Ordinal); coldef = coldef.Substring(0, dp) + (close >= 0 ? coldef.Substring(close) : ""); }
            coldef = coldef.Replace(" COLLATE NOCASE", "") + " DEFAULT (" + expr + ")" + (coldef.Contains("COLLATE NOCASE") ? " COLLATE NOCASE" : "");
            Recreate(o, sql.Substring(0, end) + coldef + rest.Substring(cut), sc);
        }

        static void Rebuild(ObjInfo o, Scope sc)
        {
            var r = sc.E.Run("SELECT sql FROM sqlite_master WHERE type = 'table' AND name = @n", null, Engine.P("@n", o.Name));
            string sql = (string)r.Rows[0][0];
            foreach (var c in o.Cols.Where(x => !x.Identity))
            {
                int at = sql.IndexOf(Q(c.Name) + " ", StringComparison.OrdinalIgnoreCase);
                if (at < 0) continue;
                int ts = at + c.Name.Length + 3, te = ts;
                int depth = 0;
                while (te < sql.Length && (depth > 0 || (sql[te] != ' ' && sql[te] != ',' && !(sql[te] == ')' && depth == 0)))) { if (sql[te] == '(') depth++; if (sql[te] == ')') depth--; te++; }
                sql = sql.Substring(0, ts) + Lite(c.TypeText) + sql.Substring(te);
            }
            Recreate(o, sql, sc);
            sc.E.SaveColumns(o);
        }

        static void Recreate(ObjInfo o, string createSql, Scope sc)
        {
            var e = sc.E; string tmp = "__rebuild_" + o.Name;
            e.Run("ALTER TABLE " + Q(o.Name) + " RENAME TO " + Q(tmp), sc);
            e.Run(createSql, sc);
            string cols = string.Join(", ", o.Cols.Where(c => !c.TypeText.Contains("GENERATED")).Select(c => Q(c.Name)));
            e.Run("INSERT INTO " + Q(o.Name) + " (" + cols + ") SELECT " + cols + " FROM " + Q(tmp), sc);
            e.Run("DROP TABLE " + Q(tmp), sc);
        }

        public static void Rename(string from, string to, string kind, Scope sc)
        {
            var e = sc.E;
            var parts = from.Split('.').Select(x => x.Trim('[', ']')).ToList();
            if (kind != null && kind.Equals("COLUMN", StringComparison.OrdinalIgnoreCase))
            {
                var o = Table(e, parts[parts.Count - 2]); var c = o.Col(parts[parts.Count - 1]) ?? throw new SqlError(15248, "Either the parameter @objname is ambiguous or the claimed @objtype (COLUMN) is wrong.");
                e.Run("ALTER TABLE " + Q(o.Name) + " RENAME COLUMN " + Q(c.Name) + " TO " + Q(to), sc);
                c.Name = to; e.SaveColumns(o); return;
            }
            var t = e.Find(parts[parts.Count - 1]) ?? throw new SqlError(15248, "Either the parameter @objname is ambiguous or the claimed @objtype (OBJECT) is wrong.");
            if (t.Kind != "U") throw new SqlError(50000, "sp_rename supports tables and columns only in the SQL Server stand-in.");
            e.Run("ALTER TABLE " + Q(t.Name) + " RENAME TO " + Q(to), sc);
            e.RemoveObject(t.Name); t.Name = to; e.AddObject(t);
        }
    }
}
