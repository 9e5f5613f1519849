/*
 * Holds a named inventory query string and moves it between a database row, an XML file and the
 * database. Save writes a single MPQuery element with Name and QueryString attributes. Load reads
 * that element back and inserts or updates the database record by name. ConvertLDQuery rewrites a
 * filter expression by peeling tokens off the front of the input with the Remove helpers; each one
 * trims the input, consumes what it recognises and appends the rewritten text to the output.
 */
using System.Xml;
using SolneNix.QuabeRex;
using DorteRen.Utility;

namespace DorteRen.Database
{
	public class MPQuery
	{
		#region definitions
		/// <summary>
		/// NOT_EXIST marks a query with no database record yet, and Load treats an Idn still equal
		/// to it as failure.
		/// </summary>
		private int m_Idn = QuabeRex.NOT_EXIST;

		private string m_Name = "";
		private string m_QueryString = "";

		private const string MPQUERY = "MPQuery";
		private const string NAME = "Name";
		private const string QUERYSTRING = "QueryString";
		#endregion

		#region properties
		public int Idn
		{
			get { return m_Idn; }
			set { m_Idn = value; }
		}

		public string Name
		{
			get { return m_Name; }
			set { m_Name = value; }
		}

		public string QueryString
		{
			get { return m_QueryString; }
			set { m_QueryString = value; }
		}
		#endregion

		#region constructors
		public MPQuery()
		{
		}

		/// <summary>
		/// Each column is read separately, so a missing or unconvertible column leaves that
		/// property at its default. Name and QueryString lose trailing whitespace.
		/// </summary>
		public MPQuery(System.Data.DataRow dr)
		{
			try
			{
				Idn = System.Convert.ToInt32(dr["MP_Query_Idn"].ToString());
			}
			catch
			{

			}

			try
			{
				Name = dr[NAME].ToString().TrimEnd();
			}
			catch
			{

			}

			try
			{
				QueryString = dr[QUERYSTRING].ToString().TrimEnd();
			}
			catch
			{

			}
		}
		#endregion

		#region methods
		/// <summary>
		/// Returns false on any exception, otherwise whatever MPFile.SaveTextFile reports. Idn is
		/// not written, so a saved file carries only the name and the query text.
		/// </summary>
		public bool Save(string sFilename)
		{
			try
			{
				XmlDocument mpQuery = new XmlDocument();
				XmlElement mpqNode = mpQuery.CreateElement(MPQUERY);

				mpqNode.SetAttribute(NAME, Name);
				mpqNode.SetAttribute(QUERYSTRING, QueryString);

				mpQuery.AppendChild(mpqNode);

				return MPFile.SaveTextFile(sFilename, XmlStuff.ConvertXmlDocToString(mpQuery));

			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Returns null for an empty file, for a root element other than MPQuery (compared
		/// case-insensitively) or on any exception. A query whose name already exists takes over
		/// that record's Idn and is updated; otherwise it is added and gets the Idn returned by
		/// AddMPQuery. Loading the same file twice therefore updates one record instead of creating
		/// two.
		/// </summary>
		public static MPQuery Load(SingleDatabase db, string sFilename)
		{
			try
			{
				string Input = MPFile.LoadTextFile(sFilename);
				if (Input == null || Input.Length == 0)
					return null;

				XmlDocument xmlQuery = new XmlDocument();

				xmlQuery.LoadXml(Input);

				XmlElement elem = xmlQuery.DocumentElement;

				if (elem.Name.ToUpper() == MPQUERY.ToUpper())
				{
					MPQuery mpq = new MPQuery();

					try
					{
						mpq.Name = elem.GetAttribute(NAME);
					}
					catch
					{
					}

					try
					{
						mpq.QueryString = elem.GetAttribute(QUERYSTRING);
					}
					catch
					{
					}

					// Matching is by Name alone; a file without a Name attribute looks up the
					// empty name, because GetAttribute returns an empty string for a missing
					// attribute.
					MPQuery mpq1 = db.GetMPQuery(mpq.Name);
					if (mpq1 != null)
					{
						mpq.Idn = mpq1.Idn;
						mpq = db.UpdateMPQuery(mpq);
					}
					else
						mpq.Idn = db.AddMPQuery(mpq);

					if (mpq != null && mpq.Idn != QuabeRex.NOT_EXIST)
						return mpq;
				}

				return null;
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Each loop pass handles one comparison: opening brackets, attribute, operator, value,
		/// closing brackets and a trailing AND or OR. For example, ("Computer"."Display Name" LIKE
		/// "%abc%") AND ( becomes ("Computer.Display Name" Like "abc") AND (. Returns null for null
		/// or empty input.
		/// </summary>
		public static MPQuery ConvertLDQuery(string sFilter)
		{
			if (sFilter == null || sFilter.Length == 0)
				return null;

			string sNewQuery = "";

			while (sFilter.Length > 0)
			{
				int nBefore = sFilter.Length;
				RemoveStartGroup(ref sNewQuery, ref sFilter);
				if (sFilter.Length == 0)
					break;
				RemoveAttribute(ref sNewQuery, ref sFilter);

				bool bLike = false;
				// Exists and Not Exists take no value, so RemoveOperator returns false and
				// RemoveValue is skipped.
				if (RemoveOperator(ref sNewQuery, ref sFilter, ref bLike))
					RemoveValue(ref sNewQuery, ref sFilter, bLike);
				RemoveEndGroup(ref sNewQuery, ref sFilter);

				RemoveANDOR(ref sNewQuery, ref sFilter);
				if (sFilter.Length == nBefore)
					return null;
			}

			MPQuery mpq = new MPQuery();
			mpq.QueryString = sNewQuery;
			return mpq;
		}

		/// <summary>
		/// Appends AND or OR with a space on each side, matching either keyword in any letter case.
		/// </summary>
		private static void RemoveANDOR(ref string sNewQuery, ref string sOldQuery)
		{
			sOldQuery = sOldQuery.Trim();

			if (sOldQuery.Length > 0)
			{
				if (sOldQuery.ToUpper().StartsWith("AND"))
				{
					sNewQuery += " AND ";
					sOldQuery = sOldQuery.Substring("AND".Length);
				}

				if (sOldQuery.ToUpper().StartsWith("OR"))
				{
					sNewQuery += " OR ";
					sOldQuery = sOldQuery.Substring("OR".Length);
				}
			}
		}

		/// <summary>
		/// Copies a double-quoted value up to its closing quote and drops one leading and one
		/// trailing percent sign, so "%abc%" becomes "abc". An unquoted value is left in the input.
		/// </summary>
		private static void RemoveValue(ref string sNewQuery, ref string sOldQuery, bool bLike)
		{
			sOldQuery = sOldQuery.Trim();

			if (sOldQuery[0] == '\"')
			{
				sNewQuery += "\"";
				sOldQuery = sOldQuery.Substring(1);

				int quote = sOldQuery.IndexOf("\"");
				string sVal = sOldQuery.Substring(0, quote);
				if (sVal.StartsWith("%"))
					sVal = sVal.Substring(1);
				if (sVal.EndsWith("%"))
					sVal = sVal.Substring(0, sVal.Length - 1);
				sNewQuery += sVal + "\"";
				sOldQuery = sOldQuery.Substring(quote + 1);
			}
		}

		private static bool RemoveOperator(ref string sNewQuery, ref string sOldQuery, ref bool bLike)
		{
			sOldQuery = sOldQuery.Trim();

			// Longer operators are tested before their prefixes: NOT EXISTS before EXISTS, NOT
			// LIKE before LIKE, and <>, <= and >= before < and >, so "<=" is never read as "<".
			// Keywords match in any case and are written in mixed case. Unrecognised text appends
			// nothing but still returns true.
			if (sOldQuery.ToUpper().StartsWith("NOT EXISTS"))
			{
				sNewQuery += "Not Exists ";
				sOldQuery = sOldQuery.Substring("NOT EXISTS".Length);
				return false;
			}
			else if (sOldQuery.ToUpper().StartsWith("EXISTS"))
			{
				sNewQuery += "Exists ";
				sOldQuery = sOldQuery.Substring("EXISTS".Length);
				return false;
			}
			else
			{
				if (sOldQuery.ToUpper().StartsWith("NOT LIKE"))
				{
					sNewQuery += "Not Like ";
					sOldQuery = sOldQuery.Substring("NOT LIKE".Length);
					bLike = true;
				}
				else if (sOldQuery.ToUpper().StartsWith("LIKE"))
				{
					sNewQuery += "Like ";
					sOldQuery = sOldQuery.Substring("LIKE".Length);
					bLike = true;
				}
				else if (sOldQuery.StartsWith("<>"))
				{
					sNewQuery += "<> ";
					sOldQuery = sOldQuery.Substring(2);
				}
				else if (sOldQuery.StartsWith("<="))
				{
					sNewQuery += "<= ";
					sOldQuery = sOldQuery.Substring(2);
				}
				else if (sOldQuery.StartsWith(">="))
				{
					sNewQuery += ">= ";
					sOldQuery = sOldQuery.Substring(2);
				}
				else if (sOldQuery.StartsWith("="))
				{
					sNewQuery += "= ";
					sOldQuery = sOldQuery.Substring(1);
				}
				else if (sOldQuery.StartsWith(">"))
				{
					sNewQuery += "> ";
					sOldQuery = sOldQuery.Substring(1);
				}
				else if (sOldQuery.StartsWith("<"))
				{
					sNewQuery += "< ";
					sOldQuery = sOldQuery.Substring(1);
				}

				return true;
			}
		}

		/// <summary>
		/// Merges a dotted list of quoted names into one quoted name, so "Computer"."Display Name"
		/// becomes "Computer.Display Name". After each name, a dot after the closing quote means
		/// another name follows, and the three characters quote, dot, quote are skipped; anything
		/// else ends the attribute. Input that does not start with a quote is left untouched.
		/// </summary>
		private static void RemoveAttribute(ref string sNewQuery, ref string sOldQuery)
		{
			sOldQuery = sOldQuery.Trim();

			if (sOldQuery[0] == '\"')
			{
				sOldQuery = sOldQuery.Substring(1);

				sNewQuery += "\"";
				for (; sOldQuery.Length > 0;
				     sNewQuery += ".", sOldQuery = sOldQuery.Substring(3))
				{
					while (sOldQuery.Length > 0 && sOldQuery[0] != '\"')
					{
						sNewQuery += sOldQuery[0];
						sOldQuery = sOldQuery.Substring(1);
					}

					if (sOldQuery[1] != '.')
					{
						sNewQuery += "\" ";
						sOldQuery = sOldQuery.Substring(1);
						break;
					}
				}
			}
		}

		/// <summary>
		/// Copies every leading opening bracket to the output.
		/// </summary>
		private static void RemoveStartGroup(ref string sNewQuery, ref string sOldQuery)
		{
			sOldQuery = sOldQuery.Trim();

			while (sOldQuery.Length > 0 && sOldQuery[0] == '(')
			{
				sNewQuery += "(";
				sOldQuery = sOldQuery.Substring(1);
			}
		}

		private static void RemoveEndGroup(ref string sNewQuery, ref string sOldQuery)
		{
			sOldQuery = sOldQuery.Trim();

			while (sOldQuery.Length > 0 && sOldQuery[0] == ')')
			{
				sNewQuery += ")";
				sOldQuery = sOldQuery.Substring(1);
			}
		}
		#endregion
	}
}
