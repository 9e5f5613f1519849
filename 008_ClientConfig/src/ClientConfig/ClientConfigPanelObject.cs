/*
 * Base class for the agent configuration panels. It enables or disables a panel's controls based
 * on the component the panel represents and any prerequisites. It also gives subclasses a small
 * builder for their part of the settings document held by the panel manager: InitXmlDoc removes
 * the old element and starts a new one, AppendAttribute and the CreateChild/AppendChild pair fill
 * it, and FinalizeXmlDoc attaches it to the root. Static helpers check licences through one lazily
 * created licence manager and read the console language from the registry.
 */
using System;
using System.Xml;
using System.Diagnostics;

using CyviVia.ManagementSuite.PanelObjectInterface;
using CyviVia.AgentConfig.ConfigSettings;
using CyviVia.ManagementSuite.Database;

namespace ClientConfig
{
	/// <summary>
	/// Summary description for ClientConfigPanelObject.
	/// </summary>
	public class ClientConfigPanelObject : PanelObject
	{
		/// <summary>
		/// This document is shared with the panel manager and is picked up by InitXmlDoc, so the
		/// builder methods below need InitXmlDoc to have succeeded first.
		/// </summary>
		private XmlDocument settings;
		private string xmlTagName;
        private XmlNodeList list;
        private XmlNode root;
        /// <summary>
        /// The element currently receiving attributes: the panel's own element, or a child while
        /// CreateChild is open. It is null after a failed InitXmlDoc, which turns AppendAttribute
        /// and FinalizeXmlDoc into no-ops.
        /// </summary>
        private XmlNode tag;
		private ComponentType _component;
        /// <summary>
        /// Static and created on first use, so every panel and every licence check share one
        /// manager for the life of the process.
        /// </summary>
        private static LicenseManager _licenseManager;
                
		public string tagName
		{
			get { return xmlTagName; }
			set { xmlTagName = value; } 
		}

		public ComponentType component
		{
			get { return _component; }
			set { _component = value; }
		}

		/// <summary>
		/// Holds the enclosing element while a child is open. Only one level is kept, so a child
		/// cannot be opened inside another child.
		/// </summary>
		XmlNode parent = null;	

		/// <summary>
		/// Initializes a new instance of the <see cref="ClientConfigPanelObject"/> class.
		/// </summary>
		public ClientConfigPanelObject()
		{
			xmlTagName = "";
			_component = ComponentType.None;
		}

		/// <summary>
		/// This method isolated in this method to make it easier for sub-classes to override just this method 
		/// and no other methods. This method is meant to assist those agent configuration tabs that have requirements
		/// on having other components active in order to enable the current tab in the svag.
		/// </summary>
		/// <returns>True if all required prerequisite components are active. Does NOT check if the
		/// current component (the one associated with the tab being enabled/disabled) is active or not.</returns>
		protected virtual bool PreReqComponentsActive ()
		{
			return true;
		}

		/// <summary>
		/// Determines whether [is component type enabled].
		/// </summary>
		/// <value><c>true</c> if [is component type enabled]; otherwise, <c>false</c>.</value>
		protected bool ComponentTypeEnabled
		{
			// Casts the panel manager to ClientCfgPanelManager; a manager of any other type throws
			// InvalidCastException.
			get{return ((ClientCfgPanelManager)PanelManager).IsComponentActive(_component);}
		}
		
		/// <summary>
		/// This method is responsible for calling the base class ShowPanel panel object implementation
		/// which assumes that it is really responsible for enabling or disabling the panel controls.
		/// However, this class introduces a new level of indirection whereby the common class ShowPanel
		///  implementation has the responsibility for enabling or disabling the controls because it now
		/// relies on the sub-classes to implement the new virtual methods EnableControls and DisableControls
		/// as needed.
		/// </summary>
		public override void ShowPanel()
		{
			// Without a panel manager, neither EnableControls nor DisableControls runs, so the
			// panel is shown with its controls in their current state.
			if (PanelManager != null)
			{				
				// Controls are enabled only when the prerequisites and this panel's own component
				// are both active. Prerequisites are checked first, so the component check is
				// skipped when they fail.
				if ( PreReqComponentsActive() && ComponentTypeEnabled )				
					EnableControls();				
				else				
					DisableControls();									
				
				Show();
			}
			else
				Show();
		}

		/// <summary>
		/// The default accepts every panel with an empty message; panels that need checks override
		/// it.
		/// </summary>
		public virtual bool ValidatePanel(out string errorMsg)
		{
			errorMsg = "";
			return true;
		} // ValidatePanel

		public bool InitXmlDoc(CyviVia.ManagementSuite.PanelObjectInterface.PanelManager pm)
		{
			bool result = false;
			// A null manager fails before the document is touched, leaving settings, root and tag
			// as they were.
			if(pm == null)
				return result;

			try
			{				
				// A manager of another type throws here, and the catch below clears tag.
				settings = ((ClientCfgPanelManager)pm).settings;
                // Earlier elements with this tag are found anywhere in the document and removed
                // from the root, so a save replaces the panel's element rather than duplicating
                // it. RemoveChild throws if a match is not a direct child of the root, and that
                // ends here as false.
                list = settings.GetElementsByTagName(xmlTagName);

                root = settings.DocumentElement;

                for (int index = list.Count - 1; index >= 0; index--)
                {
                    root.RemoveChild(list[index]);
                }
				// The new element is created detached and joins the document only in
				// FinalizeXmlDoc.
				tag = settings.CreateNode(XmlNodeType.Element, xmlTagName, "");
				result = true;
			}
			catch(Exception ex)
			{
				Trace.WriteLine("Exception loading xml " + ex.Message);
				// Clearing tag makes later AppendAttribute and FinalizeXmlDoc calls do nothing
				// after this failed attempt.
				tag = null;
				result = false;
			}
			return result;
		}	

		public void CreateChild(string name)
		{
			// Opens a child: the current element is kept in parent, and new attributes go to the
			// child until AppendChild is called.
			parent = tag;
			tag = settings.CreateNode(XmlNodeType.Element, name, "");
		} // CreateChild

		public void AppendChild()
		{
			try
			{				
				// Attaches the child and makes the parent current again. Calling this before any
				// CreateChild leaves parent null, and the resulting exception is only traced.
				parent.AppendChild(tag);
				tag = parent;
			}
			catch(Exception ex)
			{
				Trace.WriteLine("Exception adding child tag to parent " + ex.Message);				
			}
		} // AppendChild

		public void AppendAttribute(string Name, string Value)
		{
			try
			{
				// Skips without notice when no element is current. An attribute name that is not a
				// valid XML name throws from CreateAttribute and is only traced.
				if(tag != null)
				{
					XmlAttribute attr = settings.CreateAttribute(Name);
					attr.Value = Value;
					tag.Attributes.Append(attr);								
				}					
			}
			catch(Exception ex)
			{
				Trace.WriteLine("Exception adding attribute to tag " + ex.Message);
			}
		} // AppendAttribute
        
		public void FinalizeXmlDoc()
		{
			if(tag != null)
			{
				try
				{
					// Appends to the document root captured by InitXmlDoc. Errors are traced, not
					// returned, so callers cannot tell whether the element was attached.
					root.AppendChild(tag);
				}
				catch(Exception ex)
				{
					Trace.WriteLine("Exception adding child to root " + ex.Message);
				}
			}
		} // FinalizeXmlDoc
        
        /// <summary>
        /// Opens the licence manager for the core named in the database cache the first time any
        /// licence check needs it.
        /// </summary>
        private static LicenseManager GetLicenseManager()
        {
            if (_licenseManager == null)
            {
                _licenseManager = new CyviVia.ManagementSuite.Database.LicenseManager(CyviVia.ManagementSuite.Database.DBCache.db.CoreName);                
            }
            return _licenseManager;
        }

        public static bool IsLicenseRestricted()
        {
            try
            {
                LicenseManager lm = GetLicenseManager();

                // True for any of the five restricted licence modes; if the restriction cannot be
                // read, the licence counts as unrestricted.
                return (lm.Restrictions == "INVENTORY_ONLY" || lm.Restrictions == "PATCH_ONLY" ||
                    lm.Restrictions == "REMOTECONTROL_ONLY" || lm.Restrictions == "RC_INV_ONLY" || lm.Restrictions == "RC_INV_SWD_ONLY");
            }
            catch { return false; }
        }

        public static bool IsLicenseInventoryOnly()
        {
            try
            {
                LicenseManager lm = GetLicenseManager();

                return (lm.Restrictions == "INVENTORY_ONLY");
            }
            catch { return false; }
        }

        public static bool IsLicenseRCOnly()
        {
            try
            {
                LicenseManager lm = GetLicenseManager();

                return (lm.Restrictions == "REMOTECONTROL_ONLY");
            }
            catch { return false; }
        }

        public static bool IsLicenseRcInvOnly()
        {
            try
            {
                LicenseManager lm = GetLicenseManager();

                return (lm.Restrictions == "RC_INV_ONLY");
            }
            catch { return false; }
        }

        public static bool IsLicenseRcInvSwdOnly()
        {
            try
            {
                LicenseManager lm = GetLicenseManager();

                return (lm.Restrictions == "RC_INV_SWD_ONLY");
            }
            catch { return false; }
        }

        /// <summary>
        /// Feature checks take the opposite default to the restriction checks: if the licence
        /// cannot be read, the feature is treated as licensed.
        /// </summary>
        public static bool IsSpywareLicensed()
        {
            try
            {
                LicenseManager lm = GetLicenseManager();
                License license = lm.GetLicense("Spyware", lm.CurrentDatabaseDLLVersion);
                return license.IsAuthorized;
            }
            catch { return true; }
        }

        public static bool IsAppBlockerLicensed()
        {
            try
            {
                LicenseManager lm = GetLicenseManager();
                License blockerLicense = lm.GetLicense("ApplicationBlocker", lm.CurrentDatabaseDLLVersion);
                License slmLicense = lm.GetLicense("SLM", lm.CurrentDatabaseDLLVersion);
                // Either an application blocker licence or an SLM licence is enough to return
                // true.
                return blockerLicense.IsAuthorized || slmLicense.IsAuthorized;
            }
            catch { return true; }
        }

        public static bool IsTrustedAgentLicensed()
        {
            try
            {
                LicenseManager lm = GetLicenseManager();
                License license = lm.GetLicense("TrustedAccess", lm.CurrentDatabaseDLLVersion);
                return license.IsAuthorized;
            }
            catch { return true; }
        }

        public static bool IsBDAntivirusLicensed()
        {
            try
            {
                LicenseManager lm = GetLicenseManager();
                License license = lm.GetLicense("CyviViaAV", lm.CurrentDatabaseDLLVersion);
                return license.IsAuthorized;
            }
            catch { return true; }
        }

        public static bool IsWindowsFirewallLicensed()
        {
            try
            {
                LicenseManager lm = GetLicenseManager();
                License license = lm.GetLicense("WindowsFirewall", lm.CurrentDatabaseDLLVersion);
                return license.IsAuthorized;
            }
            catch { return true; }
        }

        public static bool IsHIPSLicensed()
        {
            try
            {
                LicenseManager lm = GetLicenseManager();
                License license = lm.GetLicense("HIPS", lm.CurrentDatabaseDLLVersion);
                return license.IsAuthorized;
            }
            catch { return true; }
        }

        public static bool IsMonitoringLicensed()
        {
            try
            {
                LicenseManager lm = GetLicenseManager();
                License license = lm.GetLicense("Monitoring", lm.CurrentDatabaseDLLVersion);
                return license.IsAuthorized;
            }
            catch { return true; }
        }

        public static bool IsSecuritySuiteLicensed()
        {
            try
            {
                LicenseManager lm = GetLicenseManager();
                License license = lm.GetLicense("Security Subscription", lm.CurrentDatabaseDLLVersion); 
                return license.IsAuthorized;
            }
            catch { return true; }
        }              
        
        public static bool IsLicensePatchOnly()
        {
            try
            {
                LicenseManager lm = GetLicenseManager();

                return (lm.Restrictions == "PATCH_ONLY");
            }
            catch { return false; }
        }

        /// <summary>
        /// This check and the ones after it look up the licence for the current product version,
        /// while the earlier feature checks use the database DLL version.
        /// </summary>
        public static bool IsSecurityManagementLicensed()
        {
            try
            {
                LicenseManager lm = GetLicenseManager();
                License license = lm.GetLicense("Security Management", lm.CurrentProductVersion);
                return license.IsAuthorized;
            }
            catch { return true; }
        }

        public static bool IsCyviViaFirewallLicensed()
        {
            try
            {
                LicenseManager lm = GetLicenseManager();
                License license = lm.GetLicense("CyviViaFirewall", lm.CurrentProductVersion);
                return license.IsAuthorized;
            }
            catch { return true; }
        }

        public static bool IsDeviceControlLicensed()
        {
            try
            {
                LicenseManager lm = GetLicenseManager();
                License license = lm.GetLicense("DeviceControl", lm.CurrentProductVersion);
                return license.IsAuthorized;
            }
            catch { return true; }
        }

        public static bool IsPowerManagementLicensed()
        {
            try
            {
                LicenseManager lm = GetLicenseManager();
                License license = lm.GetLicense("PowerManagement", lm.CurrentProductVersion);
                return license.IsAuthorized;
            }
            catch { return true; }
        }

        public static bool IsHardwarePasswordManagerLicensed()
        {
            try
            {
                LicenseManager lm = GetLicenseManager();
                License license = lm.GetLicense("CentrallyManagedClientPasswords", lm.CurrentProductVersion);
                return license.IsAuthorized;
            }
            catch { return true; }
        }


        public static String GetCurrentLanguageSetting()
        {
            // OpenSubKey returns null when the key is missing, and then no language is stored.
            Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\Cyvivia\\ManagementSuite");
            if (rk == null)
                return null;
            Object langObj = rk.GetValue("CurrentLanguage");
            rk.Close();
            // Returns null when the value is absent; otherwise returns the stored value as text.
            return (null != langObj) ? langObj.ToString() : null;
        }

		/// <summary>
		/// Layout setup that only sets the control's name.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();

			this.Name = "ClientConfigPanelObject";

			this.ResumeLayout(false);

		}

    }
} // namespace ClientConfig
