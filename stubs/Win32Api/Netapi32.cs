/*
 * Stands in for netapi32.dll NetGetJoinInformation (Windows only): the workgroup or domain the
 * machine belongs to, from the Samba configuration; a machine without one is in the default
 * workgroup "WORKGROUP", as an unconfigured Windows or Samba machine is.
 */
using System;
using System.Runtime.InteropServices;
using MELRERO.Core.Win32;

namespace Win32Api
{
    internal static class Netapi32
    {
        public static uint NetGetJoinInformation(string server, out SafeNetApiBufferHandle nameBuffer, out NETSETUP_JOIN_STATUS bufferType)
        {
            nameBuffer = null;
            bufferType = NETSETUP_JOIN_STATUS.NetSetupUnknownStatus;
            if (!string.IsNullOrEmpty(server))
            {
                return 53; // ERROR_BAD_NETPATH: only the local machine can be asked here
            }
            string security = SambaConfig.Get("security");
            bool domain = security != null && (security.Equals("ads", StringComparison.OrdinalIgnoreCase) || security.Equals("domain", StringComparison.OrdinalIgnoreCase));
            string name = SambaConfig.Get("workgroup") ?? "WORKGROUP";
            nameBuffer = new SafeNetApiBufferHandle(Marshal.StringToHGlobalUni(name));
            bufferType = domain ? NETSETUP_JOIN_STATUS.NetSetupDomainName : NETSETUP_JOIN_STATUS.NetSetupWorkgroupName;
            return 0;
        }
    }
}
