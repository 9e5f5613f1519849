/*
 * An immutable targeted query: Task.UpdateTargets writes its type and id to LD_TASK_QUERY, and
 * Task.ConvertToTargetedQueries builds it with a null name.
 */
namespace CyviVia.ManagementSuite.SoftwareDistribution.Business
{
    /// <summary>A query whose computers a task targets.</summary>
    public class TaskQuery
    {
        public TaskQuery(string name, int queryType, int queryId)
        {
            Name = name;
            QueryType = queryType;
            QueryId = queryId;
        }

        public string Name { get; private set; }
        public int QueryType { get; private set; }
        public int QueryId { get; private set; }
    }
}
