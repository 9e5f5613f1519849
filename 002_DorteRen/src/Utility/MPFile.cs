/*
 * Whole-file text reads and writes. Reads return "" when the file cannot be read.
 */
using System;
using System.IO;
using System.Text;

namespace DorteRen.Utility
{
    public static class MPFile
    {
        /// <summary>Whether a folder exists; with bCreate a missing one is made (bAsk: only after the user agrees).</summary>
        public static bool CheckDir(string sDir, bool bCreate, bool bAsk)
        {
            if (string.IsNullOrEmpty(sDir) || System.IO.Directory.Exists(sDir)) return true;
            if (!bCreate) return false;
            if (bAsk && System.Windows.Forms.MessageBox.Show("Create the folder " + sDir + "?", sDir,
                System.Windows.Forms.MessageBoxButtons.YesNo) != System.Windows.Forms.DialogResult.Yes)
                return false;
            try { System.IO.Directory.CreateDirectory(sDir); return true; }
            catch { return false; }
        }

        public static string LoadTextFile(string sFile)
        {
            try
            {
                return File.ReadAllText(sFile);
            }
            catch
            {
                return "";
            }
        }

        /// <summary>Scan and export files may be UTF-16 or UTF-8 (with or without a byte-order mark); NULs are dropped.</summary>
        public static string LoadScanFile(string sFile)
        {
            try
            {
                using (StreamReader r = new StreamReader(sFile, Encoding.UTF8, true))
                    return r.ReadToEnd().Replace("\0", "");
            }
            catch
            {
                return "";
            }
        }

        public static bool SaveTextFile(string sFile, string sText)
        {
            try
            {
                File.WriteAllText(sFile, sText ?? "", Encoding.UTF8);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>Replaces the characters that are not allowed in a file name with '_'.</summary>
        public static string RemoveBadChars(string sName)
        {
            if (sName == null) return "";
            StringBuilder sb = new StringBuilder(sName.Length);
            foreach (char c in sName)
                sb.Append("\\/:*?\"<>|".IndexOf(c) >= 0 || char.IsControl(c) ? '_' : c);
            return sb.ToString();
        }
    }
}
