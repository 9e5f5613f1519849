/*
 * Scan-file paths ("Software - Package", under the Computer root) and BNF names
 * ("Computer.Software.Package"); the conversions are the metadata cache's own.
 */
using DorteRen.Database.Common;

namespace SolneNix.Utility
{
    public static class ScanFileManipulate
    {
        public static string ConvertToBNF(string sPath)
        {
            return sPath == null ? null : CachedMetaDataBase.ConvertDashedToBNF(sPath);
        }

        public static string ConvertFromBNF(string sBNF)
        {
            return sBNF == null ? null : CachedMetaDataBase.ConvertFromBNFToDashed(sBNF);
        }

        /// <summary>The parts of a BNF name (quotes removed); null for an empty name.</summary>
        public static string[] SplitBNF(string sBNF)
        {
            if (string.IsNullOrEmpty(sBNF)) return null;
            return CachedMetaDataBase.SplitBNF(sBNF);
        }
    }
}
