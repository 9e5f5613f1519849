/*
 * Stands in for the SQL Server side of the SQL Server OLE DB provider: turns the SQL Server dialect
 * that the product's SQL uses into PostgreSQL before the statement goes to the ODBC driver.
 * The rest (GETDATE(), "+" on strings) lives in compat.sql, loaded into the database.
 *   [Name]                    -> "name" (PostgreSQL folds unquoted names to lower case; tables are
 *                                created with unquoted names, so a bracketed simple name is the same
 *                                name lower-cased; a bracketed name with other characters keeps its case)
 *   WITH (NOLOCK), (nolock)   -> removed (PostgreSQL readers never block)
 *   INSERT t(..) / DELETE t   -> INSERT INTO t(..) / DELETE FROM t (at the start of a statement)
 *   COUNT(...)                -> CAST(COUNT(...) AS int) (SQL Server's COUNT is an int, PostgreSQL's a bigint)
 *   @@IDENTITY                -> lastval()
 *   AS 'Column Name'          -> AS "Column Name" (a column alias given as a string literal)
 *   ... UNION ... ORDER BY t.c -> ORDER BY n (SQL Server finds t.c in the first SELECT, bracketed or not; PostgreSQL wants its position)
 *   LIKE ? / LIKE 'x'         -> ... ESCAPE '' (SQL Server's LIKE has no escape character, PostgreSQL's is "\")
 *   CREATE/ALTER TABLE column types (nvarchar, datetime, bit, image, ...) and IDENTITY(1,1)
 * String literals, quoted names and comments are left as they are. ColumnName gives a result
 * column back the spelling the statement uses (PostgreSQL returns unquoted names in lower case).
 */
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace System.Data.OleDb
{
    internal static class SqlDialect
    {
        private const char Mark = '\u0001';

        private static readonly Regex NoLock = new Regex(@"(\bWITH\s*)?\(\s*NOLOCK\s*\)", RegexOptions.IgnoreCase);
        // only where a statement starts, so that e.g. ON DELETE CASCADE stays
        private static readonly Regex InsertWithoutInto = new Regex(@"(^|;)(\s*)INSERT\s+(?!INTO\b)(?=[A-Za-z_\u0001])", RegexOptions.IgnoreCase);
        private static readonly Regex DeleteWithoutFrom = new Regex(@"(^|;)(\s*)DELETE\s+(?!FROM\b)(?=[A-Za-z_\u0001])", RegexOptions.IgnoreCase);
        private static readonly Regex Identity = new Regex(@"@@IDENTITY\b", RegexOptions.IgnoreCase);
        private static readonly Regex UnionOrderBy = new Regex(@"^(?<first>\s*\(?\s*SELECT\s+(?<list>.*?)\s+FROM\b.*\bUNION\b.*\bORDER\s+BY\s+)(?<order>[^()]*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex LiteralAlias = new Regex(@"\bAS\s+\u0001(\d+)\u0001", RegexOptions.IgnoreCase);
        private static readonly Regex Like = new Regex(@"\bLIKE\s+(\?|\u0001\d+\u0001)(?!\s*(\+|\|\||ESCAPE\b))", RegexOptions.IgnoreCase);
        private static readonly Regex Count = new Regex(@"\bCOUNT\s*\(", RegexOptions.IgnoreCase);
        private static readonly Regex TableDdl = new Regex(@"^\s*(CREATE\s+TABLE|ALTER\s+TABLE)\b", RegexOptions.IgnoreCase);
        private static readonly Regex IdentityColumn = new Regex(@"\bIDENTITY\s*\(\s*\d+\s*,\s*\d+\s*\)", RegexOptions.IgnoreCase);
        // a column definition: "(" or "," or ADD [COLUMN], the column name, its SQL Server type and an optional size
        private static readonly Regex ColumnType = new Regex(
            @"(?<pre>(\(|,|\bADD\s+(COLUMN\s+)?)\s*(\u0001\d+\u0001|[A-Za-z_][A-Za-z0-9_]*)\s+)(?<type>[A-Za-z_][A-Za-z0-9_]*)(?<size>\s*\(\s*(max|\d+)\s*(,\s*\d+\s*)?\))?",
            RegexOptions.IgnoreCase);

        private static readonly Dictionary<string, string> Types = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "nvarchar", "varchar" }, { "nchar", "char" }, { "ntext", "text" },
            { "datetime", "timestamp" }, { "datetime2", "timestamp" }, { "smalldatetime", "timestamp" },
            { "datetimeoffset", "timestamptz" }, { "bit", "smallint" }, { "tinyint", "smallint" },
            { "image", "bytea" }, { "varbinary", "bytea" }, { "binary", "bytea" },
            { "uniqueidentifier", "uuid" }, { "money", "numeric(19,4)" }, { "smallmoney", "numeric(10,4)" },
            { "float", "float8" }, { "sysname", "varchar(128)" },
        };

        /// <summary>The statement in PostgreSQL's dialect.</summary>
        public static string Rewrite(string sql)
        {
            if (string.IsNullOrEmpty(sql))
                return sql;
            List<string> kept = new List<string>();
            string s = Mask(sql, kept);

            s = NoLock.Replace(s, "");
            s = InsertWithoutInto.Replace(s, "$1$2INSERT INTO ");
            s = DeleteWithoutFrom.Replace(s, "$1$2DELETE FROM ");
            s = Identity.Replace(s, "lastval()");
            foreach (Match m in LiteralAlias.Matches(s))
            {
                int n = int.Parse(m.Groups[1].Value);
                if (kept[n].StartsWith("'") && kept[n].Length > 1)
                    kept[n] = "\"" + kept[n].Substring(1, kept[n].Length - 2).Replace("''", "'").Replace("\"", "\"\"") + "\"";
            }
            s = Like.Replace(s, "$0 ESCAPE ''");
            s = UnionOrderBy.Replace(s, OrderByPosition);
            s = WrapCounts(s);
            if (TableDdl.IsMatch(s))
            {
                s = IdentityColumn.Replace(s, "GENERATED BY DEFAULT AS IDENTITY");
                s = ColumnType.Replace(s, MapColumnType);
            }
            return Unmask(s, kept);
        }

        /// <summary>A result column's name as the statement spells it: PostgreSQL hands back unquoted names in
        /// lower case, SQL Server as written (SELECT DeviceName ... gives "DeviceName", not "devicename").</summary>
        public static string ColumnName(string sql, string name)
        {
            if (string.IsNullOrEmpty(sql) || string.IsNullOrEmpty(name) || name != name.ToLowerInvariant())
                return name;
            string code = Regex.Replace(sql, "'(''|[^'])*'", "''");
            Match m = Regex.Match(code, @"(?<!\w)" + Regex.Escape(name) + @"(?!\w)", RegexOptions.IgnoreCase);
            return m.Success ? m.Value : name;
        }

        private static string MapColumnType(Match m)
        {
            string type = m.Groups["type"].Value;
            string size = m.Groups["size"].Value;
            string pg;
            bool max = size.IndexOf("max", StringComparison.OrdinalIgnoreCase) >= 0;
            if (max && (type.Equals("varchar", StringComparison.OrdinalIgnoreCase) || type.Equals("nvarchar", StringComparison.OrdinalIgnoreCase)))
                return m.Groups["pre"].Value + "text";
            if (!Types.TryGetValue(type, out pg))
                return m.Value;
            // sizes only stay on the character types
            bool keepSize = !max && (pg == "varchar" || pg == "char");
            return m.Groups["pre"].Value + pg + (keepSize ? size : "");
        }

        // the ORDER BY items of a UNION that name a column of the first SELECT by its table, as that column's position
        private static string OrderByPosition(Match m)
        {
            string[] list = m.Groups["list"].Value.Split(',');
            string[] order = m.Groups["order"].Value.Split(',');
            for (int i = 0; i < order.Length; i++)
            {
                Match item = Regex.Match(order[i], @"^\s*(\w+\.\w+)(.*)$");
                if (!item.Success) continue;
                int pos = Array.FindIndex(list, c => Regex.IsMatch(c, @"^\s*" + Regex.Escape(item.Groups[1].Value) + @"(\s|$)", RegexOptions.IgnoreCase));
                if (pos >= 0) order[i] = " " + (pos + 1) + item.Groups[2].Value;
            }
            return m.Groups["first"].Value + string.Join(",", order);
        }

        // CAST(COUNT(...) AS int) around every COUNT(...), found by its matching parenthesis
        private static string WrapCounts(string s)
        {
            int from = 0;
            Match m;
            while ((m = Count.Match(s, from)).Success)
            {
                int depth = 0, end = -1;
                for (int i = m.Index + m.Length - 1; i < s.Length; i++)
                {
                    if (s[i] == '(') depth++;
                    else if (s[i] == ')' && --depth == 0) { end = i; break; }
                }
                if (end < 0)
                    break;
                s = s.Substring(0, m.Index) + "CAST(" + s.Substring(m.Index, end + 1 - m.Index) + " AS int)" + s.Substring(end + 1);
                from = m.Index + m.Length + 5;
            }
            return s;
        }

        // Replaces literals, quoted names, bracketed names and comments by numbered marks.
        private static string Mask(string sql, List<string> kept)
        {
            StringBuilder sb = new StringBuilder(sql.Length);
            int i = 0;
            while (i < sql.Length)
            {
                char c = sql[i];
                int end;
                string piece = null;
                if (c == '\'' || c == '"')
                {
                    end = i + 1;
                    while (end < sql.Length)
                    {
                        if (sql[end] == c)
                        {
                            if (end + 1 < sql.Length && sql[end + 1] == c) { end += 2; continue; }
                            break;
                        }
                        end++;
                    }
                    end = Math.Min(end, sql.Length - 1);
                    piece = sql.Substring(i, end + 1 - i);
                }
                else if (c == '[')
                {
                    end = sql.IndexOf(']', i + 1);
                    if (end < 0) end = sql.Length - 1;
                    string name = sql.Substring(i + 1, Math.Max(0, end - i - 1));
                    bool simple = Regex.IsMatch(name, @"^[A-Za-z_][A-Za-z0-9_]*$");
                    piece = "\"" + (simple ? name.ToLowerInvariant() : name.Replace("\"", "\"\"")) + "\"";
                }
                else if (c == '-' && i + 1 < sql.Length && sql[i + 1] == '-')
                {
                    end = sql.IndexOf('\n', i);
                    if (end < 0) end = sql.Length - 1;
                    piece = sql.Substring(i, end + 1 - i);
                }
                else if (c == '/' && i + 1 < sql.Length && sql[i + 1] == '*')
                {
                    end = sql.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    end = end < 0 ? sql.Length - 1 : end + 1;
                    piece = sql.Substring(i, end + 1 - i);
                }
                else
                {
                    sb.Append(c);
                    i++;
                    continue;
                }
                sb.Append(Mark).Append(kept.Count).Append(Mark);
                kept.Add(piece);
                i = end + 1;
            }
            return sb.ToString();
        }

        private static string Unmask(string s, List<string> kept)
        {
            return Regex.Replace(s, "\u0001(\\d+)\u0001", m => kept[int.Parse(m.Groups[1].Value)]);
        }
    }
}
