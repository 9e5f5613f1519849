/*
 * The PKCS#9 extensionRequest attribute (OID 1.2.840.113549.1.9.14, szOID_RSA_certExtensions) of a
 * certificate request: its value is the DER SEQUENCE of the X.509 extensions asked for.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using MELRERO.Core.Security.Cryptography;
using Org.BouncyCastle.Asn1;
using X509ExtensionsGenerator = Org.BouncyCastle.Asn1.X509.X509ExtensionsGenerator;
using BcExtensions = Org.BouncyCastle.Asn1.X509.X509Extensions;

namespace ST.Security.Cryptography
{
    public sealed class X509RsaCertExtensionsExtension : X509Extension
    {
        /// <summary>
        /// This is an attribute OID, carried in an X509Extension so that RawData holds the DER
        /// SEQUENCE of requested extensions.
        /// </summary>
        public const string ExtensionRequestOid = "1.2.840.113549.1.9.14";
        private readonly X509ExtensionCollection _requestedExtensions;

        public X509RsaCertExtensionsExtension(X509ExtensionCollection extensions, bool critical)
            : base(new Oid(ExtensionRequestOid), Encode(extensions), critical)
        {
            // Decoding the bytes just encoded means RequestedExtensions reflects the DER form,
            // with known OIDs as typed classes, not the instances passed in.
            _requestedExtensions = Decode(RawData);
        }

        /// <summary>A null value stands for an empty list.</summary>
        public X509RsaCertExtensionsExtension(AsnEncodedData encodedExtensions, bool critical)
            : base(new Oid(ExtensionRequestOid), encodedExtensions?.RawData ?? new DerSequence().GetDerEncoded(), critical)
        {
            // A null argument encodes as an empty SEQUENCE (30 00), which decodes to an empty
            // collection.
            _requestedExtensions = Decode(RawData);
        }

        public X509ExtensionCollection RequestedExtensions => _requestedExtensions;

        private static byte[] Encode(X509ExtensionCollection extensions)
        {
            // A null or empty collection gives the same empty SEQUENCE without using the
            // generator.
            if (extensions == null || extensions.Count == 0)
            {
                return new DerSequence().GetDerEncoded();
            }
            var generator = new X509ExtensionsGenerator();
            foreach (X509Extension extension in extensions)
            {
                // Each extension's RawData is its inner value; the generator wraps it in an OCTET
                // STRING under its OID and critical flag.
                generator.AddExtension(new DerObjectIdentifier(extension.Oid.Value), extension.Critical, extension.RawData);
            }
            return generator.Generate().GetDerEncoded();
        }

        /// <summary>Known extensions come back as their typed classes, as a certificate's do.</summary>
        private static X509ExtensionCollection Decode(byte[] rawData)
        {
            var result = new X509ExtensionCollection();
            // Malformed bytes make parsing throw here, so both constructors throw rather than
            // build an unusable object.
            var extensions = BcExtensions.GetInstance(Asn1Object.FromByteArray(rawData));
            foreach (DerObjectIdentifier oid in extensions.GetExtensionOids())
            {
                var extension = extensions.GetExtension(oid);
                // GetOctets strips the OCTET STRING wrapper, so data holds the same inner value as
                // a certificate extension's RawData.
                var data = new AsnEncodedData(oid.Id, extension.Value.GetOctets());
                // Five OIDs map to typed classes: subject key identifier, key usage, subject
                // alternative name, basic constraints and enhanced key usage; every other OID
                // stays a plain X509Extension.
                switch (oid.Id)
                {
                    case "2.5.29.14": result.Add(new X509SubjectKeyIdentifierExtension(data, extension.IsCritical)); break;
                    case "2.5.29.15": result.Add(new X509KeyUsageExtension(data, extension.IsCritical)); break;
                    case "2.5.29.17": result.Add(new X509SubjectAlternativeNameExtension(data, extension.IsCritical)); break;
                    case "2.5.29.19": result.Add(new X509BasicConstraintsExtension(data, extension.IsCritical)); break;
                    case "2.5.29.37": result.Add(new X509EnhancedKeyUsageExtension(data, extension.IsCritical)); break;
                    default: result.Add(new X509Extension(data, extension.IsCritical)); break;
                }
            }
            return result;
        }
    }
}
