/*
 * Constants and the manufacturer lookup that the SingleDatabase slices use.
 */
using SolneNix.QuabeRex;

namespace DorteRen.Database
{
    public partial class SingleDatabase
    {
        /// <summary>Attribute data kinds of the datamart, with their SQL type names in ATTR_TYPE_TEXT.</summary>
        public enum ATT_TYPE { STRING, INT, DATE, BLOB }
        public static readonly string[] ATTR_TYPE_TEXT = { "VARCHAR", "INT", "DATETIME", "IMAGE" };

        /// <summary>METAOBJATTRRELATIONS.RELATIONSHIPTYPE: a column of the object's table, or a row of UNMODELEDDATA.</summary>
        public enum REL_TYPE { STRING = 0, COMPUTERUNMODEL = 1 }

        /// <summary>LD_TASK_MACHINE.SOURCE_TYPE: how the machine came into the task.</summary>
        public enum SOURCE_TYPE { SOURCE_TASK = 0, SOURCE_POLICY = 1 }

        public static class QueryType
        {
            /// <summary>The custom-group type of column sets.</summary>
            public const int GroupQueryType = (int)GROUP_TYPE.Column_Set_Group;
        }

        /// <summary>The DA_Manufacturer row of this name, added when missing; NOT_EXIST on failure.</summary>
        public int AddDAManufacturer(string sName)
        {
            string sSelect = "SELECT DA_Manufacturer_Idn FROM DA_Manufacturer WHERE ManufacturerName = ?";
            int iCode;
            if (int.TryParse(Get_Single_Value_Param(sSelect, "ManufacturerName", sName), out iCode))
                return iCode;
            if (Execute_Param("INSERT INTO DA_Manufacturer(ManufacturerName) VALUES (?)", "ManufacturerName", sName)
                && int.TryParse(Get_Single_Value_Param(sSelect, "ManufacturerName", sName), out iCode))
                return iCode;
            return NOT_EXIST;
        }
    }

    /// <summary>IP addresses as the inventory stores them: each octet padded to three digits.</summary>
    public static class MP_IPFuncs
    {
        public static string PadIP(string sIP)
        {
            if (sIP == null) return null;
            string[] parts = sIP.Trim().Split('.');
            if (parts.Length != 4) return sIP;
            for (int i = 0; i < 4; i++)
            {
                int n;
                if (!int.TryParse(parts[i], out n)) return sIP;
                parts[i] = n.ToString("000");
            }
            return string.Join(".", parts);
        }
    }
}

namespace DorteRen.Database
{
    /// <summary>MP_BU_Fields.MP_BU_Type: the field holds a business unit's name or its directory (AD) attribute.</summary>
    public enum MP_BU_FieldType { NAME = 0, ACTIVE_DIRECTORY = 1 }
}
