/*
 * Makes sure every client OS type has a default agent configuration, and opens existing
 * configurations in the property-sheet dialog. EnsureDefaultConfigsExist runs
 * CreateDefaultConfigurations, which first asks EAgentBehavior for default behaviors and then
 * walks each OSType. Types that already have a default are skipped, and the rest go to a per-OS
 * builder. Each builder fetches a panel manager for the OS, names the configuration and derives
 * its ID from that name, then loads it and marks it as the default owned by user 1. It is saved
 * through a property sheet loaded from the XML file that GetClientConfigXml picks for the OS.
 */
using System;
using System.Windows.Forms;

using CyviVia.ManagementSuite.Data;
using CyviVia.ManagementSuite.Diagnostics;
using CyviVia.ManagementSuite.ldPropertySheet;

namespace ClientConfig
{
    /// <summary>
    /// Manages creation of default clientconfiguration
    /// </summary>
    public class ClientCfgDefaultConfigBuilder
    {
        /// <summary>
        /// A fresh builder carries no state, so each call repeats the full check. The result
        /// reflects only the agent configurations.
        /// </summary>
        public static bool EnsureDefaultConfigsExist()
        {
            ClientCfgDefaultConfigBuilder builder = new ClientCfgDefaultConfigBuilder();
            return builder.CreateDefaultConfigurations();
        }

        /// <summary>
        /// Private shorthand that passes an empty name.
        /// </summary>
        private static string GetClientConfigXml(OSType osType)
        {
            return GetClientConfigXml(osType, "");
        }

        /// <summary>
        /// Maps an OS type to its panel layout file in the application's startup folder. Every type
        /// not listed, including Windows, WinServer and Unknown, falls through to clientconfig.xml.
        /// For example, OSType.Solaris gives StartupPath followed by ClientConfigSolaris.xml.
        /// </summary>
        public static string GetClientConfigXml(OSType osType, string name)
        {
            if (OSType.Macintosh == osType)
                return Application.StartupPath + @"\ClientConfigMac.xml";
            else if (OSType.Linux == osType)
                return Application.StartupPath + @"\ClientConfigLinux.xml";
            else if (OSType.AIX == osType)
                return Application.StartupPath + @"\ClientConfigAIX.xml";
            else if (OSType.HPUX == osType)
                return Application.StartupPath + @"\ClientConfigHPUX.xml";
            else if (OSType.Solaris == osType)
                return Application.StartupPath + @"\ClientConfigSolaris.xml";
            else if (OSType.WinEmbedded == osType)
                return Application.StartupPath + @"\ClientConfigWindowsEmbedded.xml";
            else if (OSType.LinuxEmbedded == osType)
                return Application.StartupPath + @"\ClientConfigLinuxEmbedded.xml";
            else  // default to Windows (no specific OS type)
            {
                string xmlFile = Application.StartupPath + @"\clientconfig.xml";
                return xmlFile;
            }
        } // GetClientConfigXml(OSType)

        /// <summary>
        /// Every message in this class goes through RollingLog with composite-format arguments, so
        /// the placeholders in fmt must match args.
        /// </summary>
        internal static void Log(string fmt, params object[] args)
        {
            RollingLog.Log(fmt, args);
        }

        /// <summary>
        /// Binds a new property sheet control to the panel manager, loads the layout for the
        /// configuration's OS type and runs the sheet's OK handler; the result is whatever onOk
        /// reports. pm.EConfig must already be set, because its OSType picks the file.
        /// </summary>
        public static bool SaveClientConfig(ClientCfgPanelManager pm)
        {
            ldPropertySheetCtrl propertySheet = new ldPropertySheetCtrl();
            propertySheet.panelManager = (CyviVia.ManagementSuite.PanelObjectInterface.PanelManager)pm;
            propertySheet.LoadXMLFile(GetClientConfigXml(pm.EConfig.OSType));
            return propertySheet.onOk();
        }

        //Creates all default configurations and so make sure that the default agent settings exist as well
        public bool CreateDefaultConfigurations()
        {
            Log("Creating default client configurations");
            bool retVal = true;

            Log("Ensure default agent settings exist");
            // A failure here is only logged and building configurations goes on. The method's
            // result reflects the configurations alone, because retVal is overwritten below.
            if (!EnsureDefaultAgentSettingsExist())
            {
                Log("Error creating default agent settings, attempting to build agent configurations anyways");
            }

            retVal = EnsureDefaultAgentConfigsExist();

            return retVal;
        } // CreateDefaultConfigurations

        private bool EnsureDefaultAgentConfigsExist()
        {
            bool retVal = true;
            bool confRetVal = true;

            // Every OSType value except Unknown is checked, and one OS failing does not stop the
            // loop. The &= below makes the overall result false if any OS failed, while the
            // remaining types are still tried.
            foreach (OSType osType in Enum.GetValues(typeof(OSType)))
            {
                if (osType == OSType.Unknown)
                {
                    continue;
                }

                string osTypeString = osType.ToString("g");

                //Check to make sure we have a default configuration of this type
                EClientConfig confByOsType = ClientCfgPanelManager.GetDefaultConfiguration(osType);
                // An existing default for the OS, whoever owns it, counts as success and is left
                // untouched, so repeated runs do not create duplicates.
                if (confByOsType != null)
                {
                    Log("A default configuration already exists for: {0} Config Name: {1} Owner: {2}", osTypeString, confByOsType.Name, confByOsType.Owner);
                    continue;
                }

                //Create default configuration for this osType
                Log("Creating default client configuration for OS: {0}", osTypeString);

                try
                {
                    // WinServer and WinEmbedded share the Windows builder, which picks the name
                    // from osType. AIX, HPUX, Solaris and any other value reach default, where
                    // they are only logged and count as success.
                    switch (osType)
                    {
                        case OSType.Windows:
                        case OSType.WinServer:
                        case OSType.WinEmbedded:
                            confRetVal = CreateDefaultWinConfiguration(osType);
                            break;
                        case OSType.Macintosh:
                            confRetVal = CreateDefaultMacConfiguration();
                            break;
                        case OSType.Linux:
                            confRetVal = CreateDefaultLinuxConfiguration(OSType.Linux);
                            break;
                        case OSType.LinuxEmbedded:
                            confRetVal = CreateDefaultLinuxConfiguration(OSType.LinuxEmbedded);
                            break;
                        default:
                            Log("No default configuration exists for OS: {0}", osTypeString);
                            confRetVal = true;
                            break;
                    }
                }
                catch (Exception exception)
                {
                    // Exceptions are caught per OS, so a throwing builder is recorded as a failure
                    // for that OS only.
                    Log("Exception creating default config for OS: {0} Message: {1} Stack trace: {2}", osTypeString, exception.Message, exception.StackTrace);
                    confRetVal = false;
                }

                if (!confRetVal)
                    Log("Unable to create a default configuration for OS: {0}", osTypeString);

                retVal &= confRetVal;
            }

            return retVal;
        } // EnsureDefaultAgentConfigsExist

        /// <summary>
        /// Ensures default agent settings for all client OS types; attempts to create a default
        /// agent setting if none exists.
        /// </summary>
        private bool EnsureDefaultAgentSettingsExist()
		{

            // This method returns true unless this call throws. If it throws, the exception passes
            // through CreateDefaultConfigurations to its caller.
            EAgentBehavior.EnsureDefaultBehaviorsExist();
            return true;
		}

        /// <summary>
        /// Creates default windows client configuration/agent behavior/alert
        /// </summary>
        public bool CreateDefaultWinConfiguration(OSType osType)
        {
            bool retVal = false;

            try
            {
                // Order matters here. The name is chosen from osType first, because the ID is
                // looked up from the name. OwnerID and DefaultConfig are set after OnLoad(null),
                // so any values the load leaves in them are replaced before saving.
                ClientCfgPanelManager pm = ClientCfgPanelManager.GetPanelManager(osType);
                if (OSType.WinServer == osType)
                    pm.EConfig.Name = PanelManager.Strings.DefaultConfigurationName_WinServer;
                else if (OSType.WinEmbedded == osType)
                    pm.EConfig.Name = PanelManager.Strings.DefaultConfigurationName_WinEmbedded;
                else
                    pm.EConfig.Name = PanelManager.Strings.DefaultConfigurationName_Windows;

                pm.EConfig.ID = ClientCfgPanelManager.GetConfigurationIdnFromName(pm.EConfig.Name);
                pm.OnLoad(null);

                pm.EConfig.OwnerID = new int?(1);       //user 1 is the admin user.
                pm.EConfig.DefaultConfig = 1;

                retVal = ClientCfgDefaultConfigBuilder.SaveClientConfig(pm);
            }
            catch (Exception e)
            {
                Log("Exception creating default {0} config, message: {1}", osType, e.Message);
                // Any failure, whether in GetPanelManager, the lookup or the save, yields false
                // with only the message logged.
                retVal = false;
            }
            return retVal;
        } // CreateDefaultWinConfiguration

        /// <summary>
        /// Creates default Mac client configuration/agent behavior/alert
        /// </summary>
        private bool CreateDefaultMacConfiguration()
        {
            bool retVal = false;
            // Unlike the Windows path, the property sheet is built here and bound to the panel
            // manager after OnLoad. DefaultConfig is set after the layout file is loaded, just
            // before onOk, so the value is in place when onOk runs.
            ldPropertySheetCtrl propertySheet = new ldPropertySheetCtrl();

            try
            {
                ClientCfgPanelManager pm = ClientCfgPanelManager.GetPanelManager(OSType.Macintosh);
                pm.EConfig.Name = PanelManager.Strings.DefaultConfigurationName_Macintosh;
                pm.EConfig.ID = ClientCfgPanelManager.GetConfigurationIdnFromName(pm.EConfig.Name);
                pm.OnLoad(null);

                pm.EConfig.OwnerID = new int?(1);       //user 1 is the admin user.

                propertySheet.panelManager = (CyviVia.ManagementSuite.PanelObjectInterface.PanelManager)pm;
                propertySheet.LoadXMLFile(GetClientConfigXml(OSType.Macintosh));

                pm.EConfig.DefaultConfig = 1;

                retVal = propertySheet.onOk();
            }
            catch (Exception e)
            {
                // retVal stays false on an exception. This path logs the stack trace through
                // RollingLog directly.
                RollingLog.Log("Exception creating default Mac config: {0} Stack trace: {1}", e.Message, e.StackTrace);
            }

            return retVal;
        } // CreateDefaultMacConfiguration

        /// <summary>
        /// Creates default Linux client configuration/agent behavior/alert
        /// </summary>
        private bool CreateDefaultLinuxConfiguration(OSType osType)
        {
            bool retVal = false;
            ldPropertySheetCtrl propertySheet = new ldPropertySheetCtrl();

            try
            {
                ClientCfgPanelManager pm = ClientCfgPanelManager.GetPanelManager(osType);
                // LinuxEmbedded and Linux differ only in the name, which also drives the looked-up
                // ID, and in the layout file chosen from osType.
                if (OSType.LinuxEmbedded == osType)
                    pm.EConfig.Name = PanelManager.Strings.DefaultConfigurationName_LinuxEmbedded;
                else
                    pm.EConfig.Name = PanelManager.Strings.DefaultConfigurationName_Linux;

                pm.EConfig.ID = ClientCfgPanelManager.GetConfigurationIdnFromName(pm.EConfig.Name);
                pm.OnLoad(null);

                pm.EConfig.OwnerID = new int?(1);       //user 1 is the admin user.

                propertySheet.panelManager = (CyviVia.ManagementSuite.PanelObjectInterface.PanelManager)pm;
                propertySheet.LoadXMLFile(GetClientConfigXml(osType));

                pm.EConfig.DefaultConfig = 1;

                retVal = propertySheet.onOk();
            }
            catch (Exception e)
            {
                Log("Exception creating default {0} config, message: {1}", osType, e.Message);
                retVal = false;
            }

            return retVal;
        } // CreateDefaultLinuxConfiguration


        /// <summary>
        /// Creates default AIX client configuration/agent behavior/alert
        /// </summary>
        private bool CreateDefaultAIXConfiguration(OSType osType)
        {
            bool retVal = false;
            ldPropertySheetCtrl propertySheet = new ldPropertySheetCtrl();

            try
            {
                ClientCfgPanelManager pm = ClientCfgPanelManager.GetPanelManager(osType);

                // Only OSType.AIX is given a name here. Any other osType keeps the name the panel
                // manager came with, and its ID is derived from that name.
                if (OSType.AIX == osType)
                    pm.EConfig.Name = PanelManager.Strings.DefaultConfigurationName_AIX;

                pm.EConfig.ID = ClientCfgPanelManager.GetConfigurationIdnFromName(pm.EConfig.Name);
                pm.OnLoad(null);

                pm.EConfig.OwnerID = new int?(1);       //user 1 is the admin user.

                propertySheet.panelManager = (CyviVia.ManagementSuite.PanelObjectInterface.PanelManager)pm;
                propertySheet.LoadXMLFile(GetClientConfigXml(osType));

                pm.EConfig.DefaultConfig = 1;
                retVal = propertySheet.onOk();
            }
            catch (Exception e)
            {
                Log("Exception creating default {0} config, message: {1}", osType, e.Message);
                retVal = false;
            }
            return retVal;
        } // CreateDefaultAIXConfiguration

        /// <summary>
        /// Creates default HPUX client configuration/agent behavior/alert
        /// </summary>
        private bool CreateDefaultHPUXConfiguration()
        {
            bool retVal = false;
            ldPropertySheetCtrl propertySheet = new ldPropertySheetCtrl();

            try
            {
                // Follows the same sequence as the Mac builder with the type fixed to HPUX: name,
                // ID from the name, OnLoad, owner, bind and load the HPUX layout, mark as default,
                // then onOk.
                ClientCfgPanelManager pm = ClientCfgPanelManager.GetPanelManager(OSType.HPUX);
                pm.EConfig.Name = PanelManager.Strings.DefaultConfigurationName_HPUX;
                pm.EConfig.ID = ClientCfgPanelManager.GetConfigurationIdnFromName(pm.EConfig.Name);
                pm.OnLoad(null);

                pm.EConfig.OwnerID = new int?(1);       //user 1 is the admin user.

                propertySheet.panelManager = (CyviVia.ManagementSuite.PanelObjectInterface.PanelManager)pm;
                propertySheet.LoadXMLFile(GetClientConfigXml(OSType.HPUX));

                pm.EConfig.DefaultConfig = 1;
                retVal = propertySheet.onOk();
            }
            catch (Exception e)
            {
                Log("Exception creating default {0} config, message: {1}", OSType.HPUX, e.Message);
                retVal = false;
            }
            return retVal;
        } // CreateDefaultHPUXConfiguration

        /// <summary>
        /// Creates default Solaris client configuration/agent behavior/alert
        /// </summary>
        private bool CreateDefaultSolarisConfiguration()
        {
            bool retVal = false;
            ldPropertySheetCtrl propertySheet = new ldPropertySheetCtrl();

            try
            {
                // Fixed to Solaris. A false result comes either from onOk or from an exception,
                // which is logged with its message but no stack trace.
                ClientCfgPanelManager pm = ClientCfgPanelManager.GetPanelManager(OSType.Solaris);

                pm.EConfig.Name = PanelManager.Strings.DefaultConfigurationName_Solaris;
                pm.EConfig.ID = ClientCfgPanelManager.GetConfigurationIdnFromName(pm.EConfig.Name);
                pm.OnLoad(null);

                pm.EConfig.OwnerID = new int?(1);       //user 1 is the admin user.

                propertySheet.panelManager = (CyviVia.ManagementSuite.PanelObjectInterface.PanelManager)pm;
                propertySheet.LoadXMLFile(GetClientConfigXml(OSType.Solaris));

                pm.EConfig.DefaultConfig = 1;
                retVal = propertySheet.onOk();
            }
            catch (Exception e)
            {
                Log("Exception creating default {0} config, message: {1}", OSType.Solaris, e.Message);
                retVal = false;
            }
            return retVal;
        } // CreateDefaultSolarisConfiguration

        /// <summary>
        /// Attempting to reproduce the behavior of the old properties sheet instantiation via 
        /// the factory method call.
        /// </summary>	
        public static ldPropertySheetDialog LoadClientConfiguration(EClientConfig eClientConfig)
        {
            Log("*** Loading agent configuration information ... *****");

            // The dialog is created before the try. If setup throws, the error is traced and the
            // exception passes to the caller.
            ldPropertySheetDialog dlgPropSheet = new ldPropertySheetDialog();
            dlgPropSheet.SetSheetTitleImage  (Application.StartupPath + @"\resources\SoftwareDistribution\swdHeader696.bmp");

            try
            {
                ClientCfgPanelManager panelManager = ClientCfgPanelManager.GetPanelManager(eClientConfig.OSType);
                // The caller's configuration replaces the one GetPanelManager supplied and is
                // assigned before OnLoad(null), so it is in place when the load runs.
                panelManager.EConfig = eClientConfig;
                panelManager.OnLoad(null);

                dlgPropSheet.panelManager = (CyviVia.ManagementSuite.PanelObjectInterface.PanelManager)panelManager;
                // Dialog and panel manager are linked both ways before the layout file is loaded.
                panelManager.Dialog = dlgPropSheet;

                dlgPropSheet.LoadXMLFile(GetClientConfigXml(eClientConfig.OSType, eClientConfig.Name));
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine("Exception loading database row " + e.Message);
                throw;
            }

            Log("*** Finish loading agent configuration information. Opening the properties dialog. *****");
            // The dialog is returned without being shown; displaying it is left to the caller.
            return dlgPropSheet;
        } // LoadClientConfiguration
    } // ClientCfgDefaultConfigBuilder
} // namespace ClientConfig
