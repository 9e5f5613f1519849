/*
 * OSVERSIONINFOEX.wProductType values.
 */
namespace MELRERO.Core
{
    /// <summary>
    /// Values follow VER_NT_WORKSTATION, VER_NT_DOMAIN_CONTROLLER and VER_NT_SERVER, in that order.
    /// </summary>
    public enum ProductType
    {
        Workstation = 1,
        DomainController = 2,
        Server = 3
    }
}
