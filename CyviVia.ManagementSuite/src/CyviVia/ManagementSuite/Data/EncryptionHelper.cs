/*
 * Encrypts text handed to the console's own helper programs, readable only by the same user.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace CyviVia.ManagementSuite.Data
{
    public static class EncryptionHelper
    {
        public static string Encrypt(string clearText)
        {
            return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(clearText), null, DataProtectionScope.CurrentUser));
        }
    }
}
