/*
 * Tests for IP range parsing and containment, IPAddress comparison and increment extensions, and
 * the local-machine and address-order lookups in DnsExtensions.
 */
using System;
using System.Net;
using System.Net.Sockets;
using MELRERO.Core.Net;
using Xunit;

namespace MELRERO.Core.Tests
{
    public class NetTests
    {
        [Fact]
        public void ParsesRangesAndTestsAddresses()
        {
            // The dash form gives an inclusive range, so .5 is inside and .10 is past the upper
            // bound.
            var range = IPRange.Parse("10.0.0.1-10.0.0.9");
            Assert.True(range.Contains(IPAddress.Parse("10.0.0.5")));
            Assert.False(range.Contains(IPAddress.Parse("10.0.0.10")));
            var prefix = IPRange.Parse("192.168.4.0/22");
            Assert.Equal("192.168.7.255", prefix.UpperBound.ToString());
            Assert.False(prefix.Contains(IPAddress.IPv6Loopback));
            Assert.True(IPRange.Parse("fe80::/64").Contains(IPAddress.Parse("fe80::1")));
            Assert.Equal("10.0.1.0", IPAddress.Parse("10.0.0.255").Increment().ToString());
            // Comparison is by address value, not text: .2 sorts before .10, although "10" sorts
            // before "2" as strings.
            Assert.True(IPAddress.Parse("10.0.0.2").CompareTo(IPAddress.Parse("10.0.0.10")) < 0);
            // An IPv4 address is expected to sort before an IPv6 one.
            Assert.True(IPAddress.Loopback.CompareTo(IPAddress.IPv6Loopback) < 0);
        }

        [Fact]
        public void LocalMachineIsKnownByNameAndAddress()
        {
            Assert.True(DnsExtensions.IsLocalMachine("localhost"));
            Assert.True(DnsExtensions.IsLocalMachine(Dns.GetHostName()));
            Assert.True(DnsExtensions.IsLocalMachine("127.0.0.1"));
            Assert.False(DnsExtensions.IsLocalMachine("not-this-machine"));
            // IPv4 addresses come first unless the stNet section says otherwise.
            var addresses = DnsExtensions.GetHostAddresses("localhost");
            Assert.Equal(AddressFamily.InterNetwork, addresses[0].AddressFamily);
        }

        [Theory]
        [InlineData("10.0.0.1-10.0.0.2-10.0.0.3", typeof(FormatException))]
        [InlineData("10.0.0.1", typeof(FormatException))]
        [InlineData("10.0.0.0/33", typeof(ArgumentOutOfRangeException))]
        [InlineData("10.0.0.1/8", typeof(ArgumentException))]
        [InlineData("10.0.0.9-10.0.0.1", typeof(ArgumentException))]
        [InlineData("", typeof(ArgumentException))]
        public void RejectsInvalidRanges(string input, Type expected)
        {
            // Each input fails a different check: three parts, no separator, a prefix over 32,
            // host bits set under a /8 prefix, reversed bounds and empty text.
            Assert.IsType(expected, Record.Exception(() => IPRange.Parse(input)));
            // TryParse rejects the same inputs without throwing and leaves range null.
            Assert.False(IPRange.TryParse(input, out var range));
            Assert.Null(range);
        }

        [Fact]
        public void IncrementStopsAtLastAddressAndRefusesIPv6()
        {
            var overflow = Assert.Throws<ArgumentException>(() => IPAddress.Parse("255.255.255.255").Increment());
            Assert.Contains("would overflow", overflow.Message);
            Assert.Throws<ArgumentException>(() => IPAddress.IPv6Loopback.Increment());
        }
    }
}
