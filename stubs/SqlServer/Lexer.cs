// Stand-in for SQL Server: splits T-SQL text into tokens (words, [quoted] names, @variables,
// 'strings', numbers, operators), dropping comments.
using System;
using System.Collections.Generic;
using System.Text;

namespace SqlServerStandIn
{
    public enum T { Word, Name, Var, Str, Num, Op, LP, RP, Comma, Semi, Dot }

    public sealed class Tok
    {
        public T K; public string S; public int Pos;
        public Tok(T k, string s, int pos = -1) { K = k; S = s; Pos = pos; }
        /// <summary>True for a bare word equal (ignoring case) to one of the given keywords.</summary>
        public bool Is(string w) => K == T.Word && string.Equals(S, w, StringComparison.OrdinalIgnoreCase);
        public bool Is(string a, string b) => Is(a) || Is(b);
        public bool IsOp(string o) => K == T.Op && S == o;
        /// <summary>A word or a [quoted] name: something that can name a table, column or alias.</summary>
        public bool IsIdent => K == T.Word || K == T.Name;
        public string Upper => S.ToUpperInvariant();
        public override string ToString() => K == T.Str ? "'" + S.Replace("'", "''") + "'" : K == T.Name ? "[" + S + "]" : S;
    }

    public static class Lexer
    {
        public static List<Tok> Lex(string s)
        {
            var r = new List<Tok>();
            int i = 0, n = s.Length;
            while (i < n)
            {
                char c = s[i];
                if (char.IsWhiteSpace(c)) { i++; continue; }
                if (c == '-' && i + 1 < n && s[i + 1] == '-') { while (i < n && s[i] != '\n') i++; continue; }
                // An unclosed block comment swallows the rest of the text here, where SQL Server
                // rejects the batch with a missing end comment mark error.
                if (c == '/' && i + 1 < n && s[i + 1] == '*')
                {
                    int depth = 0;
                    do
                    {
                        if (i + 1 < n && s[i] == '/' && s[i + 1] == '*') { depth++; i += 2; }
                        else if (i + 1 < n && s[i] == '*' && s[i + 1] == '/') { depth--; i += 2; }
                        else i++;
                    } while (depth > 0 && i < n);
                    continue;
                }
                int st = i;
                // The N prefix is dropped, so N'x' and 'x' give the same token, though SQL Server
                // types only the first as nvarchar.
                if ((c == 'N' || c == 'n') && i + 1 < n && s[i + 1] == '\'') { i++; c = '\''; }
                if (c == '\'')
                {
                    var sb = new StringBuilder(); i++;
                    while (true)
                    {
                        if (i >= n) throw new SqlError(105, "Unclosed quotation mark after the character string '" + sb + "'.");
                        if (s[i] == '\'') { if (i + 1 < n && s[i + 1] == '\'') { sb.Append('\''); i += 2; continue; } i++; break; }
                        sb.Append(s[i++]);
                    }
                    r.Add(new Tok(T.Str, sb.ToString(), st)); continue;
                }
                if (c == '[' || c == '"')
                {
                    char close = c == '[' ? ']' : '"'; var sb = new StringBuilder(); i++;
                    while (true)
                    {
                        if (i >= n) throw new SqlError(105, "Unclosed quotation mark after the character string '" + sb + "'.");
                        if (s[i] == close) { if (i + 1 < n && s[i + 1] == close) { sb.Append(close); i += 2; continue; } i++; break; }
                        sb.Append(s[i++]);
                    }
                    r.Add(new Tok(T.Name, sb.ToString(), st)); continue;
                }
                if (char.IsLetter(c) || c == '_' || c == '#' || c == '@')
                {
                    i++;
                    while (i < n && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '@' || s[i] == '#' || s[i] == '$')) i++;
                    string w = s.Substring(st, i - st);
                    r.Add(new Tok(c == '@' ? T.Var : T.Word, w, st)); continue;
                }
                // Exponent literals such as 1E3 and binary ones such as 0x1F are valid in SQL
                // Server, but here they split into a number and a word.
                if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(s[i + 1])))
                {
                    while (i < n && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                    r.Add(new Tok(T.Num, s.Substring(st, i - st), st)); continue;
                }
                i++;
                switch (c)
                {
                    case '(': r.Add(new Tok(T.LP, "(", st)); continue;
                    case ')': r.Add(new Tok(T.RP, ")", st)); continue;
                    case ',': r.Add(new Tok(T.Comma, ",", st)); continue;
                    case ';': r.Add(new Tok(T.Semi, ";", st)); continue;
                    case '.': r.Add(new Tok(T.Dot, ".", st)); continue;
                }
                string op = c.ToString();
                if (i < n)
                {
                    string two = s.Substring(st, 2);
                    if (two == "<>" || two == "!=" || two == "<=" || two == ">=")
                    { op = two; i++; }
                }
                r.Add(new Tok(T.Op, op, st));
            }
            return r;
        }
    }
}
