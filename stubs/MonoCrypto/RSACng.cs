/*
 * Stands in for System.Security.Cryptography.RSACng, which Mono 6.8 does not implement
 * (NotImplementedException). The RSA work is handed on to Mono's RSACryptoServiceProvider.
 * Only the members the library calls, plus those RSA requires.
 */
using System.IO;

namespace System.Security.Cryptography
{
    public sealed class RSACng : RSA
    {
        private readonly RSACryptoServiceProvider _rsa;

        public RSACng() : this(2048) {}

        public RSACng(int keySize)
        {
            _rsa = new RSACryptoServiceProvider(keySize);
        }

        /// <summary>Works on its own copy of the key, so the CngKey may be disposed afterwards.</summary>
        public RSACng(CngKey key)
        {
            _rsa = new RSACryptoServiceProvider();
            _rsa.ImportParameters(key.ExportRsaParameters());
        }

        public override int KeySize => _rsa.KeySize;
        public override KeySizes[] LegalKeySizes => _rsa.LegalKeySizes;

        public override RSAParameters ExportParameters(bool includePrivateParameters) => _rsa.ExportParameters(includePrivateParameters);
        public override void ImportParameters(RSAParameters parameters) => _rsa.ImportParameters(parameters);
        public override byte[] SignHash(byte[] hash, HashAlgorithmName hashAlgorithm, RSASignaturePadding padding) => _rsa.SignHash(hash, hashAlgorithm, padding);
        public override bool VerifyHash(byte[] hash, byte[] signature, HashAlgorithmName hashAlgorithm, RSASignaturePadding padding) => _rsa.VerifyHash(hash, signature, hashAlgorithm, padding);

        protected override byte[] HashData(byte[] data, int offset, int count, HashAlgorithmName hashAlgorithm)
        {
            using (var hash = HashAlgorithm.Create(hashAlgorithm.Name))
            {
                return hash.ComputeHash(data, offset, count);
            }
        }

        protected override byte[] HashData(Stream data, HashAlgorithmName hashAlgorithm)
        {
            using (var hash = HashAlgorithm.Create(hashAlgorithm.Name))
            {
                return hash.ComputeHash(data);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _rsa.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
