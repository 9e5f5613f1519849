/*
 * Stands in for System.Security.Cryptography.X509Certificates.CertificateRequest, which Mono 6.8
 * does not support (PlatformNotSupportedException). The DER structures are built with
 * BouncyCastle and signed with the caller's RSA key. Only the members the library calls.
 */
using System.Collections.ObjectModel;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Math;
using Bc = Org.BouncyCastle.Asn1.X509;

namespace System.Security.Cryptography.X509Certificates
{
    /// <summary>
    /// Builds and signs, through BouncyCastle, both a self-signed X.509 certificate and a PKCS#10
    /// request from an RSA key held since construction; each path encodes the subject, the public
    /// key and any added extensions, then signs the DER bytes with the stored hash and padding.
    /// </summary>
    internal sealed class CertificateRequest
    {
        private readonly X500DistinguishedName _subjectName;
        private readonly RSA _key;
        private readonly HashAlgorithmName _hashAlgorithm;
        private readonly RSASignaturePadding _padding;

        public CertificateRequest(X500DistinguishedName subjectName, RSA key, HashAlgorithmName hashAlgorithm, RSASignaturePadding padding)
        {
            _subjectName = subjectName ?? throw new ArgumentNullException(nameof(subjectName));
            _key = key ?? throw new ArgumentNullException(nameof(key));
            _hashAlgorithm = hashAlgorithm;
            _padding = padding;
            RSAParameters parameters = key.ExportParameters(false);
            byte[] rsaPublicKey = new RsaPublicKeyStructure(new BigInteger(1, parameters.Modulus), new BigInteger(1, parameters.Exponent)).GetDerEncoded();
            var rsaOid = new Oid("1.2.840.113549.1.1.1");
            PublicKey = new PublicKey(rsaOid, new AsnEncodedData(rsaOid, DerNull.Instance.GetDerEncoded()), new AsnEncodedData(rsaOid, rsaPublicKey));
        }

        public Collection<X509Extension> CertificateExtensions { get; } = new Collection<X509Extension>();

        public PublicKey PublicKey { get; }

        /// <summary>A certificate issued by its own subject, signed with the request's key, and
        /// carrying that key as its private key.</summary>
        public X509Certificate2 CreateSelfSigned(DateTimeOffset notBefore, DateTimeOffset notAfter)
        {
            // No check that notAfter is later than notBefore here, unlike .NET, which throws
            // ArgumentException.
            var serial = new byte[8];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(serial);
            }
            var name = X509Name.GetInstance(Asn1Object.FromByteArray(_subjectName.RawData));
            var generator = new V3TbsCertificateGenerator();
            generator.SetSerialNumber(new DerInteger(new BigInteger(1, serial)));
            generator.SetIssuer(name);
            generator.SetSubject(name);
            generator.SetStartDate(new Time(notBefore.UtcDateTime));
            generator.SetEndDate(new Time(notAfter.UtcDateTime));
            generator.SetSubjectPublicKeyInfo(SubjectPublicKeyInfo());
            generator.SetSignature(SignatureAlgorithm());
            if (CertificateExtensions.Count > 0)
            {
                generator.SetExtensions(Extensions());
            }
            TbsCertificateStructure toBeSigned = generator.GenerateTbsCertificate();
            var certificate = new X509CertificateStructure(toBeSigned, SignatureAlgorithm(), new DerBitString(Sign(toBeSigned)));
            using (var publicOnly = new X509Certificate2(certificate.GetDerEncoded()))
            {
                return MELRERO.Core.Security.Cryptography.MonoRSACertificateExtensions.CopyWithPrivateKey(publicOnly, _key);
            }
        }

        /// <summary>A PKCS#10 request whose extensionRequest attribute carries the extensions.</summary>
        public byte[] CreateSigningRequest()
        {
            Asn1Set attributes = CertificateExtensions.Count == 0
                ? new DerSet()
                : new DerSet(new AttributePkcs(PkcsObjectIdentifiers.Pkcs9AtExtensionRequest, new DerSet(Extensions())));
            var info = new CertificationRequestInfo(X509Name.GetInstance(Asn1Object.FromByteArray(_subjectName.RawData)), SubjectPublicKeyInfo(), attributes);
            return new CertificationRequest(info, SignatureAlgorithm(), new DerBitString(Sign(info))).GetDerEncoded();
        }

        private Bc.SubjectPublicKeyInfo SubjectPublicKeyInfo()
        {
            return new Bc.SubjectPublicKeyInfo(new AlgorithmIdentifier(PkcsObjectIdentifiers.RsaEncryption, DerNull.Instance), PublicKey.EncodedKeyValue.RawData);
        }

        private X509Extensions Extensions()
        {
            var generator = new X509ExtensionsGenerator();
            foreach (X509Extension extension in CertificateExtensions)
            {
                generator.AddExtension(new DerObjectIdentifier(extension.Oid.Value), extension.Critical, extension.RawData);
            }
            return generator.Generate();
        }

        private AlgorithmIdentifier SignatureAlgorithm()
        {
            DerObjectIdentifier oid;
            // The identifier is always the PKCS#1 v1.5 one for the hash, whatever padding was
            // given, whereas .NET writes an RSASSA-PSS identifier when the padding is PSS.
            if (_hashAlgorithm == HashAlgorithmName.SHA256) oid = PkcsObjectIdentifiers.Sha256WithRsaEncryption;
            else if (_hashAlgorithm == HashAlgorithmName.SHA384) oid = PkcsObjectIdentifiers.Sha384WithRsaEncryption;
            else if (_hashAlgorithm == HashAlgorithmName.SHA512) oid = PkcsObjectIdentifiers.Sha512WithRsaEncryption;
            else if (_hashAlgorithm == HashAlgorithmName.SHA1) oid = PkcsObjectIdentifiers.Sha1WithRsaEncryption;
            else throw new ArgumentOutOfRangeException(nameof(_hashAlgorithm), _hashAlgorithm.Name, "Unsupported hash algorithm.");
            return new AlgorithmIdentifier(oid, DerNull.Instance);
        }

        private byte[] Sign(Asn1Encodable toBeSigned)
        {
            return _key.SignData(toBeSigned.GetDerEncoded(), _hashAlgorithm, _padding);
        }
    }
}
