using System;
using SolneNix.QuabeRex;

namespace DorteRen.Database
{
	/// <summary>
	/// Represents a UDD device group from the DB.
	/// </summary>
	public class UDDGroup
	{
		private int		m_Idn = QuabeRex.NOT_EXIST;
		private string	m_Name = "";
		private string	m_GroupID = "";
		private string	m_Comment = "";
		private string	m_FullPath = "";

		/// <summary>
		/// Gets or sets the FullPath.
		/// </summary>
		public string FullPath
		{
			get
			{
				return m_FullPath;
			}
			set
			{
				m_FullPath = value;
			}
		}

		/// <summary>
		/// Gets or sets the group's ID.
		/// </summary>
		public int Idn
		{
			get
			{
				return m_Idn;
			}
			set
			{
				m_Idn = value;
			}
		}

		/// <summary>
		/// Gets or sets the group's name.
		/// </summary>
		public string Name
		{
			get
			{
				return m_Name;
			}
			set
			{
				m_Name = value;
			}
		}

		/// <summary>
		/// Gets or sets the group's GUID.
		/// </summary>
		public string GroupID
		{
			get
			{
				return m_GroupID;
			}
			set
			{
				m_GroupID = value;
			}
		}

		/// <summary>
		/// Gets or sets the group's comment.
		/// </summary>
		public string Comment
		{
			get
			{
				return m_Comment;
			}
			set
			{
				m_Comment = value;
			}
		}

		/// <summary>
		/// Creates a new UDDGroup object.
		/// </summary>
		public UDDGroup () {}

		/// <summary>
		/// Create a new UDDGroup from a database result.
		/// </summary>
		/// <param name="dr">Row to read from.</param>
		public UDDGroup (System.Data.DataRow dr)
		{
			try
			{
				Idn = Convert.ToInt32 (dr ["DEVICEGROUPINFO_IDN"].ToString ());
			}
			catch {}

			try
			{
				Name = dr ["GROUPNAME"].ToString ().TrimEnd ();
			}
			catch {}

			try
			{
				GroupID = dr ["GROUPID"].ToString ().TrimEnd ();
			}
			catch {}

			try
			{
				Comment = dr ["DEVICEGROUPCOMMENT"].ToString ().TrimEnd ();
			}
			catch {}
		}
	}
}
