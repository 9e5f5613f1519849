/*
 * Stands in for System.Security.Cryptography.CngKey, which Mono 6.8 does not implement (every
 * member throws). RSA keys only: a named key is kept as a key container of Mono's
 * RSACryptoServiceProvider (user or machine store) under the storage provider's name; an
 * imported key lives in memory. Only the members the library calls.
 */
using System.Security.Cryptography;

namespace System.Security.Cryptography
{
    /// <summary>
    /// Keeps an RSA key in an RSACryptoServiceProvider: Create and Open address a named key
    /// container in the user or machine store, Exists tries Open, and Import builds an in-memory
    /// public key; ExportRsaParameters hands out the private part when the key has one.
    /// </summary>
    public sealed class CngKey : IDisposable
    {
        private const string RsaPublicMagic = "RSA1";
        private readonly RSACryptoServiceProvider _rsa;

        private CngKey(RSACryptoServiceProvider rsa)
        {
            _rsa = rsa;
        }

        internal RSAParameters ExportRsaParameters()
        {
            return _rsa.ExportParameters(!_rsa.PublicOnly);
        }

        public static CngKey Create(CngAlgorithm algorithm, string keyName, CngKeyCreationParameters creationParameters)
        {
            if (algorithm != CngAlgorithm.Rsa)
            {
                throw new NotSupportedException(algorithm.Algorithm);
            }
            int length = 2048;
            foreach (CngProperty property in creationParameters.Parameters)
            {
                if (property.Name == "Length")
                {
                    length = BitConverter.ToInt32(property.GetValue(), 0);
                }
            }
            bool machineKey = (creationParameters.KeyCreationOptions & CngKeyCreationOptions.MachineKey) != 0;
            if (keyName != null && Exists(keyName, creationParameters.Provider, machineKey ? CngKeyOpenOptions.MachineKey : CngKeyOpenOptions.None))
            {
                throw new CryptographicException("The key '" + keyName + "' already exists.");
            }
            var rsa = keyName == null ? new RSACryptoServiceProvider(length) : new RSACryptoServiceProvider(length, Container(keyName, creationParameters.Provider, machineKey, false));
            rsa.ExportParameters(false); // generates the key, which stores a named one
            return new CngKey(rsa);
        }

        public static bool Exists(string keyName, CngProvider provider, CngKeyOpenOptions options)
        {
            try
            {
                Open(keyName, provider, options).Dispose();
                return true;
            }
            catch (CryptographicException)
            {
                return false;
            }
        }

        public static CngKey Open(string keyName, CngProvider provider, CngKeyOpenOptions options)
        {
            return new CngKey(new RSACryptoServiceProvider(Container(keyName, provider, (options & CngKeyOpenOptions.MachineKey) != 0, true)));
        }

        /// <summary>Reads a BCRYPT_RSAKEY_BLOB public key (GenericPublicBlob).</summary>
        public static CngKey Import(byte[] keyBlob, CngKeyBlobFormat format)
        {
            // Only a GenericPublicBlob with the RSA1 magic is read here, whereas .NET
            // CngKey.Import accepts other blob formats too.
            if (format != CngKeyBlobFormat.GenericPublicBlob || keyBlob.Length < 24 || Text.Encoding.ASCII.GetString(keyBlob, 0, 4) != RsaPublicMagic)
            {
                throw new CryptographicException("Unsupported key blob.");
            }
            int exponentLength = BitConverter.ToInt32(keyBlob, 8);
            int modulusLength = BitConverter.ToInt32(keyBlob, 12);
            var parameters = new RSAParameters { Exponent = new byte[exponentLength], Modulus = new byte[modulusLength] };
            Array.Copy(keyBlob, 24, parameters.Exponent, 0, exponentLength);
            Array.Copy(keyBlob, 24 + exponentLength, parameters.Modulus, 0, modulusLength);
            var rsa = new RSACryptoServiceProvider();
            rsa.ImportParameters(parameters);
            return new CngKey(rsa);
        }

        public void Delete()
        {
            _rsa.PersistKeyInCsp = false;
            _rsa.Clear();
        }

        public void Dispose()
        {
            _rsa.Dispose();
        }

        private static CspParameters Container(string keyName, CngProvider provider, bool machineKey, bool existing)
        {
            var parameters = new CspParameters(24, provider.Provider, keyName);
            parameters.Flags = (machineKey ? CspProviderFlags.UseMachineKeyStore : CspProviderFlags.NoFlags) | (existing ? CspProviderFlags.UseExistingKey : CspProviderFlags.NoFlags);
            return parameters;
        }
    }
}
