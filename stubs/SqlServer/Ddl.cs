// Stand-in for SQL Server: the DDL that install scripts use. CREATE TABLE (IDENTITY, defaults,
// primary keys; the declared column types are kept in the catalog and as SQLite declared types),
// CREATE VIEW (translated), CREATE PROCEDURE / FUNCTION (kept as text, run when called).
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
            int j = 1;
            if (t.Count <= j) throw Syntax(null);
            var what = t[j].Upper;
            switch (what)
            {
                case "TABLE":
                    {
                        int i = j + 1; var name = Name(t, ref i);
                        if (i >= t.Count || t[i].K != T.LP) throw Syntax(t.ElementAtOrDefault(i));
                        int end = Close(t, i);
                        if (e.Find(name) != null) throw Exists(name);
                        CreateTable(name, t.GetRange(i + 1, end - i - 1), sc, false);
                        return;
                    }
                case "VIEW": CreateView(d, j, sc); return;
                case "PROC": case "PROCEDURE": case "FUNCTION": CreateRoutine(d, sc); return;
                // Any other word after CREATE, such as INDEX or TRIGGER, gives error 343 in this
                // stub, while SQL Server creates those objects.
                default: throw new SqlError(343, "Unknown object type '" + t[j].S + "' used in a CREATE, DROP, or ALTER statement.", 15);
            }
        }

        public static string Name(List<Tok> t, ref int i)
        {
            if (i >= t.Count || !t[i].IsIdent) throw Syntax(t.ElementAtOrDefault(i));
            string n = t[i++].S;
            // Only the last part of a dotted name is kept. So dbo.Users and other.Users name the
            // same object in this stub, while SQL Server keeps them apart by schema.
            while (i + 1 < t.Count && t[i].K == T.Dot && t[i + 1].IsIdent) { n = t[i + 1].S; i += 2; }
            return n;
        }

        static int Close(List<Tok> t, int i)
        {
            int d = 0;
            for (int k = i; k < t.Count; k++) { if (t[k].K == T.LP) d++; else if (t[k].K == T.RP && --d == 0) return k; }
            throw Syntax(null);
        }

        /// <summary>Reads a type at i ("[nvarchar](50)", "decimal(18, 2)", "int") and returns its canonical text.</summary>
        static string TypeText(List<Tok> t, ref int i)
        {
            if (i >= t.Count || !t[i].IsIdent) throw Syntax(t.ElementAtOrDefault(i));
            string n = t[i++].S.ToLowerInvariant();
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
            var cols = new List<string>(); var cons = new List<string>(); string pk = null;
            foreach (var part in Parser.Split(def))
            {
                if (part.Count == 0) continue;
                int i = 0;
                var k = part[i];
                var c = new ColInfo { Name = k.S }; i++;
                var sb = new StringBuilder(Q(c.Name));
                if (i < part.Count && part[i].Is("AS"))
                {
                    var expr = part.GetRange(i + 1, part.Count - i - 1).TakeWhile(x => !x.Is("PERSISTED")).ToList();
                    // A computed column that is another column of this table (ID AS (PictureID)) has that column's type.
                    var same = expr.Count == 3 && expr[1].IsIdent ? o.Cols.FirstOrDefault(x => string.Equals(x.Name, expr[1].S, StringComparison.OrdinalIgnoreCase)) : null;
                    var et = same != null ? same.Type : new Translator(e, sc).ExprType(expr);
                    c.Type = et ?? SqlType.NVarChar; c.TypeText = c.Type.ToString();
                    sb.Append(" " + c.TypeText + " GENERATED ALWAYS AS (" + Expr(expr, sc, null) + ") VIRTUAL");
                    o.Cols.Add(c); cols.Add(sb.ToString()); continue;
                }
                c.TypeText = TypeText(part, ref i); c.Type = SqlType.Parse(c.TypeText);
                string dflt = null; bool notNull = false, colPk = false;
                // Only IDENTITY, NULL, NOT NULL, DEFAULT and PRIMARY KEY are read after the type.
                // Any other column constraint, such as UNIQUE, CHECK, REFERENCES or a named
                // CONSTRAINT, is a syntax error here, though SQL Server accepts it.
                while (i < part.Count)
                {
                    var x = part[i];
                    if (x.Is("IDENTITY"))
                    {
                        c.Identity = true; i++;
                        // The seed and increment inside IDENTITY(seed, increment) are skipped, so
                        // new values come from SQLite's rowid. SQL Server honors both.
                        if (i < part.Count && part[i].K == T.LP) i = Close(part, i) + 1;
                    }
                    else if (x.Is("NOT") && i + 1 < part.Count && part[i + 1].Is("NULL")) { notNull = true; i += 2; }
                    else if (x.Is("NULL")) i++;
                    else if (x.Is("DEFAULT"))
                    {
                        int a = ++i;
                        if (i < part.Count && part[i].K == T.Op && (part[i].S == "-" || part[i].S == "+")) i++;
                        if (i < part.Count && part[i].K == T.LP) i = Close(part, i) + 1;
                        else if (i + 1 < part.Count && part[i].IsIdent && part[i + 1].K == T.LP) i = Close(part, i + 1) + 1;
                        else i++;
                        dflt = Expr(part.GetRange(a, i - a), sc, c.Type);
                    }
                    else if (x.Is("PRIMARY") && i + 1 < part.Count && part[i + 1].Is("KEY")) { colPk = true; i += 2; }
                    else throw Syntax(x);
                }
                c.Nullable = !notNull && !c.Identity;
                if (c.Identity)
                {
                    // Any decimal passes this check whatever its scale, while SQL Server rejects
                    // an identity column of decimal or numeric with a nonzero scale.
                    if (!c.Type.IsInteger && c.Type.Kind != TK.Decimal) throw new SqlError(2749, "Identity column '" + c.Name + "' must be of data type int, bigint, smallint, tinyint, or decimal or numeric with a scale of 0, and constrained to be nonnullable.");
                    // The identity column always becomes the SQLite primary key, which SQL Server
                    // does not do for IDENTITY alone. A PRIMARY KEY declared on another column of
                    // the same table is then made UNIQUE when the table text is built.
                    sb.Append(" INTEGER PRIMARY KEY" + (temp ? "" : " AUTOINCREMENT"));
                }
                else
                {
                    sb.Append(" " + Lite(c.TypeText));
                    if (notNull) sb.Append(" NOT NULL");
                    if (dflt != null) sb.Append(" DEFAULT (" + dflt + ")");
                    if (c.Type.IsText || c.Type.Kind == TK.Guid) sb.Append(" COLLATE NOCASE");
                    if (colPk) pk = c.Name;
                    if (c.Type.IsText && c.Type.Len > 0) cons.Add("CONSTRAINT [__len_" + c.Name + "] CHECK (length(" + Q(c.Name) + ") <= " + c.Type.Len + ")");
                }
                o.Cols.Add(c); cols.Add(sb.ToString());
            }
            if (pk != null) { cons.Insert(0, (o.IdentityCol != null ? "UNIQUE (" : "PRIMARY KEY (") + Q(pk) + ")"); o.Col(pk).Nullable = false; }
            string sql = "CREATE " + (temp ? "TEMP " : "") + "TABLE " + Q(name) + " (" + string.Join(", ", cols.Concat(cons)) + ")";
            e.Run(sql, sc);
            e.AddObject(o, !temp);
            return o;
        }

        static void CreateView(DdlS d, int j, Scope sc)
        {
            var t = d.Toks; var e = sc.E; int i = j + 1;
            string name = Name(t, ref i);
            if (i >= t.Count || !t[i].Is("AS")) throw Syntax(t.ElementAtOrDefault(i));
            var body = t.GetRange(i + 1, t.Count - i - 1);
            while (body.Count > 0 && body[body.Count - 1].K == T.Semi) body.RemoveAt(body.Count - 1);
            if (e.Find(name) != null) throw Exists(name);
            var tr = new Translator(e, sc) { ViewBody = true }.Translate(body);
            if (tr.Kind != "SELECT" || tr.Assign != null) throw Syntax(body.FirstOrDefault());
            e.Run("CREATE VIEW " + Q(name) + " AS " + tr.Sql, sc);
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

        static void CreateRoutine(DdlS d, Scope sc)
        {
            var e = sc.E;
            var r = new Parser(d.Toks, d.Text).Routine();
            if (e.Find(r.Name) != null) throw Exists(r.Name);
            var o = new ObjInfo { Name = r.Name, Kind = r.Kind, Definition = d.Text, Routine = r };
            if (r.Kind == "TF")
            {
                foreach (var part in Parser.Split(r.ReturnTable))
                {
                    if (part.Count < 2) continue;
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
    }
}
