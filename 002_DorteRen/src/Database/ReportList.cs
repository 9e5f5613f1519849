/*
 * Keeps reports as items with a name, description, URL, type and a ParameterList of options,
 * filled from a database row or from given values. ReportItem.EncodedParameters turns the options
 * back into a URL-encoded query string. ReportList stores items in insertion order and finds or
 * replaces them by exact name. ReportType pairs a type number with a display name.
 */
using System;
using System.Collections;

namespace DorteRen.Database
{
	/// <summary>
	/// Summary description for ReportListItem.
	/// </summary>
	public class ReportItem
	{
		#region definitions
		private int iID = -1;
		private string m_sName = "";
		private string m_sDescription = "";
		private string m_sURL = "";
		private ParameterList m_Parameters = null;
		/// <summary>
		/// New items default to REPORT. Only the DataRow constructor reads a type; the
		/// five-argument constructor keeps this default.
		/// </summary>
		private int m_iType = (int)ReportType.TYPE.REPORT;
		#endregion

		#region constructors
		public ReportItem()
		{
		}

		/// <summary>
		/// Every column is read in its own try, so a missing or unconvertible column leaves that
		/// field at its default. The Options text is parsed with "&amp;" between pairs.
		/// </summary>
		public ReportItem(System.Data.DataRow dr)
		{
			try
			{
				iID = Convert.ToInt32(dr["MP_ReportList_Idn"].ToString());
			}
			catch
			{
			}

			try
			{
				m_sName = dr["ReportName"].ToString();
			}
			catch
			{
			}

			try
			{
				m_iType = Convert.ToInt32(dr["ReportTypeIdn"].ToString());
			}
			catch
			{
			}

			try
			{
				m_sDescription = dr["Description"].ToString();
			}
			catch
			{
			}

			try
			{
				m_sURL = dr["URL"].ToString();
			}
			catch
			{
			}

			try
			{
				m_Parameters = new ParameterList(dr["Options"].ToString());
			}
			catch
			{
			}
		}

		public ReportItem(int ID, string Name, string Description, string URL, string Parameters)
		{
			iID = ID;
			m_sName = Name;
			m_sDescription = Description;
			m_sURL = URL;
			m_Parameters = new ParameterList(Parameters);
		}
		#endregion

		#region properties
		public int Type
		{
			get { return m_iType; }
			set { m_iType = value; }
		}

		public string Name
		{
			get { return m_sName; }
			set { m_sName = value; }
		}

		public string Description
		{
			get { return m_sDescription; }
			set { m_sDescription = value; }
		}

		public string URL
		{
			get { return m_sURL; }
			set { m_sURL = value; }
		}

		public ParameterList Items
		{
			get { return m_Parameters; }
			set { m_Parameters = value; }
		}

		public int ID
		{
			get { return iID; }
			set { iID = value; }
		}
		#endregion

		#region methods
		/// <summary>
		/// Builds name=value&amp; for every option, URL-encoding values but not names, and keeps
		/// the trailing "&amp;". For example, a="x y" and b="1" give "a=x+y&amp;b=1&amp;". Items
		/// must be non-null, and the parameterless constructor leaves it null.
		/// </summary>
		public string EncodedParameters()
		{
			string Parameters = "";

			for (int i = 0; i < m_Parameters.Count; i++)
			{
				ParameterItem pItem = m_Parameters[i];
				Parameters = Parameters + pItem.Name + "=" + System.Web.HttpUtility.UrlEncode(pItem.Value) + "&";

			}

			return Parameters;
		}
		#endregion
	}

	/// <summary>
	/// Summary description for ReportList.
	/// </summary>
	public class ReportList
	{
		#region definitions
		private ArrayList m_aReports = new ArrayList();
		#endregion

		#region constructors
		public ReportList()
		{
		}
		#endregion

		#region methods
		public void Clear()
		{
			m_aReports.Clear();
		}
		#endregion

		#region properties
		/// <summary>
		/// Matching is exact and case-sensitive, unlike ParameterList. The first item with the name
		/// is returned, or null if there is none.
		/// </summary>
		public ReportItem this[string Name]
		{
			get
			{
				ReportItem pItem;
				for (int i = 0; i < m_aReports.Count; i++)
				{
					pItem = (ReportItem)m_aReports[i];
					if (pItem.Name == Name)
						return pItem;
				}
				return null;
			}

			// Removes the first item with this name and appends the new one at the end, so
			// replacing an item moves it to the last position.
			set
			{
				ReportItem pItem;
				for (int i = 0; i < m_aReports.Count; i++)
				{
					pItem = (ReportItem)m_aReports[i];
					if (pItem.Name == Name)
					{
						m_aReports.RemoveAt(i);
						break;
					}
				}

				m_aReports.Add(value);
			}

		}

		public ReportItem this[int index]
		{
			get
			{
				if (index < m_aReports.Count)
					return (ReportItem)m_aReports[index];
				else
					return null;

			}
		}

		/// <summary>
		/// Does not check for an existing item with the same name, so duplicates can be added and
		/// the name indexer only finds the first.
		/// </summary>
		public void Add(ReportItem ri)
		{
			m_aReports.Add(ri);
		}

		/// <summary>
		/// Removes by name rather than by reference, and only the first match.
		/// </summary>
		public void Remove(ReportItem ri)
		{
			ReportItem pItem;
			for (int i = 0; i < m_aReports.Count; i++)
			{
				pItem = (ReportItem)m_aReports[i];
				if (pItem.Name == ri.Name)
				{
					m_aReports.RemoveAt(i);
					return;
				}
			}

		}

		public int Count
		{
			get { return m_aReports.Count; }
		}
		#endregion
	}

	public class ReportType
	{
		public enum TYPE
		{
			ALL = 0,
			REPORT = 1,
			SOFTWARESTORE = 2,
			IncludeExclude = 3
		}

		private string sName = "";
		private int iType = -1;
		
		public ReportType()
		{
		}

		public ReportType(int iType, string sName)
		{
			this.iType = iType;
			this.sName = sName;
		}

		public int Type
		{
			get
			{ return iType;}
			set
			{ iType = value;}
		}

		public string Name
		{
			get
			{ return sName;}
			set
			{ sName = value;}
		}
	}
}
