/*
 * The client connectivity agent setting (behavior type 22): the core the agent talks to and the
 * certificates it trusts. Settings that older agent configurations kept in their
 * Agent_AuthenticationSettings element are taken over from there.
 */
using System.Xml;
using System.Xml.Serialization;
using CyviVia.ManagementSuite.Data;

namespace PanelManager.AgentSettings
{
	public class ClientConnectivityBehaviorGroup : EAgentBehaviorBaseGroup
	{
		protected override int BehaviorType { get { return ClientConnectivityBehavior.BEHAVIOR_TYPE; } }
	}

	public class ClientConnectivityBehavior : BehaviorBase<ClientConnectivityBehavior, ClientConnectivityBehaviorGroup>
	{
		public const int BEHAVIOR_TYPE = 22;
		protected override int __BehaviorType { get { return BEHAVIOR_TYPE; } }

		public override string NameFormatString { get { return Strings.ClientConnectivityBehavior_DefaultBehaviorName; } }

		[BehaviorPair, XmlIgnore]
		public string CoreName { get; set; } = "";

		/// <summary>Trusted certificate files, separated by semicolons.</summary>
		[BehaviorPair, XmlIgnore]
		public string TrustedCertificates { get; set; } = "";

		public bool MissingSettingsFromAgentConfig()
		{
			return string.IsNullOrEmpty(CoreName);
		}

		public void GetSettingsFromAgentConfigXml(XmlDocument xml)
		{
			XmlNodeList list = xml.GetElementsByTagName("Agent_AuthenticationSettings");
			if (list.Count == 0)
				return;
			XmlElement e = (XmlElement)list[0];
			CoreName = e.GetAttribute("CoreName");
			System.Collections.Generic.List<string> certs = new System.Collections.Generic.List<string>();
			foreach (XmlAttribute a in e.Attributes)
				if (a.Name.StartsWith("CERT", System.StringComparison.OrdinalIgnoreCase))
					certs.Add(a.Value);
			TrustedCertificates = string.Join(";", certs.ToArray());
		}
	}
}
