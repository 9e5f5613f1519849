/*
 * Stands in for the advapi32.dll functions the library calls (Windows only).
 * LookupAccountName knows the machine account: its SID is the machine's domain SID
 * S-1-5-21-a-b-c, whose three sub-authorities are taken from the machine's unique id
 * (/etc/machine-id), so it is stable for the machine and differs between machines.
 * CryptAcquireContext serves CRYPT_DELETEKEYSET, deleting a key container that Mono's
 * RSACryptoServiceProvider keeps.
 */
using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Security.Principal;

namespace Win32Api
{
    internal static class Advapi32
    {
        private const uint CRYPT_DELETEKEYSET = 0x10;
        private const uint CRYPT_MACHINE_KEYSET = 0x20;
        private const int NTE_BAD_KEYSET = unchecked((int)0x80090016);
        private const int SidTypeDomain = 3;

        public static bool LookupAccountName(string systemName, string accountName, byte[] sid, ref uint cbSid, char[] domainName, ref uint cchDomainName, out int peUse)
        {
            peUse = 0;
            string machine = System.Net.Dns.GetHostName().Split('.')[0];
            string idFile = File.Exists("/etc/machine-id") ? "/etc/machine-id" : "/var/lib/dbus/machine-id";
            bool isMachine = accountName != null && (accountName.Equals(machine, StringComparison.OrdinalIgnoreCase)
                || (machine.Length > 15 && accountName.Equals(machine.Substring(0, 15), StringComparison.OrdinalIgnoreCase)));
            // A non-empty system name fails here with ERROR_NONE_MAPPED, where Windows would look
            // the name up on that machine. Every account name other than the machine's fails the
            // same way.
            if (!string.IsNullOrEmpty(systemName) || !isMachine || !File.Exists(idFile))
            {
                return LastError.Fail(LastError.ERROR_NONE_MAPPED);
            }
            string id = File.ReadAllText(idFile).Trim();
            var machineSid = new SecurityIdentifier(string.Format(CultureInfo.InvariantCulture, "S-1-5-21-{0}-{1}-{2}",
                uint.Parse(id.Substring(0, 8), NumberStyles.HexNumber), uint.Parse(id.Substring(8, 8), NumberStyles.HexNumber), uint.Parse(id.Substring(16, 8), NumberStyles.HexNumber)));
            if (sid == null || cbSid < machineSid.BinaryLength || cchDomainName < accountName.Length + 1)
            {
                cbSid = (uint)machineSid.BinaryLength;
                cchDomainName = (uint)accountName.Length + 1;
                return LastError.Fail(LastError.ERROR_INSUFFICIENT_BUFFER);
            }
            machineSid.GetBinaryForm(sid, 0);
            cbSid = (uint)machineSid.BinaryLength;
            uint size = cchDomainName;
            LastError.CopyOut(accountName.ToUpperInvariant(), domainName, ref size, LastError.ERROR_INSUFFICIENT_BUFFER);
            cchDomainName = size;
            peUse = SidTypeDomain;
            return true;
        }

        public static bool CryptAcquireContext(out IntPtr hProv, string container, string provider, uint provType, uint flags)
        {
            hProv = IntPtr.Zero;
            // A call without CRYPT_DELETEKEYSET, or with a null or empty container, fails here
            // with ERROR_INVALID_PARAMETER. Windows instead opens or creates the container and
            // returns a provider handle, and a null container there means the default one.
            if ((flags & CRYPT_DELETEKEYSET) == 0 || string.IsNullOrEmpty(container))
            {
                return LastError.Fail(LastError.ERROR_INVALID_PARAMETER);
            }
            // Mono keeps each key pair of a container (exchange, signature, default) apart.
            bool found = false;
            foreach (int keyNumber in new[] { 1, 2, -1 })
            {
                var parameters = new CspParameters((int)provType, provider, container) { KeyNumber = keyNumber, Flags = CspProviderFlags.UseExistingKey };
                if ((flags & CRYPT_MACHINE_KEYSET) != 0)
                {
                    parameters.Flags |= CspProviderFlags.UseMachineKeyStore;
                }
                try
                {
                    var key = new RSACryptoServiceProvider(parameters) { PersistKeyInCsp = false };
                    key.Clear();
                    found = true;
                }
                catch (CryptographicException)
                {
                }
            }
            if (!found)
            {
                return LastError.Fail(NTE_BAD_KEYSET);
            }
            return true;
        }
    }
}
