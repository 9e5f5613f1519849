/*
 * Holds console-side settings for Linux agents: install options, the core server name and trusted
 * certificates, and the inventory tag. The classes follow the Mac save and load pattern: OnOk
 * writes attributes between InitXmlDoc and FinalizeXmlDoc, and OnLoad reads every element with the
 * class's tagName. Any exception becomes a false result. When no core name is known, the core's
 * first IPv4 address found through DNS is used instead and kept for all instances.
 */
using System;
using System.Net;
using System.Xml;
using System.Net.Sockets;

namespace ClientConfig {
	#region LinuxConfigurationSettingsDataObject
	public class LinuxConfigurationSettingsDataObject : ClientConfigDataObject {
		#region Private Variables
		bool _installPrerequisites;
		bool _useNonRepositoryBasedInstallation;
		String _installSearchPath;
		bool _enableDebugLogging;
		bool _installSoftwareDistribution;
		private bool _installVulscan;
		#endregion
		
		public LinuxConfigurationSettingsDataObject() {
			tagName = "LinuxClientConfiguration";
			SetDefaultValues();
		}
		/// <summary>
		/// Software distribution and vulnerability scanning default on, the other options off and
		/// the search path empty.
		/// </summary>
		public override void SetDefaultValues() {
			InstallPrerequisites = false;
			EnableDebugLogging = false;
			UseNonRepositoryBasedInstallation = false;
			InstallSoftwareDistribution = true;
            InstallVulScan = true;
			InstallSearchPath = String.Empty;
		}
		public override bool OnOk(XmlDocument settings) {
			bool ret = false;
			if (InitXmlDoc(settings) == false) return false;

			try {
                // bool.ToString writes "True" or "False", which OnLoad reads back with its exact
                // "False" test.
                AppendAttribute("InstallVulScan", InstallVulScan.ToString());
                AppendAttribute("InstallSoftwareDistribution", InstallSoftwareDistribution.ToString());
				AppendAttribute("InstallPrerequisites", InstallPrerequisites.ToString());
				AppendAttribute("UseNonRepositoryBasedInstallation", UseNonRepositoryBasedInstallation.ToString());
				// A null InstallSearchPath throws here and makes OnOk return false.
				AppendAttribute("InstallSearchPath", InstallSearchPath.ToString());
				AppendAttribute("EnableDebugLogging", EnableDebugLogging.ToString());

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
					// InstallSoftwareDistribution is read first because the InstallVulScan check
					// below depends on it.
					XmlNode attr = attribs.GetNamedItem("InstallSoftwareDistribution");
                    if (attr != null) {
                        // Only the exact text "False" turns an option off; a missing attribute
                        // keeps the current value.
                        InstallSoftwareDistribution = !("False" == attr.Value);
                    }
                    attr = attribs.GetNamedItem("InstallVulScan");
                    if (attr != null) {
                        InstallVulScan = !("False" == attr.Value);
                        // Scanning is forced off when software distribution is off:
                        // InstallSoftwareDistribution="False" with InstallVulScan="True" loads as
                        // false. This runs only when the InstallVulScan attribute is present.
                        if (!InstallSoftwareDistribution)
                            InstallVulScan = false;
					}
					attr = attribs.GetNamedItem("InstallPrerequisites");
					if (attr != null) {
						InstallPrerequisites = !("False" == attr.Value);
					}
					attr = attribs.GetNamedItem("UseNonRepositoryBasedInstallation");
					if (attr != null) {
						UseNonRepositoryBasedInstallation = !("False" == attr.Value);
					}
					attr = attribs.GetNamedItem("EnableDebugLogging");
					if (attr != null) {
						EnableDebugLogging = !("False" == attr.Value);
					}
					attr = attribs.GetNamedItem("InstallSearchPath");
					if (attr != null) {
						InstallSearchPath = attr.Value;
					}
				}
				ret = true;
			}
			catch (Exception e) {
				ret = false;
			}
			return ret;
		}
		#region AccessMethods
		public bool InstallPrerequisites {get{return _installPrerequisites;} set{_installPrerequisites=value;}}
		public bool UseNonRepositoryBasedInstallation {get{return _useNonRepositoryBasedInstallation;} set{_useNonRepositoryBasedInstallation=value;}}
		public String InstallSearchPath {get{return _installSearchPath;} set{_installSearchPath=value;}}
		public bool EnableDebugLogging {get{return _enableDebugLogging;} set{_enableDebugLogging=value;}}
		public bool InstallSoftwareDistribution { get { return _installSoftwareDistribution; } set { _installSoftwareDistribution = value; } }
        public bool InstallVulScan { get { return _installVulscan; } set { _installVulscan = value; } }

		#endregion
	}
	#endregion

	#region LinuxCBADataObject
	/// <summary>
	/// Holds Linux agent connection settings: privilege escalation command, shell, environment,
	/// core name and the trusted certificate table, which is saved as numbered CERT attributes like
	/// the Mac one.
	/// </summary>
	public class LinuxCbaDataObject : ClientConfigDataObject {
		#region Private Variables
		private string _privilegeEscalationCmd;
		private string _defaultShell;
		private string _defaultEnvironment;
		private string _path;
		private System.Collections.Hashtable _certHash = new System.Collections.Hashtable();
		private string _coreName = String.Empty;
		/// <summary>
		/// Static, so an address found once is shared by all instances.
		/// </summary>
		private static string _coreIP = String.Empty;
		#endregion

		public LinuxCbaDataObject() {
			tagName = "LinuxCba";
			SetDefaultValues();
		}


		/// <summary>
		/// Dns.GetHostAddresses("") lists the local host's addresses, and the first IPv4 one is
		/// cached. If the lookup throws or finds no IPv4 address, the empty string is returned and
		/// the lookup runs again on the next read.
		/// </summary>
		public static String CoreIPAddress {
			get {
				if (String.IsNullOrEmpty(_coreIP)) {
					try {
						IPAddress[] addresses = Dns.GetHostAddresses("");
						foreach (IPAddress address in addresses) {
							if (address.AddressFamily == AddressFamily.InterNetwork) {
								_coreIP = address.ToString();
								break;
							}
						}
					}
					catch {
						// Fail silently
					}
				}
				return _coreIP;
			}
		}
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
		/// Prefers the FQDN from GetCoreFQDN and falls back to CoreIPAddress when it is empty or
		/// throws, so CoreName ends up empty only when both fail.
		/// </summary>
		public override void SetDefaultValues() {
            PrivilegeEscalationCmd = String.Empty;
			DefaultEnvironment = String.Empty;
			DefaultShell = String.Empty;
			try {
				CoreName = EClientConfig.GetCoreFQDN();
				if (String.IsNullOrEmpty(CoreName)) {
					CoreName = CoreIPAddress;
				}
			}
			catch (Exception e) {
                CoreName = CoreIPAddress;
			}
		}
		#region AccessMethods

        public System.Collections.Hashtable certs { get { return _certHash; } }
        public string CoreName { get { return _coreName; } set { _coreName = value; } }
        public string PrivilegeEscalationCmd { get { return _privilegeEscalationCmd; } set { _privilegeEscalationCmd = value; } }
        public string DefaultShell { get { return _defaultShell; } set { _defaultShell = value; } }
        public string DefaultEnvironment { get { return _defaultEnvironment; } set { _defaultEnvironment = value; } }
        public string Path { get { return _path; } set { _path = value; } }
		#endregion

		#region SerializationMethods
		public override bool OnOk(XmlDocument settings) {
			bool ret = false;
			if (InitXmlDoc(settings) == false) return false;

			try {
                // ToString on these strings throws for null, which makes OnOk return false; the
                // defaults are empty strings.
                AppendAttribute("PrivilegeEscalationCmd", PrivilegeEscalationCmd.ToString());
				AppendAttribute("DefaultShell", DefaultShell.ToString());
				AppendAttribute("DefaultEnvironment", DefaultEnvironment.ToString());
				AppendAttribute("CoreName", CoreName.ToString());
				CreateChild("Certificates");
				int certNum = 0;
				// Only flagged names are written, numbered from CERT0 upward without gaps.
				foreach (String key in _certHash.Keys) {
					if ((bool) _certHash[key]) {
						String attName = String.Format("CERT{0}", certNum);
                        AppendAttribute(attName, key); //multiple CERT tags
						certNum++;
					}
				}
				AppendChild();
				FinalizeXmlDoc();
				ret = true;
			}
			catch (Exception e) {
				ret = false;
			}
			return ret;
		}
		/// <summary>
		/// Unlike the Mac object, this does not clear the certificate table first, so loaded names
		/// are added or re-flagged among the existing entries and unchecked ones remain.
		/// </summary>
		public override bool OnLoad(XmlDocument settings) {
			bool ret = false;
			try {
				XmlNodeList configList = settings.GetElementsByTagName(tagName);
				foreach (XmlNode cfgNode in configList) {
					XmlAttributeCollection attribs = cfgNode.Attributes;
					XmlNode attr = attribs.GetNamedItem("PrivilegeEscalationCmd");
					if (attr != null) {
                        PrivilegeEscalationCmd = attr.Value;
                    }
                    attr = attribs.GetNamedItem("DefaultShell");
                    if (attr != null) {
                        DefaultShell = attr.Value;
                    }
                    attr = attribs.GetNamedItem("DefaultEnvironment");
					if (attr != null) {
						DefaultEnvironment = attr.Value;
					}
					attr = attribs.GetNamedItem("CoreName");
					if (attr != null) {
						CoreName = attr.Value;
					}

					// Marshal the certificats
					int token = 0;
					while (token < cfgNode.ChildNodes.Count) {
						if (cfgNode.ChildNodes[token].Name.Equals("Certificates")) {
							XmlNode certHashNode = cfgNode.ChildNodes[token];
							XmlAttributeCollection certHashAttribs = certHashNode.Attributes;
							// Add the certificate       
							foreach (XmlNode xn in certHashAttribs) {
								certHashNode = xn;
								if (certHashNode != null) {
									AddCertificate(certHashNode.Value, true);
								}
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
		#endregion
	}
	#endregion

    /// <summary>
    /// Uses the shared Nix inventory object under the LinuxInventory tag.
    /// </summary>
    public class LinuxInventoryDataObject : NixInventoryDataObject {
        public LinuxInventoryDataObject() {
            tagName = "LinuxInventory";
        }
    }
}
