/*
 * Collects device groups, where each DeviceGroupBase holds a group name, class, key, table name
 * and a list of attribute values, and DeviceGroupBaseList keeps them in insertion order.
 * DeviceGroupBaseList.Add routes each incoming value to the group named by its MetaAttribute's
 * parent. It picks which same-named group by a 1-based ordinal given as text, and creates a new
 * group when that ordinal is not found.
 */
using System;
using System.Collections;
using SolneNix.QuabeRex;
using CyviVia.ManagementSuite.Database;

namespace DorteRen.Database.Common
{
    [Serializable]
    public class DeviceGroupBase
    {
        string m_Name = "";
        string m_Class = "";
        int m_Key = 1;
        string m_TableName = "";
        DeviceAttributeBaseList m_Attributes = new DeviceAttributeBaseList();


        public string Name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }
        public string Class
        {
            get { return m_Class; }
            set { m_Class = value; }
        }
        public int Key
        {
            get { return m_Key; }
            set { m_Key = value; }
        }
        public string TableName
        {
            get { return m_TableName; }
            set { m_TableName = value; }
        }
        public DeviceAttributeBaseList Attributes
        {
            get { return m_Attributes; }
            set { m_Attributes = value; }
        }


        public DeviceGroupBase()
        {
        }

        public DeviceGroupBase(string sTableName)
        {
            m_TableName = sTableName;
        }
    }


    [Serializable]
    public class DeviceGroupBaseList : ArrayList
    {
        /// <summary>
        /// Counts only groups whose name matches sGroup case-insensitively and returns the one
        /// whose 1-based count, as text, equals sGroupID. For example, with groups A, B, A, the
        /// arguments "a" and "2" return the third item. Returns null when nothing matches,
        /// including for ids like "02" that never equal an integer's ToString.
        /// </summary>
        public DeviceGroupBase FindGroup(string sGroup, string sGroupID)
        {
            int n = 1;

            for (int i = 0; i < Count; i++)
            {
                DeviceGroupBase dgb = (DeviceGroupBase)this[i];
                if (dgb.Name.ToUpper() == sGroup.ToUpper())
                {
                    if (n.ToString() == sGroupID) return dgb;
                    n += 1;
                }
            }
            return null;
        }

        bool m_ProcessAsDelete = false;
        /// <summary>
        /// A null attribute is ignored. Otherwise the value is appended to the matching group
        /// instance, which is created and added to the list first when FindGroup finds none.
        /// </summary>
        public void Add(MetaAttribute ma, string sGroupID, string sValue)
        {
            if (ma != null)
            {
                DeviceGroupBase dgb = FindGroup(ma.Parent.Name, sGroupID);
                if (dgb == null)
                {
                    dgb = new DeviceGroupBase();
                    dgb.Name = ma.Parent.Name;
                    // The group's class falls back to the parent's name when the parent has no
                    // GroupClass.
                    if (ma.Parent.GroupClass == null || ma.Parent.GroupClass.Length == 0) dgb.Class = ma.Parent.Name;
                    else dgb.Class = ma.Parent.GroupClass;
                    base.Add(dgb);
                }
                // The group's Key becomes whatever the attribute list's Add returned, but only for
                // an attribute marked IsKey.
                int key = dgb.Attributes.Add(sValue, ma.Name, ma.Type.ToString(), ma.BNF);
                if (ma.IsKey) dgb.Key = key;
            }
        }

        public bool ProcessAsDelete
        {
            get { return m_ProcessAsDelete; }
            set { m_ProcessAsDelete = value; }
        }
    }
}
