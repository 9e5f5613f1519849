/*
 * Creates, opens and deletes RSA keys held by a CryptoAPI provider chosen by provider type 24 and
 * a fixed provider name. Key creation makes either an ephemeral key that lives only in the
 * returned object, or a named persistent container whose store, exportability and key slot come
 * from the caller. OpenRsaKey reaches an existing container with the same provider settings. The
 * DeleteKeyContainer overloads all end in one native acquire-context call with a flags value, not
 * in the managed provider.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using MELRERO.Core.Win32;

namespace MELRERO.Core.Security.Cryptography {
    public static class Capi {
        [SuppressMessage("Microsoft.Usage", "CA2201:DoNotRaiseReservedExceptionTypes", Justification = "An externally-thrown exception.")]
        public static RSACryptoServiceProvider CreateRsaKey(short keyLength) {
            Argument.Nonnegative(keyLength, "keyLength");
            // The ephemeral flag keeps the key out of any named container, so nothing of it
            // remains once the provider is disposed.
            var parameters = new CspParameters(24, "Microsoft Enhanced RSA and AES Cryptographic Provider") { Flags = CspProviderFlags.CreateEphemeralKey };
            var provider = new RSACryptoServiceProvider(keyLength, parameters);
            try {
                //To avoid an expensive key generation operation at runtime, we will initialize the provider here.
                var tryKeyLength = provider.KeySize;
                return provider;
            } catch (Exception) {
                // If the key fails while it is being materialised, the provider is disposed and
                // the original exception is rethrown, so the caller is not left holding a
                // half-built object.
                provider.Dispose();
                throw;
            }
        }//CreateRsaKey

        public static RSACryptoServiceProvider CreateRsaKey(short keyLength, string keyContainerName, bool machineKey, bool exportable, KeyNumber keyNumber) {
            Argument.Nonnegative(keyLength, "keyLength");
            Argument.NotNullOrEmpty(keyContainerName, "keyContainerName");
            // Exportable picks one raw CspProviderFlags value and non-exportable picks the other.
            // A true machineKey adds the machine store bit, so exportable true with machineKey
            // true gives 0x10 | UseMachineKeyStore.
            var flags = (CspProviderFlags)(exportable ? 0x10 : 0x04);
            if (machineKey) {
                flags |= CspProviderFlags.UseMachineKeyStore;
            }//if
            // The keyNumber enum is passed as its integer value to select the key slot within the
            // container.
            var parameters = new CspParameters(24, "Microsoft Enhanced RSA and AES Cryptographic Provider", keyContainerName) { KeyNumber = (int)keyNumber, Flags = flags };
            return new RSACryptoServiceProvider(keyLength, parameters);
        }//CreateRsaKey

        //https://msdn.microsoft.com/en-us/library/windows/desktop/aa379886(v=vs.85).aspx
        public static void DeleteKeyContainer(CspKeyContainerInfo keyContainerInfo) {
            DeleteKeyContainer(keyContainerInfo, true);
        }//DeleteKeyContainer

        /// <summary>
        /// Passes the info object's container name, provider name, provider type and store location
        /// on, so the container is looked up where it was created.
        /// </summary>
        public static bool DeleteKeyContainer(CspKeyContainerInfo keyContainerInfo, bool throwIfMissing) {
            Argument.NotNull(keyContainerInfo, "keyContainerInfo");
            return DeleteKeyContainer(keyContainerInfo.KeyContainerName, keyContainerInfo.ProviderName, keyContainerInfo.ProviderType, keyContainerInfo.MachineKeyStore, throwIfMissing);
        }//DeleteKeyContainer

        public static void DeleteKeyContainer(String keyContainerName, String providerName, Int32 providerType, Boolean machineKeyStore) {
            DeleteKeyContainer(keyContainerName, providerName, providerType, machineKeyStore, true);
        }//DeleteKeyContainer

        public static bool DeleteKeyContainer(String keyContainerName, String providerName, Int32 providerType, Boolean machineKeyStore, bool throwIfMissing) {
            Argument.NotNullOrEmpty(keyContainerName, "keyContainerName");
            // A true machineKeyStore ORs in 0x20, so a machine-store call passes 0x30 and a
            // user-store call passes 0x10.
            var flags = 0x10u;
            if (machineKeyStore) {
                flags |= 0x20u;
            }//if
            IntPtr handle;
            if (!NativeMethods.CryptoApi.CryptAcquireContext(out handle, keyContainerName, providerName, (UInt32)providerType, (UInt32)flags)) {
                // The error is read straight after the failed call, before anything else can
                // replace the stored error code.
                var hresult = Marshal.GetLastWin32Error();
                // unchecked is needed because the constant exceeds Int32.MaxValue; it reinterprets
                // the same 32 bits as the negative int that GetLastWin32Error returns. Only this
                // one code becomes false, and only when throwIfMissing is off.
                if (!throwIfMissing && (hresult==unchecked((int)0x80090016))) {
                    return false;
                }
                throw new CryptographicException(hresult);
            }//if
            return true;
        }//DeleteKeyContainer

        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", Justification = "Creation of CSP instance without ReleaseContext is intentional.")]
        public static RSACryptoServiceProvider OpenRsaKey(String keyContainerName, bool machineKey, KeyNumber keyNumber) {
            Argument.NotNullOrEmpty(keyContainerName, "keyContainerName");
            // UseExistingKey opens the named container instead of creating one, so a missing
            // container makes the constructor throw.
            var flags = CspProviderFlags.UseExistingKey;
            if (machineKey) {
                flags |= CspProviderFlags.UseMachineKeyStore;
            }//if
            return new RSACryptoServiceProvider(new CspParameters(24, "Microsoft Enhanced RSA and AES Cryptographic Provider", keyContainerName) { KeyNumber = (int)keyNumber, Flags = flags });
        }//OpenRsaKey
    }//Capi
}//ns
