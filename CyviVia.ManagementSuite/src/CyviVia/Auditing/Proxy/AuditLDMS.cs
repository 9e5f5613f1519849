/*
 * The console's audit trail (table AuditTrail): who did what to which item, from which machine,
 * with the changed values. GetXMLChanges lists the attributes that differ between two versions of
 * an item's settings XML.
 */
using System;
using System.Collections.Generic;
using System.Security;
using System.Text;
using System.Xml;
using CyviVia.ManagementSuite.Database;

namespace CyviVia.Auditing.Proxy
{
    public static class AuditLDMS
    {
        public static void Add(string user, string machine, string area, string eventName, string itemName, string coreName)
        {
            // Without changed values, OldValue, NewValue and SubOperations are stored as empty
            // strings rather than NULL.
            Add(user, machine, area, eventName, itemName, "", "", "", coreName);
        }

        public static void Add(string user, string machine, string area, string eventName, string itemName, string oldValue, string newValue, string subOperations, string coreName)
        {
            // Null user, machine, values and core name become empty strings, while area, event
            // name and item name are bound as given; EventTime is this machine's local clock, not
            // the database server's.
            DBCache.db.ExecuteNonQueryP(
                "INSERT INTO AuditTrail(UserName, MachineName, Area, EventName, ItemName, OldValue, NewValue, SubOperations, CoreName, EventTime) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?)",
                user ?? "", machine ?? "", area, eventName, itemName, oldValue ?? "", newValue ?? "", subOperations ?? "", coreName ?? "", DateTime.Now);
        }

        /// <summary>
        /// Flattens attributes into keys "element/attribute"; when an element name repeats, the
        /// later element's value overwrites the earlier one for the same attribute. Null or empty
        /// XML gives an empty map, and malformed XML throws from LoadXml.
        /// </summary>
        private static Dictionary<string, string> Attributes(string xml)
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            if (string.IsNullOrEmpty(xml))
                return values;
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            // The "*" wildcard yields every element in document order, the root included.
            foreach (XmlElement e in doc.GetElementsByTagName("*"))
                foreach (XmlAttribute a in e.Attributes)
                    values[e.Name + "/" + a.Name] = a.Value;
            return values;
        }

        /// <summary>
        /// &lt;Changes&gt; with one &lt;Element.Attribute&gt;&lt;OldValue/&gt;&lt;NewValue/&gt; entry per
        /// attribute that was added, removed or changed.
        /// </summary>
        public static string GetXMLChanges(string oldXml, string newXml)
        {
            Dictionary<string, string> before = Attributes(oldXml), after = Attributes(newXml);
            StringBuilder sb = new StringBuilder("<Changes>");
            // The key union makes attributes that were added and attributes that were removed both
            // appear; a key missing on one side reads as null.
            HashSet<string> keys = new HashSet<string>(before.Keys);
            keys.UnionWith(after.Keys);
            foreach (string key in keys)
            {
                string o, n;
                before.TryGetValue(key, out o);
                after.TryGetValue(key, out n);
                // Equal values are skipped, but an attribute with an empty value on one side and
                // missing on the other counts as changed, because null differs from "".
                if (o == n) continue;
                // A key such as "Setting/Enabled" becomes the element <Setting.Enabled>, and
                // values are escaped with SecurityElement.Escape. Entries follow the HashSet's
                // enumeration order, not the order in the documents.
                string tag = key.Replace('/', '.');
                sb.AppendFormat("<{0}><OldValue>{1}</OldValue><NewValue>{2}</NewValue></{0}>", tag, SecurityElement.Escape(o ?? ""), SecurityElement.Escape(n ?? ""));
            }
            // When nothing differs, the result is "<Changes></Changes>".
            sb.Append("</Changes>");
            return sb.ToString();
        }
    }
}
