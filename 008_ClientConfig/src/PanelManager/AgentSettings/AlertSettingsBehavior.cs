/*
 * The alert agent setting (behavior type 20).
 */
namespace PanelManager.AgentSettings
{
	public static class AlertSettingsBehavior
	{
		public const int BEHAVIOR_TYPE = 20;
	}
}
