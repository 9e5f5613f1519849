/*
 * What a task tells the agent: the run settings of its client policy.
 */
namespace CyviVia.ManagementSuite.Data
{
    public class ClientPolicy
    {
        public RunInfo RunInfo = new RunInfo();
    }
}
