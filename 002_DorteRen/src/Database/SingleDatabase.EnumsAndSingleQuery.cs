/*
 * Declares the enumerations shared by SingleDatabase and a SingleQuery holder for one saved query:
 * its id, owner, type, name, filter and SQL text, plus parallel field and header arrays and arrays
 * of where and sort clauses. A query is filled from a database row, from an XML file whose root is
 * a query element with child elements carrying value attributes, or property by property.
 * LoadFields then replaces the field and header arrays from the QueryFields table for the current
 * ID. Missing or unreadable values are skipped rather than raised, so the defaults set on the
 * private fields remain.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.Xml;
using System.IO;
using System.Data.OleDb;

namespace DorteRen.Database
{
	public partial class SingleDatabase
	{
		// enums begin here
		public enum ATTR_TYPE {CHAR, INT, DATETIME, IMAGE, VARCHAR, NVARCHAR};
		public enum CEENABLED {ALL, ENABLED, DISABLED};
		/// <summary>
		/// Members take the default numbers in declared order, Device_Group 0 through Chassis_Group
		/// 10, so inserting or reordering members shifts every later value.
		/// </summary>
		public enum GROUP_TYPE {Device_Group, Query_Group, Report_Group, Script_Group, Custom_Vulnerability_Group, Patch_Group,
									Column_Set_Group, Product_Group, LDSM_Static_Server_Group, LDSM_Dynamic_Server_Group, Chassis_Group};
		/// <summary>
		/// Each member has an explicit value, so casting UNMODSIZE.VARCHAR to int gives 255
		/// whatever the member order.
		/// </summary>
		public enum UNMODSIZE {VARCHAR = 255, INT = 4, DATETIME = 8, BLOB = 16};
		public enum UNMODCOL {DATASTRING, DATAINT, DATADATE, DATABLOB};
		/// <summary>
		/// COMPLIANT, NONCOMPLIANT and BOTH are aliases: COMPLIANT equals YES (1), NONCOMPLIANT
		/// equals NO (2) and BOTH equals ALL (3), so ToString on such a value may show either name.
		/// </summary>
		public enum SLMCOMPLIANCETYPE {YES = 1, NO = 2, ALL = 3, COMPLIANT = YES, NONCOMPLIANT = NO, BOTH = ALL};

	}

	// class for a database query
	//! Sql query wrapper class.
	/*!
* Class basically provides a wrapper for the objects used when defining Sql queries for LDMGR
* and the MP2K software (Scheduler, Delivery, Reporting)
*/
	public class SingleQuery
	{
		/// <summary>
		/// Element and attribute names that the file constructor and LoadArray read from the XML
		/// file.
		/// </summary>
		private string QUERY = "query";
		private string NAME = "name";
		private string WHERE = "where";
		private string FIELD = "field";
		private string HEADER = "header";
		private string SORT = "sort";
		private string VALUE = "value";

		//! Constructor - Instantiates empty object
		public SingleQuery() {}

		//! Constructor - Instantiates object using passed DataRow object
		public SingleQuery(DataRow dr)
		{
			// Each column is read in its own try, so a missing column or a value of the wrong type
			// skips only that property and leaves its default; for example, ID stays -1.
			try {ID = SolneNix.QuabeRex.QuabeRex.GetInt(dr["Query_Idn"]);} catch{}
			try {User = SolneNix.QuabeRex.QuabeRex.GetInt(dr["ConsoleUser_Idn"]);} catch {}
			try {Type = (QUERY_TYPE)dr["QueryType"];} catch{}
			try {Name = (string) dr["Name"];} catch{}
			try {Filter = (string) dr["Filter"];} catch{}
			try {SQL = (string) dr["QuerySQL"];} catch{}
		}

		//! Constructor - Instantiates object using passed xml file
		public SingleQuery(string sXMLFileName)
		{
			XmlDocument xdoc = new XmlDocument();
			// Load is not guarded, so a missing or malformed file throws out of the constructor.
			// Only a missing query root is tolerated, and it leaves every property at its default.
			xdoc.Load(sXMLFileName);
			XmlNode xRoot = xdoc.SelectSingleNode(QUERY);
			if (xRoot != null)
			{
				// Each list keeps document order, so the nth where element becomes Where[n].
				XmlNodeList xlist = xRoot.SelectNodes(WHERE);
				Where = LoadArray(xlist);
				xlist = xRoot.SelectNodes(SORT);
				Sort = LoadArray(xlist);
				xlist = xRoot.SelectNodes(HEADER);
				Header = LoadArray(xlist);
				xlist = xRoot.SelectNodes(FIELD);
				Field = LoadArray(xlist);

				XmlNode xdNode = xRoot.SelectSingleNode(NAME);
				try
				{
					// A missing name element or value attribute throws here and is caught, so Name
					// stays the empty string.
					Name = xdNode.Attributes[VALUE].Value;
				}
				catch{}
			}
		}

		//! Private method - Gets xml node list and returns array
		private string[] LoadArray(XmlNodeList xlist)
		{
			// The returned array is as long as the node list. A node without a value attribute
			// leaves null in its slot rather than shortening the array.
			if (xlist == null)
				return null;
			string[] ar = new string[xlist.Count];
			for (int i = 0; i < xlist.Count; i++)
			{
				try
				{
					ar[i] = xlist[i].Attributes[VALUE].Value;
				}
				catch{}
			}
			return ar;
		}

		//! Populates the field attributes for the query
		public void LoadFields(SingleDatabase db)
		{
			// The id goes straight into the SQL text, so an unset ID of -1 simply matches no rows.
			string sSql = "SELECT DispName, BNFFields FROM QueryFields WHERE Query_Idn = " + ID.ToString();
			DataTable dt = db.Get_TableValues(sSql);
			if (dt == null)
				return;
			// On a null or empty result the existing Field and Header arrays are kept.
			if (dt.Rows.Count == 0)
				return;

			// Field and Header are rebuilt together and stay aligned by row: Field[i] holds
			// BNFFields and Header[i] holds the DispName of the same row.
			m_sField = new string[dt.Rows.Count];
			m_sHeader = new string[dt.Rows.Count];
			for (int i = 0; i < dt.Rows.Count; i++)
			{
				m_sField[i] = dt.Rows[i]["BNFFields"].ToString();
				m_sHeader[i] = dt.Rows[i]["DispName"].ToString();
			}
		}

		//! Imports binary data from old queries
		public static int ImportOldQuery(string sName, int iUserIdn, byte[] bData)
		{
			int iStatus = SolneNix.QuabeRex.QuabeRex.NOT_EXIST;
			try
			{
				sName = DorteRen.Utility.MPFile.RemoveBadChars(sName);
				FileStream stream = File.Create(sName);
				try
				{
					BinaryWriter writer = new BinaryWriter(stream);
					writer.Write(bData);
					writer.Close();
				}
				finally
				{
					stream.Close();
					File.Delete(sName);
				}
			}
			catch{}
			return iStatus;
		}

		// members
		public string[] Where
		{
			get{return m_sWhere;}
			set{m_sWhere = value;}
		}

		public string WhereStr
		{
			get
			{
				// Joins the where clauses with a space before each one: {"A", "AND B"} gives " A
				// AND B", and null or an empty array gives "".
				if(m_sWhere == null)
					return "";
				string s = "";
				for (int i = 0; i < m_sWhere.Length; i++)
				{
					s += " " + m_sWhere[i];
				}
				return s;
			}
		}

		public string[] Field
		{
			get{return m_sField;}
			set{m_sField = value;}
		}

		public string[] Header
		{
			get{return m_sHeader;}
			set{m_sHeader = value;}
		}

		public string[] Sort
		{
			get{return m_sSort;}
			set{m_sSort = value;}
		}

		public int ID
		{
			get{return m_Idn;}
			set{m_Idn = value;}
		}

		public int User
		{
			get{return m_User;}
			set{m_User = value;}
		}

		public QUERY_TYPE Type
		{
			get{return m_Type;}
			set{m_Type = value;}
		}

		public string Name
		{
			get{return m_Name;}
			set{m_Name = value;}
		}

		public string Filter
		{
			get{return m_Filter;}
			set{m_Filter = value;}
		}

		public string SQL
		{
			get{return m_SQL;}
			set{m_SQL = value;}
		}

		/// <summary>
		/// Defaults used when a constructor does not set a value: -1 for both ids, USER for Type,
		/// empty strings for text and null for the arrays.
		/// </summary>
		private int m_Idn = -1;
		private int m_User = -1;
		private QUERY_TYPE m_Type = QUERY_TYPE.USER;
		private string m_Name = "";
		private string m_Filter = "";
		private string m_SQL = "";
		private string[] m_sWhere = null;
		private string[] m_sField = null;
		private string[] m_sHeader = null;
		private string[] m_sSort = null;

	}
}
