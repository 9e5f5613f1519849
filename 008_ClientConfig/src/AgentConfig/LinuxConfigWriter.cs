/*
 * Writes agent configurations for the linux platform.
 */
namespace CyviVia.AgentConfig
{
	public class LinuxConfigWriter : ConfigWriter
	{
		protected override string Platform { get { return "linux"; } }
	}
}
