/*
 * Name/value run settings of a task's client policy (scan, scanfilter, taskID, ...).
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace CyviVia.ManagementSuite.Data
{
    public class RunInfo
    {
        public class Setting
        {
            [XmlAttribute] public string Name;
            [XmlAttribute] public string Value;
        }

        [XmlArray("Settings"), XmlArrayItem("Setting")]
        public List<Setting> Settings = new List<Setting>();

        /// <summary>Sets the setting, replacing an earlier value of the same name.</summary>
        public void AddSetting(string name, string value)
        {
            Setting s = Settings.Find(x => x.Name == name);
            if (s == null)
                Settings.Add(new Setting { Name = name, Value = value });
            else
                s.Value = value;
        }

        public string GetSetting(string name)
        {
            Setting s = Settings.Find(x => x.Name == name);
            return s == null ? null : s.Value;
        }
    }
}
