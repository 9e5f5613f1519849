/*
 * The hardware password manager agent setting of an agent configuration.
 */
using System.Xml;
using ClientConfig;

namespace PanelManager.AgentSettings
{
	public class PWMSettingsDataObject : AgentSettingDataObjectBase
	{
		public const int BEHAVIOR_TYPE = 25;

		public PWMSettingsDataObject() : base("PWMSettings", "PWMSettingsEnabled", "PWMSettingsBehavior", "PWMBehavior", BEHAVIOR_TYPE, ComponentType.HardwarePasswordManager)
		{
		}
	}
}
