/*
 * Checks an item name for characters that cannot appear in a file name or a share path.
 */
using System.Collections.Generic;
using System.IO;

namespace CyviVia.ManagementSuite.Data.Utils
{
    public class NameValidation
    {
        private static readonly char[] _extra = { '\\', '/', ':', '*', '?', '"', '<', '>', '|', '%', ';' };

        public bool Validate(string name, out char[] badChars)
        {
            List<char> bad = new List<char>();
            foreach (char c in name ?? "")
            {
                if ((System.Array.IndexOf(_extra, c) >= 0 || System.Array.IndexOf(Path.GetInvalidFileNameChars(), c) >= 0 || char.IsControl(c)) && !bad.Contains(c))
                    bad.Add(c);
            }
            badChars = bad.ToArray();
            return bad.Count == 0;
        }
    }
}
