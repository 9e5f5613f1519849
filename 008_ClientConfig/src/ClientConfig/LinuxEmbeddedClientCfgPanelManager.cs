/*
 * Manages the Linux thin-client configuration panels and writes their output files. Loading runs
 * the shared Unix load, then copies the write filter window attributes from the settings document
 * onto the Linux embedded settings object. BuildConfigurationFiles parses a serialized settings
 * string and hands it to the Linux embedded writer, with the logon directory as both template
 * source and destination.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;

namespace ClientConfig
{
    /// <summary>
    /// Summary description for LinuxEmbeddedClientCfgPanelManager.
    /// </summary>
    public class LinuxEmbeddedClientCfgPanelManager : NixClientConfigPanelManager
    {
        /// <summary>
        /// A constructor.
        /// </summary>
        public LinuxEmbeddedClientCfgPanelManager()
        {
            EConfig.OSType = OSType.LinuxEmbedded;
            InitializeDataObjects();
        }

        /// <summary>
        /// Writes out the linuxthinclientcfg.ini and the
        /// linuxthinclientcfg.sh for use by Core Server Install.
        /// </summary>
        /// <param name="name">The name of the file(s).</param>
        /// <param name="settingsStr">The client configuration settings.</param>
        /// <returns></returns>
        public static bool BuildConfigurationFiles(string name, string settingsStr)
        {
            bool result = false;
            string fileName = Path.Combine(LDLogonDir, name + ".ini");
            string scriptName = Path.Combine(LDLogonDir, name + ".sh");

            XmlDocument doc = new XmlDocument();
            // LoadXml throws on malformed text, and nothing here catches it, so the caller gets
            // the exception rather than a false result.
            doc.LoadXml(settingsStr);

            // The logon directory serves as both the template folder and the output folder, and
            // the writer's result is returned unchanged.
            LinuxEmbeddedConfigurationWriter winWriter = new LinuxEmbeddedConfigurationWriter(name, doc, LDLogonDir, LDLogonDir);
            result = winWriter.Write();
            return result;

        }

        /// <summary>
        /// Runs OnLoad for the base (NIX), then loads the write filter window configuration.
        /// </summary>
        /// <param name="hashTable">The hash table.</param>
        /// <returns></returns>
        public override bool OnLoad(Hashtable hashTable)
        {
            // The returned value reflects only the base load; the window overlay below never
            // changes it.
            bool success = base.OnLoad(hashTable);
            if(EConfig.Settings !=null)
            SetWriteFilterWindowConfiguration(settings);
            return success;
        }

        /// <summary>
        /// Takes the settings and looks for the write filter window configuraton settings, and changes the default values.
        /// </summary>
        /// <param name="currentSettings">The settings.</param>
        private void SetWriteFilterWindowConfiguration(XmlDocument currentSettings)
        {
            // This acts only when the settings object is the Linux embedded type; for any other
            // type the window values are left alone.
            LinuxEmbeddedConfigurationSettingsDataObject c = NixConfigSettingsObject as LinuxEmbeddedConfigurationSettingsDataObject;
            if (c == null)
                return;
            // Each matching element overwrites the values set by the one before it, so the last in
            // the document wins. A missing attribute keeps the current value.
            XmlNodeList listColl = currentSettings.GetElementsByTagName(c.tagName);
            foreach (XmlNode configuration in listColl)
            {
                XmlAttributeCollection rootAttributes = configuration.Attributes;

                // Conversion errors are not caught here and pass out through OnLoad; an empty
                // attribute value, for example, throws a FormatException.
                XmlNode retNode = rootAttributes.GetNamedItem("WriteFilterWindowStartTime");
                if (retNode != null)
                    c.StartTime = Convert.ToInt32(retNode.Value);

                retNode = rootAttributes.GetNamedItem("WriteFilterWindowEndTime");
                if (retNode != null)
                    c.EndTime = Convert.ToInt32(retNode.Value);

                retNode = rootAttributes.GetNamedItem("WriteFilterWindowWeekDaysEnabled");
                if (retNode != null)
                    c.WeekDaysEnabled = Convert.ToInt32(retNode.Value);
            }
        }
    }
}
