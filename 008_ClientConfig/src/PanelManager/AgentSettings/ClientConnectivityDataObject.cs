/*
 * The client connectivity agent setting of an agent configuration: it decides the core the agent
 * talks to and the certificates it trusts. Without a setting (or a core name in it) the agent uses
 * this core.
 */
using ClientConfig;
using CyviVia.ManagementSuite.Data;
using CyviVia.ManagementSuite.Database;

namespace PanelManager.AgentSettings
{
	public class ClientConnectivityDataObject : AgentSettingDataObjectBase
	{
		public ClientConnectivityDataObject() : base("ClientConnectivitySettings", "ClientConnectivityEnabled", "ClientConnectivityBehavior", "ConnectivityBehavior", ClientConnectivityBehavior.BEHAVIOR_TYPE, ComponentType.None)
		{
		}

		private ClientConnectivityBehavior FindBehavior()
		{
			int type;
			string guid;
			GetAgentSetting(out type, out guid);
			return AgentBehavior.FindWithGuid(type, guid) as ClientConnectivityBehavior;
		}

		public string GetCoreName()
		{
			ClientConnectivityBehavior b = FindBehavior();
			if (b != null && !string.IsNullOrEmpty(b.CoreName))
				return b.CoreName;
			return DBCache.db.CoreName;
		}

		/// <summary>The trusted certificate files of the setting; null when it lists none.</summary>
		public string[] GetTrustedCertificateListString()
		{
			ClientConnectivityBehavior b = FindBehavior();
			if (b == null || string.IsNullOrEmpty(b.TrustedCertificates))
				return null;
			return b.TrustedCertificates.Split(new char[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries);
		}
	}
}
