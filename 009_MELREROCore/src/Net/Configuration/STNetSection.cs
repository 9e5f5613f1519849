/*
 * The library's network settings, read from the "stNet" section of the program's .config file
 * (declared with type "MELRERO.Core.Net.Configuration.STNetSection, MELRERO.Core"); without that
 * section the defaults below apply.
 */
using System.Configuration;

namespace MELRERO.Core.Net.Configuration
{
    public enum IPAddressHandling
    {
        /// <summary>IPv4 addresses are put first in resolved address lists.</summary>
        PreferIPv4,
        /// <summary>Address lists keep the resolver's order.</summary>
        HandleAll
    }

    public sealed class STNetSection : ConfigurationSection
    {
        public const string SectionName = "stNet";

        [ConfigurationProperty("ipAddressHandling", DefaultValue = IPAddressHandling.PreferIPv4)]
        public IPAddressHandling IPAddressHandling
        {
            get => (IPAddressHandling)this["ipAddressHandling"];
            set => this["ipAddressHandling"] = value;
        }

        public static STNetSection GetSection()
        {
            return ConfigurationManager.GetSection(SectionName) as STNetSection ?? new STNetSection();
        }
    }
}
