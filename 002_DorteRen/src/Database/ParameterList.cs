/*
 * Parses a delimited name=value string, such as a URL query, into an ordered list of pairs with
 * case-insensitive lookup by name. ParameterItem is the plain pair stored in the list.
 * ParameterList splits the string in its constructors and grows when a new name is assigned
 * through the string indexer.
 */
using System.Collections;
using SolneNix.Utility;

namespace DorteRen.Database
{
	/// <summary>
	/// Summary description for ParameterItem.
	/// </summary>
	public class ParameterItem
	{
		#region definitions
		private string m_sName = "";
		private string m_sVal = "";
		#endregion

		#region constructors
		public ParameterItem()
		{
		}

		public ParameterItem(string Name)
		{
			m_sName = Name;
		}

		public ParameterItem(string Name,string Value)
		{
			m_sName = Name;
			m_sVal = Value;
		}
		#endregion

		#region properties
		public string Name
		{
			get { return m_sName; }
			set { m_sName = value;}
		}

		public string Value
		{
			get { return m_sVal; }
			set { m_sVal = value;}
		}
		#endregion
	}

	public class ParameterList
	{

		#region definitions
		ArrayList pList = new ArrayList();

		/// <summary>
		/// Only the pair separator can be changed through a constructor; the value separator is
		/// always "=".
		/// </summary>
		string m_sSeparator = "&";
		string m_sValueSep = "=";
		#endregion

		#region constructors
		public ParameterList()
		{
		}

		public ParameterList(string Parameters)
		{
			SplitParams(Parameters);
		}

		public ParameterList(string Parameters,string Separator)
		{
			m_sSeparator = Separator;
			SplitParams(Parameters);
		}
		#endregion

		#region methods

		/// <summary>
		/// Each piece is cut at its first "=", so "y=a=b" gives name y and value a=b. A piece with
		/// no "=" makes Substring throw and is skipped, so "x=1&amp;flag" yields only x. Duplicate
		/// names are all kept. A null string throws NullReferenceException.
		/// </summary>
		private void SplitParams(string Parameters)
		{
			if(Parameters.Length > 0)
			{
				string [] sItems = Strings.Split(Parameters,m_sSeparator);
				if(sItems != null)
				{		
					for(int i=0;i<sItems.Length;i++)
					{
						try
						{
							string sName = sItems[i].Substring(0,sItems[i].IndexOf(m_sValueSep));
							string sVal  = sItems[i].Substring(sItems[i].IndexOf(m_sValueSep)+1);
							pList.Add(new ParameterItem(sName,sVal));
						}
						catch{}
					}
				}
			}
		}
		#endregion

		#region properties
		/// <summary>
		/// Names compare case-insensitively and the first match wins. Reading an absent name
		/// returns an empty string, and writing one appends a new pair.
		/// </summary>
		public string this[string Name]
		{
			get 
			{
				ParameterItem pItem;
				for(int i=0;i<pList.Count;i++)
				{
					pItem = (ParameterItem)pList[i];
					if(string.Compare(pItem.Name, Name, true)==0)
						return pItem.Value;
				}

				return "";
			}
			set 
			{
				ParameterItem pItem;
				for(int i=0;i<pList.Count;i++)
				{
					pItem = (ParameterItem)pList[i];
					if(string.Compare(pItem.Name, Name, true)==0)
					{
						pItem.Value = value;
						return;
					}
				}

				pList.Add(new ParameterItem(Name,value));				
			}
		}

		public ParameterItem this[int index]
		{
			get 
			{
				// An index at or past Count returns null instead of throwing.
				if(index < pList.Count)
				{
					return (ParameterItem)pList[index];
				}
				else
					return null;
			}
		}

		public int Count
		{
			get { return pList.Count;}
		}
		#endregion
	}
}
