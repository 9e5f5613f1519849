/*
 * Takes a local-scheduler schedule over from an agent configuration's XML, where an element holds it
 * as attributes named like the schedule's properties (StartTime0, FrequencyType0, ... or without
 * the digit in older configurations).
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Xml;

namespace CyviVia.ManagementSuite.Data
{
    public static class LocalSchedulerUpgrade
    {
        /// <summary>
        /// Returns false with item left null when xml is null, when no element has this name, or
        /// when the first such element has no StartTime attribute; otherwise returns true with a
        /// new T filled from that element's attributes.
        /// </summary>
        public static bool GetSchedulerSettingsFromAgentConfigNode<T>(XmlDocument xml, string elementName, out T item) where T : LocalSchedulerItem, new()
        {
            item = null;
            if (xml == null)
                return false;
            XmlNodeList nodes = xml.GetElementsByTagName(elementName);
            if (nodes.Count == 0)
                return false;
            XmlElement e = (XmlElement)nodes[0];
            // When StartTime0 is present, every attribute is read with a "0" appended, so
            // FrequencyType comes from FrequencyType0; otherwise the bare property names are read.
            string suffix = e.HasAttribute("StartTime0") ? "0" : "";
            if (!e.HasAttribute("StartTime" + suffix))
                return false;
            item = new T();
            // A DateTimeSpec attribute gives the exact format for DateTime values; when it is
            // empty, Convert.ToDateTime parses them with the invariant culture.
            string spec = e.GetAttribute("DateTimeSpec" + suffix);
            foreach (PropertyInfo p in typeof(T).GetProperties())
            {
                string a = e.GetAttribute(p.Name + suffix);
                // Missing or empty attributes and read-only properties keep the defaults of new
                // T(), e.g. HourOfDayEnd stays 23.
                if (string.IsNullOrEmpty(a) || !p.CanWrite)
                    continue;
                // Enums are parsed by name, ignoring case. Other types go through
                // Convert.ChangeType with the invariant culture.
                if (p.PropertyType == typeof(DateTime))
                    p.SetValue(item, string.IsNullOrEmpty(spec) ? Convert.ToDateTime(a, CultureInfo.InvariantCulture) : DateTime.ParseExact(a, spec, CultureInfo.InvariantCulture), null);
                else if (p.PropertyType.IsEnum)
                    p.SetValue(item, Enum.Parse(p.PropertyType, a, true), null);
                else
                    p.SetValue(item, Convert.ChangeType(a, p.PropertyType, CultureInfo.InvariantCulture), null);
            }
            return true;
        }
    }
}
