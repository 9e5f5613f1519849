/*
 * Fixed numeric codes for custom groups, rights, permission definitions and groups, query tokens
 * and query types. LDCUSTOMGROUPID jumps from 6 to 19 for ROLE, and the permission codes start at
 * 1000000, so values are set numbers rather than a running count.
 */
namespace DorteRen.Database
{
    public enum LDCUSTOMGROUPID
    {
        DEVICE = 0,
        QUERY = 1,
        REPORT = 2,
        SCRIPT = 3,
        PATCH = 4,
        COLUMNSET = 5,
        PRODUCT = 6,
        ROLE = 19,
    }

    public enum LDRIGHT
    {
        VIEW = 0,
        EDIT = 1,
        DEPLOY = 2,
        EDITPUBLIC = 3,
        ADMINISTRATOR = 4,
    }

    public enum MP_PERMISSIONDEFINITION
    {
        DTS = 1000000,
        DBDR = 1000001,
        ERP = 1000002,
        ERP_ADMIN = 1000003,
        CE = 1000004,
        RD = 1000005,
        AC = 1000006,
        DS = 1000007,
    }

    public enum MP_PERMISSIONGROUP
    {
        DORTEREN = 1000000,
    }

    public enum QUERYTOKENTYPE
    {
        ATTR = 0,
        OPENPAR = 1,
        CLOSEPAR = 2,
        OPERATOR = 3,
        VALUE = 4,
        GROUP = 5,
        AND = 6,
        OR = 7,
    }

    /// <summary>
    /// USER and DEVICE both equal 0, and ALL and ANY both equal -1, so each pair compares equal.
    /// </summary>
    public enum QUERY_TYPE
    {
        ALL = -1,
        USER = 0,
        REPORT = 1,
        DEVICE = 0,
        ANY = -1,
    }
}
