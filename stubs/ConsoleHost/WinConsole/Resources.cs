/*
 * Stand-in for the console window's string resources: the strings plug-ins ask it for.
 */
using System.Collections.Generic;

namespace CyviVia.ManagementSuite.WinConsole
{
    public static class Resources
    {
        private static readonly Dictionary<string, string> _strings = new Dictionary<string, string>
        {
            { "ProgressEvent.RebuildingClientConfigs", "Rebuilding {0} agent configurations" },
            { "ProgressEvent.FailedToRebuildConfig", "Failed to rebuild the agent configuration: {0}" },
        };

        /// <summary>The string, or the key itself when the console has no such string.</summary>
        public static string GetString(string key)
        {
            string s;
            return _strings.TryGetValue(key, out s) ? s : key;
        }
    }
}
