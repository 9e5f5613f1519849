/*
 * The reboot agent setting of an agent configuration (behavior type 29), plus the reboot setting
 * used only while the agent is being installed (AlternateClientInstallRebootBehavior).
 */
using System.Xml;
using ClientConfig;

namespace PanelManager.AgentSettings
{
	public class RebootSettingsDataObject : AgentSettingDataObjectBase
	{
		public const int BEHAVIOR_TYPE = 29;

		public RebootSettingsDataObject() : base("RebootSettings", "RebootSettingsEnabled", "RebootSettingsBehavior", "RebootBehavior", BEHAVIOR_TYPE, ComponentType.None)
		{
		}

		public string AlternateClientInstallRebootBehaviorGuid { get; set; }

		public override void SetDefaultValues()
		{
			base.SetDefaultValues();
			AlternateClientInstallRebootBehaviorGuid = null;
		}

		protected override void OnLoadElement(XmlElement e)
		{
			string guid = e.GetAttribute("AlternateClientInstallRebootBehavior");
			AlternateClientInstallRebootBehaviorGuid = string.IsNullOrEmpty(guid) ? null : guid;
		}

		protected override void OnOkElement()
		{
			if (!string.IsNullOrEmpty(AlternateClientInstallRebootBehaviorGuid))
				AppendAttribute("AlternateClientInstallRebootBehavior", AlternateClientInstallRebootBehaviorGuid);
		}
	}
}
