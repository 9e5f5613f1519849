/*
 * The endpoint security agent setting of an agent configuration.
 */
using System.Xml;
using ClientConfig;

namespace PanelManager.AgentSettings
{
	public class EndPointSecurityDataObject : AgentSettingDataObjectBase
	{
		public const int BEHAVIOR_TYPE = 24;

		public EndPointSecurityDataObject() : base("EndPointSecurity", "EndPointSecurityEnabled", "EndPointSecurityBehavior", "EPSBehavior", BEHAVIOR_TYPE, ComponentType.EndPointSecurity)
		{
		}
	}
}
