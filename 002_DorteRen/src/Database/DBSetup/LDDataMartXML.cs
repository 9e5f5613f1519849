/*
 * Loads a datamart schema XML file into an XmlDocument and offers three kinds of work on it:
 * editing the tree (tables, columns, keys, identity and index renames), merging another schema
 * file by matching nodes through XPath strings built from their attributes, and turning table
 * nodes into SQL text or SingleObject descriptions. Element and attribute names come from the
 * *_TEXT arrays, indexed by casting an enum member to int, so each enum's order must match its
 * array. Tree edits reach disk only through Save, while AppendToXML and AppendToItem rewrite the
 * file text directly without touching the loaded tree. The ExtractValues flag changes how
 * MergeElement treats tables that carry a values child.
 */
using System;
using System.Xml;

using SolneNix.Utility;

namespace DorteRen.Database.DBSetup
{
	/// <summary>
	/// One instance owns one loaded document; the creation helpers build nodes with xmlFile, so
	/// nodes from another document must pass through ImportNode before they are attached here.
	/// </summary>
	public class LDDataMartXML
	{
		/// <summary>
		/// Kinds of top-level elements. CHANGETABLE, REPLACEVIEW and ADDVALUE name instructions
		/// inside a merge file; BuildPath maps them onto the table or view they target.
		/// </summary>
		public enum TYPE
		{
			TABLE = 0,
			VIEW = 1,
			TRANSLATIONS = 2,
			CHANGETABLE = 3,
			REPLACEVIEW = 4,
            ADDVALUE=5,
		}
        /// <summary>
        /// Casing matters here: MergeElement compares these upper-cased, but BuildPath compares the
        /// view, table and Addvalue entries exactly, so an element named "addvalue" would not get
        /// the Addvalue path.
        /// </summary>
        public string [] TYPE_TEXT = new string[] {"table","view","translations","Changetable","ReplaceView","Addvalue"};

		/// <summary>
		/// Attribute names carried by a table element, as written by CreateTable and read by
		/// BuildPath, GetObjectForTable and the SQL builders.
		/// </summary>
		public enum PARAMS
		{
			NAME = 0,
			DESC = 1,
			METAADD=2,
			EQUIJOIN = 3,
			DISPLAYNAME = 4,
			PARENTRELATION = 5,
			PARENT = 6,
			TABLETYPE = 7,
			IMAGE = 8,
			ROLLUPIDENTITY = 9,
		}

        public string []PARAMS_TEXT = new string[]{"name","desc","metaAdd","equiJoin","displayName","parentRelation","parent","tableType","image","rollupIdentity"};
			
		/// <summary>
		/// Mixes the column element name, its attribute names and the SQL type words that AddColumn
		/// writes into the type attribute; NVARCHAR sits at 15 to match the last array entry.
		/// </summary>
		public enum COLUMN
		{
			COLUMN = 0,
			NAME = 1,
			TYPE = 2,
			IDENTITY = 3,
			NULL = 4,
			DISPLAYNAME = 5,
			VARCHAR = 6,
			CHAR = 7,
			INT = 8,
			DATETIME = 9,
			IMAGE=10,
			DEFAULT = 11,
			PK = 12,
            DISPLAYMASK=13,
            ATTRIBUTETABLETYPE = 14,
            NVARCHAR=15,
		}
        public string []COLUMN_TEXT = new string[] {"column","name","type","identity","null","displayName","Varchar","Char","Int","DateTime","Image","default","PK","displayMask","attributeTableType","nvarchar"};
        /// <summary>
        /// Backing field for ExtractValues; false unless set, so merges leave a table's values
        /// child inside the table.
        /// </summary>
        private bool m_bExtractValues = false;

		/// <summary>
		/// A primaryKey element has a name attribute and primaryKeyColumn children, each naming one
		/// column in its column attribute.
		/// </summary>
		public enum PRIMARYKEY
		{
			PRIMARYKEY = 0,
			NAME = 1,
			COLUMN = 2,
			PKCOLUMN = 3,
		}
        public string[] PRIMARYKEY_TEXT = new string []{"primaryKey","name","column","primaryKeyColumn"};

		/// <summary>
		/// A foreignKey element has name and foreignTable attributes; each foreignKeyColumn child
		/// pairs a local column with a foreignColumn.
		/// </summary>
		public enum FOREIGNKEY
		{
			FOREIGNKEY=0,
			NAME=1,
			FOREIGNTABLE=2,
			COLUMN=3,
			FKCOLUMN=4,
			FOREIGNCOLUMN=5,
		}
        public string[]FOREIGNKEY_TEXT = new string[] {"foreignKey","name","foreignTable","column","foreignKeyColumn","foreignColumn"};

		/// <summary>
		/// A unique element has a name attribute and uniqueColumn children, each naming a column.
		/// </summary>
		public enum UNIQUEKEY
		{
			UNIQUEKEY = 0,
			NAME = 1,
			UNIQUECOLUMN = 2,
			COLUMN = 3,
		}
		public string[] UNIQUEKEY_TEXT = new string[] {"unique","name","uniqueColumn","column"};

		/// <summary>
		/// A values element holds value rows; its unique attribute names the key column used by
		/// GetValues, and INPUTFQA is the row attribute BuildPath matches rows by.
		/// </summary>
		public enum VALUES
		{
			VALUES=0,
			VALUE=1,
			INPUTFQA=2,
			UNIQUE=3,
		}
        public string[] VALUES_TEXT = new string[]{"values","value","INPUTFQA","unique"};

        /// <summary>
        /// An index element has a name attribute and indexColumn children, each naming a column.
        /// </summary>
        public enum INDEX
        {
            INDEX = 0,
            NAME = 1,
            COLUMN=2,
            INDEXCOLUMN=3,
        }
        public string[] INDEX_TEXT = new string[] { "index", "name", "column", "indexColumn" };

		/// <summary>
		/// Matches the Name the DOM gives whitespace nodes, both those loaded with
		/// PreserveWhitespace and those made by WhiteSpace, so FindColumnInsert can step over
		/// layout text.
		/// </summary>
		public const string WHITESPACE = "#whitespace";

        /// <summary>
        /// Strings written into boolean attributes. Readers differ: identity is compared
        /// case-insensitively, while the null attribute is compared to NO exactly, so "no" counts
        /// as nullable.
        /// </summary>
        public string YES = "Yes";
        public string NO = "No";

		/// <summary>
		/// The in-memory schema that every tree operation reads and edits.
		/// </summary>
		private System.Xml.XmlDocument xmlFile=new XmlDocument();
        public static string CUSTOMDATAMART = "CustomDatamart.xml";
        /// <summary>
        /// Full path used by the constructor's Load, by Save and by the two text-level append
        /// methods.
        /// </summary>
        private string m_FileName = "";
       
        /// <summary>
        /// When true, MergeElement runs each merged table through AddToValues before matching it.
        /// </summary>
        public bool ExtractValues { get { return m_bExtractValues; } set { m_bExtractValues = value; } }

        /// <summary>
        /// Loads "DataMart.XML" from the Paths.Core() directory.
        /// </summary>
        public LDDataMartXML()
           : this( "DataMart.XML" )
        {
        }

        public LDDataMartXML(string sDatamartFile)
            : this(sDatamartFile, false)
        {
        }

        /// <summary>
        /// Throws ArgumentException when LDMS.Version is below CYVIVIA_8_8_0_0, before any file is
        /// read. Without bFullPath the name is appended to Paths.Core() with no separator added
        /// here. Errors from Load (missing file, malformed XML) propagate to the caller.
        /// </summary>
        public LDDataMartXML(string sDatamartFile, bool bFullPath)
        {
            // Must precede Load; the setting only affects nodes read after it, and it keeps the
            // file's indentation intact through a later Save.
            this.xmlFile.PreserveWhitespace = true;
            if (LDMS.Version < LDMS.VERSIONS.CYVIVIA_8_8_0_0)
                throw new ArgumentException(DorteRen.Database.Properties.Resources.This_is_not_at_least_an_core);

            m_FileName = bFullPath ? sDatamartFile : Paths.Core() + sDatamartFile;
            xmlFile.Load(m_FileName);
        }

        /// <summary>
        /// Works on the file text, not on xmlFile. Example:
        /// "&lt;schema&gt;&lt;a/&gt;&lt;/schema&gt;" with sText "&lt;b/&gt;" becomes
        /// "&lt;schema&gt;&lt;a/&gt;\r\n&lt;b/&gt;\r\n&lt;/schema&gt;". The loaded tree is not
        /// refreshed, so a Save called afterwards writes the tree's older content over this change.
        /// </summary>
        public bool AppendToXML(string sText)
        {
            string sReturn = DorteRen.Utility.MPFile.LoadTextFile(m_FileName);

            // An empty read returns false without writing anything.
            if (sReturn.Length == 0)
                return false;

            // Everything from the last "</schema>" onward is dropped and replaced by the new text
            // plus a fresh closing tag.
            sReturn = sReturn.Substring(0, sReturn.LastIndexOf("</schema>"));

            sReturn += "\r\n" + sText + "\r\n</schema>";

            return DorteRen.Utility.MPFile.SaveTextFile(m_FileName, sReturn);
        }

        /// <summary>
        /// Inserts sAdd on its own line right after the last occurrence of sLine in the file text.
        /// Example: text "A&lt;x/&gt;B", sLine "&lt;x/&gt;", sAdd "C" gives
        /// "A&lt;x/&gt;\r\nC\r\nB". As with AppendToXML, xmlFile is not reloaded.
        /// </summary>
        public bool AppendToItem(string sLine, string sAdd)
        {
            string sReturn = DorteRen.Utility.MPFile.LoadTextFile(m_FileName);

            if (sReturn.Length == 0)
                return false;

            sReturn = sReturn.Substring(0, sReturn.LastIndexOf(sLine) + sLine.Length) + "\r\n" + sAdd + "\r\n" + sReturn.Substring(sReturn.LastIndexOf(sLine) + sLine.Length);

            return DorteRen.Utility.MPFile.SaveTextFile(m_FileName, sReturn);

        }

		/// <summary>
		/// Add a node to the file
		/// </summary>
		/// <param name="nod"></param>
		/// <returns></returns>
		public bool Add(XmlNode nod)
		{
			// The node becomes the root's last child; it must belong to xmlFile, since AppendChild
			// rejects nodes owned by another document. The result is true whenever no exception is
			// thrown.
			xmlFile.DocumentElement.AppendChild(nod);
			return true;
		}

		/// <summary>
		/// Find Nodes in the file based on the XPath
		/// </summary>
		/// <param name="Class"></param>
		/// <returns></returns>
        public XmlNodeList FindObjects(string Class)
		{
			// The path is evaluated from the root element, so "table" finds the root's direct
			// table children.
			return xmlFile.DocumentElement.SelectNodes(Class);		
		}

        public XmlNode FindTable(string Class, string ParentRel)
        {
            string sClass = "table[";
            if (Class.Length > 0)
                sClass += "@displayName='" + Class + "'";
            if (Class.Length > 0 && ParentRel.Length > 0)
                sClass += " and ";

            if (ParentRel.Length > 0)
                sClass += "@parentRelation='" + ParentRel + "'";

            sClass += "]";

            XmlElement xmlRoot = xmlFile.DocumentElement;
            return xmlRoot.SelectSingleNode(sClass);
        }

        /// <summary>
        /// Delete a table from the DataMart
        /// </summary>
        /// <param name="sClass"></param>
        /// <returns></returns>
        public bool DeleteTable(string sClass, string ParentRel)
        {
            // Only direct children of the root are found and removed, because FindTable searches
            // from the root; false means no match.
            XmlNode xmlNode = FindTable(sClass, ParentRel);
            if (xmlNode != null)
            {
                if (xmlFile.DocumentElement.RemoveChild(xmlNode) != null)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Builds an unattached date column for a scan kind. DEPLOYSUCCESS and DEPLOYFAILURE share
        /// the display name taken from the POS_TEXT.DEPLOY_TEXT entry; other kinds use their own
        /// SCAN_TEXT entry.
        /// </summary>
        public XmlElement CreateDate(SolneNix.Utility.ISM.SCAN eScn)
        {
            XmlElement xml = xmlFile.CreateElement(COLUMN_TEXT[(int)COLUMN.COLUMN]);
            if (eScn == SolneNix.Utility.ISM.SCAN.DEPLOYSUCCESS || eScn == SolneNix.Utility.ISM.SCAN.DEPLOYFAILURE)
                xml.SetAttribute(COLUMN_TEXT[(int)COLUMN.DISPLAYNAME], "Date " + SolneNix.Utility.ISM.SCAN_TEXT[(int)POS_TEXT.DEPLOY_TEXT]);
            else
                xml.SetAttribute(COLUMN_TEXT[(int)COLUMN.DISPLAYNAME], "Date " + SolneNix.Utility.ISM.SCAN_TEXT[(int)eScn]);

            xml.SetAttribute(COLUMN_TEXT[(int)COLUMN.TYPE], SingleDatabase.ATTR_TYPE_TEXT[(int)SingleDatabase.ATT_TYPE.DATE]);
            // The name is the display name read back with spaces removed, e.g. a display name
            // "Date A B" gives the name "DateAB".
            xml.SetAttribute(COLUMN_TEXT[(int)COLUMN.NAME], xml.Attributes[COLUMN_TEXT[(int)COLUMN.DISPLAYNAME]].Value.Replace(" ", ""));

            return xml;
        }

        /// <summary>
        /// Writes the whole tree as UTF-8 to m_FileName. The finally block closes the writer even
        /// if saving fails, and any exception, including one from opening the file, turns into
        /// false.
        /// </summary>
        public bool Save()
        {
            try{
                XmlTextWriter xmlDest = new XmlTextWriter(m_FileName, System.Text.Encoding.UTF8);
                try{
                    xmlFile.Save(xmlDest);
                }finally{
                    xmlDest.Close();
                }
                return true;
            }catch{
                return false;
            }
        }

        /// <summary>
        /// Returns the first child that is neither a column nor whitespace, i.e. the point before
        /// which new columns go. Example: children [ws, column, ws, column, ws, primaryKey] give
        /// primaryKey. A table holding only columns and whitespace gives null, and InsertBefore
        /// with a null reference appends at the end.
        /// </summary>
        public XmlNode FindColumnInsert(XmlNode xmlNew)
        {
            for (int iChild = 0; iChild < xmlNew.ChildNodes.Count; iChild++)
            {
                XmlNode xChild = xmlNew.ChildNodes[iChild];
                if (xChild.Name != COLUMN_TEXT[(int)COLUMN.COLUMN] && xChild.Name != WHITESPACE)
                    return xChild;
            }
            return null;
        }

        /// <summary>
        /// Prefixes the names of primaryKey, foreignKey, unique and index children with sNewAdd,
        /// cutting names longer than 19 characters to their first 19, and from the second key of a
        /// kind onward appends that kind's counter. Example: sNewAdd "C_" with indexes "IX1" and
        /// "IX2" gives "C_IX1" and "C_IX21". Foreign keys are also retargeted to the Computer
        /// table. A key without a name attribute throws, since nothing here catches it.
        /// </summary>
        public void ChangeKeyName(ref XmlNode xml, string sNewAdd)
        {
            int iPrim = 0, iFor = 0, iUnique = 0, iIndex = 0;
            for (int iChild = 0; iChild < xml.ChildNodes.Count; iChild++)
            {
                XmlNode xChild = xml.ChildNodes[iChild];

                if (xChild.Name == PRIMARYKEY_TEXT[(int)PRIMARYKEY.PRIMARYKEY])
                {
                    // Example: a 25-character name keeps its first 19 characters before the prefix
                    // and counter are added.
                    if (xChild.Attributes[PRIMARYKEY_TEXT[(int)PRIMARYKEY.NAME]].Value.Length > 19)
                        xChild.Attributes[PRIMARYKEY_TEXT[(int)PRIMARYKEY.NAME]].Value =
                           sNewAdd + xChild.Attributes[PRIMARYKEY_TEXT[(int)PRIMARYKEY.NAME]].Value.Substring(0, 19) + (iPrim > 0 ? iPrim.ToString() : "");
                    else
                        xChild.Attributes[PRIMARYKEY_TEXT[(int)PRIMARYKEY.NAME]].Value =
                            sNewAdd + xChild.Attributes[PRIMARYKEY_TEXT[(int)PRIMARYKEY.NAME]].Value + (iPrim > 0 ? iPrim.ToString() : "");
                    iPrim++;
                }
                else if (xChild.Name == FOREIGNKEY_TEXT[(int)FOREIGNKEY.FOREIGNKEY])
                {
                    if (xChild.Attributes[FOREIGNKEY_TEXT[(int)FOREIGNKEY.NAME]].Value.Length > 19)
                        xChild.Attributes[FOREIGNKEY_TEXT[(int)FOREIGNKEY.NAME]].Value =
                           sNewAdd + xChild.Attributes[FOREIGNKEY_TEXT[(int)FOREIGNKEY.NAME]].Value.Substring(0, 19) + (iFor > 0 ? iFor.ToString() : "");
                    else
                        xChild.Attributes[FOREIGNKEY_TEXT[(int)FOREIGNKEY.NAME]].Value =
                            sNewAdd + xChild.Attributes[FOREIGNKEY_TEXT[(int)FOREIGNKEY.NAME]].Value + (iFor > 0 ? iFor.ToString() : "");
                    // The counter advances before the foreign key may be removed below, so removed
                    // keys still take a number.
                    iFor++;

                    //check to see if the key is for a computer column and if not, remove it.
                    xChild.Attributes[FOREIGNKEY_TEXT[(int)FOREIGNKEY.FOREIGNTABLE]].Value = "Computer";
                    int iCheckFound = 0;
                    // Walking backwards lets RemoveChild drop a node without shifting the indices
                    // still to be visited.
                    for (int iNode = xChild.ChildNodes.Count - 1; iNode >= 0; iNode--)
                    {
                        XmlNode node = xChild.ChildNodes[iNode];
                        if (node.Name == FOREIGNKEY_TEXT[(int)FOREIGNKEY.FKCOLUMN])
                        {
                            if (node.Attributes[FOREIGNKEY_TEXT[(int)FOREIGNKEY.COLUMN]].Value.ToUpper() != "COMPUTER_IDN")
                                xChild.RemoveChild(node);
                            else
                                iCheckFound++;
                        }
                    }

                    //if 0, nothing in the foreign key existed, so it needs to be removed.
                    if (iCheckFound == 0)
                    {
                        xml.RemoveChild(xChild);
                        // The next sibling has moved into this index, so stepping back keeps it
                        // from being skipped.
                        iChild--;
                    }
                }
                else if (xChild.Name == UNIQUEKEY_TEXT[(int)UNIQUEKEY.UNIQUEKEY])
                {
                    if (xChild.Attributes[UNIQUEKEY_TEXT[(int)UNIQUEKEY.NAME]].Value.Length > 19)
                        xChild.Attributes[UNIQUEKEY_TEXT[(int)UNIQUEKEY.NAME]].Value =
                           sNewAdd + xChild.Attributes[UNIQUEKEY_TEXT[(int)UNIQUEKEY.NAME]].Value.Substring(0, 19) + (iUnique > 0 ? iUnique.ToString() : "");
                    else
                        xChild.Attributes[UNIQUEKEY_TEXT[(int)UNIQUEKEY.NAME]].Value =
                            sNewAdd + xChild.Attributes[UNIQUEKEY_TEXT[(int)UNIQUEKEY.NAME]].Value + (iUnique > 0 ? iUnique.ToString() : "");
                    iUnique++;
                }
                else if (xChild.Name == INDEX_TEXT[(int)INDEX.INDEX])
                {
                    if (xChild.Attributes[INDEX_TEXT[(int)INDEX.NAME]].Value.Length > 19)
                        xChild.Attributes[INDEX_TEXT[(int)INDEX.NAME]].Value =
                           sNewAdd + xChild.Attributes[INDEX_TEXT[(int)INDEX.NAME]].Value.Substring(0, 19) + (iIndex > 0 ? iIndex.ToString() : "");
                    else
                        xChild.Attributes[INDEX_TEXT[(int)INDEX.NAME]].Value =
                            sNewAdd + xChild.Attributes[INDEX_TEXT[(int)INDEX.NAME]].Value + (iIndex > 0 ? iIndex.ToString() : "");
                    iIndex++;
                }
            }
        }

        /// <summary>
        /// Finds the first child whose identity attribute is "yes" in any case, renames that column
        /// to the table's name plus "_Idn", and rewrites primaryKeyColumn and indexColumn
        /// references to the old name (compared case-insensitively). Example: table "Foo" with
        /// identity column "ID" gives column "Foo_Idn", and a primary key column "ID" becomes
        /// "Foo_Idn".
        /// </summary>
        public void ChangeIdentityColumn(ref XmlNode xml)
        {
            for (int i = 0; i < xml.ChildNodes.Count; i++)
            {
                try
                {
                    XmlNode c = xml.ChildNodes[i];
                    // Whitespace children have no attributes; the resulting exception is caught by
                    // the outer catch, so the loop simply moves on.
                    if (c.Attributes[COLUMN_TEXT[(int)COLUMN.IDENTITY]] != null)
                        if (c.Attributes[COLUMN_TEXT[(int)COLUMN.IDENTITY]].Value.ToUpper() == "YES")
                        {
                            string sCol = c.Attributes[COLUMN_TEXT[(int)COLUMN.NAME]].Value;
                            c.Attributes[COLUMN_TEXT[(int)COLUMN.NAME]].Value = xml.Attributes[COLUMN_TEXT[(int)COLUMN.NAME]].Value + "_Idn";
                            for (int iChild = 0; iChild < xml.ChildNodes.Count; iChild++)
                            {
                                c = xml.ChildNodes[iChild];
                                if (c.Name == PRIMARYKEY_TEXT[(int)PRIMARYKEY.PRIMARYKEY])
                                {
                                    try
                                    {
                                        for (int j = 0; j < c.ChildNodes.Count; j++)
                                        {
                                            XmlNode xChild = c.ChildNodes[j];
                                            if (xChild.Name == PRIMARYKEY_TEXT[(int)PRIMARYKEY.PKCOLUMN])
                                            {
                                                if (xChild.Attributes[PRIMARYKEY_TEXT[(int)PRIMARYKEY.COLUMN]].Value.ToUpper() == sCol.ToUpper())
                                                {
                                                    xChild.Attributes[PRIMARYKEY_TEXT[(int)PRIMARYKEY.COLUMN]].Value = xml.Attributes[COLUMN_TEXT[(int)COLUMN.NAME]].Value + "_Idn";
                                                    // Only the first matching column inside each
                                                    // primaryKey is rewritten.
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                    catch { }
                                }
                                if (c.Name == INDEX_TEXT[(int)INDEX.INDEX])
                                {
                                    try
                                    {
                                        for (int j = 0; j < c.ChildNodes.Count; j++)
                                        {
                                            XmlNode xChild = c.ChildNodes[j];
                                            if (xChild.Name == INDEX_TEXT[(int)INDEX.INDEXCOLUMN])
                                            {
                                                if (xChild.Attributes[INDEX_TEXT[(int)INDEX.COLUMN]].Value.ToUpper() == sCol.ToUpper())
                                                {
                                                    xChild.Attributes[INDEX_TEXT[(int)INDEX.COLUMN]].Value = xml.Attributes[COLUMN_TEXT[(int)COLUMN.NAME]].Value + "_Idn";
                                                    // Only the first matching column inside each index
                                                    // is rewritten.
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                    catch { }
                                }
                            }
                            // Only the first identity column found is processed.
                            return;
                        }
                }
                catch { }
            }
        }

        /// <summary>
        /// Renames each index child (matched case-insensitively) to "XIF" + table name + a counter
        /// from 0, and points any indexColumn containing "_IDN" at table name + "_Idn". Example:
        /// table "Foo" with two indexes gives XIFFoo0 and XIFFoo1, and a column "Old_Idn" becomes
        /// "Foo_Idn". A table without a name attribute throws before the loop.
        /// </summary>
        public void ChangeIndexes(ref XmlNode xml)
        {
            int iLastIndex = 0;
            string sName = xml.Attributes[PARAMS_TEXT[(int)PARAMS.NAME]].Value;
            
            for (int iChild = 0; iChild < xml.ChildNodes.Count; iChild++)
            {
                try
                {
                    XmlNode xChild = xml.ChildNodes[iChild];
                    if (xChild.Name.ToUpper() == INDEX_TEXT[(int)INDEX.INDEX].ToUpper())
                    {
                        // The rename and counter step happen before the column loop, so an
                        // exception there still leaves the index renamed and counted.
                        xChild.Attributes[INDEX_TEXT[(int)INDEX.NAME]].Value = "XIF" + sName + iLastIndex.ToString();
                        iLastIndex++;

                        //now check the columns.
                        for (int iCol = 0; iCol < xChild.ChildNodes.Count; iCol++)
                        {
                            XmlNode xCol = xChild.ChildNodes[iCol];
                            if (xCol.Name.ToUpper() == INDEX_TEXT[(int)INDEX.INDEXCOLUMN].ToUpper())
                            {
                                if (xCol.Attributes[INDEX_TEXT[(int)INDEX.COLUMN]].Value.ToUpper().IndexOf("_IDN") > -1)
                                    xCol.Attributes[INDEX_TEXT[(int)INDEX.COLUMN]].Value = sName + "_Idn";
                            }
                        }
                        continue;
                    }
                }
                catch { }
            }
        }


        /// <summary>
        /// Creates a whitespace node in xmlFile, appended after merged nodes so the saved file
        /// keeps line breaks and indentation.
        /// </summary>
        public XmlNode WhiteSpace(string Space)
		{
			XmlNode xml = xmlFile.CreateNode(XmlNodeType.Whitespace, WHITESPACE, "");
			xml.InnerText = Space;
			return xml;
		}

		/// <summary>
		/// build an XPath to compare elements 
		/// </summary>
		/// <param name="xml"></param>
		/// <returns></returns>
		public string BuildPath(XmlNode xml)
		{
			//build the xpath for the table
			string xPath = (string) xml.Name;
			// The renamed path falls through to the view branch below and picks up its name
			// predicate there.
			if (xPath.ToUpper() == TYPE_TEXT[(int)TYPE.REPLACEVIEW].ToUpper())
				xPath = TYPE_TEXT[(int)TYPE.VIEW];

			if (xPath.ToUpper() == TYPE_TEXT[(int)TYPE.CHANGETABLE].ToUpper())
			{
				//are we a really a table type?
				xPath = TYPE_TEXT[(int)TYPE.TABLE];

				//a table contains columns, primary keys and unqiues
				xPath = xPath + "[@" + PARAMS_TEXT[(int)PARAMS.NAME] + "='" + xml.Attributes[PARAMS_TEXT[(int)PARAMS.NAME]].Value + "']";
				// Returns early so the table branch below, which prefers displayName, does not
				// rewrite this name-based path.
				return xPath;
			}

			if(xPath == COLUMN_TEXT[(int)COLUMN.COLUMN])
			{
				xPath = xPath + "[@" + COLUMN_TEXT[(int)COLUMN.NAME] + "='" + xml.Attributes[COLUMN_TEXT[(int)COLUMN.NAME]].Value + "']";
			}
			else if(xPath == TYPE_TEXT[(int)TYPE.TABLE])
			{
                // Tables are matched by displayName when present. If parentRelation is absent, its
                // null lookup throws and the catch only closes the bracket. Example: displayName
                // "Foo", parentRelation "Bar" gives table[@displayName='Foo' and
                // @parentRelation='Bar']; without parentRelation it gives
                // table[@displayName='Foo'].
                if (xml.Attributes[PARAMS_TEXT[(int)PARAMS.DISPLAYNAME]] != null)
                {
                    try
                    {
                        xPath = xPath + "[@" + PARAMS_TEXT[(int)PARAMS.DISPLAYNAME] + "='" + xml.Attributes[PARAMS_TEXT[(int)PARAMS.DISPLAYNAME]].Value + "'";
                    }
                    catch { }
                    try
                    {
                        xPath = xPath + " and @" + PARAMS_TEXT[(int)PARAMS.PARENTRELATION] + "='" + xml.Attributes[PARAMS_TEXT[(int)PARAMS.PARENTRELATION]].Value + "']";
                    }
                    catch
                    {
                        xPath += "]";
                    }
                }
                else if (xml.Attributes[PARAMS_TEXT[(int)PARAMS.NAME]] != null)
                {
                    try
                    {
                        xPath = xPath + "[@" + PARAMS_TEXT[(int)PARAMS.NAME] + "='" + xml.Attributes[PARAMS_TEXT[(int)PARAMS.NAME]].Value + "']";
                    }
                    catch { }
                }
			}
			else if(xPath == TYPE_TEXT[(int)TYPE.VIEW])
				xPath = xPath + "[@" + PARAMS_TEXT[(int)PARAMS.NAME] + "='" + xml.Attributes[PARAMS_TEXT[(int)PARAMS.NAME]].Value + "']";
			else if(xPath == TYPE_TEXT[(int)TYPE.ADDVALUE])
			{
                xPath = TYPE_TEXT[(int)TYPE.TABLE];
                xPath = xPath + "[@" + PARAMS_TEXT[(int)PARAMS.NAME] + "='" + xml.Attributes[PARAMS_TEXT[(int)PARAMS.NAME]].Value + "']";
            }
            else if (xPath == VALUES_TEXT[(int)VALUES.VALUE])
            {
                xPath = VALUES_TEXT[(int)VALUES.VALUE];
                // A value row without an INPUTFQA attribute throws here, and the exception reaches
                // the caller.
                xPath = xPath + "[@" + VALUES_TEXT[(int)VALUES.INPUTFQA] + "='" + xml.Attributes[VALUES_TEXT[(int)VALUES.INPUTFQA]].Value + "']";
            }

			return xPath;
		}

		/// <summary>
		/// Extends the current document with a file
		/// </summary>
		/// <param name="sFile"></param>
		/// <returns></returns>
		public bool MergeFile(string sFile, bool overwrite)
		{
			// A load failure returns false with the current document untouched. A successful merge
			// changes only the in-memory tree; Save writes it out.
			XmlDocument xmlMerge = new XmlDocument();
			try
			{
				xmlMerge.Load(sFile);
			}
			catch
			{
				return false;
			}
			xmlMerge.PreserveWhitespace = true;
			XmlElement xmlRoot = xmlMerge.DocumentElement;

			return MergeElement(xmlRoot,overwrite);
		}

		/// <summary>
		/// Copies attributes onto dest, then recreates each child as an element of the same name
		/// and recurses. Every child becomes an element, so the source is expected to hold only
		/// elements.
		/// </summary>
		private XmlElement CopyChild(XmlElement dest, XmlNode source)
		{
			for(int i=0;i<source.Attributes.Count;i++)
				dest.SetAttribute(source.Attributes[i].Name, source.Attributes[i].Value);
			
			for(int ic=0; ic<source.ChildNodes.Count;ic++)
			{
				XmlElement newNode = xmlFile.CreateElement(source.ChildNodes[ic].Name);
				newNode = CopyChild(newNode,source.ChildNodes[ic]);
				dest.AppendChild(newNode);
			}

			return dest;
		}

        /// <summary>
        /// For a table node, moves its inner values child into the root-level values element of the
        /// current document as a new table entry named after the table. The entry carries the
        /// unique attribute and a copy of the rows, and the values child is removed from mEl.
        /// Non-table nodes, or a document without root-level values, come back unchanged. Any
        /// exception is swallowed and returns mEl, possibly already partly changed.
        /// </summary>
        public XmlNode AddToValues(XmlNode mEl, bool bOverwrite)
        {
            try
            {
                if (mEl.Name.ToUpper() == TYPE_TEXT[(int)TYPE.TABLE].ToUpper())
                {
                    string sTable = TYPE_TEXT[(int)TYPE.TABLE];
                    sTable = sTable + "[@" + PARAMS_TEXT[(int)PARAMS.NAME] + "='" + mEl.Attributes[PARAMS_TEXT[(int)PARAMS.NAME]].Value + "']";

                    //we only want to check Values in the current document
                    XmlNode xmlValue = xmlFile.DocumentElement.SelectSingleNode(VALUES_TEXT[(int)VALUES.VALUES]);
                    // Only a values element that is a direct child of the root counts.
                    if (xmlValue == null)
                    {
                        //nothing to do
                        return mEl;
                    }

                    //if we are overwriting, find the table in values and replace 
                    //it with the new one
                    XmlNode xmlDel = null;
                    // Without overwrite, no existing entry is looked up, so a second entry with
                    // the same table name is appended beside the old one.
                    if (bOverwrite)
                    {
                        xmlDel = xmlValue.SelectSingleNode(sTable);
                    }

                    XmlNode xValue = mEl.SelectSingleNode(VALUES_TEXT[(int)VALUES.VALUES]);
                    if (xValue != null)
                    {
                        XmlElement newTable = xmlFile.CreateElement(TYPE_TEXT[(int)TYPE.TABLE]);
                        newTable.SetAttribute(PARAMS_TEXT[(int)PARAMS.NAME], mEl.Attributes[PARAMS_TEXT[(int)PARAMS.NAME]].Value);
                        // The incoming values element must carry a unique attribute; otherwise
                        // this throws and the catch returns mEl with nothing moved.
                        newTable.SetAttribute(UNIQUEKEY_TEXT[(int)UNIQUEKEY.UNIQUEKEY], xValue.Attributes[UNIQUEKEY_TEXT[(int)UNIQUEKEY.UNIQUEKEY]].Value);
                        newTable = CopyChild(newTable, xValue);

                        if (xmlDel != null)
                            xmlValue.RemoveChild(xmlDel);
                        xmlValue.AppendChild(newTable);
                        xmlValue.AppendChild(WhiteSpace("\r\n"));
                        // Removing the rows means the later import of mEl brings the table
                        // definition without its values child.
                        mEl.RemoveChild(xValue);
                    }
                    else if (xmlDel != null)
                    {
                        // With overwrite and no incoming rows, the existing entry for the table is
                        // deleted.
                        xmlValue.RemoveChild(xmlDel);
                    }
                }
            }
            catch (Exception) { return mEl; }
            return mEl;
        }

		/// <summary>
		/// recurse through the document and merge the given element to the current document
		/// </summary>
		/// <param name="mEl"></param>
		/// <returns></returns>
		public bool MergeElement(XmlElement mEl, bool overwrite)
		{

			//do the merge on this table
			if(mEl.Name.ToUpper() == TYPE_TEXT[(int)TYPE.TABLE].ToUpper())
			{
				string xPath = BuildPath(mEl);
                if (ExtractValues)
                    mEl = (XmlElement)AddToValues(mEl, overwrite);
				XmlNode dest = xmlFile.DocumentElement.SelectSingleNode(xPath);
				if(dest == null)	//import this child
				{
					// ImportNode makes a deep copy owned by xmlFile; the following whitespace
					// keeps the saved layout readable.
					xmlFile.DocumentElement.AppendChild(xmlFile.ImportNode(mEl, true));
					xmlFile.DocumentElement.AppendChild(WhiteSpace("\r\n"));
				}
				else
				{
					if(overwrite)
					{
						// A replaced table moves to the end of the root instead of keeping its old
						// position.
						xmlFile.DocumentElement.RemoveChild(dest);
						xmlFile.DocumentElement.AppendChild(xmlFile.ImportNode(mEl, true));
					}
				}
			}

			try
			{
				for(int iIndex = 0; iIndex < mEl.ChildNodes.Count; iIndex++)
				{
					XmlNode mChild = mEl.ChildNodes[iIndex];
                    string ChildText = mChild.Name.ToUpper();

					//only look at elements
					if (ChildText == TYPE_TEXT[(int)TYPE.TABLE].ToUpper())
					{
                        if (ExtractValues)
                            mChild = AddToValues(mChild, overwrite);

                        #region add a new table
                        //is this a new table?
						string xPath = BuildPath(mChild);
						XmlNode destNode = xmlFile.DocumentElement.SelectSingleNode(xPath);
						if(destNode == null)
						{
							xmlFile.DocumentElement.AppendChild(xmlFile.ImportNode(mChild, true));
							xmlFile.DocumentElement.AppendChild(WhiteSpace("\r\n"));
						}
						else
						{
							if(overwrite)
							{
								xmlFile.DocumentElement.RemoveChild(destNode);
								xmlFile.DocumentElement.AppendChild(xmlFile.ImportNode(mChild, true));
							}
						}
                        #endregion
                    }
                    else if (ChildText == TYPE_TEXT[(int)TYPE.CHANGETABLE].ToUpper())
                    {
                        #region add columns to a table
                        //so we want to find a table, which is why we removed the "Changetable" text.
                        string xPath = BuildPath(mChild);
						XmlNode destNode = xmlFile.DocumentElement.SelectSingleNode(xPath);
						if(destNode != null)
						{
							//now find the insert point for the columns
							XmlNode Insert = FindColumnInsert(destNode);
							
							
							for(int ic=0; ic<mChild.ChildNodes.Count; ic++)
							{
								// Columns that already exist by name are left untouched. A child
								// kind with no case in BuildPath is matched by element name alone,
								// so it is inserted only when the table has no child of that name.
								XmlNode cChild = destNode.SelectSingleNode(BuildPath(mChild.ChildNodes[ic]));
								if(cChild == null)
								{
									// so we care about whitespace
									XmlNode xtemp = xmlFile.ImportNode(mChild.ChildNodes[ic], true);
									destNode.InsertBefore(xtemp, Insert);
									destNode.InsertBefore(WhiteSpace("\r\n\t"), Insert);
								}
							}
						}
                        #endregion
                    }
                    else if (ChildText == TYPE_TEXT[(int)TYPE.REPLACEVIEW].ToUpper())
                    {
                        #region Replace a view
                        string xPath = BuildPath(mChild);
						XmlNode destNode = xmlFile.DocumentElement.SelectSingleNode(xPath);
						if(destNode != null)
							xmlFile.DocumentElement.RemoveChild(destNode);

						// CreateNew renames the ReplaceView copy to a view element; it is appended
						// even when no earlier view existed.
						xmlFile.DocumentElement.AppendChild(CreateNew(mChild,TYPE_TEXT[(int)TYPE.VIEW]));
                        #endregion
                    }
                    else if (ChildText == TYPE_TEXT[(int)TYPE.ADDVALUE].ToUpper())
                    {
                        #region Add Value
                        // Value rows are added to the matching table entry inside the root-level
                        // values element. If that element or entry is missing, nothing happens.
                        // Rows already present by INPUTFQA are kept as they are.
                        XmlNode xmlValue = xmlFile.DocumentElement.SelectSingleNode(VALUES_TEXT[(int)VALUES.VALUES]);
                        if (xmlValue != null)
                        {
                            //find the table for this Fquestion.
                            string xPath = BuildPath(mChild);
                            XmlNode destNode = xmlValue.SelectSingleNode(xPath);
                            if (destNode != null)
                            {
                                //copy the value child into the orginal
                                for (int iChild = 0; iChild < mChild.ChildNodes.Count; iChild++)
                                {
                                    xPath = BuildPath(mChild.ChildNodes[iChild]);
                                    XmlNode valChild = destNode.SelectSingleNode(xPath);
                                    if (valChild == null)
                                    {
                                        XmlNode addNode = xmlFile.ImportNode(mChild.ChildNodes[iChild], true);
                                        destNode.AppendChild(addNode);
                                        destNode.AppendChild(WhiteSpace("\r\n\t"));
                                    }
                                }
                            }
                        }
                        #endregion
                    }
                }
                return true;
			}
			catch(Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Helper function to make a new element from 
		/// </summary>
		/// <param name="xOld"></param>
		/// <returns></returns>
		private XmlNode CreateNew(XmlNode xOld, string Type)
		{
			// Null input or an empty type gives null. Otherwise attributes are copied with an
			// empty namespace and children are imported deep, so only the element name changes.
			if(xOld == null || Type.Length == 0)
				return null;
			XmlElement xNew = xmlFile.CreateElement(Type);
			for(int i=0; i<xOld.Attributes.Count; i++)
				xNew.SetAttribute(xOld.Attributes[i].Name,"",xOld.Attributes[i].Value);

			for(int iChild = 0; iChild < xOld.ChildNodes.Count; iChild++)
				xNew.AppendChild(xmlFile.ImportNode(xOld.ChildNodes[iChild],true));

			return xNew;
		}

		/// <summary>
		/// Create a table and add it to the Element
		/// </summary>
		/// <param name="sName"></param>
		/// <returns></returns>
		public XmlElement CreateTable(string sTable, string sDescription, bool bMetaAdd, bool bEquijoin, string sDisplayName, string sParentRel, string sParent, int iTableType, string sImage, bool bRollupIdentity)
		{
			// Builds an unattached table element: booleans become YES or NO, and the table type
			// becomes its decimal text. Callers attach it with Add.
			XmlElement xmlNew = xmlFile.CreateElement(TYPE_TEXT[(int)TYPE.TABLE]);
			xmlNew.SetAttribute(PARAMS_TEXT[(int)PARAMS.NAME], sTable);
			xmlNew.SetAttribute(PARAMS_TEXT[(int)PARAMS.DESC], sDescription);
			if(bMetaAdd)
				xmlNew.SetAttribute(PARAMS_TEXT[(int)PARAMS.METAADD], YES);
			else
				xmlNew.SetAttribute(PARAMS_TEXT[(int)PARAMS.METAADD], NO);
			if(bEquijoin)
				xmlNew.SetAttribute(PARAMS_TEXT[(int)PARAMS.EQUIJOIN], YES);
			else
				xmlNew.SetAttribute(PARAMS_TEXT[(int)PARAMS.EQUIJOIN], NO);
			xmlNew.SetAttribute(PARAMS_TEXT[(int)PARAMS.DISPLAYNAME], sDisplayName);
			xmlNew.SetAttribute(PARAMS_TEXT[(int)PARAMS.PARENTRELATION], sParentRel);
            xmlNew.SetAttribute(PARAMS_TEXT[(int)PARAMS.PARENT], sParent);
			xmlNew.SetAttribute(PARAMS_TEXT[(int)PARAMS.TABLETYPE], iTableType.ToString());
			xmlNew.SetAttribute(PARAMS_TEXT[(int)PARAMS.IMAGE], sImage);
			if(bRollupIdentity)
				xmlNew.SetAttribute(PARAMS_TEXT[(int)PARAMS.ROLLUPIDENTITY], YES );
			else
				xmlNew.SetAttribute(PARAMS_TEXT[(int)PARAMS.ROLLUPIDENTITY], NO);

			return xmlNew;
		}


		/// <summary>
		/// creates a column and appends it to the given table.
		/// </summary>
		/// <param name="xmlTable"></param>
		/// <param name="sName"></param>
		/// <param name="sType"></param>
		/// <param name="iLen"></param>
		/// <param name="bIdentity"></param>
		/// <param name="bNull"></param>
		/// <returns></returns>
		public void AddColumn(ref XmlElement xmlTable, string sName, string sDisplayName, string sType, int iLen, bool bIdentity, bool bNull, int attributeType = -1)
		{
			//create the columns
			XmlElement xmlCol = xmlFile.CreateElement(COLUMN_TEXT[(int)COLUMN.COLUMN]);
			xmlCol.SetAttribute(COLUMN_TEXT[(int)COLUMN.NAME],sName);
			xmlCol.SetAttribute(COLUMN_TEXT[(int)COLUMN.DISPLAYNAME], sDisplayName);

			string sSQLType = "";
			switch(sType.ToUpper())
			{
				case "CHAR":
					sSQLType = COLUMN_TEXT[(int)COLUMN.CHAR]+"("+iLen.ToString()+")";
					break;
				case "INT":
					sSQLType = COLUMN_TEXT[(int)COLUMN.INT];
					break;
				case "IMAGE":
					sSQLType = COLUMN_TEXT[(int)COLUMN.IMAGE];
					break;
				case "DATETIME":
					sSQLType = COLUMN_TEXT[(int)COLUMN.DATETIME];
					break;
                case "NVARCHAR":
                    sSQLType = COLUMN_TEXT[(int)COLUMN.NVARCHAR] + "(" + iLen.ToString() + ")";
                    break;
                case "VARCHAR":
				default:
					sSQLType = COLUMN_TEXT[(int)COLUMN.VARCHAR]+"("+iLen.ToString()+")";
					break;
			}
			// The literal equals COLUMN_TEXT[(int)COLUMN.TYPE].
			xmlCol.SetAttribute("type",sSQLType);
			if(bIdentity)
				xmlCol.SetAttribute(COLUMN_TEXT[(int)COLUMN.IDENTITY],YES);
			else
				xmlCol.SetAttribute(COLUMN_TEXT[(int)COLUMN.IDENTITY],NO);
			if(bNull)
				xmlCol.SetAttribute(COLUMN_TEXT[(int)COLUMN.NULL],YES);
			else
				xmlCol.SetAttribute(COLUMN_TEXT[(int)COLUMN.NULL],NO);

			if (attributeType != -1)
				xmlCol.SetAttribute(COLUMN_TEXT[(int)COLUMN.ATTRIBUTETABLETYPE], attributeType.ToString());

			xmlTable.AppendChild(xmlCol);

		}
		/// <summary>
		/// Builds the same column element as AddColumn and places it after the child at iPos.
		/// Whitespace nodes count as children for that index. When iPos is past the end, the
		/// reference child is null and InsertAfter puts the column first.
		/// </summary>
		public void AddColumnAt(int iPos, ref XmlNode xmlTable, string sName, string sDisplayName, string sType, int iLen, bool bIdentity, bool bNull, int attributeType = -1)
		{
			//create the columns
			XmlElement xmlCol = xmlFile.CreateElement(COLUMN_TEXT[(int)COLUMN.COLUMN]);
			xmlCol.SetAttribute(COLUMN_TEXT[(int)COLUMN.NAME], sName);
			xmlCol.SetAttribute(COLUMN_TEXT[(int)COLUMN.DISPLAYNAME], sDisplayName);

			string sSQLType = "";
			switch(sType.ToUpper())
			{
				case "CHAR":
					sSQLType = COLUMN_TEXT[(int)COLUMN.CHAR]+"("+iLen.ToString()+")";
					break;
				case "INT":
					sSQLType = COLUMN_TEXT[(int)COLUMN.INT];
					break;
				case "IMAGE":
					sSQLType = COLUMN_TEXT[(int)COLUMN.IMAGE];
					break;
				case "DATETIME":
					sSQLType = COLUMN_TEXT[(int)COLUMN.DATETIME];
					break;
				case "NVARCHAR":
					sSQLType = COLUMN_TEXT[(int)COLUMN.NVARCHAR]+"("+iLen.ToString()+")";
					break;
				case "VARCHAR":
				default:
					sSQLType = COLUMN_TEXT[(int)COLUMN.VARCHAR]+"("+iLen.ToString()+")";
					break;
			}
			xmlCol.SetAttribute(COLUMN_TEXT[(int)COLUMN.TYPE], sSQLType);
			if(bIdentity)
				xmlCol.SetAttribute(COLUMN_TEXT[(int)COLUMN.IDENTITY],YES);
			else
				xmlCol.SetAttribute(COLUMN_TEXT[(int)COLUMN.IDENTITY],NO);
			if(bNull)
				xmlCol.SetAttribute(COLUMN_TEXT[(int)COLUMN.NULL],YES);
			else
				xmlCol.SetAttribute(COLUMN_TEXT[(int)COLUMN.NULL],NO);

            if (attributeType != -1)
                xmlCol.SetAttribute(COLUMN_TEXT[(int)COLUMN.ATTRIBUTETABLETYPE], attributeType.ToString());

			xmlTable.InsertAfter(xmlCol, xmlTable.ChildNodes[iPos]);
		}

		/// <summary>
		/// Adds a primary key to a table
		/// </summary>
		/// <param name="xmlTable"></param>
		/// <param name="sName"></param>
		/// <param name="sColumns"></param>
		/// <returns></returns>
		public void AddPrimaryKey(ref XmlElement xmlTable, string sName, string[] sColumns)
		{
			// A null or empty column list adds no key at all.
			if(sColumns == null || sColumns.Length == 0)
				return;
			//create the element for the key
			XmlElement xmlPK = xmlFile.CreateElement(PRIMARYKEY_TEXT[(int)PRIMARYKEY.PRIMARYKEY]);
			xmlPK.SetAttribute(PRIMARYKEY_TEXT[(int)PRIMARYKEY.NAME],sName);

			//create a new element for each value in sColumns
			for(int iIndex=0; iIndex<sColumns.Length;iIndex++)
			{
				XmlElement xmlCol = xmlFile.CreateElement(PRIMARYKEY_TEXT[(int)PRIMARYKEY.PKCOLUMN]);
				xmlCol.SetAttribute(PRIMARYKEY_TEXT[(int)PRIMARYKEY.COLUMN],sColumns[iIndex]);
				xmlPK.AppendChild(xmlCol);
			}
			xmlTable.AppendChild(xmlPK);
		}

        /// <summary>
        /// Columns pair with sForeignColumns by index, so sForeignColumns must be at least as long
        /// as sColumns. A null or empty sColumns adds nothing.
        /// </summary>
        public void AddForeignKey(ref XmlElement xmlTable, string sName, string sForeignTable, string[] sColumns, string[] sForeignColumns) {
            if (sColumns == null || sColumns.Length == 0)
                return;

            //create the element for the key
            XmlElement xmlKey = xmlFile.CreateElement(FOREIGNKEY_TEXT[(int)FOREIGNKEY.FOREIGNKEY]);
            xmlKey.SetAttribute(FOREIGNKEY_TEXT[(int)FOREIGNKEY.NAME], sName);
            xmlKey.SetAttribute(FOREIGNKEY_TEXT[(int)FOREIGNKEY.FOREIGNTABLE], sForeignTable);

            //create a new element for each value in sColumns
            for(int iIndex=0; iIndex<sColumns.Length;iIndex++) {
                XmlElement xmlCol = xmlFile.CreateElement(FOREIGNKEY_TEXT[(int)FOREIGNKEY.FKCOLUMN]);
                xmlCol.SetAttribute(FOREIGNKEY_TEXT[(int)FOREIGNKEY.COLUMN],sColumns[iIndex]);
                xmlCol.SetAttribute(FOREIGNKEY_TEXT[(int)FOREIGNKEY.FOREIGNCOLUMN], sForeignColumns[iIndex]);
                xmlKey.AppendChild(xmlCol);
            }
            xmlTable.AppendChild(xmlKey);
        }


		/// <summary>
		/// Build a sql statement that adds a column to a table
		/// </summary>
		/// <param name="sTable"></param>
		/// <param name="nod"></param>
		/// <returns></returns>
		public string BuildCreateColumn(string sTable, XmlElement nod)
		{
			// The name, type, identity and null attributes are required here, while default is
			// optional. Example: table T, column X typed "Varchar(20)", identity No, null No,
			// default "a" gives "ALTER TABLE T ADD X Varchar(20)  NOT NULL  DEFAULT 'a' ".
			string sCol = "ALTER TABLE " + sTable + " ADD " + nod.Attributes[COLUMN_TEXT[(int)COLUMN.NAME]].Value + " ";

			//if (Oracle) change datetime to Date, and Image to Long Raw
			if (nod.Attributes[COLUMN_TEXT[(int)COLUMN.TYPE]].Value.ToUpper() == LDDataMartXML.COLUMN.DATETIME.ToString() && LDMS.IsOracle)
				sCol += "Date ";
			else if (nod.Attributes[COLUMN_TEXT[(int)COLUMN.TYPE]].Value.ToUpper() == LDDataMartXML.COLUMN.IMAGE.ToString() && LDMS.IsOracle)
				sCol += "Long Raw ";
			else
				sCol = sCol + nod.Attributes[COLUMN_TEXT[(int)COLUMN.TYPE]].Value + " ";

			if(nod.Attributes[COLUMN_TEXT[(int)COLUMN.IDENTITY]].Value.ToUpper() == YES.ToUpper())
			{
				if(!LDMS.IsOracle)
					sCol += " IDENTITY(1,1) ";
			}
			if(nod.Attributes[COLUMN_TEXT[(int)COLUMN.NULL]].Value == NO)
				sCol += " NOT NULL ";
			else
				sCol += " NULL ";
			try
			{
				// A missing default attribute throws on the null lookup, and the empty catch
				// leaves the clause out.
				string sDef = nod.Attributes[COLUMN_TEXT[(int)COLUMN.DEFAULT]].Value;
				if(sDef != null && sDef.Length > 0)
					sCol = sCol + " DEFAULT '" + sDef + "' ";
			}
			catch{}

			return sCol;
		}

		/// <summary>
		/// Returns null for a non-table element or a table without column children. Keys are not
		/// included; GetPrimary, GetForeign and GetUnique build them as separate statements.
		/// Example: T with A "Int" identity Yes null No, and B "Varchar(10)" null Yes, gives
		/// "CREATE TABLE T( A Int  IDENTITY(1,1)  NOT NULL , B Varchar(10)  NULL )".
		/// </summary>
		public string BuildCreateTable(XmlElement xml)
		{
			if(xml.Name.ToUpper() != TYPE_TEXT[(int)TYPE.TABLE].ToUpper())
				return null;

			string sCol = "CREATE TABLE " + xml.Attributes[PARAMS_TEXT[(int)PARAMS.NAME]].Value + "( ";

			XmlNodeList xmlCols = xml.SelectNodes(COLUMN_TEXT[(int)COLUMN.COLUMN]);
			if(xmlCols == null || xmlCols.Count == 0)
				return null;

			for(int iIndex=0;iIndex<xmlCols.Count;iIndex++)
			{	
				XmlNode nod = (XmlNode)xmlCols.Item(iIndex);
				
				//create the column
				sCol = sCol + nod.Attributes[COLUMN_TEXT[(int)COLUMN.NAME]].Value + " ";
				//if (Oracle) change datetime to Date, and Image to Long Raw
				if (nod.Attributes[COLUMN_TEXT[(int)COLUMN.TYPE]].Value.ToUpper() == LDDataMartXML.COLUMN.DATETIME.ToString() && LDMS.IsOracle)
					sCol += "Date ";
				else if (nod.Attributes[COLUMN_TEXT[(int)COLUMN.TYPE]].Value.ToUpper() == LDDataMartXML.COLUMN.IMAGE.ToString() && LDMS.IsOracle)
					sCol += "Long Raw ";
				else
					sCol = sCol + nod.Attributes[COLUMN_TEXT[(int)COLUMN.TYPE]].Value + " ";
	
				// Each optional part has its own try, so a column missing identity, null or
				// default attributes still gets its name and type.
				try
				{
					if(nod.Attributes[COLUMN_TEXT[(int)COLUMN.IDENTITY]].Value.ToUpper() == YES.ToUpper())
					{
						if(!LDMS.IsOracle)
							sCol += " IDENTITY(1,1) ";
					}
				}
				catch{}
				try
				{
					if(nod.Attributes[COLUMN_TEXT[(int)COLUMN.NULL]].Value == NO)
						sCol += " NOT NULL ";
					else
						sCol += " NULL ";
				}
				catch{}
				try
				{
					string sDef = nod.Attributes[COLUMN_TEXT[(int)COLUMN.DEFAULT]].Value;
					if(sDef != null && sDef.Length > 0)
						sCol = sCol + " DEFAULT " + sDef ;
				}
				catch{}

				//we should only append a comma if there is another column
				if(iIndex < xmlCols.Count-1)
					sCol += ", ";
			}
			return sCol + ")";
		}

        
        
        /// <summary>
        /// Uses only the first primaryKey child. Example: table T with key PK_T on A and B gives
        /// "ALTER TABLE T ADD CONSTRAINT PK_T PRIMARY KEY (A, B)". No key, or a key with no
        /// columns, gives null.
        /// </summary>
        public string GetPrimary(XmlElement xmlTable)
        {
            string sPK = "ALTER TABLE " + xmlTable.Attributes[PARAMS_TEXT[(int)PARAMS.NAME]].Value + " ADD CONSTRAINT ";
            
            //A table either has one primary key, or none.
            XmlNode xmlPK = xmlTable.SelectSingleNode(PRIMARYKEY_TEXT[(int)PRIMARYKEY.PRIMARYKEY]);
            if (xmlPK != null) {
                sPK = sPK + xmlPK.Attributes[PRIMARYKEY_TEXT[(int)PRIMARYKEY.NAME]].Value + " PRIMARY KEY (";
                XmlNodeList xmlCols = xmlPK.SelectNodes(PRIMARYKEY_TEXT[(int)PRIMARYKEY.PKCOLUMN]);
                if (xmlCols != null && xmlCols.Count > 0) {
                    for (int iIndex=0;iIndex<xmlCols.Count;iIndex++) {
                        XmlNode nod = (XmlNode)xmlCols.Item(iIndex);

                        //Add the column to the constraint
                        sPK += nod.Attributes[PRIMARYKEY_TEXT[(int) PRIMARYKEY.COLUMN]].Value;

                        //we should only append a comma if there is another index key
                        if (iIndex < xmlCols.Count-1)
                            sPK += ", ";
                    }
                    sPK += ")";
                }
                else
                    return null;  // No PK columns, no constraint
            }
            else
                return null;  // No primary key, no constraint

            return sPK;
        }

		/// <summary>
		/// Names come in document order, matching the indices of GetForeign's array; null when the
		/// table has no foreign keys.
		/// </summary>
		public string[] GetForeignNames (XmlElement xmlTable) {
			XmlNodeList xmlCons = xmlTable.SelectNodes(FOREIGNKEY_TEXT[(int)FOREIGNKEY.FOREIGNKEY]);
			if (xmlCons != null && xmlCons.Count > 0) 
			{
				string [] names = new string [xmlCons.Count];
				for(int iIndex=0; iIndex<xmlCons.Count; iIndex++)
				{
					XmlNode xmlCon = (XmlNode)xmlCons.Item(iIndex);
					names[iIndex] = xmlCon.Attributes[FOREIGNKEY_TEXT[(int)FOREIGNKEY.NAME]].Value;
				}
				return names;
			}
			else
				return null;
			
		}

		/// <summary>
		/// Builds one statement per foreignKey. Example: FK_T on T referencing U with A paired to X
		/// gives "ALTER TABLE T ADD CONSTRAINT FK_T FOREIGN KEY (A) REFERENCES U( X)". A key with
		/// no column children yields "" at its index, so the array stays aligned with
		/// GetForeignNames.
		/// </summary>
		public string[] GetForeign(XmlElement xmlTable)
		{
            string sConstraint = "ALTER TABLE " + xmlTable.Attributes[PARAMS_TEXT[(int)PARAMS.NAME]].Value + " ADD CONSTRAINT ";

			//All of the constraints are optional
			XmlNodeList xmlCons = xmlTable.SelectNodes(FOREIGNKEY_TEXT[(int)FOREIGNKEY.FOREIGNKEY]);
			if(xmlCons != null && xmlCons.Count > 0)
			{
				string [] constraints = new string[xmlCons.Count];
				for(int iIndex=0; iIndex<xmlCons.Count; iIndex++)
				{
					XmlNode xmlCon = (XmlNode)xmlCons.Item(iIndex);

					constraints[iIndex] = sConstraint + xmlCon.Attributes[FOREIGNKEY_TEXT[(int)FOREIGNKEY.NAME]].Value + " FOREIGN KEY (";
					string sRef = " REFERENCES " + xmlCon.Attributes[FOREIGNKEY_TEXT[(int)FOREIGNKEY.FOREIGNTABLE]].Value + "( ";
				
					XmlNodeList xmlCols = xmlCon.SelectNodes(FOREIGNKEY_TEXT[(int)FOREIGNKEY.FKCOLUMN]);
					if(xmlCols != null && xmlCols.Count > 0)
					{
						for(int i=0;i<xmlCols.Count;i++)
						{
							XmlNode nod = xmlCols.Item(i);
							constraints[iIndex] += nod.Attributes[FOREIGNKEY_TEXT[(int)FOREIGNKEY.COLUMN]].Value;
							sRef += nod.Attributes[FOREIGNKEY_TEXT[(int)FOREIGNKEY.FOREIGNCOLUMN]].Value;					
			
							if(i < xmlCols.Count-1)
							{
								constraints[iIndex] += ", ";
								sRef += ", ";
							}
						}
						constraints[iIndex] += ")" + sRef + ")";
					}
					else
						constraints[iIndex] = "";

				}
				return constraints;
			}
			else
				return null;
		}


		/// <summary>
		/// Builds one statement per unique element. Example: UQ_T on T with columns A and B gives
		/// "ALTER TABLE T ADD CONSTRAINT UQ_T UNIQUE (A, B)". Entries with no columns are "",
		/// keeping indices aligned with GetUniqueNames.
		/// </summary>
		public string[] GetUnique(XmlElement xmlTable)
		{
			string sUnique = "ALTER TABLE " + xmlTable.Attributes[PARAMS_TEXT[(int)PARAMS.NAME]].Value + " ADD CONSTRAINT ";

			//All of the constraints are optional
			XmlNodeList xmlCons = xmlTable.SelectNodes(UNIQUEKEY_TEXT[(int)UNIQUEKEY.UNIQUEKEY]);
			if(xmlCons != null && xmlCons.Count > 0)
			{
				string [] constraints = new string[xmlCons.Count];
				for(int iIndex=0; iIndex<xmlCons.Count; iIndex++)
				{
					XmlNode xmlCon = (XmlNode)xmlCons.Item(iIndex);

					constraints[iIndex] =  sUnique + xmlCon.Attributes[UNIQUEKEY_TEXT[(int)UNIQUEKEY.NAME]].Value + " UNIQUE (";
				
					XmlNodeList xmlCols = xmlCon.SelectNodes(UNIQUEKEY_TEXT[(int)UNIQUEKEY.UNIQUECOLUMN]);
					if(xmlCols != null && xmlCols.Count > 0)
					{
						for(int i=0;i<xmlCols.Count;i++)
						{
							XmlNode nod = xmlCols.Item(i);
							constraints[iIndex] += nod.Attributes[UNIQUEKEY_TEXT[(int)UNIQUEKEY.COLUMN]].Value;
			
							if(i < xmlCols.Count-1)
								constraints[iIndex] += ", ";
						}
						constraints[iIndex] += ")";
					}
					else
						constraints[iIndex] = "";

				}
				return constraints;
			}
			else
				return null;
		}

		/// <summary>
		/// Names come in document order, parallel to GetUnique; null when the table has no unique
		/// constraints.
		/// </summary>
		public string[] GetUniqueNames(XmlElement xmlTable)
		{
			XmlNodeList xmlCons = xmlTable.SelectNodes(UNIQUEKEY_TEXT[(int)UNIQUEKEY.UNIQUEKEY]);
			if(xmlCons != null && xmlCons.Count > 0)
			{
				string [] names = new string [xmlCons.Count];
				for(int iIndex=0; iIndex<xmlCons.Count; iIndex++)
				{
					XmlNode xmlCon = (XmlNode)xmlCons.Item(iIndex);
					names[iIndex] = xmlCon.Attributes[UNIQUEKEY_TEXT[(int)UNIQUEKEY.NAME]].Value;
				}
				return names;
			}
			else
				return null;
		}


		/// <summary>
		/// Takes a table node, and makes a SingleObject.
		/// </summary>
		/// <param name="xmlTable"></param>
		/// <returns></returns>
		public SingleObject GetObjectForTable(XmlElement xmlTable)
		{
			if(xmlTable == null)
				return null;
			string sAdd = "";
			try
			{
				sAdd = xmlTable.Attributes[PARAMS_TEXT[(int)PARAMS.METAADD]].Value;
			}
			catch{}
			// A missing metaAdd leaves sAdd empty, which fails the comparison.
			if(String.Compare(sAdd,YES,true) == 0)
			{
				SingleObject obj = new SingleObject();
				//check for an extention
				string sClass = xmlTable.Attributes[PARAMS_TEXT[(int)PARAMS.PARENTRELATION]].Value;
				string sTable = xmlTable.Attributes[PARAMS_TEXT[(int)PARAMS.DISPLAYNAME]].Value;
				
				if(sClass != null && sClass.Length > 0)
					obj.BNF = sClass + ".";

				obj.BNF += sTable;

				obj.Tablename = xmlTable.Attributes[PARAMS_TEXT[(int)PARAMS.NAME]].Value;
                obj.Bitmap = xmlTable.Attributes[PARAMS_TEXT[(int)PARAMS.IMAGE]].Value;
				XmlNodeList xmlCols = xmlTable.SelectNodes(COLUMN_TEXT[(int)COLUMN.COLUMN]);
				if(xmlCols != null)
				{
					for(int index = 0; index < xmlCols.Count; index++)
					{
						XmlNode nod = xmlCols.Item(index);

						SingleAttribute attr = new SingleAttribute();
						//get the display name, determining validity of db column
						string sDisp = "";
						try
						{
							sDisp = nod.Attributes[COLUMN_TEXT[(int)COLUMN.DISPLAYNAME]].Value;
						}
						catch{}
						// Columns without a display name are skipped entirely.
						if(sDisp != null && sDisp != "")
						{
							attr.BNF = obj.BNF + "." + sDisp;
							attr.Column = nod.Attributes[COLUMN_TEXT[(int)COLUMN.NAME]].Value;

								//find the type
							string sType = nod.Attributes[COLUMN_TEXT[(int)COLUMN.TYPE]].Value.ToUpper();
							// Types are reduced by prefix to VARCHAR, DATETIME, INT or IMAGE;
							// other types such as Char or nvarchar leave attr.Type as it was.
							if (sType.StartsWith(COLUMN_TEXT[(int)COLUMN.VARCHAR].ToUpper()))
								attr.Type = COLUMN_TEXT[(int)COLUMN.VARCHAR].ToUpper();
							else if (sType.StartsWith(COLUMN_TEXT[(int)COLUMN.DATETIME].ToUpper()))
								attr.Type = COLUMN_TEXT[(int)COLUMN.DATETIME].ToUpper();
							else if (sType.StartsWith(COLUMN_TEXT[(int)COLUMN.INT].ToUpper()))
								attr.Type = COLUMN_TEXT[(int)COLUMN.INT].ToUpper();
							else if (sType.StartsWith(COLUMN_TEXT[(int)COLUMN.IMAGE].ToUpper()))
								attr.Type = COLUMN_TEXT[(int)COLUMN.IMAGE].ToUpper();
							//look for primary key
							try
							{
								string sPK = nod.Attributes[COLUMN_TEXT[(int)COLUMN.PK]].Value;
								if(String.Compare(sPK,YES,true) == 0)
									attr.Key = 1;
							}
							catch{}
							//look for FQA display Mask
							try
							{
								string sMask = nod.Attributes[COLUMN_TEXT[(int)COLUMN.DISPLAYMASK]].Value;
								if(sMask != null)
									attr.Mask = sMask;
							}
							catch{}

							attr.Table = obj.Table;
							// One key column marks the whole object as one-to-many.
							if(attr.Key == 1)
								obj.OneToMany = true;

							//add it
							obj.Attributes.Add(attr);
						}
					}
				}
				return obj;
			}
			return null;
		}

		/// <summary>
		/// Builds parameterised SQL for the seed rows in the table's values child. Returns false
		/// when it or its value rows are missing. Column names come from the first row only, and
		/// later rows are read by attribute position, so they must list attributes in the same
		/// order. Example: unique="id", rows id="1" n="a" give "INSERT INTO T( id, n)  VALUES( ?,
		/// ?)" and "UPDATE T SET id = ? , n = ?  WHERE id = ?", with aUpdate[0] = ["1","a","1"] and
		/// aUpdCols = ["id","n","id"].
		/// </summary>
		public bool GetValues(XmlElement xmlTable, ref string[] aKeys, ref string[][] aInsert, ref string[][] aUpdate, ref string sInsert, ref string sUpdate, ref string sSQLCheck, ref string sKey, ref string[] aInsCols, ref string[] aUpdCols)
		{
			//find our parent
			XmlNode mParent = xmlTable.SelectSingleNode(VALUES_TEXT[(int)VALUES.VALUES]);
			if(mParent == null)
				return false;
			XmlNodeList vchildren = mParent.SelectNodes(VALUES_TEXT[(int)VALUES.VALUE]);
			if(vchildren != null && vchildren.Count > 0)
			{
				// The values element must carry a unique attribute; without it this lookup throws.
				sKey = mParent.Attributes[VALUES_TEXT[(int)VALUES.UNIQUE]].Value;
				aKeys = new string[vchildren.Count];
				aInsert = new string[vchildren.Count][];
				aUpdate = new string[vchildren.Count][];
				aInsCols = new string[vchildren[0].Attributes.Count];
				aUpdCols = new string[vchildren[0].Attributes.Count+1];
				sSQLCheck = "SELECT " + sKey + " FROM " + xmlTable.Attributes[PARAMS_TEXT[(int)PARAMS.NAME]].Value + 
					" WHERE " + sKey + " = ?";

				sInsert = "INSERT INTO " + xmlTable.Attributes[PARAMS_TEXT[(int)PARAMS.NAME]].Value + "( ";
				sUpdate = "UPDATE " + xmlTable.Attributes[PARAMS_TEXT[(int)PARAMS.NAME]].Value + " SET ";
				string sQestion = " VALUES(";
				//loop through all the values
				for(int vIndex = 0; vIndex < vchildren.Count; vIndex++)
				{	
					//get the value of unique key
					aKeys[vIndex] = vchildren[vIndex].Attributes[sKey].Value;
					aInsert[vIndex] = new string[vchildren[vIndex].Attributes.Count];
					// The row is sized so the key fits at the first row's attribute count.
					// Example: first row with 2 attributes and this row with 1 gives length 3,
					// with the key at index 2 and index 1 left null.
					aUpdate[vIndex] = new string[Math.Max(vchildren[vIndex].Attributes.Count, vchildren[0].Attributes.Count)+1];
					for(int iIndex = 0; iIndex < vchildren[vIndex].Attributes.Count; iIndex++)
					{
						//build the sql statments for the first one
						if(vIndex == 0)
						{
							aUpdCols[iIndex] = aInsCols[iIndex] = vchildren[vIndex].Attributes[iIndex].Name;
                            

							sInsert += vchildren[vIndex].Attributes[iIndex].Name;
							sQestion += " ?";
							
							sUpdate += vchildren[vIndex].Attributes[iIndex].Name + " = ? ";
							if(iIndex < vchildren[vIndex].Attributes.Count-1)
							{
								sInsert += ", ";
								sQestion += ", ";
								sUpdate += ", ";
							}
						}
						aInsert[vIndex][iIndex] = vchildren[vIndex].Attributes[iIndex].Value;
						aUpdate[vIndex][iIndex] = vchildren[vIndex].Attributes[iIndex].Value;

					}
					//append the where clause to the update statement
					aUpdate[vIndex][vchildren[0].Attributes.Count] = aKeys[vIndex];
				}
				// The last update column is the key, matching the WHERE placeholder that ends
				// sUpdate.
				aUpdCols[aUpdCols.Length-1] = sKey;
				sInsert += ") " + sQestion + ")";
				sUpdate += " WHERE " + sKey + " = ?";
				return true;
			}
			return false;
		}
	}
}
