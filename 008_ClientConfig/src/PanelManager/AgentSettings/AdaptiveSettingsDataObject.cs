/*
 * The adaptive settings agent setting of an agent configuration; SettingEnabled switches the agent's adaptive settings on.
 */
using System.Xml;
using ClientConfig;

namespace PanelManager.AgentSettings
{
	public class AdaptiveSettingsDataObject : AgentSettingDataObjectBase
	{
		public const int BEHAVIOR_TYPE = 30;

		public AdaptiveSettingsDataObject() : base("AdaptiveSettings", "AdaptiveSettingsEnabled", "AdaptiveSettingsBehavior", "AdaptiveBehavior", BEHAVIOR_TYPE, ComponentType.None)
		{
			Enabled = false;
		}

		public bool SettingEnabled
		{
			get { return Enabled; }
			set { Enabled = value; }
		}

		public override void SetDefaultValues()
		{
			base.SetDefaultValues();
			Enabled = false;
		}
	}
}
