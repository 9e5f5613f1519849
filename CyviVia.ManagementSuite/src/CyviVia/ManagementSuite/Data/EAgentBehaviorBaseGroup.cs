/*
 * The console's group of all agent behaviors of one type.
 */
using System.Collections.Generic;

namespace CyviVia.ManagementSuite.Data
{
    public abstract class EAgentBehaviorBaseGroup
    {
        protected abstract int BehaviorType { get; }

        public List<Exportable> Members()
        {
            return Exportable.LoadFromDBWithSQL(typeof(EAgentBehavior), "SELECT e.* FROM AgentBehavior e WHERE e.BehaviorType = ?", BehaviorType);
        }
    }
}
