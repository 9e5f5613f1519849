using System;
using System.Globalization;
using System.Net;
using MELRERO.Core;
using MELRERO.Core.Properties;

namespace MELRERO.Core.Net
{
	/// <summary>
	///  Represents a range of IP address.
	/// </summary>
	[Serializable]
	public sealed class IPRange
	{
		/// <summary>
		///  Gets the lower bound of this range.
		/// </summary>
		/// <value>Value of the lower bound of this range.</value>
		public IPAddress LowerBound => _lowerBound;

		/// <summary>
		///  Gets the upper bound of this range.
		/// </summary>
		/// <value>Value of the upper bound of this range.</value>
		public IPAddress UpperBound => _upperBound;

		/// <summary>
		/// Determines if this range contains a specified IP address.
		/// </summary>
		/// <param name="candidate">
		///  The <see cref="IPAddress"/> to check.
		///  This argument must not contain <c>null</c>.
		/// </param>
		/// <returns>
		///  <c>true</c> if range contains the specified candidate; otherwise, <c>false</c>.
		/// </returns>
		/// <exception cref="ArgumentNullException">
		///  <para><paramref name="candidate"/> is <c>null</c>.</para>
		/// </exception>
		public bool Contains(IPAddress candidate)
		{
			// Sanity checks
			Argument.NotNull(candidate, nameof(candidate));

			// Address family must be the same
			if (_lowerBound.AddressFamily != candidate.AddressFamily)
				return false;

			// Determine
			return
				(_lowerBound.CompareTo(candidate) <= 0) &&
				(!(_upperBound.CompareTo(candidate) < 0));
		}

		/// <summary>
		///  Create an <see cref="IPRange"/> instance using its prefix and length.
		/// </summary>
		/// <param name="prefix">
		///  The prefix address.
		///  This argument must not contain <c>null</c>.
		/// </param>
		/// <param name="prefixLength">
		///  The prefix length.
		///  This argument must be positive and greater or equal to zero and smaller or equal to 32 for IPv4
		///  or smaller or equal to 128 for IPv6.
		/// </param>
		/// <returns>
		///  The newly created <see cref="IPRange"/> instance.
		/// </returns>
		/// <exception cref="ArgumentNullException">
		///  <para><paramref name="prefix"/> is <c>null</c>.</para>
		/// </exception>
		/// <exception cref="ArgumentOutOfRangeException">
		///  <para><paramref name="prefixLength"/> is not in the range of 0..32 for IPv4 or 0..128 for IPv6.</para>
		/// </exception>
		/// <exception cref="ArgumentException">
		///  <para><paramref name="prefix"/> and <paramref name="prefixLength"/> network prefix size do not match.</para>
		/// </exception>
		public static IPRange CreateFromPrefix(IPAddress prefix, short prefixLength)
		{
			// Sanity checks
			Argument.NotNull(prefix, nameof(prefix));

			// Check for valid prefix length
			if (!IsValidPrefixLength(prefix, prefixLength))
				throw new ArgumentOutOfRangeException(nameof(prefixLength), prefixLength, Resources.IPRangeInvalidPrefixLength);

			// Calculate upper bound
			IPAddress upperBound = CalculateUpperBound(prefix, prefixLength);

			// If upperBound is null, prefixAddress and prefixLength did not match
			if (upperBound == null)
				throw new ArgumentException(Resources.IPRangePrefixMismatch);

			return new IPRange(prefix, upperBound);
		}

		/// <summary>
		///  Create an <see cref="IPRange"/> instance with the specified lower and upper bounds.
		/// </summary>
		/// <param name="lowerBound">
		///  The lower bound of this range.
		///  This argument must not contains <c>null</c>.
		/// </param>
		/// <param name="upperBound">
		///  The upper bound of this range.
		///  This argument must not contains <c>null</c>.
		/// </param>
		/// <returns>
		///  The newly created <see cref="IPRange"/> instance.
		/// </returns>
		/// <exception cref="ArgumentNullException">
		///  <para><paramref name="lowerBound"/> is <c>null</c>.</para>
		///  <para>- or -</para>
		///  <para><paramref name="upperBound"/> is <c>null</c>.</para>
		/// </exception>
		/// <exception cref="ArgumentException">
		///  <para>Lower bound is greater than upper bound.</para>
		/// </exception>
		public static IPRange CreateRange(IPAddress lowerBound, IPAddress upperBound)
		{
			// Sanity checks
			Argument.NotNull(lowerBound, nameof(lowerBound));
			Argument.NotNull(upperBound, nameof(upperBound));

			if (!IsValidRange(lowerBound, upperBound))
				throw new ArgumentException(Resources.IPRangeInvalidBounds);

			return new IPRange(lowerBound, upperBound);
		}

		/// <summary>
		///  Create an <see cref="IPRange"/> instance with the specified range containing solely the
		///  specified <paramref name="ipAddress"/>
		/// </summary>
		/// <param name="ipAddress">
		///  The only IP address to be contained into this range.
		///  This argument must not contain <c>null</c>.
		/// </param>
		/// <returns>
		///  The newly created <see cref="IPRange"/> instance.
		/// </returns>
		/// <exception cref="ArgumentNullException">
		///  <para><paramref name="ipAddress"/> is <c>null</c>.</para>
		/// </exception>
		public static IPRange CreateSingle(IPAddress ipAddress)
		{
			// Sanity checks
			Argument.NotNull(ipAddress, nameof(ipAddress));

			if (!IsValidRange(ipAddress, ipAddress))
				throw new ArgumentException(Resources.IPRangeInvalidBounds);

			return new IPRange(ipAddress, ipAddress);
		}

		/// <summary>
		///  Parses a string containing IP address range and create an <see cref="IPRange"/> instance from it.
		///  Format may be prefix/length for prefix bases ranges (ie: 10.0.0.0/8) or lowerbound-upperbound format
		///  (ie: 10.0.0.0-10.0.0.255).
		///  This method can be used to parse IPv6 address ranges as well.
		/// </summary>
		/// <param name="input">
		///  The string to parse.
		///  This argument must not contains <c>null</c> or it could be empty.
		/// </param>
		/// <returns>
		///  The newly created <see cref="IPRange"/> instance.
		/// </returns>
		/// <exception cref="ArgumentNullException">
		///  <para><paramref name="input"/> is <c>null</c>.</para>
		/// </exception>
		/// <exception cref="ArgumentException">
		///  <para><paramref name="input"/> is empty.</para>
		/// </exception>
		/// <exception cref="FormatException">
		///  <para><paramref name="input"/> is not an <see cref="IPRange"/>.</para>
		/// </exception>
		/// <seealso cref="CreateFromPrefix"/>
		public static IPRange Parse(string input)
		{
			// Sanity checks
			Argument.NotNullOrEmpty(input, nameof(input));

			// Split the string
			var tokens = input.Split('-');

			// Cannot have more than 2 components
			if (tokens.Length > 2)
				throw new FormatException(Resources.IPRangeInvalidFormat);

			// Two components, lower-upper bounds format
			if (tokens.Length == 2)
				return CreateRange(IPAddress.Parse(tokens[0]), IPAddress.Parse(tokens[1]));

			// Try prefix/length format
			tokens = input.Split('/');
			if (tokens.Length != 2)
				throw new FormatException(Resources.IPRangeInvalidFormat);

			return CreateFromPrefix(IPAddress.Parse(tokens[0]), Int16.Parse(tokens[1], CultureInfo.CurrentCulture));
		}

		/// <summary>
		///  Converts a string representation of an <see cref="IPRange"/> instance to its <see cref="IPRange"/>
		///  equivalent and returns a value indicating whether the conversion succeeded.
		///  This method can be used to parse IPv6 address ranges as well.
		/// </summary>
		/// <param name="input">
		///  A string containing the <see cref="IPRange"/>.
		///  This value can be <c>null</c> or an empty string.
		/// </param>
		/// <param name="range">
		///  When this method returns, containis the IP range instance equivalent. If the conversion fails,
		///  contains <c>null</c>.
		///  This parameter is passed uninitialized.
		/// </param>
		/// <returns><c>true</c> if s was converted successfully; otherwise, <c>false</c></returns>
		/// <seealso cref="CreateFromPrefix"/>
		public static bool TryParse(string input, out IPRange range)
		{
			IPAddress lowerBound;
			IPAddress upperBound;

			// Initialize to false
			range = null;

			// Sanity checks
			if (String.IsNullOrEmpty(input))
				return false;

			// Split the string
			var tokens = input.Split('-');

			// Cannot have more than 2 components
			if (tokens.Length > 2)
				return false;

			// Two components, lower-upper bounds format
			if (tokens.Length == 2) {
				// Try parsing each part
				if (IPAddress.TryParse(tokens[0], out lowerBound) && (IPAddress.TryParse(tokens[1], out upperBound))) {
					// Validate the result
					if (IsValidRange(lowerBound, upperBound)) {
						// Set the range
						range = new IPRange(lowerBound, upperBound);
						return true;
					}
				}
				return false;
			}

			// Try prefix/length format
			tokens = input.Split('/');
			if (tokens.Length != 2)
				return false;

			// Get parts
			if (IPAddress.TryParse(tokens[0], out IPAddress prefixAddress) && (Int16.TryParse(tokens[1], NumberStyles.None, CultureInfo.CurrentCulture, out short prefixLength)) && IsValidPrefixLength(prefixAddress, prefixLength)) {
				upperBound = CalculateUpperBound(prefixAddress, prefixLength);
				if (upperBound != null) {
					range = new IPRange(prefixAddress, upperBound);
					return true;
				}
			}

			// Default
			return false;
		}

		/// <summary>
		///  Returns the string representation of this <see cref="IPRange"/> instance.
		/// </summary>
		/// <returns>
		///  The string in lower bound - upper bound format.
		/// </returns>
		public override string ToString()
		{
			return String.Format(CultureInfo.CurrentCulture, "{0}-{1}", _lowerBound, _upperBound);
		}

		private IPRange(IPAddress lowerBound, IPAddress upperBound)
		{
			_lowerBound = lowerBound;
			_upperBound = upperBound;
		}

		private static IPAddress CalculateUpperBound(IPAddress prefixAddress, short prefixLength)
		{
			// IPv6 address with scope identifier are not supported here (ie: fe80::1%0 for instance)
			if ((prefixAddress.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6) && (prefixAddress.ScopeId != 0))
				return null;

			byte[] prefixOctets = prefixAddress.GetAddressBytes();
			byte[] upperOctets = (byte[])prefixOctets.Clone();

			// Iterate over bits of the prefix length
			int octetIndex = prefixLength / BitsPerOctet;

			// Get bits to be masked
			int bitsToMask = prefixLength % BitsPerOctet;

			// Start with the upper octets
			if (bitsToMask > 0) {
				// Create the mask according to the remaining bits
				byte bitsMask = (byte)((1 << (BitsPerOctet - bitsToMask)) - 1);

				// If the prefix address octets are not masked, it means that the prefix address
				// does not satisfy the length of the prefix
				if ((prefixOctets[octetIndex] & bitsMask) != 0)
					return null;

				// Mask bits and proceed over octets
				upperOctets[octetIndex] |= bitsMask;
				octetIndex++;
			}

			// Iterate over octets
			for (int i = octetIndex; i < prefixOctets.Length; i++) {
				// Address should be masked against zero
				if (prefixOctets[i] != 0)
					return null;

				// Set to maximum value
				upperOctets[i] = 255;
			}

			// Success, return the result
			return new IPAddress(upperOctets);
		}

		private static bool IsValidPrefixLength(IPAddress prefixAddress, short prefixLength)
		{
			// Prefix lenght cannot be negative
			if (prefixLength < 0)
				return false;

			// Delegate
			switch (prefixAddress.AddressFamily)
			{
				case System.Net.Sockets.AddressFamily.InterNetwork:
					return prefixLength <= MaxPrefixLength;

				case System.Net.Sockets.AddressFamily.InterNetworkV6:
					return prefixLength <= MaxPrefixLength6;

				default:
					return false;
			}
		}

		private static bool IsValidRange(IPAddress lower, IPAddress upper)
		{
			return
				// The address must be of the same family
				(lower.AddressFamily == upper.AddressFamily) &&
				// The lower must be lower or equal to upper
				(lower.CompareTo(upper) <= 0) &&
				// For IPv6 addresses, the lower bound must not specify a scope identifier
				((lower.AddressFamily != System.Net.Sockets.AddressFamily.InterNetworkV6) || (lower.ScopeId == 0));
		}

		private const int MaxPrefixLength = 32;		// IPv4
		private const int MaxPrefixLength6 = 128;	// IPv6
		private const int BitsPerOctet = 8;
		private readonly IPAddress _lowerBound;
		private readonly IPAddress _upperBound;
	}
}
