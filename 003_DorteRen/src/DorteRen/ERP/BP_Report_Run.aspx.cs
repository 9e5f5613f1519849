/*
 * Runs one report request and renders it as a grid, a graph or a downloadable Excel, XML or CSV
 * file. Page_Load calls LoadSessionState first, which reads the parameters from a saved report
 * record, the request or the posted hidden text boxes, loads the report definition into xmlFile
 * and fills the member fields that every later step reads. BuildData then either builds SQL
 * through BuildSQL, BuildSQL2 and UpdateSpecialSort and formats the rows in GetFormattedData, or
 * asks a BaseWebReport class loaded by reflection for a table. FormatTotals and BuildColumns then
 * shape that table into grouped grid columns. BindData, called only on the first load, adds child
 * rows from LoadChildData and chooses the output. On postbacks the sort, filter and reset handlers
 * rebind the same table through a DataView, and the Save, Schedule and CreateGroup buttons repost
 * values to other pages.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using SolneNix.QuabeRex;
using SolneNix.Web;
using SolneNix.Utility;
using DorteRen.Web;
using DorteRen.Database;

namespace DorteRen.ERP
{
	/// <summary>
	/// Page whose fields are written by LoadSessionState on each request and read by the query and
	/// binding methods, most of which index xmlFile[0] and so cannot run before it; it uses
	/// SaveAsExcel, SaveAsXml and SaveAsCSV from SQLSaveStatePage and overrides its
	/// CreateTableFromTable.
	/// </summary>
	public class Report_Run2 : SQLSaveStatePage
	{
		

		#region Member Variables
		//XML column variables
		private FieldElement []		m_aFields;
		/// <summary>
		/// Sort column expressions from the definition, a detail entry or a saved query.
		/// LoadSessionState replaces null with one empty entry and sets m_iSortCols from the
		/// length, and BuildManagers may insert the manager attribute at the front.
		/// </summary>
		private string []			m_aSort;
		/// <summary>
		/// Column display names. GetFormattedData names the formatted columns from this list by
		/// position, after the added header columns, and BuildData renames a report class's columns
		/// with it when the counts match.
		/// </summary>
		private List<ColumnElement>	m_aHeaders;
		private string[]			m_aGroup;
		/// <summary>
		/// Names of the leading columns that the SELECT addition puts before the report columns,
		/// one per CRLF-separated line of HEADERS; BuildSQL2 sets it to null when the definition
		/// has NoBUAdd, and the graph path passes null in its place.
		/// </summary>
		private string[]			m_aHeadersAdd;
		/// <summary>
		/// Starts as the number of sort expressions and grows with the ORDER BY additions counted
		/// in BuildSQL2 and by one in BuildManagers; FormatTotals, RemoveDupeComputers and
		/// CreateTableFromTable treat the first this many columns as the grouping columns.
		/// </summary>
		private int					m_iSortCols = 0;		//How many columns are just for sorting.
		/// <summary>
		/// The flag keeps repeated BuildSQL2 calls, one per UNION half or core server, from
		/// counting the same ORDER BY columns twice.
		/// </summary>
		private bool				m_bSortColsAdded = false;	//Order by columns already counted in m_iSortCols.
		/// <summary>
		/// Column count taken in BuildData after the delete column is removed and before
		/// FormatTotals appends its Totals columns; BuildColumns and CreateTableFromTable stop at
		/// this index and treat the appended counters separately.
		/// </summary>
		private int					m_iBeforeCountsColCount;

		//Generic Variables
		public const string	TOTALS_NAME = "Totals";
		/// <summary>
		/// Mask table from idal.GetMasks with one column per field: row 1 holds the type name that
		/// GetFormattedData tests for "INT", "DATE" or "DATETIME", and row 0 holds the mask text
		/// passed to FormatInteger.
		/// </summary>
		private string[,]	m_aMasks;
		/// <summary>
		/// Per-field replacement texts; a non-empty entry at index i makes BuildSQL2 build a
		/// ColumnRepl for field i.
		/// </summary>
		private string[]	m_aFieldMod;

		//XML file class
		private XMLReport	xmlFile;

		protected DorteRen.WebControls.ExpandableGrid Grid;
		protected System.Web.UI.WebControls.Literal ReportTitle;
		protected System.Web.UI.WebControls.Literal ReportSubTitle;
		protected System.Web.UI.WebControls.Button ScheduleMe;
		protected System.Web.UI.WebControls.Literal NoData;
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
		protected System.Web.UI.WebControls.TextBox IncReportNum;
		protected System.Web.UI.WebControls.Button ResetFilter;
		protected System.Web.UI.WebControls.TextBox TableAlias2;
		protected System.Web.UI.WebControls.TextBox TableName2;
		protected System.Web.UI.WebControls.TextBox SortCol;
		protected System.Web.UI.WebControls.TextBox SortDir;
		protected System.Web.UI.WebControls.TextBox Filter;

		private System.Data.DataSet Ds = null;
		/// <summary>
		/// Built by BuildData on every request, postbacks included; it is null or empty when
		/// nothing is returned, and dv wraps it for the sort and filter handlers.
		/// </summary>
		private System.Data.DataTable m_Dt = null;
		private System.Data.DataView dv = null;
		//Session State Vars
		private string	m_sWhere="";
		private string	m_PickWhere = "";
		private string	m_sReportTitle="";
		private string	m_sSubReportTitle="";
		/// <summary>
		/// Comma-separated row counts from CreateCountsTable, for example "2,0" for two rows whose
		/// second column holds 2 and a non-number.
		/// </summary>
		public	string	m_FlashValues = "";
		public	string	GraphVis 	= "true";
		public	string	GraphH 		= "0";
		public	string	GraphW 		= "0";
		public	string	GraphLabelArray = "";
		public string[] LegendKey	= new string[12];

		/// <summary>
		/// One "links[i]= ..." JavaScript line per row, built by BindData in graph mode; each opens
		/// mp_report_run.aspx with the row's first column as Detail.
		/// </summary>
		public	string	GraphLinks	= "";
		public  string	m_GraphType	= "";
		public  string	FlashGraphType = "";
		public	string	Flash3D = "0";

		/// <summary>
		/// SQL fragments that BuildSQL2 splices into the generated query. Each may hold several
		/// parts separated by "\r", one part per UNION branch, and each part carries its own
		/// SELECT, FROM, WHERE or ORDER BY keyword, because splicing replaces the generated keyword
		/// with the part.
		/// </summary>
		private string	m_sWhereAdd="";
		private string	m_sSelectAdd="";
		private string	m_sFromAdd="";
		private string	m_sOrderbyAdd="";
		/// <summary>
		/// Used in place of the four fragments above when the report's first field starts with
		/// Combined and the first field passed in starts with DEVICE.
		/// </summary>
		private string	m_sWhereComboAdd="";
		private string	m_sSelectComboAdd="";
		private string	m_sFromComboAdd="";
		private string	m_sOrderbyComboAdd="";
		private string  m_sTableAlias="";
		private string  m_sTableName="";
		private string  m_sTableAlias2="";
		private string  m_sTableName2="";
		private string	m_sInExTableName="";
		
		/// <summary>
		/// LoadSessionState overwrites this with xmlFile[0].IsERP; BuildSQL2 calls GetERPSQL when
		/// it is true and GetSQL otherwise.
		/// </summary>
		private bool	m_bERPReport = true;	//Set this to true if the system is an ERP system.
		private bool	m_bScheduled=false;
		private string	m_sSaveFileName="";

		private	OUTPUT_TYPE		m_eOutputType		= OUTPUT_TYPE.HTML;
		private	OUTPUT_FORMAT	m_eOutputFormat		= OUTPUT_FORMAT.TOTALS;
		private string			m_sEmails			= "";

		private bool			m_bShowComputers	= false;
		private int				m_iReportNum		= 1;
		
		/// <summary>
		/// -1 calls the report class's plain GetDataTable; any other value, parsed from
		/// IncReportNum, goes to its integer overload.
		/// </summary>
		private int				m_iIncExcReport		= -1;
		private	SolneNix.QuabeRex.DalWrapper	idal = new DalWrapper();
		
		private string			m_ConString			= "";
		private string			m_sDetail			= "";
		private string			m_sCR				= "";
		
		/// <summary>
		/// Comma-separated core server keys. When it is non-empty, BuildSQL unions one query per
		/// server and BuildData wraps a graph query in a SUM(MPCOUNT) grouping.
		/// </summary>
		private string			m_sMultiCore		= "";
		private string			m_SelectedValues	= "";
		private bool			m_bOneComputer		= false;

		/// <summary>
		/// Matching "\r"-separated FROM and WHERE lists for BuildDeptSQL. LoadSessionState clears
		/// both on postbacks, which makes BuildDeptSQL return the child query unchanged.
		/// </summary>
		private string			m_WhereAdd			= "";
		private string			m_sFroms			= "";
		/// <summary>
		/// Comma-separated group numbers for the child query placeholders and the report class;
		/// "-1" selects the global placeholders in LoadChildData.
		/// </summary>
		private string			m_List1				= "";
		private string			m_List2				= "";

		
		private bool			m_bShowMax			= false;
		private bool			m_bSpecialSort		= false;
		private bool			m_bDeleteOrderIdn	= false;
		private string			m_DBError			= "";
		private string			m_ACTableName		= "";

		private System.Collections.Specialized.NameValueCollection m_SQL = new System.Collections.Specialized.NameValueCollection();

		protected string		Logo				= "";
		private bool			m_bNoAddExtraHeaders	= false;
		#endregion

		/// <summary>
		/// Returns false only when SortDir holds "ASC", and true for any other text, empty
		/// included.
		/// </summary>
		public bool ASC
		{
			get { return (SortDir.Text == "ASC") ? false : true; }
		}
		/// <summary>
		/// Sort and filter state lives in text boxes so that it is posted back between requests.
		/// </summary>
		public string SortColumn
		{
			get { return SortCol.Text; }
			set { SortCol.Text = value; }
		}
		public string SortDirection
		{
			get { return SortDir.Text; }
			set { SortDir.Text = value; }
		}
		public string FilterView
		{
			get { return Filter.Text; }
			set { Filter.Text = value; }
		}
		public System.Data.DataTable Dt
		{
			get { return m_Dt; }
		}
		public DataView Dv
		{
			get { return dv; }
			set { dv = value; }
		}
		protected System.Web.UI.WebControls.Button CreateGroup;
		protected System.Web.UI.WebControls.TextBox Computers;
		public bool DisplayHeaderStuff{ get { return (!DisplayGraph() && m_eOutputType == OUTPUT_TYPE.HTML && m_eOutputFormat == OUTPUT_FORMAT.GRID && !m_bScheduled  ); } }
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
		protected System.Web.UI.WebControls.Literal DateRunLiteral;
		private void LocalizePage()
		{
			DateRunLiteral.Text = Resources.WebResources.DateRun;
		}
		/// <summary>
		/// Order matters here. LoadSessionState fills xmlFile and the fields that BuildData reads.
		/// BuildData runs on every request so that m_Dt exists for the sort, filter and reset
		/// handlers, which run after Load.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			this.Grid.ItemStyle.BorderColor = System.Drawing.Color.Transparent;
			this.Grid.HeaderStyle.BackColor = System.Drawing.Color.Transparent;
			LocalizePage();
			LegendKey[0]	= "key_dkred.gif";
			LegendKey[1]	= "key_salmon.gif";
			LegendKey[2]	= "key_green.gif";
			LegendKey[3]	= "key_purple.gif";
			LegendKey[4]	= "key_blue.gif";
			LegendKey[5]	= "key_ltblue.gif";
			LegendKey[6]	= "key_ltpruple.gif";
			LegendKey[7]	= "key_skyblue.gif";
			LegendKey[8]	= "key_ltgreen.gif";
			LegendKey[9]	= "key_yellowgreen.gif";
			LegendKey[10]	= "key_yellow.gif";
			LegendKey[11]	= "key_orange.gif";

			this.ResetFilter.Command += new System.Web.UI.WebControls.CommandEventHandler(this.Reset_Command);
			LoadSessionState();
			BuildData();
			DateRun.Text = DateTime.Now.ToShortDateString();
			dv = new DataView(m_Dt);
			// The first load goes through BindData, which adds child rows and may write a file;
			// postbacks bind m_Dt alone, so child rows and file output happen only on the first
			// request.
			if(!Page.IsPostBack)
			{
				BindData("");
			}
			else
			{
				Grid.DataSource = m_Dt;
				Grid.DataBind();
			}
			// A fresh view is made after binding, so handlers that run after Load start from the
			// unfiltered m_Dt.
			dv = new DataView(m_Dt);
			this.CreateGroup.Click += new System.EventHandler(this.CreateGroup_Click);
		}
		private void LoadDal(ref DalWrapper dal)
		{
			LoadDal(ref dal, (string)Session["connectString"]);
		}
		private void LoadDal(ref DalWrapper dal, string sConString)
		{
			dal.LoadLanguage(sConString, "ENU");
		}

		/// <summary>
		/// Returns the text after the first "." up to the next comma or space, whichever comes
		/// first. "SELECT A0.Name, COUNT(*) AS MPCOUNT FROM T" gives "Name", and SQL without a dot
		/// gives "".
		/// </summary>
		private string GetFirstCol(string sSQL)
		{
			string sFirstCol = "";
			int iStart, iEnd;

			iStart = sSQL.IndexOf(".");
			if(iStart>-1)
			{
				iStart = iStart + 1;
				int iEnd1 = sSQL.IndexOf(",",iStart);
				int iEnd2 = sSQL.IndexOf(" ",iStart);
				if(iEnd1>-1 && iEnd1<iEnd2)iEnd2=iEnd1;
				sFirstCol = sSQL.Substring(iStart, iEnd2-iStart);
			}
			return sFirstCol;
		}
		/// <summary>
		/// Produces m_Dt from either SQL or a report class, then sets the titles, the no-data
		/// message and the button visibility, and adds totals and grid columns when rows came back.
		/// </summary>
		private void BuildData()
		{			
			DataTable dbTable=null;
			LoadDal(ref idal);
			string sSQL	= "";
			
			m_DBError = "";
			// An empty DLLName means the report is defined by fields and SQL; otherwise a class in
			// a DLL supplies the table.
			if(xmlFile[0].DLLName.Length==0)
			{
				sSQL = BuildSQL(m_sWhere, m_aSort, m_aGroup, m_aFields,0);
				//Store the masks here.
				string [] sCols = new string[m_aFields.Length];
				for(int i=0; i<m_aFields.Length; i++) sCols[i] = m_aFields[i].Value;
				// Masks are looked up from the field values, one per field, so that
				// GetFormattedData can format each column by position.
				m_aMasks = idal.GetMasks(m_ConString, sCols);

				idal.ConClear();
				// A graph passes null for the added headers, so its table keeps only the report
				// columns, and it gets a 550 by 400 size; the grid size stays 0 by 0.
				if(DisplayGraph())
				{
					if(m_sMultiCore.Length>0)
					{
						// Several core servers return one count row per server for the same value,
						// so the union is wrapped to sum MPCOUNT by the first column: branches
						// returning ("X", 3) and ("X", 2) become ("X", 5). The ORDER BY is cut
						// first because SQL Server rejects it inside a derived table without TOP.
						if(sSQL.IndexOf(" ORDER BY ")>0)sSQL = sSQL.Substring(0,sSQL.IndexOf(" ORDER BY"));
						string s = GetFirstCol(sSQL);
						sSQL = "SELECT "+s+", SUM(MPCOUNT) FROM ("+sSQL+") AS TEST GROUP BY "+s+" ORDER BY "+s;
					}
					dbTable = GetFormattedData(sSQL, m_aMasks, null, m_aSort, m_aHeaders);
					GraphW = "550";
					GraphH = "400";
				}
				else
				{
					dbTable = GetFormattedData(sSQL, m_aMasks, m_aHeadersAdd, m_aSort, m_aHeaders);
					GraphW = "0";
					GraphH = "0";
				}
			}
			else
			{
				// The DLL is taken from the bin folder of the application root when the page sits
				// directly in it, and otherwise from the bin folder one level above the page's
				// folder. For "/app/ERP/Page.aspx" under application "/app", the path becomes
				// "/app/bin/".
				string path = Context.Request.Url.AbsolutePath;
				path = path.Substring(0, path.LastIndexOf("/"));
				if(path==Request.ApplicationPath.TrimEnd('/'))
					path+= "/bin/";
				else
					path = path.Substring(0, path.LastIndexOf("/")) + "/bin/";
				path = Server.MapPath(path + xmlFile[0].DLLName+ ".dll");

				// The class named by DLLClass must derive from BaseWebReport, because the new
				// instance is cast to it.
				System.Reflection.Assembly asm = System.Reflection.Assembly.LoadFile(path);
				System.Type type = asm.GetType(xmlFile[0].DLLClass);
				BaseWebReport rep  = (BaseWebReport)Activator.CreateInstance(type);

				rep.ShowComputers = m_bShowComputers;
				if(xmlFile[0].ShowDate)
				{
					// Convert.ToDateTime throws here when StartDate or EndDate is empty or
					// unreadable.
					rep.StartDate	= Convert.ToDateTime(StartDate.Text);
					rep.EndDate		= Convert.ToDateTime(EndDate.Text);
				}
				rep.ShowGrid = (m_eOutputFormat == OUTPUT_FORMAT.GRID);

				rep.List1 = m_List1;
				rep.List2 = m_List2;

				//Itterate through the actions.
				if(m_iIncExcReport>-1)
				{
					// Precedence: an IncReportNum value wins, then a PickWhere containing " IN
					// ('", then the plain call. A PickWhere without " IN ('" leaves dbTable null.
					dbTable = rep.GetDataTable(xmlFile, m_iIncExcReport);
				}
				else if(m_PickWhere!=null && m_PickWhere.Trim().Length > 0)
				{
					// The text from the quote after " IN (" onward is trimmed, and its last three
					// characters are dropped before it goes to the report class.
					int iStart = m_PickWhere.IndexOf(" IN ('");
					if(iStart>-1)
					{
						string sReps = m_PickWhere.Substring(iStart+5).Trim();
						sReps = sReps.Substring(0,sReps.Length-3);
						dbTable = rep.GetDataTable(xmlFile, sReps);
					}
				}
				else
				{
					dbTable = rep.GetDataTable(xmlFile);
				}
				//Very odd bug in .NET if the columns are not renamed then paging doesn't work.
				if(m_aHeaders!=null && dbTable!=null && m_aHeaders.Count == dbTable.Columns.Count)
				{
					// Renaming happens only when the header count equals the column count;
					// otherwise the report class's own names stay.
					for(int i=0; i<m_aHeaders.Count; i++)
						dbTable.Columns[i].ColumnName = m_aHeaders[i].Name;
				}
			}
			// An empty result still reaches m_Dt below, as null or as an empty table.
			if(dbTable == null || dbTable.Rows.Count==0)
			{
				ReportTitle.Text = m_sReportTitle;
				ReportSubTitle.Text = m_sSubReportTitle;
				NoData.Visible = true;
				NoData.Text = Resources.WebResources.NoDataReturned;
				if(m_bScheduled || DisplayGraph())
				{
					ScheduleMe.Visible = false;
					SaveMe.Visible = false;
				} 
				// The error text from GetFormattedData, including the SQL, is written straight
				// into the response.
				if(m_DBError!="") Response.Write("DB Error " + m_DBError);
			}
			else
			{
				//Check for the Delete column.
				if(xmlFile[0].DeleteCol.Length>0)
				{
					for(int i=0; i<m_iSortCols; i++)
					{
						if(dbTable.Columns[i].ColumnName == xmlFile[0].DeleteCol)
						{
							m_iSortCols--;
							break;
						}
					}
					dbTable.Columns.Remove(xmlFile[0].DeleteCol);
				}

				m_iBeforeCountsColCount = dbTable.Columns.Count;
				// Totals formatting runs only for the TOTALS format and only when there is at
				// least one grouping column.
				if(m_eOutputFormat == OUTPUT_FORMAT.TOTALS && m_iSortCols > 0)
					FormatTotals(ref dbTable);

				BuildColumns(ref dbTable);
			
				ReportTitle.Text = m_sReportTitle;
				ReportSubTitle.Text = m_sSubReportTitle;
				if(m_bScheduled || DisplayGraph())
				{
					ScheduleMe.Visible = false;
					SaveMe.Visible = false;
				}
			}
			m_Dt = dbTable;
		}

		/// <summary>
		/// Builds the CREATE TABLE text for an export, writing INT for Int32 columns and
		/// VARCHAR(255) for all others, and places each grouping column's Totals counter right
		/// after it. For A, B, C with one grouping column and ATotals appended, the result is
		/// "CREATE TABLE [Sheet1] ([A]  VARCHAR(255) , [ATotals]  INT , [B]  VARCHAR(255) , [C]
		/// VARCHAR(255) )". A null table gives "".
		/// </summary>
		protected override string CreateTableFromTable(ref System.Data.DataTable dt)
		{
			string sSQL = "CREATE TABLE ";

			if(dt == null) return "";
			if(dt.TableName==null || dt.TableName=="")
			{
				sSQL += "[Sheet1] (";
			}
			else
				sSQL += "["+dt.TableName+"] (";

			for(int i=0; i<m_iBeforeCountsColCount; i++)
			{
				sSQL += "["+dt.Columns[i].ColumnName+"] ";
				switch(dt.Columns[i].DataType.ToString())
				{
					case "System.Int32":		sSQL += " INT "; break;
					case "System.String":		sSQL += " VARCHAR(255) "; break;
					default:					sSQL += " VARCHAR(255) "; break;
				}
				// The counter sits at this index plus m_iBeforeCountsColCount, because
				// FormatTotals appended the counters after the original columns in grouping-column
				// order.
				if(i<m_iSortCols && xmlFile[0].AddTotals && m_eOutputFormat == OUTPUT_FORMAT.TOTALS)
				{
					if(!sSQL.EndsWith(", ")) sSQL += ", ";
					sSQL += "["+dt.Columns[i+m_iBeforeCountsColCount].ColumnName +"] ";
					switch(dt.Columns[i+m_iBeforeCountsColCount].DataType.ToString())
					{
						case "System.Int32":		sSQL += " INT "; break;
						case "System.String":		sSQL += " VARCHAR(255) "; break;
						default:					sSQL += " VARCHAR(255) "; break;
					}
				}
				if(i<(m_iBeforeCountsColCount-1))sSQL += ", ";
			}
			sSQL += ")";
			return sSQL;
		}

		/// <summary>
		/// Puts copies of m_Dt and any child table into a DataSet as Master and Details. It then
		/// either prepares the graph data, or writes an Excel, XML or CSV file and answers with a
		/// link to it, or binds the grid.
		/// </summary>
		private void BindData(string sSortCol)
		{
			Ds = new DataSet();	
			if(m_Dt!=null)
			{
				m_Dt.TableName = "Master";
				// A copy is added so that m_Dt itself stays outside the DataSet and can still be
				// wrapped by dv and bound directly.
				Ds.Tables.Add(m_Dt.Copy());
				DataTable dt = LoadChildData();
				if(dt!=null)
				{
					dt.TableName = "Details";
					Ds.Tables.Add(dt.Copy());
					// The relation links the first MasterChildCount columns of both tables by
					// position, so the child query must return the key columns first and in the
					// same order. Passing false creates no constraints, so child rows without a
					// master row do not throw.
					DataColumn[] MasterCols = new DataColumn[xmlFile[0].MasterChildCount];
					DataColumn[] ChildCols = new DataColumn[xmlFile[0].MasterChildCount];
					for(int i=0; i<xmlFile[0].MasterChildCount; i++)
					{
						MasterCols[i] = Ds.Tables[0].Columns[i];
						ChildCols[i] = Ds.Tables[1].Columns[i];
					}
					if(MasterCols!=null && ChildCols!=null)
					{
						DataRelation relation = new DataRelation("MasterChild", MasterCols, ChildCols, false);
						Ds.Relations.Add(relation);
					}
				}
				string filePath = "";
				string domain	= "";
				// The link base comes from the ReportUrlLocation setting, or else from the current
				// URL with the query string and page name cut off and "/files/" added, so
				// ".../ERP/Report.aspx?cr=5" becomes ".../ERP/files/".
				if(System.Configuration.ConfigurationManager.AppSettings["ReportUrlLocation"]!=null)
					domain	= System.Configuration.ConfigurationManager.AppSettings["ReportUrlLocation"];
				else
				{
					domain = Request.Url.AbsoluteUri;
					if(domain.IndexOf("?")>=0) domain = domain.Substring(0,domain.IndexOf("?"));
					if(domain.IndexOf("/")>=0) domain = domain.Substring(0,domain.LastIndexOf("/"));
					domain += "/files/";
				}
				// The save folder comes from ReportFileLocation, or else from the page's files
				// folder. The link written after a save is the link base plus the file name, so
				// both must name the same place for the link to reach the file.
				if(System.Configuration.ConfigurationManager.AppSettings["ReportFileLocation"]!=null)
					filePath = System.Configuration.ConfigurationManager.AppSettings["ReportFileLocation"];
				if(filePath==null || filePath.Length==0)
					filePath = Server.MapPath("files") + "\\";

				Utility.LogFile log = new Utility.LogFile(Server.MapPath("files/error.log"));

				// In graph mode CreateCountsTable is called for what it writes into
				// GraphLabelArray and m_FlashValues; its returned table is not kept, and the grid
				// binds m_Dt.
				if(DisplayGraph())
				{
					CreateCountsTable("Counts", m_Dt);
					
					for(int i=0; i<m_Dt.Rows.Count; i++)
					{
						DataRow dr = m_Dt.Rows[i];
						GraphLinks += "links["+i.ToString()+"]= \"mp_report_run.aspx?cr="+HttpUtility.UrlEncode(cr.Text)+"&Detail="+HttpUtility.UrlEncode(dr[0].ToString())+"&CoreServers="+HttpUtility.UrlEncode(m_sMultiCore)+"\"\n";
					}
					Grid.DataSource = m_Dt;
					Grid.DataBind();
				}
				else
				{
					// GetFileName keeps only the last path segment of the requested name, so the
					// file is written inside filePath.
					m_sSaveFileName = System.IO.Path.GetFileName(m_sSaveFileName);
					if(m_eOutputType == OUTPUT_TYPE.EXCEL)
					{
						string sFileName = filePath+m_sSaveFileName + ".xls";
						// After a successful save, a small page with a link is written and
						// Response.End stops further processing. When the save returns false,
						// nothing is written here and no grid is bound.
						if(base.SaveAsExcel(sFileName, Ds, m_sReportTitle))
						{
							Response.Write(
								"<HTML>\r\n"+
								"<style type=\"text/css\">body"+"\t\t\t\t{font-family: Verdana, Arial; font-size:10pt; margin-left:10; margin-top:0}"+"\r\n"+
								".success"+"\t\t\t{color:green; font-weight:bold; font-size:10pt}"+"\r\n"+
								".fail"+"\t\t\t\t{color:red; font-weight:bold; font-size:10pt}"+"\r\n"+
								"</style>"+"\r\n"+
								"<BODY>"+"\r\n"+
								"Get the <a href=\""+domain+m_sSaveFileName + ".xls"+"\">Excel file</a>" +"</BODY></HTML>");
							Response.End();
						}
					}
					else if(m_eOutputType == OUTPUT_TYPE.XML)
					{
						string sFileName = filePath+m_sSaveFileName + ".xml";
						if(base.SaveAsXml(sFileName, Ds))
						{
							Response.Write(
								"<HTML>\r\n"+
								"<style type=\"text/css\">body"+"\t\t\t\t{font-family: Verdana, Arial; font-size:10pt; margin-left:10; margin-top:0}"+"\r\n"+
								".success"+"\t\t\t{color:green; font-weight:bold; font-size:10pt}"+"\r\n"+
								".fail"+"\t\t\t\t{color:red; font-weight:bold; font-size:10pt}"+"\r\n"+
								"</style>"+"\r\n"+
								"<BODY>"+"\r\n"+
								"Get the <a href=\""+domain+m_sSaveFileName + ".xml"+"\">XML file</a>" +"</BODY></HTML>");
							Response.End();
						}
					}
					else if(m_eOutputType == OUTPUT_TYPE.CSV)
					{
						log.Write(Utility.LogFile.LOG_TYPE.WARNING,"Before save to excel");
						string sFileName = filePath+m_sSaveFileName + ".csv";
						if(base.SaveAsCSV(sFileName, Ds))
						{
							log.Write(Utility.LogFile.LOG_TYPE.WARNING,"after save to excel");
							Response.Write(
								"<HTML>\r\n"+
								"<style type=\"text/css\">body"+"\t\t\t\t{font-family: Verdana, Arial; font-size:10pt; margin-left:10; margin-top:0}"+"\r\n"+
								".success"+"\t\t\t{color:green; font-weight:bold; font-size:10pt}"+"\r\n"+
								".fail"+"\t\t\t\t{color:red; font-weight:bold; font-size:10pt}"+"\r\n"+
								"</style>"+"\r\n"+
								"<BODY>"+"\r\n"+
								"Get the <a href=\""+domain+m_sSaveFileName + ".csv"+"\">CSV file</a>" +"</BODY></HTML>");
							log.Write(Utility.LogFile.LOG_TYPE.WARNING, "after response.write");
							Response.End();
							log.Write(Utility.LogFile.LOG_TYPE.WARNING,"after response.end");

						}
					}
					else
					{
						// Grid output receives the whole DataSet, including the MasterChild
						// relation when child rows exist.
						Grid.DataSource = Ds;
						Grid.DataBind();
						Grid.AlternatingItemStyle.CssClass = "hilite";
						if(m_eOutputFormat == OUTPUT_FORMAT.TOTALS)
						{
							Grid.GridLines = GridLines.None;
						}
						else
						{
							// Header sorting is allowed for grid output except in scheduled runs.
							if(m_bScheduled)
								Grid.AllowSorting = false;
							else
								Grid.AllowSorting = true;
						}
					}
				}
			}
			else
				Response.Write(Resources.WebResources.NoDataReturned);
		}

		public enum OUTPUT_TYPE
		{
			HTML,
			XML,
			CSV,
			EXCEL
		}

		private enum OUTPUT_FORMAT
		{
			TOTALS,
			GRID
		}

		private void Grid_TemplateSelection(object sender, DorteRen.WebControls.ExpandableGridTemplateSelectionEventArgs e)
		{
			e.TemplateFilename = "ChildGrid.ascx";
		}
		/// <summary>
		/// Builds the detail table from the last report entry in xmlFile. It either runs that
		/// entry's Where text as SQL after filling the placeholders, or calls the report class, and
		/// then names the resulting columns.
		/// </summary>
		private System.Data.DataTable LoadChildData()
		{
			string	sSQL;
			DataTable dbTable = null;
			int Num = xmlFile.Count-1;
			
			if(Num == 0 && xmlFile[0].DLLName.Length==0) return null; // a report of one query has no child rows
			if(xmlFile[Num].DLLName.Length==0)
			{
				sSQL = xmlFile[Num].Where;
				string sTemp = m_PickWhere;
				// Doubled quotes become single, and a bare quote after "(" is put back as an empty
				// literal, so "X IN (''a'', ''b'')" becomes "X IN ('a', 'b')".
				sTemp = sTemp.Replace("''", "'").Replace("(',","('',").Replace("(')","('')");
				if(sTemp!=null && sTemp.Length>0)
				{
					// {LIST2} and {LIST3} receive the value list starting at its first quote,
					// inside an opened IN clause. Without either placeholder, the whole pick
					// condition is put after the first "WHERE " and joined with AND.
					if(sSQL.IndexOf("{LIST2}")>-1)
						sSQL = sSQL.Replace("{LIST2}", " AND A1.FileInfo_Idn IN (SELECT FileInfo_Idn FROM FileInfo WHERE FileName IN ("+sTemp.Substring(sTemp.IndexOf("'")) );
					else if(sSQL.IndexOf("{LIST3}")>-1)
						sSQL = sSQL.Replace("{LIST3}", " AND (A.Product_Idn IN ("+sTemp.Substring(sTemp.IndexOf("'"))) ;
					else
						sSQL = sSQL.Replace("WHERE ", " WHERE "+sTemp+ " AND ");

				}
				// Any {LIST2} left over, for example when there is no pick condition, is removed.
				sSQL = sSQL.Replace("{LIST2}", "");

				// The department union is built before the list placeholders are filled, so every
				// UNION branch gets the same substitutions.
				sSQL = BuildDeptSQL(sSQL);
				// "-1" selects the global group: no computer filter, group id -1, and the literal
				// '(Global)' as the group name column.
				if(m_List1 == "-1")
				{
					sSQL = sSQL.Replace("{LIST1}", "");
					sSQL = sSQL.Replace("{LIST4}", " AND A.ComputerGroup_Idn = -1 ");
					sSQL = sSQL.Replace("{LIST5}", "'(Global)'");
					sSQL = sSQL.Replace("{LIST6}", "");
					sSQL = sSQL.Replace("{LIST7}", "");
				}
				else
				{
					// Group ids pass through NumericList, so only integers reach these IN lists.
					sSQL = sSQL.Replace("{LIST1}", " AND A0.Computer_Idn IN (SELECT Computer_Idn FROM SLM_ComputerGroupResolution WHERE SLM_ComputerGroup_Idn IN ("+NumericList(m_List1)+"))");
					sSQL = sSQL.Replace("{LIST4}", " AND A.ComputerGroup_Idn IN ("+NumericList(m_List1)+") ");
					sSQL = sSQL.Replace("{LIST5}", "C.GroupName");
					sSQL = sSQL.Replace("{LIST6}", " AND C.SLM_ComputerGroup_Idn IN ("+NumericList(m_List1)+") AND A0.Computer_Idn = D.Computer_Idn AND C.SLM_ComputerGroup_Idn = D.SLM_ComputerGroup_Idn ");
					sSQL = sSQL.Replace("{LIST7}", "SLM_ComputerGroup C, SLM_ComputerGroupResolution D, ");
				}
				SingleDatabase dw = new SingleDatabase((string)Session["connectString"]);
				dbTable = ((QuabeRex)dw).Get_TableValues(sSQL);
				// A failed child query writes the SQL and the last database error into the
				// response, and the method returns null.
				if(dbTable==null) Response.Write("Child Datatable is null. sSQL="+sSQL+"   "+((QuabeRex)dw).LastError);
			}
			else
			{
				// The bin folder rules differ from BuildData: "/Report_Wrapper" or the application
				// path itself get "/bin/" appended, a page at the site root gets "bin/", and any
				// other folder uses the bin folder one level up.
				string path = Context.Request.Url.AbsolutePath;
				path = path.Substring(0, path.LastIndexOf("/"));
				if(path == "/Report_Wrapper" || path == Request.ApplicationPath)
					path+= "/bin/";
				else if(path.Length==0)
					path+= "bin/";
				else
					path = path.Substring(0, path.LastIndexOf("/")) + "/bin/";
				path = Server.MapPath(path + xmlFile[0].DLLName+ ".dll");

				System.Reflection.Assembly asm = System.Reflection.Assembly.LoadFile(path);
				System.Type type = asm.GetType(xmlFile[0].DLLClass);
				BaseWebReport rep  = (BaseWebReport)Activator.CreateInstance(type);

				rep.ShowComputers = m_bShowComputers;
				if(xmlFile[0].ShowDate)
				{
					rep.StartDate	= Convert.ToDateTime(StartDate.Text);
					rep.EndDate		= Convert.ToDateTime(EndDate.Text);
				}
				rep.ShowGrid = (m_eOutputFormat == OUTPUT_FORMAT.GRID);

				//Itterate through the actions.
				if(m_iIncExcReport>-1)
				{
					dbTable = rep.GetDataTable(xmlFile, m_iIncExcReport);
				}
				else if(m_PickWhere!=null && m_PickWhere.Trim().Length > 0)
				{
					// Same precedence as in BuildData; here two characters are dropped from the
					// end of the pick list.
					int iStart = m_PickWhere.IndexOf(" IN ('");
					if(iStart>-1)
					{
						string sReps = m_PickWhere.Substring(iStart+5).Trim();
						sReps = sReps.Substring(0,sReps.Length-2);
						dbTable = rep.GetDataTable(xmlFile, sReps);
					}
				}
				else
				{
					dbTable = rep.GetDataTable(xmlFile);
				}
			}

			if(dbTable!=null)
			{
				// The last aHeaders.Count columns take the header names, and any leading columns
				// become "ID", "Level 2", "Level 3" and so on; 5 columns with 3 headers give "ID",
				// "Level 2" and the three header names.
				List<ColumnElement> aHeaders	= xmlFile[Num].ColumnHdr;
				if(aHeaders != null && aHeaders.Count>0)
				{
					
					for(int i=0; i<aHeaders.Count; i++)
					{
						dbTable.Columns[dbTable.Columns.Count - aHeaders.Count + i].ColumnName = aHeaders[i].Name;
					}
					if(dbTable.Columns.Count > aHeaders.Count)
					{
						for(int i=0; i<(dbTable.Columns.Count - aHeaders.Count); i++)
							if(i==0)
								dbTable.Columns[i].ColumnName="ID";
							else
								dbTable.Columns[i].ColumnName="Level "+(i+1).ToString();
					}
				}
			}

			return dbTable;
		}

		/// <summary>
		/// Keeps only the comma-separated parts that parse as integers and rejoins them: " 4, x,12"
		/// gives "4,12", and null or a list with no integers gives "".
		/// </summary>
		private string NumericList(string sList)
		{
			string sOut = "";
			if(sList==null) return sOut;
			foreach(string sPart in sList.Split(",".ToCharArray()))
			{
				int iVal;
				if(int.TryParse(sPart.Trim(), out iVal))
					sOut += (sOut.Length>0 ? "," : "") + iVal.ToString();
			}
			return sOut;
		}
		/// <summary>
		/// Accepts only the seven listed comparison operators, after trimming, and throws
		/// ArgumentException for anything else, null included; only these texts are put into the
		/// number filter SQL.
		/// </summary>
		internal static string SafeNumberOp(string sOp)
		{
			string s = (sOp==null) ? "" : sOp.Trim();
			switch(s)
			{
				case "=": case "<": case ">": case "<=": case ">=": case "<>": case "!=":
					return s;
				default:
					throw(new ArgumentException("Invalid number operator"));
			}
		}
		/// <summary>
		/// Makes one copy of the query per "\r"-separated FROM entry, puts that entry and the
		/// matching WHERE entry in place of the query's own FROM and WHERE keywords, and unions the
		/// copies under the last copy's ORDER BY. With "SELECT a FROM T WHERE x=1 ORDER BY a",
		/// Froms " FROM U1\r FROM U2" and WhereAdd " WHERE c1\r WHERE c2", the result is "(SELECT a
		/// FROM U1, T WHERE c1 AND x=1) UNION (SELECT a FROM U2, T WHERE c2 AND x=1) ORDER BY a".
		/// </summary>
		private string BuildDeptSQL(string sql)
		{
			// m_sFroms is URL-decoded in place each time this runs.
			m_sFroms = HttpUtility.UrlDecode(m_sFroms);
			// Without both lists the query comes back unchanged. The WHERE list needs at least as
			// many parts as the FROM list, and the query must contain " FROM " before " WHERE ".
			if(m_WhereAdd==null || m_WhereAdd.Length==0 || m_sFroms == null || m_sFroms.Length==0) return sql;
			string [] tables	= m_sFroms.Split("\r".ToCharArray());
			string [] whereAdds	= m_WhereAdd.Split("\r".ToCharArray());
			string [] sSql		= new string[tables.Length];
			for(int i=0; i<sSql.Length; i++)
				sSql[i] = sql;
			string sSortBy		= "", sUnion = "";

			for(int i=0; i<sSql.Length; i++)
			{
				int iFrom	= sSql[i].IndexOf(" FROM ");
				int iWhere	= sSql[i].IndexOf(" WHERE ");
				sSql[i]		= sSql[i].Substring(0, iFrom) + 
							tables[i] + 
							", " + 
							sSql[i].Substring(iFrom + " FROM ".Length, iWhere - (iFrom + " FROM ".Length) ) + 
							whereAdds[i] + 
							" AND " + 
							sSql[i].Substring(iWhere + " WHERE ".Length);

				// Each copy loses its ORDER BY and the space before it, and only the last copy's
				// clause is kept for the whole union.
				if(sSql[i].IndexOf("ORDER BY")>0)
				{
					if(i==(sSql.Length-1))
						sSortBy		= sSql[i].Substring(sSql[i].IndexOf("ORDER BY"));
					sSql[i]		= sSql[i].Substring(0,sSql[i].IndexOf("ORDER BY")-1);
				}
				sUnion += "(" + sSql[i] + ")";
				if(i<sSql.Length-1) sUnion += " UNION ";
			}
			sUnion = sUnion + " " + sSortBy;
			return sUnion;
		}
		/// <summary>
		/// Reads each row's first column as the label and its second column as the count, using 0
		/// when the count is not an integer. It appends to GraphLabelArray and m_FlashValues and
		/// returns a table holding count copies of each label. Rows ("A", 2) and ("B", "x") give
		/// labels A and B, m_FlashValues "2,0", and two rows of "A".
		/// </summary>
		private DataTable CreateCountsTable(string name, System.Data.DataTable dt)
		{
			int iLabel	= 0;
			DataTable WholeNew = new DataTable(name);

			for(int i=0; i<dt.Columns.Count; i++)
			{
				WholeNew.Columns.Add(dt.Columns[i].ColumnName, dt.Columns[i].DataType);
			}

			for(int i=0; i<dt.Rows.Count; i++)
			{
				int iCount = 0;
				string t = dt.Rows[i].ItemArray.GetValue(1).ToString();
				try
				{
					iCount = Convert.ToInt32(dt.Rows[i].ItemArray.GetValue(1).ToString());
				}
				catch{}
				GraphLabelArray += "labels["+i.ToString()+"] = \"" + dt.Rows[i].ItemArray.GetValue(0).ToString() + "\";\n";
				if(m_FlashValues=="")
				{
					m_FlashValues = iCount.ToString();
				}
				else
				{
					m_FlashValues += ","+iCount.ToString();
				}
					
				
				for(int j=0; j<iCount; j++)
				{
					DataRow NewRow = WholeNew.NewRow();
					NewRow[0] = dt.Rows[i][0];

					WholeNew.Rows.Add(NewRow);
					iLabel++;
					if(iLabel>11)iLabel=0;
				}
			}
			return WholeNew;
		}

		/// <summary>
		/// Detail runs never show a graph; otherwise the report type decides. It reads xmlFile, so
		/// it works only after LoadSessionState.
		/// </summary>
		public bool DisplayGraph()
		{
			
			if(m_sDetail.Length>0)
			{
				return false;
			}
			else if(xmlFile[0].Type == SolneNix.Utility.Report.TYPE.RPT_GRAPH)
			{
				return true;
			}
			return false;
		}
		/// <summary>
		/// Merges dt's value columns, those after the sort and added header columns, into dtKeep by
		/// walking both tables in step and matching rows on the grouping columns named in headers;
		/// both tables must be sorted the same way for rows to line up.
		/// </summary>
		private void AddColumns(ref DataTable dtKeep, ref DataTable dt, string[] sort, string[] headers, string[] aHeadersAdd)
		{
			int iInitialCount	= dtKeep.Columns.Count;
			
			int iHeadersCount	= sort.GetLength(0);
			if(aHeadersAdd!=null)iHeadersCount += aHeadersAdd.Length;

			for(int i=iHeadersCount; i<dt.Columns.Count; i++)
			{
				dtKeep.Columns.Add(dt.Columns[i].ColumnName, dt.Columns[i].DataType);
			}
				
			int Row1 = 0;
			string Str;
			
			// A full match copies the values and advances both tables. A mismatch moves on to the
			// next dtKeep row, and advances dt as well only when the dtKeep value compares lower.
			// Cells that fail to copy are skipped.
			for(int Row = 0; Row < dtKeep.Rows.Count && Row1 < dt.Rows.Count; ++Row)
			{
				//Compare only the grouping columns not the new columns.
				bool bGreaterThan = true;
				for(int i=0; i<sort.GetLength(0); ++i)
				{
					int Num = string.Compare(dtKeep.Rows[Row][headers[i]].ToString(), dt.Rows[Row1][headers[i]].ToString());
					if(Num==0)
					{
						continue;
					}
					if(Num>0)
					{
						bGreaterThan = false;
						break;
					}
					bGreaterThan = false;
					Row1++;
					break;
				}
				if(bGreaterThan == true)
				{
					int iHeaderCount	= 0;
					if(aHeadersAdd!=null)iHeaderCount = aHeadersAdd.Length;
					int Col = sort.GetLength(0) + iHeaderCount;
					while(Col < dt.Columns.Count)
					{
						try
						{
							dtKeep.Rows[Row][Col - sort.GetLength(0) - iHeaderCount + iInitialCount] = dt.Rows[Row1][Col];
						}
						catch(Exception e)
						{
							string text = e.Message;
						}
						Col++;
					}
					Row1++;
				}
			}
		}
		/// <summary>
		/// Adds one template column per original column, each with a header template given this
		/// page and an item template whose bDisplayInGrid is true only in TOTALS mode. It then adds
		/// hidden bound columns for the Totals counters.
		/// </summary>
		private void BuildColumns(ref DataTable dt)
		{
			Grid.AllowSorting = true;
			//Need to build a sorting link for headers, a display template for items and a special item template for the graph.
			
			Report_Run2 rep = this;
			for(int i=0; i < m_iBeforeCountsColCount; i++)
			{
				TemplateColumn col = new TemplateColumn();
				Report_Template headerT = new Report_Template(ListItemType.Header, dt.Columns[i].ColumnName, i, false, ref rep);
				headerT.MultiCore = m_sMultiCore;
				headerT.AddMax = m_iSortCols;
				col.HeaderTemplate = headerT;
				col.SortExpression = dt.Columns[i].ColumnName;
				
				bool bDisplayInGrid = false;
				if(m_eOutputFormat == OUTPUT_FORMAT.TOTALS) bDisplayInGrid = true;
				Report_Template itemT = new Report_Template(ListItemType.Item, dt.Columns[i].ColumnName, i, bDisplayInGrid);
				itemT.MultiCore = m_sMultiCore;
				itemT.AddMax = m_iSortCols;
				itemT.AddCounts = xmlFile[0].AddTotals;
				// In graph mode each item gets the cr value and Detail on column 0, the same
				// column the graph links pass as Detail.
				if(DisplayGraph())
				{
					itemT.Cr = cr.Text;
					itemT.Detail = true;
					itemT.DetailCol = 0;
				}
				col.ItemTemplate = itemT;
			
				Grid.Columns.Add(col);
			}

			// One hidden column per grouping column binds the "<column>Totals" field that
			// FormatTotals created; this happens only in TOTALS mode with AddTotals.
			if(m_eOutputFormat == OUTPUT_FORMAT.TOTALS && xmlFile[0].AddTotals)
			{
				for(int i=0; i<m_iSortCols; i++)
				{
					BoundColumn col = new BoundColumn();
					col.Visible = false;
					col.DataField = dt.Columns[i].ColumnName +TOTALS_NAME;
					if(!DisplayGraph())col.SortExpression = "test";
					Grid.Columns.Add(col);
				}
			}
		}

		/// <summary>
		/// Clears the sort and filter boxes, hides the reset button and rebinds the grid to an
		/// unfiltered view of m_Dt.
		/// </summary>
		public void Reset_Command(Object sender, CommandEventArgs e)
		{
			SortColumn = "";
			SortDirection = "";
			FilterView = "";
			dv = new DataView(m_Dt);
			ResetFilter.Visible = false;
			Grid.DataSource = dv;
			Grid.DataBind();
		}

		/// <summary>
		/// An empty column or direction gives no sort; ("Name", "DESC") gives "[Name] DESC".
		/// </summary>
		private string GetSort(string sSortCol, string sSortDir)
		{
			if(sSortCol.Length==0 || sSortDir.Length==0) return "";
			return "["+sSortCol+"] "+sSortDir;
		}
		
		/// <summary>
		/// A new column starts ascending, and clicking the current column flips between ASC and
		/// DESC. With SortColumn "Name" and SortDirection "ASC", clicking Name sorts DESC, and
		/// clicking Date gives Date ASC. The stored filter is reapplied so that sorting keeps it.
		/// </summary>
		public void Sort_Command(Object sender, CommandEventArgs e) 
		{    
			string sSortCol	= SortColumn;
			string sSortDir	= SortDirection;
			if(sSortCol.Length==0)
			{
				sSortCol = (string)e.CommandArgument;
			}
			else
			{
				if(sSortCol!=(string)e.CommandArgument)
				{
					sSortCol = (string)e.CommandArgument;
					sSortDir = "";
				}
			}
		
			if(sSortDir.Length == 0)
			{
				sSortDir = "ASC";
			}
			else if(sSortDir=="ASC")
			{
				if(sSortCol==(string)e.CommandArgument) sSortDir = "DESC";
			}
			else if(sSortDir=="DESC")
			{
				if(sSortCol==(string)e.CommandArgument) sSortDir = "ASC";
			}
			dv.RowFilter = FilterView;
			SortColumn = sSortCol;
			SortDirection = sSortDir;
			dv.Sort = GetSort(sSortCol, sSortDir);
			Grid.DataSource = dv;
			Grid.DataBind();
			ResetFilter.Visible = true;
		} 
		/// <summary>
		/// The sender must be a DropDownList. The filter compares its DataTextField column with the
		/// selected value, doubling single quotes for the DataView expression, and replaces any
		/// earlier filter while keeping the current sort.
		/// </summary>
		public void Filter_Command(object sender, EventArgs e) 
		{
			DropDownList dl = (DropDownList)(sender);
			dv = new DataView(dv.Table);
			FilterView = "["+dl.DataTextField+"] = '" + dl.SelectedValue.Replace("'", "''")+"'";
			dv.RowFilter = FilterView;
			dv.Sort = GetSort(SortColumn, SortDirection);
			Grid.DataSource = dv;
			Grid.DataBind();
			ResetFilter.Visible = true;
		} 
		/// <summary>
		/// Turns sorted rows into a grouped layout. A grouping value equal to the value at the
		/// start of its current group is blanked, and an optional "&lt;column&gt;Totals" counter on
		/// the group's first row counts the group's rows. A row whose grouping values all repeat is
		/// removed unless m_bShowComputers is set. Groups are found only among adjacent rows, so
		/// rows must arrive sorted by the grouping columns.
		/// </summary>
		private void FormatTotals(ref DataTable dtNew)
		{
			//Add the new columns first
			bool bAddTotals	= xmlFile[0].AddTotals;
			int iBreakSort = xmlFile[0].BreakSort;
			if(bAddTotals)
			{
				for(int i=0; i<m_iSortCols; i++)
				{
					dtNew.Columns.Add(new System.Data.DataColumn(dtNew.Columns[i].ColumnName+TOTALS_NAME, typeof(System.Int32)));
					for(int j=0; j<dtNew.Rows.Count; j++)
						dtNew.Rows[j][dtNew.Columns[i].ColumnName+TOTALS_NAME] = 0;
				}
			}

			
			// iRows is fixed before any deletion, while iTestRow tracks the current row in the
			// shrinking table; aLastTotals[j] holds the index of the row where column j's current
			// group began.
			int		iRows		= dtNew.Rows.Count;
			int[]	aLastTotals	= new int[m_iSortCols];
			int		iTestRow	= 0;
			for(int i=0; i<iRows; i++)
			{
				bool bDeleteRow = true;
				//First row in set so set all column breaks			
				if(i==0)
				{
					// The first row starts every group, so each counter on row 0 begins at 1.
					if(bAddTotals)
					{
						for(int j=0; j<m_iSortCols; j++)
						{
							aLastTotals[j] = 0;
							dtNew.Rows[aLastTotals[j]][dtNew.Columns[j].ColumnName+TOTALS_NAME] = 1;
						}
					}
					bDeleteRow = false;
				}
				else
				{
					// With grouping columns C1 and C2 and rows (A,X), (A,X), (A,Y), (B,Y): the
					// second row repeats both values and is removed, the third blanks C1 and
					// starts a C2 group, and the fourth starts groups at both levels. The result
					// is (A,X) with C1Totals 3 and C2Totals 2, (null,Y) with C2Totals 1, and (B,Y)
					// with 1 and 1.
					for(int j=0; j<m_iSortCols; j++)
					{
						// Values are compared as strings, so a blanked DBNull reads as "". The
						// comparison is always against the group's first row, whose value in that
						// column is never blanked.
						if(dtNew.Rows[iTestRow][j].ToString() == dtNew.Rows[aLastTotals[j]][j].ToString())
						{
							
							if(bAddTotals) dtNew.Rows[aLastTotals[j]][dtNew.Columns[j].ColumnName+TOTALS_NAME] = 
								(int)dtNew.Rows[aLastTotals[j]][dtNew.Columns[j].ColumnName+TOTALS_NAME] + 1;
							dtNew.Rows[iTestRow][j] = System.DBNull.Value;
						}
						else
						{
							// The first differing column starts a new group at its own level and
							// at every deeper level, and later columns are not compared.
							bDeleteRow = false;
							for(int k=j; k<m_iSortCols; k++)
							{
								aLastTotals[k] = iTestRow;
								if(bAddTotals) dtNew.Rows[iTestRow][dtNew.Columns[k].ColumnName+TOTALS_NAME] = 1;									
							}
							break;
						}
					}
				}
				// With m_bShowComputers the repeated row stays, with its grouping values blanked.
				if(bDeleteRow && !m_bShowComputers) 
				{
					dtNew.Rows.RemoveAt(iTestRow);
				}
				else
					iTestRow++;
			}
		}

		/// <summary>
		/// Removes a row when its first m_iSortCols columns and the column right after them all
		/// equal the previous row's. With one grouping column, (A, PC1), (A, PC1), (A, PC2) keeps
		/// the first and third rows. Duplicates must be adjacent to be found.
		/// </summary>
		private void RemoveDupeComputers(ref DataTable dt)
		{
			int LookForward = 0;
			
			for(int i=dt.Rows.Count, j = 0; j<i;j++)
			{
				bool bStay = true;
				if(j==0)
					bStay = false;
				else
				{
					for(int k=0; k<m_iSortCols; k++)
					{
						if(dt.Rows[LookForward][k].ToString()== dt.Rows[LookForward-1][k].ToString())
						{
						}
						else
						{
							bStay = false;
							break;
						}
					}
				}
				// bStay is false for the first row, so the short-circuit keeps the index
				// LookForward-1 from reaching -1.
				if(bStay && dt.Rows[LookForward-1][m_iSortCols].ToString() == dt.Rows[LookForward][m_iSortCols].ToString())
				{
					dt.Rows.RemoveAt(LookForward);
				}
				else
					LookForward++;
			}
		}

		/// <summary>
		/// In HTML output, rewrites column iColOffset+1 of every row into a link to
		/// mp_querydetail2.aspx. The link carries the value from column iColOffset, the cr value,
		/// the trimmed text itself and the URL-encoded pick condition.
		/// </summary>
		private void BuildSubTables(int iColOffset, ref DataTable dt)
		{
			//iColOffset gets 1 added to it, to get the master table ref.
			if(m_eOutputType == OUTPUT_TYPE.HTML)
			{
				if(dt!=null)
				{
					for(int i=0; i<dt.Rows.Count; i++)
					{
						dt.Rows[i][1+iColOffset]	= "<a href=\"mp_querydetail2.aspx?Value="  + dt.Rows[i][iColOffset].ToString()+ "&cr="+m_sCR+ "&Query=" + dt.Rows[i][1+iColOffset].ToString().TrimEnd(null)+ "&WhereAdd="+HttpUtility.UrlEncode(m_PickWhere)+"\" target=\"_blank\">"+((string)dt.Rows[i][1+iColOffset]).TrimEnd(null) + "</a>";
					}
				}
			}
			
		}
		/// <summary>
		/// Runs sSQL and keeps the first columns, named by aHeadersAdd, as trimmed raw text. It
		/// formats the following columns by their mask types, up to the sort count or across all
		/// columns when m_bShowComputers is set. When the query fails it returns null and records
		/// m_DBError.
		/// </summary>
		private DataTable GetFormattedData(string sSQL, string[,] aMasks, string[] aHeadersAdd, string[] aSort, List<ColumnElement> aHeaders)
		{
			DataTable		dt		= null;
			QuabeRex dpi		= new QuabeRex(m_ConString);

			dpi.Connect();
			dt = dpi.Get_TableValues(sSQL);
			// Whatever ComputerIdns returns for this query is kept in the Computers box, which
			// CreateGroup_Click posts.
			Computers.Text = ComputerIdns(dpi, sSQL);
			// UpdateSpecialSort sets this flag for union queries, whose rewritten branches add an
			// OrderIdn column; a table without that column is left as it is.
			if(m_bDeleteOrderIdn)
			{
				try{dt.Columns.Remove("OrderIdn");}catch{}
			}
			DataTable dtNew = null;
			if(dt!=null)
			{
				//Remove the same computers
				if(m_bOneComputer)
					RemoveDupeComputers(ref dt);

				// With one added header and two sort columns, and show-all off, three columns are
				// kept: column 0 named by aHeadersAdd[0], and columns 1 and 2 named by aHeaders[0]
				// and aHeaders[1], which also use masks 0 and 1.
				int iColCountWanted =0;
				int iFieldCount=0;
				if(m_bShowComputers)
					iColCountWanted = dt.Columns.Count;
				else
				{
					if(aHeadersAdd==null)
						iColCountWanted = aSort.GetLength(0);
					else
						iColCountWanted = aHeadersAdd.GetLength(0) + aSort.GetLength(0);
				}
				if(aHeadersAdd==null)
					iFieldCount = 0;
				else
					iFieldCount = aHeadersAdd.GetLength(0);
				

				//Create New DataTable
				dtNew = new DataTable();
				for(int i=0; i<iFieldCount; i++)
				{
					dtNew.Columns.Add(aHeadersAdd[i], dt.Columns[i].DataType);
				}
				for(int i=iFieldCount; i<iColCountWanted; i++)
				{
					if(i<dt.Columns.Count)
						dtNew.Columns.Add(aHeaders[i-iFieldCount].Name, dt.Columns[i].DataType);
					else
						dtNew.Columns.Add(aHeaders[i-iFieldCount].Name);
				}

				for(int j=0; j<dt.Rows.Count; j++)
				{
					DataRow NewRow = dtNew.NewRow();
					for(int i=0; i<iFieldCount; i++)
						NewRow[i] = GetNonNull(dt.Rows[j][i]);
					for(int i=iFieldCount; i<iColCountWanted; i++)
					{
						string sValue = "";
						sValue = GetNonNull(dt.Rows[j][i]); 

						// INT values are parsed and passed through FormatInteger with the trimmed
						// mask; anything that does not parse becomes "".
						if(aMasks[1, i-iFieldCount]=="INT")
						{
							int j1 = 0;
							try
							{
								j1 = Convert.ToInt32(sValue);
								NewRow[i] = idal.FormatInteger(j1, "INT",aMasks[0, i-iFieldCount].Trim());
							}
							catch{NewRow[i] = "";}
						}
						else if(aMasks[1, i-iFieldCount]=="DATE" || aMasks[1, i-iFieldCount]=="DATETIME")
						{
							// Date values that parse as integers go through FormatInteger with
							// "DATE". Other text is kept only when idal.NoDAL is set and the text
							// is non-empty, and becomes "" otherwise.
							int j1 = 0;
							
							try
							{
								j1 = Convert.ToInt32(sValue);
								NewRow[i] = idal.FormatInteger(j1, "DATE","");
							}
							catch
							{
								if(idal.NoDAL)
								{
									if(sValue!="")NewRow[i] = sValue;
								}
								else
									NewRow[i] = ""; 
							}
						}
						else
							NewRow[i] = sValue;
					}
					dtNew.Rows.Add(NewRow);
				}
			}
			else
			{
				// A null table with an empty LastError leaves m_DBError empty, so BuildData shows
				// only the no-data message.
				if(dpi.LastError!="")
					m_DBError = "SSQL="+ sSQL + "<BR>Error=" + dpi.LastError;
			}
			return dtNew;
		}

		/// <summary>
		/// DBNull becomes ""; any other value is converted with ToString and trimmed.
		/// </summary>
		private string GetNonNull(object o)
		{
			if(o.GetType() == typeof(System.DBNull)) 
				return "";
			string str = o.ToString();
			return str.Trim();
		}
		/// <summary>
		/// Returns the word after the first "&lt;table&gt; " found past position 0, without a
		/// trailing comma. In "SELECT A0.X FROM Computer A0, Soft A1 WHERE ..." the alias of
		/// Computer is "A0" and of Soft is "A1"; a table that is not found gives "".
		/// </summary>
		private string FindAlias(string sSQL, string sTable)
		{
			string sAlias = "";
			int Index = sSQL.IndexOf(sTable+" ");
			if(Index>0)
			{
				string sTemp = sSQL.Substring(Index+sTable.Length+1);
				sTemp=sTemp.TrimStart(" ".ToCharArray());
				Index = sTemp.IndexOf(" ");
				sAlias = sTemp.Substring(0, Index).Trim();
				if(sAlias.EndsWith(","))sAlias = sAlias.Substring(0,sAlias.Length-1);
			}
			return sAlias;
		}
		/// <summary>
		/// Builds one query per core server key through the other overload, using that server's
		/// connection string, and joins them with UNION, keeping only the last query's ORDER BY.
		/// Without server keys it builds a single query with no connection string.
		/// </summary>
		private string BuildSQL(string sWhere, string[] aSort, string[] aGroup, FieldElement[] aFields, int iNum)
		{
			if(m_sMultiCore!=null && m_sMultiCore.Length>0)
			{
				SingleDatabase dB = new SingleDatabase(m_ConString);
				MultiCoreDB multiDB = new MultiCoreDB(ref dB);
				string sSQL0="";
				string []multiCore = m_sMultiCore.Split(",".ToCharArray());
				if(multiCore!=null)
				{
					for(int i=0; i<multiCore.Length; i++)
					{
					// Keys with no entry are skipped, so the result is "" when none resolve.
					MultiCoreEntry mce = multiDB.GetMultiCoreEntry(multiCore[i]);
					if(mce!=null)
					{
							string sql = BuildSQL(sWhere, aSort, aGroup, aFields,iNum, mce.ConnectionString);
							if(sql!=null && sql.Length>0)
							{
								
								// A query for a server or database other than LDMS.Server and
								// LDMS.DB passes through ReplaceTable with the entry's AddDBInfo
								// and m_sInExTableName.
								if(mce.Server.ToUpper() == LDMS.Server.ToUpper() && mce.Database.ToUpper() == LDMS.DB.ToUpper() )
								{}
								else
								{
									sql = ReplaceTable(sql, mce.AddDBInfo, m_sInExTableName);
								}
								if(sSQL0.Length>0)
								{
									if(sSQL0.IndexOf(" ORDER BY ")>-1)
										sSQL0 = sSQL0.Substring(0, sSQL0.IndexOf(" ORDER BY "));
									sSQL0 += " UNION " + sql;
								}
								else
									sSQL0 = sql;
							}
						}
						if(sSQL0!=null)sSQL0 = sSQL0.Replace("(nolock)", "");
					}
				}
				return sSQL0;
			}
			else
				return BuildSQL(sWhere, aSort, aGroup, aFields,iNum, null);
		}

		/// <summary>
		/// When LDProduct is SLM the query is built twice, once with "Combined" replaced by
		/// "Computer" and once by "Device" in the where, sort, group and field texts, and the two
		/// are joined with UNION. The first half loses its ORDER BY, so the second half's clause
		/// applies to both. Other products build one query from the field values.
		/// </summary>
		private string BuildSQL(string sWhere, string[] aSort, string[] aGroup, FieldElement[] aFields, int iNum, string sConString)
		{
			//This is all SLM specific.
			if(xmlFile[0].LDProduct == Utility.LDPRODUCT.SLM)
			{
				string sWhere1	= sWhere.Replace("Combined", "Computer");
				string[] aSort1	= null, aGroup1=null;
				string[] aFields1 = null;
				if(aSort!=null)
				{
					aSort1 = new string[aSort.Length];
					for(int i=0; i<aSort.Length; i++) aSort1[i] = aSort[i].Replace("Combined", "Computer");
				}
				if(aGroup!=null)
				{
					aGroup1 = new string[aGroup.Length];
					for(int i=0; i<aGroup.Length; i++) aGroup1[i] = aGroup[i].Replace("Combined", "Computer");
				}
				if(aFields!=null)
				{
					aFields1 = new string[aFields.Length];
					for(int i=0; i<aFields.Length; i++) aFields1[i] = aFields[i].Value.Replace("Combined", "Computer");
				}
				
				string sSQL1 = BuildSQL2(sWhere1, aSort1, aGroup1, aFields1, iNum, sConString);
				if(sSQL1.IndexOf(" ORDER BY ")>0) sSQL1 = sSQL1.Substring(0,sSQL1.IndexOf(" ORDER BY "));

				sWhere1	= sWhere.Replace("Combined", "Device");
				aSort1	= null;
				if(aSort!=null)
				{
					aSort1 = new string[aSort.Length];
					for(int i=0; i<aSort.Length; i++) aSort1[i] = aSort[i].Replace("Combined", "Device");
				}
				aGroup1	= null;
				if(aGroup!=null)
				{
					aGroup1 = new string[aGroup.Length];
					for(int i=0; i<aGroup.Length; i++) aGroup1[i] = aGroup[i].Replace("Combined", "Device");
				}
				aFields1 = null;
				if(aFields!=null)
				{
					aFields1 = new string[aFields.Length];
					for(int i=0; i<aFields.Length; i++) aFields1[i] = aFields[i].Value.Replace("Combined", "Device");
				}
				return sSQL1 + " UNION " + BuildSQL2(sWhere1, aSort1, aGroup1, aFields1, iNum, sConString);
			}
			{
				string [] saFields = null;
				if(aFields!=null)
				{
					saFields = new string[aFields.Length];
					for(int i=0; i<saFields.Length; i++) saFields[i] = aFields[i].Value;
				}
				return BuildSQL2(sWhere, aSort, aGroup, saFields, iNum, sConString);
			}

		}
		/// <summary>
		/// Produces the SQL for one connection. It gets a base query from the metadata builder or
		/// the DAL, rewrites device columns, adds manager filtering and field replacements, splices
		/// in the SELECT, FROM, WHERE and ORDER BY additions once per "\r"-separated part, unions
		/// the parts and ends with UpdateSpecialSort. Along the way it changes the addition fields,
		/// m_aHeadersAdd, m_sTableName and m_iSortCols.
		/// </summary>
		private string BuildSQL2(string sWhere, string[] aSort, string[] aGroup, string[] aFields, int iNum, string sConString)
		{
			string sSQL="";
			CachedMetaData md = null;
			// The metadata branch below is taken when the definition's first field starts with
			// "DEVICE." after quotes are removed, or when it starts with Combined and the first
			// field passed in starts with DEVICE.
			DalWrapper dal = null;
			//This is all SLM specific.
			//Combined.DeviceName or Device.DeviceName
			if(xmlFile!=null && xmlFile[0] != null && xmlFile[0].Field!=null && xmlFile[0].Field.Length != 0 && (xmlFile[0].Field[0].Value.ToUpper().Replace("\"", "").StartsWith("DEVICE.") || (xmlFile[0].Field[0].Value.ToUpper().StartsWith("Combined".ToUpper()) && aFields[0].ToUpper().Replace("\"", "").StartsWith("DEVICE"))))
			{
				//Get the metadata
				md = (CachedMetaData)Application[sConString];
				// Metadata is cached in Application state under the connection string and built on
				// the first miss, with a null connection string replaced by LDMS.ConnectionString.
				if(md == null)
				{
					if(sConString == null) sConString = LDMS.ConnectionString;
					SingleDatabase dB = new SingleDatabase(sConString);
					md = new CachedMetaData(ref dB);
					Application.Set(sConString, md);
				}
				// With NoDAL the definition's Where text is the whole query.
				if(xmlFile[0].NoDAL)
					sSQL = xmlFile[0].Where;
				else
				{
					sSQL = md.BuildSQL(aFields, sWhere, aSort);
				}
			}
			else
			{
				// Without a connection string the page's idal is used; otherwise a new DalWrapper
				// is loaded for that connection and given the definition's NoDAL flag and masks.
				if(sConString == null)
					dal = idal;
				else
				{
					dal = new DalWrapper();
					LoadDal(ref dal, sConString);
					dal.NoDAL = xmlFile[0].NoDAL;
					if(dal.NoDAL) dal.Masks = xmlFile[0].FieldTypes;
				}

				if(m_bERPReport)
					sSQL = dal.GetERPSQL(m_ConString, sWhere, aSort, aGroup, aFields, iNum);
				else
					sSQL = dal.GetSQL(m_ConString, sWhere, aSort, aGroup, aFields, iNum);
				// Graph queries name the count MPCOUNT, the column that BuildData's multi-core
				// wrapper sums.
				if(DisplayGraph())
				{
					sSQL = sSQL.Replace("COUNT(*)", "COUNT(*) AS MPCOUNT");
				}
			
			}
			if(sSQL==null)
			{
				string sError = "Report_Run.BuildSQL: sSQL is null after return from dal.<BR>m_ConString="
					+m_ConString
					+"<BR>sWhere="+sWhere+"<BR>";
				throw(new Exception(sError));
			}
			sSQL=sSQL.Trim();
			// Device reports use MP_AC_Devices_Idn in place of Computer_Idn, and the regex removes
			// a minus sign in front of digits followed by a dot, so "x-12.y" becomes "x12.y".
			if(xmlFile!=null && xmlFile[0] != null && xmlFile[0].Field!=null && xmlFile[0].Field.Length != 0 && xmlFile[0].Field[0].Value.ToUpper().StartsWith("DEVICE."))
			{
				sSQL = sSQL.Replace("Computer_Idn", "MP_AC_Devices_Idn");
				sSQL = System.Text.RegularExpressions.Regex.Replace(sSQL, "-(?<num>[0-9]*\\.)", "${num}");
			}
			// An exact match on this select text, double space included, swaps the A2 columns for
			// A1 in both the select and the ORDER BY.
			if(sSQL.StartsWith("SELECT DISTINCT A1.Publisher, A2.SuiteName, A2.Version, A0.DeviceName  FROM Computer A0 "))
			{
				sSQL = sSQL.Replace("SELECT DISTINCT A1.Publisher, A2.SuiteName, A2.Version, A0.DeviceName  FROM Computer A0 ", "SELECT DISTINCT A1.Publisher, A1.SuiteName, A1.Version, A0.DeviceName  FROM Computer A0 ");
				sSQL = sSQL.Replace("ORDER BY  A2.Publisher , A2.SuiteName , A2.Version", "ORDER BY  A1.Publisher , A1.SuiteName , A1.Version");
			}
			if(xmlFile[0].Manager!=null)
			{
				sSQL = BuildManagers(sSQL, Manager.Text, sConString);
			}
			//Replace columns not wanted.
			ColumnRepl [] aColReps = new ColumnRepl[m_aFieldMod.Length];
			for(int i=0; i<m_aFieldMod.Length; i++)
			{
				if(m_aFieldMod[i]==null)
				{
					continue;
				}
				if(m_aFieldMod[i].Length==0)
					continue;
				//We have one so find it, replace it and change the column name.
				aColReps[i] = new ColumnRepl();
				aColReps[i].SetValues(i, m_aFieldMod[i], sSQL);
			}
			for(int i=m_aFieldMod.Length-1; i>=0; i--)
			{
				if(aColReps[i]!=null)
				{
					sSQL = aColReps[i].ReplaceOrderBy(sSQL);
				}
			}
			for(int i=m_aFieldMod.Length-1; i>=0; i--)
			{
				if(aColReps[i]!=null)
				{
					sSQL = aColReps[i].ReplaceSelect(sSQL);
				}
			}
				
			// Removing "\n" turns CRLF-separated parts into "\r"-separated ones, so "a\r\nb" later
			// splits into "a" and "b".
			m_sSelectAdd = m_sSelectAdd.Replace("\n", "");
			m_sFromAdd = m_sFromAdd.Replace("\n", "");
			m_sWhereAdd = m_sWhereAdd.Replace("\n", "");
			m_sOrderbyAdd = m_sOrderbyAdd.Replace("\n", "");

			// NoBUAdd drops the added select columns and headers and folds the FROM and WHERE
			// additions into one subquery filter on AX.Computer_Idn. For example, FROM " FROM
			// ScopeComputer AZ" and WHERE " WHERE AZ.X=1 AND AZ.Computer_Idn = AX.Computer_Idn"
			// become " WHERE AX.Computer_Idn IN (SELECT AZ.Computer_Idn  FROM ScopeComputer AZ
			// WHERE AZ.X=1 )".
			if(xmlFile[0].NoBUAdd)
			{
				m_sSelectAdd = "";
				m_aHeadersAdd = null;
				if(m_sWhereAdd!=null && m_sWhereAdd.Length>0 && m_sFromAdd!=null && m_sFromAdd.Length>0)
				{
					if(m_sWhereAdd.IndexOf(" WHERE ")==0)
						m_sWhereAdd = m_sWhereAdd.Substring(" WHERE ".Length);
					// The subquery selects AZ when the FROM text names ScopeComputer, and AY
					// otherwise.
					if(m_sFromAdd.IndexOf("ScopeComputer")>=0)
						m_sWhereAdd = " WHERE AX.Computer_Idn IN (SELECT AZ.Computer_Idn " + m_sFromAdd + " WHERE " + m_sWhereAdd.Replace("AND AZ.Computer_Idn = AX.Computer_Idn","" ) + ")";
					else
						m_sWhereAdd = " WHERE AX.Computer_Idn IN (SELECT AY.Computer_Idn " + m_sFromAdd + " WHERE " + m_sWhereAdd.Replace("AND AZ.Computer_Idn = AX.Computer_Idn","" ) + ")";
				}
				m_sFromAdd = "";
				m_sOrderbyAdd = "";
			}

			m_sSelectComboAdd = m_sSelectComboAdd.Replace("\n", "");
			m_sFromComboAdd = m_sFromComboAdd.Replace("\n", "");
			m_sWhereComboAdd = m_sWhereComboAdd.Replace("\n", "");
			m_sOrderbyComboAdd = m_sOrderbyComboAdd.Replace("\n", "");

			string [] saSelectAdd	= null;
			string [] saFrom		= null;
			string [] saWhere		= null;
			string [] saOrderBy		= null;
			string [] saSQL			= null;
			//Combined.DeviceName or Device.DeviceName
			if(xmlFile[0].Field!=null && xmlFile[0].Field.Length != 0 && xmlFile[0].Field[0].Value.ToUpper().StartsWith("Combined".ToUpper()) && aFields[0].ToUpper().StartsWith("DEVICE"))
			{
				// For combined device reports the table name comes from LSIAttrib with its prefix
				// replaced by "Device", so "X.Y.Z" is looked up as "Device.Y.Z". md is set at this
				// point, because this condition implies the metadata branch above ran.
				string sColumn = xmlFile[0].LSIAttrib;
				if(sColumn!=null && sColumn.Length>0 && sColumn.IndexOf(".")>0)
				{
					sColumn = "Device"+sColumn.Substring(sColumn.IndexOf("."));
					SingleAttribute sa = md.GetAttribute(sColumn);
					if(sa!=null) m_sTableName = sa.Table;
				}
				else
					m_sTableName = m_ACTableName;
				saSelectAdd = m_sSelectComboAdd.Split("\r".ToCharArray());
				saFrom = m_sFromComboAdd.Split("\r".ToCharArray());
				saWhere = m_sWhereComboAdd.Split("\r".ToCharArray());
				saOrderBy = m_sOrderbyComboAdd.Split("\r".ToCharArray());
				// One query copy is made per SELECT part, and the FROM, WHERE and ORDER BY parts
				// are read at the same index, so those lists need at least as many parts.
				saSQL = new string[saSelectAdd.Length];
			}
			else
			{
				saSelectAdd = m_sSelectAdd.Split("\r".ToCharArray());
				saFrom = m_sFromAdd.Split("\r".ToCharArray());
				saWhere = m_sWhereAdd.Split("\r".ToCharArray());
				saOrderBy = m_sOrderbyAdd.Split("\r".ToCharArray());
				saSQL = new string[saSelectAdd.Length];
			}

			for(int i=0; i<saSelectAdd.Length; i++)
			{
				saSQL[i] = sSQL;
				// Graph queries get no added select columns or ORDER BY, so their first two
				// columns stay the label and count that CreateCountsTable reads.
				if(!DisplayGraph())
				{
					// The added part replaces the "SELECT DISTINCT " or "SELECT " keyword, so it
					// must start with its own keyword: "SELECT DISTINCT B.Name AS BU" turns
					// "SELECT DISTINCT A0.X ..." into "SELECT DISTINCT B.Name AS BU, A0.X ...".
					if(saSelectAdd[i].Length>0)
					{
						if( saSQL[i].IndexOf("SELECT DISTINCT ")>-1)
							saSQL[i] = saSQL[i].Replace("SELECT DISTINCT ", saSelectAdd[i]+ ", ");
						else if(saSQL[i].IndexOf("SELECT ")>-1)
							saSQL[i] = saSQL[i].Replace("SELECT ", saSelectAdd[i]+ ", ");
					}
				}
				// The FROM part likewise replaces " FROM " and is followed by a comma and the
				// original tables.
				if(saFrom[i].Length>0)saSQL[i] = saSQL[i].Replace(" FROM ", " "+saFrom[i]+ ", ");
				if(saWhere[i].Length>0)
				{
					// Placeholder aliases in the WHERE part are rewritten to the aliases the
					// generated query gives m_sTableName and m_sTableName2. With TableAlias "T"
					// and "Computer A0" in the query, "T.Name" becomes "A0.Name".
					if(m_sTableAlias.Length>0)
					{
						string sAlias = FindAlias(sSQL, m_sTableName);
						saWhere[i] = saWhere[i].Replace(m_sTableAlias+".", sAlias+".");
					}
					if(m_sTableAlias2.Length>0)
					{
						string sAlias = FindAlias(sSQL, m_sTableName2);
						saWhere[i] = saWhere[i].Replace(m_sTableAlias2+".", sAlias+".");
					}
					// A trailing AND is cut off, so " WHERE x=1 AND " ends as " WHERE x=1 ".
					if(saWhere[i].TrimEnd(null).ToUpper().EndsWith(" AND"))saWhere[i] = saWhere[i].TrimEnd(null).Substring(0,saWhere[i].TrimEnd(null).Length-3);
					// When the query left-joins CVDetectedV and counts from it, the condition is
					// appended to that join's ON clause and, where a lowercase " where " exists,
					// also put there without its "A2." prefixes. Otherwise it goes in front of the
					// existing WHERE conditions, then before ORDER BY, then before GROUP BY, or at
					// the end, in that order of preference.
					if(saSQL[i].IndexOf("LEFT OUTER JOIN CVDetectedV A2 ON A0.Computer_Idn = A2.Computer_Idn")>0 && saSQL[i].IndexOf("(SELECT COUNT( DISTINCT Vul_ID) FROM CVDetectedV")>0)
					{
						//Need to get the where and add it to the end of the ON
						saSQL[i] = saSQL[i].Replace("LEFT OUTER JOIN CVDetectedV A2 ON A0.Computer_Idn = A2.Computer_Idn", "LEFT OUTER JOIN CVDetectedV A2 ON A0.Computer_Idn = A2.Computer_Idn AND "+saWhere[i].Substring(saWhere[i].IndexOf("WHERE")+"WHERE".Length));
						if(saSQL[i].IndexOf(" where ")>-1)saSQL[i] = saSQL[i].Replace(" where ",saWhere[i].Replace("A2.", "")+" AND ");
					}
					else if(saSQL[i].IndexOf(" WHERE ")>-1)
						saSQL[i] = saSQL[i].Replace(" WHERE ", " "+saWhere[i]+ " AND ");
					else if(saSQL[i].IndexOf(" ORDER BY ")>-1)
						saSQL[i] = saSQL[i].Replace(" ORDER BY ", saWhere[i]+ " ORDER BY ");
					else if(saSQL[i].IndexOf(" GROUP BY ")>-1)
						saSQL[i] = saSQL[i].Replace(" GROUP BY ", saWhere[i]+ " GROUP BY ");
					else
						saSQL[i] += " "+saWhere[i];
				}
				if(saSQL[i].IndexOf(" GROUP BY ")>0)
				{
					if(saSelectAdd[i]!=null && saSelectAdd[i].Length>0)
					{
						// Each added select column's first word joins the GROUP BY, skipping ''
						// and '''' literals, so "SELECT DISTINCT B.Name AS BU, '' AS X" yields "
						// GROUP BY B.Name," followed by the original grouping columns.
						string [] ss = saSelectAdd[i].Replace("SELECT DISTINCT", "").Split(",".ToCharArray());
						string s = " GROUP BY ";
						for(int j=0; j<ss.Length; j++)
						{
							ss[j] = ss[j].Trim();
							string sCol = ss[j].Substring(0, ss[j].IndexOf(" ")).Trim();
							if(sCol!="''" && sCol != "''''")
							{
								s += sCol + ",";
							}
						}
						saSQL[i] = saSQL[i].Replace(" GROUP BY ", s);
					}
				}

				if(!DisplayGraph())
				{
					if(saOrderBy[i].Length>0)
					{
						// The added ORDER BY columns come before the generated ones, or form the
						// only ORDER BY.
						if(saSQL[i].IndexOf(" ORDER BY ")>0)
							saSQL[i] = saSQL[i].Replace(" ORDER BY ", " "+saOrderBy[i] + ", ");
						else
							saSQL[i] += " "+saOrderBy[i];
						// On the last part only, the number of comma-separated items in the ORDER
						// BY addition is added once to m_iSortCols, so "ORDER BY B.Name, B.Dept"
						// adds 2; combined device reports skip this.
						if(i == saSelectAdd.Length-1)
						{
							//Only do this if the column(s) have been removed
							if(xmlFile[0].Field != null && xmlFile[0].Field[0].Value.ToUpper().StartsWith("Combined".ToUpper()) && aFields[0].ToUpper().StartsWith("DEVICE"))
							{}
							else
							{
								if(!m_bNoAddExtraHeaders && !m_bSortColsAdded)
								{
									string [] s = Strings.Split(saOrderBy[i],",");
									m_iSortCols+=s.Length;
									m_bSortColsAdded = true;
								}
							}
						}
					}
				}
			}	
			// Several parts are wrapped in parentheses and joined with UNION. Each part loses its
			// ORDER BY and the space before it, and the last part's ORDER BY is applied to the
			// whole union.
			if(saSQL.Length>1)
			{
				//Union them
				string CarryOverOrderBy = "";
				sSQL = "";
				for(int i=0; i<saSQL.Length; i++)
				{
					if(i==saSQL.Length-1)
						if(saSQL[i].IndexOf("ORDER BY")>0) CarryOverOrderBy=saSQL[i].Substring(saSQL[i].IndexOf("ORDER BY"));
					if(saSQL[i].IndexOf("ORDER BY")>0) saSQL[i] = saSQL[i].Substring(0,saSQL[i].IndexOf("ORDER BY")-1);
					sSQL += "("+saSQL[i]+")";
					if(i<saSQL.Length-1) sSQL += " UNION ";
				}
				// On Oracle the ORDER BY uses column positions, one per comma-separated item, so
				// "ORDER BY a, b, c" becomes " ORDER BY 1, 2, 3".
				if(LDMS.IsOracle)
				{
					if(CarryOverOrderBy!=null && CarryOverOrderBy.Length>0)
					{
						//Use a column #
						string byColNums = " ORDER BY 1";
						int j=2;
						int i=0; 
						i = CarryOverOrderBy.IndexOf(",", i); 
						while( i > -1)
						{
								byColNums = byColNums + ", "+j.ToString();
								j++;
								i = CarryOverOrderBy.IndexOf(",", i+1);
						}
						sSQL += " "+byColNums;
					}
				}
				else
					sSQL = sSQL + " " + CarryOverOrderBy;
			}
			else
				sSQL = saSQL[0];
			return UpdateSpecialSort(sSQL);
		}


		/// <summary>
		/// Rewrites one SELECT so that the sort column is ordered through the work table soa.Table.
		/// The column becomes MP1.OrderIdn, or MAX of it when m_bShowMax is set, joined on
		/// MP1.SortValue. The query becomes the derived table S1, joined to soa.Table A1 on
		/// OrderIdn, and the outer list reads the S1 columns with the sort column shown as
		/// A1.SortValue. An exception in any step is written to the response, and the text from
		/// before that step is kept.
		/// </summary>
		private string UpdateSpecialSortSub(string sSQL, SortAttribute soa, SingleAttribute sa, bool bRemoveBUName)
		{
			string sLookUp		= sSQL.ToUpper();
			string sSortCol		= sa.Column.ToUpper();
			// Worked example used below: sa.Table "Soft", sa.Column "Ver", soa.Table "WT" and
			// "SELECT A0.Name, A2.Ver FROM Computer A0, Soft A2 WHERE A0.X=A2.X ORDER BY A2.Ver"
			// give alias A2 and the column list "A0.Name, A2.Ver".
			string sSortAlias	= FindAlias(sSQL, sa.Table);
			bool bOrderBy		= sSQL.IndexOf(" ORDER BY ")>-1;
			string sColumns		="";

			try
			{

				if(sSQL.StartsWith("SELECT DISTINCT"))
					sColumns = sSQL.Substring("SELECT DISTINCT ".Length, sSQL.IndexOf(" FROM ") - "SELECT DISTINCT ".Length).Trim();
				else
					sColumns = sSQL.Substring("SELECT ".Length, sSQL.IndexOf(" FROM ") - "SELECT ".Length).Trim();
			}
			catch(Exception e)
			{
				Response.Write("Error in Select"+e.Message + "<BR>" + e.StackTrace);
			}

			
			try
			{
				// The first "A2.VER" in the upper-cased copy, which has the same indexes as sSQL,
				// marks the sort column, giving "SELECT A0.Name,  MP1.OrderIdn  FROM ...".
				if(m_bShowMax)
					sSQL = sSQL.Substring(0,sLookUp.IndexOf(sSortAlias+"."+ sSortCol))
						+" MAX(MP1.OrderIdn) AS OrderIdn "
						+sSQL.Substring(sLookUp.IndexOf(sSortAlias+"."+ sSortCol)+(sSortAlias+"."+sa.Column).Length);
				else
					sSQL = sSQL.Substring(0,sLookUp.IndexOf(sSortAlias+"."+ sSortCol))
						+" MP1.OrderIdn "
						+sSQL.Substring(sLookUp.IndexOf(sSortAlias+"."+ sSortCol)+(sSortAlias+"."+sa.Column).Length);
			}
			catch(Exception e)
			{
				Response.Write("Error in Showmax"+e.Message + "<BR>" + e.StackTrace);
				Response.Write("<BR>SSQL = " + sSQL + "<BR>sAlias=" + sSortAlias + "<BR>sa.Column"+sa.Column);
			}
			// The work table is joined first in the FROM list as MP1: "FROM WT MP1, Computer A0,
			// Soft A2".
			try
			{
			//Changed order of the fields tables 5/03/07 so that FROM work table then dbase table
				sSQL = 
						sSQL.Substring(0,sSQL.IndexOf(" FROM ")+" FROM ".Length )
						+ soa.Table +" MP1, "
						+sSQL.Substring(sSQL.IndexOf(" FROM ")+" FROM ".Length);
			}
			catch(Exception e)
			{
				Response.Write("Error in sort1"+e.Message + "<BR>" + e.StackTrace);
			}
			try
			{
				// The join condition "MP1.SortValue = A2.Ver" is put first in the WHERE clause.
				sSQL = 
						sSQL.Substring(0,sSQL.IndexOf(" WHERE ")+" WHERE ".Length )
						+" MP1.SortValue = " + sSortAlias + "."+sa.Column + " AND "
						+sSQL.Substring(sSQL.IndexOf(" WHERE ")+" WHERE ".Length);
			}
			catch(Exception e)
			{
				Response.Write("Error in where"+e.Message + "<BR>" + e.StackTrace);
			}

			// With m_bShowMax, every selected column before the last comma is grouped, and for
			// union branches RemoveGroupByBUs drops literal and aliased columns first; the GROUP
			// BY goes before any ORDER BY.
			if(m_bShowMax)
			{
				try
				{
					string sGroupByCols = sColumns.Substring(0,sColumns.LastIndexOf(","));
					if(bRemoveBUName)sGroupByCols = RemoveGroupByBUs(sGroupByCols);
					if(bOrderBy)
						sSQL = sSQL.Substring(0,sSQL.IndexOf(" ORDER BY "))
							+" GROUP BY " + sGroupByCols
							+sSQL.Substring(sSQL.IndexOf(" ORDER BY "));
					else
						sSQL = sSQL + " GROUP BY " + sGroupByCols;
				}
				catch(Exception e)
				{
					Response.Write("Error in max"+e.Message + "<BR>" + e.StackTrace);
				}
			}
			//Inside one
			try
			{
				// The inner query is closed as S1 and matched to A1 on OrderIdn, before the ORDER
				// BY.
				if(bOrderBy)
					sSQL =  sSQL.Substring(0,sSQL.IndexOf(" ORDER BY ")) + ") AS S1 WHERE A1.OrderIdn = S1.OrderIdn " + sSQL.Substring(sSQL.IndexOf(" ORDER BY "));
				else
					sSQL += ") AS S1 WHERE A1.OrderIdn = S1.OrderIdn ";
			}
			catch(Exception e)
			{
				Response.Write("Error in order by"+e.Message + "<BR>" + e.StackTrace);
			}

			try
			{
				//This needs to be in the inside before the order by clause
				if(NumberVal.Text.Length>0)
				{
					// The number filter compares A1.OrderIdn with the OrderIdn of the work-table
					// row whose SortValue equals NumberVal, doubling quotes in the value, and it
					// goes before the ORDER BY.
					if(bOrderBy)
						sSQL = sSQL.Substring(0,sSQL.IndexOf(" ORDER BY "))
							+ " AND A1.OrderIdn " + SafeNumberOp(NumberOp.Text) + " (SELECT OrderIdn FROM "+soa.Table+" WHERE SortValue = '"+ NumberVal.Text.Replace("'", "''") +"') "
							+sSQL.Substring(sSQL.IndexOf(" ORDER BY "));
					else
						sSQL = sSQL + " AND A1.OrderIdn " + SafeNumberOp(NumberOp.Text) + " (SELECT OrderIdn FROM "+soa.Table+" WHERE SortValue = '"+ NumberVal.Text.Replace("'", "''") +"') ";
				}
			}
			catch(Exception e)
			{
				Response.Write("Error in nubmerval"+e.Message + "<BR>" + e.StackTrace);
			}

			// The outer column list switches to S1 aliases; for union branches BUName expressions
			// keep only their alias and A1.OrderIdn is added. In the example "A0.Name, A2.Ver"
			// becomes "S1.Name, A1.SortValue AS Ver".
			sColumns = ReplaceAliases(sColumns, "S1");
			if(bRemoveBUName)
			{
				sColumns = RemoveBUs(sColumns);
				sColumns += ", A1.OrderIdn ";
			}
			sColumns = sColumns.Replace("S1."+sa.Column, "A1.SortValue AS "+ sa.Column);
            sColumns = sColumns.Replace("S1." + sa.Column.ToUpper(), "A1.SortValue AS " + sa.Column);

			// The example now reads " SELECT S1.Name, A1.SortValue AS Ver FROM WT A1, ( SELECT
			// A0.Name,  MP1.OrderIdn  FROM WT MP1, ... ) AS S1 WHERE A1.OrderIdn = S1.OrderIdn
			// ORDER BY A2.Ver".
			sSQL	=
					" SELECT " + sColumns 
					+ " FROM " + soa.Table +" A1, ( " + sSQL;
			try
			{
				// In the ORDER BY the aliases become S1 and the sort column becomes A1.OrderIdn,
				// so rows follow the work table's order; the example ends with "ORDER BY
				// A1.OrderIdn".
				if(bOrderBy)
				{
					string t=sSQL.Substring(sSQL.IndexOf(" ORDER BY ")+" SORT BY ".Length);
					t = ReplaceAliases(t, "S1");
					t = t.Replace("S1."+sa.Column, "A1.OrderIdn");
                    t = t.Replace("S1." + sa.Column.ToUpper(), "A1.OrderIdn");
					sSQL=	sSQL.Substring(0,sSQL.IndexOf(" ORDER BY ")+" SORT BY ".Length)
							+ t;
				}
			}
			catch(Exception e)
			{
				Response.Write("Error in aliases"+e.Message + "<BR>" + e.StackTrace);
			}

			return sSQL;
		}

			

		/// <summary>
		/// Runs only when special sort is on and the definition's sort attribute resolves to an
		/// existing relation. Union queries are split, each branch is unwrapped, rewritten with
		/// BUName removal and rewrapped, and the final ORDER BY is moved outside the last branch.
		/// m_bDeleteOrderIdn is set so that GetFormattedData drops the OrderIdn column the branches
		/// add.
		/// </summary>
		private string UpdateSpecialSort(string sSQL)
		{
			if(m_bSpecialSort)
			{
				try
				{
					SingleDatabase dB = new SingleDatabase(m_ConString);
					SortDatabase sDB = new SortDatabase(ref dB);
					SortAttribute soa = sDB.GetAttribute(xmlFile[0].SortAttribute);
					if(soa!=null)
					{
                        SingleAttribute sa = new SingleAttribute(dB, soa.Attribute);
						if(sa!=null && sa.RelIdn != QuabeRex.NOT_EXIST)
						{
							if(sSQL.IndexOf(" UNION ")>-1)
							{
								m_bDeleteOrderIdn = true;
								string [] sSQLs = Strings.Split(sSQL," UNION ");
								if(sSQLs!=null)
								{
									for(int j=0; j<sSQLs.Length; j++)
									{
										// "(q1) UNION (q2) ORDER BY x" splits into "(q1)" and
										// "(q2) ORDER BY x", and removing the parentheses gives
										// "q1" and "q2 ORDER BY x" for the rewrite.
										sSQLs[j] = sSQLs[j].Substring(1);
										if(j<sSQLs.Length-1)
											sSQLs[j] = sSQLs[j].Substring(0, sSQLs[j].Length-1);
										else
										{
											string order = sSQLs[j].Substring(sSQLs[j].IndexOf(" ORDER BY "));
											sSQLs[j] = sSQLs[j].Substring(0, sSQLs[j].IndexOf(" ORDER BY ")).TrimEnd(null);
											sSQLs[j] = sSQLs[j].Substring(0, sSQLs[j].Length-1);
											sSQLs[j] = sSQLs[j] + order;
										}
										sSQLs[j] = UpdateSpecialSortSub(sSQLs[j], soa, sa, true);
										sSQLs[j] = "("+sSQLs[j];
										if(j<sSQLs.Length-1)
											sSQLs[j] = sSQLs[j]+")";
										else
										{
											// After the rewrite the last branch is closed before
											// its ORDER BY, so the result reads "(...) UNION (...)
											// ORDER BY ...".
											string order = sSQLs[j].Substring(sSQLs[j].IndexOf(" ORDER BY "));
											sSQLs[j] = sSQLs[j].Substring(0, sSQLs[j].IndexOf(" ORDER BY "));
											sSQLs[j] = sSQLs[j] + ") " + order;
										}
									}
									sSQL="";
									for(int i=0; i<sSQLs.Length; i++)
									{
										sSQL += sSQLs[i];
										if(i<sSQLs.Length-1)sSQL += " UNION ";
									}
								}
							}
							else
							{
								sSQL = UpdateSpecialSortSub(sSQL, soa, sa, false);
							}
						}
					}
				}
				catch(Exception e)
				{
					// An exception leaves the query as it was and writes the message and stack
					// trace into the response.
					Response.Write("Error "+ e.Message+"<BR>"+e.StackTrace);
				}
			}
			return sSQL;
		}

		/// <summary>
		/// Drops each item from a '' literal through its following comma, then each " as alias" up
		/// to the next comma: "A0.Name, '' AS X, B.Y" becomes "A0.Name,  B.Y", and "B.BUName as BU,
		/// C.Y" becomes "B.BUName, C.Y". The second pass matches only lowercase " as ".
		/// </summary>
		private string RemoveGroupByBUs(string sCols)
		{
			//Get rid of Computer SortValue and O.

			int i = sCols.IndexOf("''");
			while(i>-1)
			{
				int j = sCols.IndexOf(",",i);
				sCols = sCols.Substring(0,i) + sCols.Substring(j+1);
				i = sCols.IndexOf("''", i+1);
			}
			i = sCols.IndexOf(" as ");
			while(i>-1)
			{
				int j = sCols.IndexOf(",", i);
				sCols = sCols.Substring(0,i) + sCols.Substring(j);
				i = sCols.IndexOf(" as ", i+1);
			}

			return sCols;
		}

		/// <summary>
		/// Replaces each "alias.BUName as Name" with just "Name", so "A0.Name, B.BUName as BU, C.Y"
		/// becomes "A0.Name, BU, C.Y".
		/// </summary>
		private string RemoveBUs(string sCols)
		{
			//Get rid of Computer SortValue and O.
			int iStart = sCols.IndexOf(".BUName as ");
			while(iStart>-1)
			{
				string s = sCols.Substring(0,iStart);
				int iSpace = s.LastIndexOf(" ");
				int iComma = s.LastIndexOf(",");
				if(iSpace == -1 && iComma==-1)
					sCols = sCols.Substring(iStart+".BUName AS ".Length);
				else if(iSpace<iComma)
					sCols = sCols.Substring(0, iStart - (iStart - iComma)+1) + sCols.Substring(iStart+".BUName as ".Length);
				else
					sCols = sCols.Substring(0, iStart - (iStart - iSpace)+1) + sCols.Substring(iStart+".BUName as ".Length);
				iStart = sCols.IndexOf(".BUName as ", iStart+1);
			}
			return sCols;
		}
		/// <summary>
		/// Replaces the word before every dot with the new alias, where a word starts after the
		/// last space or comma, so "A0.Name, A2.Ver" with "S1" becomes "S1.Name, S1.Ver".
		/// </summary>
		private string ReplaceAliases(string sCols, string sNewAlias)
		{
			int iStart = sCols.IndexOf(".");
			while(iStart>-1)
			{
				string s = sCols.Substring(0,iStart);
				int iSpace = s.LastIndexOf(" ");
				int iComma = s.LastIndexOf(",");
				if(iSpace == -1 && iComma==-1)
					sCols = sNewAlias+sCols.Substring(iStart);
				else if(iSpace<iComma)
					sCols = sCols.Substring(0, iStart - (iStart - iComma)+1) + sNewAlias + sCols.Substring(iStart);
				else
					sCols = sCols.Substring(0, iStart - (iStart - iSpace)+1) + sNewAlias + sCols.Substring(iStart);
				iStart = sCols.IndexOf(".", iStart+1);
			}
			return sCols;
		}

		/// <summary>
		/// Decodes twice, so "%2520" becomes "%20" and then a space.
		/// </summary>
		private string DecodeValue(string encodedValue)
		{
			string s = Server.UrlDecode(encodedValue);
			s = Server.UrlDecode(s);
			return s;
		}
		/// <summary>
		/// Fills the report parameters from one of three sources: a saved report record when
		/// RunReport holds a positive id, the request on a first load, or the hidden boxes on a
		/// postback. It then loads the definition named by cr and derives the fields, sort, output
		/// settings and flags. The values are written back to the hidden boxes so the next postback
		/// can read them.
		/// </summary>
		private void LoadSessionState()
		{
			string sCr			= "";
			string sOutputFormat="";
			string sQuery		= "";
			string sOutputType	= "";
			string sShowAll		= "";
			string sReportNum	= "";
			string sIncReportNum= "";
			string sScheduled	= "";
			string sHeaders		= "";
			string sSpecialSort	= "";
			string sShowMaxOnly	= "";
			string mngr			= "";
			string sPickWhere	= "";

			// With no connection string in the session, the read-only one is used and stored there
			// for later calls.
			m_ConString			= (string)Session["connectString"];
			if(m_ConString == null || m_ConString.Length == 0)
			{
				m_ConString = QuabeRex.GetReadonlyConString;
				Session["connectString"] = m_ConString;
			}

			string sSaveFormID = "";
			int iID = -1;

			// A RunReport value that is not a positive integer falls through to the request and
			// postback sources.
			sSaveFormID = SolneNix.Utility.Web.GetDataFromPage(this.Page, "RunReport");
			try
			{
				iID = Convert.ToInt32(sSaveFormID);
			}
			catch
			{
				iID = -1;
			}
			if(iID>0)
			{
				ReportListDatabase rld = null;
				rld = new ReportListDatabase(m_ConString);
				ReportItem ri = rld.GetReport(iID);
				if(ri!=null)
				{
					// A saved record is used only when its URL is non-empty, and then every value
					// comes from its items, decoded twice.
					if(ri.URL.Length>0)
					{
						sCr			    = DecodeValue(ri.Items["cr"]);
						sOutputFormat   = DecodeValue(ri.Items["outputFormat"]);
                        m_sMultiCore 	= DecodeValue(ri.Items["CoreServers"]);
						m_sSaveFileName = ri.Items["filename"];
						StartDate.Text	= DecodeValue(ri.Items["StartDate"]);
						EndDate.Text	= DecodeValue(ri.Items["EndDate"]);
						m_sDetail		= DecodeValue(ri.Items["Detail"]);
						sQuery		    = DecodeValue(ri.Items["Query"]);
						sOutputType	    = DecodeValue(ri.Items["outputType"]);
						m_sEmails	    = DecodeValue(ri.Items["Emails"]);
						EmailFile.Text	= DecodeValue(ri.Items["EmailFile"]);
						sShowAll	    = DecodeValue(ri.Items["SHOWALL"]);
						sReportNum	    = DecodeValue(ri.Items["ReportNum"]);
						sIncReportNum	= DecodeValue(ri.Items["IncReportNum"]);
						sScheduled	    = DecodeValue(ri.Items["Scheduled"]);
						m_sSelectAdd	= DecodeValue(ri.Items["SELECT"]);
						m_sFromAdd		= DecodeValue(ri.Items["FROM"]);
						// Doubled quotes in the WHERE addition become single, and a bare quote
						// after "(" becomes an empty literal again.
						m_sWhereAdd		= DecodeValue(ri.Items["WHERE"]).Replace("''", "'").Replace("(',","('',").Replace("(')","('')");
						m_sOrderbyAdd	= DecodeValue(ri.Items["ORDERBY"]);
						m_sSelectComboAdd		= DecodeValue(ri.Items["SELECTCOMBO"]);
						m_sFromComboAdd			= DecodeValue(ri.Items["FROMCOMBO"]);
						m_sWhereComboAdd		= DecodeValue(ri.Items["WHERECOMBO"]);
						m_sOrderbyComboAdd		= DecodeValue(ri.Items["ORDERBYCOMBO"]);
						sHeaders		= DecodeValue(ri.Items["HEADERS"]);
						m_sTableAlias	= DecodeValue(ri.Items["TableAlias"]);
						m_sTableName	= DecodeValue(ri.Items["TableName"]);
						m_sInExTableName = DecodeValue(ri.Items["InExTableName"]);
						m_ACTableName	= DecodeValue(ri.Items["ACTableName"]);
						m_sTableAlias2	= DecodeValue(ri.Items["TableAlias2"]);
						m_sTableName2	= DecodeValue(ri.Items["TableName2"]);
						ReportType.Text	= DecodeValue(ri.Items["ReportType"]);
						m_SelectedValues = DecodeValue(ri.Items["SELECTEDVALUES"]);
						sSpecialSort = DecodeValue(ri.Items["SpecialSort"]);
						sShowMaxOnly = DecodeValue(ri.Items["ShowMaxOnly"]);
						NumberOp.Text = DecodeValue(ri.Items["NumberOp"]);
						NumberVal.Text = DecodeValue(ri.Items["NumberVal"]);
						sPickWhere = DecodeValue(ri.Items["PICKWHERE"]);
						mngr			= DecodeValue(ri.Items["MANAGER"]);
						m_List1			= DecodeValue(ri.Items["List1"]);
						m_List2			= DecodeValue(ri.Items["List2"]);

						m_WhereAdd			= DecodeValue(ri.Items["WhereAdd"]);
						m_sFroms			= DecodeValue(ri.Items["Froms"]);
					}
				}
			}
			else
			{
				// Detail, Scheduled and CoreServers are read from the request on every request,
				// postbacks included.
				m_sDetail	= SolneNix.Utility.Web.GetDataFromPage(this.Page, "Detail");
				
				sScheduled = SolneNix.Utility.Web.GetDataFromPage(this.Page, "Scheduled");
				m_sMultiCore = HttpUtility.UrlDecode(SolneNix.Utility.Web.GetDataFromPage(this.Page, "CoreServers"));
				if(!Page.IsPostBack)
				{
					
					sCr				= SolneNix.Utility.Web.GetDataFromPage(this.Page, "cr");
					sOutputFormat	= SolneNix.Utility.Web.GetDataFromPage(this.Page, "outputFormat");
					sQuery			= SolneNix.Utility.Web.GetDataFromPage(this.Page, "Query");
					m_sSaveFileName		= SolneNix.Utility.Web.GetDataFromPage(this.Page, "filename");
					StartDate.Text		= SolneNix.Utility.Web.GetDataFromPage(this.Page, "StartDate");
					EndDate.Text		= SolneNix.Utility.Web.GetDataFromPage(this.Page, "EndDate");
					sOutputType			= SolneNix.Utility.Web.GetDataFromPage(this.Page, "outputType");
					m_sEmails			= SolneNix.Utility.Web.GetDataFromPage(this.Page, "Emails");
					EmailFile.Text		= SolneNix.Utility.Web.GetDataFromPage(this.Page, "EmailFile");
					sShowAll			= SolneNix.Utility.Web.GetDataFromPage(this.Page, "ShowAll");
					sReportNum			= SolneNix.Utility.Web.GetDataFromPage(this.Page, "ReportNum");
					sIncReportNum		= SolneNix.Utility.Web.GetDataFromPage(this.Page, "IncReportNum");
					//Added HttpUtility.UrlDecode since there seemed to be over-protection on these items.
					m_sSelectAdd		= HttpUtility.UrlDecode(HttpUtility.UrlDecode(SolneNix.Utility.Web.GetDataFromPage(this.Page, "SELECT")));
					m_sFromAdd			= HttpUtility.UrlDecode(HttpUtility.UrlDecode(SolneNix.Utility.Web.GetDataFromPage(this.Page, "FROM")));
					m_sWhereAdd			= HttpUtility.UrlDecode(HttpUtility.UrlDecode(SolneNix.Utility.Web.GetDataFromPage(this.Page, "WHERE"))).Replace("''", "'").Replace("(',","('',").Replace("(')","('')");
					m_sOrderbyAdd		= HttpUtility.UrlDecode(HttpUtility.UrlDecode(SolneNix.Utility.Web.GetDataFromPage(this.Page, "ORDERBY")));
					m_sSelectComboAdd		= HttpUtility.UrlDecode(HttpUtility.UrlDecode(SolneNix.Utility.Web.GetDataFromPage(this.Page, "SELECTCOMBO")));
					m_sFromComboAdd			= HttpUtility.UrlDecode(HttpUtility.UrlDecode(SolneNix.Utility.Web.GetDataFromPage(this.Page, "FROMCOMBO")));
					m_sWhereComboAdd		= HttpUtility.UrlDecode(HttpUtility.UrlDecode(SolneNix.Utility.Web.GetDataFromPage(this.Page, "WHERECOMBO")));
					m_sOrderbyComboAdd		= HttpUtility.UrlDecode(HttpUtility.UrlDecode(SolneNix.Utility.Web.GetDataFromPage(this.Page, "ORDERBYCOMBO")));
					sHeaders			= HttpUtility.UrlDecode(HttpUtility.UrlDecode(SolneNix.Utility.Web.GetDataFromPage(this.Page, "HEADERS")));
					m_sTableAlias		= SolneNix.Utility.Web.GetDataFromPage(this.Page, "TableAlias");
					m_sTableName		= SolneNix.Utility.Web.GetDataFromPage(this.Page, "TableName");
					m_sInExTableName = SolneNix.Utility.Web.GetDataFromPage(this.Page, "InExTablename");
					m_ACTableName	= SolneNix.Utility.Web.GetDataFromPage(this.Page, "ACTableName");
					m_sTableAlias2		= SolneNix.Utility.Web.GetDataFromPage(this.Page, "TableAlias2");
					m_sTableName2		= SolneNix.Utility.Web.GetDataFromPage(this.Page, "TableName2");
					ReportType.Text		= SolneNix.Utility.Web.GetDataFromPage(this.Page, "ReportType");
					SpecialSort.Text	= SolneNix.Utility.Web.GetDataFromPage(this.Page, "SpecialSort");
					ShowMaxOnly.Text	= SolneNix.Utility.Web.GetDataFromPage(this.Page, "ShowMaxOnly");
					NumberOp.Text		= HttpUtility.UrlDecode(SolneNix.Utility.Web.GetDataFromPage(this.Page, "NumberOp"));
					NumberVal.Text		= SolneNix.Utility.Web.GetDataFromPage(this.Page, "NumberVal");
					m_SelectedValues	= SolneNix.Utility.Web.GetDataFromPage(this.Page, "SelectedValues");
					mngr				= SolneNix.Utility.Web.GetDataFromPage(this.Page, "MANAGER");
					sPickWhere			= SolneNix.Utility.Web.GetDataFromPage(this.Page, "PICKWHERE");
					m_List1			= HttpUtility.UrlDecode(SolneNix.Utility.Web.GetDataFromPage(this.Page, "List1"));
					m_List2			= HttpUtility.UrlDecode(SolneNix.Utility.Web.GetDataFromPage(this.Page, "List2"));

					m_WhereAdd			= SolneNix.Utility.Web.GetDataFromPage(this.Page, "WhereAdd");
					m_sFroms			= SolneNix.Utility.Web.GetDataFromPage(this, "Froms");

				}
				else
				{
					sCr				= cr.Text;
					sOutputFormat	= outputFormat.Text;
					
					sQuery			= Query.Text;
					m_sSaveFileName		= filename.Text;
					sOutputType			= outputType.Text;
					
					m_sEmails			= Emails.Text;
					
					sShowAll			= ShowAll.Text;
					sReportNum			= ReportNum.Text;
					sIncReportNum		= IncReportNum.Text;
					m_sSelectAdd		= SELECT.Text;
					m_sFromAdd			= FROM.Text;
					m_sWhereAdd			= WHERE.Text;
					m_sOrderbyAdd		= ORDERBY.Text;
					m_sSelectComboAdd		= SELECTCOMBO.Text;
					m_sFromComboAdd			= FROMCOMBO.Text;
					m_sWhereComboAdd		= WHERECOMBO.Text;
					m_sOrderbyComboAdd		= ORDERBYCOMBO.Text;
					sHeaders			= HEADERS.Text;
					m_sTableAlias		= TableAlias.Text;
					m_sTableName		= TableName.Text;
					m_sInExTableName = InExTablename.Text;
					m_ACTableName	= ACTableName.Text;
					m_sTableAlias2		= TableAlias2.Text;
					m_sTableName2		= TableName2.Text;
					
					m_SelectedValues	= txtSelectedValues.Text;
					
					mngr				= Manager.Text;
					
					// These two lists have no hidden boxes, so postbacks lose them.
					m_WhereAdd			= "";
					m_sFroms			= "";
					
				}
			}
			//End of web caching of report.

			xmlFile = new XMLReport();
			m_sCR				= sCr;
			cr.Text				= sCr;
			
			m_SelectedValues	= HttpUtility.UrlDecode(m_SelectedValues);
			m_GraphType         = (string)Session["GraphType"];
			
			// The session GraphType maps "4" to flat type 2, "2" to 3D type 2 and "3" to flat type
			// 3; anything else, a missing value included, clears the type.
			switch(m_GraphType)
			{
				case "4":
					Flash3D = "0";
					FlashGraphType = "2";
					break;
				case "2":
					Flash3D = "1";
					FlashGraphType = "2";
					break;
				case "3":
					Flash3D = "0";
					FlashGraphType = "3";
					break;
				default:
					Flash3D = "0";
					FlashGraphType = "";
					break;
			}

			ReportSDatabase rsd = null;
			if(sCr.Length==0)
			{
				throw(new ArgumentException("The cr value must be set"));
			}
			// cr is read as a report id, or as the number before its first comma ("12,x" gives
			// 12), and the report text is loaded from the database. Any failure in this block
			// treats cr as a file path relative to the page, adding ".xml" when missing, so
			// "sales" loads "sales.xml".
			try
			{
				int iReportID = -1;
				try
				{
					iReportID = Convert.ToInt32(sCr);
				}
				catch
				{
					if(sCr.IndexOf(",")>-1)
					{
						string s = sCr.Substring(0,sCr.IndexOf(","));
						iReportID = Convert.ToInt32(s);
					}
				}
				rsd = new ReportSDatabase(m_ConString);
				ReportSItem rsi = rsd.GetReport(iReportID);
				System.Xml.XmlDocument xDoc = new System.Xml.XmlDocument();
				xDoc.LoadXml(rsi.ReportText);
				System.Xml.XmlNodeReader xnr = new System.Xml.XmlNodeReader(xDoc.DocumentElement);
				xmlFile.Load(xnr);
			}
			catch
			{
				if(!sCr.ToUpper().EndsWith(".XML")) sCr = sCr + ".xml";
				sCr = Server.MapPath(sCr);
				xmlFile.Load(sCr);
			}

			Logo = xmlFile[0].Logo;
			// Only "GRID", in any case, selects the grid format; any other text is stored as
			// TOTALS.
			switch(sOutputFormat.ToUpper())
			{
				case "GRID":	m_eOutputFormat = OUTPUT_FORMAT.GRID; break;
				default:		sOutputFormat = "TOTALS";m_eOutputFormat = OUTPUT_FORMAT.TOTALS; break;
			}

			outputFormat.Text	= sOutputFormat;

			if(m_sDetail.Length>0)
			{
				// A detail run uses the first Detail entry and appends the detail value in double
				// quotes with embedded double quotes doubled, so a"b becomes "a""b"; it always
				// shows a grid.
				m_sWhere = xmlFile[0].Detail[0].Where + "\"" + m_sDetail.Replace("\"","\"\"") + "\"";
				m_sSubReportTitle = xmlFile[0].Detail[0].SubTitle + m_sDetail;
				m_aFields	= xmlFile[0].Detail[0].Field;
				m_aSort		= xmlFile[0].Detail[0].Sort;
				m_aHeaders	= xmlFile[0].Detail[0].ColumnHdr;
				m_aGroup	= xmlFile[0].Detail[0].Group;
				m_aFieldMod	= xmlFile[0].Detail[0].FieldMod;
				
				outputFormat.Text	= "GRID";
				m_eOutputFormat		= OUTPUT_FORMAT.GRID;
			}
			else if(sQuery.Length == 0)
			{
				m_sSubReportTitle = xmlFile[0].SubTitle;
				m_sWhere = xmlFile[0].Where;
				m_aFields = xmlFile[0].Field;
				m_aSort = xmlFile[0].Sort;
				m_aHeaders = xmlFile[0].ColumnHdr;
				m_aGroup = xmlFile[0].Group;
				m_aFieldMod	= xmlFile[0].FieldMod;
			}
			
			// On the first load the special sort and show-max boxes take the saved values, and
			// both flags are then read from the boxes.
			if(xmlFile[0].ShowSpecialSort)
			{
				if(!Page.IsPostBack)
				{
					SpecialSort.Text = sSpecialSort;
					ShowMaxOnly.Text = sShowMaxOnly;
				}
				m_bShowMax		= ShowMaxOnly.Text.ToUpper()=="TRUE";
				m_bSpecialSort	= SpecialSort.Text.ToUpper()=="TRUE";
			}

			if(xmlFile[0].PickAttrs!=null)
			{
				if(!Page.IsPostBack)
				{
					if(sPickWhere!=null)
					{
						// On the first load doubled quotes in the pick list are collapsed, so
						// "(''a'', ''b'')" becomes "('a', 'b')"; postbacks reuse the box.
						sPickWhere = sPickWhere.Replace("'', ''","', '").Replace("(''", "('").Replace("'')", "')");
					}
					m_PickWhere = sPickWhere;
					PickWhere.Text = m_PickWhere;
				}
				else
					m_PickWhere = PickWhere.Text;
			}

			// These are set before BuildData runs, so the DAL knows whether to use the
			// definition's masks.
			m_bERPReport = xmlFile[0].IsERP;
			idal.NoDAL = xmlFile[0].NoDAL;
			if(idal.NoDAL) idal.Masks = xmlFile[0].FieldTypes;

			// A saved query replaces the where text, fields, sort, headers and group; a failure to
			// load it is rethrown as an ArgumentException with the cause attached.
			if(sQuery.Length>0)
			{
				try
				{
					m_sSubReportTitle = xmlFile[0].SubTitle;
					int iQueryID = Convert.ToInt32(sQuery);
					Query q = new Query(m_ConString, iQueryID);
					m_sWhere		= q.Where;
					m_aFields		= new FieldElement[q.Fields.Length];
                    for (int i = 0; i < q.Fields.Length; i++)
                    {
                        m_aFields[i] = new FieldElement();
                        m_aFields[i].Value = q.Fields[i];
                    }
					m_aSort			= q.Sort;
					m_aHeaders		= q.Headers;
					m_aGroup		= q.Group;
					Query.Text		= iQueryID.ToString();
				}
				catch(Exception ex)
				{
					throw(new ArgumentException("The Query value could not be loaded", ex));
				}
			}
			
			// Nulls are replaced with one-entry placeholders so later code can index element 0. An
			// absent sort list gives m_iSortCols 0, and a real one gives its length.
			if(m_aHeaders==null) m_aHeaders = new List<ColumnElement>();
			if(m_aFields==null)
			{
				m_aFields = new FieldElement[1];
				m_aFields[0] = new FieldElement();
			}
			if(m_aFieldMod==null) m_aFieldMod = new string[]{""};
			if(m_aGroup==null) m_aGroup = new string[]{""};
			if(m_aSort==null)
			{
				m_aSort = new string[]{""};
				m_iSortCols = 0;
			}
			else
				m_iSortCols = m_aSort.GetLength(0);
			m_sReportTitle = xmlFile[0].ReportTitle;
			m_sSubReportTitle = xmlFile[0].SubTitle;
			// An empty subtitle falls back to the report title.
			if(m_sSubReportTitle.Length==0) m_sSubReportTitle = m_sReportTitle;
			filename.Text		= m_sSaveFileName;
			switch(sOutputType.ToUpper())
			{
				case "CSV":			m_eOutputType = OUTPUT_TYPE.CSV; break;
				case "XML":			m_eOutputType = OUTPUT_TYPE.XML; break;
				case "EXCEL":		m_eOutputType = OUTPUT_TYPE.EXCEL; break;
				default:			m_eOutputType = OUTPUT_TYPE.HTML; break;
			}
			outputType.Text		= sOutputType;

			Emails.Text			= m_sEmails;
			
			// A definition without totals always shows every row, whatever ShowAll says.
			if(!xmlFile[0].DisplayTotals)sShowAll = "YES";
			ShowAll.Text		= sShowAll; 
			if(sShowAll.ToUpper()=="YES")
			{
				m_bShowComputers = true;
			}
			else
			{
				m_bShowComputers = false;
			}

			ReportNum.Text		= sReportNum;
			// An empty or non-numeric ReportNum gives 1; IncReportNum is handled the same way but
			// gives -1.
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
					m_iReportNum = 1;
				}
			}

			IncReportNum.Text	= sIncReportNum;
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
					m_iIncExcReport = -1;
				}
			}
				
			// Writing the values back into the hidden boxes lets the next postback rebuild the
			// same report.
			SELECT.Text			= m_sSelectAdd;
			FROM.Text			= m_sFromAdd;
			WHERE.Text			= m_sWhereAdd;
			ORDERBY.Text		= m_sOrderbyAdd;
			SELECTCOMBO.Text		= m_sSelectComboAdd;
			FROMCOMBO.Text			= m_sFromComboAdd;
			WHERECOMBO.Text			= m_sWhereComboAdd;
			ORDERBYCOMBO.Text		= m_sOrderbyComboAdd;
			HEADERS.Text		= sHeaders;
			m_aHeadersAdd		= Strings.Split(sHeaders, "\r\n");
			TableAlias.Text		= m_sTableAlias;
			TableName.Text		= m_sTableName;
			InExTablename.Text	= m_sInExTableName;
			ACTableName.Text	= m_ACTableName;
			TableAlias2.Text	= m_sTableAlias2;
			TableName2.Text		= m_sTableName2;

			if(sScheduled.ToUpper()=="YES")
			{
				m_bScheduled = true;
			}
			else
				m_bScheduled = false;
	

			if(xmlFile[0].ShowSpecialSort)
			{
				m_bShowMax		= ShowMaxOnly.Text.ToUpper()=="TRUE";
				m_bSpecialSort	= SpecialSort.Text.ToUpper()=="TRUE";
			}
			//Deal with the number
			if(xmlFile[0].ShowNumber)
			{
				// With ShowNumber and no special sort, the number filter is appended to the where
				// text as attribute, checked operator and double-quoted value, so RAM, ">=" and
				// 512 give RAM >= "512". With special sort, UpdateSpecialSortSub applies the
				// filter instead.
				if(!xmlFile[0].ShowSpecialSort)
				{
					string sSQL = xmlFile[0].NumberAttribute + " "+ SafeNumberOp(NumberOp.Text) + " \"" + NumberVal.Text.Replace("\"","\"\"") + "\"";
					if(m_sWhere!=null && m_sWhere.Length>0)
						m_sWhere = m_sWhere + " AND " + sSQL;
					else
						m_sWhere = sSQL;
				}
			}
			
			txtSelectedValues.Text = m_SelectedValues;

			// The pick condition is decoded twice only after its box was filled, so the box keeps
			// the encoded form.
			m_PickWhere = HttpUtility.UrlDecode(HttpUtility.UrlDecode(m_PickWhere));
			if(xmlFile[0].Manager!=null)
			{
				Manager.Text = mngr;
				if(mngr!=null && mngr.Length>0)
				{
					mngr = HttpUtility.UrlDecode(mngr);
				}
			}
			m_bOneComputer = xmlFile[0].OneComputer;
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
			this.SaveMe.Click += new System.EventHandler(this.SaveMe_Click);
			this.ScheduleMe.Click += new System.EventHandler(this.ScheduleMe_Click);
			Grid.TemplateSelection += new DorteRen.WebControls.ExpandableGridTemplateSelectionEventHandler(this.Grid_TemplateSelection);
		}
		#endregion

		/// <summary>
		/// Collects the named managers and everyone below them, restricts the query to rows whose
		/// parent attribute is in that set, and adds the manager's display name as a first
		/// "Manager" column. It puts the parent attribute first in m_aFields and m_aSort and raises
		/// m_iSortCols by one, so totals group by manager first.
		/// </summary>
		private string BuildManagers(string sSQL, string sManagers, string sConString)
		{
			if(sConString==null)
				sConString = m_ConString;
			SingleDatabase sdB=new SingleDatabase(sConString);
			//This will add extra fields to the list
			if(sManagers==null || sManagers.Length==0) return sSQL;
			System.Collections.ArrayList sa = new System.Collections.ArrayList();

			SingleAttribute soaParent	= new SingleAttribute(sdB, xmlFile[0].Manager.Parent);
			SingleAttribute soaChild	= new SingleAttribute(sdB, xmlFile[0].Manager.Child);
			SingleAttribute soaDisplay	= new SingleAttribute(sdB, xmlFile[0].Manager.Display);

			// Each comma-separated name is expanded on its own, and names already collected are
			// skipped.
			string [] tempMngr = sManagers.Split(",".ToCharArray());
			if(tempMngr==null) return sSQL;
			for(int i=0; i<tempMngr.Length; i++)
			{
				AddSubManagers(tempMngr[i], ref soaParent, ref soaChild, ref sa);
			}

			if(sa.Count>0)
			{
				string sWhere="";
				for(int k=0; k<sa.Count; k++)
				{
					sWhere = sWhere + "'" + ((string)sa[k]).Replace("'", "''") + "'";
					if(k<sa.Count-1)sWhere += ", ";
				}

				string sql = 
					"SELECT " + soaDisplay.Column + 
					" FROM " + soaDisplay.Table + 
					" WHERE " + soaDisplay.GetIdnColumn() + 
					" IN (SELECT DISTINCT " + soaParent.GetIdnColumn() +
					" FROM " + soaParent.Table + 
					" WHERE " + soaParent.Column + " = ?)";

				// The display name is looked up with the Manager box value as the query parameter
				// and falls back to that value itself.
				string sParentName = soaParent.DB.Get_Single_Value_Param(sql, soaParent.Table, Manager.Text);
				if(sParentName==null || sParentName.Length==0) sParentName = Manager.Text;
				// The query must begin with "SELECT DISTINCT ", because that many characters are
				// cut off before the Manager column is put in front.
				sSQL = "SELECT DISTINCT '" + sParentName.Replace("'", "''") + "' AS Manager, "+sSQL.Substring("SELECT DISTINCT ".Length);
				// The parent table joins as B1 on its id column against A0, and the name list goes
				// first in the WHERE clause.
				int i = sSQL.IndexOf(" WHERE ");
				if(i>-1)
				{
					sSQL = sSQL.Substring(0, i + " WHERE ".Length)
						+ " B1." + soaParent.Column + " IN (" + sWhere + ")"
						+ " AND A0." + soaParent.GetIdnColumn() + " = B1." + soaParent.GetIdnColumn() + " AND "
						+sSQL.Substring(i+" WHERE ".Length);
				}
				i = sSQL.IndexOf(" FROM ");
				if(i>-1)
					sSQL = sSQL.Substring(0, i + " FROM ".Length)
						+ soaParent.Table + " B1, "
						+sSQL.Substring(i+" FROM ".Length);

				FieldElement[] sNew = new FieldElement[m_aFields.Length+1];
				sNew[0] = new FieldElement();
				sNew[0].Value = soaParent.BNF;
				for(int i2=0; i2<m_aFields.Length; i2++) sNew[i2+1] = m_aFields[i2];
				m_aFields = sNew;
				// A placeholder sort entry is replaced by the parent attribute; otherwise the
				// attribute is put in front of the existing entries.
				if(m_aSort!=null && m_aSort.Length==1 && m_aSort[0]=="")m_aSort[0]=soaParent.BNF;
				else if(m_aSort==null) m_aSort = new string[]{soaParent.BNF};
				else
				{
					string [] sNewSort = new string[m_aSort.Length+1];
					sNewSort[0] = soaParent.BNF;
					for(int i2=0; i2<m_aSort.Length; i2++) sNewSort[i2+1] = m_aSort[i2];
					m_aSort = sNewSort;
				}
				m_iSortCols++;
			}
			return sSQL;
		}

		/// <summary>
		/// Walks the hierarchy depth first, adding sName and then each child returned for it. Names
		/// are trimmed at the end and empty ones are ignored, and a name already in arr stops the
		/// walk, which also ends cycles. If A has child B, and B has children C and A, the list
		/// becomes A, B, C.
		/// </summary>
		private void AddSubManagers(string sName, ref SingleAttribute saParent, ref SingleAttribute saChild, ref System.Collections.ArrayList arr)
		{
			if(sName==null || sName.Length==0) return;
			sName = sName.TrimEnd(null);
			if(arr.Contains(sName)) return;
			arr.Add(sName);
			string sql = 
				"SELECT DISTINCT " + saChild.Column + 
				" FROM " + saChild.Table + 
				" WHERE " + saChild.GetIdnColumn() + 
				" IN ( SELECT " + saParent.GetIdnColumn() +
				" FROM " + saParent.Table + 
				" WHERE " + saParent.Column + " = ?)";
			
			DataTable dt = saParent.DB.Get_TableValues_Param(sql, saParent.Column, sName);
			if(dt == null) return;
			for(int i=0; i<dt.Rows.Count; i++)
				AddSubManagers(dt.Rows[i][0].ToString(), ref saParent, ref saChild, ref arr);
		}

		/// <summary>
		/// Each value is attribute-encoded for its hidden input, and the current URL is
		/// URL-encoded.
		/// </summary>
		private string BuildPostVals()
		{
			return 	"<input type=hidden name=cr value=\"" + HttpUtility.HtmlAttributeEncode(cr.Text) + "\">" +
				"<input type=hidden name=filename value=\"" + HttpUtility.HtmlAttributeEncode(filename.Text) + "\">" +
				"<input type=hidden name=outputType value=\"" + HttpUtility.HtmlAttributeEncode(outputType.Text) + "\">" +
				"<input type=hidden name=outputFormat value=\"" + HttpUtility.HtmlAttributeEncode(outputFormat.Text) + "\">" +
				"<input type=hidden name=Emails value=\"" + HttpUtility.HtmlAttributeEncode(Emails.Text) + "\">" +
				"<input type=hidden name=EmailFile value=\"" + HttpUtility.HtmlAttributeEncode(EmailFile.Text) + "\">" +
				"<input type=hidden name=ShowAll value=\"" + HttpUtility.HtmlAttributeEncode(ShowAll.Text) + "\">" +
				"<input type=hidden name=ReportNum value=\"" + HttpUtility.HtmlAttributeEncode(ReportNum.Text) + "\">" +
			  "<input type=hidden name=SELECT value=\"" + HttpUtility.HtmlAttributeEncode(SELECT.Text) + "\">" + 
			  "<input type=hidden name=FROM value=\"" + HttpUtility.HtmlAttributeEncode(FROM.Text) + "\">" +
			  "<input type=hidden name=WHERE value=\"" + HttpUtility.HtmlAttributeEncode(WHERE.Text) + "\">" +  
				"<input type=hidden name=ORDERBY value=\"" + HttpUtility.HtmlAttributeEncode(ORDERBY.Text) + "\">" +
				"<input type=hidden name=HEADERS value=\"" + HttpUtility.HtmlAttributeEncode(HEADERS.Text) + "\">" +
				"<input type=hidden name=TableAlias value=\"" + HttpUtility.HtmlAttributeEncode(TableAlias.Text) + "\">" +
				"<input type=hidden name=TableName value=\"" + HttpUtility.HtmlAttributeEncode(TableName.Text) + "\">" +
 			 "<input type=hidden name=URL value=\"" + Server.UrlEncode(this.Page.Page.Request.Url.AbsoluteUri) + "\">" +
				"<input type=hidden name=Query value=\"" + HttpUtility.HtmlAttributeEncode(Query.Text) + "\">" +
				"<input type=hidden name=ReportType value=\"" + HttpUtility.HtmlAttributeEncode(ReportType.Text) + "\">";
		}
		/// <summary>
		/// Writes a form that posts the report values with Operation Schedule to
		/// MP_Report_Schedule.aspx in a new window and submits it by script; Response.End stops the
		/// normal page output. SaveMe_Click does the same with Operation Save.
		/// </summary>
		private void ScheduleMe_Click(object sender, System.EventArgs e)
		{
			this.Response.Write("<HTML><BODY><form name=xfer id=xfer method=post action=MP_Report_Schedule.aspx target=\"_blank\">" + 
				"<input type=hidden name=Operation value=\"Schedule\">" +
				BuildPostVals() +
				"</form><script>xfer.submit();</script></BODY></HTML>");
			this.Response.End();
		}
		private void SaveMe_Click(object sender, System.EventArgs e)
		{
			this.Response.Write("<HTML><BODY><form name=xfer id=xfer method=post action=MP_Report_Schedule.aspx target=\"_blank\">" + 
				"<input type=hidden name=Operation value=\"Save\">" +
				BuildPostVals() +
				"</form><script>xfer.submit();</script></BODY></HTML>");
			this.Response.End();
		}

		/// <summary>
		/// Posts the report title and the Computers box, which GetFormattedData filled, to
		/// CreateGroup.aspx in a new window. This handler does not end the response, so the page
		/// still renders after the form.
		/// </summary>
		private void CreateGroup_Click(object sender, System.EventArgs e)
		{
			this.Response.Write("<HTML><BODY><form name=xfer id=xfer method=post action=CreateGroup.aspx target=\"_blank\">" +
				"\t<input type=hidden name=ReportName value=\"" +  HttpUtility.HtmlAttributeEncode(m_sReportTitle) +"\">" +
        "\t<input type=hidden name=Computers value=\"" +  HttpUtility.HtmlAttributeEncode(Computers.Text) +"\"></form><script>xfer.submit();</script></BODY></HTML>");
		}
	}
}
