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
        AUDIT_CONTROLS = 14,
        // Report products of the ERP console (report wizard, saved queries).
        DS_COMPUTER = 15, DS_DEVICE = 16, DS_COMBINED = 17, DMS = 18, MSS = 19, ALLPRODUCTS = 20, ANDROMEDA = 21, ASSETCONTROL = 22,
        // The software-distribution ROI report (report site) names its product so.
        Inspector = 23
    }
}
