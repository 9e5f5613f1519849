/*
 * Builds a self-signed X.509 certificate for an RSA key. It wraps the subject in a distinguished
 * name, signs with PKCS#1 padding and the given hash, and adds a subject key identifier computed
 * from the public key before any caller-supplied extensions.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace MELRERO.Core.Security.Cryptography {
    public static class Certificate {
        public static X509Certificate2 CreateSelfSigned(String subjectName, DateTime start, DateTime expire, RSA key, HashAlgorithmName hashAlgorithm, X509ExtensionCollection extensions) {
            Argument.NotNullOrEmpty(subjectName, "subjectName");
            Argument.NotNull(key, "key");
            var distinguishedName = new X500DistinguishedName(subjectName);
            var request = new CertificateRequest(distinguishedName, key, hashAlgorithm, RSASignaturePadding.Pkcs1);
            // The identifier is always present and non-critical. CertificateRequestor later
            // searches by it to pair an issued certificate with this one.
            request.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(request.PublicKey, false));
            // A null collection simply adds nothing further.
            if (extensions != null) {
                foreach (var extension in extensions) {
                    request.CertificateExtensions.Add(extension);
                }//foreach
            }//if
            return request.CreateSelfSigned(start, expire);
        }//CreateSelfSigned
    }//Certificate
}//ns
