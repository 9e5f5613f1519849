/*
 * Runs a report and renders it as an HTML grid, graph data or an exported Excel, XML or CSV file.
 * Page_Load first calls LoadSessionState, which gathers run parameters from a saved report entry,
 * the request or postback text boxes, and loads the XML definition into xmlFile. BuildData then
 * builds SQL by splicing extra SELECT, FROM, WHERE and ORDER BY fragments into generated queries,
 * or gets the table from a report class loaded from a DLL. BindData or the postback branch binds
 * that table with child detail rows on "Vulnerability ID". The SQL builders read and rewrite
 * shared m_ fields, so call order matters.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Specialized;
using System.Configuration;
using SolneNix.QuabeRex;
using System.Web;
using System.Web.UI;
using System.Drawing;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DorteRen.Database;
using DorteRen.Web;
using SolneNix.Utility;
using DorteRen.Utility;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;

namespace DorteRen.ERP
{
	/// <summary>
	/// Summary description for Report_Run.
	/// </summary>
	public class Report_RunPatch : SQLSaveStatePage
	{
		#region Members
		/// <summary>
		/// Layout chosen from the outputFormat value, with any unrecognised text falling back to
		/// TOTALS. TOTALS removes grid lines and, when the report sets AddTotals, makes
		/// BuildColumns add hidden per-sort-column count columns; GRID enables column sorting
		/// unless the run is scheduled.
		/// </summary>
		private enum OUTPUT_FORMAT
		{
			TOTALS
				,GRID
		};
		/// <summary>
		/// Output medium chosen from the outputType value, with unrecognised text falling back to
		/// HTML. For EXCEL, XML and CSV, BindData saves the data set under the report file
		/// directory and writes a page holding only a download link; HTML binds the grid.
		/// </summary>
		public enum OUTPUT_TYPE
		{
			HTML
				,XML
				,CSV
				,EXCEL
		}	

		#region Output Members
		/// <summary>
		/// Field expressions for the main query, taken from the first Detail block in drill-down
		/// mode or from the report itself. LoadSessionState guarantees at least one element, and
		/// BuildManagers prepends the manager attribute.
		/// </summary>
		private SolneNix.Utility.FieldElement[] m_aFields;
		/// <summary>
		/// Sort field list. LoadSessionState replaces null with a single empty string and sets
		/// m_iSortCols to 0 in that case, otherwise to the array length.
		/// </summary>
		private string[] m_aSort;
		/// <summary>
		/// Column headers. In the DLL path they rename the returned columns only when the counts
		/// match exactly; in the graph path they name every formatted column.
		/// </summary>
		private List<ColumnElement> m_aHeaders;
		private string[] m_aGroup;
		/// <summary>
		/// When not null, its length is the number of leading result columns that GetFormattedData
		/// copies unformatted and AddColumns skips. BuildSQL2 clears it when the report sets
		/// NoBUAdd.
		/// </summary>
		private string[] m_aHeadersAdd;
		/// <summary>
		/// Count of leading result columns that act as sort or grouping columns. It starts from
		/// m_aSort. It grows in BuildSQL2 by the number of ORDER BY items in the last extra
		/// fragment, and in BuildManagers by one. It shrinks by one when the delete column sits
		/// among them. Totals, duplicate removal, header templates and the CREATE TABLE text all
		/// index by it.
		/// </summary>
		private int m_iSortCols;
		/// <summary>
		/// Column count after the delete column is removed and before any totals columns are
		/// appended; totals for sort column i are expected at index i plus this count.
		/// </summary>
		private int m_iBeforeCountsColCount;
		/// <summary>
		/// Suffix for count columns: sort column "Owner" gets its count in "OwnerTotals".
		/// </summary>
		public const string TOTALS_NAME = "Totals";
		/// <summary>
		/// Two-row mask table from the report's FieldTypes. Row 0 holds the display mask and row 1
		/// the type name (INT, DATE, DATETIME), indexed by the position of the formatted column.
		/// </summary>
		private string[,] m_aMasks;
		/// <summary>
		/// Per-field modifier text. Each non-empty entry becomes a ColumnRepl that rewrites the
		/// ORDER BY and SELECT parts in BuildSQL2. Defaults to a single empty string.
		/// </summary>
		private string[] m_aFieldMod;
		#endregion
		#region Where Members
		/// <summary>
		/// Readable where clause for the main query. In drill-down mode it is the Detail where text
		/// plus the quoted detail value, and the number filter is ANDed onto it.
		/// </summary>
		private string m_sWhere = "";
		/// <summary>
		/// SQL condition decoded from PICKWHERE, set only when the report defines PickAttrs.
		/// LoadChildData inserts it after WHERE, and BuildSubTables puts it into row links.
		/// </summary>
		private string m_PickWhere = "";
		#endregion
		#region Text Members
		private string m_sReportTitle = "";
		private string m_sSubReportTitle = "";
		#endregion
		#region Graph Members
		/// <summary>
		/// Comma-separated per-row counts built by CreateCountsTable, such as "3,5" for counts 3
		/// and 5.
		/// </summary>
		public string m_FlashValues = "";
		public string GraphVis = "true";
		/// <summary>
		/// Graph size in pixels; BuildData sets 550 by 400 for graph reports and 0 by 0 otherwise.
		/// </summary>
		public string GraphH = "0";
		public string GraphW = "0";
		/// <summary>
		/// Lines of script assigning labels[i] for each graph row, built by CreateCountsTable.
		/// </summary>
		public string GraphLabelArray = "";
		/// <summary>
		/// Twelve legend image names, filled in Page_Load.
		/// </summary>
		public string[] LegendKey = new string[12];
		/// <summary>
		/// Lines of script assigning links[i] to a drill-down URL per graph row, built in BindData.
		/// </summary>
		public string GraphLinks = "";
		/// <summary>
		/// Raw graph type from Session["GraphType"]. LoadSessionState maps it to FlashGraphType and
		/// Flash3D; unknown values give an empty type and "0".
		/// </summary>
		public string m_GraphType = "";
		public string FlashGraphType = "";
		public string Flash3D = "0";
		#endregion
		#region SQL Members
		/// <summary>
		/// Extra SQL fragments spliced into generated queries. Each may hold several entries
		/// separated by a carriage return, and entry i of the SELECT, FROM, WHERE and ORDER BY
		/// texts belong together: BuildSQL2 makes one copy of the query per entry and unions them.
		/// The Combo set replaces these for combined reports whose first field is a device field.
		/// </summary>
		private string m_sWhereAdd = "";
		private string m_sSelectAdd = "";
		private string m_sFromAdd = "";
		private string m_sOrderbyAdd = "";
		private string m_sWhereComboAdd = "";
		private string m_sSelectComboAdd = "";
		private string m_sFromComboAdd = "";
		private string m_sOrderbyComboAdd = "";
		/// <summary>
		/// Placeholder alias used in WHERE fragments and the table it stands for. BuildSQL2
		/// replaces "alias." with the alias FindAlias finds for that table in the generated SQL.
		/// The second pair works the same way.
		/// </summary>
		private string m_sTableAlias = "";
		private string m_sTableName = "";
		private string m_sTableAlias2 = "";
		private string m_sTableName2 = "";
		/// <summary>
		/// Table name handed to ReplaceTable when a query for another core is rewritten.
		/// </summary>
		private string m_sInExTableName = "";
		#endregion

		/// <summary>
		/// True when Scheduled is "YES". It hides the schedule and save buttons and turns grid
		/// sorting off.
		/// </summary>
		private bool m_bScheduled = false;
		/// <summary>
		/// Base name of the export file without extension; BindData keeps only the file-name part.
		/// </summary>
		private string m_sSaveFileName = "";

		/// <summary>
		/// Loaded report definition. BuildData reads slots 0 to 4 (0 to 3 for counts, 4 for the
		/// main grid), and LoadChildData reads the last slot for the detail query.
		/// </summary>
		private XMLReport xmlFile;
		
		private OUTPUT_TYPE m_eOutputType = OUTPUT_TYPE.HTML;
		private OUTPUT_FORMAT m_eOutputFormat = OUTPUT_FORMAT.TOTALS;
		private string m_sEmails = "";
		private bool m_bShowComputers = false;
		private int m_iReportNum = 1;
		/// <summary>
		/// Include/exclude report number for the DLL path; -1 means not given or not numeric.
		/// </summary>
		private int m_iIncExcReport = -1;
		/// <summary>
		/// Shared wrapper. It is loaded with the language in BuildData and generates SQL when no
		/// per-core connection string is passed. GetFormattedData uses it to format INT and DATE
		/// values after ConClear.
		/// </summary>
		private SolneNix.QuabeRex.DalWrapper idal = new SolneNix.QuabeRex.DalWrapper();
		
		/// <summary>
		/// Connection string from the session. When absent, the read-only connection string is used
		/// and written back to the session.
		/// </summary>
		private String m_ConString = "";
		/// <summary>
		/// Drill-down value. When non-empty, the first Detail block supplies the query, the layout
		/// becomes GRID and DisplayGraph returns false.
		/// </summary>
		private string m_sDetail = "";
		private string m_sCR = "";
		/// <summary>
		/// Comma-separated core server names from CoreServers, read only when the run does not come
		/// from a saved report entry. When set, BuildSQL unions one query per core and graph
		/// queries sum MPCOUNT.
		/// </summary>
		private string m_sMultiCore = "";
		/// <summary>
		/// Selected values, URL-decoded in LoadSessionState and passed to the DLL report when no
		/// include/exclude number is set.
		/// </summary>
		private string m_SelectedValues = "";
		private bool m_bOneComputer = false;	//filter out duplicate computers based on leftmost column
		/// <summary>
		/// Taken from IsERP; picks GetERPSQL over GetSQL in BuildSQL2.
		/// </summary>
		private bool m_bERPReport = true;
		/// <summary>
		/// Both come from the ShowMaxOnly and SpecialSort texts ("TRUE" in any case), and only when
		/// the report sets ShowSpecialSort.
		/// </summary>
		private bool m_bShowMax = false;
		private bool m_bSpecialSort = false;
		/// <summary>
		/// Set by UpdateSpecialSort when the SQL contains a UNION. GetFormattedData then drops the
		/// OrderIdn column, ignoring a missing one.
		/// </summary>
		private bool m_bDeleteOrderIdn = false;
		/// <summary>
		/// Query and error text recorded when a query returns no table and the database reports an
		/// error; BuildData writes it only on the no-data path.
		/// </summary>
		private string m_DBError = "";
		/// <summary>
		/// Table used for combo fragments when the report has no LSIAttrib.
		/// </summary>
		private string m_ACTableName = "";
		private NameValueCollection m_SQL = new NameValueCollection();

		/// <summary>
		/// Master grid; every expandable row uses ChildGrid.ascx as its child template.
		/// </summary>
		protected DorteRen.WebControls.ExpandableGrid Grid;
		protected System.Web.UI.WebControls.Literal ReportTitle;
		protected System.Web.UI.WebControls.Literal ReportSubTitle;
		protected System.Web.UI.WebControls.Button ScheduleMe;
		protected System.Web.UI.WebControls.Literal NoData;
		/// <summary>
		/// Hidden text boxes holding run parameters. LoadSessionState writes them on each request
		/// and reads them back on postback, so they must stay in step with the names read there.
		/// </summary>
		protected System.Web.UI.WebControls.TextBox cr;
		protected System.Web.UI.WebControls.TextBox filename;
		protected System.Web.UI.WebControls.TextBox outputType;
		protected System.Web.UI.WebControls.TextBox outputFormat;
		protected System.Web.UI.WebControls.TextBox Emails;
		protected System.Web.UI.WebControls.TextBox EmailFile;
		protected System.Web.UI.WebControls.TextBox ShowAll;
		protected System.Web.UI.WebControls.TextBox ReportNum;
		protected System.Web.UI.WebControls.TextBox SELECT;
		protected System.Web.UI.WebControls.TextBox FROM;
		protected System.Web.UI.WebControls.TextBox WHERE;
		protected System.Web.UI.WebControls.TextBox ORDERBY;
		protected System.Web.UI.WebControls.TextBox HEADERS;
		protected System.Web.UI.WebControls.TextBox TableAlias;
		protected System.Web.UI.WebControls.TextBox ReportType;
		protected System.Web.UI.WebControls.Button SaveMe;
		protected System.Web.UI.WebControls.TextBox TableName;
		protected System.Web.UI.WebControls.TextBox Query;
		/// <summary>
		/// Per-fragment FROM and WHERE texts joined with carriage returns, emitted as URL-encoded
		/// hidden inputs named Wheres and Froms.
		/// </summary>
		private string m_SubReportWheres = "";
		private string m_SubReportFroms = "";
		protected System.Web.UI.WebControls.TextBox IncReportNum;
		protected System.Web.UI.WebControls.Button ResetFilter;

		protected System.Web.UI.WebControls.TextBox TableAlias2;
		protected System.Web.UI.WebControls.TextBox TableName2;

		/// <summary>
		/// Sort column, direction and row filter, kept in hidden text boxes so they survive
		/// postbacks.
		/// </summary>
		protected System.Web.UI.WebControls.TextBox SortCol;
		protected System.Web.UI.WebControls.TextBox SortDir;
		protected System.Web.UI.WebControls.TextBox Filter;
		/// <summary>
		/// Data set bound to the grid, holding the master table and the detail table.
		/// </summary>
		private System.Data.DataSet m_Ds = null;
		/// <summary>
		/// Master table produced by BuildData; null when BuildData got no table.
		/// </summary>
		private System.Data.DataTable m_Dt = null;
		private System.Data.DataView m_Dv = null;
		protected System.Web.UI.WebControls.Button CreateGroup;
		/// <summary>
		/// Receives the ComputerIdns output for the query GetFormattedData runs; CreateGroup_Click
		/// posts it.
		/// </summary>
		protected System.Web.UI.WebControls.TextBox Computers;
		protected System.Web.UI.WebControls.TextBox StartDate;
		protected System.Web.UI.WebControls.TextBox EndDate;
		protected System.Web.UI.WebControls.TextBox NumberOp;
		protected System.Web.UI.WebControls.TextBox NumberVal;
		protected System.Web.UI.WebControls.TextBox SpecialSort;
		protected System.Web.UI.WebControls.TextBox ShowMaxOnly;
		protected System.Web.UI.WebControls.Literal DateRun;
		protected System.Web.UI.WebControls.TextBox SELECTCOMBO;
		protected System.Web.UI.WebControls.TextBox FROMCOMBO;
		protected System.Web.UI.WebControls.TextBox WHERECOMBO;
		protected System.Web.UI.WebControls.TextBox ORDERBYCOMBO;
		protected System.Web.UI.WebControls.TextBox ACTableName;
		protected System.Web.UI.WebControls.TextBox txtSelectedValues;
		protected System.Web.UI.WebControls.TextBox InExTablename;
		protected System.Web.UI.WebControls.TextBox PickWhere;
		protected System.Web.UI.WebControls.TextBox Manager;
		protected System.Web.UI.WebControls.Literal SQLText;
		protected System.Web.UI.WebControls.Literal OrgsRun;
		protected Literal FirstCount;
		protected Literal SecondCount;
		protected Literal ThirdCount;
		protected Literal FourthCount;
		protected Literal Wheres;
		protected Literal Froms;
		/// <summary>
		/// Logo value from the first report slot, read by the page markup.
		/// </summary>
		protected string Logo = "";
		private bool m_bNoAddExtraHeaders = false; //don't add the headers to 0 all the time
		#endregion

		#region Properties
		/// <summary>
		/// Returns false when SortDir holds exactly "ASC" and true for any other text, including
		/// empty.
		/// </summary>
		public bool ASC
		{
			get
			{
				if (SortDir.Text == "ASC")
					return false;
				else
					return true;
			}
		}
		public string SortColumn
		{
			get
			{
				return SortCol.Text;
			}
			set
			{
				SortCol.Text = value;
			}
		}
		public string SortDirection
		{
			get
			{
				return SortDir.Text;
			}
			set
			{
				SortDir.Text = value;
			}

		}
		public string FilterView
		{
			get
			{
				return Filter.Text;
			}
			set
			{
				Filter.Text = value;
			}
		}
		public System.Data.DataTable Dt
		{
			get
			{
				return m_Dt;
			}
		}
		public System.Data.DataView Dv
		{
			get
			{
				return m_Dv;
			}
			set
			{
				m_Dv = value;
			}
		}

		/// <summary>
		/// True only for HTML GRID output that is neither a graph nor scheduled.
		/// </summary>
		public bool DisplayHeaderStuff
		{
			get
			{
				if (!DisplayGraph()
					&&
					m_eOutputType == OUTPUT_TYPE.HTML
					&
					m_eOutputFormat == OUTPUT_FORMAT.GRID
					&&
					!m_bScheduled)
					return true;
				else
					return false;
			}
		}

		/// <summary>
		/// BuildData sets it before the count queries and does not clear it before building the
		/// slot 4 query, so that query also skips the added SELECT and ORDER BY fragments.
		/// </summary>
		private bool m_bNoAddBUSelect = false; //don't add BU Select for scripts that are additive 
		#endregion

		/// <summary>
		/// Rebuilds the report on every request, postbacks included. LoadSessionState must run
		/// before BuildData because BuildData reads xmlFile and the parsed parameters. A first
		/// request binds through BindData, which also handles graph and file output. A postback
		/// rebinds master and detail so sort and filter events can operate on the grid.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			Grid.ItemStyle.BorderColor = System.Drawing.Color.Transparent;
			Grid.HeaderStyle.BackColor = System.Drawing.Color.Transparent;
			// Twelve entries, index 0 to 11, matching the 0 to 11 cycle counted in
			// CreateCountsTable.
			LegendKey[0] = "key_dkred.gif";
			LegendKey[1] = "key_salmon.gif";
			LegendKey[2] = "key_green.gif";
			LegendKey[3] = "key_purple.gif";
			LegendKey[4] = "key_blue.gif";
			LegendKey[5] = "key_ltblue.gif";
			LegendKey[6] = "key_ltpruple.gif";
			LegendKey[7] = "key_skyblue.gif";
			LegendKey[8] = "key_ltgreen.gif";
			LegendKey[9] = "key_yellowgreen.gif";
			LegendKey[10] = "key_yellow.gif";
			LegendKey[11] = "key_orange.gif";

			//Put user code to initialize the page here
			ResetFilter.Command+=new CommandEventHandler(Reset_Command);

			LoadSessionState();

			BuildData();
			DateRun.Text = DateTime.Now.ToShortDateString();
			m_Dv = new DataView(m_Dt);

			if (!IsPostBack)
			{
				BindData("");
			}
			else
			{
				m_Ds = new DataSet();
				m_Ds.Tables.Add(m_Dt);
				// A null detail result is replaced by an empty table so index 1 exists; the
				// missing column in that table then skips the relation.
				m_Ds.Tables.Add(LoadChildData() ?? new DataTable());

				DataColumn parentColumn = m_Ds.Tables[0].Columns["Vulnerability ID"];
				DataColumn childColumn = m_Ds.Tables[1].Columns["Vulnerability ID"];
				if(parentColumn!=null && childColumn!=null)
				{
					// The last argument turns off constraints, so child rows whose Vulnerability
					// ID has no parent row are kept instead of raising an error.
					DataRelation relation = new DataRelation("MasterChild", parentColumn, childColumn, false);
					m_Ds.Relations.Add(relation);
				}

				Grid.DataSource = m_Ds;
				Grid.DataBind();
			}
			// Recreated after binding so sort and filter handlers start from an unfiltered view of
			// m_Dt.
			m_Dv = new DataView(m_Dt);

			// Attached after binding, so a CreateGroup click posts the Computers value computed
			// above.
			CreateGroup.Click += new EventHandler(CreateGroup_Click);
		}
		#region idal handling
		/// <summary>
		/// Loads the shared wrapper's language using the session connection string.
		/// </summary>
		private void LoadDal(ref SolneNix.QuabeRex.DalWrapper dal)
		{
			LoadDal(ref dal, (String)Session["connectString"]);
		}
		private void LoadDal(ref SolneNix.QuabeRex.DalWrapper dal, String sConString)
		{
			dal.LoadLanguage(sConString, "ENU"); 
		}
		#endregion
	
		/// <summary>
		/// Every row's child section uses the same user control.
		/// </summary>
		private void Grid_TemplateSelection(object sender, DorteRen.WebControls.ExpandableGridTemplateSelectionEventArgs e)
		{
			e.TemplateFilename= "ChildGrid.ascx";
		}

		/// <summary>
		/// Builds and runs the detail query from the last report slot for all master rows at once.
		/// It drops the per-item placeholder condition and prepends A2.Vul_ID to the select, with
		/// DISTINCT when the database Version is 15 or more and there is no GROUP BY. It then
		/// inserts the pick condition, adds A2.Vul_ID to GROUP BY and applies the department
		/// fragments. Columns are renamed from the right: with 5 columns and 3 headers, columns 2
		/// to 4 take the header names, column 0 becomes "Vulnerability ID" and column 1 "Level 2".
		/// </summary>
		private System.Data.DataTable LoadChildData()
		{
			string sSQL = "";
			int iLast = xmlFile.Count - 1;	//detail is stored in last
			sSQL = xmlFile[iLast].Where.Replace("AND A2.Vul_ID = '<COMPUTER>'", "");
			string sPickWhere = m_PickWhere;
			// Halves doubled quotes, then restores empty literals that halving broke at the start
			// of a list: "('," and "(')" become "(''," and "('')". LoadSessionState applies the
			// same repair to the WHERE fragment.
			sPickWhere = sPickWhere.Replace("''", "'").Replace("(',", "('',").Replace("(')", "('')");

			SingleDatabase db = new SingleDatabase((string)Session["connectString"]);

			if(
				(int)db.Version >= 15 
				&& 
				sSQL.IndexOf("GROUP BY") < 0)
				sSQL = sSQL.Replace("SELECT ","SELECT DISTINCT A2.Vul_ID, ");
			else
				sSQL = sSQL.Replace("SELECT ","SELECT A2.Vul_ID, ");

			if(sPickWhere!=null && sPickWhere.Length>0)
				sSQL = sSQL.Replace("WHERE ", " WHERE " + sPickWhere + " AND ");
			int iGroupBy = sSQL.IndexOf("GROUP BY");
			if(iGroupBy>0)
			{
				// Example: "... GROUP BY A2.Name" becomes "... GROUP BY A2.Vul_ID, A2.Name".
				sSQL = sSQL.Substring(0,iGroupBy) + "GROUP BY A2.Vul_ID, " + sSQL.Substring(iGroupBy + "GROUP BY ".Length);
			}
			//add the dept stuff
			sSQL = BuildDeptSQL(sSQL);
			System.Data.DataTable dt = db.Get_TableValues(sSQL);
			// The query may return null; callers substitute an empty table.
			if (dt != null)
			{
				List<SolneNix.Utility.ColumnElement> ce = xmlFile[iLast].ColumnHdr;
				if (ce != null && ce.Count > 0)
				{
					for(int i = 0;i<ce.Count;i++)
					{
						// Header names go onto the last ce.Count columns, since the prepended
						// Vul_ID and any extra columns come first.
						dt.Columns[dt.Columns.Count-ce.Count + i].ColumnName = ce[i].Name;
					}
					if(dt.Columns.Count > ce.Count)
					{
						for(int i = 0;i<dt.Columns.Count-ce.Count;i++)
						{
							if(i==0)
								dt.Columns[i].ColumnName = "Vulnerability ID";
							else
								dt.Columns[i].ColumnName = "Level " + (i+1).ToString();
						}
					}
				}
			}
			return dt;
		}
		/// <summary>
		/// Applies department FROM/WHERE fragments and does nothing unless both are set. Each
		/// carriage-return-separated FROM entry makes one copy of the query. The entry replaces "
		/// FROM " before the table list, and the matching WHERE entry replaces " WHERE " and is
		/// ANDed with the old condition, so fragments carry their own keywords. Copies lose their
		/// ORDER BY, are parenthesised and joined with UNION, and the last copy's ORDER BY goes at
		/// the end. Example: "SELECT a FROM T A0 WHERE x=1" with " FROM U AZ" and " WHERE AX.k =
		/// AZ.k" gives "(SELECT a FROM U AZ, T A0 WHERE A0.k = AZ.k AND x=1) ".
		/// </summary>
		private string BuildDeptSQL(string sql)
		{
			if(m_sWhereAdd==null || m_sWhereAdd.Length==0 || m_sFromAdd==null || m_sFromAdd.Length == 0)
				return sql;

			string[] sFrom = m_sFromAdd.Split("\r".ToCharArray());
			// AX. aliases in the fragment become A0.; there must be at least as many WHERE entries
			// as FROM entries.
			string[] sWhere = m_sWhereAdd.Replace("AX.","A0.").Split("\r".ToCharArray());

			string[] sWhole = new string[sFrom.Length];

			for(int i= 0;i<sWhole.Length;i++)
				sWhole[i] = sql;

			string sOrder = "";
			string sTotal = "";
			for(int i=0;i<sWhole.Length;i++)
			{
				int select = sWhole[i].IndexOf(" FROM ");
				int where = sWhole[i].IndexOf(" WHERE ");
				// Throws if the query lacks " FROM " or " WHERE ", since the split points come
				// from IndexOf.
				sWhole[i] = sWhole[i].Substring(0, select) + sFrom[i] + ", " + sWhole[i].Substring(select + " FROM ".Length, where - (select + " FROM ".Length)) +  sWhere[i] + " AND " + sWhole[i].Substring(where + " WHERE ".Length);
				if(sWhole[i].IndexOf("ORDER BY")>0)
				{
					if(i==sWhole.Length-1)
						sOrder = sWhole[i].Substring(sWhole[i].IndexOf("ORDER BY"));
					// The -1 also removes the space before ORDER BY.
					sWhole[i] = sWhole[i].Substring(0,sWhole[i].IndexOf("ORDER BY")-1);
				}
				sTotal += "(" + sWhole[i] + ")";
				if(i < sWhole.Length-1)
					sTotal += " UNION ";
			}
			sTotal += " " + sOrder;
			return sTotal;
		}
		/// <summary>
		/// Returns the text after the first dot up to the next space or comma, whichever comes
		/// first: "SELECT A0.DeviceName, SUM(x) FROM ..." gives "DeviceName". With no dot it
		/// returns an empty string.
		/// </summary>
		private string GetFirstCol(string sSQL)
		{
			//find the first .
			string s = "";
			int i = sSQL.IndexOf(".");
			if(i>-1)
			{
				i++;
				//find first comma
				int iFirstComma = sSQL.IndexOf(",",i);
				int iFirstSpace = sSQL.IndexOf(" ",i);
				if(iFirstComma>-1 && iFirstComma < iFirstSpace)
					iFirstSpace = iFirstComma;
				s = sSQL.Substring(i, iFirstSpace-i);
			}
			return s;
		}
		/// <summary>
		/// Builds and runs the report queries and leaves the result in m_Dt. Without a DLLName,
		/// slots 0 to 3 of the definition each yield a single count through FixBUCount on the
		/// read-only connection, and slot 4 is the main query formatted by GetFormattedData. With a
		/// DLLName, a BaseWebReport subclass from the bin folder returns the table. Either way, an
		/// empty result shows the no-data text; otherwise the delete column is removed and grid
		/// columns are built.
		/// </summary>
		private void BuildData()
		{
			LoadDal(ref idal);

			System.Data.DataTable dt;
			string sSQL = "";
			m_DBError = "";

			// When slot 0 is null the comparison is false, so the DLL branch runs.
			if(xmlFile[0]?.DLLName.Length==0 )
			{
				DorteRen.Database.SingleDatabase db = new DorteRen.Database.SingleDatabase(QuabeRex.GetReadonlyConString);
				// A single field whose value is Count, used for the four count queries.
				SolneNix.Utility.FieldElement[] sFields = new SolneNix.Utility.FieldElement[1];
				sFields[0] = new FieldElement();
				sFields[0].Value = "Count";
				m_bNoAddBUSelect = true;	//don't add BU column when doing this count
				if(xmlFile[0]!=null)
				{
					// Must come after m_bNoAddBUSelect is set, because BuildSQL2 reads that flag.
					sSQL=BuildSQL(xmlFile[0].Where,null,null,sFields, 0);
					sSQL=FixBUCount(sSQL);
					FirstCount.Text=(db.Get_SingleValue(sSQL));
				}
				if(xmlFile[1]!=null)
				{
					sSQL=BuildSQL(xmlFile[1].Where,null,null,sFields, 0);
					sSQL=FixBUCount(sSQL);
					SecondCount.Text=(db.Get_SingleValue(sSQL));
				}
				if(xmlFile[2]!=null)
				{
					sSQL=BuildSQL(xmlFile[2].Where,null,null,sFields, 0);
					sSQL=FixBUCount(sSQL);
					ThirdCount.Text=(db.Get_SingleValue(sSQL));
				}
				if(xmlFile[3]!=null)
				{
					sSQL=BuildSQL(xmlFile[3].Where,null,null,sFields, 0);
					sSQL=FixBUCount(sSQL);
					FourthCount.Text=(db.Get_SingleValue(sSQL));
				}
				if(xmlFile[4]!=null)
				{
					sSQL = BuildSQL(xmlFile[4].Where, m_aSort,m_aGroup,m_aFields, 0);
					// Masks for slot 4 columns; they need an entry for each formatted column.
					m_aMasks = xmlFile[4].FieldTypes;
				}
				idal.ConClear(); //turn off connection to DAL
				if(DisplayGraph())
				{
					if (m_sMultiCore.Length>0)
					{
						if (sSQL.IndexOf(" ORDER BY ") > 0)
							sSQL = sSQL.Substring(0, sSQL.IndexOf(" ORDER BY"));
						string sFirstCol = GetFirstCol(sSQL);
						// Sums the per-core MPCOUNT values by the first selected column. With
						// first column DeviceName, the query becomes "SELECT DeviceName,
						// SUM(MPCOUNT) FROM (...) AS TEST GROUP BY DeviceName ORDER BY
						// DeviceName", after the inner ORDER BY is cut.
						sSQL = "SELECT " + sFirstCol + ", SUM(MPCOUNT) FROM (" + sSQL + ") AS TEST GROUP BY " + sFirstCol + " ORDER BY " + sFirstCol;
					}
					// Graph data uses no leading unformatted columns, so every column is named
					// from m_aHeaders and masked.
					dt = GetFormattedData(sSQL,m_aMasks,null,m_aSort,m_aHeaders);
					GraphW = "550";
					GraphH = "400";
				}
				else
				{
					// Non-graph output takes sort and header info from slot 4 itself.
					dt = GetFormattedData(sSQL,m_aMasks,m_aHeadersAdd, xmlFile[4]?.Sort, xmlFile[4]?.ColumnHdr);
					GraphW = "0";
					GraphH = "0";
				}
			}
			else
			{
				//its a dll
				string sPath = Context.Request.Url.AbsolutePath;
				sPath = sPath.Substring(0, sPath.LastIndexOf("/"));
				// Resolves the bin folder from the page's directory. For a page path such as
				// "/app/ERP/Report_RunPatch.aspx", the directory "/app/ERP" becomes
				// "/app/ERP/bin/" when it is the application root or "/Report_Wrapper", and
				// "/app/bin/" otherwise.
				if (sPath == "/Report_Wrapper" || sPath == Request.ApplicationPath)
					sPath += "/bin/";
				else
					sPath = sPath.Substring(0, sPath.LastIndexOf("/")) + "/bin/";

				sPath = Server.MapPath(sPath + xmlFile[0]?.DLLName + ".dll");

				Assembly a = System.Reflection.Assembly.LoadFile(sPath);
				Type t = a.GetType(xmlFile[0]?.DLLClass);
				// The cast throws unless the named class derives from BaseWebReport.
				DorteRen.Web.BaseWebReport pp = (DorteRen.Web.BaseWebReport)Activator.CreateInstance(t);
				pp.ShowComputers = m_bShowComputers;
				if(
					(bool)xmlFile[0]?.ShowDate
					)
				{
					// Convert.ToDateTime throws on text it cannot parse, so date reports need both
					// boxes filled.
					pp.StartDate = Convert.ToDateTime(StartDate.Text);
					pp.EndDate = Convert.ToDateTime(EndDate.Text);
				}
				pp.ShowGrid = m_eOutputFormat == OUTPUT_FORMAT.GRID;
				// The include/exclude number takes precedence over selected values, which take
				// precedence over the plain call.
				if (m_iIncExcReport > -1)
					dt = pp.GetDataTable(xmlFile, m_iIncExcReport);
				else if (m_SelectedValues != null && m_SelectedValues.Length>0)
					dt = pp.GetDataTable(xmlFile, m_SelectedValues);
				else
					dt = pp.GetDataTable(xmlFile);
				// Renames columns only when the header count equals the column count exactly.
				if (m_aHeaders != null && dt != null && m_aHeaders.Count == dt.Columns.Count)
				{
					for (int i =0;i<m_aHeaders.Count;i++)
						dt.Columns[i].ColumnName = m_aHeaders[i].Name;
				}
			}


			if (dt == null || dt.Rows.Count == 0)
			{
				ReportTitle.Text = m_sReportTitle;
				ReportSubTitle.Text = m_sSubReportTitle;
				NoData.Visible = true;
				NoData.Text = Resources.WebResources.NoDataReturned;
				// Graph and scheduled runs hide the save and schedule buttons whether or not data
				// came back.
				if(m_bScheduled || DisplayGraph())
				{
					ScheduleMe.Visible = false;
					SaveMe.Visible = false;
				}

				if (m_DBError != "")
					Response.Write("DB Error " + m_DBError);
			}
			else
			{
				//remove the delete column
				if (xmlFile[0]?.DeleteCol.Length > 0)
				{
					// If the delete column lies among the sort columns, one fewer sort column
					// remains: with 3 sort columns and the delete column at index 1, m_iSortCols
					// becomes 2.
					for(int i =0;i<m_iSortCols;i++)
					{
						if(dt.Columns[i].ColumnName == xmlFile[0]?.DeleteCol)
						{
							m_iSortCols--;
							break;
						}
					}
					dt.Columns.Remove(xmlFile[0]?.DeleteCol);
				}
				// Captured before BuildColumns and any totals columns, so column loops stop at the
				// report's own columns.
				m_iBeforeCountsColCount = dt.Columns.Count;
				BuildColumns(ref dt);
				ReportTitle.Text = m_sReportTitle;
				ReportSubTitle.Text = m_sSubReportTitle;
				if(m_bScheduled || DisplayGraph())
				{
					ScheduleMe.Visible = false;
					SaveMe.Visible = false;
				}
			}
			m_Dt = dt;
		}
		/// <summary>
		/// Turns a distinct-count query into a count of a derived table: "SELECT COUNT(DISTINCT
		/// A0.Computer_Idn) FROM X WHERE y" becomes "SELECT COUNT(*) FROM (SELECT DISTINCT
		/// A0.Computer_Idn FROM X WHERE y) AS TEST". Text without that prefix is still wrapped.
		/// </summary>
		private string FixBUCount(string sSQL)
		{
			sSQL = sSQL.Replace("SELECT COUNT(DISTINCT A0.Computer_Idn)", "SELECT DISTINCT A0.Computer_Idn");
			sSQL = "SELECT COUNT(*) FROM (" + sSQL + ") AS TEST";
			return sSQL;
		}
		/// <summary>
		/// Keeps only the text from the first COUNT up to ORDER BY: "SELECT '' AS BU, COUNT(*) FROM
		/// T ORDER BY 1" becomes "SELECT COUNT(*) FROM T ". Throws when either word is missing.
		/// </summary>
		private string RemoveBUStuff(string sSQL)
		{
			sSQL = "SELECT " + sSQL.Substring(sSQL.IndexOf("COUNT"));
			sSQL = sSQL.Substring(0, sSQL.IndexOf("ORDER BY"));
			return sSQL;
		}
		/// <summary>
		/// This builds a create table command from a datatable's headers.  This allows us to write to an SQL table
		/// </summary>
		/// <param name="dt">the datatable</param>
		/// <returns>SQL create table command for SQL Server</returns>
		protected override string CreateTableFromTable(ref DataTable dt)
		{
			// Columns run from 0 to m_iBeforeCountsColCount - 1; Int32 maps to INT and any other
			// type to VARCHAR(255). In TOTALS layout with AddTotals, each sort column is followed
			// by its totals column, read at index i + m_iBeforeCountsColCount. Example: A
			// (string), B (int), one sort column and totals on give "CREATE TABLE [Sheet1] ([A]
			// VARCHAR(255) , [ATotals]  INT , [B]  INT )".
			String sTableSQL = "CREATE TABLE ";
			if (dt == null)
				return "";
			// A table without a name is written as Sheet1.
			if (dt.TableName == null || dt.TableName == "")
			{
				sTableSQL = sTableSQL + "[Sheet1] (";
			}
			else
				sTableSQL = sTableSQL + "[" + dt.TableName + "] (";

			for (int i = 0; i < m_iBeforeCountsColCount; i ++)
			{
				sTableSQL = sTableSQL + "[" + dt.Columns[i].ColumnName + "] ";
				switch (dt.Columns[i].DataType.ToString())
				{
					case "System.Int32":
						sTableSQL += " INT ";
						break;
					case "System.String":
					default:
						sTableSQL += " VARCHAR(255) ";
						break;
				}

				//add totals
				if (i < m_iSortCols && (bool)xmlFile[0]?.AddTotals && m_eOutputFormat == OUTPUT_FORMAT.TOTALS)
				{
					// Guards against a doubled separator before the totals column.
					if (!sTableSQL.EndsWith(", "))
						sTableSQL += ", ";
					sTableSQL = sTableSQL + "[" + dt.Columns[i + m_iBeforeCountsColCount].ColumnName + "] ";

					switch (dt.Columns[i + m_iBeforeCountsColCount].DataType.ToString())
					{
						case "System.Int32":
							sTableSQL += " INT ";
							break;
						case "System.String":
						default:
							sTableSQL += " VARCHAR(255) ";
							break;
					}
				}

				if ( i < m_iBeforeCountsColCount - 1)
					sTableSQL += ", ";
			}
			sTableSQL = sTableSQL + ")";
			return sTableSQL;
		}
		/// <summary>
		/// Builds the bound data set and produces the chosen output. The master table is copied in
		/// as Master and the detail table from LoadChildData as Details, related on Vulnerability
		/// ID without constraints. File outputs are saved to the ReportFileLocation setting or the
		/// files folder beneath the page. They are linked through the ReportUrlLocation setting or
		/// the page's own folder plus /files/. A null m_Dt writes only the no-data text.
		/// </summary>
		private void BindData(string sSortCol)
		{
			m_Ds = new DataSet();
			if(m_Dt!=null)
			{
				m_Dt.TableName="Master";
				m_Ds.Tables.Add(m_Dt.Copy());
				System.Data.DataTable dt = LoadChildData();
				if(dt==null)
					dt = new System.Data.DataTable();
				dt.TableName="Details";
				m_Ds.Tables.Add(dt.Copy());
				System.Data.DataColumn parentColumn=m_Ds.Tables[ 0 ].Columns[ "Vulnerability ID" ];
				System.Data.DataColumn childColumn=m_Ds.Tables[ 1 ].Columns[ "Vulnerability ID" ];
				if(parentColumn!=null && childColumn!=null)
				{
					System.Data.DataRelation relation = new System.Data.DataRelation( "MasterChild", parentColumn, childColumn, false);
					m_Ds.Relations.Add( relation );
				}
				string sSaveDirectory="";
				string sURLDirectory="";
				if(ConfigurationManager.AppSettings["ReportUrlLocation"]!=null)
					sURLDirectory=ConfigurationManager.AppSettings["ReportUrlLocation"];
				else
				{
					// Without a configured URL, the current address loses its query string and
					// last path segment and gains "/files/".
					sURLDirectory=Request.Url.AbsoluteUri;
					if(sURLDirectory.IndexOf("?") >=0 ) sURLDirectory=sURLDirectory.Substring(0,sURLDirectory.IndexOf("?")); 
					if(sURLDirectory.IndexOf("/") >=0 ) sURLDirectory=sURLDirectory.Substring(0,sURLDirectory.LastIndexOf("/"));
					sURLDirectory+=@"/files/";
				}
				if(ConfigurationManager.AppSettings["ReportFileLocation"]!=null)
					sSaveDirectory=ConfigurationManager.AppSettings["ReportFileLocation"];
				if(sSaveDirectory==null || sSaveDirectory.Length==0)
					sSaveDirectory=Server.MapPath("files") + @"\"; 
				
				LogFile l = new LogFile(Server.MapPath("files/error.log"));

				// Keeps only the file-name part, so the file is written into the save directory.
				m_sSaveFileName = System.IO.Path.GetFileName(m_sSaveFileName);
				if (DisplayGraph())
				{
					// Called for its effect on GraphLabelArray and m_FlashValues; the returned
					// table is not kept.
					CreateCountsTable("Counts", m_Dt);
					for(int i =0;i<m_Dt.Rows.Count;i++)
					{
						DataRow dr = m_Dt.Rows[i];
						// Adds one script line per graph row, linking to the run page with the
						// report, the row's first column as Detail and the core list, each
						// URL-encoded.
						GraphLinks +=	"links[" + i.ToString() 
										+ "]= \"mp_report_run.aspx?cr=" + HttpUtility.UrlEncode(cr.Text)
										+ "&Detail=" + HttpUtility.UrlEncode(dr[0].ToString())
										+ "&CoreServers=" + HttpUtility.UrlEncode(m_sMultiCore)
										+ "\"\n";
					}
					Grid.DataSource = m_Dt;
					Grid.DataBind();
				}
				else if(m_eOutputType == OUTPUT_TYPE.EXCEL)
				{
					string sFullPath = sSaveDirectory + m_sSaveFileName + ".xls";
					// On success only a link page is sent and the response ends. On failure
					// nothing is written and the grid is left unbound.
					if(SaveAsExcel(sFullPath,m_Ds, m_sReportTitle))
					{
						Response.Write(@"<HTML>
<style type=""text/css"">body				{font-family: Verdana, Arial; font-size:10pt; margin-left:10; margin-top:0}
.success			{color:green; font-weight:bold; font-size:10pt}
.fail				{color:red; font-weight:bold; font-size:10pt}
</style>
<BODY>
Get the <a href=""" + sURLDirectory + m_sSaveFileName + ".xls\">Excel file</a></BODY></HTML>");
						Response.End();
					}
				}
				else if(m_eOutputType == OUTPUT_TYPE.XML)
				{
					string sFullPath = sSaveDirectory + m_sSaveFileName + ".xml";
					if(SaveAsXml(sFullPath,m_Ds))
					{
						Response.Write(@"<HTML>
<style type=""text/css"">body				{font-family: Verdana, Arial; font-size:10pt; margin-left:10; margin-top:0}
.success			{color:green; font-weight:bold; font-size:10pt}
.fail				{color:red; font-weight:bold; font-size:10pt}
</style>
<BODY>
Get the <a href=""" + sURLDirectory + m_sSaveFileName + ".xml\">XML file</a></BODY></HTML>");
						Response.End();
					}
				}
				else if(m_eOutputType == OUTPUT_TYPE.CSV)
				{
					l.Write(LogFile.LOG_TYPE.INFORMATION, "Before save to excel");
					string sFullPath = sSaveDirectory + m_sSaveFileName + ".csv";
					if(SaveAsCSV(sFullPath,m_Ds))
					{
						l.Write( LogFile.LOG_TYPE.INFORMATION, "after save to excel");
						Response.Write(@"<HTML>
<style type=""text/css"">body				{font-family: Verdana, Arial; font-size:10pt; margin-left:10; margin-top:0}
.success			{color:green; font-weight:bold; font-size:10pt}
.fail				{color:red; font-weight:bold; font-size:10pt}
</style>
<BODY>
Get the <a href=""" + sURLDirectory + m_sSaveFileName + ".csv\">CSV file</a></BODY></HTML>");
						l.Write( LogFile.LOG_TYPE.INFORMATION, "after response.write");
						Response.End();
						l.Write( LogFile.LOG_TYPE.INFORMATION, "after response.end");
					}
				}
				else
				{
					// HTML output binds the whole data set so rows can expand to their Details.
					Grid.DataSource = m_Ds;
					Grid.DataBind();
					Grid.AlternatingItemStyle.CssClass = "hilite";
					// TOTALS hides grid lines. GRID allows header sorting except on scheduled
					// runs, which overrides the true set in BuildColumns.
					if(m_eOutputFormat == OUTPUT_FORMAT.TOTALS)
					{
						Grid.GridLines = GridLines.None;
					}
					else
					{
						if(m_bScheduled)
						{
							Grid.AllowSorting=false;
						}
						else
						{
							Grid.AllowSorting=true;
						}
					}
				}
			}
			else
				Response.Write(Resources.WebResources.NoDataReturned);
		}
		/// <summary>
		/// this counts the unique rows and create a table out of them so that we can use it in graphing
		/// </summary>
		/// <param name="name">name for table</param>
		/// <param name="dt">data to count cols of</param>
		/// <returns WRITE="return">datatable with rollup counts</returns>
		private DataTable CreateCountsTable(string name, DataTable dt)
		{
			// Reads column 0 as the label and column 1 as the count of each row, treating a
			// non-integer count as 0, and writes one data row per counted unit. Example: rows
			// ("A", 2) and ("B", 1) give labels "A" and "B", m_FlashValues "2,1" and a new table
			// with rows A, A, B.
			int count = 0;
			DataTable nt = new DataTable(name);
			//Create new table with same columns
			for (int i = 0; i < dt.Columns.Count; i++)
			{
				nt.Columns.Add(dt.Columns[i].ColumnName, dt.Columns[i].DataType);
			}
			//for the column values
			for (int i = 0; i< dt.Rows.Count; i++)
			{
				int iCount = 0;
				string sValue =	dt.Rows[i].ItemArray.GetValue(1).ToString();
				try
				{
					// Any conversion failure leaves iCount at 0, so that row adds no chart rows.
					iCount = Convert.ToInt32(dt.Rows[i].ItemArray.GetValue(1).ToString());
				}catch{}
				GraphLabelArray += "labels[" + i.ToString() + "] = \"" + dt.Rows[i].ItemArray.GetValue(0).ToString() + "\";\n";
				if (m_FlashValues == "")
				{
					m_FlashValues = iCount.ToString();
				}
				else
				{
					m_FlashValues = m_FlashValues + "," + iCount.ToString();
				}
				//set up new data table for chart
				for (int j = 0; j < iCount; j ++)
				{
					DataRow dr = nt.NewRow();
					dr[0] = dt.Rows[i][0];
					nt.Rows.Add(dr);

					count ++;
					if (count > 11)
						count = 0;
				}
			}
			return nt;
		}
		public bool DisplayGraph()
		{
			// Drill-down runs always show a table; otherwise the graph shows only when slot 0 is
			// of type GRAPH.
			if(m_sDetail.Length>0)
			{
				return false;
			}
			else if (xmlFile[0]?.Type == SolneNix.Utility.Report.TYPE.GRAPH)
			{
				return true;
			}
			return false;
		}
		/// <summary>
		/// Merges values from dt into dtKeep when both are sorted on the same key columns. Columns
		/// of dt after the sort and added-header columns are appended to dtKeep. Each dtKeep row is
		/// then compared with dt's current row on the first sort.Length names in headers. A full
		/// match copies the values across and advances dt. A dtKeep key that sorts before dt's also
		/// advances dt, and one that sorts after does not; either way that dtKeep row stays blank.
		/// The merge stops once dt runs out.
		/// </summary>
		private void AddColumns(ref DataTable dtKeep, ref DataTable dt, string[] sort, string[] headers, string[] aHeadersAdd)
		{			
			///////////////////////////////////
			//Load the other Columns
			///////////////////////////////////
			int iKeep = dtKeep.Columns.Count;
			int iDontAdd = sort.GetLength(0);
			if(aHeadersAdd!=null)
				iDontAdd+=aHeadersAdd.Length;
			int i;
			//apend new columns
			for(i = iDontAdd;i < dt.Columns.Count;i++)
			{
				dtKeep.Columns.Add(dt.Columns[i].ColumnName, dt.Columns[i].DataType);
			}
			///////////////////////////////////////
			//Go through the rows to keep
			///////////////////////////////////////
			int iData = 0;
			for(i = 0;i<dtKeep.Rows.Count;i++)
			{
				if(iData >= dt.Rows.Count)
					return;
				////////////////////////////////////
				// Compare the new data to the old data
				////////////////////////////////////
				bool bFound = true;
				for(int j = 0;j<sort.GetLength(0);j++)
				{
					// string.Compare with two strings uses the current culture, so both tables
					// must be ordered under that same comparison.
					int iCompare = string.Compare(dtKeep.Rows[i][headers[j]].ToString(), dt.Rows[iData][headers[j]].ToString());
					//if equal
					if(iCompare==0)
					{
						continue;
					}
					//if old data greater then new don't do anything yet
					else if(iCompare>0)
					{
						bFound = false;
						break;
					}
					//if old data lesser get next new data and don't do anything to old data
					bFound = false;
					iData++;
					break;
				}
				////////////////////////////////////
				//if lot of data is equal then copy over new row to old
				////////////////////////////////////
				if(bFound)
				{
					int iDAddCount = 0;
					if(aHeadersAdd!=null)
						iDAddCount = aHeadersAdd.Length;
					for(int j = sort.GetLength(0) + iDAddCount;j<dt.Columns.Count;j++)
					{
						try
						{
							// Values land after dtKeep's original columns; a failed assignment is
							// skipped.
							dtKeep.Rows[i][j - sort.GetLength(0) - iDAddCount + iKeep] = dt.Rows[iData][j];
						}
						catch(Exception e)
						{
							string sE = e.Message;
						}
					}
					iData++;
				}
			}
		}
		private void BuildColumns(ref DataTable dt)
		{
			// Adds a template column per report column up to m_iBeforeCountsColCount, with
			// Report_TemplatePatch for both header and item. The header template receives this
			// page, and both get the core list and sort column count. Items use totals mode in
			// TOTALS layout, and graph reports set Detail on column 0 with the cr value. With
			// TOTALS and AddTotals, a hidden bound column per sort column points at its Totals
			// column.
			Grid.AllowSorting = true;
			Report_RunPatch page = this;
			int i;
			//#########################
			// Build Header ExpandableGridTemplateColumns
			//#########################
			for( i = 0; i < m_iBeforeCountsColCount; i++ )
			{
				TemplateColumn tc = new TemplateColumn();
				Report_TemplatePatch hc = new Report_TemplatePatch(ListItemType.Header, dt.Columns[i].ColumnName, i, false, ref page);
				hc.MultiCore = m_sMultiCore;
				hc.AddMax = m_iSortCols;
				tc.HeaderTemplate = hc;
				tc.SortExpression=dt.Columns[i].ColumnName;
				bool bTotals = false;
				if(m_eOutputFormat == OUTPUT_FORMAT.TOTALS)
					bTotals = true;
				Report_TemplatePatch p = new Report_TemplatePatch(ListItemType.Item,dt.Columns[i].ColumnName, i, bTotals);
				p.MultiCore = m_sMultiCore;
				p.AddMax = m_iSortCols;
				p.AddCounts = (bool)xmlFile[0]?.AddTotals;
				if(DisplayGraph())
				{
					p.Cr=cr.Text;
					p.Detail=true;
					p.DetailCol=0;
				}
				tc.ItemTemplate = p;
				Grid.Columns.Add(tc);
			}
			//loop and add sort cols
			if( m_eOutputFormat == OUTPUT_FORMAT.TOTALS && (bool)xmlFile[0]?.AddTotals)
			{
				for(i = 0;i < m_iSortCols ;i++)
				{
					BoundColumn c = new BoundColumn();
					c.Visible=false;
					// The bound field name must match the column FormatTotals creates,
					// "<name>Totals".
					c.DataField = dt.Columns[i].ColumnName + TOTALS_NAME;
					if(!DisplayGraph())
						c.SortExpression = "test";
					Grid.Columns.Add(c);
				}
			}
		}
		#region sorting handling
		/// <summary>
		/// This is called when the user clicks on the "Remove All Filters" LiteralCell
		/// </summary>
		public void Reset_Command(object sender, CommandEventArgs e)
		{
			// Clears sort, direction and filter and rebinds the full table. The reset button stays
			// hidden until a sort or filter shows it again.
			SortColumn="";
			SortDirection="";
			FilterView="";
			Dv = new DataView(m_Dt);
			ResetFilter.Visible = false;
			Grid.DataSource=Dv;
			Grid.DataBind();
		}
		private string GetSort(string sSortCol, string sSortDir)
		{
			// Example: ("Owner", "DESC") gives "[Owner] DESC"; an empty column or direction gives
			// no sort.
			if(sSortCol.Length==0 || sSortDir.Length == 0)
				return "";
			
			return "[" + sSortCol + "] " + sSortDir;
		}
		/// <summary>
		/// This is called when the user clicks on a specific column to sort by
		/// </summary>
		public void Sort_Command(object sender, CommandEventArgs e)
		{
			// Clicking the current column toggles between ASC and DESC, and a new column starts at
			// ASC. From empty state, clicking Owner gives Owner ASC, Owner again gives DESC, then
			// Date gives Date ASC. The stored filter is reapplied before the sort.
			string sc = SortColumn;
			string sd = SortDirection;
			if(sc.Length==0)
				sc=(string)e.CommandArgument;
			else if(sc!=(string)e.CommandArgument)
			{
				sc = (string)e.CommandArgument;
				sd="";
			}
			if(sd.Length==0)
				sd="ASC";	
			else if(sd=="ASC")
			{
				if(sc==(string)e.CommandArgument)
					sd="DESC";
			}
			else if (sd=="DESC")
			{
				if(sc==(string)e.CommandArgument)
					sd="ASC";
			}
			Dv.RowFilter = FilterView;
			SortColumn=sc;
			SortDirection=sd;
			Dv.Sort = this.GetSort(sc,sd);
			Grid.DataSource=Dv;
			Grid.DataBind();
			ResetFilter.Visible = true;
		}

		public void Filter_Command(object sender, EventArgs e)
		{
			// The sender must be a DropDownList whose DataTextField names the column to filter.
			DropDownList ddl = (DropDownList)sender;
			Dv = new DataView(Dv.Table); // To change filter from a pre-existing filter
			// Single quotes are doubled for the row filter expression: it's gives [Note] =
			// 'it''s'. A new filter replaces the old one rather than adding to it.
			this.FilterView = "[" + ddl.DataTextField + "] = '" + ddl.SelectedValue.Replace("'","''") + "'";
			Dv.RowFilter = FilterView;
			Dv.Sort = this.GetSort(this.SortColumn,this.SortDirection);
			Grid.DataSource=Dv;
			Grid.DataBind();
			ResetFilter.Visible = true;
		}
		#endregion
		/// <summary>
		/// Collapses repeated sort-column values in a table already sorted by them. Each level j
		/// remembers the row that started its current group. A row equal at level j blanks its cell
		/// and, with AddTotals, adds one to that group's count. The first differing level restarts
		/// that level and all deeper ones at this row with count 1. Rows equal at every level are
		/// removed unless all computers are shown. Example with two levels: (A,X),(A,X),(A,Y)
		/// becomes (A,X) with ATotals 3 and XTotals 2, then (null,Y) with YTotals 1.
		/// </summary>
		private void FormatTotals(ref DataTable dtNew)
		{
			bool bTotal;
			int iBreakSort;
			bTotal = (bool)xmlFile[0]?.AddTotals;
			iBreakSort = (int)xmlFile[0]?.BreakSort;

			//create totals
			if(bTotal)
			{
				for(int i =0;i<m_iSortCols;i++)
				{
					dtNew.Columns.Add(new DataColumn(dtNew.Columns[i].ColumnName + TOTALS_NAME, typeof(Int32)));
					for(int j =0;j<dtNew.Rows.Count;j++)
						dtNew.Rows[j][dtNew.Columns[i].ColumnName + TOTALS_NAME] = 0;
				}
			}
			int iRows = dtNew.Rows.Count;
			int[] iLastArr = new int[m_iSortCols];
			//Go through and total the columsn
			int iCurrRow = 0;
			for(int i =0;i<iRows;i++)
			{
				//create totals
				bool bRemove = true;
				if(i==0)
				{
					if(bTotal)
					{
						for(int j =0;j<m_iSortCols;j++)
						{
							iLastArr[j] = 0;
							// The first row starts every level's group with count 1.
							dtNew.Rows[iLastArr[j]][dtNew.Columns[j].ColumnName + TOTALS_NAME] = 1;
						}
					}
					bRemove = false;
				}
				else
				{
					for(int j =0;j<m_iSortCols;j++)
					{
						// Compared with the row that started the group at this level, not simply
						// the previous row.
						if (dtNew.Rows[iCurrRow][j].ToString() == dtNew.Rows[iLastArr[j]][j].ToString())
						{
							if (bTotal)
								dtNew.Rows[iLastArr[j]][dtNew.Columns[j].ColumnName + TOTALS_NAME] = (int)dtNew.Rows[iLastArr[j]][dtNew.Columns[j].ColumnName + TOTALS_NAME] + 1;
							dtNew.Rows[iCurrRow][j] = DBNull.Value;
						}
						else
						{
							bRemove = false;
							// A difference at level j restarts level j and every deeper level at
							// this row.
							for(int k=j;k<m_iSortCols;k++)
							{
								iLastArr[k] = iCurrRow;
								if(bTotal)
									dtNew.Rows[iCurrRow][dtNew.Columns[k].ColumnName + TOTALS_NAME] = 1;
							}
							break;
						}
					}
				}
				//remove totals
				if(bRemove && !m_bShowComputers)
				{
					// The next row moves into this index, so iCurrRow stays put; saved group rows
					// lie earlier and keep their indexes.
					dtNew.Rows.RemoveAt(iCurrRow);
				}
				else
					iCurrRow++;
			}
		}
		private void RemoveDupeComputers(ref System.Data.DataTable dtNew)
		{
			// Drops a row when all sort columns and the column right after them equal the previous
			// kept row, so duplicates must be adjacent. Example with one sort column:
			// (A,pc1),(A,pc1),(A,pc2) keeps the first and third rows. The first row is never
			// removed, which also keeps the check below from reading index -1.
			int iCurrRow=0;
			int iRows = dtNew.Rows.Count;
			for(int i =0;i<iRows;i++)
			{
				bool bRemove = true;
				if(i==0)
				{
					bRemove = false;
				}
				else
				{
					for(int j =0;j<m_iSortCols;j++)
					{
						if (dtNew.Rows[iCurrRow][j].ToString() == dtNew.Rows[iCurrRow-1][j].ToString())
						{
						}
						else
						{
							bRemove = false;
							break;
						}
					}
				}
				// Needs a column at index m_iSortCols, so the table must have more columns than
				// sort columns.
				if(bRemove && dtNew.Rows[iCurrRow-1][m_iSortCols].ToString() == dtNew.Rows[iCurrRow][m_iSortCols].ToString())
				{
					dtNew.Rows.RemoveAt(iCurrRow);
				}
				else
					iCurrRow++;
			}
		}
		private void BuildSubTables(int iColOffset, ref System.Data.DataTable dtNew)
		{
			// For HTML output only, rewrites column 1 of each row into a link calling submitform.
			// The link passes the URL-encoded first two columns, m_sCR and the pick condition,
			// each with single quotes backslash-escaped first. Column 1 must hold a string.
			if(m_eOutputType == OUTPUT_TYPE.HTML)
			{
				if(dtNew!=null)
				{
					for(int r = 0; r < dtNew.Rows.Count; r++)
					{
						dtNew.Rows[r][1] = "<a href=\"javascript: submitform('" + HttpUtility.UrlEncode(dtNew.Rows[r][0].ToString().Replace("'", "\\'")) + "', '" + HttpUtility.UrlEncode(dtNew.Rows[r][1].ToString().TrimEnd().Replace("'", "\\'")) + "','" + m_sCR + "','" + HttpUtility.UrlEncode(m_PickWhere.Replace("'", "\\'")) + "');\">" + (string)dtNew.Rows[r][1] + "</a>";										
					}
				}		
			}
		}
		private System.Data.DataTable GetFormattedData(string sSQL, string[,] aMasks , string[] aHeadersAdd, string[] aSort, List<ColumnElement> aHeaders)
		{
			// Runs the query on m_ConString and builds a display table. Leading columns, as many
			// as aHeadersAdd has, keep their type and trimmed values. Every later column becomes a
			// string named from aHeaders and formatted by its mask type: INT via FormatInteger
			// with the row 0 mask, DATE or DATETIME via FormatInteger as a date, and anything else
			// as trimmed text. aHeaders and aMasks need an entry for each later column. A null
			// result records the query and error in m_DBError and returns null.
			System.Data.DataTable dtNew = null;
			QuabeRex db = new QuabeRex(m_ConString);
			db.Connect();
			System.Data.DataTable dt = db.Get_TableValues(sSQL);
			// Runs before the null check, so the Computers box is filled even when the query
			// returned no table.
			Computers.Text = ComputerIdns(db, sSQL);
			if(m_bDeleteOrderIdn)
			{
				try
				{
					dt.Columns.Remove("OrderIdn");
				}
				catch{}
			}
			if(dt!=null)
			{
				#region Computer Filter
				if(m_bOneComputer) RemoveDupeComputers(ref dt);
				#endregion

				//format output
				int iCols = 0;
				int iSortCols = 0;
				iCols = dt.Columns.Count;
				//get add headers
				if(aHeadersAdd==null)
					iSortCols = 0;
				else
					iSortCols = aHeadersAdd.GetLength(0);

				//////////////////////////////
				//Build columns for new data
				/////////////////////////////
				dtNew = new System.Data.DataTable();
				for(int i=0;i<iSortCols;i++)
				{
					// Leading columns keep the source column type.
					dtNew.Columns.Add(aHeadersAdd[i], dt.Columns[i].DataType);
				}
				for(int i=iSortCols;i<iCols;i++)
				{
					dtNew.Columns.Add(aHeaders[i-iSortCols].Name, System.Type.GetType("System.String"));
				}
				/////////////////////////////
				//Build data for new table
				/////////////////////////////
				for(int i =0;i<dt.Rows.Count;i++)
				{
					System.Data.DataRow dr = dtNew.NewRow();
					for(int j=0;j<iSortCols;j++)
						dr[j] = GetNonNull(dt.Rows[i][j]); //copy over first columns data for sorting
					for(int j=iSortCols;j<iCols;j++)
					{
						//get old column data and mask it
						string sValue="";
						sValue = GetNonNull(dt.Rows[i][j]);

						//Fix Date and Numbers
						if(aMasks[1, j - iSortCols]=="INT")
						{
							int id = 0;
							try
							{
								id = Convert.ToInt32(sValue);
								// Example: mask type INT with value "1234" is formatted by the
								// wrapper; "abc" fails the conversion and leaves an empty cell.
								dr[j] = idal.FormatInteger(id,"INT", aMasks[0, j - iSortCols].Trim());
							}
							catch
							{
								dr[j] = "";
							}
						}
						else if (aMasks[1, j - iSortCols] == "DATE" || aMasks[1, j - iSortCols] == "DATETIME")
						{
							int id = 0;
							try
							{
								id = Convert.ToInt32(sValue);
								dr[j] = idal.FormatInteger(id,"DATE","");								
							}
							catch
							{
								// A non-integer date stays as text only when the report bypasses
								// the DAL; otherwise it is blanked.
								if(idal.NoDAL)
								{
									dr[j] = sValue;
								}
								else
									dr[j] = "";
							}
						}
						else
							dr[j] = sValue;
					}
					dtNew.Rows.Add(dr);
				}
			}
			else
			{
				if(db.LastError!="")
					m_DBError = "SSQL=" + sSQL + "<BR>Error=" + db.LastError;
			}
			return dtNew;
		}


		private string GetNonNull(object o)
		{
			// DBNull gives an empty string; anything else gives its trimmed text.
			if(o.GetType()==typeof(DBNull))
				return "";

			string s = o.ToString();
			return s.Trim();
		}
		/// <summary>
		/// This finds the alias for a corresponding table
		/// </summary>
		/// <param name="sSQL">sql</param>
		/// <param name="sTable">table</param>
		/// <returns>the table alias. "" if not found</returns>
		private string FindAlias(string sSQL, string sTable)
		{
			// Example: FindAlias("SELECT A0.X FROM Computer A0 WHERE y", "Computer") gives "A0".
			// The first occurrence of the name followed by a space wins, and the alias must itself
			// be followed by a space or Substring throws.
			string sAlias = "";
			int iFound = sSQL.IndexOf(sTable + " ");
			if(iFound>0)
			{
				string sNewS = sSQL.Substring(iFound + sTable.Length + 1);
				sNewS = sNewS.TrimStart(" ".ToCharArray());
				iFound = sNewS.IndexOf(" ");
				sAlias = sNewS.Substring(0, iFound).Trim();
				//get rid of any commas after FIELD info, aka Ignore_Devices IgnoreDevices,
				if(sAlias.EndsWith(","))
					sAlias = sAlias.Substring(0,sAlias.Length-1);
			}
			return sAlias;
		}
		private string BuildSQL(string sWhere,string[] aSort, string[] aGroup, SolneNix.Utility.FieldElement[] aFields, int iNum)
		{
			// Chooses between one query and a per-core union. With a core list, each name found in
			// the core table yields a query built on that core's connection. Cores other than the
			// current server and database get their tables qualified through ReplaceTable. Each
			// addition cuts the ORDER BY from what has been collected and appends " UNION " plus
			// the new query, so only the last core's ORDER BY survives. "(nolock)" hints are
			// removed. With no cores it builds once with a null connection string, meaning idal.
			if (m_sMultiCore != null && m_sMultiCore.Length > 0)
			{
				//do a multiquery
				DorteRen.Database.SingleDatabase dbe = new DorteRen.Database.SingleDatabase(m_ConString);
				MultiCoreDB db = new MultiCoreDB(ref dbe);
				string sMulti = "";
				string[] s = m_sMultiCore.Split(",".ToCharArray());
				if (s != null)
				{
					for (int i =0;i<s.Length;i++)
					{
						MultiCoreEntry mce = db.GetMultiCoreEntry(s[i]);
						if (mce != null)
						{
							string sRet = BuildSQL(sWhere,aSort, aGroup, aFields, iNum, mce.ConnectionString);
							if(sRet != null && sRet.Length > 0)
							{
								if(mce.Server.ToUpper() == LDMS.Server.ToUpper() && mce.Database.ToUpper() == LDMS.DB.ToUpper())
								{
									//no need to add the core name
								}
								else
									sRet = ReplaceTable(sRet, mce.AddDBInfo, m_sInExTableName);
								if (sMulti.Length>0)
								{
									if(sMulti.IndexOf(" ORDER BY ")>-1)
										sMulti = sMulti.Substring(0, sMulti.IndexOf(" ORDER BY "));
									sMulti += " UNION " + sRet;
								}
								else
									sMulti = sRet;
							}
						}
						if (sMulti != null)
							sMulti = sMulti.Replace("(nolock)", "");
					}
				}
				return sMulti;

			}
			else
				return BuildSQL(sWhere, aSort, aGroup, aFields, iNum, null);
		}

		#region ERP Merge

		private string BuildSQL(string sWhere, string[] aSort, string[] aGroup, SolneNix.Utility.FieldElement[] aFields, int iNum, string sConString)
		{
			// Audit-control reports are built twice, replacing "Combined" with "Computer" and then
			// with "Device" in the where, sort, group and field texts. The two results are joined
			// with UNION after the computer half loses its ORDER BY. Other products just flatten
			// the field elements to their values.
			if (xmlFile[0]?.LDProduct == LDPRODUCT.AUDIT_CONTROLS)
			{
				//must clone to do audit controls
				string sComputerWhere = sWhere.Replace("Combined", "Computer");
				string[] sComputerSort = null;
				if (aSort != null)
				{
					sComputerSort = new string[aSort.Length];
					for (int i =0;i<aSort.Length;i++)
						sComputerSort[i] = aSort[i].Replace("Combined", "Computer");
				}
				string[] sComputerGroup = null;
				if (aGroup != null)
				{
					sComputerGroup = new string[aGroup.Length];
					for (int i =0;i<aGroup.Length;i++)
						sComputerGroup[i] = aGroup[i].Replace("Combined", "Computer");
				}
				string[] sComputerFields = null;
				if (aFields != null)
				{
					sComputerFields = new string[aFields.Length];
					for (int i =0;i<aFields.Length;i++)
						sComputerFields[i] = aFields[i].Value.Replace("Combined", "Computer");
				}
				string sComputer = BuildSQL2(sComputerWhere, sComputerSort, sComputerGroup, sComputerFields, iNum, sConString);
				if (sComputer.IndexOf(" ORDER BY ") > 0)
					sComputer = sComputer.Substring(0, sComputer.IndexOf(" ORDER BY "));

				string sDeviceWhere = sWhere.Replace("Combined", "Device");
				string[] sDeviceSort = null;
				if (aSort != null)
				{
					sDeviceSort = new string[aSort.Length];
					for (int i =0;i<aSort.Length;i++)
						sDeviceSort[i] = aSort[i].Replace("Combined", "Device");
				}
				string[] sDeviceGroup = null;
				if (aGroup != null)
				{
					sDeviceGroup = new string[aGroup.Length];
					for (int i =0;i<aGroup.Length;i++)
						sDeviceGroup[i] = aGroup[i].Replace("Combined", "Device");
				}
				string[] sDeviceFields = null;
				if (aFields != null)
				{
					sDeviceFields = new string[aFields.Length];
					for (int i =0;i<aFields.Length;i++)
						sDeviceFields[i] = aFields[i].Value.Replace("Combined", "Device");
				}
				string sDevice = BuildSQL2(sDeviceWhere, sDeviceSort, sDeviceGroup, sDeviceFields, iNum, sConString);

				return sComputer + " UNION " + sDevice;

			}
			else
			{
				string[] sFields = null;
				if (aFields != null)
				{
					sFields = new string[aFields.Length];
					for (int i =0;i<aFields.Length;i++)
						sFields[i] = aFields[i].Value;
				}
				return BuildSQL2(sWhere, aSort, aGroup, sFields, iNum, sConString);
			}
		}
		/// <summary>
		/// this turns the readable where clause into an sql query.
		/// in test mode it will do the retrieve from the right connection string
		/// </summary>
		/// <param name="sWhere">where</param>
		/// <param name="aSort">sort</param>
		/// <param name="aGroup">group</param>
		/// <param name="aFields">fields</param>
		/// <param name="iNum">whether this was the first or second click on the header</param>
		/// <returns WRITE="return">sql or "" </returns>
		private string BuildSQL2(string sWhere, string[] aSort, string[] aGroup, string[] aFields, int iNum, string sConString)
		{
			// Generates the base SQL, then applies field modifiers, business-unit or combo
			// fragments and special sorting. Device-field reports use cached metadata for the
			// connection; others use a DAL wrapper. Each carriage-return entry of the fragment
			// texts makes its own copy of the base query, and several copies are parenthesised and
			// joined with UNION, keeping the last ORDER BY. Fragment texts, m_iSortCols,
			// m_aHeadersAdd and the Wheres/Froms inputs are rewritten in place, so later calls in
			// the same request see the changes.
			string sSQL = "";
			DorteRen.Database.CachedMetaData cache = null;
			SolneNix.QuabeRex.DalWrapper dal = null;
			//call the sql creator
			//Check if using the audit devices connection
			if(
				xmlFile != null
				&& 
				xmlFile[0] != null
				&& 
				xmlFile[0].Field != null
				&&
				xmlFile[0].Field.Length != 0
				&& 
				(
					xmlFile[0].Field[0].Value.ToUpper().Replace("\"", "").StartsWith("DEVICE.") 
					|| 
					(xmlFile[0].Field[0].Value.ToUpper().StartsWith("Combined".ToUpper()) && aFields[0].ToUpper().Replace("\"", "").StartsWith("DEVICE"))
				)
				)
			{
				// Metadata is cached application-wide under the connection string. When missing it
				// is built, with a null string replaced by the read-only connection, and stored
				// under that string.
				cache = (DorteRen.Database.CachedMetaData)Application[sConString];
				if(cache == null)
				{
					if(sConString == null)
						sConString = QuabeRex.GetReadonlyConString ;
					DorteRen.Database.SingleDatabase dbe = new DorteRen.Database.SingleDatabase(sConString );
					cache =new DorteRen.Database.CachedMetaData(ref dbe);
					Application.Set(sConString, cache);
				}
				// With NoDAL, the report's own where text is used as the SQL.
				if(xmlFile[0].NoDAL)
				{
					sSQL = xmlFile[0].Where;
				}
				else
				{
					sSQL = cache.BuildSQL(aFields, sWhere, aSort);
				}
			}
			else //just call the dal
			{
				// A null connection string means the shared idal; otherwise a fresh wrapper is
				// loaded for that connection with the report's NoDAL setting and masks.
				if(sConString==null)
					dal=idal;
				else
				{
					dal = new SolneNix.QuabeRex.DalWrapper();
					LoadDal(ref dal, sConString);
					dal.NoDAL = xmlFile[0].NoDAL;
					if(dal.NoDAL)
						dal.Masks = xmlFile[0].FieldTypes;
				}
				if(m_bERPReport)
					sSQL = dal.GetERPSQL(m_ConString, sWhere, aSort, aGroup, aFields, iNum);
				else
					sSQL = dal.GetSQL(m_ConString, sWhere, aSort, aGroup, aFields, iNum);
				if(DisplayGraph())
				{
					// Names the count MPCOUNT so the multi-core graph query in BuildData can sum
					// it.
					sSQL = sSQL.Replace("COUNT(*)", "COUNT(*) AS MPCOUNT");
				}
			}			
			if(sSQL==null)
			{
				string sMessage="Report_Run.BuildSQL: sSQL is null after return from dal.<BR>m_ConString=" + m_ConString + "<BR>sWhere=" + sWhere + "<BR>";
				throw(new Exception(sMessage));
			}
			sSQL = sSQL.Trim();
			///////////////////////////////////////////////
			// Taking Care of base columns
			//////////////////////////////////////////////
			//Computer Idn to the MP_AC_Device_IDN
			//when doing audit devices report
			if(
				xmlFile != null
				&& 
				xmlFile[0] != null 
				&& 
				xmlFile[0].Field != null
				&& 
				xmlFile[0].Field.Length != 0
				&& 
				xmlFile[0].Field[0].Value.ToUpper().StartsWith("DEVICE.")
				)
			{
				sSQL=sSQL.Replace("Computer_Idn","MP_AC_Devices_Idn"); 
				// Removes a minus sign in front of digits followed by a dot: "X-3.Col" becomes
				// "X3.Col".
				sSQL=System.Text.RegularExpressions.Regex.Replace(sSQL,"-(?<num>[0-9]*\\.)","${num}");
			}

			// For this exact generated prefix, the A2 columns are read from A1 instead, in both
			// the select and the ORDER BY.
			if (sSQL.StartsWith("SELECT DISTINCT A1.Publisher, A2.SuiteName, A2.Version, A0.DeviceName  FROM Computer A0 "))
			{
				sSQL = sSQL.Replace("SELECT DISTINCT A1.Publisher, A2.SuiteName, A2.Version, A0.DeviceName  FROM Computer A0 ", "SELECT DISTINCT A1.Publisher, A1.SuiteName, A1.Version, A0.DeviceName  FROM Computer A0 ");
				sSQL = sSQL.Replace("ORDER BY  A2.Publisher , A2.SuiteName , A2.Version", "ORDER BY  A1.Publisher , A1.SuiteName , A1.Version");
			}
			//manager handling for audit control
			if(xmlFile[0].Manager != null)
			{
				// Runs only when the definition has a Manager block; BuildManagers returns the SQL
				// as it is when the Manager box is empty.
				sSQL = BuildManagers(sSQL, Manager.Text, sConString);
			}
			// Creates one ColumnRepl per non-empty modifier, each set up against the SQL as it
			// stands before any rewrite. Both passes then run from the highest index down, ORDER
			// BY first.
			SolneNix.Web.ColumnRepl[] aCols = new SolneNix.Web.ColumnRepl[m_aFieldMod.Length];
			for(int i =0;i<m_aFieldMod.Length;i++)
			{
				if(m_aFieldMod[i]==null)
				{
					continue;
				}
				if(m_aFieldMod[i].Length==0)
				{
					continue;
				}
				aCols[i] = new SolneNix.Web.ColumnRepl();
				aCols[i].SetValues(i, m_aFieldMod[i], sSQL);
			}
			//do order by first
			for(int i =m_aFieldMod.Length-1;i >= 0;i--)
			{
				if(aCols[i]!=null)
				{
					sSQL = aCols[i].ReplaceOrderBy(sSQL);
				}
			}
			for(int i =m_aFieldMod.Length-1;i>=0;i--)
			{
				if(aCols[i]!=null)
				{
					sSQL = aCols[i].ReplaceSelect(sSQL);
				}
			}
			// Removing line feeds leaves carriage returns as the only separators, so CR LF pairs
			// split into clean entries.
			m_sSelectAdd = m_sSelectAdd.Replace("\n","");
			m_sFromAdd = m_sFromAdd.Replace("\n","");
			m_sWhereAdd = m_sWhereAdd.Replace("\n","");
			m_sOrderbyAdd = m_sOrderbyAdd.Replace("\n","");
			// NoBUAdd drops the added columns, tables and ordering and turns the where fragment
			// into a subquery on the computer id. " WHERE AZ.x = 1 AND AZ.Computer_Idn =
			// AX.Computer_Idn" with FROM text F becomes " WHERE AX.Computer_Idn IN (SELECT
			// AZ.Computer_Idn F WHERE AZ.x = 1 )". The fragment must start with " WHERE ".
			if(xmlFile[0].NoBUAdd)
			{
				m_sSelectAdd = "";
				m_aHeadersAdd = null;
				if(m_sWhereAdd !=null && m_sWhereAdd.Length>0)
				{
					m_sWhereAdd = m_sWhereAdd.Substring(" WHERE ".Length);
					m_sWhereAdd = " WHERE AX.Computer_Idn IN (SELECT AZ.Computer_Idn " + m_sFromAdd + " WHERE " + m_sWhereAdd.Replace("AND AZ.Computer_Idn = AX.Computer_Idn","") + ")";
				}
				m_sFromAdd = "";
				m_sOrderbyAdd = "";
			}
			//combo handling
			m_sSelectComboAdd	= m_sSelectComboAdd.Replace("\n","");
			m_sFromComboAdd		= m_sFromComboAdd.Replace("\n","");
			m_sWhereComboAdd	= m_sWhereComboAdd.Replace("\n","");
			m_sOrderbyComboAdd	= m_sOrderbyComboAdd.Replace("\n","");
			string[] sSelects=null;
			string[] sFroms=null;
			string[] sWheres=null;
			string[] sOrderbys=null;
			string[] sArr=null;

			// Combined reports asked for a device field use the combo fragments. The table for
			// alias replacement comes from the LSIAttrib attribute with its first segment changed
			// to Device ("Computer.A.B" becomes "Device.A.B"), or else from m_ACTableName.
			if(xmlFile[0].Field != null
				&& 
				xmlFile[0].Field.Length != 0
				&& xmlFile[0].Field[0].Value.ToUpper().StartsWith("Combined".ToUpper()) && aFields[0].ToUpper().StartsWith("DEVICE"))
			{
				string sLSIAttrib = xmlFile[0].LSIAttrib;
				if(sLSIAttrib!=null && sLSIAttrib.Length>0)
				{
					//change from Computer to Device
					sLSIAttrib = "Device" + sLSIAttrib.Substring(sLSIAttrib.IndexOf("."));
					DorteRen.Database.SingleAttribute sa = cache.GetAttribute(sLSIAttrib);
					if (sa!=null)
						m_sTableName = sa.Table;
				}
				else
					m_sTableName = m_ACTableName;
				sSelects	= m_sSelectComboAdd.Split("\r".ToCharArray());
				sFroms		= m_sFromComboAdd.Split("\r".ToCharArray());
				sWheres		= m_sWhereComboAdd.Split("\r".ToCharArray());
				sOrderbys	= m_sOrderbyComboAdd.Split("\r".ToCharArray());
				sArr = new string[sSelects.Length];

			}
			else
			{
				sSelects	= m_sSelectAdd.Split("\r".ToCharArray());
				sFroms		= m_sFromAdd.Split("\r".ToCharArray());
				sWheres		= m_sWhereAdd.Split("\r".ToCharArray());
				sOrderbys	= m_sOrderbyAdd.Split("\r".ToCharArray());
				sArr = new string[sSelects.Length];
			}

			for(int i =0;i<sSelects.Length;i++)
			{
				// Every entry starts from the same base SQL.
				sArr[i] = sSQL;
				
				//do additional selects
				if(!DisplayGraph())
				{
					if(!m_bNoAddBUSelect)
					{
						if(sSelects[i].Length>0)
						{
							// A select fragment carries its own SELECT keyword: "SELECT DISTINCT
							// '' AS BU" applied to "SELECT DISTINCT A0.Name FROM ..." gives
							// "SELECT DISTINCT '' AS BU, A0.Name FROM ...". Replace acts on every
							// match, subqueries included.
							if(sArr[i].IndexOf("SELECT DISTINCT ")>-1)
								sArr[i] = sArr[i].Replace("SELECT DISTINCT ", sSelects[i] + ", ");
							else if(sArr[i].IndexOf("SELECT ")>-1)
								sArr[i] = sArr[i].Replace("SELECT ", sSelects[i] + ", ");
						}
					}
				}
				//froms
				if(sFroms[i].Length>0)
				{
					// Either way the fragment supplies its own FROM keyword. In count mode only
					// the first " FROM " is replaced; otherwise every one is.
					if(m_bNoAddBUSelect)
					{
						int iFROM = sArr[i].IndexOf(" FROM ");
						sArr[i] = sArr[i].Substring(0,iFROM) + sFroms[i] + ", " + sArr[i].Substring(iFROM + " FROM ".Length);
					}
					else
						sArr[i] = sArr[i].Replace(" FROM ", " " + sFroms[i] + ", ");
				}
				//wheres
				if(sWheres[i].Length>0)
				{
					//replace table alias first
					if(m_sTableAlias.Length>0)
					{
						//find alias of table
						string sAlias = FindAlias(sSQL, m_sTableName);
						// Aliases are looked up in the base SQL, not the copy, so inserted
						// fragments cannot change the result. If the placeholder is P and the
						// table appears as "Net A3", "P." becomes "A3.".
						sWheres[i] = sWheres[i].Replace(m_sTableAlias + ".", sAlias + ".");
					}
					if(m_sTableAlias2.Length>0)
					{
						//find alias of table
						string sAlias = FindAlias(sSQL, m_sTableName2);
						sWheres[i] = sWheres[i].Replace(m_sTableAlias2 + ".", sAlias + ".");
					}
					// A trailing AND is dropped because one is added when splicing: "X = 1 AND"
					// becomes "X = 1 ".
					if(sWheres[i].TrimEnd().ToUpper().EndsWith(" AND"))
						sWheres[i] = sWheres[i].TrimEnd().Substring(0, sWheres[i].TrimEnd().Length - 3);
					// The fragment carries its own WHERE keyword and is ANDed before the existing
					// condition. Without a WHERE in the query, it goes before ORDER BY or at the
					// end.
					if(sArr[i].IndexOf(" WHERE ")>-1)
						sArr[i] = sArr[i].Replace(" WHERE ", " " + sWheres[i] + " AND ");
					else if(sArr[i].IndexOf(" ORDER BY ")>-1)
						sArr[i] = sArr[i].Replace(" ORDER BY ", sWheres[i] + " ORDER BY ");
					else
						sArr[i] += " " + sWheres[i];
				}
				//totals group by
				//sum has to be last so that regex will work.  remove sum for total group by only
				//aggregate totals here to get around the sql max for GROUP BY
				if(sArr[i].IndexOf(" GROUP BY ")>0)
				{
					// Prefixes GROUP BY with each select-fragment column's expression, which is
					// the text before its first space, skipping empty literals. "SELECT DISTINCT
					// AZ.BUName AS BU, '' AS X" adds "AZ.BUName," before the existing list. Each
					// column needs a space or Substring throws.
					if(sSelects[i]!=null && sSelects[i].Length>0)
					{
						string[] sCols = sSelects[i].Replace("SELECT DISTINCT", "").Split(",".ToCharArray());
						string sGroupBy = " GROUP BY ";
						for(int j =0;j<sCols.Length;j++)
						{
							sCols[j] = sCols[j].Trim();
							string sSub = sCols[j].Substring(0,sCols[j].IndexOf(" ")).Trim();
							if(sSub !="''" && sSub != "''''")
							{
								sGroupBy +=  sSub + ",";
							}
						}
						sArr[i] = sArr[i].Replace(" GROUP BY ", sGroupBy);
					}
				}
				//////////////////////////////////////////////////
				//	  START ORDER BY
				//////////////////////////////////////////////////
				if(!DisplayGraph())
				{
					//order bys
					if(!m_bNoAddBUSelect)
					{
						// The fragment carries its own ORDER BY keyword and goes in front of the
						// existing sort columns. For the last entry, unless this is a combined
						// device query, each comma-separated item adds one to m_iSortCols: "ORDER
						// BY AZ.BUName, AZ.Sub" adds 2.
						if(sOrderbys[i].Length>0)
						{
							if(sArr[i].IndexOf(" ORDER BY ")>0)
								sArr[i] = sArr[i].Replace(" ORDER BY ", " " + sOrderbys[i] + ", ");
							else
								sArr[i] += " " + sOrderbys[i];
							//The rest of the stuff will take care of you if its a regular single data item.  Just don't add the extra columns
							if(i==sSelects.Length-1)
							{
								if(xmlFile[0].Field != null && xmlFile[0].Field[0].Value.ToUpper().StartsWith("Combined".ToUpper()) && aFields[0].ToUpper().StartsWith("DEVICE"))
								{
								}
								else
								{
									if(!m_bNoAddExtraHeaders)
									{
										string[] sOrders = SolneNix.Utility.Strings.Split(sOrderbys[i], ",");
										m_iSortCols += sOrders.Length;
									}
								}
							}
						}
					}
				}
			}
			m_SubReportWheres = "";
			m_SubReportFroms = "";
			// Collects the entries' FROM and WHERE texts in order, separated by carriage returns,
			// for the hidden inputs below.
			for(int i =0;i<sArr.Length;i++)
			{
				m_SubReportFroms += sFroms[i];
				m_SubReportWheres += sWheres[i];
				if(i < sArr.Length-1)
				{
					m_SubReportWheres += "\r";
					m_SubReportFroms += "\r";
				}
			}
			Wheres.Visible = true;
			Wheres.Text = @"<input type=""hidden"" name=""Wheres"" value=""" + HttpUtility.UrlEncode(m_SubReportWheres) + @""">";
			Froms.Visible = true;
			Froms.Text = @"<input type=""hidden"" name=""Froms"" value=""" + HttpUtility.UrlEncode(m_SubReportFroms) + @""">";
			//if was a spacer report, union all on
			if(sArr.Length>1)
			{
				// Each entry loses its ORDER BY and the space before it, is parenthesised and
				// joined with UNION; only the last entry's ORDER BY is reattached.
				string sExtra="";
				sSQL="";
				for(int i =0;i<sArr.Length;i++)
				{
					if(sArr[i].IndexOf("ORDER BY")>0)
					{
						if(i==sArr.Length-1)
							sExtra = sArr[i].Substring(sArr[i].IndexOf("ORDER BY"));
						sArr[i] = sArr[i].Substring(0,sArr[i].IndexOf("ORDER BY")-1);
					}
					sSQL += "(" + sArr[i] + ")";
					if(i < sArr.Length-1)
						sSQL += " UNION ";
				}
				// For Oracle, the kept ORDER BY is rewritten by position, one number per
				// comma-separated item: "ORDER BY a, b, c" becomes " ORDER BY 1, 2, 3".
				if(LDMS.IsOracle)
				{
					if(sExtra!=null && sExtra.Length>0)
					{
						string s = " ORDER BY 1";
						int iCount = 2;
						int i = 0;
						i = sExtra.IndexOf(",", i);
						while(i>-1)
						{
							s+=", " + iCount.ToString();
							iCount++;
							i = sExtra.IndexOf(",", i+1);
						}
						sSQL += " " + s;
					}
				}
				else
					sSQL += " " + sExtra;

			}
			else
				sSQL = sArr[0];
			// Special sorting is applied last, to the finished query.
			return UpdateSpecialSort(sSQL);
		}
		/// <summary>
		/// this does the inner part of the special sort removing && adding stuff
		/// </summary>
		/// <param name="sSQL">sql</param>
		/// <param name="soa">sort</param>
		/// <param name="sa">single attribute</param>
		/// <param name="bRemoveBUName">remove the bu name columns</param>
		/// <returns>sql</returns>
		private string UpdateSpecialSortSub(string sSQL, SortAttribute soa, DorteRen.Database.SingleAttribute sa, bool bRemoveBUName)
		{
			// Rewrites one SELECT so the special-sort column is ordered by its OrderIdn in the
			// sort table. The column becomes MP1.OrderIdn, or MAX of it with a GROUP BY of the
			// other select columns when show-max is on, and MP1 is joined on SortValue. The whole
			// query becomes derived table S1, joined to the sort table as A1. The outer select is
			// the original list with aliases changed to S1 and the column shown as A1.SortValue,
			// and ORDER BY uses A1.OrderIdn. Each step writes its error to the response and
			// continues.
			string sUpper = sSQL.ToUpper();
			string sOldCol = sa.Column.ToUpper();
			// Example, spacing aside: "SELECT A0.Name, A3.IP FROM Computer A0, Net A3 WHERE x
			// ORDER BY A3.IP" with table Net, column IP and sort table S gives "SELECT S1.Name,
			// A1.SortValue AS IP FROM S A1, ( SELECT A0.Name, MP1.OrderIdn FROM S MP1, Computer
			// A0, Net A3 WHERE MP1.SortValue = A3.IP AND x) AS S1 WHERE A1.OrderIdn = S1.OrderIdn
			// ORDER BY A1.OrderIdn".
			string sAlias = FindAlias(sSQL, sa.Table);
			bool bOrderBy = !(sSQL.IndexOf(" ORDER BY ") == -1);
			string sS = "";
			try
			{
				if(sSQL.StartsWith("SELECT DISTINCT"))
					sS = sSQL.Substring("SELECT DISTINCT ".Length, sSQL.IndexOf(" FROM ") - "SELECT DISTINCT ".Length).Trim(); 
				else
					sS = sSQL.Substring("SELECT ".Length, sSQL.IndexOf(" FROM ") - "SELECT ".Length).Trim(); 
			}
			catch(Exception e)
			{
				Response.Write("Error in Select" + e.Message + "<BR>" + e.StackTrace);
			}
			//add the sort order to new columns
			try
			{
				// Only the first occurrence of alias.column, found in the upper-cased text, is
				// replaced.
				if(m_bShowMax)
					sSQL = sSQL.Substring(0, sUpper.IndexOf(sAlias + "." + sOldCol)) + " MAX(MP1.OrderIdn) AS OrderIdn " + sSQL.Substring(sUpper.IndexOf(sAlias + "." + sOldCol) + (sAlias + "." + sa.Column).Length);
				else
					sSQL = sSQL.Substring(0, sUpper.IndexOf(sAlias + "." + sOldCol)) + " MP1.OrderIdn " + sSQL.Substring(sUpper.IndexOf(sAlias + "." + sOldCol) + (sAlias + "." + sa.Column).Length);
			}
			catch(Exception e)
			{
				Response.Write("Error in Showmax" + e.Message + "<BR>" + e.StackTrace);
				Response.Write("<BR>SSQL = " + sSQL + "<BR>sAlias=" + sAlias + "<BR>sa.Column" + sa.Column);
			}
			//add the new table
			try
			{
				sSQL = sSQL.Substring(0, sSQL.IndexOf(" FROM ") + " FROM ".Length) + soa.Table + " MP1, " + sSQL.Substring(sSQL.IndexOf(" FROM ") + " FROM ".Length);
			}
			catch(Exception e)
			{
				Response.Write("Error in sort1" + e.Message + "<BR>" + e.StackTrace);
			}
			//add the join condition on idn
			try
			{
				sSQL = sSQL.Substring(0, sSQL.IndexOf(" WHERE ") + " WHERE ".Length) + " MP1.SortValue = " + sAlias + "." + sa.Column  + " AND " + sSQL.Substring(sSQL.IndexOf(" WHERE ") + " WHERE ".Length);
			}
			catch(Exception e)
			{
				Response.Write("Error in where" + e.Message + "<BR>" + e.StackTrace);
			}
			//if show max was ticked, remove the extra columns we added and group by the rest
			if(m_bShowMax)
			{
				try
				{
					// The GROUP BY covers every select column before the last comma, so the
					// special-sort column is expected last. When BU names are removed, literal and
					// aliased columns are stripped from it.
					string sGroup = sS.Substring(0, sS.LastIndexOf(","));
					if(bRemoveBUName)
						sGroup = RemoveGroupByBUs(sGroup);
					if(bOrderBy)
						sSQL = sSQL.Substring(0,sSQL.IndexOf(" ORDER BY ")) + " GROUP BY " + sGroup + sSQL.Substring(sSQL.IndexOf(" ORDER BY "));
					else
						sSQL = sSQL + " GROUP BY " + sGroup;
				}
				catch(Exception e)
				{
					Response.Write("Error in max" + e.Message + "<BR>" + e.StackTrace);
				}
			}
			//join the underlying table with the main table on the current OrderIdn
			try
			{
				if(bOrderBy)
					sSQL = sSQL.Substring(0,sSQL.IndexOf(" ORDER BY ")) + ") AS S1 WHERE A1.OrderIdn = S1.OrderIdn " + sSQL.Substring(sSQL.IndexOf(" ORDER BY "));
				else
					sSQL = sSQL + ") AS S1 WHERE A1.OrderIdn = S1.OrderIdn ";
			}
			catch(Exception e)
			{
				Response.Write("Error in order by" + e.Message + "<BR>" + e.StackTrace);
			}

			//if we are restricting by OrderIdn, do it on the current orderidn = the underlying tables orderidn
			try
			{
				// The operator must be one of the listed comparison operators, and the value has
				// its quotes doubled. The filter compares A1.OrderIdn with the OrderIdn of the row
				// whose SortValue equals the value.
				if(NumberVal.Text.Length>0 && Regex.IsMatch(NumberOp.Text.Trim(), "^(=|<>|!=|<=|>=|<|>)$"))
				{
					if(bOrderBy)
						sSQL = sSQL.Substring(0,sSQL.IndexOf(" ORDER BY ")) + " AND A1.OrderIdn "  + NumberOp.Text + " (SELECT OrderIdn FROM " + soa.Table + " WHERE SortValue = '" + NumberVal.Text.Replace("'", "''") + "') " + sSQL.Substring(sSQL.IndexOf(" ORDER BY "));
					else
						sSQL = sSQL + " AND A1.OrderIdn "  + NumberOp.Text + " (SELECT OrderIdn FROM " + soa.Table + " WHERE SortValue = '" + NumberVal.Text.Replace("'", "''") + "') ";
				}
			}
			catch(Exception e)
			{
				Response.Write("Error in nubmerval" + e.Message + "<BR>" + e.StackTrace);
			}

			//make shortform of data
			sS = ReplaceAliases(sS, "S1");
			if(bRemoveBUName)
			{
				//add order idn so that we still join it correctly
				sS = RemoveBUs(sS);
				sS+= ", A1.OrderIdn ";
			}
			sS = sS.Replace("S1." + sa.Column, "A1.SortValue AS " + sa.Column);
			sS = sS.Replace("S1." + sa.Column.ToUpper(), "A1.SortValue AS " + sa.Column);

			//build final part
			sSQL = " SELECT " + sS + " FROM " + soa.Table + " A1, ( " + sSQL;

			//fix order by columns
			try
			{
				if(bOrderBy)
				{
					// The cut and the rejoin use the same offset, so the ORDER BY keyword is kept
					// and only the column list after it is rewritten.
					string sOrderBy = sSQL.Substring(sSQL.IndexOf(" ORDER BY ") + " SORT BY ".Length);
					sOrderBy = ReplaceAliases(sOrderBy, "S1");
					sOrderBy = sOrderBy.Replace("S1." + sa.Column, "A1.OrderIdn");
					sOrderBy = sOrderBy.Replace("S1." + sa.Column.ToUpper(), "A1.OrderIdn");
					sSQL = sSQL.Substring(0,sSQL.IndexOf(" ORDER BY ") + " SORT BY ".Length) + sOrderBy;
				}
			}
			catch(Exception e)
			{
				Response.Write("Error in aliases" + e.Message + "<BR>" + e.StackTrace);
			}
			return sSQL;
		}
		/// <summary>
		/// This does the code to update the special sorts such as path and ip
		/// </summary>
		/// <param name="sSQL">sql</param>
		/// <returns>the corrected sql</returns>
		private string UpdateSpecialSort(string sSQL)
		{
			// Runs only when special sorting is on and both the sort attribute and its column
			// exist. A query without UNION is rewritten directly. A union is split into its
			// parenthesised parts; each part is unwrapped, rewritten with BU name columns removed
			// and rewrapped. m_bDeleteOrderIdn is set so the OrderIdn column is dropped later. An
			// exception thrown before the rebuilt text is assigned leaves the SQL as passed in,
			// and the message is written to the response.
			if(m_bSpecialSort)
			{
				//Replace existing stuff
				try
				{
					DorteRen.Database.SingleDatabase db = new DorteRen.Database.SingleDatabase(m_ConString);
					SortDatabase sd = new SortDatabase(ref db);
					SortAttribute soa =sd.GetAttribute(xmlFile[0]?.SortAttribute);
					if(soa!=null)
					{
						DorteRen.Database.SingleAttribute sa = new DorteRen.Database.SingleAttribute(db, soa.Attribute);
						if(sa!=null && sa.RelIdn!=QuabeRex.NOT_EXIST)
						{
							//check for a union first
							if(sSQL.IndexOf(" UNION ")>-1)
							{
								//we cannot do any special sorts with union, so tell next step the script doesn't have any order idns
								m_bDeleteOrderIdn = true;

								string[] sArr = SolneNix.Utility.Strings.Split(sSQL, " UNION ");
								if(sArr!=null)
								{
									//convert members back
									for(int i =0;i<sArr.Length;i++)
									{
										//remove the "(" in the beginning
										sArr[i] = sArr[i].Substring(1);
										//if not the last one remove the ")" in the end
										if(i < sArr.Length-1)
											sArr[i] = sArr[i].Substring(0, sArr[i].Length-1);
										//if the last one, remove the ")" in the middle
										else
										{
											// For the last part the closing parenthesis sits
											// before ORDER BY: "(q) ORDER BY a", with the leading
											// "(" already cut, becomes "q ORDER BY a".
											string  sOrderBy = sArr[i].Substring(sArr[i].IndexOf(" ORDER BY "));
											sArr[i] = sArr[i].Substring(0, sArr[i].IndexOf(" ORDER BY ")).TrimEnd();
											sArr[i] = sArr[i].Substring(0, sArr[i].Length-1);
											sArr[i] = sArr[i] + sOrderBy;
										}

                                        // Passing true strips BU name columns from the outer
                                        // select and from the GROUP BY of each part.
                                        sArr[i] = UpdateSpecialSortSub(sArr[i], soa, sa, true);

                                        sArr[i] = "(" + sArr[i];
										//do inner stuff
										if(i < sArr.Length-1)
											sArr[i] = sArr[i] + ")";
										else
										{
											string  sOrderBy = sArr[i].Substring(sArr[i].IndexOf(" ORDER BY "));
											sArr[i] = sArr[i].Substring(0, sArr[i].IndexOf(" ORDER BY "));
											sArr[i] = sArr[i] + ") " + sOrderBy;

										}
									}
									sSQL = "";
									for(int i =0;i<sArr.Length;i++)
									{
										sSQL += sArr[i];
										if(i < sArr.Length-1)
											sSQL+=" UNION ";
									}
								}
							}
							else
								sSQL = UpdateSpecialSortSub(sSQL, soa,sa,false);
						}
					}
				}
				catch(Exception e)
				{
					Response.Write("Error " + e.Message +"<BR>"+ e.StackTrace);
				}
			}
			return sSQL;
		}
		#region remove bu name group  bys
		private string RemoveGroupByBUs(string sCols)
		{
			// Removes empty-literal columns and " as alias" suffixes from a GROUP BY list. Each ''
			// column is cut up to and including the next comma; each lowercase " as " is cut up to
			// that comma. Example: "'' AS BU, A0.Name, A3.BUName as Unit, A0.X" becomes " A0.Name,
			// A3.BUName, A0.X".
			int i = sCols.IndexOf("''");
			while(i>-1)
			{
				int iComma = sCols.IndexOf(",", i);
				sCols = sCols.Substring(0,i) + sCols.Substring(iComma + 1);
				i = sCols.IndexOf("''", i + 1);
			}
			i = sCols.IndexOf(" as ");
			while(i>-1)
			{
				int iComma = sCols.IndexOf(",", i);
				sCols = sCols.Substring(0,i) + sCols.Substring(iComma);
				i = sCols.IndexOf(" as ", i + 1);
			}
			return sCols;
		}
		#endregion

		#region remove bu name
		private string RemoveBUs(string sCols)
		{
			// Replaces each "<alias>.BUName as Name" column with its bare alias name: "S1.Name,
			// S1.BUName as Unit" becomes "S1.Name, Unit". The prefix is cut back to the nearest
			// space or comma before the dot, and the search matches the lowercase "as" only.
			int i = sCols.IndexOf(".BUName as ");
			while(i>-1)
			{
				string sContain = sCols.Substring(0,i);
				int iSpace = sContain.LastIndexOf(" ");
				int iComma = sContain.LastIndexOf(",");
				if(iSpace == -1 && iComma == -1)
						sCols = sCols.Substring(i + ".BUName AS ".Length);
				else if(iSpace < iComma)
					sCols = sCols.Substring(0,i - (i - iComma) + 1) + sCols.Substring(i + ".BUName as ".Length);
				else
					sCols = sCols.Substring(0,i - (i - iSpace) + 1) + sCols.Substring(i + ".BUName as ".Length);
				i = sCols.IndexOf(".BUName as ", i + 1);
			}
			return sCols;
		}
		#endregion
		#region replace aliases
		private string ReplaceAliases(string sCols, string sNewAlias)
		{
			// Swaps the token before every dot, back to the nearest space or comma, for the new
			// alias: "A0.Name, A3.IP" with S1 gives "S1.Name, S1.IP".
			int i = sCols.IndexOf(".");
			while(i>-1)
			{
				string sContain = sCols.Substring(0,i);
				int iSpace = sContain.LastIndexOf(" ");
				int iComma = sContain.LastIndexOf(",");
				if(iSpace == -1 && iComma == -1)
						sCols = sNewAlias + sCols.Substring(i);
				else if(iSpace < iComma)
					sCols = sCols.Substring(0,i - (i - iComma) + 1) + sNewAlias + sCols.Substring(i);
				else
					sCols = sCols.Substring(0,i - (i - iSpace) + 1) + sNewAlias + sCols.Substring(i);
				i = sCols.IndexOf(".", i + 1);
			}
			return sCols;
		}
		#endregion

		#endregion
		/// <summary>
		/// Decode the string twice
		/// </summary>
		/// <param name="encodedValue"></param>
		/// <returns></returns>
		private string DecodeValue(string encodedValue)
		{
			// Decoding twice turns "%2520" into "%20" and then into a space; text with no escapes
			// comes back unchanged.
			string sValue = Server.UrlDecode(encodedValue);
			sValue = Server.UrlDecode(sValue);
			return sValue;
		}
		/// <summary>
		/// This gets the session state either from the report database, the posted data or the session data
		/// </summary>
		private void LoadSessionState()
		{
			// Parameters come from one of three places: a saved entry when RunReport is a positive
			// number, the request on a first visit, or the hidden text boxes on postback.
			// Scheduled, Detail and CoreServers are read from the request whenever there is no
			// saved entry. The cr value then locates the definition. The definition sets the
			// field, sort, header and group arrays (null ones get defaults), the layout and output
			// type, and the flags read by BuildData and BuildSQL2. Every value is written back to
			// its hidden text box for the next postback.
			string s;
			string query="";
			string csr="";
			string soutputType="";
			string soutputFormat="";
			string sscheduled="";
			string semailFile="";
			string sShowAll="";
			string sReportNum="";
			string sIncReportNum = "";
			string sHeaders="";
			string sPickWhere = "";
			string sManager="";
			m_ConString = (string)Session["connectString"];
			//make sure there's a connection string
			if (m_ConString == null || m_ConString.Length == 0)
			{
				m_ConString = QuabeRex.GetReadonlyConString;
				Session["connectString"] = m_ConString;
			}
			string sNum = "";
			int iNum = -1;
			sNum = SolneNix.Utility.Web.GetDataFromPage(this.Page, "RunReport");
			try
			{
				// Anything non-numeric, including an empty value, gives -1 and skips the
				// saved-entry path.
				iNum = Convert.ToInt32(sNum);
			}
			catch
			{
				iNum = -1;
			}
			if(iNum>0)
			{
				//cr=0 run from report database
				DorteRen.Database.ReportListDatabase db = null;
				db = new DorteRen.Database.ReportListDatabase(m_ConString);
				DorteRen.Database.ReportItem item;
				//oldstyle getting data from private report database
				item = db.GetReport(iNum);
				if(item!=null)
				{
					if(item.URL.Length > 0)
					{
						sscheduled		= DecodeValue(item.Items["Scheduled"]);
						csr				= DecodeValue(item.Items["cr"]);
						soutputFormat	= DecodeValue(item.Items["outputFormat"]);
						m_sDetail		= DecodeValue(item.Items["Detail"]);	//if detailed, only pull back certain data from all
						query			= DecodeValue(item.Items["Query"]);
						StartDate.Text	= DecodeValue(item.Items["StartDate"]);
						EndDate.Text	= DecodeValue(item.Items["EndDate"]);
						m_sEmails		= DecodeValue(item.Items["Emails"]);
						semailFile		= DecodeValue(item.Items["EmailFile"]);
						sShowAll		= DecodeValue(item.Items["ShowAll"]);
						sReportNum		= DecodeValue(item.Items["ReportNum"]);
						sIncReportNum	= DecodeValue(item.Items["IncReportNum"]);
						m_sSelectAdd	= DecodeValue(item.Items["SELECT"]);
						m_sFromAdd		= DecodeValue(item.Items["FROM"]);
						m_sWhereAdd		= DecodeValue(item.Items["WHERE"]).Replace("''","'").Replace("(',","('',").Replace("(')","('')");
						m_sOrderbyAdd	= DecodeValue(item.Items["ORDERBY"]);
						m_sSelectComboAdd	= DecodeValue(item.Items["SELECTCOMBO"]);
						m_sFromComboAdd		= DecodeValue(item.Items["FROMCOMBO"]);
						m_sWhereComboAdd	= DecodeValue(item.Items["WHERECOMBO"]);
						m_sOrderbyComboAdd	= DecodeValue(item.Items["ORDERBYCOMBO"]);
						sHeaders			= DecodeValue(item.Items["HEADERS"]);
						m_sTableAlias		= DecodeValue(item.Items["TableAlias"]);
						m_sTableName		= DecodeValue(item.Items["TableName"]);
						m_sInExTableName	= DecodeValue(item.Items["InExTablename"]);
						m_ACTableName		= DecodeValue(item.Items["ACTableName"]);
						m_sTableAlias2		= DecodeValue(item.Items["TableAlias2"]);
						m_sTableName2		= DecodeValue(item.Items["TableName2"]);
						ReportType.Text		= DecodeValue(item.Items["ReportType"]);
						SpecialSort.Text	= DecodeValue(item.Items["SpecialSort"]);
						ShowMaxOnly.Text	= DecodeValue(item.Items["ShowMaxOnly"]);
						NumberOp.Text		= DecodeValue(item.Items["NumberOp"]);
						NumberVal.Text		= DecodeValue(item.Items["NumberVal"]);
						m_SelectedValues	= DecodeValue(item.Items["SelectedValues"]);
						sPickWhere = DecodeValue(item.Items["PICKWHERE"]);
						PickWhere.Text = sPickWhere;
						sManager = DecodeValue(item.Items["MANAGER"]);
						Manager.Text = sManager;
						//this is only the case in old data base
						m_sSaveFileName = item.Items["filename"];
						soutputType		= DecodeValue(item.Items["outputType"]);
					}
					else
					{
						// An entry without a URL leaves every parameter empty, so the cr check
						// below throws.
						Response.Write("The URL is missing from the database.\r\n");
					}
				}
			}
			else
			{
				// See if this is called from another page.
				sscheduled		= SolneNix.Utility.Web.GetDataFromPage(this.Page, "Scheduled");
				m_sDetail		= SolneNix.Utility.Web.GetDataFromPage(this.Page, "Detail");	//if detailed, only pull back certain data from all
				// CoreServers is URL-decoded once here.
				m_sMultiCore	= HttpUtility.UrlDecode(SolneNix.Utility.Web.GetDataFromPage(this.Page, "CoreServers"));
				if(!IsPostBack)
				{
					csr				= SolneNix.Utility.Web.GetDataFromPage(this.Page, "cr");
					soutputFormat	= SolneNix.Utility.Web.GetDataFromPage(this.Page, "outputFormat");
					query			= SolneNix.Utility.Web.GetDataFromPage(this.Page, "Query");
					StartDate.Text	= SolneNix.Utility.Web.GetDataFromPage(this.Page, "StartDate");
					EndDate.Text	= SolneNix.Utility.Web.GetDataFromPage(this.Page, "EndDate");
					m_sEmails		= SolneNix.Utility.Web.GetDataFromPage(this.Page, "Emails");
					semailFile		= SolneNix.Utility.Web.GetDataFromPage(this.Page, "EmailFile");
					sShowAll		= SolneNix.Utility.Web.GetDataFromPage(this.Page, "ShowAll");
					sReportNum		= SolneNix.Utility.Web.GetDataFromPage(this.Page, "ReportNum");
					sIncReportNum	= SolneNix.Utility.Web.GetDataFromPage(this.Page, "IncReportNum");
					m_sSelectAdd	= DecodeValue(SolneNix.Utility.Web.GetDataFromPage(this.Page, "SELECT"));
					m_sFromAdd		= DecodeValue(SolneNix.Utility.Web.GetDataFromPage(this.Page, "FROM"));
					m_sWhereAdd		= DecodeValue(SolneNix.Utility.Web.GetDataFromPage(this.Page, "WHERE")).Replace("''","'").Replace("(',","('',").Replace("(')","('')");
					m_sOrderbyAdd	= DecodeValue(SolneNix.Utility.Web.GetDataFromPage(this.Page, "ORDERBY"));
					m_sSelectComboAdd	= DecodeValue(SolneNix.Utility.Web.GetDataFromPage(this.Page, "SELECTCOMBO"));
					m_sFromComboAdd		= DecodeValue(SolneNix.Utility.Web.GetDataFromPage(this.Page, "FROMCOMBO"));
					m_sWhereComboAdd	= DecodeValue(SolneNix.Utility.Web.GetDataFromPage(this.Page, "WHERECOMBO"));
					m_sOrderbyComboAdd	= DecodeValue(SolneNix.Utility.Web.GetDataFromPage(this.Page, "ORDERBYCOMBO"));
					sHeaders			= DecodeValue(SolneNix.Utility.Web.GetDataFromPage(this.Page, "HEADERS"));
					m_sTableAlias		= SolneNix.Utility.Web.GetDataFromPage(this.Page, "TableAlias");
					m_sTableName		= SolneNix.Utility.Web.GetDataFromPage(this.Page, "TableName");
					m_sInExTableName	= SolneNix.Utility.Web.GetDataFromPage(this.Page, "InExTablename");
					m_ACTableName		= SolneNix.Utility.Web.GetDataFromPage(this.Page, "ACTableName");
					m_sTableAlias2		= SolneNix.Utility.Web.GetDataFromPage(this.Page, "TableAlias2");
					m_sTableName2		= SolneNix.Utility.Web.GetDataFromPage(this.Page, "TableName2");
					ReportType.Text		= SolneNix.Utility.Web.GetDataFromPage(this.Page, "ReportType");
					SpecialSort.Text		= SolneNix.Utility.Web.GetDataFromPage(this.Page, "SpecialSort");
					ShowMaxOnly.Text		= SolneNix.Utility.Web.GetDataFromPage(this.Page, "ShowMaxOnly");
					NumberOp.Text				= HttpUtility.UrlDecode(SolneNix.Utility.Web.GetDataFromPage(this.Page, "NumberOp"));
					NumberVal.Text				= SolneNix.Utility.Web.GetDataFromPage(this.Page, "NumberVal");
					m_SelectedValues		= SolneNix.Utility.Web.GetDataFromPage(this.Page, "SelectedValues");
					sPickWhere = SolneNix.Utility.Web.GetDataFromPage(this.Page, "PICKWHERE");
					PickWhere.Text = sPickWhere;
					sManager = SolneNix.Utility.Web.GetDataFromPage(this.Page, "MANAGER");
					Manager.Text = sManager;
					soutputType		= SolneNix.Utility.Web.GetDataFromPage(this.Page, "OutputType");
					m_sSaveFileName		= SolneNix.Utility.Web.GetDataFromPage(this.Page, "FileName");
				}
				else
				{
					//I had problems keeping css attributes on a refresh
					csr=cr.Text;
					soutputFormat=outputFormat.Text;
					m_sSaveFileName=filename.Text;
					soutputType=outputType.Text;
					m_sEmails=Emails.Text;
					semailFile=EmailFile.Text;
					sShowAll=ShowAll.Text;
					sReportNum=ReportNum.Text;
					sIncReportNum=IncReportNum.Text;
					m_sSelectAdd=SELECT.Text;
					m_sFromAdd=FROM.Text;
					m_sWhereAdd=WHERE.Text;
					m_sOrderbyAdd=ORDERBY.Text;
					m_sSelectComboAdd=SELECTCOMBO.Text;
					m_sFromComboAdd=FROMCOMBO.Text;
					m_sWhereComboAdd=WHERECOMBO.Text;
					m_sOrderbyComboAdd=ORDERBYCOMBO.Text;
					sHeaders=HEADERS.Text;
					m_sTableAlias=TableAlias.Text;
					m_sTableName=TableName.Text;
					m_sInExTableName=InExTablename.Text;
					m_ACTableName=ACTableName.Text;
					m_sTableAlias2=TableAlias2.Text;
					m_sTableName2=TableName2.Text;
					m_SelectedValues	= txtSelectedValues.Text;
					sPickWhere = PickWhere.Text;
					sManager = Manager.Text;
				}
			}
			// A fresh definition is loaded on every request, postbacks included.
			xmlFile = new SolneNix.Utility.XMLReport();

			m_sCR = csr;
			cr.Text=csr;

			m_GraphType=(string)Session["GraphType"];
			// Convert LD 5.3 style of bar chart type into Flash style
			switch (m_GraphType)
			{
				case "4"://3-d side by side
					Flash3D="0";
					FlashGraphType="2";
					break;
				case "2"://stacked bar
					Flash3D="1";
					FlashGraphType="2";
					break;
				case "3"://pie chart
					Flash3D="0";
					FlashGraphType="3";
					break;
				default: //others
					Flash3D="0";
					FlashGraphType="";
					break;
			}

			DorteRen.Database.ReportSDatabase sDb = null;
			// An empty cr stops the page with an ArgumentException before any definition is
			// loaded.
			if(csr.Length == 0)
			{
				throw new ArgumentException("The cr value must be set");
			}
			try
			{
				// CR can come in, in three different methods.
				//1.  As an integer id from the database
				//2.  As an integer id from the database + other params
				//3.  As a name of a file
				int iDbId = -1;
				// "12" and "12,extra" both give id 12. Any failure in this block, including a
				// non-numeric cr or report text that is not valid XML, falls through to loading cr
				// as a file.
				try
				{
					//check if straight id in the new database way
					iDbId = Convert.ToInt32(csr);
				}
				catch
				{
					if(csr.IndexOf(",") > -1)
					{
						string ssr = csr.Substring(0,csr.IndexOf(","));
						iDbId = Convert.ToInt32(ssr);
					}
				}
				sDb = new DorteRen.Database.ReportSDatabase(m_ConString);
				DorteRen.Database.ReportSItem reportItem= sDb.GetReport(iDbId);
				System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
				doc.LoadXml(reportItem.ReportText);
				System.Xml.XmlNodeReader xnr = new System.Xml.XmlNodeReader(doc.DocumentElement);
				////To run more than one report and group the items.
				xmlFile.Load(xnr);
			}
			catch // it is a file
			{
				// A file cr without an .xml ending, compared case-insensitively, gets one, and the
				// path is mapped with Server.MapPath: "reports/x" loads the mapped
				// "reports/x.xml".
				if( ! csr.ToUpper().EndsWith(".XML"))	//old style popup, force xml extension
					csr += ".xml";
				csr = Server.MapPath(csr);
				xmlFile.Load(csr);
			}

			Logo = xmlFile[0].Logo;

			//output layout
			switch(soutputFormat.ToUpper())
			{
				case "GRID":
					m_eOutputFormat = OUTPUT_FORMAT.GRID;
					break;
				case "TOTALS":
				default:
					soutputFormat = "TOTALS";
					m_eOutputFormat = OUTPUT_FORMAT.TOTALS;
					break;
			}
			outputFormat.Text = soutputFormat;

			soutputFormat="";
			if(m_sDetail.Length>0)
			{
				// Appends the drill-down value in double quotes, with embedded double quotes
				// doubled: the value ab"c is added as "ab""c".
				m_sWhere=xmlFile[0].Detail[0].Where + @"""" + m_sDetail.Replace(@"""",@"""""") + @"""";
				m_sSubReportTitle=xmlFile[0].Detail[0].SubTitle + m_sDetail;

				m_aFields=xmlFile[0].Detail[0].Field;
				m_aSort=xmlFile[0].Detail[0].Sort;
				m_aHeaders=xmlFile[0].Detail[0].ColumnHdr;
				m_aGroup=xmlFile[0].Detail[0].Group;
				m_aFieldMod=xmlFile[0].Detail[0].FieldMod;
				//override values
				outputFormat.Text="GRID";
				m_eOutputFormat = OUTPUT_FORMAT.GRID;
			}
			else if(Query.Text.Length>0)	//overrideable query type
			{
				query=Query.Text;
			}
			else
			{
				//from XML
				m_sSubReportTitle =xmlFile[0].SubTitle;
				m_sWhere=xmlFile[0].Where;
				m_aFields = xmlFile[0].Field;
				m_aSort=xmlFile[0].Sort;
				m_aHeaders=xmlFile[0].ColumnHdr;
				m_aGroup=xmlFile[0].Group;
				m_aFieldMod=xmlFile[0].FieldMod;
			}
			//new 3.0 contructs
			m_bERPReport = xmlFile[0].IsERP;

			// NoDAL, and with it the masks, are copied to the shared wrapper before any SQL is
			// built.
			idal.NoDAL = xmlFile[0].NoDAL;

			if(idal.NoDAL)
				idal.Masks = xmlFile[0].FieldTypes;

			//override
			if (soutputFormat.Length>0)
			{
				try
				{
					m_sSubReportTitle =xmlFile[0].SubTitle;
					int iQid=Convert.ToInt32(soutputFormat);
					SolneNix.QuabeRex.Query q = new SolneNix.QuabeRex.Query(m_ConString,iQid);
					m_sWhere=q.Where;
					m_aFields = new SolneNix.Utility.FieldElement[q.Fields.Length];
					for(int i =0;i<q.Fields.Length;i++)
					{
						m_aFields[i] = new FieldElement();
						m_aFields[i].Value = q.Fields[i];
					}
					m_aSort=q.Sort;
					m_aHeaders=q.Headers;
					m_aGroup=q.Group;
					Query.Text = iQid.ToString();
				}
				catch{}
			}
			// These defaults ensure later code never meets nulls here: an empty header list, one
			// empty field element, and one empty modifier and group entry.
			if(m_aHeaders==null)	m_aHeaders= new List<ColumnElement>();
			if(m_aFields==null)
			{
				m_aFields = new SolneNix.Utility.FieldElement[1];
				m_aFields[0] = new FieldElement();
			}
			if(m_aFieldMod==null)	m_aFieldMod=new string[]{""};
			if(m_aGroup==null)	m_aGroup=new string[]{""};
			if(m_aSort==null)
			{
				m_aSort=new string[]{""};
				m_iSortCols=0;
			}
			else
				m_iSortCols=m_aSort.GetLength(0);

			m_sReportTitle=xmlFile[0].ReportTitle;
			// The subtitle is reassigned from the report here, after the branches above set it,
			// and falls back to the report title when empty.
			m_sSubReportTitle = xmlFile[0].SubTitle;
			if(m_sSubReportTitle.Length==0)
				m_sSubReportTitle = m_sReportTitle;

			filename.Text= m_sSaveFileName;

			switch(soutputType.ToUpper())
			{
				case "CSV":
					m_eOutputType = OUTPUT_TYPE.CSV;
					break;
				case "XML":
					m_eOutputType = OUTPUT_TYPE.XML;
					break;
				case "EXCEL":
					m_eOutputType = OUTPUT_TYPE.EXCEL;
					break;
				case "HTML":
				default:
					soutputType = "HTML";
					m_eOutputType = OUTPUT_TYPE.HTML;
					break;
			}
			outputType.Text= soutputType;

			Emails.Text = m_sEmails;
			EmailFile.Text = semailFile;
			// A report with DisplayTotals off always shows every computer row.
			if(!xmlFile[0].DisplayTotals)
				sShowAll = "YES";
			ShowAll.Text = sShowAll;
			if(sShowAll.ToUpper()=="YES")
				m_bShowComputers=true;
			else
				m_bShowComputers = false;

			ReportNum.Text = sReportNum;
			// Empty or non-numeric report numbers fall back to 1; include/exclude numbers below
			// fall back to -1.
			if(sReportNum.Length==0)
				m_iReportNum = 1;
			else
			{
				try
				{
					m_iReportNum = Convert.ToInt32(sReportNum);
				}
				catch
				{
					m_iReportNum=1;
				}
			}

			IncReportNum.Text = sIncReportNum;
			if(sIncReportNum.Length==0)
				m_iIncExcReport = -1;
			else
			{
				try
				{
					m_iIncExcReport = Convert.ToInt32(sIncReportNum);
				}
				catch
				{
					m_iIncExcReport=-1;
				}
			}
			// Written back so a postback reads the same fragments from these boxes.
			SELECT.Text = m_sSelectAdd;
			FROM.Text = m_sFromAdd;
			WHERE.Text = m_sWhereAdd;
			ORDERBY.Text = m_sOrderbyAdd;
			SELECTCOMBO.Text = m_sSelectComboAdd;
			FROMCOMBO.Text = m_sFromComboAdd;
			WHERECOMBO.Text = m_sWhereComboAdd;
			ORDERBYCOMBO.Text = m_sOrderbyComboAdd;
			HEADERS.Text = sHeaders;
			TableAlias.Text = m_sTableAlias;
			TableName.Text = m_sTableName;
			InExTablename.Text = m_sInExTableName;
			ACTableName.Text = m_ACTableName;
			TableAlias2.Text = m_sTableAlias2;
			TableName2.Text = m_sTableName2;
			// Only "YES", in any case, marks the run as scheduled.
			if(sscheduled.ToUpper() == "YES")
				m_bScheduled = true;
			else
				m_bScheduled = false;
			//if we are showing the special sorts, turn them on
			if(xmlFile[0].ShowSpecialSort)
			{
				m_bShowMax = (ShowMaxOnly.Text.ToUpper()=="TRUE");
				m_bSpecialSort= (SpecialSort.Text.ToUpper()=="TRUE");
			}
			//if we are showing the numberval/numberop
			if(xmlFile[0].ShowNumber)
			{
				// The number filter joins the where clause only when special sorting is off; with
				// special sorting, UpdateSpecialSortSub applies NumberOp and NumberVal instead.
				// The operator goes through Report_Run2.SafeNumberOp, and the value is wrapped in
				// double quotes.
				if(!xmlFile[0].ShowSpecialSort)
				{
					s=xmlFile[0].NumberAttribute + " " + Report_Run2.SafeNumberOp(NumberOp.Text) + @" """ + NumberVal.Text + @"""";
					if(m_sWhere!=null && m_sWhere.Length>0)
						m_sWhere=m_sWhere + " AND " + s;
					else
						m_sWhere = s;
				}
			}
			//new type of pick children special control
			m_SelectedValues = HttpUtility.UrlDecode(m_SelectedValues);
			txtSelectedValues.Text = m_SelectedValues;
			//old style pick children from context menu:  page collects attributes from root selected and pickwhere gets set
			if (xmlFile[0].PickAttrs != null)
			{
				// Pick conditions are decoded twice, through DecodeValue.
				m_PickWhere = DecodeValue(sPickWhere);
			}

			//special for audit control manager handling
			if(xmlFile[0].Manager != null)
			{
				if(sManager !=null && sManager.Length>0)
				{
					sManager = HttpUtility.UrlDecode(sManager);
				}
			}
			// Enables duplicate-computer removal in GetFormattedData.
			m_bOneComputer = xmlFile[0].OneComputer;
		}
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			// InitializeComponent runs before base.OnInit, so the Load handler is attached before
			// the load phase.
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			Load += new System.EventHandler(this.Page_Load);
			this.Grid.TemplateSelection += new DorteRen.WebControls.ExpandableGridTemplateSelectionEventHandler(this.Grid_TemplateSelection);

		}
		#region Manager handling
		private string BuildManagers(string sSQL, string sManagers, string sConString)
		{
			// Restricts a query to a manager and everyone below them. Each comma-separated name is
			// expanded through AddSubManagers, and the collected names become a quoted IN list on
			// the parent attribute column of table B1, joined to A0 on the id column. The
			// manager's display name is looked up with a parameter, falls back to the Manager box
			// text, and is prepended as a Manager column; this requires the SQL to start with
			// "SELECT DISTINCT ". The parent attribute is also prepended to m_aFields and m_aSort,
			// and m_iSortCols grows by one, each time this runs.
			if(sConString == null)
				sConString = m_ConString;

			DorteRen.Database.SingleDatabase db = new DorteRen.Database.SingleDatabase(sConString);
			if(sManagers==null || sManagers.Length==0)
				return sSQL;
			ArrayList arr = new ArrayList();
			DorteRen.Database.SingleAttribute attrParent = new DorteRen.Database.SingleAttribute(db, xmlFile[0].Manager.Parent);
			DorteRen.Database.SingleAttribute attrChild = new DorteRen.Database.SingleAttribute(db, xmlFile[0].Manager.Child);
			DorteRen.Database.SingleAttribute attrDisplay = new DorteRen.Database.SingleAttribute(db, xmlFile[0].Manager.Display);
			string[] s = sManagers.Split(",".ToCharArray());
			if(s==null)
				return sSQL;

			//do one step removed manager
			for(int i =0;i<s.Length;i++)
			{
				AddSubManagers(s[i],ref attrParent,ref attrChild,ref arr);
			}
			//if there was multiple managers, do the sql
			if(arr.Count>0)
			{
				string sM="";
				for(int i=0;i<arr.Count;i++)
				{
					// Quotes in names are doubled: names A and B'C give 'A', 'B''C'.
					sM+= "'" + ((string)arr[i]).Replace("'", "''") + "'";
					if(i<arr.Count-1)
						sM+=", ";
				}
				string sFilike = @"SELECT " + attrDisplay.Column + " FROM " + attrDisplay.Table + " WHERE " + attrDisplay.GetIdnColumn() + " IN (SELECT DISTINCT " + attrParent.GetIdnColumn() + " FROM " + attrParent.Table + " WHERE " + attrParent.Column + " = ?)";
				//create a part to show the manager as a field
				string s1 = attrParent.DB.Get_Single_Value_Param(sFilike, attrParent.Table, Manager.Text);
				if (s1 == null || s1.Length == 0)
					s1 = Manager.Text;		//use original name if its not found
				//SELECT DISTINCT '<name>' AS Manager, A0.Computer_Idn, ....
				sSQL = @"SELECT DISTINCT '" + s1.Replace("'","''") + @"' AS Manager, " + sSQL.Substring("SELECT DISTINCT ".Length);


				int iPos = sSQL.IndexOf(" WHERE ");
				if(iPos>-1)
				{
					sSQL = sSQL.Substring(0,iPos + " WHERE ".Length) + " B1." + attrParent.Column + " IN (" + sM + ") AND A0." + attrParent.GetIdnColumn() + " = B1." + attrParent.GetIdnColumn() + " AND " + sSQL.Substring(iPos + " WHERE ".Length);
				}
				//this comes later so it has to be after the WHERE alteration
				iPos = sSQL.IndexOf(" FROM ");
				if(iPos>-1)
					sSQL = sSQL.Substring(0, iPos + " FROM ".Length) + attrParent.Table + " B1, " + sSQL.Substring(iPos + " FROM ".Length);
				//process data for new fields at the end
				SolneNix.Utility.FieldElement[] myFields = new SolneNix.Utility.FieldElement[m_aFields.Length + 1];
				myFields[0] = new FieldElement();
				myFields[0].Value = attrParent.BNF;
				for(int i =0;i<m_aFields.Length;i++)
					myFields[i+1] = m_aFields[i];
				m_aFields = myFields;
				//add in the sorting manager column
				if(m_aSort!=null && m_aSort.Length ==1 && m_aSort[0]=="")
					m_aSort[0] = attrParent.BNF;
				else if(m_aSort==null)
					m_aSort = new string[]{attrParent.BNF};
				else
				{
					// Otherwise the parent attribute goes first: {"X"} becomes {parent, "X"}. A
					// list holding only an empty string was replaced outright above.
					string[] mySort = new string[m_aSort.Length + 1];
					mySort[0] = attrParent.BNF;
					for(int i =0;i<m_aSort.Length;i ++)
						mySort[i+1] = m_aSort[i];
					m_aSort = mySort;
				}
				m_iSortCols++;
			}

			return sSQL;
		}
		private void AddSubManagers(string sName, ref DorteRen.Database.SingleAttribute saParent, ref DorteRen.Database.SingleAttribute saChild, ref ArrayList arr)
		{
			// Walks the reporting tree depth first. The trimmed name is recorded, then every child
			// name found by a parameterised query on the parent attribute is walked in turn. A
			// name already in arr is skipped, which also stops cycles: if A manages B, B manages C
			// and C manages A, arr ends as A, B, C.
			if(sName==null || sName.Length==0)
				return;

			sName = sName.TrimEnd();

			if(arr.Contains(sName))
				return;
			arr.Add(sName);
			string sFilike = @"SELECT DISTINCT " + saChild.Column + " FROM " + saChild.Table + " WHERE " + saChild.GetIdnColumn() + " IN ( SELECT " + saParent.GetIdnColumn() + " FROM " + saParent.Table + " WHERE " + saParent.Column + " = ?)";
			DataTable dt = saParent.DB.Get_TableValues_Param(sFilike, saParent.Column, sName);
			if(dt==null)
				return;
			for(int i =0;i<dt.Rows.Count;i++)
				AddSubManagers(dt.Rows[i][0].ToString(), ref saParent, ref saChild, ref arr);
		}
		#endregion

		private string BuildPostVals()
		{
			// Hidden inputs carrying the run parameters to the schedule page, attribute-encoded,
			// with the current address URL-encoded as URL.
			return "<input type=hidden name=cr value=\"" + HttpUtility.HtmlAttributeEncode(cr.Text) +
				"\"><input type=hidden name=filename value=\"" + HttpUtility.HtmlAttributeEncode(filename.Text) + 
				"\"><input type=hidden name=outputType value=\"" + HttpUtility.HtmlAttributeEncode(outputType.Text) + 
				"\"><input type=hidden name=outputFormat value=\"" + HttpUtility.HtmlAttributeEncode(outputFormat.Text) + 
				"\"><input type=hidden name=Emails value=\"" + HttpUtility.HtmlAttributeEncode(Emails.Text) + 
				"\"><input type=hidden name=EmailFile value=\"" + HttpUtility.HtmlAttributeEncode(EmailFile.Text) + 
				"\"><input type=hidden name=ShowAll value=\"" + HttpUtility.HtmlAttributeEncode(ShowAll.Text) + 
				"\"><input type=hidden name=ReportNum value=\"" + HttpUtility.HtmlAttributeEncode(ReportNum.Text) + 
				"\"><input type=hidden name=SELECT value=\"" + HttpUtility.HtmlAttributeEncode(SELECT.Text) +
				"\"><input type=hidden name=FROM value=\"" + HttpUtility.HtmlAttributeEncode(FROM.Text) +
				"\"><input type=hidden name=WHERE value=\"" + HttpUtility.HtmlAttributeEncode(WHERE.Text) +
				"\"><input type=hidden name=ORDERBY value=\"" + HttpUtility.HtmlAttributeEncode(ORDERBY.Text) +
				"\"><input type=hidden name=HEADERS value=\"" + HttpUtility.HtmlAttributeEncode(HEADERS.Text) +
				"\"><input type=hidden name=TableAlias value=\"" + HttpUtility.HtmlAttributeEncode(TableAlias.Text) +
				"\"><input type=hidden name=TableName value=\"" + HttpUtility.HtmlAttributeEncode(TableName.Text) +
				"\"><input type=hidden name=URL value=\"" + HttpUtility.UrlEncode(Page.Page.Request.Url.AbsoluteUri) +
				"\"><input type=hidden name=Query value=\"" + HttpUtility.HtmlAttributeEncode(Query.Text) +
				"\"><input type=hidden name=ReportType value=\"" + HttpUtility.HtmlAttributeEncode(ReportType.Text) + "\">";
			}

		private void ScheduleMe_Click(object sender, System.EventArgs e)
		{
			// Sends a page whose only content is a form that posts the run parameters with
			// Operation Schedule to the schedule page in a new window. It then ends the response,
			// so nothing else renders.
			string sSubmitTo = "MP_Report_Schedule.aspx";
			Response.Write("<HTML><BODY>");
			Response.Write("<form name=xfer id=xfer method=post action=" + sSubmitTo + " target=\"_blank\">");
			Response.Write("<input type=hidden name=Operation value=\"Schedule\">" + BuildPostVals());
			Response.Write("</form><script>xfer.submit();</script></BODY></HTML>");
			Response.End();
	}

		private void SaveMe_Click(object sender, System.EventArgs e)
		{
			// Same as ScheduleMe_Click, but with Operation Save.
			string sSubmitTo = "MP_Report_Schedule.aspx";
			Response.Write("<HTML><BODY>");
			Response.Write("<form name=xfer id=xfer method=post action=" + sSubmitTo + " target=\"_blank\">");
			Response.Write("<input type=hidden name=Operation value=\"Save\">" + BuildPostVals());
			Response.Write("</form><script>xfer.submit();</script></BODY></HTML>");
			Response.End();
		}

		private void CreateGroup_Click(object sender, EventArgs e)
		{
			// Posts the report title and the Computers value to CreateGroup.aspx in a new window.
			// Without Response.End, the normal page output follows this form.
			string sSubmitTo = "CreateGroup.aspx";
			Response.Write("<HTML><BODY>");
			Response.Write("<form name=xfer id=xfer method=post action=" + sSubmitTo + " target=\"_blank\">");
			Response.Write("\t<input type=hidden name=ReportName value=\"" + HttpUtility.HtmlAttributeEncode(m_sReportTitle) + "\">");
			Response.Write("\t<input type=hidden name=Computers value=\"" + HttpUtility.HtmlAttributeEncode(Computers.Text) + "\">");
			Response.Write("</form><script>xfer.submit();</script></BODY></HTML>");
		}
	}
}
