using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using MELRERO.Core;

namespace MELRERO.Core.Net
{
	/// <summary>
	/// Provides <see cref="Dns"/> managed library extensions.
	/// </summary>
	public static class DnsExtensions
	{
		/// <summary>
		///  Returns the Internet Protocol (IP) addresses for the specified host.
		///  The IP addresses are sorted according to the user settings.
		/// </summary>
		/// <param name="hostNameOrAddress">
		///  The IP address or host name or address.
		///  This argument must not contain <c>null</c>.
		/// </param>
		/// <returns>
		///  A <see cref="IPAddress"/> array containing IP addresses that match the
		///  <paramref name="hostNameOrAddress"/> parameter.
		/// </returns>
		public static IPAddress[] GetHostAddresses(string hostNameOrAddress)
		{
			var addressList = Dns.GetHostAddresses(hostNameOrAddress);
			IPAddressExtensions.OrderByDefault(addressList);
			return addressList;
		}

		/// <summary>
		///  Asynchronously returns the Internet Protocol (IP) addresses for the specified host.
		///  The IP addresses are sorted according to the user settings.
		/// </summary>
		/// <param name="hostNameOrAddress">
		///  The IP address or host name or address.
		///  This argument must not contain <c>null</c>.
		/// </param>
		/// <returns>
		///  A task that represents the asynchronous operation:
		///  <list type="bullet">
		///   <item>
		///    <description>
		///     When the method successfully completes, the task has completed and the Result property
		///     returns an <see cref="IPAddress"/> array containing IP addresses that match the
		///     <paramref name="hostNameOrAddress"/> parameter.
		///    </description>
		///   </item>
		///   <item>
		///    <description>
		///     When the method faults, the task returned by this method is in the
		///     <see cref="TaskStatus.Faulted"/> state and the <see cref="Task.Exception"/> property
		///     will contain information about the exception.
		///    </description>
		///   </item>
		///  </list>
		/// </returns>
		public static async Task<IPAddress[]> GetHostAddressesAsync(string hostNameOrAddress)
		{
			var addressList = await Dns.GetHostAddressesAsync(hostNameOrAddress).ConfigureAwait(false);
			IPAddressExtensions.OrderByDefault(addressList);
			return addressList;
		}

		/// <summary>
		///  Retrieves the DNS information for the specified IP address.
		/// </summary>
		/// <param name="address">
		///  The IP address to resolve.
		///  This argument must not contain <c>null</c>.
		/// </param>
		/// <returns>
		///  An <see cref="IPHostEntry"/> instance that contains address information about the host
		///  specified in <paramref name="address"/>. The IP addresses of the
		///  <see cref="IPHostEntry.AddressList"/> property are sorted according to the user settings.
		/// </returns>
		public static IPHostEntry GetHostEntry(IPAddress address)
		{
			var hostEntry = Dns.GetHostEntry(address);
			IPAddressExtensions.OrderByDefault(hostEntry.AddressList);
			return hostEntry;
		}

		/// <summary>
		///  Retrieves the DNS information for the specified host name or address.
		/// </summary>
		/// <param name="hostNameOrAddress">
		///  The host name or IP address to resolve.
		///  This argument must not contain <c>null</c>.
		/// </param>
		/// <returns>
		///  An <see cref="IPHostEntry"/> instance that contains address information about the host
		///  specified in <paramref name="hostNameOrAddress"/>. The IP addresses of the
		///  <see cref="IPHostEntry.AddressList"/> property are sorted according to the user settings.
		/// </returns>
		public static IPHostEntry GetHostEntry(string hostNameOrAddress)
		{
			var hostEntry = Dns.GetHostEntry(hostNameOrAddress);
			IPAddressExtensions.OrderByDefault(hostEntry.AddressList);
			return hostEntry;
		}

		/// <summary>
		///  Asynchronously retrieves the DNS information for the specified IP address.
		/// </summary>
		/// <param name="address">
		///  The IP address to resolve.
		///  This argument must not contain <c>null</c>.
		/// </param>
		/// <returns>
		///  A task that represents the asynchronous operation:
		///  <list type="bullet">
		///   <item>
		///    <description>
		///     When the method successfully completes, the task has completed and the Result property
		///     returns an <see cref="IPHostEntry"/> instance that contains address information about the host
		///     specified in <paramref name="address"/>. The IP addresses of the
		///     <see cref="IPHostEntry.AddressList"/> property are sorted according to the user settings.
		///    </description>
		///   </item>
		///   <item>
		///    <description>
		///     When the method faults, the task returned by this method is in the
		///     <see cref="TaskStatus.Faulted"/> state and the <see cref="Task.Exception"/> property
		///     will contain information about the exception.
		///    </description>
		///   </item>
		///  </list>
		/// </returns>
		public static async Task<IPHostEntry> GetHostEntryAsync(IPAddress address)
		{
			var hostEntry = await Dns.GetHostEntryAsync(address).ConfigureAwait(false);
			IPAddressExtensions.OrderByDefault(hostEntry.AddressList);
			return hostEntry;
		}

		/// <summary>
		///  Asynchronously retrieves the DNS information for the specified host name or address.
		/// </summary>
		/// <param name="hostNameOrAddress">
		///  The host name or IP address to resolve.
		///  This argument must not contain <c>null</c>.
		/// </param>
		/// <returns>
		///  A task that represents the asynchronous operation:
		///  <list type="bullet">
		///   <item>
		///    <description>
		///     When the method successfully completes, the task has completed and the Result property
		///     returns an <see cref="IPHostEntry"/> instance that contains address information about the host
		///     specified in <paramref name="hostNameOrAddress"/>. The IP addresses of the
		///     <see cref="IPHostEntry.AddressList"/> property are sorted according to the user settings.
		///    </description>
		///   </item>
		///   <item>
		///    <description>
		///     When the method faults, the task returned by this method is in the
		///     <see cref="TaskStatus.Faulted"/> state and the <see cref="Task.Exception"/> property
		///     will contain information about the exception.
		///    </description>
		///   </item>
		///  </list>
		/// </returns>
		public static async Task<IPHostEntry> GetHostEntryAsync(string hostNameOrAddress)
		{
			var hostEntry = await Dns.GetHostEntryAsync(hostNameOrAddress).ConfigureAwait(false);
			IPAddressExtensions.OrderByDefault(hostEntry.AddressList);
			return hostEntry;
		}

		/// <summary>
		///  Determines whether an IP address is the local machine IP address.
		/// </summary>
		/// <param name="ipAddress">
		///  The IP address.
		///  This argument must not contain <c>null</c>.
		/// </param>
		/// <returns>
		///  <c>true</c> if the IP address matches the local machine IP address; otherwise, <c>false</c>.
		/// </returns>
		public static bool IsLocalMachine(IPAddress ipAddress)
		{
			// Sanity check
			Argument.NotNull(ipAddress, nameof(ipAddress));

			// Fast check for loopback addresses
			if (IPAddress.IsLoopback(ipAddress))
				return true;

			// Determine if the local machine address list contains the specified address
			return Dns.GetHostAddresses(String.Empty).Any(address =>
			{
				// Adress families must match
				if (ipAddress.AddressFamily != address.AddressFamily)
					return false;

				// Update the scope identifier for link-local and site-local IPv6 addresses
				if (ipAddress.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6) {
					if (ipAddress.IsIPv6LinkLocal || ipAddress.IsIPv6SiteLocal)
						address.ScopeId = ipAddress.ScopeId;
				}

				return ipAddress.Equals(address);
			});
		}

		/// <summary>
		///  Determines whether a machine is the local machine.
		/// </summary>
		/// <param name="machineNameOrIPAddress">
		///  The machine name or machine IP address.
		///  This argument must not contain <c>null</c> or an empty <see cref="String"/>.
		/// </param>
		/// <returns>
		///  <c>true</c> if the machine specified matches the local machine; otherwise, <c>false</c>.
		/// </returns>
		public static bool IsLocalMachine(string machineNameOrIPAddress)
		{
			// Sanity check
			Argument.NotNullOrEmpty(machineNameOrIPAddress, nameof(machineNameOrIPAddress));

			// Fast check for all known possible names
			if (String.Equals(machineNameOrIPAddress, EnvironmentExtensions.GetComputerName(ComputerNameFormat.DnsHostName), StringComparison.OrdinalIgnoreCase))
				return true;

			if (String.Equals(machineNameOrIPAddress, EnvironmentExtensions.GetComputerName(ComputerNameFormat.DnsFullyQualified), StringComparison.OrdinalIgnoreCase))
				return true;

			if (String.Equals(machineNameOrIPAddress, EnvironmentExtensions.GetComputerName(ComputerNameFormat.NetBios), StringComparison.OrdinalIgnoreCase))
				return true;

			if (String.Equals(machineNameOrIPAddress, "localhost", StringComparison.OrdinalIgnoreCase))
				return true;

			// Check for any address known to be part of the local machine
			return IPAddress.TryParse(machineNameOrIPAddress, out IPAddress ipAddress) && IsLocalMachine(ipAddress);
		}
	}
}
