/*
 * Products an add-on rule, console-extender entry or group belongs to (stored as int in the database).
 */
namespace DorteRen.Utility
{
    public enum LDPRODUCT
    {
        All = 0,
        LDMS = 1,
        INVENTORY = 2,
        PATCH = 3,
        ONDEMAND = 4,
        MICSUITE = 5,
        NCM = 6
    }
}
