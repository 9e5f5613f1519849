using System;
using CyviVia.ManagementSuite.Database;
using System.Collections;

namespace DorteRen.Database
{
	/// <summary>
	/// Represents a where clause from a DMI grid.
	/// </summary>
	public class WhereClause
	{
		private WhereLine[] m_Lines = null;

		/// <summary>
		/// Gets or sets the where clause LDAP lines.
		/// </summary>
		public WhereLine[] Lines
		{
			get
			{
				return m_Lines;
			}
			set
			{
				m_Lines = value;
			}
		}

		/// <summary>
		/// Create a new WhereClause object.
		/// </summary>
		public WhereClause () {}

		/// <summary>
		/// Creates a new WhereClause object, and fills it from a where line.
		/// </summary>
		/// <param name="sText"></param>
		public WhereClause (string sText)
		{
			if (sText != null && sText.Length > 0)
			{
				ArrayList	al = new ArrayList ();
				int			i;

				if (sText.IndexOf (" AND ") > 0 || sText.IndexOf (" OR ") > 0)
				{
					for (i = GetNextElementPos (sText); i > - 1; i = GetNextElementPos (sText))
					{
						al.Add (new WhereLine (sText.Substring (i)));
						sText = sText.Substring (0, i);
					}
					al.Add (new WhereLine (sText));

					m_Lines = new WhereLine [al.Count];
					for (i = al.Count - 1; i >= 0; i--) m_Lines [al.Count - 1 - i] = (WhereLine) al [i];
				}
				else
				{
					m_Lines = new WhereLine [1];
					m_Lines [0] = new WhereLine (sText);
				}
			}
		}

		private int GetNextElementPos (string sTemp)
		{
			int		iPos = -1;
			char	cQuote = '\0';

			for (int i = 0; i < sTemp.Length; i++)
			{
				char c = sTemp [i];

				if (cQuote != '\0')
				{
					if (c == cQuote) cQuote = '\0';
				}
				else if (c == '\'' || c == '"') cQuote = c;
				else if (i > 0 && (String.CompareOrdinal (sTemp, i, " AND ", 0, 5) == 0 || String.CompareOrdinal (sTemp, i, " OR ", 0, 4) == 0)) iPos = i;
			}

			return iPos;
		}

		/// <summary>
		/// Builds the where clause from the lines.
		/// </summary>
		/// <returns>The where clause.</returns>
		public string BuildClause ()
		{
			string sTemp = "";

			if (Lines != null)
			{
				for (int i = 0; i < Lines.Length; i++)
				{
					sTemp += Lines [i].BuildLine ();
				}
			}

			return sTemp;
		}

		/// <summary>
		/// Builds the LDAP where clause.
		/// </summary>
		/// <returns>The where clause.</returns>
		public string BuildLDClause ()
		{
			string sTemp = "";

			if (Lines != null)
			{
				for (int i = 0; i < Lines.Length; i++)
				{
					sTemp += Lines [i].BuildLDLine ();
				}
			}

			return sTemp;
		}
	} // end of public class WhereClause
}
