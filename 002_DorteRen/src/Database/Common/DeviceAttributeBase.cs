/*
 * Holds named, typed device attribute values and renders a list of them as tab-indented "Start
 * Attribute" / "End Attribute" text blocks. DeviceAttributeBaseList.Add matches entries by exact
 * name, either updating an existing entry or appending a new one. It returns the 1-based position,
 * which is the same number ToString writes as each entry's ID. The Type setter also pulls a length
 * out of string types written with a bracketed size.
 */
using System;
using System.Collections;

namespace DorteRen.Database.Common
{
    [Serializable]
    public class DeviceAttributeBase
    {
        public const string INTEGER = "Integer";
        public const string STRING = "String";
        public const string DATE = "Date";

        
        private string m_Name = "";
        public string Name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }
        private string m_Type = "";
        /// <summary>
        /// Setting a type such as "String(255)" also parses the bracketed number into m_Length.
        /// Here iBrace is 6, so Substring(7, 11 - 6 - 2) gives "255". The parse assumes the closing
        /// bracket is the last character. A non-numeric size is swallowed and the previous length,
        /// 255 by default, is kept.
        /// </summary>
        public string Type
        {
            get { return m_Type; }
            set
            {
                m_Type = value;
                if (value != null)
                {
                    // If we are a string, then get the length of the string, ie VARCHAR(255)
                    if (value.StartsWith(DeviceAttributeBase.STRING))
                    {
                        int iBrace = value.IndexOf("(");
                        if (iBrace > -1)
                        {
                            try
                            {
                                m_Length = Convert.ToInt32(value.Substring(iBrace + 1, value.Length - iBrace - 2));
                            }
                            catch { }
                        }
                    }
                }
            }
        }
        protected string m_Value = "";
        public virtual string Value
        {
            get { return m_Value; }
            set { m_Value = value; }
        }
        private int m_Length = 255;

        private string m_attrBNF = null;
        public string AttributeBNF
        {
            get { return m_attrBNF; }
            set { m_attrBNF = value; }
        }
    }

    [Serializable]
    public class DeviceAttributeBaseList : ArrayList
    {
        public DeviceAttributeBaseList() : base() { }

        /// <summary>
        /// IDs come from the list position (i + 1), so a skipped entry leaves a gap in the
        /// numbering. Integer values are written bare. All other values are quoted, with backslash
        /// and double quote escaped, so a"b\c is written as "a\"b\\c". An entry that throws, for
        /// example one with a null Type or one that is not a DeviceAttributeBase, is silently left
        /// out.
        /// </summary>
        public override string ToString()
        {
            string sTemp = "";

            for (int i = 0; i < Count; i++)
            {
                string s = "";
                try
                {
                    DeviceAttributeBase dab = (DeviceAttributeBase)this[i];
                    if ((dab.Type == DeviceAttributeBase.DATE || 
                        dab.Type.ToUpper() == DeviceAttributeBase.INTEGER.ToUpper()) && 
                        dab.Value.Length == 0)
                    {
                        // Skip empty integers and dates
                    }
                    else
                    {
                        s = s + "\tStart Attribute\r\n" +
                            "\t\tName = \"" + dab.Name + "\"\r\n" +
                            "\t\tID = " + (i + 1).ToString() + "\r\n" +
                            "\t\tType = " + dab.Type + "\r\n" +
                            "\t\tValue = ";
                        if (dab.Type.ToUpper() == DeviceAttributeBase.INTEGER.ToUpper())
                            s += dab.Value;
                        else
                            s = s + "\"" + dab.Value.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
                        s += "\r\n\tEnd Attribute\r\n";
                    }
                }
                catch { }
                sTemp += s;
            }
            return sTemp;
        }
        
        /// <summary>
        /// Overwrites the value of an entry that already has this name.
        /// </summary>
        public int Add(string sValue, string sName, string sType, string sBNF)
        {
            return Add(sValue, sName, sType, sBNF, true);
        }

        /// <summary>
        /// The name comparison is case-sensitive. On a match, only Value may change; the existing
        /// Type and BNF are kept even when different ones are passed. A new entry has its Type set
        /// before its Value, and the returned Count equals its 1-based index.
        /// </summary>
        public int Add(string sValue, string sName, string sType, string sBNF, bool bOverwrite)
        {
            // Look for a duplicate and see if we should replace the existing value.
            for (int i = 0; i < this.Count; i++)
            {
                DeviceAttributeBase oDup = (DeviceAttributeBase)this[i];
                if (oDup.Name == sName)
                {
                    if (bOverwrite)
                        oDup.Value = sValue;
                    return (i + 1);
                }
            }

            // Not found, fall through and create a new one
            DeviceAttributeBase dab = new DeviceAttributeBase();
            dab.Name = sName;
            dab.Type = sType;
            dab.Value = sValue;
            dab.AttributeBNF = sBNF;
            this.Add(dab);

            return (Count);
        }
    }
}
