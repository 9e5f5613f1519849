/*
 * The distribution and patch agent setting of an agent configuration (element VulScan).
 */
using System.Xml;
using ClientConfig;

namespace PanelManager.AgentSettings
{
	public class DistAndPatchDataObject : AgentSettingDataObjectBase
	{
		public const int BEHAVIOR_TYPE = 1;

		public DistAndPatchDataObject() : base("VulScan", "VulScanEnabled", "AgentBehavior", "VulscanBehavior", BEHAVIOR_TYPE, ComponentType.None)
		{
		}
	}
}
