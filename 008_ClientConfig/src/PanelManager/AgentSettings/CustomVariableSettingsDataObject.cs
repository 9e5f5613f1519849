/*
 * The custom variables agent setting of an agent configuration.
 */
using System.Xml;
using ClientConfig;

namespace PanelManager.AgentSettings
{
	public class CustomVariableSettingsDataObject : AgentSettingDataObjectBase
	{
		public const int BEHAVIOR_TYPE = 21;

		public CustomVariableSettingsDataObject() : base("CustomVariableSettings", "CustomVariableSettingsEnabled", "CustomVariableSettingsBehavior", "CustomVariablesBehavior", BEHAVIOR_TYPE, ComponentType.None)
		{
		}
	}
}
