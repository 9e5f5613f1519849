/*
 * Tests for the cryptography helpers: RSA keys from the Capi and Cng wrappers, and self-signed
 * certificates with key-usage and alternative-name extensions. They also cover raw and CMS
 * signatures, certificate requests decoded back into their parts, installing an issued certificate
 * against the pending request, and argument checks. Named keys and installed certificates are
 * removed by the tests that create them. The request test writes to the current user's certificate
 * stores.
 */
using System;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using MELRERO.Core.Security.Cryptography;
using Xunit;

namespace MELRERO.Core.Tests
{
    public class CryptographyTests
    {
        /// <summary>
        /// Provider name passed to Capi.DeleteKeyContainer, together with the value 24, in
        /// NamedKeysAreCreatedOpenedAndDeleted.
        /// </summary>
        private const string Provider = "Microsoft Enhanced RSA and AES Cryptographic Provider";

        /// <summary>
        /// Each call builds a new collection, so every test and comparison gets its own extension
        /// objects. Index 1 is the alternative-name extension, with one ASCII name, one non-ASCII
        /// name and the IPv4 loopback.
        /// </summary>
        private static X509ExtensionCollection Extensions() => new X509ExtensionCollection
        {
            new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature, true),
            new X509SubjectAlternativeNameExtension(new[] { "localhost", "bücher.example" }, new[] { IPAddress.Loopback }, false)
        };

        [Fact]
        public void SelfSignedCertificateSignsAndVerifiesMessages()
        {
            using (var key = Capi.CreateRsaKey(2048))
            using (var cert = Certificate.CreateSelfSigned("CN=core test", DateTime.UtcNow, DateTime.UtcNow.AddDays(1), key, HashAlgorithmName.SHA256, Extensions()))
            {
                Assert.True(cert.HasPrivateKey);
                Assert.Equal("CN=core test", cert.Subject);
                var san = new X509SubjectAlternativeNameExtension(cert.Extensions["2.5.29.17"], false);
                Assert.Equal(new[] { "localhost", "bücher.example" }, san.DnsNames);
                Assert.Equal(IPAddress.Loopback, san.IPAddresses.Single());

                var data = Encoding.UTF8.GetBytes("payload");
                var signature = key.SignData(data, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                Assert.True(cert.PublicKey.VerifyData(data, signature, HashAlgorithmName.SHA256));
                // The same signature over different bytes must fail, which ties the check to the
                // signed data.
                Assert.False(cert.PublicKey.VerifyData(Encoding.UTF8.GetBytes("other"), signature, HashAlgorithmName.SHA256));

                var message = CmsMessage.SignMessage(data, cert);
                // The out parameter returns the content embedded in the signed message.
                Assert.True(CmsMessage.TryVerifyMessage(message, cert, out var content));
                Assert.Equal(data, content);
                // A changed content byte breaks the signature.
                int at = IndexOf(message, data);
                // XOR with 0x20 flips one bit of the first content byte, turning 'p' (0x70) into
                // 'P' (0x50). The message stays well formed, but its content no longer matches the
                // signature.
                message[at] ^= 0x20;
                Assert.False(CmsMessage.TryVerifyMessage(message, cert, out content));
                // A failed verification is expected to leave content null rather than return the
                // tampered bytes.
                Assert.Null(content);
            }
        }

        [Fact]
        public void RequestIsDecodedVerifiedAndItsResponseInstalled()
        {
            using (var key = Capi.CreateRsaKey(2048))
            {
                // The request is generated with the shared extensions and names the
                // enrollment-requests store, which the InstallResponse calls below also name.
                var request = CertificateRequestor.GenerateRequest("CN=requester", key, HashAlgorithmName.SHA256, Extensions(), CertificateRequestor.EnrollmentRequestsStoreName, StoreLocation.CurrentUser);
                var info = new CertificationRequestInfo(request);
                Assert.Equal("CN=requester", info.Subject.Name);
                Assert.True(info.IsSignatureValid());
                // HasExtension is given separately built objects, so matching goes by content and
                // not by reference. A key usage with different flags is not found.
                Assert.True(info.HasExtension(Extensions()[1]));
                Assert.True(info.HasExtension(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature, true)));
                Assert.False(info.HasExtension(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign, true)));
                // Equal moduli tie the decoded public key to the key that created the request.
                Assert.Equal(key.ExportParameters(false).Modulus, info.SubjectPublicKeyInfo.GetRsaPublicKey().ExportParameters(false).Modulus);

                // The last byte of a DER certification request lies in its trailing signature, so
                // flipping it leaves the request decodable but with an invalid signature.
                request[request.Length - 1] ^= 0xFF;
                Assert.False(new CertificationRequestInfo(request).IsSignatureValid());

                // The issued certificate carries the requested key, as an authority's answer does.
                using (var issued = Certificate.CreateSelfSigned("CN=requester", DateTime.UtcNow, DateTime.UtcNow.AddDays(1), key, HashAlgorithmName.SHA256, null))
                {
                    // The first install of the response succeeds, and the same response is
                    // expected to be refused a second time.
                    Assert.True(CertificateRequestor.InstallResponse(StoreName.My, StoreLocation.CurrentUser, issued.RawData, CertificateRequestor.EnrollmentRequestsStoreName, StoreLocation.CurrentUser));
                    Assert.False(CertificateRequestor.InstallResponse(StoreName.My, StoreLocation.CurrentUser, issued.RawData, CertificateRequestor.EnrollmentRequestsStoreName, StoreLocation.CurrentUser));
                    using (var my = new X509Store(StoreName.My, StoreLocation.CurrentUser))
                    {
                        my.Open(OpenFlags.ReadWrite);
                        var installed = my.Certificates.Find(X509FindType.FindByThumbprint, issued.Thumbprint, false);
                        Assert.Equal(1, installed.Count);
                        // Removes the installed certificate so later runs do not find a leftover
                        // copy with the same thumbprint.
                        my.Remove(installed[0]);
                    }
                }
            }
        }

        /// <summary>
        /// Linear search that tries every start offset from 0 to haystack.Length - needle.Length
        /// and returns the first match. For example, a 7-byte needle in a 100-byte message tries
        /// offsets 0 through 93. First throws if the needle is absent.
        /// </summary>
        private static int IndexOf(byte[] haystack, byte[] needle)
        {
            return Enumerable.Range(0, haystack.Length - needle.Length + 1).First(i => haystack.Skip(i).Take(needle.Length).SequenceEqual(needle));
        }

        [Fact]
        public void RequestNeedsCertificateWithPrivateKey()
        {
            using (var key = Capi.CreateRsaKey(1024))
            using (var cert = Certificate.CreateSelfSigned("CN=public", DateTime.UtcNow, DateTime.UtcNow.AddDays(1), key, HashAlgorithmName.SHA256, null))
            using (var publicOnly = new X509Certificate2(cert.RawData))
            {
                // Building from RawData keeps only the DER certificate, so publicOnly has no
                // private key and the constructor must reject it.
                var error = Assert.Throws<ArgumentException>(() => new CertificationRequestInfo(publicOnly));
                Assert.Contains("does not have a private key", error.Message);
            }
        }

        [Fact]
        public void NamedKeysAreCreatedOpenedAndDeleted()
        {
            // The GUID suffix gives each run its own container name, so names from earlier runs
            // cannot clash.
            string name = "core-test-" + Guid.NewGuid().ToString("N");
            using (var key = Capi.CreateRsaKey(1024, name, false, true, KeyNumber.Exchange))
            {
                // Exporting the public parameters shows the new key is usable before it is closed
                // and reopened by name.
                key.ExportParameters(false);
            }
            using (var key = Capi.OpenRsaKey(name, false, KeyNumber.Exchange))
            {
                Assert.Equal(1024, key.KeySize);
            }
            // The first delete finds the container and returns true. Once it is gone, the
            // five-argument form returns false and the four-argument form throws.
            Assert.True(Capi.DeleteKeyContainer(name, Provider, 24, false, true));
            Assert.False(Capi.DeleteKeyContainer(name, Provider, 24, false, false));
            Assert.Throws<CryptographicException>(() => Capi.DeleteKeyContainer(name, Provider, 24, false));

            // The same name is reused for a Cng key, which is then opened by name.
            Cng.CreateRsaKey(1024, name, false, true).Dispose();
            using (var key = Cng.OpenRsaKey(name, false))
            {
                Assert.Equal(1024, key.KeySize);
            }
            // As with Capi, deleting twice gives true and then false, and opening a deleted key
            // throws.
            Assert.True(Cng.DeleteKey(name, false, false));
            Assert.False(Cng.DeleteKey(name, false, false));
            Assert.Throws<CryptographicException>(() => Cng.OpenRsaKey(name, false));
        }

        [Fact]
        public void AlternativeNameNeedsANameOrAnAddress()
        {
            // Empty DNS and address lists together are rejected, and the message names both
            // parameters.
            var error = Assert.Throws<ArgumentException>(() => new X509SubjectAlternativeNameExtension(new string[0], new IPAddress[0], false));
            Assert.Equal("dnsNames - or - ipAddresses must not be empty.", error.Message);
            // A negative key size is expected to be out of range.
            Assert.Throws<ArgumentOutOfRangeException>(() => Cng.CreateRsaKey(-1));
        }
    }
}
