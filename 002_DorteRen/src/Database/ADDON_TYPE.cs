/*
 * Maps rows of the add-on types table onto ADDON_TYPE objects, and converts ADDON_CONFIG settings
 * to and from XML elements. ADDON_TYPE copies each DataRow column in its own guarded step, so a
 * missing or null column leaves only that property at its default. ADDON_CONFIG writes its fields
 * as attributes and places its Config text either as child XML or as a Data attribute. LoadXML
 * reads those attributes back and stores child XML behind an XML header, which BuildXml strips
 * again on the next write.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace DorteRen.Database
{
    /// <summary>
    /// Holds one add-on type row; the static strings name the table and the columns that the
    /// DataRow constructor reads.
    /// </summary>
    public class ADDON_TYPE
    {
        #region Types Table fields
        /// <summary>
        /// These are static fields rather than constants, so other code can reassign them and the
        /// constructor then reads the new column names.
        /// </summary>
        public static string ADDON_TABLE = "MP_AddOn_Types";
        public static string TYPE_IDN = "MP_AddOn_Types_Idn";
        public static string NAME = "Name";
        public static string ICON = "Icon";
        public static string DLL = "Dll";
        public static string CLASS = "Class";
        public static string PARAMS = "Params";
        public static string ENU = "Enu";
        #endregion

        /// <summary>
        /// Prefers Enu and falls back to Name only when Enu is empty; m_Enu is set only by the
        /// DataRow constructor, so objects built with the default constructor always return Name.
        /// </summary>
        public string LocalName
        {
            get
            {
                if ( m_Enu != "" )
                    return m_Enu;
                else
                    return m_Name;
            }
        }

        /// <summary>
        /// -1 means no ID was loaded; it stays so when the identifier column is missing or cannot
        /// be parsed.
        /// </summary>
        int m_ID = -1;
        public int ID
        {
            get
            {
                return m_ID;
            }
            set
            {
                m_ID = value;
            }
        }

        string m_Name = "";
        public string Name
        {
            get
            {
                return m_Name;
            }
            set
            {
                m_Name = value;
            }
        }

        string m_Icon = "";
        public string Icon
        {
            get
            {
                return m_Icon;
            }
            set
            {
                m_Icon = value;
            }
        }

        string m_Dll = "";
        public string Dll
        {
            get
            {
                return m_Dll;
            }
            set
            {
                m_Dll = value;
            }
        }

        string m_Class = "";
        public string Class
        {
            get
            {
                return m_Class;
            }
            set
            {
                m_Class = value;
            }
        }

        string m_Params = "";
        public string Params
        {
            get
            {
                return m_Params;
            }
            set
            {
                m_Params = value;
            }
        }

        string m_Enu = "";

        #region Constructors
        public ADDON_TYPE()
            : base()
        {
        }
        
        /// <summary>
        /// Each column is read in its own try block, so a missing column, a DBNull value (which
        /// fails the string cast) or a wrong type leaves only that property at its initial value
        /// and never aborts construction.
        /// </summary>
        public ADDON_TYPE ( System.Data.DataRow dr ) 
                            : base()
        {
            try
            {
                this.Class = (string)dr[ADDON_TYPE.CLASS];
            }
            catch
            {}
            try
            {
                this.Dll = (string)dr[ADDON_TYPE.DLL];
            }
            catch
            {}
            try
            {
                this.Icon = (string)dr[ADDON_TYPE.ICON];
            }
            catch
            {}
            try
            {
                // Goes through ToString and Convert.ToInt32 so any numeric column type converts; a
                // DBNull becomes an empty string, the conversion throws and ID stays -1.
                this.ID = Convert.ToInt32(dr[ADDON_TYPE.TYPE_IDN].ToString());
            }
            catch
            {}
            try
            {
                // Name, Params and Enu have trailing whitespace trimmed; Class, Dll and Icon are
                // stored exactly as read.
                this.Name = ((string)dr[ADDON_TYPE.NAME]).TrimEnd();
            }
            catch
            {}
            try
            {
                this.Params = ((string)dr[ADDON_TYPE.PARAMS]).TrimEnd();
            }
            catch
            {}
            try
            {
                this.m_Enu = ((string)dr[ADDON_TYPE.ENU]).TrimEnd();
            }
            catch
            {}
        }
        #endregion
    }

	/// <summary>
	/// One add-on configuration serialised as XML attributes plus a body; LoadXML reads back
	/// neither ID, Type nor RunOrder.
	/// </summary>
	public class ADDON_CONFIG
	{
		#region Types Table fields
        public const string TYPE = "Type";
        private const string ACTIVE = "Active";
        private const string RESTRICTACTIVECTXOPTION = "RestrictActiveCtxOption";
		private const string CONFIG = "Config";
		private const string PRODUCT = "Product";
		private const string NAME = "Name";
		private const string TRUE = "True";
		private const string FALSE = "False";
		/// <summary>
		/// The prefix LoadXML puts in front of child XML; BuildXml recognises it and cuts it off
		/// before assigning InnerXml.
		/// </summary>
		private const string XMLHEADER = "<?xml version=\"1.0\" encoding=\"utf-8\"?>";
		private const string DATA = "Data";
		private const string DESCRIPTION = "Description";
        private const string SYSTEM = "SystemConfig";
		#endregion

        bool m_System = false;
        public bool System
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

        string m_Desc = "";
        public string Description
        {
            get
            {
                return m_Desc;
            }
            set
            {
                m_Desc = value;
            }
        }

        int m_ID = -1;
        public int ID
        {
            get
            {
                return m_ID;
            }
            set
            {
                m_ID = value;
            }
        }

        int m_Type = -1;
        public int Type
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

        bool m_RestrictActiveCtxOption = false;
        public bool RestrictActiveCtxOption
        {
            get
            {
                return m_RestrictActiveCtxOption;
            }
            set
            {
                m_RestrictActiveCtxOption = value;
            }
        }
	
		bool m_Active = false;
		public bool Active
		{
			get
			{
				return m_Active;
			}
			set
			{
				m_Active = value;
			}
		}

		string m_Config = "";
		public string Config
		{
			get
			{
				return m_Config;
			}
			set
			{
				m_Config = value;
			}
		}

		int m_RunOrder = -1;
        public int RunOrder
        {
            get
            {
                return m_RunOrder;
            }
            set
            {
                m_RunOrder = value;
            }
        }

		string m_Product = "";
		public string Product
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

		string m_Name = "";
		public string Name
		{
			get
			{
				return m_Name;
			}
			set
			{
				m_Name = value;
			}
		}

		#region Constructor
		public ADDON_CONFIG() 
                            : base()
		{
		}
		#endregion

		#region Public Methods
        /// <summary>
        /// Store the config into the XML doc.
        /// <config Name="cccc" Active="True/False">xxxxxx<config/>
        /// </summary>

        public System.Xml.XmlElement BuildXml ( System.Xml.XmlElement xml )
        {
            // Flags are written as the literal strings True or False, the exact form LoadXML
            // compares against.
            xml.SetAttribute(TYPE, Type.ToString());
            if ( Active )
                xml.SetAttribute(ACTIVE, TRUE);
            else
                xml.SetAttribute(ACTIVE, FALSE);
            if (RestrictActiveCtxOption)
                xml.SetAttribute(RESTRICTACTIVECTXOPTION, TRUE);
            else
                xml.SetAttribute(RESTRICTACTIVECTXOPTION, FALSE);
            if (this.System)
                xml.SetAttribute(SYSTEM, TRUE);
            else
                xml.SetAttribute(SYSTEM, FALSE);
            xml.SetAttribute(PRODUCT, Product);
            xml.SetAttribute(NAME, Name);
			xml.SetAttribute(DESCRIPTION, Description);
            // With the header, it and the one following character (the space LoadXML adds) are
            // dropped, e.g. "<?xml ...?> <a/>" gives InnerXml "<a/>"; text starting with '<' after
            // trimming becomes child XML as is; anything else goes into the Data attribute.
            if ( Config.StartsWith(XMLHEADER) )
            {
                // Invalid XML after the header is swallowed and leaves the element without
                // children, while an XmlException from the '<' branch below reaches the caller.
                try
                {
                    xml.InnerXml = Config.Substring(XMLHEADER.Length + 1);
                }
                catch
                {}
            }
            else if ( Config.Trim().StartsWith("<") )
                xml.InnerXml = Config;
            else
                xml.SetAttribute(DATA, Config);
            return xml;
        }
		/// <summary>
		/// Same layout as BuildXml but on a new XmlDocument whose root is a Config element, and
		/// here invalid XML after the header throws instead of being ignored.
		/// </summary>
		public System.Xml.XmlDocument BuildXml2 ( )
		{
			System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
			System.Xml.XmlElement xml = doc.CreateElement(CONFIG);
			xml.SetAttribute(TYPE, Type.ToString());
			if ( Active )
				xml.SetAttribute(ACTIVE, TRUE);
			else
				xml.SetAttribute(ACTIVE, FALSE);
			if (RestrictActiveCtxOption)
				xml.SetAttribute(RESTRICTACTIVECTXOPTION, TRUE);
			else
				xml.SetAttribute(RESTRICTACTIVECTXOPTION, FALSE);
			if (this.System)
				xml.SetAttribute(SYSTEM, TRUE);
			else
				xml.SetAttribute(SYSTEM, FALSE);
			xml.SetAttribute(PRODUCT, Product);
			xml.SetAttribute(NAME, Name);
			xml.SetAttribute(DESCRIPTION, Description);
			if ( Config.StartsWith(XMLHEADER) )
				xml.InnerXml = Config.Substring(XMLHEADER.Length + 1);
			else if ( Config.Trim().StartsWith("<") )
				xml.InnerXml = Config;
			else
				xml.SetAttribute(DATA, Config);
			doc.AppendChild(xml);
			return doc;
		}

		/// <summary>
		/// A missing attribute makes the indexer return null, so the Value access throws, is
		/// caught, and the property keeps its previous value. Always returns true.
		/// </summary>
		public bool LoadXML ( System.Xml.XmlNode xml )
		{
			try
			{
				Name = xml.Attributes[NAME].Value;
			}
			catch{}
			try
			{
				Product = xml.Attributes[PRODUCT].Value;
			}
			catch{}
			try
			{
				Description = xml.Attributes[DESCRIPTION].Value;
			}
			catch{}
			try
			{
				Config = "<?xml version=\"1.0\" encoding=\"utf-8\"?> " + xml.InnerXml;
			}
			catch{}
			// True only when the node had no inner XML, since header plus space trims back to the
			// bare header; the value then comes from the Data attribute, e.g. Data="abc" yields
			// Config "<?xml ...?> abc".
			if ( Config.Trim().Length == XMLHEADER.Length )
			{
				try
				{
					Config = xml.Attributes[DATA].Value;
				}
				catch{}
				if ( !Config.Trim().StartsWith(XMLHEADER) )
					Config = "<?xml version=\"1.0\" encoding=\"utf-8\"?> " + Config;
			}
			try 
			{
				// Any value other than exactly True, including another letter case, sets false.
				Active = xml.Attributes[ACTIVE].Value == TRUE ? true : false;
			}
			catch{}
            try
            {
                RestrictActiveCtxOption = xml.Attributes[RESTRICTACTIVECTXOPTION].Value == TRUE ? true : false;
            }
            catch { }
            try
            {
                this.System = xml.Attributes[SYSTEM].Value == TRUE ? true : false;
            }
            catch { }
            return true;
        }
        #endregion
    }
}
