/*
 * Writes agent configurations for the solaris platform.
 */
namespace CyviVia.AgentConfig
{
	public class SolarisConfigWriter : ConfigWriter
	{
		protected override string Platform { get { return "solaris"; } }
	}
}
