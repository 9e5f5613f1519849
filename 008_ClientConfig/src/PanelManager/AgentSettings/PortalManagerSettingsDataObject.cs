/*
 * The portal manager agent setting of an agent configuration.
 */
using System.Xml;
using ClientConfig;

namespace PanelManager.AgentSettings
{
	public class PortalManagerSettingsDataObject : AgentSettingDataObjectBase
	{
		public const int BEHAVIOR_TYPE = 26;

		public PortalManagerSettingsDataObject() : base("PortalManagerSettings", "PortalManagerSettingsEnabled", "PortalManagerBehavior", "PortalManagerSettingsBehavior", BEHAVIOR_TYPE, ComponentType.PortalManager)
		{
		}
	}
}
