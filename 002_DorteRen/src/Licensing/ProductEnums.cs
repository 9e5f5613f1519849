/*
 * Product codes and versions the key caches look up; CyviViaKeyCache matches on ToString names, so
 * renaming a member changes which feature or version string it decodes to.
 */
namespace DorteRen.Licensing
{
    public enum PRODUCTNAMES
    {
        UNKNOWN = 0,
        DBDR = 1,
        DTS = 2,
        ERP = 3,
        EPNP = 4,
        ISM = 5,
        RD = 6,
        SS = 7,
        AC = 8,
        DS = 9,
        DTSAGGREGATE = 10,
        DTSBULK = 11,
        DTSCALCULATE = 12,
        DTSCUSTOM = 13,
        DTSIMPORT = 14,
        DTSLDAPIMPORT = 15,
        DTSMAP = 16,
        DTSNORMALIZE = 17,
        DTSWEB = 18,
        MPAC = 19,
    }

    /// <summary>
    /// Numeric values do not follow version order (v101 is 1, v80 is 4), so sorting by value does
    /// not sort by version.
    /// </summary>
    public enum PRODUCTVERSION
    {
        UNKNOWN = 0,
        v101 = 1,
        v10 = 2,
        v20 = 3,
        v80 = 4,
        v88400 = 5,
        v88500 = 6,
        v88600 = 7,
        v90 = 8,
        v901 = 9,
        v902 = 10,
        v904 = 11,
        v905 = 12,
        v906 = 13,
        v907 = 14,
        v950 = 15,
        v960 = 16,
        v110 = 17,
        v1103 = 18,
        v1104 = 19,
        v1105 = 20,
        v1106 = 21,
    }
}
