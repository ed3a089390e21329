// Stand-in for Microsoft SQL Server: T-SQL -> PostgreSQL translation (brackets, hex literals, @parameters, EXEC).
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    /// <summary>
    /// A batch that only calls a procedure: `name`, `EXEC name`, `EXEC name @a = 1, 'x'`
    /// </summary>
    internal class ProcCall
    {
        public string Name;
        public bool HasExec;
        public List<(string Arg, string Value)> Args = new List<(string Arg, string Value)>();
    }

    internal static class Translator
    {
        /// <summary>
        /// At a position: a string literal, quoted identifier or comment (kept as they are), [name] (b), 0x.. (h) or @name (p)
        /// </summary>
        private static readonly Regex Token = new Regex(@"\G(?:'(?:[^']|'')*'?|""(?:[^""]|"""")*""?|--[^\n]*|/\*[\s\S]*?(?:\*/|\z)"
            + @"|\[(?<b>(?:[^\]]|\]\])*)\]?|0[xX](?<h>[0-9a-fA-F]*)|@(?<p>[\p{L}_#][\p{L}\p{Nd}_#$]*))");
        private static readonly Regex PlainName = new Regex(@"^[\p{L}_#][\p{L}\p{Nd}_#$]*$");
        private static readonly Regex ExecRe = new Regex(@"^\s*(?<exec>exec(ute)?\s+)?(?<name>(\[[^\]]+\]|[A-Za-z_#][\w#$]*)(\.(\[[^\]]+\]|[A-Za-z_][\w$]*))*)(?<rest>(\s.*)?)$",
            RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex NamedArg = new Regex(@"^@(\w+)\s*=(.*)$", RegexOptions.Singleline);

        /// <summary>
        /// Translates T-SQL text; names: the lower-cased parameter names (without @) that are supplied
        /// </summary>
        public static string Translate(string sql, ICollection<string> names)
        {
            StringBuilder sb = new StringBuilder(sql.Length + 16);
            int i = 0;
            while (i < sql.Length)
            {
                char prev = sb.Length > 0 ? sb[sb.Length - 1] : ' ';
                Match m = Token.Match(sql, i);
                Group b = m.Groups["b"];
                Group h = m.Groups["h"];
                Group p = m.Groups["p"];
                if (!m.Success || (h.Success && (char.IsLetterOrDigit(prev) || prev is '_' or '#' or '$')) || (p.Success && prev == '@'))
                {
                    sb.Append(sql[i]);
                    i++;
                    continue;
                }
                i += m.Length;
                if (b.Success)    // [name] -> name
                {
                    string s = b.Value.Replace("]]", "]");
                    sb.Append(PlainName.IsMatch(s) ? s : "\"" + s.Replace("\"", "\"\"") + "\"");
                }
                else if (h.Success)    // 0x.. hex literal
                {
                    // SQL Server treats every 0x literal as varbinary. Here 1 to 8 hex digits
                    // become an integer, and only longer ones (or 0x alone) become bytea.
                    sb.Append(h.Length is > 0 and <= 8 ? uint.Parse(h.Value, NumberStyles.HexNumber).ToString(CultureInfo.InvariantCulture)
                        : "'\\x" + (h.Length % 2 == 1 ? "0" : "") + h.Value + "'::bytea");
                }
                else if (p.Success)    // @param
                {
                    sb.Append('@').Append(names.Contains(p.Value.ToLowerInvariant()) ? p.Value.ToLowerInvariant() : p.Value);
                }
                else
                {
                    sb.Append(m.Value);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Recognises a batch that only calls a procedure; null otherwise
        /// </summary>
        public static ProcCall ParseExec(string sql, ICollection<string> names)
        {
            Match m = ExecRe.Match(sql.Trim().TrimEnd(';').TrimEnd());
            ProcCall pc = new ProcCall();
            pc.HasExec = m.Groups["exec"].Success;
            string rest = m.Groups["rest"].Value;
            if (!m.Success || (!pc.HasExec && rest.Trim().Length > 0))
            {
                return null;
            }
            // Schema and database parts are dropped, whereas SQL Server resolves the procedure
            // through them.
            pc.Name = m.Groups["name"].Value.Split('.')[^1].Trim('[', ']');
            foreach (string a in SplitTopLevel(rest))
            {
                string v = a.Trim();
                string arg = null;
                Match nm = NamedArg.Match(v);
                if (nm.Success)
                {
                    arg = nm.Groups[1].Value;
                    v = nm.Groups[2].Value.Trim();
                }
                if (a.Trim().Length > 0 && !v.Equals("default", StringComparison.OrdinalIgnoreCase))
                {
                    pc.Args.Add((arg, Translate(v, names)));
                }
            }
            return pc;
        }

        private static IEnumerable<string> SplitTopLevel(string s)
        {
            int depth = 0;
            int start = 0;
            char q = '\0';
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (q != '\0')
                {
                    q = c == q ? '\0' : q;
                }
                else if (c is '\'' or '"' or '[')
                {
                    q = c == '[' ? ']' : c;
                }
                else if (c == '(' || c == ')')
                {
                    depth += c == '(' ? 1 : -1;
                }
                else if (c == ',' && depth == 0)
                {
                    yield return s.Substring(start, i - start);
                    start = i + 1;
                }
            }
            yield return s.Substring(start);
        }
    }
}
