/*
 * Addon_Scheduled holds a scheduled row's id, a config id and a task name. The DataRow constructor
 * reads each column in its own try, so a missing or unconvertible column leaves that field at its
 * default.
 */
using System;
using System.Data;
using SolneNix.QuabeRex;

namespace DorteRen.Database
{
	/// <summary>
	/// MP_AddOn_Scheduled's Summary description
	/// </summary>
	public class Addon_Scheduled
	{
		#region Local Variables
		private int		m_Idn		= QuabeRex.NOT_EXIST;
		private int		m_Config	= QuabeRex.NOT_EXIST;
		private string	m_Name		= "";
		#endregion

		#region Public Properties
		public int Idn
		{
			set
			{
				m_Idn = value;
			}
			get
			{
				return m_Idn;
			}
		}
		public int ConfigIdn
		{
			set
			{
				m_Config = value;
			}
			get
			{
				return m_Config;
			}
		}
		public string TaskName
		{
			set
			{
				m_Name = value;
			}
			get
			{
				return m_Name;
			}
		}
		#endregion

		#region Constructors
		public Addon_Scheduled()
		{
		}

		public Addon_Scheduled(DataRow dr)
		{
			try
			{
				m_Idn		= Convert.ToInt32(dr["MP_AddOn_Scheduled_Idn"].ToString());
			}
			catch	{};

			try
			{
				m_Config	= Convert.ToInt32(dr["MP_AddOn_Config_Idn"].ToString());
			}
			catch	{};

			try
			{
				// Trailing whitespace is trimmed from the stored task name.
				m_Name		= dr["TASK_NAME"].ToString().TrimEnd();
			}
			catch	{};
		}
		#endregion
	}
}
