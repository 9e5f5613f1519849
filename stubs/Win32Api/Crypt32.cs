/*
 * Stands in for the crypt32.dll functions the library calls (Windows only): CryptDecodeObjectEx,
 * CryptEncodeObjectEx and CryptVerifyCertificateSignature for the structure types the library
 * uses, with real ASN.1 DER work done by BouncyCastle. Decoded structures are laid out, with the
 * data they point to, in one block of unmanaged memory as Windows does with CRYPT_DECODE_ALLOC_FLAG.
 */
using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using MELRERO.Core;
using MELRERO.Core.Win32;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Security;
using Api = MELRERO.Core.NativeMethods.CryptoApi;

namespace Win32Api
{
    internal static class Crypt32
    {
        private const int X509_CERT_REQUEST_TO_BE_SIGNED = 4;
        private const int CNG_RSA_PUBLIC_KEY_BLOB = 72;
        private const uint CRYPT_DECODE_ENABLE_PUNYCODE_FLAG = 0x02000000;
        private const uint CRYPT_ENCODE_ENABLE_PUNYCODE_FLAG = 0x00020000;
        private const int ERROR_FILE_NOT_FOUND = 2; // no encoder/decoder for the structure type
        private const int CRYPT_E_ASN1_BADTAG = unchecked((int)0x8009310B);
        private const int E_INVALIDARG = unchecked((int)0x80070057);
        private const int NTE_BAD_SIGNATURE = unchecked((int)0x80090006);

        /// <summary>
        /// encodingType, decodePara and flags are ignored here, and the result is always placed in
        /// a newly allocated block. Windows allocates only when CRYPT_DECODE_ALLOC_FLAG is set and
        /// otherwise fills the caller's buffer.
        /// </summary>
        public static bool CryptDecodeObjectEx(uint encodingType, IntPtr structType, byte[] encoded, uint cbEncoded, uint flags, IntPtr decodePara, out SafeHGlobalHandle structInfo, ref uint cbStructInfo)
        {
            structInfo = new SafeHGlobalHandle(IntPtr.Zero);
            Block block;
            try
            {
                var asn = Asn1Object.FromByteArray(Slice(encoded, cbEncoded));
                switch (structType.ToInt64())
                {
                    case X509_CERT_REQUEST_TO_BE_SIGNED:
                        block = DecodeRequestInfo(Asn1Sequence.GetInstance(asn), encoded.Length);
                        break;
                    case CNG_RSA_PUBLIC_KEY_BLOB:
                        block = DecodeRsaPublicKey(RsaPublicKeyStructure.GetInstance(asn));
                        break;
                    // Every other structure type fails here, though Windows decodes many more.
                    default:
                        return LastError.Fail(ERROR_FILE_NOT_FOUND);
                }
            }
            catch (Exception e) when (e is IOException || e is ArgumentException || e is InvalidCastException)
            {
                return LastError.Fail(CRYPT_E_ASN1_BADTAG);
            }
            structInfo = new SafeHGlobalHandle(block.Memory);
            cbStructInfo = (uint)Math.Min(block.Used, block.Size);
            return true;
        }

        public static bool CryptDecodeObjectEx(uint encodingType, string structType, byte[] encoded, uint cbEncoded, uint flags, IntPtr decodePara, out SafeHGlobalBuffer structInfo, ref uint cbStructInfo)
        {
            structInfo = new SafeHGlobalBuffer(IntPtr.Zero);
            if (structType != Api.szOID_SUBJECT_ALT_NAME2)
            {
                return LastError.Fail(ERROR_FILE_NOT_FOUND);
            }
            GeneralName[] names;
            try
            {
                names = GeneralNames.GetInstance(Asn1Object.FromByteArray(Slice(encoded, cbEncoded))).GetNames();
            }
            catch (Exception e) when (e is IOException || e is ArgumentException || e is InvalidCastException)
            {
                return LastError.Fail(CRYPT_E_ASN1_BADTAG);
            }
            int entrySize = Marshal.SizeOf<Api.CERT_ALT_NAME_ENTRY>();
            var block = new Block(Marshal.SizeOf<Api.CERT_ALT_NAME_INFO>() + names.Length * entrySize + 4 * encoded.Length + 64);
            IntPtr pInfo = block.Take(Marshal.SizeOf<Api.CERT_ALT_NAME_INFO>());
            IntPtr entries = block.Take(names.Length * entrySize);
            for (int i = 0; i < names.Length; i++)
            {
                // CERT_ALT_NAME_* choices are the GeneralName tags plus one.
                var entry = new Api.CERT_ALT_NAME_ENTRY { dwAltNameChoice = (uint)names[i].TagNo + 1 };
                // Only DNS names and IP addresses get a value. An entry of any other choice keeps
                // its choice number with a zeroed value, whereas Windows fills in every alt-name
                // choice.
                if (entry.dwAltNameChoice == Api.CERT_ALT_NAME_DNS_NAME)
                {
                    string name = DerIA5String.GetInstance(names[i].Name).GetString();
                    if ((flags & CRYPT_DECODE_ENABLE_PUNYCODE_FLAG) != 0)
                    {
                        name = new IdnMapping().GetUnicode(name);
                    }
                    entry.Value.pwszDNSName = block.PutUnicode(name);
                }
                else if (entry.dwAltNameChoice == Api.CERT_ALT_NAME_IP_ADDRESS)
                {
                    entry.Value.IPAddress = block.Blob(Asn1OctetString.GetInstance(names[i].Name).GetOctets());
                }
                Marshal.StructureToPtr(entry, entries + i * entrySize, false);
            }
            Marshal.StructureToPtr(new Api.CERT_ALT_NAME_INFO { cAltEntry = (uint)names.Length, rgAltEntry = entries }, pInfo, false);
            structInfo = new SafeHGlobalBuffer(block.Memory);
            cbStructInfo = (uint)block.Used;
            return true;
        }

        /// <summary>
        /// encodingType and encodePara are ignored, and the output is always newly allocated,
        /// whether or not CRYPT_ENCODE_ALLOC_FLAG is set. Windows writes into the caller's buffer
        /// when that flag is absent.
        /// </summary>
        public static bool CryptEncodeObjectEx(uint encodingType, string structType, IntPtr structInfo, uint flags, IntPtr encodePara, out SafeHGlobalBuffer encoded, ref uint cbEncoded)
        {
            encoded = new SafeHGlobalBuffer(IntPtr.Zero);
            if (structType != Api.szOID_SUBJECT_ALT_NAME2)
            {
                return LastError.Fail(ERROR_FILE_NOT_FOUND);
            }
            var info = Marshal.PtrToStructure<Api.CERT_ALT_NAME_INFO>(structInfo);
            var names = new GeneralName[info.cAltEntry];
            int entrySize = Marshal.SizeOf<Api.CERT_ALT_NAME_ENTRY>();
            for (int i = 0; i < names.Length; i++)
            {
                var entry = Marshal.PtrToStructure<Api.CERT_ALT_NAME_ENTRY>(info.rgAltEntry + i * entrySize);
                if (entry.dwAltNameChoice == Api.CERT_ALT_NAME_DNS_NAME)
                {
                    string name = Marshal.PtrToStringUni(entry.Value.pwszDNSName);
                    if ((flags & CRYPT_ENCODE_ENABLE_PUNYCODE_FLAG) != 0)
                    {
                        name = new IdnMapping().GetAscii(name);
                    }
                    names[i] = new GeneralName(GeneralName.DnsName, new DerIA5String(name, true));
                }
                else if (entry.dwAltNameChoice == Api.CERT_ALT_NAME_IP_ADDRESS)
                {
                    names[i] = new GeneralName(GeneralName.IPAddress, new DerOctetString(entry.Value.IPAddress.ToByteArray()));
                }
                else
                {
                    // Any choice other than a DNS name or an IP address fails here, while Windows
                    // encodes the other alt-name choices too.
                    return LastError.Fail(E_INVALIDARG);
                }
            }
            byte[] der;
            try
            {
                der = new GeneralNames(names).GetDerEncoded();
            }
            catch (ArgumentException)
            {
                return LastError.Fail(E_INVALIDARG); // a DNS name that is not IA5 text
            }
            var block = new Block(der.Length);
            Marshal.Copy(der, 0, block.Take(der.Length), der.Length);
            encoded = new SafeHGlobalBuffer(block.Memory);
            cbEncoded = (uint)der.Length;
            return true;
        }

        /// <summary>Checks the signature of a signed DER structure (certificate, CRL or request:
        /// SEQUENCE { toBeSigned, signatureAlgorithm, signature }) with the given public key.</summary>
        public static bool CryptVerifyCertificateSignature(IntPtr hProv, uint encodingType, IntPtr encoded, uint cbEncoded, SafeHGlobalHandle publicKey)
        {
            var bytes = new byte[cbEncoded];
            Marshal.Copy(encoded, bytes, 0, bytes.Length);
            var keyInfo = publicKey.ToStructure<Api.CERT_PUBLIC_KEY_INFO>();
            var key = new Api.CRYPTOAPI_BLOB { cbData = keyInfo.PublicKey.cbData, pbData = keyInfo.PublicKey.pbData }.ToByteArray();
            byte[] parameters = keyInfo.Algorithm.Parameters.ToByteArray();
            try
            {
                var algorithm = new AlgorithmIdentifier(new DerObjectIdentifier(Marshal.PtrToStringAnsi(keyInfo.Algorithm.pszObjId)), parameters.Length > 0 ? Asn1Object.FromByteArray(parameters) : null);
                var signed = Asn1Sequence.GetInstance(Asn1Object.FromByteArray(bytes));
                var signer = SignerUtilities.GetSigner(AlgorithmIdentifier.GetInstance(signed[1]).Algorithm);
                signer.Init(false, PublicKeyFactory.CreateKey(new SubjectPublicKeyInfo(algorithm, key)));
                byte[] toBeSigned = signed[0].GetDerEncoded();
                signer.BlockUpdate(toBeSigned, 0, toBeSigned.Length);
                return signer.VerifySignature(DerBitString.GetInstance(signed[2]).GetBytes()) || LastError.Fail(NTE_BAD_SIGNATURE);
            }
            catch (Exception e) when (e is IOException || e is ArgumentException || e is InvalidCastException)
            {
                return LastError.Fail(CRYPT_E_ASN1_BADTAG);
            }
        }

        /// <summary>CERT_REQUEST_INFO from a PKCS#10 request, signed or to-be-signed only.</summary>
        private static Block DecodeRequestInfo(Asn1Sequence sequence, int encodedLength)
        {
            CertificationRequestInfo info = sequence.Count == 3 && sequence[2] is DerBitString
                ? CertificationRequest.GetInstance(sequence).GetCertificationRequestInfo()
                : CertificationRequestInfo.GetInstance(sequence);
            int attributeSize = Marshal.SizeOf<Api.CRYPT_ATTRIBUTE>();
            int blobSize = Marshal.SizeOf<Api.CRYPTOAPI_BLOB>();
            Asn1Set attributes = info.Attributes ?? new DerSet();
            var block = new Block(Marshal.SizeOf<Api.CERT_REQUEST_INFO>() + 16 * encodedLength + 256);
            IntPtr pInfo = block.Take(Marshal.SizeOf<Api.CERT_REQUEST_INFO>());
            var request = new Api.CERT_REQUEST_INFO { dwVersion = (uint)info.Version.IntValueExact, Subject = block.Blob(info.Subject.GetDerEncoded()) };
            SubjectPublicKeyInfo spki = info.SubjectPublicKeyInfo;
            request.SubjectPublicKeyInfo.Algorithm.pszObjId = block.PutAnsi(spki.Algorithm.Algorithm.Id);
            request.SubjectPublicKeyInfo.Algorithm.Parameters = block.Blob(spki.Algorithm.Parameters?.ToAsn1Object().GetDerEncoded() ?? new byte[0]);
            var keyBlob = block.Blob(spki.PublicKey.GetBytes());
            request.SubjectPublicKeyInfo.PublicKey = new Api.CRYPT_BIT_BLOB { cbData = keyBlob.cbData, pbData = keyBlob.pbData, cUnusedBits = (uint)spki.PublicKey.PadBits };
            request.cAttribute = (uint)attributes.Count;
            request.rgAttribute = block.Take(attributes.Count * attributeSize);
            for (int i = 0; i < attributes.Count; i++)
            {
                var attribute = AttributePkcs.GetInstance(attributes[i]);
                IntPtr values = block.Take(attribute.AttrValues.Count * blobSize);
                for (int k = 0; k < attribute.AttrValues.Count; k++)
                {
                    Marshal.StructureToPtr(block.Blob(attribute.AttrValues[k].ToAsn1Object().GetDerEncoded()), values + k * blobSize, false);
                }
                IntPtr pAttribute = request.rgAttribute + i * attributeSize;
                Marshal.WriteIntPtr(pAttribute, (int)Marshal.OffsetOf<Api.CRYPT_ATTRIBUTE>("pszObjId"), block.PutAnsi(attribute.AttrType.Id));
                Marshal.WriteInt32(pAttribute, (int)Marshal.OffsetOf<Api.CRYPT_ATTRIBUTE>("cValue"), attribute.AttrValues.Count);
                Marshal.WriteIntPtr(pAttribute, (int)Marshal.OffsetOf<Api.CRYPT_ATTRIBUTE>("rgValue"), values);
            }
            Marshal.StructureToPtr(request, pInfo, false);
            return block;
        }

        /// <summary>BCRYPT_RSAKEY_BLOB (magic RSA1): header, then exponent and modulus big-endian.</summary>
        private static Block DecodeRsaPublicKey(RsaPublicKeyStructure key)
        {
            byte[] exponent = key.PublicExponent.ToByteArrayUnsigned();
            byte[] modulus = key.Modulus.ToByteArrayUnsigned();
            var block = new Block(24 + exponent.Length + modulus.Length);
            IntPtr blob = block.Take(24 + exponent.Length + modulus.Length);
            int[] fields = { 0x31415352, key.Modulus.BitLength, exponent.Length, modulus.Length, 0, 0 };
            for (int i = 0; i < fields.Length; i++)
            {
                Marshal.WriteInt32(blob, i * 4, fields[i]);
            }
            Marshal.Copy(exponent, 0, blob + 24, exponent.Length);
            Marshal.Copy(modulus, 0, blob + 24 + exponent.Length, modulus.Length);
            return block;
        }

        private static byte[] Slice(byte[] encoded, uint count)
        {
            var bytes = new byte[count];
            Array.Copy(encoded, bytes, bytes.Length);
            return bytes;
        }

        /// <summary>One block of unmanaged memory handed out front to back, 8-byte aligned.</summary>
        private sealed class Block
        {
            private readonly int _capacity;

            public Block(int capacity)
            {
                _capacity = capacity + 8;
                Memory = Marshal.AllocHGlobal(_capacity);
            }

            public IntPtr Memory { get; }
            public int Size => _capacity - 8;
            public int Used { get; private set; }

            public IntPtr Take(int size)
            {
                if (Used + size > _capacity)
                {
                    throw new InvalidOperationException("Decoded structure larger than its block.");
                }
                IntPtr result = Memory + Used;
                Marshal.Copy(new byte[size], 0, result, size);
                Used += (size + 7) & ~7;
                return result;
            }

            public Api.CRYPTOAPI_BLOB Blob(byte[] data)
            {
                IntPtr p = Take(data.Length);
                Marshal.Copy(data, 0, p, data.Length);
                return new Api.CRYPTOAPI_BLOB { cbData = (uint)data.Length, pbData = p };
            }

            public IntPtr PutAnsi(string value) => Blob(System.Text.Encoding.ASCII.GetBytes(value + "\0")).pbData;

            public IntPtr PutUnicode(string value) => Blob(System.Text.Encoding.Unicode.GetBytes(value + "\0")).pbData;
        }
    }
}
