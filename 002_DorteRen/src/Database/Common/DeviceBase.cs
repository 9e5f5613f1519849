/*
 * Abstract base for a cached device record. It holds identity strings, a list of groups that
 * attribute values are handed to together with a group ID, and a list of table attributes.
 * AddKeyValue looks up the key attribute of the given attribute's parent and stores the value
 * under that key attribute instead. When the parent has no key attribute, nothing is stored.
 */
using System;
using System.Collections;



namespace DorteRen.Database.Common 
{
    [Serializable]
    public abstract class DeviceBase : CacheItemBase
    {
        protected string m_Architecture = "";

        protected string m_UniqueID = "";
        public string Architecture
        {
            get { return m_Architecture; }
            set { m_Architecture = value; }
        }

        public string UniqueID
        {
            get { return m_UniqueID; }
            set { m_UniqueID = value; }
        }

        protected string m_DeviceName = "";
        public string DeviceName
        {
            get { return m_DeviceName; }
            set { m_DeviceName = value; }
        }

        protected DeviceGroupBaseList m_Groups = new DeviceGroupBaseList();
        public DeviceGroupBaseList Groups
        {
            get { return m_Groups; }
            set { m_Groups = value; }
        }
        /// <summary>
        /// Read-only here: m_Error is only read in this class, so any text comes from derived
        /// classes.
        /// </summary>
        public string ErrorString
        {
            get { return m_Error; }
        }

        protected string m_Error = "";

        public void AddValue(MetaAttribute ma, string sGroupID, string sValue)
        {
            Groups.Add(ma, sGroupID, sValue);
        }
        public void AddKeyValue(MetaAttribute ma, string sGroupID, string sValue)
        {

            // ma.Parent must be non-null, otherwise this call throws before anything is added.
            MetaAttribute mi = ma.Parent.GetKeyAttribute();
            if (mi != null)
                AddValue(mi, sGroupID, sValue);
        }
        ArrayList m_TableAttributes = new ArrayList();
        public ArrayList TableAttributes
        {
            get { return m_TableAttributes; }
            set { m_TableAttributes = value; }
        }
    }

}
