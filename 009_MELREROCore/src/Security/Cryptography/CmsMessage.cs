/*
 * Wraps bytes in a CMS signed-data message and checks such messages against one expected signer
 * certificate. SignMessage embeds the content in the encoding. TryVerifyMessage decodes the
 * message and returns the content only after the signature checks out and every signer certificate
 * present has the expected thumbprint.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using MELRERO.Core.Win32;

namespace MELRERO.Core.Security.Cryptography {
    //https://msdn.microsoft.com/en-us/library/windows/desktop/aa380271(v=vs.85).aspx
    //https://msdn.microsoft.com/en-us/library/bb931395.aspx
    //https://tools.ietf.org/html/rfc4108
    //SIGN: https://msdn.microsoft.com/en-us/library/windows/desktop/aa380245(v=vs.85).aspx
    public static class CmsMessage {
        public static Byte[] SignMessage(Byte[] message, X509Certificate2 signingCertificate) {
            Argument.NotNullOrEmpty(message, "message");
            Argument.NotNull(signingCertificate, "signingCertificate");
            // This overload fixes the digest OID; callers needing another digest use the
            // three-argument overload.
            return SignMessage(message, signingCertificate, new Oid("2.16.840.1.101.3.4.2.1"));
        }//SignMessage

        public static Byte[] SignMessage(Byte[] message, X509Certificate2 signingCertificate, Oid hashAlgorithm) {
            Argument.NotNullOrEmpty(message, "message");
            Argument.NotNull(signingCertificate, "signingCertificate");
            // SignedCms built from a ContentInfo alone is not detached, so the message bytes
            // travel inside the encoded output.
            var content = new ContentInfo(message);
            var signer = new CmsSigner(signingCertificate);
            signer.DigestAlgorithm = hashAlgorithm;
            var signedMessage = new SignedCms(content);
            signedMessage.ComputeSignature(signer);
            return signedMessage.Encode();
        }//SignMessage

        /// <summary>
        /// Returns false rather than throwing when the signature check fails or a signer differs,
        /// and message is null in that case. Malformed input still throws from Decode, which is
        /// outside the try.
        /// </summary>
        public static bool TryVerifyMessage(Byte[] encodedMessage, X509Certificate2 certificate, out Byte[] message) {
            Argument.NotNullOrEmpty(encodedMessage, "encodedMessage");
            Argument.NotNull(certificate, "certificate");
            var signedMessage = new SignedCms();
            signedMessage.Decode(encodedMessage);
            var requiredSigners = new X509Certificate2Collection(certificate);
            try {
                // The certificate is offered as an extra store for locating signer certificates.
                // Passing true verifies only the signature and skips chain building and validity
                // checks.
                signedMessage.CheckSignature(requiredSigners, true);
                foreach (SignerInfo signerInfo in signedMessage.SignerInfos) {
                    var signerCertificate = signerInfo.Certificate;
                    // Thumbprints are compared case-insensitively. A signer whose certificate is
                    // absent from the message is not rejected by this loop.
                    if (signerCertificate != null && !String.Equals(signerCertificate.Thumbprint, certificate.Thumbprint, StringComparison.OrdinalIgnoreCase)) {
                        message = null;
                        return false;
                    }
                }
            } catch (CryptographicException) {
                message = null;
                return false;
            }//try/catch
            message = signedMessage.ContentInfo.Content;
            return true;
        }//TryVerifyMessage
    }//CmsMessage
}//ns
