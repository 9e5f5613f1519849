/*
 * The kinds of extended device discovery an agent configuration can reference.
 */
namespace ClientConfig
{
	public enum XDDTypeEnum
	{
		ARPDiscovery,
		WAPDiscovery,
	}
}
