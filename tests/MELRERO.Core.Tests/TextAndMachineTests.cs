/*
 * Tests for natural string ordering in LogicalStringComparer and for the machine and user facts
 * returned by EnvironmentExtensions. The expected values assume a host that is not domain-joined
 * and reports a workstation product type.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Net;
using MELRERO.Core;
using Xunit;

namespace MELRERO.Core.Tests
{
    public class LogicalStringComparerTests
    {
        [Fact]
        public void SortsNamesInNaturalOrderIgnoringCase()
        {
            // Digit runs compare as numbers and case is ignored, so "file2b" comes before "file10"
            // because 2 < 10.
            var sorted = new[] { "file10", "File2", "file1", "file2b", "a" }.OrderBy(s => s, LogicalStringComparer.Default).ToArray();
            Assert.Equal(new[] { "a", "file1", "File2", "file2b", "file10" }, sorted);
        }

        [Fact]
        public void CaseSensitiveComparerTellsCaseApartAndNullSortsFirst()
        {
            Assert.Equal(0, LogicalStringComparer.Default.Compare("ABC7", "abc7"));
            Assert.NotEqual(0, new LogicalStringComparer(false).Compare("ABC", "abc"));
            Assert.True(LogicalStringComparer.Default.Equals("Item9", "item9"));
            // Equality is not purely numeric: the leading zero makes "item09" differ from "item9".
            Assert.False(LogicalStringComparer.Default.Equals("item9", "item09"));
            // null compares as less than any string.
            Assert.Equal(-1, LogicalStringComparer.Default.Compare(null, "a"));
        }
    }

    public class EnvironmentExtensionsTests
    {
        [Fact]
        public void ReadsMachineAndUserFacts()
        {
            // The short host name is everything before the first dot.
            string host = Dns.GetHostName().Split('.')[0];
            Assert.Equal(host, EnvironmentExtensions.GetComputerName(ComputerNameFormat.DnsHostName));
            Assert.Equal(host.ToUpperInvariant(), EnvironmentExtensions.GetComputerName(ComputerNameFormat.NetBios));
            Assert.StartsWith(host, EnvironmentExtensions.GetComputerName(ComputerNameFormat.DnsFullyQualified));
            Assert.EndsWith("\\" + Environment.UserName, EnvironmentExtensions.GetUserName(UserNameFormat.SamCompatible));
            Assert.StartsWith("S-1-22-1-", EnvironmentExtensions.GetUserSid().Value);
            // The pattern requires exactly three numeric sub-authorities after the prefix.
            Assert.Matches(@"^S-1-5-21-\d+-\d+-\d+$", EnvironmentExtensions.MachineSid.Value);
            Assert.False(string.IsNullOrEmpty(EnvironmentExtensions.MachineDomainOrWorkgroup));
            Assert.False(EnvironmentExtensions.IsDomainJoined);
            Assert.Equal(System.Runtime.InteropServices.RuntimeInformation.OSArchitecture, EnvironmentExtensions.OSArchitecture);
            Assert.Equal(ProductType.Workstation, EnvironmentExtensions.ProductType);
        }

        [Fact]
        public void UnmappedUserNameFormatGivesWin32Error()
        {
            // For this format TryGetUserName returns false and a null name instead of throwing.
            Assert.False(EnvironmentExtensions.TryGetUserName(UserNameFormat.UserPrincipal, out var name));
            Assert.Null(name);
            var error = Assert.Throws<Win32Exception>(() => EnvironmentExtensions.GetUserName(UserNameFormat.UserPrincipal));
            // 1332 is the decimal form of the 0x00000534 that the message is expected to contain.
            Assert.Equal(1332, error.NativeErrorCode);
            Assert.Contains("0x00000534", error.Message);
        }
    }
}
