/*
 * Stand-in for the Windows script control (a COM VBScript engine) that the query report runs its cell
 * formulas through: Code holds VBScript, Execute() / Execute(value) run it and return the result as text.
 * Compiled as source into the report web site. It understands the VBScript the reports write: lines of
 * "name = expression" (the variable Result, or a Function's own name, is the answer; else the last
 * expression's value), "Function f(Value) ... End Function" (called with the value), and expressions with
 * numbers, "strings", variables, + - * / \ Mod ^, comparisons, And/Or/Not, & (joining text) and the
 * functions Round, Int, Fix, Abs, CInt, CLng, CDbl, CStr, Len, UCase, LCase, Trim and IIf. The arithmetic,
 * comparisons and logic are handed on to System.Data's expression evaluator (DataTable.Compute).
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace SolneNix.SWC.Calculation
{
    public class ScriptControl
    {
        private readonly DataTable m_Eval = new DataTable();
        private Dictionary<string, object> m_Vars;

        public string Code { get; set; }

        public string Execute()
        {
            return Execute(null);
        }

        /// <summary>Runs the code with the variable Value (and a function's parameter) set to the given value.</summary>
        public string Execute(string value)
        {
            m_Vars = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            object v = Literal(value ?? "");
            m_Vars["Value"] = v;
            object last = "";
            string answer = "Result";
            foreach (string raw in (Code ?? "").Replace("\r", "").Split('\n'))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("'") || line.StartsWith("Rem ", StringComparison.OrdinalIgnoreCase)
                    || line.StartsWith("End Function", StringComparison.OrdinalIgnoreCase) || line.StartsWith("Dim ", StringComparison.OrdinalIgnoreCase))
                    continue;
                Match f = Regex.Match(line, @"^Function\s+(\w+)\s*(?:\((\w*)\))?$", RegexOptions.IgnoreCase);
                if (f.Success)
                {
                    answer = f.Groups[1].Value;
                    if (f.Groups[2].Value.Length > 0) m_Vars[f.Groups[2].Value] = v;
                    continue;
                }
                Match a = Regex.Match(line, @"^(\w+)\s*=(?!=)(.*)$");
                if (a.Success)
                    last = m_Vars[a.Groups[1].Value] = Eval(a.Groups[2].Value);
                else
                    last = Eval(line);
            }
            object result;
            return Text(m_Vars.TryGetValue(answer, out result) ? result : last);
        }

        private static object Literal(string s)
        {
            double d;
            if (double.TryParse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out d)) return d;
            return s;
        }

        private static string Text(object o)
        {
            if (o is double) return ((double)o).ToString(CultureInfo.InvariantCulture);
            if (o is decimal) return ((decimal)o).ToString(CultureInfo.InvariantCulture);
            if (o is bool) return (bool)o ? "True" : "False";
            return Convert.ToString(o, CultureInfo.InvariantCulture);
        }

        /// <summary>An expression: the parts joined by &amp; are evaluated each and joined as text.</summary>
        private object Eval(string expr)
        {
            List<string> parts = SplitTop(expr.Trim(), '&');
            if (parts.Count > 1)
            {
                var sb = new StringBuilder();
                foreach (string p in parts) sb.Append(Text(Eval(p)));
                return sb.ToString();
            }
            string e = Functions(parts[0].Trim());
            e = Regex.Replace(e, "\"([^\"]*)\"|\\b([A-Za-z_]\\w*)\\b", m =>
            {
                if (m.Groups[1].Success) return "'" + m.Groups[1].Value.Replace("'", "''") + "'";
                string w = m.Groups[2].Value;
                object val;
                if (m_Vars.TryGetValue(w, out val))
                    return val is string ? "'" + ((string)val).Replace("'", "''") + "'" : Text(val);
                if (w.Equals("Mod", StringComparison.OrdinalIgnoreCase)) return "%";
                return w;
            });
            e = Regex.Replace(e, @"(\d+(?:\.\d+)?)\s*\\\s*(\d+(?:\.\d+)?)", "CONVERT(($1 - ($1 % $2)) / $2, 'System.Int64')");
            if (e.IndexOf('^') >= 0) e = Power(e);
            object r;
            try { r = m_Eval.Compute(e, ""); }
            catch (Exception ex) { throw new InvalidOperationException("Script error in \"" + expr.Trim() + "\": " + ex.Message, ex); }
            if (r is int || r is long || r is decimal || r is float) return Convert.ToDouble(r);
            return r is DBNull ? "" : r;
        }

        private static double Num(object o)
        {
            return o is string ? double.Parse((string)o, CultureInfo.InvariantCulture) : Convert.ToDouble(o, CultureInfo.InvariantCulture);
        }

        /// <summary>Replaces the innermost VBScript function calls by their values until none is left.</summary>
        private string Functions(string e)
        {
            var call = new Regex(@"\b(Round|Int|Fix|Abs|CInt|CLng|CDbl|CStr|Len|UCase|LCase|Trim|IIf)\s*\(", RegexOptions.IgnoreCase | RegexOptions.RightToLeft);
            Match m;
            while ((m = call.Match(e)).Success)
            {
                // The rightmost call holds no other call: its arguments run to the matching bracket.
                int depth = 1, end = m.Index + m.Length;
                for (bool quoted = false; end < e.Length && depth > 0; end++)
                {
                    if (e[end] == '"') quoted = !quoted;
                    else if (!quoted && e[end] == '(') depth++;
                    else if (!quoted && e[end] == ')') depth--;
                }
                string inner = e.Substring(m.Index + m.Length, end - m.Index - m.Length - 1);
                List<string> args = SplitTop(inner, ',');
                var a = new List<object>();
                foreach (string s in args) a.Add(Eval(s));
                object r;
                switch (m.Groups[1].Value.ToUpperInvariant())
                {
                    case "ROUND": r = Math.Round(Num(a[0]), a.Count > 1 ? (int)Num(a[1]) : 0, MidpointRounding.ToEven); break;
                    case "INT": r = Math.Floor(Num(a[0])); break;
                    case "FIX": r = Math.Truncate(Num(a[0])); break;
                    case "ABS": r = Math.Abs(Num(a[0])); break;
                    case "CINT": case "CLNG": r = Math.Round(Num(a[0]), MidpointRounding.ToEven); break;
                    case "CDBL": r = Num(a[0]); break;
                    case "LEN": r = (double)Text(a[0]).Length; break;
                    case "UCASE": r = Text(a[0]).ToUpperInvariant(); break;
                    case "LCASE": r = Text(a[0]).ToLowerInvariant(); break;
                    case "TRIM": r = Text(a[0]).Trim(); break;
                    case "IIF": r = Convert.ToBoolean(a[0]) ? a[1] : a[2]; break;
                    default: r = Text(a[0]); break;
                }
                string lit = r is string ? "\"" + ((string)r).Replace("\"", "") + "\"" : Text(r);
                e = e.Substring(0, m.Index) + lit + e.Substring(end);
            }
            return e;
        }

        /// <summary>a ^ b between two numbers, which DataTable.Compute lacks.</summary>
        private static string Power(string e)
        {
            return Regex.Replace(e, @"(\d+(?:\.\d+)?)\s*\^\s*(\d+(?:\.\d+)?)",
                m => Math.Pow(double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture), double.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture)).ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>Splits at the separator where it stands outside quotes and brackets.</summary>
        private static List<string> SplitTop(string s, char sep)
        {
            var parts = new List<string>();
            int depth = 0, start = 0;
            bool quoted = false;
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c == '"') quoted = !quoted;
                else if (!quoted && c == '(') depth++;
                else if (!quoted && c == ')') depth--;
                else if (!quoted && depth == 0 && c == sep)
                {
                    parts.Add(s.Substring(start, i - start));
                    start = i + 1;
                }
            }
            parts.Add(s.Substring(start));
            return parts;
        }
    }
}
