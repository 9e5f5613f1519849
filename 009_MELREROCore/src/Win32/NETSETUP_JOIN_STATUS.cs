/*
 * Join state returned by NetGetJoinInformation (values as in Win32).
 */
namespace MELRERO.Core.Win32
{
    internal enum NETSETUP_JOIN_STATUS
    {
        NetSetupUnknownStatus = 0,
        NetSetupUnjoined,
        NetSetupWorkgroupName,
        NetSetupDomainName
    }
}
