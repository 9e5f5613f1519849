using System;
using SolneNix.QuabeRex;

namespace DorteRen.Database
{
	/// <summary>
	/// Represents a device from the UDD device list.
	/// </summary>
	public class UDDDevice
	{
		private int		m_ID = QuabeRex.NOT_EXIST;
		private int		m_Group = QuabeRex.NOT_EXIST;
		private string	m_Name = "";
		private string	m_IP = "";
		private string	m_Subnet = "";
		private string	m_Addr = "";
		private string	m_OS = "";
		private bool	m_CBA = false;
		private string	m_User = "";
		private string	m_Workgroup = "";
		private DateTime m_FirstScan = DateTime.MinValue;
		private DateTime m_LastScan = DateTime.MinValue;
		private int		m_NumScan = QuabeRex.NOT_EXIST;
		private string	m_IPMIGUID = "";
		private string	m_CMMGUID = "";
		private int		m_NMPort = QuabeRex.NOT_EXIST;
		private int		m_LIMPort = QuabeRex.NOT_EXIST;
		private string	m_AMT = "";
		private string	m_Groupname = "";
		private string	m_AMTGuid = "";
		private int		m_ARPDiscovered = 0;

		/// <summary>
		/// Gets or sets the AMT GUID value.
		/// </summary>
		public string AMTGuid
		{
			get
			{
				return m_AMTGuid;
			}
			set
			{
				m_AMTGuid = value;
			}
		}

		public int ARPDiscovered
		{
			get
			{
				return m_ARPDiscovered;
			}
			set
			{
				m_ARPDiscovered = value;
			}
		}

		private int m_XDDException = 0;

		public int XDDException
		{
			get	{ return m_XDDException; }
			set	{ m_XDDException = value; }
		}

		private string m_MoveStatus = "";
		public string MoveStatus
		{
			get { return m_MoveStatus; }
			set	{ m_MoveStatus = value; }
		}

		private int m_WorkFlowStatus = 0;
		public int WorkFlowStatus
		{
			get	{ return m_WorkFlowStatus; }
			set	{ m_WorkFlowStatus = value; }
		}

		/// <summary>
		/// Gets or sets the QuabeRex ID.
		/// </summary>
		public int ID
		{
			get
			{
				return m_ID;
			}
			set
			{
				m_ID = value;
			}
		}

		/// <summary>
		/// Gets or sets the QuabeRex group ID.
		/// </summary>
		public int Group
		{
			get
			{
				return m_Group;
			}
			set
			{
				m_Group = value;
			}
		}

		/// <summary>
		/// Gets or sets the QuabeRex group name.
		/// </summary>
		public string GroupName
		{
			get
			{
				return m_Groupname;
			}
			set
			{
				m_Groupname = value;
			}
		}

		/// <summary>
		/// Gets or sets the device name.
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
		/// Gets or sets the device's IP address.
		/// </summary>
		public string IP
		{
			get
			{
				return m_IP;
			}
			set
			{
				m_IP = value;
			}
		}

		/// <summary>
		/// Gets or sets the device's Subnet address.
		/// </summary>
		public string Subnet
		{
			get
			{
				return m_Subnet;
			}
			set
			{
				m_Subnet = value;
			}
		}

		/// <summary>
		/// Gets or sets the device physical address.
		/// </summary>
		public string PhysAddress
		{
			get
			{
				return m_Addr;
			}
			set
			{
				m_Addr = value;
			}
		}

		/// <summary>
		/// Gets or sets the device's OS.
		/// </summary>
		public string OS
		{
			get
			{
				return m_OS;
			}
			set
			{
				m_OS = value;
			}
		}
		
		/// <summary>
		/// Gets or sets whether the device has an active client.
		/// </summary>
		public bool CBA
		{
			get
			{
				return m_CBA;
			}
			set
			{
				m_CBA = value;
			}
		}
		
		/// <summary>
		/// Gets or sets the device current user.
		/// </summary>
		public string User
		{
			get
			{
				return m_User;
			}
			set
			{
				m_User = value;
			}
		}
		
		/// <summary>
		/// Gets or sets the device domain.
		/// </summary>
		public string Workgroup
		{
			get
			{
				return m_Workgroup;
			}
			set
			{
				m_Workgroup = value;
			}
		}
		
		/// <summary>
		/// Gets or sets the device's first scan time.
		/// </summary>
		public DateTime FirstScan
		{
			get
			{
				return m_FirstScan;
			}
			set
			{
				m_FirstScan = value;
			}
		}
		
		/// <summary>
		/// Gets or sets the device's last scan time.
		/// </summary>
		public DateTime LastScan
		{
			get
			{
				return m_LastScan;
			}
			set
			{
				m_LastScan = value;
			}
		}

		/// <summary>
		/// Gets or set how many times a device has been scanned.
		/// </summary>
		public int NumberOfScans
		{
			get
			{
				return m_NumScan;
			}
			set
			{
				m_NumScan = value;
			}
		}

		/// <summary>
		/// Gets or sets the IPMI GUID.
		/// </summary>
		public string IPMIGUID
		{
			get
			{
				return m_IPMIGUID;
			}
			set
			{
				m_IPMIGUID = value;
			}
		}

		/// <summary>
		/// Gets or sets the GUID for the CMM.
		/// </summary>
		public string CMMGUID
		{
			get
			{
				return m_CMMGUID;
			}
			set
			{
				m_CMMGUID = value;
			}
		}

		/// <summary>
		/// Gets or sets whether the device NM port is up.
		/// </summary>
		public int NMPort
		{
			get
			{
				return m_NMPort;
			}
			set
			{
				m_NMPort = value;
			}
		}

		/// <summary>
		/// Gets or sets whether the device LIM port is up.
		/// </summary>
		public int LIMPort
		{
			get
			{
				return m_LIMPort;
			}
			set
			{
				m_LIMPort = value;
			}
		}

		/// <summary>
		/// Gets or sets the AMT settings.
		/// </summary>
		public string AMT
		{
			get
			{
				return m_AMT;
			}
			set
			{
				m_AMT = value;
			}
		}

		public UDDDevice () {}

		/// <summary>
		/// Creates a new UDDDevice from a datarow result from a database.
		/// </summary>
		/// <param name="dr">A row result from a UDD device lookup</param>
		public UDDDevice (System.Data.DataRow dr)
		{
			try
			{
				ID = Convert.ToInt32 (dr ["UNMANAGEDNODES_IDN"].ToString ());
			}
			catch {}

			try
			{
				Group = Convert.ToInt32 (dr ["DEVICEGROUPINFO_IDN"].ToString ());
			}
			catch {}

			try
			{
				Name = dr ["NODENAME"].ToString ();
			}
			catch {}

			try
			{
				IP = dr ["IPADDRESS"].ToString ();
			}
			catch {}

			try
			{
				Subnet = dr ["SUBNETMASK"].ToString ();
			}
			catch {}

			try
			{
				PhysAddress = dr ["PHYADDRESS"].ToString ();
			}
			catch {}

			try
			{
				OS = dr ["OSNAME"].ToString ();
			}
			catch {}

			try
			{
				CBA = dr ["CBAPRESENT"].ToString () == "Y";
			}
			catch {}

			try
			{
				User = dr ["CURRENTUSER"].ToString ();
			}
			catch {}

			try
			{
				Workgroup = dr ["WORKGROUP"].ToString ();
			}
			catch {}

			try
			{
				FirstScan = (DateTime) dr ["FIRSTSCANTIME"];
			}
			catch {}

			try
			{
				LastScan = (DateTime) dr ["LASTSCANTIME"];
			}
			catch {}

			try
			{
				NumberOfScans = Convert.ToInt32 (dr ["NUMBEROFSCAN"].ToString ());
			}
			catch {}

			try
			{
				IPMIGUID = dr ["IPMIGUID"].ToString ();
			}
			catch {}

			try
			{
				CMMGUID = dr ["CMMGUID"].ToString ();
			}
			catch {}

			try
			{
				NMPort = Convert.ToInt32 (dr ["CMMSNMPPORT"].ToString ());
			}
			catch {}

			try
			{
				LIMPort = Convert.ToInt32 (dr ["CMMSLIMPORT"].ToString ());
			}
			catch {}

			try
			{
				AMT = dr ["AMT"].ToString ();
			}
			catch {}

			try
			{
				GroupName = dr ["GROUPNAME"].ToString ();
			}
			catch {}

			try
			{
				AMTGuid = dr ["AMTGuid"].ToString ();
			}
			catch {}

			try
			{
				ARPDiscovered = Convert.ToInt32 (dr ["ARPDISCOVERED"].ToString ());
			}
			catch {}

			try
			{
				XDDException = Convert.ToInt32 (dr ["XDDEXCEPTION"].ToString ());
			}
			catch {}

			try
			{
				MoveStatus = dr ["MOVE_STATUS"].ToString ();
			}
			catch {}

			try
			{
				WorkFlowStatus = Convert.ToInt32 (dr ["WORKFLOWSTATUSID"].ToString ());
			}
			catch {}
		} // end of public UDDDevice constructor
	} // end of public class UDDDevice
} // end of namespace DorteRen.Database
