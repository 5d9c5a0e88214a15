// Stands in for SQL Server's T-SQL parser, only as far as the product's SQL needs: turns the T-SQL
// text that clients send into PostgreSQL text, and recognises `EXEC proc @A = @p0, ...` calls.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    static class SqlText
    {
        const RegexOptions Opts = RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant;

        // Session options that clients send (SSMS, ODBC, LINQ tools); PostgreSQL has nothing to set for them.
        static readonly Regex SetOption = new Regex(@"^\s*SET\s+(NOCOUNT|ANSI_\w+|QUOTED_IDENTIFIER|ARITHABORT|CONCAT_NULL_YIELDS_NULL|"
            + @"NUMERIC_ROUNDABORT|XACT_ABORT|IMPLICIT_TRANSACTIONS|TEXTSIZE|LANGUAGE|DATEFORMAT|DATEFIRST|LOCK_TIMEOUT|"
            + @"DEADLOCK_PRIORITY|TRANSACTION\s+ISOLATION\s+LEVEL|CURSOR_CLOSE_ON_COMMIT|ROWCOUNT|NO_BROWSETABLE|STATISTICS\s+\w+)\b[^;\r\n]*;?", Opts);

        static readonly Regex Top = new Regex(@"^\s*select\s+(distinct\s+)?top\s*\(?\s*(\d+|@\w+)\s*\)?\s+([^;]*?)\s*;?\s*$", Opts);
        static readonly Regex Exec = new Regex(@"^\s*exec(?:ute)?\s+(?:(@\w+)\s*=\s*)?([\w\[\]"".]+)\s*(.*?)\s*;?\s*$", Opts);
        static readonly Regex ExecArg = new Regex(@"^\s*(?:@(\w+)\s*=\s*)?(.*?)(\s+out(?:put)?)?\s*$", Opts);

        /// <summary>Removes the leading SET statements of session options.</summary>
        public static string StripSetOptions(string sql)
        {
            // Matched options are dropped, not applied. SET ROWCOUNT then no longer caps later
            // results, and SET TRANSACTION ISOLATION LEVEL changes nothing, whereas SQL Server
            // keeps both for the rest of the session.
            for (Match m; (m = SetOption.Match(sql)).Success && m.Index == 0;) sql = sql.Substring(m.Length);
            return sql;
        }

        /// <summary>`dbo.Proc_Name`, `[dbo].[Proc_Name]`, `Db.dbo.Proc_Name` → `proc_name`.</summary>
        public static string ProcName(string name)
        {
            var parts = name.Split('.');
            // Database and schema parts are dropped and the rest is lower-cased, so `sales.Proc`
            // and `dbo.proc` reach the same procedure, whereas SQL Server resolves a procedure
            // name within its schema.
            return parts[parts.Length - 1].Trim().Trim('[', ']', '"').ToLowerInvariant();
        }

        /// <summary>
        /// T-SQL → PostgreSQL: [x] and "x" → "x" lower-cased, a `dbo.` schema prefix dropped, N'..' → '..',
        /// @Name → @name (an Npgsql parameter), `+` next to a string literal → ||, SELECT TOP n → LIMIT n.
        /// Identifiers are recorded (lower case → spelling) so result columns can get their spelling back.
        /// </summary>
        public static string ToPostgres(string sql, IDictionary<string, string> spellings)
        {
            var sb = new StringBuilder();
            int i = 0, n = sql.Length;
            while (i < n)
            {
                char c = sql[i];
                char next = i + 1 < n ? sql[i + 1] : '\0';
                if (c == '\'')
                {
                    int j = i + 1;
                    while (j < n && (sql[j] != '\'' || (j + 1 < n && sql[j + 1] == '\''))) j += sql[j] == '\'' ? 2 : 1;
                    j = Math.Min(j + 1, n);
                    sb.Append(sql, i, j - i); i = j;
                }
                else if ((c == 'N' || c == 'n') && next == '\'' && (i == 0 || !IsWord(sql[i - 1]))) i++;
                else if (c == '-' && next == '-') { int j = sql.IndexOf('\n', i); j = j < 0 ? n : j; sb.Append(sql, i, j - i); i = j; }
                else if (c == '/' && next == '*') { int j = sql.IndexOf("*/", i + 2, StringComparison.Ordinal); j = j < 0 ? n : j + 2; sb.Append(sql, i, j - i); i = j; }
                else if (c == '[' || c == '"')
                {
                    char close = c == '[' ? ']' : '"';
                    var name = new StringBuilder();
                    int j = i + 1;
                    for (; j < n; j++)
                    {
                        if (sql[j] == close) { if (j + 1 < n && sql[j + 1] == close) { name.Append(close); j++; } else break; }
                        else name.Append(sql[j]);
                    }
                    i = Math.Min(j + 1, n);
                    Identifier(name.ToString(), sql, ref i, sb, spellings, true);
                }
                else if (c == '@' && next == '@') { int j = i + 2; while (j < n && IsWord(sql[j])) j++; sb.Append(sql, i, j - i); i = j; }
                else if (c == '@')
                {
                    int j = i + 1; while (j < n && IsWord(sql[j])) j++;
                    sb.Append('@').Append(sql.Substring(i + 1, j - i - 1).ToLowerInvariant()); i = j;
                }
                else if (char.IsLetter(c) || c == '_' || c == '#')
                {
                    int j = i; while (j < n && IsWord(sql[j])) j++;
                    string word = sql.Substring(i, j - i); i = j;
                    Identifier(word, sql, ref i, sb, spellings, false);
                }
                else if (c == '+' && (PrevIsString(sb) || NextIsString(sql, i + 1))) { sb.Append("||"); i++; }
                else { sb.Append(c); i++; }
            }
            var text = sb.ToString();
            // Only the leading SELECT of the text becomes LIMIT, because the pattern is anchored
            // at the start and admits no inner semicolon. A TOP in a subquery or in a later
            // statement is left as written, while SQL Server accepts TOP in every SELECT.
            var top = Top.Match(text);
            if (top.Success) text = "select " + top.Groups[1].Value + top.Groups[3].Value + " limit " + top.Groups[2].Value;
            return text;
        }

        static void Identifier(string name, string sql, ref int i, StringBuilder sb, IDictionary<string, string> spellings, bool quoted)
        {
            if (name.Equals("dbo", StringComparison.OrdinalIgnoreCase) && i < sql.Length && sql[i] == '.') { i++; return; }
            string lower = name.ToLowerInvariant();
            if (spellings != null && !spellings.ContainsKey(lower)) spellings[lower] = name;
            if (quoted) sb.Append('"').Append(lower.Replace("\"", "\"\"")).Append('"');
            else sb.Append(name);
        }

        static bool IsWord(char c) => char.IsLetterOrDigit(c) || c == '_' || c == '#' || c == '$';
        static bool PrevIsString(StringBuilder sb)
        {
            int k = sb.Length - 1; while (k >= 0 && char.IsWhiteSpace(sb[k])) k--;
            return k >= 0 && sb[k] == '\'';
        }
        static bool NextIsString(string sql, int k)
        {
            while (k < sql.Length && char.IsWhiteSpace(sql[k])) k++;
            return k < sql.Length && (sql[k] == '\'' || ((sql[k] == 'N' || sql[k] == 'n') && k + 1 < sql.Length && sql[k + 1] == '\''));
        }

        /// <summary>One argument of an EXEC call: the procedure's parameter name (null when positional),
        /// the value expression, and whether it is marked OUTPUT.</summary>
        public class ExecArgument { public string Name; public string Expr; public bool Output; }

        /// <summary>Recognises `EXEC [@ret =] proc [@A = ] expr [OUTPUT], ...` (LINQ to SQL's call form).</summary>
        public static bool TryParseExec(string sql, out string returnVar, out string proc, out List<ExecArgument> args)
        {
            returnVar = proc = null; args = new List<ExecArgument>();
            var m = Exec.Match(sql);
            if (!m.Success) return false;
            returnVar = m.Groups[1].Success ? m.Groups[1].Value : null;
            proc = ProcName(m.Groups[2].Value);
            foreach (var part in SplitTopLevel(m.Groups[3].Value))
            {
                var a = ExecArg.Match(part);
                args.Add(new ExecArgument { Name = a.Groups[1].Success ? a.Groups[1].Value.ToLowerInvariant() : null, Expr = a.Groups[2].Value, Output = a.Groups[3].Success });
            }
            return true;
        }

        static IEnumerable<string> SplitTopLevel(string s)
        {
            int depth = 0, start = 0; bool inString = false;
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c == '\'') inString = !inString;
                else if (inString) continue;
                else if (c == '(') depth++;
                else if (c == ')') depth--;
                else if (c == ',' && depth == 0) { yield return s.Substring(start, i - start); start = i + 1; }
            }
            if (s.Trim().Length > 0) yield return s.Substring(start);
        }
    }
}
