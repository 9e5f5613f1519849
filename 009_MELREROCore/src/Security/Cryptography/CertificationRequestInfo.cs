/*
 * Represents a certification request as ASN.1 data, built either from a certificate holding a
 * private key or parsed from raw bytes. From a certificate, it copies the subject, public key and
 * extensions into fields and lets CertificateRequest produce the signed encoding kept in RawData.
 * From bytes, it asks CryptoAPI to decode those same fields back out. The requested extensions sit
 * in one attribute wrapped by X509RsaCertExtensionsExtension, which is held both in its own field
 * and inside the attributes collection, and the HasExtension overloads test against it.
 * IsSignatureValid checks the raw encoding against the request's own public key.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using MELRERO.Core.Properties;
using MELRERO.Core.Win32;
using ST.Security.Cryptography;

namespace MELRERO.Core.Security.Cryptography {
    using Cryptlib = NativeMethods.CryptoApi;

    //https://msdn.microsoft.com/en-us/library/system.security.cryptography.x509certificates.tbscertificate(v=VS.110).aspx
    public sealed class CertificationRequestInfo:AsnEncodedData {
        /// <summary>
        /// _attributes holds every request attribute. Both constructors set _requestedExtensions,
        /// so it is not null once construction has finished.
        /// </summary>
        private X509ExtensionCollection _attributes;
        private X509RsaCertExtensionsExtension _requestedExtensions;
        private X500DistinguishedName _subject;
        private PublicKey _subjectPublicKeyInfo;

        public CertificationRequestInfo(X509Certificate2 certificateToRequest):base(){
            Argument.NotNull(certificateToRequest, "certificateToRequest");
            if (!certificateToRequest.HasPrivateKey) {
                throw new ArgumentException(Core.Properties.Resources.MustHavePrivateKey, "certificateToRequest");
            }//if
            // The base object was built without an OID, so one is assigned here; it is the same
            // value the raw-bytes constructor passes to its base.
            Oid = new Oid("1.2.840.113549.1.10");
            _subject = certificateToRequest.SubjectName;
            _subjectPublicKeyInfo = certificateToRequest.PublicKey;
            _attributes = new X509ExtensionCollection();
            // The certificate's extensions become one attribute object, stored both in
            // _requestedExtensions and in _attributes, so both views refer to the same instance.
            _requestedExtensions = new X509RsaCertExtensionsExtension(certificateToRequest.Extensions, true);
            _attributes.Add(_requestedExtensions);
            // Encode runs last and depends on the private-key check above, because it signs with
            // that key.
            Encode(certificateToRequest);
        }//ctor

        /// <summary>
        /// Decode fills every field from RawData and throws a Win32Exception when CryptoAPI cannot
        /// parse the bytes.
        /// </summary>
        public CertificationRequestInfo(Byte[] rawData):base("1.2.840.113549.1.10", rawData) {
            Decode();
        }//ctor

        public X509ExtensionCollection Attributes {
            get { return _attributes; }
        }//Attributes

        public X509ExtensionCollection RequestedExtensions {
            // The wrapper is always set, even from null data in Decode, so this getter does not
            // dereference a null field.
            get { return _requestedExtensions.RequestedExtensions; }
        }//RequestedExtensions

        public X500DistinguishedName Subject {
            get { return _subject; }
        }//Subject

        public PublicKey SubjectPublicKeyInfo {
            get { return _subjectPublicKeyInfo; }
        }//SubjectPublicKeyInfo

        /// <summary>
        /// Only RawData is compared, so the OID and the critical flag play no part. The length
        /// check skips entries that cannot match before any bytes are compared. A null argument
        /// returns false.
        /// </summary>
        public Boolean HasExtension(AsnEncodedData extension) {
            if (extension==null) {
                return false;
            }//if
            foreach (X509Extension testExtension in _requestedExtensions.RequestedExtensions) {
                if (testExtension.RawData.Length != extension.RawData.Length) {
                   continue;
                }//if
                var matches = true;
                for (int i = 0; i < extension.RawData.Length; i++){
                    if (testExtension.RawData[i] != extension.RawData[i]) {
                        matches = false;
                        break;
                    }//if
                }//for
                if (matches) {
                    return true;
                }//if
            }//foreach
            return false;
        }//HasExtension

        public Boolean HasExtension(X509KeyUsageExtension extension) {
            if (extension == null) {
                return false;
            }//if
            // If no key-usage entry exists or it has another type, testExtension is null and the
            // lifted comparison is false. The flags must match exactly: a request for
            // DigitalSignature | KeyEncipherment does not match a query for DigitalSignature
            // alone.
            var testExtension = _requestedExtensions.RequestedExtensions["2.5.29.15"] as X509KeyUsageExtension;
            return (extension.KeyUsages==testExtension?.KeyUsages);
        }//HasExtension

        public Boolean HasExtension(X509EnhancedKeyUsageExtension extension) {
            if (extension == null) {
                return false;
            }//if
            // This is a subset test. It returns true when every usage OID in the argument appears
            // in the request, so an argument with an empty usage list returns true whenever the
            // request has this extension.
            var testExtension = _requestedExtensions.RequestedExtensions["2.5.29.37"] as X509EnhancedKeyUsageExtension;
            if (testExtension == null) {
                return false;
            }//if
            foreach (Oid oid in extension.EnhancedKeyUsages) {
                if (testExtension.EnhancedKeyUsages[oid.Value] == null) {
                    return false;
                }//if
            }//foreach
            return true;
        }//HasExtension

        public Boolean IsSignatureValid() {
            // The raw encoding and the public key are marshalled into native structures that the
            // using blocks release after the call. The check uses the key carried in the request
            // itself.
            using (var blob=new Cryptlib.CRYPTOAPI_BLOB(RawData))
            using (var publicKeyInfo=new Cryptlib.CERT_PUBLIC_KEY_INFO(SubjectPublicKeyInfo))
            using (var pPublicKeyInfo=SafeHGlobalHandle.FromStructure(publicKeyInfo)) {
                return Cryptlib.CryptVerifyCertificateSignature(IntPtr.Zero, 0x10001, blob.Blob.pbData, blob.Blob.cbData, pPublicKeyInfo);
            }//using
        }//IsSignatureValid

        private void Decode() {
            UInt32 pcbStructInfo = 0;
            SafeHGlobalHandle pbStructInfo;
            var decoded = Cryptlib.CryptDecodeObjectEx(0x10001, (IntPtr)4, RawData, (UInt32)RawData.Length, 0x8000, IntPtr.Zero, out pbStructInfo, ref pcbStructInfo);
            // The buffer is disposed even when decoding failed, and the error code is read inside
            // the block, before disposal.
            using (pbStructInfo) {
                if (!decoded) {
                    var lastError = Marshal.GetLastWin32Error();
                    throw new Win32Exception(lastError);
                }//if
                var requestInfo = pbStructInfo.ToStructure<Cryptlib.CERT_REQUEST_INFO>();
                // Subject and public key are copied into managed objects because the native buffer
                // is freed when this using block ends.
                _subject = new X500DistinguishedName(requestInfo.Subject.ToByteArray());
                _subjectPublicKeyInfo = requestInfo.SubjectPublicKeyInfo.ToPublicKey();
                _attributes = new X509ExtensionCollection();
                for (int i = 0; i < (int)requestInfo.cAttribute;i++) {
                    // Entry i lies at the array base plus i times Marshal.SizeOf of the attribute
                    // structure, so i = 2 is read at twice that size past the base.
                    var attribute = Marshal.PtrToStructure<Cryptlib.CRYPT_ATTRIBUTE>(new IntPtr(requestInfo.rgAttribute.ToInt64() + (i * Marshal.SizeOf<Cryptlib.CRYPT_ATTRIBUTE>())));
                    var value = Marshal.PtrToStructure<Cryptlib.CRYPTOAPI_BLOB>(attribute.rgValue);
                    var oid = new Oid(attribute.pszObjId);
                    var asnData = new AsnEncodedData(oid, value.ToByteArray());
                    // The ordinal match on the dotted OID selects the extension-request attribute,
                    // and any other attribute is kept as a non-critical generic extension. If that
                    // OID occurs more than once, the last occurrence becomes _requestedExtensions
                    // while all occurrences stay in _attributes.
                    if (oid.Value.Equals("1.2.840.113549.1.9.14", StringComparison.Ordinal)) {
                        _requestedExtensions = new X509RsaCertExtensionsExtension(asnData, true);
                        _attributes.Add(_requestedExtensions);
                    } else {
                        _attributes.Add(new X509Extension(asnData, false));
                    }//if
                }//for each attribute
                // A request without that attribute still gets a wrapper built from null data, so
                // RequestedExtensions and HasExtension never meet a null field.
                if (_requestedExtensions == null) {
                    _requestedExtensions = new X509RsaCertExtensionsExtension((AsnEncodedData)null, true);
                }//if
            }//using
        }//Decode

        private void Encode(X509Certificate2 certificate) {
            using (var key = certificate.GetRSAPrivateKey()) {
                // The hash comes from the certificate's signature algorithm OID through
                // FromCompatibleRsaOid. When that yields null, SHA-256 is used, and the key is
                // disposed once encoding ends.
                var request = new CertificateRequest(certificate.SubjectName, key, certificate.SignatureAlgorithm.Value.FromCompatibleRsaOid() ?? HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                // Every certificate extension, including the subject key identifier, is copied
                // into the request's extension list.
                foreach (var extension in certificate.Extensions) {
                    request.CertificateExtensions.Add(extension);
                }//foreach
                // CreateSigningRequest returns the complete signed DER request. This is what
                // Decode and IsSignatureValid later read from RawData.
                RawData = request.CreateSigningRequest();
            }//using
        }//Encode
    }//CertificationRequestInfo
}//ns
