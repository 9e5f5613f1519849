/*
 * Reports logged activity for the DBDR product: it reads rows from MP_AddOn_Log, sums their
 * LogCount values into day, week or month buckets, and shows the totals in a DataGrid and in chart
 * plugin markup. Page_Load picks the connection string and chart style from Session, and on first
 * load LoadSessionState either fetches stored report parameters by ID or reads them from the
 * request; a scheduled request runs DisplayScheduledReport. Pressing Run goes through
 * DisplayReport, BuildSQL, GetSummaryTable, GetFlashValues, DisplayGrid and BuildFlashChart, and a
 * grid row command drills into DisplayDetails. The Session keys MP_DBDR_SQL, MP_DBDR_GROUP and
 * MP_DBDR_Filter carry the last run between postbacks and into the forms posted to the schedule
 * page.
 */
namespace SolneNix.Web 
{
	using System;
	using System.Data;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using SolneNix.Utility;
	using SolneNix.QuabeRex;
	using DorteRen.Database;
	using System.IO;
	using System.Web.UI;
	using System.Configuration;


	/// <summary>
	///		Summary description for DBDR.
	/// </summary>
	public class DBDR : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.TextBox cr;
		protected System.Web.UI.WebControls.Button btnRun;
		protected System.Web.UI.WebControls.CheckBox EnableDepart;
		protected System.Web.UI.WebControls.Button DepartOptions;
		protected System.Web.UI.WebControls.CheckBox EnableInc;
		protected System.Web.UI.WebControls.Button IncludeOptions;
		protected System.Web.UI.WebControls.Label lblDateRange;
		protected System.Web.UI.WebControls.Button btnDateOptions;
		protected System.Web.UI.HtmlControls.HtmlTableRow ShowEnableDepart;
		protected System.Web.UI.WebControls.DropDownList drReportFilter;
		protected System.Web.UI.WebControls.DropDownList drGrouping;
		protected System.Web.UI.HtmlControls.HtmlTableRow ShowEnableInc;
		protected System.Web.UI.HtmlControls.HtmlTableCell FlashChart;
		protected SolneNix.Web.DatePicker StartDate;
		protected SolneNix.Web.DatePicker EndDate;
		protected SolneNix.Web.DepartmentSelect Dept;
		protected System.Web.UI.HtmlControls.HtmlTable TopFrame;
		protected System.Web.UI.HtmlControls.HtmlTable ResultTable;
		protected System.Web.UI.HtmlControls.HtmlTableRow ShowDate;
		protected System.Web.UI.WebControls.DataGrid dgDBDR;
		protected System.Web.UI.HtmlControls.HtmlTableRow ScheduleButtons;
		protected System.Web.UI.WebControls.Button btnSchedule;
		protected System.Web.UI.WebControls.Button btnSave;
		protected System.Web.UI.WebControls.Label DeptHead;
		protected System.Web.UI.WebControls.PlaceHolder FormWrapper1;
		protected System.Web.UI.WebControls.Label IncHead;
		protected System.Web.UI.WebControls.PlaceHolder FormWrapper2;

		/// <summary>
		/// Comma-separated Count values for the chart; GetFlashValues must fill it before
		/// BuildFlashChart reads it.
		/// </summary>
		public string m_FlashValues = "";
		public string GraphVis = "true";
		public string GraphH = "400";
		public string GraphW = "550";
		/// <summary>
		/// Script lines of the form labels[i] = "range", appended by GetFlashValues and never
		/// cleared within a request.
		/// </summary>
		public string GraphLabelArray = "";
		/// <summary>
		/// Legend image names filled in Page_Load; DisplayGrid cycles through indexes 0 to 11, so
		/// the array must keep twelve entries.
		/// </summary>
		public string[] LegendKey = new string[12];
		public string GraphLinks = "";
		/// <summary>
		/// Raw Session["GraphType"] value that Page_Load maps onto Flash3D and FlashGraphType.
		/// </summary>
		public string m_GraphType = "";
		/// <summary>
		/// Suffix appended to graph_comp to form the movie file name, so an empty value selects
		/// graph_comp.swf.
		/// </summary>
		public string FlashGraphType = "";
		/// <summary>
		/// Sent to the chart as the threed value in FlashVars.
		/// </summary>
		public string Flash3D = "0";
		/// <summary>
		/// Set by LoadSessionState from the Scheduled parameter; DisplayGrid hides column 3 while
		/// it is true.
		/// </summary>
		public bool m_bScheduled = false;
		public string sOutputType = "";
		public string m_ReportTitle = "";
		protected string m_ConString = "";
		private SingleDatabase db = null;

		public DBDR()
		{
		}
		
		#region Things that Were Placed Here Automatically

		/// <summary>
		/// Handles the Load event of the Page control.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			// A connection string stored in Session wins; a null or empty one falls back to the
			// read-only string from QuabeRex.
			m_ConString = (string)Session["connectString"];
			if( m_ConString == null || m_ConString.Length == 0)
				m_ConString = QuabeRex.GetReadonlyConString;

			// A new database wrapper is made on every request, including postbacks, because page
			// instances do not persist.
			db = new SingleDatabase(m_ConString);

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

			GraphH = "400";
			GraphW = "550";
			
			// A switch on a null string goes to default, so a missing GraphType gives a flat chart
			// using graph_comp.swf. For example, "2" gives threed=1 with graph_comp2.swf, and "4"
			// gives the same movie without 3D.
			m_GraphType = (string) Session["GraphType"];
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

			//Put user code to initialize the page here
			if (!IsPostBack)
			{
				// The "All Dates" label text is the state BuildDateClause reads, so on first load
				// no date filter is applied.
				ShowDate.Visible = false;
				lblDateRange.Text = "All Dates";
				ScheduleButtons.Visible = false;

				EnableInc.Checked = false;
				EnableDepart.Checked = false;
				IncludeOptions.Enabled = false;
				DepartOptions.Enabled = false;

				// LoadSessionState can end the response for XML or CSV output, in which case the
				// StartDate default below is never set.
				LoadSessionState();
				StartDate.SetDate(DateTime.Now.Subtract(TimeSpan.FromDays(365)));
			}
			else
				FlashChart.Visible = true;
		}

		/// <summary>
		/// Decodes the value.
		/// </summary>
		/// <param name="encodedValue">The encoded value.</param>
		/// <returns></returns>
		private string DecodeValue(string encodedValue) {
			// Decodes twice, so doubly encoded text survives: "a%2520b" becomes "a%20b" after the
			// first pass and "a b" after the second.
			string s = Server.UrlDecode(encodedValue);
			s = Server.UrlDecode(s);
			return s;
		}

		/// <summary>
		/// Loads the session state.
		/// </summary>
		private void LoadSessionState()
		{
			string filename = "";
			string nGroup = "";
			string sSQL = "";
			string sScheduled = "";
			string sOutputType = "";

			GetXML();

			//See if we have passed a RunReport command to pull a report from the database
			string sReportID = "";
			int nReportID = -1;

			// Only a positive RunReport value loads a stored report. Text that Convert cannot
			// parse throws and lands on -1 in the catch.
			sReportID = Utility.Web.GetDataFromPage(this.Page, "RunReport");

			try 
			{
				nReportID = Convert.ToInt32(sReportID);
			}
			catch 
			{
				nReportID = -1;
			}

			if(nReportID > 0) 
			{
				ReportListDatabase rld = null;
				
				rld = new ReportListDatabase(m_ConString);
				ReportItem ri = rld.GetReport(nReportID);

				if(ri != null) 
				{
					// A stored report without a URL is treated as invalid; the message is written
					// and every parameter stays empty.
					if(ri.URL.Length > 0) 
					{
						// Stored values are decoded with DecodeValue, except filename, which is
						// taken as stored.
						sScheduled = DecodeValue(ri.Items["Scheduled"]);
						// The stored report can leave Scheduled blank, and the request value then
						// decides.
						if (sScheduled == null || sScheduled.Length == 0)
							sScheduled = Utility.Web.GetDataFromPage(this.Page, "Scheduled");
						nGroup = DecodeValue(ri.Items["Group"]);
						sSQL = DecodeValue(ri.Items["SQL"]);
						filename = ri.Items["filename"];
						sOutputType = DecodeValue(ri.Items["outputType"]);
					}
					else 
					{
						Response.Write("The URL is missing from the database.\r\n");
					}
				}
			}
			else 
			{
				// Without a report ID, Scheduled is read on every request, while the query
				// parameters are read only on first load.
				sScheduled = Utility.Web.GetDataFromPage(this.Page, "Scheduled");

				if(!IsPostBack) 
				{
					sSQL = Utility.Web.GetDataFromPage(this.Page, "SQL");
					nGroup = Utility.Web.GetDataFromPage(this.Page, "Group");
					sOutputType = Utility.Web.GetDataFromPage(this.Page, "OutputType");
					// Path.GetFileName keeps only the last path segment, so "dir\sub\rep" becomes
					// "rep".
					filename = Path.GetFileName(Utility.Web.GetDataFromPage(this.Page, "FileName"));
				}
			}

			m_bScheduled = false;
			
			// Comparing after ToUpper accepts "yes", "Yes" and "YES" alike.
			if(sScheduled.ToUpper()=="YES")
				m_bScheduled = true;
			else
				m_bScheduled = false;

			if (!IsPostBack && m_bScheduled) 
			{
				DisplayScheduledReport(sSQL, nGroup, sOutputType, filename);
			}
			else if (!IsPostBack) 
			{
				// A non-scheduled first load shows an empty chart frame until the user runs the
				// report.
				BuildEmptyFlashChart();
			}
		}

		/// <summary>
		/// Builds the empty flash chart.
		/// </summary>
		private void BuildEmptyFlashChart()
		{
			string sDivValues = "";

			// Only the object tag with its size is emitted, with no movie or parameters, so the
			// page keeps the chart's space empty.
			sDivValues =  "<OBJECT id=graph_comp codeBase=http://download.macromedia.com/pub/shockwave/cabs/flash/swflash.cab#version=6,0,0,0 height=" + GraphH + " width=" + GraphW + " classid=clsid:D27CDB6E-AE6D-11cf-96B8-444553540000 VIEWASTEXT>";
			sDivValues += "</OBJECT>";
			FlashChart.InnerHtml = sDivValues.ToString();
		}

		/// <summary>
		/// Builds the flash chart.
		/// </summary>
		private void BuildFlashChart() 
		{
			string sDivValues = "";

			// The chart is described twice, once as OBJECT parameters and once as an EMBED tag,
			// and both carry the same movie name, size and FlashVars. Any change to the values,
			// colours or threed setting must be made in both places.
			sDivValues =  "<OBJECT id=graph_comp codeBase=http://download.macromedia.com/pub/shockwave/cabs/flash/swflash.cab#version=6,0,0,0 height=" + GraphH + " width=" + GraphW + " classid=clsid:D27CDB6E-AE6D-11cf-96B8-444553540000 VIEWASTEXT>";
			sDivValues += "\n<PARAM NAME=\"_cx\" VALUE=\"26\">";
			sDivValues += "\n<PARAM NAME=\"_cy\" VALUE=\"26\">";
			// FlashVars passes the counts from m_FlashValues, a fixed list of twelve colours and
			// the Flash3D flag.
			sDivValues += "\n<PARAM NAME=\"FlashVars\" VALUE=\"values=" + m_FlashValues + "&colors=AA0803,DF322B,1DAB23,862DBD,1301DF,1377F3,BC5CE4,9EE7FA,33FF33,A0FA1F,FDEC06,FCAD14&threed=" + Flash3D + "\">";
			sDivValues += "\n<PARAM NAME=\"Movie\" VALUE=\"graph_comp" + FlashGraphType + ".swf\">";
			sDivValues += "\n<PARAM NAME=\"Src\" VALUE=\"graph_comp" + FlashGraphType + ".swf\">";
			sDivValues += "\n<PARAM NAME=\"WMode\" VALUE=\"Window\">";
			sDivValues += "\n<PARAM NAME=\"Play\" VALUE=\"-1\">";
			sDivValues += "\n<PARAM NAME=\"Loop\" VALUE=\"-1\">";
			sDivValues += "\n<PARAM NAME=\"Quality\" VALUE=\"High\">";
			sDivValues += "\n<PARAM NAME=\"SAlign\" VALUE=\"\">";
			sDivValues += "\n<PARAM NAME=\"Menu\" VALUE=\"-1\">";
			sDivValues += "\n<PARAM NAME=\"Base\" VALUE=\"\">";
			sDivValues += "\n<PARAM NAME=\"AllowScriptAccess\" VALUE=\"always\">";
			sDivValues += "\n<PARAM NAME=\"Scale\" VALUE=\"ShowAll\">";
			sDivValues += "\n<PARAM NAME=\"DeviceFont\" VALUE=\"0\">";
			sDivValues += "\n<PARAM NAME=\"EmbedMovie\" VALUE=\"0\">";
			sDivValues += "\n<PARAM NAME=\"BGColor\" VALUE=\"FFFFFF\">";
			sDivValues += "\n<PARAM NAME=\"SWRemote\" VALUE=\"\">";
			sDivValues += "\n<PARAM NAME=\"MovieData\" VALUE=\"\">";
			sDivValues += "\n<PARAM NAME=\"SeamlessTabbing\" VALUE=\"1\">";
			sDivValues += "\n<EMBED src=\"graph_comp" + FlashGraphType + ".swf\"   quality=high  ";
			sDivValues += "\n	     bgcolor=#FFFFFF WIDTH=\"" + GraphW + "\" HEIGHT=\"" + GraphH + "\"";
			sDivValues += "\n       NAME=\"graph_comp\" ALIGN=\"\" TYPE=\"application/x-shockwave-flash\" ";
			sDivValues += "\n       PLUGINSPAGE=\"http://www.macromedia.com/go/getflashplayer\"";
			sDivValues += "\n       FlashVars=\"values=" + m_FlashValues + "&colors=AA0803,DF322B,1DAB23,862DBD,1301DF,1377F3,BC5CE4,9EE7FA,33FF33,A0FA1F,FDEC06,FCAD14&threed=" + Flash3D +  "\">";
			sDivValues += "\n</EMBED>";
			sDivValues += "\n</OBJECT>";
			FlashChart.InnerHtml = sDivValues.ToString();
		}

		/// <summary>
		/// Gets the XML.
		/// </summary>
		private void GetXML()
		{
		}

		#region Web Form Designer generated code
		/// <summary>
		/// Handles the <see cref="E:Init"/> event.
		/// </summary>
		/// <param name="e">An <see cref="System.EventArgs"/> instance containing the event data.</param>
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.btnRun.Click += new System.EventHandler(this.btnRun_Click);
			this.btnSchedule.Click += new System.EventHandler(this.btnSchedule_Click);
			this.btnSave.Click += new System.EventHandler(this.btnSave_Click);

			this.btnDateOptions.Click += new EventHandler(this.btnDateOptions_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
		#endregion

		/// <summary>
		/// Displays the details.
		/// </summary>
		/// <param name="StartDate">The start date.</param>
		/// <param name="EndDate">The end date.</param>
		public void DisplayDetails(string StartDate, string EndDate)
		{
			// Detail views are not schedulable, so the schedule and save buttons are hidden.
			ScheduleButtons.Visible = false;

			// The module filter comes from Session["MP_DBDR_Filter"], which DisplayReport stored,
			// not from the current drop-down.
			string SQL = this.BuildDetailsSQL(StartDate, EndDate);
			DataTable dt = ((QuabeRex)db).Get_TableValues(SQL);
			// Each log row becomes one grid row, so there is no grouping here.
			DataTable dtResult = this.GetDetailsTable(dt);

			// m_FlashValues must be set before BuildFlashChart, which reads the field.
			m_FlashValues = GetFlashValues(dtResult);

			this.DisplayGrid(dtResult, "Details");
			this.BuildFlashChart();
		}

		/// <summary>
		/// Displays the report.
		/// </summary>
		public void DisplayReport()
		{	
			ScheduleButtons.Visible = true;

			string SQL = this.BuildSQL();
			// The SQL and grouping are kept in Session so that BuildPostVals can hand them to the
			// schedule page later.
			Session["MP_DBDR_SQL"] = SQL;
			Session["MP_DBDR_GROUP"]  = drGrouping.SelectedValue.ToString();
			m_ReportTitle = drReportFilter.SelectedValue.ToString();

			DataTable dt = ((QuabeRex)db).Get_TableValues(SQL);

			if(dt == null || dt.Rows.Count == 0) 
			{
				BuildEmptyFlashChart();
				// The message is placed in front of the empty frame that BuildEmptyFlashChart just
				// wrote.
				FlashChart.InnerHtml = "<span class=fail>There was no data returned by the query.</span>" + FlashChart.InnerHtml;
				dgDBDR.Visible = false;
			}
			else 
			{
				DataTable dtResult = GetSummaryTable(dt);

				m_FlashValues = GetFlashValues(dtResult);

				this.DisplayGrid(dtResult, "Summary");
				this.BuildFlashChart();

				// The filter is saved only when rows came back, so a later drill-down uses the
				// last run that returned data.
				Session["MP_DBDR_Filter"] = drReportFilter.SelectedValue.ToString();
			}
		}

		/// <summary>
		/// Displays the scheduled report.
		/// </summary>
		/// <param name="sSQL">The s SQL.</param>
		/// <param name="sGroup">The s group.</param>
		/// <param name="sOutputType">Type of the s output.</param>
		/// <param name="sFileName">Name of the s file.</param>
		public void DisplayScheduledReport(string sSQL, string sGroup, string sOutputType, string sFileName) 
		{
			string sPath = "";
			string sURL = "";

			

			//	If there is an application setting in the web config called ReportFileLocation this will be used to write the XML/CSV files 
			//	generated by the scheduled report. 
			
			//  If there is no setting we attempt to figure it out based on the location of this file.
			//	The \files must be there for the report to save the XML,CSV
			
			//	In the web.config is a setting called ReportURLLocation that will be used to build the HTML output to link to a
			//	CSV or XML file that is generated.  If ReportURLLocation is not in the web.config it will also build o valid URL.


			if(ConfigurationManager.AppSettings["ReportUrlLocation"] != null)
				sURL = ConfigurationManager.AppSettings["ReportUrlLocation"];
			else
			{
				// The files folder is derived from the page address. For example,
				// .../app/DBDR.aspx?RunReport=5 loses its query and then everything after the last
				// slash, giving .../app/files/.
				sURL = this.Request.Url.AbsoluteUri;
				if (sURL.IndexOf("?") >= 0)
					sURL = sURL.Substring(0, sURL.IndexOf("?"));

				if (sURL.IndexOf("/") >= 0)
					sURL = sURL.Substring(0, sURL.LastIndexOf("/"));

				sURL += "/files/";
			}
			
			if(ConfigurationManager.AppSettings["ReportFileLocation"] != null)
				sPath = ConfigurationManager.AppSettings["ReportFileLocation"];

			// Without a ReportFileLocation setting, the files folder under the application is
			// used, with a trailing backslash so that the file name can be appended directly.
			if (sPath == null || sPath.Length == 0)
				sPath = Server.MapPath("files") + @"\";

			ScheduleButtons.Visible = false;
			// The parameter area is hidden because a scheduled run takes its query from the stored
			// or posted SQL.
			TopFrame.Visible = false;

			DataTable dt = ((QuabeRex)db).Get_TableValues(sSQL);
			
			if(dt == null || dt.Rows.Count == 0) 
			{
				FlashChart.InnerHtml = "<span class=fail>There was no data returned by the query.</span>";
				dgDBDR.Visible = false;
			}
			else 
			{
				DataTable dtResult = this.GetSummaryTable(dt);

				m_FlashValues = this.GetFlashValues(dtResult);

				this.DisplayGrid(dtResult, "Summary");

				this.BuildFlashChart();

				Session["MP_DBDR_Filter"] = this.drReportFilter.SelectedValue.ToString();
			}

			// An empty table still reaches the export below, so an XML or CSV file is written with
			// no data rows.
			if (dt == null) return;
			if(sOutputType == "XML") 
			{
				DataSet ds = new DataSet();
				// The summary is rebuilt here instead of reusing the displayed table, which is
				// local to the branch above.
				DataTable dtResult = this.GetSummaryTable(dt);
				ds.Tables.Add(dtResult);

				// For example, a sFileName of "rep" writes rep.XML into sPath.
				string sFilePath = sPath + sFileName + ".XML";
				StreamWriter sw = new StreamWriter(sFilePath);
				
				ds.WriteXml(sw);
				
				sw.Close();

				Response.Write("<HTML>\r\n" +
					"<style type=\"text/css\">body				{font-family: Verdana, Arial; font-size:10pt; margin-left:10; margin-top:0}\r\n" +
					".success			{color:green; font-weight:bold; font-size:10pt}\r\n" +
					".fail				{color:red; font-weight:bold; font-size:10pt}\r\n" +
					"</style>\r\n" +
					"<BODY>\r\n" +
					"Get the <a href=\"" + sURL + Server.HtmlEncode(sFileName) + ".XML\">XML file</a>" +
					"</BODY></HTML>");

				// Response.End stops the page, so the client gets only the link page and not the
				// grid or chart. Output types other than XML and CSV skip both branches and render
				// the normal page.
				Response.End();
			}
			else if(sOutputType == "CSV") 
			{
				string sFilePath = sPath + sFileName + ".CSV";
				StreamWriter sw = new StreamWriter(sFilePath);
				string sLine = "";

				DataTable dt2 = GetSummaryTable(dt);

				// The header row joins the column names with commas and no trailing comma, giving
				// TimeRange,Count,EndRange.
				for(int i=0; i < dt2.Columns.Count; i++) 
				{
					if (i < dt2.Columns.Count-1)
						sLine += dt2.Columns[i].ColumnName + ",";
					else
						sLine += dt2.Columns[i].ColumnName;
				}
				
				sw.WriteLine(sLine);

				sLine = "";
				// Each row joins its values the same way, and sLine is reset after every line so
				// that rows do not run together.
				for(int i=0;i<dt2.Rows.Count;i++) 
				{
					for(int j=0;j<dt2.Columns.Count;j++) 
					{
						if(j<dt2.Columns.Count-1)
							sLine += dt2.Rows[i][j].ToString() + ",";
						else
							sLine += dt2.Rows[i][j].ToString();
					}
					sw.WriteLine(sLine);
					sLine = "";
				}

				sw.Close();
				
				Response.Write("<HTML>\r\n" +
					"<style type=\"text/css\">body				{font-family: Verdana, Arial; font-size:10pt; margin-left:10; margin-top:0}\r\n" +
					".success			{color:green; font-weight:bold; font-size:10pt}\r\n" +
					".fail				{color:red; font-weight:bold; font-size:10pt}\r\n" +
					"</style>\r\n" +
					"<BODY>\r\n" +
					"Get the <a href=\"" + sURL + Server.HtmlEncode(sFileName) + ".csv\">CSV file</a>" +
					"</BODY></HTML>");

				Response.End();
			}
		}
		#region Build Report Functions

		/// <summary>
		/// Builds the SQL.
		/// </summary>
		/// <returns></returns>
		private string BuildSQL() 
		{			
			// For example, module "Import" with All Dates gives SELECT * FROM MP_AddOn_Log WHERE
			// MP_AddOn_Log.Product = 'DBDR' AND MP_AddOn_Log.Module = 'Import' ORDER BY
			// MP_AddOn_Log.EntryDate. The ordering by EntryDate is required because
			// GetSummaryTable merges only adjacent rows.
			string sSQL = "SELECT * FROM MP_AddOn_Log";
			// Single quotes in the module value are doubled so that it stays inside the SQL string
			// literal.
			string sClause1 = " WHERE MP_AddOn_Log.Product = 'DBDR' AND MP_AddOn_Log.Module = '" + drReportFilter.SelectedValue.ToString().Replace("'", "''") + "' ";
			string sClause2 = this.BuildDateClause();

			sSQL += sClause1 + sClause2 + " ORDER BY MP_AddOn_Log.EntryDate";
			return sSQL;
		}

		/// <summary>
		/// Builds the details SQL.
		/// </summary>
		/// <param name="StartDate">The start date.</param>
		/// <param name="EndDate">The end date.</param>
		/// <returns></returns>
		private string BuildDetailsSQL(string StartDate, string EndDate)
		{
			try 
			{
				string sSQL = "SELECT * FROM MP_AddOn_Log";
				// The start date is parsed and reformatted with ToShortDateString. The end date is
				// inserted as it was passed, with only its quotes doubled.
				DateTime tempStartDate = Convert.ToDateTime(StartDate);

				string sClause1 = " WHERE MP_AddOn_Log.Product = 'DBDR' AND MP_AddOn_Log.Module = '" + Convert.ToString(Session["MP_DBDR_Filter"]).Replace("'", "''") + "' ";
				string sClause2 = "  AND (((MP_AddOn_Log.EntryDate) Between '" + tempStartDate.ToShortDateString() + "' And '" + EndDate.Replace("'", "''") + "'))";

				sSQL += sClause1 + sClause2 + " ORDER BY MP_AddOn_Log.EntryDate";
				return sSQL;
			}
			catch 
			{
				// Any failure, such as an unparsable start date or a null end date, is replaced by
				// an exception naming both inputs, and the original exception is dropped.
				throw new Exception("Start Date = " + StartDate + " endDate = " + EndDate);
			}
		}

		/// <summary>
		/// Builds the date clause.
		/// </summary>
		/// <returns></returns>
		private string BuildDateClause() 
		{
			// The label text serves as the toggle state that btnDateOptions_Click flips.
			if(lblDateRange.Text == "All Dates")
				return "";

			string sSDate = this.StartDate.Month.ToString();
			string sEDate = this.EndDate.Month.ToString();

			string sSDay = this.StartDate.Day.ToString();
			string sEDay = this.EndDate.Day.ToString();

			string sSYear = this.StartDate.Year.ToString();
			string sEYear = this.EndDate.Year.ToString();

			// The parts are joined without padding, so month 3 and day 5 give "3/5/" followed by
			// the year.
			string sStart = sSDate + "/" + sSDay + "/" + sSYear;
			string sEnd = sEDate + "/" + sEDay + "/" + sEYear;

			return "  AND (((MP_AddOn_Log.EntryDate) Between '" + sStart.ToString() + "' And '" + sEnd.ToString() + "'))";
		}
		#endregion
		#region Display Functions

		private void DisplayGrid(DataTable dt, string sView)
		{
			string sTBL = "";
			DataTable dtTemp = new DataTable();
			// The grid is bound to a copy, so adding legend markup never changes the caller's
			// table, whose plain text GetFlashValues has already used for labels.
			dtTemp = dt.Copy();
			int nCount = 0;

			for(int i=0; i<dtTemp.Rows.Count; i++) 
			{
				// The range text is wrapped in a legend image table. dgDBDR_ItemCommand parses
				// this exact markup back out, so the two must change together.
				sTBL = "<table><tr><td><img src=\"img/" + LegendKey[nCount] + "\">&nbsp;</td><td>" + dtTemp.Rows[i]["TimeRange"].ToString() + "</td></tr></table>";
				dtTemp.Rows[i]["TimeRange"] = sTBL;
				nCount++;

				// The counter wraps after index 11, so row 13 reuses the first legend image.
				if(nCount > 11) 
					nCount = 0;
			}

			dgDBDR.Visible = true; 
			// Columns[0] and Columns[3] are addressed by position. A summary shows column 3 and
			// names the grouping in the header, while details hide it.
			if(sView == "Summary")
			{ 
				dgDBDR.Columns[0].HeaderText = "Time Range (" + drGrouping.SelectedValue.ToString() + ")"; 
				dgDBDR.Columns[3].Visible = true; 
			}
			else
			{ 
				dgDBDR.Columns[0].HeaderText = "Date";
				dgDBDR.Columns[3].Visible = false; 
			}

			// Scheduled output hides column 3 regardless of the view.
			if(m_bScheduled)
				dgDBDR.Columns[3].Visible = false;

			dgDBDR.DataSource = dtTemp;
			dgDBDR.DataBind();
		}

		/// <summary>
		/// Gets the flash values.
		/// </summary>
		/// <param name="dt">The dt.</param>
		/// <returns></returns>
		private string GetFlashValues(DataTable dt)
		{
			string sTemp = "";
			// Counts 4, 7 and 2 produce "4,7,2", with no comma after the last value.
			for(int i=0; i<dt.Rows.Count; i++) 
			{
				if(i!=dt.Rows.Count-1)
					sTemp += dt.Rows[i]["Count"].ToString() + ",";
				else
					sTemp += dt.Rows[i]["Count"].ToString();

				// The label index follows the row index, and the TimeRange text is inserted
				// without escaping.
				GraphLabelArray += "labels[" + i.ToString() + "] = \"" + dt.Rows[i]["TimeRange"]?.ToString() + "\";\n";
			}

			return sTemp;
		}

		/// <summary>
		/// Gets the details table.
		/// </summary>
		/// <param name="dt">The dt.</param>
		/// <returns></returns>
		private DataTable GetDetailsTable(DataTable dt) 
		{
			// The columns match GetSummaryTable, so DisplayGrid and GetFlashValues accept either
			// table. EndRange stays empty, and a null input yields an empty table.
			DataTable dt2 = new DataTable();

			dt2.Columns.Add("TimeRange");
			dt2.Columns.Add("Count");
			dt2.Columns.Add("EndRange");
			
			if(dt != null) 
			{
				for(int i = 0; i < dt.Rows.Count; i++) 
				{
					DataRow dr = dt2.NewRow();
					dr["TimeRange"] = dt.Rows[i]["EntryDate"].ToString();
					dr["Count"] = dt.Rows[i]["LogCount"].ToString();
					dr["EndRange"] = "";
					dt2.Rows.Add(dr);
				}
			}
			
			return dt2;
		}

		/// <summary>
		/// Gets the summary table.
		/// </summary>
		/// <param name="dt">The dt.</param>
		/// <returns></returns>
		private DataTable GetSummaryTable(DataTable dt) 
		{
			string sGroup = drGrouping.SelectedValue.ToString();
			DataTable dtNew = new DataTable();
			dtNew.Columns.Add("TimeRange");
			dtNew.Columns.Add("Count");
			dtNew.Columns.Add("EndRange");

			string sRange = "";
			string sEndRange = "";
			int nCount = 0;
			string sOldRange = "";
			string sOldEnd = "";

			// Adjacent rows that map to the same range are summed, and a row is emitted when the
			// range changes and again after the last row. With DAY grouping, rows d1 (LogCount 2),
			// d1 (3) and d2 (1) become (d1, 5) and (d2, 1). An empty input yields no rows.
			for(int i=0; i<dt.Rows.Count; i++) 
			{
				DateTime dtDate = Convert.ToDateTime(dt.Rows[i]["EntryDate"]);
				sRange = GetTimeRange(dtDate, sGroup, out sEndRange);

				// The sOldRange != "" test skips the first row. If the grouping is not DAY, WEEK
				// or MONTH, every range is "", nothing is emitted mid-loop, and one row with an
				// empty range holds the total.
				if(sOldRange != "" && sOldRange != sRange) 
				{
					DataRow newRow = dtNew.NewRow();
					newRow["TimeRange"] = sOldRange;
					newRow["Count"] = nCount;
					newRow["EndRange"] = sOldEnd;
					dtNew.Rows.Add(newRow);
					nCount = 0;
				}

				sOldRange = sRange;
				sOldEnd = sEndRange;
				nCount += Convert.ToInt32(dt.Rows[i]["LogCount"]);

				// The final bucket is written here because no later row triggers the change test.
				if(i == dt.Rows.Count-1) {
					DataRow newRow = dtNew.NewRow();
					newRow["TimeRange"] = sOldRange;
					newRow["Count"] = nCount;
					newRow["EndRange"] = sOldEnd;
					dtNew.Rows.Add(newRow);
				}
			}

			return dtNew;
		}

		/// <summary>
		/// Gets the time range.
		/// </summary>
		/// <param name="dtDate">The dt date.</param>
		/// <param name="sGroup">The s group.</param>
		/// <param name="sEndRange">The s end range.</param>
		/// <returns></returns>
		private string GetTimeRange(DateTime dtDate, string sGroup, out string sEndRange) 
		{
			string[] sWeek = new string[7];
			sWeek[0] = "Sunday";
			sWeek[1] = "Monday";
			sWeek[2] = "Tuesday";
			sWeek[3] = "Wednesday";
			sWeek[4] = "Thursday";
			sWeek[5] = "Friday";
			sWeek[6] = "Saturday";
			string sTimeRange="";
			DateTime dt;
			string dow;

			sEndRange = "";

			// DAY ranges run from the date to the next day, both as MM/dd/yyyy.
			if(sGroup == "DAY")	
			{
				sTimeRange = dtDate.ToString("MM/dd/yyyy");
				dt = dtDate.AddDays(1);
				sEndRange = dt.ToString("MM/dd/yyyy");
			}

			if(sGroup == "MONTH")
			{
				sTimeRange = dtDate.ToString("MM/yyyy");
				// MONTH labels are MM/yyyy and end on the first of the next month. AddMonths rolls
				// month 12 over into month 1 of the next year.
				dt = new DateTime(dtDate.Year, dtDate.Month, 1).AddMonths(1);
				sEndRange = dt.ToString("MM/dd/yyyy");
			}

			if(sGroup == "WEEK")
			{
				// DayOfWeek.ToString gives the English enum name, so its position in sWeek is the
				// number of days back to Sunday. A Wednesday has index 3 and steps back three
				// days, and the range ends seven days after that Sunday.
				dow = dtDate.DayOfWeek.ToString();

				for(int i=0;i<7;i++) 
				{
					if(dow == sWeek[i]) 
					{
						dt = dtDate.AddDays(-(i));
						sTimeRange = dt.ToString("MM/dd/yyyy");
						dt = dt.AddDays(7);
						sEndRange = dt.ToString("MM/dd/yyyy");
					}
				}
			}
			return sTimeRange;
		}
		#endregion
		#region Event Handlers

		/// <summary>
		/// Handles the Click event of the btnDateOptions control.
		/// </summary>
		/// <param name="sender">Event Sender</param>
		/// <param name="e">The <see cref="E:System.EventArgs"/> instance containing the event data.</param>
		private void btnDateOptions_Click(object sender, System.EventArgs e)
		{	
			// Only the label and the visibility of the date row change here; the next Run reads
			// the label through BuildDateClause.
			if(lblDateRange.Text == "All Dates") 
			{
				lblDateRange.Text = "Use Selected Range";
				ShowDate.Visible = true;
			}
			else 
			{
				lblDateRange.Text = "All Dates";
				ShowDate.Visible = false;
			}
		}

		/// <summary>
		/// Handles the Click event of the btnRun control.
		/// </summary>
		/// <param name="sender">Event Sender</param>
		/// <param name="e">The <see cref="E:System.EventArgs"/> instance containing the event data.</param>
		private void btnRun_Click(object sender, System.EventArgs e)
		{	
			DisplayReport();
		}

		/// <summary>
		/// Event handler for Item Command
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public void dgDBDR_ItemCommand(object sender, DataGridCommandEventArgs e) {
			
			string sRangeStart;
			string sRangeEnd;
			
			sRangeStart = e.Item.Cells[0].Text;
			// Cell 0 holds the legend markup from DisplayGrid. The text after "</td><td>" (nine
			// characters, hence +9) up to the next "</td>" is the plain range.
			sRangeStart = sRangeStart.Substring(sRangeStart.IndexOf("</td><td>")+9);
			sRangeStart = sRangeStart.Substring(0,sRangeStart.IndexOf("</td>"));
			
			// Cell 2 is the EndRange column, which BuildDetailsSQL uses as the upper bound of its
			// Between clause.
			sRangeEnd = e.Item.Cells[2].Text;
			
			DisplayDetails(sRangeStart, sRangeEnd);
		}

		/// <summary>
		/// Handles the Click event of the btnSchedule control.
		/// </summary>
		/// <param name="sender">Event Sender</param> 
		/// <param name="e">The <see cref="E:System.EventArgs"/> instance containing the event data.</param>
		private void btnSchedule_Click(object sender, System.EventArgs e) 
		{	
			string URL;
			URL = "mp_Report_Schedule.aspx";

			// Writes a page whose script immediately posts a hidden form to the schedule page in a
			// new window, with Operation set to Schedule.
			Response.Write("<HTML><BODY>" +
				"<form name=xfer id=xfer method=post action=" + URL + " target=\"_blank\">" +
				"<input type=hidden name=Operation value=\"Schedule\">" + 
				BuildPostVals() + 
				"</form>" +
				"<script>xfer.submit();</script>" +
				"</BODY></HTML>");
			
			// Ending the response keeps the normal page markup from following the form.
			Response.End();
		}

		/// <summary>
		/// Handles the Click event of the btnSave control.
		/// </summary>
		/// <param name="sender">Event Sender</param>
		/// <param name="e">The <see cref="E:System.EventArgs"/> instance containing the event data.</param>
		private void btnSave_Click(object sender, System.EventArgs e) 
		{
			string URL = "MP_Report_Schedule.aspx";

			// Same hand-off as btnSchedule_Click, but with Operation set to Save.
			Response.Write("<HTML><BODY>" + 
				"<form name=xfer id=xfer method=post action=" + URL + " target=\"_blank\">" + 
				"<input type=hidden name=Operation value=\"Save\">" + 
				BuildPostVals() + 
				"</form>" +
				"<script>xfer.submit();</script>" +
				"</BODY></HTML>");

			Response.End();
		}

		/// <summary>
		/// Builds the post vals.
		/// </summary>
		/// <returns></returns>
		private string BuildPostVals() 
		{
			// The query string is cut off before the page address is passed as URL, though only
			// when "?" is not the first character.
			string sURL = this.Page.Request.Url.AbsoluteUri.ToString();

			if(sURL.IndexOf("?") > 0)
				sURL = sURL.Substring(0, sURL.IndexOf("?"));

			// SQL and Group come from Session values set by DisplayReport, so they are empty if
			// Run has not been pressed in this session.
			string vals = "<input type=hidden name=filename value=\"DBDR\">" +
				"<input type=hidden name=cr value=\"DBDR\">" +
				"<input type=hidden name=outputType value=\"HTML\">" +
				"<input type=hidden name=SQL value=\"" + (string)Session["MP_DBDR_SQL"] + "\">" +
				"<input type=hidden name=Group value=\"" + (string)Session["MP_DBDR_GROUP"] + "\">" +
				"<input type=hidden name=URL value=\"" + sURL + "\">" + 
				"<input type=hidden name=ReportType value=\"1\">";

			return vals;
		}
		#endregion
	}
}
