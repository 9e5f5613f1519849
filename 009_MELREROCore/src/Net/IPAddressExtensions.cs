using System;
using System.Globalization;
using System.Net;
using MELRERO.Core;
using MELRERO.Core.Net.Configuration;
using MELRERO.Core.Properties;

namespace MELRERO.Core.Net
{
	/// <summary>
	/// Provides <see cref="IPAddress"/> managed library extensions.
	/// </summary>
	public static class IPAddressExtensions
	{
		/// <summary>
		/// Compares the bytes of 2 IP addresses.
		/// </summary>
		/// <param name="address">
		///  The address to compare on.
		///  This argument must not contain <c>null</c>.
		/// </param>
		/// <param name="other">
		///  The other address to compare to.
		///  This argument could contain <c>null</c>.
		/// </param>
		/// <returns>
		///  <list type="bullet">
		///   <item><description>When this address is lower than <paramref name="other"/>, returns a value less than zero.</description></item>
		///   <item><description>When this address is equal to <paramref name="other"/>, returns zero.</description></item>
		///   <item><description>When this address is greater than <paramref name="other"/>, returns a value greater than zero.</description></item>
		///  </list>
		/// </returns>
		/// <exception cref="ArgumentNullException">
		///  <para><paramref name="address"/> is <c>null</c>.</para>
		/// </exception>
		public static int CompareTo(this IPAddress address, IPAddress other)
		{
			// Sanity checks
			Argument.NotNull(address, nameof(address));

			// Other is null?
			if (other == null)
				return 1;

			// Identity check
			if (Object.ReferenceEquals(address, other))
				return 0;

			// Compare families
			if (address.AddressFamily != other.AddressFamily)
				return address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork ? -1 : 1;

			// Delegate to memory comparison
			byte[] bytes1 = address.GetAddressBytes();
			byte[] bytes2 = other.GetAddressBytes();
			return NativeMethods.memcmp(bytes1, bytes2, new IntPtr(Math.Min(bytes1.Length, bytes2.Length)));
		}

		/// <summary>
		/// Increments the IP address.
		/// </summary>
		/// <param name="address">
		///  The IP address to increment.
		///  This argument must not contains <c>null</c>.
		/// </param>
		/// <returns>A new IP address that follows this instance in calculation.</returns>
		/// <exception cref="ArgumentNullException">
		///  <para><paramref name="address"/> is <c>null</c>.</para>
		/// </exception>
		/// <exception cref="ArgumentException">
		///  <para><paramref name="address"/>'s family is <see cref="System.Net.Sockets.AddressFamily.InterNetworkV6"/>, use other methods to achieve the same result.</para>
		/// </exception>
		public static IPAddress Increment(this IPAddress address)
		{
			// Sanitize
			Argument.NotNull(address, nameof(address));

			if (address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6)
				throw new ArgumentException(Resources.IPv6NoIncrement, nameof(address));

			// Contains the bytes of the new address
			byte[] bytes = address.GetAddressBytes();

			// Run backward
			for (int i = bytes.Length - 1; i >= 0; i--) {
				// First byte cannot overflow (by design)
				if (i == 0 && bytes[i] == 255)
					throw new ArgumentException(String.Format(CultureInfo.CurrentCulture, Resources.IPAddressOverflow_1, address));

				// Do we have a carry to add?
				// If the value is 255, ignore it, this will create an anonymous carry.
				if (bytes[i] < 255) {
					// Add the carry to the array
					bytes[i]++;

					// The bytes that carried over wrap around to zero
					for (int j = i + 1; j < bytes.Length; j++)
						bytes[j] = 0;

					break;
				}
				// Else just continue
			}

			// Return the address
			return new IPAddress(bytes);
		}

		internal static void OrderByDefault(IPAddress[] source)
		{
			OrderByMode(source, _ipAddressHandling);
		}

		private static int GetIPAddressPriority(IPAddress address, IPAddressHandling priorityMode)
		{
			// IPv4?
			if (address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
				return priorityMode == IPAddressHandling.PreferIPv4 ? Highest : Medium;

			// IPv6, link local addresses come last
			return (address.IsIPv6LinkLocal) ? Lowest : Medium;
		}

		private static void OrderByMode(IPAddress[] source, IPAddressHandling sortMode)
		{
			Argument.NotNull(source, nameof(source));

			// Empty array or all addresses are handled
			if (source.Length <= 1 || sortMode == IPAddressHandling.HandleAll)
				return;

			// Proceed each address one by one fastly, if no sorting is done, consider the IP address as off limit from now
			for (int i = 0; i < source.Length - 1; i++) {
				// Tells if an item matched
				int itemMatch = GetIPAddressPriority(source[i], sortMode);
				if (itemMatch < Highest) {
					for (int j = i + 1; j < source.Length; j++) {
						// Get item match
						int match = GetIPAddressPriority(source[j], sortMode);
						if (itemMatch < match) {
							// Save the item off limit
							IPAddress item = source[j];

							// Move by one to the right
							Array.Copy(source, i, source, i + 1, j - i);

							// Put the saved item in the correct place
							source[i] = item;

							// If we found an item that is totally valid, we're done
							if (match == Highest)
								break;
							itemMatch = match;
						}
					}
				}
			}
		}

		private static readonly IPAddressHandling _ipAddressHandling = STNetSection.GetSection().IPAddressHandling;
		private const int Lowest = 0;
		private const int Medium = 1;
		private const int Highest = 2;
	}
}
