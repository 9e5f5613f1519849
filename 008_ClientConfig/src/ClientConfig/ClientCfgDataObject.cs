/*
 * Provides a base class and Mac-specific subclasses, each of which owns one top-level element of a
 * client configuration's XmlDocument. Saving (OnOk) calls InitXmlDoc to drop existing elements
 * named tagName and start a fresh one. It then adds attributes with AppendAttribute, or one nested
 * child via CreateChild and AppendChild, and finally attaches the element to the document root
 * with FinalizeXmlDoc. Loading (OnLoad) reads the same attributes back from every element with
 * that tag. The XML cursor fields are shared across these calls, so they must run in that order on
 * one instance.
 */
using System;
using System.Diagnostics;
using System.Xml;
using System.Collections;
using System.IO;

using CyviVia.AgentConfig;
using CyviVia.ManagementSuite.PanelObjectInterface;

using CyviVia.ManagementSuite.Data.InvComposite;
using CyviVia.ManagementSuite.Database;
using CyviVia.ManagementSuite.ldConstants;
using CyviVia.ManagementSuite.SimpleMsi;
using CyviVia.ManagementSuite.Data;

namespace ClientConfig
{
    /// <summary>
    /// Holds the per-object XML cursor that the build helpers move. Virtual members default to
    /// doing nothing and reporting success, so a subclass overrides only what it needs.
    /// </summary>
    public class ClientConfigDataObject
    {
        /// <summary>
        /// Remembers the element that was current at CreateChild, so AppendChild can return to it.
        /// It holds one level only.
        /// </summary>
        XmlNode _parent = null;

        XmlDocument _settings;
        /// <summary>
        /// Holds the matches found by the last InitXmlDoc, used while the old elements are removed.
        /// </summary>
        XmlNodeList _list;
        XmlNode _root;
        /// <summary>
        /// The element currently receiving attributes. It is null after a failed InitXmlDoc, which
        /// makes AppendAttribute and FinalizeXmlDoc do nothing.
        /// </summary>
        XmlNode _tag;

        private string _IDAttributeName;
        /// <summary>
        /// Set by subclasses through tagName. It names both the element OnOk writes and the
        /// elements that OnLoad and InitXmlDoc search for.
        /// </summary>
        private string _xmlTagName;
        private ClientCfgPanelManager _pm = null;
        ComponentType _component = ComponentType.None;
        OSType _osType = OSType.Windows;

        public string tagName
        {
            get { return _xmlTagName; }
            set { _xmlTagName = value; }
        }

        public string IDAttributeName
        {
            get { return _IDAttributeName; }
            set { _IDAttributeName = value; }
        }

        public ClientCfgPanelManager Pm
        {
            get { return _pm; }
            set { _pm = value; }
        }

        public ComponentType Component
        {
            get { return _component; }
            set { _component = value; }
        }

        public OSType osType
        {
            get { return _osType; }
            set { _osType = value; }
        }

        /// <summary>
        /// Every derived class will decide which exportable type it uses.
        /// This type is used by ConvertIDToGuid
        /// </summary>
        public virtual Type ExportableType
        {
            // Returning null means ConvertIDToGuid throws for any positive numeric id.
            get { return null; }
        }

        public ClientConfigDataObject()
        {
        }

        public virtual bool OnOk(XmlDocument settings)
        {
            return true;
        }

        public virtual bool OnLoad(XmlDocument settings)
        {
            return true;
        }

        /// <summary>
        /// Called after all panels have been loaded and their OnLoad functions called
        /// Can be used for things such as fixing all URLs in all plugins once all plugins have been loaded
        /// </summary>
        /// <param name="settings">The settings.</param>
        public virtual void OnEverybodyLoaded(XmlDocument settings)
        {

        }

        public virtual bool BuildMsi()
        {
            return true;
        }

        public virtual void SetDefaultValues()
        {
        }

        public virtual bool UpdateIni(string iniFileName)
        {
            return true;
        }

        public virtual bool EnableProduct(INIParser parser, bool componentActive)
        {
            return true;
        }

        public virtual bool GetAgentSetting(out int behaviorType, out string behaviorUID)
        {
            // default to inventory behavior type
            behaviorType = -1;
            // A false result with -1 and an empty UID means this object supplies no agent setting.
            behaviorUID = string.Empty;
            return false;
        }

        /// <summary>
        /// This property is only used for the msi for windows.
        /// Currently we need .NET files for inventory and pki, so set RequiresDotNet to true for those classes.
        /// All other classes should use the base class which returns false here.
        /// </summary>
        public virtual bool RequiresDotNet
        {
            get
            {
                return false;
            }
        }

        /**
         * For derived classes that need to do extra setup when loading
         * a panel. For example, WinReg.cs needs to know what type
         * of OS the client configuration is for. Some derived classes
         * can go through the ClientCfgPanelManager when getting their
         * XmlDocument, others have to get it themselves, thus the pm
         * argument.
         */
        public bool InitXmlDoc(CyviVia.ManagementSuite.PanelObjectInterface.PanelManager pm)
        {
            // A null pm gives false without touching the cursor. Otherwise pm must be a
            // ClientCfgPanelManager; a failed cast lands in the catch, clears _tag and gives
            // false.
            bool retVal = false;

            if (null != pm)
            {
                try
                {
                    retVal = InitXmlDoc( ((ClientCfgPanelManager)pm).settings );
                }
                catch (Exception e)
                {
                    System.Diagnostics.Trace.WriteLine("Exception loading xml from panel manager " + e.Message);
                    _tag = null;
                    retVal = false;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Converts a id from a db to a guid from db
        /// </summary>
        /// <param name="id">In string form due to serialization</param>
        /// <returns></returns>
        protected string ConvertIDToGuid(string id)
        {
            //If this id is just a guid, return it
            int idn;
            // Numeric strings are treated as database ids, and other strings are returned
            // unchanged. For example, "42" loads the ExportableType record with id 42 and returns
            // its Guid, "0" or "-3" returns null, and a guid string comes back as is. int.TryParse
            // fails on null, so null is also returned unchanged.
            if (int.TryParse(id, out idn))
            {
                if (idn <= 0)
                    return null;

                // A missing ExportableType and a missing record both throw rather than return
                // null, so callers see the failure.
                if (ExportableType == null)
                    throw new Exception(String.Format("ExportableType was not overridden for type {0}.  ConvertIDToGuid was called with value {1}.", GetType().ToString(), id));

                Exportable exportable = Exportable.LoadFromDB(ExportableType, idn);
                if (exportable == null)
                    throw new Exception(String.Format("Failed to load type {0} by id {1}", GetType().ToString(), id));

                return exportable.Guid;
            }
            else
                return id;
        }

        public virtual bool InitXmlDoc(XmlDocument settings)
        {
            bool retVal = false;

            try
            {
                // The document is kept for the later CreateChild and AppendAttribute calls, which
                // build their nodes with it.
                _settings = settings;

                _list = settings.GetElementsByTagName(_xmlTagName);

                //According to the MS site, the GetElementsByName() method
                //will return a filled collection that reflects back to the actual nodes 
                //it contains, which is not what we want. Therefore we should remove
                //the nodes we just got, if there are any at all.
                _root = settings.DocumentElement;

                // RemoveChild accepts only direct children of the document element. A deeper match
                // throws, and the catch turns that into false with _tag cleared.
                for (int i = _list.Count - 1; i >= 0; i--)
                {
                    _root.RemoveChild(_list[i]);
                }

                //If I'm getting all it's because it should NOT be there, ie,
                //they want their own element, so we're giving it to them. This
                //prevents errors in AppendChild(), which would never get called if 
                //we didn't start with the correct node.
                _tag = settings.CreateNode(XmlNodeType.Element, _xmlTagName, "");

                // The new element is only created, not attached; nothing reaches the document
                // until FinalizeXmlDoc.
                retVal = true;
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine("Exception loading xml " + e.Message);
                _tag = null;
                retVal = false;
            }

            return retVal;
        }

        /**
         * Create a child under the _tag node. To add part of a piece of xml called
         * <Schedules>
         *     <Scan scheduleLocation="0"
         *           scheduleTime="02:30:00"
         *           scheduleType="1">
         *   </Scan>
         * </Schedules>
         * 
         * You would:
         * 
         *      CreateChild("Scan");
         *      AppendAttribute("scheduleLocation", ScheduleLocation.ToString());
         *      AppendAttribute("scheduleTime",     ScheduleTime);
         *      AppendAttribute("scheduleType",     ScheduleType.ToString());
         *      AppendChild();
         */
        public void CreateChild(string name)
        {
            // Only one level is tracked. A second CreateChild before AppendChild overwrites
            // _parent, so each CreateChild must be closed by AppendChild before the next one.
            _parent = _tag;

            _tag = _settings.CreateNode(XmlNodeType.Element, name, "");
        }

        public void AppendChild()
        {
            try
            {
                // If _parent is null, as when AppendChild runs without a prior CreateChild, the
                // exception is only traced and _tag stays on the unattached child.
                _parent.AppendChild(_tag);

                _tag = _parent;
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine("Exception adding child tag to parent " + e.Message);
            }
        }

        public virtual void AppendAttribute(string Name, string Value)
        {
            try
            {
                // With no current element, the attribute is silently dropped. Appending a name
                // already on the element replaces the earlier attribute, so the last value written
                // wins.
                if (_tag != null)
                {
                    XmlAttribute attr = _settings.CreateAttribute(Name);
                    attr.Value = Value;
                    _tag.Attributes.Append(attr);
                }
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine("Exception adding attribute to tag " + e.Message);
            }
        }

        public virtual void FinalizeXmlDoc()
        {
            if (_tag != null)
            {
                try
                {
                    // Call this once per OnOk, after all attributes and children are in place. A
                    // second call moves the same node rather than adding a copy.
                    _root.AppendChild(_tag);
                }
                catch (Exception e)
                {
                    System.Diagnostics.Trace.WriteLine("Exception adding child to root " + e.Message);
                }
            }
        }

        // license restriction methods should never be used anywhere other
        // than within the client config code, so don't worry about making
        // them visible outside that assembly
        public bool IsLicenseRestricted()
        {
            // All license checks delegate to static ClientConfigPanelObject methods, so every data
            // object sees the same license state.
            return ClientConfigPanelObject.IsLicenseRestricted();
        }

        public bool IsLicenseInventoryOnly()
        {
            return ClientConfigPanelObject.IsLicenseInventoryOnly();
        }

        public bool IsLicenseRCOnly()
        {
            return ClientConfigPanelObject.IsLicenseRCOnly();
        }

        public bool IsLicensePatchOnly()
        {
            return ClientConfigPanelObject.IsLicensePatchOnly();
        }

        public bool IsLicenseRcInvOnly()
        {
            return ClientConfigPanelObject.IsLicenseRcInvOnly();
        }

        public bool IsLicenseRcInvSwdOnly()
        {
            return ClientConfigPanelObject.IsLicenseRcInvSwdOnly();
        }

        public bool IsAppBlockerLicensed()
        {
            return ClientConfigPanelObject.IsAppBlockerLicensed();
        }

        public bool IsTrustedAgentLicensed()
        {
            return ClientConfigPanelObject.IsTrustedAgentLicensed();
        }

        public bool IsBDAntivirusLicensed()
        {
            return ClientConfigPanelObject.IsBDAntivirusLicensed();
        }

        public bool IsWindowsFirewallLicensed()
        {
            return ClientConfigPanelObject.IsWindowsFirewallLicensed();
        }

        public bool IsHIPSLicensed()
        {
            return ClientConfigPanelObject.IsHIPSLicensed();
        }

        public bool IsSecuritySuiteLicensed()
        {
            return ClientConfigPanelObject.IsSecuritySuiteLicensed();
        }

        public bool IsSecurityManagementLicensed()
        {
            return ClientConfigPanelObject.IsSecurityManagementLicensed();
        }

        public bool IsCyviViaFirewallLicensed()
        {
            return ClientConfigPanelObject.IsCyviViaFirewallLicensed();
        }

        public bool IsDeviceControlLicensed()
        {
            return ClientConfigPanelObject.IsDeviceControlLicensed();
        }

        public bool IsSpywareLicensed()
        {
            return ClientConfigPanelObject.IsSpywareLicensed();
        }

        public bool IsPowerManagementLicensed()
        {
            return ClientConfigPanelObject.IsPowerManagementLicensed();
        }

        public bool IsHardwarePasswordManagerLicensed()
        {
            return ClientConfigPanelObject.IsHardwarePasswordManagerLicensed();
        }

        /// <summary>
        /// Remap the guids after we import the client config
        /// This is useful for scheduled tasks, plugins, etc for file paths or URLs
        /// that are different because of the import
        /// This one is virtual because not every panel has guids to remap
        /// </summary>
        internal virtual void RemapGuids()
        {
        }
    }

    #region MacTcpPortDataObject

    /// <summary>
    /// For Mac port page
    /// </summary>
    public class MacTcpPortDataObject : ScheduleDataObject
    {
        private int _port;
        public int Port
        {
            get { return _port; }
            set { _port = value; }
        }

        public MacTcpPortDataObject()
            : base()
        {
            tagName = "MacTcpPort";
            _port = 12176; // default port in app blocker

            // Default schedule: enabled, with frequency value 4 of type DailyHours, running the
            // given command, and IPCheck off.
            SchedulerItem = new CyviVia.ManagementSuite.WinConsole.Tools.Scripts.LocalSchedulerListItem("", "");
            SchedulerItem.FrequencyEnabled = true;
            SchedulerItem.FrequencyValue = 4;
            IPCheck = false;
            SchedulerItem.FrequencyType = CyviVia.ManagementSuite.Data.LocalSchedulerItem.FrequencyTypeEnum.DailyHours;
            SchedulerItem.Command = @"/Library/Application\ Support/CyviVia/bin/ldapm -r";
        }

        public override bool OnOk(XmlDocument settings)
        {
            bool retVal = false;

            // InitXmlDoc first removes any existing MacTcpPort elements, so the element written
            // here replaces them.
            if (!base.InitXmlDoc(settings))
            {
                return false;
            }

            try
            {
                // The port is written as the "port" attribute on the MacTcpPort element, followed
                // by the schedule attributes from WriteScheduleItems; OnLoad reads the same names
                // back.
                AppendAttribute("port", _port.ToString());

                WriteScheduleItems();

                base.FinalizeXmlDoc();
                retVal = true;
            }
            catch (Exception e)
            {
                // Any exception gives false. The element may already be partly built, but it joins
                // the document only if FinalizeXmlDoc ran.
                retVal = false;
            }

            return retVal;
        }

        public override bool OnLoad(XmlDocument settings)
        {
            bool retVal = false;

            try
            {
                // Every MacTcpPort element is read in turn, so with several elements the last
                // one's values win. A missing port attribute keeps the current value, which is
                // 12176 on a new object.
                XmlNodeList list = settings.GetElementsByTagName(tagName);

                foreach (XmlNode node in list)
                {
                    XmlAttributeCollection attrCollection = node.Attributes;

                    XmlNode attr = attrCollection.GetNamedItem("port");
                    // A non-numeric port throws, so OnLoad returns false and that element's
                    // schedule is not read. Values from earlier elements stay applied.
                    if (attr != null)
                        _port = System.Convert.ToInt32(attr.Value);

                    ReadScheduleItems(attrCollection);
                }

                retVal = true;
            }
            catch (Exception e)
            {
                retVal = false;
            }

            return retVal;
        }
    }

	#endregion //MacTcpPortDataObject


	#region MacAppleBaseAgentDataObject

	/// <summary>
	/// For Mac Agent page
	/// </summary>
	public class MacAppleBaseAgentDataObject : ScheduleDataObject
	{
        private bool _scanToServer;
        public bool ScanToServer
        {
            get { return _scanToServer; }
            set { _scanToServer = value; }
        }

        private bool _scanToFile;
        public bool ScanToFile
        {
            get { return _scanToFile; }
            set { _scanToFile = value; }
        }

        private string _scanFileURL;
        public string ScanFileURL
        {
            get { return _scanFileURL; }
            set { _scanFileURL = value; }
        }

        private bool _forceSoftwareScan;
        public bool ForceSoftwareScan
        {
            get { return _forceSoftwareScan; }
            set { _forceSoftwareScan = value; }
        }

        private bool _scanOnlyApplicationsFolder;
        public bool ScanOnlyApplicationsFolder
        {
            get { return _scanOnlyApplicationsFolder; }
            set { _scanOnlyApplicationsFolder = value; }
        }

        public struct AppleBaseAgentOption
        {
            public string Name;
            public bool   Value;
            public AppleBaseAgentOption(string newName, bool newValue)
            {
                Name  = newName;
                Value = newValue;
            }
        }

        /// <summary>
        /// Each entry becomes one attribute named through XmlConvert.EncodeName, so names with
        /// spaces are escaped. For example, "Drivers and Plug-ins" becomes
        /// Drivers_x0020_and_x0020_Plug-ins, and OnLoad encodes the same way to find it. These
        /// arrays are instance fields, so every new object starts with all options true.
        /// </summary>
        public AppleBaseAgentOption[] AppleBaseAgentHardwareOptions =
        {
            new AppleBaseAgentOption("Bluetooth", true),
            new AppleBaseAgentOption("CPUs"     , true),
            new AppleBaseAgentOption("FireWire" , true),
            new AppleBaseAgentOption("Keyboard" , true),
            new AppleBaseAgentOption("Monitors" , true),
            new AppleBaseAgentOption("Network"  , true),
            new AppleBaseAgentOption("PCI"      , true),
            new AppleBaseAgentOption("System"   , true),
            new AppleBaseAgentOption("USB"      , true),
            new AppleBaseAgentOption("Volumes"  , true),
            new AppleBaseAgentOption("Battery"  , true)
        };

        /// <summary>
        /// OnLoad overwrites Value in place. This works because the array holds structs that are
        /// read and written by index.
        /// </summary>
        public AppleBaseAgentOption[] AppleBaseAgentSoftwareOptions =
        {
            new AppleBaseAgentOption("Applications"       , true),
            new AppleBaseAgentOption("Drivers and Plug-ins" , true),
            new AppleBaseAgentOption("Fonts"              , true),
            new AppleBaseAgentOption("Multimedia Files"   , true),
            new AppleBaseAgentOption("Scan Extensions"    , true)
        };

		public MacAppleBaseAgentDataObject() 
            : base()
		{
			tagName              = "MacAppleBaseAgent";

			ScanToServer         = true;  // always send inventory to the server

            // Default schedule: enabled, with frequency value 1 of type Daily, running the ldiscan
            // command, and IPCheck on.
            SchedulerItem = new CyviVia.ManagementSuite.WinConsole.Tools.Scripts.LocalSchedulerListItem("", "");
            SchedulerItem.FrequencyEnabled = true;
            SchedulerItem.FrequencyValue = 1;
            SchedulerItem.FrequencyType = CyviVia.ManagementSuite.Data.LocalSchedulerItem.FrequencyTypeEnum.Daily;
            SchedulerItem.Command = @"/Library/Application\ Support/CyviVia/bin/ldiscan";
            IPCheck = true;
		}

		public override bool OnOk(XmlDocument settings)
		{
			bool retVal = false;

			if (!base.InitXmlDoc (settings))
			{
				return false;
			}

			try
			{
                // Attribute names here must match those looked up in OnLoad. Bools are written
                // with bool.ToString, which gives "True" or "False".
                AppendAttribute("ScanToServer",    ScanToServer.ToString());
			    AppendAttribute("ScanToFile",            ScanToFile.ToString());
                AppendAttribute("ScanFileURL",           ScanFileURL);
                AppendAttribute("ForceSoftwareScan",     ForceSoftwareScan.ToString());
                AppendAttribute("ScanOnlyApplicationsFolder", ScanOnlyApplicationsFolder.ToString());

                // Hardware options, then software options, follow as one attribute each on the
                // same element.
                int i = 0;
                for (; i < this.AppleBaseAgentHardwareOptions.Length; i++)
                {
                    AppendAttribute(XmlConvert.EncodeName(this.AppleBaseAgentHardwareOptions[i].Name), this.AppleBaseAgentHardwareOptions[i].Value.ToString());
                }

                for (i = 0; i < this.AppleBaseAgentSoftwareOptions.Length; i++)
                {
                    AppendAttribute(XmlConvert.EncodeName(this.AppleBaseAgentSoftwareOptions[i].Name), this.AppleBaseAgentSoftwareOptions[i].Value.ToString());
                }

				WriteScheduleItems();

				base.FinalizeXmlDoc();
				retVal = true;
			}
			catch ( Exception e )
			{
				retVal = false;
			}

			return retVal;
		}

        public override bool OnLoad(XmlDocument settings)
		{
			bool retVal = false;

			try
			{
				XmlNodeList list = settings.GetElementsByTagName(tagName);

				foreach (XmlNode node in list)
				{
					XmlAttributeCollection attrCollection = node.Attributes;

					XmlNode attr = attrCollection.GetNamedItem("ScanToServer");
					// Only the exact text "False" reads as false; any other value, including
					// "false" or "0", reads as true. The same rule applies to every flag below,
					// and a missing attribute keeps the current value.
					if (attr!= null)
						ScanToServer = ("False" == attr.Value) ? false : true;

                    attr = attrCollection.GetNamedItem("ScanToFile");
                    if (attr != null)
                        ScanToFile = ("False" == attr.Value) ? false : true;

                    attr = attrCollection.GetNamedItem("ScanFileURL");
                    if (attr != null)
                        ScanFileURL = attr.Value;

                    int i = 0;
                    for (; i < this.AppleBaseAgentHardwareOptions.Length; i++)
                    {
                        // The lookup uses the encoded name written by OnOk, and an option absent
                        // from the XML keeps its current value.
                        attr = attrCollection.GetNamedItem(XmlConvert.EncodeName(this.AppleBaseAgentHardwareOptions[i].Name));
                        if (attr != null)
                            AppleBaseAgentHardwareOptions[i].Value = ("False" == attr.Value) ? false : true;
                    }

                    for (i = 0; i < this.AppleBaseAgentSoftwareOptions.Length; i++)
                    {
                        attr = attrCollection.GetNamedItem(XmlConvert.EncodeName(this.AppleBaseAgentSoftwareOptions[i].Name));
                        if (attr != null)
                            AppleBaseAgentSoftwareOptions[i].Value = ("False" == attr.Value) ? false : true;
                    }

                    attr = attrCollection.GetNamedItem("ForceSoftwareScan");
                    if (attr != null)
                        ForceSoftwareScan = ("False" == attr.Value) ? false : true;


                    attr = attrCollection.GetNamedItem("ScanOnlyApplicationsFolder");
                    if (attr != null)
                        ScanOnlyApplicationsFolder = ("False" == attr.Value) ? false : true;
                    
                    // Schedule attributes come from the same element, after the scan settings.
                    ReadScheduleItems(attrCollection);
				}

				retVal = true;
			}
			catch ( Exception e )
			{
				retVal = false;
			}

			return retVal;
		}
	}
    #endregion //MacAppleBaseAgentDataObject

    public class MacLtaDataObject : ClientConfigDataObject
    {
        private string      _path;
        /// <summary>
        /// Maps file names to include flags. AddLTAFile adds or updates an entry, so each name
        /// appears once.
        /// </summary>
        private Hashtable   _ltaFiles = new Hashtable();
        private bool        _installLTA = false;

        public string Path
        {
            get { return _path; }
            set { _path = value; }
        }

        public Hashtable LTAFiles
        {
            get { return _ltaFiles; }
        }

        public bool InstallLTA
        {
            get { return _installLTA; }
            set { _installLTA = value; }
        }

        public MacLtaDataObject()
        {
            tagName = "MacLta";
            _installLTA = false;
        }

        public void ClearLtaList()
        {
            _ltaFiles.Clear();
        }

        public bool AddLTAFile(string fileName, bool addFile)
        {
            bool retVal = false;

            try
            {
                // Checking Contains before assigning keeps Hashtable.Add from throwing on a
                // duplicate key. For example, adding "a" with true and then "a" with false leaves
                // one entry set to false. A null fileName throws, and the empty catch turns that
                // into false.
                if (_ltaFiles.Contains(fileName))
                {
                    _ltaFiles[  fileName ] = addFile;
                }
                else
                {
                    _ltaFiles.Add( fileName, addFile );
                }

                retVal = true;
            }
            catch (Exception e)
            {
            }

            return retVal;
        }

        public override bool OnOk(XmlDocument settings)
        {
            bool retVal = false;

            if (!base.InitXmlDoc(settings))
            {
                return false;
            }

            try
            {
                // The install flag sits on a LTAFiles child of the MacLta element rather than on
                // MacLta itself. CreateChild and AppendChild bracket it, so _tag returns to MacLta
                // before FinalizeXmlDoc.
                CreateChild("LTAFiles");
                
                // EncodeName leaves this plain name unchanged, so the attribute written is
                // INSTALLLTA.
                string s = XmlConvert.EncodeName("INSTALLLTA" );

                AppendAttribute( s, _installLTA.ToString() );
                
                AppendChild();

                base.FinalizeXmlDoc();
                retVal = true;
            }
            catch ( Exception e )
            {
                retVal = false;
            }

            return retVal;
        }

        public override bool OnLoad(XmlDocument settings)
        {
            bool retVal = false;

            try
            {
                XmlNodeList list = settings.GetElementsByTagName(tagName);

                foreach (XmlNode node in list)
                {
                    XmlAttributeCollection attrCollection = node.Attributes;

                    // Only LTAFiles children are examined; all other children are skipped.
                    for (int i = 0; i < node.ChildNodes.Count; i++)
                    {
                        if (!node.ChildNodes[i].Name.Equals("LTAFiles"))
                            continue;

                        XmlNode  attrib       = node.ChildNodes[i];
                        XmlAttributeCollection attrCollect = attrib.Attributes;

                        // Every attribute on LTAFiles sets _installLTA, not just INSTALLLTA, so
                        // the last attribute wins. Only the exact text "True" gives true, the
                        // reverse of the "False" rule in the other OnLoad methods.
                        foreach (XmlAttribute att in attrCollect)
                        {
                            attrib = (System.Xml.XmlNode)att;
                            if (attrib != null)
                            {
                                if ( attrib.Value == "True" )
                                   _installLTA = true ;
                                else
                                   _installLTA = false;
                            }
                        }
                    }
                }

                retVal = true;
            }
            catch ( Exception e )
            {
                retVal = false;
            }

            return retVal;
        }
    }
}
