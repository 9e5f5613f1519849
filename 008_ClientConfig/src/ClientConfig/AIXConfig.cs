/*
 * Gives AIX agents their own XML element names by reusing the shared Nix data objects, changing
 * only tagName, plus AIX install defaults.
 */
namespace ClientConfig {
    public class AIXConfigurationSettingsDataObject:NixConfigurationSettingsDataObject {

        public AIXConfigurationSettingsDataObject() {
            tagName = "AIXClientConfiguration";
        }

        /// <summary>
        /// Every install option defaults to off, with Is64bit on.
        /// </summary>
        public override void SetDefaultValues() {
            InstallVulscan = false;
            InstallRemoteControl = false;
            InstallSoftwareDistribution = false;
            InstallMonitoring = false;
            Is64bit = true;
        }
    }

    public class AIXCbaDataObject:NixCBADataObject {
        
        public AIXCbaDataObject() {
            tagName = "AIXCba";
        }
    }

    public class AIXInventoryDataObject : NixInventoryDataObject {
        public AIXInventoryDataObject() {
            tagName = "AIXInventory";
        }
    }


}
