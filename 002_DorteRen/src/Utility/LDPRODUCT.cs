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
        NCM = 6,
        // Products and device kinds the report site's option forms and runners name.
        ALL = All,
        SLM = 7,
        DeviceOnly = 8,
        asset = 9,
        LDD4 = 10,
        CyviViaPatch = 11,
        ActivityCenter = 12,
        LDLSADMIN = 13,
        AUDIT_CONTROLS = 14
    }
}
