/*
 * COMPUTER_NAME_FORMAT: which name GetComputerNameEx returns (values as in Win32).
 */
namespace MELRERO.Core
{
    public enum ComputerNameFormat
    {
        NetBios = 0,
        DnsHostName = 1,
        DnsFullyQualified = 3
    }
}
