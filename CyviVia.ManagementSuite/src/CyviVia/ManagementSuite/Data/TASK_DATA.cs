/*
 * One scheduled task (LD_TASK) and the configuration it runs.
 */
namespace CyviVia.ManagementSuite.Data
{
    public struct TASK_DATA
    {
        public int taskid;
        public int cfgid;
    }
}
