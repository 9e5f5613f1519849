/*
 * Reads machine and user facts through Win32 calls and caches the machine-level ones in static
 * fields filled on first read. The domain or workgroup name and the join state come from one
 * NetGetJoinInformation call shared by two properties. The machine SID is found by looking up the
 * NetBIOS computer name as an account name, falling back to the domain or workgroup name when that
 * maps nothing and wProductType is 2. Computer and user name reads start with a fixed buffer and
 * retry once with the size Windows reports along with ERROR_MORE_DATA. Failures surface as
 * Win32Exception with a resource message.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Security.Principal;
using MELRERO.Core.Properties;
using MELRERO.Core.Win32;
using static MELRERO.Core.NativeMethods;

namespace MELRERO.Core
{
    public static class EnvironmentExtensions
    {
        #region Fields

        /// <summary>
        /// Item1 is the domain or workgroup name and Item2 whether the machine is joined to a
        /// domain; null until IsDomainJoined or MachineDomainOrWorkgroup first runs the lookup,
        /// after which both read the same tuple.
        /// </summary>
        private static Tuple<string, bool> _machineDomainState;
        private static SecurityIdentifier _machineSid;
        private static Architecture? _osArchitecture;
        /// <summary>
        /// Zero marks the value as not yet read, so a product type of zero would be fetched again
        /// on every access.
        /// </summary>
        private static ProductType _productType;

        #endregion

        #region Properties

        /// <summary>
        /// True only when the join status is NetSetupDomainName; a workgroup or unjoined machine
        /// gives false.
        /// </summary>
        public static bool IsDomainJoined
        {
            get
            {
                if (_machineDomainState == null)
                {
                    var value = LookupMachineDomainOrWorkgroup();
                    _machineDomainState = value;
                }
                return _machineDomainState.Item2;
            }
        }

        public static string MachineDomainOrWorkgroup
        {
            get
            {
                if (_machineDomainState == null)
                {
                    var value = LookupMachineDomainOrWorkgroup();
                    _machineDomainState = value;
                }
                return _machineDomainState.Item1;
            }
        }

        public static SecurityIdentifier MachineSid
        {
            get
            {
                if (_machineSid == null)
                {
                    _machineSid = LookupMachineSid();
                }
                return _machineSid;
            }
        }

        public static Architecture OSArchitecture
        {
            get
            {
                if (!_osArchitecture.HasValue)
                {
                    var value = GetOSArchitecture();
                    _osArchitecture = value;
                }
                return _osArchitecture.Value;
            }
        }

        public static ProductType ProductType
        {
            get
            {
                if (_productType == 0)
                {
                    // GetVersionEx throws Win32Exception on failure, which leaves the cache at
                    // zero so the next read tries again.
                    var value = (ProductType)GetVersionEx().wProductType;
                    _productType = value;
                }
                return _productType;
            }
        }

        #endregion

        /// <summary>
        ///     Retrieves the NetBIOS, DNS, or physical NetBIOS name of the local computer.
        /// </summary>
        /// <param name="nameFormat"></param>
        /// <returns></returns>
        /// <remarks>
        ///     The returned name contains only the characters that are valid for a computer's DNS
        ///     host name. The names are returned in the computer's OEM character set.
        ///     https://msdn.microsoft.com/pl-pl/library/windows/desktop/ms724299(v=vs.85).aspx
        /// </remarks>
        public static string GetComputerName(ComputerNameFormat nameFormat)
        {
            // Sixteen characters are tried first; on ERROR_MORE_DATA the call writes the needed
            // size into dwSize, the buffer is reallocated to that size and the call is repeated
            // once, and a second failure of any kind throws.
            var dwSize = 16u;
            var lpBuffer = new char[dwSize];

            if (!GetComputerNameEx(nameFormat, lpBuffer, ref dwSize))
            {
                var error = Marshal.GetLastWin32Error();
                if (error != WindowsConstants.ERROR_MORE_DATA)
                {
                    throw new Win32Exception(error, string.Format(CultureInfo.CurrentCulture, Resources.Win32ErrorGetComputerName_1, error));
                }

                lpBuffer = new char[dwSize];
                if (!GetComputerNameEx(nameFormat, lpBuffer, ref dwSize))
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error(), string.Format(CultureInfo.CurrentCulture, Resources.Win32ErrorGetComputerName_1, Marshal.GetLastWin32Error()));
                }
            }

            // After success dwSize holds the character count written, and TrimEnd strips any
            // terminating null characters that fall within it.
            var computerName = new string(lpBuffer, 0, (int)dwSize);
            return computerName.TrimEnd('\0');
        }

        /// <summary>
        ///     Retrieves the current user name in the specified format
        /// </summary>
        /// <param name="nameFormat"></param>
        /// <returns></returns>
        /// <remarks>
        ///     https://msdn.microsoft.com/en-us/library/windows/desktop/ms724435(v=vs.85).aspx
        /// </remarks>
        public static string GetUserName(UserNameFormat nameFormat)
        {
            // Shares its lookup with TryGetUserName; this method throws the Win32Exception that
            // TryGetUserName turns into a false result.
            Win32Exception exception = InternalTryGetUserName(nameFormat, out var userName);
            if (exception != null)
            {
                throw exception;
            }
            return userName;
        }

        /// <summary>
        ///     Retrieves the user SID for the current user
        /// </summary>
        /// <returns></returns>
        public static SecurityIdentifier GetUserSid()
        {
            // The identity is disposed when the block ends, after its User SID has been read.
            using (WindowsIdentity currentUser = WindowsIdentity.GetCurrent())
            {
                return currentUser.User;
            }
        }

        /// <summary>
        ///     Attempts to aquire the current user name in the specified format
        /// </summary>
        /// <param name="nameFormat"></param>
        /// <param name="userName"></param>
        /// <returns></returns>
        public static bool TryGetUserName(UserNameFormat nameFormat, out string userName)
        {
            return InternalTryGetUserName(nameFormat, out userName) == null;
        }

        #region Private Methods

        /// <summary>
        /// Prefers the host's native machine as reported by IsWow64Process2, which can differ from
        /// what an emulated process sees. RuntimeInformation.OSArchitecture is used when the call
        /// fails, when the machine is neither AMD64 nor ARM64, or when the running Windows does not
        /// export the function, which P/Invoke reports as EntryPointNotFoundException.
        /// </summary>
        private static Architecture GetOSArchitecture()
        {
            try
            {
                if (!IsWow64Process2(GetCurrentProcess(), out _, out var nativeMachine))
                {
                    return RuntimeInformation.OSArchitecture;
                }

                switch (nativeMachine)
                {
                    case WindowsConstants.IMAGE_FILE_MACHINE_AMD64:
                        return Architecture.X64;
                    case WindowsConstants.IMAGE_FILE_MACHINE_ARM64:
                        return Architecture.Arm64;
                    default:
                        return RuntimeInformation.OSArchitecture;
                }
            }
            catch (EntryPointNotFoundException)
            {
                return RuntimeInformation.OSArchitecture;
            }
        }

        private static OSVERSIONINFOEX GetVersionEx()
        {
            var osVersionInfoEx = new OSVERSIONINFOEX();
            // The structure size must be filled in before the call, since Windows reads it to
            // learn which structure layout it was given.
            osVersionInfoEx.dwOSVersionInfoSize = (uint)Marshal.SizeOf(osVersionInfoEx);
            if (!NativeMethods.GetVersionEx(ref osVersionInfoEx))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error(), Resources.Win32ErrorOSInfo);
            }

            return osVersionInfoEx;
        }

        /// <summary>
        /// Returns the error as an object instead of throwing, so TryGetUserName needs no exception
        /// handling; userName stays null on any failure. The first buffer holds 512 characters and
        /// is replaced once by one of the size reported with ERROR_MORE_DATA.
        /// </summary>
        private static Win32Exception InternalTryGetUserName(UserNameFormat nameFormat, out string userName)
        {
            userName = null;
            var size = 512u;
            var name = new char[size];

            if (!GetUserNameEx(nameFormat, name, ref size))
            {
                var error = Marshal.GetLastWin32Error();
                if (error != WindowsConstants.ERROR_MORE_DATA)
                {
                    return new Win32Exception(error, string.Format(CultureInfo.CurrentCulture, Resources.Win32ErrorGetUserName_1, error));
                }

                name = new char[size];
                if (!GetUserNameEx(nameFormat, name, ref size))
                {
                    return new Win32Exception(Marshal.GetLastWin32Error(), string.Format(CultureInfo.CurrentCulture, Resources.Win32ErrorGetUserName_1, Marshal.GetLastWin32Error()));
                }
            }

            // After success size holds the number of characters written, so the string is built
            // from exactly that many.
            userName = new string(name, 0, (int)size);
            return null;
        }

        /// <summary>
        /// A null server name queries the local machine. The function returns its status instead of
        /// setting the last error, so result itself becomes the exception code; disposing the safe
        /// handle releases the returned name buffer.
        /// </summary>
        private static Tuple<string, bool> LookupMachineDomainOrWorkgroup()
        {
            uint result = NetGetJoinInformation(null, out SafeNetApiBufferHandle nameBuffer, out NETSETUP_JOIN_STATUS joinStatus);
            if (result != WindowsConstants.NERR_Success)
            {
                throw new Win32Exception((int)result, Resources.Win32ErrorJoinInformation);
            }
            using (nameBuffer)
            {
                return new Tuple<string, bool>(nameBuffer.ToStringUnicode(), joinStatus == NETSETUP_JOIN_STATUS.NetSetupDomainName);
            }
        }

        private static SecurityIdentifier LookupMachineSid()
        {
            // The SID buffer starts at the largest binary SID length, so the retry below grows
            // only the domain name buffer.
            int sidBufferSize = SecurityIdentifier.MaxBinaryLength;
            var cbSid = (uint)sidBufferSize;

            const int domainBufferSize = 128;
            var cchReferencedDomainName = (uint)domainBufferSize;

            var referencedDomainName = new char[domainBufferSize];
            var machineSid = new byte[sidBufferSize];

            var machineName = GetComputerName(ComputerNameFormat.NetBios);
            if (!LookupAccountName(
                null,
                machineName,
                machineSid,
                ref cbSid,
                referencedDomainName,
                ref cchReferencedDomainName,
                out var peUse))
            {
                int error = Marshal.GetLastWin32Error();
                // Nothing matched the NetBIOS name. Unless wProductType is 2 this throws;
                // otherwise the lookup is repeated with the machine's domain or workgroup name,
                // returning that SID on success and on failure carrying the new error into the
                // buffer check below.
                if (error == WindowsConstants.ERROR_NONE_MAPPED)
                {
                    // Attempt to resolve the local Sid to a domain account.
                    OSVERSIONINFOEX versionInfo = GetVersionEx();
                    if (versionInfo.wProductType != 2)
                    {
                        throw new Win32Exception(error, Resources.Win32ErrorMachineSid);
                    }
                    machineName = MachineDomainOrWorkgroup;
                    if (!LookupAccountName(
                        null,
                        machineName,
                        machineSid,
                        ref cbSid,
                        referencedDomainName,
                        ref cchReferencedDomainName,
                        out peUse))
                    {
                        error = Marshal.GetLastWin32Error();
                    }
                    else
                    {
                        return new SecurityIdentifier(machineSid, 0);
                    }
                }

                // Only a too-small buffer is recoverable: the domain name buffer is reallocated to
                // the count reported in cchReferencedDomainName and the lookup runs once more with
                // whichever name was last tried.
                if (error != WindowsConstants.ERROR_INSUFFICIENT_BUFFER)
                {
                    throw new Win32Exception(error, Resources.Win32ErrorMachineSid);
                }

                referencedDomainName = new char[cchReferencedDomainName];
                if (!LookupAccountName(
                    null,
                    machineName,
                    machineSid,
                    ref cbSid,
                    referencedDomainName,
                    ref cchReferencedDomainName,
                    out peUse))
                {
                    throw new Win32Exception(error, Resources.Win32ErrorMachineSid);
                }
            }
            // The SID is read from the start of the buffer, and its binary form determines its own
            // length.
            return new SecurityIdentifier(machineSid, 0);
        }

        #endregion
    }
}
