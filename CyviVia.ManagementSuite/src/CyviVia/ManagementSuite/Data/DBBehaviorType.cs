/*
 * The kinds of agent behavior (agent settings), by type number. The OB prefix names a behavior type
 * in the agent's ConfigDefaultBehaviors registry values. Behavior classes register their type with
 * a name; a type looked up before (or without) its class is listed under its number.
 */
using System.Collections.Generic;

namespace CyviVia.ManagementSuite.Data
{
    public class DBBehaviorType
    {
        public static readonly BehaviorTypeTable BehaviorTypes = new BehaviorTypeTable();

        public class BehaviorTypeTable
        {
            private readonly Dictionary<int, DBBehaviorType> _types = new Dictionary<int, DBBehaviorType>();

            public DBBehaviorType this[int type]
            {
                get
                {
                    DBBehaviorType t;
                    if (!_types.TryGetValue(type, out t))
                        _types[type] = t = new DBBehaviorType(type, "BehaviorType" + type);
                    return t;
                }
                set { _types[type] = value; }
            }
        }

        public DBBehaviorType(int type, string name)
        {
            Type = type;
            Name = name;
        }

        public int Type { get; private set; }
        public string Name { get; private set; }

        public string GetOBPrefix()
        {
            return string.Format("OB{0}", Type);
        }
    }
}
