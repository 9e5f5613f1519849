/*
 * Maps one dotted attribute path to its rows in METAATTRIBUTES and METAOBJATTRRELATIONS, then
 * reads and writes that attribute's values in the data table and column those rows name. A
 * constructor or GetOARFromBNF first resets the object. It then walks each path segment through
 * GetRelIdns, loads the matching metadata row through SetValues, and collects equivalent paths
 * from METAEQUIVALENTS. Most later queries are built from the resulting Table, Column, RelIdn,
 * Type and OneToMany state, so that lookup has to run first. Writes go through the SetValue
 * overloads: they pick UPDATE or INSERT after a RecordExists probe, convert DATETIME and IMAGE
 * text, may create parent rows through CheckParentTable and, when Track allows, log to History.
 * Rows kept in UNMODELEDDATA are told apart from each other by an extra METAOBJATTRRELATIONS_IDN
 * filter in most queries.
 */
using System;
using System.Data;
using SolneNix.QuabeRex;

namespace DorteRen.Database
{
    /// <summary>
	/// Summary description for SingleAttribute.
	/// </summary>
	public class SingleAttribute : SingleShared
    {
        /// <summary>
        /// Only the member names matter here: code such as Type == TypeNames.DATETIME.ToString()
        /// compares the DATATYPE text with the name "DATETIME", and the numbers are never read. The
        /// comparison is case-sensitive, so a Type of "Int" matches none of these members and falls
        /// through to the plain string handling.
        /// </summary>
        public enum TypeNames : int
        {
            INT = 0,
            VARCHAR = 1,
            CHAR = 2,
            IMAGE = 3,
            DATETIME = 4,
            NVARCHAR = 5,
            NTEXT = 6,
            UNIQUEIDENTIFIER = 7,
        }

        /// <summary>
        /// When set, GetReferenceValue and GetAllReferenceValues read DisplayColumn from its Table,
        /// matching on LinkColumn; while it is null both of them return null.
        /// </summary>
        public AttributeReference AttrReference = null;

        /// <summary>
        /// Leaves the object unresolved; Copy uses this constructor and then fills the fields
        /// through the public setters.
        /// </summary>
        public SingleAttribute()
        {
        }

        /// <summary>
        /// Resolves the path at once; if nothing matches, the Reset inside GetOARFromBNF has
        /// already run, so RelIdn reads NOT_EXIST.
        /// </summary>
        public SingleAttribute(SingleDatabase oDB, string sBNF)
        {
            DB = oDB;
            BNF = sBNF;
            GetOARFromBNF(BNF);
        }

        /// <summary>
        /// Rebuilds the dotted path from a METAOBJATTRRELATIONS_IDN with GetBNFFromOAR, then
        /// resolves it forward, so the fields load exactly as they do in the string constructor.
        /// </summary>
        public SingleAttribute(SingleDatabase oDB, int iRel)
        {
            DB = oDB;
            BNF = GetBNFFromOAR(iRel);
            GetOARFromBNF(BNF);
        }

        /// <summary>
        /// With bCreate set, a path that resolves to nothing is added through CreateAttribute and
        /// then looked up again, so RelIdn and the other fields describe the new rows. The failed
        /// lookup ran Reset first, so at this point Column, Type, Length, Mask and Key hold the
        /// values Reset gave them when CreateAttribute passes them on.
        /// </summary>
        public SingleAttribute(SingleDatabase oDB, string sBNF, bool bCreate)
        {
            DB = oDB;
            BNF = sBNF;
            GetOARFromBNF(BNF);
            if (RelIdn == NOT_EXIST && bCreate)
            {
                CreateAttribute();
                GetOARFromBNF(BNF);
            }
        }

        /// <summary>
        /// Public entry to CreateAttribute for a caller that has filled Table, Column, Type and the
        /// other fields itself. The bool result is dropped.
        /// </summary>
        public void AddToMetaData()
        {
            CreateAttribute();
        }

        /// <summary>
        /// Runs at the start of every GetOARFromBNF, so values from an earlier path never carry
        /// over into a new lookup. m_Equivalents gets a new collection rather than being cleared,
        /// so a collection a caller took earlier through Equivalents keeps its entries.
        /// </summary>
        public override void Reset()
		{
			base.Reset();
			
			m_ColName = "";
			m_Length = -1;
			m_Type = "";
			m_Mask = "";
			m_PKey = 0;
            m_DispOrder = -1;
            // Scan and Rollup return to 1, while Track and Identity return to 0, the same as their
            // field initializers.
            m_Scan = 1;
            m_Rollup = 1;
            m_Track = 0;
            m_Identity = 0;
            m_ParentTable = "";
			m_RelType = NOT_EXIST;
			m_RelIdn = NOT_EXIST;
			m_OneToMany = false;

            m_Required = false;
            m_Unique = false;
            m_ShowInSum = false;
            m_DispType = 0;
            m_IsKey = false;
            m_ForeignRel = 0;

            m_AMSection = -1;
            m_InputMask = "";

            m_Equivalents = new System.Collections.Specialized.StringCollection();
		}

        /// <summary>
        /// Copies member by member through the public setters. BNF is assigned before Key, so Key's
        /// setter applies its COMPUTER.DEVICE ID rule to the copy's own path. Equivalents gets its
        /// own collection holding the same strings, so adding to one list does not change the
        /// other. AttrReference and m_IdentityColumn are not copied.
        /// </summary>
        public SingleAttribute Copy()
        {
            SingleAttribute a = new SingleAttribute();

            a.AMSection = AMSection;
            a.BNF = BNF;
            a.Column = Column;
            a.DispOrder = DispOrder;
            a.DispType = DispType;
            a.ForeignRelationship = ForeignRelationship;
            a.Identity = Identity;
            a.Idn = Idn;
            a.InputMask = InputMask;
            a.IsKey = IsKey;
            a.Key = Key;
            a.Length = Length;
            a.Mask = Mask;
            a.Name = Name;
            a.OneToMany = OneToMany;
            a.ParentTable = ParentTable;
            a.RelIdn = RelIdn;
            a.RelType = RelType;
            a.Required = Required;
            a.Rollup = Rollup;
            a.Scan = Scan;
            a.ShowInSummary = ShowInSummary;
            a.Table = Table;
            a.Track = Track;
            a.Type = Type;
            a.Unique = Unique;

            // Copies each language string by index up to LANGS_STRS.Length. An index that Lang
            // throws on is skipped by the empty catch, so a copy can lack some names instead of
            // failing.
            for(int i = 0; i < LANGS_STRS.Length; i++)
            {
                try { a.Lang(i, Lang(i)); } catch { }
            }

            for (int i = 0; i < m_Equivalents.Count; i++)
                a.Equivalents.Add(m_Equivalents[i]);

            return a;
        }

        /// <summary>
        /// Alternative paths read from METAEQUIVALENTS.INPUTFQA by GetOARFromBNF; GetMetaEquivalent
        /// turns one of them into a copy of this attribute.
        /// </summary>
        private System.Collections.Specialized.StringCollection m_Equivalents = new System.Collections.Specialized.StringCollection();
        public System.Collections.Specialized.StringCollection Equivalents
        {
            get { return m_Equivalents; }
            set { m_Equivalents = value; }
        }

        public static string Format(string sMask, string sData)
        {
            if (sMask == null || sMask.Length == 0) return sData;
            string sRet = "";
            try
            {
                if (sMask.IndexOf("%d") >= 0)
                    sRet = sMask.Replace("%d", sData);
                else if (sMask.IndexOf("*10*%.1f") >= 0)
                {
                    double d = Convert.ToDouble(sData) / 10.0;
                    // d.ToString() uses the current culture and does no rounding, so the decimal
                    // separator follows the culture and "1234" under "*100*%.2f" gives 12.34.
                    sRet = sMask.Replace("*10*%.1f", d.ToString());
                }
                else if (sMask.IndexOf("*100*%.2f") >= 0)
                {
                    double d = Convert.ToDouble(sData) / 100.0;
                    sRet = sMask.Replace("*100*%.2f", d.ToString());
                }
            }
            catch { }
            return sRet;
        }

        /// <summary>
        /// Applies this attribute's own Mask, with the same empty-result rules as the static form.
        /// </summary>
        public string Format(string sData)
        {
            return SingleAttribute.Format(Mask, sData);
        }


        /// <summary>
        /// Loaded from INPUTMASK only when DB.Version is 5 or higher.
        /// </summary>
        private string m_InputMask = "";
        public string InputMask
        {
            get { return m_InputMask; }
            set { m_InputMask = value; }
        }

        /// <summary>
        /// AMSection, ForeignRelationship, IsKey, DispType, ShowInSummary, Unique and Required are
        /// filled by SetValues only when DB.Version is 5 or higher; on older schemas they keep
        /// these defaults.
        /// </summary>
        private int m_AMSection = -1;
        public int AMSection
        {
            get { return m_AMSection; }
            set { m_AMSection = value; }
        }

        private int m_ForeignRel = 0;
        public int ForeignRelationship
        {
            get { return m_ForeignRel; }
            set { m_ForeignRel = value; }
        }

        private bool m_IsKey = false;
        public bool IsKey
        {
            get { return m_IsKey; }
            set { m_IsKey = value; }
        }

        private int m_DispType = 0;
        public int DispType
        {
            get { return m_DispType; }
            set { m_DispType = value; }
        }

        private bool m_ShowInSum = false;
        public bool ShowInSummary
        {
            get { return m_ShowInSum; }
            set { m_ShowInSum = value; }
        }

        private bool m_Unique = false;
        public bool Unique
        {
            get { return m_Unique; }
            set { m_Unique = value; }
        }

        private bool m_Required = false;
        public bool Required
        {
            get { return m_Required; }
            set { m_Required = value; }
        }

        /// <summary>
        /// The METAOBJATTRRELATIONS_IDN of the resolved relation, or NOT_EXIST when no lookup
        /// matched. ChangeTable, Delete and the bCreate constructor branch on it. It is also put
        /// into the UNMODELEDDATA filters, so it has to be resolved before values are read or
        /// written there.
        /// </summary>
        private int m_RelIdn = NOT_EXIST;
        public int RelIdn
        {
            get { return m_RelIdn; }
            set { m_RelIdn = value; }
        }

        /// <summary>
        /// Loaded from RELATIONSHIPTYPE and passed to AddAttribute by CreateAttribute.
        /// </summary>
        private int m_RelType = NOT_EXIST;
        public int RelType
        {
            get { return m_RelType; }
            set { m_RelType = value; }
        }

        /// <summary>
        /// Loaded from IDENTITYATTRIBUTE.
        /// </summary>
        private int m_Identity = 0;
        public int Identity
        {
            get { return m_Identity; }
            set { m_Identity = value; }
        }

        /// <summary>
        /// Loaded from TRACKHIST. Any value above 0 makes the two-argument SetValue read the old
        /// value before writing, but SetHistory only adds a row when bit 2 is set. Track = 1 reads
        /// the old value and then drops it; Track = 2 or 3 records a History row.
        /// </summary>
        private int m_Track = 0;
        public int Track
        {
            get { return m_Track; }
            set { m_Track = value; }
        }

        /// <summary>
        /// Loaded from ROLLUP; Scan below comes from SCAN. Both default to 1.
        /// </summary>
        private int m_Rollup = 1;
        public int Rollup
        {
            get { return m_Rollup; }
            set { m_Rollup = value; }
        }

        private int m_Scan = 1;
        public int Scan
        {
            get { return m_Scan; }
            set { m_Scan = value; }
        }

        /// <summary>
        /// Loaded from DISPORDER.
        /// </summary>
        private int m_DispOrder = NOT_EXIST;
        public int DispOrder
        {
            get { return m_DispOrder; }
            set { m_DispOrder = value; }
        }

        /// <summary>
        /// Holds PKEY. The setter forces 0 whenever BNF, upper-cased, is COMPUTER.DEVICE ID, so
        /// that path is never treated as a key. CreateAttribute passes only Key == 1 as the key
        /// flag, while the keyed SetValue treats any nonzero Key as a key attribute.
        /// </summary>
        private int m_PKey = 0;
        public int Key
        {
            get { return m_PKey; }
            set
            {
                m_PKey = value;
                if (BNF.ToUpper() == "COMPUTER.DEVICE ID")
                    m_PKey = 0;
            }
        }

		/// <summary>
		/// Name of the column in Table that holds this attribute's values (ATTRNAME). It is
		/// concatenated straight into the generated SQL text.
		/// </summary>
		private string m_ColName = "";
		public string Column
		{
			get { return m_ColName; }
			set { m_ColName = value; }
		}

		/// <summary>
		/// Loaded from LENGTH; passed to CreateAttribute and to AddToMA when a shared attribute is
		/// split.
		/// </summary>
		private int m_Length = NOT_EXIST;
		public int Length
		{
			get { return m_Length; }
			set { m_Length = value; }
		}

		/// <summary>
		/// DATATYPE text, compared with TypeNames member names to choose how values are converted
		/// before a write.
		/// </summary>
		private string m_Type = "";
		public string Type
		{
			get { return m_Type; }
			set { m_Type = value; }
		}

		/// <summary>
		/// Display mask used by the instance Format.
		/// </summary>
		private string m_Mask = "";
		public string Mask
		{
			get { return m_Mask; }
			set { m_Mask = value; }
		}

		/// <summary>
		/// PARENTTABLE of the relation. CheckParentTable uses it to find or create the parent row
		/// whose id the inserts store in GetParentTable() + "_Idn".
		/// </summary>
		private string m_ParentTable = "";
        public string ParentTable
		{
			get { return m_ParentTable; }
			set { m_ParentTable = value; }
		}

		/// <summary>
		/// Set by GetOARFromBNF when the relation's object has a PKEY above 0 and the parent path
		/// is not COMPUTER. It sends the SetValue overloads down the keyed, multi-row path.
		/// </summary>
		private bool m_OneToMany = false;
		public bool OneToMany
		{	
			get { return m_OneToMany; }
			set { m_OneToMany = value; }
		}

        /// <summary>
        /// Set to Table + "_Idn" by GetOARFromBNF for one-to-many relations.
        /// </summary>
        private string m_IdentityColumn = "";

        /// <summary>
        /// Adds this attribute under its parent object. The parent path, meaning everything before
        /// the last dot, is added through DB.AddObject and its relation id is looked up. Then the
        /// last segment is added as the attribute name with the current Type, Length, Mask, Table,
        /// Column and RelType. For "A.B.Attr" the parent is "A.B" and the name is "Attr". Success
        /// is judged by a fresh GetOARFromBNF, which also resets this object and reloads it from
        /// the new rows.
        /// </summary>
        private bool CreateAttribute()
        {
            if (BNF == null || BNF.Length == 0)
                return false;

            string sParentBNF = BNF.Substring(0, BNF.LastIndexOf("."));
            if (!DB.AddObject(sParentBNF, null))
                return false;

            SingleObject oObject = new SingleObject(DB);
            int iParentRel = oObject.GetRelByBNF(sParentBNF);
            if (iParentRel == NOT_EXIST)
                return false;

            // Chooses the parent table passed to AddAttribute. Paths under ROOTNAMES[2] get
            // MP_AC_Devices, or an empty string when Table already is MP_AC_Devices. Paths under
            // ROOTNAMES[0] whose Table is Computer get an empty string. Every other path gets
            // Computer. The ROOTNAMES[2] test ignores case; the ROOTNAMES[0] test does not.
            string sParent = "Computer";
            if (BNF.ToUpper().StartsWith(CompAttrPicker2.ROOTNAMES[2].ToUpper()))
            {
                if (string.Compare("MP_AC_Devices", Table, true) != 0)
                    sParent = "MP_AC_Devices";
                else
                    sParent = "";
            }
            else if (BNF.StartsWith(CompAttrPicker2.ROOTNAMES[0]) && string.Compare("Computer", Table, true) == 0)
                sParent = "";

            // Only Key == 1 marks the new attribute as a key; the last segment of the path becomes
            // its name.
            if (!AddAttribute(iParentRel, BNF.Substring(BNF.LastIndexOf(".") + 1), Type, Length, Mask, Table, Column, RelType, Key == 1, sParent))
                return false;

            return GetOARFromBNF(BNF) != NOT_EXIST;
        }

        /// <summary>
        /// Passes straight through to DB.AddAttribute.
        /// </summary>
        public bool AddAttribute(int iParentRel, string sName, string sType, int iLength, string sMask, string sTable, string sColumn, int iRelType, bool bKey, string sParent)
        {
            return DB.AddAttribute(iParentRel, sName, sType, iLength, sMask, sTable, sColumn, iRelType, bKey, sParent);
        }

        /// <summary>
        /// Uses relationship type 1.
        /// </summary>
        public bool ChangeTable(string sNewTable, string sNewColumn)
        {
            return ChangeTable(sNewTable, sNewColumn, 1);
        }

        /// <summary>
        /// Keeps the current Type as the new data type.
        /// </summary>
        public bool ChangeTable(string sNewTable, string sNewColumn, int iRelationshipType)
        {
            return ChangeTable(sNewTable, sNewColumn, iRelationshipType, Type);
        }

        /// <summary>
        /// Moves the attribute to another table and column. With no relation yet, it only sets
        /// Table and Column and creates the attribute. Otherwise the attribute's ATTRNAME and
        /// DATATYPE are updated, then the relation's TABLENAME, RELATIONSHIPTYPE and PARENTTABLE,
        /// and the modified time is set. Each step is its own statement, so a false return after
        /// the first UPDATE leaves the METAATTRIBUTES change in place.
        /// </summary>
        public bool ChangeTable(string sNewTable, string sNewColumn, int iRelationshipType, string sNewType)
        {
            if (RelIdn == NOT_EXIST)
            {
                Table = sNewTable;
                Column = sNewColumn;
                return CreateAttribute();
            }

            string sSQL = "SELECT COUNT(METAATTRIBUTES_IDN) FROM METAOBJATTRRELATIONS WHERE METAATTRIBUTES_IDN = " + Idn.ToString();
            try
            {
                // Counts the relations that use this METAATTRIBUTES row. Any failure in this check
                // or in the split below is swallowed, and the rename continues on the current Idn.
                int iCount = Convert.ToInt32(DB.Get_SingleValue(sSQL));
                if (iCount > 1)
                {
                    // the attribute is shared, so give this relation its own attribute
                    int iNewIdn = DB.AddToMA(sNewColumn, Length, Type, Mask, Name);
                    // The new row is created with sNewColumn but the current Type; the DATATYPE
                    // update below then writes sNewType into it.
                    sSQL = "UPDATE METAOBJATTRRELATIONS SET METAATTRIBUTES_IDN = " + iNewIdn.ToString() + " WHERE  METAOBJATTRRELATIONS_IDN = " + RelIdn.ToString();
                    DB.Execute_Statement(sSQL);
                    Idn = iNewIdn;
                }
            }
            catch { }

            sSQL = "UPDATE METAATTRIBUTES SET ATTRNAME = ?, DATATYPE = ? WHERE METAATTRIBUTES_IDN = " + Idn.ToString();
            if (!DB.Execute_Param(sSQL, new string[] { "ATTRNAME", "DATATYPE" }, new string[] { sNewColumn, sNewType }))
                return false;

            Column = sNewColumn;
            // The parent written is the first non-empty, non-Computer PARENTTABLE among relations
            // of the same object, or else the current ParentTable.
            string sParent = GetParentTableFromOthers(ParentTable);

            sSQL = "UPDATE METAOBJATTRRELATIONS SET TABLENAME = ?, RELATIONSHIPTYPE = " + iRelationshipType.ToString() + ", PARENTTABLE = ? WHERE METAOBJATTRRELATIONS_IDN = " + RelIdn.ToString();
            if (!DB.Execute_Param(sSQL, new string[] { "TABLENAME", "PARENTTABLE" }, new string[] { sNewTable, sParent }))
                return false;

            // Tests the in-memory ParentTable, not the sParent just written. A
            // Computer-to-Computer relation ends with PARENTTABLE cleared both in the row and in
            // this object.
            if (sNewTable == "Computer" && ParentTable == "Computer")
            {
                sSQL = "UPDATE METAOBJATTRRELATIONS SET PARENTTABLE = '' WHERE METAOBJATTRRELATIONS_IDN = " + RelIdn.ToString();
                if (!DB.Execute_Statement(sSQL))
                    return false;
                ParentTable = "";
            }

            // Table changes only after every statement has succeeded. An early false leaves the
            // old Table even though Column was already changed.
            DB.SetModifiedTime();
            Table = sNewTable;
            return true;
        }

        /// <summary>
        /// Reads every distinct PARENTTABLE of relations that share this relation's object and
        /// returns the first that is non-empty and not Computer (case-insensitive). When there is
        /// none, or the query returns null, the argument comes back unchanged. Values {"",
        /// "Computer", "TCP"} give "TCP".
        /// </summary>
        public string GetParentTableFromOthers(string sParent)
        {
            string sSQL = "SELECT DISTINCT PARENTTABLE FROM METAOBJATTRRELATIONS WHERE METAOBJRELATIONS_IDN = (SELECT METAOBJRELATIONS_IDN FROM METAOBJATTRRELATIONS WHERE METAOBJATTRRELATIONS_IDN = " + RelIdn.ToString() + " )";
            string[] sParents = DB.Get_MultipleValues(sSQL);
            if (sParents != null)
            {
                foreach (string sOther in sParents)
                {
                    if (sOther != null && sOther.Length > 0 && string.Compare(sOther, "Computer", true) != 0)
                    {
                        sParent = sOther;
                        break;
                    }
                }
            }
            return sParent;
        }

        /// <summary>
        /// True only when the row's table has the column and the cell is not DBNull. This lets
        /// SetValues read rows from queries that select fewer columns.
        /// </summary>
        private static bool HasValue(DataRow dr, string sColumn)
        {
            return dr.Table.Columns.Contains(sColumn) && !Convert.IsDBNull(dr[sColumn]);
        }

        /// <summary>
        /// Copies one metadata row into the object. Each optional field is read only when HasValue
        /// allows it, and each conversion has its own try, so one bad cell does not stop the rest.
        /// The version 5 columns are read only when DB.Version is 5 or more, matching the extra
        /// columns GetOARFromBNF selects in that case.
        /// </summary>
        public override void SetValues(DataRow dr)
        {
            base.SetValues(dr);

            try
            {
                // Read without HasValue; a missing column throws into the catch and leaves Idn as
                // it was.
                Idn = QuabeRex.GetInt(dr["METAATTRIBUTES_IDN"]);
            }
            catch { }

            try
            {
                if (HasValue(dr, "ATTRNAME"))
                    Column = ((string)dr["ATTRNAME"]).Trim();
                if (HasValue(dr, "LENGTH"))
                {
                    try { Length = QuabeRex.GetInt(dr["LENGTH"]); } catch { }
                }
                if (HasValue(dr, "DATATYPE"))
                {
                    try { Type = ((string)dr["DATATYPE"]).Trim(); } catch { }
                }
                if (HasValue(dr, "DISPLAYMASK"))
                {
                    try { Mask = ((string)dr["DISPLAYMASK"]).Trim(); } catch { }
                }
            }
            catch { }

            try
            {
                if (HasValue(dr, "TABLENAME"))
                {
                    try { Table = ((string)dr["TABLENAME"]).Trim(); } catch { }
                }
                if (HasValue(dr, "PARENTTABLE"))
                {
                    try { ParentTable = ((string)dr["PARENTTABLE"]).Trim(); } catch { }
                }
                if (HasValue(dr, "PKEY"))
                {
                    try { Key = QuabeRex.GetInt(dr["PKEY"]); } catch { }
                }
                // This conversion has no inner try, so a failure leaves through the outer catch
                // and skips every field read after it.
                if (HasValue(dr, "METAOBJATTRRELATIONS_IDN"))
                    RelIdn = QuabeRex.GetInt(dr["METAOBJATTRRELATIONS_IDN"]);
                if (HasValue(dr, "DISPORDER"))
                {
                    try { DispOrder = QuabeRex.GetInt(dr["DISPORDER"]); } catch { }
                }
                if (HasValue(dr, "SCAN"))
                {
                    try { Scan = QuabeRex.GetInt(dr["SCAN"]); } catch { }
                }
                if (HasValue(dr, "ROLLUP"))
                {
                    try { Rollup = QuabeRex.GetInt(dr["ROLLUP"]); } catch { }
                }
                if (HasValue(dr, "TRACKHIST"))
                {
                    try { Track = QuabeRex.GetInt(dr["TRACKHIST"]); } catch { }
                }
                if (HasValue(dr, "IDENTITYATTRIBUTE"))
                {
                    try { Identity = QuabeRex.GetInt(dr["IDENTITYATTRIBUTE"]); } catch { }
                }
                if (HasValue(dr, "RELATIONSHIPTYPE"))
                {
                    try { RelType = QuabeRex.GetInt(dr["RELATIONSHIPTYPE"]); } catch { }
                }

                if ((int)DB.Version >= 5)
                {
                    if (HasValue(dr, "REQUIREDATTR"))
                    {
                        // These flags are true only when the stored integer is exactly 1; 2 or -1
                        // read as false.
                        try { Required = QuabeRex.GetInt(dr["REQUIREDATTR"]) == 1; } catch { }
                    }
                    if (HasValue(dr, "UNIQUEATTR"))
                    {
                        try { Unique = QuabeRex.GetInt(dr["UNIQUEATTR"]) == 1; } catch { }
                    }
                    if (HasValue(dr, "SHOWINSUMMARY"))
                    {
                        try { ShowInSummary = QuabeRex.GetInt(dr["SHOWINSUMMARY"]) == 1; } catch { }
                    }
                    if (HasValue(dr, "ISKEY"))
                    {
                        try { IsKey = QuabeRex.GetInt(dr["ISKEY"]) == 1; } catch { }
                    }
                    if (HasValue(dr, "DISPTYPE"))
                    {
                        try { DispType = QuabeRex.GetInt(dr["DISPTYPE"]); } catch { }
                    }
                    if (HasValue(dr, "FOREIGNRELATIONSHIP_IDN"))
                    {
                        try { ForeignRelationship = QuabeRex.GetInt(dr["FOREIGNRELATIONSHIP_IDN"]); } catch { }
                    }
                    if (HasValue(dr, "AM_SECTIONS_IDN"))
                    {
                        try { AMSection = QuabeRex.GetInt(dr["AM_SECTIONS_IDN"]); } catch { }
                    }
                    // Reads the cell through ConvertFromDBVal, so both a null reference and DBNull
                    // skip the assignment.
                    if (dr.Table.Columns.Contains("INPUTMASK") && ConvertFromDBVal<string>(dr["INPUTMASK"]) != null)
                    {
                        try { InputMask = ((string)dr["INPUTMASK"]).Trim(); } catch { }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Maps null and DBNull to default(T), which is null for reference types and 0 for int, and
        /// otherwise casts directly. No conversion is done, so unboxing an Int16 cell as int
        /// throws.
        /// </summary>
        private static T ConvertFromDBVal<T>(object obj)
        {
            if (obj == null || obj == DBNull.Value)
                return default(T);
            return (T)obj;
        }

        /// <summary>
        /// Builds the dotted path for a relation id. It takes the attribute's DEF, then climbs
        /// METAOBJRELATIONS through PARENTREL_IDN, putting each object's DEF in front until the
        /// parent id is 0 or less. Suppose attribute "Version" sits on relation 12 (object
        /// "Package", parent 8), 8 is "Software" with parent 3, and 3 is "Computer" with parent 0.
        /// The result is then "Computer.Software.Package.Version". A negative id, an empty name or
        /// a relation id below 1 gives an empty string.
        /// </summary>
        public string GetBNFFromOAR(int oar)
        {
            if (oar < 0) return "";

            string sBNF = "";
            string sSQL = "SELECT A.DEF, B.METAOBJRELATIONS_IDN FROM METAATTRIBUTES A, METAOBJATTRRELATIONS B  WHERE A.METAATTRIBUTES_IDN = B.METAATTRIBUTES_IDN AND  B.METAOBJATTRRELATIONS_IDN = " + oar.ToString();
            DataTable dt = DB.Get_TableValues(sSQL);
            // Expects the id to exist: with no matching row, Rows[0] throws out of this method
            // rather than returning an empty string.
            sBNF = (string)dt.Rows[0]["DEF"];
            if (sBNF == null || sBNF.Length == 0) return "";

            int iRel = QuabeRex.GetInt(dt.Rows[0]["METAOBJRELATIONS_IDN"]);
            if (iRel < 1) return "";

            // walk up the object tree, prefixing each parent's name
            sSQL = "SELECT A.PARENTREL_IDN, B.DEF  FROM METAOBJRELATIONS A, METAOBJECTS B  WHERE A.METAOBJECTS_IDN = B.METAOBJECTS_IDN AND A.METAOBJRELATIONS_IDN = ";
            // At each pass sBNF already holds the path below iRel, so prefixing the current
            // object's DEF and a dot keeps it a full path down to the attribute.
            while (iRel > 0)
            {
                dt = DB.Get_TableValues(sSQL + iRel.ToString());
                if (dt == null) return "";
                iRel = QuabeRex.GetInt(dt.Rows[0]["PARENTREL_IDN"]);
                if (sBNF.Length > 0) sBNF = "." + sBNF;
                sBNF = (string)dt.Rows[0]["DEF"] + sBNF;
            }
            return sBNF;
        }

        /// <summary>
        /// Resolves a dotted path, loads this object from it, and returns the
        /// METAOBJATTRRELATIONS_IDN or NOT_EXIST. Quotes are stripped and Reset runs first, so any
        /// failure leaves the object in its reset state. Every segment except the last goes to
        /// GetRelIdns, with iRel and iObjRel passed by ref so each call receives what the previous
        /// call left. The last segment is matched against METAATTRIBUTES.DEF within the final
        /// object relation.
        /// </summary>
        public int GetOARFromBNF(string sBNF)
        {
            sBNF = sBNF.Replace("\"", "");
            Reset();
            // These exits come after Reset, so a disconnected or empty lookup still clears the
            // fields.
            if (!Connected) return NOT_EXIST;
            if (sBNF.Length == 0) return NOT_EXIST;

            string[] sParts = sBNF.Split(".".ToCharArray());
            if (sParts.Length == 0) return NOT_EXIST;

            int iRel = NOT_EXIST;
            int iObjRel = NOT_EXIST;
            // A one-segment path skips this loop, so iObjRel stays NOT_EXIST in the query below.
            for (int i = 0; i < sParts.Length - 1; i++)
            {
                GetRelIdns(sParts[i], ref iRel, ref iObjRel);
                if (iRel == NOT_EXIST) return NOT_EXIST;
            }

            string sSQL = "SELECT A.METAATTRIBUTES_IDN, A.ATTRNAME, A.LENGTH, A.DATATYPE, A.DISPLAYMASK, A.DEF, A.ENU, A.DEU, A.FRA, A.JPN, A.CHS,  B.METAOBJATTRRELATIONS_IDN, B.TABLENAME, B.PARENTTABLE, B.PKEY, B.DISPORDER, B.SCAN, B.ROLLUP, B.TRACKHIST, B.IDENTITYATTRIBUTE, B.RELATIONSHIPTYPE ";
            if ((int)DB.Version >= 5)
                sSQL += ", B.REQUIREDATTR, B.UNIQUEATTR, B.SHOWINSUMMARY, B.DISPTYPE, B.ISKEY, B.FOREIGNRELATIONSHIP_IDN, B.AM_SECTIONS_IDN, B.INPUTMASK ";
            // On Oracle both sides are compared upper-cased; elsewhere the database's own
            // collation decides. When several attributes match, ORDER BY plus Rows[0] picks the
            // lowest METAATTRIBUTES_IDN.
            sSQL = sSQL + " FROM METAATTRIBUTES A, METAOBJATTRRELATIONS B  WHERE B.METAOBJRELATIONS_IDN = " + iObjRel.ToString() + " AND A.METAATTRIBUTES_IDN = B.METAATTRIBUTES_IDN  AND " + (DB.IsOracle ? " UPPER(A.DEF) " : " A.DEF ") + " = ?  ORDER BY A.METAATTRIBUTES_IDN";
            string sAttrName = DB.IsOracle ? sParts[sParts.Length - 1].ToUpper() : sParts[sParts.Length - 1];
            DataTable dtAttr = DB.Get_TableValues_Param(sSQL, "DEF", sAttrName);
            if (dtAttr == null || dtAttr.Rows.Count == 0) return NOT_EXIST;

            SetValues(dtAttr.Rows[0]);

            // Finds the highest PKEY among relations of the same object. Any key above 0 on a
            // parent other than COMPUTER marks this attribute one-to-many, which sends the
            // SetValue overloads down their keyed path.
            sSQL = "SELECT MAX(PKEY) FROM METAOBJATTRRELATIONS WHERE METAOBJRELATIONS_IDN = (SELECT METAOBJRELATIONS_IDN FROM METAOBJATTRRELATIONS WHERE METAOBJATTRRELATIONS_IDN = " + RelIdn.ToString() + ")";
            try
            {
                int iMaxKey = Convert.ToInt32(DB.Get_SingleValue(sSQL));
                if (iMaxKey > 0 && ParentBNF.ToUpper() != "COMPUTER")
                {
                    OneToMany = true;
                    m_IdentityColumn = Table + "_Idn";
                }
            }
            catch
            {
                OneToMany = false;
            }

            // Matches on BNF rather than on the quote-stripped sBNF, upper-casing both sides on
            // Oracle. Each INPUTFQA found is added to Equivalents; a row that fails to read is
            // skipped.
            DataTable dtEquiv = null;
            if (DB.IsOracle)
            {
                sSQL = "SELECT INPUTFQA FROM METAEQUIVALENTS WHERE UPPER(EQUIVFQA) = ?";
                dtEquiv = DB.Get_TableValues_Param(sSQL, "EQUIVFQA", BNF.ToUpper());
            }
            else
            {
                sSQL = "SELECT INPUTFQA FROM METAEQUIVALENTS WHERE EQUIVFQA = ?";
                dtEquiv = DB.Get_TableValues_Param(sSQL, "EQUIVFQA", BNF);
            }
            if (dtEquiv != null)
            {
                for (int i = 0; i < dtEquiv.Rows.Count; i++)
                {
                    try { Equivalents.Add(dtEquiv.Rows[i][0].ToString()); } catch { }
                }
            }

            // Read from the row again rather than from RelIdn, so it is returned even if SetValues
            // could not set RelIdn.
            return QuabeRex.GetInt(dtAttr.Rows[0]["METAOBJATTRRELATIONS_IDN"]);
        }

        /// <summary>
        /// Returns a copy that carries the equivalent path at iPos as its BNF, or null when iPos is
        /// past the end. The copy keeps this attribute's table, column and other fields and is not
        /// looked up again.
        /// </summary>
        public SingleAttribute GetMetaEquivalent(int iPos)
        {
            if (Equivalents.Count <= iPos) return null;
            SingleAttribute oEquivalent = Copy();
            oEquivalent.BNF = Equivalents[iPos];
            return oEquivalent;
        }

        /// <summary>
        /// NOT_EXIST means no computer filter is applied.
        /// </summary>
        public DataTable GetDistinctValues()
        {
            return GetDistinctValues(QuabeRex.NOT_EXIST);
        }

        /// <summary>
        /// Lists distinct stored values ordered by Column. Software package paths are handed to
        /// GetSoftwarePackageValues, and an empty Table or Column returns null. Rows in
        /// SingleDatabase.UNMODTABLE are narrowed to this relation. A computer id above NOT_EXIST
        /// adds a filter on GetIdnColumn().
        /// </summary>
        public DataTable GetDistinctValues(int iComputerIdn)
        {
            if (BNF.StartsWith("Computer.Software.Package"))
                return GetSoftwarePackageValues();
            if (Table.Length == 0 || Column.Length == 0)
                return null;

            string sSQL = "SELECT DISTINCT " + Column + " FROM " + Table;
            if (Table == SingleDatabase.UNMODTABLE)
                sSQL = sSQL + " WHERE METAOBJATTRRELATIONS_IDN = " + RelIdn.ToString();
            if (iComputerIdn > QuabeRex.NOT_EXIST)
            {
                // Repeats the UNMODTABLE test because that is the only case where a WHERE clause
                // already exists, so AND is needed instead of WHERE.
                if (Table == SingleDatabase.UNMODTABLE)
                    sSQL += " AND ";
                else
                    sSQL += " WHERE ";
                sSQL = sSQL + " " + GetIdnColumn() + " = " + iComputerIdn.ToString();
            }
            sSQL = sSQL + " ORDER BY " + Column;
            return DB.Get_TableValues(sSQL);
        }

        /// <summary>
        /// Package attributes FILE SIZE, VERSION, VENDOR, TITLE and FILE NAME are read from
        /// FileInfo, and NAME is read from FileInfo.Title; any other name keeps Table and Column.
        /// For "Computer.Software.Package.Name" the query is SELECT DISTINCT Title FROM FileInfo
        /// ORDER BY Title.
        /// </summary>
        private DataTable GetSoftwarePackageValues()
        {
            string sAttr = BNF.Substring(BNF.LastIndexOf(".") + 1);
            string sTable = Table;
            string sColumn = Column;
            switch (sAttr.ToUpper())
            {
                case "FILE SIZE":
                case "VERSION":
                case "VENDOR":
                case "TITLE":
                case "FILE NAME":
                    sTable = "FileInfo";
                    break;
                case "NAME":
                    sColumn = "Title";
                    sTable = "FileInfo";
                    break;
            }
            string sSQL = "SELECT DISTINCT " + sColumn + " FROM " + sTable + " ORDER BY " + sColumn;
            return DB.Get_TableValues(sSQL);
        }

        /// <summary>
        /// Uses the resolved relation id when RelIdn is above NOT_EXIST. Only otherwise does it
        /// resolve BNF, which reloads this object.
        /// </summary>
        public bool Delete()
        {
            if (RelIdn > NOT_EXIST) return Delete(RelIdn);
            if (BNF != null) return Delete(BNF);
            return false;
        }

        /// <summary>
        /// GetOARFromBNF resets this object and reloads it from sBNF, so the Table and Column used
        /// by the delete come from that path.
        /// </summary>
        public bool Delete(string sBNF)
        {
            return Delete(GetOARFromBNF(sBNF));
        }

        public bool Delete(int rIdn)
        {
            return Delete(rIdn, true);
        }

        /// <summary>
        /// Removes one attribute relation. It clears or deletes the stored data, deletes the
        /// History rows and the relation row, drops the data column unless the table is
        /// UNMODELEDDATA, and deletes the METAATTRIBUTES row once no relation uses it. The data
        /// step reads TABLENAME and ATTRNAME for rIdn, but DROP COLUMN uses this object's Table and
        /// Column. The object must therefore already be loaded for rIdn, as Delete() and
        /// Delete(string) arrange.
        /// </summary>
        public bool Delete(int rIdn, bool bDeleteData)
        {
            string sSQL = "SELECT A.ATTRNAME, B.TABLENAME, A.METAATTRIBUTES_IDN FROM METAATTRIBUTES A, METAOBJATTRRELATIONS B WHERE A.METAATTRIBUTES_IDN = B.METAATTRIBUTES_IDN AND B.METAOBJATTRRELATIONS_IDN = " + rIdn.ToString();
            DataTable dt = DB.Get_TableValues(sSQL);
            if (dt == null || dt.Rows.Count == 0) return false;

            // UNMODELEDDATA rows are deleted for this relation only. Other tables with bDeleteData
            // get the whole column set to NULL across all rows, not per computer.
            if (((string)dt.Rows[0]["TABLENAME"]).ToUpper() == "UNMODELEDDATA")
                sSQL = "DELETE FROM UNMODELEDDATA WHERE METAOBJATTRRELATIONS_IDN = " + rIdn.ToString();
            else if (bDeleteData)
                sSQL = "UPDATE " + (string)dt.Rows[0]["TABLENAME"] + " SET " + (string)dt.Rows[0]["ATTRNAME"] + " = NULL";
            // The result of this statement and of the History delete is ignored. Only the relation
            // delete and DROP COLUMN can make the method return false, and by then the relation
            // row may already be gone.
            DB.Execute_Statement(sSQL);

            sSQL = "DELETE FROM History WHERE MetaObjAttrRelations_Idn = " + rIdn.ToString();
            DB.Execute_Statement(sSQL);

            sSQL = "DELETE FROM METAOBJATTRRELATIONS WHERE METAOBJATTRRELATIONS_IDN = " + rIdn.ToString();
            if (!DB.Execute_Statement(sSQL)) return false;

            if (Table.ToUpper() != UNMODELEDDATA)
            {
                sSQL = "ALTER TABLE " + Table + " DROP COLUMN " + Column;
                if (!DB.Execute_Statement(sSQL)) return false;
            }

            // remove the attribute itself once no relation uses it any more
            int iAttrIdn = QuabeRex.GetInt(dt.Rows[0]["METAATTRIBUTES_IDN"]);
            // A shared METAATTRIBUTES row still referenced by another relation is kept, and the
            // method returns true.
            sSQL = "SELECT METAOBJATTRRELATIONS_IDN FROM METAOBJATTRRELATIONS WHERE METAATTRIBUTES_IDN = " + iAttrIdn.ToString();
            dt = DB.Get_TableValues(sSQL);
            if (dt != null && dt.Rows.Count > 0) return true;

            sSQL = "DELETE FROM METAATTRIBUTES WHERE METAATTRIBUTES_IDN = " + iAttrIdn.ToString();
            DB.Execute_Statement(sSQL);
            return true;
        }

        /// <summary>
        /// Checks whether the computer has a row. Paths under ROOTNAMES[1] use the table's own
        /// Table_IDN as the id; others use GetIdnColumn(), with UNMODELEDDATA also filtered by
        /// relation. Any non-empty single value counts as found.
        /// </summary>
        private bool RecordExists(int iComputer)
        {
            string sSQL = "";
            if (BNF.StartsWith(CompAttrPicker2.ROOTNAMES[1]))
            {
                sSQL = "SELECT " + Table + "_IDN FROM " + Table + " WHERE " + Table + "_Idn = " + iComputer.ToString();
            }
            else
            {
                sSQL = "SELECT " + GetIdnColumn() + " FROM " + Table + " WHERE " + GetIdnColumn() + " = " + iComputer.ToString();
                if (Table == "UNMODELEDDATA")
                    sSQL = sSQL + " AND METAOBJATTRRELATIONS_IDN = " + RelIdn.ToString();
            }
            string sValue = DB.Get_SingleValue(sSQL);
            return sValue != null && sValue.Length > 0;
        }

        /// <summary>
        /// Also requires Column to equal sValue. Under ROOTNAMES[1] the computer id is not used, so
        /// any row holding the value counts. On Oracle a DATETIME value goes through
        /// Convert.ToDateTime first, which throws on text that is not a date.
        /// </summary>
        private bool RecordExists(int iComputer, string sValue)
        {
            string sSQL = "";
            if (BNF.StartsWith(CompAttrPicker2.ROOTNAMES[1]))
            {
                sSQL = "SELECT " + Table + "_IDN FROM " + Table + " WHERE " + Column + " = ?";
            }
            else
            {
                sSQL = "SELECT " + GetIdnColumn() + " FROM " + Table + " WHERE " + GetIdnColumn() + " = " + iComputer.ToString() + " AND " + Column + " = ?";
                if (Table == "UNMODELEDDATA")
                    sSQL = sSQL + " AND METAOBJATTRRELATIONS_IDN = " + RelIdn.ToString();
            }
            string sResult = null;
            if (Type == TypeNames.DATETIME.ToString() && LDMS.IsOracle)
                sResult = DB.Get_Single_Value_Param(sSQL, new string[] { Column }, new object[] { Convert.ToDateTime(sValue) });
            else
                sResult = DB.Get_Single_Value_Param(sSQL, Column, sValue);
            return sResult != null && sResult.Length > 0;
        }

        /// <summary>
        /// Same as the value check, but with a caller-chosen column and no date conversion. The
        /// keyed SetValue overloads use it to find a row by its key column.
        /// </summary>
        private bool RecordExists(int iComputer, string sValue, string sColumn)
        {
            string sSQL = "";
            if (BNF.StartsWith(CompAttrPicker2.ROOTNAMES[1]))
            {
                sSQL = "SELECT " + Table + "_IDN FROM " + Table + " WHERE " + sColumn + " = ?";
            }
            else
            {
                sSQL = "SELECT " + GetIdnColumn() + " FROM " + Table + " WHERE " + GetIdnColumn() + " = " + iComputer.ToString() + " AND " + sColumn + " = ?";
                if (Table == "UNMODELEDDATA")
                    sSQL = sSQL + " AND METAOBJATTRRELATIONS_IDN = " + RelIdn.ToString();
            }
            string sResult = DB.Get_Single_Value_Param(sSQL, sColumn, sValue);
            return sResult != null && sResult.Length > 0;
        }

        /// <summary>
        /// Returns the ids of rows where Column is not null. It returns null when the query returns
        /// null or any id fails to parse. Duplicates are kept, so a one-to-many table can list a
        /// computer more than once.
        /// </summary>
        public int[] GetComputersWhereExists()
        {
            string sSQL = "";
            if (BNF.StartsWith(CompAttrPicker2.ROOTNAMES[1]))
            {
                sSQL = "SELECT " + Table + "_IDN FROM " + Table + " WHERE " + Column + " IS NOT NULL";
            }
            else
            {
                sSQL = "SELECT " + GetIdnColumn() + " FROM " + Table + " WHERE " + Column + " IS NOT NULL ";
                if (Table == "UNMODELEDDATA")
                    sSQL = sSQL + " AND METAOBJATTRRELATIONS_IDN = " + RelIdn.ToString();
            }
            string[] sValues = DB.Get_MultipleValues(sSQL);
            if (sValues == null) return null;

            int[] iComputers = new int[sValues.Length];
            try
            {
                for (int i = 0; i < sValues.Length; i++)
                    iComputers[i] = Convert.ToInt32(sValues[i]);
            }
            catch
            {
                return null;
            }
            return iComputers;
        }

        /// <summary>
        /// UNMODELEDDATA is filtered by COMPUTER_IDN by name rather than through GetIdnColumn().
        /// Only the length of the returned text is checked, so a value of spaces still counts as
        /// existing.
        /// </summary>
        public virtual bool Exists(int iComputer)
        {
            string sSQL = "SELECT " + Column + " FROM " + Table + " WHERE ";
            if (Table == "UNMODELEDDATA")
                sSQL = sSQL + "COMPUTER_IDN = " + iComputer.ToString() + " AND METAOBJATTRRELATIONS_IDN = " + RelIdn.ToString();
            else if (BNF.StartsWith(CompAttrPicker2.ROOTNAMES[1]))
                sSQL = sSQL + Table + "_IDN = " + iComputer.ToString();
            else
                sSQL = sSQL + " " + GetIdnColumn() + " = " + iComputer.ToString();
            string sValue = DB.Get_SingleValue(sSQL);
            return sValue.Length != 0;
        }

        /// <summary>
        /// Looks up the display text for one stored value through the AttrReference link column.
        /// </summary>
        public string GetReferenceValue(string sRefValue)
        {
            if (AttrReference == null) return null;
            string sSQL = "SELECT " + AttrReference.DisplayColumn + " FROM " + AttrReference.Table + " WHERE " + AttrReference.LinkColumn + " = ?";
            return DB.Get_Single_Value_Param(sSQL, AttrReference.LinkColumn, sRefValue);
        }

        /// <summary>
        /// Lists every distinct display value of the referenced table, sorted.
        /// </summary>
        public string[] GetAllReferenceValues()
        {
            if (AttrReference == null) return null;
            string sSQL = "SELECT DISTINCT " + AttrReference.DisplayColumn + " FROM " + AttrReference.Table + " ORDER BY " + AttrReference.DisplayColumn;
            return DB.Get_MultipleValues(sSQL);
        }

        /// <summary>
        /// Reads this attribute's value for the computer, choosing the id column the same way as
        /// Exists, and trims surrounding whitespace.
        /// </summary>
        public virtual string GetValue(int iComputer)
        {
            string sSQL = "SELECT " + Column + " FROM " + Table + " WHERE ";
            if (Table == "UNMODELEDDATA")
                sSQL = sSQL + "COMPUTER_IDN = " + iComputer.ToString() + " AND METAOBJATTRRELATIONS_IDN = " + RelIdn.ToString();
            else if (BNF.StartsWith(CompAttrPicker2.ROOTNAMES[1]))
                sSQL = sSQL + Table + "_IDN = " + iComputer.ToString();
            else
                sSQL = sSQL + GetIdnColumn() + " = " + iComputer.ToString();
            return DB.Get_SingleValue(sSQL).Trim();
        }

        /// <summary>
        /// The root test here is a case-insensitive match on ASSETMANAGEMENT rather than
        /// ROOTNAMES[1]. When oVal's text contains "?" or "%", the extra condition uses LIKE, so
        /// "Intel%" matches any value beginning with Intel; otherwise it uses equality. Returns
        /// null when no row matches.
        /// </summary>
        public string[] GetValues(int iComputer, string sColumn, object oVal)
        {
            string sSQL = "SELECT " + Column + " FROM " + Table + " WHERE ";
            if (Table == "UNMODELEDDATA")
                sSQL = sSQL + "COMPUTER_IDN = " + iComputer.ToString() + " AND METAOBJATTRRELATIONS_IDN = " + RelIdn.ToString();
            else if (BNF.ToUpper().StartsWith(ASSETMANAGEMENT.ToUpper()))
                sSQL = sSQL + Table + "_IDN = " + iComputer.ToString();
            else
                sSQL = sSQL + GetIdnColumn() + " = " + iComputer.ToString();

            if (oVal.ToString().IndexOf("?") > -1 || oVal.ToString().IndexOf("%") > -1)
                sSQL = sSQL + " AND " + sColumn + " LIKE ?";
            else
                sSQL = sSQL + " AND " + sColumn + " = ?";

            DataTable dt = DB.Get_TableValues_Param(sSQL, new string[] { sColumn }, new object[] { oVal });
            if (dt == null || dt.Rows.Count == 0) return null;

            string[] sValues = new string[dt.Rows.Count];
            for (int i = 0; i < dt.Rows.Count; i++)
                sValues[i] = dt.Rows[i][0].ToString();
            return sValues;
        }

        /// <summary>
        /// Like GetValues but always compares by equality and returns one trimmed value.
        /// </summary>
        public string GetValue(int iComputer, string sColumn, object oVal)
        {
            string sSQL = "SELECT " + Column + " FROM " + Table + " WHERE ";
            if (Table == "UNMODELEDDATA")
                sSQL = sSQL + "COMPUTER_IDN = " + iComputer.ToString() + " AND METAOBJATTRRELATIONS_IDN = " + RelIdn.ToString();
            else if (BNF.ToUpper().StartsWith(ASSETMANAGEMENT.ToUpper()))
                sSQL = sSQL + Table + "_IDN = " + iComputer.ToString();
            else
                sSQL = sSQL + GetIdnColumn() + " = " + iComputer.ToString();
            sSQL = sSQL + " AND " + sColumn + " = ?";
            return DB.Get_Single_Value_Param(sSQL, new string[] { sColumn }, new object[] { oVal }).Trim();
        }

        /// <summary>
        /// For INT attributes it sums the values, skipping nulls and text that will not parse; for
        /// other types it returns how many values there are. Values {"3","x","4"} give 7 on an INT
        /// attribute and 3 on a VARCHAR one. No values at all gives 0.
        /// </summary>
        public int GetAllValuesAggregate(int iComputer)
        {
            string[] sValues = GetAllValues(iComputer);
            if (sValues == null || sValues.Length == 0) return 0;

            int iTotal = 0;
            try
            {
                if (Type == TypeNames.INT.ToString())
                {
                    for (int i = 0; i < sValues.Length; i++)
                    {
                        try
                        {
                            if (sValues[i] != null)
                                iTotal += Convert.ToInt32(sValues[i]);
                        }
                        catch { }
                    }
                    return iTotal;
                }
                return sValues.Length;
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Returns every value the computer has for this attribute; for one-to-many tables that is
        /// one entry per row.
        /// </summary>
        public string[] GetAllValues(int iComputer)
        {
            string sSQL = "SELECT " + Column + " FROM " + Table + " WHERE ";
            if (Table == "UNMODELEDDATA")
                sSQL = sSQL + " COMPUTER_IDN = " + iComputer.ToString() + " AND METAOBJATTRRELATIONS_IDN = " + RelIdn.ToString();
            else
                sSQL = sSQL + " " + GetIdnColumn() + " = " + iComputer.ToString();
            return DB.Get_MultipleValues(sSQL);
        }

        /// <summary>
        /// Goes from a relation to its object, finds the sibling relation with PKEY = 1, and
        /// returns that attribute's ATTRNAME. That column is the row key for the keyed writes and
        /// searches. The nested "=" subqueries need exactly one PKEY = 1 relation in the object.
        /// </summary>
        private string GetKeyColumnName(int iMetaObjAttrIdn)
        {
            string sSQL = "SELECT ATTRNAME FROM METAATTRIBUTES WHERE METAATTRIBUTES_IDN = (SELECT METAATTRIBUTES_IDN FROM METAOBJATTRRELATIONS WHERE METAOBJATTRRELATIONS_IDN = (SELECT METAOBJATTRRELATIONS_IDN FROM METAOBJATTRRELATIONS WHERE PKEY = 1 AND METAOBJRELATIONS_IDN = (SELECT METAOBJRELATIONS_IDN FROM METAOBJATTRRELATIONS WHERE METAOBJATTRRELATIONS_IDN = " + iMetaObjAttrIdn.ToString() + ")))";
            return DB.Get_SingleValue(sSQL);
        }

        /// <summary>
        /// For single-row attributes it updates the computer's row, or inserts one that also sets
        /// sOtherColumn to the integer iVal. For one-to-many attributes it does nothing when the
        /// value already exists for the computer; otherwise it calls the keyed overload with key
        /// "0" and ignores sOtherColumn and iVal.
        /// </summary>
        public bool SetValue(string sVal, int iComputer, string sOtherColumn, int iVal)
        {
            string sSQL = "";
            if (!OneToMany || ParentBNF.ToUpper() == "COMPUTER")
            {
                if (RecordExists(iComputer))
                {
                    sSQL = "UPDATE " + Table + " SET " + Column + " = ? WHERE " + GetIdnColumn() + " = " + iComputer.ToString();
                    if (Table == "UNMODELEDDATA")
                        sSQL = sSQL + " AND METAOBJATTRRELATIONS_IDN = " + RelIdn.ToString();
                }
                else
                {
                    sSQL = "INSERT INTO " + Table + "(";
                    if (Table == "UNMODELEDDATA")
                        sSQL = sSQL + "COMPUTER_IDN, METAOBJATTRRELATIONS_IDN," + Column + ") VALUES(" + iComputer.ToString() + "," + RelIdn.ToString() + ", ?)";
                    else
                        sSQL = sSQL + GetIdnColumn() + ", " + Column + ", " + sOtherColumn + " ) VALUES(" + iComputer.ToString() + ",?, " + iVal.ToString() + ")";
                }
            }
            else
            {
                if (RecordExists(iComputer, sVal))
                    return true;
                return SetValue(sVal, iComputer, "0");
            }

            // DATETIME text is converted with Convert.ToDateTime, and a failure is recorded
            // through DB.SetError together with the text. IMAGE text is turned into bytes by
            // ConvertStringToBytes. Every other type is passed as a string.
            if (Type == TypeNames.DATETIME.ToString())
            {
                try
                {
                    return DB.Execute_Param(sSQL, new string[] { Column }, new object[] { Convert.ToDateTime(sVal) });
                }
                catch (Exception ex)
                {
                    DB.SetError(ex.Message + " " + sVal);
                    return false;
                }
            }
            if (Type == TypeNames.IMAGE.ToString())
                return DB.Execute_Param(sSQL, new string[] { Column }, new object[] { DorteRen.Utility.Bytes.ConvertStringToBytes(sVal) });
            return DB.Execute_Param(sSQL, Column, sVal);
        }

        /// <summary>
        /// Writes Column in the row found by computer and sOtherColumn = sOtherVal, inserting a row
        /// with both values when none exists. Updates on APPSOFTWARE are redirected: EXENAME,
        /// TITLE, VENDOR and VERSION go to FileInfo, with EXENAME written as Title, and the rest go
        /// to FileInfoInstance, the only one of the two that is also filtered by computer. Inserts
        /// always target Table.
        /// </summary>
        public bool SetValue(string sVal, int iComputer, string sOtherColumn, string sOtherVal)
        {
            string sSQL = "";
            if (RecordExists(iComputer, sOtherVal, sOtherColumn))
            {
                if (Table.ToUpper() == "APPSOFTWARE")
                {
                    string sAppTable = GetAppSoftwareTable(Column);
                    string sAppColumn = GetAppSoftwareColumn(Column);
                    sSQL = "UPDATE " + sAppTable + " SET " + sAppColumn + " = ? WHERE ";
                    if (sAppTable.ToUpper() == "FILEINFOINSTANCE")
                        sSQL = sSQL + GetIdnColumn() + " = " + iComputer.ToString() + " AND ";
                    sSQL = sSQL + sOtherColumn + " = ?";
                }
                else
                    sSQL = "UPDATE " + Table + " SET " + Column + " = ? WHERE " + GetIdnColumn() + " = " + iComputer.ToString() + " AND " + sOtherColumn + " = ?";
            }
            else
            {
                sSQL = "INSERT INTO " + Table + "(" + GetIdnColumn() + ", " + Column + ", " + sOtherColumn + " ) VALUES(" + iComputer.ToString() + ", ?, ?)";
            }

            if (Type == TypeNames.DATETIME.ToString())
            {
                try
                {
                    return DB.Execute_Param(sSQL, new string[] { Column, sOtherColumn }, new object[] { Convert.ToDateTime(sVal), sOtherVal });
                }
                catch (Exception ex)
                {
                    DB.SetError(ex.Message + " " + sVal);
                    return false;
                }
            }
            if (Type == TypeNames.IMAGE.ToString())
                return DB.Execute_Param(sSQL, new string[] { Column, sOtherColumn }, new object[] { DorteRen.Utility.Bytes.ConvertStringToBytes(sVal), sOtherVal });
            // The parameter arrays fill the "?" markers by position, so Column's value has to come
            // before sOtherColumn's, as it does in the statements above.
            return DB.Execute_Param(sSQL, new string[] { Column, sOtherColumn }, new string[] { sVal, sOtherVal });
        }

        /// <summary>
        /// Maps an APPSOFTWARE column to the table that really stores it; EXENAME, TITLE, VENDOR
        /// and VERSION (any case) live in FileInfo.
        /// </summary>
        public static string GetAppSoftwareTable(string sColumn)
        {
            switch (sColumn.ToUpper())
            {
                case "EXENAME":
                case "TITLE":
                case "VENDOR":
                case "VERSION":
                    return "FileInfo";
                default:
                    return "FileInfoInstance";
            }
        }

        /// <summary>
        /// Only EXENAME is renamed, to Title; every other column keeps its name.
        /// </summary>
        public static string GetAppSoftwareColumn(string sColumn)
        {
            switch (sColumn.ToUpper())
            {
                case "EXENAME":
                    return "Title";
                default:
                    return sColumn;
            }
        }

        /// <summary>
        /// Returns the text after the last backslash or, if there is none, after the last slash.
        /// "C:\Apps\tool.exe" gives "tool.exe". A path with both kinds uses only the backslashes:
        /// "a/b\c/d" gives "c/d".
        /// </summary>
        public static string StripPath(string sPath)
        {
            if (sPath.IndexOf("\\") > -1)
                return sPath.Substring(sPath.LastIndexOf("\\") + 1);
            if (sPath.IndexOf("/") > -1)
                return sPath.Substring(sPath.LastIndexOf("/") + 1);
            return sPath;
        }

        /// <summary>
        /// Writes one row of a one-to-many attribute, found through the key column that
        /// GetKeyColumnName returns. For single-row attributes it returns false at once. When the
        /// keyed row exists and this attribute has a nonzero Key, nothing is written and it returns
        /// true. Otherwise Column is updated, with APPSOFTWARE redirected as in
        /// GetAppSoftwareTable, and FileInfo rows are matched by FileName = StripPath(sKey). When
        /// no keyed row exists, a new row is inserted.
        /// </summary>
        public bool SetValue(string sVal, int iComputer, string sKey)
        {
            if (!OneToMany || ParentBNF.ToUpper() == "COMPUTER")
                return false;

            string sKeyColumn = GetKeyColumnName(RelIdn);
            string sSQL = "";
            if (RecordExists(iComputer, sKey, sKeyColumn))
            {
                if (Key != 0)
                    return true;

                if (Table.ToUpper() == "APPSOFTWARE")
                {
                    string sAppTable = GetAppSoftwareTable(Column);
                    string sAppColumn = GetAppSoftwareColumn(Column);
                    sSQL = "UPDATE " + sAppTable + " SET " + sAppColumn + " = ? WHERE ";
                    if (sAppTable.ToUpper() == "FILEINFOINSTANCE")
                        sSQL = sSQL + GetIdnColumn() + " = " + iComputer.ToString() + " AND " + sKeyColumn + " = ?";
                    else
                    {
                        sSQL += " FileName = ?";
                        sKey = StripPath(sKey);
                    }
                }
                else
                    sSQL = "UPDATE " + Table + " SET " + Column + " = ? WHERE " + GetIdnColumn() + " = " + iComputer.ToString() + " AND " + sKeyColumn + " = ?";

                if (Type == TypeNames.DATETIME.ToString())
                {
                    try
                    {
                        return DB.Execute_Param(sSQL, new string[] { Column, sKeyColumn }, new object[] { Convert.ToDateTime(sVal), sKey });
                    }
                    catch (Exception ex)
                    {
                        DB.SetError(ex.Message + " " + sVal);
                        return false;
                    }
                }
                if (Type == TypeNames.IMAGE.ToString())
                    return DB.Execute_Param(sSQL, new string[] { Column, sKeyColumn }, new object[] { DorteRen.Utility.Bytes.ConvertStringToBytes(sVal), sKey });
                return DB.Execute_Param(sSQL, new string[] { Column, sKeyColumn }, new object[] { sVal, sKey });
            }

            // Runs before the insert is built, so a parent row may be created even when the insert
            // below then fails.
            int iParentIdn = CheckParentTable(iComputer);
            int iNextIdn = 1;
            // With DB.IsRollup, the table's own Table_Idn is supplied as one more than the
            // computer's current maximum, starting at 1; a current maximum of 4 gives 5. Otherwise
            // that column is left out of the insert.
            if (DB.IsRollup)
            {
                string sMaxSQL = "SELECT MAX(" + Table + "_Idn) FROM " + Table + " WHERE " + GetIdnColumn() + " = " + iComputer.ToString();
                string sMax = DB.Get_SingleValue(sMaxSQL);
                if (sMax != null && sMax.Length > 0)
                {
                    try { iNextIdn = Convert.ToInt32(sMax) + 1; } catch { }
                }
            }

            sSQL = "INSERT INTO " + Table + "(" + GetIdnColumn() + ", ";
            if (DB.IsRollup)
                sSQL = sSQL + Table + "_Idn, ";

            // A non-key attribute inserts the key value and its own value together. A key
            // attribute inserts only Column, plus the parent link when CheckParentTable returned
            // an id.
            if (Key == 0)
            {
                if (iParentIdn > QuabeRex.NOT_EXIST)
                    sSQL = sSQL + GetParentTable() + "_Idn, " + sKeyColumn + ", " + Column + ") VALUES(" + iComputer.ToString() + "," + (DB.IsRollup ? iNextIdn.ToString() + ", " : "") + iParentIdn.ToString() + ", ?, ?)";
                else
                    sSQL = sSQL + sKeyColumn + "," + Column + ") VALUES(" + iComputer.ToString() + "," + (DB.IsRollup ? iNextIdn.ToString() + ", " : "") + "?, ?)";

                if (Type == TypeNames.DATETIME.ToString())
                {
                    try
                    {
                        return DB.Execute_Param(sSQL, new string[] { sKeyColumn, Column }, new object[] { sKey, Convert.ToDateTime(sVal) });
                    }
                    catch (Exception ex)
                    {
                        DB.SetError(ex.Message + " " + sVal);
                        return false;
                    }
                }
                if (Type == TypeNames.IMAGE.ToString())
                    return DB.Execute_Param(sSQL, new string[] { Column, sKeyColumn }, new object[] { DorteRen.Utility.Bytes.ConvertStringToBytes(sVal), sKey });
                // Key value first, then Column's value, matching the column order in the INSERT
                // text.
                return DB.Execute_Param(sSQL, new string[] { sKeyColumn, Column }, new object[] { sKey, sVal });
            }

            if (iParentIdn > QuabeRex.NOT_EXIST)
                sSQL = sSQL + GetParentTable() + "_Idn, " + Column + ") VALUES(" + iComputer.ToString() + "," + (DB.IsRollup ? iNextIdn.ToString() + ", " : "") + iParentIdn.ToString() + ", ?)";
            else
                sSQL = sSQL + Column + ") VALUES(" + iComputer.ToString() + ", " + (DB.IsRollup ? iNextIdn.ToString() + ", " : "") + " ?)";

            if (Type == TypeNames.DATETIME.ToString())
            {
                try
                {
                    return DB.Execute_Param(sSQL, new string[] { Column }, new object[] { Convert.ToDateTime(sVal) });
                }
                catch (Exception ex)
                {
                    DB.SetError(ex.Message + " " + sVal);
                    return false;
                }
            }
            if (Type == TypeNames.IMAGE.ToString())
                return DB.Execute_Param(sSQL, new string[] { Column, sKeyColumn }, new object[] { DorteRen.Utility.Bytes.ConvertStringToBytes(sVal), sKey });
            return DB.Execute_Param(sSQL, new string[] { Column }, new object[] { sVal });
        }

        /// <summary>
        /// For single-row attributes it updates the computer's row or inserts one, except that no
        /// row is inserted into table Computer. One-to-many attributes go to the keyed overload
        /// with key "0", unless the value already exists. Empty text for IMAGE, DATETIME and INT
        /// becomes a null parameter. When Track is above 0, the old value is read first and passed
        /// to SetHistory after a successful write.
        /// </summary>
        public bool SetValue(string sVal, int iComputer)
        {
            string sSQL = "";
            if (!OneToMany || ParentBNF.ToUpper() == "COMPUTER")
            {
                if (RecordExists(iComputer))
                {
                    // ROOTNAMES[1] rows are addressed by the table's own Table_IDN instead of
                    // GetIdnColumn().
                    if (BNF.StartsWith(CompAttrPicker2.ROOTNAMES[1]))
                    {
                        sSQL = "UPDATE " + Table + " SET " + Column + " = ? WHERE " + Table + "_IDN = " + iComputer.ToString();
                    }
                    else
                    {
                        sSQL = "UPDATE " + Table + " SET " + Column + " = ? WHERE " + GetIdnColumn() + " = " + iComputer.ToString();
                        if (Table == "UNMODELEDDATA")
                            sSQL = sSQL + " AND METAOBJATTRRELATIONS_IDN = " + RelIdn.ToString();
                    }
                }
                else if (Table.ToUpper() != "COMPUTER")
                {
                    sSQL = "INSERT INTO " + Table + "(";
                    if (BNF.StartsWith(CompAttrPicker2.ROOTNAMES[1]))
                    {
                        sSQL = sSQL + Table + "_IDN, " + Column + ") VALUES (" + iComputer.ToString() + ", ?)";
                    }
                    else if (Table == "UNMODELEDDATA")
                    {
                        // Uses the same next-id rule as the keyed overload. With rollup,
                        // UNMODELEDDATA_Idn is listed first, so VALUES starts with iNextIdn.
                        int iNextIdn = 1;
                        if (DB.IsRollup)
                        {
                            string sMaxSQL = "SELECT MAX(" + Table + "_Idn) FROM " + Table + " WHERE " + GetIdnColumn() + " = " + iComputer.ToString();
                            string sMax = DB.Get_SingleValue(sMaxSQL);
                            if (sMax != null && sMax.Length > 0)
                            {
                                try { iNextIdn = Convert.ToInt32(sMax) + 1; } catch { }
                            }
                            sSQL = sSQL + Table + "_Idn, ";
                        }
                        sSQL = sSQL + "COMPUTER_IDN, METAOBJATTRRELATIONS_IDN," + Column + ") VALUES(" + (DB.IsRollup ? iNextIdn.ToString() + ", " : "") + iComputer.ToString() + "," + RelIdn.ToString() + ", ?)";
                    }
                    else
                    {
                        // Other tables are linked to a parent row when CheckParentTable finds or
                        // creates one.
                        int iParentIdn = CheckParentTable(iComputer);
                        if (iParentIdn > QuabeRex.NOT_EXIST)
                            sSQL = sSQL + GetIdnColumn() + ", " + GetParentTable() + "_Idn, " + Column + ") VALUES(" + iComputer.ToString() + "," + iParentIdn.ToString() + ", ?)";
                        else
                            sSQL = sSQL + GetIdnColumn() + ", " + Column + ") VALUES(" + iComputer.ToString() + ",?)";
                    }
                }
            }
            else
            {
                if (RecordExists(iComputer, sVal))
                    return true;
                return SetValue(sVal, iComputer, "0");
            }

            // An empty INT value is written as null instead of failing a numeric conversion; text
            // types keep the empty string.
            object oVal = sVal;
            if (Type == TypeNames.IMAGE.ToString() || Type == TypeNames.DATETIME.ToString() || Type == TypeNames.INT.ToString())
            {
                if (sVal == null || sVal.Length == 0)
                    oVal = null;
            }
            if (oVal != null && Type == TypeNames.IMAGE.ToString())
                oVal = DorteRen.Utility.Bytes.ConvertStringToBytes(sVal);

            bool bResult = false;
            string sOldValue = null;
            // The old value has to be read before the write, or History would record the new value
            // twice.
            if (Track > 0)
                sOldValue = GetValue(iComputer);

            if (Type == TypeNames.DATETIME.ToString() && oVal != null)
            {
                try
                {
                    bResult = DB.Execute_Param(sSQL, new string[] { Column }, new object[] { Convert.ToDateTime(sVal) });
                }
                catch (Exception ex)
                {
                    DB.SetError(ex.Message + " " + sVal);
                    return false;
                }
            }
            else
                bResult = DB.Execute_Param(sSQL, Column, oVal);

            if (bResult && Track > 0)
                SetHistory(iComputer, sOldValue, oVal);
            return bResult;
        }

        /// <summary>
        /// Writes a History row only when bit 2 of Track is set. Depending on Type, the values go
        /// into OLDDATE/NEWDATE, OLDINT/NEWINT or OLDSTR/NEWSTR; IMAGE, NTEXT and UNIQUEIDENTIFIER
        /// are not recorded. An empty old date becomes DBNull. Any error is swallowed, so a failed
        /// history insert never changes the result of SetValue.
        /// </summary>
        private void SetHistory(int iComputer, string sOldValue, object oNewValue)
        {
            try
            {
                if ((Track & 2) != 2) return;

                string sSQL = "INSERT INTO History(Computer_Idn, MetaObjAttrRelations_Idn, ChangeDate, ";
                object oOldValue = sOldValue;
                string[] sColumns = null;
                if (Type == TypeNames.DATETIME.ToString())
                {
                    sSQL += " OLDDATE, NEWDATE ";
                    if (sOldValue == null || sOldValue.Length == 0)
                        oOldValue = DBNull.Value;
                    else
                        oOldValue = Convert.ToDateTime(sOldValue);
                    sColumns = new string[] { "ChangeDate", "OLDDATE", "NEWDATE" };
                }
                else if (Type == TypeNames.INT.ToString())
                {
                    sSQL += " OLDINT, NEWINT ";
                    sColumns = new string[] { "ChangeDate", "OLDINT", "NEWINT" };
                }
                else if (Type == TypeNames.CHAR.ToString() || Type == TypeNames.VARCHAR.ToString() || Type == TypeNames.NVARCHAR.ToString())
                {
                    sSQL += " OLDSTR, NEWSTR ";
                    sColumns = new string[] { "ChangeDate", "OLDSTR", "NEWSTR" };
                }
                else
                    return;

                sSQL = sSQL + ") VALUES (" + iComputer.ToString() + ", " + RelIdn.ToString() + ", ?, ?, ?)";
                DB.Execute_Param(sSQL, sColumns, new object[] { DateTime.Now, oOldValue, oNewValue });
            }
            catch { }
        }

        /// <summary>
        /// Returns the id of the parent row a new child row should point to, creating that row if
        /// needed. It only applies to ROOTNAMES[0] paths that are not under COMPUTER.STATE CHANGES.
        /// and have a ParentTable other than empty or ROOTNAMES[0]; otherwise it returns NOT_EXIST.
        /// For ParentTable X the id is X_Idn from the computer's X row. If that row is missing, an
        /// X row holding only Computer_Idn is inserted and read back. Text that does not parse also
        /// gives NOT_EXIST.
        /// </summary>
        private int CheckParentTable(int iComputer)
        {
            if (!BNF.ToUpper().StartsWith(CompAttrPicker2.ROOTNAMES[0].ToUpper()))
                return QuabeRex.NOT_EXIST;
            if (BNF.ToUpper().StartsWith("COMPUTER.STATE CHANGES."))
                return QuabeRex.NOT_EXIST;
            if (ParentTable == null || ParentTable.Length == 0 || ParentTable.ToUpper() == CompAttrPicker2.ROOTNAMES[0].ToUpper())
                return QuabeRex.NOT_EXIST;

            string sIdn = "";
            if (ParentTable.ToUpper() == "TCP")
            {
                // TCP rows hang off a NetworkSoftware row, which may have to be created first
                string sSelect = "SELECT NetworkSoftware_Idn FROM " + ParentTable + " WHERE Computer_Idn = " + iComputer.ToString();
                sIdn = DB.Get_SingleValue(sSelect);
                if (sIdn == null || sIdn.Length == 0)
                {
                    string sNetSelect = "SELECT NetworkSoftware_Idn FROM NetworkSoftware WHERE Computer_Idn = " + iComputer.ToString();
                    sIdn = DB.Get_SingleValue(sNetSelect);
                    if (sIdn == null || sIdn.Length == 0)
                    {
                        string sNetInsert = "INSERT INTO NetworkSoftware (Computer_Idn) VALUES (" + iComputer.ToString() + ")";
                        if (DB.Execute_Statement(sNetInsert))
                            sIdn = DB.Get_SingleValue(sNetSelect);
                    }
                    // The new TCP row takes the NetworkSoftware id, and its NetworkSoftware_Idn is
                    // what comes back. This matches GetParentTable naming NetworkSoftware for TCP.
                    string sInsert = "INSERT INTO TCP(Computer_Idn, NetworkSoftware_Idn) VALUES(" + iComputer.ToString() + ", " + sIdn + ")";
                    if (DB.Execute_Statement(sInsert))
                        sIdn = DB.Get_SingleValue(sSelect);
                }
            }
            else
            {
                string sSelect = "SELECT " + ParentTable + "_Idn FROM " + ParentTable + " WHERE Computer_Idn = " + iComputer.ToString();
                sIdn = DB.Get_SingleValue(sSelect);
                if (sIdn == null || sIdn.Length == 0)
                {
                    string sInsert = "INSERT INTO " + ParentTable + "(Computer_Idn) VALUES (" + iComputer.ToString() + ")";
                    if (DB.Execute_Statement(sInsert))
                        sIdn = DB.Get_SingleValue(sSelect);
                }
            }

            try
            {
                return Convert.ToInt32(sIdn);
            }
            catch
            {
                return QuabeRex.NOT_EXIST;
            }
        }

        /// <summary>
        /// Gives the prefix of the parent id column written by the inserts. TCP children store
        /// NetworkSoftware_Idn because CheckParentTable returns that id for TCP.
        /// </summary>
        private string GetParentTable()
        {
            if (string.Compare(ParentTable, "TCP", true) == 0)
                return "NetworkSoftware";
            return ParentTable;
        }

        /// <summary>
        /// Sets Column to NULL for the computer, or inserts a row holding only the id (and the
        /// relation for UNMODELEDDATA) when none exists. Unlike SetValue, it draws no one-to-many,
        /// ROOTNAMES[1] or Computer-table distinction and writes no History.
        /// </summary>
        public bool SetNull(int iComputer)
        {
            string sSQL = "";
            if (RecordExists(iComputer))
            {
                sSQL = "UPDATE " + Table + " SET " + Column + " = NULL WHERE " + GetIdnColumn() + " = " + iComputer.ToString();
                if (Table == "UNMODELEDDATA")
                    sSQL = sSQL + " AND METAOBJATTRRELATIONS_IDN = " + RelIdn.ToString();
            }
            else
            {
                sSQL = "INSERT INTO " + Table + "(";
                if (Table == "UNMODELEDDATA")
                    sSQL = sSQL + "COMPUTER_IDN, METAOBJATTRRELATIONS_IDN," + Column + ") VALUES(" + iComputer.ToString() + "," + RelIdn.ToString() + ",NULL)";
                else
                    sSQL = sSQL + GetIdnColumn() + ", " + Column + ") VALUES(" + iComputer.ToString() + ",NULL)";
            }
            return DB.Execute_Statement(sSQL);
        }

        public int[] GetComputersWhereValue(string sVal)
        {
            return GetComputersWhereValues(new string[] { sVal });
        }

        /// <summary>
        /// Finds ids of rows whose Column equals any of the given values, joined with OR inside
        /// parentheses. Trailing spaces are trimmed, and the trimmed text is written back into the
        /// caller's array. For ["A","B"] on an ordinary table the query is SELECT Computer_Idn FROM
        /// T WHERE ( Col = ? OR Col = ? ). Returns null when no row matches or an id will not
        /// parse.
        /// </summary>
        public int[] GetComputersWhereValues(string[] sVal)
        {
            string sSQL = "";
            // The id column is Table_IDN under ROOTNAMES[1], GetIdnColumn() for devices, and
            // Computer_Idn otherwise.
            if (BNF.StartsWith(CompAttrPicker2.ROOTNAMES[1]))
            {
                sSQL = "SELECT " + Table + "_IDN FROM " + Table + " WHERE (";
            }
            else if (IsDevice)
            {
                sSQL = "SELECT " + GetIdnColumn() + " FROM " + Table + " WHERE (";
            }
            else
            {
                sSQL = "SELECT Computer_Idn FROM " + Table + " WHERE (";
                if (Table == "UNMODELEDDATA")
                    sSQL = sSQL + " METAOBJATTRRELATIONS_IDN = " + RelIdn.ToString() + " AND (";
            }

            string[] sColumns = null;
            object[] oValues = null;
            if (sVal != null)
            {
                sColumns = new string[sVal.Length];
                oValues = new object[sVal.Length];
                for (int i = 0; i < sVal.Length; i++)
                {
                    sSQL = sSQL + " " + Column + " = ? ";
                    if (i < sVal.Length - 1)
                        sSQL += " OR ";
                    sVal[i] = sVal[i].TrimEnd(" ".ToCharArray());
                    sColumns[i] = Column;
                    if (Type == TypeNames.DATETIME.ToString() && LDMS.IsOracle)
                        oValues[i] = Convert.ToDateTime(sVal[i]);
                    else
                        oValues[i] = sVal[i];
                }
            }
            // Closes the extra parenthesis opened after the UNMODELEDDATA relation filter.
            if (Table == "UNMODELEDDATA")
                sSQL += ")";
            sSQL += ")";

            DataTable dt = DB.Get_TableValues_Param(sSQL, sColumns, oValues);
            if (dt == null || dt.Rows.Count == 0) return null;

            int[] iComputers = new int[dt.Rows.Count];
            try
            {
                for (int i = 0; i < iComputers.Length; i++)
                    iComputers[i] = Convert.ToInt32(dt.Rows[i][0].ToString());
            }
            catch
            {
                return null;
            }
            return iComputers;
        }

        /// <summary>
        /// Like GetComputersWhereValues, but adds DISTINCT and an extra condition on the key column
        /// from GetKeyColumnName, using LIKE when sKey contains "%" or "?". The last slot of
        /// sColumns and of oValues holds the key, so it lines up with the final "?" marker.
        /// </summary>
        public int[] GetComputersWhereValuesKey(string[] sVal, string sKey)
        {
            string sSQL = "";
            if (BNF.StartsWith(CompAttrPicker2.ROOTNAMES[1]))
            {
                sSQL = "SELECT DISTINCT " + Table + "_IDN FROM " + Table + " WHERE (";
            }
            else if (IsDevice)
            {
                sSQL = "SELECT DISTINCT " + GetIdnColumn() + " FROM " + Table + " WHERE (";
            }
            else
            {
                sSQL = "SELECT DISTINCT Computer_Idn FROM " + Table + " WHERE (";
                if (Table == "UNMODELEDDATA")
                    sSQL = sSQL + " METAOBJATTRRELATIONS_IDN = " + RelIdn.ToString() + " AND (";
            }

            string[] sColumns = null;
            object[] oValues = null;
            if (sVal != null)
            {
                sColumns = new string[sVal.Length + 1];
                oValues = new object[sVal.Length + 1];
                for (int i = 0; i < sVal.Length; i++)
                {
                    sSQL = sSQL + " " + Column + " = ? ";
                    if (i < sVal.Length - 1)
                        sSQL += " OR ";
                    sVal[i] = sVal[i].TrimEnd(" ".ToCharArray());
                    sColumns[i] = Column;
                    if (Type == TypeNames.DATETIME.ToString() && LDMS.IsOracle)
                        oValues[i] = Convert.ToDateTime(sVal[i]);
                    else
                        oValues[i] = sVal[i];
                }
            }

            sColumns[sColumns.Length - 1] = GetKeyColumnName(RelIdn);
            if (sKey.IndexOf("%") > -1 || sKey.IndexOf("?") > -1)
                sSQL = sSQL + " AND " + sColumns[sColumns.Length - 1] + " LIKE ?";
            else
                sSQL = sSQL + " AND " + sColumns[sColumns.Length - 1] + " = ?";
            oValues[oValues.Length - 1] = sKey;

            if (Table == "UNMODELEDDATA")
                sSQL += ")";
            sSQL += ")";

            DataTable dt = DB.Get_TableValues_Param(sSQL, sColumns, oValues);
            if (dt == null || dt.Rows.Count == 0) return null;

            int[] iComputers = new int[dt.Rows.Count];
            try
            {
                for (int i = 0; i < iComputers.Length; i++)
                    iComputers[i] = Convert.ToInt32(dt.Rows[i][0].ToString());
            }
            catch
            {
                return null;
            }
            return iComputers;
        }

        /// <summary>
        /// Deletes every row the computer has in Table. No relation filter is added, so on
        /// UNMODELEDDATA this removes the rows of all relations.
        /// </summary>
        public bool DeleteValues(int iComputer)
        {
            string sSQL = "DELETE FROM " + Table + " WHERE " + GetIdnColumn() + " = " + iComputer.ToString();
            return DB.Execute_Statement(sSQL);
        }

        /// <summary>
        /// Deletes only the computer's rows whose Column equals sVal exactly.
        /// </summary>
        public bool DeleteValue(int iComputer, string sVal)
        {
            string sSQL = "DELETE FROM " + Table + " WHERE " + GetIdnColumn() + " = " + iComputer.ToString() + " AND " + Column + " = ?";
            return DB.Execute_Param(sSQL, Column, sVal);
        }

        /// <summary>
        /// Same as DeleteValue but matches with LIKE, so sVal may carry "%" patterns.
        /// </summary>
        public bool DeleteValueLike(int iComputer, string sVal)
        {
            string sSQL = "DELETE FROM " + Table + " WHERE " + GetIdnColumn() + " = " + iComputer.ToString() + " AND " + Column + " LIKE ?";
            return DB.Execute_Param(sSQL, Column, sVal);
        }

        /// <summary>
        /// Only for ROOTNAMES[1] paths: inserts a row with Column = sValue and reads back its
        /// Table_IDN by that value. It returns -1 for other paths, when the insert fails, or when
        /// the id does not parse.
        /// </summary>
        public int NewItem(string sValue)
        {
            int iIdn = -1;
            if (BNF.StartsWith(CompAttrPicker2.ROOTNAMES[1]))
            {
                string sSQL = "INSERT INTO " + Table + "(" + Column + ") VALUES(?)";
                if (DB.Execute_Param(sSQL, Column, sValue))
                {
                    sSQL = "SELECT " + Table + "_IDN FROM " + Table + " WHERE " + Column + "= ?";
                    try
                    {
                        iIdn = Convert.ToInt32(DB.Get_Single_Value_Param(sSQL, Column, sValue));
                    }
                    catch { }
                }
            }
            return iIdn;
        }

        /// <summary>
        /// Builds a format line from the parent path minus its first segment, with dots turned into
        /// " - ". Parent "Computer.Network.TCPIP" with Name "Address" gives "Network - TCPIP -
        /// Address = {0}". A parent with no dot gives "Address = {0}".
        /// </summary>
        public string BuildScanFileLine()
        {
            if (ParentBNF.IndexOf(".") > -1)
            {
                string sPath = ParentBNF.Substring(ParentBNF.IndexOf(".") + 1);
                sPath = sPath.Replace(".", " - ");
                return sPath + " - " + Name + " = {0}";
            }
            return Name + " = {0}";
        }

        /// <summary>
        /// Adds the key attribute with a {0} placeholder for its value. The same parent with key
        /// "Adapter" gives "Network - TCPIP - (Adapter:{0}) - Address = {1}". A parent with no dot
        /// gives null.
        /// </summary>
        public string BuildScanFileLine(string sKeyAttr)
        {
            if (ParentBNF.IndexOf(".") > -1)
            {
                string sPath = ParentBNF.Substring(ParentBNF.IndexOf(".") + 1);
                sPath = sPath.Replace(".", " - ");
                return sPath + " - (" + sKeyAttr + ":{0}) - " + Name + " = {1}";
            }
            return null;
        }
    }
}
