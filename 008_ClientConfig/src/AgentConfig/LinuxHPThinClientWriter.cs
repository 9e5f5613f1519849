/*
 * Writes agent configurations for Linux thin clients, which take their own agent package.
 */
namespace CyviVia.AgentConfig
{
	public class LinuxHPThinClientWriter : LinuxConfigWriter
	{
		protected override string AgentPackage { get { return "thinclient.tar.gz"; } }
	}
}
