/*
 * Holds console-side settings for Mac agents and moves them to and from XML. Each class names its
 * element in tagName and writes its fields in OnOk as attributes between InitXmlDoc and
 * FinalizeXmlDoc. OnLoad reads them back from every element with that tag name. OnOk and OnLoad
 * catch every exception and report it only by returning false, so a bad attribute value stops
 * reading at that point and leaves the fields already read in place. Certificate lists live in a
 * Hashtable of name to flag, and only flagged names are saved.
 */
using System;
using System.Data.SqlClient;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Schema;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Security.AccessControl;
using CyviVia.ManagementSuite.Data;

namespace ClientConfig {
    /// <summary>
    /// Unix UI objects
    /// </summary>
	#region MacCBADataObject

	public class MacCbaDataObject : ClientConfigDataObject {
		#region Private Variables
		private string _path;
        private string _coreName;
		/// <summary>
		/// Maps certificate name to a bool; false entries stay in the table but are left out when
		/// saving.
		/// </summary>
		private System.Collections.Hashtable _certHash = new System.Collections.Hashtable();
		#endregion

		/// <summary>
		/// Calls SetDefaultValues so the core name is filled in before any load.
		/// </summary>
		public MacCbaDataObject() {
			tagName = "MacCba";
			SetDefaultValues();
		}


		/// <summary>
		/// Takes the core name from EClientConfig.GetCoreFQDN and falls back to the database
		/// cache's CoreName when that call throws; the path starts empty.
		/// </summary>
		public override void SetDefaultValues() {
			_path = string.Empty;
		    try {
		        _coreName = EClientConfig.GetCoreFQDN();
		    }
		    catch (Exception) {
		        _coreName = CyviVia.ManagementSuite.Database.DBCache.db.CoreName;
		    }
		}
		/// <summary>
		/// Returns false without writing anything when InitXmlDoc fails.
		/// </summary>
		public override bool OnOk(XmlDocument settings) {
			bool ret = false;
			if (InitXmlDoc(settings) == false) return false;

			try {
				AppendAttribute("Path", _path);
				// An empty core name is replaced by the database CoreName only in the saved XML;
				// _coreName itself stays empty.
				AppendAttribute("CoreName", (_coreName=="" ? CyviVia.ManagementSuite.Database.CyviViaDatabase.Get().CoreName : _coreName));
				// The CERT attributes appended before AppendChild go with this Certificates child,
				// which is where OnLoad looks for them.
				this.CreateChild("Certificates");
				int certNum = 0;
				// Numbers only the flagged entries, so the numbers have no gaps: {A:true, B:false,
				// C:true} gives CERT0 and CERT1, in Hashtable enumeration order rather than
				// insertion order.
				foreach (String key in _certHash.Keys) {
					if ((bool) _certHash[key]) {
						String attName = String.Format("CERT{0}", certNum);
                        AppendAttribute(attName, key); //multiple CERT tags
						certNum++;
					}
				}
				this.AppendChild();
				FinalizeXmlDoc();
				ret = true;
			}
			catch (Exception e) {
				ret = false;
			}
			return ret;
		}
		/// <summary>
		/// Clears the certificate table first, so after loading it holds exactly the certificates
		/// found in the XML, each flagged true.
		/// </summary>
		public override bool OnLoad(XmlDocument settings) {
			bool ret = false;
			try {
				ClearCertificateList();
				XmlNodeList configList = settings.GetElementsByTagName(tagName);
				// If several elements share the tag name, later ones overwrite Path and CoreName
				// while their certificates add up.
				foreach(XmlNode cfgNode in configList) {
					XmlAttributeCollection attribs = cfgNode.Attributes;
					XmlNode attr = attribs.GetNamedItem("Path");
					if (attr != null) _path = attr.Value;
                    attr = attribs.GetNamedItem("CoreName");
                    if (attr != null) _coreName = attr.Value;

					// Marshal the certificats
					int token=0;

					while (token < cfgNode.ChildNodes.Count) {
						if (cfgNode.ChildNodes[token].Name.Equals("Certificates")) {
							XmlNode certHashNode = cfgNode.ChildNodes[token];

							XmlAttributeCollection certHashAttribs = certHashNode.Attributes;
							// Add the certificate       
							foreach (XmlNode xn in certHashAttribs) {
								certHashNode = xn;
								if (certHashNode != null) AddCertificate(certHashNode.Value, true);
							}
						}
						token++;
					}
			}
				ret = true;
			}
			catch (Exception e) {
				ret = false;
			}
		return ret;
		}

		public void ClearCertificateList() {
			_certHash.Clear();
		}

		/// <summary>
		/// Sets the flag for an existing name or adds a new entry; returns false only when the
		/// Hashtable throws, as it does for a null name.
		/// </summary>
		public bool AddCertificate(string certName, bool addCert) {
			bool ret = false;
			try {
				if (_certHash.Contains(certName)) {
					_certHash[certName] = addCert;
				}
				else {
					_certHash.Add(certName, addCert);
				}
				ret = true;
			}
			catch (Exception e) {
			}
			return ret;
		}
		/// <summary>
		/// Replaces the whole table with the core's trusted certificate list from GetCoreInfo,
		/// marking each item's KEY as included; names that were unchecked before are dropped rather
		/// than kept as false.
		/// </summary>
		public void ResetCertList() {
			ClearCertificateList();
			GetCoreInfo gci = new GetCoreInfo();
			System.Collections.ArrayList acc = new System.Collections.ArrayList();
			gci.GetTrustedCertificateList(acc);
			foreach (CheckedListBoxItem sitem in acc) {
				AddCertificate(sitem.KEY, true);
			}
		}
		#region AccessMethods
		public string Path { get { return _path; } set { _path=value; } }
		public string CoreName { get { return _coreName; } set { _coreName=value;} }
		/// <summary>
		/// Returns the live table, so callers change the saved certificate set by editing it
		/// directly.
		/// </summary>
		public System.Collections.Hashtable certs { get { return _certHash; } }
		#endregion
	}
	#endregion

	#region MacRemoteControlDataObject
	/// <summary>
	/// Holds Mac remote control permissions; every permission flag defaults to true and the
	/// security type to Integrated, while UserControlFilter and BitDepth start at false and 0.
	/// </summary>
	public class MacRemoteControlDataObject : ClientConfigDataObject {
		#region Private Variables
		private bool _userControlFilter;
		private int _bitDepth;
		private bool _openApplicationsAndFiles = true;
		private bool _copyItems=true;
		private bool _deleteAndRenameItems=true;
		private bool _lockKeyboardAndMouse=true;
		private bool _blankScreen=true;
		private bool _restartAndShutDown=true;
		private bool _controlAndObserve=true;
		private bool _showWhenBeingObserved=true;
		private RC_AgentSecureDataObject.RemoteControlSecurityType _securityType = RC_AgentSecureDataObject.RemoteControlSecurityType.Integrated;
		#endregion

		public MacRemoteControlDataObject() {
			tagName = "MacRemoteControl";
		}

		public override bool OnOk(XmlDocument settings) {
			bool ret = false;
			if (InitXmlDoc(settings) == false) return false;
       
			try {
				AppendAttribute("UserControlFilter", _userControlFilter.ToString()); 
				AppendAttribute("BitDepth", _bitDepth.ToString());
				RC_AgentSecureDataObject SecureDataObject = new RC_AgentSecureDataObject();
				// Writes the security type as the text at the enum's integer position in
				// stringRCAuthType; OnLoad turns that text back with GetRCAuthType.
				AppendAttribute("SecurityType", SecureDataObject.stringRCAuthType[(int)_securityType]);
				AppendAttribute("OpenApplicationsAndFiles", _openApplicationsAndFiles.ToString());
				AppendAttribute("CopyItems", _copyItems.ToString());
				AppendAttribute("DeleteAndRenameItems", _deleteAndRenameItems.ToString());
				AppendAttribute("LockKeyboardAndMouse", _lockKeyboardAndMouse.ToString());
				AppendAttribute("BlankScreen", _blankScreen.ToString());
				AppendAttribute("RestartAndShutDown", _restartAndShutDown.ToString());
				AppendAttribute("ControlAndObserve", _controlAndObserve.ToString());
				AppendAttribute("ShowWhenBeingObserved", _showWhenBeingObserved.ToString());
				
				FinalizeXmlDoc();

				ret = true;
			}
			catch (Exception e) {
				ret = false;
			}
			return ret;
		}
		public override bool OnLoad(XmlDocument settings) {
			bool ret = false;
			try {
				XmlNodeList configList = settings.GetElementsByTagName(tagName);
				foreach(XmlNode cfgNode in configList) {
					XmlAttributeCollection attribs = cfgNode.Attributes;
					XmlNode attr = attribs.GetNamedItem("UserControlFilter");
					// Convert.ToBoolean accepts only "True" or "False" in any case; any other text
					// throws, so OnLoad returns false and the attributes after this one are not
					// read.
					if (attr != null) _userControlFilter = System.Convert.ToBoolean(attr.Value);
					attr = attribs.GetNamedItem("SecurityType");
					if (attr != null) {
						RC_AgentSecureDataObject SecureDataObject = new RC_AgentSecureDataObject();
						_securityType = SecureDataObject.GetRCAuthType(attr.Value);
					}
					attr = attribs.GetNamedItem("BitDepth");
					// A non-numeric BitDepth throws the same way and ends the load.
					if (attr != null) _bitDepth = System.Convert.ToInt32(attr.Value);
					attr = attribs.GetNamedItem("OpenApplicationsAndFiles");
					// Only the exact text "False" clears these flags; a missing attribute keeps
					// the current value and any other text, including "false", sets the flag. OnOk
					// writes bool.ToString, which gives "True" or "False", so saved values
					// round-trip.
					if (attr != null) _openApplicationsAndFiles = !("False" == attr.Value);
					attr = attribs.GetNamedItem("CopyItems");
					if (attr != null) _copyItems = !("False" == attr.Value);
					attr = attribs.GetNamedItem("DeleteAndRenameItems");
					if (attr != null) _deleteAndRenameItems = !("False" == attr.Value);
					attr = attribs.GetNamedItem("LockKeyboardAndMouse");
					if (attr != null) _lockKeyboardAndMouse = !("False" == attr.Value);
					attr = attribs.GetNamedItem("BlankScreen");
					if (attr != null) _blankScreen = !("False" == attr.Value);
					attr = attribs.GetNamedItem("RestartAndShutDown");
					if (attr != null) _restartAndShutDown = !("False" == attr.Value);
					attr = attribs.GetNamedItem("ControlAndObserve");
					if (attr != null) _controlAndObserve = !("False" == attr.Value);
					attr = attribs.GetNamedItem("ShowWhenBeingObserved");
					if (attr != null) _showWhenBeingObserved = !("False" == attr.Value);
				}
				ret = true;
			}
			catch (Exception e) {
				ret = false;
			}
			return ret;
		}
		#region AccessMethods
		public bool UserControlFilter { get { return _userControlFilter; } set { _userControlFilter=value; } }
		public int BitDepth { get { return _bitDepth; } set { _bitDepth=value; } }
		public bool OpenApplicationsAndFiles { get { return _openApplicationsAndFiles; } set { _openApplicationsAndFiles=value; } }
		public bool CopyItems { get { return _copyItems; } set { _copyItems=value; } }
		public bool DeleteAndRenameItems { get { return _deleteAndRenameItems; } set { _deleteAndRenameItems=value; } }
		public bool LockKeyboardAndMouse { get { return _lockKeyboardAndMouse; } set { _lockKeyboardAndMouse=value; } }
		public bool BlankScreen { get { return _blankScreen; } set { _blankScreen=value; } }
		public bool RestartAndShutDown { get { return _restartAndShutDown; } set { _restartAndShutDown=value; } }
		public bool ControlAndObserve { get { return _controlAndObserve; } set { _controlAndObserve=value; } }
		public bool ShowWhenBeingObserved { get { return _showWhenBeingObserved; } set { _showWhenBeingObserved=value; } }
		public RC_AgentSecureDataObject.RemoteControlSecurityType SecurityType { get { return _securityType; } set { _securityType = value; } }
		#endregion
	}
	#endregion
	#region MacPatchDataObject
	/// <summary>
	/// Holds the Mac vulnerability scan settings and their schedule, which ScheduleDataObject
	/// writes and reads through WriteScheduleItems and ReadScheduleItems.
	/// </summary>
	public class MacPatchDataObject : ScheduleDataObject {
		#region Private Variables
		private string _AlternateUpdateServer;
		private bool _UseAlternateUpdateServer;
		private string _scanAndRepairBehavior;
		#endregion

		public MacPatchDataObject() {
			tagName = "MacPatch";
			// Replaces the inherited scheduler item with one whose frequency is enabled, of weekly
			// type with value 7, running vulscan.
			SchedulerItem = new CyviVia.ManagementSuite.WinConsole.Tools.Scripts.LocalSchedulerListItem("", "");
			SchedulerItem.FrequencyEnabled = true;
			SchedulerItem.FrequencyValue = 7;
			SchedulerItem.FrequencyType = LocalSchedulerItem.FrequencyTypeEnum.Weekly;
			UseAlternateUpdateServer = false;
			AlternateUpdateServer = "";
			// The backslash kept in the string escapes the space in the path for a shell.
			SchedulerItem.Command = "/Library/Application\\ Support/CyviVia/bin/vulscan";
		}

		public override bool OnOk(XmlDocument settings) {
			bool ret = false;
			if (InitXmlDoc(settings) == false) return ret;
			try {
				// Written as lowercase "true"/"false" because OnLoad compares with Equals("true"),
				// which is case-sensitive.
				AppendAttribute("UseAlternateUpdateServer", UseAlternateUpdateServer ? "true" : "false");
				AppendAttribute("AlternateUpdateServer", AlternateUpdateServer);
				AppendAttribute("ScanAndRepairBehavior", ScanAndRepairBehavior);
				// Schedule attributes go onto the same element before FinalizeXmlDoc.
				WriteScheduleItems();
				FinalizeXmlDoc();
				ret = true;
			}
			catch (Exception e) {
			}

			return ret;
		}
		public override bool OnLoad(XmlDocument settings) {
			bool ret = false;
			try {
				XmlNodeList nodelist = settings.GetElementsByTagName(tagName);
				foreach(XmlNode xmlNode in nodelist) {
					XmlAttributeCollection attributes = xmlNode.Attributes;
					XmlNode node = attributes.GetNamedItem("UseAlternateUpdateServer");
					if (node != null) {
						UseAlternateUpdateServer = node.Value.Equals("true");
					}
					node = attributes.GetNamedItem("AlternateUpdateServer");
					if (node != null) {
						AlternateUpdateServer = node.Value;
					}
					node = attributes.GetNamedItem("ScanAndRepairBehavior");
					if (node != null) {
						ScanAndRepairBehavior = node.Value;
					}
					// Reads schedule settings from the same attribute collection as the fields
					// above.
					ReadScheduleItems(attributes);
				}
				ret = true;
			}
			catch (Exception e) {
			}
			return ret;
		}

		#region AccessMethods
		public string AlternateUpdateServer { get { return _AlternateUpdateServer; } set {_AlternateUpdateServer=value; } }
		public bool UseAlternateUpdateServer { get { return _UseAlternateUpdateServer; } set { _UseAlternateUpdateServer=value; } }
		public string ScanAndRepairBehavior { get { return _scanAndRepairBehavior; } set { _scanAndRepairBehavior = value;}}
		#endregion
	}
	#endregion
	#region MacStartDataObject
	/// <summary>
	/// Holds Mac agent start options: remote control and antivirus switches, user menu visibility,
	/// reboot behavior and a request timeout.
	/// </summary>
	public class MacStartDataObject : ClientConfigDataObject {
		#region Private Variables
		private bool _hideUserMenu;
		private int _requestTimeout;
		private bool _rc;
		private bool _antivirus;
		private bool _antivirusBD = false;
		private string _rebootBehavior;
		#endregion

		/// <summary>
		/// Remote control starts enabled, the antivirus flags disabled and RequestTimeout at 400.
		/// </summary>
		public MacStartDataObject() {
			tagName = "MacStart";
            _rc = true; //Default to be checked
			_hideUserMenu = false;
			_rebootBehavior = "";
			_requestTimeout = 400;
		}

		/// <summary>
		/// Does nothing when Pm is null; otherwise copies RCEnabled to RemoteControlActive and
		/// always sets PortalManagerActive.
		/// </summary>
		public virtual void SetPanelsStatus() {
			if (Pm == null) return;
			Pm.RemoteControlActive = _rc;
            Pm.PortalManagerActive = true;
		}

		public override bool OnOk(XmlDocument settings) {
			bool ret = false;
			if (InitXmlDoc(settings) == false) return false;
       
			try {
				// RCEnabled is saved as "enable" or "disable", and OnLoad treats anything but
				// exactly "enable" as disabled.
				AppendAttribute("RCEnabled", RCEnabled ? "enable" : "disable");
				AppendAttribute("HideUserMenu", HideUserMenu ? "true" : "false");
				AppendAttribute("Antivirus", AntiVirus ? "true" : "false");
				AppendAttribute("BDAntivirusMac", AntiVirusBD ? "true" : "false");
				AppendAttribute("RebootBehavior", RebootBehavior);
				AppendAttribute("RequestTimeout", RequestTimeout.ToString());
				
				FinalizeXmlDoc();

				ret = true;
			}
			catch (Exception e) {
				ret = false;
			}
			return ret;
		}
		public override bool OnLoad(XmlDocument settings) {
			bool ret = false;
			try {
				XmlNodeList configList = settings.GetElementsByTagName(tagName);
				foreach(XmlNode cfgNode in configList) {
					XmlAttributeCollection attribs = cfgNode.Attributes;
					XmlNode attr = attribs.GetNamedItem("RCEnabled");
					if (attr != null) RCEnabled = attr.Value.Equals("enable");
					attr = attribs.GetNamedItem("HideUserMenu");
					if (attr != null) HideUserMenu = attr.Value.Equals("true");
					attr = attribs.GetNamedItem("Antivirus");
					if (attr != null) AntiVirus = attr.Value.Equals("true");
					attr = attribs.GetNamedItem("BDAntivirusMac");
					if (attr != null) AntiVirusBD = attr.Value.Equals("true");
					attr = attribs.GetNamedItem("RebootBehavior");
					// RebootBehavior is saved as it stands but passes through ConvertIDToGuid on
					// load.
					if (attr != null) RebootBehavior = ConvertIDToGuid(attr.Value);
					attr = attribs.GetNamedItem("RequestTimeout");
					// int.Parse throws on non-numeric text, which ends the load with false; this
					// is read last, so the other fields are already set.
					if (attr != null) RequestTimeout = int.Parse(attr.Value);
				}
				ret = true;
			}
			catch (Exception e) {
			}
			return ret;
		}
		#region AccessMethods
		public bool HideUserMenu { get { return _hideUserMenu; } set { _hideUserMenu=value; } }
		public int RequestTimeout { get { return _requestTimeout; } set { _requestTimeout=value; } }
		public bool RCEnabled { get { return _rc; } set { _rc=value; } }
		public bool AntiVirus { get { return _antivirus; } set { _antivirus = value; } }
		public bool AntiVirusBD { get { return _antivirusBD; } set { _antivirusBD = value; } }
		public string RebootBehavior { get { return _rebootBehavior; } set { _rebootBehavior = value; } }
		#endregion
	}
	#endregion
	#region MacAntiVirusDataObject
	/// <summary>
	/// Holds the Mac antivirus behavior and setup package path; the path is looked up under
	/// LDLogonPath when first read while empty.
	/// </summary>
	public class MacAntiVirusDataObject : ScheduleDataObject
	{
		#region Private Variables
		private string _macAVBehavior;
		private bool _includeAVSetupFiles;
		private string _macAVSetupFileRelativePath;
		#endregion

		public MacAntiVirusDataObject()
		{
			// Setting the path to "" leaves the lookup to the first read of
			// MacAVSetupFileRelativePath.
			MacAVBehavior = "";
			IncludeAVSetupFiles = true;
			MacAVSetupFileRelativePath = "";
			tagName = "MacAntiVirus";
			// Adjusts the inherited SchedulerItem to a random delay of one hour.
			SchedulerItem.RandomDelayHours = 1;
			SchedulerItem.RandomDelayChecked = true;
		}

		public override bool OnOk(XmlDocument settings)
		{
			bool ret = false;
			if (InitXmlDoc(settings) == true)
			{
				try
				{
					AppendAttribute("MacAVBehavior", MacAVBehavior);
					AppendAttribute("IncludeAVSetupFiles", IncludeAVSetupFiles ? "true" : "false");
					// Reading the property here may trigger the disk lookup, so the saved path is
					// filled in when a package exists.
					AppendAttribute("MacAVSetupFileRelativePath", MacAVSetupFileRelativePath);

					FinalizeXmlDoc();

					ret = true;
				}
				catch (Exception e)
				{
					ret = false;
				}
			}
			return ret;
		}
		public override bool OnLoad(XmlDocument settings)
		{
			bool ret = false;
			try
			{
				XmlNodeList configList = settings.GetElementsByTagName(tagName);
				foreach(XmlNode cfgNode in configList)
				{
					XmlAttributeCollection attribs = cfgNode.Attributes;
					XmlNode attr = attribs.GetNamedItem("MacAVBehavior");
					if (attr != null)
					{
						MacAVBehavior = attr.Value;
					}
					attr = attribs.GetNamedItem("IncludeAVSetupFiles");
					if (attr != null)
					{
						IncludeAVSetupFiles = attr.Value.Equals("true");
					}
					attr = attribs.GetNamedItem("MacAVSetupFileRelativePath");
					if (attr != null)
					{
						MacAVSetupFileRelativePath = attr.Value;
					}
				}
				ret = true;
			}
			catch (Exception e)
			{
				ret = false;
			}
			return ret;
		}
		/// <summary>
		/// Returns "avclientmac" joined with the name of the first file from GetFiles that ends in
		/// ".zip" (case-sensitive), such as avclientmac\setup.zip; returns "" when the folder is
		/// missing or holds no such file.
		/// </summary>
		public string GetMacAVSetupFileRelativePath()
		{
			string macAvSetupDirAbsPath = System.IO.Path.Combine(CyviVia.ManagementSuite.Data.DB.LDLogonPath, "avclientmac");
			if (System.IO.Directory.Exists(macAvSetupDirAbsPath))
			{
				string[] fileArray = System.IO.Directory.GetFiles(macAvSetupDirAbsPath);

				foreach (string str in fileArray)
				{
					if (str.EndsWith(".zip"))
						return System.IO.Path.Combine("avclientmac", System.IO.Path.GetFileName(str));
				}
			}
			return "";
		}

		#region AccessMethods
		public string MacAVBehavior
		{ 
			get {return _macAVBehavior; }
			set { _macAVBehavior = value; }
		}
		
		public bool IncludeAVSetupFiles 
		{
			get{ return _includeAVSetupFiles; }
			set{ _includeAVSetupFiles = value; }
		}
		
		public string MacAVSetupFileRelativePath
		{
			get
			{
				// An empty result is not remembered as looked up, so while no package exists every
				// read scans the folder again.
				if (_macAVSetupFileRelativePath.Length == 0)
					_macAVSetupFileRelativePath = GetMacAVSetupFileRelativePath();
				return _macAVSetupFileRelativePath;
			}
			set 
			{
				_macAVSetupFileRelativePath=value;
			}
		}
		#endregion
	}
	#endregion

	#region BDAntiVirusMacDataObject
	/// <summary>
	/// Works like MacAntiVirusDataObject, with only the tag name and the AVClientBDMac package
	/// folder changed.
	/// </summary>
	public class BDAntiVirusMacDataObject : ScheduleDataObject
	{
		#region Private Variables
		private string _macAVBehavior;
		private bool _includeAVSetupFiles;
		private string _macAVSetupFileRelativePath;
		#endregion

		public BDAntiVirusMacDataObject()
		{
			MacAVBehavior = "";
			IncludeAVSetupFiles = true;
			MacAVSetupFileRelativePath = "";
			tagName = "BDAntivirusMac";
			SchedulerItem.RandomDelayHours = 1;
			SchedulerItem.RandomDelayChecked = true;
		}

		public override bool OnOk(XmlDocument settings)
		{
			bool ret = false;
			if (InitXmlDoc(settings) == true)
			{
				try
				{
					AppendAttribute("MacAVBehavior", MacAVBehavior);
					AppendAttribute("IncludeAVSetupFiles", IncludeAVSetupFiles ? "true" : "false");
					AppendAttribute("MacAVSetupFileRelativePath", MacAVSetupFileRelativePath);

					FinalizeXmlDoc();

					ret = true;
				}
				catch (Exception e)
				{
					ret = false;
				}
			}
			return ret;
		}
		public override bool OnLoad(XmlDocument settings)
		{
			bool ret = false;
			try
			{
				XmlNodeList configList = settings.GetElementsByTagName(tagName);
				foreach(XmlNode cfgNode in configList)
				{
					XmlAttributeCollection attribs = cfgNode.Attributes;
					XmlNode attr = attribs.GetNamedItem("MacAVBehavior");
					if (attr != null)
					{
						MacAVBehavior = attr.Value;
					}
					attr = attribs.GetNamedItem("IncludeAVSetupFiles");
					if (attr != null)
					{
						IncludeAVSetupFiles = attr.Value.Equals("true");
					}
					attr = attribs.GetNamedItem("MacAVSetupFileRelativePath");
					if (attr != null)
					{
						MacAVSetupFileRelativePath = attr.Value;
					}
				}
				ret = true;
			}
			catch (Exception e)
			{
				ret = false;
			}
			return ret;
		}
		public string GetMacAVSetupFileRelativePath()
		{
			// Returns a path relative to LDLogonPath inside AVClientBDMac, or "" when nothing
			// there ends in ".zip".
			string macAvSetupDirAbsPath = System.IO.Path.Combine(CyviVia.ManagementSuite.Data.DB.LDLogonPath, "AVClientBDMac");
			if (System.IO.Directory.Exists(macAvSetupDirAbsPath))
			{
				string[] fileArray = System.IO.Directory.GetFiles(macAvSetupDirAbsPath);

				foreach (string str in fileArray)
				{
					if (str.EndsWith(".zip"))
						return System.IO.Path.Combine("AVClientBDMac", System.IO.Path.GetFileName(str));
				}
			}
			return "";
		}

		#region AccessMethods
		public string MacAVBehavior
		{ 
			get {return _macAVBehavior; }
			set { _macAVBehavior = value; }
		}
		
		public bool IncludeAVSetupFiles 
		{
			get{ return _includeAVSetupFiles; }
			set{ _includeAVSetupFiles = value; }
		}
		
		public string MacAVSetupFileRelativePath
		{
			get
			{
				// Empty means look again on each read, as in the Mac antivirus object.
				if (_macAVSetupFileRelativePath.Length == 0)
					_macAVSetupFileRelativePath = GetMacAVSetupFileRelativePath();
				return _macAVSetupFileRelativePath;
			}
			set 
			{
				_macAVSetupFileRelativePath=value;
			}
		}
		#endregion
	}
	#endregion
}
