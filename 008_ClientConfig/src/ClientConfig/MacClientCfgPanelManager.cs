/*
 * The panel manager of Macintosh agent configurations. Its files go to ldlogon/mac: <name>.ini,
 * the configuration's settings with one section per settings element (child elements as
 * "element.child") and one key per attribute, and <name>.dmg, the agent installer image
 * (AgentInstaller.dmg there) stamped with that file and the trusted certificates.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using CyviVia.ManagementSuite.Diagnostics;

namespace ClientConfig
{
	public class MacClientCfgPanelManager : ClientCfgPanelManager
	{
		/// <summary>
		/// BuildMacConfigFiles looks for this template in MacDir and returns false when it is
		/// missing, although &lt;name&gt;.ini has already been written by then.
		/// </summary>
		public const string TemplateImageName = "AgentInstaller.dmg";

		public MacStartDataObject MacStartDataObject = new MacStartDataObject();
		public MacCbaDataObject MacCbaDataObject = new MacCbaDataObject();
		public MacRemoteControlDataObject MacRemoteControlDataObject = new MacRemoteControlDataObject();
		public MacPatchDataObject MacPatchDataObject = new MacPatchDataObject();
		public MacAntiVirusDataObject MacAntiVirusDataObject = new MacAntiVirusDataObject();
		public BDAntiVirusMacDataObject BDAntiVirusMacDataObject = new BDAntiVirusMacDataObject();
		public MacTcpPortDataObject MacTcpPortDataObject = new MacTcpPortDataObject();
		public MacAppleBaseAgentDataObject MacInventoryDataObject = new MacAppleBaseAgentDataObject();
		public MacLtaDataObject MacLtaDataObject = new MacLtaDataObject();

		public MacClientCfgPanelManager() : base()
		{
			EConfig.OSType = OSType.Macintosh;
			// The last two entries are inventory-settings and connectivity objects from the base
			// class. Each entry is then given this manager as Pm and the Macintosh OS type, so
			// that all objects see the same manager.
			_dataObjects = new ClientConfigDataObject[] {
				MacStartDataObject, MacCbaDataObject, MacRemoteControlDataObject, MacPatchDataObject,
				MacAntiVirusDataObject, BDAntiVirusMacDataObject, MacTcpPortDataObject, MacInventoryDataObject,
				MacLtaDataObject, inventorySettingsDataObject, clientConnectivityDataObject };
			foreach (ClientConfigDataObject d in _dataObjects)
			{
				d.Pm = this;
				d.osType = OSType.Macintosh;
			}
		}

		public static string MacDir
		{
			get { return Path.Combine(GetLdlogonPath(), "mac"); }
		}

		/// <summary>
		/// Attributes come before child sections, and section names chain down the tree. For
		/// example, &lt;Start a="1"&gt;&lt;Sub b="2"/&gt;&lt;/Start&gt; gives "[Start]", "a=1", a
		/// blank line, then "[Start.Sub]" and "b=2". Text and comment nodes are skipped.
		/// </summary>
		private void WriteSection(StringBuilder ini, XmlElement e, string section)
		{
			ini.AppendFormat("[{0}]\n", section);
			foreach (XmlAttribute a in e.Attributes)
				ini.AppendFormat("{0}={1}\n", a.Name, a.Value);
			ini.Append("\n");
			foreach (XmlNode child in e.ChildNodes)
				if (child is XmlElement)
					WriteSection(ini, (XmlElement)child, section + "." + child.Name);
		}

		public bool BuildMacConfigFiles()
		{
			try
			{
				Directory.CreateDirectory(MacDir);
				string iniPath = Path.Combine(MacDir, EConfig.Name + ".ini");
				StringBuilder ini = new StringBuilder();
				// A settings document with no root still produces an empty <name>.ini.
				if (settings.DocumentElement != null)
					foreach (XmlNode n in settings.DocumentElement.ChildNodes)
						if (n is XmlElement)
							WriteSection(ini, (XmlElement)n, n.Name);
				File.WriteAllText(iniPath, ini.ToString());

				string template = Path.Combine(MacDir, TemplateImageName);
				if (!File.Exists(template))
				{
					RollingLog.Log("Mac agent image template {0} is missing", template);
					return false;
				}
				MacConfigurationCreator creator = new MacConfigurationCreator(template);
				creator.addFile(iniPath, "config/" + EConfig.Name + ".ini");
				// A certificate goes into the image under certs/ only when its value in the table
				// is true and the file exists under ldlogon; any other entry is skipped without a
				// log entry.
				foreach (string cert in MacCbaDataObject.certs.Keys)
				{
					string certPath = Path.Combine(GetLdlogonPath(), cert);
					if ((bool)MacCbaDataObject.certs[cert] && File.Exists(certPath))
						creator.addFile(certPath, "certs/" + cert);
				}
				// The GUID gives each build its own temporary image, so two builds of the same
				// configuration do not share a temp file.
				string temp = Path.Combine(Path.GetTempPath(), EConfig.Name + "_" + Guid.NewGuid().ToString("N") + ".dmg");
				string final = Path.Combine(MacDir, EConfig.Name + ".dmg");
				bool ok = creator.writeConfiguration(temp, final);
				if (File.Exists(temp))
					File.Delete(temp);
				// Success needs both the creator's result and <name>.dmg being present in MacDir.
				return ok && File.Exists(final);
			}
			catch (Exception e)
			{
				// Any exception is logged with the configuration name and turned into false, so
				// callers only see a failed build.
				RollingLog.Log("Error building the Mac configuration files of {0}: {1}", EConfig.Name, e.Message);
				return false;
			}
		}
	}
}
