/*
 * Parses a textual where expression into WhereLine pieces and rebuilds it with attribute names
 * quoted. WhereClause cuts the text at AND/OR connectives that lie outside double quotes, working
 * from right to left, then stores the pieces in their original order. Each WhereLine keeps its own
 * text and derives the attribute, operator and double-quoted value from it on demand. GetSQLWhere
 * renders a line as SQL given the attribute's SQL expression. The Line property wraps LIKE values
 * in % unless the user wrote a one-sided wildcard. TableLink only pairs a table name with a
 * column.
 */
using System;
using System.Collections;
using SolneNix.QuabeRex;

namespace DorteRen.Database.Common
{
    /// <summary>
    /// Plain holder pairing a table name with a link column; it has no behaviour.
    /// </summary>
    public class TableLink
    {
        public TableLink(string sTable, string sTablelink)
        {
            Table = sTable;
            this.TableCol = sTablelink;
        }
        public string Table {get;set;}
        public string TableCol { get; set; }
    }
    public class WhereClause
    {
        public WhereLine[] Lines
        {
            get { return m_Lines; }
            set { m_Lines = value; }
        }
        
        WhereLine[] m_Lines = null;

        public WhereClause()
        {
        }

        /// <summary>
        /// Null or empty text leaves Lines null. Each piece keeps its leading connective, so "A" =
        /// "1" AND "B" = "2" becomes "A" = "1" and  AND "B" = "2", and joining the pieces restores
        /// the text. The connectives are matched only in upper case with a space on each side.
        /// </summary>
        public WhereClause(string sText)
        {
            if (sText != null && sText.Length>0)
            {
                ArrayList al = new ArrayList();
                // This test also passes when a connective appears only inside quotes.
                // GetNextElementPos then returns -1 at once, and the whole text becomes one line.
                if (sText.IndexOf(" AND ") > 0 || sText.IndexOf(" OR ") > 0)
                {
                    for (int i = GetNextElementPos(sText); i > -1; i = GetNextElementPos(sText))
                    {
                        al.Add(new WhereLine(sText.Substring(i)));
                        sText = sText.Substring(0, i);
                    }
                    al.Add(new WhereLine(sText));

                    m_Lines = new WhereLine[al.Count];
                    // Pieces were collected from the end of the text backwards, so they are
                    // reversed here into reading order.
                    for (int i = al.Count - 1; i >= 0; i--) m_Lines[al.Count - 1 - i] = (WhereLine)al[i];
                                  
                }
                else
                {
                    m_Lines = new WhereLine[1];
                    m_Lines[0] = new WhereLine(sText);
                }
            }
        }

        /// <summary>
        /// Returns the later of the last outside-quote " AND " and " OR " positions, or -1 when
        /// neither exists.
        /// </summary>
        private int GetNextElementPos(string sTemp)
        {
            if (sTemp.LastIndexOf(" AND ") > 0 || sTemp.LastIndexOf(" OR ") > 0)
            {
                int i1 = LastIndexOutsideQuotes(sTemp, " AND ");
                int i2 = LastIndexOutsideQuotes(sTemp, " OR ");
                if (i1 > i2) return i1;
                else return i2;
            }
            else return -1;
        }

        /// <summary>
        /// Steps backwards through occurrences of sFind; each search starts just short of the
        /// current match's end, so it finds the one before. An occurrence counts as outside quotes
        /// when the text before it holds an even number of quote characters, which Split shows as
        /// an odd number of parts. In X = "a AND b" the only AND follows one quote, so the result
        /// is -1. Position 0 is never returned.
        /// </summary>
        private static int LastIndexOutsideQuotes(string sText, string sFind)
        {
            for (int i = sText.LastIndexOf(sFind); i > 0; i = sText.LastIndexOf(sFind, i + sFind.Length - 2))
            {
                if (sText.Substring(0, i).Split('"').Length % 2 == 1) return i;
            }
            return -1;
        }

        /// <summary>
        /// Concatenates each line's BuildLine output; the result is an empty string when there are
        /// no lines.
        /// </summary>
        public string BuildClause()
        {
            string sClause = "";
            if(Lines != null)
            {
                for(int i = 0; i < Lines.Length; i++)
                {
                    sClause += Lines[i].BuildLine();
                }
            }
            return sClause;
        }
        /// <summary>
        /// Same as BuildClause but uses each line's BuildLDLine quoting.
        /// </summary>
        public string BuildLDClause()
        {
            string sClause = "";
            if (Lines != null)
            {
                for (int i = 0; i < Lines.Length; i++)
                {
                    sClause += Lines[i].BuildLDLine();
                }
            }
            return sClause;
        }
    }


    /// <summary>
    /// One condition, shaped as an optional connective or parenthesis, then an attribute, an
    /// operator, an optional double-quoted value and an optional closing parenthesis.
    /// </summary>
    public class WhereLine
    {
        string m_Line = "";
        MetaAttribute m_Attr = null;

        public MetaAttribute SA
        {
            get { return m_Attr; }
            set { m_Attr = value; }
        }

        /// <summary>
        /// Doubles single quotes so the value can sit inside a SQL string literal.
        /// </summary>
        private static string EscapeQuotes(string sText)
        {
            if (sText == null) return null;
            return sText.Replace("'", "''");
        }

        /// <summary>
        /// Keeps the text before the first double quote, such as a connective or parenthesis, then
        /// appends the attribute SQL, the operator and the value. For example, ` AND "OS" = "Win"`
        /// with "A0.OS" gives ` AND  A0.OS =  'Win' `. EXISTS and NOT EXISTS become IS NOT NULL and
        /// IS NULL with no value.
        /// </summary>
        public string GetSQLWhere(string sAttrSQL, bool bOneToMany)
        {
            string sTemp = "";
            if (IsStartofGroup || HasStartOp) sTemp = Line.Substring(0, Line.IndexOf("\""));
            
            if (HasNotLike & bOneToMany) sTemp += " A0.";
            else sTemp = sTemp + " " + sAttrSQL + " ";

            if (IsExists) sTemp += " IS NOT NULL ";
            else if (IsNotExists) sTemp += " IS NULL";
            else
            {
                if (HasNotLike & bOneToMany)
                {
                }
                else sTemp = sTemp + Operator + " ";

                if (Value.StartsWith("\""))
                {
                    string sTemp2 = Value.Substring(1);
                    int iPos = sTemp2.LastIndexOf("\"");
                    string sParentLink = sTemp2.Substring(iPos + 1);
                    sTemp = sTemp + sTemp2.Substring(0, iPos) + sParentLink;
                }
                else if (Value != null && Value.Length > 0)
                {
                    // The value is chosen in this order. NOT LIKE on a one-to-many attribute
                    // becomes a NOT IN subquery on IdnColumn matching %value%. LIKE forms without
                    // a one-sided % get %value%. The IN operator, or a value starting with
                    // GETDATE(, is inserted unquoted. Anything else becomes a quoted literal with
                    // escaped quotes.
                    if (HasNotLike & bOneToMany)
                    {
                        sTemp = sTemp + SA.IdnColumn + " NOT IN (SELECT " + SA.IdnColumn + " FROM " + SA.Tablename + " WHERE " + SA.ColumnName + " LIKE '%" + EscapeQuotes(Value) + "%'";
                        sTemp += ") ";
                    }
                    else if (HasLike && !LikeHasPercent)  sTemp = sTemp + " '%" + EscapeQuotes(Value) + "%'";
                    else if (string.Compare(Operator, "IN", true) == 0 || Value.IndexOf("GETDATE(", StringComparison.CurrentCultureIgnoreCase) == 0)
                        sTemp = sTemp + " " + Value;
                    else sTemp = sTemp + " '" + EscapeQuotes(Value) + "'";

                }
            }
            // A line that closes a group gets back whatever follows its last double quote, such as
            // the closing parenthesis. When there is no value, it gets whatever follows the
            // operator instead.
            if (IsEndofGroup)
            {
                if (Value != null && Value.Length > 0) sTemp += Line.Substring(Line.LastIndexOf("\"") + 1);
                else sTemp += Line.Substring(Line.IndexOf(Operator, StringComparison.OrdinalIgnoreCase) + Operator.Length);
            }
            return sTemp + " ";
        }
        /// <summary>
        /// True when the value has % at exactly one end, as in "abc%" or "%abc", and false for
        /// "abc" and "%abc%".
        /// </summary>
        private bool LikeHasPercent
        {
            get
            {
                if ((Value.EndsWith("%") && !Value.StartsWith("%")) || (!Value.EndsWith("%") && Value.StartsWith("%"))) return true;
                else return false;
            }
        }
        /// <summary>
        /// Covers both LIKE and NOT LIKE; HasNotLike separates out the negated form.
        /// </summary>
        private bool HasLike
        {
            get
            {
                if (Operator.ToUpper().Trim() == "LIKE" || Operator.ToUpper().Trim() == "NOT LIKE") return true;
                else return false;
            }
        }
        private bool HasNotLike
        {
            get
            {
                if (Operator.ToUpper().Trim() == "NOT LIKE") return true;
                else return false;
            }
        }

        private bool IsExists
        {
            get
            {
                if (Operator.ToUpper().Trim() == "EXISTS") return true;
                else return false;
            }
        }
        private bool IsNotExists
        {
            get
            {
                if (Operator.ToUpper().Trim() == "NOT EXISTS") return true;
                else return false;
            }
        }

        /// <summary>
        /// Removes the grouping and the quoted value first, so the operator sits at the end of what
        /// remains.
        /// </summary>
        private bool IsLike(string sText)
        {
            if (sText == null) return false;
            sText = StripValue(StripGroup(sText));
            if (sText.ToUpper().EndsWith("NOT LIKE") || sText.ToUpper().EndsWith("LIKE")) return true;
            else return false;
        }
        /// <summary>
        /// Wraps the quoted value in %, turning "N" LIKE "abc" into "N" LIKE "%abc%".
        /// </summary>
        private string AddLike(string sText)
        {
            if (sText == null) return null;
            string sValue = GetValue(sText);

            return sText.Replace("\"" + sValue + "\"", "\"%" + sValue + "%\"");
        }
        /// <summary>
        /// Drops any % that sits directly next to a double quote, on either side.
        /// </summary>
        private string RemoveLike(string sText)
        {
            if (sText == null) return null;
            return sText.Replace("\"%", "\"").Replace("%\"", "\"");
        }
        
        /// <summary>
        /// True when only one of the two quote-adjacent % forms is present, meaning the user wrote
        /// a one-sided wildcard.
        /// </summary>
        private bool LikeHasPercent2(string sText)
        {
            if ((sText.IndexOf("\"%") > 0 && sText.IndexOf("%\"")<0) || (sText.IndexOf("\"%") < 0 && sText.IndexOf("%\"") > 0)) return true;
            else return false;
        }
        
        /// <summary>
        /// The setter strips a %...% wrapping unless the wildcard is one-sided, and the getter adds
        /// it back for LIKE lines. Setting "N" LIKE "%abc%" therefore stores "N" LIKE "abc", and
        /// the getter shows it wrapped again, while "N" LIKE "abc%" is stored and returned as
        /// written.
        /// </summary>
        public string Line
        {
            get
            {
                if (IsLike(m_Line) && !(LikeHasPercent)) { return AddLike(m_Line); }
                else return m_Line;
            }
            set
            {
                if(!LikeHasPercent2(value)) m_Line = RemoveLike(value); 
                else m_Line = value;
            }
        }
        public string LineNoLike
        {
            get { return m_Line; }
        }
        /// <summary>
        /// Leading spaces are ignored, but only upper-case AND and OR followed by a space are
        /// recognised.
        /// </summary>
        public string StartOp
        {
            get
            {
                if (m_Line.Trim().StartsWith("AND ")) return "AND ";
                else if (m_Line.Trim().StartsWith("OR ")) return "OR ";
                else return "";
            }
        }
        public bool HasStartOp
        {
            get
            {
                if (m_Line.Trim().StartsWith("AND ") || m_Line.Trim().StartsWith("OR ")) return true;
                else return false;
            }
        }
        /// <summary>
        /// Recognises only the exact prefixes that WhereClause produces: a bare parenthesis, or a
        /// connective with one leading space followed by a parenthesis.
        /// </summary>
        public string StartOfGroup
        {
            get
            {
                if (m_Line.StartsWith("(")) return "(";
                else if (m_Line.StartsWith(" AND (")) return " AND (";
                else if (m_Line.StartsWith(" OR (")) return " OR (";
                else return "";
            }
        }
        public bool IsStartofGroup
        {
            get
            {
                if (m_Line.StartsWith("(") || m_Line.StartsWith(" AND (") || m_Line.StartsWith(" OR (")) return true;
                else return false;
            }
        }
        public string EndOfGroup
        {
            get
            {
                if (m_Line.EndsWith(")")) return ")";
                else return "";
            }
        }
        public bool IsEndofGroup
        {
            get
            {
                if (m_Line.EndsWith(")")) return true;
                else return false;
            }
        }
        public bool IsGrouped
        {
            get
            {
                if (m_Line.StartsWith("(") || m_Line.EndsWith(")") ||
                    (m_Line.StartsWith(" AND (") || (m_Line.StartsWith(" OR ("))))
                    return true;
                else return false;
            }
        }
        
        /// <summary>
        /// Removes one opening parenthesis, keeping any connective before it, and one closing
        /// parenthesis, so ` AND (X = "1")` becomes ` AND X = "1"`.
        /// </summary>
        public static string RemoveGroup(string sTemp)
        {
            if (sTemp.StartsWith("(")) sTemp = sTemp.Substring(1);
            else if (sTemp.StartsWith(" AND (")) sTemp = " AND " + sTemp.Substring(" AND (".Length);
            else if (sTemp.StartsWith(" OR (")) sTemp = " OR " + sTemp.Substring(" OR (".Length);
            if (sTemp.EndsWith(")")) sTemp = sTemp.Substring(0, sTemp.Length - 1);
            return sTemp;
        }

        /// <summary>
        /// Peels off every leading and trailing parenthesis and any leading connective, leaving
        /// only the attribute, operator and quoted value.
        /// </summary>
        private string StripGroup(string sTemp)
        {
            while (sTemp.StartsWith("(")) sTemp = sTemp.Substring(1);
            if (sTemp.StartsWith(" AND (")) sTemp = sTemp.Substring(" AND (".Length);
            else if (sTemp.StartsWith(" OR (")) sTemp = sTemp.Substring(" OR (".Length);
            while (sTemp.StartsWith("(")) sTemp = sTemp.Substring(1);
            while (sTemp.EndsWith(")")) sTemp = sTemp.Substring(0, sTemp.Length - 1);
            if (sTemp.StartsWith(" AND ")) sTemp = sTemp.Substring(" AND ".Length);
            else if (sTemp.StartsWith(" OR ")) sTemp = sTemp.Substring(" OR ".Length);
            return sTemp;
        }
        
        /// <summary>
        /// Removes the trailing double-quoted value; TrimEnd with an empty array trims whitespace.
        /// Text that does not end in a quote, such as an EXISTS line, comes back only trimmed.
        /// </summary>
        private string StripValue(string sTemp)
        {
            sTemp = sTemp.Trim();
            if (sTemp.EndsWith("\""))
            {
                sTemp = sTemp.Substring(0, sTemp.Length - 1);
                sTemp = sTemp.Substring(0, sTemp.LastIndexOf("\"")).TrimEnd(new char[] { });
            }
            return sTemp;
        }
        /// <summary>
        /// Removes the operator from the end: NOT EXISTS and NOT LIKE as whole phrases, otherwise
        /// the last space-separated word, so "OS" = becomes "OS".
        /// </summary>
        private string StripOperator(string sTemp)
        {
            sTemp = sTemp.TrimEnd(new char[] { });
            if (sTemp.ToUpper().EndsWith("NOT EXISTS")) sTemp = sTemp.Substring(0, sTemp.Length - "NOT EXISTS".Length);
            else if (sTemp.ToUpper().EndsWith("NOT LIKE")) sTemp = sTemp.Substring(0, sTemp.Length - "NOT LIKE".Length);
            else if(sTemp.LastIndexOf(" ")>0) sTemp = sTemp.Substring(0, sTemp.LastIndexOf(" ")).TrimEnd(new char[] { });
            return sTemp.Trim();
        }

        private string GetAttribute(string sTemp)
        {
            return StripOperator(StripValue(StripGroup(sTemp)));
        }

        private string GetValue(string sTemp)
        {
            sTemp = StripGroup(sTemp);
            if (sTemp.EndsWith("\""))
            {
                sTemp = sTemp.Substring(0, sTemp.Length - 1);
                return sTemp.Substring(sTemp.LastIndexOf("\"") + 1);
            }
            else return "";
        }
        /// <summary>
        /// Returns the two-word NOT forms whole, and otherwise the last word, in the case it was
        /// written, such as "like".
        /// </summary>
        private string GetOperator(string sTemp)
        {
            sTemp = StripValue(StripGroup(sTemp));
            if (sTemp.ToUpper().EndsWith("NOT EXISTS")) return "NOT EXISTS";
            else if (sTemp.ToUpper().EndsWith("NOT LIKE")) return "NOT LIKE";
            else return sTemp.Substring(sTemp.LastIndexOf(" ")).Trim();
        }
        
        public string Attrribute
        {
            get { return GetAttribute(m_Line); }
        }
        public string Value
        {
            get { return GetValue(m_Line); }
        }
        public string Operator
        {
            get
            {
                // A line with no space before its value makes GetOperator's Substring throw; the
                // catch turns that into an empty operator.
                try
                {
                    return GetOperator(m_Line);
                }
                catch {return "";}
            }
        }


        public WhereLine(string sLine)
        {
            // Assigning through Line applies the % normalisation even to the initial text.
            Line = sLine;
        }


        /// <summary>
        /// Replaces the first occurrence of the attribute text with its name in double quotes, with
        /// any inner quotes removed, so OS = "Win" becomes "OS" = "Win".
        /// </summary>
        public string BuildLine()
        {
            string sAttr = GetAttribute(Line);
            string sTemp = sAttr.Replace("\"", "");
            sTemp = "\"" + sTemp + "\"";
            return ReplaceFirst(Line, sAttr, sTemp);
        }

        private static string ReplaceFirst(string sText, string sOld, string sNew)
        {
            int iPos = sText.IndexOf(sOld);
            // Text without the old substring is returned unchanged.
            if (iPos < 0) return sText;
            return sText.Substring(0, iPos) + sNew + sText.Substring(iPos + sOld.Length);
        }

        public string BuildLDLine()
        {
            string sAttr = GetAttribute(Line);
            string sTemp = sAttr.Replace("\"", "");
            // Same as BuildLine, except the quoting comes from SingleShared.AddQuotes.
            sTemp = SingleShared.AddQuotes(sTemp);
            return ReplaceFirst(Line, sAttr, sTemp);
        }

    }
}
