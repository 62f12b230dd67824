// Stand-in for SQL Server: the procedural part of T-SQL. A batch is split into statements
// (IF/ELSE, BEGIN/END, WHILE, DECLARE, SET, EXEC, RETURN, CREATE and plain SQL statements); the
// control flow and variables run here, each SQL statement is translated for SQLite and run.
// Stored procedures and functions are kept as text and run here when called.
using System;
using System.Collections.Generic;
using System.Linq;

namespace SqlServerStandIn
{
    public abstract class Stmt { }
    public sealed class SqlS : Stmt { public List<Tok> Toks; }
    public sealed class IfS : Stmt { public List<Tok> Cond; public Stmt Then, Else; }
    public sealed class WhileS : Stmt { public List<Tok> Cond; public Stmt Body; }
    public sealed class BlockS : Stmt { public List<Stmt> Body = new List<Stmt>(); }
    public sealed class DeclS : Stmt { public List<(string Name, List<Tok> Type, List<Tok> Table)> Vars = new List<(string, List<Tok>, List<Tok>)>(); }
    public sealed class SetS : Stmt { public string Var; public List<Tok> Expr, Option; }
    public sealed class ExecS : Stmt { public string Proc; public List<(string Name, List<Tok> Expr)> Args = new List<(string, List<Tok>)>(); }
    public sealed class ReturnS : Stmt { public List<Tok> Expr; }
    public sealed class DdlS : Stmt { public List<Tok> Toks; public string Text; }

    public sealed class ParamDef { public string Name; public SqlType Type; public List<Tok> Default; }

    public sealed class Routine
    {
        public string Name, Kind; public List<ParamDef> Params = new List<ParamDef>();
        public SqlType Returns; public string ReturnVar; public List<Tok> ReturnTable, InlineBody; public List<Stmt> Body;
    }

    /// <summary>Splits T-SQL tokens into statements.</summary>
    public sealed class Parser
    {
        readonly List<Tok> t; readonly string src; int p;
        /// <summary>
        /// Only these words start a statement here, so EXECUTE, PRINT, BREAK, CONTINUE, GOTO, THROW
        /// and RAISERROR, which SQL Server accepts, end up at the syntax error in Statement. BEGIN
        /// TRY and BEGIN TRAN fail the same way inside the BEGIN case.
        /// </summary>
        public static readonly HashSet<string> Starters = new HashSet<string>(StringComparer.OrdinalIgnoreCase) {
            "SELECT", "INSERT", "UPDATE", "DELETE", "IF", "ELSE", "BEGIN", "END", "DECLARE", "SET", "EXEC", "RETURN", "WHILE", "CREATE", "WITH" };

        public Parser(string sql) { src = sql; t = Lexer.Lex(sql); }
        public Parser(List<Tok> toks, string text) { t = toks; src = text; }

        Tok Cur => p < t.Count ? t[p] : null;
        Tok At(int i) => i < t.Count ? t[i] : null;
        static SqlError Syntax(Tok x) => new SqlError(102, "Incorrect syntax near " + (x == null ? "the end of the batch" : "'" + x.S + "'") + ".", 15);

        public List<Stmt> ParseAll()
        {
            var r = new List<Stmt>();
            while (p < t.Count)
            {
                if (Cur.K == T.Semi) { p++; continue; }
                if (r.Count == 0 && (Cur.K == T.Word || Cur.K == T.Name) && !Starters.Contains(Cur.S) && (At(p + 1) == null || At(p + 1).K != T.LP) && Cur.S.ToUpperInvariant() != "GO")
                { r.Add(Exec()); continue; }
                r.Add(Statement());
            }
            return r;
        }

        bool IsCte(int i) => At(i) != null && At(i).Is("WITH") && At(i + 1) != null && At(i + 1).IsIdent &&
            (At(i + 2) != null && At(i + 2).Is("AS") || At(i + 2)?.K == T.LP && ParenEnd(i + 2) is int e && At(e + 1) != null && At(e + 1).Is("AS"));

        int ParenEnd(int i)
        {
            int d = 0;
            for (int j = i; j < t.Count; j++) { if (t[j].K == T.LP) d++; else if (t[j].K == T.RP && --d == 0) return j; }
            throw Syntax(null);
        }

        bool IsStarter(int i)
        {
            var x = t[i];
            if (x.K != T.Word || !Starters.Contains(x.S)) return false;
            if (x.Is("WITH")) return IsCte(i);
            if (i > 0 && t[i - 1].Is("ON") && (x.Is("DELETE") || x.Is("UPDATE"))) return false;
            if (i > 0 && x.Is("SET") && (t[i - 1].Is("DELETE") || t[i - 1].Is("UPDATE"))) return false;
            return true;
        }

        /// <summary>Index just past an expression: stops at a statement keyword, ';', END/ELSE outside CASE, or a comma.</summary>
        int ExprEnd(int i, bool comma)
        {
            int depth = 0, cases = 0;
            for (; i < t.Count; i++)
            {
                var x = t[i];
                if (x.K == T.LP) { depth++; continue; }
                if (x.K == T.RP) { if (--depth < 0) throw Syntax(x); continue; }
                if (depth > 0) continue;
                if (x.K == T.Semi || comma && x.K == T.Comma) break;
                if (x.Is("CASE")) { cases++; continue; }
                if (x.Is("END")) { if (cases > 0) { cases--; continue; } break; }
                if (x.Is("ELSE") && cases > 0) continue;
                if (IsStarter(i)) break;
            }
            return i;
        }

        /// <summary>Index just past a SQL statement (SELECT/INSERT/UPDATE/DELETE/WITH…/DDL) starting at i.</summary>
        int SqlEnd(int i)
        {
            string kind = t[i].Upper; bool insBody = false, updSet = false; int depth = 0, cases = 0;
            if (kind == "WITH") kind = "WITH?";
            for (i++; i < t.Count; i++)
            {
                var x = t[i];
                if (x.K == T.LP) { depth++; continue; }
                if (x.K == T.RP) { if (--depth < 0) throw Syntax(x); continue; }
                if (depth > 0) continue;
                if (x.K == T.Semi) break;
                if (x.Is("CASE")) { cases++; continue; }
                if (x.Is("END")) { if (cases > 0) { cases--; continue; } break; }
                if (x.Is("ELSE")) { if (cases > 0) continue; break; }
                if (kind == "INSERT" && (x.Is("VALUES") || x.Is("DEFAULT"))) insBody = true;
                if (!IsStarter(i)) continue;
                var prev = t[i - 1];
                string w = x.Upper;
                if (w == "WITH") throw new SqlError(319, "Incorrect syntax near the keyword 'with'. If this statement is a common table expression, an xmlnamespaces clause or a change tracking context clause, the previous statement must be terminated with a semicolon.", 15);
                if (kind == "WITH?" && (w == "SELECT" || w == "INSERT" || w == "UPDATE" || w == "DELETE")) { kind = w; continue; }
                if (w == "SELECT" && (prev.Is("UNION") || prev.Is("ALL") || prev.Is("EXCEPT") || prev.Is("INTERSECT") || prev.K == T.LP)) continue;
                if (kind == "INSERT" && !insBody && (w == "SELECT" || w == "EXEC" || w == "EXECUTE")) { insBody = true; continue; }
                if (kind == "UPDATE" && !updSet && w == "SET") { updSet = true; continue; }
                break;
            }
            return i;
        }

        List<Tok> Slice(int a, int b) => t.GetRange(a, b - a);

        public Stmt Statement()
        {
            var k = Cur;
            if (k == null) throw Syntax(null);
            if (k.K == T.LP) { int e = SqlEnd(p); var s = new SqlS { Toks = Slice(p, e) }; p = e; return s; }
            if (k.K != T.Word) throw Syntax(k);
            switch (k.Upper)
            {
                case "BEGIN":
                    {
                        p++;
                        var b = new BlockS();
                        while (true)
                        {
                            if (Cur == null) throw Syntax(null);
                            if (Cur.K == T.Semi) { p++; continue; }
                            if (Cur.Is("END")) { p++; break; }
                            b.Body.Add(Statement());
                        }
                        return b;
                    }
                case "IF":
                    {
                        int e = ExprEnd(p + 1, false);
                        if (e == p + 1) throw Syntax(At(e));
                        var s = new IfS { Cond = Slice(p + 1, e) }; p = e;
                        while (Cur?.K == T.Semi) p++;
                        s.Then = Statement();
                        int save = p;
                        while (Cur?.K == T.Semi) p++;
                        if (Cur != null && Cur.Is("ELSE")) { p++; s.Else = Statement(); } else p = save;
                        return s;
                    }
                case "WHILE":
                    {
                        int e = ExprEnd(p + 1, false);
                        var s = new WhileS { Cond = Slice(p + 1, e) }; p = e;
                        s.Body = Statement();
                        return s;
                    }
                case "DECLARE": return Declare();
                case "SET": return Set();
                case "EXEC": p++; return Exec();
                case "RETURN":
                    {
                        p++;
                        if (Cur == null || Cur.K == T.Semi || Cur.Is("END") || IsStarter(p)) return new ReturnS();
                        int e = ExprEnd(p, false); var s = new ReturnS { Expr = Slice(p, e) }; p = e; return s;
                    }
                case "CREATE":
                    {
                        var w = At(p + 1);
                        if (w != null && (w.Is("PROC") || w.Is("PROCEDURE") || w.Is("FUNCTION") || w.Is("VIEW")))
                        {
                            var s = new DdlS { Toks = Slice(p, t.Count), Text = src.Substring(k.Pos) }; p = t.Count; return s;
                        }
                        int e = SqlEnd(p); var d = new DdlS { Toks = Slice(p, e) }; p = e; return d;
                    }
                case "SELECT": case "INSERT": case "UPDATE": case "DELETE": case "WITH":
                    {
                        if (k.Is("WITH") && !IsCte(p)) throw Syntax(k);
                        int e = SqlEnd(p); var s = new SqlS { Toks = Slice(p, e) }; p = e; return s;
                    }
                // Any leading word without a case above raises error 102 here, including
                // statements SQL Server runs, such as PRINT, BREAK, CONTINUE or GOTO.
                default: throw Syntax(k);
            }
        }

        Stmt Declare()
        {
            p++; var s = new DeclS();
            while (true)
            {
                if (Cur?.K != T.Var) throw Syntax(Cur);
                string name = Cur.S; p++;
                if (Cur != null && Cur.Is("AS")) p++;
                if (Cur != null && Cur.Is("TABLE"))
                {
                    p++; if (Cur?.K != T.LP) throw Syntax(Cur);
                    int e = ParenEnd(p); s.Vars.Add((name, null, Slice(p + 1, e))); p = e + 1;
                }
                else
                {
                    int a = p; if (Cur == null || !Cur.IsIdent) throw Syntax(Cur);
                    p++; if (Cur?.K == T.LP) p = ParenEnd(p) + 1;
                    s.Vars.Add((name, Slice(a, p), null));
                }
                // A declaration with an initial value, as in DECLARE @n int = 5, is not read. The
                // '=' is left behind and the next Statement call rejects it with error 102, while
                // SQL Server accepts the initializer.
                if (Cur?.K == T.Comma) { p++; continue; }
                return s;
            }
        }

        Stmt Set()
        {
            p++;
            if (Cur?.K == T.Var)
            {
                var s = new SetS { Var = Cur.S }; p++;
                if (Cur == null || !Cur.IsOp("=")) throw Syntax(Cur);
                int e = ExprEnd(p + 1, false); s.Expr = Slice(p + 1, e); p = e;
                return s;
            }
            int end = ExprEnd(p, false); var o = new SetS { Option = Slice(p, end) }; p = end;
            return o;
        }

        Stmt Exec()
        {
            var s = new ExecS();
            if (Cur == null || !Cur.IsIdent) throw Syntax(Cur);
            string name = Cur.S; p++;
            while (Cur?.K == T.Dot && At(p + 1) != null && At(p + 1).IsIdent) { name = At(p + 1).S; p += 2; }
            s.Proc = name;
            int end = ExprEnd(p, false);
            foreach (var a in Split(Slice(p, end)))
            {
                var x = a;
                if (x.Count >= 2 && x[0].K == T.Var && x[1].IsOp("=")) s.Args.Add((x[0].S, x.GetRange(2, x.Count - 2)));
                else s.Args.Add((null, x));
            }
            p = end;
            return s;
        }

        /// <summary>Splits tokens at commas outside parentheses.</summary>
        public static List<List<Tok>> Split(List<Tok> x)
        {
            var r = new List<List<Tok>>(); if (x.Count == 0) return r;
            int d = 0, a = 0;
            for (int i = 0; i < x.Count; i++)
            {
                if (x[i].K == T.LP) d++; else if (x[i].K == T.RP) d--;
                else if (x[i].K == T.Comma && d == 0) { r.Add(x.GetRange(a, i - a)); a = i + 1; }
            }
            r.Add(x.GetRange(a, x.Count - a));
            return r;
        }

        // ---- CREATE PROCEDURE / FUNCTION headers ----

        /// <summary>Reads "name" (with optional schema) at p, returning the bare name.</summary>
        public string ObjectName()
        {
            if (Cur == null || !Cur.IsIdent) throw Syntax(Cur);
            string n = Cur.S; p++;
            while (Cur?.K == T.Dot && At(p + 1) != null && At(p + 1).IsIdent) { n = At(p + 1).S; p += 2; }
            return n;
        }

        List<ParamDef> Params(bool parens)
        {
            var r = new List<ParamDef>();
            if (parens) { if (Cur?.K != T.LP) throw Syntax(Cur); p++; }
            else if (Cur?.K == T.LP) { parens = true; p++; }
            while (Cur?.K == T.Var)
            {
                var d = new ParamDef { Name = Cur.S }; p++;
                if (Cur != null && Cur.Is("AS")) p++;
                int a = p; p++; if (Cur?.K == T.LP) p = ParenEnd(p) + 1;
                d.Type = SqlType.Parse(string.Concat(Slice(a, p).Select(x => x.S))) ?? throw new SqlError(2715, "Column, parameter, or variable: cannot find data type " + t[a].S + ".");
                if (Cur != null && Cur.IsOp("="))
                {
                    int e = p + 1; if (At(e)?.K == T.Op && At(e).S == "-") e++; e++;
                    d.Default = Slice(p + 1, e); p = e;
                }
                // OUTPUT is skipped. Nothing in CallProcedure copies parameter values back to the
                // caller, unlike SQL Server, which writes output parameters back to the variables
                // passed with OUTPUT in EXEC.
                if (Cur != null && Cur.Is("OUTPUT")) p++;
                r.Add(d);
                if (Cur?.K == T.Comma) p++; else break;
            }
            if (parens) { if (Cur?.K != T.RP) throw Syntax(Cur); p++; }
            return r;
        }

        /// <summary>Parses CREATE PROCEDURE / FUNCTION text into a routine (body statements parsed too).</summary>
        public Routine Routine()
        {
            p = 0;
            if (!Cur.Is("CREATE")) throw Syntax(Cur);
            p++;
            var r = new Routine();
            bool fn = Cur.Is("FUNCTION"); p++;
            r.Name = ObjectName();
            r.Params = Params(fn);
            if (!fn)
            {
                if (Cur == null || !Cur.Is("AS")) throw Syntax(Cur);
                p++; r.Kind = "P"; r.Body = Rest();
                return r;
            }
            if (Cur == null || !Cur.Is("RETURNS")) throw Syntax(Cur);
            p++;
            if (Cur.K == T.Var)
            {
                r.Kind = "TF"; r.ReturnVar = Cur.S; p++;
                if (!Cur.Is("TABLE")) throw Syntax(Cur);
                p++; int e = ParenEnd(p); r.ReturnTable = Slice(p + 1, e); p = e + 1;
                if (Cur != null && Cur.Is("AS")) p++;
                r.Body = Rest(); return r;
            }
            if (Cur.Is("TABLE"))
            {
                r.Kind = "IF"; p++; if (Cur != null && Cur.Is("AS")) p++;
                if (Cur == null || !Cur.Is("RETURN")) throw Syntax(Cur);
                p++;
                var body = Slice(p, t.Count);
                while (body.Count > 0 && body[body.Count - 1].K == T.Semi) body.RemoveAt(body.Count - 1);
                if (body.Count > 1 && body[0].K == T.LP && ParenEnd(p) == t.Count - 1 - (t.Count - p - body.Count)) body = body.GetRange(1, body.Count - 2);
                r.InlineBody = body; return r;
            }
            {
                r.Kind = "FN"; int a = p; p++; if (Cur?.K == T.LP) p = ParenEnd(p) + 1;
                r.Returns = SqlType.Parse(string.Concat(Slice(a, p).Select(x => x.S)));
                if (Cur != null && Cur.Is("AS")) p++;
                r.Body = Rest(); return r;
            }
        }

        List<Stmt> Rest()
        {
            var r = new List<Stmt>();
            while (p < t.Count) { if (Cur.K == T.Semi) { p++; continue; } r.Add(Statement()); }
            return r;
        }
    }

    public static class Interp
    {
        public static string StripSchema(string name)
        {
            var parts = Lexer.Lex(name).Where(x => x.IsIdent).Select(x => x.S).ToList();
            return parts.Count == 0 ? name : parts[parts.Count - 1];
        }

        public static void RunBatch(string sql, Scope sc)
        {
            foreach (var s in new Parser(sql).ParseAll()) { Exec(s, sc); if (sc.Returned) break; }
        }

        public static void Exec(Stmt s, Scope sc)
        {
            switch (s)
            {
                case SqlS q: ExecSql(q.Toks, sc); break;
                case BlockS b:
                    foreach (var x in b.Body) { Exec(x, sc); if (sc.Returned) break; }
                    break;
                case IfS i:
                    if (EvalBool(i.Cond, sc)) Exec(i.Then, sc); else if (i.Else != null) Exec(i.Else, sc);
                    break;
                case WhileS w:
                    // The cap raises error 50000 once the body has run more than a million times.
                    // SQL Server has no such limit: a WHILE loop there runs until its condition
                    // fails.
                    for (int guard = 0; EvalBool(w.Cond, sc); guard++)
                    {
                        if (guard > 1000000) throw new SqlError(50000, "WHILE loop ran too long.");
                        Exec(w.Body, sc);
                        if (sc.Returned) break;
                    }
                    break;
                case DeclS d:
                    foreach (var v in d.Vars)
                    {
                        if (v.Table != null) { DeclareTable(v.Name, v.Table, sc); continue; }
                        var type = SqlType.Parse(string.Concat(v.Type.Select(x => x.S)));
                        if (type == null) throw new SqlError(2715, "Column, parameter, or variable " + v.Name + ": Cannot find data type " + v.Type[0].S + ".");
                        // Here a declaration happens when the statement is executed. A DECLARE
                        // inside a WHILE body therefore fails with error 134 on the second pass,
                        // and one in an IF branch not taken leaves the variable undeclared. In SQL
                        // Server a declaration is not an executed step and covers the rest of the
                        // batch either way.
                        if (sc.Vars.ContainsKey(v.Name)) throw new SqlError(134, "The variable name '" + v.Name + "' has already been declared. Variable names must be unique within a query batch or stored procedure.", 15);
                        var var = new Var { Name = v.Name, Type = type };
                        sc.Vars[v.Name] = var;
                    }
                    break;
                case SetS st:
                    if (st.Var == null) { SetOption(st.Option, sc); break; }
                    {
                        var var = sc.Find(st.Var) ?? throw new SqlError(137, "Must declare the scalar variable \"" + st.Var + "\".", 15);
                        var.Value = Conv.Cast(Eval(st.Expr, sc).v, var.Type);
                    }
                    break;
                case ExecS e: RunExec(e, sc); break;
                case ReturnS r:
                    if (r.Expr != null) sc.ReturnValue = Eval(r.Expr, sc).v;
                    sc.Returned = true;
                    break;
                case DdlS d: Ddl.Run(d, sc); break;
            }
        }

        static void SetOption(List<Tok> o, Scope sc)
        {
            if (o.Count == 0) throw new SqlError(102, "Incorrect syntax near 'SET'.", 15);
            bool on = o[o.Count - 1].Is("ON");
            // Only SET IDENTITY_INSERT has an effect here. Other options such as NOCOUNT,
            // ANSI_NULLS or XACT_ABORT are parsed and then ignored, whereas SQL Server applies
            // them to the session; NOCOUNT, for example, suppresses row count messages there.
            if (o[0].Is("IDENTITY_INSERT"))
            {
                string table = StripSchema(string.Concat(o.Skip(1).Take(o.Count - 2).Select(x => x.ToString())));
                if (sc.E.Find(table) == null) throw new SqlError(1088, "Cannot find the object \"" + table + "\" because it does not exist or you do not have permissions.");
                sc.S.IdentityInsert = on ? table : null;
            }
        }

        public static void DeclareTable(string name, List<Tok> def, Scope sc)
        {
            var o = Ddl.CreateTable(sc.E.NewTempName(), def, sc, true);
            sc.Temps.Add(o.Name);
            sc.Vars[name] = new Var { Name = name, Table = o.Name };
        }

        /// <summary>Evaluates an expression through SQLite (so that functions and subqueries work).</summary>
        public static (object v, SqlType t) Eval(List<Tok> expr, Scope sc)
        {
            var toks = new List<Tok> { new Tok(T.Word, "SELECT") }; toks.AddRange(expr);
            var tr = new Translator(sc.E, sc).Translate(toks);
            try
            {
                var r = sc.E.Run(tr.Sql, sc);
                object v = r.Rows.Count > 0 ? r.Rows[0][0] : null;
                var t = tr.Items != null && tr.Items.Count > 0 ? tr.Items[0].Type : null;
                return (v, t ?? (r.Decl[0] != null ? SqlType.Parse(r.Decl[0]) : null));
            }
            finally { foreach (var x in tr.Temps) sc.E.DropTemp(x); }
        }

        public static bool EvalBool(List<Tok> cond, Scope sc)
        {
            var e = new List<Tok> { new Tok(T.Word, "CASE"), new Tok(T.Word, "WHEN") };
            e.AddRange(cond);
            e.AddRange(new[] { new Tok(T.Word, "THEN"), new Tok(T.Num, "1"), new Tok(T.Word, "ELSE"), new Tok(T.Num, "0"), new Tok(T.Word, "END") });
            return Conv.Long(Eval(e, sc).v) == 1;
        }

        public static void ExecSql(List<Tok> toks, Scope sc)
        {
            var tr = new Translator(sc.E, sc).Translate(toks);
            try
            {
                var r = sc.E.Run(tr.Sql, sc);
                switch (tr.Kind)
                {
                    case "SELECT":
                        if (tr.Assign != null)
                        {
                            if (r.Rows.Count == 0) return;
                            var last = r.Rows[r.Rows.Count - 1];
                            for (int i = 0; i < tr.Assign.Count; i++)
                            {
                                var var = sc.Find(tr.Assign[i]) ?? throw new SqlError(137, "Must declare the scalar variable \"" + tr.Assign[i] + "\".", 15);
                                var.Value = Conv.Cast(last[i], var.Type);
                            }
                            return;
                        }
                        if (sc.InFunction || sc.Sink == null) throw new SqlError(444, "Select statements included within a function cannot return data to a client.", 15);
                        var cols = ResultColumns(tr, r);
                        var rows = new List<object[]>(r.Rows.Count);
                        foreach (var raw in r.Rows)
                        {
                            var row = new object[cols.Count];
                            for (int i = 0; i < cols.Count; i++) row[i] = Conv.ToClr(raw[i], cols[i].Type);
                            rows.Add(row);
                        }
                        sc.Sink.Result(cols, rows);
                        sc.Sink.Done(Cmd.Select, rows.Count);
                        break;
                    default:
                        if (tr.Kind == "INSERT" && tr.Target?.IdentityCol != null && r.Changes > 0)
                        {
                            object id = sc.E.LastRowId;
                            sc.ScopeIdentity = id; sc.S.LastIdentity = id;
                        }
                        sc.Sink?.Done(tr.Kind == "INSERT" ? Cmd.Insert : tr.Kind == "UPDATE" ? Cmd.Update : Cmd.Delete, r.Changes);
                        break;
                }
            }
            finally { foreach (var x in tr.Temps) sc.E.DropTemp(x); }
        }

        /// <summary>The wire name and type of each result column: the declared type of a table column, else the type of the select item, else of the values.</summary>
        static List<Col> ResultColumns(Translation tr, RawResult r)
        {
            int n = r.Names.Length; var cols = new List<Col>(n);
            var items = tr.Items ?? new List<Item>();
            int stars = items.FindIndex(x => x.Star), lastStar = items.FindLastIndex(x => x.Star);
            for (int i = 0; i < n; i++)
            {
                Item it = null; Item star = null;
                if (stars < 0) { if (items.Count == n) it = items[i]; }
                else if (i < stars) it = items[i];
                else if (n - i <= items.Count - 1 - lastStar) it = items[items.Count - (n - i)];
                else star = stars == lastStar ? items[stars] : null;
                SqlType type = null;
                if (r.Decl[i] != null)
                {
                    if (r.Decl[i] == "INTEGER") type = tr.Engine.Find(r.Tables[i])?.Col(r.Origins[i])?.Type ?? SqlType.Int;
                    else type = SqlType.Parse(r.Decl[i]);
                }
                if (type == null && it != null) type = it.Type;
                if (type == null && it == null) type = tr.NameType(star?.StarQual, r.Names[i]);
                if (type == null)
                {
                    foreach (var row in r.Rows)
                        if (row[i] != null) { var vt = Conv.TypeOfValue(row[i]); if (type == null || vt.Rank > type.Rank) type = vt; if (vt.IsText) break; }
                    type = type ?? SqlType.NVarChar;
                }
                cols.Add(new Col(it != null ? it.Name : r.Names[i], type));
            }
            return cols;
        }

        // ---- EXEC, procedures, functions ----

        static void RunExec(ExecS e, Scope sc)
        {
            var args = new List<(string, object, SqlType)>();
            foreach (var a in e.Args)
            {
                if (a.Expr.Count == 1 && a.Expr[0].K == T.Word && !a.Expr[0].Is("NULL") && !a.Expr[0].Is("DEFAULT")) { args.Add((a.Name, a.Expr[0].S, SqlType.NVarChar)); continue; }
                if (a.Expr.Count == 1 && a.Expr[0].Is("DEFAULT")) continue;
                var v = Eval(a.Expr, sc); args.Add((a.Name, v.v, v.t));
            }
            CallProcedure(e.Proc, args, sc);
        }

        static Routine GetRoutine(Engine e, string name, params string[] kinds)
        {
            var o = e.Find(name);
            if (o == null || !kinds.Contains(o.Kind)) return null;
            return o.Routine ??= new Parser(o.Definition).Routine();
        }

        static void BindParams(Routine r, List<(string Name, object Value, SqlType Type)> args, Scope inner, Scope outer)
        {
            for (int i = 0; i < r.Params.Count; i++)
            {
                var d = r.Params[i];
                int k = args.FindIndex(a => a.Name != null && a.Name.Equals(d.Name, StringComparison.OrdinalIgnoreCase));
                if (k < 0 && i < args.Count && args[i].Name == null) k = i;
                object v;
                if (k >= 0) v = args[k].Value;
                else if (d.Default != null) v = Eval(d.Default, outer).v;
                else throw new SqlError(201, "Procedure or function '" + r.Name + "' expects parameter '" + d.Name + "', which was not supplied.");
                inner.Vars[d.Name] = new Var { Name = d.Name, Type = d.Type, Value = Conv.Cast(v, d.Type) };
            }
            foreach (var a in args)
                if (a.Name != null && !r.Params.Any(d => d.Name.Equals(a.Name, StringComparison.OrdinalIgnoreCase)))
                    throw new SqlError(8145, a.Name + " is not a parameter for procedure " + r.Name + ".");
            if (args.Count(a => a.Name == null) > r.Params.Count) throw new SqlError(8144, "Procedure or function " + r.Name + " has too many arguments specified.");
        }

        public static int CallProcedure(string name, List<(string Name, object Value, SqlType Type)> args, Scope caller)
        {
            var r = GetRoutine(caller.E, name, "P") ?? throw new SqlError(2812, "Could not find stored procedure '" + name + "'.");
            using var sc = new Scope(caller.S, caller.Sink);
            BindParams(r, args, sc, caller);
            foreach (var s in r.Body) { Exec(s, sc); if (sc.Returned) break; }
            return sc.ReturnValue == null ? 0 : (int)Conv.Long(sc.ReturnValue);
        }

        /// <summary>Runs a scalar user function (called back from SQLite).</summary>
        public static object CallScalar(Engine e, string name, object[] args)
        {
            var r = GetRoutine(e, name, "FN") ?? throw new SqlError(4121, "Cannot find either column \"dbo\" or the user-defined function or aggregate \"dbo." + name + "\", or the name is ambiguous.");
            var outer = e.Current ?? new Scope(new Session(e), null);
            if (args.Length != r.Params.Count) throw new SqlError(313, "An insufficient number of arguments were supplied for the procedure or function " + name + ".");
            using var sc = new Scope(outer.S, null) { InFunction = true };
            BindParams(r, args.Select(a => ((string)null, a, (SqlType)null)).ToList(), sc, outer);
            var prev = e.Current;
            try { foreach (var s in r.Body) { Exec(s, sc); if (sc.Returned) break; } }
            finally { e.Current = prev; }
            return r.Returns == null ? sc.ReturnValue : Conv.Cast(sc.ReturnValue, r.Returns);
        }

        /// <summary>Runs a multi-statement table function into a temporary table; returns its name.</summary>
        public static string CallTable(Engine e, string name, List<object> args, Scope outer)
        {
            var r = GetRoutine(e, name, "TF");
            using var sc = new Scope(outer.S, null) { InFunction = true };
            BindParams(r, args.Select(a => ((string)null, a, (SqlType)null)).ToList(), sc, outer);
            var o = Ddl.CreateTable(e.NewTempName(), r.ReturnTable, sc, true);
            sc.Vars[r.ReturnVar] = new Var { Name = r.ReturnVar, Table = o.Name };
            foreach (var s in r.Body) { Exec(s, sc); if (sc.Returned) break; }
            return o.Name;
        }

        public static Routine InlineFunction(Engine e, string name) => GetRoutine(e, name, "IF");
        public static Routine Function(Engine e, string name) => GetRoutine(e, name, "FN", "IF", "TF");
    }
}
