/*
 * A folder of tasks in the console's task tree (table LD_TASK_GROUP); parentID 0 is the top.
 */
namespace CyviVia.ManagementSuite.Data
{
    public class ETaskUserGroup : Exportable
    {
        public override string TableName { get { return "LD_TASK_GROUP"; } }
        public override string IDColumn { get { return "LD_TASK_GROUP_IDN"; } }

        [EColumn] public int parentID { get; set; }
    }
}
