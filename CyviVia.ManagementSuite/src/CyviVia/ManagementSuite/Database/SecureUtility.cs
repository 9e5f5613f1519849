/*
 * Protects stored secrets (connection strings) for the user the console runs as.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace CyviVia.ManagementSuite.Database
{
    public static class SecureUtility
    {
        public static string Protect(ref string clearText)
        {
            byte[] data = ProtectedData.Protect(Encoding.UTF8.GetBytes(clearText), null, DataProtectionScope.CurrentUser);
            return Convert.ToBase64String(data);
        }

        public static string UnProtect(string protectedText)
        {
            byte[] data = ProtectedData.Unprotect(Convert.FromBase64String(protectedText), null, DataProtectionScope.CurrentUser);
            return Encoding.UTF8.GetString(data);
        }
    }
}
