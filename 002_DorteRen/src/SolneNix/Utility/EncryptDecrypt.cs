/*
 * Text encryption with a pass phrase (AES-256-CBC, key and IV derived from the phrase with
 * PBKDF2, Base64 text), and secrets held in SecureString rather than plain strings.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Text;

namespace SolneNix.Utility
{
    public static class EncryptDecrypt
    {
        private static readonly byte[] Salt = Encoding.ASCII.GetBytes("SolneNix.Utility.EncryptDecrypt");

        private static Aes Create(string sKey)
        {
            Aes aes = Aes.Create();
            // The phrase and fixed salt give the same bytes on every call, so Decrypt rebuilds the
            // key and IV that Encrypt used; a null phrase is treated as an empty one.
            using (Rfc2898DeriveBytes kdf = new Rfc2898DeriveBytes(sKey ?? "", Salt, 1000))
            {
                // The key is the first 32 derived bytes and the IV the next 16; changing this
                // order would stop existing text from decrypting.
                aes.Key = kdf.GetBytes(32);
                aes.IV = kdf.GetBytes(16);
            }
            return aes;
        }

        public static string Encrypt(string sKey, string sText)
        {
            // A null or empty text gives "" without encrypting, and Decrypt maps "" back to "".
            if (string.IsNullOrEmpty(sText)) return "";
            using (Aes aes = Create(sKey))
            using (ICryptoTransform t = aes.CreateEncryptor())
            {
                byte[] b = Encoding.UTF8.GetBytes(sText);
                return Convert.ToBase64String(t.TransformFinalBlock(b, 0, b.Length));
            }
        }

        /// <summary>Reverses Encrypt; throws when the text was not encrypted with this key.</summary>
        public static string Decrypt(string sKey, string sText)
        {
            if (string.IsNullOrEmpty(sText)) return "";
            using (Aes aes = Create(sKey))
            using (ICryptoTransform t = aes.CreateDecryptor())
            {
                // Whitespace around the Base64 text is removed before decoding; text that is not
                // Base64 makes FromBase64String throw.
                byte[] b = Convert.FromBase64String(sText.Trim());
                return Encoding.UTF8.GetString(t.TransformFinalBlock(b, 0, b.Length));
            }
        }

        public static SecureString ToSecureString(string s)
        {
            SecureString ss = new SecureString();
            if (s != null)
                foreach (char c in s) ss.AppendChar(c);
            // The string cannot be changed after this; a null input gives an empty, read-only
            // SecureString.
            ss.MakeReadOnly();
            return ss;
        }

        public static string ToInsecureString(SecureString ss)
        {
            if (ss == null) return "";
            IntPtr p = Marshal.SecureStringToBSTR(ss);
            try
            {
                return Marshal.PtrToStringBSTR(p);
            }
            finally
            {
                // The unmanaged copy is zeroed and freed even when reading it throws.
                Marshal.ZeroFreeBSTR(p);
            }
        }
    }
}
