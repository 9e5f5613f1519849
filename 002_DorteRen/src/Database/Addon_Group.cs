/*
 * Addon_Group holds one group row (id, name, type, parent id, product, and system and disabled
 * flags) and moves it between a DataRow, an XML file and the database. Save writes an AddonGroup
 * element whose FullPath is built by walking parent ids through db.GetGroup, then adds a Members
 * element through the virtual AddMembers. Load reads such a file, finds or creates each ancestor
 * named in FullPath, inserts the group with db.AddGroup, and then adds its members: configs for
 * DTS and queries for ACQUERY. Addon_Group_Exec is a separate row holder whose PriorGroups is a
 * comma-separated id list that IsPrior searches.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Data;
using System.Xml;
using DorteRen.Utility;
using SolneNix.Utility;
using SolneNix.QuabeRex;

namespace DorteRen.Database
{
	/// <summary>
	/// Addon Group class
	/// </summary>
	[Serializable]
	public class Addon_Group
	{
		#region Local Variables
        /// <summary>
        /// Element and attribute names for the XML file that Save writes and Load reads; the flag
        /// attributes hold the literal TRUE or FALSE text.
        /// </summary>
        private const string ADDONGROUP = "AddonGroup";
		private const string VALUE		= "VALUE";
		private const string TRUE		= "True";
		private const string FALSE		= "False";
        protected const string MEMBERS = "Members";
		private const string SYSTEM		= "System";
		private const string PRODUCTTEXT= "Product";
		private const string TYPE		= "Type";
        private const string NAME = "Name";
		private const string FULLPATH   = "FullPath";

		/// <summary>
		/// Column and table names used by the DataRow constructor; ISDISABLED is also used as the
		/// XML attribute name in Save and Load.
		/// </summary>
		public const string GROUPS_IDN	= "MP_AddOn_Groups_Idn";
		public const string TYPES_IDN	= "MP_AddOn_Types_Idn";
		public const string GROUPNAME	= "GroupName";
		public const string PARENT_IDN	= "ParentMP_AddOn_Groups_Idn";
		public const string GROUPS_TABLE= "MP_AddOn_Groups";
		public const string PRODUCT_IDN	= "Product_Idn";
		public const string SYSTEMGROUP	= "SystemGroup";
        public const string ISDISABLED = "IsDisabled";

		/// <summary>
		/// Ids start at QuabeRex.NOT_EXIST, and Save and Load compare Parent and Idn against that
		/// value to mean no parent or a failed insert.
		/// </summary>
		private int		m_Idn			= QuabeRex.NOT_EXIST;
		private int		m_Type			= QuabeRex.NOT_EXIST;
		private string	m_sName			= "";
		private int		m_Parent		= QuabeRex.NOT_EXIST;
		/// <summary>
		/// 0 is PRODUCT.UNKNOWN, the first enum member.
		/// </summary>
		private PRODUCT m_Product		= 0;
		private bool	m_System		= false;
        private bool    m_Disabled      = false;
		private string	m_FullPath		= "";
        /// <summary>
        /// Stays null until AddMembers fills it from db.GetGroupMembers for a non-ACQUERY product.
        /// </summary>
        private Addon_Group_Member[] m_Members = null;
		#endregion

		#region Public Properties
        public bool IsDisabled
        {
            get
            {
                return m_Disabled;
            }
            set
            {
                m_Disabled = value;
            }
        }
        public Addon_Group_Member[] Members
        {
            get
            {
                return m_Members;
            }
            set
            {
                m_Members = value;
            }
        }
		public bool SystemGroup
		{
			get
			{
				return m_System;
			}
			set
			{
				m_System = value;
			}
		}
		public PRODUCT Product
		{
			get
			{
				return m_Product;
			}
			set
			{
				m_Product = value;
			}
		}
		
		public int Idn
		{
			set
			{
				m_Idn = value;
			}
			get
			{
				return m_Idn;
			}
		}
		public int Type
		{
			set
			{
				m_Type = value;
			}
			get
			{
				return m_Type;
			}
		}
		public string Name
		{
			set
			{
				m_sName = value;
			}
			get
			{
				return m_sName;
			}
		}

		public int Parent
		{
			set
			{
				m_Parent = value;
			}
			get
			{
				return m_Parent;
			}
		}
		
		public string FullPath
		{
			set
			{
				m_FullPath = value;
			}
			get
			{
				return m_FullPath;
			}
		}
		#endregion

		#region Constructors
		public Addon_Group()
		{
		}

		/// <summary>
		/// Each column is read in its own try, so a missing or unconvertible column leaves that
		/// field at its default and the rest still load. A DBNull int column gives an empty string,
		/// which Convert.ToInt32 rejects.
		/// </summary>
		public Addon_Group(DataRow dr)
		{
			try
			{
				Idn			= Convert.ToInt32(dr[GROUPS_IDN].ToString());
			}
			catch	{};

			try
			{
				// Casting a DBNull to string throws, which leaves Name as "".
				Name		= ((string)dr[GROUPNAME]).Trim();
			}
			catch	{};
			

			try
			{
				Type		= Convert.ToInt32(dr[TYPES_IDN].ToString());
			}
			catch	{};

			try
			{
				Parent		= Convert.ToInt32(dr[PARENT_IDN].ToString());
			}
			catch	{};

			try
			{
				// The stored number maps to PRODUCT by enum order, so 1 gives DTS and 5 gives
				// ACQUERY.
				Product		= (PRODUCT)Convert.ToInt32(dr[PRODUCT_IDN].ToString());
			}
			catch	{};

			try
			{
				// True only when the column holds exactly 1; 2 or 0 both give false.
				SystemGroup		= Convert.ToInt32(dr[SYSTEMGROUP].ToString()) == 1;
			}
			catch	{};
            try
            {
                m_Disabled = Convert.ToInt32(dr[ISDISABLED].ToString()) == 1;
            }
            catch { }
        }
		#endregion
        #region Public Methods
        /// <summary>
        /// Returns the result of MPFile.SaveTextFile, or false if any step throws, including a
        /// failed database lookup.
        /// </summary>
        public bool Save(AddonDatabase db, string sFilename)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                XmlElement root = doc.CreateElement(ADDONGROUP);

                if (SystemGroup)
                    root.SetAttribute(SYSTEM, TRUE);
                else
                    root.SetAttribute(SYSTEM, FALSE);

                root.SetAttribute(PRODUCTTEXT, Product.ToString());

                // The type id is written as its wizard type name; Load turns that name back into
                // an id with db.GetAddOnType.
                root.SetAttribute(TYPE, db.GetAddonWizardTypeByType(Type));
                
                root.SetAttribute(NAME, Name);

                if (IsDisabled)
                    root.SetAttribute(ISDISABLED, TRUE);
                else
                    root.SetAttribute(ISDISABLED, FALSE);

                // FullPath is rebuilt on every Save and overwrites the property. It starts as the
                // group's own name, and each ancestor is prefixed before it.
                FullPath = Name;

                if (Parent != QuabeRex.NOT_EXIST)
                {
                    Addon_Group ag;
                    // The walk climbs until db.GetGroup returns null. For group C under B under A
                    // it gives "B" then "A", so the path becomes A, B and C joined by the
                    // two-backslash separator.
                    for (ag = db.GetGroup(Parent); ag != null; ag = db.GetGroup(ag.Parent))
                    {
                        // The length test keeps a group with an empty name from starting its path
                        // with a separator.
                        if (FullPath.Length > 0) FullPath = "\\\\" + FullPath;
                        FullPath = ag.Name + FullPath;
                    }
                    // Only a group with a parent gets a FullPath attribute, so a top-level group
                    // loads back with Parent left at NOT_EXIST.
                    root.SetAttribute(FULLPATH, FullPath);
                }

                // The Members element is always written, even when it has no children.
                XmlElement mems = doc.CreateElement(MEMBERS);
                AddMembers(mems, doc, db);
                root.AppendChild(mems);
                doc.AppendChild(root);
                return MPFile.SaveTextFile(sFilename, XmlStuff.ConvertXmlDocToString(doc));
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// For ACQUERY, one Member is written per query in the group, carrying only the query name
        /// as Config. Every other product writes RunOrder plus the config name through
        /// Addon_Group_Member.BuildXml and also stores the fetched members in Members. The element
        /// passed in is the one returned.
        /// </summary>
        public virtual XmlElement AddMembers(XmlElement mems, XmlDocument doc, AddonDatabase db)
        {
            if (Product == PRODUCT.ACQUERY)
            {
                MPQuery[] qs = db.GetACQueriesInGroup(Idn);
                if (qs != null && qs.Length > 0)
                {
                    for (int i = 0; i < qs.Length; i++)
                    {
                        XmlElement mem = doc.CreateElement(Addon_Group_Member.MEMBER);
                        mem.SetAttribute(Addon_Group_Member.CONFIG, qs[i].Name);
                        mems.AppendChild(mem);
                    }
                }
            }
            else
            {
                Members = db.GetGroupMembers(Idn);
                if (Members != null)
                {
                    for (int i = 0; i < Members.Length; i++)
                    {
                        XmlElement mem = doc.CreateElement(Addon_Group_Member.MEMBER);
                        // BuildXml returns the element it was given, so mem still refers to the
                        // element created above.
                        mem = Members[i].BuildXml(db, mem);
                        mems.AppendChild(mem);
                    }
                }
            }
            return mems;
        }
        /// <summary>
        /// The match ignores case. Every PRODUCT name that Save writes through ToString maps back
        /// to the same member, and any other text, including "", gives UNKNOWN.
        /// </summary>
        static public Addon_Group.PRODUCT GetGroupProduct(string sName)
        {
            switch (sName.ToUpper())
            {
                case "DTS": return Addon_Group.PRODUCT.DTS;
                case "SNMPADDRESS": return Addon_Group.PRODUCT.SNMPADDRESS;
                case "SNMPCONFIG": return Addon_Group.PRODUCT.SNMPCONFIG;
                case "ACDEVICE": return Addon_Group.PRODUCT.ACDEVICE;
                case "ACQUERY": return Addon_Group.PRODUCT.ACQUERY;
                case "OID": return Addon_Group.PRODUCT.OID;
                case "REPORT": return Addon_Group.PRODUCT.REPORT;
                case "WMI": return Addon_Group.PRODUCT.WMI;
                case "ACCOLUMNSET": return Addon_Group.PRODUCT.ACCOLUMNSET;
                case "ERP": return Addon_Group.PRODUCT.ERP;
                case "REMOTESCANNER": return Addon_Group.PRODUCT.REMOTESCANNER;
                default:
                    break;
            }

            return Addon_Group.PRODUCT.UNKNOWN;
        }

        /// <summary>
        /// Returns the newly inserted group with its database Idn, or null on an empty file, a root
        /// element other than AddonGroup, a failed insert, or any exception.
        /// </summary>
        static public Addon_Group Load(AddonDatabase db, string sFilename)
        {
            try
            {
                string data = MPFile.LoadTextFile(sFilename);
                if (data == null || data.Length == 0)
                    return null;
                XmlDocument doc = new XmlDocument();
                // With no resolver, LoadXml does not fetch external resources such as a referenced
                // DTD.
                doc.XmlResolver = null;
                doc.LoadXml(data);
                XmlElement root = doc.DocumentElement;
                if (root.Name.ToUpper() == ADDONGROUP.ToUpper())
                {
                    Addon_Group ag = new Addon_Group();
                    // GetAttribute returns "" for an absent attribute. A missing attribute
                    // therefore yields an empty name, UNKNOWN product or false flags rather than
                    // an exception.
                    try
                    {
                        ag.Name = root.GetAttribute(NAME);
                    }
                    catch { }
                    
                    try
                    {
                        string prod = root.GetAttribute(PRODUCTTEXT);
                        ag.Product = GetGroupProduct(prod);
                    }
                    catch { }
                    try
                    {
                        string typ = root.GetAttribute(TYPE);
                        ag.Type = db.GetAddOnType(typ);
                    }
                    catch { }
                    try
                    {
                        ag.SystemGroup = root.GetAttribute(SYSTEM).ToUpper() == TRUE.ToUpper();
                    }
                    catch { }
                    try
                    {
                        ag.m_Disabled = root.GetAttribute(ISDISABLED).ToUpper() == TRUE.ToUpper();
                    }
                    catch { }
                    try
                    {
                        string fp = root.GetAttribute(FULLPATH);
                        if (fp != null && fp.Length > 0)
                        {
                        	// The split uses the two-backslash separator that Save joins with. The
                        	// last piece is the group's own name, so only the first Length-1
                        	// pieces are treated as ancestors.
                        	string[] strArr = Strings.Split2(fp,"\\\\");
                            if (strArr != null && strArr.Length > 1)
                            {
                                Addon_Group grp = new Addon_Group();
                                // Each pass makes the previous ancestor the parent of the next,
                                // and the first one gets NOT_EXIST as parent. For "A\\B\\C", A is
                                // found or added at top level, then B under A, and ag.Parent
                                // becomes B's id.
                                for (int i = 0; i < strArr.Length - 1; i++)
                                {
							        // Parent must take the previous Idn before Idn is cleared for
							        // the lookup; swapping these two lines would make every
							        // ancestor top-level.
							        grp.Parent = grp.Idn;
							        grp.Idn = QuabeRex.NOT_EXIST;
							        grp.Name = strArr[i];
							        grp.Product = ag.Product;
							        grp.Type = ag.Type;
							        grp.SystemGroup = ag.SystemGroup;
							        Addon_Group agf = db.GetGroup(grp);
							        if (agf == null)
							        {
								        grp.Idn = db.AddGroup(grp);
								        // A failed insert ends the walk with grp.Idn at NOT_EXIST,
								        // so the group is loaded at top level.
								        if (grp.Idn == QuabeRex.NOT_EXIST)
									        break;
							        }
							        else
								        grp = agf;
						        }
                                ag.Parent = grp.Idn;
                            }
                        }
                    }
                    catch { }

                    // Any exception in the FullPath block is swallowed first, so the group is
                    // still inserted, possibly without its parent.
                    ag.Idn = db.AddGroup(ag);
                    if (ag.Idn == QuabeRex.NOT_EXIST)
                        return null;
                    XmlNode mems = root.SelectSingleNode(MEMBERS);
                    if (mems != null)
                    {
                        XmlNodeList memList = mems.SelectNodes(Addon_Group_Member.MEMBER);
                        // Members are loaded only for DTS and ACQUERY; other products ignore the
                        // Members element that Save writes for them.
                        if (ag.Product == Addon_Group.PRODUCT.DTS)
                        {
                            if (memList != null)
                            {
                                ArrayList configs = new ArrayList();
                                // For a system group, the configs currently linked to the new id
                                // are read in run order and all links are deleted. File members
                                // are then added with their run order, and any earlier config the
                                // file did not list is re-added afterwards without a run order.
                                if (ag.SystemGroup)
                                {
                                    Addon_Group_Member[] gms = db.GetGroupMembersByRunOrder(ag.Idn);
                                    if (gms != null)
                                    {
                                        for (int i = 0; i < gms.Length; i++)
                                        {
                                            ADDON_CONFIG config = db.GetConfig(gms[i].Config);
                                            if (config != null)
                                                configs.Add(config);
                                        }
                                        db.DeleteAllGroupMembers(ag.Idn);
                                    }
                                }
                                for (int i = 0; i < memList.Count; i++)
                                {
                                    Addon_Group_Member gm = (Addon_Group_Member)new Addon_Group_Member();
                                    // A member whose config name does not resolve is skipped, and
                                    // the group keeps loading.
                                    if (gm.BuildXml(db, memList[i]))
                                    {
                                        gm.Group = ag.Idn;
                                        db.AddGroupMember(ag.Idn, gm.Config, gm.RunOrder);
                                    }
                                }
                                //Add in the ones that were deleted that aren't being loaded again
                                if (configs.Count > 0)
                                {
                                    for (int i = 0; i < configs.Count; i++)
                                    {
                                        if (db.GetGroupMember(ag.Idn, ((ADDON_CONFIG)configs[i]).ID) == null)
                                            db.AddGroupMember(ag.Idn, ((ADDON_CONFIG)configs[i]).ID);
                                    }
                                }
                            }
                        }
                        else if (ag.Product == Addon_Group.PRODUCT.ACQUERY)
                        {
                            if (memList != null)
                            {
                                for (int i = 0; i < memList.Count; i++)
                                {
                                    string sQuery = "";
                                    try
                                    {
                                        // A missing Config attribute makes the indexer return
                                        // null, and the resulting exception leaves sQuery empty so
                                        // the member is skipped. An unknown query name is skipped
                                        // too.
                                        sQuery = memList[i].Attributes["Config"].Value;
                                    }
                                    catch { }
                                    if (sQuery != null && sQuery.Length > 0)
                                    {
                                        MPQuery q = db.GetMPQuery(sQuery);
                                        if (q != null)
                                        {
                                            db.AddACQueryGroupMember(ag.Idn, q.Idn);

                                        }

                                    }
                                }
                            }
                        }
                    }
                    return ag;
                }
                return null;
            }
            catch
            {
                return null;
            }
        }
        #endregion
        /// <summary>
        /// Checks this group's own Idn against the list.
        /// </summary>
        public bool IsPrior(string sPriors)
        {
            return IsPrior(sPriors, Idn);
        }
        /// <summary>
        /// Splits on SEP and compares each piece as exact text. For "3,5" with idn 5 the result is
        /// true, but for "3, 5" it is false because the piece is " 5".
        /// </summary>
        public static bool IsPrior(string sPriors, int idn)
        {
            if (sPriors == null || sPriors.Length == 0) return false;
            string[] priorArray = sPriors.Split(Addon_Group_Exec.SEP.ToCharArray());
            if (priorArray == null || priorArray.Length == 0) return false;
            for (int i = 0; i < priorArray.Length; i++)
            {
                if (priorArray[i] == idn.ToString()) return true;
            }
            return false;
        }
		/// <summary>
		/// The order fixes the numbers stored in Product_Idn, with UNKNOWN as 0 and DTS as 1, so
		/// inserting or reordering members changes how stored rows are read.
		/// </summary>
		public enum PRODUCT 
		{
			UNKNOWN,
			DTS,
			SNMPADDRESS,
			SNMPCONFIG,
			ACDEVICE,
			ACQUERY,
            ACCOLUMNSET,
            ERP,
            OID,
            WMI,
            REPORT,
            REMOTESCANNER
		}
	}

	/// <summary>
	/// Addon Group execution class
	/// </summary>
	public class Addon_Group_Exec
	{
		#region Local Variables
		public const string TABLENAME	= "MP_AddOn_Groups_Exec";
		public const string EXEC_IDN	= "MP_AddOn_Groups_Exec_Idn";
		public const string GROUP		= "MP_AddOn_Groups_Idn";
		public const string COMPUTER	= "Computer_Idn";
		public const string OBJECTTYPE	= "ObjectType";
		public const string PRIORGROUPS = "PriorGroups";
		/// <summary>
		/// Separator for PriorGroups, also used by Addon_Group.IsPrior.
		/// </summary>
		public const string SEP			= ",";

		private int m_Idn			= QuabeRex.NOT_EXIST;
		private int m_Computer		= QuabeRex.NOT_EXIST;
		private int	m_Group			= QuabeRex.NOT_EXIST;
		/// <summary>
		/// The zero value of LDPRODUCT.
		/// </summary>
		private LDPRODUCT m_Type	= default(LDPRODUCT);
		private string m_Prior		= "";
		#endregion

		#region Public members
		public string PriorGroups
		{
			get
			{
				return m_Prior;
			}
			set
			{
				m_Prior = value;
			}
		}
		public int Idn
		{
			get
			{
				return m_Idn;
			}
			set
			{
				m_Idn = value;
			}
		}
		public int Computer
		{
			get
			{
				return m_Computer;
			}
			set
			{
				m_Computer = value;
			}
		}
		public int Group
		{
			get
			{
				return m_Group;
			}
			set
			{
				m_Group = value;
			}
		}
		public LDPRODUCT Type
		{
			get
			{
				return m_Type;
			}
			set
			{
				m_Type = value;
			}
		}
		#endregion

		#region Constructor
		public Addon_Group_Exec()
		{
		}

		/// <summary>
		/// Each column is read in its own try, so a missing or unconvertible column leaves that
		/// field at its default.
		/// </summary>
		public Addon_Group_Exec(DataRow dr)
		{
			try
			{
				Idn		= Convert.ToInt32(dr[EXEC_IDN].ToString());
			}
			catch	{};

			try
			{
				Group	= Convert.ToInt32(dr[GROUP].ToString());
			}
			catch	{};

			try
			{
				Computer= Convert.ToInt32(dr[COMPUTER].ToString());
			}
			catch	{};

			try
			{
				Type	= (LDPRODUCT)Convert.ToInt32(dr[OBJECTTYPE].ToString());
			}
			catch	{};

			try
			{
				// Trailing whitespace is cut, so "3,5 " becomes "3,5" and the last id still
				// matches exactly in IsPrior.
				PriorGroups	= dr[PRIORGROUPS].ToString().TrimEnd();
			}
			catch	{};
		}
		#endregion
	}
}
