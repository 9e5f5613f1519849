/*
 * The portal manager agent setting (behavior type 26) and the choices of its desktop view.
 */
namespace PanelManager.AgentSettings
{
	public static class PortalManagerBehavior
	{
		public const int BEHAVIOR_TYPE = 26;

		public enum ViewTypeOptions
		{
			None = 0,
			Applications = 1,
			Documents = 2,
			Links = 3,
		}

		public enum TileDisplayOptions
		{
			Tiles = 0,
			List = 1,
		}
	}
}
