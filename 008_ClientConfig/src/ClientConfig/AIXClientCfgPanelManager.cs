/*
 * On construction, sets the shared configuration OS type to AIX and initializes the data objects.
 * Statically, it parses a settings XML string and hands it to an AIX writer that uses the logon
 * directory for both templates and output.
 */
using System.IO;
using System.Xml;
using CyviVia.ManagementSuite.Database;

namespace ClientConfig
{
	public class AIXClientCfgPanelManager : NixClientConfigPanelManager
	{
		public AIXClientCfgPanelManager()
		{
			EConfig.OSType = OSType.AIX;
			InitializeDataObjects();
		}

		public static bool BuildConfigurationFiles(string name, string settingsStr)
		{
			bool bResult = false;
			string iniFilePath = Path.Combine(LDLogonDir, "aixcfg.ini");
			string destPath = Path.Combine(LDLogonDir, name + ".ini");
			string scriptPath = Path.Combine(LDLogonDir, name + ".sh");
			XmlDocument doc = new XmlDocument();
			// Malformed settings XML throws from LoadXml to the caller rather than returning
			// false.
			doc.LoadXml(settingsStr);

			AIXConfigurationWriter writer = new AIXConfigurationWriter(name, doc, LDLogonDir, LDLogonDir);
			bResult = writer.Write();

			return bResult;
		}
	}
}
