/*
 * Turns an encoded public key into an RSA object by having CryptoAPI decode it into a key blob,
 * which is then imported into CNG. GetRsaPublicKey and VerifyData both go through FromEncoded,
 * taking the key from a PublicKey's encoded value and verifying with PKCS#1 padding.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using MELRERO.Core.Win32;

namespace MELRERO.Core.Security.Cryptography {
    public static class PublicKeyExtensions {
        public static RSA FromEncoded(Byte[] publicKey) {
            Argument.NotNullOrEmpty(publicKey, "publicKey");
            UInt32 desiredLength = 0;
            byte[] returnKey;
            SafeHGlobalHandle pBlob;
            // The native call allocates the output buffer and reports its size in desiredLength,
            // which sets how many bytes are copied below.
            var decoded = NativeMethods.CryptoApi.CryptDecodeObjectEx(0x10001, (IntPtr)72, publicKey, (UInt32)publicKey.Length, 0x8000, IntPtr.Zero, out pBlob, ref desiredLength);
            using (pBlob) {
                if (!decoded) {
                    throw new CryptographicException(Marshal.GetLastWin32Error());
                }//if
                // The bytes are copied out before the using block frees the native buffer.
                returnKey=pBlob.ToArray((Int32)desiredLength);
            }//using
            // The imported CngKey handle is disposed after RSACng is built from it.
            using (var key=CngKey.Import(returnKey, CngKeyBlobFormat.GenericPublicBlob)) {
                return new RSACng(key);
            }//using
        }//FromEncoded

        public static RSA GetRsaPublicKey(this PublicKey publicKey) {
            Argument.NotNull(publicKey, "publicKey");
            return FromEncoded(publicKey.EncodedKeyValue.RawData);
        }//GetRsaPublicKey

        public static bool VerifyData(this PublicKey publicKey, Byte[] dataToVerify, Byte[] signature, HashAlgorithmName hashAlgorithm) {
            Argument.NotNull(dataToVerify, "dataToVerify");
            Argument.NotNull(signature, "signature");
            // Each call creates a fresh RSA object and disposes it afterwards. The null check on
            // publicKey happens inside GetRsaPublicKey.
            using (var rsaAlgorithm = publicKey.GetRsaPublicKey()) {
                return rsaAlgorithm.VerifyData(dataToVerify, signature, hashAlgorithm, RSASignaturePadding.Pkcs1);
            }//using
        }//VerifyData (extension method)
    }//PublicKeyExtensions
}//ns
