namespace PanelManager {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Strings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Strings() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("PanelManager.Strings", typeof(Strings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string AdaptiveSettings_DefaultBehaviorName {
            get {
                return ResourceManager.GetString("AdaptiveSettings_DefaultBehaviorName", resourceCulture);
            }
        }
        
        internal static string AlertSettings_DefaultBehaviorName {
            get {
                return ResourceManager.GetString("AlertSettings_DefaultBehaviorName", resourceCulture);
            }
        }
        
        internal static string BridgeIT_exe_config {
            get {
                return ResourceManager.GetString("BridgeIT_exe_config", resourceCulture);
            }
        }
        
        internal static string ClientConnectivityBehavior_DefaultBehaviorName {
            get {
                return ResourceManager.GetString("ClientConnectivityBehavior_DefaultBehaviorName", resourceCulture);
            }
        }
        
        internal static string ClientConnectivityBehavior_VPNKeywordAreadyExists {
            get {
                return ResourceManager.GetString("ClientConnectivityBehavior_VPNKeywordAreadyExists", resourceCulture);
            }
        }
        
        internal static string ClientConnectivityBehavior_VPNKeywordEmpty {
            get {
                return ResourceManager.GetString("ClientConnectivityBehavior_VPNKeywordEmpty", resourceCulture);
            }
        }
        
        internal static string ClientConnectivityBehavior_VPNKeywordInvalidChar {
            get {
                return ResourceManager.GetString("ClientConnectivityBehavior_VPNKeywordInvalidChar", resourceCulture);
            }
        }
        
        internal static string CSEP_XDD_DisplayName {
            get {
                return ResourceManager.GetString("CSEP_XDD_DisplayName", resourceCulture);
            }
        }
        
        internal static string DefaultConfigurationName_AIX {
            get {
                return ResourceManager.GetString("DefaultConfigurationName_AIX", resourceCulture);
            }
        }
        
        internal static string DefaultConfigurationName_HPUX {
            get {
                return ResourceManager.GetString("DefaultConfigurationName_HPUX", resourceCulture);
            }
        }
        
        internal static string DefaultConfigurationName_Linux {
            get {
                return ResourceManager.GetString("DefaultConfigurationName_Linux", resourceCulture);
            }
        }
        
        internal static string DefaultConfigurationName_LinuxEmbedded {
            get {
                return ResourceManager.GetString("DefaultConfigurationName_LinuxEmbedded", resourceCulture);
            }
        }
        
        internal static string DefaultConfigurationName_Macintosh {
            get {
                return ResourceManager.GetString("DefaultConfigurationName_Macintosh", resourceCulture);
            }
        }
        
        internal static string DefaultConfigurationName_Solaris {
            get {
                return ResourceManager.GetString("DefaultConfigurationName_Solaris", resourceCulture);
            }
        }
        
        internal static string DefaultConfigurationName_Windows {
            get {
                return ResourceManager.GetString("DefaultConfigurationName_Windows", resourceCulture);
            }
        }
        
        internal static string DefaultConfigurationName_WinEmbedded {
            get {
                return ResourceManager.GetString("DefaultConfigurationName_WinEmbedded", resourceCulture);
            }
        }
        
        internal static string DefaultConfigurationName_WinServer {
            get {
                return ResourceManager.GetString("DefaultConfigurationName_WinServer", resourceCulture);
            }
        }
        
        internal static string FailedToSaveConfig {
            get {
                return ResourceManager.GetString("FailedToSaveConfig", resourceCulture);
            }
        }
        
        internal static string FailedToSaveMacPkg {
            get {
                return ResourceManager.GetString("FailedToSaveMacPkg", resourceCulture);
            }
        }
        
        internal static string InstallAction_DoNothing {
            get {
                return ResourceManager.GetString("InstallAction_DoNothing", resourceCulture);
            }
        }
        
        internal static string InstallAction_Install {
            get {
                return ResourceManager.GetString("InstallAction_Install", resourceCulture);
            }
        }
        
        internal static string InstallAction_Remove {
            get {
                return ResourceManager.GetString("InstallAction_Remove", resourceCulture);
            }
        }
        
        internal static string InventorySettingsBehavior_DefaultBehaviorName {
            get {
                return ResourceManager.GetString("InventorySettingsBehavior_DefaultBehaviorName", resourceCulture);
            }
        }
        
        internal static string MacConfigProfile_DefaultBehaviorName {
            get {
                return ResourceManager.GetString("MacConfigProfile_DefaultBehaviorName", resourceCulture);
            }
        }
        
        internal static string PortalManager_AppletName_LaunchPad {
            get {
                return ResourceManager.GetString("PortalManager_AppletName_LaunchPad", resourceCulture);
            }
        }
        
        internal static string PortalManager_AppletName_SDPortal {
            get {
                return ResourceManager.GetString("PortalManager_AppletName_SDPortal", resourceCulture);
            }
        }
        
        internal static string PortalManager_DefaultApplicationTitle {
            get {
                return ResourceManager.GetString("PortalManager_DefaultApplicationTitle", resourceCulture);
            }
        }
        
        internal static string PortalManager_DefaultWindowTitle {
            get {
                return ResourceManager.GetString("PortalManager_DefaultWindowTitle", resourceCulture);
            }
        }
        
        internal static string PortalManagerBehavior_DefaultBehaviorName {
            get {
                return ResourceManager.GetString("PortalManagerBehavior_DefaultBehaviorName", resourceCulture);
            }
        }
        
        internal static string RebuildAll_EnsureDefaultConfigExist {
            get {
                return ResourceManager.GetString("RebuildAll_EnsureDefaultConfigExist", resourceCulture);
            }
        }
        
        internal static string SavedConfig {
            get {
                return ResourceManager.GetString("SavedConfig", resourceCulture);
            }
        }
        
        internal static string SchedulerSettingsBehavior_DefaultBehaviorName {
            get {
                return ResourceManager.GetString("SchedulerSettingsBehavior_DefaultBehaviorName", resourceCulture);
            }
        }
    }
}
