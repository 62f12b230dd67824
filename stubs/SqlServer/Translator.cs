// Stand-in for SQL Server: translates one T-SQL statement (SELECT / INSERT / UPDATE / DELETE /
// WITH ...) into SQLite SQL. It handles only the T-SQL forms this project's SQL uses: TOP,
// OFFSET/FETCH, ISNULL, GETDATE(), NEWID(), CONVERT/CAST, SCOPE_IDENTITY()/@@IDENTITY, dbo. as
// the default schema, table hints, SELECT alias = expr, + on strings, 'true'/'false' compared with
// bit, date literals, CROSS/OUTER APPLY, FOR XML RAW, table functions, UPDATE/DELETE ... FROM.
// It also works out the T-SQL type of each select item, so that results go out with the right type.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace SqlServerStandIn
{
    public sealed class Item { public string Name; public SqlType Type; public bool Star; public string StarQual; }

    public sealed class Translation
    {
        public Engine Engine; public string Sql, Kind; public List<Item> Items; public List<string> Assign; public ObjInfo Target;
        public List<string> Temps = new List<string>(); public Func<string, string, SqlType> NameType;
    }

    /// <summary>A token, or a parenthesised group of nodes.</summary>
    public sealed class N
    {
        public Tok T; public List<N> G;
        public N(Tok t) { T = t; }
        public N(List<N> g) { G = g; }
        public bool IsGroup => G != null;
        public bool Is(string w) => T != null && T.Is(w);
        public bool IsOp(string o) => T != null && T.IsOp(o);
        public bool IsIdent => T != null && T.IsIdent;
        public bool Kind(T k) => T != null && T.K == k;
        public static N W(string s) => new N(new Tok(SqlServerStandIn.T.Word, s));
        public static N Nm(string s) => new N(new Tok(SqlServerStandIn.T.Name, s));
        public static N Str(string s) => new N(new Tok(SqlServerStandIn.T.Str, s));
        public static N Num(string s) => new N(new Tok(SqlServerStandIn.T.Num, s));
        public static N Op(string s) => new N(new Tok(SqlServerStandIn.T.Op, s));
        public static N Comma => new N(new Tok(SqlServerStandIn.T.Comma, ","));
        public static N Dot => new N(new Tok(SqlServerStandIn.T.Dot, "."));
    }

    sealed class Source
    {
        public ObjInfo Obj; public List<Item> Items;
        public bool Has(string col) => Obj?.Col(col) != null || Items?.Any(x => !x.Star && string.Equals(x.Name, col, StringComparison.OrdinalIgnoreCase)) == true;
        public SqlType Type(string col) => Obj?.Col(col)?.Type ?? Items?.FirstOrDefault(x => !x.Star && string.Equals(x.Name, col, StringComparison.OrdinalIgnoreCase))?.Type;
    }

    public sealed class Translator
    {
        readonly Engine E; readonly Scope sc;
        public bool ViewBody; public List<ParamDef> Params;
        readonly Dictionary<string, Source> srcs = new Dictionary<string, Source>(StringComparer.OrdinalIgnoreCase);
        readonly List<Source> srcList = new List<Source>();
        readonly Dictionary<string, Source> ctes = new Dictionary<string, Source>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, List<string>> applyStars = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
        Translation tr;

        public Translator(Engine e, Scope s) { E = e; sc = s; }

        static readonly HashSet<string> KW = new HashSet<string>(StringComparer.OrdinalIgnoreCase) {
            "SELECT", "FROM", "WHERE", "GROUP", "ORDER", "BY", "HAVING", "UNION", "ALL", "EXCEPT", "INTERSECT", "JOIN", "INNER", "LEFT", "RIGHT",
            "FULL", "OUTER", "CROSS", "APPLY", "ON", "AND", "OR", "NOT", "AS", "SET", "VALUES", "INTO", "INSERT", "UPDATE", "DELETE", "WITH", "OPTION",
            "FOR", "WHEN", "THEN", "ELSE", "END", "CASE", "IN", "IS", "NULL", "LIKE", "BETWEEN", "EXISTS", "DISTINCT", "TOP", "OFFSET", "FETCH", "ROWS",
            "ROW", "ONLY", "NEXT", "ASC", "DESC", "OVER", "PARTITION", "IF", "BEGIN", "DECLARE", "EXEC", "EXECUTE", "RETURN", "WHILE", "COLLATE",
            "ESCAPE", "PERCENT", "TIES", "PIVOT", "UNPIVOT", "USING", "OUTPUT", "DEFAULT", "RAW", "XML", "ANY", "SOME", "TABLE", "PRINT" };
        static readonly HashSet<string> Registered = new HashSet<string>(StringComparer.OrdinalIgnoreCase) {
            "LEN", "CHARINDEX", "SUBSTRING", "CONCAT", "SIN", "COS", "ACOS", "RADIANS" };
        /// <summary>
        /// ISNULL maps to ifnull, which does not convert the replacement to the type of the first
        /// argument as SQL Server does. So ISNULL(c, 'abcdef') on a two-character column keeps all
        /// six characters here, where SQL Server truncates the replacement to two.
        /// </summary>
        static readonly Dictionary<string, string> Native = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) {
            ["ISNULL"] = "ifnull", ["COALESCE"] = "coalesce", ["COUNT"] = "count", ["SUM"] = "sum", ["AVG"] = "avg", ["MIN"] = "min", ["MAX"] = "max",
            ["ROW_NUMBER"] = "row_number", ["ABS"] = "abs", ["LOWER"] = "lower", ["LTRIM"] = "ltrim", ["RTRIM"] = "rtrim", ["REPLACE"] = "replace",
            ["GETDATE"] = "tsql_getdate", ["NEWID"] = "tsql_newid" };

        static SqlError Syntax(string near) => new SqlError(102, "Incorrect syntax near '" + near + "'.", 15);

        // ---- entry points ----

        public Translation Translate(List<Tok> toks)
        {
            tr = new Translation { Engine = E, NameType = NameType };
            var l = Tree(Normalize(toks));
            if (l.Count == 0) throw Syntax("");
            Collect(l);
            int main = MainKeyword(l);
            tr.Kind = main >= 0 ? l[main].T.Upper : "SELECT";
            if (tr.Kind == "WITH") tr.Kind = "SELECT";
            if (tr.Kind == "SELECT" && main >= 0)
            {
                tr.Items = SelectItems(l, main);
                var assign = AssignItems(l, main);
                if (assign != null) tr.Assign = assign;
            }
            Rw(l, ViewBody);
            switch (tr.Kind)
            {
                case "INSERT": Insert(l, main); break;
                case "UPDATE": Update(l, main); break;
                case "DELETE": Delete(l, main); break;
            }
            var sb = new StringBuilder(); Emit(l, sb); tr.Sql = sb.ToString();
            return tr;
        }

        /// <summary>The select items (names, types) of a SELECT statement, without translating it.</summary>
        public List<Item> Analyze(List<Tok> toks)
        {
            var l = Tree(Normalize(toks)); Collect(l);
            int main = MainKeyword(l);
            return main >= 0 && l[main].Is("SELECT") ? SelectItems(l, main) : new List<Item>();
        }

        public SqlType ExprType(List<Tok> toks) => InferType(Tree(Normalize(toks)));

        SqlType NameType(string qual, string name)
        {
            if (qual != null) return ColType(qual, name);
            foreach (var s in srcList) { var t = s.Type(name); if (t != null) return t; }
            return null;
        }

        static int MainKeyword(List<N> l)
        {
            for (int i = 0; i < l.Count; i++)
                if (l[i].Is("SELECT") || l[i].Is("INSERT") || l[i].Is("UPDATE") || l[i].Is("DELETE")) return i;
            return -1;
        }

        // ---- tokens and trees ----

        List<Tok> Normalize(List<Tok> t)
        {
            var r = new List<Tok>(t.Count);
            for (int i = 0; i < t.Count; i++)
            {
                var x = t[i];
                bool dotted = i + 2 < t.Count && t[i + 1].K == T.Dot && (i == 0 || t[i - 1].K != T.Dot);
                if (x.IsIdent && dotted && t[i + 2].IsIdent)
                {
                    // A database.schema.object name keeps only the object name, so the database
                    // part is ignored rather than resolved as SQL Server would.
                    if (i + 4 < t.Count && t[i + 3].K == T.Dot && t[i + 4].IsIdent && E.Schemas.Contains(t[i + 2].S) && !E.Schemas.Contains(x.S)) { i += 3; continue; }
                    // Known schema prefixes are dropped, so tables of one name in two schemas
                    // resolve to the same object here, while SQL Server keeps a separate object
                    // per schema.
                    if (E.Schemas.Contains(x.S)) { i++; continue; }
                    if (x.S.Equals("INFORMATION_SCHEMA", StringComparison.OrdinalIgnoreCase))
                    { r.Add(new Tok(T.Name, x.S + "_" + t[i + 2].S, x.Pos)); i += 2; continue; }
                }
                // The db..object form likewise keeps only the object name, and the database is
                // ignored.
                if (x.IsIdent && dotted && t[i + 2].K == T.Dot) { i += 2; continue; }
                if (x.K == T.Var)
                {
                    if (x.S.StartsWith("@@"))
                    {
                        if (x.S.Equals("@@IDENTITY", StringComparison.OrdinalIgnoreCase)) { r.Add(new Tok(T.Var, "@__identity", x.Pos)); continue; }
                        // SQL Server supplies every system variable, such as @@ROWCOUNT, @@ERROR
                        // or @@VERSION, but here all except @@IDENTITY raise error 137.
                        throw new SqlError(137, "Must declare the scalar variable \"" + x.S + "\".", 15);
                    }
                    var v = sc?.Find(x.S);
                    if (v?.Table != null) { r.Add(new Tok(T.Name, v.Table, x.Pos)); continue; }
                }
                if ((x.Is("TRUE") || x.Is("FALSE")) && !(i + 1 < t.Count && t[i + 1].K == T.LP)) { r.Add(new Tok(T.Name, x.S, x.Pos)); continue; }
                if (x.Is("WITH") && i + 2 < t.Count && t[i + 1].K == T.LP && t[i + 2].Is("NOLOCK")) { i = SkipGroup(t, i + 1); continue; }
                r.Add(x);
            }
            return r;
        }

        static int SkipGroup(List<Tok> t, int i)
        {
            int d = 0;
            for (int k = i; k < t.Count; k++) { if (t[k].K == T.LP) d++; else if (t[k].K == T.RP && --d == 0) return k; }
            throw Syntax("(");
        }

        static List<N> Tree(List<Tok> t)
        {
            var stack = new Stack<List<N>>(); var cur = new List<N>();
            foreach (var x in t)
            {
                if (x.K == T.LP) { stack.Push(cur); cur = new List<N>(); }
                else if (x.K == T.RP)
                {
                    if (stack.Count == 0) throw Syntax(")");
                    var g = new N(cur); cur = stack.Pop(); cur.Add(g);
                }
                else cur.Add(new N(x));
            }
            if (stack.Count > 0) throw Syntax("(");
            return cur;
        }

        static void Emit(List<N> l, StringBuilder sb)
        {
            for (int i = 0; i < l.Count; i++)
            {
                var x = l[i];
                bool tight = x.Kind(T.Dot) || i > 0 && l[i - 1].Kind(T.Dot) || x.Kind(T.Comma);
                if (sb.Length > 0 && !tight && sb[sb.Length - 1] != '(') sb.Append(' ');
                if (x.IsGroup) { sb.Append('('); Emit(x.G, sb); sb.Append(')'); continue; }
                var t = x.T;
                switch (t.K)
                {
                    case T.Name: sb.Append('[').Append(t.S).Append(']'); break;
                    case T.Str: sb.Append('\'').Append(t.S.Replace("'", "''")).Append('\''); break;
                    default: sb.Append(t.S); break;
                }
            }
        }

        static string EmitText(List<N> l) { var sb = new StringBuilder(); Emit(l, sb); return sb.ToString(); }

        static List<List<N>> SplitComma(List<N> l)
        {
            var r = new List<List<N>>(); var cur = new List<N>();
            foreach (var x in l) { if (x.Kind(T.Comma)) { r.Add(cur); cur = new List<N>(); } else cur.Add(x); }
            if (cur.Count > 0 || r.Count > 0) r.Add(cur);
            return r;
        }

        static List<N> Join(List<List<N>> parts)
        {
            var r = new List<N>();
            for (int i = 0; i < parts.Count; i++) { if (i > 0) r.Add(N.Comma); r.AddRange(parts[i]); }
            return r;
        }

        static List<N> Copy(List<N> l) => l.Select(x => x.IsGroup ? new N(Copy(x.G)) : new N(x.T)).ToList();

        // ---- sources (tables, aliases, derived tables, CTEs) ----

        void Register(string name, Source s)
        {
            if (name == null) return;
            srcs[name] = s; if (!srcList.Contains(s)) srcList.Add(s);
        }

        void Collect(List<N> l)
        {
            bool inFrom = false;
            for (int i = 0; i < l.Count; i++)
            {
                var x = l[i];
                if (x.Is("WITH") && i + 1 < l.Count && l[i + 1].IsIdent) { i = CollectCtes(l, i + 1); continue; }
                if (x.IsGroup) { Collect(x.G); continue; }
                if (x.Is("FROM") || x.Is("JOIN") || x.Is("APPLY") || x.Kind(T.Comma) && inFrom)
                {
                    if (x.Is("FROM")) inFrom = true; else if (x.Is("JOIN")) inFrom = false;
                    i = ReadSource(l, i + 1, false); continue;
                }
                if (x.Is("UPDATE") && i == 0 || x.Is("INTO") || x.Is("INSERT") && i + 1 < l.Count && !l[i + 1].Is("INTO"))
                { i = ReadSource(l, i + 1, true); continue; }
                if (x.T?.K == T.Word && (x.Is("WHERE") || x.Is("GROUP") || x.Is("ORDER") || x.Is("HAVING") || x.Is("UNION") || x.Is("EXCEPT") ||
                    x.Is("INTERSECT") || x.Is("ON") || x.Is("SET") || x.Is("OPTION") || x.Is("FOR") || x.Is("SELECT"))) inFrom = false;
            }
        }

        int CollectCtes(List<N> l, int i)
        {
            while (i < l.Count && l[i].IsIdent)
            {
                string name = l[i].T.S; i++;
                List<string> colNames = null;
                if (i < l.Count && l[i].IsGroup) { colNames = l[i].G.Where(x => x.IsIdent).Select(x => x.T.S).ToList(); i++; }
                if (i >= l.Count || !l[i].Is("AS")) throw Syntax(name);
                i++;
                if (i >= l.Count || !l[i].IsGroup) throw Syntax("AS");
                Collect(l[i].G);
                var s = Derived(l[i].G);
                if (colNames != null && s.Items != null) for (int k = 0; k < colNames.Count && k < s.Items.Count; k++) s.Items[k].Name = colNames[k];
                ctes[name] = s; Register(name, s);
                i++;
                if (i < l.Count && l[i].Kind(T.Comma)) { i++; continue; }
                break;
            }
            return i - 1;
        }

        int ReadSource(List<N> l, int i, bool target)
        {
            if (i >= l.Count) return i - 1;
            var a = l[i]; Source s; string name = null;
            if (a.IsGroup) { Collect(a.G); s = Derived(a.G); i++; }
            else if (a.IsIdent)
            {
                name = a.T.S; i++;
                if (!target && i < l.Count && l[i].IsGroup) { Collect(l[i].G); s = new Source { Obj = E.Find(name) }; i++; name = null; }
                else s = ctes.TryGetValue(name, out var c) ? c : new Source { Obj = E.Find(name) };
            }
            else return i - 1;
            string alias = null;
            if (i < l.Count && l[i].Is("AS")) i++;
            if (!target && i < l.Count && (l[i].Kind(T.Name) || l[i].Kind(T.Word) && !KW.Contains(l[i].T.S))) { alias = l[i].T.S; i++; }
            if (a.IsGroup && alias == null && !target) throw Syntax(")");
            if (a.IsGroup && s.Items != null && !(i < l.Count && l[i].IsGroup))
            {
                for (int k = 0; k < s.Items.Count; k++)
                {
                    var it = s.Items[k];
                    if (it.Star) continue;
                    if (it.Name == "") throw new SqlError(8155, "No column name was specified for column " + (k + 1) + " of '" + alias + "'.");
                    if (s.Items.Take(k).Any(o => !o.Star && o.Name.Equals(it.Name, StringComparison.OrdinalIgnoreCase)))
                        throw new SqlError(8156, "The column '" + it.Name + "' was specified multiple times for '" + alias + "'.");
                }
            }
            if (alias != null && i < l.Count && l[i].IsGroup)
            {
                var names = l[i].G.Where(x => x.IsIdent).Select(x => x.T.S).ToList();
                if (s.Items != null) for (int k = 0; k < names.Count && k < s.Items.Count; k++) s.Items[k].Name = names[k];
                i++;
            }
            Register(name, s); Register(alias, s);
            return i - 1;
        }

        Source Derived(List<N> g)
        {
            int k = MainKeyword(g);
            return new Source { Items = k >= 0 && g[k].Is("SELECT") ? SelectItems(g, k) : new List<Item>() };
        }

        SqlType ColType(string qual, string col)
        {
            if (qual != null)
            {
                if (srcs.TryGetValue(qual, out var s)) return s.Type(col);
                return E.Find(qual)?.Col(col)?.Type;
            }
            foreach (var s in srcList) { var t = s.Type(col); if (t != null) return t; }
            return null;
        }

        SqlType VarType(string name)
        {
            switch (name.ToLowerInvariant())
            {
                case "@__scope_identity": case "@__identity": return SqlType.Identity;
            }
            return sc?.Find(name)?.Type ?? Params?.FirstOrDefault(p => p.Name.Equals(name, StringComparison.OrdinalIgnoreCase))?.Type;
        }

        // ---- select items and their types ----

        static readonly string[] ListEnders = { "FROM", "INTO", "WHERE", "GROUP", "ORDER", "HAVING", "UNION", "EXCEPT", "INTERSECT", "FOR", "OPTION" };

        static int ListStart(List<N> l, int sel)
        {
            int k = sel + 1;
            if (k < l.Count && (l[k].Is("DISTINCT") || l[k].Is("ALL"))) k++;
            if (k < l.Count && l[k].Is("TOP")) k += 2;
            return k;
        }

        static int ListEnd(List<N> l, int k)
        {
            for (int i = k; i < l.Count; i++)
                if (l[i].Kind(T.Semi) || l[i].T?.K == T.Word && ListEnders.Any(w => l[i].Is(w))) return i;
            return l.Count;
        }

        static List<(int a, int b)> ItemRanges(List<N> l, int k, int end)
        {
            var r = new List<(int, int)>(); int a = k;
            for (int i = k; i < end; i++) if (l[i].Kind(T.Comma)) { r.Add((a, i)); a = i + 1; }
            if (end > a) r.Add((a, end));
            return r;
        }

        List<Item> SelectItems(List<N> l, int sel)
        {
            int k = ListStart(l, sel), end = ListEnd(l, k);
            var items = new List<Item>();
            foreach (var (a, b) in ItemRanges(l, k, end)) items.Add(AnalyzeItem(l.GetRange(a, b - a)));
            return items;
        }

        static (string alias, int exprStart, int exprEnd) SplitAlias(List<N> e)
        {
            int n = e.Count;
            if (n > 2 && (e[0].IsIdent || e[0].Kind(T.Str)) && e[1].IsOp("=")) return (e[0].T.S, 2, n);
            if (n >= 3 && e[n - 2].Is("AS") && (e[n - 1].IsIdent || e[n - 1].Kind(T.Str))) return (e[n - 1].T.S, 0, n - 2);
            if (n >= 2 && (e[n - 1].Kind(T.Name) || e[n - 1].Kind(T.Str) || e[n - 1].Kind(T.Word) && !KW.Contains(e[n - 1].T.S)) && !e[n - 2].Kind(T.Dot) && !e[n - 2].Kind(T.Op)
                && !(e[n - 2].Kind(T.Word) && KW.Contains(e[n - 2].T.S) && !e[n - 2].Is("END")))
                return (e[n - 1].T.S, 0, n - 1);
            return (null, 0, n);
        }

        Item AnalyzeItem(List<N> e)
        {
            if (e.Count == 1 && e[0].IsOp("*")) return new Item { Star = true };
            if (e.Count == 3 && e[0].IsIdent && e[1].Kind(T.Dot) && e[2].IsOp("*")) return new Item { Star = true, StarQual = e[0].T.S };
            if (e.Count > 2 && e[0].Kind(T.Var) && e[1].IsOp("=")) return new Item { Name = "", Type = VarType(e[0].T.S) };
            var (alias, s, f) = SplitAlias(e);
            var expr = e.GetRange(s, f - s);
            string name = alias;
            if (name == null && expr.Count > 0 && expr[expr.Count - 1].IsIdent && (expr.Count == 1 || expr.Count >= 3 && expr[expr.Count - 2].Kind(T.Dot))) name = expr[expr.Count - 1].T.S;
            return new Item { Name = name ?? "", Type = InferType(expr) };
        }

        List<string> AssignItems(List<N> l, int sel)
        {
            int k = ListStart(l, sel), end = ListEnd(l, k);
            var ranges = ItemRanges(l, k, end);
            int assigns = ranges.Count(r => r.b - r.a > 2 && l[r.a].Kind(T.Var) && l[r.a + 1].IsOp("="));
            if (assigns == 0) return null;
            if (assigns != ranges.Count) throw new SqlError(141, "A SELECT statement that assigns a value to a variable must not be combined with data-retrieval operations.", 15);
            var names = new List<string>();
            for (int i = ranges.Count - 1; i >= 0; i--)
            {
                var (a, b) = ranges[i];
                names.Insert(0, l[a].T.S);
                l.RemoveRange(a, 2);
            }
            return names;
        }

        static SqlType LiteralType(string s)
        {
            int dot = s.IndexOf('.');
            if (dot >= 0) { int sc = s.Length - dot - 1; return new SqlType(TK.Decimal, 0, (byte)Math.Max(s.Length - 1, sc), (byte)sc); }
            // An integer literal too large for int becomes decimal with a precision of at least
            // 19. SQL Server gives it as many digits as the literal has, so 3000000000 is
            // numeric(10,0) there and decimal(19,0) here.
            return long.TryParse(s, out long v) && v <= int.MaxValue ? SqlType.Int : new SqlType(TK.Decimal, 0, (byte)Math.Max(19, s.Length), 0);
        }

        static bool IsOperand(N x) => x.IsGroup || x.T.K == T.Num || x.T.K == T.Str || x.T.K == T.Var || x.T.K == T.Name || x.T.K == T.Word && (!KW.Contains(x.T.S) || x.Is("END") || x.Is("NULL"));

        SqlType InferType(List<N> e)
        {
            if (e.Count == 0) return null;
            int coll = e.FindIndex(x => x.Is("COLLATE"));
            if (coll > 0) e = e.GetRange(0, coll);
            // binary operators at this level
            var cuts = new List<int>();
            for (int i = 1; i < e.Count; i++)
                if (e[i].T?.K == T.Op && "+-*/%&|^".Contains(e[i].T.S) && e[i].T.S.Length == 1 && IsOperand(e[i - 1]) && InCaseDepth(e, i) == 0) cuts.Add(i);
            if (cuts.Count > 0)
            {
                var parts = new List<SqlType>(); int a = 0;
                foreach (var c in cuts) { parts.Add(InferType(e.GetRange(a, c - a))); a = c + 1; }
                parts.Add(InferType(e.GetRange(a, e.Count - a)));
                bool plus = cuts.Any(c => e[c].IsOp("+") || e[c].IsOp("-"));
                if (plus && parts.Any(p => p?.Kind == TK.DateTime)) return SqlType.DateTime;
                var nonText = parts.Where(p => p != null && !p.IsText).ToList();
                if (cuts.All(c => e[c].IsOp("+")) && parts.Any(p => p != null && p.IsText) && nonText.Count == 0) return SqlType.NVarChar;
                if (nonText.Count == 0) return parts.Any(p => p != null) ? SqlType.NVarChar : null;
                return nonText.OrderByDescending(p => p.Rank).First();
            }
            if (e[0].IsOp("-") || e[0].IsOp("+")) return InferType(e.GetRange(1, e.Count - 1));
            if (e.Count == 1)
            {
                var x = e[0];
                if (x.IsGroup)
                {
                    int m = MainKeyword(x.G);
                    if (m >= 0 && x.G[m].Is("SELECT") && x.G.Any(y => y.Is("XML"))) return SqlType.NVarMax; // FOR XML gives nvarchar(max)
                    if (m >= 0 && x.G[m].Is("SELECT")) { var it = SelectItems(x.G, m); return it.Count > 0 ? it[0].Type : null; }
                    return InferType(x.G);
                }
                switch (x.T.K)
                {
                    case T.Num: return LiteralType(x.T.S);
                    // Every string literal is typed nvarchar, because the lexer drops the N
                    // prefix. SQL Server types a literal without N as varchar.
                    case T.Str: return new SqlType(TK.NVarChar, Math.Max(1, x.T.S.Length));
                    case T.Var: return VarType(x.T.S);
                    case T.Word: return x.Is("NULL") ? null : ColType(null, x.T.S);
                    case T.Name: return ColType(null, x.T.S);
                }
                return null;
            }
            if (e.Count == 3 && e[0].IsIdent && e[1].Kind(T.Dot) && e[2].IsIdent) return ColType(e[0].T.S, e[2].T.S);
            if (e.Count == 5 && e[0].IsIdent && e[1].Kind(T.Dot) && e[3].Kind(T.Dot) && e[4].IsIdent) return ColType(e[2].T.S, e[4].T.S);
            if (e[0].Kind(T.Word) && e[1].IsGroup) return FuncType(e[0].T.S, e[1].G);
            if (e.Count >= 4 && e[0].IsIdent && e[1].Kind(T.Dot) && e[2].Kind(T.Word) && e[3].IsGroup) return FuncType(e[2].T.S, e[3].G);
            if (e[0].Is("CASE")) return CaseType(e);
            return null;
        }

        static int InCaseDepth(List<N> e, int upto)
        {
            int d = 0;
            for (int i = 0; i < upto; i++) { if (e[i].Is("CASE")) d++; else if (e[i].Is("END")) d--; }
            return d;
        }

        SqlType CaseType(List<N> e)
        {
            var types = new List<SqlType>(); int depth = 0; int start = -1;
            for (int i = 0; i < e.Count; i++)
            {
                var x = e[i];
                if (x.Is("CASE")) { depth++; continue; }
                if (depth == 1 && (x.Is("WHEN") || x.Is("ELSE") || x.Is("END") || x.Is("THEN")))
                {
                    if (start >= 0) { types.Add(InferType(e.GetRange(start, i - start))); start = -1; }
                    if (x.Is("THEN") || x.Is("ELSE")) start = i + 1;
                }
                if (x.Is("END")) depth--;
            }
            var known = types.Where(t => t != null).ToList();
            if (known.Count == 0) return null;
            var best = known.OrderByDescending(t => t.Rank).First();
            return best.Rank == 0 ? known.FirstOrDefault(t => t.IsText) ?? best : best;
        }

        SqlType FuncType(string name, List<N> g)
        {
            var args = SplitComma(g);
            SqlType A(int i) => i < args.Count ? InferType(args[i]) : null;
            switch (name.ToUpperInvariant())
            {
                case "COUNT": return SqlType.Int;
                case "ROW_NUMBER": return SqlType.BigInt;
                case "SUM": case "AVG":
                    {
                        var a = A(0); if (a == null) return null;
                        if (a.Kind == TK.BigInt) return SqlType.BigInt;
                        if (a.IsInteger) return SqlType.Int;
                        if (a.Kind == TK.Decimal) return new SqlType(TK.Decimal, 0, 38, name.ToUpperInvariant() == "AVG" ? Math.Max(a.Scale, (byte)6) : a.Scale);
                        return SqlType.Float;
                    }
                case "MAX": case "MIN": case "ABS": case "RADIANS":
                    {
                        var a = A(0);
                        if (a != null && a.Kind == TK.Bit && name.ToUpperInvariant() != "MAX" && name.ToUpperInvariant() != "MIN") return SqlType.Int;
                        return a;
                    }
                case "ISNULL": return A(0) ?? A(1);
                // COALESCE takes the type of the first argument whose type is known, while SQL
                // Server uses the type of highest precedence among all arguments. So
                // COALESCE(intCol, 1.5) is numeric there and int here.
                case "COALESCE": for (int i = 0; i < args.Count; i++) { var t = A(i); if (t != null) return t; } return null;
                // LEN and CHARINDEX are always int here. SQL Server returns bigint for them when
                // the argument is a max-length type.
                case "LEN": case "CHARINDEX": case "DATEDIFF": return SqlType.Int;
                case "DATEDIFF_BIG": return SqlType.BigInt;
                case "GETDATE": return SqlType.DateTime;
                case "NEWID": return SqlType.Guid;
                case "SCOPE_IDENTITY": return SqlType.Identity;
                case "CAST":
                    {
                        int a = g.FindLastIndex(x => x.Is("AS"));
                        return a >= 0 ? SqlType.Parse(TypeText(g.GetRange(a + 1, g.Count - a - 1), false)) : null;
                    }
                case "CONVERT": case "TRY_CONVERT": return args.Count > 0 ? SqlType.Parse(TypeText(args[0], false)) : null;
                case "SIN": case "COS": case "ACOS": return SqlType.Float;
                case "LOWER": case "LTRIM": case "RTRIM": case "REPLACE": case "SUBSTRING": case "CONCAT":
                    { var a = A(0); return a != null && a.IsText && a.Len < 0 ? SqlType.NVarMax : SqlType.NVarChar; }
            }
            var o = E.Find(name);
            if (o != null && o.Kind == "FN") return Interp.Function(E, name)?.Returns;
            return null;
        }

        /// <summary>Canonical type text from type nodes ("nvarchar", group(50)); throws if unknown (when strict).</summary>
        static string TypeText(List<N> t, bool strict = true)
        {
            if (t.Count == 0 || !t[0].IsIdent) { if (strict) throw Syntax(t.Count > 0 ? t[0].T?.S ?? "(" : ""); return null; }
            string n = t[0].T.S.ToLowerInvariant();
            if (t.Count > 1 && t[1].IsGroup) n += "(" + string.Join(",", t[1].G.Where(x => !x.Kind(T.Comma)).Select(x => x.T?.S.ToLowerInvariant())) + ")";
            else if (n.EndsWith("char") || n == "varbinary" || n == "binary") n += "(30)";
            if (SqlType.Parse(n) == null) { if (strict) throw new SqlError(243, "Type " + t[0].T.S + " is not a defined system type.", 16); return null; }
            return n;
        }

        // ---- rewriting ----

        bool IsCall(List<N> l, int i)
        {
            if (!(l[i].Kind(T.Word) || l[i].Kind(T.Name)) || i + 1 >= l.Count || !l[i + 1].IsGroup) return false;
            var w = l[i].T.S;
            if (l[i].Kind(T.Word) && KW.Contains(w)) return false;
            if (ctes.ContainsKey(w)) return false;
            if (i > 0 && (l[i - 1].Is("INTO") || l[i - 1].Is("INSERT") || l[i - 1].Is("UPDATE") || l[i - 1].Is("AS") || l[i - 1].Is("TABLE"))) return false;
            return true;
        }

        void Rw(List<N> l, bool sub)
        {
            ConcatAndCoerce(l);
            for (int i = 0; i < l.Count; i++)
            {
                if (IsCall(l, i)) { i = RwCall(l, i); continue; }
                var x = l[i];
                if (x.IsGroup)
                {
                    Rw(x.G, x.G.Count > 0 && (x.G[0].Is("SELECT") || x.G[0].Is("WITH")));
                }
            }
            SelectLevel(l, sub);
        }

        int RwCall(List<N> l, int i)
        {
            string name = l[i].T.S, U = name.ToUpperInvariant();
            var g = l[i + 1].G;
            if (i > 0 && l[i - 1].Kind(T.Dot))
            {
                string q = i > 1 ? l[i - 2].T?.S : "";
                throw new SqlError(4121, "Cannot find either column \"" + q + "\" or the user-defined function or aggregate \"" + q + "." + name + "\", or the name is ambiguous.");
            }
            switch (U)
            {
                case "CAST":
                    {
                        int a = g.FindLastIndex(x => x.Is("AS"));
                        if (a < 0) throw Syntax(name);
                        string type = TypeText(g.GetRange(a + 1, g.Count - a - 1));
                        var expr = g.GetRange(0, a); Rw(expr, false);
                        expr.Add(N.Comma); expr.Add(N.Str(type));
                        l[i] = N.W("tsql_cast"); l[i + 1] = new N(expr);
                        return i + 1;
                    }
                case "CONVERT": case "TRY_CONVERT":
                    {
                        var args = SplitComma(g);
                        // CONVERT and TRY_CONVERT with a third, style argument are rejected here,
                        // though SQL Server accepts them, e.g. CONVERT(varchar, d, 120).
                        if (args.Count != 2) throw new SqlError(174, "The convert function requires 2 to 3 arguments.", 15);
                        string type = TypeText(args[0]);
                        var na = new List<List<N>> { args[1], new List<N> { N.Str(type) } };
                        foreach (var p in na) Rw(p, false);
                        l[i] = N.W(U == "CONVERT" ? "tsql_cast" : "tsql_trycast"); l[i + 1] = new N(Join(na));
                        return i + 1;
                    }
                case "DATEDIFF": case "DATEDIFF_BIG":
                    {
                        var args = SplitComma(g);
                        if (args.Count == 0 || args[0].Count != 1) throw Syntax(name);
                        args[0] = new List<N> { N.Str(args[0][0].T.S) };
                        for (int k = 1; k < args.Count; k++) Rw(args[k], false);
                        l[i] = N.W("tsql_datediff"); l[i + 1] = new N(Join(args));
                        return i + 1;
                    }
                case "SCOPE_IDENTITY":
                    l[i] = new N(new Tok(T.Var, "@__scope_identity")); l.RemoveAt(i + 1);
                    return i;
                // IDENTITY() raises error 177 in every statement here, SELECT ... INTO included,
                // where SQL Server accepts it.
                case "IDENTITY":
                    throw new SqlError(177, "The IDENTITY function can only be used when the SELECT statement has an INTO clause.", 15);
            }
            if (Native.TryGetValue(name, out var mapped)) { l[i] = N.W(mapped); Rw(g, false); return i + 1; }
            if (Registered.Contains(name)) { l[i] = N.W("tsql_" + name.ToLowerInvariant()); Rw(g, false); return i + 1; }
            var o = E.Find(name);
            if (o != null && o.Kind == "FN")
            {
                var r = Interp.Function(E, name);
                int n = g.Count == 0 ? 0 : SplitComma(g).Count;
                // Any argument count mismatch gives error 313 here, too many arguments included.
                // SQL Server reports too many arguments as error 8144.
                if (n != r.Params.Count) throw new SqlError(313, "An insufficient number of arguments were supplied for the procedure or function " + name + ".");
                Rw(g, false); return i + 1;
            }
            if (o != null && o.Kind == "IF")
            {
                var r = Interp.InlineFunction(E, name);
                var args = g.Count == 0 ? new List<List<N>>() : SplitComma(g);
                // As with scalar functions, too many arguments also give error 313 here rather
                // than SQL Server's 8144.
                if (args.Count != r.Params.Count) throw new SqlError(313, "An insufficient number of arguments were supplied for the procedure or function " + name + ".");
                var map = new Dictionary<string, List<N>>(StringComparer.OrdinalIgnoreCase);
                for (int k = 0; k < args.Count; k++)
                    map[r.Params[k].Name] = args[k].Count == 1 && args[k][0].Is("DEFAULT") ? Tree(Normalize(r.Params[k].Default ?? new List<Tok> { new Tok(T.Word, "NULL") })) : args[k];
                var body = Substitute(Tree(Normalize(r.InlineBody)), map);
                Collect(body);
                l[i] = new N(body); l.RemoveAt(i + 1);
                Rw(body, true);
                return i;
            }
            if (o != null && o.Kind == "TF")
            {
                var args = g.Count == 0 ? new List<List<N>>() : SplitComma(g);
                if (args.Any(a => Columns(a).Count > 0)) { CorrelatedTable(l, i, name, o, args); return i; }
                var values = new List<object>();
                foreach (var a in args)
                {
                    Rw(a, false);
                    values.Add(E.Run("SELECT " + EmitText(a), sc).Rows[0][0]);
                }
                string temp = Interp.CallTable(E, name, values, sc);
                tr.Temps.Add(temp);
                l[i] = N.Nm(temp); l.RemoveAt(i + 1);
                return i;
            }
            // Built-in functions that none of the branches above handles, such as UPPER, DATEADD,
            // ROUND, COUNT_BIG or RANK, raise error 195 here unless an object of that name is
            // found, though SQL Server has them.
            throw new SqlError(195, "'" + name + "' is not a recognized built-in function name.", 15);
        }

        readonly Dictionary<string, List<List<N>>> applyArgs = new Dictionary<string, List<List<N>>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>CROSS APPLY fn(t.col): the function is run for each distinct argument found in t's table, into one
        /// temporary table with the arguments in columns __a0.., which Apply() then joins on.</summary>
        void CorrelatedTable(List<N> l, int i, string name, ObjInfo fn, List<List<N>> args)
        {
            var refs = args.SelectMany(a => Columns(a)).ToList();
            string q = refs[0].q;
            var baseObj = q != null && srcs.TryGetValue(q, out var bs) ? bs.Obj : null;
            if (q == null || refs.Any(r => r.q != q) || baseObj == null || i == 0 || !l[i - 1].Is("APPLY"))
                throw new SqlError(50000, "CROSS APPLY " + name + "(...) with these arguments is not supported by the SQL Server stand-in.");
            foreach (var a in args) Rw(a, false);
            var tuples = E.Run("SELECT DISTINCT " + string.Join(", ", args.Select(EmitText)) + " FROM [" + baseObj.Name + "] AS [" + q + "]", sc).Rows;
            string temp = E.NewTempName(); tr.Temps.Add(temp);
            string argCols = string.Join(", ", args.Select((a, k) => "@a" + k + " AS __a" + k));
            string shape = Interp.CallTable(E, name, args.Select(a => (object)null).ToList(), sc);
            E.Run("CREATE TEMP TABLE [" + temp + "] AS SELECT " + argCols + ", * FROM [" + shape + "] WHERE 0", sc, args.Select((a, k) => Engine.P("@a" + k, null)).ToArray());
            E.DropTemp(shape);
            foreach (var t in tuples)
            {
                string r = Interp.CallTable(E, name, t.ToList(), sc);
                E.Run("INSERT INTO [" + temp + "] SELECT " + argCols + ", * FROM [" + r + "]", sc, t.Select((v, k) => Engine.P("@a" + k, v)).ToArray());
                E.DropTemp(r);
            }
            var o = new ObjInfo { Name = temp, Kind = "TT" };
            o.Cols.AddRange(args.Select((a, k) => new ColInfo { Name = "__a" + k })); o.Cols.AddRange(fn.Cols);
            E.Objects[temp] = o;
            applyArgs[temp] = args;
            l[i] = N.Nm(temp); l.RemoveAt(i + 1);
        }

        static List<N> Substitute(List<N> l, Dictionary<string, List<N>> map)
        {
            var r = new List<N>();
            foreach (var x in l)
            {
                if (x.IsGroup) r.Add(new N(Substitute(x.G, map)));
                else if (x.Kind(T.Var) && map.TryGetValue(x.T.S, out var arg)) r.Add(new N(Copy(arg)));
                else r.Add(x);
            }
            return r;
        }

        // '+' between strings becomes '||'; 'true'/'false' and date literals compared with bit/datetime columns are converted.
        void ConcatAndCoerce(List<N> l)
        {
            for (int i = 1; i < l.Count; i++)
            {
                var x = l[i];
                if (x.IsOp("+") && IsOperand(l[i - 1]) && i + 1 < l.Count)
                {
                    var (la, lb) = TermBefore(l, i); var (ra, rb) = TermAfter(l, i + 1);
                    var lt = InferType(l.GetRange(la, lb - la)); var rt = InferType(l.GetRange(ra, rb - ra));
                    bool Sx(SqlType t) => t != null && (t.IsText || t.Kind == TK.Guid);
                    if (Sx(lt) && (rt == null || Sx(rt)) || lt == null && Sx(rt)) l[i] = N.Op("||");
                }
                else if (x.T?.K == T.Op && (x.T.S == "=" || x.T.S == "<>" || x.T.S == "!=" || x.T.S == "<" || x.T.S == ">" || x.T.S == "<=" || x.T.S == ">=") && i + 1 < l.Count)
                {
                    var (la, lb) = TermBefore(l, i); var (ra, rb) = TermAfter(l, i + 1);
                    if (rb - ra == 1 && l[ra].Kind(T.Str)) l[ra] = Coerce(l[ra], InferType(l.GetRange(la, lb - la)));
                    else if (lb - la == 1 && l[la].Kind(T.Str)) l[la] = Coerce(l[la], InferType(l.GetRange(ra, rb - ra)));
                }
                else if (x.Is("BETWEEN") && i + 3 < l.Count)
                {
                    var (la, lb) = TermBefore(l, i); var t = InferType(l.GetRange(la, lb - la));
                    if (l[i + 1].Kind(T.Str)) l[i + 1] = Coerce(l[i + 1], t);
                    if (l[i + 2].Is("AND") && l[i + 3].Kind(T.Str)) l[i + 3] = Coerce(l[i + 3], t);
                }
            }
        }

        static N Coerce(N lit, SqlType t)
        {
            if (t == null) return lit;
            string s = lit.T.S.Trim();
            if (t.Kind == TK.Bit)
            {
                if (s.Equals("true", StringComparison.OrdinalIgnoreCase) || s == "1") return N.Num("1");
                if (s.Equals("false", StringComparison.OrdinalIgnoreCase) || s == "0") return N.Num("0");
            }
            if (t.Kind == TK.DateTime && Conv.TryDate(s, out var d)) return N.Str(Conv.DateText(d));
            return lit;
        }

        (int, int) TermBefore(List<N> l, int i)
        {
            int s = i - 1;
            if (l[s].Is("END"))
            {
                int d = 0;
                for (int k = s; k >= 0; k--) { if (l[k].Is("END")) d++; else if (l[k].Is("CASE") && --d == 0) return (k, i); }
                return (s, i);
            }
            if (l[s].IsGroup && s > 0 && l[s - 1].Kind(T.Word) && !KW.Contains(l[s - 1].T.S)) { s--; if (s > 1 && l[s - 1].Kind(T.Dot)) s -= 2; return (s, i); }
            while (s >= 2 && l[s].IsIdent && l[s - 1].Kind(T.Dot) && l[s - 2].IsIdent) s -= 2;
            return (s, i);
        }

        (int, int) TermAfter(List<N> l, int j)
        {
            int s = j;
            if (s < l.Count && l[s].T?.K == T.Op && (l[s].T.S == "-" || l[s].T.S == "+")) j++;
            if (j >= l.Count) return (s, l.Count);
            if (l[j].Is("CASE"))
            {
                int d = 0;
                for (int k = j; k < l.Count; k++) { if (l[k].Is("CASE")) d++; else if (l[k].Is("END") && --d == 0) return (s, k + 1); }
                return (s, l.Count);
            }
            if (l[j].Kind(T.Word) && j + 1 < l.Count && l[j + 1].IsGroup && !KW.Contains(l[j].T.S)) return (s, j + 2);
            int e = j + 1;
            while (e + 1 < l.Count && l[e].Kind(T.Dot) && l[e + 1].IsIdent) e += 2;
            if (e < l.Count && l[e].IsGroup && l[e - 1].Kind(T.Word)) e++;
            return (s, e);
        }

        void SelectLevel(List<N> l, bool sub)
        {
            if (sub)
            {
                int ord = l.FindIndex(x => x.Is("ORDER"));
                if (ord >= 0 && !l.Any(x => x.Is("TOP") || x.Is("OFFSET") || x.Is("FOR") || x.Is("LIMIT")))
                    throw new SqlError(1033, "The ORDER BY clause is invalid in views, inline functions, derived tables, subqueries, and common table expressions, unless TOP, OFFSET or FOR XML is also specified.", 15);
            }
            Apply(l);
            for (int j = 0; j < l.Count; j++) if (l[j].Is("SELECT")) { Check(l, j); RwSelect(l, j); }
            int u = l.FindLastIndex(x => x.Is("UNION") || x.Is("EXCEPT") || x.Is("INTERSECT"));
            int ob = u < 0 ? -1 : l.FindIndex(u, x => x.Is("ORDER"));
            // ORDER BY t.col after a UNION names a column of the result: SQLite wants the bare name.
            for (int i = ob + 2; ob >= 0 && i + 2 < l.Count; i++)
                if (l[i].IsIdent && l[i + 1].Kind(T.Dot) && l[i + 2].IsIdent && (i == 0 || !l[i - 1].Kind(T.Dot))) l.RemoveRange(i, 2);
            Offset(l);
        }

        void RwSelect(List<N> l, int j)
        {
            int k = j + 1;
            if (k < l.Count && (l[k].Is("DISTINCT") || l[k].Is("ALL"))) k++;
            List<N> limit = null;
            if (k < l.Count && l[k].Is("TOP"))
            {
                int a = k; k++;
                if (k >= l.Count) throw Syntax("TOP");
                // TOP takes exactly one node, a number, variable or parenthesised group. PERCENT
                // and WITH TIES, which SQL Server accepts after it, are not translated.
                var arg = l[k++];
                l.RemoveRange(a, k - a); k = a;
                limit = new List<N> { arg };
            }
            int end = ListEnd(l, k);
            var ranges = ItemRanges(l, k, end);
            for (int r = ranges.Count - 1; r >= 0; r--)
            {
                var (a, b) = ranges[r];
                var e = l.GetRange(a, b - a);
                if (e.Count == 3 && e[0].IsIdent && e[1].Kind(T.Dot) && e[2].IsOp("*") && applyStars.TryGetValue(e[0].T.S, out var cols))
                {
                    var ex = new List<List<N>>();
                    foreach (var c in cols) ex.Add(new List<N> { N.Nm(e[0].T.S), N.Dot, N.Nm(c) });
                    l.RemoveRange(a, b - a); l.InsertRange(a, Join(ex)); continue;
                }
                if (e.Count > 2 && (e[0].IsIdent || e[0].Kind(T.Str)) && e[1].IsOp("="))
                {
                    var expr = e.GetRange(2, e.Count - 2); expr.Add(N.W("AS")); expr.Add(N.Nm(e[0].T.S));
                    l.RemoveRange(a, b - a); l.InsertRange(a, expr); continue;
                }
                if (e.Count >= 2 && e[e.Count - 1].Kind(T.Str) && !e[e.Count - 2].Kind(T.Op)) l[b - 1] = N.Nm(e[e.Count - 1].T.S);
            }
            end = ListEnd(l, k);
            int selEnd = end;
            while (selEnd < l.Count && !(l[selEnd].Is("UNION") || l[selEnd].Is("EXCEPT") || l[selEnd].Is("INTERSECT") || l[selEnd].Is("FOR") || l[selEnd].Is("OPTION") || l[selEnd].Kind(T.Semi))) selEnd++;
            // ORDER BY name binds to a select item named so (t.name) before the tables, as SQL Server does.
            int ob = l.FindIndex(end, x => x.Is("ORDER"));
            if (ob >= 0 && ob < selEnd && !l.Take(j).Any(x => x.Is("UNION") || x.Is("EXCEPT") || x.Is("INTERSECT")))
            {
                var named = ItemRanges(l, k, end).Select(r => l.GetRange(r.a, r.b - r.a)).Where(e => e.Count == 3 && e[0].IsIdent && e[1].Kind(T.Dot) && e[2].IsIdent).ToList();
                for (int i = ob + 2; i < selEnd; i++)
                {
                    if (!(l[i].IsIdent && (i == ob + 2 || l[i - 1].Kind(T.Comma)) && (i + 1 >= selEnd || l[i + 1].Kind(T.Comma) || l[i + 1].Is("ASC") || l[i + 1].Is("DESC")))) continue;
                    var m = named.Where(e => e[2].T.S.Equals(l[i].T.S, StringComparison.OrdinalIgnoreCase)).ToList();
                    if (m.Count == 1 && !ItemRanges(l, k, end).Any(r => SplitAlias(l.GetRange(r.a, r.b - r.a)).alias?.Equals(l[i].T.S, StringComparison.OrdinalIgnoreCase) == true))
                    { l.RemoveAt(i); l.InsertRange(i, Copy(m[0])); i += 2; selEnd += 2; }
                }
            }
            if (selEnd < l.Count && l[selEnd].Is("FOR")) selEnd = ForXml(l, j, k, end, selEnd);
            // The OPTION keyword and its parenthesised query hints are removed, so such hints have
            // no effect here.
            if (selEnd < l.Count && l[selEnd].Is("OPTION")) { int o = selEnd; l.RemoveRange(o, Math.Min(2, l.Count - o)); }
            if (limit != null)
            {
                var lim = new List<N> { N.W("LIMIT") }; lim.AddRange(limit);
                if (selEnd < l.Count && (l[selEnd].Is("UNION") || l[selEnd].Is("EXCEPT") || l[selEnd].Is("INTERSECT")))
                {
                    var inner = l.GetRange(j, selEnd - j); inner.AddRange(lim);
                    l.RemoveRange(j, selEnd - j);
                    l.InsertRange(j, new List<N> { N.W("SELECT"), N.Op("*"), N.W("FROM"), new N(inner) });
                }
                else l.InsertRange(selEnd, lim);
            }
        }

        static readonly HashSet<string> Aggregates = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "count", "sum", "avg", "min", "max", "group_concat" };

        /// <summary>Rejects what SQL Server rejects and SQLite would accept: columns outside GROUP BY, select aliases in
        /// WHERE / GROUP BY, ORDER BY outside the select list with DISTINCT.</summary>
        void Check(List<N> l, int sel)
        {
            int k = ListStart(l, sel), end = ListEnd(l, k), stop = end;
            while (stop < l.Count && !(l[stop].Is("UNION") || l[stop].Is("EXCEPT") || l[stop].Is("INTERSECT") || l[stop].Kind(T.Semi))) stop++;
            int Clause(string w) { for (int i = end; i < stop; i++) if (l[i].Is(w)) return i; return -1; }
            int ClauseEnd(int from) { for (int i = from + 1; i < stop; i++) if (l[i].Is("GROUP") || l[i].Is("ORDER") || l[i].Is("HAVING") || l[i].Is("WHERE") || l[i].Is("FOR") || l[i].Is("OPTION") || l[i].Is("LIMIT") || l[i].Is("OFFSET")) return i; return stop; }
            var items = ItemRanges(l, k, end).Select(r => { var e = l.GetRange(r.a, r.b - r.a); var (al, a, b) = SplitAlias(e); return (alias: al, expr: e.GetRange(a, b - a)); }).ToList();
            var aliases = new HashSet<string>(items.Where(x => x.alias != null).Select(x => x.alias), StringComparer.OrdinalIgnoreCase);
            bool IsColumnSomewhere(string c) => srcList.Any(x => x.Has(c)) || srcList.Any(x => x.Obj == null && x.Items == null || x.Items != null && x.Items.Any(it => it.Star));
            foreach (var w in new[] { "WHERE", "GROUP" })
            {
                int at = Clause(w); if (at < 0 || aliases.Count == 0) continue;
                foreach (var (q, c) in Columns(l.GetRange(at + 1, ClauseEnd(at) - at - 1)))
                    if (q == null && aliases.Contains(c) && !IsColumnSomewhere(c)) throw new SqlError(207, "Invalid column name '" + c + "'.");
            }
            int gb = Clause("GROUP");
            var groupCols = new List<(string q, string c)>(); var groupText = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            if (gb >= 0)
                foreach (var e in SplitComma(l.GetRange(gb + 2, ClauseEnd(gb) - gb - 2))) { groupText.Add(EmitText(e)); groupCols.AddRange(Columns(e)); }
            bool anyAgg = items.Any(x => HasAggregate(x.expr));
            if (gb >= 0 || anyAgg)
                foreach (var (alias, expr) in items)
                {
                    if (expr.Count == 0 || expr.Count == 1 && expr[0].IsOp("*") || groupText.Contains(EmitText(expr))) continue;
                    foreach (var (q, c) in Columns(expr, true))
                        if (!groupCols.Any(g => g.c.Equals(c, StringComparison.OrdinalIgnoreCase) && (q == null || g.q == null || g.q.Equals(q, StringComparison.OrdinalIgnoreCase))))
                            throw new SqlError(8120, "Column '" + (q != null ? q + "." : "") + c + "' is invalid in the select list because it is not contained in either an aggregate function or the GROUP BY clause.");
                }
            if (k > sel + 1 && l[sel + 1].Is("DISTINCT"))
            {
                int ob = Clause("ORDER");
                if (ob >= 0)
                    foreach (var e in SplitComma(l.GetRange(ob + 2, ClauseEnd(ob) - ob - 2)))
                    {
                        var x = e.Where(n => !n.Is("ASC") && !n.Is("DESC")).ToList();
                        string txt = EmitText(x);
                        if (x.Count == 1 && x[0].Kind(T.Num)) continue;
                        if (items.Any(it => EmitText(it.expr).Equals(txt, StringComparison.OrdinalIgnoreCase) || it.alias != null && it.alias.Equals(txt.Trim('[', ']'), StringComparison.OrdinalIgnoreCase)
                            || it.expr.Count > 0 && it.expr[it.expr.Count - 1].IsIdent && x.Count > 0 && x[x.Count - 1].IsIdent && it.expr[it.expr.Count - 1].T.S.Equals(x[x.Count - 1].T.S, StringComparison.OrdinalIgnoreCase))) continue;
                        if (items.Any(it => it.expr.Count == 1 && it.expr[0].IsOp("*") || it.expr.Count == 3 && it.expr[2].IsOp("*"))) continue;
                        throw new SqlError(145, "ORDER BY items must appear in the select list if SELECT DISTINCT is specified.", 15);
                    }
            }
        }

        static bool HasAggregate(List<N> e)
        {
            for (int i = 0; i + 1 < e.Count; i++)
                if (e[i].Kind(T.Word) && Aggregates.Contains(e[i].T.S) && e[i + 1].IsGroup && !(i + 2 < e.Count && e[i + 2].Is("OVER"))) return true;
            return false;
        }

        /// <summary>Column references in an expression (skipping subqueries, and aggregates when asked).</summary>
        static List<(string q, string c)> Columns(List<N> e, bool skipAggregates = false)
        {
            var r = new List<(string, string)>();
            for (int i = 0; i < e.Count; i++)
            {
                var x = e[i];
                if (x.IsGroup)
                {
                    if (x.G.Count > 0 && (x.G[0].Is("SELECT") || x.G[0].Is("WITH"))) continue;
                    r.AddRange(Columns(x.G, skipAggregates)); continue;
                }
                if (x.Kind(T.Word) && i + 1 < e.Count && e[i + 1].IsGroup)
                {
                    bool over = i + 2 < e.Count && e[i + 2].Is("OVER");
                    if (skipAggregates && (Aggregates.Contains(x.T.S) || over)) { i += over ? 3 : 1; continue; }
                    if (over) { i += 3; continue; }
                    continue;
                }
                if (!x.IsIdent || x.Kind(T.Word) && KW.Contains(x.T.S) || i > 0 && e[i - 1].Kind(T.Dot)) continue;
                if (i + 2 < e.Count && e[i + 1].Kind(T.Dot) && e[i + 2].IsIdent) { r.Add((x.T.S, e[i + 2].T.S)); i += 2; continue; }
                if (i + 2 < e.Count && e[i + 1].Kind(T.Dot) && e[i + 2].IsOp("*")) { i += 2; continue; }
                r.Add((null, x.T.S));
            }
            return r;
        }

        int ForXml(List<N> l, int sel, int k, int end, int f)
        {
            // SQL Server also offers FOR XML AUTO, PATH and EXPLICIT, but here every mode other
            // than RAW fails.
            if (f + 2 >= l.Count || !l[f + 1].Is("XML") || !l[f + 2].Is("RAW")) throw new SqlError(50000, "Only FOR XML RAW is supported by the SQL Server stand-in.");
            string tag = "row"; int q = f + 3;
            if (q < l.Count && l[q].IsGroup) { tag = l[q].G.FirstOrDefault()?.T?.S ?? "row"; q++; }
            var parts = new List<string>();
            foreach (var (a, b) in ItemRanges(l, k, end))
            {
                var e = l.GetRange(a, b - a);
                var (alias, s, t) = SplitAlias(e);
                var expr = e.GetRange(s, t - s);
                string name = alias ?? (expr.Count > 0 && expr[expr.Count - 1].IsIdent ? expr[expr.Count - 1].T.S : null);
                if (name == null) throw new SqlError(6864, "Column expressions and data sources without names or aliases cannot be formatted as XML using FOR XML.", 16);
                string v = "tsql_xmlattr(" + EmitText(expr) + ")";
                parts.Add("ifnull(' " + name + "=\"' || " + v + " || '\"', '')");
            }
            string order = "";
            int ob = l.FindIndex(end, x => x.Is("ORDER"));
            if (ob >= 0 && ob < f) { order = " " + EmitText(l.GetRange(ob, f - ob)); l.RemoveRange(ob, f - ob); q -= f - ob; f = ob; }
            string agg = "group_concat('<" + tag + "' || " + string.Join(" || ", parts) + " || '/>', ''" + order + ")";
            l.RemoveRange(f, q - f);
            l.RemoveRange(k, end - k);
            l.Insert(k, N.W(agg));
            return k + 1 + (f - end);
        }

        void Offset(List<N> l)
        {
            int o = l.FindIndex(x => x.Is("OFFSET"));
            if (o < 0) return;
            int r = l.FindIndex(o, x => x.Is("ROW") || x.Is("ROWS"));
            if (r < 0) throw Syntax("OFFSET");
            var off = l.GetRange(o + 1, r - o - 1);
            int end = r + 1; List<N> fetch = null;
            if (end < l.Count && l[end].Is("FETCH"))
            {
                int r2 = l.FindIndex(end, x => x.Is("ROW") || x.Is("ROWS"));
                fetch = l.GetRange(end + 2, r2 - end - 2);
                end = r2 + 1;
                if (end < l.Count && l[end].Is("ONLY")) end++;
            }
            if (!l.Take(o).Any(x => x.Is("ORDER"))) throw Syntax("OFFSET");
            var rep = new List<N> { N.W("LIMIT") };
            if (fetch != null) rep.Add(new N(fetch)); else rep.Add(N.Num("-1"));
            rep.Add(N.W("OFFSET")); rep.Add(new N(off));
            l.RemoveRange(o, end - o); l.InsertRange(o, rep);
        }

        HashSet<string> Defined(List<N> g)
        {
            var r = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            void Walk(List<N> l)
            {
                for (int i = 0; i < l.Count; i++)
                {
                    if (l[i].IsGroup) { Walk(l[i].G); continue; }
                    if ((l[i].Is("FROM") || l[i].Is("JOIN") || l[i].Kind(T.Comma)) && i + 1 < l.Count && l[i + 1].IsIdent)
                    {
                        r.Add(l[i + 1].T.S);
                        int a = i + 2; if (a < l.Count && l[a].Is("AS")) a++;
                        if (a < l.Count && (l[a].Kind(T.Name) || l[a].Kind(T.Word) && !KW.Contains(l[a].T.S))) r.Add(l[a].T.S);
                    }
                    if ((l[i].Is("FROM") || l[i].Is("JOIN")) && i + 1 < l.Count && l[i + 1].IsGroup)
                    {
                        int a = i + 2; if (a < l.Count && l[a].Is("AS")) a++;
                        if (a < l.Count && l[a].IsIdent) r.Add(l[a].T.S);
                    }
                }
            }
            Walk(g); return r;
        }

        bool Correlated(List<N> g)
        {
            var defined = Defined(g);
            bool found = false;
            void Walk(List<N> l)
            {
                for (int i = 0; i + 1 < l.Count; i++)
                {
                    if (l[i].IsGroup) { Walk(l[i].G); continue; }
                    if (l[i].IsIdent && l[i + 1].Kind(T.Dot) && !defined.Contains(l[i].T.S) && (i == 0 || !l[i - 1].Kind(T.Dot))) found = true;
                }
                if (l.Count > 0 && l[l.Count - 1].IsGroup) Walk(l[l.Count - 1].G);
            }
            Walk(g); return found;
        }

        void Apply(List<N> l)
        {
            for (int i = 0; i + 2 < l.Count; i++)
            {
                if (!(l[i].Is("CROSS") || l[i].Is("OUTER")) || !l[i + 1].Is("APPLY")) continue;
                bool outer = l[i].Is("OUTER");
                var src = l[i + 2];
                int a = i + 3; if (a < l.Count && l[a].Is("AS")) a++;
                string alias = a < l.Count && l[a].IsIdent ? l[a].T.S : null;
                if (src.Kind(T.Name) && applyArgs.TryGetValue(src.T.S, out var fargs) && alias != null)
                {
                    var on = new List<N> { N.W("ON") };
                    for (int k = 0; k < fargs.Count; k++) { if (k > 0) on.Add(N.W("AND")); on.AddRange(new[] { N.Nm(alias), N.Dot, N.Nm("__a" + k), N.Op("=") }); on.AddRange(fargs[k]); }
                    l[i] = N.W(outer ? "LEFT" : "INNER"); l[i + 1] = N.W("JOIN");
                    l.InsertRange(a + 1, on);
                    applyStars[alias] = E.Find(src.T.S).Cols.Skip(fargs.Count).Select(c => c.Name).ToList();
                    continue;
                }
                if (!src.IsGroup || !Correlated(src.G))
                {
                    l[i] = N.W(outer ? "LEFT" : "CROSS"); l[i + 1] = N.W("JOIN");
                    if (outer) l.InsertRange(a + 1, new[] { N.W("ON"), N.Num("1"), N.Op("="), N.Num("1") });
                    continue;
                }
                // Correlated: only "(SELECT cols FROM one table WHERE ... [ORDER BY] LIMIT 1) alias" is handled, as a join on rowid.
                var g = src.G;
                int f = g.FindIndex(x => x.Is("FROM"));
                if (alias == null || f < 0 || f + 1 >= g.Count || !g[f + 1].IsIdent || g.Skip(f).Any(x => x.Is("JOIN")) || g.Skip(f + 1).Any(x => x.Kind(T.Comma) && false))
                    throw new SqlError(50000, "This form of " + (outer ? "OUTER" : "CROSS") + " APPLY is not supported by the SQL Server stand-in.");
                var table = g[f + 1];
                int q = f + 2; if (q < g.Count && g[q].Is("AS")) q++;
                string inner = q < g.Count && (g[q].Kind(T.Name) || g[q].Kind(T.Word) && !KW.Contains(g[q].T.S)) ? g[q].T.S : table.T.S;
                var cols = new List<string>();
                foreach (var (x, y) in ItemRanges(g, 1, f))
                {
                    var e = g.GetRange(x, y - x);
                    if (e.Count == 1 && e[0].IsOp("*")) { cols = null; break; }
                    var it = SplitAlias(e); var ex = e.GetRange(it.exprStart, it.exprEnd - it.exprStart);
                    if (ex.Count > 0 && ex[ex.Count - 1].IsIdent) cols?.Add(ex[ex.Count - 1].T.S);
                }
                if (cols != null) applyStars[alias] = cols;
                var sub = new List<N> { N.W("SELECT"), N.Nm(inner), N.Dot, N.W("rowid") };
                sub.AddRange(g.Skip(f));
                var join = new List<N> { N.W(outer ? "LEFT" : "INNER"), N.W("JOIN"), N.Nm(table.T.S), N.W("AS"), N.Nm(alias),
                    N.W("ON"), N.Nm(alias), N.Dot, N.W("rowid"), N.Op("="), new N(sub) };
                l.RemoveRange(i, a + 1 - i); l.InsertRange(i, join);
            }
        }

        // ---- INSERT / UPDATE / DELETE ----

        void Insert(List<N> l, int m)
        {
            int i = m + 1;
            if (i < l.Count && !l[i].Is("INTO")) l.Insert(i, N.W("INTO"));
            i++;
            if (i >= l.Count || !l[i].IsIdent) throw Syntax(i < l.Count ? l[i].T?.S ?? "(" : "INSERT");
            var o = E.Find(l[i].T.S); tr.Target = o; i++;
            List<string> cols; bool generated = false;
            if (i < l.Count && l[i].IsGroup && l[i].G.Count > 0 && l[i].G[0].IsIdent && !l[i].G[0].Is("SELECT"))
                cols = l[i].G.Where(x => x.IsIdent).Select(x => x.T.S).ToList();
            else if (o != null && !(i < l.Count && l[i].Is("DEFAULT")))
            {
                cols = o.Cols.Where(c => !c.Identity && !(c.TypeText ?? "").Contains("GENERATED")).Select(c => c.Name).ToList(); generated = true;
                l.Insert(i, new N(Join(cols.Select(c => new List<N> { N.Nm(c) }).ToList())));
            }
            else cols = new List<string>();
            i++;
            var id = o?.IdentityCol;
            if (id != null && cols.Any(c => c.Equals(id.Name, StringComparison.OrdinalIgnoreCase)) && !string.Equals(sc?.S.IdentityInsert, o.Name, StringComparison.OrdinalIgnoreCase))
                throw new SqlError(544, "Cannot insert explicit value for identity column in table '" + o.Name + "' when IDENTITY_INSERT is set to OFF.");
            if (i < l.Count && l[i].Is("VALUES") && o != null)
            {
                for (int k = i + 1; k < l.Count; k++)
                {
                    if (!l[k].IsGroup) continue;
                    var vals = SplitComma(l[k].G);
                    if (vals.Count != cols.Count && generated) throw new SqlError(213, "Column name or number of supplied values does not match table definition.");
                    // This message is given even when there are fewer values than columns. In that
                    // case SQL Server raises error 109, which says there are more columns than
                    // values.
                    if (vals.Count != cols.Count) throw new SqlError(110, "There are fewer columns in the INSERT statement than values specified in the VALUES clause. The number of values in the VALUES clause must match the number of columns specified in the INSERT statement.", 15);
                    for (int c = 0; c < vals.Count; c++)
                        if (vals[c].Count == 1 && vals[c][0].Kind(T.Str)) vals[c][0] = Coerce(vals[c][0], o.Col(cols[c])?.Type);
                    l[k] = new N(Join(vals));
                }
            }
        }

        void Update(List<N> l, int m)
        {
            if (m + 2 >= l.Count || !l[m + 1].IsIdent || !l[m + 2].Is("SET")) throw Syntax("UPDATE");
            string target = l[m + 1].T.S;
            int set = m + 2;
            int from = -1, where = -1;
            for (int k = set + 1; k < l.Count; k++) { if (l[k].Is("FROM") && from < 0) from = k; if (l[k].Is("WHERE")) { where = k; break; } }
            int setEnd = from >= 0 ? from : where >= 0 ? where : l.Count;
            // SET a.col = ... : the column name stands alone in SQLite.
            var assigns = SplitComma(l.GetRange(set + 1, setEnd - set - 1));
            foreach (var a in assigns)
                while (a.Count > 3 && a[0].IsIdent && a[1].Kind(T.Dot) && a[2].IsIdent) a.RemoveRange(0, 2);
            l.RemoveRange(set + 1, setEnd - set - 1); l.InsertRange(set + 1, Join(assigns));
            from = from >= 0 ? set + 1 + Join(assigns).Count : -1;
            var src = srcs.TryGetValue(target, out var s) ? s : null;
            tr.Target = src?.Obj ?? E.Find(target);
            if (from < 0) return;
            var fromPart = l.GetRange(from + 1, l.Count - from - 1);
            bool inFrom = Defined(new List<N> { N.W("FROM") }.Concat(fromPart).ToList()).Contains(target);
            if (!inFrom) return;
            string real = tr.Target?.Name ?? target;
            var sel = new List<N> { N.W("SELECT"), N.Nm(target), N.Dot, N.W("rowid"), N.W("AS"), N.Nm("__rid") };
            var newSet = new List<List<N>>();
            for (int k = 0; k < assigns.Count; k++)
            {
                var a = assigns[k];
                int eq = a.FindIndex(x => x.IsOp("="));
                if (eq < 0) throw Syntax("SET");
                sel.Add(N.Comma); sel.AddRange(a.Skip(eq + 1)); sel.Add(N.W("AS")); sel.Add(N.Nm("__c" + k));
                newSet.Add(new List<N> { a[0], N.Op("="), N.Nm("__f"), N.Dot, N.Nm("__c" + k) });
            }
            sel.Add(N.W("FROM")); sel.AddRange(fromPart);
            var rep = new List<N> { N.W("UPDATE"), N.Nm(real), N.W("SET") };
            rep.AddRange(Join(newSet));
            rep.AddRange(new[] { N.W("FROM"), new N(sel), N.W("AS"), N.Nm("__f"), N.W("WHERE"), N.Nm(real), N.Dot, N.W("rowid"), N.Op("="), N.Nm("__f"), N.Dot, N.Nm("__rid") });
            l.RemoveRange(m, l.Count - m); l.AddRange(rep);
        }

        void Delete(List<N> l, int m)
        {
            int i = m + 1;
            bool hadFrom = i < l.Count && l[i].Is("FROM");
            if (hadFrom) i++;
            if (i >= l.Count || !l[i].IsIdent) throw Syntax("DELETE");
            string target = l[i].T.S;
            tr.Target = (srcs.TryGetValue(target, out var s) ? s.Obj : null) ?? E.Find(target);
            if (i + 1 < l.Count && l[i + 1].Is("FROM"))
            {
                string real = tr.Target?.Name ?? target;
                var sel = new List<N> { N.W("SELECT"), N.Nm(target), N.Dot, N.W("rowid") };
                sel.AddRange(l.Skip(i + 1));
                l.RemoveRange(m, l.Count - m);
                l.AddRange(new[] { N.W("DELETE"), N.W("FROM"), N.Nm(real), N.W("WHERE"), N.W("rowid"), N.W("IN"), new N(sel) });
                return;
            }
            if (!hadFrom) l.Insert(m + 1, N.W("FROM"));
        }
    }
}
