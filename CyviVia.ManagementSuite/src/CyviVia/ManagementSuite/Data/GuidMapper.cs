/*
 * Maps the guids of imported items to the guids they were given on this core. A guid that was not
 * remapped is returned as it is.
 */
using System.Collections.Generic;

namespace CyviVia.ManagementSuite.Data
{
    public static class GuidMapper
    {
        private static readonly Dictionary<string, string> _map = new Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase);

        public static void Add(string oldGuid, string newGuid)
        {
            _map[oldGuid] = newGuid;
        }

        public static string Lookup(object context, string guid)
        {
            string mapped;
            if (!string.IsNullOrEmpty(guid) && _map.TryGetValue(guid, out mapped))
                return mapped;
            return guid;
        }
    }
}
