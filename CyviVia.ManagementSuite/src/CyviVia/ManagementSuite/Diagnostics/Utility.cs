/*
 * Small helpers of the suite's programs.
 */
using System.IO;
using System.Reflection;

namespace CyviVia.ManagementSuite.Diagnostics
{
    public static class Utility
    {
        /// <summary>The folder the assembly was loaded from.</summary>
        public static string GetAssemblyPath(Assembly assembly)
        {
            return Path.GetDirectoryName(assembly.Location);
        }
    }
}
