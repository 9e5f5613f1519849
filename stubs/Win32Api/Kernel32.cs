/*
 * Stands in for the kernel32.dll functions the library calls (Windows only): computer names,
 * OS version, native machine and natural-order string comparison, answered from the running system.
 */
using System;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using MELRERO.Core;
using MELRERO.Core.Win32;

namespace Win32Api
{
    internal static class Kernel32
    {
        private const uint NORM_IGNORECASE = 0x00000001;
        private const uint SORT_DIGITSASNUMBERS = 0x00000008;
        private const int MAX_COMPUTERNAME_LENGTH = 15;

        public static bool GetComputerNameEx(ComputerNameFormat nameType, char[] buffer, ref uint size)
        {
            string host = Dns.GetHostName();
            string shortName = host.Split('.')[0];
            string name;
            switch (nameType)
            {
                case ComputerNameFormat.NetBios:
                    name = shortName.ToUpperInvariant();
                    name = name.Length > MAX_COMPUTERNAME_LENGTH ? name.Substring(0, MAX_COMPUTERNAME_LENGTH) : name;
                    break;
                case ComputerNameFormat.DnsHostName:
                    name = shortName;
                    break;
                case ComputerNameFormat.DnsFullyQualified:
                    // The canonical name the resolver gives for this host, as hostname -f does.
                    try
                    {
                        string canonical = Dns.GetHostEntry(host).HostName;
                        name = canonical.StartsWith(shortName + ".", StringComparison.OrdinalIgnoreCase) ? canonical : host;
                    }
                    catch (SocketException)
                    {
                        name = host;
                    }
                    break;
                // Any other format fails with ERROR_INVALID_PARAMETER here, whereas Windows also
                // answers the DNS domain and physical name formats.
                default:
                    return LastError.Fail(LastError.ERROR_INVALID_PARAMETER);
            }
            return LastError.CopyOut(name, buffer, ref size, LastError.ERROR_MORE_DATA);
        }

        /// <summary>The pseudo handle for the calling process, as on Windows.</summary>
        public static IntPtr GetCurrentProcess()
        {
            return new IntPtr(-1);
        }

        public static bool GetVersionEx(ref OSVERSIONINFOEX info)
        {
            if (info.dwOSVersionInfoSize != (uint)Marshal.SizeOf(typeof(OSVERSIONINFOEX)))
            {
                return LastError.Fail(LastError.ERROR_INSUFFICIENT_BUFFER);
            }
            Version version = Environment.OSVersion.Version;
            info.dwMajorVersion = (uint)version.Major;
            info.dwMinorVersion = (uint)version.Minor;
            info.dwBuildNumber = (uint)Math.Max(version.Build, 0);
            // On Linux this gives PlatformID.Unix (4), not the VER_PLATFORM_WIN32_NT (2) that
            // Windows reports.
            info.dwPlatformId = (uint)Environment.OSVersion.Platform;
            info.szCSDVersion = string.Empty;
            // A machine serving as a Samba domain controller reports 2, any other one a workstation.
            string role = SambaConfig.Get("server role");
            // Only 1 or 2 come out, whereas Windows gives 3 for a server that is not a domain
            // controller. The service-pack and suite fields are left as the caller set them.
            info.wProductType = (byte)(role != null && role.IndexOf("domain controller", StringComparison.OrdinalIgnoreCase) >= 0 ? 2 : 1);
            return true;
        }

        public static bool IsWow64Process2(IntPtr process, out ushort processMachine, out ushort nativeMachine)
        {
            // The process handle is ignored, so every process is reported as not emulated.
            processMachine = 0; // IMAGE_FILE_MACHINE_UNKNOWN: the process is not emulated
            switch (RuntimeInformation.OSArchitecture)
            {
                case Architecture.X64: nativeMachine = 0x8664; break;
                case Architecture.Arm64: nativeMachine = 0xAA64; break;
                case Architecture.X86: nativeMachine = 0x014C; break;
                default: nativeMachine = 0x01C4; break;
            }
            return true;
        }

        /// <summary>Returns CSTR_LESS_THAN (1), CSTR_EQUAL (2) or CSTR_GREATER_THAN (3); with
        /// SORT_DIGITSASNUMBERS runs of digits compare by numeric value, other text by the
        /// locale's rules.</summary>
        public static int CompareStringEx(string localeName, uint flags, string s1, int count1, string s2, int count2, IntPtr version, IntPtr reserved, IntPtr param)
        {
            if (s1 == null || s2 == null)
            {
                LastError.Fail(LastError.ERROR_INVALID_PARAMETER);
                return 0;
            }
            s1 = count1 < 0 ? s1 : s1.Substring(0, count1);
            s2 = count2 < 0 ? s2 : s2.Substring(0, count2);
            CompareInfo compareInfo = string.IsNullOrEmpty(localeName) ? CultureInfo.CurrentCulture.CompareInfo : CultureInfo.GetCultureInfo(localeName).CompareInfo;
            // Only these two flags take effect; the other comparison flags that Windows honours
            // are ignored here.
            CompareOptions options = (flags & NORM_IGNORECASE) != 0 ? CompareOptions.IgnoreCase : CompareOptions.None;
            bool digitsAsNumbers = (flags & SORT_DIGITSASNUMBERS) != 0;
            int i = 0, j = 0;
            while (i < s1.Length && j < s2.Length)
            {
                bool numeric = digitsAsNumbers && IsDigit(s1[i]) && IsDigit(s2[j]);
                string part1 = NextRun(s1, ref i, numeric, digitsAsNumbers);
                string part2 = NextRun(s2, ref j, numeric, digitsAsNumbers);
                int result;
                if (numeric)
                {
                    part1 = part1.TrimStart('0');
                    part2 = part2.TrimStart('0');
                    result = part1.Length != part2.Length ? part1.Length.CompareTo(part2.Length) : string.CompareOrdinal(part1, part2);
                }
                else
                {
                    result = compareInfo.Compare(part1, part2, options);
                }
                if (result != 0)
                {
                    return result < 0 ? 1 : 3;
                }
            }
            return i < s1.Length ? 3 : (j < s2.Length ? 1 : 2);
        }

        private static bool IsDigit(char c) => c >= '0' && c <= '9';

        /// <summary>Takes a run of digits, or, when digits are numbers, a run of non-digits
        /// (otherwise the rest of the string).</summary>
        private static string NextRun(string s, ref int index, bool digits, bool digitsAsNumbers)
        {
            int start = index;
            while (index < s.Length && (digits ? IsDigit(s[index]) : !(digitsAsNumbers && IsDigit(s[index]))))
            {
                index++;
            }
            return s.Substring(start, index - start);
        }
    }
}
