/*
 * Writes agent configurations for the aix platform.
 */
namespace CyviVia.AgentConfig
{
	public class AixConfigWriter : ConfigWriter
	{
		protected override string Platform { get { return "aix"; } }
	}
}
