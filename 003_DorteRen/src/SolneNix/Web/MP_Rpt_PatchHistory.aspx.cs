/*
 * Builds a patch-task history report page. It reads a report definition, either from a stored
 * report ID or from an XML file named by the cr value, and restores filter and view settings from
 * a saved report record or from page data. It then queries MP_TaskMachine with correlated
 * subqueries over MP_ComputerPatch. Interactive runs go through btnRun_Click, DisplayReport and
 * BuildSQL. A scheduled run starts from LoadSessionState on first load and goes through
 * DisplayScheduledReport, which can also write the result to an Excel, XML or CSV file. Both paths
 * pass the raw rows to GetSummaryTable, which folds adjacent rows into summary rows and
 * accumulates totals that DoTotals writes into the grid footer, while Session carries filters, the
 * detail-view flag and the last SQL across postbacks.
 */
using System;
using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data.SqlClient;
using System.Drawing;
using DorteRen.Web;
using System.Configuration;
using SolneNix.QuabeRex;
using DorteRen.Database;
using SolneNix.Utility;

namespace SolneNix.Web
{
    /// <summary>
    /// Nothing here survives between requests except control state and Session; Page_Load rebuilds
    /// the database handle and reloads the report definition before any postback event handler
    /// runs.
    /// </summary>
    public class PatchHistory : SQLSaveStatePage
    {

        /// <summary>
        /// Result set bound to Grid, rebuilt on each report run with a Master table of summary
        /// rows; BindDataGrid and OnSort also add a second table.
        /// </summary>
        private DataSet m_Ds;
        protected System.Web.UI.HtmlControls.HtmlForm MainForm;
        protected System.Web.UI.HtmlControls.HtmlTable TopFrame;
        protected System.Web.UI.WebControls.TextBox cr;

        protected System.Web.UI.WebControls.Button btnRun;
        protected System.Web.UI.WebControls.Button EditPackagesButton;
        protected System.Web.UI.HtmlControls.HtmlTableRow ShowEnableDepart;
        protected System.Web.UI.WebControls.CheckBox EnableDepartmentsCheckBox;
        protected System.Web.UI.WebControls.Button DepartmentOptionsButton;
        protected System.Web.UI.HtmlControls.HtmlTableRow ShowEnableInc;
        protected System.Web.UI.WebControls.CheckBox EnableIncludeExcludeCheckBox;
        protected System.Web.UI.WebControls.Button IncludeOptionsButton;
        protected System.Web.UI.WebControls.Label lblDateRange;
        protected System.Web.UI.WebControls.Button DateRangeOptionsButton;
        protected System.Web.UI.HtmlControls.HtmlTableRow ShowDate;
        protected SolneNix.Web.DatePicker StartDate;
        protected SolneNix.Web.DatePicker EndDate;
        protected System.Web.UI.WebControls.PlaceHolder FormWrapper1;
        protected System.Web.UI.WebControls.Label DeptHead;
        protected SolneNix.Web.DepartmentSelect Dept;
        protected System.Web.UI.WebControls.PlaceHolder FormWrapper2;
        protected System.Web.UI.WebControls.Label IncHead;
        protected SolneNix.Web.IncludeExclude InEx;
        protected System.Web.UI.HtmlControls.HtmlTable DGTable;
        protected System.Web.UI.HtmlControls.HtmlTableRow DG1;
        protected System.Web.UI.WebControls.DataGrid DataGrid1;
        protected System.Web.UI.HtmlControls.HtmlTableRow DG2;
        protected System.Web.UI.WebControls.Button ScheduleReportButton;
        protected System.Web.UI.WebControls.Button SaveReportButton;
        protected System.Web.UI.HtmlControls.HtmlTable SummaryTable;
        protected System.Web.UI.HtmlControls.HtmlTableCell TotCount;
        protected System.Web.UI.HtmlControls.HtmlTableCell IncludeFilters;
        protected System.Web.UI.HtmlControls.HtmlTableCell DeptFilters;

        protected DorteRen.WebControls.ExpandableGrid Grid;
        protected DataGrid DataGrid2;

        /// <summary>
        /// Page-wide figures filled by GetSummaryTable and read by DoTotals when the footer
        /// renders; the percentages are fractions, so 0.75 means 75 percent.
        /// </summary>
        public decimal decTotPackageTime = 0;
        public decimal decTotSuccPercent = 0;
        public decimal decTotFailPercent = 0;
        public decimal decTotOffPercent = 0;
        public decimal decTotSuccRate = 0;
        /// <summary>
        /// Comma-separated department header names; BuildSQL clears it and GetDeptClause refills
        /// it, and in detail view GetSummaryTable turns each entry into a grid column.
        /// </summary>
        public string sDeptHeaders = "";
        public string sDeptOrder = "";
        /// <summary>
        /// True when the report is grouped by department columns; set from the departments
        /// checkbox, read back from Session on sort, or parsed from the saved DetailView value on a
        /// scheduled run.
        /// </summary>
        public bool bDetailView = false;
        public string sOutputType = "";
        public string sFileName = "";
        private string m_ConString = "";
        /// <summary>
        /// Computer counts for success, fail and off across all summary rows, and their sum.
        /// </summary>
        public int iTotSucc = 0;
        public int iTotFail = 0;
        public int iTotOff = 0;
        public int iTotTotal = 0;
        /// <summary>
        /// Department alias names, index-aligned with the entries of sDeptHeaders; GetSummaryTable
        /// reads raw rows through these names, so each alias must be a column of the query result.
        /// </summary>
        public string[] arDeptGroup = new string[0];
        /// <summary>
        /// Report definition loaded by GetXML; entry 0 configures the include/exclude and date
        /// controls.
        /// </summary>
        private XMLReport xmlFile = new XMLReport();

        /// <summary>
        /// Database handle created in Page_Load from the session connection string; every report
        /// query except the one in LoadChildData runs through it.
        /// </summary>
        SingleDatabase db = null;

        /// <summary>
        /// Styles the three grids, resolves the connection string and calls LoadSessionState. On a
        /// scheduled run with file output, that call can write a file and end the response before
        /// the first-load defaults below are applied.
        /// </summary>
        protected void Page_Load(object sender, System.EventArgs e)
        {
            //Grid 1
            DataGrid1.BackColor = System.Drawing.Color.White;
            DataGrid1.BorderColor = System.Drawing.Color.White;
            DataGrid1.SelectedItemStyle.ForeColor = System.Drawing.Color.White;
            DataGrid1.SelectedItemStyle.BackColor = System.Drawing.ColorTranslator.FromHtml("#9471DE");
            DataGrid1.EditItemStyle.ForeColor = System.Drawing.Color.Black;
            DataGrid1.EditItemStyle.BackColor = System.Drawing.Color.Yellow;
            DataGrid1.ItemStyle.ForeColor = System.Drawing.Color.Black;
            DataGrid1.ItemStyle.BackColor = System.Drawing.ColorTranslator.FromHtml("#DEDFDE");
            DataGrid1.HeaderStyle.ForeColor = System.Drawing.ColorTranslator.FromHtml("#E7E7FF");
            DataGrid1.HeaderStyle.BackColor = System.Drawing.ColorTranslator.FromHtml("#4A3C8C");
            DataGrid1.FooterStyle.ForeColor = System.Drawing.Color.Black;
            DataGrid1.FooterStyle.BackColor = System.Drawing.ColorTranslator.FromHtml("#C6C3C6");
            DataGrid1.PagerStyle.ForeColor = System.Drawing.Color.Black;
            DataGrid1.FooterStyle.BackColor = System.Drawing.ColorTranslator.FromHtml("#C6C3C6");
            //Grid 2 Summary
            Grid.SelectedItemStyle.ForeColor = System.Drawing.ColorTranslator.FromHtml("#F7F7F7");
            Grid.SelectedItemStyle.BackColor = System.Drawing.ColorTranslator.FromHtml("#738A9C");
            Grid.AlternatingItemStyle.BackColor = System.Drawing.ColorTranslator.FromHtml("#F7F7F7");
            Grid.HeaderStyle.ForeColor = System.Drawing.ColorTranslator.FromHtml("#F7F7F7");
            Grid.HeaderStyle.BackColor = System.Drawing.ColorTranslator.FromHtml("#4A3C8C");
            Grid.ItemStyle.ForeColor = System.Drawing.ColorTranslator.FromHtml("#4A3C8C");
            Grid.ItemStyle.BackColor = System.Drawing.ColorTranslator.FromHtml("#E7E7FF");
            Grid.FooterStyle.ForeColor = System.Drawing.ColorTranslator.FromHtml("#4A3C8C");
            Grid.FooterStyle.BackColor = System.Drawing.ColorTranslator.FromHtml("#B5C7DE");
            Grid.PagerStyle.ForeColor = System.Drawing.ColorTranslator.FromHtml("#4A3C8C");
            Grid.PagerStyle.BackColor = System.Drawing.ColorTranslator.FromHtml("#E7E7FF");
            //Grid3 Details
            DataGrid2.BackColor = System.Drawing.Color.White;
            DataGrid2.BorderColor = System.Drawing.ColorTranslator.FromHtml("#E7E7FF");
            DataGrid2.AlternatingItemStyle.BackColor = System.Drawing.ColorTranslator.FromHtml("#F7F7F7");
            DataGrid2.SelectedItemStyle.ForeColor = System.Drawing.ColorTranslator.FromHtml("#F7F7F7");
            DataGrid2.SelectedItemStyle.BackColor = System.Drawing.ColorTranslator.FromHtml("#738A9C");
            DataGrid2.ItemStyle.ForeColor = System.Drawing.ColorTranslator.FromHtml("#4A3C8C");
            DataGrid2.ItemStyle.BackColor = System.Drawing.ColorTranslator.FromHtml("#E7E7FF");
            DataGrid2.HeaderStyle.ForeColor = System.Drawing.ColorTranslator.FromHtml("#F7F7F7");
            DataGrid2.HeaderStyle.BackColor = System.Drawing.ColorTranslator.FromHtml("#4A3C8C");
            DataGrid2.FooterStyle.ForeColor = System.Drawing.ColorTranslator.FromHtml("#4A3C8C");
            DataGrid2.FooterStyle.BackColor = System.Drawing.ColorTranslator.FromHtml("#B5C7DE");
            DataGrid2.PagerStyle.ForeColor = System.Drawing.ColorTranslator.FromHtml("#4A3C8C");
            DataGrid2.PagerStyle.BackColor = System.Drawing.ColorTranslator.FromHtml("#E7E7FF");
            // The handler is attached on every request because event wiring is not kept across
            // postbacks; Grid raises this event to learn which user control renders an expanded
            // row.
            Grid.TemplateSelection += new DorteRen.WebControls.ExpandableGridTemplateSelectionEventHandler(Grid_TemplateSelection);
            string sConnectString = "";
            // The connection string is cached in Session. When it is absent or empty, the
            // read-only string from QuabeRex is used and stored so that later requests and
            // LoadChildData find it.
            if (Session["connectString"] != null)
                sConnectString = Session["connectString"].ToString();
            if (sConnectString.Length == 0)
            {
                sConnectString = SolneNix.QuabeRex.QuabeRex.GetReadonlyConString;
                Session["connectString"] = sConnectString;
            }
            db = new SingleDatabase(sConnectString);
            // Must come after db is created, because a scheduled run inside LoadSessionState
            // queries through it.
            LoadSessionState();
            // First-load defaults: no date filter and no grids or option panels shown. Both filter
            // options start switched off, with their buttons disabled until the checkboxes are
            // ticked.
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
                EnableIncludeExcludeCheckBox.Checked = false;
                EnableDepartmentsCheckBox.Checked = false;
                IncludeOptionsButton.Enabled = false;
                DepartmentOptionsButton.Enabled = false;
            }
        }

        /// <summary>
        /// Loads the report definition named by cr into xmlFile, taking cr from the query string
        /// first and then from the form post, and mirrors it into the cr text box. A numeric value
        /// is treated as a stored report ID. If converting or fetching that ID fails for any
        /// reason, the value is treated as a site-relative file name with '.xml' appended. Throws
        /// ArgumentException when cr is empty or the loaded definition has no entries. Needs
        /// m_ConString set first.
        /// </summary>
        private void GetXML()
        {
            string sFile = "";
            if (Request.QueryString["cr"] != null)
                sFile = Request.QueryString["cr"].ToString();
            else if (Request.Form["cr"] != null)
                sFile = Request.Form["cr"].ToString();
            cr.Text = sFile;

            if (sFile.Length == 0)
            {
                throw new ArgumentException("The cr value must be set");
            }

            bool bLoaded = false;
            try
            {
                try
                {
                    // Is it a report ID in the database?
                    int iReportID = System.Convert.ToInt32(sFile);
                    ReportSDatabase sdb = new ReportSDatabase(m_ConString);
                    ReportSItem ri = sdb.GetReport(iReportID);
                    System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
                    // With no resolver, the stored report text is parsed without fetching any
                    // external DTD or entity it refers to.
                    xmlDoc.XmlResolver = null;
                    xmlDoc.LoadXml(ri.ReportText);
                    System.Xml.XmlNodeReader reader = new System.Xml.XmlNodeReader(xmlDoc.DocumentElement);
                    this.xmlFile.Load(reader);
                }
                catch
                {
                    // It's a filename
                    sFile = Server.MapPath(sFile + ".xml");
                    // Example: cr 'Reports/Patch' maps to the physical path of Reports/Patch.xml
                    // under the site. If this load also throws, bLoaded stays false and that
                    // exception propagates unchanged through the finally block.
                    xmlFile.Load(sFile);
                }
                bLoaded = true;
            }
            finally
            {
                // Runs only after a successful load, so a failed load is reported by its own
                // exception rather than this one.
                if (bLoaded && xmlFile.Count == 0)
                    throw new ArgumentException("File " + cr.Text + ".xml does not contain a valid report.");
            }
        }
        /// <summary>
        /// Applies URL decoding twice, undoing two layers of encoding; for example '%2520' becomes
        /// '%20' and then a space.
        /// </summary>
        private string DecodeValue(string encodedValue)
        {
            string origVal = Server.UrlDecode(encodedValue);
            origVal = Server.UrlDecode(origVal);
            return origVal;
        }

        /// <summary>
        /// Gathers saved report settings from one of two sources: a stored report record when
        /// RunReport holds a positive ID, or page data otherwise. It then applies the report
        /// definition to the include/exclude and date controls. Only on a scheduled first load does
        /// it push the settings into fields and Session and render the report at once; interactive
        /// requests stop after configuring the controls.
        /// </summary>
        private void LoadSessionState()
        {
            string sFilename = "";
            string sGroup = "";
            string sSQL = "";
            string sScheduled = "";
            string sOutputType = "";
            string sDetailView = "";
            string sDeptGroup = "";
            string sDeptFilter = "";
            string sIncludeFilter = "";

            // Page_Load has normally cached the connection string in Session already;
            // LDMS.ConnectionString is the fallback when it has not.
            m_ConString = (string)Session["connectString"];
            if (m_ConString == null || m_ConString.Length == 0)
            {
                m_ConString = LDMS.ConnectionString;
            }

            // Loads xmlFile before xmlFile[0] is read below; it throws when no cr value was
            // supplied, so every request to this page needs one.
            GetXML();

            string sReport = "";
            int iCR = -1;

            // A missing or non-numeric RunReport value becomes -1, and zero or negative IDs fall
            // through to reading page data.
            sReport = SolneNix.Utility.Web.GetDataFromPage(this.Page, "RunReport");
            try
            {
                iCR = System.Convert.ToInt32(sReport);
            }
            catch
            {
                iCR = -1;
            }
            // If it's a report get its SQL
            if (iCR > 0)
            {
                ReportListDatabase rldb = null;
                rldb = new ReportListDatabase(m_ConString);
                ReportItem rItem = rldb.GetReport(iCR);
                if (rItem != null)
                {
                    // Only records with a URL are used. Every value except filename passes through
                    // DecodeValue, and cr.Text is overwritten with the stored cr.
                    if (rItem.URL.Length > 0)
                    {
                        sScheduled = DecodeValue(rItem.Items["Scheduled"]);
                        sSQL = DecodeValue(rItem.Items["SQL"]);
                        cr.Text = DecodeValue(rItem.Items["cr"]);
                        sDetailView = DecodeValue(rItem.Items["DetailView"]);
                        sDeptHeaders = DecodeValue(rItem.Items["DeptHeaders"]);
                        sDeptGroup = DecodeValue(rItem.Items["DeptGroup"]);
                        sDeptFilter = DecodeValue(rItem.Items["DeptFilter"]);
                        sIncludeFilter = DecodeValue(rItem.Items["IncludeFilter"]);
                        sFilename = rItem.Items["filename"];
                        sOutputType = DecodeValue(rItem.Items["outputType"]);
                    }
                    else
                    {
                        Response.Write("The URL is missing from the database.\r\n");
                    }
                }
            }
            else
            {
                // Scheduled is read on every request, but the other settings only on first load.
                // On a postback they stay empty, and the only code that reads them runs on first
                // load.
                sScheduled = SolneNix.Utility.Web.GetDataFromPage(this.Page, "Scheduled");
                if (!IsPostBack)
                {
                    sSQL = SolneNix.Utility.Web.GetDataFromPage(this.Page, "SQL");
                    cr.Text = SolneNix.Utility.Web.GetDataFromPage(this.Page, "cr");
                    sDetailView = SolneNix.Utility.Web.GetDataFromPage(this.Page, "DetailView");
                    sDeptHeaders = SolneNix.Utility.Web.GetDataFromPage(this.Page, "DeptHeaders");
                    sDeptGroup = SolneNix.Utility.Web.GetDataFromPage(this.Page, "DeptGroup");
                    sDeptFilter = SolneNix.Utility.Web.GetDataFromPage(this.Page, "DeptFilter");
                    sIncludeFilter = SolneNix.Utility.Web.GetDataFromPage(this.Page, "IncludeFilter");
                    sGroup = SolneNix.Utility.Web.GetDataFromPage(this.Page, "Group");
                    sOutputType = SolneNix.Utility.Web.GetDataFromPage(this.Page, "OutputType");
                    sFilename = SolneNix.Utility.Web.GetDataFromPage(this.Page, "FileName");
                }
            }
            // Expected information stored in xmlFile object

            if (xmlFile[0].LSIAttrib.Length == 0)
            {
                // An empty LSIAttrib means the definition has no include/exclude list, so the
                // control is hidden and its checkbox, button and row are disabled; otherwise the
                // control is filled from the definition.
                InEx.Visible = false;
                EnableIncludeExcludeCheckBox.Checked = false;
                EnableIncludeExcludeCheckBox.Enabled = false;
                IncludeOptionsButton.Enabled = false;
                ShowEnableInc.Disabled = true;
            }
            else
            {
                InEx.SetXMLValues(xmlFile[0]);
            }
            if (xmlFile[0].ShowDate)
            {
                // StartDate compares with '>=' so the start day is included; the pickers become
                // visible only when the date range button is toggled.
                StartDate.SetXMLValues(xmlFile[0].StartDate);
                StartDate.Operation = ">=";
                EndDate.SetXMLValues(xmlFile[0].EndDate);
            }



            bool bScheduled = false;
            // The comparison goes through ToUpper, so 'yes' and 'Yes' also select the scheduled
            // path; an empty value means an interactive run.
            if (sScheduled.ToUpper() == "YES")
                bScheduled = true;
            else
                bScheduled = false;
            // A scheduled report renders only on the first load; later postbacks from the rendered
            // page do not render it again.
            if (!IsPostBack & bScheduled)
            {
                // The SQL gets one more URL decode, and line breaks and tabs become spaces.
                // Doubled quotes are collapsed, so ''Yes'' becomes 'Yes' and ''%'' becomes '%'.
                sSQL = Server.UrlDecode(sSQL).Replace("\r\n", " ").Replace("\t", " ").Replace("''Yes''", "'Yes'").Replace("''%''", "'%'");
                // Convert.ToBoolean accepts only true or false text, ignoring case; an empty or
                // any other value throws FormatException.
                bDetailView = System.Convert.ToBoolean(sDetailView);
                Session["DetailView"] = bDetailView;
                Session["DeptHeaders"] = sDeptHeaders;
                Session["TaskMachineDeptGroup"] = sDeptGroup;
                // Splitting on commas gives the department aliases that GetSummaryTable reads from
                // each row; an empty DeptGroup yields one empty entry.
                arDeptGroup = sDeptGroup.Split(new char[] { ',' });
                Session["DeptFilter"] = sDeptFilter;
                Session["IncludeFilter"] = sIncludeFilter;
                // Path.GetFileName keeps only the final name, so any directory part in the stored
                // filename is dropped before it is joined to the report folder.
                sFileName = System.IO.Path.GetFileName(sFilename);
                this.sOutputType = sOutputType;
                DisplayScheduledReport(sSQL);
            }
        }

        //EDIT GROUPS
        public void DoItemEdit(object sender, DataGridCommandEventArgs e)
        {
            // Puts the clicked row of DataGrid1 into edit mode and reloads the data through
            // BindDataGrid.
            DataGrid1.EditItemIndex = e.Item.ItemIndex;
            BindDataGrid();
        }

        //CANCEL GROUPS
        public void DoItemCancel(object sender, DataGridCommandEventArgs e)
        {
            // Leaves edit mode without applying anything, then reloads.
            DataGrid1.EditItemIndex = -1;
            BindDataGrid();
        }
        //UPDATE GROUPS
        public void DoItemUpdate(object sender, DataGridCommandEventArgs e)
        {
            // Leaves edit mode and reloads; no value from the edited row is read or stored here.
            DataGrid1.EditItemIndex = -1;
            BindDataGrid();

        }

        /// <summary>
        /// Returns the input unchanged when it parses as a double in the current culture, and '0'
        /// otherwise, so '1.5' stays '1.5' and 'n/a' becomes '0'. A null string converts to 0
        /// without error, so null is returned as null.
        /// </summary>
        public string NaN2Zero(string s)
        {
            try
            {
                System.Convert.ToDouble(s);
                return s;
            }
            catch
            {
                return "0";
            }
        }

        /// <summary>
        /// Runs the package query with no date, include or department clauses into the Master table
        /// and binds the whole DataSet to Grid. The Details table is left empty here; LoadChildData
        /// fills it if called afterwards.
        /// </summary>
        public void BindDataGrid()
        {
            m_Ds = new DataSet();
            m_Ds.Tables.Add("Master");
            m_Ds.Tables.Add("Details");
            // Each distinct row is one task outcome with status 2, 3 or 7. CompCnt counts
            // MP_TaskMachine rows with the same task name, end time, status and return code.
            // AlreadyPatched equals CompCnt when the row's computer has MP_ComputerPatch records
            // whose Vul_ID occurs inside tm.Vulnerabilities, detected before Last_Start, and every
            // such record is marked 'Yes'; otherwise it is 0. NotApplicable equals CompCnt when
            // the computer has matching records not marked 'Yes' and all of those have Detected =
            // 0.
            string sSQL = @"
                SELECT	DISTINCT tm.Task_Name,
                        tm.Vulnerabilities,
                        tm.Last_End, 
                        (SELECT COUNT(Computer_IDN) FROM MP_TaskMachine WHERE Task_Name = tm.Task_Name AND Last_End = tm.Last_End AND MAC_Status = tm.MAC_Status AND MAC_RetCode = tm.MAC_RetCode) AS CompCnt, 
	                    CASE WHEN (SELECT COUNT(*) FROM MP_ComputerPatch WHERE PatchDetectedDate < tm.Last_Start AND Computer_IDN = tm.Computer_IDN AND PatchDetected = 'Yes' AND tm.Vulnerabilities LIKE '%' + Vul_ID + '%') > 0 AND (SELECT COUNT(*) FROM MP_ComputerPatch WHERE PatchDetectedDate < tm.Last_Start AND Computer_IDN = tm.Computer_IDN AND PatchDetected = 'Yes' AND tm.Vulnerabilities LIKE '%' + Vul_ID + '%') = (SELECT COUNT(*) FROM MP_ComputerPatch WHERE PatchDetectedDate < tm.Last_Start AND Computer_IDN = tm.Computer_IDN AND tm.Vulnerabilities LIKE '%' + Vul_ID + '%') THEN (SELECT COUNT(Computer_IDN) FROM MP_TaskMachine WHERE Task_Name = tm.Task_Name AND Last_End = tm.Last_End AND MAC_Status = tm.MAC_Status AND MAC_RetCode = tm.MAC_RetCode) ELSE 0 END AS AlreadyPatched,
                        CASE WHEN (SELECT COUNT(*) FROM MP_ComputerPatch WHERE PatchDetected != 'Yes' AND Computer_IDN = tm.Computer_IDN AND Detected = 0 AND tm.Vulnerabilities LIKE '%' + Vul_ID + '%') > 0 AND (SELECT COUNT(*) FROM MP_ComputerPatch WHERE PatchDetected != 'Yes' AND Computer_IDN = tm.Computer_IDN AND Detected = 0 AND tm.Vulnerabilities LIKE '%' + Vul_ID + '%') = (SELECT COUNT(*) FROM MP_ComputerPatch WHERE PatchDetected != 'Yes' AND Computer_IDN = tm.Computer_IDN AND tm.Vulnerabilities LIKE '%' + Vul_ID + '%') THEN (SELECT COUNT(Computer_IDN) FROM MP_TaskMachine WHERE Task_Name = tm.Task_Name AND Last_End = tm.Last_End AND MAC_Status = tm.MAC_Status AND MAC_RetCode = tm.MAC_RetCode) ELSE 0 END AS NotApplicable,
                        tm.MAC_Status, 
                        tm.MAC_RetCode
                FROM	MP_TaskMachine tm
                WHERE	tm.MAC_Status IN (2,3,7)
                AND     tm.Vulnerabilities IS NOT NULL";
            // Merge copies the returned rows and columns into the empty Master table, giving it
            // the query's schema.
            m_Ds.Tables[0].Merge(db.Get_TableValues(sSQL));

            // When there are no rows, a fixed red notice is written into the response ahead of the
            // page markup and Grid is not rebound.
            if (m_Ds.Tables[0] == null || m_Ds.Tables[0].Rows.Count == 0)
            {
                Response.Write(@"<B><Font color=red style='Z-INDEX: 105; LEFT: 8px; POSITION: absolute; TOP: 192px'>There are no scheduled task records or the database is not configured properly.</font></b>");
            }
            else
            {
                Grid.DataSource = m_Ds;
                Grid.DataBind();
            }
        }

        /// <summary>
        /// Every expanded row uses the same ChildGrid.ascx template.
        /// </summary>
        private void Grid_TemplateSelection(object sender, DorteRen.WebControls.ExpandableGridTemplateSelectionEventArgs e)
        {
            e.TemplateFilename = "ChildGrid.ascx";
        }

        /// <summary>
        /// Assembles a SELECT by appending three optional conditions to the WHERE text in order:
        /// the date range, the included-task list and the department condition. Each is joined with
        /// ' AND ', or with ' WHERE ' when sWhere starts empty. Department joins, select columns
        /// and group-by parts are gathered only when sGroupBy is non-empty. It also resets
        /// sDeptHeaders and sDeptOrder, so GetSummaryTable sees only headers from this build.
        /// </summary>
        public string BuildSQL(string sSelect, string sFrom, string sWhere, string sGroupBy, string sOrder)
        {
            string sSQL = "";
            string sDateClause = BuildDateClause();
            string sAdd1 = "";
            string sAdd2 = "";
            string sAdd3 = "";
            string sAdd4 = "";
            string sInEx = GetInExClause();
            string sCombo = "";

            sDeptHeaders = "";
            sDeptOrder = "";

            if (sGroupBy.Length > 0)
                GetDeptClause(ref sAdd1, ref sAdd2, ref sAdd3, ref sAdd4, ref sDeptOrder);

            // Example: given sWhere ' WHERE tm.MAC_Status IN (2,3,7)' and a date range, the result
            // is that text plus ' AND ' and the BETWEEN clause. With an empty sWhere, the date
            // clause would follow ' WHERE ' instead.
            string sAppend = " AND ";
            if (sWhere.Length == 0)
                sAppend = " WHERE ";
            sFrom += sAdd2;
            sSelect += sAdd1;
            sGroupBy += sAdd4;
            if (sDateClause != "")
            {
                sWhere = sWhere + sAppend + sDateClause;
                sAppend = " AND ";
            }
            if (sInEx != "")
            {
                sWhere = sWhere + sAppend + sInEx;
                sAppend = " AND ";
            }
            if (sAdd3 != "")
            {
                sWhere = sWhere + sAppend + sAdd3;
                sAppend = " AND ";
            }


            // A null sOrder suppresses ORDER BY and a non-empty one is used as given. An empty one
            // falls back to the department order, but only in detail view and only when
            // GetDeptClause produced one.
            if (sOrder == null)
                sCombo = "";
            else if (sOrder != "")
                sCombo = " ORDER BY " + sOrder;
            else
            {
                if (bDetailView)
                    if (sDeptOrder != "")
                        sCombo = " ORDER BY " + sDeptOrder;
            }

            // The pieces are joined with single spaces, so an empty group-by or order leaves extra
            // spaces that SQL ignores.
            sSQL += "SELECT " + sSelect + " FROM " + sFrom + " " + sWhere + " " + sGroupBy + " " + sCombo;
            return sSQL;
        }

        /// <summary>
        /// Fetches patch records for every computer that has a task row with status 2, 3 or 7,
        /// paired with that row's task name, and merges them into the second table of m_Ds. It
        /// builds its own SingleDatabase from the session string rather than using the db field. It
        /// needs m_Ds to hold two tables already, as BindDataGrid and OnSort create.
        /// </summary>
        private void LoadChildData()
        {
            string sSQL = @"
                SELECT	DISTINCT tm.Task_Name,
                        cp.Computer_IDN,
		                cp.Vul_ID,
		                cp.Detected,
		                cp.Lang,
		                cp.LastScanDate,
		                cp.Patch,
		                cp.Reason,
		                cp.Expected,
		                cp.Found,
		                cp.DateDetected,
		                cp.PatchInstallSucceeded,
		                cp.PatchDetected,
		                cp.PatchDetectedDate,
		                cp.PatchInstallDate,
		                cp.PatchInstallStatus,
		                cp.Updated
                FROM	MP_ComputerPatch cp JOIN
		                MP_TaskMachine tm ON cp.Computer_IDN = tm.Computer_IDN
                WHERE   tm.MAC_Status IN (2, 3, 7)";
            SingleDatabase db = new SingleDatabase((string)Session["connectString"]);
            m_Ds.Tables[1].Merge(db.Get_TableValues(sSQL));
        }

        /// <summary>
        /// Shows the unfiltered package list in DG1 and hides the report grid row and both option
        /// panels.
        /// </summary>
        protected void EditPackagesButton_Click(object sender, System.EventArgs e)
        {
            BindDataGrid();
            DG1.Visible = true;
            DG2.Height = "0";
            DG2.Visible = false;
            FormWrapper1.Visible = false;
            FormWrapper2.Visible = false;
        }

        /// <summary>
        /// The label text doubles as the date-filter switch: 'All Dates' means no clause. Otherwise
        /// both pickers are written as month/day/year without zero padding, so month 3, day 7 of
        /// year Y gives '3/7/Y'. BETWEEN includes both ends.
        /// </summary>
        private string BuildDateClause()
        {
            if (lblDateRange.Text == "All Dates")
                return "";
            else
            {
                string sMonth1 = StartDate.Month.ToString();
                string sMonth2 = EndDate.Month.ToString();
                string sDay1 = StartDate.Day.ToString();
                string sDay2 = EndDate.Day.ToString();
                string sYear1 = StartDate.Year.ToString();
                string sYear2 = EndDate.Year.ToString();
                string sDate1 = sMonth1 + "/" + sDay1 + "/" + sYear1;
                string sDate2 = sMonth2 + "/" + sDay2 + "/" + sYear2;
                return " (((tm.Last_End) Between '" + sDate1.ToString() + "' And '" + sDate2.ToString() + "'))";
            }
        }

        /// <summary>
        /// Returns an empty string unless the include/exclude option is ticked and the control
        /// yields a non-empty list. The list is inserted verbatim inside IN (...), so it must
        /// already be valid SQL list text. The raw list is also kept in Session for DisplayFilters
        /// and BuildPostVals.
        /// </summary>
        private string GetInExClause()
        {
            string sFilter = "";

            if (EnableIncludeExcludeCheckBox.Checked)
            {
                sFilter = InEx.GetIncluded();
                if (sFilter.Length > 0)
                {
                    Session["IncludeFilter"] = sFilter.ToString();
                    sFilter = " tm.Task_Name IN (" + sFilter + ") ";
                }
            }
            return sFilter;
        }

        /// <summary>
        /// When the departments option is ticked, asks Dept to build select, from, where, order and
        /// header text, then adapts them to the task-machine query. 'AX' in the where text becomes
        /// MP_TaskMachine, from and select gain a leading comma, and each select item is split into
        /// a group-by expression and an alias. Aliases and headers go into fields and Session for
        /// GetSummaryTable and BuildPostVals, and the caller's variables receive the rest through
        /// ref.
        /// </summary>
        private void GetDeptClause(ref string sSelect, ref string sFrom, ref string sWhere, ref string sGroupBy, ref string sDeptOrder)
        {
            if (EnableDepartmentsCheckBox.Checked)
            {
                Session["DeptFilter"] = Dept.GetOperations();
                DeptFilters.InnerText = "Department Criteria: " + Dept.GetOperations();
                string sDGroupBy = "";
                string sDeptHeaders = "";
                Dept.BuildSQL(ref sSelect, ref sFrom, ref sWhere, ref sDGroupBy, ref sDeptHeaders);

                if (sSelect.Length > 0)
                {
                    string sWhereHold = sWhere.Replace("AX", "MP_TaskMachine");
                    sWhere = sWhereHold;
                    sFrom = ", " + sFrom;
                    // Each comma-separated item must contain 'as'. Text before the first 'as' goes
                    // to the group-by list, and text starting three characters after it becomes
                    // the alias. For example, 'd.Name as Dept' adds ', d.Name ' to the group-by
                    // and 'Dept' to arDeptGroup. An item without 'as' makes Substring throw, and a
                    // comma inside an expression splits it into two items.
                    string[] ar = sSelect.Split(new char[] { ',' });
                    arDeptGroup = new string[ar.Length];
                    for (int i = 0; i < ar.Length; i++)
                    {
                        sGroupBy = sGroupBy + ", " + ar[i].Substring(0, ar[i].IndexOf("as"));
                        arDeptGroup[i] = ar[i].Substring(ar[i].IndexOf("as") + 3);
                    }
                    sSelect = ", " + sSelect;
                    // Dept returns headers separated by CRLF; they are rejoined with commas so
                    // they line up index by index with arDeptGroup.
                    this.sDeptHeaders = sDeptHeaders.Replace("\r\n", ",");
                    Session["TaskMachineDeptHeaders"] = this.sDeptHeaders;
                    Session["TaskMachineDeptGroup"] = ArrayToString(arDeptGroup, ",");
                    // Dept's own group-by text becomes the ORDER BY fallback that BuildSQL uses in
                    // detail view.
                    sDeptOrder = sDGroupBy;
                }
            }
        }
        /// <summary>
        /// Toggles between no date filter and the selected range. BuildDateClause checks this label
        /// text, so changing the wording would change the filter.
        /// </summary>
        protected void DateRangeOptionsButton_Click(object sender, System.EventArgs e)
        {
            if (lblDateRange.Text == "All Dates")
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
        /// Opens or closes the department panel and closes the include panel and both grid rows, so
        /// at most one option panel shows.
        /// </summary>
        protected void DepartmentOptionsButton_Click(object sender, System.EventArgs e)
        {
            DG1.Visible = false;
            DG1.Height = "0";
            DG2.Visible = false;
            DG2.Height = "0";
            FormWrapper1.Visible = !FormWrapper1.Visible;
            FormWrapper2.Visible = false;

            SetDepartVisible(FormWrapper1.Visible);
            SetIncludeVisible(false);
        }

        /// <summary>
        /// Only removes any client onclick handler from the department button; the argument is not
        /// read.
        /// </summary>
        private void SetDepartVisible(bool bVisible)
        {
            DepartmentOptionsButton.Attributes.Remove("onclick");
        }

        /// <summary>
        /// Opens or closes the include panel and closes the department panel and both grid rows.
        /// </summary>
        protected void IncludeOptionsButton_Click(object sender, System.EventArgs e)
        {
            DG1.Visible = false;
            DG2.Visible = false;
            DG1.Height = "0";
            DG2.Height = "0";
            FormWrapper2.Visible = !FormWrapper2.Visible;
            FormWrapper1.Visible = false;

            SetDepartVisible(false);
            SetIncludeVisible(FormWrapper2.Visible);
        }

        /// <summary>
        /// Removes the button's client onclick handler and, when the include panel is now open,
        /// fills the control's lists. It checks FormWrapper2 directly, which both callers have
        /// already set to the value they pass.
        /// </summary>
        private void SetIncludeVisible(bool bVisible)
        {
            IncludeOptionsButton.Attributes.Remove("onclick");
            if (FormWrapper2.Visible)
            {
                InEx.PopulateLists();
            }
        }

        /// <summary>
        /// Unticking disables the button and also hides the department panel; ticking only enables
        /// the button.
        /// </summary>
        protected void EnableDepartmentsCheckBox_CheckedChanged(object sender, System.EventArgs e)
        {
            DepartmentOptionsButton.Enabled = EnableDepartmentsCheckBox.Checked;
            if (!EnableDepartmentsCheckBox.Checked)
            {
                FormWrapper1.Visible = false;
                SetDepartVisible(FormWrapper1.Visible);
            }
        }

        /// <summary>
        /// Detail view is tied to the departments checkbox. The flag is saved in Session because
        /// OnSort casts it back on a later postback and throws if it was never set.
        /// </summary>
        protected void btnRun_Click(object sender, System.EventArgs e)
        {
            Session["DetailView"] = EnableDepartmentsCheckBox.Checked;
            bDetailView = EnableDepartmentsCheckBox.Checked;
            DisplayReport();
        }

        /// <summary>
        /// Runs the interactive report. It builds the filtered query through BuildSQL from the
        /// sSQL2 select list, saves it in Session for the schedule and save buttons, then
        /// summarises the rows and binds Grid. The summary table is shown only outside detail view.
        /// </summary>
        private void DisplayReport()
        {
            SummaryTable.Visible = !bDetailView;
            IncludeFilters.InnerText = "";
            DeptFilters.InnerText = "";
            DG1.Visible = false;
            FormWrapper1.Visible = false;
            FormWrapper2.Visible = false;
            string sSQL = @"
                SELECT	DISTINCT tm.Task_Name,
                        tm.Vulnerabilities,
		                tm.Last_End, 
		                (SELECT COUNT(Computer_IDN) FROM MP_TaskMachine WHERE Task_Name = tm.Task_Name AND Last_End = tm.Last_End AND MAC_Status = tm.MAC_Status AND MAC_RetCode = tm.MAC_RetCode) AS CompCnt, 
	                    CASE WHEN (SELECT COUNT(*) FROM MP_ComputerPatch WHERE PatchDetectedDate < tm.Last_Start AND Computer_IDN = tm.Computer_IDN AND PatchDetected = 'Yes' AND tm.Vulnerabilities LIKE '%' + Vul_ID + '%') > 0 AND (SELECT COUNT(*) FROM MP_ComputerPatch WHERE PatchDetectedDate < tm.Last_Start AND Computer_IDN = tm.Computer_IDN AND PatchDetected = 'Yes' AND tm.Vulnerabilities LIKE '%' + Vul_ID + '%') = (SELECT COUNT(*) FROM MP_ComputerPatch WHERE PatchDetectedDate < tm.Last_Start AND Computer_IDN = tm.Computer_IDN AND tm.Vulnerabilities LIKE '%' + Vul_ID + '%') THEN (SELECT COUNT(Computer_IDN) FROM MP_TaskMachine WHERE Task_Name = tm.Task_Name AND Last_End = tm.Last_End AND MAC_Status = tm.MAC_Status AND MAC_RetCode = tm.MAC_RetCode) ELSE 0 END AS AlreadyPatched,
                        CASE WHEN (SELECT COUNT(*) FROM MP_ComputerPatch WHERE PatchDetected != 'Yes' AND Computer_IDN = tm.Computer_IDN AND Detected = 0 AND tm.Vulnerabilities LIKE '%' + Vul_ID + '%') > 0 AND (SELECT COUNT(*) FROM MP_ComputerPatch WHERE PatchDetected != 'Yes' AND Computer_IDN = tm.Computer_IDN AND Detected = 0 AND tm.Vulnerabilities LIKE '%' + Vul_ID + '%') = (SELECT COUNT(*) FROM MP_ComputerPatch WHERE PatchDetected != 'Yes' AND Computer_IDN = tm.Computer_IDN AND tm.Vulnerabilities LIKE '%' + Vul_ID + '%') THEN (SELECT COUNT(Computer_IDN) FROM MP_TaskMachine WHERE Task_Name = tm.Task_Name AND Last_End = tm.Last_End AND MAC_Status = tm.MAC_Status AND MAC_RetCode = tm.MAC_RetCode) ELSE 0 END AS NotApplicable,
		                tm.MAC_Status, 
		                tm.MAC_RetCode
                FROM	MP_TaskMachine tm
                WHERE	tm.MAC_Status IN (2,3,7)
                AND     tm.Vulnerabilities IS NOT NULL";
            string sSQL2 = @"
                        DISTINCT tm.Task_Name,
                        tm.Vulnerabilities,
		                tm.Last_End, 
		                (SELECT COUNT(Computer_IDN) FROM MP_TaskMachine WHERE Task_Name = tm.Task_Name AND Last_End = tm.Last_End AND MAC_Status = tm.MAC_Status AND MAC_RetCode = tm.MAC_RetCode) AS CompCnt, 
	                    CASE WHEN (SELECT COUNT(*) FROM MP_ComputerPatch WHERE PatchDetectedDate < tm.Last_Start AND Computer_IDN = tm.Computer_IDN AND PatchDetected = 'Yes' AND tm.Vulnerabilities LIKE '%' + Vul_ID + '%') > 0 AND (SELECT COUNT(*) FROM MP_ComputerPatch WHERE PatchDetectedDate < tm.Last_Start AND Computer_IDN = tm.Computer_IDN AND PatchDetected = 'Yes' AND tm.Vulnerabilities LIKE '%' + Vul_ID + '%') = (SELECT COUNT(*) FROM MP_ComputerPatch WHERE PatchDetectedDate < tm.Last_Start AND Computer_IDN = tm.Computer_IDN AND tm.Vulnerabilities LIKE '%' + Vul_ID + '%') THEN (SELECT COUNT(Computer_IDN) FROM MP_TaskMachine WHERE Task_Name = tm.Task_Name AND Last_End = tm.Last_End AND MAC_Status = tm.MAC_Status AND MAC_RetCode = tm.MAC_RetCode) ELSE 0 END AS AlreadyPatched,
                        CASE WHEN (SELECT COUNT(*) FROM MP_ComputerPatch WHERE PatchDetected != 'Yes' AND Computer_IDN = tm.Computer_IDN AND Detected = 0 AND tm.Vulnerabilities LIKE '%' + Vul_ID + '%') > 0 AND (SELECT COUNT(*) FROM MP_ComputerPatch WHERE PatchDetected != 'Yes' AND Computer_IDN = tm.Computer_IDN AND Detected = 0 AND tm.Vulnerabilities LIKE '%' + Vul_ID + '%') = (SELECT COUNT(*) FROM MP_ComputerPatch WHERE PatchDetected != 'Yes' AND Computer_IDN = tm.Computer_IDN AND tm.Vulnerabilities LIKE '%' + Vul_ID + '%') THEN (SELECT COUNT(Computer_IDN) FROM MP_TaskMachine WHERE Task_Name = tm.Task_Name AND Last_End = tm.Last_End AND MAC_Status = tm.MAC_Status AND MAC_RetCode = tm.MAC_RetCode) ELSE 0 END AS NotApplicable,
                        tm.MAC_Status, 
		                tm.MAC_RetCode";
            string sFrom = "MP_TaskMachine tm";
            string sGroupBy = "";
            string sOrder = "";
            // Starts with ' WHERE ', so BuildSQL adds each optional filter with ' AND '.
            string sWhere = " WHERE tm.MAC_Status IN (2,3,7) AND tm.Vulnerabilities IS NOT NULL ";
            // An empty sOrder gives a department ORDER BY in detail view and no ordering
            // otherwise.
            sSQL = BuildSQL(sSQL2, sFrom, sWhere, sGroupBy, sOrder);
            DisplayFilters();
            // Kept so BuildPostVals can post the query that produced the current view.
            Session["TaskMachine_SQL"] = sSQL;
            m_Ds = new DataSet();
            m_Ds.Tables.Add("Master");
            System.Data.DataTable dt = db.Get_TableValues(sSQL);

            // A null or empty result hides the grid row and writes a red notice that includes the
            // SQL. TotCount then shows 0, because GetSummaryTable did not run on this request.
            if (dt == null || dt.Rows.Count == 0)
            {
                DG2.Visible = false;
                Response.Write(string.Format(@"<B><Font color=red style='Z-INDEX: 105; LEFT: 8px; POSITION: absolute; TOP: 192px'>DisplayReport - " + Resources.WebResources.NoDataReturned + " ({0})</font></b>", sSQL));
            }
            else
            {
                // GetSummaryTable adds columns and rows to m_Ds, which must already contain the
                // empty Master table created above.
                GetSummaryTable(dt, bDetailView);
                Grid.DataSource = m_Ds;
                Grid.DataBind();
                DG2.Visible = true;
                DG1.Height = "0";
            }
            TotCount.InnerText = iTotTotal.ToString();

        }

        /// <summary>
        /// Renders a report for a scheduled run. It resolves where output files go and how to link
        /// to them, hides the interactive controls, runs the stored SQL, and summarises and binds
        /// the result. For EXCEL, XML or CSV output it saves m_Ds to a file and replaces the page
        /// with a link. The output type comparison is case-sensitive, and any other value leaves
        /// the normal page to render.
        /// </summary>
        private void DisplayScheduledReport(string sSQL)
        {

            // File system
            string sFilePath = "";
            string sUrlPath = "";
            if (ConfigurationManager.AppSettings["ReportUrlLocation"] != null)
                sUrlPath = ConfigurationManager.AppSettings["ReportUrlLocation"];
            else
            {
                // Without the ReportUrlLocation setting, the link base is the current page URL
                // with its query string and last path segment removed, plus '/files/'. For
                // example, '.../Web/Report.aspx?cr=5' becomes '.../Web/files/'.
                sUrlPath = Request.Url.AbsoluteUri;
                if (sUrlPath.IndexOf("?") >= 0)
                    sUrlPath = sUrlPath.Substring(0, sUrlPath.IndexOf("?"));
                if (sUrlPath.IndexOf("/") >= 0)
                    sUrlPath = sUrlPath.Substring(0, sUrlPath.LastIndexOf("/"));
                sUrlPath += "/files/";
            }

            if (ConfigurationManager.AppSettings["ReportFileLocation"] != null)
                sFilePath = ConfigurationManager.AppSettings["ReportFileLocation"];
            // Without ReportFileLocation the files go into the site's files folder; a configured
            // value is used as given, so it needs its own trailing separator.
            if (sFilePath == null || sFilePath.Length == 0)
                sFilePath = Server.MapPath("files") + "\\";
            string sFullName = sFilePath + sFileName;

            SummaryTable.Visible = !bDetailView;   
            this.TopFrame.Visible = false;
            this.FormWrapper1.Visible = false;
            this.FormWrapper2.Visible = false;
            this.ScheduleReportButton.Visible = false;
            this.SaveReportButton.Visible = false;
            this.Grid.AllowSorting = false;
            
            // Unlike DisplayReport, the query is not passed through BuildSQL, so the controls on
            // this page add no filters to it.
            System.Data.DataTable sds = db.Get_TableValues(sSQL);
            DisplayFilters();
            m_Ds = new DataSet();
            m_Ds.Tables.Add("Master");
            // When there are no rows, the HTML-encoded SQL and db.LastError go into a red notice,
            // and m_Ds keeps only the empty Master table, which is what the output branch below
            // then saves.
            if (sds == null || sds.Rows.Count == 0)
            {
                DG2.Visible = false;
                Response.Write(string.Format(@"<b>DB Error: {1}</b> <b><Font color=red style='Z-INDEX: 105; LEFT: 8px; POSITION: absolute; TOP: 20px'>DisplayScheduledReport - " + Resources.WebResources.NoDataReturned + " ({0})</font></b>", Server.HtmlEncode(sSQL), Server.HtmlEncode(System.Convert.ToString(db.LastError))));
            }
            else
            {
                GetSummaryTable(sds, bDetailView);
                DG2.Visible = true;
                DG1.Visible = false;
                Grid.DataSource = m_Ds;
                Grid.DataBind();
            }
            TotCount.InnerText = iTotTotal.ToString();
            // When the save succeeds, the whole response becomes a small page linking to the file,
            // and Response.End stops further rendering. When it fails, the normal report page
            // renders instead.
            if (sOutputType == "EXCEL")
            {
                if (SaveAsExcel(sFullName + ".xls", m_Ds, "Scheduled Tasks Report"))
                {
                    Response.Write("<HTML>\r\n<style type=\"text/css\">body\t\t\t\t{font-family: Verdana, Arial; font-size:10pt; margin-left:10; margin-top:0}\r\n.success\t\t\t{color:green; font-weight:bold; font-size:10pt}\r\n.fail\t\t\t\t{color:red; font-weight:bold; font-size:10pt}\r\n</style>\r\n<BODY>\r\nGet the <a href=\"" + sUrlPath + Server.HtmlEncode(sFileName) + ".xls\">Excel file</a></BODY></HTML>");
                    Response.End();
                }
            }
            else if (sOutputType == "XML")
            {
                if (SaveAsXml(sFullName + ".xml", m_Ds))
                {
                    Response.Write("<HTML>\r\n<style type=\"text/css\">body\t\t\t\t{font-family: Verdana, Arial; font-size:10pt; margin-left:10; margin-top:0}\r\n.success\t\t\t{color:green; font-weight:bold; font-size:10pt}\r\n.fail\t\t\t\t{color:red; font-weight:bold; font-size:10pt}\r\n</style>\r\n<BODY>\r\nGet the <a href=\"" + sUrlPath + Server.HtmlEncode(sFileName) + ".xml\">XML file</a></BODY></HTML>");
                    Response.End();
                }
            }
            else if (sOutputType == "CSV")
            {
                if (SaveAsCSV(sFullName + ".csv", m_Ds))
                {
                    Response.Write("<HTML>\r\n<style type=\"text/css\">body\t\t\t\t{font-family: Verdana, Arial; font-size:10pt; margin-left:10; margin-top:0}\r\n.success\t\t\t{color:green; font-weight:bold; font-size:10pt}\r\n.fail\t\t\t\t{color:red; font-weight:bold; font-size:10pt}\r\n</style>\r\n<BODY>\r\nGet the <a href=\"" + sUrlPath + Server.HtmlEncode(sFileName) + ".csv\">CSV file</a></BODY></HTML>");
                    Response.End();
                }
            }
        }

        /// <summary>
        /// Folds the query rows into one summary row per run of adjacent rows with the same task
        /// name and, in detail view, the same department values. The input must therefore be
        /// ordered so each group's rows are together. Each group's CompCnt values are split into
        /// success, fail and off by MAC_Status and MAC_RetCode, and percentages are computed
        /// against their sum. It also reconfigures Grid's columns for the chosen view and reloads
        /// xmlFile through GetXML.
        /// </summary>
        private void GetSummaryTable(System.Data.DataTable dt, bool bDetailView)
        {
            GetXML();
            bool bChange = false;
            string[] arDeptColumns = new string[0]; ;
            // Detail view hides the last two grid columns and turns the first columns into
            // department columns, one per header; arDeptGroup must have at least as many entries
            // as sDeptHeaders.
            if (bDetailView)
            {
                Grid.Columns[Grid.Columns.Count - 1].Visible = false;
                Grid.Columns[Grid.Columns.Count - 2].Visible = false;
                if (sDeptHeaders != "")
                {
                    string[] arHeads = sDeptHeaders.Split(new char[] { ',' });
                    for (int i = 0; i < arHeads.Length; i++)
                    {
                        m_Ds.Tables[0].Columns.Add(arHeads[i].ToString());
                        BoundColumn bc = (BoundColumn)Grid.Columns[i];
                        bc.HeaderText = arHeads[i].ToString();
                        bc.DataField = arHeads[i].ToString();
                        // Each department column sorts by its alias with ' ASC'; OnSort flips the
                        // suffix on later clicks.
                        bc.SortExpression = arDeptGroup[i].ToString() + " ASC";
                        bc.Visible = true;
                    }
                    arDeptColumns = arHeads;
                }
            }
            else
            {
                // Summary view shows the last two columns, then hides and clears the first 11, the
                // same leading slots that detail view fills, so Grid needs at least 11 columns.
                Grid.Columns[Grid.Columns.Count - 1].Visible = true;
                Grid.Columns[Grid.Columns.Count - 2].Visible = true;
                string[] arHeads = sDeptHeaders.Split(new char[] { ',' });
                for (int i = 0; i < 11; i++)
                {
                    Grid.Columns[i].Visible = false;
                    Grid.Columns[i].HeaderText = "";
                    Grid.Columns[i].SortExpression = "";
                }
            }

            //Create data columns
            m_Ds.Tables[0].Columns.Add("Package Name");
            // Any department columns were added before these, so they come first in each row;
            // every column has the default string type and holds text.
            m_Ds.Tables[0].Columns.Add("Vulnerabilities");
            m_Ds.Tables[0].Columns.Add("LastRun");
            m_Ds.Tables[0].Columns.Add("Total Attempted");
            m_Ds.Tables[0].Columns.Add("AlreadyPatched");
            m_Ds.Tables[0].Columns.Add("NotApplicable");
            m_Ds.Tables[0].Columns.Add("Success");
            m_Ds.Tables[0].Columns.Add("Fail");
            m_Ds.Tables[0].Columns.Add("Off");
            m_Ds.Tables[0].Columns.Add("SuccPercent");
            m_Ds.Tables[0].Columns.Add("FailPercent");
            m_Ds.Tables[0].Columns.Add("OffPercent");
            m_Ds.Tables[0].Columns.Add("SuccRate");

            // Per-group counters, reset each time a summary row is written, while the iTot fields
            // run across the whole table.
            int SuccCnt = 0;
            int FailCnt = 0;
            int OffCnt = 0;
            int TotCnt = 0;
            iTotSucc = 0;
            iTotFail = 0;
            iTotOff = 0;
            iTotTotal = 0;
            string sLastTask = "";
            string sVul = "";
            string sLastDate = "";
            decimal decSuc = 0;
            decimal decFail = 0;
            decimal decOff = 0;
            decimal decTotal = 0;
            int intAlreadyPatched = 0;
            int intNotApplicable = 0;

            decTotPackageTime = 0;
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                System.Data.DataRow dr = dt.Rows[i];
                // In detail view a group also ends when any department value differs from the
                // previous row; bChange is recomputed for every row after the first.
                if (bDetailView)
                {
                    if (sDeptHeaders != "" && i > 0)
                    {
                        bChange = false;
                        for (int i2 = 0; i2 < arDeptColumns.Length; i2++)
                        {
                            // Department values are compared as text through the aliases, which
                            // must be columns of dt.
                            string sCur = dt.Rows[i][arDeptGroup[i2].ToString()].ToString();
                            string sLast = dt.Rows[i - 1][arDeptGroup[i2].ToString()].ToString();
                            if (sCur != sLast)
                                bChange = true;
                        }
                    }
                }
                // A group is written when the task name changes or a department value changed; the
                // values written belong to the previous rows. Example: rows (A, status 2, code 0,
                // CompCnt 5), (A, status 3, code 1110, CompCnt 2), (B, ...). At the third row, A
                // is written with Total 7, Success 5, Off 2, SuccPercent 5/7 and OffPercent 2/7.
                if ((sLastTask != "" && (sLastTask != dr["TASK_NAME"].ToString())) | bChange)
                {
                    TotCnt = SuccCnt + FailCnt + OffCnt;
                    DataRow dr2 = m_Ds.Tables[0].NewRow();
                    if (bDetailView)
                    {
                        if (sDeptHeaders != "")
                        {
                            for (int i2 = 0; i2 < arDeptColumns.Length; i2++)
                                dr2[arDeptColumns[i2].ToString()] = dt.Rows[i - 1][arDeptGroup[i2].ToString()];
                        }
                    }
                    dr2["Package Name"] = sLastTask.ToString();
                    dr2["Vulnerabilities"] = sVul;
                    dr2["LastRun"] = sLastDate.ToString();
                    dr2["Total Attempted"] = TotCnt.ToString();
                    dr2["Success"] = SuccCnt.ToString();
                    dr2["Fail"] = FailCnt.ToString();
                    dr2["Off"] = OffCnt.ToString();
                    dr2["AlreadyPatched"] = intAlreadyPatched.ToString();
                    dr2["NotApplicable"] = intNotApplicable.ToString();
                    // When a group's counts sum to zero, for example when it has only codes 1201
                    // or 1101, each division throws and all three fractions stay 0.
                    decSuc = 0; decFail = 0; decOff = 0;
                    try
                    {
                        decSuc = System.Convert.ToDecimal(SuccCnt) / System.Convert.ToDecimal(TotCnt);
                    }
                    catch { };
                    try
                    {
                        decFail = System.Convert.ToDecimal(FailCnt) / System.Convert.ToDecimal(TotCnt);
                    }
                    catch { };
                    try
                    {
                        decOff = System.Convert.ToDecimal(OffCnt) / System.Convert.ToDecimal(TotCnt);
                    }
                    catch { };
                    // SuccRate adds the success and off fractions, so off computers count toward
                    // the rate; in the example, 5/7 + 2/7 = 1.
                    decTotal = decSuc + decOff;
                    if (bDetailView)
                    {
                        if (sDeptHeaders != "")
                        {
                            for (int i2 = 0; i2 < arDeptColumns.Length; i2++)
                                dr2[arDeptColumns[i2].ToString()] = dt.Rows[i - 1][arDeptGroup[i2].ToString()];
                        }
                    }
                    dr2["SuccPercent"] = decSuc.ToString();
                    dr2["FailPercent"] = decFail.ToString();
                    dr2["OffPercent"] = decOff.ToString();
                    dr2["SuccRate"] = decTotal.ToString();
                    iTotSucc += SuccCnt;
                    iTotFail += FailCnt;
                    iTotOff += OffCnt;
                    iTotTotal += TotCnt;
                    m_Ds.Tables[0].Rows.Add(dr2);
                    SuccCnt = 0;
                    FailCnt = 0;
                    OffCnt = 0;
                    intAlreadyPatched = 0;
                    intNotApplicable = 0;
                }
                // The last input row closes the final group: its values are added to the pending
                // counters and written at once, since no later row can trigger the write above.
                // Continuing the example, a final row (B, status 2, code -1, CompCnt 1) with both
                // patch counts 0 gives Total 1, Fail 1 and FailPercent 1. A one-row table takes
                // only this path.
                if (i == dt.Rows.Count - 1)
                {
                    DataRow dr3 = m_Ds.Tables[0].NewRow();
                    sLastTask = dr["TASK_NAME"].ToString();
                    sVul = dr["Vulnerabilities"].ToString();
                    sLastDate = dr["LAST_END"].ToString();
                    intAlreadyPatched += System.Convert.ToInt32(dr["AlreadyPatched"].ToString());
                    intNotApplicable += System.Convert.ToInt32(dr["NotApplicable"].ToString());
                    if (dr["MAC_STATUS"].ToString() == "2")
                    {
                        int iRetVal = System.Convert.ToInt32(dr["MAC_RETCODE"].ToString());
                        // Here a negative return code counts as a failure only when the group's
                        // AlreadyPatched and NotApplicable sums are both zero; otherwise it counts
                        // as success.
                        if (iRetVal < 0 && intAlreadyPatched == 0 && intNotApplicable == 0)
                        {
                            FailCnt += System.Convert.ToInt32(dr["CompCnt"].ToString());
                        }
                        else
                        {
                            SuccCnt += System.Convert.ToInt32(dr["CompCnt"].ToString());
                        }
                    }
                    else if (dr["MAC_STATUS"].ToString() == "3" || dr["MAC_STATUS"].ToString() == "7")
                    {
                        // For status 3 or 7, code 1110 counts as off, codes 1201 and 1101 are left
                        // out of every count, and any other code counts as a failure.
                        if (dr["MAC_RETCODE"].ToString() == "1110")
                        {
                            OffCnt += System.Convert.ToInt32(dr["CompCnt"].ToString());
                        }
                        else if (dr["MAC_RETCODE"].ToString() != "1201" && dr["MAC_RETCODE"].ToString() != "1101")
                        {
                            FailCnt += System.Convert.ToInt32(dr["CompCnt"].ToString());
                        }
                    }
                    TotCnt = SuccCnt + FailCnt + OffCnt;
                    dr3["Package Name"] = sLastTask.ToString();
                    dr3["Vulnerabilities"] = sVul;
                    dr3["LastRun"] = sLastDate.ToString();
                    dr3["Total Attempted"] = TotCnt.ToString();
                    dr3["Success"] = SuccCnt.ToString();
                    dr3["Fail"] = FailCnt.ToString();
                    dr3["Off"] = OffCnt.ToString();
                    dr3["AlreadyPatched"] = intAlreadyPatched.ToString();
                    dr3["NotApplicable"] = intNotApplicable.ToString();
                    decSuc = 0; decFail = 0; decOff = 0;
                    try
                    {
                        decSuc = System.Convert.ToDecimal(SuccCnt) / System.Convert.ToDecimal(TotCnt);
                    }
                    catch (System.DivideByZeroException) { };
                    try
                    {
                        decFail = System.Convert.ToDecimal(FailCnt) / System.Convert.ToDecimal(TotCnt);
                    }
                    catch (System.DivideByZeroException) { };
                    try
                    {
                        decOff = System.Convert.ToDecimal(OffCnt) / System.Convert.ToDecimal(TotCnt);
                    }
                    catch (System.DivideByZeroException) { };
                    decTotal = decSuc + decOff;
                    if (bDetailView)
                    {
                        if (sDeptHeaders != "")
                        {
                            for (int i2 = 0; i2 < arDeptColumns.Length; i2++)
                            {
                                string sValue = dt.Rows[i][arDeptGroup[i2].ToString()].ToString();
                                dr3[arDeptColumns[i2].ToString()] = sValue;
                            }
                        }
                    }
                    dr3["SuccPercent"] = decSuc.ToString();
                    dr3["FailPercent"] = decFail.ToString();
                    dr3["OffPercent"] = decOff.ToString();
                    dr3["SuccRate"] = decTotal.ToString();
                    iTotSucc += SuccCnt;
                    iTotFail += FailCnt;
                    iTotOff += OffCnt;
                    iTotTotal += TotCnt;
                    m_Ds.Tables[0].Rows.Add(dr3);
                }
                // Starts or extends the pending group with this row; the name, vulnerabilities and
                // end time written for a group come from its last row.
                sLastTask = dr["Task_Name"].ToString();
                sVul = dr["Vulnerabilities"].ToString();
                sLastDate = dr["Last_End"].ToString();
                intAlreadyPatched += System.Convert.ToInt32(dr["AlreadyPatched"].ToString());
                intNotApplicable += System.Convert.ToInt32(dr["NotApplicable"].ToString());
                // Same status rules as the last-row block, except that a negative status-2 code
                // always counts as a failure here.
                if (dr["MAC_Status"].ToString() == "2")
                {
                    int iRetVal = System.Convert.ToInt32(dr["MAC_RetCode"].ToString());
                    if (iRetVal < 0)
                        FailCnt += System.Convert.ToInt32(dr["CompCnt"].ToString());
                    else
                        SuccCnt += System.Convert.ToInt32(dr["CompCnt"].ToString());
                }
                else if (dr["MAC_Status"].ToString() == "3" || dr["MAC_Status"].ToString() == "7")
                {
                    if (dr["MAC_RetCode"].ToString() == "1110")
                        OffCnt += System.Convert.ToInt32(dr["CompCnt"].ToString());
                    else
                        if (dr["MAC_RetCode"].ToString() != "1201" && dr["MAC_RetCode"].ToString() != "1101")
                            FailCnt += System.Convert.ToInt32(dr["CompCnt"].ToString());
                }

            }
            // Page totals as fractions of iTotTotal. When it is zero, each division throws and the
            // values keep their current contents, which are 0 on a fresh page.
            try
            {
                decTotSuccPercent = System.Convert.ToDecimal(iTotSucc) / System.Convert.ToDecimal(iTotTotal);
            }
            catch (System.DivideByZeroException) { };
            try
            {
                decTotOffPercent = System.Convert.ToDecimal(iTotOff) / System.Convert.ToDecimal(iTotTotal);
            }
            catch (System.DivideByZeroException) { };
            try
            {
                decTotFailPercent = System.Convert.ToDecimal(iTotFail) / System.Convert.ToDecimal(iTotTotal);
            }
            catch (System.DivideByZeroException) { };
            try
            {
                decTotSuccRate = decTotSuccPercent + decTotOffPercent;
            }
            catch (System.DivideByZeroException) { };
        }

        /// <summary>
        /// Returns the value in the current culture's short date pattern; null, or text that
        /// DateTime cannot parse, gives an empty string.
        /// </summary>
        public string GetFormattedDate(object dateCol)
        {
            if (dateCol == null)
                return "";
            DateTime d = DateTime.Now;
            bool success = DateTime.TryParse(dateCol.ToString(), out d);
            if (success)
                return d.ToString("d");
            return "";
        }

        /// <summary>
        /// Formats a fraction with the 'p' specifier, which multiplies by 100, so 0.75 shows as 75
        /// percent with the culture's default decimals. The argument may be a decimal or numeric
        /// text such as the SuccPercent strings; non-numeric text throws FormatException.
        /// </summary>
        public string FormatPercent(object dec)
        {
            decimal convertStr = System.Convert.ToDecimal(dec);

            string percent = convertStr.ToString("p");
            return percent;
        }

        /// <summary>
        /// On the footer row, writes 'Totals' in the first visible column. The page totals go into
        /// cells at fixed offsets from the last column, from the total count at lastCol - 11 to the
        /// success rate at lastCol - 4, so the layout must keep those eight columns at that
        /// distance from the end. Example: with 26 columns, lastCol is 25 and the totals fill cells
        /// 14 through 21.
        /// </summary>
        public void DoTotals(object sender, DataGridItemEventArgs e)
        {
            if (e.Item.ItemType == ListItemType.Footer)
            {
                int lastCol = Grid.Columns.Count - 1;
                int firstCol = 0;
                // firstCol stays 0 when no column is visible.
                for (int i = 0; i < Grid.Columns.Count; i++)
                {
                    if (Grid.Columns[i].Visible)
                    {
                        firstCol = i;
                        break;
                    }
                }
                e.Item.Cells[firstCol].Text = "<b>Totals</b>";
                e.Item.Cells[(lastCol - 11)].Text = "<b>" + this.iTotTotal.ToString() + "</b>";
                e.Item.Cells[(lastCol - 10)].Text = "<b>" + this.iTotSucc.ToString() + "</b>";
                e.Item.Cells[(lastCol - 9)].Text = "<b>" + this.iTotFail.ToString() + "</b>";
                e.Item.Cells[(lastCol - 8)].Text = "<b>" + this.iTotOff.ToString() + "</b>";
                e.Item.Cells[(lastCol - 7)].Text = "<b>" + this.FormatPercent(this.decTotSuccPercent) + "</b>";
                e.Item.Cells[(lastCol - 6)].Text = "<b>" + this.FormatPercent(this.decTotFailPercent) + "</b>";
                e.Item.Cells[(lastCol - 5)].Text = "<b>" + this.FormatPercent(this.decTotOffPercent) + "</b>";
                e.Item.Cells[(lastCol - 4)].Text = "<b>" + this.FormatPercent(this.decTotSuccRate) + "</b>";
            }
        }

        /// <summary>
        /// Re-runs the interactive query ordered by the clicked column and flips that column's
        /// stored direction for the next click. The detail-view flag is unboxed from Session, so
        /// sorting before any run has set it throws.
        /// </summary>
        public void OnSort(object sender, DataGridSortCommandEventArgs e)
        {
            bDetailView = (bool)Session["DetailView"];
            DG1.Visible = false;
            FormWrapper1.Visible = false;
            FormWrapper2.Visible = false;
            string sSQL = "";

            string sSelect = @"
                        DISTINCT tm.Task_Name,
                        tm.Vulnerabilities,
		                tm.Last_End, 
		                (SELECT COUNT(Computer_IDN) FROM MP_TaskMachine WHERE Task_Name = tm.Task_Name AND Last_End = tm.Last_End AND MAC_Status = tm.MAC_Status AND MAC_RetCode = tm.MAC_RetCode) AS CompCnt, 
	                    CASE WHEN (SELECT COUNT(*) FROM MP_ComputerPatch WHERE PatchDetectedDate < tm.Last_Start AND Computer_IDN = tm.Computer_IDN AND PatchDetected = 'Yes' AND tm.Vulnerabilities LIKE '%' + Vul_ID + '%') > 0 AND (SELECT COUNT(*) FROM MP_ComputerPatch WHERE PatchDetectedDate < tm.Last_Start AND Computer_IDN = tm.Computer_IDN AND PatchDetected = 'Yes' AND tm.Vulnerabilities LIKE '%' + Vul_ID + '%') = (SELECT COUNT(*) FROM MP_ComputerPatch WHERE PatchDetectedDate < tm.Last_Start AND Computer_IDN = tm.Computer_IDN AND tm.Vulnerabilities LIKE '%' + Vul_ID + '%') THEN (SELECT COUNT(Computer_IDN) FROM MP_TaskMachine WHERE Task_Name = tm.Task_Name AND Last_End = tm.Last_End AND MAC_Status = tm.MAC_Status AND MAC_RetCode = tm.MAC_RetCode) ELSE 0 END AS AlreadyPatched,
                        CASE WHEN (SELECT COUNT(*) FROM MP_ComputerPatch WHERE PatchDetected != 'Yes' AND Computer_IDN = tm.Computer_IDN AND Detected = 0 AND tm.Vulnerabilities LIKE '%' + Vul_ID + '%') > 0 AND (SELECT COUNT(*) FROM MP_ComputerPatch WHERE PatchDetected != 'Yes' AND Computer_IDN = tm.Computer_IDN AND Detected = 0 AND tm.Vulnerabilities LIKE '%' + Vul_ID + '%') = (SELECT COUNT(*) FROM MP_ComputerPatch WHERE PatchDetected != 'Yes' AND Computer_IDN = tm.Computer_IDN AND tm.Vulnerabilities LIKE '%' + Vul_ID + '%') THEN (SELECT COUNT(Computer_IDN) FROM MP_TaskMachine WHERE Task_Name = tm.Task_Name AND Last_End = tm.Last_End AND MAC_Status = tm.MAC_Status AND MAC_RetCode = tm.MAC_RetCode) ELSE 0 END AS NotApplicable,
                        tm.MAC_Status, 
		                tm.MAC_RetCode";
            string sFrom = "MP_TaskMachine tm";
            string sGroupBy = "";
            string sWhere = " WHERE tm.MAC_STATUS IN (2,3,7) AND tm.Vulnerabilities IS NOT NULL ";

            // The query uses the clicked expression as it stands, and the toggling below changes
            // the column for the next click. For example, clicking 'Task_Name ASC' sorts ascending
            // now and leaves 'Task_Name DESC' on the column.
            string sOrder = e.SortExpression.ToString();
            string sLastSort = (string)Session["LastSort"];

            if (sLastSort == null)
                sLastSort = ""; ;
            // Every other column is reset to ascending, so switching to another column starts
            // ascending.
            for (int i = 0; i < Grid.Columns.Count; i++)
            {
                if (Grid.Columns[i].SortExpression != e.SortExpression)
                    Grid.Columns[i].SortExpression = Grid.Columns[i].SortExpression.Replace("DESC", "ASC");
                else
                {
                    // Expressions starting with 'Z' keep their direction in Session rather than on
                    // the column. When the field part before the first space matches LastSort's,
                    // the direction in LastSort is flipped and used; otherwise the clicked
                    // expression is used. Either way LastSort ends up holding the order that ran.
                    // An expression without a space makes Substring throw.
                    string sOrder1 = Grid.Columns[i].SortExpression.Substring(0, 1);
                    if (sOrder1 == "Z")
                    {
                        if (sLastSort != "")
                        {
                            if (Grid.Columns[i].SortExpression.Substring(0, Grid.Columns[i].SortExpression.IndexOf(" ")) == sLastSort.Substring(0, sLastSort.IndexOf(" ")))
                            {
                                if (sLastSort.IndexOf("ASC") > 0)
                                    sLastSort = sLastSort.Replace("ASC", "DESC");
                                else
                                    sLastSort = sLastSort.Replace("DESC", "ASC");
                                sOrder = sLastSort;
                                Session["LastSort"] = sLastSort;
                            }
                            Session["LastSort"] = sOrder;
                        }
                        else
                            Session["LastSort"] = sOrder;
                    }
                    else
                    {
                        // IndexOf > 0 means ASC appears after the start; the new expression is
                        // derived from sOrder, which equals this column's current expression.
                        if (Grid.Columns[i].SortExpression.IndexOf("ASC") > 0)
                            Grid.Columns[i].SortExpression = sOrder.Replace("ASC", "DESC");
                        else
                            Grid.Columns[i].SortExpression = sOrder.Replace("DESC", "ASC");
                        Session["LastSort"] = Grid.Columns[i].SortExpression.ToString();
                    }
                }
            }
            // BuildSQL reads the date, include and department controls again, so filter changes
            // made since the last run take effect when sorting.
            sSQL = BuildSQL(sSelect, sFrom, sWhere, sGroupBy, sOrder);
            Session["TaskMachine_SQL"] = sSQL;
            System.Data.DataTable dt = db.Get_TableValues(sSQL);
            m_Ds = new DataSet();
            m_Ds.Tables.Add("Master");
            m_Ds.Tables.Add("Detail");

            if (dt.Rows.Count == 0)
            {
                DG2.Visible = false;
                Response.Write(string.Format(@"<B><Font color=red style='Z-INDEX: 105; LEFT: 8px; POSITION: absolute; TOP: 192px'>OnSort - " + Resources.WebResources.NoDataReturned + " ({0})</font></b>", sSQL));
            }
            else
            {
                GetSummaryTable(dt, bDetailView);
                DG2.Visible = true;
                DG1.Height = "0";
                Grid.DataSource = m_Ds;
                Grid.DataBind();
            }
            TotCount.InnerText = iTotTotal.ToString();
        }

        /// <summary>
        /// Only enables or disables the include button; GetInExClause ignores any chosen packages
        /// while the box is unticked.
        /// </summary>
        protected void EnableIncludeExcludeCheckBox_CheckedChanged(object sender, System.EventArgs e)
        {
            IncludeOptionsButton.Enabled = EnableIncludeExcludeCheckBox.Checked;
        }

        /// <summary>
        /// Produces hidden inputs carrying the current report settings. Their names match the keys
        /// LoadSessionState reads from a saved report record or from page data, so a later
        /// scheduled or saved run can rebuild the same report. Missing Session values concatenate
        /// as empty text. The page URL loses its query string, and the output type is fixed to HTML
        /// with an empty file name.
        /// </summary>
        private string BuildPostVals()
        {
            string url = this.Page.Request.Url.AbsoluteUri.ToString();
            if (url.IndexOf("?") > 0)
                url = url.Substring(0, url.IndexOf("?"));
            string b = System.Convert.ToString(Session["DetailView"]);

            return "<input type=hidden name=cr value=\"" + cr.Text + "\">" +
                   "<input type=hidden name=filename value=\"\">" +
                   "<input type=hidden name=outputType value=\"HTML\">" +
                   "<input type=hidden name=DeptHeaders value=\"" + (string)Session["TaskMachineDeptHeaders"] + "\">" +
                   "<input type=hidden name=DeptGroup value=\"" + (string)Session["TaskMachineDeptGroup"] + "\">" +
                   "<input type=hidden name=SQL value=\"" + (string)Session["TaskMachine_SQL"] + "\">" +
                   "<input type=hidden name=IncludeFilter value=\"" + (string)Session["IncludeFilter"] + "\">" +
                   "<input type=hidden name=DeptFilter value=\"" + (string)Session["DeptFilter"] + "\">" +
                   "<input type=hidden name=DetailView value=\"" + b + "\">" +
                   "<input type=hidden name=URL value=\"" + url + "\">" +
                   "<input type=hidden name=ReportType value=\"1\">";
        }


        /// <summary>
        /// Replaces the page with a form that posts the settings plus Operation=Schedule to
        /// MP_Report_Schedule.aspx in a new window and submits itself by script; Response.End stops
        /// normal rendering.
        /// </summary>
        protected void ScheduleReportButton_Click(object sender, System.EventArgs e)
        {
            string sUrl = "MP_Report_Schedule.aspx";
            Response.Write("<HTML><BODY><form name=xfer id=xfer method=post action=" + sUrl + " target=\"_blank\">" +
            "<input type=hidden name=Operation value=\"Schedule\">" + BuildPostVals() + "</form><script>xfer.submit();</script></BODY></HTML>");
            Response.End();
        }
        /// <summary>
        /// Same hand-off as ScheduleReportButton_Click, with Operation=Save.
        /// </summary>
        protected void SaveReportButton_Click(object sender, System.EventArgs e)
        {

            string sUrl = "MP_Report_Schedule.aspx";
            Response.Write("<HTML><BODY><form name=xfer id=xfer method=post action=" + sUrl + " target=\"_blank\">" +
               "<input type=hidden name=Operation value=\"Save\">" + BuildPostVals() + "</form><script>xfer.submit();</script></BODY></HTML>");
            Response.End();
        }

        /// <summary>
        /// Joins the entries with sDel between them and none after the last, so {'A','B'} with ','
        /// gives 'A,B' and an empty array gives an empty string; a null entry throws on ToString.
        /// </summary>
        public string ArrayToString(string[] arString, string sDel)
        {
            string sRet = "";
            for (int i = 0; i < arString.Length; i++)
            {
                if (i != arString.Length - 1)
                    sRet += arString[i].ToString() + sDel;
                else
                    sRet += arString[i].ToString();
            }
            return sRet;
        }

        /// <summary>
        /// Shows the department and include filters saved in Session, treating missing values as
        /// empty and trimming whitespace. It reflects the values most recently stored by
        /// GetInExClause, GetDeptClause or a scheduled load, not necessarily the current checkbox
        /// state.
        /// </summary>
        public void DisplayFilters()
        {
            string sDeptFilter = (string)Session["DeptFilter"];
            if (sDeptFilter == null)
                sDeptFilter = "";
            sDeptFilter = sDeptFilter.Trim();
            string sIncludeFilter = (string)Session["IncludeFilter"];
            if (sIncludeFilter == null)
                sIncludeFilter = "";
            sIncludeFilter = sIncludeFilter.Trim();
            if (sIncludeFilter != "")
                IncludeFilters.InnerText = "Included Packages: " + sIncludeFilter;
            else
                IncludeFilters.InnerText = "";
            if (sDeptFilter != "")
            {
                DeptFilters.InnerText = "Department Criteria: " + sDeptFilter;
            }
            else
            {
                DeptFilters.InnerText = "";
            }
        }
    }
}
