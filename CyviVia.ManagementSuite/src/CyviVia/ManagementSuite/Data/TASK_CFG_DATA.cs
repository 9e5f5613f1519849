/*
 * One scheduled-task configuration (LD_TASK_CONFIG): its id and its parameters.
 */
namespace CyviVia.ManagementSuite.Data
{
    public struct TASK_CFG_DATA
    {
        public int cfgid;
        public byte[] sParams;
    }
}
