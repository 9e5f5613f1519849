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

        /// <summary>The text's UTF-8 bytes as hex digits (how a report hands SQL to its drill-down page in a form field).</summary>
        public static string StringToHex(string s)
        {
            return BitConverter.ToString(System.Text.Encoding.UTF8.GetBytes(s ?? "")).Replace("-", "");
        }

        /// <summary>The text that StringToHex wrote.</summary>
        public static string HexToString(string hex)
        {
            var b = new byte[(hex ?? "").Length / 2];
            for (int i = 0; i < b.Length; i++)
                b[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            return System.Text.Encoding.UTF8.GetString(b);
        }
    }
}
