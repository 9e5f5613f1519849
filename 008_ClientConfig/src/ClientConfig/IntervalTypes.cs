/*
 * Units of the agent watcher's check and pull intervals.
 */
namespace ClientConfig
{
	public enum IntervalTypes
	{
		Seconds = 0,
		Minutes = 1,
		Hours = 2,
		Days = 3,
	}
}
