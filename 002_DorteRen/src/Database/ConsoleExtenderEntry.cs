/*
 * Two data holders, ConsoleExtenderEntry and ConsoleUser, each filled from a DataRow by a
 * constructor that reads one column at a time. Every column read sits in its own empty catch, so a
 * missing column or a value that fails to parse leaves that field at its initial value and the
 * other columns still load. Values go through ToString and then Convert, so a DBNull cell becomes
 * an empty string, which makes Convert.ToInt32 or Convert.ToDateTime throw, and the default is
 * kept.
 */
using System;
using System.Data;
using SolneNix.QuabeRex;
using DorteRen.Utility;

namespace DorteRen.Database
{
	public class ConsoleExtenderEntry
	{
		private LDPRODUCT m_Product = LDPRODUCT.INVENTORY;
		private int m_Idn = QuabeRex.NOT_EXIST;
		private string  m_DisplayName = "";
		private string  m_GroupName = "";
		private string  m_Exec = "";
		private string  m_CmdLine = "";
		private string  m_Sep = "";
		private string  m_Query = "";
		private int	m_iDisplayOrder = QuabeRex.NOT_EXIST;
		private bool	m_Enabled = true;
		public ConsoleExtenderEntry()
		{
		}
		/// <summary>
		/// Each column is assigned through the public property setters, which here only store the
		/// value.
		/// </summary>
		public ConsoleExtenderEntry(DataRow dr)
		{
			try
			{
				Idn = Convert.ToInt32(dr["MP_ConsoleExtender_Idn"].ToString());
			}
			catch{}
			try
			{
				// Only the INVENTORY code maps to INVENTORY; any other integer becomes MICSUITE,
				// and an unparsable value keeps the INVENTORY default.
				int i = System.Convert.ToInt32(dr["Product"].ToString());
				switch(i)
				{
					case(int)LDPRODUCT.INVENTORY:
						Product = LDPRODUCT.INVENTORY;
						break;
					default:
						Product = LDPRODUCT.MICSUITE;
						break;
				}
			}
			catch{}
			try
			{
				DisplayName = dr["DisplayName"].ToString();
			}
			catch{}
			try
			{
				GroupName= dr["GroupName"].ToString();
			}
			catch{}
			try
			{
				Executable= dr["Executable"].ToString();
			}
			catch{}
			try
			{
				CmdLine= dr["CmdLine"].ToString();
			}
			catch{}
			try
			{
				Separator= dr["Separator"].ToString();
			}
			catch{}
			try
			{
				Query= dr["QueryString"].ToString();
			}
			catch{}
			try
			{
				DisplayOrder= Convert.ToInt32(dr["DisplayOrder"].ToString());
			}
			catch{}
			try
			{
				// Only the value 1 enables the entry; any other integer disables it, and a missing
				// or unparsable value keeps the default of true.
				Enabled = Convert.ToInt32(dr["EnabledAction"].ToString()) == 1 ? true : false;
			}
			catch{}
			
		}
		public bool Enabled
		{
			get{ return m_Enabled;}
			set{ m_Enabled = value;}
		}
		public int DisplayOrder
		{
			get{ return m_iDisplayOrder;}
			set{m_iDisplayOrder = value;}
		}
		public LDPRODUCT Product
		{
			get{ return m_Product;}
			set{m_Product = value;}
		}

		public int Idn
		{
			get{ return m_Idn;}
			set{m_Idn = value;}
		}
		public string DisplayName
		{
			get{ return m_DisplayName;}
			set{m_DisplayName = value;}
		}
		public string GroupName
		{
			get{ return m_GroupName;}
			set{m_GroupName = value;}
		}
		public string Executable
		{
			get{ return m_Exec;}
			set{m_Exec = value;}
		}
		public string CmdLine
		{
			get{ return m_CmdLine;}
			set{m_CmdLine = value;}
		}
		public string Separator
		{
			get{ return m_Sep;}
			set{m_Sep = value;}
		}
		public string Query
		{
			get{ return m_Query;}
			set{m_Query = value;}
		}

	}

	/// <summary>
	/// Idn and Rights start at QuabeRex.NOT_EXIST, the other integer fields at 0 and both hours at
	/// DateTime.MinValue, and each keeps that value when its column cannot be read.
	/// </summary>
	public class ConsoleUser
	{
		private int m_Idn = QuabeRex.NOT_EXIST;
		private string m_UserName = ""; 
		private int m_Rights = QuabeRex.NOT_EXIST;
		private string m_Email = "";
		private int m_ADRights = 0;
		private int m_UseTimeFilter = 0;
		private DateTime m_StartHour = DateTime.MinValue;
		private DateTime m_StopHour = DateTime.MinValue;
		private int m_OnSunday = 0;
		private int m_OnMonday = 0;
		private int m_OnTuesday = 0;
		private int m_OnWednesday = 0;
		private int m_OnThursday = 0;
		private int m_OnFriday = 0;
		private int m_OnSaturday = 0;
		private int m_Zoned = 0;
		private int m_Type = 0;
		public ConsoleUser()
		{
		}
		public ConsoleUser(DataRow dr)
		{
			try
			{
				Idn = Convert.ToInt32(dr["ConsoleUser_Idn"].ToString());
			}
			catch{}
			try
			{
				// TrimEnd drops trailing whitespace from the stored name, and Email gets the same
				// treatment.
				UserName = dr["UserName"].ToString().TrimEnd();
			}
			catch{}
			try
			{
				Rights = Convert.ToInt32(dr["Rights"].ToString());
			}
			catch{}
			try
			{
				Email = dr["Email"].ToString().TrimEnd();
			}
			catch{}
			try
			{
				ADRights = Convert.ToInt32(dr["ADRights"].ToString());
			}
			catch{}
			try
			{
				UseTimeFilter = Convert.ToInt32(dr["UseTimeFilter"].ToString());
			}
			catch{}
			try
			{
				// The hour goes through the cell's string form and is parsed back with the current
				// culture; a null or unparsable cell leaves DateTime.MinValue.
				StartHour = Convert.ToDateTime(dr["StartHour"].ToString());
			}
			catch{}
			try
			{
				StopHour = Convert.ToDateTime(dr["StopHour"].ToString());
			}
			catch{}
			try
			{
				// Each day flag stays 0 unless its column holds an integer.
				OnSunday = Convert.ToInt32(dr["OnSunday"].ToString());
			}
			catch{}
			try
			{
				OnMonday = Convert.ToInt32(dr["OnMonday"].ToString());
			}
			catch{}
			try
			{
				OnTuesday = Convert.ToInt32(dr["OnTuesday"].ToString());
			}
			catch{}
			try 
			{
				OnWednesday = Convert.ToInt32(dr["OnWednesday"].ToString());
			}
			catch{}
			try
			{
				OnThursday = Convert.ToInt32(dr["OnThursday"].ToString());
			}
			catch{}
			try 
			{
				OnFriday = Convert.ToInt32(dr["OnFriday"].ToString());
			}
			catch{}
			try
			{
				OnSaturday = Convert.ToInt32(dr["OnSaturday"].ToString());
			}
			catch{}
			try
			{
				Zoned = Convert.ToInt32(dr["Zoned"].ToString());
			}
			catch{}
			try
			{
				UserType= Convert.ToInt32(dr["UserType"].ToString());
			}
			catch{}
		}
		public int Idn
		{
			get{ return m_Idn;}
			set{m_Idn = value;}
		}
		public string UserName
		{
			get{ return m_UserName;}
			set{m_UserName = value;}
		}
		public int Rights
		{
			get{ return m_Rights;}
			set{m_Rights = value;}
		}
		public string Email
		{
			get{ return m_Email;}
			set{m_Email = value;}
		}
		public int ADRights
		{
			get{ return m_ADRights;}
			set{m_ADRights = value;}
		}
		public int UseTimeFilter
		{
			get{ return m_UseTimeFilter;}
			set{m_UseTimeFilter = value;}
		}
		public DateTime StartHour
		{
			get{ return m_StartHour;}
			set{m_StartHour = value;}
		}
		public DateTime StopHour
		{
			get{ return m_StopHour ;}
			set{m_StopHour = value;}
		}
		public int OnSunday
		{
			get{ return m_OnSunday;}
			set{m_OnSunday = value;}
		}
		public int OnMonday
		{
			get{ return m_OnMonday;}
			set{m_OnMonday = value;}
		}
		public int OnTuesday
		{
			get{ return m_OnTuesday;}
			set{m_OnTuesday= value;}
		}
		public int OnWednesday
		{
			get{ return m_OnWednesday;}
			set{m_OnWednesday = value;}
		}
		public int OnThursday 
		{
			get{ return m_OnThursday;}
			set{m_OnThursday = value;}
		}
		public int OnFriday
		{
			get{ return m_OnFriday;}
			set{m_OnFriday = value;}
		}
		public int OnSaturday
		{
			get{ return m_OnSaturday;}
			set{m_OnSaturday = value;}
		}
		public int Zoned
		{
			get{ return m_Zoned;}
			set{m_Zoned = value;}
		}
		public int UserType
		{
			get{ return m_Type;}
			set{m_Type = value;}
		}




	}
}
