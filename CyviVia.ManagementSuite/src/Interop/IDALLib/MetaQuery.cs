/*
 * Turns a saved query into SQL through the inventory metadata. Attributes are named by their path
 * (BNF): objects from the root down, then the attribute, each part bare or in double quotes, e.g.
 * Computer."Device Name" or "Computer"."Network"."TCPIP"."Address". The path is looked up in
 * METAOBJECTS / METAOBJRELATIONS (objects by DEF, from PARENTREL_IDN 0 down) and METAATTRIBUTES /
 * METAOBJATTRRELATIONS (attribute by DEF: TABLENAME and ATTRNAME). The root object's table is A0;
 * every other table joins it on the root's "<table>_Idn" column, unmodeled data also on its
 * METAOBJATTRRELATIONS_IDN. The filter is made of lines `attribute operator "value"` (=, <>, <, >,
 * <=, >=, LIKE, NOT LIKE, EXISTS, NOT EXISTS) with AND, OR, NOT and parentheses.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;

namespace Interop.IDALLib
{
    /// <summary>
    /// Build accumulates joins in _from and _aliases, and that state carries over if Build runs
    /// twice on one instance; IDalClass makes a new MetaQuery for each statement.
    /// </summary>
    public class MetaQuery
    {
        /// <summary>
        /// Every unmodeled attribute lives in this one table, told apart by
        /// METAOBJATTRRELATIONS_IDN, which Column and Condition add to their join or subselect.
        /// </summary>
        public const string UnmodeledTable = "UNMODELEDDATA";

        private readonly CyviVia.ManagementSuite.Database.Database _db;
        private readonly List<string> _from = new List<string>();
        /// <summary>
        /// Join key to alias, ignoring case: the table name, or "UNMODELEDDATA#&lt;relation id&gt;"
        /// for unmodeled data. The root table maps to A0, so a root-table attribute reuses A0
        /// without a join.
        /// </summary>
        private readonly Dictionary<string, string> _aliases = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Set by the first Column call; every later selected attribute must have the same root.
        /// </summary>
        private string _rootTable;

        public MetaQuery(CyviVia.ManagementSuite.Database.Database db)
        {
            _db = db;
        }

        /// <summary>One attribute as the metadata places it.</summary>
        public class Attribute
        {
            public string RootTable;
            public string Table;
            public string Column;
            /// <summary>
            /// METAOBJATTRRELATIONS_IDN of the attribute; it stays 0 for the root's ID attribute
            /// that Resolve builds itself.
            /// </summary>
            public int RelIdn;

            public bool IsUnmodeled
            {
                get { return string.Compare(Table, UnmodeledTable, true) == 0; }
            }
        }

        /// <summary>SELECT the display attributes FROM their tables WHERE the filter ORDER BY the sort attributes.</summary>
        public string Build(string filter, string[] sort, string[] display)
        {
            return Build(filter, sort, display, null);
        }

        /// <summary>As Build, each display attribute selected AS its alias (where aliases has one for it).</summary>
        public string Build(string filter, string[] sort, string[] display, string[] aliases)
        {
            // Display attributes are resolved first, so the first of them fixes the root table as
            // A0.
            if (display == null || display.Length == 0)
                throw new ArgumentException("No columns to select.");
            List<string> select = new List<string>();
            // Aliases pair with display columns by index, and a column past the end of aliases
            // gets none. Quotes are doubled, so My "x" becomes AS "My ""x""".
            for (int i = 0; i < display.Length; i++)
                select.Add(Column(Resolve(display[i])) + (aliases != null && i < aliases.Length ? " AS \"" + aliases[i].Replace("\"", "\"\"") + "\"" : ""));
            List<string> order = new List<string>();
            foreach (string item in sort ?? new string[0])
            {
                // A trailing ASC or DESC in any case becomes the direction. For example,
                // Computer."Device Name" desc gives the name Computer."Device Name" and the
                // direction " DESC".
                string name = item.Trim(), direction = "";
                foreach (string d in new[] { " ASC", " DESC" })
                    if (name.EndsWith(d, StringComparison.OrdinalIgnoreCase))
                    {
                        direction = d;
                        name = name.Substring(0, name.Length - d.Length).TrimEnd();
                    }
                if (name.Length > 0)
                    order.Add(Column(Resolve(name)) + direction);
            }
            // Filter conditions use subselects, not Column, so filter attributes add no joins to
            // FROM; a whitespace-only filter gives no WHERE.
            string where = string.IsNullOrEmpty(filter) || filter.Trim().Length == 0 ? "" : Filter(filter);

            StringBuilder sql = new StringBuilder("SELECT ");
            sql.Append(string.Join(", ", select)).Append(" FROM ").Append(string.Join(" ", _from));
            if (where.Length > 0)
                sql.Append(" WHERE ").Append(where);
            if (order.Count > 0)
                sql.Append(" ORDER BY ").Append(string.Join(", ", order));
            return sql.ToString();
        }

        /// <summary>"alias.column" of the attribute, joining its table into the FROM clause on first use.</summary>
        private string Column(Attribute a)
        {
            // The first resolved attribute makes its root table A0. Attributes of another root
            // throw, since they share no link column.
            if (_rootTable == null)
            {
                _rootTable = a.RootTable;
                _aliases[_rootTable] = "A0";
                _from.Add(_rootTable + " A0");
            }
            else if (string.Compare(_rootTable, a.RootTable, true) != 0)
                throw new ArgumentException("Attributes of " + a.RootTable + " cannot be selected with those of " + _rootTable + ".");

            // Unmodeled attributes share one table, so each relation gets its own join; modeled
            // attributes of one table share a single join.
            string key = a.IsUnmodeled ? a.Table + "#" + a.RelIdn : a.Table;
            string alias;
            if (!_aliases.TryGetValue(key, out alias))
            {
                // Alias numbers follow the dictionary size, which already counts A0, so the first
                // joined table is A1.
                alias = "A" + _aliases.Count;
                _aliases[key] = alias;
                string link = LinkColumn(a);
                // For example, root Computer and table TCPIP give LEFT OUTER JOIN TCPIP A1 ON
                // A0.Computer_Idn = A1.Computer_Idn. Root rows without a match are kept, with null
                // columns.
                string join = "LEFT OUTER JOIN " + a.Table + " " + alias + " ON A0." + link + " = " + alias + "." + link;
                if (a.IsUnmodeled)
                    join += " AND " + alias + ".METAOBJATTRRELATIONS_IDN = " + a.RelIdn;
                _from.Add(join);
            }
            return alias + "." + a.Column;
        }

        private static string LinkColumn(Attribute a)
        {
            // Every table reached from a root is linked on the root's identity column, <root
            // table>_Idn.
            return a.RootTable + "_Idn";
        }

        /// <summary>The condition of one filter line: on A0 for the root table, else a subselect on the link column.</summary>
        private string Condition(Attribute a, string op, string value)
        {
            // op arrives upper-cased from Filter. Only NOT LIKE and NOT EXISTS are split into a
            // positive test plus a negation; <> and the comparisons pass through unchanged.
            bool negate = op.StartsWith("NOT ");
            string positive = negate ? op.Substring(4) : op;
            string test;
            // EXISTS means the column holds a value. A '*' in a LIKE value becomes SQL '%', so ab*
            // gives 'ab%'.
            if (positive == "EXISTS")
                test = a.Column + " IS NOT NULL";
            else if (positive == "LIKE")
                test = a.Column + " LIKE " + Literal(value.Replace('*', '%'));
            else
                test = a.Column + " " + op + " " + Literal(value);

            // A root-table attribute is tested on A0 directly, with NOT wrapped around the test
            // when negated.
            if (string.Compare(a.Table, a.RootTable, true) == 0)
                return negate ? "NOT (A0." + test + ")" : "A0." + test;
            string link = LinkColumn(a);
            // Other tables are tested through a subselect on the link column. A root row matches
            // when any of its rows passes; a negated operator drops it when any row passes, as in
            // A0.Computer_Idn NOT IN (SELECT Computer_Idn FROM TCPIP WHERE ...).
            string sub = "SELECT " + link + " FROM " + a.Table + " WHERE " + test;
            if (a.IsUnmodeled)
                sub += " AND METAOBJATTRRELATIONS_IDN = " + a.RelIdn;
            return "A0." + link + (negate ? " NOT IN (" : " IN (") + sub + ")";
        }

        /// <summary>
        /// Array.Find takes the first match, so &lt;&gt;, &lt;= and &gt;= come before &lt; and
        /// &gt;; otherwise &lt;= would read as &lt; followed by a value starting with =.
        /// </summary>
        private static readonly string[] Operators = { "NOT EXISTS", "NOT LIKE", "EXISTS", "LIKE", "<>", "!=", "<=", ">=", "=", "<", ">" };

        /// <summary>Rewrites the filter into SQL: lines into conditions, AND / OR / NOT and parentheses kept.</summary>
        private string Filter(string filter)
        {
            StringBuilder sql = new StringBuilder();
            int pos = 0;
            while (true)
            {
                while (pos < filter.Length && char.IsWhiteSpace(filter[pos]))
                    pos++;
                if (pos >= filter.Length)
                    break;
                char c = filter[pos];
                // A keyword counts only when followed by whitespace, '(' or the end, so paths
                // starting with Notes or ORDERS are not taken for NOT or OR.
                string word = Word(filter, pos);
                if (c == '(' || c == ')')
                {
                    sql.Append(c);
                    pos++;
                    continue;
                }
                if (word == "AND" || word == "OR" || word == "NOT")
                {
                    sql.Append(' ').Append(word).Append(' ');
                    pos += word.Length;
                    continue;
                }

                // A path is quoted parts, which may hold spaces, dots and operators, and bare
                // parts, which stop at a quote, dot, space, parenthesis, =, <, > or !. A dot joins
                // the next part.
                int start = pos;
                while (pos < filter.Length)
                {
                    if (filter[pos] == '"')
                        pos = filter.IndexOf('"', pos + 1) + 1;
                    else
                        while (pos < filter.Length && "\". ()=<>!".IndexOf(filter[pos]) < 0 && !char.IsWhiteSpace(filter[pos]))
                            pos++;
                    // With no closing quote, IndexOf gives -1 and pos becomes 0; this is how an
                    // unclosed quote in the path is caught.
                    if (pos <= 0)
                        throw new ArgumentException("Unclosed quote in filter: " + filter);
                    if (pos < filter.Length && filter[pos] == '.')
                        pos++;
                    else
                        break;
                }
                Attribute a = Resolve(filter.Substring(start, pos - start));

                while (pos < filter.Length && char.IsWhiteSpace(filter[pos]))
                    pos++;
                // Operators are matched at pos ignoring case, so like and not exists are accepted.
                string op = Array.Find(Operators, o => string.Compare(filter, pos, o, 0, o.Length, true) == 0);
                if (op == null)
                    throw new ArgumentException("No operator after " + filter.Substring(start, pos - start) + " in filter: " + filter);
                pos += op.Length;
                string value = null;
                if (!op.EndsWith("EXISTS"))
                {
                    while (pos < filter.Length && char.IsWhiteSpace(filter[pos]))
                        pos++;
                    // A quoted value runs to the next double quote, without the quotes. It may
                    // hold spaces and parentheses, but no double quote.
                    if (pos < filter.Length && filter[pos] == '"')
                    {
                        int end = filter.IndexOf('"', pos + 1);
                        if (end < 0)
                            throw new ArgumentException("Unclosed quote in filter: " + filter);
                        value = filter.Substring(pos + 1, end - pos - 1);
                        pos = end + 1;
                    }
                    else
                    {
                        // A bare value ends at whitespace or ')', so in Computer.ID = 5) the value
                        // is 5.
                        int end = pos;
                        while (end < filter.Length && filter[end] != ')' && !char.IsWhiteSpace(filter[end]))
                            end++;
                        value = filter.Substring(pos, end - pos);
                        pos = end;
                    }
                }
                // != is written as <> and other operators upper-cased; Condition's check for a
                // leading "NOT " needs this when the filter wrote not like.
                sql.Append(Condition(a, op == "!=" ? "<>" : op.ToUpperInvariant(), value));
            }
            return sql.ToString().Trim();
        }

        /// <summary>The keyword at pos in upper case, or null when none stands there on its own.</summary>
        private static string Word(string text, int pos)
        {
            foreach (string w in new[] { "AND", "OR", "NOT" })
                if (string.Compare(text, pos, w, 0, w.Length, true) == 0 &&
                    (pos + w.Length == text.Length || char.IsWhiteSpace(text[pos + w.Length]) || text[pos + w.Length] == '('))
                    return w;
            return null;
        }

        private static string Literal(string value)
        {
            // Single quotes are doubled and null becomes an empty literal, so it's gives 'it''s'.
            return "'" + (value ?? "").Replace("'", "''") + "'";
        }

        /// <summary>Splits an attribute path into its parts, dropping the double quotes around a part.</summary>
        public static List<string> SplitPath(string path)
        {
            List<string> parts = new List<string>();
            StringBuilder part = new StringBuilder();
            bool quoted = false;
            // Quotes only stop a dot from splitting and are dropped, so Computer."OS.Name" gives
            // Computer and OS.Name. Empty parts, as from a trailing dot, are kept for Resolve to
            // reject.
            foreach (char c in path.Trim())
            {
                if (c == '"')
                    quoted = !quoted;
                else if (c == '.' && !quoted)
                {
                    parts.Add(part.ToString().Trim());
                    part.Length = 0;
                }
                else
                    part.Append(c);
            }
            parts.Add(part.ToString().Trim());
            return parts;
        }

        /// <summary>Looks the attribute path up in the metadata.</summary>
        public Attribute Resolve(string path)
        {
            List<string> parts = SplitPath(path);
            if (parts.Count < 2 || parts.Exists(p => p.Length == 0))
                throw new ArgumentException("Not an attribute: " + path);

            // Objects are walked from the top. rel starts at 0, the PARENTREL_IDN of root objects,
            // and each part is sought by DEF among the children of the previous relation.
            int rel = 0;
            string rootTable = null;
            for (int i = 0; i < parts.Count - 1; i++)
            {
                DataRow obj = _db.ExecuteRowP(
                    "SELECT R.METAOBJRELATIONS_IDN, O.OBJECTNAME FROM METAOBJRELATIONS R, METAOBJECTS O " +
                    "WHERE R.METAOBJECTS_IDN = O.METAOBJECTS_IDN AND R.PARENTREL_IDN = ? AND UPPER(O.DEF) = UPPER(?)",
                    rel, parts[i]);
                if (obj == null)
                    throw new ArgumentException("Unknown object " + parts[i] + " in " + path);
                rel = Convert.ToInt32(obj[0]);
                if (i == 0)
                    rootTable = obj[1].ToString().Trim();
            }

            // The attribute is sought under the last object's relation; for Computer."Device
            // Name", that is the relation of Computer.
            string name = parts[parts.Count - 1];
            DataRow attr = _db.ExecuteRowP(
                "SELECT B.TABLENAME, A.ATTRNAME, B.METAOBJATTRRELATIONS_IDN FROM METAATTRIBUTES A, METAOBJATTRRELATIONS B " +
                "WHERE B.METAOBJRELATIONS_IDN = ? AND A.METAATTRIBUTES_IDN = B.METAATTRIBUTES_IDN AND UPPER(A.DEF) = UPPER(?)",
                rel, name);
            if (attr != null)
                return new Attribute
                {
                    RootTable = rootTable,
                    Table = attr[0].ToString().Trim(),
                    Column = attr[1].ToString().Trim(),
                    RelIdn = Convert.ToInt32(attr[2])
                };
            // The root object's own ID is its table's identity column.
            if (parts.Count == 2 && string.Compare(name, "ID", true) == 0)
                return new Attribute { RootTable = rootTable, Table = rootTable, Column = rootTable + "_Idn" };
            // IDalClass.GetMasks catches this ArgumentException and gives the column no mask.
            throw new ArgumentException("Unknown attribute " + path);
        }
    }
}
