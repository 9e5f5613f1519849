/*
 * Text stored in binary (image) columns: UTF-16 bytes, as .NET strings hold them.
 */
using System.Text;

namespace DorteRen.Utility
{
    public static class Bytes
    {
        public static byte[] ConvertStringToBytes(string s)
        {
            return Encoding.Unicode.GetBytes(s ?? "");
        }

        public static string ConvertBytesToString(byte[] b)
        {
            return b == null ? "" : Encoding.Unicode.GetString(b).TrimEnd('\0');
        }
    }
}
