/*
 * Stands in for System.Security.Cryptography.X509Certificates.RSACertificateExtensions (the two
 * extension methods the library calls) where Mono 6.8
 * falls short: Mono's X509Store keeps certificates only, so a certificate read back from a store has
 * lost its private key, and GetRSAPrivateKey hands out the certificate's own key object instead of
 * a new one the caller may dispose. Here CopyWithPrivateKey also keeps the key in the user's key
 * container named after the certificate's thumbprint (Mono's RSACryptoServiceProvider store), and
 * GetRSAPrivateKey returns a new RSA object from the certificate's key or from that container.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

// In the library's namespace so that its classes find these two methods before the framework's.
namespace MELRERO.Core.Security.Cryptography
{
    internal static class MonoRSACertificateExtensions
    {
        public static X509Certificate2 CopyWithPrivateKey(this X509Certificate2 certificate, RSA privateKey)
        {
            if (privateKey == null)
            {
                throw new ArgumentNullException(nameof(privateKey));
            }
            RSAParameters key = privateKey.ExportParameters(true);
            X509Certificate2 result;
            using (var minimal = new MinimalIntegersRsa(key))
            {
                result = RSACertificateExtensions.CopyWithPrivateKey(certificate, minimal);
            }
            using (var container = new RSACryptoServiceProvider(Container(result)))
            {
                container.ImportParameters(key);
                container.PersistKeyInCsp = true;
            }
            return result;
        }

        public static RSA GetRSAPrivateKey(this X509Certificate2 certificate)
        {
            var rsa = new RSACryptoServiceProvider();
            try
            {
                if (certificate.PrivateKey is RSA key)
                {
                    rsa.ImportParameters(key.ExportParameters(true));
                    return rsa;
                }
                var parameters = Container(certificate);
                parameters.Flags = CspProviderFlags.UseExistingKey;
                using (var container = new RSACryptoServiceProvider(parameters))
                {
                    rsa.ImportParameters(container.ExportParameters(true));
                    return rsa;
                }
            }
            catch (CryptographicException)
            {
                rsa.Dispose();
                return null;
            }
        }

        /// <summary>Mono encodes a key integer that starts with a zero byte as non-minimal DER, which
        /// its native certificate code then rejects (the copy silently has no key); this hands Mono
        /// the same key with its integers stripped of leading zeros.</summary>
        private sealed class MinimalIntegersRsa : RSA
        {
            private readonly RSAParameters _parameters;

            public MinimalIntegersRsa(RSAParameters parameters)
            {
                _parameters = new RSAParameters
                {
                    Modulus = Strip(parameters.Modulus), Exponent = Strip(parameters.Exponent), D = Strip(parameters.D),
                    P = Strip(parameters.P), Q = Strip(parameters.Q), DP = Strip(parameters.DP), DQ = Strip(parameters.DQ), InverseQ = Strip(parameters.InverseQ)
                };
                KeySizeValue = parameters.Modulus.Length * 8;
            }

            public override RSAParameters ExportParameters(bool includePrivateParameters) => _parameters;
            public override void ImportParameters(RSAParameters parameters) => throw new NotSupportedException();

            private static byte[] Strip(byte[] value)
            {
                int start = 0;
                while (start < value.Length - 1 && value[start] == 0)
                {
                    start++;
                }
                var result = new byte[value.Length - start];
                Array.Copy(value, start, result, 0, result.Length);
                return result;
            }
        }

        private static CspParameters Container(X509Certificate2 certificate)
        {
            return new CspParameters(24) { KeyContainerName = "certificate-" + certificate.Thumbprint };
        }
    }
}
