/*
 * Records whether a tenant applies to the client and which tenant is selected, and saves the
 * enable switch in the TenantPanel element. For the installer, it writes the selected tenant's
 * unique id to the client's Tenant registry key. The selection is read through SelectedTenant,
 * whose getter drops it whenever tenants are disabled. In that case SelectedTenantUid reports an
 * empty string and SelectedTenantID reports null.
 */
using System;
using System.Xml;
using System.Diagnostics;
using System.Windows.Forms;
using System.Resources;
using System.Reflection;

using CyviVia.ManagementSuite.Diagnostics;
using CyviVia.ManagementSuite.KeyValue;
using CyviVia.ManagementSuite.UserManagement;

namespace ClientConfig
{
	/// <summary>
	/// DataManager class for Tenant WinClient Component
	/// </summary>
	public class TenantDataObject : ClientConfigDataObject
	{
		#region Private Members				

        private bool _enableTenant = false;
        private Tenant _selectedTenant = null;
        private ResourceManager _resources = new ResourceManager("PanelManager.Resource1", Assembly.GetExecutingAssembly());
        
		#endregion

		#region Public Properties

        public string SelectedTenantUid
        {
            get 
            {
                if (SelectedTenant == null)
                    return string.Empty;
                else
                    return SelectedTenant.UniqueId;
            }
        }

        public bool EnableTenant
        {
            get { return _enableTenant; }
            set { _enableTenant = value; }
        }

        /// <summary>
        /// It is probably easiest to just rely on this and the ID and do not hit tenant that many
        /// times in the Data class.
        /// </summary>
        public Tenant SelectedTenant
        {
            get 
            {
                // The clearing is permanent: turning EnableTenant back on does not restore the
                // earlier tenant, which must then be selected again.
                if ( !EnableTenant ) _selectedTenant = null;   // Effectively turns a tenant off
                return _selectedTenant; 
            }

            set { _selectedTenant = value; }
        }

        public int? SelectedTenantID
        {
            get
            {
                if (SelectedTenant == null)
                    return null;
                else
                    return SelectedTenant.ID;
            }
            set
            {
                // Null, zero and negative ids clear the selection. Any other id, such as 7,
                // creates new Tenant(7). While EnableTenant is false, the stored tenant is dropped
                // on the next read.
                if (value == null || value <= 0)
                    SelectedTenant = null;
                else
                    SelectedTenant = new Tenant(value.Value);
            }
        }
        
		#endregion

		#region Constructors

		public TenantDataObject() 
		{
			tagName = "TenantPanel";
			IDAttributeName = "SelectedTenantName";
		}
		
		#endregion
		#region Public Methods

		public override bool OnOk(System.Xml.XmlDocument settings)
		{
			bool retVal = false;

			if(!InitXmlDoc(settings))
			{
				return false;
			} 
			try
			{
                // Only the switch is saved, not the selected tenant.
                AppendAttribute("EnableTenant", EnableTenant.ToString());

				FinalizeXmlDoc();
				retVal = true;
			}
			catch (Exception ex) 
			{
				RollingLog.Log("Exception in OnOk(): " + ex.StackTrace);
				retVal = false;
			}
			
			return retVal;
		}

		public override bool OnLoad(System.Xml.XmlDocument settings)
		{
			try
			{
				XmlNodeList nodes = settings.GetElementsByTagName(tagName);

				foreach (XmlNode node in nodes)
				{
					XmlAttributeCollection attributes = node.Attributes;

					attributes = node.Attributes;
					// A missing EnableTenant keeps the current value. Text that Convert.ToBoolean
					// cannot parse is logged and makes the method return false.
					XmlNode nodeSelectedTenantName = attributes.GetNamedItem("EnableTenant");
					if (nodeSelectedTenantName != null)
					{
                        EnableTenant = Convert.ToBoolean(nodeSelectedTenantName.Value);
					}
				}
			}
			catch (Exception ex ) 
			{
				RollingLog.Log( "Exception in OnLoad(): " + ex.StackTrace );
				return false;
			}
			
			return true;
		}
		public override bool BuildMsi()
		{
			bool retVal = false;

			try 
			{
				if (Pm.msiApi != null)
				{
					// When tenants are enabled but none is selected, SelectedTenantUid is an empty
					// string, and that empty value is still written.
					if (EnableTenant)
						Pm.msiApi.AddRegistryValue(@"SOFTWARE\CyviVia\ManagementSuite\WinClient\Tenant", "TenantUID", SelectedTenantUid);
				}

				retVal = true;
			}
			catch (Exception ex)
			{
				retVal = false;
				RollingLog.Log("Exception writing tenant uid to msi: {0}", ex.Message);
			}

			return retVal;
		}

		#endregion
	}
}
