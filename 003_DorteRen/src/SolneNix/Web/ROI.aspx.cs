/*
 * Computes a return-on-investment report for deployed packages and scripts. MP_ROI is first seeded
 * with one row per task configuration or package, and users edit the per-item create and install
 * times in DataGrid1. A grouped query over task machine results is then folded into per-package
 * rows, or per-package-and-department rows, in DataGrid2, with success, fail and off counts,
 * percentages, and hours and money saved. Page_Load opens two database handles and calls
 * LoadSessionState, which loads the report definition (hourly rate, filter setup) and, for a
 * scheduled run, replays a saved SQL statement and can write an XML or CSV file. BuildSQL
 * assembles the query from date, include and department clauses, and GetSummaryTable sets the
 * total fields that the summary cells and DoTotals footer read afterwards. Session keys carry the
 * detail-view flag, filters, department headers and the last SQL across postbacks and into the
 * schedule and save form.
 */
namespace SolneNix.Web
{
    using DorteRen.Database;
    using SolneNix.QuabeRex;
    using SolneNix.Utility;
    using DorteRen.Utility;
    using System;
    using System.Configuration;
    using System.Data;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;
    using System.Xml;

    public class ROI : Page
    {
		/// <summary>
		/// Running totals filled by GetSummaryTable and read afterwards by the summary cells and
		/// the DoTotals footer. Each GetSummaryTable call resets the install, package-time and
		/// saved totals and the counts, but the percent fields are only reassigned when the overall
		/// attempted total is non-zero.
		/// </summary>
		public decimal decTotalInstall = 0;
		public decimal decTotPackageTime = 0;
		public decimal decTotSaved = 0;
		public decimal decTotSuccPercent = 0;
		public decimal decTotFailPercent = 0;
		public decimal decTotOffPercent = 0;
		public decimal decTotSuccRate = 0;
		/// <summary>
		/// Comma-separated department column labels, set by GetDeptClause or restored from a saved
		/// report; entry i pairs with arDeptGroup[i] in GetSummaryTable.
		/// </summary>
		public string sDeptHeaders = "";
		/// <summary>
		/// Department ORDER BY text returned through GetDeptClause; BuildSQL uses it only in detail
		/// view when the caller passes an empty order.
		/// </summary>
		public string sDeptOrder = "";
		public bool bDetailView = false;
		public string sOutputType = "";
		public string sFileName = "";
		public int iTotSucc = 0;
  		public int iTotFail = 0;
		public int iTotOff = 0;
		public int iTotTotal = 0;
		/// <summary>
		/// Hourly rate from the report definition; hours saved are multiplied by it to get money
		/// saved.
		/// </summary>
		public decimal HrRate = 0;
		/// <summary>
		/// Column aliases of the department select fields, in the same order as sDeptHeaders;
		/// GetSummaryTable reads row values and builds sort expressions by these names.
		/// </summary>
		public string[] arDeptGroup = new string[] {};

		/// <summary>
		/// Report definition; GetXML loads it and only entry 0 is read.
		/// </summary>
		private SolneNix.Utility.XMLReport xmlFile = new SolneNix.Utility.XMLReport();
		/// <summary>
		/// db is used for MP_ROI inserts and updates and for the schema Version check; readOnlyDb
		/// runs every report query on the read-only connection string.
		/// </summary>
		private DorteRen.Database.SingleDatabase db = null;
		private DorteRen.Database.SingleDatabase readOnlyDb = null;
		private string m_ConString = "";

        protected DataGrid DataGrid1;
        protected Button btnGo;
        protected Button IncludeOptions;
        protected CheckBox EnableInc;
        protected Button DepartOptions;
        protected CheckBox EnableDepart;
        protected HtmlTableRow ShowEnableDepart;
        protected HtmlTableRow ShowEnableInc;
        protected HtmlTableCell TotCount;
        protected HtmlTableCell TotHours;
        protected HtmlTableCell HourlyRate;
        protected HtmlTableCell TotalSavings;
        protected HtmlTable SummaryTable;
        protected HtmlTable TopFrame;
        protected HtmlTable DGTable;
        protected HtmlTableCell IncludeFilters;
        protected HtmlTableCell DeptFilters;
        protected DatePicker StartDate;
        protected DatePicker EndDate;
        protected HtmlTableRow ShowDate;
        protected Button btnDateOptions;
        protected Label lblDateRange;
        protected Button btnRun;
        protected PlaceHolder FormWrapper2;
        protected SelectQuery SelQuery;
        protected HtmlGenericControl PageTitle;
        protected IncludeExclude InEx;
        protected DepartmentSelect Dept;
        protected TextBox cr;
        protected Label IncHead;
        protected DataGrid DataGrid2;
        protected PlaceHolder FormWrapper1;
        protected Label DeptHead;
        protected HtmlTableRow DG1;
        protected HtmlTableRow DG2;
        protected Label Label7;
        protected TextBox txtTotalCount;
        protected Label Label8;
        protected TextBox txtTotHours;
        protected Label Label9;
        protected TextBox txtHourlyRate;
        protected Label Label10;
        protected TextBox txtTotalSavings;
        protected Button btnDetail;
        protected Button btnSchedule;
        protected Button btnSave;

        /// <summary>
        /// Both handles must exist before LoadSessionState, because a scheduled run queries
        /// readOnlyDb from inside it.
        /// </summary>
        private void Page_Load(object sender, EventArgs e)
        {

                m_ConString = QuabeRex.GetReadonlyConString;
                db = new DorteRen.Database.SingleDatabase(DorteRen.Database.LDMS.ConnectionString);
                readOnlyDb = new DorteRen.Database.SingleDatabase(m_ConString);
                // Runs on every request, postbacks included, so the report definition is reloaded
                // each time; GetXML inside it throws when no cr value was passed.
                LoadSessionState();
                if (!IsPostBack)
                {
                    ShowDate.Visible = false;
                    lblDateRange.Text = "All Dates";
                    DG2.Visible = false;
                    DG1.Height = "0";
                    DG2.Height = "0";
                    DG1.Visible = false;
                    FormWrapper1.Visible = false;
                    FormWrapper2.Visible = false;
                    EnableInc.Checked = false;
                    EnableDepart.Checked = false;
                    IncludeOptions.Enabled = false;
                    DepartOptions.Enabled = false;
                    // MP_ROI is seeded on each first visit so new scripts and packages appear in
                    // the time grid with zero times.
                    Add_Scripts_2_DB();
                }

        }

        /// <summary>
        /// Each INSERT ... SELECT adds only names that are not yet present, so repeat calls add
        /// nothing for existing entries. Script task configurations go in with PkgType 1 and
        /// packages with PkgType 2, both with zero create and install times.
        /// </summary>
        private void Add_Scripts_2_DB()
        {
            // The LEFT JOIN with the IS NULL test keeps only configuration names that have no
            // MP_ROI row of any type.
            string sSQL = "INSERT INTO MP_ROI ( CFG_NAME, TIME2CREATE, TIME2INSTALL, PkgType ) SELECT LD_TASK_CONFIG.CFG_NAME, \'0\', \'0\', \'1\' FROM (LD_SCHEDULE_EXE INNER JOIN LD_TASK_CONFIG ON LD_SCHEDULE_EXE.LD_SCHEDULE_EXE_IDN = LD_TASK_CONFIG.LD_SCHEDULE_EXE_IDN) LEFT JOIN MP_ROI ON LD_TASK_CONFIG.CFG_NAME = MP_ROI.CFG_NAME WHERE ((LD_SCHEDULE_EXE.EXE_NAME = \'Execute INI Script\') AND ((MP_ROI.CFG_NAME) Is Null));";
            db.Execute_Statement(sSQL);

            // This duplicate check looks only at PkgType 2 rows, so a package can share a name
            // with an existing PkgType 1 entry.
            sSQL = "INSERT INTO MP_ROI ( CFG_NAME, TIME2CREATE, TIME2INSTALL, PkgType ) SELECT NAME, \'0\', \'0\', 2 FROM PACKAGE WHERE NAME NOT IN (SELECT CFG_NAME FROM MP_ROI WHERE PkgType = 2)";
            db.Execute_Statement(sSQL);

        }

        /// <summary>
        /// Resolves cr from the query string first, then the posted form; an empty value throws
        /// ArgumentException. A numeric cr is read as a report definition ID from the report store.
        /// Any failure in that path (non-numeric text, a missing report, bad XML) falls back to
        /// loading cr + ".xml" from the site folder. For example, cr "12" loads stored definition
        /// 12, while cr "roi" makes ToInt32 throw and loads roi.xml instead.
        /// </summary>
        private void GetXML()
        {
            string sXMLPath="";

            if (Request.QueryString["cr"] == null)
            {
                if (Request.Form["cr"] == null)
                {
                    // they didn't pass in a value
                }
                else
                {
                    sXMLPath = Request.Form["cr"].ToString();
                }
            }
            else
            {
                sXMLPath = Request.QueryString["cr"].ToString();
            }
            // Stored in the cr text box before validation so BuildPostVals can pass the same value
            // to the schedule page.
            cr.Text = sXMLPath;
            if (sXMLPath.Length == 0)
            {
                throw new ArgumentException("The cr value must be set");
            }

            try
            {
                // A session connection string takes precedence; when it is absent or empty the
                // read-only string is used.
                string sConStr = (string) Session["connectString"];
                if (sConStr == null || sConStr.Length == 0) sConStr=QuabeRex.GetReadonlyConString;

                int iReportDefnID = System.Convert.ToInt32(sXMLPath);
                DorteRen.Database.ReportSDatabase rsdb = new ReportSDatabase(sConStr);
                DorteRen.Database.ReportSItem rItem = rsdb.GetReport(iReportDefnID);
                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                doc.LoadXml(rItem.ReportText);
                System.Xml.XmlNodeReader reader = new System.Xml.XmlNodeReader(doc.DocumentElement);
                this.xmlFile.Load(reader);
            }
            catch
            {
                sXMLPath = Server.MapPath(sXMLPath + ".xml");
                this.xmlFile.Load(sXMLPath);
            }
            finally
            {
                // Runs after either branch; an empty definition is an error even when no exception
                // occurred, and its ArgumentException replaces an exception still pending from the
                // fallback load.
                if (this.xmlFile.Count == 0 ) throw new ArgumentException("File " + sXMLPath + ".xml does not contain a valid report.");
            }


        }

        /// <summary>
        /// Decodes two URL-encoding layers; for example "%2520" becomes "%20" and then a space.
        /// Used only for values read from a saved report item.
        /// </summary>
        private string DecodeValue(  string encodedValue )
        {
            string decoded = Server.UrlDecode( encodedValue );
            decoded = Server.UrlDecode(decoded);
            return decoded;
        }

        /// <summary>
        /// Chooses where the report settings come from. A positive RunReport value loads a saved
        /// report item and decodes its fields; otherwise settings come from page fields, with all
        /// but Scheduled read only on the first load. It then configures the include/exclude
        /// control and date pickers from the definition and, for a scheduled first load, stores the
        /// settings in session and renders the saved query.
        /// </summary>
        private void LoadSessionState()
        {
            string sScheduled="";
            string sSQL ="";
			string sDetailView="";
			string sDeptGroup="";
			string sDeptFilter="";
			string sIncludeFilter="";
            
            GetXML();  

            string sRunReport = "";
            int iRunReport = -1;

            sRunReport = Utility.Web.GetDataFromPage(this.Page, "RunReport");
            try
            {
                // A missing or non-numeric RunReport becomes -1, which takes the page-field branch
                // below.
                iRunReport = System.Convert.ToInt32(sRunReport);
            }
            catch
            {
                iRunReport = -1;
            }

            if ( iRunReport > 0 )
            {
                DorteRen.Database.ReportListDatabase rldb = null;
                rldb = new ReportListDatabase(m_ConString);
                DorteRen.Database.ReportItem rItem = rldb.GetReport( iRunReport);
                if (rItem != null)
                {
                    // Without a URL every setting stays empty, so sScheduled is "" and no
                    // scheduled report runs.
                    if (rItem.URL.Length > 0)
                    {
                        sScheduled = DecodeValue(rItem.Items["Scheduled"]);
                        this.cr.Text = DecodeValue(rItem.Items["cr"]);
                        sSQL = DecodeValue(rItem.Items["SQL"]);
                        sDetailView = DecodeValue(rItem.Items["DetailView"]);
                        this.sDeptHeaders = DecodeValue(rItem.Items["DeptHeaders"]);
                        sDeptGroup = DecodeValue(rItem.Items["DeptGroup"]);
                        sDeptFilter = DecodeValue(rItem.Items["DeptFilter"]);
                        sIncludeFilter = DecodeValue(rItem.Items["IncludeFilter"]);
                        // The file name is taken as stored, without DecodeValue;
                        // DisplayScheduledReport later strips any directory part from it.
                        this.sFileName = rItem.Items["filename"];
                        this.sOutputType = DecodeValue(rItem.Items["outputType"]);
                    }
                    else
                    {
                        Response.Write("The URL is missing from the database.\r\n");
                    }
                }
            }
            else
            {
                // First load the session variables from the page, this might have been a
                // partial postback (user went off the page, came back clicking on the back button)
                // In that case, we could end up with a partial set of data.
                sScheduled = Utility.Web.GetDataFromPage(this.Page, "Scheduled");
                // Scheduled is read on every request, but the other fields only on first load, so
                // postbacks keep the control state instead of reloading it.
                if (!IsPostBack)
                {
                    sSQL = Utility.Web.GetDataFromPage(this.Page, "SQL");
                    this.cr.Text = Utility.Web.GetDataFromPage(this.Page, "cr");
                    sDetailView = Utility.Web.GetDataFromPage(this.Page, "DetailView");
                    this.sDeptHeaders = Utility.Web.GetDataFromPage( this.Page, "DeptHeaders");
                    sDeptGroup = Utility.Web.GetDataFromPage(this.Page,"DeptGroup");
                    sDeptFilter = Utility.Web.GetDataFromPage( this.Page, "DeptFilter");
                    sIncludeFilter = Utility.Web.GetDataFromPage(this.Page,"IncludeFilter");
                    this.sOutputType = Utility.Web.GetDataFromPage( this.Page, "OutputType");
                    this.sFileName = Utility.Web.GetDataFromPage( this.Page, "FileName");
                }
            }

            try
			{
				// A missing or non-numeric rate gives 0 here.
				this.HrRate = System.Convert.ToDecimal(xmlFile[0].HourlyRate);
			}
			catch
			{
				this.HrRate = 0;
			}
			// Without an LSI attribute the include/exclude filter is hidden and its checkbox
			// disabled, so GetInExClause never adds a package filter.
			if ( xmlFile[0].LSIAttrib.Length == 0 ) 
            {
                this.InEx.Visible = false;
                this.EnableInc.Checked = false;
                this.EnableInc.Enabled = false;
                this.IncludeOptions.Enabled = false;
                this.ShowEnableInc.Disabled = true;
            }
            else
            {
   				InEx.SetXMLValues(xmlFile[0]);
			}
            // The pickers take their defaults from the definition and are given >= and <= so they
            // bound the range from both sides.
            if(xmlFile[0].ShowDate) 
            {
				StartDate.SetXMLValues(xmlFile[0].StartDate);
				StartDate.Operation = ">=";
				EndDate.SetXMLValues(xmlFile[0].EndDate);
				EndDate.Operation = "<=";
			}

            bool bScheduled = false;
            // Case-insensitive: "yes", "Yes" and "YES" all mark a scheduled run.
            if (sScheduled.ToUpper() == "YES") bScheduled = true; else bScheduled=false;

			if (!IsPostBack && bScheduled) 
            {
				// sDetailView must read "True" or "False" in any case; an empty or other value
				// throws FormatException here.
				bDetailView = System.Convert.ToBoolean(sDetailView);
				Session["DetailView"] = this.bDetailView;
				Session["DeptHeaders"] = this.sDeptHeaders;
				Session["ROIDeptGroup"] = sDeptGroup;
				// arDeptGroup is rebuilt from the saved comma list so GetSummaryTable can look up
				// department values by alias.
				this.arDeptGroup = sDeptGroup.Split(new char[] { ',' });
				Session["DeptFilter"] = sDeptFilter;
				Session["IncludeFilter"] = sIncludeFilter;
				// The saved SQL is run exactly as stored rather than rebuilt through BuildSQL.
				DisplayScheduledReport(sSQL);
			}
        }

        override protected void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            // Handlers are wired in InitializeComponent before base.OnInit so they are attached
            // before later page events fire.
            base.OnInit(e);
        }
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.btnRun.Click += new System.EventHandler(this.btnRun_Click);
			this.btnGo.Click += new System.EventHandler(this.btnGo_Click);
			this.EnableDepart.CheckedChanged += new System.EventHandler(this.EnableDepart_CheckedChanged);
			this.DepartOptions.Click += new System.EventHandler(this.DepartOptions_Click);
			this.EnableInc.CheckedChanged += new System.EventHandler(this.EnableInc_CheckedChanged);
			this.IncludeOptions.Click += new System.EventHandler(this.IncludeOptions_Click);
			this.btnDateOptions.Click += new System.EventHandler(this.btnDateOptions_Click);
			this.btnDetail.Click += new System.EventHandler(this.btnDetail_Click);
			this.btnSchedule.Click += new System.EventHandler(this.btnSchedule_Click);
			this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
		}


public void DoItemEdit(Object sender, DataGridCommandEventArgs e) {
	//set EditItemIndex property to the  
	//index of the item clicked in the  
	//DataGrid control to enable editing. 
	//Note that because it is a   
	//DataGridCommandEventArgs object, the  
	//Item property contains the DataGridItem 
	//you are editing.
	DataGrid1.EditItemIndex = e.Item.ItemIndex ;

	//now call your function to re-bind the 
	//grid so that its values display correctly
	BindDataGrid() ;
}

public void DoItemCancel(Object sender, DataGridCommandEventArgs e) {
	//set EditItemIndex property to -1 to deselect 
	//it; if you don't do this, the item you just 
	//edited will stay in edit mode.
	DataGrid1.EditItemIndex = -1 ;
	//again, rebind the grid to enable the deselection
	BindDataGrid() ;
}

/// <summary>
/// Reads the two edited text boxes, turns each into an invariant number string with NaN2Zero,
/// writes both times to the MP_ROI row keyed by the grid's DataKeys entry, then leaves edit mode
/// and rebinds. For example, "abc" is stored as 0 and "1.5" as 1.5.
/// </summary>
public void DoItemUpdate(Object sender, DataGridCommandEventArgs e) {
	TextBox tb;
	tb = (TextBox)e.Item.FindControl("txtTime") ;
    string sTime = NaN2Zero(tb.Text.ToString()); 
	tb = (TextBox)e.Item.FindControl("txtInstall") ;
    string sInstall = NaN2Zero(tb.Text.ToString()); 

	// The row key comes from DataKeys at the edited item's index; numbers go in as invariant text
	// so the SQL always uses a dot as decimal separator.
	string sSQL = "UPDATE MP_ROI SET TIME2CREATE=" + sTime + ", TIME2INSTALL=" + sInstall + " WHERE MP_ROI_IDN = '" + DataGrid1.DataKeys[e.Item.ItemIndex] + "';";
    db.Execute_Statement(sSQL); 
    DataGrid1.EditItemIndex = -1 ;
	BindDataGrid() ;
}


        /// <summary>
        /// Parses with the current culture and prints with the invariant culture; on a
        /// comma-decimal culture "1,5" becomes "1.5". Empty or unparsable text returns "0".
        /// </summary>
        public string NaN2Zero(string s)
        {
            try
            {
                double x = System.Convert.ToDouble(s);
                return x.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
            catch
            {
                return "0";
            }
        }

/// <summary>
/// Lists MP_ROI entries with their last run time. From schema version 7, PkgType 2 entries joined
/// through PACKAGE are added by UNION, and the combined list is ordered by name. A null or empty
/// result shows a message instead of binding.
/// </summary>
public void BindDataGrid()
{
    // The nested join form keeps MP_ROI rows that have no task (Last Run is then empty) and gives
    // one row per task otherwise.
    string sSelect = "SELECT MP_ROI.MP_ROI_IDN, MP_ROI.CFG_NAME as 'Package Name', LD_TASK.LAST_END as 'Last Run', MP_ROI.TIME2CREATE as 'Time to Create', MP_ROI.TIME2INSTALL as 'Time to Install' FROM MP_ROI LEFT OUTER JOIN LD_TASK_CONFIG INNER JOIN LD_TASK ON LD_TASK_CONFIG.LD_TASK_CONFIG_IDN = LD_TASK.LD_TASK_CONFIG_IDN ON MP_ROI.CFG_NAME = LD_TASK_CONFIG.CFG_NAME WHERE MP_ROI.PkgType = 1 " ;
    if ((int)db.Version >= 7) sSelect += "UNION SELECT MP_ROI.MP_ROI_IDN, MP_ROI.CFG_NAME as 'Package Name', LD_TASK.LAST_END as 'Last Run', MP_ROI.TIME2CREATE as 'Time to Create', MP_ROI.TIME2INSTALL as 'Time to Install' FROM MP_ROI LEFT OUTER JOIN PACKAGE INNER JOIN LD_TASK ON PACKAGE.PACKAGE_IDN = LD_TASK.PACKAGE_IDN ON MP_ROI.CFG_NAME = PACKAGE.NAME WHERE MP_ROI.PkgType = 2 ORDER BY MP_ROI.CFG_NAME" ;
    DataTable dtPackages = readOnlyDb.Get_TableValues(sSelect); 
    if ( dtPackages == null )
		{
			Response.Write( "<B><Font color=red style='Z-INDEX: 105; LEFT: 8px; POSITION: absolute; TOP: 192px'>There are no packages or the database is not configured.</font></b>" );
		}
		else if (dtPackages.Rows.Count == 0) 
		{
			Response.Write( "<B><Font color=red style='Z-INDEX: 105; LEFT: 8px; POSITION: absolute; TOP: 192px'>There are no packages or the database is not configured.</font></b>" );
		}
		else
		{
			DataGrid1.DataSource = dtPackages;
			DataGrid1.DataBind() ;
			DataGrid1.Enabled = true;
            DG1.Visible = true;
            DG2.Height = "0";
		}
}

        //Method to build any detail SQL statements
        public string BuildSQL(string sSelect, string sFrom, string sWhere, string sGroupBy, string sOrder)
        {
            string sSQL = "";

            //Add where clause for dates selected
            string sDateClause = BuildDateClause();

            //Determine if grouping by department is requested
            string sDeptClause = "";
            string sDeptFrom = "";
            string sDeptGroup = "";
            string sDeptWhere = "";
            // GetInExClause also records the include list in session as a side effect.
            string sIEClause = GetInExClause();

            string sOrderBy = "";

            // Cleared on each call so department headers and order from an earlier build do not
            // survive when department grouping is off.
            this.sDeptHeaders = "";
            sDeptOrder = "";

            if (sGroupBy.Length > 0) GetDeptClause(ref sDeptClause, ref sDeptFrom, ref sDeptWhere, ref sDeptGroup, ref sDeptOrder);

            // Include the include/exclude filters
            string sConnector = " AND ";

            // The first added condition needs WHERE when the caller supplied none; each later one
            // is joined with AND.
            if (sWhere.Length == 0) sConnector = " WHERE ";

            sFrom = sFrom + sDeptFrom;
            sSelect = sSelect + sDeptClause;
            sGroupBy = sGroupBy + sDeptGroup;
            if (sDateClause != "")
            {
                sWhere = sWhere + sConnector + sDateClause;
                sConnector = " AND ";
            }
            if (sIEClause != "")
            {
                sWhere = sWhere + sConnector + sIEClause;
                sConnector = " AND ";
            }

            if (sDeptWhere != "")
            {
                sWhere = sWhere + sConnector + sDeptWhere;
                sConnector = " AND ";
            }

            if (sOrder == null)
              sOrderBy = "";
            else if (sOrder != "")
                sOrderBy = " ORDER BY " + sOrder;
            else
            {
                if (bDetailView)
                {
                    if (sDeptOrder!="") sOrderBy = " ORDER BY " + sDeptOrder;
                }
            }

            // The group-by text keeps its own GROUP BY keyword, so only SELECT and FROM are
            // prefixed here.
            sSQL += "SELECT " + sSelect + " FROM " + sFrom + " " + sWhere + " " + sGroupBy + " " + sOrderBy;

            return sSQL;
        }

		/// <summary>
		/// Shows the package time grid and hides the report and both option panels.
		/// </summary>
		private void btnGo_Click(object sender, System.EventArgs e)
		{
            BindDataGrid();
			DG1.Visible = true;
			DG2.Height = "0";
			DG2.Visible = false;
			FormWrapper1.Visible = false;
			FormWrapper2.Visible = false;
		}
		
        //Build a where clause containing the dates selected
		private string BuildDateClause()
		{
            if (this.lblDateRange.Text == "All Dates") return "";
			else
			{
				String mStartDate = this.StartDate.Month.ToString();
				String mEndDate = this.EndDate.Month.ToString();
				String dStartDate = this.StartDate.Day.ToString(); 
				String dEndDate = this.EndDate.Day.ToString();
				String yStartDate = this.StartDate.Year.ToString();
				String yEndDate = this.EndDate.Year.ToString();

				String StartDate = mStartDate + "/" + dStartDate + "/" + yStartDate;
				String EndDate = mEndDate + "/" + dEndDate + "/" + yEndDate;

				return " (((LD_TASK.LAST_END) Between '" + StartDate.ToString() + "' And '" + EndDate.ToString() + "'))";
            }
        }

        /// <summary>
        /// Adds a package filter only when the include checkbox is ticked and InEx returns a
        /// non-empty list, which is placed inside IN (...). The raw list also goes into session for
        /// DisplayFilters and saved reports; when nothing is included, the session value is left
        /// unchanged.
        /// </summary>
        private string GetInExClause()
        {
            string sWhere = "";

            //Start with the In/Ex filters
			if (this.EnableInc.Checked == true) {
				sWhere = InEx.GetIncluded();
				if (sWhere.Length > 0) {
				Session["IncludeFilter"] = sWhere.ToString();
					sWhere = " MP_ROI.CFG_NAME IN (" + sWhere + ") ";
				}
			}
            return sWhere;
        }

        /// <summary>
        /// Builds select, from, where and groupby clauses to add to detail sql statement
        /// </summary>
        private void GetDeptClause(ref string sSelect, ref string sFrom, ref string sWhere, ref string sGroupBy, ref string sDeptOrder )
        {
            if (this.EnableDepart.Checked == true) 
			{

				//Depending on user selections we're going to need to use different criteria
				Session["DeptFilter"] = Dept.GetOperations();
				DeptFilters.InnerText = "Department Criteria: " + Dept.GetOperations();
                string sDeptWhere = "";
                string sDeptHeaders = "";
				Dept.BuildSQL(ref sSelect, ref sFrom, ref sWhere, ref sDeptWhere, ref sDeptHeaders , LDPRODUCT.Inspector);

                // Replaces the alias AX in the department condition with the machine table name
                // used by this report's FROM clause.
                string sTemp = sWhere.Replace( "AX" , "LD_TASK_MACHINE" );
                sWhere = sTemp;
				//Add join to the from to get groupby and select fields
				sFrom = ", " + sFrom;
                string[] arDept = sSelect.Split(new char[] { ',' });
                arDeptGroup = new string[arDept.Length];
                for (int i=0;i<arDept.Length;i++)
                {
                    sGroupBy = sGroupBy + ", " + arDept[i].Substring(0, arDept[i].IndexOf("as"));
                    arDeptGroup[i] = arDept[i].Substring(arDept[i].IndexOf("as") + 3);
                }
                sSelect = ", " + sSelect;
				//Splitting the lables makes it look better in the ouput
				this.sDeptHeaders = sDeptHeaders.Replace("\r\n", ",");
                Session["ROIDeptHeaders"] = this.sDeptHeaders;
                Session["ROIDeptGroup"] = ArrayToString(arDeptGroup, ",");
                sDeptOrder = sDeptWhere;
            }
        }

		/// <summary>
		/// Toggles between "All Dates" and a selected range; BuildDateClause reads the label text
		/// as this state.
		/// </summary>
		private void btnDateOptions_Click(object sender, System.EventArgs e)
		{
            if (this.lblDateRange.Text == "All Dates") 
			{ 
				this.lblDateRange.Text = "Use Selected Range"; 
				this.ShowDate.Visible = true;
			}
			else 
			{ 
				this.lblDateRange.Text = "All Dates"; 
				this.ShowDate.Visible = false;
			} 
		}

		/// <summary>
		/// Toggles the department panel and hides both grids and the include panel, so only one
		/// panel shows at a time.
		/// </summary>
		private void DepartOptions_Click(object sender, System.EventArgs e)
		{
			DG1.Visible = false;
            DG1.Height = "0";
			DG2.Visible = false;
            DG2.Height = "0";
			FormWrapper1.Visible = ! FormWrapper1.Visible;
			FormWrapper2.Visible = false;
			this.SetDepartVisible(FormWrapper1.Visible);
			this.SetIncludeVisible(false);
		}

		/// <summary>
		/// Only removes any client onclick attribute from the button; the visibility argument is
		/// not read.
		/// </summary>
		private void SetDepartVisible(bool bVisible)
		{
			this.DepartOptions.Attributes.Remove("onclick");
		}

		private void IncludeOptions_Click(object sender, System.EventArgs e)
		{
			DG1.Visible = false;
            DG1.Height = "0";
			DG2.Visible = false;
            DG2.Height = "0";
			FormWrapper1.Visible = false;
			FormWrapper2.Visible = ! FormWrapper2.Visible;
			this.SetDepartVisible(false);
			this.SetIncludeVisible(FormWrapper2.Visible);
		}

		/// <summary>
		/// Removes the client onclick attribute and fills the include lists only when the include
		/// panel is now visible.
		/// </summary>
		private void SetIncludeVisible(bool bVisible)
		{
			this.IncludeOptions.Attributes.Remove("onclick");
			if (FormWrapper2.Visible) {
				InEx.PopulateLists();
			}
		}

		/// <summary>
		/// The options button follows the checkbox, and unticking it also closes the department
		/// panel.
		/// </summary>
		private void EnableDepart_CheckedChanged(object sender, System.EventArgs e)
		{
			this.DepartOptions.Enabled = this.EnableDepart.Checked;
			if (this.EnableDepart.Checked==false) 
			{ 
				this.FormWrapper1.Visible = false;
				this.SetDepartVisible(this.FormWrapper1.Visible);
			}
		}

		/// <summary>
		/// Detail view follows the department checkbox and is also stored in session, because
		/// OnSort and btnDetail_Click read it from there.
		/// </summary>
		private void btnRun_Click(object sender, System.EventArgs e)
		{
			Session["DetailView"] = this.EnableDepart.Checked;
			bDetailView = EnableDepart.Checked;
			DisplayReport();
		}
		//Build the main statement and then get the values and display them once the data is gathered.
		//For simplicity this is a good way to divide this report.
		private void DisplayReport()
		{
			// The totals panel appears only in summary view.
			SummaryTable.Visible = !bDetailView;

			//Its possible User flipped to Summary and back again, so we want to clear these filters each time
			IncludeFilters.InnerText = "";
			DeptFilters.InnerText = "";

			DG1.Visible = false;
			FormWrapper1.Visible = false;
			FormWrapper2.Visible = false;

            string sSQL = "";

            string sSelect = "MP_ROI.CFG_NAME, MP_ROI.TIME2CREATE, MP_ROI.TIME2INSTALL, LD_TASK.LAST_END, COUNT(LD_TASK_MACHINE.COMPUTER_IDN) AS CompCnt, LD_TASK_MACHINE.MAC_STATUS, LD_TASK_MACHINE.MAC_RETCODE";
            string sFrom = "LD_TASK INNER JOIN LD_TASK_CONFIG ON LD_TASK.LD_TASK_CONFIG_IDN = LD_TASK_CONFIG.LD_TASK_CONFIG_IDN INNER JOIN MP_ROI ON LD_TASK_CONFIG.CFG_NAME = MP_ROI.CFG_NAME INNER JOIN LD_TASK_MACHINE ON LD_TASK.LD_TASK_IDN = LD_TASK_MACHINE.LD_TASK_IDN";
            string sGroupBy = "GROUP BY MP_ROI.CFG_NAME, MP_ROI.TIME2CREATE, MP_ROI.TIME2INSTALL, LD_TASK.LAST_END, LD_TASK_MACHINE.MAC_STATUS, LD_TASK_MACHINE.MAC_RETCODE";
            string sOrderBy = "";
            // Only machine statuses 2 and 3 are fetched; these are the two statuses
            // GetSummaryTable counts.
            string sWhere = " WHERE MP_ROI.PkgType = 1 AND LD_TASK_MACHINE.MAC_STATUS IN (2,3) ";

            if ((int)db.Version < 7)
                sSQL = BuildSQL(sSelect, sFrom, sWhere, sGroupBy, sOrderBy);
            else
            {
                sSQL = BuildSQL(sSelect, sFrom, sWhere, sGroupBy, null );
                sFrom = "LD_TASK INNER JOIN PACKAGE ON LD_TASK.PACKAGE_IDN = PACKAGE.PACKAGE_IDN INNER JOIN MP_ROI ON PACKAGE.NAME = MP_ROI.CFG_NAME INNER JOIN LD_TASK_MACHINE ON LD_TASK.LD_TASK_IDN = LD_TASK_MACHINE.LD_TASK_IDN  ";
                sWhere = " WHERE MP_ROI.PkgType = 2 AND LD_TASK_MACHINE.MAC_STATUS IN (2,3) ";
                string sSQL2 = BuildSQL(sSelect, sFrom, sWhere, sGroupBy, sOrderBy );
                sSQL = sSQL  + " UNION " + sSQL2;
            }

			// Called after BuildSQL because GetInExClause and GetDeptClause update the session
			// filter keys read here.
			DisplayFilters();

			//Stash the sql in case the user wants to save it
			Session["ROI_SQL"] = sSQL;
			DataTable dt;
            dt = readOnlyDb.Get_TableValues(sSQL);

			if (dt == null)
			{
				DG2.Visible = false;
					Response.Write("<B><Font color=red style='Z-INDEX: 105; LEFT: 8px; POSITION: absolute; TOP: 192px'>" + Resources.WebResources.NoDataReturned + "</font></b>");
			}
				//if the query is empty then don't show anything to avoid errors
			else if (dt.Rows.Count == 0) 
			{
				DG2.Visible = false;
					Response.Write("<B><Font color=red style='Z-INDEX: 105; LEFT: 8px; POSITION: absolute; TOP: 192px'>" + Resources.WebResources.NoDataReturned + "</font></b>");
			}
			else 
			{
                DataTable dtReturn = GetSummaryTable(dt, bDetailView);
				DG2.Visible = true;
                DG1.Height = "0";
				DataGrid2.DataSource = dtReturn;
				DataGrid2.DataBind();
            }
			//Update the totals no matter what was chosen
			TotCount.InnerText = this.iTotTotal.ToString();
			TotHours.InnerText = this.decTotSaved.ToString();
			HourlyRate.InnerText = this.HrRate.ToString("c");
			// For example, 12.5 hours saved at a rate of 40 gives 500, shown in currency format.
			decimal decSaving = decTotSaved * HrRate;
			TotalSavings.InnerText = decSaving.ToString("c");
		}

		/// <summary>
		/// Renders a saved query without the editing and scheduling controls. For XML or CSV output
		/// it then writes a file to ReportFileLocation (or the files folder beside the page) and
		/// replies with a link under ReportUrlLocation, or under the page folder plus /files/,
		/// ending the response. Any other output type leaves the normal page render in place.
		/// </summary>
		private void DisplayScheduledReport(string sSQL)
		{
			SummaryTable.Visible = !bDetailView;
			TopFrame.Visible = false;
			FormWrapper1.Visible = false;
			FormWrapper2.Visible = false;
			btnSchedule.Visible = false;
			btnSave.Visible = false;
			DataGrid2.AllowSorting = false;
			DataTable dt;
            dt = readOnlyDb.Get_TableValues(sSQL);
			

			DisplayFilters();

			if (dt == null || dt.Rows.Count == 0) 
			{
				DG2.Visible = false;
					// The message shows the HTML-encoded SQL and the last database error.
					Response.Write( string.Format( "<b>DB Error: {1}</b> <b><Font color=red style='Z-INDEX: 105; LEFT: 8px; POSITION: absolute; TOP: 20px'>DisplayScheduledReport - " + Resources.WebResources.NoDataReturned + " ({0})</font></b>", HttpUtility.HtmlEncode(sSQL), HttpUtility.HtmlEncode(readOnlyDb.LastError) ));
			}
			else 
			{
				//Build the summary table and then bind this to the datagrid
				DataTable dtReturn = GetSummaryTable(dt, bDetailView);
				DG2.Visible = true;
				DG1.Visible = false;
				DataGrid2.DataSource = dtReturn;
				DataGrid2.DataBind();
			}
			TotCount.InnerText = this.iTotTotal.ToString();
			TotHours.InnerText = this.decTotSaved.ToString();
			HourlyRate.InnerText = this.HrRate.ToString("c");
			decimal decSaving = decTotSaved * HrRate;
			TotalSavings.InnerText = decSaving.ToString("c");

			string sDestFile="";
			string sPath = "";
            // Without a configured URL the page address is used: the query string is cut, then the
            // last path segment, and /files/ is appended.
            if (ConfigurationManager.AppSettings["ReportUrlLocation"] != null)
                sPath = ConfigurationManager.AppSettings["ReportUrlLocation"];
            else
            {
                sPath = Request.Url.AbsoluteUri;
                if (sPath.IndexOf("?") >= 0) sPath = sPath.Substring(0, sPath.IndexOf("?"));
                if (sPath.IndexOf("/") >= 0) sPath = sPath.Substring(0, sPath.LastIndexOf("/"));
                sPath += "/files/";
            }

            if (ConfigurationManager.AppSettings["ReportFileLocation"] != null) sDestFile = ConfigurationManager.AppSettings["ReportFileLocation"];
            // An empty or missing file location falls back to the files folder under the page
            // folder, with a trailing backslash.
            if (sDestFile == null || sDestFile.Length == 0) sDestFile = Server.MapPath("files") + "\\";

			// A null result writes no file, but an empty table still goes on to produce one.
			if (dt == null) return;
			// Any directory part is stripped, so the file is always written inside the destination
			// folder.
			sFileName = System.IO.Path.GetFileName(sFileName);

			// Output types are compared case-sensitively: only "XML" and "CSV" write files.
			if ( sOutputType == "XML" )
			{
				DataSet dsXML = new DataSet();
				// Calling GetSummaryTable again reloads the definition and recomputes the same
				// rows and totals as above.
				DataTable dsTable1 = GetSummaryTable(dt, bDetailView);

				// The totals table is written only in summary view.
				if (SummaryTable.Visible==true) 
				{
				
					DataTable dsTable2 = new DataTable();
					dsTable2.Columns.Add("Total");
					dsTable2.Columns.Add("Value");
					DataRow dr2;
					dr2 = dsTable2.NewRow();
					dr2["Total"] = "Total Pushes to Date:";
					dr2["Value"] = TotCount.InnerText;
					dsTable2.Rows.Add(dr2);
					dr2 = dsTable2.NewRow();
					dr2["Total"] = "Total Hours Saved:";
					dr2["Value"] = TotHours.InnerText;
					dsTable2.Rows.Add(dr2);
					dr2 = dsTable2.NewRow();
					dr2["Total"] = "Hourly Rate:";
					dr2["Value"] = HourlyRate.InnerText;
					dsTable2.Rows.Add(dr2);
					dr2 = dsTable2.NewRow();
					dr2["Total"] = "Total Savings:";
					dr2["Value"] = TotalSavings.InnerText;
					dsTable2.Rows.Add(dr2);
					dsXML.Tables.Add(dsTable2);
				}

				string sFilters = IncludeFilters.InnerText;
                if (sFilters.Length > 0)
                {
                    DataTable dsTable3 = new DataTable();
                    dsTable3.Columns.Add("IncludeFilter");
                    DataRow dr3;
                    dr3 = dsTable3.NewRow();
                    dr3["IncludeFilter"] = IncludeFilters.InnerText;
                    dsTable3.Rows.Add(dr3);
                    dsXML.Tables.Add(dsTable3);
                }

                string sDepts = DeptFilters.InnerText;
                if (sDepts.Length > 0)
                {
                    DataTable dsTable4 = new DataTable();
                    dsTable4.Columns.Add("DeptFilter");
                    DataRow dr4;
                    dr4 = dsTable4.NewRow();
                    dr4["DeptFilter"] = DeptFilters.InnerText;
                    dsTable4.Rows.Add(dr4);
                    dsXML.Tables.Add(dsTable4);
                }

				// Tables are added in this order: totals, include filter, department filter, then
				// the data rows.
				dsXML.Tables.Add(dsTable1);
                string sXmlFilePath = sDestFile + sFileName + ".xml";
				System.IO.StreamWriter fsXml = new System.IO.StreamWriter(sXmlFilePath);
				dsXML.WriteXml(fsXml);
				fsXml.Close();
				
				Response.Write( "<HTML>\r\n" +
					"<style type=\"text/css\">body\t\t\t\t{font-family: Verdana, Arial; font-size:10pt; margin-left:10; margin-top:0}\r\n" +
					".success\t\t\t{color:green; font-weight:bold; font-size:10pt}\r\n" +
					".fail\t\t\t\t{color:red; font-weight:bold; font-size:10pt}\r\n" +
					"</style>\r\n" +
					"<BODY>\r\n" +
					"Get the <a href=\"" + sPath + HttpUtility.HtmlEncode(sFileName) + ".xml\">XML file</a>" +
					"</BODY></HTML>");
				// Response.End stops the rest of the page so the reply holds only the link.
				Response.End();
			}
			else if ( sOutputType == "CSV" ) 
			{
                // Layout: four total lines and a blank line (summary view only), the include line,
                // the department line when present, a blank line, the column header, then one line
                // per row. Values are joined with commas and are not quoted.
                string sCsvFilePath = sDestFile + sFileName + ".csv";
				System.IO.StreamWriter fsCsv = new System.IO.StreamWriter(sCsvFilePath);
				try
				{
				string sColumnNames="";

				if (SummaryTable.Visible==true) 
				{
					// sColumnNames serves as a scratch line buffer; it is reset to "" before the
					// header line is built.
					sColumnNames = "Total Pushes to Date:," + TotCount.InnerText; 
					fsCsv.WriteLine( sColumnNames );
					sColumnNames = "Total Hours Saved:," + TotHours.InnerText; 
					fsCsv.WriteLine( sColumnNames );
					sColumnNames = "Hourly Rate:," + HourlyRate.InnerText; 
					fsCsv.WriteLine( sColumnNames );
					sColumnNames = "Total Savings:," + TotalSavings.InnerText; 
					fsCsv.WriteLine( sColumnNames );
					sColumnNames = ""; 
					fsCsv.WriteLine( sColumnNames );
				}
				
				string sInclude = IncludeFilters.InnerText;
				// Commas become " and " and quotes are dropped, so "'A','B'" is written as A and
				// B.
				if (sInclude.Length > 0) sInclude = sInclude.Replace(",", " and ");
				sInclude = sInclude.Replace("'","");
				fsCsv.WriteLine( sInclude );

				string sDepts = DeptFilters.InnerText;
				if (sDepts.Length > 0) fsCsv.WriteLine( sDepts );
				fsCsv.WriteLine( "" );
				DataTable dsTable1 = GetSummaryTable(dt, bDetailView);

				for (int i = 0; i < dsTable1.Columns.Count; i++)
				{
					if (i < dsTable1.Columns.Count-1)
						sColumnNames = sColumnNames + dsTable1.Columns[i].ColumnName + ",";
					else
						sColumnNames = sColumnNames + dsTable1.Columns[i].ColumnName;
				}
				fsCsv.WriteLine( sColumnNames );
				sColumnNames = "";

				for (int s = 0; s < dsTable1.Rows.Count; s++)
				{
					for (int t = 0; t < dsTable1.Columns.Count; t++)
					{
						if (t < dsTable1.Columns.Count-1)
							sColumnNames = sColumnNames + dsTable1.Rows[s][t].ToString() + ",";
						else
							sColumnNames = sColumnNames + dsTable1.Rows[s][t].ToString();
					}
					fsCsv.WriteLine( sColumnNames );
					sColumnNames = "";
				}
				
				}
				finally
				{
					// Closes the file even when writing throws.
					fsCsv.Close();
				}

				Response.Write( "<HTML>\r\n" +
					"<style type=\"text/css\">body\t\t\t\t{font-family: Verdana, Arial; font-size:10pt; margin-left:10; margin-top:0}\r\n" +
					".success\t\t\t{color:green; font-weight:bold; font-size:10pt}\r\n" +
					".fail\t\t\t\t{color:red; font-weight:bold; font-size:10pt}\r\n" +
					"</style>\r\n" +
					"<BODY>\r\n" +
					"Get the <a href=\"" + sPath + HttpUtility.HtmlEncode(sFileName) + ".csv\">CSV file</a>" +
					"</BODY></HTML>");
				Response.End();
			}
		}

		/// <summary>
		/// Folds query rows into output rows, assuming rows of one package (and department) are
		/// adjacent. Counts for the current group build up until the package name or a department
		/// value changes; the finished group is then emitted and the counts reset. The last input
		/// row is always added and emitted. Total Attempted is Success + Fail, SuccRate is
		/// SuccPercent + OffPercent, NormalInstall is Success × install time, TimeSaved is
		/// NormalInstall − create time, and MoneySaved is TimeSaved × HrRate. Example: 8 successes,
		/// 3 fails (one with code 1110, so Off is 1), install 0.5, create 2, rate 30 gives Total
		/// 11, SuccRate 9/11, NormalInstall 4.0, TimeSaved 2.0 and MoneySaved 60.0.
		/// </summary>
		private DataTable GetSummaryTable(DataTable dt, bool bDetailView)
		{
            GetXML();
			// Unlike LoadSessionState, a non-numeric rate throws FormatException here.
			HrRate = System.Convert.ToDecimal(xmlFile[0].HourlyRate);
			bool bSplit = false;

			DataTable dtReturn = new DataTable();
			string[] arDeptHeaders = new string[] {};

			//Fixes the empty data grid when detai view is initiated.
			if (bDetailView==true) 
			{
				// Detail view hides the last two grid columns and gives the leading bound columns
				// the department labels.
				this.DataGrid2.Columns[DataGrid2.Columns.Count-1].Visible = false;
				this.DataGrid2.Columns[DataGrid2.Columns.Count-2].Visible = false;
			if (this.sDeptHeaders != "")
				{
					string[] arDept = sDeptHeaders.Split(new char[] { ',' });
					for (int i=0;i<arDept.Length;i++)
					{
						dtReturn.Columns.Add( arDept[i].ToString() );
						BoundColumn bcDept = (BoundColumn) DataGrid2.Columns[i];
						bcDept.HeaderText =  arDept[i].ToString();
						bcDept.DataField = arDept[i].ToString();
						// arDeptGroup needs at least as many entries as there are headers; the
						// sort expression is the alias plus " ASC", which OnSort flips.
						bcDept.SortExpression = arDeptGroup[i].ToString() +" ASC";
						bcDept.Visible=true;
					}
					arDeptHeaders = arDept;
				}
			}
			else
			{
				this.DataGrid2.Columns[DataGrid2.Columns.Count-1].Visible = true;
				this.DataGrid2.Columns[DataGrid2.Columns.Count-2].Visible = true;
				string[] arDept = sDeptHeaders.Split(new char[] { ',' });

                // Summary view blanks and hides the first eleven bound columns, so the grid must
                // start with at least eleven department slots.
                for (int i = 0; i < 11; i++)
                {
                    BoundColumn bcDept = (BoundColumn)DataGrid2.Columns[i];	
					bcDept.HeaderText =  "";
					bcDept.DataField = "";
					bcDept.SortExpression = "";
					bcDept.Visible=false;
				}
			}
			dtReturn.Columns.Add( "Package Name" );
			dtReturn.Columns.Add( "Time to Create");
			dtReturn.Columns.Add( "Time to Install");
			dtReturn.Columns.Add( "LastRun");
			dtReturn.Columns.Add( "Total Attempted");
			dtReturn.Columns.Add( "Success");
			dtReturn.Columns.Add( "Fail");
			dtReturn.Columns.Add( "Off");
			dtReturn.Columns.Add( "SuccPercent");
			dtReturn.Columns.Add( "FailPercent");
			dtReturn.Columns.Add( "OffPercent");
			dtReturn.Columns.Add( "SuccRate");
			dtReturn.Columns.Add( "NormalInstall");
			dtReturn.Columns.Add( "TimeSaved");
			dtReturn.Columns.Add( "MoneySaved");

			// Counters are reset here, so totals from an earlier call in the same request are not
			// carried over.
			int  iSucc=0;int iFail=0;int iOff=0;int iTotal=0;
			iTotSucc = 0;
			iTotFail = 0;
			iTotOff = 0;
			iTotTotal = 0;
			string strPackageName="";
			string strTimeToCreate="";
			string strTimeToInstall="";
			string strLastRun="";
			decimal decSuccPercent=0;decimal decFailPercent=0;decimal decOffPercent=0;decimal decSuccRate=0;decimal decNormalInstall=0;decimal decTimeSaved=0;decimal decMoneySaved=0;
			decTotalInstall = 0;
			decTotPackageTime = 0;
			decTotSaved = 0;

			//Only needed for the totals values
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                DataRow dr = dt.Rows[i];
				bSplit = false;
				//if grouping by department, determine if we've changed depts or pkgs
				if (bDetailView==true)
				{
					// Any difference in a department value from the previous row starts a new
					// output row, even for the same package.
					if (sDeptHeaders != "" && i>0 )
					{
						for (int z=0;z<arDeptHeaders.Length;z++)
						{
							string sValue = dt.Rows[i][ arDeptGroup[z].ToString() ].ToString();
							string sValue2 = dt.Rows[i-1][ arDeptGroup[z].ToString() ].ToString();
							if (sValue != sValue2 ) 
							{
								bSplit=true;
							}
						}
					}
				}
				//This circumstance checks to see if we've changed packages/departments or if we're on the totals row
				if ((strPackageName != "" && strPackageName != dr["CFG_NAME"].ToString()) || bSplit==true)
				{
					iTotal = iSucc+iFail;
					DataRow dr2 = dtReturn.NewRow();
					if (bDetailView==true)
					{
						if (sDeptHeaders != "")
						{
							for (int x=0;x<arDeptHeaders.Length;x++)
								dr2[arDeptHeaders[x].ToString()] = dt.Rows[i-1][ arDeptGroup[x].ToString() ];
						}
					}
					dr2["Package Name"] = strPackageName.ToString();
					dr2["Time to Create"] = strTimeToCreate.ToString();
					dr2["Time to Install"] = strTimeToInstall.ToString();
					dr2["LastRun"] = strLastRun.ToString();
					dr2["Total Attempted"] = iTotal.ToString();
					dr2["Success"] = iSucc.ToString();
					dr2["Fail"] = iFail.ToString();
					dr2["Off"] = iOff.ToString();
					//Avoid divided by zero errors
					if (iTotal != 0)
					{
						decSuccPercent = System.Convert.ToDecimal(iSucc)/System.Convert.ToDecimal(iTotal);
						decFailPercent = System.Convert.ToDecimal(iFail)/System.Convert.ToDecimal(iTotal);
						decOffPercent = System.Convert.ToDecimal(iOff)/System.Convert.ToDecimal(iTotal);
					}
					else
					{
						decSuccPercent = 0;
						decFailPercent = 0;
						decOffPercent = 0;
					}
					decSuccRate = decSuccPercent + decOffPercent;
					// Create and install times are parsed from their text form, so an empty or
					// non-numeric value throws FormatException; seeded rows start at 0.
					decNormalInstall = System.Convert.ToDecimal(iSucc) * System.Convert.ToDecimal(strTimeToInstall);
					decTotalInstall += decNormalInstall;
					decTotPackageTime += System.Convert.ToDecimal(strTimeToCreate);
					decTimeSaved = decNormalInstall - System.Convert.ToDecimal(strTimeToCreate);
					decTotSaved += decTimeSaved;
					decMoneySaved = decTimeSaved * HrRate;
					if (bDetailView==true)
					{
						if (sDeptHeaders != "")
						{
							for (int x=0;x<arDeptHeaders.Length;x++)
								dr2[arDeptHeaders[x].ToString()] = dt.Rows[i-1][ arDeptGroup[x].ToString() ];
						}
					}
					dr2["SuccPercent"] = decSuccPercent.ToString();
					dr2["FailPercent"] = decFailPercent.ToString();
					dr2["OffPercent"] = decOffPercent.ToString();
					dr2["SuccRate"] = decSuccRate.ToString();
					dr2["NormalInstall"] = decNormalInstall.ToString();
					dr2["TimeSaved"] = decTimeSaved.ToString();
					dr2["MoneySaved"] = Convert.ToString(decMoneySaved);
					iTotSucc += iSucc;
					iTotFail += iFail;
					iTotOff += iOff;
					iTotTotal += iTotal;
					dtReturn.Rows.Add(dr2);
					//reset variables
					iSucc =0;
					iFail =0;
					iOff =0;
				}
				//This circumstance checks to see if the dataset has reached the last row and sends one more row to the table.
				if (i==dt.Rows.Count-1)
				{
					DataRow dr2 = dtReturn.NewRow();
					strPackageName = dr["CFG_NAME"].ToString();
					strTimeToCreate = dr["TIME2CREATE"].ToString();
					strTimeToInstall = dr["TIME2INSTALL"].ToString();
					strLastRun = dr["LAST_END"].ToString();
                    if (dr["MAC_STATUS"].ToString() == "2")
					{
						// For status 2 the return code must be integer text; a negative code
						// counts as Fail, anything else as Success.
						int iRetCode = System.Convert.ToInt32(dr["MAC_RETCODE"].ToString());
						//this is a push indicator
						if ( iRetCode < 0)
						{
							iFail+=System.Convert.ToInt32(dr["CompCnt"].ToString());
						}
						//This is a pull indicator
						else
						{
							iSucc+=System.Convert.ToInt32(dr["CompCnt"].ToString());
						}
					}

					else if (dr["MAC_STATUS"].ToString() == "3")
					{

						if (dr["MAC_RETCODE"].ToString() == "1110")
						{
							iOff+=System.Convert.ToInt32(dr["CompCnt"].ToString());
						}
						// This test runs independently of the 1110 test above, so code 1110 adds
						// to both Off and Fail; only 1201 and 1101 add to neither.
						if (dr["MAC_RETCODE"].ToString() != "1201" && dr["MAC_RETCODE"].ToString() != "1101")
						{
							iFail+=System.Convert.ToInt32(dr["CompCnt"].ToString());
						}
					}
					//set last row's values
					iTotal = iSucc+iFail;
					dr2["Package Name"] = strPackageName.ToString();
					dr2["Time to Create"] = strTimeToCreate.ToString();
					dr2["Time to Install"] = strTimeToInstall.ToString();
					dr2["LastRun"] = strLastRun.ToString();
					dr2["Total Attempted"] = iTotal.ToString();
					dr2["Success"] = iSucc.ToString();
					dr2["Fail"] = iFail.ToString();
					dr2["Off"] = iOff.ToString();
					//Avoid division by zero errors
					try
					{
						// Decimal division by zero throws DivideByZeroException, which is caught
						// and gives 0.
						decSuccPercent = System.Convert.ToDecimal(iSucc)/System.Convert.ToDecimal(iTotal);
					}
					catch (System.DivideByZeroException)
					{
						//Don't do this ever
						decSuccPercent = 0;
					}

					try
					{
						decFailPercent = System.Convert.ToDecimal(iFail)/System.Convert.ToDecimal(iTotal);
					}
					catch (System.DivideByZeroException)
					{
						//Don't do this ever
						decFailPercent = 0;
					}
					try
					{
						decOffPercent = System.Convert.ToDecimal(iOff)/System.Convert.ToDecimal(iTotal);
					}
					catch (System.DivideByZeroException)
					{
						//Don't do this ever
						decOffPercent = 0;
					}

					decSuccRate = decSuccPercent + decOffPercent;
					decNormalInstall = System.Convert.ToDecimal(iSucc) * System.Convert.ToDecimal(strTimeToInstall);
					decTotalInstall += decNormalInstall;
					decTotPackageTime += System.Convert.ToDecimal(strTimeToCreate);
					decTimeSaved = decNormalInstall - System.Convert.ToDecimal(strTimeToCreate);
					decTotSaved += decTimeSaved;
					decMoneySaved = decTimeSaved * HrRate;

					//Add the dept names if department view was requested
					if (bDetailView==true)
					{
						if (sDeptHeaders != "")
						{
							for (int k=0;k<arDeptHeaders.Length;k++)
							{
								string sValue = dt.Rows[i][ arDeptGroup[k].ToString() ].ToString();
								dr2[arDeptHeaders[k].ToString()] = sValue;
							}
						}
					}
					//Put the rest of the values in
					dr2["SuccPercent"] = decSuccPercent.ToString();
					dr2["FailPercent"] = decFailPercent.ToString();
					dr2["OffPercent"] = decOffPercent.ToString();
					dr2["SuccRate"] = decSuccRate.ToString();
					dr2["NormalInstall"] = decNormalInstall.ToString();
					dr2["TimeSaved"] = decTimeSaved.ToString();
					dr2["MoneySaved"] = Convert.ToString(decMoneySaved);
					iTotSucc += iSucc;
					iTotFail += iFail;
					iTotOff += iOff;
					iTotTotal += iTotal;
					dtReturn.Rows.Add(dr2);
				}

				//Because we're using one query to get the stats for push we're adding a replacement statement here
				//I'd rather have this statement here because it makes more sense than if it was somewhere else.
				strPackageName = dr["CFG_NAME"].ToString();
				strTimeToCreate = dr["TIME2CREATE"].ToString();
				strTimeToInstall = dr["TIME2INSTALL"].ToString();
				strLastRun = dr["LAST_END"].ToString();
                if (dr["MAC_STATUS"].ToString() == "2")
				{
					int iRetCode = System.Convert.ToInt32(dr["MAC_RETCODE"].ToString());
					//this is a push indicator
					if ( iRetCode < 0 ) 
						iFail+=System.Convert.ToInt32(dr["CompCnt"].ToString());
					//This is a pull indicator
					else
						iSucc+=System.Convert.ToInt32(dr["CompCnt"].ToString());
				}

				else if (dr["MAC_STATUS"].ToString() == "3")
				{
					if (dr["MAC_RETCODE"].ToString() == "1110") iOff+=System.Convert.ToInt32(dr["CompCnt"].ToString());
					if (dr["MAC_RETCODE"].ToString() != "1201" && dr["MAC_RETCODE"].ToString() != "1101") iFail+=System.Convert.ToInt32(dr["CompCnt"].ToString());
				}

			}
			//Put totals back for summary view
			try
			{
				decTotSuccPercent = System.Convert.ToDecimal(iTotSucc)/System.Convert.ToDecimal(iTotTotal);
			}
			catch (System.DivideByZeroException)
			{
				//Don't do this ever
			}
			try
			{
				decTotOffPercent = System.Convert.ToDecimal(iTotOff)/System.Convert.ToDecimal(iTotTotal);
			}
			catch (System.DivideByZeroException)
			{
				//Don't do this ever
			}

			try
			{
				decTotFailPercent = System.Convert.ToDecimal(iTotFail)/System.Convert.ToDecimal(iTotTotal);
			}
			catch (System.DivideByZeroException)
			{
				//Don't do this ever
			}

			try
			{
				decTotSuccRate = decTotSuccPercent + decTotOffPercent;
			}
			catch (System.DivideByZeroException)
			{
				//Don't do this ever
			}

			return dtReturn;
		}

        /// <summary>
        /// Formats with the current culture's short date pattern. A null value gives
        /// DateTime.MinValue's date; DBNull throws InvalidCastException.
        /// </summary>
        public string GetFormattedDate(object dateCol)
        {
			DateTime dt = Convert.ToDateTime(dateCol);
			string dateString  = dt.ToString("d"); 
			return dateString;
        }

		/// <summary>
		/// The "p" format multiplies by 100 and uses the current culture, so 0.75 shows as 75.00
		/// with a percent sign.
		/// </summary>
		public string FormatPercent(object dec)
		{
			decimal fmtDec = Convert.ToDecimal(dec);
			string s = fmtDec.ToString("p");
			return s;
		}

		/// <summary>
		/// Fills the footer from the total fields. Positions are counted back from the last column:
		/// i-11 holds Total Attempted and so on through i-3 for NormalInstall, so those twelve
		/// trailing grid columns must stay in that order. The last three cells are filled only in
		/// summary view, matching the columns hidden in detail view.
		/// </summary>
		public void DoTotals(Object sender, DataGridItemEventArgs e)
		{
			if ( e.Item.ItemType == ListItemType.Footer )
			{
				string strTitle = "Totals";
				// i is the index of the last grid column.
				int i = DataGrid2.Columns.Count - 1;
				//we have to dynamically figure out which columns are visible so we can add the totals string to the first one
				//This may stop being the first column if we add more static columns the the datagrid
				int startcell = 0;
				for (int x=0;x<DataGrid2.Columns.Count;x++)
				{
					if (DataGrid2.Columns[x].Visible == true) 
					{
						startcell = x;
						break;
					}
				}

				e.Item.Cells[startcell].Text = "<b>" + strTitle + "</b>";
				e.Item.Cells[i-11].Text = "<b>" + iTotTotal.ToString() + "</b>";
				e.Item.Cells[i-10].Text = "<b>" + iTotSucc.ToString() + "</b>";
				e.Item.Cells[i-9].Text = "<b>" + iTotFail.ToString() + "</b>";
				e.Item.Cells[i-8].Text = "<b>" + iTotOff.ToString() + "</b>";
				e.Item.Cells[i-7].Text = "<b>" + FormatPercent(decTotSuccPercent) + "</b>";
				e.Item.Cells[i-6].Text = "<b>" + FormatPercent(decTotFailPercent) + "</b>";
				e.Item.Cells[i-5].Text = "<b>" + FormatPercent(decTotOffPercent) + "</b>";
				e.Item.Cells[i-4].Text = "<b>" + FormatPercent(decTotSuccRate) + "</b>";
				e.Item.Cells[i-3].Text = "<b>" + decTotalInstall.ToString() + "</b>";
				if (bDetailView == false)
				{
					e.Item.Cells[i-2].Text = "<b>" + decTotPackageTime.ToString() + "</b>";
					e.Item.Cells[i-1].Text = "<b>" + decTotSaved.ToString() + "</b>";
					e.Item.Cells[i].Text = "<B>" + System.Convert.ToString(decTotSaved * HrRate) + "</b>";
				}
			}	
		}
		/// <summary>
		/// Re-runs the report ordered by the clicked column's sort expression, reading detail view
		/// from session; the cast throws if DetailView was never stored. Every other column's
		/// expression is reset to ASC. The clicked column's expression is flipped for the next
		/// click, so a first click on "Name ASC" sorts ascending and stores "Name DESC".
		/// Expressions and the remembered sort must contain a space, since the field name is cut at
		/// the first space.
		/// </summary>
		public void OnSort(Object Sender, DataGridSortCommandEventArgs e) 
		{	
			bDetailView = (bool) Session["DetailView"];
			
			DG1.Visible = false;
			FormWrapper1.Visible = false;
			FormWrapper2.Visible = false;

			string sSQL = "";

            string sSelect = "MP_ROI.CFG_NAME, MP_ROI.TIME2CREATE, MP_ROI.TIME2INSTALL, LD_TASK.LAST_END, COUNT(LD_TASK_MACHINE.COMPUTER_IDN) AS CompCnt, LD_TASK_MACHINE.MAC_STATUS, LD_TASK_MACHINE.MAC_RETCODE";
            string sFrom = "LD_TASK INNER JOIN LD_TASK_CONFIG ON LD_TASK.LD_TASK_CONFIG_IDN = LD_TASK_CONFIG.LD_TASK_CONFIG_IDN INNER JOIN MP_ROI ON LD_TASK_CONFIG.CFG_NAME = MP_ROI.CFG_NAME INNER JOIN LD_TASK_MACHINE ON LD_TASK.LD_TASK_IDN = LD_TASK_MACHINE.LD_TASK_IDN";
            string sGroupBy = "GROUP BY MP_ROI.CFG_NAME, MP_ROI.TIME2CREATE, MP_ROI.TIME2INSTALL, LD_TASK.LAST_END, LD_TASK_MACHINE.MAC_STATUS, LD_TASK_MACHINE.MAC_RETCODE";
            // The query here joins only through task configurations and has no PkgType condition
            // and no UNION.
            string sWhere = " WHERE LD_TASK_MACHINE.MAC_STATUS IN (2,3) ";
            string sOrderBy = e.SortExpression.ToString() ;
            string sLastSort = (string) Session["LastSort"];
            if (sLastSort == null) sLastSort = "";

            for (int i = 0; i < DataGrid2.Columns.Count; i++) 
			{
				if (DataGrid2.Columns[i].SortExpression != e.SortExpression)
					DataGrid2.Columns[i].SortExpression = DataGrid2.Columns[i].SortExpression.Replace("DESC","ASC") ;
				else 
				{
					string s = DataGrid2.Columns[i].SortExpression .Substring(0,1);
					//This is done to workaround alphabetical sorting of column headers that
					//shows up as alphabetical in ascending mode but won't sort correctly in descending mode
					//This is how we fix it: we check the sortexpression to see if it starts with a Z. If
					//is does then we use the last one used by the datagrid, swap ASC to DESC and reuse the
					//value. The user will see nothing different without this.
					if (s == "Z")
					{
						if (sLastSort != "")
						{
							//only if we are clicking on the same header
							if (DataGrid2.Columns[i].SortExpression.Substring(0,DataGrid2.Columns[i].SortExpression.IndexOf(" ")) == sLastSort.Substring(0,sLastSort.IndexOf(" ")) )
							{
								// Flips the remembered direction only when the last sort used the
								// same field; otherwise the clicked expression is used as it is.
								if (sLastSort.IndexOf("ASC")>0) 
									sLastSort = sLastSort.Replace("ASC","DESC");
								else
									sLastSort = sLastSort.Replace("DESC","ASC");

								sOrderBy = sLastSort;	
								Session["LastSort"] = sLastSort;
							}
							Session["LastSort"] = sOrderBy;
						}
						else
							Session["LastSort"] = sOrderBy;
					}
					else
					{
						if (DataGrid2.Columns[i].SortExpression .IndexOf("ASC")>0) 
							DataGrid2.Columns[i].SortExpression = sOrderBy.Replace("ASC","DESC");
						else
							DataGrid2.Columns[i].SortExpression = sOrderBy.Replace("DESC","ASC");

					  Session["LastSort"] = DataGrid2.Columns[i].SortExpression.ToString();
					}

				}
			}
			// The sort expression goes straight into ORDER BY through BuildSQL.
			sSQL = BuildSQL(sSelect, sFrom, sWhere, sGroupBy, sOrderBy );
			Session["ROI_SQL"] = sSQL;
			
			DataTable dt;
            dt = readOnlyDb.Get_TableValues(sSQL);
			if (dt == null || dt.Rows.Count == 0) 
			{
				DG2.Visible = false;
					Response.Write("<B><Font color=red style='Z-INDEX: 105; LEFT: 8px; POSITION: absolute; TOP: 192px'>" + Resources.WebResources.NoDataReturned + "</font></b>");
			}
			else 
			{
				DataTable dtReturn = GetSummaryTable(dt, bDetailView);
				DG2.Visible = true;
                DG1.Height = "0";
				DataGrid2.DataSource = dtReturn;
				DataGrid2.DataBind();
			}
			TotCount.InnerText = this.iTotTotal.ToString();
			TotHours.InnerText = this.decTotSaved.ToString();
			HourlyRate.InnerText = this.HrRate.ToString();
			TotalSavings.InnerText = Convert.ToString(decTotSaved * HrRate);
		}
		private void EnableInc_CheckedChanged(object sender, System.EventArgs e)
		{
			this.IncludeOptions.Enabled = EnableInc.Checked;
		}

		/// <summary>
		/// Toggles detail view in session, defaulting to false, and labels the button with the
		/// other view before re-running the report.
		/// </summary>
		private void btnDetail_Click(object sender, System.EventArgs e)
		{
            if (Session["DetailView"] == null) Session["DetailView"] = false;
			bDetailView = (bool) Session["DetailView"];
			bDetailView = ! bDetailView;
			Session["DetailView"] = bDetailView;
			if (bDetailView == false) 
			{
				btnDetail.Text = "Department Detail View";
			}
			else
			{
				btnDetail.Text = "Summary View";
			}
			DisplayReport();
		}

		/// <summary>
		/// Builds hidden inputs carrying the current report settings to the schedule page; the
		/// output type is fixed to HTML, the file name is empty, and URL is this page's address
		/// without its query string.
		/// </summary>
		private string BuildPostVals()
		{
			string sUrl = this.Page.Request.Url.AbsoluteUri.ToString();
			if (sUrl.IndexOf("?") > 0) sUrl = sUrl.Substring(0, sUrl.IndexOf("?"));

		    // A stored boolean becomes "True" or "False", which Convert.ToBoolean accepts when the
		    // report is replayed; a missing value becomes "".
		    string sDetailView = System.Convert.ToString(Session["DetailView"]);
			
			return  "<input type=hidden name=cr value=\"" + cr.Text + "\">" +
				"<input type=hidden name=filename value=\"\">" +
				"<input type=hidden name=outputType value=\"HTML\">" +
				"<input type=hidden name=DeptHeaders value=\"" + (string) Session["ROIDeptHeaders"] + "\">" +
				"<input type=hidden name=DeptGroup value=\"" + (string) Session["ROIDeptGroup"] + "\">" +
				"<input type=hidden name=SQL value=\"" + (string) Session["ROI_SQL"] + "\">" +
				"<input type=hidden name=IncludeFilter value=\"" + (string) Session["IncludeFilter"] + "\">" +
				"<input type=hidden name=DeptFilter value=\"" + (string) Session["DeptFilter"] + "\">" + 
				"<input type=hidden name=DetailView value=\"" + sDetailView + "\">" +
				"<input type=hidden name=URL value=\"" + sUrl + "\">" +
				"<input type=hidden name=ReportType value=\"1\">";
		}

		/// <summary>
		/// Writes a form that posts itself at once to the schedule page in a new window with
		/// Operation Schedule; Response.End stops the normal page output.
		/// </summary>
		private void btnSchedule_Click(object sender, System.EventArgs e)
		{
			string sPage = "MP_Report_Schedule.aspx";
			
			Response.Write(	"<HTML><BODY><form name=xfer id=xfer method=post action=" + sPage + " target=\"_blank\">" +
				"<input type=hidden name=Operation value=\"Schedule\">" +
				BuildPostVals() + "</form><script>xfer.submit();</script></BODY></HTML>" );
			Response.End();
		}

		/// <summary>
		/// Same as btnSchedule_Click but posts Operation Save.
		/// </summary>
		private void btnSave_Click(object sender, System.EventArgs e)
		{
			string sPage = "MP_Report_Schedule.aspx";
			Response.Write(	"<HTML><BODY><form name=xfer id=xfer method=post action=" + sPage + " target=\"_blank\">" +
				"<input type=hidden name=Operation value=\"Save\">" +
				BuildPostVals() + "</form><script>xfer.submit();</script></BODY></HTML>" );
			Response.End();
		}

        /// <summary>
        /// Joins the elements with the delimiter, with none after the last; for example
        /// ["Dept","Site"] with "," gives "Dept,Site", and an empty array gives "".
        /// </summary>
        public string ArrayToString(string[] arString, string sDel)
        {
            string sReturn = "";
            for (int i=0;i<arString.Length;i++)
            {
                if (i != arString.Length-1)
                    sReturn = sReturn + arString[i].ToString() + sDel;
                else
                    sReturn = sReturn + arString[i].ToString();
            }
            return sReturn;
        }

		/// <summary>
		/// Shows the include and department filters stored in session, trimmed and prefixed; a
		/// missing or blank value clears its cell.
		/// </summary>
		public void DisplayFilters() 
		{
			string sDepartFilt = (string) Session["DeptFilter"];
			if (sDepartFilt == null) sDepartFilt = "";
			sDepartFilt = sDepartFilt.Trim();
			string sIncFilt = (string) Session["IncludeFilter"];
			if (sIncFilt == null) sIncFilt = "";
			sIncFilt = sIncFilt.Trim();
			if (sIncFilt!="") IncludeFilters.InnerText = "Included Packages: " + sIncFilt;
			else IncludeFilters.InnerText = "";
			if (sDepartFilt!="") DeptFilters.InnerText = "Department Criteria: " + sDepartFilt;
			else DeptFilters.InnerText = "";
		}
	}

}
