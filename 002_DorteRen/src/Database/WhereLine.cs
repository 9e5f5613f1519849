using System;
using CyviVia.ManagementSuite.Database;

namespace DorteRen.Database
{
	/// <summary>
	/// Represents a where clause line with attributes and values.
	/// </summary>
	public class WhereLine
	{
		private string			m_Line = "";
		private SingleAttribute	m_Attr = null;

		public SingleAttribute SA
		{
			get
			{
				return m_Attr;
			}
			set
			{
				m_Attr = value;
			}
		}

		/// <summary>
		/// Gets the appropriate SQL where clause for subselects, otherwise null for none.
		/// </summary>
		/// <param name="sLinkColumn">Column used to link this subselect.</param>
		/// <param name="bIsOracle">Database is running Oracle</param>
		/// <returns></returns>
		public string GetSQLWhereSubSelect (string sLinkColumn, bool bIsOracle)
		{
			bool bAdd = false;

			return GetSQLWhereSubSelect (sLinkColumn, null, ref bAdd, bIsOracle);
		}

		private string AddUnicodeN (bool bIsOracle)
		{
			if (bIsOracle) return ""; else return "N";
		}

		/// <summary>
		/// Gets the appropriate SQL where clause for subselects, otherwise null for none.
		/// </summary>
		/// <param name="sLinkColumn">Column used to link this subselect.</param>
		/// <param name="wLine">Another where line that can be tied into this where line.</param>
		/// <param name="bAdd">In/Out - Whether we've used wLine.</param>
		/// <param name="bIsOracle">Database is running Oracle</param>
		/// <returns></returns>
		public string GetSQLWhereSubSelect (string sLinkColumn, WhereLine wLine, ref bool bAdd, bool bIsOracle)
		{
			string sTemp = "";

			if (IsStartofGroup || HasStartOp) sTemp = Line.Substring (0, Line.IndexOf ("\""));

			bool bLike = IsLike (m_Line);
			sTemp = sTemp + " A0." + sLinkColumn + " IN ( SELECT " + sLinkColumn + " FROM " + SA.Table + " WHERE " + SA.Column + (bLike?" LIKE ":" " + Operator + " ");
			if (bLike && !LikeHasPercent)
				sTemp = sTemp + " " + AddUnicodeN (bIsOracle) + "'%" + EscapeValue (SubValue (Value)) + "%'";
			else
				sTemp = sTemp + AddUnicodeN (bIsOracle) + "'" + EscapeValue (Value) + "'";

			if (wLine != null)
			{
				if (!IsEndofGroup && !wLine.IsStartofGroup)				// Can we add this shorter one.
				{
					try
					{
						if (String.Compare (wLine.SA.Table, SA.Table, true) == 0)
						{
							bAdd = true;

							if (wLine.IsStartofGroup || wLine.HasStartOp)
							{
								sTemp += wLine.Line.Substring (0, wLine.Line.IndexOf ("\""));
							}
							sTemp = sTemp + " " + wLine.SA.Column + (wLine.IsLike (wLine.LineNoLike)?" LIKE ":" " + wLine.Operator + " ");
							if (wLine.IsLike (wLine.LineNoLike) && !wLine.LikeHasPercent)
								sTemp = sTemp + " " + AddUnicodeN (bIsOracle) + "'%" + EscapeValue (wLine.SubValue (wLine.Value)) + "%'";
							else
								sTemp = sTemp + AddUnicodeN (bIsOracle) + "'" + EscapeValue (wLine.Value) + "'";
						}
					}
					catch {}
				}
			}

			sTemp += ") ";
			if (bAdd)
			{
				if (wLine.Value != null && wLine.Value.Length > 0)
					sTemp += wLine.Line.Substring (wLine.Line.LastIndexOf ("\"") + 1);
				else
					sTemp += wLine.Line.Substring (wLine.Line.IndexOf (wLine.Operator, StringComparison.OrdinalIgnoreCase) + wLine.Operator.Length);
			}
			else if (IsEndofGroup)
			{
				if (Value != null && Value.Length > 0)
					sTemp += Line.Substring (Line.LastIndexOf ("\"") + 1);
				else
					sTemp += Line.Substring (Line.IndexOf (Operator, StringComparison.OrdinalIgnoreCase) + Operator.Length);
			}

			return sTemp;
		}

		public string GetSQLWhere (string sAttrSQL, bool bOneToMany, bool bIsOracle)
		{
			string sTemp = "";

			if (IsStartofGroup || HasStartOp) sTemp = Line.Substring (0, Line.IndexOf ("\""));
			if (HasNotLike & bOneToMany)
			{
				sTemp += " A0.";
			}
			else
			{
				sTemp = sTemp + " " + sAttrSQL + " ";
			}

			if (IsExists)
				sTemp += " IS NOT NULL ";
			else if (IsNotExists)
				sTemp += " IS NULL";
			else
			{
				if ((HasNotLike & bOneToMany))
				{
				}
				else
				{
					sTemp = sTemp + Operator + " ";
				}

				if (Value.StartsWith ("\""))						// Ticket 85549.
				{
					string sValue = Value.Substring (1);
					int iPos = sValue.LastIndexOf ("\"");
					string s2 = sValue.Substring (iPos + 1);
					sTemp = sTemp + sValue.Substring (0, iPos) + s2;
				}
				else if (Value != null && Value.Length > 0)
				{
					if ((HasNotLike & bOneToMany))				// Ticket #138401.
					{
						sTemp = sTemp + SA.GetIdnColumn () + " NOT IN (SELECT " + SA.GetIdnColumn () + " FROM " + SA.Table + " WHERE " + SA.Column + " LIKE '%" + EscapeValue (SubValue (Value)) + "%'";
						if (SA.Table.ToUpper () == "UNMODELEDDATA") sTemp = sTemp + " AND METAOBJATTRRELATIONS_IDN = " + SA.RelIdn;
						sTemp += ") ";
					}
					else if (HasLike && !LikeHasPercent)					// Some users may enter % or * so we'll allow that.
						sTemp = sTemp + " " + AddUnicodeN (bIsOracle) + "'%" + EscapeValue (SubValue (Value)) + "%'";
					else if (String.Compare (Operator, "IN", true) == 0 || Value.IndexOf ("GETDATE(", StringComparison.CurrentCultureIgnoreCase) == 0)
						sTemp = sTemp + " " + EscapeValue (SubValue (Value));
					else
						sTemp = sTemp + " " + AddUnicodeN (bIsOracle) + "'" + EscapeValue (SubValue (Value)) + "'";
				}
			}

			if (IsEndofGroup)
			{
				if (Value != null && Value.Length > 0)
					sTemp += Line.Substring (Line.LastIndexOf ("\"") + 1);
				else
					sTemp += Line.Substring (Line.IndexOf (Operator, StringComparison.OrdinalIgnoreCase) + Operator.Length);
			}
			return sTemp + " ";
		}

		private string EscapeValue (string sValue)
		{
			if (sValue != null) sValue = sValue.Replace ("'", "''");

			return sValue;
		}

		private string SubValue (string sValue)
		{
			if (HasLike) return sValue.Replace ("*", "%"); else return sValue;
		}

		/// <summary>
		/// Gets whether the where line contains a percent sign at only one end.
		/// </summary>
		private bool LikeHasPercent
		{
			get
			{
				if (((Value.EndsWith ("%") || Value.EndsWith ("*")) && !(Value.StartsWith ("%") || Value.StartsWith ("*"))) ||
					(!Value.EndsWith ("%") && !Value.EndsWith ("*") && (Value.StartsWith ("%") || Value.StartsWith ("*"))))
					return true; else return false;
			}
		}

		private bool HasLike
		{
			get
			{
				if (Operator.ToUpper ().Trim () == "LIKE" || Operator.ToUpper ().Trim () == "NOT LIKE")
					return true; else return false;
			}
		}

		private bool HasNotLike
		{
			get
			{
				if (Operator.ToUpper ().Trim () == "NOT LIKE")
					return true; else return false;
			}
		}

		private bool IsExists
		{
			get
			{
				if (Operator.ToUpper ().Trim () == "EXISTS")
					return true; else return false;
			}
		}

		private bool IsNotExists
		{
			get
			{
				if (Operator.ToUpper ().Trim () == "NOT EXISTS")
					return true; else return false;
			}
		}

		private bool IsLike (string sText)
		{
			if (sText == null) return false;
			else
			{
				sText = StripValue (StripGroup (sText));
				if (sText.ToUpper ().EndsWith ("NOT LIKE") || sText.ToUpper ().EndsWith ("LIKE")) return true; else return false;
			}
		}

		// Add a like to the value if one does not exist.
		private string AddLike (string sText)
		{
			if (sText == null) return null;
			else
			{
				string sv;
				int i;

				sv = GetValue (sText);

				i = sv.IndexOf ("\"");
				return sText.Replace ("\"" + sv + "\"", "\"%" + sv + "%\"");
			}
		}

		// Removes the percent signs next to the quotes.
		private string RemoveLike (string sText)
		{
			if (sText == null) return null;
			else
				return sText.Replace ("\"%", "\"").Replace ("%\"", "\"");
		}

		private bool LikeHasPercent2 (string sText)
		{
			if ((sText.IndexOf ("\"%") > 0 && sText.IndexOf ("%\"") < 0) || (sText.IndexOf ("\"%") < 0 && sText.IndexOf ("%\"") > 0))
				return true;
			else
				return false;
		}

		/// <summary>
		/// Gets or sets the where line including the like and quotes.
		/// </summary>
		public string Line
		{
			get
			{
				if (IsLike (m_Line) && !LikeHasPercent)
				{
					return AddLike (m_Line);
				}
				else
					return m_Line;
			}
			set
			{
				if (!LikeHasPercent2 (value))
					m_Line = RemoveLike (value);
				else
					m_Line = value;
			}
		}

		/// <summary>
		/// Gets just the line without manipulation.
		/// </summary>
		public string LineNoLike
		{
			get
			{
				return m_Line;
			}
		}

		/// <summary>
		/// Gets the starting operation (and/or).
		/// </summary>
		public string StartOp
		{
			get
			{
				if (m_Line.Trim ().StartsWith ("AND ")) return "AND ";
				else if (m_Line.Trim ().StartsWith ("OR ")) return "OR ";
				else return "";
			}
		}

		/// <summary>
		/// Gets whether the where line has a starting operation (and/or).
		/// </summary>
		public bool HasStartOp
		{
			get
			{
				if (m_Line.Trim ().StartsWith ("AND ") || m_Line.Trim ().StartsWith ("OR ")) return true; else return false;
			}
		}

		/// <summary>
		/// Gets start of the line group if one exists.
		/// </summary>
		public string StartOfGroup
		{
			get
			{
				if (m_Line.StartsWith ("(")) return "(";
				else if (m_Line.StartsWith (" AND (")) return " AND (";
				else if (m_Line.StartsWith (" OR (")) return " OR (";
				else return "";
			}
		}

		/// <summary>
		/// Gets whether the line is the start of a grouping.
		/// </summary>
		public bool IsStartofGroup
		{
			get
			{
				if (m_Line.StartsWith ("(") || m_Line.StartsWith (" AND (") || m_Line.StartsWith (" OR (")) return true; else return false;
			}
		}

		/// <summary>
		/// Gets the end of the line group if one exists.
		/// </summary>
		public string EndOfGroup
		{
			get
			{
				if (m_Line.EndsWith (")")) return ")";
				else
					return "";
			}
		}

		/// <summary>
		/// Gets whether the line is the end of a grouping.
		/// </summary>
		public bool IsEndofGroup
		{
			get
			{
				if (m_Line.EndsWith (")")) return true; else return false;
			}
		}

		/// <summary>
		/// Gets whether the line is grouped.
		/// </summary>
		public bool IsGrouped
		{
			get
			{
				if (m_Line.StartsWith ("(") || m_Line.EndsWith (")") || m_Line.StartsWith (" AND (") || m_Line.StartsWith (" OR ("))
					return true;
				else
					return false;
			}
		}

		/// <summary>
		/// Removes the grouping of the line passed and returns the new line
		/// </summary>
		/// <param name="sTemp"></param>
		/// <returns></returns>
		public static string RemoveGroup (string sTemp)
		{
			if (sTemp.StartsWith ("(")) sTemp = sTemp.Substring (1);
			else if (sTemp.StartsWith (" AND (")) sTemp = " AND " + sTemp.Substring (" AND (".Length);
			else if (sTemp.StartsWith (" OR (")) sTemp = " OR " + sTemp.Substring (" OR (".Length);

			if (sTemp.EndsWith (")")) sTemp = sTemp.Substring (0, sTemp.Length - 1);
			return sTemp;
		}

		private string StripGroup (string sTemp)
		{
			while (sTemp.StartsWith ("(")) sTemp = sTemp.Substring (1);
			if (sTemp.StartsWith (" AND (")) sTemp = sTemp.Substring (" AND (".Length);
			else if (sTemp.StartsWith (" OR (")) sTemp = sTemp.Substring (" OR (".Length);

			while (sTemp.StartsWith ("(")) sTemp = sTemp.Substring (1);
			while (sTemp.EndsWith (")")) sTemp = sTemp.Substring (0, sTemp.Length - 1);

			if (sTemp.StartsWith (" AND ")) sTemp = sTemp.Substring (" AND ".Length);
			else if (sTemp.StartsWith (" OR ")) sTemp = sTemp.Substring (" OR ".Length);
			return sTemp;
		}

		private string StripValue (string sTemp)
		{
			sTemp = sTemp.Trim ();

			if (sTemp.EndsWith ("\""))
			{
				sTemp = sTemp.Substring (0, sTemp.Length - 1);
				sTemp = sTemp.Substring (0, sTemp.LastIndexOf ("\"")).TrimEnd ();	// ticket# 80464
			}
			return sTemp;
		}

		private string StripOperator (string sTemp)
		{
			sTemp = sTemp.TrimEnd ();

			if (sTemp.ToUpper ().EndsWith ("NOT EXISTS")) sTemp = sTemp.Substring (0, sTemp.Length - "NOT EXISTS".Length);
			else if (sTemp.ToUpper ().EndsWith ("NOT LIKE")) sTemp = sTemp.Substring (0, sTemp.Length - "NOT LIKE".Length);
			else if (sTemp.LastIndexOf (" ") > 0) sTemp = sTemp.Substring (0, sTemp.LastIndexOf (" ")).TrimEnd ();

			return sTemp.Trim ();
		}

		private string GetAttribute (string sTemp)
		{
			return StripOperator (StripValue (StripGroup (sTemp)));
		}

		private string GetValue (string sTemp)
		{
			sTemp = StripGroup (sTemp);

			if (sTemp.EndsWith ("\""))
			{
				sTemp = sTemp.Substring (0, sTemp.Length - 1);
				return sTemp.Substring (sTemp.LastIndexOf ("\"") + 1);
			}
			else
				return "";
		}

		private string GetOperator (string sTemp)
		{
			sTemp = StripValue (StripGroup (sTemp));

			if (sTemp.ToUpper ().EndsWith ("NOT EXISTS")) return "NOT EXISTS";
			else if (sTemp.ToUpper ().EndsWith ("NOT LIKE")) return "NOT LIKE";
			else return sTemp.Substring (sTemp.LastIndexOf (" ")).Trim ();
		}

		public string Attrribute
		{
			get
			{
				return GetAttribute (m_Line);
			}
		}

		public string Value
		{
			get
			{
				return GetValue (m_Line);
			}
		}

		public string Operator
		{
			get
			{
				try
				{
					return GetOperator (m_Line);
				}
				catch
				{
					return "";
				}
			}
		}

		/// <summary>
		/// Creates a new where line using the where line text.
		/// </summary>
		/// <param name="sLine">Line text</param>
		public WhereLine (string sLine)
		{
			Line = sLine;
		}

		/// <summary>
		/// Builds the where line.
		/// </summary>
		/// <returns></returns>
		public string BuildLine ()
		{
			string sTemp = GetAttribute (Line);
			string sTemp2 = sTemp.Replace ("\"", "");
			sTemp2 = "\"" + sTemp2 + "\"";
			return Line.Replace (sTemp, sTemp2);
		}

		/// <summary>
		/// Builds the where line for LDAP text.
		/// </summary>
		/// <returns></returns>
		public string BuildLDLine ()
		{
			string sTemp = GetAttribute (Line);
			string sTemp2 = sTemp.Replace ("\"", "");
			sTemp2 = SingleShared.AddQuotes (sTemp2);
			return Line.Replace (sTemp, sTemp2);
		}

	} // end of public class WhereLine
}
