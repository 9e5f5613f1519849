/*
 * Sets up the client configuration panel manager for Windows Embedded agents. The base constructor
 * runs first. The body then records the OS type on EConfig and replaces _dataObjects with a fixed
 * array of data objects. That array holds the inherited ones plus the maintenance window object
 * declared here. Each data object is then pointed back at this manager through Pm. Six component
 * flags are overridden so that any assignment stores false in componentState.
 */
using System.Windows.Forms;
using CyviVia.ManagementSuite.Database;
using CyviVia.ManagementSuite.Diagnostics;
using PanelObjectInterface;
using CyviVia.ManagementSuite.WinConsole;
using CyviVia.ManagementSuite.Data;
using AlertBiz;

namespace ClientConfig
{
    public class WinEmbeddedClientCfgPanelManager : ClientCfgPanelManager
    {
        /// <summary>
        /// C# runs field initializers before any constructor code, so this object already exists
        /// when it is placed in the array below.
        /// </summary>
        public MaintenanceWindowDataObject maintenanceWindowDataObject = new MaintenanceWindowDataObject();

        public WinEmbeddedClientCfgPanelManager() : base()
        {
            EConfig.OSType = OSType.WinEmbedded;
            // Drops whatever list _dataObjects held before the replacement array is assigned
            // further down.
            _dataObjects = null;

            // Every entry except maintenanceWindowDataObject is a field inherited from
            // ClientCfgPanelManager. This array alone decides which data objects this manager
            // holds.
            ClientConfigDataObject[] dataObjects = new ClientConfigDataObject[]{
                                                 this.startDataObject,
                                                this.powerManagementDataObject,
                                                this.rebootOptionsDataObject,
                                                this.appHealingListDataObject,
                                                this.rc_AgentSecureDataObject,
                                                this.indicatorDataObject,
                                                this.whatToAllowDataObject,
                                                this.swdSettingsDataObject,
                                                this.clientConnectivityDataObject,
							                    this.customDataFormDataObject,
                                                this.customFormSentDataObject,
                                                this.distAndPatchDataObject,
                                                this.inventorySettingsDataObject,
                                                this.bdAntivirusDataObject,
                                                this.firewallDataObject,
                                                this.customVariablesSettingsDataObject,
                                                this.realtimeinventoryDataObject,
                                                this.agentWatcherDataObject,
                                                this.radiusDataObject,
                                                this.eventingDataObject,
                                                this.epsDataObject,
                                                this.tenantDataObject,
                                                this.maintenanceWindowDataObject,
                                                this.otherSecurityDataObject
            };

            _dataObjects = dataObjects;

            // Gives each data object a back-reference to this manager, so they all share the one
            // instance.
            foreach (ClientConfigDataObject dataObject in _dataObjects)
            {
                dataObject.Pm = this;
            }
        }

        /// <summary>
        /// These setters ignore the incoming value and always write false into componentState. No
        /// assignment can turn these components on for this manager.
        /// </summary>
        override public bool CustomDataFormsActive { set { componentState[(int)DataNodes.DataForms] = false; } }
        override public bool EndpointSecurityActive { set { componentState[(int)DataNodes.EndPointSecurity] = false; } }
        override public bool XddActive { set { componentState[(int)DataNodes.XDD] = false; } }
        override public bool PowerManagementActive { set { componentState[(int)DataNodes.PowerManagement] = false; } }
        override public bool TenantPanelActive { set { componentState[(int)DataNodes.Tenant] = false; } }
        override public bool PortalManagerActive { set { componentState[(int)DataNodes.GSPolicyManagement] = false; } }
    }
}
