/*
 * Values of the CDO message configuration fields that System.Web.Mail passes on (cdoSendUsingPort,
 * cdoBasic). Neither the net48 reference System.Web nor Mono's defines these enums.
 */
namespace Quamenia.ManagementSuite.PatchAutomation.Common
{
    public static class CdoSendUsing
    {
        public const int Pickup = 1;
        public const int Port = 2;
    }

    public static class CdoProtocolsAuthentication
    {
        public const int Anonymous = 0;
        public const int Basic = 1;
    }
}
