/*
 * When the agent installs the .NET Framework it needs.
 */
namespace ClientConfig
{
	public enum NETInstallOption
	{
		DuringAgentInstall = 0,
		AfterAgentInstall = 1,
		DoNotInstall = 2,
	}
}
