/*
 * Holds one membership record tying a group Idn to a device Idn, with all three ids starting as
 * QuabeRex.NOT_EXIST. The DataRow constructor reads each column in its own try block, so a missing
 * column or an unparsable value leaves just that id at its default.
 */
using System;
using System.Data;
using SolneNix.QuabeRex;
using CyviVia.ManagementSuite.Database;

namespace DorteRen.Database.Common
{
    public class DeviceGroupMember
    {
        int m_Idn = QuabeRex.NOT_EXIST;
        int m_Group = QuabeRex.NOT_EXIST;
        int m_Device = QuabeRex.NOT_EXIST;

        public int Idn
        {
            get { return m_Idn; }
            set { m_Idn = value; }
        }
        public int Group
        {
            get { return m_Group; }
            set { m_Group = value; }
        }
        public int Device
        {
            get { return m_Device; }
            set { m_Device = value; }
        }

        public DeviceGroupMember()
        {
        }

        public DeviceGroupMember(DataRow dr)
        {
            // The value goes through ToString first, so a DBNull cell becomes an empty string;
            // Convert.ToInt32 rejects that, and the id keeps its default.
            try { Idn = Convert.ToInt32(dr["MP_AC_Groups_MemsDev_Idn"].ToString()); }
            catch { }
            try { Group = Convert.ToInt32(dr["MP_AddOn_Groups_Idn"].ToString()); }
            catch { }
            try { Device = Convert.ToInt32(dr["MP_AC_Devices_Idn"].ToString()); }
            catch { }
        }

    }
}
