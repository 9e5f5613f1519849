/*
 * An agent behavior as an exportable item of an agent configuration: finds the default behavior of
 * a type and makes sure every registered type has one.
 */
using System;
using System.Collections.Generic;

namespace CyviVia.ManagementSuite.Data
{
    public class EAgentBehavior : AgentBehavior
    {
        /// <summary>Guid of the first behavior of the type (its default); empty when there is none.</summary>
        public static string GetDefaultBehaviorID(int behaviorType)
        {
            List<Exportable> found = LoadFromDBWithSQL(typeof(EAgentBehavior),
                "SELECT e.* FROM AgentBehavior e WHERE e.BehaviorType = ? ORDER BY e.AgentBehavior_Idn", behaviorType);
            return found.Count > 0 ? found[0].Guid : string.Empty;
        }

        /// <summary>Saves a behavior with default values for every registered type that has none.</summary>
        public static void EnsureDefaultBehaviorsExist()
        {
            foreach (KeyValuePair<int, Type> t in RegisteredTypes)
            {
                if (!string.IsNullOrEmpty(GetDefaultBehaviorID(t.Key)))
                    continue;
                AgentBehavior b = (AgentBehavior)New(t.Value);
                b.OwnerID = DBConsoleUser.PublicUserIdn;
                b.SaveToDB(false, DBLoadSaveLevel.System);
            }
        }
    }
}
