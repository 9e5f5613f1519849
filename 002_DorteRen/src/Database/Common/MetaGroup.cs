/*
 * Abstract node of the metadata tree: a group owns child groups (Children) and attributes, and
 * carries architecture, group and next-instance keys. Every lookup by name is a case-insensitive
 * linear scan that returns the first match. The creating overloads build new attributes through
 * the subclass factory CreateAttribute and append them, so names stay unique only while attributes
 * are added that way. The key attribute is the first attribute in list order with IsKey set.
 */
using System;
using System.Collections;
using SolneNix.QuabeRex;
using CyviVia.ManagementSuite.Database;

namespace DorteRen.Database.Common
{
	public abstract class MetaGroup : CacheItemBase
	{
        int m_ArchitectureKey = ODatabase.NOT_EXIST;
        int m_GroupKey= ODatabase.NOT_EXIST;
        int m_NextInstanceKey = ODatabase.NOT_EXIST;
        string m_GroupClass = "";
        string m_HistoryTableName = "";
        int m_Flags = 0;

        /// <summary>
        /// Backing list for Children, which holds the child groups.
        /// </summary>
        ArrayList m_Groups = new ArrayList();
        ArrayList m_Attributes = new ArrayList();
        
        public ArrayList Attributes
        {
            get { return m_Attributes; }
            set { m_Attributes = value; }
        }
        public int ArchitectureKey
        {
            get { return m_ArchitectureKey; }
            set { m_ArchitectureKey = value; }
        }
        public int GroupKey
        {
            get { return m_GroupKey; }
            set { m_GroupKey = value; }
        }
        public int NextInstanceKey
        {
            get { return m_NextInstanceKey; }
            set { m_NextInstanceKey = value; }
        }
        public string GroupClass
        {
            get { return m_GroupClass; }
            set { m_GroupClass = value; }
        }
        public string HistoryTableName
        {
            get { return m_HistoryTableName; }
            set { m_HistoryTableName = value; }
        }
        public int Flags
        {
            get { return m_Flags; }
            set { m_Flags = value; }
        }
        public ArrayList Children
        {
            get { return m_Groups; }
            set { m_Groups = value; }
        }


        public MetaGroup() { }
        
        /// <summary>
        /// The architecture passed in becomes this group's parent.
        /// </summary>
        public MetaGroup(ref MetaArchitecture arch)
		{
            m_Parent = arch;
        }

        public MetaAttribute GetAttribute(string sName)
        {
            return GetAttribute(sName, false);
        }        
        /// <summary>
        /// Looks for an attribute whose name matches sName ignoring case, so "os" finds "OS". If
        /// none matches and bCreate is set, it has CreateAttribute build one, names it, appends it
        /// and returns it; otherwise it returns null.
        /// </summary>
        public MetaAttribute GetAttribute(string sName, bool bCreate)
        {
            for (int i = 0; i < Attributes.Count; i++)
            {
                if (sName.ToUpper() == ((MetaAttribute)Attributes[i]).Name.ToUpper()) return (MetaAttribute)Attributes[i];
            }
            if (bCreate)
            {
                MetaGroup mg = this;
                MetaAttribute ma = CreateAttribute(ref mg);
                ma.Name = sName;
                Attributes.Add(ma);
                return ma;
            }
            else return null;
        }
        /// <summary>
        /// The same lookup, but iLength and bKey apply only to a newly created attribute. An
        /// existing match comes back unchanged, even if its width or key flag differs.
        /// </summary>
        public MetaAttribute GetAttribute(string sName, string sType, int iLength, bool bKey, bool bCreate)
        {
            for (int i = 0; i < Attributes.Count; i++)
            {
                if (sName.ToUpper() == ((MetaAttribute)Attributes[i]).Name.ToUpper()) return (MetaAttribute)Attributes[i];
            }
            if (bCreate)
            {
                MetaGroup mg = this;
                MetaAttribute ma = CreateAttribute(ref mg);
                ma.Name = sName;
                ma.MaxColWidth = iLength;
                ma.IsKey = bKey;
                Attributes.Add(ma);
                return ma;
            }
            else return null;
        }

        /// <summary>
        /// Returns the first attribute with IsKey in list order, or null when none is marked.
        /// </summary>
        public MetaAttribute GetKeyAttribute()
        {
            for (int i = 0; i < Attributes.Count; i++)
            {
                MetaAttribute ma = (MetaAttribute)Attributes[i];
                if (ma.IsKey) return ma;
            }
            return null;
        }

        /// <summary>
        /// Copies the untyped list into a typed array; an empty list gives an empty array. If any
        /// element is not a MetaAttribute, the cast throws and the method returns null.
        /// </summary>
        public MetaAttribute[] GetAllAttributes()
        {
            try
            {
                MetaAttribute[] astr = new MetaAttribute[Attributes.Count];
                for (int i = 0; i < Attributes.Count; i++)
                {
                    astr[i] = (MetaAttribute)Attributes[i];
                }
                return astr;
            }
            catch { return null; }
        }

        /// <summary>
        /// True exactly when some attribute is marked IsKey, which is the same test GetKeyAttribute
        /// uses.
        /// </summary>
        public bool IsOneToMany
        {
            get
            {
                if (Attributes != null)
                {
                    for (int i = 0; i < Attributes.Count; i++) if (((MetaAttribute)Attributes[i]).IsKey) return true;
                }
                return false;
            }
        }


        /// <summary>
        /// Splits a BNF path into segments. When a quoted separator appears after the first
        /// character, it walks from index 1, collecting the text between successive quotes and
        /// dropping the "." pieces. For example, "A"."B" gives A and B. Otherwise it splits on
        /// every dot. Finally it trims one leading and one trailing quote from each segment.
        /// </summary>
        private string[] Split(string sBNF)
        {
            string[] asText = null;
            if (sBNF.IndexOf("\".\"") > 0)
            {
                int iStart = 1;
                ArrayList al = new ArrayList();
                while (true)
                {
                    try
                    {
                        int iPos = sBNF.IndexOf("\"", iStart + 1);
                        if (iPos == -1) break;
                        if (iPos > iStart)
                        {
                            string sTemp = sBNF.Substring(iStart, iPos - iStart);
                            if (sTemp != ".") al.Add(sTemp);
                        }
                        iStart = iPos + 1;
                    }
                    catch { break; }
                }

                
                asText = new string[al.Count];
                for (int i=0; i<al.Count; i++) asText[i] = (string)al[i];
            }
            else asText = sBNF.Split(".".ToCharArray());
            
            for (int i = 0; i < asText.Length; i++)
            {
                if (asText[i].StartsWith("\"")) asText[i] = asText[i].Substring(1);
                if (asText[i].EndsWith("\"")) asText[i] = asText[i].Substring(0, asText[i].Length - 1);
            }
            return asText;
        }

        /// <summary>
        /// Case-insensitive first match among child groups, or null; unlike the architecture's
        /// overload, this one never creates a group.
        /// </summary>
        public virtual MetaGroup GetGroup(string sBNF)
        {
            for (int i = 0; i < Children.Count; i++)
            {
                if (sBNF.ToUpper() == ((MetaGroup)Children[i]).Name.ToUpper()) return (MetaGroup)Children[i];
            }
            return null;

        }
        /// <summary>
        /// Factory that subclasses implement; the GetAttribute overloads call it to make new
        /// attributes.
        /// </summary>
        public abstract MetaAttribute CreateAttribute(ref MetaGroup grp);
    }
}
