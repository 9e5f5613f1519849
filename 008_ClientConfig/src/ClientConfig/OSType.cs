/*
 * The platform an agent configuration is for; stored as its number in ClientConfig.OsType.
 * Windows (1) and WinEmbedded (8) are the Windows workstation types, WinServer (6) the server type.
 */
namespace ClientConfig
{
	public enum OSType
	{
		Unknown = 0,
		Windows = 1,
		Macintosh = 2,
		Linux = 3,
		AIX = 4,
		HPUX = 5,
		WinServer = 6,
		Solaris = 7,
		WinEmbedded = 8,
		LinuxEmbedded = 9,
	}
}
