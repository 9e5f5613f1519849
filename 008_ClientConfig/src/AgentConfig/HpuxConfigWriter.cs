/*
 * Writes agent configurations for the hpux platform.
 */
namespace CyviVia.AgentConfig
{
	public class HpuxConfigWriter : ConfigWriter
	{
		protected override string Platform { get { return "hpux"; } }
	}
}
