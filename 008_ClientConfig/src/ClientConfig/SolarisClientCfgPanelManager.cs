/*
 * Manages the Solaris agent configuration panels. It turns a serialized settings string into the
 * Solaris configuration files through the Solaris writer, with the logon directory as both
 * template source and output folder.
 */
using System.IO;
using System.Xml;

namespace ClientConfig
{
	/// <summary>
	/// Summary description for SolarisClientCfgPanelManager.
	/// </summary>
	public class SolarisClientCfgPanelManager : NixClientConfigPanelManager
	{
		/// <summary>
		/// A constructor.
		/// </summary>
		public SolarisClientCfgPanelManager()
		{
			EConfig.OSType = OSType.Solaris;
			InitializeDataObjects();
		}

		/// <summary>
		/// Writes out the solariscfg.ini and the
		/// solariscfg.sh for use by Core Server Install.
		/// </summary>
		/// <param name="name">The name of the file(s).</param>
		/// <param name="settingsStr">The client configuration settings.</param>
		/// <returns></returns>
		public static bool BuildConfigurationFiles(string name, string settingsStr)
		{
			bool result = false;

			string oldCfgFile = Path.Combine(LDLogonDir, "solariscfg.ini");
			string fileName = Path.Combine(LDLogonDir, name + ".ini");
			string scriptName = Path.Combine(LDLogonDir, name + ".sh");

			XmlDocument doc = new XmlDocument();
			// LoadXml throws on malformed text, and the exception reaches the caller instead of
			// becoming a false result.
			doc.LoadXml(settingsStr);

			// The writer's Write result is returned unchanged as the method's result.
			SolarisConfigurationWriter winWriter = new SolarisConfigurationWriter(name, doc, LDLogonDir, LDLogonDir);
			result = winWriter.Write();

			return result;

		}

	} // class SolarisClientCfgPanelManager
} // namespace ClientConfig
