using System;

namespace SolneNix.Web
{
	/// <summary>
	/// ColumnRepl is a helper class to replace SQL commands
	/// </summary>
	public class ColumnRepl
	{
		/// <summary>
		/// Creates the ColumnRepl object
		/// </summary>
		public ColumnRepl()
		{
		}

		private int m_iStart = -1;
		private int m_iEnd = -1;
		private string m_sRepl = "";
		private int m_iOrderStart = -1;
		private int m_iOrderEnd = -1;

		/// <summary>
		/// Gets or sets Start character of Select clause
		/// </summary>
		public int Start
		{
			get
			{
				return m_iStart;
			}
			set
			{
				m_iStart = value;
			}
		}

		/// <summary>
		/// Gets or sets End character of Select clause
		/// </summary>
		public int End
		{
			get 
			{
				return m_iEnd;
			}
			set
			{
				m_iEnd = value;
			}
		}

		/// <summary>
		/// Gets or sets Replacement text
		/// </summary>
		public string Text
		{
			get
			{
				return m_sRepl;
			}
			set
			{
				m_sRepl = value;
			}
		}

		/// <summary>
		/// Sets Replacement text based on current SQL
		/// </summary>
		/// <param name="iColumnNum">Column number in Select clause</param>
		/// <param name="sReplace">Replacement text, %value% is replaced with the started phrase</param>
		/// <param name="sCurrent">Current SQL string</param>
		public void SetValues(int iColumnNum, string sReplace, string sCurrent)
		{
			int i = sCurrent.IndexOf(" FROM ");
			int j = 0;

			if (i > -1)
			{
				for (int iCount=0; iCount <= iColumnNum; iCount++)
					j = sCurrent.IndexOf(",", j+1);
				if (j > i || j == -1)
					j = i;
				string s = sCurrent.Substring(0,j);
				i = s.LastIndexOf(" ");
				string sOld = s.Substring(i).Trim();
				m_sRepl = sReplace.Replace("%value%", sOld);
				m_iStart = i;
				m_iEnd = j;
			}

			i = sCurrent.IndexOf(" ORDER BY ");
			if (i == -1) return;
			for (int iCount=0; iCount <= iColumnNum; iCount++)
			{
				i = sCurrent.IndexOf(",", i+1);
				if (i == -1 && iCount < iColumnNum) return;
			}
			if (i == -1)
				i = sCurrent.Length;
			string sOrder = sCurrent.Substring(0, i);
			j = sOrder.LastIndexOf(" ");
			m_iOrderStart = j;
			m_iOrderEnd = i;
		}

		/// <summary>
		/// Replace the select column
		/// </summary>
		/// <param name="sCurrent">Current SQL solution</param>
		/// <returns>New SQL statement</returns>
		public string ReplaceSelect(string sCurrent)
		{
			return sCurrent.Substring(0, m_iStart) + " " + m_sRepl + sCurrent.Substring(m_iEnd);
		}

		/// <summary>
		/// Replaces the order by clause
		/// </summary>
		/// <param name="sCurrent">Current SQL statement</param>
		/// <returns>New SQL statement</returns>
		public string ReplaceOrderBy(string sCurrent)
		{
			if (m_iOrderStart == -1) return sCurrent;
			return sCurrent.Substring(0, m_iOrderStart) + " " + m_sRepl + sCurrent.Substring(m_iOrderEnd);
		}
	}
}
