/*
 * An agent behavior (agent setting): a named, typed set of name/value pairs stored in table
 * AgentBehavior (BehaviorType, BehaviorXml of <Pair Name Value/> elements). Behavior classes
 * register their type number so rows load as the right class.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace CyviVia.ManagementSuite.Data
{
    public class AgentBehavior : Exportable
    {
        /// <summary>
        /// Maps a behavior type number to its registered class; Register fills it, and FindWithGuid
        /// reads it to choose the class a row loads as.
        /// </summary>
        private static readonly Dictionary<int, Type> _types = new Dictionary<int, Type>();

        /// <summary>
        /// Stored as a column but left out of XML serialization.
        /// </summary>
        [EColumn, XmlIgnore]
        public int BehaviorType;

        [EColumn]
        public string BehaviorXml;

        /// <summary>
        /// Pair names match case-insensitively, so "Enabled" and "enabled" are the same pair;
        /// values are strings and may be null.
        /// </summary>
        protected Dictionary<string, string> _pairs = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public override string TableName { get { return "AgentBehavior"; } }

        public static void Register(int behaviorType, Type type, string name)
        {
            // Registering the same number again replaces both the class and the type-table entry.
            _types[behaviorType] = type;
            DBBehaviorType.BehaviorTypes[behaviorType] = new DBBehaviorType(behaviorType, name);
        }

        /// <summary>
        /// Scans loaded assemblies on every read, so behavior classes from assemblies loaded since
        /// the last read get registered.
        /// </summary>
        public static IEnumerable<KeyValuePair<int, Type>> RegisteredTypes { get { FindBehaviorClasses(); return _types; } }

        /// <summary>Runs the registration of every behavior class in the loaded assemblies.</summary>
        private static void FindBehaviorClasses()
        {
            foreach (System.Reflection.Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] all;
                // When some types of an assembly fail to load, the ones that did load are still
                // examined; the failed entries are null in e.Types, hence the null check below.
                try { all = a.GetTypes(); } catch (System.Reflection.ReflectionTypeLoadException e) { all = e.Types; }
                // Walks up the base chain to the closed BehaviorBase<TBehavior,TGroup> and runs
                // its static constructor, which registers the class. Classes already registered
                // are skipped.
                foreach (Type t in all)
                    if (t != null && !t.IsAbstract && !t.ContainsGenericParameters && typeof(BehaviorBase).IsAssignableFrom(t) && !_types.ContainsValue(t))
                        for (Type b = t.BaseType; b != null; b = b.BaseType)
                            if (b.IsGenericType && b.GetGenericTypeDefinition() == typeof(BehaviorBase<,>))
                                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(b.TypeHandle);
            }
        }

        /// <summary>The behavior of that type with that guid, as its registered class; null when there is none.</summary>
        public static AgentBehavior FindWithGuid(int behaviorType, string guid)
        {
            // A null or empty guid returns null without querying.
            if (string.IsNullOrEmpty(guid))
                return null;
            Type type;
            // An unknown type number triggers a scan first; if the number is still unknown
            // afterwards, the row loads as a plain EAgentBehavior.
            if (!_types.ContainsKey(behaviorType))
                FindBehaviorClasses();
            if (!_types.TryGetValue(behaviorType, out type))
                type = typeof(EAgentBehavior);
            List<Exportable> found = LoadFromDBByFilter(type, DBLoadSaveLevel.None, "e.BehaviorType = ? AND e.Guid = ?", behaviorType, guid);
            // When several rows match, only the first is used.
            if (found.Count == 0)
                return null;
            AgentBehavior b = (AgentBehavior)found[0];
            // The pairs are filled from BehaviorXml before returning; until ReadPairs runs,
            // GetValue finds nothing.
            b.ReadPairs();
            return b;
        }

        /// <summary>Parses BehaviorXml into the pairs.</summary>
        protected virtual void ReadPairs()
        {
            // Cleared first so that pairs from an earlier read do not survive.
            _pairs.Clear();
            if (string.IsNullOrEmpty(BehaviorXml))
                return;
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(BehaviorXml);
            // A repeated Name keeps the later Value; a missing Name or Value attribute reads as
            // "".
            foreach (XmlElement pair in doc.GetElementsByTagName("Pair"))
                _pairs[pair.GetAttribute("Name")] = pair.GetAttribute("Value");
        }

        /// <summary>Writes the pairs into BehaviorXml.</summary>
        protected virtual void WritePairs()
        {
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("Behavior");
            doc.AppendChild(root);
            foreach (KeyValuePair<string, string> p in _pairs)
            {
                XmlElement e = doc.CreateElement("Pair");
                e.SetAttribute("Name", p.Key);
                // A null value is written as "", so after a save and reload a pair set to null
                // reads back as "" rather than null.
                e.SetAttribute("Value", p.Value ?? "");
                root.AppendChild(e);
            }
            // An empty pair set gives "<Behavior />".
            BehaviorXml = doc.OuterXml;
        }

        protected override void BeforeSave(DBLoadSaveLevel whatToSave)
        {
            // The pairs are serialized before the base save so that the stored BehaviorXml
            // reflects the current pairs.
            WritePairs();
            base.BeforeSave(whatToSave);
        }

        public string GetValue(string pairName)
        {
            string v;
            return _pairs.TryGetValue(pairName, out v) ? v : null;
        }

        public bool GetBool(string pairName, bool defaultValue)
        {
            string v = GetValue(pairName);
            bool b;
            // bool.TryParse accepts "True" or "false" in any case; "1" or "yes" fall back to
            // defaultValue, as does a missing pair.
            return v != null && bool.TryParse(v, out b) ? b : defaultValue;
        }

        public void SetPair(string pairName, object value)
        {
            // The invariant culture stores 1.5 as "1.5" whatever the machine's locale; true is
            // stored as "True".
            _pairs[pairName] = value == null ? null : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
