/*
 * Holds the remote-control indicator options for the client property sheet: where the indicator
 * shows, balloon notices, driver installs and machine locking. The constructor seeds defaults and
 * sets tagName. OnLoad then overwrites fields from the attributes of every element with that tag.
 * The dialog edits the properties directly, so OnOk writes nothing and BuildMsi just reports
 * success.
 */
using System;
using System.Windows.Forms;
using System.Xml;

namespace ClientConfig
{
	// Client Property Sheet stuff
	/*********************************************
	 * Indicator DataObject
	 * *******************************************/
	public class IndicatorDataObject : ClientConfigDataObject
	{
		private bool _floatingDesktop;
		private bool _floatingSession;
		private bool _floatingAlways;
		private bool _systemTray;
		private bool _systemSession;
		private bool _systemAlways;
		private bool _sysTrayBalloonNotify;
		private bool _installMirrorDriver;
		private bool _installBlankDriver;
		private bool _lockMachine;

		/// <summary>
		/// Seeds every option: SystemTray and SystemAlways start true, SystemSession and
		/// FloatingAlways start false. tagName tells OnLoad which elements to read.
		/// </summary>
		public IndicatorDataObject( )
		{
			_floatingDesktop = true;
			_floatingSession = true;
			_floatingAlways  = false;
			_systemTray      = true;
			_systemSession   = false;
			_systemAlways    = true;
			_sysTrayBalloonNotify = false;
			_installMirrorDriver = false;
			_installBlankDriver  = false;
			_lockMachine     = false;
			tagName = "RC_Indicator";
		}

		/// <summary>
		/// Resets only the install and lock options and leaves the floating and system-tray display
		/// flags as they are.
		/// </summary>
		public override void SetDefaultValues()
		{
			InstallMirrorDriver = InstallBlankDriver = false; 
            // LockMachine becomes true only when the inherited osType is OSType.WinServer; any
            // other OS type clears it.
            LockMachine = osType == OSType.WinServer;
            InstallSmartcard = false;	// Remote control indicator - option to install or not, smartcard drivers
		}

		public bool FloatingDesktop
		{
			get{ return _floatingDesktop; }
			set{ _floatingDesktop = value; }
		}
		public bool FloatingSession
		{
			get{ return _floatingSession; }
			set{ _floatingSession = value; }
		}
		public bool FloatingAlways
		{
			get{ return _floatingAlways;  }
			set{ _floatingAlways = value; }
		}
		public bool SystemTray
		{
			get{ return _systemTray; }
			set{ _systemTray = value; }
		}
		public bool SystemSession
		{
			get{ return _systemSession!=false; }
			set{ _systemSession = value; }
		}
		public bool SystemAlways
		{
			get{ return _systemAlways;  }
			set{ _systemAlways = value; }
		}
		public bool SysTrayBalloonNotify
		{
			get { return _sysTrayBalloonNotify; }
			set { _sysTrayBalloonNotify=value; }
		}
		public bool InstallMirrorDriver
		{
			get{ return _installMirrorDriver; }
			set{ _installMirrorDriver = value; }
		}
        /// <summary>
        /// Auto-property that the constructor does not set, so it starts false until
        /// SetDefaultValues or OnLoad assigns it.
        /// </summary>
        public bool InstallSmartcard { get; set; }
		public bool InstallBlankDriver
		{
			get{ return _installBlankDriver; }
			set{ _installBlankDriver = value; }
		}
		public bool LockMachine
		{
			get{ return _lockMachine; }
			set{ _lockMachine = value; }
		}

		public override bool OnOk(XmlDocument settings)
		{
			bool bResult = true;
			// don't need to do anything here.
			// dialog updated the object
			return bResult;
		}

		/// <summary>
		/// Each attribute is compared with the exact lowercase text "true", so "True" or "1" loads
		/// as false, and an absent attribute leaves its field unchanged. When several elements
		/// carry tagName, later ones overwrite earlier values. Any exception returns false and
		/// keeps the fields already read.
		/// </summary>
		public override bool OnLoad(XmlDocument settings)
		{
			bool bResult = false;
			try
			{
				XmlNodeList l = settings.GetElementsByTagName(tagName);
				foreach( XmlNode n in l)
				{
					XmlAttributeCollection c = n.Attributes;
					XmlNode item;

					item = c.GetNamedItem( "FloatingDesktop" );
					if( item != null )
						_floatingDesktop = item.Value.Equals("true");
					item = c.GetNamedItem( "FloatingSession" );
					if( item != null )
						_floatingSession = item.Value.Equals("true");
					item = c.GetNamedItem( "FloatingAlways" );
					if( item != null )
						_floatingAlways = item.Value.Equals("true");
					item = c.GetNamedItem( "SystemTray" );
					if( item != null )
						_systemTray = item.Value.Equals("true");
					item = c.GetNamedItem( "SystemSession" );
					if( item != null )
						_systemSession = item.Value.Equals("true");
					item = c.GetNamedItem( "SystemAlways" );
					if( item != null )
						_systemAlways = item.Value.Equals("true");
					item = c.GetNamedItem( "SystemTryBalloonNotify" );
					if( item != null )
						_sysTrayBalloonNotify = item.Value.Equals("true");
					item = c.GetNamedItem( "InstallMirrorDriver" );
					if( item != null )
						_installMirrorDriver = item.Value.Equals("true");
					item = c.GetNamedItem( "InstallBlankDriver" );
					if( item != null )
						_installBlankDriver = item.Value.Equals("true");
					// Unlike the other options, InstallSmartcard is cleared when its attribute is
					// absent rather than left unchanged.
					item = c.GetNamedItem( "InstallSmartcard" );
					if( item != null )
						InstallSmartcard = item.Value.Equals("true");
					else InstallSmartcard=false;
					item = c.GetNamedItem( "LockMachine" );
					if( item != null )
						_lockMachine = item.Value.Equals("true");
				}
				bResult = true;
			}
			catch( System.Exception )
			{
				bResult = false;
			}
			return bResult;
		}

		/// <summary>
		/// Returns true without adding anything to a package.
		/// </summary>
		public override bool BuildMsi()
		{
			// not needed here as installation does our work
			// necessary on server
			return true;
		}
	}
}
