/*
 * Which antivirus setup files (32-bit, 64-bit or both) go into the agent package.
 */
namespace ClientConfig
{
	public enum PlatformOption
	{
		IncludeBoth = 0,
		Include32BitOnly = 1,
		Include64BitOnly = 2,
	}
}
