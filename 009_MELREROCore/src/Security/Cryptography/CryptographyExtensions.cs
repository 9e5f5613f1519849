/*
 * Small lookups on certificates and algorithm OIDs used by the request/response code.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace ST.Security.Cryptography
{
    public static class CryptographyExtensions
    {
        /// <summary>The certificate's subject key identifier as hex text, or null without one.</summary>
        public static string FindSubjectKeyIdentifier(this X509Certificate2 certificate)
        {
            X509Extension extension = certificate.Extensions["2.5.29.14"];
            return extension == null ? null : new X509SubjectKeyIdentifierExtension(extension, extension.Critical).SubjectKeyIdentifier;
        }

        /// <summary>The hash of an RSA PKCS#1 signature algorithm OID (sha256RSA and so on);
        /// null for any other algorithm.</summary>
        public static HashAlgorithmName? FromCompatibleRsaOid(this string signatureAlgorithmOid)
        {
            switch (signatureAlgorithmOid)
            {
                case "1.2.840.113549.1.1.4": return HashAlgorithmName.MD5;
                case "1.2.840.113549.1.1.5": return HashAlgorithmName.SHA1;
                case "1.2.840.113549.1.1.11": return HashAlgorithmName.SHA256;
                case "1.2.840.113549.1.1.12": return HashAlgorithmName.SHA384;
                case "1.2.840.113549.1.1.13": return HashAlgorithmName.SHA512;
                default: return null;
            }
        }
    }
}
