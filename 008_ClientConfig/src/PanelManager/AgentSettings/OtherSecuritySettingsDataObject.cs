/*
 * The other security agent setting of an agent configuration, with the 802.1x choices the agent
 * install needs: whether 802.1x radius support is on, the EAP method (25 is PEAP, which needs a
 * trusted root certificate file) and that file.
 */
using System;
using System.Xml;
using ClientConfig;

namespace PanelManager.AgentSettings
{
	public class OtherSecuritySettingsDataObject : AgentSettingDataObjectBase
	{
		public const int BEHAVIOR_TYPE = 31;

		public OtherSecuritySettingsDataObject() : base("OtherSecuritySettings", "OtherSecuritySettingsEnabled", "OtherSecuritySettingsBehavior", "OtherSecurityBehavior", BEHAVIOR_TYPE, ComponentType.None)
		{
		}

		public bool RadiusServer8021xEnabledInDB { get; set; }

		public int EAPid8021x { get; set; }

		public string TrustedRootCertFilename { get; set; }

		public override void SetDefaultValues()
		{
			base.SetDefaultValues();
			RadiusServer8021xEnabledInDB = false;
			EAPid8021x = 0;
			TrustedRootCertFilename = null;
		}

		protected override void OnLoadElement(XmlElement e)
		{
			RadiusServer8021xEnabledInDB = string.Compare(e.GetAttribute("Radius8021xEnabled"), "true", true) == 0;
			int eap;
			EAPid8021x = int.TryParse(e.GetAttribute("EAPid8021x"), out eap) ? eap : 0;
			TrustedRootCertFilename = e.GetAttribute("TrustedRootCert");
		}

		protected override void OnOkElement()
		{
			AppendAttribute("Radius8021xEnabled", RadiusServer8021xEnabledInDB ? "true" : "false");
			AppendAttribute("EAPid8021x", EAPid8021x.ToString());
			AppendAttribute("TrustedRootCert", TrustedRootCertFilename ?? "");
		}
	}
}
