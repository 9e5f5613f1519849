/*
 * The Win32 entry points the library calls (kernel32, secur32, advapi32, netapi32, msvcrt and
 * crypt32) with the native structures they exchange. On this platform each entry point hands on to
 * its managed replacement in stubs/Win32Api, which keeps the Win32 contract (return value, last
 * error, buffer sizes, structure layout).
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using MELRERO.Core.Win32;
using Win32Api;

namespace MELRERO.Core
{
    internal static class NativeMethods
    {
        /// <summary>
        /// nSize is in and out: the caller passes the buffer length in characters and gets back the
        /// characters written, or the size needed when the call fails.
        /// </summary>
        public static bool GetComputerNameEx(ComputerNameFormat nameType, char[] lpBuffer, ref uint nSize) => Kernel32.GetComputerNameEx(nameType, lpBuffer, ref nSize);
        public static IntPtr GetCurrentProcess() => Kernel32.GetCurrentProcess();
        public static bool GetVersionEx(ref OSVERSIONINFOEX osVersionInfo) => Kernel32.GetVersionEx(ref osVersionInfo);
        /// <summary>
        /// processMachine comes back as IMAGE_FILE_MACHINE_UNKNOWN (0) when the process is not
        /// running under WOW64; nativeMachine always names the host architecture.
        /// </summary>
        public static bool IsWow64Process2(IntPtr process, out ushort processMachine, out ushort nativeMachine) => Kernel32.IsWow64Process2(process, out processMachine, out nativeMachine);
        /// <summary>
        /// Returns CSTR_LESS_THAN (1), CSTR_EQUAL (2) or CSTR_GREATER_THAN (3), and 0 on failure; a
        /// count of -1 means the string is read up to its terminator.
        /// </summary>
        public static int CompareStringEx(string localeName, uint dwCmpFlags, string string1, int count1, string string2, int count2, IntPtr version, IntPtr reserved, IntPtr param) => Kernel32.CompareStringEx(localeName, dwCmpFlags, string1, count1, string2, count2, version, reserved, param);
        public static bool GetUserNameEx(UserNameFormat nameFormat, char[] lpNameBuffer, ref uint nSize) => Secur32.GetUserNameEx(nameFormat, lpNameBuffer, ref nSize);
        /// <summary>
        /// Two-call pattern: with buffers too small the call fails and writes the needed SID byte
        /// count and domain character count into cbSid and cchReferencedDomainName.
        /// </summary>
        public static bool LookupAccountName(string systemName, string accountName, byte[] sid, ref uint cbSid, char[] referencedDomainName, ref uint cchReferencedDomainName, out int peUse) => Advapi32.LookupAccountName(systemName, accountName, sid, ref cbSid, referencedDomainName, ref cchReferencedDomainName, out peUse);
        /// <summary>
        /// Returns a NET_API_STATUS code rather than a bool; 0 means success, and only then are
        /// nameBuffer and bufferType meaningful.
        /// </summary>
        public static uint NetGetJoinInformation(string server, out SafeNetApiBufferHandle nameBuffer, out NETSETUP_JOIN_STATUS bufferType) => Netapi32.NetGetJoinInformation(server, out nameBuffer, out bufferType);
        /// <summary>
        /// count is an IntPtr to match the width of size_t; both arrays must hold at least count
        /// bytes, and the result is 0 when those bytes are equal.
        /// </summary>
        public static int memcmp(byte[] b1, byte[] b2, IntPtr count) => Msvcrt.memcmp(b1, b2, count);

        internal static class CryptoApi
        {
            /// <summary>
            /// The two encoding types are usually combined, X509_ASN_ENCODING | PKCS_7_ASN_ENCODING
            /// giving 0x00010001.
            /// </summary>
            public const uint X509_ASN_ENCODING = 0x00000001;
            public const uint PKCS_7_ASN_ENCODING = 0x00010000;
            /// <summary>
            /// The subjectAltName extension OID, the same one the extension-request decoder turns
            /// into an X509SubjectAlternativeNameExtension.
            /// </summary>
            public const string szOID_SUBJECT_ALT_NAME2 = "2.5.29.17";
            /// <summary>
            /// Values of CERT_ALT_NAME_ENTRY.dwAltNameChoice: 3 makes pwszDNSName the valid union
            /// member, and 8 makes IPAddress the valid member.
            /// </summary>
            public const uint CERT_ALT_NAME_DNS_NAME = 3;
            public const uint CERT_ALT_NAME_IP_ADDRESS = 8;

            /// <summary>
            /// The provider handle returned here is the hProv that CryptVerifyCertificateSignature
            /// takes.
            /// </summary>
            public static bool CryptAcquireContext(out IntPtr hProv, string container, string provider, uint provType, uint flags) => Advapi32.CryptAcquireContext(out hProv, container, provider, provType, flags);
            /// <summary>
            /// This overload passes a numeric predefined structure identifier as the pointer-sized
            /// lpszStructType.
            /// </summary>
            public static bool CryptDecodeObjectEx(uint encodingType, IntPtr structType, byte[] encoded, uint cbEncoded, uint flags, IntPtr decodePara, out SafeHGlobalHandle structInfo, ref uint cbStructInfo) => Crypt32.CryptDecodeObjectEx(encodingType, structType, encoded, cbEncoded, flags, decodePara, out structInfo, ref cbStructInfo);
            /// <summary>
            /// This overload names the structure by an OID string, such as szOID_SUBJECT_ALT_NAME2.
            /// </summary>
            public static bool CryptDecodeObjectEx(uint encodingType, string structType, byte[] encoded, uint cbEncoded, uint flags, IntPtr decodePara, out SafeHGlobalBuffer structInfo, ref uint cbStructInfo) => Crypt32.CryptDecodeObjectEx(encodingType, structType, encoded, cbEncoded, flags, decodePara, out structInfo, ref cbStructInfo);
            /// <summary>
            /// cbEncoded comes back holding the length of the encoded bytes in the returned buffer.
            /// </summary>
            public static bool CryptEncodeObjectEx(uint encodingType, string structType, IntPtr structInfo, uint flags, IntPtr encodePara, out SafeHGlobalBuffer encoded, ref uint cbEncoded) => Crypt32.CryptEncodeObjectEx(encodingType, structType, structInfo, flags, encodePara, out encoded, ref cbEncoded);
            /// <summary>
            /// publicKey points to a CERT_PUBLIC_KEY_INFO; the call returns true only when the
            /// signature over encoded verifies with that key.
            /// </summary>
            public static bool CryptVerifyCertificateSignature(IntPtr hProv, uint encodingType, IntPtr encoded, uint cbEncoded, SafeHGlobalHandle publicKey) => Crypt32.CryptVerifyCertificateSignature(hProv, encodingType, encoded, cbEncoded, publicKey);

            /// <summary>CRYPT_DATA_BLOB and its kin; the blob built from a byte array owns its copy.</summary>
            [StructLayout(LayoutKind.Sequential)]
            public struct CRYPTOAPI_BLOB : IDisposable
            {
                /// <summary>
                /// cbData is a byte count and pbData points to unmanaged memory.
                /// </summary>
                public uint cbData;
                public IntPtr pbData;

                /// <summary>
                /// The data is copied into a new HGlobal block. Because this is a struct, every
                /// copy, Blob included, shares that pointer, so only one copy should be disposed.
                /// </summary>
                public CRYPTOAPI_BLOB(byte[] data)
                {
                    cbData = (uint)data.Length;
                    pbData = Marshal.AllocHGlobal(data.Length);
                    Marshal.Copy(data, 0, pbData, data.Length);
                }

                /// <summary>The blob as handed to crypt32.</summary>
                public CRYPTOAPI_BLOB Blob => this;

                /// <summary>
                /// Copies the unmanaged bytes back out; with cbData 0 the copy is skipped, so a
                /// zero blob yields an empty array.
                /// </summary>
                public byte[] ToByteArray()
                {
                    var bytes = new byte[cbData];
                    if (cbData > 0)
                    {
                        Marshal.Copy(pbData, bytes, 0, bytes.Length);
                    }
                    return bytes;
                }

                /// <summary>
                /// Zeroing pbData makes a second Dispose on the same copy do nothing, though other
                /// copies still hold the old pointer.
                /// </summary>
                public void Dispose()
                {
                    if (pbData != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(pbData);
                        pbData = IntPtr.Zero;
                    }
                }
            }

            [StructLayout(LayoutKind.Sequential)]
            public struct CRYPT_BIT_BLOB
            {
                public uint cbData;
                public IntPtr pbData;
                /// <summary>
                /// Counts padding bits in the last byte; the constructor below never sets it, so
                /// keys built there report 0.
                /// </summary>
                public uint cUnusedBits;
            }

            [StructLayout(LayoutKind.Sequential)]
            public struct CRYPT_ALGORITHM_IDENTIFIER
            {
                /// <summary>
                /// A pointer to an ANSI OID string, allocated and freed by hand rather than
                /// marshalled.
                /// </summary>
                public IntPtr pszObjId;
                public CRYPTOAPI_BLOB Parameters;
            }

            /// <summary>SubjectPublicKeyInfo; the one built from a PublicKey owns its memory.</summary>
            [StructLayout(LayoutKind.Sequential)]
            public struct CERT_PUBLIC_KEY_INFO : IDisposable
            {
                public CRYPT_ALGORITHM_IDENTIFIER Algorithm;
                public CRYPT_BIT_BLOB PublicKey;

                /// <summary>
                /// Allocates three unmanaged blocks: the OID string, the parameters and the key
                /// bytes. The key blob's pointer moves into the bit blob, so key itself is never
                /// disposed, and Dispose frees all three blocks.
                /// </summary>
                public CERT_PUBLIC_KEY_INFO(PublicKey publicKey)
                {
                    Algorithm.pszObjId = Marshal.StringToHGlobalAnsi(publicKey.Oid.Value);
                    Algorithm.Parameters = new CRYPTOAPI_BLOB(publicKey.EncodedParameters.RawData);
                    var key = new CRYPTOAPI_BLOB(publicKey.EncodedKeyValue.RawData);
                    PublicKey = new CRYPT_BIT_BLOB { cbData = key.cbData, pbData = key.pbData };
                }

                /// <summary>
                /// Wraps the bit blob as a CRYPTOAPI_BLOB to reuse ToByteArray; the parameters and
                /// the key value are both tagged with the algorithm OID.
                /// </summary>
                public PublicKey ToPublicKey()
                {
                    var key = new CRYPTOAPI_BLOB { cbData = PublicKey.cbData, pbData = PublicKey.pbData };
                    var oid = new Oid(Marshal.PtrToStringAnsi(Algorithm.pszObjId));
                    return new PublicKey(oid, new AsnEncodedData(oid, Algorithm.Parameters.ToByteArray()), new AsnEncodedData(oid, key.ToByteArray()));
                }

                /// <summary>
                /// FreeHGlobal ignores IntPtr.Zero, and resetting this to default zeroes every
                /// pointer, so calling Dispose twice on the same copy frees nothing twice.
                /// </summary>
                public void Dispose()
                {
                    Marshal.FreeHGlobal(Algorithm.pszObjId);
                    Algorithm.Parameters.Dispose();
                    Marshal.FreeHGlobal(PublicKey.pbData);
                    this = default(CERT_PUBLIC_KEY_INFO);
                }
            }

            [StructLayout(LayoutKind.Sequential)]
            public struct CERT_REQUEST_INFO
            {
                public uint dwVersion;
                /// <summary>
                /// Subject is the encoded name blob; rgAttribute points to cAttribute
                /// CRYPT_ATTRIBUTE entries.
                /// </summary>
                public CRYPTOAPI_BLOB Subject;
                public CERT_PUBLIC_KEY_INFO SubjectPublicKeyInfo;
                public uint cAttribute;
                public IntPtr rgAttribute;
            }

            [StructLayout(LayoutKind.Sequential)]
            public struct CRYPT_ATTRIBUTE
            {
                /// <summary>
                /// Unlike pszObjId in CRYPT_ALGORITHM_IDENTIFIER, this OID is marshalled as an ANSI
                /// string by the runtime.
                /// </summary>
                [MarshalAs(UnmanagedType.LPStr)]
                public string pszObjId;
                public uint cValue;
                public IntPtr rgValue;
            }

            [StructLayout(LayoutKind.Sequential)]
            public struct CERT_ALT_NAME_INFO
            {
                /// <summary>
                /// rgAltEntry points to an array of cAltEntry CERT_ALT_NAME_ENTRY items.
                /// </summary>
                public uint cAltEntry;
                public IntPtr rgAltEntry;
            }

            [StructLayout(LayoutKind.Sequential)]
            public struct CERT_ALT_NAME_ENTRY
            {
                /// <summary>
                /// Selects which overlapping member of Value may be read, using the CERT_ALT_NAME_*
                /// constants above.
                /// </summary>
                public uint dwAltNameChoice;
                public CERT_ALT_NAME_ENTRY_VALUE Value;
            }

            /// <summary>The union of CERT_ALT_NAME_ENTRY; only the members the library reads.</summary>
            [StructLayout(LayoutKind.Explicit)]
            public struct CERT_ALT_NAME_ENTRY_VALUE
            {
                /// <summary>
                /// Both members start at offset 0 and overlap; the IPAddress blob holds 4 bytes for
                /// IPv4 or 16 for IPv6.
                /// </summary>
                [FieldOffset(0)] public IntPtr pwszDNSName;
                [FieldOffset(0)] public CRYPTOAPI_BLOB IPAddress;
            }
        }
    }
}
