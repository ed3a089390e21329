// Stand-in for Microsoft SQL Server: the small T-SQL -> PostgreSQL translation (brackets, hex literals, N'', @parameters, EXEC).
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStandIn;

/// <summary>A batch that only calls a procedure: `name`, `EXEC name`, `EXEC name @a = 1, 'x'`.</summary>
sealed record ProcCall(string Name, bool HasExec, List<(string Arg, string Value)> Args);

static partial class Translator
{
    static bool IsIdentStart(char c) => char.IsLetter(c) || c == '_' || c == '#';
    static bool IsIdent(char c) => char.IsLetterOrDigit(c) || c == '_' || c == '#' || c == '$';
    static bool IsPlainName(string s) => s.Length > 0 && IsIdentStart(s[0]) && s.All(IsIdent);

    // Keywords after which a new line starting with SELECT/INSERT/... continues the same statement.
    static readonly HashSet<string> Continuing = new(StringComparer.OrdinalIgnoreCase)
    { "union", "all", "except", "intersect", "distinct", "as", "from", "where", "and", "or", "not", "in", "exists", "then",
      "else", "when", "by", "on", "join", "into", "values", "select", "set", "is", "like", "between", "case", "top", "return" };
    static readonly HashSet<string> Starting = new(StringComparer.OrdinalIgnoreCase)
    { "select", "insert", "update", "delete", "exec", "execute" };

    /// <summary>Translates T-SQL text. names: the lower-cased parameter names (without @) that are supplied.</summary>
    public static string Translate(string sql, ICollection<string> names)
    {
        var sb = new StringBuilder(sql.Length + 16);
        int i = 0, n = sql.Length, depth = 0;
        string first = null, last = null; bool sawValues = false, sawSelect = false;   // state of the current top-level statement
        void Token(string t)
        {
            if (depth != 0) return;
            if (first == null) { first = t.ToLowerInvariant(); return; }
            if (t.Equals("values", StringComparison.OrdinalIgnoreCase)) sawValues = true;
            if (t.Equals("select", StringComparison.OrdinalIgnoreCase)) sawSelect = true;
            last = t;
        }
        bool ShouldSplit(string next)
        {
            if (first == null || first == "with" || !Starting.Contains(next) || last == null) return false;
            if (last.Length == 1 && !char.IsLetterOrDigit(last[0]) && last is not (")" or "'" or "@")) return false;
            if (Continuing.Contains(last)) return false;
            return !(first == "insert" && !sawValues && !sawSelect && next.Equals("select", StringComparison.OrdinalIgnoreCase));
        }
        while (i < n)
        {
            char c = sql[i], nx = i + 1 < n ? sql[i + 1] : '\0', prev = sb.Length > 0 ? sb[^1] : ' ';
            int j;
            if (c == '\'' || c == '"')                                                  // string literal / quoted identifier
            {
                for (j = i + 1; j < n; j++) if (sql[j] == c) { if (j + 1 < n && sql[j + 1] == c) j++; else break; }
                j = Math.Min(j + 1, n); sb.Append(sql, i, j - i); i = j; Token(c.ToString()); continue;
            }
            if ((c == 'N' || c == 'n') && nx == '\'' && !IsIdent(prev)) { i++; continue; }   // N'...' -> '...'
            if (c == '-' && nx == '-')                                                  // line comment
            {
                j = sql.IndexOf('\n', i); j = j < 0 ? n : j; sb.Append(sql, i, j - i); i = j; continue;
            }
            if (c == '/' && nx == '*')                                                  // block comment
            {
                j = sql.IndexOf("*/", i + 2, StringComparison.Ordinal); j = j < 0 ? n : j + 2; sb.Append(sql, i, j - i); i = j; continue;
            }
            if (c == '$' && !IsIdent(prev) && DollarTag().Match(sql, i) is { Success: true } dm)   // $tag$ ... $tag$
            {
                j = sql.IndexOf(dm.Value, i + dm.Length, StringComparison.Ordinal); j = j < 0 ? n : j + dm.Length;
                sb.Append(sql, i, j - i); i = j; Token("'"); continue;
            }
            if (c == '[')                                                               // [name] -> name
            {
                var name = new StringBuilder();
                for (j = i + 1; j < n; j++) { if (sql[j] == ']') { if (j + 1 < n && sql[j + 1] == ']') j++; else break; } name.Append(sql[j]); }
                var s = name.ToString();
                sb.Append(IsPlainName(s) ? s : "\"" + s.Replace("\"", "\"\"") + "\"");
                i = Math.Min(j + 1, n); Token(s); continue;
            }
            if (c == '0' && (nx == 'x' || nx == 'X') && !IsIdent(prev))                // 0x.. hex literal
            {
                for (j = i + 2; j < n && Uri.IsHexDigit(sql[j]); j++) { }
                var hex = sql.Substring(i + 2, j - i - 2);
                sb.Append(hex.Length is > 0 and <= 8 ? uint.Parse(hex, NumberStyles.HexNumber).ToString(CultureInfo.InvariantCulture)
                    : "'\\x" + (hex.Length % 2 == 1 ? "0" : "") + hex + "'::bytea");
                i = j; Token("0"); continue;
            }
            if (c == '@' && IsIdentStart(nx) && prev != '@')                            // @param
            {
                for (j = i + 1; j < n && IsIdent(sql[j]); j++) { }
                var p = sql.Substring(i + 1, j - i - 1);
                sb.Append('@').Append(names.Contains(p.ToLowerInvariant()) ? p.ToLowerInvariant() : p);
                i = j; Token("@"); continue;
            }
            if (IsIdentStart(c) && !IsIdent(prev))                                      // word
            {
                for (j = i; j < n && IsIdent(sql[j]); j++) { }
                sb.Append(sql, i, j - i); Token(sql.Substring(i, j - i)); i = j; continue;
            }
            if (c == ';' && depth == 0) { first = last = null; sawValues = sawSelect = false; }
            else if (c == '\n' && depth == 0)                                           // newline-separated statements
            {
                var m = NextWord().Match(sql, i + 1);
                if (m.Success && ShouldSplit(m.Groups[1].Value)) { sb.Append(';'); first = last = null; sawValues = sawSelect = false; }
            }
            else if (!char.IsWhiteSpace(c))
            {
                if (c == ')') depth = Math.Max(0, depth - 1);
                Token(c.ToString());
                if (c == '(') depth++;
            }
            sb.Append(c); i++;
        }
        return sb.ToString();
    }

    /// <summary>Recognises a batch that only calls a procedure; null otherwise.</summary>
    public static ProcCall ParseExec(string sql, ICollection<string> names)
    {
        var m = ExecRe().Match(sql.Trim().TrimEnd(';').TrimEnd());
        if (!m.Success) return null;
        bool hasExec = m.Groups["exec"].Success;
        var rest = m.Groups["rest"].Value;
        if (!hasExec && rest.Trim().Length > 0) return null;
        var name = m.Groups["name"].Value.Split('.')[^1].Trim('[', ']');
        var args = new List<(string, string)>();
        foreach (var a in SplitTopLevel(rest))
        {
            var v = a.Trim(); string arg = null;
            if (v.Length == 0) continue;
            var nm = NamedArg().Match(v);
            if (nm.Success) { arg = nm.Groups[1].Value; v = nm.Groups[2].Value.Trim(); }
            if (OutputSuffix().IsMatch(v) || v.Equals("default", StringComparison.OrdinalIgnoreCase)) continue;
            args.Add((arg, Translate(v, names)));
        }
        return new ProcCall(name, hasExec, args);
    }

    static IEnumerable<string> SplitTopLevel(string s)
    {
        int depth = 0, start = 0; char q = '\0';
        for (int i = 0; i < s.Length; i++)
        {
            char c = s[i];
            if (q != '\0') { if (c == q) q = '\0'; continue; }
            if (c is '\'' or '"' or '[') q = c == '[' ? ']' : c;
            else if (c == '(') depth++;
            else if (c == ')') depth--;
            else if (c == ',' && depth == 0) { yield return s[start..i]; start = i + 1; }
        }
        yield return s[start..];
    }

    [GeneratedRegex(@"\G\$([A-Za-z_][A-Za-z_0-9]*)?\$")] private static partial Regex DollarTag();
    [GeneratedRegex(@"\G[ \t\r\n]*([A-Za-z_]+)")] private static partial Regex NextWord();
    [GeneratedRegex(@"^\s*(?<exec>exec(ute)?\s+)?(?<name>(\[[^\]]+\]|[A-Za-z_#][\w#$]*)(\.(\[[^\]]+\]|[A-Za-z_][\w$]*))*)(?<rest>(\s.*)?)$",
        RegexOptions.IgnoreCase | RegexOptions.Singleline)] private static partial Regex ExecRe();
    [GeneratedRegex(@"^@(\w+)\s*=(.*)$", RegexOptions.Singleline)] private static partial Regex NamedArg();
    [GeneratedRegex(@"\s(output|out)$", RegexOptions.IgnoreCase)] private static partial Regex OutputSuffix();
}
