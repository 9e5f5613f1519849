/*
 * A list of computers (or devices) with the attribute values read for each, keyed by attribute name.
 */
using System.Collections;

namespace DorteRen.Utility
{
    public class ComputerItem
    {
        /// <summary>
        /// Attribute names are compared ordinally without case, so "Name" and "NAME" read and write
        /// the same entry.
        /// </summary>
        private readonly Hashtable m_Values = new Hashtable(System.StringComparer.OrdinalIgnoreCase);

        public ComputerItem()
        {
        }

        public ComputerItem(int iID, string sName)
        {
            ID = iID;
            Name = sName;
        }

        public int ID { get; set; } = -1;
        public string Name { get; set; } = "";

        public string GetValue(string sAttribute)
        {
            // A name that was never set yields null, not "", because the Hashtable returns null
            // for a missing key.
            return (string)m_Values[sAttribute];
        }

        public void SetValue(string sAttribute, string oValue)
        {
            m_Values[sAttribute] = oValue;
        }
    }

    public class ComputerList
    {
        /// <summary>
        /// Items hands out this same list, so changes made through it show in the ComputerList;
        /// neither Items nor Add checks for null or duplicate items.
        /// </summary>
        private readonly ArrayList m_Items = new ArrayList();

        public ArrayList Items
        {
            get { return m_Items; }
        }

        public void Add(ComputerItem item)
        {
            m_Items.Add(item);
        }
    }
}
