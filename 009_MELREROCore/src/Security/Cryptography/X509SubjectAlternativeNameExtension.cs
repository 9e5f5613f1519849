using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using MELRERO.Core;
using MELRERO.Core.Properties;
using MELRERO.Core.Win32;

namespace MELRERO.Core.Security.Cryptography
{
	/// <summary>
	/// Represents a Subject Alternative Name extension.
	/// </summary>
	public sealed class X509SubjectAlternativeNameExtension : X509Extension
	{
		/// <summary>
		/// Initializes a new instance of the X509SubjectAlternativeNameExtension class.
		/// </summary>
		/// <param name="names">
		///  A collection of DNS Names.
		///  This argument must not contain <c>null</c> but could be empty IF ipAddresses argument is not empty.
		/// </param>
		/// <param name="ipAddresses">
		///  A collection of IP Addresses.
		///  This argument must not contain <c>null</c> but could be empty IF names argument is not empty.
		/// </param>
		/// <param name="critical">
		///  <c>true</c> if this extension is critical; otherwise, <c>false</c>.
		/// </param>
		/// <exception cref="ArgumentNullException">
		///  <para><paramref name="names"/> is <c>null</c>.</para>
		///  <para>- or -</para>
		///  <para><paramref name="ipAddresses"/> is <c>null</c>.</para>
		/// </exception>
		/// <exception cref="ArgumentException">
		///  <para><paramref name="names"/> and <paramref name="ipAddresses"/> are empty.</para>
		/// </exception>
		/// <exception cref="Win32Exception">
		///  <para>An Win32 error occurred.</para>
		/// </exception>
		public X509SubjectAlternativeNameExtension(IEnumerable<string> names, IEnumerable<IPAddress> ipAddresses, bool critical)
			: base(new Oid("2.5.29.17"), EncodeExtension(names, ipAddresses), critical)
		{
		}

		/// <summary>
		///  Initializes a new instance of the X509SubjectAlternativeNameExtension class.
		/// </summary>
		/// <remarks>
		///  This constructor is equivalent to call
		///  <see cref="X509SubjectAlternativeNameExtension(IEnumerable&lt;string&gt;, IEnumerable&lt;IPAddress&gt;, bool)"/>
		///  with an empty <c>ipAddresses</c> argument.
		/// </remarks>
		/// <param name="names">
		///  A collection of DNS Names.
		///  This argument must not contain <c>null</c> and could not be empty.
		/// </param>
		/// <param name="critical">
		///  <c>true</c> if this extension is critical; otherwise, <c>false</c>.
		/// </param>
		/// <exception cref="ArgumentException">
		///  <para><paramref name="names"/> is empty.</para>
		/// </exception>
		/// <exception cref="ArgumentNullException">
		///  <para><paramref name="names"/> is <c>null</c>.</para>
		/// </exception>
		/// <exception cref="Win32Exception">
		///  <para>An Win32 error occurred.</para>
		/// </exception>
		public X509SubjectAlternativeNameExtension(IEnumerable<string> names, bool critical)
			: this(names, Array.Empty<IPAddress>(), critical)
		{
		}

		/// <summary>
		///  Initializes a new instance of the X509SubjectAlternativeNameExtension class.
		/// </summary>
		/// <param name="encodedExtension">
		///  An <see cref="AsnEncodedData"/> object to use to create the new
		///  <c>X509SubjectAlternativeNameExtension</c> object.
		///  This argument must not contain <c>null</c>.
		/// </param>
		/// <param name="critical">
		///  <c>true</c> if this extension is critical; otherwise, <c>false</c>.
		/// </param>
		/// <exception cref="ArgumentNullException">
		///  <para><paramref name="encodedExtension"/> is <c>null</c>.</para>
		/// </exception>
		public X509SubjectAlternativeNameExtension(AsnEncodedData encodedExtension, bool critical)
			: base(new Oid("2.5.29.17"), encodedExtension?.RawData, critical)
		{
		}

		/// <summary>
		///  Gets a collection containing the DNS Names contained in this extension.
		/// </summary>
		/// <value>
		///  A <see cref="IReadOnlyList&lt;string&gt;"/> object which contains all DNS Names contained
		///  in this extension.
		/// </value>
		public IReadOnlyList<string> DnsNames
		{
			get
			{
				if (!_decoded)
					DecodeExtension();

				return _altNames;
			}
		}

		/// <summary>
		///  Gets a collection containing the IP Addresses contained in this extension.
		/// </summary>
		/// <value>
		///  A <see cref="IReadOnlyList&lt;IPAddress&gt;"/> object which contains all IP Addresses contained
		///  in this extension.
		/// </value>
		public IReadOnlyList<IPAddress> IPAddresses
		{
			get
			{
				if (!_decoded)
					DecodeExtension();

				return _ipAddresses;
			}
		}

		/// <summary>
		///  Copies information from an <see cref="AsnEncodedData"/> object.
		/// </summary>
		/// <param name="asnEncodedData">
		///  The <see cref="AsnEncodedData"/> object from which to copy information.
		///  This argument must not contains <c>null</c>.
		/// </param>
		/// <exception cref="CryptographicException">
		///  <para><paramref name="asnEncodedData"/> contains an invalid X.509 extension.</para>
		///  <para>- or -</para>
		///  <para>The OID does not match this extension.</para>
		/// </exception>
		/// <exception cref="ArgumentNullException">
		///  <para><paramref name="asnEncodedData"/> is <c>null</c>.</para>
		/// </exception>
		/// <exception cref="InvalidCastException">
		///  <para><paramref name="asnEncodedData"/> is not an X509SubjectAlternativeNameExtension.</para>
		/// </exception>
		public override void CopyFrom(AsnEncodedData asnEncodedData)
		{
			base.CopyFrom(asnEncodedData);

			// Reset decoding flag to force recalculations
			_altNames.Clear();
			_ipAddresses.Clear();
			_decoded = false;
		}

		private void DecodeExtension()
		{
			uint cbSize = 0;
			bool result;
			SafeHGlobalBuffer context;
			result = NativeMethods.CryptoApi.CryptDecodeObjectEx(
				NativeMethods.CryptoApi.X509_ASN_ENCODING | NativeMethods.CryptoApi.PKCS_7_ASN_ENCODING,
				NativeMethods.CryptoApi.szOID_SUBJECT_ALT_NAME2,
				RawData,
				(uint)RawData.Length,
				0x8000u | 0x02000000u, // CRYPT_DECODE_ALLOC_FLAG | CRYPT_DECODE_ENABLE_PUNYCODE_FLAG
				IntPtr.Zero,
				out context,
				ref cbSize);

			using (context)
			{
				if (!result)
					throw new Win32Exception(Marshal.GetLastWin32Error());

				context.Initialize(cbSize);

				NativeMethods.CryptoApi.CERT_ALT_NAME_INFO info = context.ToStructure<NativeMethods.CryptoApi.CERT_ALT_NAME_INFO>();
				for (int i = 0; i < (int)info.cAltEntry; i++)
				{
					NativeMethods.CryptoApi.CERT_ALT_NAME_ENTRY entry = Marshal.PtrToStructure<NativeMethods.CryptoApi.CERT_ALT_NAME_ENTRY>(new IntPtr(info.rgAltEntry.ToInt64() + (i * Marshal.SizeOf<NativeMethods.CryptoApi.CERT_ALT_NAME_ENTRY>())));
					switch (entry.dwAltNameChoice)
					{
						// CERT_ALT_NAME_DNS_NAME
						case NativeMethods.CryptoApi.CERT_ALT_NAME_DNS_NAME:
							{
								_altNames.Add(Marshal.PtrToStringUni(entry.Value.pwszDNSName));
							}
							break;

						// CERT_ALT_NAME_IP_ADDRESS
						case NativeMethods.CryptoApi.CERT_ALT_NAME_IP_ADDRESS:
							{
								byte[] bytes = new byte[entry.Value.IPAddress.cbData];
								Marshal.Copy(entry.Value.IPAddress.pbData, bytes, 0, bytes.Length);
								_ipAddresses.Add(new IPAddress(bytes));
							}
							break;

						default:
							Trace.Out().Warning("Unknown subject alternative name choice '{0}'", entry.dwAltNameChoice);
							break;
					}
				}
			}

			_decoded = true;
		}

		private static byte[] EncodeExtension(IEnumerable<string> dnsNames, IEnumerable<IPAddress> ipAddresses)
		{
			// Sanity checks
			Argument.NotNull(dnsNames, nameof(dnsNames));
			Argument.NotNull(ipAddresses, nameof(ipAddresses));

			// Convert to arrays
			string[] namesArray = dnsNames.ToArray();
			IPAddress[] ipAddressesArray = ipAddresses.ToArray();

			// Check emptyness
			if ((namesArray.Length == 0) && (ipAddressesArray.Length == 0))
				throw new ArgumentException(String.Format(CultureInfo.CurrentCulture, Resources.BothArgumentMustNotBeEmpty_2, nameof(dnsNames), nameof(ipAddresses)));

			// Compute array sizes
			int cbEntries = Marshal.SizeOf<NativeMethods.CryptoApi.CERT_ALT_NAME_ENTRY>() * (namesArray.Length + ipAddressesArray.Length);
			byte[][] ipAddressArray = ipAddressesArray.Select(ipAddress => ipAddress.GetAddressBytes()).ToArray();
			int ipAddressBytes = ipAddressArray.Sum(addressBytes => addressBytes.Length);
			int cbStrings = namesArray.Sum(name => ((name.Length + 1) * 2)) + ipAddressBytes;

			using (SafeHGlobalHandle contentHandle = SafeHGlobalHandle.Allocate(cbEntries + cbStrings))
			{
				// Create an array of names
				IntPtr entriesPtr = contentHandle.DangerousGetHandle();
				IntPtr stringsPtr = new IntPtr(entriesPtr.ToInt64() + cbEntries);
				foreach (string name in namesArray)
				{
					NativeMethods.CryptoApi.CERT_ALT_NAME_ENTRY entry = default(NativeMethods.CryptoApi.CERT_ALT_NAME_ENTRY);
					entry.dwAltNameChoice = NativeMethods.CryptoApi.CERT_ALT_NAME_DNS_NAME;
					entry.Value.pwszDNSName = stringsPtr;
					Marshal.StructureToPtr(entry, entriesPtr, false);
					entriesPtr = new IntPtr(entriesPtr.ToInt64() + Marshal.SizeOf<NativeMethods.CryptoApi.CERT_ALT_NAME_ENTRY>());

					// Store name and NUL terminate for convenience
					byte[] bytes = Encoding.Unicode.GetBytes(name);
					Marshal.Copy(bytes, 0, stringsPtr, bytes.Length);
					Marshal.WriteInt16(stringsPtr, bytes.Length, 0);
					stringsPtr = new IntPtr(stringsPtr.ToInt64() + bytes.Length + sizeof(short));
				}

				// Add each IP address as a special entry
				foreach (byte[] ipAddressBuffer in ipAddressArray)
				{
					NativeMethods.CryptoApi.CERT_ALT_NAME_ENTRY entry = default(NativeMethods.CryptoApi.CERT_ALT_NAME_ENTRY);
					entry.dwAltNameChoice = NativeMethods.CryptoApi.CERT_ALT_NAME_IP_ADDRESS;
					entry.Value.IPAddress.cbData = (uint)ipAddressBuffer.Length;
					entry.Value.IPAddress.pbData = stringsPtr;
					Marshal.StructureToPtr(entry, entriesPtr, false);
					entriesPtr = new IntPtr(entriesPtr.ToInt64() + Marshal.SizeOf<NativeMethods.CryptoApi.CERT_ALT_NAME_ENTRY>());

					Marshal.Copy(ipAddressBuffer , 0, stringsPtr, ipAddressBuffer.Length);
					stringsPtr = new IntPtr(stringsPtr.ToInt64() + ipAddressBuffer.Length);
				}

				unsafe
				{
					NativeMethods.CryptoApi.CERT_ALT_NAME_INFO info;

					// Create the structure itself
					info.cAltEntry = (uint)(namesArray.Length + ipAddressesArray.Length);
					info.rgAltEntry = contentHandle.DangerousGetHandle();

					// Determine buffer size
					uint cbBuffer = 0u;
					SafeHGlobalBuffer encodedBuffer;
					bool result = NativeMethods.CryptoApi.CryptEncodeObjectEx(
						NativeMethods.CryptoApi.X509_ASN_ENCODING | NativeMethods.CryptoApi.PKCS_7_ASN_ENCODING,
						NativeMethods.CryptoApi.szOID_SUBJECT_ALT_NAME2,
						new IntPtr(&info),
						0x8000u | 0x20000u, // CRYPT_ENCODE_ALLOC_FLAG | CRYPT_ENCODE_ENABLE_PUNYCODE_FLAG
						IntPtr.Zero,
						out encodedBuffer,
						ref cbBuffer);

					using (encodedBuffer)
					{
						if (!result)
							throw new Win32Exception(Marshal.GetLastWin32Error());

						encodedBuffer.Initialize(cbBuffer);
						return encodedBuffer.ToArray<byte>((int)cbBuffer);
					}
				}
			}
		}

		private readonly List<string> _altNames = new List<string>();
		private readonly List<IPAddress> _ipAddresses = new List<IPAddress>();
		private bool _decoded;
	}
}
