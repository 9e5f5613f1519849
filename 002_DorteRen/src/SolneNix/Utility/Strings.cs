/*
 * String splitting on a multi-character separator.
 */
using System;

namespace SolneNix.Utility
{
    public static class Strings
    {
        /// <summary>Splits on the separator; null for a null or empty string.</summary>
        public static string[] Split(string s, string sSeparator)
        {
            if (string.IsNullOrEmpty(s)) return null;
            return s.Split(new string[] { sSeparator }, StringSplitOptions.None);
        }

        /// <summary>Splits on the separator, dropping empty parts (a leading or doubled separator).</summary>
        public static string[] Split2(string s, string sSeparator)
        {
            if (string.IsNullOrEmpty(s)) return new string[0];
            return s.Split(new string[] { sSeparator }, StringSplitOptions.RemoveEmptyEntries);
        }
    }
}
