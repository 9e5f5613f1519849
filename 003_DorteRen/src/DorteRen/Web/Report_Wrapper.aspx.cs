/*
 * Builds a report page from an XML report definition by filling a DataTable with SQL counts. In
 * Page_Load, LoadSessionState reads the parameters and loads the definition, BuildData fills m_Dt
 * and runs repeated passes for summary, total, percent and script cells, and BindData then binds
 * m_Dt to the grid or saves it as a file. Every query passes through ModifySQL, which merges the
 * stored SQL fragments, and through the multi-core helpers when core servers are named. Row
 * computer lists are cached in a table under per-run keys that CleanUpFiles deletes. SQL recorded
 * under "row,column" keys becomes drill-down links during binding.
 */
using System;
using System.Data;
using System.Collections;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using SolneNix.Utility;
using System.Xml;
using System.IO;
using SolneNix.QuabeRex;
using System.Data.Odbc;
using DorteRen.Database;
using DorteRen.Utility;
using DorteRen.ERP;
using System.Drawing.Imaging;
using System.Collections.Specialized;
using SolneNix.SWC.Calculation;
using System.Data.SqlClient;
using System.Data.Common;
using System.Configuration;

namespace DorteRen.Web
{
	/// <summary>
	/// Summary description for MP_QueryReport.
	/// </summary>
	public class MP_QueryReport : SQLSaveStatePage
	{
		protected Literal ReportTitle = null;
		protected DataGrid Grid = null;
		protected Literal ReportSubTitle = null;
		protected Literal ErrMsg = null;
		protected Literal PageTitle = null;
		protected string Logo = "";
		/// <summary>
		/// Report database opened in Page_Load with the read-only connection string; used for every
		/// query, scope and report lookup below.
		/// </summary>
		private ReportSDatabase m_db = null;
		private DataTable m_Dt = null;
		/// <summary>
		/// Index of the first table column whose name starts with TOTAL, found again by each
		/// BuildTotalData pass; -1 when there is none.
		/// </summary>
		private int m_iTotalField = -1;
		private XMLReport xmlFile = null;
		/// <summary>
		/// Set in LoadSessionState from the output type value; anything other than CSV, XML or
		/// EXCEL falls back to HTML.
		/// </summary>
		private SolneNix.Web.Report_Run.OUTPUT_TYPE m_eOutputType = SolneNix.Web.Report_Run.OUTPUT_TYPE.HTML;
		private string m_sSaveFileName = "";
		protected System.Web.UI.WebControls.Literal DateRunHeader;
		protected System.Web.UI.WebControls.Literal DateRun;
		/// <summary>
		/// True only when the Scheduled value is "YES" in any case; it changes the date header and
		/// suppresses the clickable drill-down links while the hidden SQL fields are still written.
		/// </summary>
		bool m_bScheduled = false;
		/// <summary>
		/// Comma-separated core server names; when non-empty, queries and cache statements are
		/// rewritten once per core and the results combined.
		/// </summary>
		private string m_sMultiCore = "";
		/// <summary>
		/// SQL fragments merged into queries by ModifySQL; each may hold several lines separated by
		/// carriage returns, and line i of each fragment belongs to UNION variant i.
		/// </summary>
		string m_sWhereAdd = "";
		string m_sSelectAdd = "";
		string m_sFromAdd = "";
		string m_sOrderbyAdd = "";
		string m_sWhereComboAdd = "";
		string m_sSelectComboAdd = "";
		string m_sFromComboAdd = "";
		string m_sOrderbyComboAdd = "";
		/// <summary>
		/// Alias used inside the WHERE fragment, and the table whose actual alias in the query
		/// replaces it (see FindAlias).
		/// </summary>
		string m_sTableAlias = "";
		string m_sTableName = "";
		/// <summary>
		/// Running count of sort columns taken from the last ORDER BY fragment line, added to on
		/// every ModifySQL call.
		/// </summary>
		private int m_iSortCols = 0;
		public const string TOTALS_NAME = "Totals";
        protected System.Web.UI.WebControls.Literal SQLText;
		/// <summary>
		/// Script engine created lazily and reused; GetScriptValue and GetVBSValue overwrite its
		/// Code before each run.
		/// </summary>
		ScriptControl m_oVB = null;
		string m_Orgs = "";
		protected System.Web.UI.WebControls.Literal OrgsRun;
		protected System.Web.UI.WebControls.Literal Cores;
		
		/// <summary>
		/// Marker FixUpNotLike searches for when it aliases NOT IN subqueries.
		/// </summary>
		const string m_sNotLikeFind = "NOT IN (SELECT Computer_Idn FROM ";
		/// <summary>
		/// Drill-down data keyed "entry,column": m_SQL holds the uncounted SQL, m_Columns the
		/// query's display field names joined with commas, and m_Query the query name. A repeated
		/// key makes Get return all values joined by commas. m_CacheQuery maps a query name to its
		/// count.
		/// </summary>
		NameValueCollection m_SQL = new NameValueCollection();
		NameValueCollection m_Columns = new NameValueCollection();
		NameValueCollection m_Query = new NameValueCollection();
		NameValueCollection m_CacheQuery = new NameValueCollection();

		/// <summary>
		/// Include-list number; when it is set, BuildScopes keeps only the scopes named in that
		/// list.
		/// </summary>
		int m_IncNum = QuabeRex.NOT_EXIST;

		/// <summary>
		/// Set when a PATH column is filled; BindData then hides the grid's first column after
		/// binding.
		/// </summary>
		bool hideFirstColumn = false;

		/// <summary>
		/// True when the current row's computers were inserted into the cache table under keyID, so
		/// CombineStatements can join the cache instead of repeating the row SQL.
		/// </summary>
		bool useCache = false;
		int keyID = 1;
		string columnName = "";
		/// <summary>
		/// Comma-separated list of every keyID used in this run; CleanUpFiles deletes those cache
		/// rows.
		/// </summary>
		string cacheKeysUsed = "";
		int baseKeyNumber = 1;
		/// <summary>
		/// Shared across requests and seeded with the seconds since midnight; Page_Load increments
		/// it atomically so concurrent reports get different key blocks.
		/// </summary>
		static int s_keyRun = (int)DateTime.Now.TimeOfDay.TotalSeconds;
		
		/// <summary>
		/// Set by a debug query string value; timings and SQL are then written out as HTML
		/// comments.
		/// </summary>
		bool debugMode = false;
		/// <summary>
		/// Name of the first column of the latest header row; Grid_ItemCreated compares against it
		/// to style header rows.
		/// </summary>
		string firstHeaderColumn = "";
		string m_ConString = "";

		/// <summary>
		/// Loaded lazily by BuildScopes; null until then, and also when an include list matches
		/// nothing.
		/// </summary>
		Scope[] scopes = null;
		
		private void Page_Load(object sender, System.EventArgs e)
		{
            // Hooked here so the handler is in place before BindData calls DataBind.
            Grid.ItemDataBound += new DataGridItemEventHandler(Grid_ItemDataBound);
            
			try
			{
				m_ConString = QuabeRex.GetReadonlyConString;
				
				m_db = new ReportSDatabase(m_ConString);
				
				// Must run before the definition is read below; it sets xmlFile, the output type,
				// the core list and the SQL fragments.
				LoadSessionState();
				PageTitle.Text = ReportTitle.Text = xmlFile.Name;
				ReportSubTitle.Text = xmlFile.Description;
                
				if (m_bScheduled)
					this.DateRunHeader.Text = "This report was automatically generated on ";
				TimeZone tz = TimeZone.CurrentTimeZone;
				// Picks the daylight or standard name of the server's time zone for the run time
				// shown.
				string tzn = (tz.IsDaylightSavingTime(DateTime.Now)) ? tz.DaylightName : tz.StandardName;
				DateRun.Text = string.Format("<b>{0}</b> at <b>{1} {2}</b>", DateTime.Now.ToShortDateString(), DateTime.Now.ToShortTimeString(), tzn);
				if (m_Orgs != null && m_Orgs.Length > 0)
					OrgsRun.Text = "Organizations: " + HttpUtility.HtmlEncode(m_Orgs);
				// Any value of debug, even an empty one, turns on the HTML comment trace.
				if (Request.QueryString["debug"] != null)
					debugMode = true;
				DateTime dStart = DateTime.Now;
				if (debugMode)
					Response.Write(string.Format("<!-- Report Started: {0} -->\r\n\r\n", dStart));
				// Gives this run a block of 10000 cache keys. Example: if the counter becomes
				// 43201, the base is 43201 * 10000 = 432,010,000; the modulo caps the base at
				// 213999 * 10000, which stays below int.MaxValue.
				baseKeyNumber = (System.Threading.Interlocked.Increment(ref s_keyRun) % 214000) * 10000;
				// BuildData must finish before BindData, since binding and the file export read
				// the completed m_Dt. For a saved file, BindData calls Response.End, which stops
				// the request, so the steps after it here run only for HTML output or when the
				// save fails.
				BuildData();
				BindData();
				DateTime dEnd = DateTime.Now;
				TimeSpan t = dEnd - dStart;
				if (debugMode)
					Response.Write(string.Format("<!-- Report Finished: {0} -->\r\n\r\n", t));

				if (m_sMultiCore != null && m_sMultiCore.Length > 0)
				{
					// Trims trailing spaces and one trailing comma for display, for example "a,b,
					// " becomes "a,b".
					this.m_sMultiCore = m_sMultiCore.TrimEnd();
					if (this.m_sMultiCore.EndsWith(","))
						this.m_sMultiCore = m_sMultiCore.Substring(0, m_sMultiCore.Length -1);
					string sCores = this.m_sMultiCore;
					// A CoreNames value on the first entry replaces the raw core list in the
					// label.
					if (xmlFile[0].CoreNames.Length > 0)
						sCores = xmlFile[0].CoreNames;
					Cores.Text = string.Format("CyviVia Core Servers: <b>{0}</b>", HttpUtility.HtmlEncode(sCores));
				}
				else
				{
					Cores.Text = string.Format("CyviVia Core Server: <b>{0}</b>", Server.MachineName);
				}

				// Runs last because the queries in BuildData read the cache rows it deletes.
				CleanUpFiles();
			}
			catch (Exception ex)
			{
				// Any failure ends the page with the message and stack trace shown in ErrMsg.
				ErrMsg.Text = ex.Message + " " + ex.StackTrace;
				ErrMsg.Visible = true;
			}
		}

		protected void Grid_ItemCreated(object sender, System.Web.UI.WebControls.DataGridItemEventArgs e)
		{
			// Only data rows are styled, because only they carry a DataRowView.
			if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
			{
				DataRowView r= (DataRowView)e.Item.DataItem;

				// Rows whose table columns 1 and 2 are both empty, such as BLANK rows, are painted
				// white; a row whose column 1 equals firstHeaderColumn after StripHtml is styled
				// as a column header row.
				if (r.Row[1].ToString().Length == 0 && r.Row[2].ToString().Length == 0)
				{
					e.Item.Style.Add("background-color", "#ffffff");
				}
				else if (StripHtml(r.Row[1].ToString()) == this.firstHeaderColumn)
				{
					e.Item.CssClass = "querycolumnheader";
				}

			}
		}

		private void Grid_ItemDataBound(object sender, System.Web.UI.WebControls.DataGridItemEventArgs e)
		{
			if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
			{
				DataRowView r= (DataRowView)e.Item.DataItem;

				// Rows with both table columns 1 and 2 empty get no formatting and no links.
				if(r.Row[1].ToString().Length > 0 || r.Row[2].ToString().Length > 0)
				{
					// The first entry's Format list styles every data row. Format[c] goes to cell
					// c+1, so the first cell is never styled; a cell that does not exist throws,
					// and the empty catch skips it.
					if (xmlFile[0].Format != null)
					{
						for (int c = 0; c < e.Item.Cells.Count; c++)
						{
							if (xmlFile[0].Format.Length >= c)
							{
								try
								{
									e.Item.Cells[c + 1].CssClass = xmlFile[0].Format[c];
								}
								catch
								{
								}
							}
						}
					}
					// Grid row n also takes the Format list of entry n, which overrides the first
					// entry's classes wherever its value is non-empty; this pairing assumes one
					// table row per entry, as the non-pivot layout gives.
					if (e.Item.ItemIndex < this.xmlFile.Count && xmlFile[e.Item.ItemIndex].Format != null)
					{
						for (int c = 0; c < e.Item.Cells.Count; c++)
						{
							if (xmlFile[e.Item.ItemIndex].Format.Length >= c + 1 && xmlFile[e.Item.ItemIndex].Format[c].Length > 0)
							{
								try
								{
									e.Item.Cells[c + 1].CssClass = xmlFile[e.Item.ItemIndex].Format[c];
								}
								catch
								{ 
								}
							}
						}
					}
					
					// Only HTML output gets drill-down links. Example: for grid row 2, cell 3, the
					// key is "2,2" and the hidden field is named SQL2a2.
					if (m_eOutputType == SolneNix.Web.Report_Run.OUTPUT_TYPE.HTML)
					{
						for (int t = 1; t < e.Item.Cells.Count; t++)
						{
							string sSQL = "";
							try
							{
								// A value recorded at position j was written to table column j+1,
								// hence the t-1 in the key.
								sSQL = m_SQL.Get(e.Item.ItemIndex.ToString() + "," + (t - 1).ToString());
								if (sSQL != null && sSQL.Length > 0)
								{
									string sSQLCol = "SQL" + e.Item.ItemIndex.ToString() + "a" + (t - 1).ToString();
									string sHexValue = Strings.StringToHex(sSQL);
									// The SQL is hex-encoded and then URL-encoded into a hidden
									// input, and the link passes the query name and column names
									// to submitform with single quotes escaped. If the query name
									// or column list is missing for the key, the call throws and
									// the catch leaves the cell unchanged with no hidden input.
									if (!m_bScheduled)
										e.Item.Cells[t].Text = "<a href=\"javascript: submitform('" + HttpUtility.UrlEncode(m_Query.Get(e.Item.ItemIndex.ToString() + "," + (t - 1).ToString()).Replace("'", "\\'")) + "', '" + HttpUtility.UrlEncode(m_Columns.Get(e.Item.ItemIndex.ToString() + "," + (t - 1).ToString()).Replace("'", "\\'")) + "','" + sSQLCol + "');\">" + e.Item.Cells[t].Text + "</a>";

									SQLText.Visible = true;
									SQLText.Text += "<input type=\"hidden\" name=\"" + sSQLCol + "\" value=\"" + HttpUtility.UrlEncode(sHexValue) + "\">";
								}
							}
							catch
							{
							}
						}
					}
				}
			}
			else if (e.Item.ItemType == ListItemType.Header)
			{
			}
		}

		private void CleanUpFiles()
		{
			// Deletes zz*.png files under images whose creation date is before today; files that
			// cannot be deleted are left.
			DateTime d = DateTime.Now.Date;
			string s = "";
			s = "images/";
			s = Server.MapPath(s);
			string[] f = Directory.GetFiles(s, "zz*.png");
			foreach (string i in f)
			{
				DateTime c = System.IO.File.GetCreationTime(i);
				if (c.Date < d)
				{
					try
					{
						System.IO.File.Delete(i);
					}
					catch
					{
					}
				}
			}

			// Removes this run's cache rows using the keys collected in BuildData; with several
			// cores the statement runs against each one, and ExecuteMultiCoreStatement swallows
			// any exception.
			string cleanUpSql = string.Format("DELETE dbo.MP_ComputerCache WHERE ID IN ({0})", cacheKeysUsed);
			ExecuteMultiCoreStatement(cleanUpSql);
		}

		override protected void OnInit(EventArgs e)
		{
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Attaches Page_Load; OnInit calls this before the base OnInit, so the handler is attached
		/// before Load fires.
		/// </summary>
		private void InitializeComponent()
		{    
            this.Load += new System.EventHandler(this.Page_Load);
        }

		/// <summary>
		/// Decodes twice so that values stored double URL-encoded come back plain, for example
		/// "%2520" becomes "%20" and then a space.
		/// </summary>
		private string DecodeValue(string encodedValue)
		{
			string temp = Server.UrlDecode(encodedValue);
			temp = Server.UrlDecode(temp);
			return temp;
		}

        /// <summary>
        /// Reads report parameters from a saved report record when RunReport holds a positive id,
        /// or otherwise from the page request, then loads the XML definition and settles the output
        /// type, scheduled flag and logo.
        /// </summary>
        private void LoadSessionState()
		{
			string sScheduled = "";
			
			string sReport = "";
			string sOutput = "";

			int iReportID = -1;
			string sReportIDn = SolneNix.Utility.Web.GetDataFromPage(this.Page, "RunReport");
			
			try
			{
				// A missing or non-numeric RunReport becomes -1 and selects the request path
				// below.
				iReportID = Convert.ToInt32(sReportIDn);
			}
			catch
			{
				iReportID = -1;
			}

			if (iReportID > 0)
			{
				ReportListDatabase db = null;
				db = new ReportListDatabase(m_ConString);
			
				DorteRen.Database.ReportItem item = db.GetReport(iReportID);

				// A missing record, or one with an empty URL, leaves sReport empty, so the cr
				// check below throws.
				if (item != null)
				{
					if (item.URL.Length > 0)
					{
						sScheduled = DecodeValue(item.Items["Scheduled"]);
						if (sScheduled == null || sScheduled.Length == 0)
							sScheduled = SolneNix.Utility.Web.GetDataFromPage(this.Page, "Scheduled");
						sReport = DecodeValue(item.Items["cr"]);
						this.m_sMultiCore = DecodeValue(item.Items["CoreServers"]);
						m_sSaveFileName = item.Items["filename"];
						m_sSelectAdd = DecodeValue(item.Items["SELECT"]);
						m_sFromAdd = DecodeValue(item.Items["FROM"]);
						// Doubled single quotes in the WHERE fragment are collapsed, for example
						// "Name = ''x''" becomes "Name = 'x'".
						m_sWhereAdd = DecodeValue(item.Items["WHERE"]).Replace("''", "'");
						m_sOrderbyAdd = DecodeValue(item.Items["ORDERBY"]);
						m_sSelectComboAdd = DecodeValue(item.Items["SELECTCOMBO"]);
						m_sFromComboAdd = DecodeValue(item.Items["FROMCOMBO"]);
						m_sWhereComboAdd = DecodeValue(item.Items["WHERECOMBO"]);
						m_sOrderbyComboAdd = DecodeValue(item.Items["ORDERBYCOMBO"]);
						m_sTableAlias = DecodeValue(item.Items["TableAlias"]);
						m_sTableName = DecodeValue(item.Items["TableName"]);
						m_Orgs = DecodeValue(item.Items["OrgsRun"]);
						try
						{
							// A missing or non-numeric IncReportNum keeps NOT_EXIST, so no include
							// list filters the scopes.
							m_IncNum = Convert.ToInt32(item.Items["IncReportNum"]);
						}
						catch
						{
						}
						sOutput = DecodeValue(item.Items["outputType"]);
					}
					else
					{
						Response.Write("The URL is missing from the database.\r\n");
					}
				}
			}
			else
			{
				sReport = SolneNix.Utility.Web.GetDataFromPage(this.Page, "cr");
				sScheduled = SolneNix.Utility.Web.GetDataFromPage(this.Page, "Scheduled");
				this.m_sMultiCore = System.Web.HttpUtility.UrlDecode(SolneNix.Utility.Web.GetDataFromPage(this.Page, "CoreServers"));
				// On a postback only cr, Scheduled and CoreServers are read; the SQL fragments and
				// other values keep their empty defaults, and the output falls back to HTML.
				if (!IsPostBack)
				{
					m_sSelectAdd = DecodeValue(SolneNix.Utility.Web.GetDataFromPage(this.Page, "SELECT"));
					m_sFromAdd = DecodeValue(SolneNix.Utility.Web.GetDataFromPage(this.Page, "FROM"));
					m_sWhereAdd = DecodeValue(SolneNix.Utility.Web.GetDataFromPage(this.Page, "WHERE")).Replace("''", "'");
					m_sOrderbyAdd = DecodeValue(SolneNix.Utility.Web.GetDataFromPage(this.Page, "ORDERBY"));
					m_sSelectComboAdd = DecodeValue(SolneNix.Utility.Web.GetDataFromPage(this.Page, "SELECTCOMBO"));
					m_sFromComboAdd = DecodeValue(SolneNix.Utility.Web.GetDataFromPage(this.Page, "FROMCOMBO"));
					m_sWhereComboAdd = DecodeValue(SolneNix.Utility.Web.GetDataFromPage(this.Page, "WHERECOMBO"));
					m_sOrderbyComboAdd = DecodeValue(SolneNix.Utility.Web.GetDataFromPage(this.Page, "ORDERBYCOMBO"));
					m_sTableAlias = SolneNix.Utility.Web.GetDataFromPage(this.Page, "TableAlias");
					m_sTableName = SolneNix.Utility.Web.GetDataFromPage(this.Page, "TableName");
					m_Orgs = DecodeValue(SolneNix.Utility.Web.GetDataFromPage(this.Page, "OrgsRun"));
					try
					{
						m_IncNum = Convert.ToInt32(SolneNix.Utility.Web.GetDataFromPage(this.Page, "IncReportNum"));
					}
					catch
					{
					}
					sOutput = SolneNix.Utility.Web.GetDataFromPage(this.Page, "OutputType");
					m_sSaveFileName = SolneNix.Utility.Web.GetDataFromPage(this.Page, "FileName");
				}
			}

			this.xmlFile = new XMLReport();
			
			// cr is required; it names either a stored report id or a definition file.
			if (sReport.Length == 0)
			{
				throw new ArgumentException("The cr value must be set");
			}
			try
			{
				int id = -1;
				// A cr of "12" or "12,anything" loads stored report 12. Any failure on this path,
				// including a non-numeric cr, falls through to loading cr as a site file, with
				// ".xml" appended when missing, so "reports/a" becomes "reports/a.xml".
				try
				{
					id = Convert.ToInt32(sReport);
				}
				catch
				{
					if (sReport.IndexOf(",") > -1)
					{
						string sText = sReport.Substring(0, sReport.IndexOf(","));
						id = Convert.ToInt32(sText);
					}
				}
				DorteRen.Database.ReportSItem item = m_db.GetReport(id);
				System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
				doc.LoadXml(item.ReportText);
				XmlNodeReader reader = new XmlNodeReader(doc.DocumentElement);
				this.xmlFile.Load(reader);
			}
			catch
			{
				if (!sReport.ToUpper().EndsWith(".XML")) 
					sReport = sReport + ".xml";
				sReport = Server.MapPath(sReport);
				xmlFile.Load(sReport);
			}

			switch (sOutput.ToUpper())
			{
				case "CSV":
					m_eOutputType = SolneNix.Web.Report_Run.OUTPUT_TYPE.CSV;
					break;
				case "XML":
					m_eOutputType = SolneNix.Web.Report_Run.OUTPUT_TYPE.XML;
					break;
				case "EXCEL":
					m_eOutputType = SolneNix.Web.Report_Run.OUTPUT_TYPE.EXCEL;
					break;
				case "HTML":
				default:
					sOutput = "HTML";
					m_eOutputType = SolneNix.Web.Report_Run.OUTPUT_TYPE.HTML;
					break;
			}
			if (sScheduled.ToUpper() == "YES")
				m_bScheduled = true;
			else
				m_bScheduled = false;

			// An empty logo, or one named MP_LOGO.BMP in any case, is replaced by da_logo.png.
			Logo = xmlFile[0].Logo;
			if (!(Logo != null && Logo.Length > 0) || Logo.ToUpper() == "MP_LOGO.BMP")
				Logo = "da_logo.png";
		}

		/// <summary>
		/// Fills m_Dt entry by entry, then repeats the passes that depend on other cells.
		/// </summary>
		private void BuildData()
		{
			// Lower-cased folder of the current page, used as the prefix of drill-down links to
			// mp_report_run.aspx.
			string sPath = Request.FilePath.ToLower().Replace("mp_queryreport.aspx", "");
			ArrayList available = new ArrayList();

			// Columns come from the first entry only; every later entry writes into the same
			// columns.
			BuildDataTable();
			string sFirst = "";
			int iStart = -1;
			for (int i = 0;i< xmlFile.Count;i++)
			{
				// Each change of ReportTitle closes the previous section, recording its summary
				// row (iStart), the row count so far and the previous entry index. The very first
				// record carries iStart -1, which BuildSummaryData skips.
				if (sFirst != xmlFile[i].ReportTitle)
				{
					available.Add(new SummaryItem(iStart, m_Dt.Rows.Count, i-1));
					sFirst = xmlFile[i].ReportTitle;
				}
				if (xmlFile[i].Pivot_Type == Report.PivotType.COLUMN || xmlFile[i].Pivot_Type == Report.PivotType.ROW)
				{
					string sColumn = xmlFile[i].PivotColumn;
					bool bFound = false;
					int iTotalCol = 0;
					string sQuery = "";
					if (xmlFile[i].Pivot_Type == Report.PivotType.COLUMN)
					{
						// Column pivot: one row per scope of type above 1, labelled with the scope
						// name. Each column counts its query restricted to that scope's computers,
						// passed as a comma list such as "4, 9, 12"; a scope with no computers
						// shows "0" in every column.
						if (this.scopes == null)
							BuildScopes();
						for (int s = 0; scopes != null && s < scopes.Length; s++)
						{
							if (scopes[s].Type > 1)
							{
								int id = scopes[s].ID;
								int[] comps = m_db.GetScopeComputers(id);
								m_Dt.Rows.Add(m_Dt.NewRow());
								m_Dt.Rows[m_Dt.Rows.Count-1][0] = scopes[s].Name;
								string sComps = "";
								if (comps != null)
								{
									for (int t = 0; t < comps.Length; t++)
										sComps += string.Format("{0}{1}", (t > 0? ", " : ""), comps[t]);
								}
								for (int j = 0;j<xmlFile[i].ColumnElements.Count;j++)
								{
									string sValue = "0";
									if (sComps.Length > 0)
									{
										sQuery = xmlFile[i].ColumnElements[j].Query;
										// Columns whose query starts with TOTAL in any case are
										// left for UpdateTotals; iTotalCol remembers the first
										// one.
										if (sQuery.ToUpper().IndexOf("TOTAL") != 0)
										{
											string s3 = GetQuerySql(sQuery);
											sValue = CombineStatements(s3, sComps, sColumn,
											                          "", "", "", 
													sQuery, i, j, xmlFile[i].ColumnElements[j].ConnectionString);
										}
										else
										{
											if (!bFound)
												iTotalCol = j;
											bFound = true;
										}
									}
									m_Dt.Rows[m_Dt.Rows.Count-1][j+1] = sValue;
								}
								if (bFound)
									UpdateTotals(iTotalCol, i);
							}
						}
					}
					else // == Report.PivotType.ROW
					{
						// Row pivot: one table row per row element, added even for BLANK rows.
						for (int k = 0;k<xmlFile[i].RowElements.Count;k++)
						{
							string sGroup = xmlFile[i].RowElements[k].GroupName;
							string sTag = xmlFile[i].RowElements[k].Tag;
							string sSoftwareVersion = xmlFile[i].RowElements[k].SoftwareVersion;
							m_Dt.Rows.Add(m_Dt.NewRow());
							// A header row repeats the column names in their header classes and
							// sets firstHeaderColumn so that Grid_ItemCreated styles it.
							if (xmlFile[i].RowElements[k].RowType == RowType.COLUMN_HEADER)
							{
								firstHeaderColumn = xmlFile[i].ColumnElements[0].Name;
								for (int l = 0; l < xmlFile[i].ColumnElements.Count; l++)
								{
									m_Dt.Rows[m_Dt.Rows.Count-1][l+1] = string.Format("<div class=\"{0}\">{1}</div>", 
										xmlFile[i].ColumnElements[l].HeaderClassName, xmlFile[i].ColumnElements[l].Name);
								}
							}
							else if (xmlFile[i].RowElements[k].RowType == RowType.BLANK)
							{
								// The BLANK row stays empty, which Grid_ItemCreated paints white
								// and ItemDataBound leaves alone.
								continue;
							}
							else
							{
								m_Dt.Rows[m_Dt.Rows.Count-1][0] = xmlFile[i].RowElements[k].Name;
								// Scopes are joined as a quoted SQL list with quotes doubled, so
								// "a~b'c" gives "'a', 'b''c'"; this list replaces [Scopes] in link
								// SQL below.
								string[] scopes = xmlFile[i].RowElements[k].Scopes.Split(new char[] {'~'});
								string sScopes = "";
								for (int a = 0; a < scopes.Length; a++)
									sScopes += string.Format("{0}'{1}'", (a > 0? ", " : ""), scopes[a].Replace("'", "''"));
								this.useCache = false;
								// Key for this row's cached computers. Example: base 432,010,000,
								// entry 1 and row 7 give 432,011,007; keys stay inside the run's
								// block while i * 1000 + k stays below 10000.
								keyID = baseKeyNumber + ((i * 1000) + k);
								this.cacheKeysUsed += string.Format("{0}{1}", (this.cacheKeysUsed.Length > 0? ", " : ""), keyID);
								string sRowSQL = xmlFile[i].RowElements[k].Sql;
								string sRowQuery = "";
								// Row SQL comes from the element's Sql or, when that is empty,
								// from its named query.
								if (sRowSQL == null || sRowSQL.Length == 0)
								{
									sRowQuery = xmlFile[i].RowElements[k].Query;
									if (sRowQuery.Length > 0)
										sRowSQL = GetQuerySql(sRowQuery);
								}

								// When the row SQL has a FROM clause, its computer ids are
								// inserted into the cache under keyID by replacing its SELECT list
								// with the key and A0.Computer_Idn; useCache records whether the
								// insert succeeded.
								if (sRowSQL.IndexOf(" FROM ") > 0)
								{
									StringBuilder sb = new StringBuilder();
									sb.AppendFormat("INSERT dbo.MP_ComputerCache (ID, Computer_Idn) SELECT {0}, A0.Computer_Idn {1}", 
										keyID, sRowSQL.Substring(sRowSQL.IndexOf(" FROM ")));
									
									useCache = ExecuteMultiCoreStatement(sb.ToString());
								}

								for (int j = 0;j<xmlFile[i].ColumnElements.Count;j++)
								{
									// Kept for the debug trace written by CombineStatements.
									this.columnName = StripHtml(xmlFile[i].ColumnElements[j].Name);
									string sValue = "0";
									// Columns whose Query begins with uppercase TOTAL are deferred
									// to UpdateTotals; every other column gets a value here,
									// defaulting to "0".
									if (xmlFile[i].ColumnElements[j].Query.IndexOf("TOTAL") != 0)
									{
										sQuery = "";

										string sSQL = xmlFile[i].ColumnElements[j].Sql;
										// Without its own Sql, the column uses its named query.
										// With neither, a column that is its own denominator
										// (DenominatorColumn equals j+1) counts the row: it uses
										// the row SQL when the row came from a query and has no
										// CountSql, and otherwise runs CountSql directly.
										if (sSQL == null || sSQL.Length == 0)
										{
											sQuery = xmlFile[i].ColumnElements[j].Query;
											if (sQuery.Length > 0)
												sSQL = GetQuerySql(sQuery);
											else if (xmlFile[i].ColumnElements[j].DenominatorColumn == j+1)
											{
												if (sRowQuery.Length > 0 && xmlFile[i].RowElements[k].CountSql.Length == 0)
													sSQL = sRowSQL;
												else
												{
													sValue = m_db.Get_SingleValue(xmlFile[i].RowElements[k].CountSql);
												}
											}
										}

										// A row formula such as "SUM(R2:R4)" adds column j+1 over
										// table rows 2 to 4, skipping indices outside 0 to
										// Count-2, so the current row is never included. A column
										// with IgnoreFormula "Yes" opts out, and parse failures
										// leave "0".
										if (xmlFile[i].RowElements[k].Formula.Length > 0 && xmlFile[i].ColumnElements[j].IgnoreFormula != "Yes")
										{
											string sFormula = xmlFile[i].RowElements[k].Formula;
											if (sFormula.ToUpper().IndexOf("SUM") == 0)
											{
												string sNoSum = sFormula.ToUpper().Replace("SUM(", "").Replace(")", "");
												string[] toSum = sNoSum.Split(new char[] { ':' });
												if (toSum.Length == 2)
												{
													try
													{
														int iD1 = int.Parse(toSum[0].Replace("R", ""));
														int iD2 = int.Parse(toSum[1].Replace("R", ""));
														decimal dTotal = 0;
														for (int d = iD1; d <= iD2; d++)
														{
															if (d >= 0 && d < m_Dt.Rows.Count - 1)
																dTotal += decimal.Parse(StripHtml(m_Dt.Rows[d][j + 1].ToString()));
														}
														int iDecimals = xmlFile[i].ColumnElements[j].DecimalPlaces;
														sValue = GetValueWithDecimalPlaces(dTotal, iDecimals);
													}
													catch
													{
													}
												}
											}
										}
										else if (sSQL.Length > 0)
										{
											// For [SoftwareName] columns, the row label stripped
											// of HTML becomes the text substituted into the column
											// SQL.
											if (sSQL.IndexOf("[SoftwareName]") >= 0)
												sRowSQL = StripHtml(m_Dt.Rows[m_Dt.Rows.Count-1][0].ToString());
											sValue = CombineStatements(sSQL, sRowSQL, sColumn,
											                          sGroup, sTag, sSoftwareVersion, 
												sQuery, i, j, xmlFile[i].ColumnElements[j].ConnectionString);

											// Percent and fraction columns divide this count by a
											// denominator: an earlier cell of this row when
											// DenominatorColumn is at most j, or else the row SQL
											// counted against itself. Division happens only when
											// the denominator is above 0. Example: 25 of 200 as
											// PERCENT gives 12.5. A negative DenominatorColumn
											// leaves the raw count.
											if (xmlFile[i].ColumnElements[j].DenominatorColumn != j + 1 &&
												(xmlFile[i].ColumnElements[j].ReturnType == ReturnType.PERCENT || xmlFile[i].ColumnElements[j].ReturnType == ReturnType.FRACTION))
											{
												decimal dTotal = 0;
												decimal.TryParse(sValue, out dTotal);
												decimal dDenom = 1;
												if (xmlFile[i].ColumnElements[j].DenominatorColumn >= 0)
												{
													if (xmlFile[i].ColumnElements[j].DenominatorColumn <= j)
														decimal.TryParse(StripHtml(m_Dt.Rows[m_Dt.Rows.Count - 1][xmlFile[i].ColumnElements[j].DenominatorColumn].ToString()), out dDenom);
													else
														decimal.TryParse(CombineStatements(sRowSQL, sRowSQL, sColumn,
														                                   sGroup, sTag, sSoftwareVersion,
														                                   "", i, j, xmlFile[i].ColumnElements[j].ConnectionString), out dDenom);

													if (dDenom > 0)
														dTotal = dTotal/dDenom * (xmlFile[i].ColumnElements[j].ReturnType == ReturnType.PERCENT? 100 : 1);
												}
												
												int iDecimals = xmlFile[i].ColumnElements[j].DecimalPlaces;
												string sNum = GetValueWithDecimalPlaces(dTotal, iDecimals);

												// Colour precedence: the row font colour, then the
												// not-applicable colour, then black for 0 of 0 or
												// for a zero with BlackOutZero, then the thresholds.
												// A percent sign is added only for PERCENT columns
												// with ShowPercentSign "Yes".
												if (xmlFile[i].ColumnElements[j].UseRowFontColor == "Yes" && 
                                                    xmlFile[i].RowElements[k].FontColor.Length > 0)
												{
													sValue = string.Format("<font color='{0}'>{1}{2}</font>", xmlFile[i].RowElements[k].FontColor, 
														sNum, (xmlFile[i].ColumnElements[j].ReturnType == ReturnType.PERCENT && 
                                                            xmlFile[i].ColumnElements[j].ShowPercentSign == "Yes"? "%" : ""));
												}
												else if (xmlFile[i].ColumnElements[j].UseNotApplicable == "Yes" && 
                                                    xmlFile[i].RowElements[k].NotApplicableFontColor.Length > 0)
												{
													sValue = string.Format("<font color='{0}'>{1}{2}</font>", xmlFile[i].RowElements[k].NotApplicableFontColor, 
														sNum, (xmlFile[i].ColumnElements[j].ReturnType == ReturnType.PERCENT && 
                                                            xmlFile[i].ColumnElements[j].ShowPercentSign == "Yes"? "%" : ""));
												}
												else if (dDenom == 0 && dTotal == 0)
													sValue = string.Format("<font color='#000000'>{0}{1}</font>", sNum, (xmlFile[i].ColumnElements[j].ReturnType == ReturnType.PERCENT && xmlFile[i].ColumnElements[j].ShowPercentSign == "Yes" ? "%" : ""));
												else if (xmlFile[i].ColumnElements[j].BlackOutZero == "Yes" && dTotal == 0)
													sValue = string.Format("<font color='#000000'>{0}{1}</font>", sNum, (xmlFile[i].ColumnElements[j].ReturnType == ReturnType.PERCENT && xmlFile[i].ColumnElements[j].ShowPercentSign == "Yes" ? "%" : ""));
												else if (xmlFile[i].ColumnElements[j].SafeThreshold > xmlFile[i].ColumnElements[j].CriticalThreshold)
												{
													if (dTotal >= xmlFile[i].ColumnElements[j].HighThreshold)
														sValue = string.Format("<font color='{0}'>{1}{2}</font>", xmlFile[i].ColumnElements[j].HighColor, 
															sNum, (xmlFile[i].ColumnElements[j].ReturnType == ReturnType.PERCENT && xmlFile[i].ColumnElements[j].ShowPercentSign == "Yes"? "%" : ""));
													else if (dTotal >= xmlFile[i].ColumnElements[j].SafeThreshold)
														sValue = string.Format("<font color='{0}'>{1}{2}</font>", xmlFile[i].ColumnElements[j].SafeColor, 
															sNum, (xmlFile[i].ColumnElements[j].ReturnType == ReturnType.PERCENT && xmlFile[i].ColumnElements[j].ShowPercentSign == "Yes"? "%" : ""));
													else if (dTotal >= xmlFile[i].ColumnElements[j].WarningThreshold)
														sValue = string.Format("<font color='{0}'>{1}{2}</font>", xmlFile[i].ColumnElements[j].WarningColor, 
															sNum, (xmlFile[i].ColumnElements[j].ReturnType == ReturnType.PERCENT && xmlFile[i].ColumnElements[j].ShowPercentSign == "Yes"? "%" : ""));
													else
														sValue = string.Format("<font color='{0}'>{1}{2}</font>", xmlFile[i].ColumnElements[j].CriticalColor, 
															sNum, (xmlFile[i].ColumnElements[j].ReturnType == ReturnType.PERCENT && xmlFile[i].ColumnElements[j].ShowPercentSign == "Yes"? "%" : ""));
												}
												else
												{
													if (dTotal <= xmlFile[i].ColumnElements[j].HighThreshold)
														sValue = string.Format("<font color='{0}'>{1}{2}</font>", xmlFile[i].ColumnElements[j].HighColor, 
															sNum, (xmlFile[i].ColumnElements[j].ReturnType == ReturnType.PERCENT && xmlFile[i].ColumnElements[j].ShowPercentSign == "Yes"? "%" : ""));
													else if (dTotal <= xmlFile[i].ColumnElements[j].SafeThreshold)
														sValue = string.Format("<font color='{0}'>{1}{2}</font>", xmlFile[i].ColumnElements[j].SafeColor, 
															sNum, (xmlFile[i].ColumnElements[j].ReturnType == ReturnType.PERCENT && xmlFile[i].ColumnElements[j].ShowPercentSign == "Yes"? "%" : ""));
													else if (dTotal <= xmlFile[i].ColumnElements[j].WarningThreshold)
														sValue = string.Format("<font color='{0}'>{1}{2}</font>", xmlFile[i].ColumnElements[j].WarningColor, 
															sNum, (xmlFile[i].ColumnElements[j].ReturnType == ReturnType.PERCENT && xmlFile[i].ColumnElements[j].ShowPercentSign == "Yes"? "%" : ""));
													else
														sValue = string.Format("<font color='{0}'>{1}{2}</font>", xmlFile[i].ColumnElements[j].CriticalColor, 
															sNum, (xmlFile[i].ColumnElements[j].ReturnType == ReturnType.PERCENT && xmlFile[i].ColumnElements[j].ShowPercentSign == "Yes"? "%" : ""));
												}
											}
										}
										else
										{
											// Without SQL, the cell comes from the row itself:
											// PATH copies the row name and hides the grid's first
											// column, TITLE copies the row header, and a formula
											// combines cells of the current row by table column
											// index.
											if (xmlFile[i].ColumnElements[j].ReturnType == ReturnType.PATH)
											{
												sValue = xmlFile[i].RowElements[k].Name;
												this.hideFirstColumn = true;
											}
											else if (xmlFile[i].ColumnElements[j].ReturnType == ReturnType.TITLE)
												sValue = xmlFile[i].RowElements[k].Header;
											else if (xmlFile[i].ColumnElements[j].Formula.Length > 0)
											{
												string sFormula = xmlFile[i].ColumnElements[j].Formula;
												// "SUM(C1:C3)" adds columns 1 to 3 of this row,
												// skipping indices past Count-2 and empty cells; any
												// parse error leaves "0".
												if (sFormula.ToUpper().IndexOf("SUM") == 0)
												{
													string sNoSum = sFormula.ToUpper().Replace("SUM(", "").Replace(")", "");
													string[] toSum = sNoSum.Split(new char[] { ':' });
													if (toSum.Length == 2)
													{
														try
														{
															int iD1 = int.Parse(toSum[0].Replace("C", ""));
															int iD2 = int.Parse(toSum[1].Replace("C", ""));
															decimal dTotal = 0;
															for (int d = iD1; d <= iD2; d++)
															{
																if (d >= 0 && d < m_Dt.Columns.Count - 1)
																{
																	string sTest = StripHtml(m_Dt.Rows[m_Dt.Rows.Count - 1][d].ToString());
																	if (sTest.Length > 0)
																		dTotal += decimal.Parse(sTest);
																}
															}
															int iDecimals = xmlFile[i].ColumnElements[j].DecimalPlaces;
															sValue = GetValueWithDecimalPlaces(dTotal, iDecimals);
														}
														catch
														{
														}
													}
												}
												else if (sFormula.IndexOf("-") > 0)
												{
													// "C3-C1-C2" takes column 3 and subtracts columns 1
													// and 2, and "C1+C2" adds them. These branches have
													// no catch, so an empty or non-numeric cell makes
													// decimal.Parse throw out of BuildData, and
													// Page_Load shows the error.
													string[] toSubtract = sFormula.Split(new char[] { '-' });
													decimal dTotal = 0;
													for (int d = 0; d < toSubtract.Length; d++)
													{
														int iCol = int.Parse(toSubtract[d].Replace("C", ""));
														string sNum = StripHtml(m_Dt.Rows[m_Dt.Rows.Count-1][iCol].ToString());
														if (d == 0)
															dTotal = decimal.Parse(sNum);
														else
															dTotal -= decimal.Parse(sNum);
													}
													int iDecimals = xmlFile[i].ColumnElements[j].DecimalPlaces;
													sValue = GetValueWithDecimalPlaces(dTotal, iDecimals);
												}
												else if (sFormula.IndexOf("+") > 0)
												{
													string[] toAdd = sFormula.Split(new char[] { '+' });
													decimal dTotal = 0;
													for (int d = 0; d < toAdd.Length; d++)
													{
														int iCol = int.Parse(toAdd[d].Replace("C", ""));
														string sNum = StripHtml(m_Dt.Rows[m_Dt.Rows.Count-1][iCol].ToString());
														dTotal += decimal.Parse(sNum);
													}
													int iDecimals = xmlFile[i].ColumnElements[j].DecimalPlaces;
													sValue = GetValueWithDecimalPlaces(dTotal, iDecimals);
												}
											}
										}
									}
									else
									{
										if (!bFound)
											iTotalCol = j;
										bFound = true;
									}

									// A LinkQuery appends a report icon linking to
									// mp_report_run.aspx with the row query and link query;
									// otherwise a LinkSql link carries the headers and SQL
									// instead.
									if (xmlFile[i].ColumnElements[j].LinkQuery.Trim().Length > 0)
									{
										string sTitle = xmlFile[i].ColumnElements[j].LinkTitle;
										string sQueryLink = xmlFile[i].ColumnElements[j].LinkQuery;
										string sCR = xmlFile[i].ColumnElements[j].CR;
										sValue += string.Format(" <a href=\"{0}mp_report_run.aspx?cr={1}&Title={2}&RowQuery={3}&Query={4}&CoreServers={5}\"><img border=\"0\" src=\"img/report.gif\"></a>", 
											sPath, sCR, Server.UrlEncode(sTitle), Server.UrlEncode(sRowQuery), Server.UrlEncode(sQueryLink), m_sMultiCore);
									}
									else if (xmlFile[i].ColumnElements[j].LinkSql.Trim().Length > 0)
									{
										string sTitle = xmlFile[i].ColumnElements[j].LinkTitle;
										string sHeaders = xmlFile[i].ColumnElements[j].LinkHeaders;
										string sSqlLink = xmlFile[i].ColumnElements[j].LinkSql;
										string sCR = xmlFile[i].ColumnElements[j].CR;
										// [Scopes] is replaced by the row's quoted scope list. A
										// row with no scopes yields "''", only two characters
										// long, so no link is added.
										if (sSqlLink.IndexOf("[Scopes]") > 0)
										{
											if (sScopes.Length > 2)
											{
												sSqlLink = sSqlLink.Replace("[Scopes]", sScopes);
												sValue += string.Format(" <a href=\"{0}mp_report_run.aspx?cr={1}&Title={2}&Headers={3}&Sql={4}&CoreServers={5}\"><img border=\"0\" src=\"img/report.gif\"></a>", 
													sPath, sCR, Server.UrlEncode(sTitle), Server.UrlEncode(sHeaders), Server.UrlEncode(sSqlLink), m_sMultiCore);
											}
										}
										else
											sValue += string.Format(" <a href=\"{0}mp_report_run.aspx?cr={1}&Title={2}&RowQuery={3}&Headers={4}&Sql={5}&CoreServers={6}\"><img border=\"0\" src=\"img/report.gif\"></a>", 
												sPath, sCR, Server.UrlEncode(sTitle), Server.UrlEncode(sRowQuery), Server.UrlEncode(sHeaders), Server.UrlEncode(sSqlLink), m_sMultiCore);
									}

									// ClassName wraps the whole value, links included.
									if (xmlFile[i].ColumnElements[j].ClassName.Length > 0)
										sValue = string.Format("<span class=\"{1}\">{0}</span>", sValue, xmlFile[i].ColumnElements[j].ClassName);
									
									m_Dt.Rows[m_Dt.Rows.Count-1][j+1] = sValue;
								}
								// TOTAL columns of this row are written now that the other cells
								// are filled.
								if (bFound)
									UpdateTotals(iTotalCol, i);
							}
						}

						//remove columns with visible = no
						for (int c = xmlFile[i].ColumnElements.Count - 1; c >= 0; c--)
						{
							// Walking backwards keeps the remaining indices valid; element c lives
							// in table column c+1. This runs after this entry's rows are built, so
							// formulas and denominators can still read the hidden columns.
							if (xmlFile[i].ColumnElements[c].Visible == "No")
								m_Dt.Columns.RemoveAt(c + 1);
						}
					}
				}
				else
				{
					// Each non-pivot entry adds exactly one row, so row i of m_Dt belongs to entry
					// i as long as no pivot entry precedes it; FindValue and the later passes
					// index rows that way.
					m_Dt.Rows.Add(m_Dt.NewRow());
					// A "!SUMMARY" subtitle makes a section header row; iStart points at it so
					// that BuildSummaryData later sums the section's rows into it.
					if (xmlFile[i].SubTitle.ToUpper() == "!SUMMARY")
					{
						if (m_eOutputType == SolneNix.Web.Report_Run.OUTPUT_TYPE.HTML)
						{
							m_Dt.Rows[m_Dt.Rows.Count-1][0] = "<span class=queryheader2>" + xmlFile[i].ReportTitle + "</span>";
							WriteHTMLMessage(i);
						}
						else
						{
							m_Dt.Rows[m_Dt.Rows.Count-1][0] = xmlFile[i].ReportTitle;
							WriteTextMessage(i);
						}
						iStart = m_Dt.Rows.Count-1;
					}
					else
					{
						string st = xmlFile[i].SubTitle;
						// Subtitles inside a summary section are indented.
						if (iStart != -1)
						{
							if (m_eOutputType == SolneNix.Web.Report_Run.OUTPUT_TYPE.HTML)
							{
								m_Dt.Rows[m_Dt.Rows.Count-1][0] = "&nbsp;&nbsp;&nbsp;&nbsp;<span class=queryheader3>" + st + "</span>";
								WriteHTMLMessage(i);
							}
							else
							{
								m_Dt.Rows[m_Dt.Rows.Count-1][0] = "     " + st;
								WriteTextMessage(i);
							}
						}
						if (xmlFile[i].Field != null)
						{
							// An entry whose subtitle equals its title is shown in the section
							// header style.
							if (xmlFile[i].ReportTitle.ToUpper() == xmlFile[i].SubTitle.ToUpper())
							{
								if (m_eOutputType == SolneNix.Web.Report_Run.OUTPUT_TYPE.HTML)
								{
									m_Dt.Rows[m_Dt.Rows.Count-1][0] = "<span class=queryheader2>" + st + "</span>";
									WriteHTMLMessage(i);
								}
								else
								{
									m_Dt.Rows[m_Dt.Rows.Count-1][0] = st;
									WriteTextMessage(i);
								}
							}

							for (int j = 0;j<xmlFile[i].Field.Length;j++)
							{
								// TOTAL cells and computed values (PERCENT::, SUBTRACT::, ADD::,
								// ABS::, VBS::) are left for the passes after the loop.
								if (xmlFile[i].Field[j].Value.ToUpper() == "TOTAL")
								{
								}
								else if (!(xmlFile[i].Field[j].Value.ToUpper().StartsWith("PERCENT::") ||
									xmlFile[i].Field[j].Value.ToUpper().StartsWith("SUBTRACT::") ||
									xmlFile[i].Field[j].Value.ToUpper().StartsWith("ADD::") ||
									xmlFile[i].Field[j].Value.ToUpper().StartsWith("ABS::") ||
									xmlFile[i].Field[j].Value.ToUpper().StartsWith("VBS::")))
								{
									if (xmlFile[i].Field[j].Value.Length > 0)
									{
										// A leading "!" runs the rest of the value as raw SQL;
										// otherwise the value names a query.
										if (xmlFile[i].Field[j].Value.StartsWith("!"))
											m_Dt.Rows[m_Dt.Rows.Count-1][j+1] = m_db.Get_SingleValue(xmlFile[i].Field[j].Value.Substring(1));
										else
										{
											// When the first entry's column header j has its own
											// query, the count is of the field query restricted by
											// that header query on Computer_Idn; otherwise it is
											// the plain count of the field query.
											if (j < xmlFile[0].ColumnHdr.Count && xmlFile[0].ColumnHdr[j].Query.Length > 0)
											{
												string sQueryA = this.GetQuerySql(xmlFile[i].Field[j].Value);
												string sQueryB = this.GetQuerySql(xmlFile[0].ColumnHdr[j].Query);
												m_Dt.Rows[m_Dt.Rows.Count-1][j+1] = this.CombineStatements(sQueryA, sQueryB, "Computer_Idn", "", "", "", xmlFile[i].Field[j].Value.ToString(), i, j, "");
											}
											else
												m_Dt.Rows[m_Dt.Rows.Count-1][j+1] = GetCountForQuery(xmlFile[i].Field[j].Value.ToString(), i, j);
										}
									}
								}
							}
						}
						else
						{
							// An entry without fields is a plain header row.
							if (m_eOutputType == SolneNix.Web.Report_Run.OUTPUT_TYPE.HTML)
							{
								m_Dt.Rows[m_Dt.Rows.Count-1][0] = "<span class=queryheader>" + st + "</span>";
								WriteHTMLMessage(i);
							}
							else
							{
								m_Dt.Rows[m_Dt.Rows.Count-1][0] = st;
								WriteTextMessage(i);
							}
						}
					}
				}
			}

			// Closes the last section.
			available.Add(new SummaryItem(iStart, m_Dt.Rows.Count, xmlFile.Count - 1));
			// The passes repeat five times so that cells reading other computed cells settle, for
			// example a PERCENT of a summary row whose rows hold ADD results; chains longer than
			// five steps stay unresolved. Scripts run once, after all values are final.
			for (int j = 0; j < 5; j++)
			{
				BuildSummaryData(available);
				BuildTotalData();
				BuildPercentData();
				BuildVBSData();
			}
			BuildScriptData();
		}

		/// <summary>
		/// Fills TOTAL cells of the last row. Integer cells add to a running sum, and reaching
		/// another TOTAL column writes the sum into the current total column and starts a new one.
		/// Example: cells 3, 4, TOTAL, 5, TOTAL with totalIndex 2 give the first TOTAL 12 and the
		/// second 0. Cells wrapped in HTML do not parse and are skipped.
		/// </summary>
		private void UpdateTotals(int totalIndex, int reportIndex)
		{
			int iTotal = 0;
			for (int l = 0; l < xmlFile[reportIndex].ColumnElements.Count; l++)
			{
				string sQuery = xmlFile[reportIndex].ColumnElements[l].Query;
				if (l != totalIndex && sQuery.ToUpper().IndexOf("TOTAL") != 0)
				{
					int iCol = 0;
					bool bTest = int.TryParse(m_Dt.Rows[m_Dt.Rows.Count-1][l+1].ToString(), out iCol);
					if (bTest)
						iTotal += iCol;
				}
				else if (l != totalIndex)
				{
					m_Dt.Rows[m_Dt.Rows.Count-1][totalIndex+1] = iTotal.ToString();
					iTotal = 0;
					totalIndex = l;
				}
			}
			m_Dt.Rows[m_Dt.Rows.Count-1][totalIndex+1] = iTotal.ToString();
		}

		/// <summary>
		/// Appends each non-empty Message1 line and then each Message2 line to the label cell, each
		/// after a &lt;BR&gt; in its own styled span.
		/// </summary>
		private void WriteHTMLMessage(int i)
		{
			if (xmlFile[i].Message1 != null)
			{
				for (int z = 0; z < xmlFile[i].Message1.Length; z++)
				{
					if (xmlFile[i].Message1[z] != null && xmlFile[i].Message1[z].Length > 0)
						m_Dt.Rows[m_Dt.Rows.Count-1][0] += "<BR><span class=queryMessage1>" + xmlFile[i].Message1[z] + "</span>";
				}
			}
			if (xmlFile[i].Message2 != null)
			{
				for (int z = 0; z < xmlFile[i].Message2.Length; z++)
				{
					if (xmlFile[i].Message2[z] != null && xmlFile[i].Message2[z].Length > 0)
						m_Dt.Rows[m_Dt.Rows.Count-1][0] += "<BR><span class=queryMessage2>" + xmlFile[i].Message2[z] + "</span>";
				}
			}
		}

		/// <summary>
		/// Joins all lines with spaces; null or empty entries still add a separator.
		/// </summary>
		private void WriteTextMessage(int i)
		{
			if (xmlFile[i].Message1 != null && xmlFile[i].Message1.Length > 0)
				m_Dt.Rows[m_Dt.Rows.Count-1][0] += " " + string.Join(" ", xmlFile[i].Message1);
			if (xmlFile[i].Message2 != null && xmlFile[i].Message2.Length > 0)
				m_Dt.Rows[m_Dt.Rows.Count-1][0] += " " + string.Join(" ", xmlFile[i].Message2);
		}

		/// <summary>
		/// Evaluates VBS:: fields, indexing rows by entry index. The prefix check here ignores
		/// case, but GetVBSValue accepts only an uppercase VBS prefix and returns "" otherwise.
		/// </summary>
		private void BuildVBSData()
		{
			for (int i = 0;i<xmlFile.Count;i++)
			{
				if (xmlFile[i].Field != null)
				{
					for (int j = 0;j<xmlFile[i].Field.Length;j++)
					{
						if (xmlFile[i].Field[j].Value.ToUpper().StartsWith("VBS::"))
						{
							m_Dt.Rows[i][j + 1] = GetVBSValue(xmlFile[i].Field[j].Value.ToString());
						}
					}
				}
			}
		}

		private void BuildScriptData()
		{
			string controlType = "PERCENT";

			if (m_oVB == null)
				m_oVB = new ScriptControl();
		
			for (int i = 0;i<xmlFile.Count;i++)
			{
				if (xmlFile[i].Field != null)
				{
					for (int j = 0;j<xmlFile[i].Field.Length;j++)
					{
						controlType = xmlFile[i].Field[j].ControlType;
						// The entry's per-field script wins, then the entry's RowScript, then the
						// first entry's per-field script. The cell is cast to string, so a cell
						// holding DBNull throws and the catch leaves it unchanged.
						if (xmlFile[i].Script != null && xmlFile[i].Script.Length > j && xmlFile[i].Script[j] != null && xmlFile[i].Script[j].Length > 0)
						{
							try
							{
								m_Dt.Rows[i][j + 1] = GetScriptValue(xmlFile[i].Script[j], (string) m_Dt.Rows[i][j + 1],
								                                     controlType, xmlFile[i].Field[j]);
							}
							catch 
							{
							}
						}
						else if (xmlFile[i].RowScript != null && xmlFile[i].RowScript.Length > 0)
						{
							try
							{
								m_Dt.Rows[i][j + 1] = GetScriptValue(xmlFile[i].RowScript, (string) m_Dt.Rows[i][j + 1],
								                                     controlType, xmlFile[i].Field[j]);
							}
							catch
							{}
						}
						else if (xmlFile[0].Script != null && xmlFile[0].Script.Length > j && xmlFile[0].Script[j] !=
						         null && xmlFile[0].Script[j].Length > 0)
						{
							try
							{
								m_Dt.Rows[i][j + 1] = GetScriptValue(xmlFile[0].Script[j], (string) m_Dt.Rows[i][j + 1],
								                                     controlType, xmlFile[i].Field[j]);
							}
							catch
							{}
						}
					}
				}
			}
		}

		/// <summary>
		/// Runs the script on the cell value. For a GASGAUGE field, a result such as "87.6 %" is
		/// rounded to 88 and replaced by a gauge image tag.
		/// </summary>
		private string GetScriptValue(string sCode, string sValue, string controlType, FieldElement fieldElement)
		{
			m_oVB.Code = sCode;
			string strValue = m_oVB.Execute(sValue);
			if (strValue.IndexOf(" %") > 0 && controlType.ToUpper() == "GASGAUGE".ToUpper())
			{
				string sNum = StripHtml(strValue);
				return GetGaugePercent((int)Math.Round(decimal.Parse(sNum.Substring(0, sNum.IndexOf(" %")))), fieldElement);
			}
			else
				return strValue;
		}

		/// <summary>
		/// Replaces placeholders in the text after "VBS::" and runs the result as script.
		/// "::Title::SubTitle::Column::" spans four markers and becomes that cell's value through
		/// FindValue; "::QUERY::name::" spans three, because the y++ skips one search, and becomes
		/// the query's count. Example: "::Sales::East::2:: * 2" turns into "40 * 2" when that cell
		/// holds 40. An incomplete marker set gives Substring a negative length, which throws.
		/// </summary>
		private string GetVBSValue(string sText)
		{
			if (sText.StartsWith("VBS"))
			{
				if (m_oVB == null)
					m_oVB = new ScriptControl();
				
				sText = sText.Substring("VBS".Length + "::".Length);
				int p = sText.IndexOf("::");
				while (p > -1)
				{
					int last = p;
					for (int y = 0; y < 3; y++)
					{
						last = sText.IndexOf("::", last + 1);
						if (y == 0)
						{
							if (sText.Substring(p + "::".Length, last - p - "::".Length).ToUpper() == "QUERY")
							{
								y++;
							}
						}
					}
					string s = sText.Substring(p + "::".Length, last - p - "::".Length);
					last += "::".Length;
					string[] sSplit = Strings.Split2(s, "::");
					if (sSplit != null && sSplit.Length >= 3)
					{
						// VBS::Percent::Open Critical Security Advisories::Organization::4
						string sTask = FindValue(sSplit[0], sSplit[1], Convert.ToInt32(sSplit[2]));
						sText = sText.Substring(0, p) + sTask + sText.Substring(last);
					}
					else if (sSplit != null && sSplit.Length == 2 && sSplit[0].ToUpper() == "QUERY")
					{
						string sAnswer = GetCountForQuery(sSplit[1], -1, -1);
						sText = sText.Substring(0, p) + sAnswer + sText.Substring(last);
					}
					p = sText.IndexOf("::");
				}
				m_oVB.Code = sText;
				string sRes = m_oVB.Execute();
				return sRes;
			}
			else
				return "";
		}

		/// <summary>
		/// Threshold percents are copied only when all three are valid; otherwise the gauge keeps
		/// its own settings. Draw returns the image source used in the tag.
		/// </summary>
		private string GetGaugePercent(int percentValue, SolneNix.Utility.FieldElement element)
		{
			GasGauge gauge = new GasGauge();
			if (element.CriticalPercent >= 0 && element.WarningPercent > 0 && element.SafePercent >= 0)
			{
				gauge.CriticalPercent = element.CriticalPercent;
				gauge.WarningPercent = element.WarningPercent;
				gauge.SafePercent = element.SafePercent;
			}
			string sImage = gauge.Draw(element.Width, element.Height, percentValue);
			
			return string.Format("<img src=\"{0}\" />", sImage);
		}

		/// <summary>
		/// Rows are indexed by entry index. The prefix check ignores case, but GetPercentValue's
		/// checks and operator switch do not, so a lowercase prefix yields "".
		/// </summary>
		private void BuildPercentData()
		{
			for (int i = 0;i<xmlFile.Count;i++)
			{
				if (xmlFile[i].Field != null)
				{
					for (int j = 0;j<xmlFile[i].Field.Length;j++)
					{
						if (xmlFile[i].Field[j].Value.ToUpper().StartsWith("PERCENT::") ||
							xmlFile[i].Field[j].Value.ToUpper().StartsWith("ADD::") ||
							xmlFile[i].Field[j].Value.ToUpper().StartsWith("SUBTRACT::") ||
							xmlFile[i].Field[j].Value.ToUpper().StartsWith("ABS::"))
						{
							m_Dt.Rows[i][j+1] = GetPercentValue(xmlFile[i].Field[j].Value);
						}
					}
				}
			}
		}

		/// <summary>
		/// Builds a grouped format with the requested number of zero decimals: 2 gives
		/// "###,###,##0.00", so 1234.5 prints as "1,234.50" with the current culture's separators.
		/// </summary>
		private string GetValueWithDecimalPlaces(decimal value, int decimalPlaces)
		{
			string usFormat = string.Format("###,###,##0.{0}", new string('0', decimalPlaces));
			return value.ToString(usFormat);
		}

		private string GetPercentValue(string sText)
		{
			string strPercent;
			if (sText.StartsWith("PERCENT") ||
				sText.StartsWith("ADD") ||
				sText.StartsWith("SUBTRACT") ||
				sText.StartsWith("ABS"))
			{
				// Part 0 is the operator, and parts 1-3 and 4-6 give the title, subtitle and
				// column of the two operand cells that FindValue looks up. Fewer than seven parts
				// throws. Values that do not parse as integers count as 0.
				string[] sSplit = Strings.Split2(sText, "::");
				if (sSplit != null && sSplit.Length >= 7)
				{
					//PERCENT::Quality Score::CyviVia Software Security Advisor Overview::Label::1 / PERCENT::Quality Score::CyviVia Software Security Advisor Overview::Computers::2
					// or
					//PERCENT::Open Critical Security Advisories::Organization::4 / PERCENT::Total Advisories::Organization::6
					// or
					//PERCENT::Multiple Logged On Users Software::Organization::1 / PERCENT::Multiple Logged On Users Hardware::Organization::1

					string sA = FindValue(sSplit[1], sSplit[2], Convert.ToInt32(sSplit[3]));
					string sB = FindValue(sSplit[4], sSplit[5], Convert.ToInt32(sSplit[6]));
					int a = 0;
					int b = 0;
					try
					{
						a = Convert.ToInt32(sA);
					}
					catch
					{
					}
					try
					{
						b = Convert.ToInt32(sB);
					}
					catch
					{
					}

					switch (sSplit[0])
					{
						case "PERCENT":
							// An empty operand or a literal "0" gives "0 %". Otherwise a/b*100 is
							// rounded to one decimal with decimal.Round's default banker's
							// rounding, so 3 of 8 gives "37.5 %". A non-numeric denominator makes
							// b 0, the division throws, and the result is "".
							if (sA.Length > 0 && sB.Length > 0)
							{
								if (sA == "0" || sB == "0")
								{
									strPercent = "0 %";
								}
								else
								{
									try
									{
										decimal dValue = Convert.ToDecimal(a) / Convert.ToDecimal(b);
										decimal dRounded = decimal.Round(dValue * 100, 1);
										strPercent = dRounded + " %";
									}
									catch
									{
										strPercent = "";
									}
								}
							}
							else
							{
								strPercent = "0 %";
							}
							break;
						// ADD, SUBTRACT and ABS use the parsed integers; for example, 3 and 8 give
						// 11, -5 and 5.
						case "ADD":
							strPercent = ((a + b)).ToString();
							break;
						case "SUBTRACT":
							strPercent = ((a - b)).ToString();
							break;
						case "ABS":
							strPercent = (Math.Abs(a - b)).ToString();
							break;
						default:
							strPercent = "";
							break;
					}
				}
				else
					throw new Exception("Percent line " + sText + " is not formatted correctly.");
			}
			else
				strPercent = "";

			return strPercent;
		}

		/// <summary>
		/// Returns column iColumn of the first entry whose title and subtitle match, ignoring case,
		/// reading m_Dt row i, so it relies on row i belonging to entry i. An unmatched pair
		/// throws, which ends the report in Page_Load.
		/// </summary>
		private string FindValue(string sReportTitle, string sSubTitle, int iColumn)
		{
			sReportTitle = sReportTitle.ToUpper();
			sSubTitle = sSubTitle.ToUpper();

			for (int i = 0;i<xmlFile.Count;i++)
			{
				if (sReportTitle == xmlFile[i].ReportTitle.ToUpper() &&
					sSubTitle == xmlFile[i].SubTitle.ToUpper())
					return m_Dt.Rows[i][iColumn].ToString();
			}
			throw new Exception("Could not find item : " + sReportTitle + "::" + sSubTitle + "::" + iColumn.ToString());
		}	

		/// <summary>
		/// The first column whose name starts with TOTAL opens the first group. From row 1 on,
		/// integer cells after a TOTAL column add into it until the next TOTAL column starts a new
		/// sum; columns left of the first TOTAL are not counted. Example: TOTAL, A=2, B=5, TOTAL2,
		/// C=1 give TOTAL 7 and TOTAL2 1. A header wrapped in a class div does not start with
		/// TOTAL.
		/// </summary>
		private void BuildTotalData()
		{
			m_iTotalField = -1;
				
			for (int j = 0;j<m_Dt.Columns.Count;j++)
			{
				if (m_Dt.Columns[j].ColumnName.ToUpper().StartsWith("TOTAL"))
				{
					m_iTotalField = j;
					break;
				}
			}
			if (m_iTotalField > -1)
			{
				for (int i = 1;i<m_Dt.Rows.Count;i++)
				{
					int iLast = m_iTotalField;
					int iTotal = 0;
					bool bFirst = false;
					for (int j = m_iTotalField+1;j<m_Dt.Columns.Count;j++)
					{
						if (m_Dt.Columns[j].ColumnName.ToUpper().StartsWith("TOTAL"))
						{
							if (bFirst)
								m_Dt.Rows[i][iLast] = iTotal.ToString();
							iLast = j;
							bFirst = false;
							iTotal = 0;
							// Steps past the TOTAL column so its own value is not added; if it was
							// the last column, the loop stops.
							j++;
							if (j == m_Dt.Columns.Count)
							{
								break;
							}
						}
						try
						{
							iTotal += Convert.ToInt32(m_Dt.Rows[i][j].ToString());
							bFirst = true;
						}
						catch
						{
						}
					}
					// A group where nothing parsed keeps its total cell unchanged.
					if (bFirst)
					{
						m_Dt.Rows[i][iLast] = iTotal.ToString();
					}
				}
			}
		}

		/// <summary>
		/// Applies each recorded section, passing its Start as the summary row, its End as the end
		/// row and its Report as the entry whose fields choose the columns.
		/// </summary>
		private void BuildSummaryData(ArrayList arr)
		{
			for (int i = 0; i < arr.Count; i++)
			{
				SummaryItem item = (SummaryItem)arr[i];
				BuildSummaryData(item.Start, item.End, item.Report);
			}
		}

		/// <summary>
		/// Sums integer cells in rows iLastSummary+1 to iEnd-1 into the summary row, for every
		/// column whose field is non-empty and whose first-entry header does not start with TOTAL.
		/// Example: summary row 4 with end 8 sums rows 5, 6 and 7. Nothing happens when there is no
		/// summary row.
		/// </summary>
		private void BuildSummaryData(int iLastSummary, int iEnd, int iReport)
		{
			if (xmlFile.Count >= iReport)
			{
				if (iLastSummary != -1 && xmlFile[iReport].Field != null)
				{
					for (int j = 1;j<m_Dt.Columns.Count;j++)
					{	
						if (xmlFile[iReport].Field.Length >= j && xmlFile[0].ColumnHdr.Count >= j)
						{
							if (xmlFile[iReport].Field[j-1].Value.Length > 0 &&
								!xmlFile[0].ColumnHdr[j-1].Name.ToUpper().StartsWith("TOTAL"))
							{
								int iTotal = 0;
								for (int i2 = iLastSummary + 1; i2 < iEnd; i2++)
								{
									try
									{
										iTotal += Convert.ToInt32(m_Dt.Rows[i2][j].ToString());
									}
									catch
									{
									}
								}
								m_Dt.Rows[iLastSummary][j] = iTotal;
							}
						}
					}
				}
			}
		}

		private void BindData()
		{
			string sPath = "";
			string sLocation = "";
			// The download URL is ReportUrlLocation or, without it, the current page's folder plus
			// "/files/", so a request for /app/mp_queryreport.aspx?x=1 yields /app/files/ with
			// scheme and host kept. The folder is ReportFileLocation or the site's files folder.
			if (System.Configuration.ConfigurationManager.AppSettings["ReportUrlLocation"] != null)
				sLocation = System.Configuration.ConfigurationManager.AppSettings["ReportUrlLocation"];
			else
			{
				sLocation = Request.Url.AbsoluteUri;
				if (sLocation.IndexOf("?") >= 0)
					sLocation = sLocation.Substring(0, sLocation.IndexOf("?"));
				if (sLocation.IndexOf("/") >= 0)
					sLocation = sLocation.Substring(0, sLocation.LastIndexOf("/"));
				sLocation = sLocation + "/files/";
			}
			if (System.Configuration.ConfigurationManager.AppSettings["ReportFileLocation"] != null)
				sPath = System.Configuration.ConfigurationManager.AppSettings["ReportFileLocation"];
			if (sPath == null || sPath.Length == 0)
				sPath = Server.MapPath("files") + @"\";
			// Only the final name part is kept, so a saved name such as "..\out\r1" becomes "r1"
			// and the file lands in the chosen folder.
			m_sSaveFileName = Path.GetFileName(m_sSaveFileName);
			// For file outputs, a successful save writes a small page linking to the file and ends
			// the response; when the save fails nothing is written here.
			if (m_eOutputType == SolneNix.Web.Report_Run.OUTPUT_TYPE.EXCEL)
			{
				string filename = sPath + m_sSaveFileName + ".xls";
				if (this.SaveAsExcel(filename, ref m_Dt))
				{
					Response.Write("<HTML>\r\n" +
						"<style type=\"text/css\">body				{font-family: Verdana, Arial; font-size:10pt; margin-left:10; margin-top:0}\r\n" +
						".success			{color:green; font-weight:bold; font-size:10pt}\r\n" +
						".fail				{color:red; font-weight:bold; font-size:10pt}\r\n" +
						"</style>\r\n" +
						"<BODY>\r\n" +
						"Get the <a href=\"" + sLocation + m_sSaveFileName + ".xls" + "\">Excel file</a>" +
						"</BODY></HTML>");
					Response.End();
				}
			}
			else if (m_eOutputType == SolneNix.Web.Report_Run.OUTPUT_TYPE.XML)
			{
				string filename = sPath + m_sSaveFileName + ".xml";
				if (this.SaveAsXml(filename, ref m_Dt))
				{
					Response.Write("<HTML>\r\n" +
						"<style type=\"text/css\">body				{font-family: Verdana, Arial; font-size:10pt; margin-left:10; margin-top:0}\r\n" +
						".success			{color:green; font-weight:bold; font-size:10pt}\r\n" +
						".fail				{color:red; font-weight:bold; font-size:10pt}\r\n" +
						"</style>\r\n" +
						"<BODY>\r\n" +
						"Get the <a href=\"" + sLocation + m_sSaveFileName + ".xml" + "\">XML file</a>" +
						"</BODY></HTML>");
					Response.End();
				}
			}
			else if (m_eOutputType == SolneNix.Web.Report_Run.OUTPUT_TYPE.CSV)
			{			
				string filename = sPath + m_sSaveFileName + ".csv";
				if (this.SaveAsCSV(filename, ref m_Dt))
				{
					Response.Write("<HTML>\r\n" +
						"<style type=\"text/css\">body				{font-family: Verdana, Arial; font-size:10pt; margin-left:10; margin-top:0}\r\n" +
						".success			{color:green; font-weight:bold; font-size:10pt}\r\n" +
						".fail				{color:red; font-weight:bold; font-size:10pt}\r\n" +
						"</style>\r\n" +
						"<BODY>\r\n" +
						"Get the <a href=\"" + sLocation + m_sSaveFileName + ".csv" + "\">CSV file</a>" +
						"</BODY></HTML>");
					Response.End();
				}
			}
			else
			{
				// HTML output: grid columns are created from m_Dt before binding, and the first
				// grid column is hidden after binding when a PATH column was filled.
				Grid.Visible = true;
				BuildGrid();
				Grid.DataSource = m_Dt;
                
                Grid.DataBind();
                if (hideFirstColumn)
                    Grid.Columns[0].Visible = false;
			}
		}

		/// <summary>
		/// Adds one bound column per table column after the label column. Caption becomes the
		/// header when it differs from the name, which restores the displayed name of a column
		/// renamed as a duplicate.
		/// </summary>
		private void BuildGrid()
		{
			for (int j = 1;j<m_Dt.Columns.Count;j++)
			{
				BoundColumn col = new BoundColumn();
					
				col.DataField = m_Dt.Columns[j].ColumnName;
				string sHeader = m_Dt.Columns[j].ColumnName;
				if (m_Dt.Columns[j].Caption != sHeader)
					sHeader = m_Dt.Columns[j].Caption;
				col.HeaderText = sHeader;
				Grid.Columns.Add(col);
			}
		}

		/// <summary>
		/// Column 0, named a single space, holds row labels. Pivot reports take columns from the
		/// first entry's column elements and rename duplicates with a counter while keeping the
		/// name as caption, so two "Count" columns become "Count" and "Count0". Other reports use
		/// the first entry's column headers as they are, where a duplicate name makes Columns.Add
		/// throw. A header class wraps the name in a div.
		/// </summary>
		private void BuildDataTable()
		{			
			m_Dt = new DataTable();

			m_Dt.Columns.Add(" ", typeof(System.String));
			if (xmlFile[0].Pivot_Type == Report.PivotType.COLUMN || xmlFile[0].Pivot_Type == Report.PivotType.ROW)
			{
				for (int j = 0; j < xmlFile[0].ColumnElements.Count; j++)
				{
					string sColumn = xmlFile[0].ColumnElements[j].Name;
					string sHeaderClass = xmlFile[0].ColumnElements[j].HeaderClassName;
					if (sHeaderClass.Length > 0)
						sColumn = string.Format("<div class=\"{1}\">{0}</div>", sColumn, sHeaderClass);
					if (m_Dt.Columns.Contains(sColumn))
					{
						int c = 0;
						while (m_Dt.Columns.Contains(string.Format("{0}{1}", sColumn, c)))
							c++;
						m_Dt.Columns.Add(string.Format("{0}{1}", sColumn, c), typeof(System.String)).Caption = sColumn;
					}
					else
						m_Dt.Columns.Add(sColumn, typeof(System.String));
				}
			}
			else
			{
				for (int j = 0; j < xmlFile[0].ColumnHdr.Count; j++)
				{
					string sCol = xmlFile[0].ColumnHdr[j].Name;
					string sHeaderClass = xmlFile[0].ColumnHdr[j].HeaderClassName;
					if (sHeaderClass.Length > 0)
						sCol = string.Format("<div class=\"{1}\">{0}</div>", sCol, sHeaderClass);
					m_Dt.Columns.Add(sCol, typeof(System.String));
				}
			}
		}

		/// <summary>
		/// A name with a backslash splits into owner and query, so "Admin\Patch list" looks up user
		/// "Admin" and query "Patch list"; without one, the public user is used. An unknown user,
		/// empty name or empty SQL throws.
		/// </summary>
		private string GetQuerySql(string queryName)
		{
			int iConsoleUserIdn = m_db.GetConsoleUserIdnPublic();
			string sName = queryName;
			if (queryName.LastIndexOf("\\") > -1)
			{
				iConsoleUserIdn = m_db.GetConsoleUserIdn(queryName.Substring(0, queryName.LastIndexOf("\\")));
				sName = queryName.Substring(queryName.LastIndexOf("\\") + 1);
			}
			
			if (iConsoleUserIdn == QuabeRex.NOT_EXIST)
				throw new Exception("GetQueryResults: Could not get user for query names = " + queryName + " ");
			if (sName == null || sName.Length == 0)
				throw new Exception("GetQueryResults: No query for name=" + queryName);

			string sSQL = m_db.GetQuerySQL(iConsoleUserIdn, sName);
			if (sSQL.Length == 0)
				throw new Exception("GetQueryResults: Query name= " + queryName + " does not exist or has no QuerySQL.");

			return sSQL;
		}

		/// <summary>
		/// Resolves the name the same way as GetQuerySql but runs the SQL without ModifySQL and
		/// returns its rows.
		/// </summary>
		private DataTable GetQueryResults(string queryName)
		{
			int iConsoleUserIdn = m_db.GetConsoleUserIdnPublic();
			string sName = queryName;
			if (queryName.LastIndexOf("\\") > -1)
			{
				iConsoleUserIdn = m_db.GetConsoleUserIdn(queryName.Substring(0, queryName.LastIndexOf("\\")));
				sName = queryName.Substring(queryName.LastIndexOf("\\") + 1);
			}
			
			if (iConsoleUserIdn == QuabeRex.NOT_EXIST)
				throw new Exception("GetQueryResults: Could not get user for query names = " + queryName + " ");
			if (sName == null || sName.Length == 0)
				throw new Exception("GetQueryResults: No query for name=" + queryName);

			string sSQL = m_db.GetQuerySQL(iConsoleUserIdn, sName);
			if (sSQL.Length == 0)
				throw new Exception("GetQueryResults: Query name= " + queryName + " does not exist or has no QuerySQL.  Please view properties of it manually in the console.");
            
			return m_db.Get_TableValues(sSQL);
		}

		/// <summary>
		/// Builds and runs a count of columnSql restricted to the computers of rowSql, and returns
		/// the count or an error text that becomes the cell value.
		/// </summary>
		private string CombineStatements(string columnSql, string rowSql, string pivotColumn, string groupName, string tag, string softwareVersion, 
			string queryName, int iPos, int jPos, string connectionString)
		{
			DateTime dStart = DateTime.Now;
			string sResult = "";
			// No COUNT wrapper is added when the column SQL already counts or uses placeholders;
			// those results are used as they come.
			bool RetCount = columnSql.ToUpper().IndexOf("SELECT COUNT") < 0 && columnSql.IndexOf("[SoftwareName]") < 0 &&
				columnSql.IndexOf("[GroupName]") < 0 && columnSql.IndexOf("[Tag]") < 0 && columnSql.IndexOf("[SoftwareVersion]") < 0;

			//SELECT... FROM RegistryData A0 JOIN ( ) ... WHERE A0.Valuename NOT LIKE 'HKEY_CLASSES_ROOT.%' AND A0.Valuename is null and A0.Computer_Idn = 1
			if (rowSql.IndexOf(" ORDER BY ") > 0)
				rowSql = rowSql.Substring(0, rowSql.IndexOf(" ORDER BY"));
			if (columnSql.IndexOf(" ORDER BY ") > 0)
				columnSql = columnSql.Substring(0, columnSql.IndexOf(" ORDER BY"));
			// With the cache, the row becomes a lookup by keyID. Otherwise its SELECT list is
			// replaced by the pivot column, so "SELECT A0.Name, A0.Type FROM Computer A0 WHERE x"
			// becomes "SELECT A0.Computer_Idn FROM Computer A0 WHERE x".
			if (useCache && pivotColumn.ToLower() == "computer_idn")
				rowSql = string.Format("SELECT Computer_Idn FROM MP_ComputerCache WHERE ID = {0}", keyID);
			else if (rowSql.IndexOf(" FROM ") > 0)
				rowSql = string.Format("SELECT A0.{0} {1}", pivotColumn, rowSql.Substring(rowSql.IndexOf(" FROM ")));
			
			if (this.m_sMultiCore != null && this.m_sMultiCore.Length > 0)
			{
				sResult = BuildMultiCoreSQL(columnSql, rowSql);
			}
			else
			{
				// Single database: placeholders are substituted as text. Otherwise the row is
				// joined right after "Computer A0 (nolock)", added as "A0.pivot IN (...)" to an
				// existing WHERE, added as a new WHERE when the SQL mentions A0, or joined with
				// the column SQL as two derived tables.
				if (columnSql.IndexOf("[SoftwareName]") >= 0 || columnSql.IndexOf("[GroupName]") >= 0 
					|| columnSql.IndexOf("[Tag]") >= 0 || columnSql.IndexOf("[SoftwareVersion]") >= 0)
				{
					sResult = columnSql.Replace("[SoftwareName]", rowSql).Replace("[GroupName]", groupName).Replace("[Tag]", tag)
						.Replace("[SoftwareVersion]", softwareVersion);
				}
				else if (columnSql.IndexOf("Computer A0 (nolock)") > 0)
				{
					int p = columnSql.IndexOf("Computer A0 (nolock)");
					// Example with the cache: "... FROM Computer A0 (nolock) WHERE A0.Type = 1"
					// becomes "... FROM Computer A0 (nolock) JOIN MP_ComputerCache XZX ON
					// A0.Computer_Idn = XZX.Computer_Idn AND XZX.ID = key WHERE A0.Type = 1".
					if (useCache && pivotColumn.ToLower() == "computer_idn")
						sResult = string.Format("{0} JOIN MP_ComputerCache XZX ON A0.Computer_Idn = XZX.Computer_Idn AND XZX.ID = {2} {3}", 
							columnSql.Substring(0, p + "Computer A0 (nolock)".Length), rowSql, keyID, columnSql.Substring(p + "Computer A0 (nolock)".Length));
					else
						sResult = string.Format("{1} JOIN ({2}) AS XZX ON A0.{0} = XZX.{0} {3}", pivotColumn, columnSql.Substring(0, p + "Computer A0 (nolock)".Length), rowSql,
							columnSql.Substring(p + "Computer A0 (nolock)".Length));
				}
				else if (columnSql.IndexOf(" WHERE ") > 0)
					sResult = string.Format("{1} AND (A0.{0} IN ( {2} ))", pivotColumn, columnSql, rowSql);
				else if (columnSql.IndexOf("A0") > 0)
					sResult = string.Format("{1} WHERE (A0.{0} IN ( {2} ))", pivotColumn, columnSql, rowSql);
				else
					sResult = string.Format("SELECT * FROM ({1}) A0 JOIN ({2}) AS XZX ON A0.{0} = XZX.{0}", pivotColumn, columnSql, rowSql);
			}
			// Only named-query calls at real positions are recorded, and the SQL is stored before
			// the COUNT wrapper so that the drill-down can list rows.
			if (queryName.Length > 0 && iPos >= 0 && jPos >= 0)
			{
				m_SQL.Add(iPos.ToString() + "," + jPos.ToString(), sResult);
				m_Query.Add(iPos.ToString() + "," + jPos.ToString(), queryName);
				int iConsoleUserIdn = m_db.GetConsoleUserIdnPublic();
				string sName = queryName;
				if (queryName.LastIndexOf("\\") > -1)
				{
					iConsoleUserIdn = m_db.GetConsoleUserIdn(queryName.Substring(0, queryName.LastIndexOf("\\")));
					sName = queryName.Substring(queryName.LastIndexOf("\\") + 1);
				}

				DorteRen.Database.Query2 query = m_db.GetQuery(iConsoleUserIdn, sName);
				if (query != null)
				{
					DorteRen.Database.QueryFields2[] fields = m_db.GetQueryFields(query.ID);
					if (fields != null)
					{
						string sFields = "";
						for (int j = 0; j < fields.Length; j++)
						{
							sFields += fields[j].DisplayName;
							if (j < fields.Length - 1)
								sFields += ",";
						}
						m_Columns.Add(iPos.ToString() + "," + jPos.ToString(), sFields);
					
					}
				}
			}

			// Example: a statement q becomes "SELECT COUNT(*) FROM (q) AS TEST".
			if (RetCount)
				sResult = "SELECT COUNT(*) FROM (" + sResult + ") AS TEST";
			try
			{
				if (connectionString == null || connectionString.Length == 0)
				{
					string sValue = m_db.Get_SingleValue(sResult);
					if (debugMode)
					{
						DateTime dEnd = DateTime.Now;
						TimeSpan t = dEnd - dStart;
						Response.Write(string.Format("<!-- {0} : {1} : {2} -->\r\n\r\n", this.columnName, t, sResult));
					}
					int iResult;
					try
					{
						// A result that is not an integer counts as a failure. A deadlock error is
						// retried up to five times, five seconds apart, adding up to 25 seconds;
						// other errors are returned as text and shown in the cell instead of
						// stopping the report.
						iResult = Convert.ToInt32(sValue);
						return iResult.ToString();
					}
					catch
					{
						if (m_db.LastError.IndexOf("deadlock") > -1)
						{
							for (int i = 0; i < 5; i++)
							{
								System.Threading.Thread.Sleep(5000);
								sValue = m_db.Get_SingleValue(sResult);
								if (debugMode)
								{
									DateTime dEnd = DateTime.Now;
									TimeSpan t = dEnd - dStart;
									Response.Write(string.Format("<!-- {0} : {1} : {2} -->\r\n\r\n", this.columnName, t, sResult));
								}
								try
								{
									iResult = Convert.ToInt32(sValue);
									return iResult.ToString();
								}
								catch
								{
									if (m_db.LastError.IndexOf("deadlock") < 0)
										return "Error running query after " + i.ToString() + " tries with sSQL = " + sResult +
										       ".  Error = " + m_db.LastError;
								}
							}
							return "Error running query after 5 tries with sSQL = " + sResult + ".  Error = " + m_db.LastError;
						}
						else
							return "Error running query with sSQL = " + sResult + ".  Error = " + m_db.LastError;
					}
				}
				else
				{
					try
					{
						// External connections run over ODBC with the unprotected connection
						// string and a CommandTimeout of int.MaxValue seconds; the scalar's text
						// is returned, and errors come back as text that includes the
						// connectionString argument.
						using (OdbcConnection odbcConnection =
							new OdbcConnection(QuabeRex.GetConStringUnprotect(connectionString)))
						using (OdbcCommand odbcCommand = new OdbcCommand(sResult, odbcConnection))
						{
							odbcCommand.CommandTimeout = int.MaxValue;
							odbcConnection.Open();
							string sReturn = odbcCommand.ExecuteScalar().ToString();
							return sReturn;
						}
					}
					catch (Exception ex)
					{
						return string.Format("Error running external query with connection = {0}. Error = {1}", connectionString, ex.Message);
					}
				}
			}
			catch (Exception err)
			{
				// Failures not handled above are rethrown with the statement text and end the
				// report.
				throw new Exception("CombineStatements: Error executing statement " + sResult + " " + err.Message + " " + err.StackTrace);
			}
		}

		/// <summary>
		/// Counts the rows of a named query after the SQL fragments and core rewriting are applied,
		/// caching the count under the name as passed.
		/// </summary>
		private string GetCountForQuery(string sName, int iPos, int jPos)
		{
			if (this.m_CacheQuery == null)
				this.m_CacheQuery = new NameValueCollection();
			int iConsoleUserIdn = m_db.GetConsoleUserIdnPublic();
			string sQueryName = sName;
			if (sName.LastIndexOf("\\") > -1)
			{
				iConsoleUserIdn = m_db.GetConsoleUserIdn(sName.Substring(0, sName.LastIndexOf("\\")));
				sQueryName = sName.Substring(sName.LastIndexOf("\\") + 1);
			}
			if (iConsoleUserIdn == QuabeRex.NOT_EXIST)
                throw new Exception("GetCountForQuery: Could not get user for query names = " + sName + " ");
			if (sQueryName == null || sQueryName.Length == 0)
				throw new Exception("GetCountForQuery: Could not find query " + sName + ".  Check the name to make sure it is correct and that the query exists.");

			string sSQL = m_db.GetQuerySQL(iConsoleUserIdn, sQueryName);

			// Applies ModifySQL and, when cores are named, unions the query across them.
			sSQL = BuildMultiCoreSQL(sSQL);
            
            
			// One report title gets a pointer to its release notes; other titles get the generic
			// message. Both throw.
			if (sSQL.Length == 0)
			{
				if (xmlFile.Name.ToUpper().StartsWith("CYVIVIA MONTHLY ENTERPRISE WORKSTATION SCORECARD"))
				{
					throw new Exception("<FONT COLOR=\"GREEN\">Check the release notes for instructions on how to load the queries for this report.</FONT><BR><BR><BR>");			
				}
				else
					throw new Exception("GetCountForQuery: Query name= " + sName + " does not exist or has no QuerySQL.  " +
										"<BR><BR>Please make sure the name is correct and it exists in the database.  Also, please view the properties of it manually in the console.<BR><BR>");
			}
			DorteRen.Database.Query2 query = m_db.GetQuery(iConsoleUserIdn, sQueryName);
			if (query != null)
			{
				// Drill-down data is recorded on every call, cached or not; VBS queries pass
				// -1,-1, which no grid row looks up.
				m_Query.Add(iPos.ToString() + "," + jPos.ToString(), query.Name);
				DorteRen.Database.QueryFields2[] fields = m_db.GetQueryFields(query.ID);
				if (fields != null)
				{
					string sFields = "";
					for (int j = 0; j < fields.Length; j++)
					{
						sFields += fields[j].DisplayName;
						if (j < fields.Length - 1)
							sFields += ",";
					}
					m_Columns.Add(iPos.ToString() + "," + jPos.ToString(), sFields);
				}
			}
			m_SQL.Add(iPos.ToString() + "," + jPos.ToString(), sSQL);
			if (sSQL.IndexOf(" ORDER BY ") > 0)
				sSQL = sSQL.Substring(0, sSQL.IndexOf(" ORDER BY"));
			sSQL = "SELECT COUNT(*) FROM (" + sSQL + ") AS TEST";
			try
			{
				// Only non-empty counts are cached, so an empty result is queried again on each
				// call.
				string sValue = m_CacheQuery[sName];
				if (sValue == null || sValue.Length == 0)
				{
					sValue = m_db.Get_SingleValue(sSQL);

					// add count to cache
					m_CacheQuery.Add(sName, sValue);
				}
				int iResult;
				try
				{
					iResult = Convert.ToInt32(sValue);
					return iResult.ToString();
				}
				catch
				{
					// Same deadlock retry as CombineStatements: up to five retries five seconds
					// apart, with errors returned as text.
					if (m_db.LastError.IndexOf("deadlock") > -1)
					{
						for (int i = 0; i < 5; i++)
						{
							System.Threading.Thread.Sleep(5000);
							sValue = m_db.Get_SingleValue(sSQL);
							try
							{
								iResult = Convert.ToInt32(sValue);
								return iResult.ToString();
							}
							catch
							{
								if (m_db.LastError.IndexOf("deadlock") < 0)
									return "Error running query after " + i.ToString() + " tries " + sName + " with sSQL = " + sSQL +
										   ".  Error = " + m_db.LastError;
							}
						}
						return "Error running query after 5 tries" + sName + " with sSQL = " + sSQL + ".  Error = " + m_db.LastError;
					}
					else
						return "Error running query " + sName + " with sSQL = " + sSQL + ".  Error = " + m_db.LastError;
				}
			}
			catch (Exception err)
			{
				throw new Exception("GetCountForQuery: Error executing statement " + sSQL + " " + err.Message + " " + err.StackTrace);
			}
		}

		private void BuildScopes()
		{
			// Loads every scope. With an include list, only scopes whose names match a listed
			// value in any case are kept; an empty list sets scopes to null, so a column pivot
			// adds no scope rows, and a name listed twice keeps the scope twice.
			scopes = m_db.GetScopes(QuabeRex.NOT_EXIST);
			if (m_IncNum != QuabeRex.NOT_EXIST && scopes != null && scopes.Length != 0)
			{
				IncExcSDatabase incExcDb = new IncExcSDatabase(m_db.GetConString());
				if (incExcDb != null)
				{
					incExcDb.Table = xmlFile[0].LSITable;
					incExcDb.Column = xmlFile[0].LSIColumn;
					DorteRen.Database.IncExcIDs[] included = incExcDb.GetIncluded(m_IncNum);
					if (included == null || included.Length == 0) scopes = null;
					else
					{
						System.Collections.ArrayList arr = new ArrayList();
						for (int i = 0; i < scopes.Length; i++)
						{
							for (int j = 0; j < included.Length; j++)
							{
								if (scopes[i].Name.ToUpper() == included[j].Value.ToUpper())
									arr.Add(scopes[i]);
							}
						}
						scopes = new Scope[arr.Count];
						for (int k = 0; k < arr.Count; k++)
							scopes[k] = (Scope)arr[k];
					}
				}
			}
		}

		/// <summary>
		/// Builds the scopes if needed and fetches each scope's computer list without keeping it.
		/// </summary>
		private void CheckScopes()
		{
			if (scopes == null)
				BuildScopes();
			for (int i = 0; i < scopes.Length; i++)
			{
				int id = scopes[i].ID;
				int[] comps = m_db.GetScopeComputers(id);
			}
		}

		/// <summary>
		/// Linear search: true when computerID appears in the scope's computer list.
		/// </summary>
		private bool CheckScope(int scopeID, int computerID)
		{
			bool bReturn = false;
			if (scopes == null)
				BuildScopes();
			int[] comps = m_db.GetScopeComputers(scopeID);
			for (int i = 0; i < comps.Length; i++)
			{
				if (comps[i] == computerID)
				{
					bReturn = true;
					break;
				}
			}
			return bReturn;
		}

		/// <summary>
		/// Rewrites the query once per named core and unions the copies. The local configured
		/// server and database keep the text; other cores get their tables prefixed through
		/// ReplaceTable. Only the last ORDER BY is kept, UNION drops duplicate rows across cores,
		/// and "(nolock)" hints are removed. Without cores, it returns ModifySQL alone.
		/// </summary>
		private string BuildMultiCoreSQL(string sSQLOrg)
		{
			if (this.m_sMultiCore != null && this.m_sMultiCore.Length > 0)
			{
				SingleDatabase db = m_db;
				MultiCoreDB mDB = new MultiCoreDB(ref db);
				string sSql = "";
				string[] cores = m_sMultiCore.Split(",".ToCharArray());
				if (cores != null)
				{
					for (int i = 0; i < cores.Length; i++)
					{
						DorteRen.ERP.MultiCoreEntry entry = mDB.GetMultiCoreEntry(cores[i]);
                        if (entry != null)
						{
							string t = ModifySQL(sSQLOrg);
							if (t != null && t.Length > 0)
							{

								if (entry.Server.ToUpper() == DorteRen.Database.LDMS.Server.ToUpper() && entry.Database.ToUpper() == DorteRen.Database.LDMS.DB.ToUpper())
								{
								}
								else
									t = ReplaceTable(t, entry.AddDBInfo, null);
								if (sSql.Length > 0)
								{
									if (sSql.IndexOf(" ORDER BY ") > -1)
										sSql = sSql.Substring(0, sSql.IndexOf(" ORDER BY "));
									sSql = sSql + " UNION " + t;
								}
								else
									sSql = t;
							}
						}
						if (sSql != null)
							sSql = sSql.Replace("(nolock)", "");
					}
				}
				return sSql;
			}
			else
				return ModifySQL(sSQLOrg);
		}

		/// <summary>
		/// Multi-core form of CombineStatements: each core's column SQL is restricted to its own
		/// copy of the row SQL or of the cache table, always joined on Computer_Idn whatever the
		/// pivot column.
		/// </summary>
		private string BuildMultiCoreSQL(string columnSql, string rowSql)
		{
			if (this.m_sMultiCore != null && this.m_sMultiCore.Length > 0)
			{
				SingleDatabase db = m_db;
				MultiCoreDB mDB = new MultiCoreDB(ref db);
				string sSql = "";
				// When the column SQL is not already a count, per-core results are UNIONed and
				// counted later by CombineStatements. Counts are instead added, so two cores give
				// "SELECT (c1) + (c2)".
				bool bReturnCount = columnSql.ToUpper().IndexOf("SELECT COUNT") < 0;
				string[] cores = m_sMultiCore.Split(",".ToCharArray());
				if (cores != null)
				{
					for (int i = 0; i < cores.Length; i++)
					{
						DorteRen.ERP.MultiCoreEntry entry = mDB.GetMultiCoreEntry(cores[i]);
						if (entry != null)
						{
							string t = ModifySQL(columnSql);
							string t2 = rowSql;
							string PivotCache = "MP_ComputerCache";
							if (t != null && t.Length > 0)
							{
								if (entry.Server.ToUpper() == DorteRen.Database.LDMS.Server.ToUpper() && entry.Database.ToUpper() == DorteRen.Database.LDMS.DB.ToUpper())
								{
								}
								else
								{
									t = ReplaceTable(t, entry.AddDBInfo, null);
									t2 = ReplaceTable(t2, entry.AddDBInfo, null);
									// Remote cores read their own prefixed cache table.
									PivotCache = string.Format("{0}{1}", entry.AddDBInfo, PivotCache);
								}
								if (t.IndexOf("Computer A0 (nolock)") > 0)
								{
									int p = t.IndexOf("Computer A0 (nolock)");
									if (useCache)
										t = string.Format("{0} JOIN {1} XZX ON A0.Computer_Idn = XZX.Computer_Idn AND XZX.ID = {2} {3}",
											t.Substring(0, p + "Computer A0 (nolock)".Length), PivotCache, keyID, t.Substring(p + "Computer A0 (nolock)".Length));
									else
										t = string.Format("{0} JOIN ({1}) AS XZX ON A0.Computer_Idn = XZX.Computer_Idn {2}", 
											t.Substring(0, p + "Computer A0 (nolock)".Length), t2, t.Substring(p + "Computer A0 (nolock)".Length));
								}
								else if (t.IndexOf(" WHERE ") > 0)
									t = string.Format("{0} AND (A0.Computer_Idn IN ( {1} ))", t, t2);
								else
									t = string.Format("{0} WHERE (A0.Computer_Idn IN ( {1} ))", t, t2);
								if (sSql.Length > 0)
								{
									if (sSql.IndexOf(" ORDER BY ") > -1)
										sSql = sSql.Substring(0, sSql.IndexOf(" ORDER BY "));
									sSql += string.Format("{0}{1}{2}", (bReturnCount ? " UNION " : " + ("), t, (bReturnCount == true ? "" : ")"));
								}
								else
								{
									if (bReturnCount)
										sSql = t;
									else
										sSql = string.Format("SELECT ({0})", t);
								}
							}
						}
					}
				}
				return sSql;
			}
			else
				return ModifySQL(rowSql);
		}

		/// <summary>
		/// Runs the statement on each named core, replacing "dbo." with the core's prefix and, when
		/// there is a FROM, prefixing tables through ReplaceTable. Exceptions are swallowed; the
		/// result reflects the last core whose call did not throw, or false.
		/// </summary>
		private bool ExecuteMultiCoreStatement(string statementSql)
		{
			bool bReturn = false;
			if (this.m_sMultiCore != null && this.m_sMultiCore.Length > 0)
			{
				SingleDatabase db = m_db;
				MultiCoreDB mDB = new MultiCoreDB(ref db);
				string[] cores = m_sMultiCore.Split(",".ToCharArray());
				if (cores != null)
				{
					for (int i = 0; i < cores.Length; i++)
					{
						DorteRen.ERP.MultiCoreEntry entry = mDB.GetMultiCoreEntry(cores[i]);
						if (entry != null)
						{
							if (statementSql != null && statementSql.Length > 0)
							{
								string s = statementSql;
								if (entry.Server.ToUpper() == DorteRen.Database.LDMS.Server.ToUpper() && entry.Database.ToUpper() == DorteRen.Database.LDMS.DB.ToUpper())
								{
								}
								else
								{
									if (statementSql.IndexOf(" FROM ") < 0)
										s = statementSql.Replace("dbo.", entry.AddDBInfo);
									else
										s = ReplaceTable(statementSql, entry.AddDBInfo, null).Replace("dbo.", entry.AddDBInfo);
								}
								try
								{
									bReturn = m_db.Execute_Statement(s);
								}
								catch
								{
								}
							}
						}
					}
				}
			}
			else
			{
				try
				{
					bReturn = m_db.Execute_Statement(statementSql);
				}
				catch
				{
				}
			}
			return bReturn;
		}

		/// <summary>
		/// Aliases each "NOT IN (SELECT Computer_Idn FROM T" subquery: "NOT IN (SELECT Computer_Idn
		/// FROM Patch WHERE x" becomes "NOT IN (SELECT XX.Computer_Idn FROM Patch XX WHERE x". The
		/// loop ends because the rewritten text no longer matches the marker. A table name not
		/// followed by a space makes Substring throw.
		/// </summary>
		private string FixUpNotLike(string sSQL)
		{
			int i = sSQL.IndexOf(m_sNotLikeFind);
			int last = 0;
			while (i > -1)
			{
				last = i + m_sNotLikeFind.Length;
				int j = sSQL.IndexOf(" ", last + 1);
				sSQL = sSQL.Substring(0, j) + " XX" + sSQL.Substring(j);
				last = i + "NOT IN (SELECT ".Length;
				sSQL = sSQL.Substring(0, last) + "XX." + sSQL.Substring(last);

				i = sSQL.IndexOf(m_sNotLikeFind);
			}
			return sSQL;
		}

		private string ModifySQL(string sSQL)
		{
			sSQL = FixUpNotLike(sSQL);
			// Newlines are removed from the fields themselves, so later calls see the normalised
			// fragments; carriage returns remain as line separators.
			m_sSelectAdd = m_sSelectAdd.Replace("\n", "");
			m_sFromAdd = m_sFromAdd.Replace("\n", "");
			m_sWhereAdd = m_sWhereAdd.Replace("\n", "");
			m_sOrderbyAdd = m_sOrderbyAdd.Replace("\n", "");
			m_sSelectComboAdd = m_sSelectComboAdd.Replace("\n", "");
			m_sFromComboAdd = m_sFromComboAdd.Replace("\n", "");
			m_sWhereComboAdd = m_sWhereComboAdd.Replace("\n", "");
			m_sOrderbyComboAdd = m_sOrderbyComboAdd.Replace("\n", "");

			string[] select = null;
			string[] from = null;
			string[] where = null;
			string[] orderby = null;

			// Fragment line i belongs to variant i; FROM, WHERE and ORDER BY need at least as many
			// lines as SELECT, or indexing throws. Empty fragments give one empty line, so the
			// query passes through as a single variant.
			select = m_sSelectAdd.Split("\r".ToCharArray());
			from = m_sFromAdd.Split("\r".ToCharArray());
			where = m_sWhereAdd.Split("\r".ToCharArray());
			orderby = m_sOrderbyAdd.Split("\r".ToCharArray());

			string[] sArray = new string[select.Length];

			for (int i = 0;i<select.Length;i++)
			{
				sArray[i] = sSQL;
				if (select[i].Length > 0)
				{
					// The fragment replaces the keyword, so it carries its own SELECT: "SELECT
					// DISTINCT A9.Col" applied to "SELECT A0.Name FROM ..." gives "SELECT DISTINCT
					// A9.Col, A0.Name FROM ...". Replace changes every occurrence, subqueries
					// included.
					if (sArray[i].IndexOf("SELECT DISTINCT ") > -1)
						sArray[i] = sArray[i].Replace("SELECT DISTINCT ", select[i] + ", ");
					else if (sArray[i].IndexOf("SELECT ") > -1)
						sArray[i] = sArray[i].Replace("SELECT ", select[i] + ", ");
				}
				// Likewise "FROM Extra A9" turns " FROM Computer A0" into " FROM Extra A9,
				// Computer A0".
				if (from[i].Length > 0)
					sArray[i] = sArray[i].Replace(" FROM ", " " + from[i] + ", ");
				if (where[i].Length > 0)
				{
					// The fragment's placeholder alias is renamed to the alias that m_sTableName
					// actually has in this query.
					if (m_sTableAlias.Length > 0)
					{
						string sAlias = FindAlias(sSQL, m_sTableName);
						where[i] = where[i].Replace(m_sTableAlias + ".", sAlias + ".");
					}
					// The fragment carries its WHERE: "WHERE A9.X = 1" gives " WHERE A9.X = 1 AND
					// <old conditions>"; without a WHERE it goes before ORDER BY or at the end.
					if (sArray[i].IndexOf(" WHERE ") > -1)
						sArray[i] = sArray[i].Replace(" WHERE ", " " + where[i] + " AND ");
					else if (sArray[i].IndexOf(" ORDER BY ") > -1)
						sArray[i] = sArray[i].Replace(" ORDER BY ", where[i] + " ORDER BY ");
					else
						sArray[i] += " " + where[i];
				}
				if (orderby[i].Length > 0)
				{
					// The ORDER BY fragment is put ahead of the existing sort; the last line's
					// comma-separated columns are added to m_iSortCols.
					if (sArray[i].IndexOf(" ORDER BY ") > 0)
						sArray[i] = sArray[i].Replace(" ORDER BY ", " " + orderby[i] + ", ");
					else
						sArray[i] += " " + orderby[i];
					if (i == select.Length - 1)
					{
						string[] sTest = Strings.Split(orderby[i], ",");
						m_iSortCols += sTest.Length;
					}
				}
			}
			// With several variants, each must contain ORDER BY, since its text from there is cut
			// and a missing one makes Substring throw. The parenthesised variants are UNIONed and
			// the last variant's ORDER BY applies to the union.
			if (sArray.Length > 1)
			{
				string sOrderBy = "";
				sSQL = "";
				for (int i = 0; i < sArray.Length; i++)
				{
					if (i == select.Length - 1)
						sOrderBy = sArray[i].Substring(sArray[i].IndexOf("ORDER BY"));
					sArray[i] = sArray[i].Substring(0, sArray[i].IndexOf("ORDER BY") - 1);
					sSQL = sSQL + "(" + sArray[i] + ")";
					if (i < sArray.Length - 1)
						sSQL = sSQL + " UNION ";
				}
				// Oracle gets positional sorting, one position per comma plus one, so "ORDER BY
				// A9.X, A0.Name" becomes " ORDER BY 1, 2".
				if (DorteRen.Database.LDMS.IsOracle)
				{
					if (sOrderBy != null && sOrderBy.Length > 0)
					{
						string sOrderByOracle = " ORDER BY 1";
						int c = 2;
						int p = 0;
						p = sOrderBy.IndexOf(",", p);
						while (p > -1)
						{
							sOrderByOracle = sOrderByOracle + ", " + c.ToString();
							c++;
							p = sOrderBy.IndexOf(",", p + 1);
						}
						sSQL = sSQL + " " + sOrderByOracle;
					}
				}
				else
					sSQL = sSQL + " " + sOrderBy;
			}
			else
				sSQL = sArray[0];

			return sSQL;
		}

		/// <summary>
		/// Returns the word after the first "table " occurrence, without a trailing comma, so "FROM
		/// Computer A0, Patch B1 WHERE" with "Patch" gives "B1". It returns "" when the table is
		/// not found after position 0; an alias not followed by a space makes Substring throw.
		/// </summary>
		private string FindAlias(string sSQL, string sTable)
		{
			string sFound = "";
			int i = sSQL.IndexOf(sTable + " ");
			if (i > 0)
			{
				string sThen = sSQL.Substring(i + sTable.Length + 1);
				sThen = sThen.TrimStart(" ".ToCharArray());
				i = sThen.IndexOf(" ");
				sFound = sThen.Substring(0, i).Trim();
				if (sFound.EndsWith(","))
					sFound = sFound.Substring(0, sFound.Length - 1);
			}
			return sFound;
		}
	}
}
