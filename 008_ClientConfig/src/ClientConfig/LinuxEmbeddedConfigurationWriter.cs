/*
 * Specializes the Linux configuration writer for thin clients. It names its own INI template,
 * supplies a thin-client agent config writer, and adds the three write filter window values to the
 * flags the base writer collects.
 */
using System.Xml;
using CyviVia.AgentConfig.ConfigSettings;
using CyviVia.AgentConfig;

namespace ClientConfig
{
    public class LinuxEmbeddedConfigurationWriter : LinuxConfigurationWriter
    {
        /// <summary>
        /// The LinuxEmbeddedConfigurationWriter constructor.
        /// </summary>
        /// <param name="ConfigurationName"></param>
        /// <param name="ldmsSettings"></param>
        /// <param name="templatePath"></param>
        /// <param name="destinationPath"></param>
        public LinuxEmbeddedConfigurationWriter(string ConfigurationName, XmlDocument ldmsSettings, string templatePath, string destinationPath) :
            base(ConfigurationName, ldmsSettings, templatePath, destinationPath)
        {
            // This stores the thin-client template name under the shared template key, then picks
            // the config writer through the overridable factory below.
            settings[KeyNameConstants.IniTemplateFilename] = TemplateIniBaseFilename;
            configWriter = GetAgentConfigWriterInstance();
        }

        protected override string TemplateIniBaseFilename
        {
            get { return "LINUXTHINCLIENTCFG.INI"; }
        }

        /// <summary>
        /// Kept as an override so the constructor's call resolves to the thin-client writer; the
        /// static helper returns a new instance on every call.
        /// </summary>
        protected override ConfigWriter GetAgentConfigWriterInstance()
        {
            return getLinuxConfigWriterInstance();
        }

        protected static ConfigWriter getLinuxConfigWriterInstance()
        {
            return new LinuxHPThinClientWriter();
        }

        /// <summary>
        /// Sets up the flags (options) that are un to be used in the configuration.
        /// </summary>
        protected override void SetupFlags()
        {
            // The base flags are gathered first, so the window keys are added on top of them.
            base.SetupFlags();

            //WriteFilterWindowStartTime, WriteFilterWindowEndTime, and WriteFilterWindowWeekDaysEnabled are attributes inside the LinuxClientConfiguration element
            settings["WriteFilterWindowStartTime"] = GetAttribute("LinuxClientConfiguration", "WriteFilterWindowStartTime");
            // Each value is copied under the same key name as the attribute it comes from.
            settings["WriteFilterWindowEndTime"] = GetAttribute("LinuxClientConfiguration", "WriteFilterWindowEndTime");
            settings["WriteFilterWindowWeekDaysEnabled"] = GetAttribute("LinuxClientConfiguration", "WriteFilterWindowWeekDaysEnabled");
        }
    }
}
