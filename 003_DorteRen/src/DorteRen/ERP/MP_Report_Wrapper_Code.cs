/*
 * Renders a report's grid cells and builds the report's front page, then hands the user's choices
 * to other pages as posted form fields. Report_Template is an ITemplate. For header cells it
 * writes the column name, and when a Report_Run2 is attached and asks for it, it adds a filter
 * drop-down and a sort button wired to that run's handlers. For item cells it waits for data
 * binding and then builds the cell's HTML from the bound row. Report_Wrapper2 reads the cr id on
 * every load, loading the report definition from the database or, failing that, from an XML file
 * under the application folder. Its Run, Save and Schedule commands and its client callback all
 * call BuildPostVals, which turns the date, attribute and organization choices into SQL fragments
 * inside hidden inputs, while Report_Wrapper_Frame2 redirects a request carrying cr to
 * Report_Wrapper2.aspx.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;

using SolneNix;
using SolneNix.Web;
using SolneNix.QuabeRex;
using SolneNix.Utility;

using DorteRen.Utility;
using DorteRen.Database;
using DorteRen.Web;

namespace DorteRen.ERP
{
    /// <summary>
    /// Used to optimize the Datalist so that Detail data is clickable
    /// </summary>
    public class Report_Template : System.Web.UI.ITemplate
    {
        /// <summary>
        /// Which kind of grid cell this template builds; InstantiateIn handles Header and Item, and
        /// any other type adds nothing to the container.
        /// </summary>
        private ListItemType templateType;
        /// <summary>
        /// Position of this template's column in the grid; it sets how many line breaks go before
        /// the cell, and only column 0 gets a legend image.
        /// </summary>
        private int m_iColNum;
        /// <summary>
        /// Columns whose index is below this value get the blue table with a count, and the
        /// line-break loop in the data binding handler stops at this index.
        /// </summary>
        private int m_iColAddMax;
        /// <summary>
        /// Helper used by header cells to get the distinct values of this column for the filter
        /// drop-down.
        /// </summary>
        private DataSetHelper m_DSHelp;
        /// <summary>
        /// Twelve legend image names, filled on every data binding and picked in turn through
        /// m_iLegendIndex.
        /// </summary>
        public string[] LegendKey = new string[12];

        
        // members of interest
        private string m_sColName = "";

        /// <summary>
        /// When true, item cells are wrapped in count or span markup and prefixed with line breaks,
        /// but only for non-empty values.
        /// </summary>
        private bool m_bAddLines = false;
        /// <summary>
        /// Value sent as the CoreServers parameter of the detail link.
        /// </summary>
        public string MultiCore
        {
            get
            {
                return m_sMultiCore;
            }
            set
            {
                m_sMultiCore = value;
            }
        }

        private bool m_bDetail = false;
        private int m_iDetailCol = 0;
        private string m_sCR = "";
        /// <summary>
        /// Gives the run's sort direction only when this column is the run's current sort column;
        /// any other column reports ascending. InstantiateIn reads it only after checking that
        /// m_Run is set.
        /// </summary>
        public bool ASC
        {
            get
            {
                if ( m_sColName == m_Run.SortColumn )
                    return m_Run.ASC;
                
                return true;
            }
        }

        /// <summary>
        /// The run whose DataView, sort state and filter and sort handlers the header cells use;
        /// null means headers show only the column name.
        /// </summary>
        public Report_Run2 Report
        {
            set
            {
                m_Run = value;
            }
            get
            {
                return m_Run;
            }
        }
        private Report_Run2 m_Run = null;
        /// <summary>
        /// Defaults to true, so the count cell and the leading line breaks are added unless a
        /// caller turns them off.
        /// </summary>
        private bool m_bAddCounts = true;
        /// <summary>
        /// Report id placed, URL-encoded, in the cr parameter of each detail link.
        /// </summary>
        public string Cr
        {
            set
            {
                m_sCR = value;
            }
            get
            {
                return m_sCR;
            }
        }
        /// <summary>
        /// When true, each item cell is wrapped in a link to mp_report_run.aspx, and column 0 also
        /// gets a legend image.
        /// </summary>
        public bool Detail
        {
            get
            {
                return m_bDetail;
            }
            set
            {
                m_bDetail = value;
            }

        }
        /// <summary>
        /// Index into the bound row's ItemArray whose value becomes the Detail parameter of the
        /// link.
        /// </summary>
        public int DetailCol
        {
            get
            {
                return m_iDetailCol;
            }
            set
            {
                m_iDetailCol = value;
            }

        }
        public int AddMax
        {
            get
            {
                return m_iColAddMax;
            }
            set
            {
                m_iColAddMax = value;
            }

        }
        public bool AddCounts
        {
            get
            {
                return m_bAddCounts;
            }
            set
            {
                m_bAddCounts = value;
            }

        }
        /// <summary>
        /// Chains to the four-argument constructor, then attaches the run so header cells can offer
        /// the filter and sort controls.
        /// </summary>
        public Report_Template(ListItemType itemType, string sColName, int iNum, bool bAddLines, ref Report_Run2 run) : this(itemType, sColName, iNum, bAddLines)
        {
            m_Run = run;
        }
        
        private string m_sMultiCore = "";
        /// <summary>
        /// Stores the cell type, column name, column position and the add-lines flag; the legend
        /// index starts at 0 for each new template.
        /// </summary>
        public Report_Template(ListItemType itemType, string sColName, int iNum, bool bAddLines)
        {
            templateType        = itemType;
            m_sColName          = sColName;
            m_iColNum           = iNum;
            m_bAddLines         = bAddLines;

            m_DSHelp = new DataSetHelper();
            m_iLegendIndex = 0;
        }
        /// <summary>
        /// Called by the grid for each cell it creates. Header cells get their controls right away;
        /// item cells get an empty Literal that is filled in later by the DataBinding handler.
        /// </summary>
        public void InstantiateIn(System.Web.UI.Control container) 
        {
            Literal l = new Literal();
            switch (templateType)
            {
                case ListItemType.Header:
                    // Trailing non-breaking spaces keep the name apart from the controls added
                    // after it.
                    l.Text = m_sColName + "&nbsp;&nbsp;&nbsp;" ;
                    container.Controls.Add(l);
                    // The filter and sort controls need a run to supply the data and the handlers,
                    // and only appear when the run allows them.
                    if ( m_Run != null )
                    {
                        if ( m_Run.DisplayHeaderStuff )
                        {
                            // Created here but added last, so the header shows name, line break,
                            // drop-down, then sort button.
                            ImageButton sortButton = new ImageButton();

                            l = new Literal();
                            l.Text = "<BR>";

                            container.Controls.Add(l);
                            DropDownList d = new DropDownList();
                            d.AutoPostBack = true;
                            // AutoPostBack makes a new choice post back at once, and the run's
                            // Filter_Command does the filtering.
                            d.SelectedIndexChanged += new EventHandler(m_Run.Filter_Command);
                            d.Items.Clear();

                            // The table is bound below by the column name m_sColName, so it must
                            // carry a column of that name.
                            System.Data.DataTable dt = m_DSHelp.SelectDistinct(m_sColName, m_Run.Dv, m_sColName);
                            System.Data.DataRow newRow1 = dt.NewRow();

                            // If the first column's type can't take a string, the assignment
                            // throws and is swallowed, so the placeholder row stays empty instead
                            // of showing "-- none --".
                            try
                            {  
                                newRow1[0] = "-- none --";
                            }
                            catch
                            {
                            }
                            // Putting the placeholder at index 0 lets SelectedIndex 0 select it
                            // each time the header is built.
                            dt.Rows.InsertAt(newRow1, 0);

                            d.DataSource        = dt;
                            d.DataTextField     = m_sColName; 
                            d.DataValueField    = m_sColName;
                            d.DataBind();
                            d.SelectedIndex = 0;
                            container.Controls.Add(d);

                            // CommandArgument tells Sort_Command which column to sort; the image
                            // and CommandName below show the current direction for this column.
                            sortButton.Command += new CommandEventHandler(m_Run.Sort_Command);
                            sortButton.CommandArgument = m_sColName;
                            if ( ASC )
                            {
                                sortButton.ImageUrl = "SortAsc.BMP";
                                sortButton.CommandName = "ASC";
                            }
                            else
                            {
                                sortButton.ImageUrl = "SortDes.BMP";
                                sortButton.CommandName = "DESC";

                            }
                            sortButton.BorderStyle      = BorderStyle.Solid;
                            sortButton.BorderWidth      = Unit.Pixel(1);
                            sortButton.ToolTip          = "Sort the data in ascending or descending order.";
                            container.Controls.Add(sortButton);

                        }
                    }
                    break;
                // The row's data is only reachable during binding, so the text is set in the
                // DataBinding handler.
                case ListItemType.Item:
                     l.DataBinding += new EventHandler(TemplateControl_DataBinding);
                     container.Controls.Add(l);
                    break;

            }
        }

        private int m_iLegendIndex = 0;
        /// <summary>
        /// Builds one item cell's HTML step by step: the bound value, then, if lines are on, count
        /// or span markup with leading line breaks, then, if detail is on, a link, and for column 0
        /// a legend image. Each step wraps the text built so far.
        /// </summary>
        private void TemplateControl_DataBinding(object sender, EventArgs e)
        {
            // Refilled on every binding; the values never change between rows.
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
            // The casts require this template to sit in a DataGrid bound to a DataView or
            // DataTable, since DataItem must be a DataRowView.
            Literal l = (Literal) sender;
            DataGridItem container = (DataGridItem) l.NamingContainer;
            // Appends to whatever the Literal already holds, which is empty on the first bind; a
            // DBNull value adds an empty string.
            l.Text            += DataBinder.Eval(container.DataItem, m_sColName);
            DataRow dr      = ((DataRowView) container.DataItem).Row;
            // Empty values skip all the count and line-break markup.
            if ( m_bAddLines && l.Text.Length > 0 ) // if we want to add lines to hht report
            {
                // This is a bit wrong.  Since the column name may be the same in two tables, there may be duplicate names.
                // We apply a Totals tag to the column name to get the counts.  The specific issue is count number for linking and printer pages
                // However, this count will get the first one.  Until it shows to be a problem, this will remain.
                int iCount = 0;
                try
                {
                    // A missing Totals column or a value that isn't a boxed int throws here and is
                    // swallowed, so the count shown is 0.
                    iCount = (int) dr[m_sColName + "Totals"];;
                }
                catch
                {
                }

                // Early columns get a blue value with a right-aligned count; later columns get a
                // plain span.
                if ( m_iColNum < m_iColAddMax )
                {

                    l.Text          = "<table width='100%'><tr><td><font color=\"blue\">" + l.Text + "&nbsp;&nbsp;&nbsp;&nbsp;</font></td>";
                    if (AddCounts)
                        l.Text += "<td align='right'><strong>" + iCount + "&nbsp;&nbsp;&nbsp;&nbsp;</strong></td>";
                    l.Text          += "</tr></table>";
                }
                else
                {
                    
                    l.Text          = "<span class=\"queryItem\">" + l.Text + "&nbsp;&nbsp;&nbsp;</span>";
                    
                }
                // Adds one line break for each earlier column that has a value, counting at most
                // up to AddMax. For example, with m_iColNum 3, AddMax 2 and row values "A", "",
                // "X", column 0 adds a break, column 1 is empty, and the loop stops at column 2,
                // so one break is added. This relies on the row's column order matching the grid's
                // column order.
                string sNewLines = "";
                if ( AddCounts)
                {
                    for ( int j=0;j<m_iColNum;j++ )
                    {
                        if ( j == m_iColAddMax )
                        {
                            break;
                        }

                        if ( dr.ItemArray.GetValue(j).ToString().Length > 0 )
                            sNewLines += "<BR>";
                    }
                    l.Text = sNewLines + l.Text;
                }
            }
            // The link carries cr, the value from DetailCol and the MultiCore string, each
            // URL-encoded, and it wraps all the markup built so far.
            if ( m_bDetail )
            {
                l.Text          = "<a href=\"mp_report_run.aspx?cr=" + HttpUtility.UrlEncode(m_sCR)  + "&Detail=" + HttpUtility.UrlEncode(dr.ItemArray.GetValue(m_iDetailCol).ToString()) + "&CoreServers=" + HttpUtility.UrlEncode(m_sMultiCore) + "\" style=\"text-decoration:none;\">" + l.Text + "</a>";

                // display legend
                if ( m_iColNum == 0 )
                {
                    // The legend image changes with each row bound by this template instance.
                    // After the twelfth row the index reaches 12, is reset to 0, and the
                    // thirteenth row reuses the first image.
                    l.Text      = "<table><tr><td><img src=\"img/" + LegendKey[m_iLegendIndex] + "\">&nbsp;</td><td>" + l.Text + "</td></tr></table>";
                    m_iLegendIndex+=1;
                    if ( m_iLegendIndex > 11 )
                        m_iLegendIndex = 0;
                }


            }
               
        }

    }

        /// <summary>
        /// Report front page. It loads the report definition named by cr, shows the date, attribute
        /// and organization options it calls for, and posts the chosen criteria to the run or
        /// schedule pages through a generated, self-submitting form or a client callback.
        /// </summary>
        public class Report_Wrapper2 : SQLSaveStatePage, ICallbackEventHandler
        {
            protected System.Web.UI.WebControls.Label TitleLabel;
            protected System.Web.UI.WebControls.CheckBox EnableDepart;
            protected System.Web.UI.WebControls.Button DepartOptions;
            protected System.Web.UI.WebControls.TextBox cr;
            protected System.Web.UI.HtmlControls.HtmlTableRow ShowEnableDepart;
            protected SolneNix.Web.DatePicker StartDate;
            protected SolneNix.Web.DatePicker EndDate;
            protected System.Web.UI.HtmlControls.HtmlTableRow ShowDate;
            protected SolneNix.Web.DepartmentSelect Dept;
            protected DorteRen.Web.ReportAttrPicker2 ReportAttrPickerCtl1;
            protected DorteRen.Web.ReportAttrPicker3 ReportAttrPickerCtl3;
            protected System.Web.UI.WebControls.Label DeptHead;
            protected System.Web.UI.WebControls.PlaceHolder FormWrapper1;
            protected System.Web.UI.WebControls.PlaceHolder FormWrapper5;
            protected System.Web.UI.WebControls.PlaceHolder FormWrapper6;
            protected System.Web.UI.WebControls.Label AttributeHead;
            protected System.Web.UI.WebControls.PlaceHolder ReportRunPlaceHolder;
            protected System.Web.UI.WebControls.Label Information;
            protected System.Web.UI.WebControls.Literal ReportSettings;
            protected System.Web.UI.WebControls.Literal ReportDetails;
            protected System.Web.UI.WebControls.Literal ScheduleSave;

            /// <summary>
            /// Report definitions loaded on every request by LoadSessionState; entry 0 drives
            /// everything on this page, and LoadSessionState throws if the list is empty.
            /// </summary>
            private XMLReport xmlFile = new XMLReport();
            /// <summary>
            /// Sent to the target page as the ReportType hidden field.
            /// </summary>
            private int m_ReportType = 1;

            /// <summary>
            /// Set by RaiseCallbackEvent and read by GetCallbackResult during the same callback
            /// request; ASP.NET calls the first before the second.
            /// </summary>
            public string operation = "";

            public Report_Wrapper2()
            {

            }
            /// <summary>
            /// Fills the labels and button texts from the page resources on every load.
            /// </summary>
            private void LocalizePage()
            {
                DeptHead.Text = Resources.WebResources.OrganizationOptions;
                ReportSettings.Text = Resources.WebResources.ReportSettings;
                ReportDetails.Text = Resources.WebResources.ReportDetails;
                ScheduleSave.Text = Resources.WebResources.ScheduleSave;
                EnableDepart.Text = Resources.WebResources.EnableOrganizations;
                DepartOptions.Text = Resources.WebResources.OrganizationOptions;
            }

            // On Load
            private void Page_Load(object sender, System.EventArgs e)
            {
                try
                {
                    // Any exception from here, including a missing cr, writes the error and ends
                    // the response; Response.End stops the request, so the scroll code below
                    // doesn't run after an error.
                    LocalizePage();

                    LoadSessionState();

                    // Keeps the options button in step with the checkbox on every load, not only
                    // when the checkbox changes.
                    DepartOptions.Enabled = EnableDepart.Checked;

                    // Hook up to this event to handle running of the report to another window
                    LinkButton RunLink = (LinkButton)Master.FindControl("RunLinkButton");
                    // Each master-page button is wired only if the master has it; a master without
                    // one simply lacks that action.
                    if (RunLink != null)
                        RunLink.Command += new CommandEventHandler(RunLinkButton_Command);

                    LinkButton save = (LinkButton)Master.FindControl("SaveLinkButton");
                    if (save != null) save.Command += new CommandEventHandler(SaveLinkButton_Command);

                    LinkButton ScheduleLink = (LinkButton)Master.FindControl("ScheduleLinkButton");
                    if (ScheduleLink != null)
                        ScheduleLink.Command += new CommandEventHandler(ScheduleLinkButton_Command);

                    // asynch javascript calling
                    string cbReference = Page.ClientScript.GetCallbackEventReference(this, "arg", "ReceiveServerData", "context");
                    // Defines the client function CallServer; its argument reaches
                    // RaiseCallbackEvent, and the string from GetCallbackResult is passed to the
                    // client function ReceiveServerData.
                    string callbackScript = "function CallServer(arg, context){ " + cbReference + ";}";
                    Page.ClientScript.RegisterClientScriptBlock(GetType(), "CallServer", callbackScript, true);
                }
                catch (Exception exc)
                {

                    Response.Write("Error " + exc.Message + "<BR>\r\n" + exc.StackTrace);
                    Response.End();
                }

                // Keeps the scroll position of the two list panels of the third picker across
                // postbacks.
                if (ReportAttrPickerCtl3.Visible)
                {
                    ScrolBar(ReportAttrPickerCtl3.Panel1.ClientID);
                    ScrolBar(ReportAttrPickerCtl3.Panel2.ClientID);
                }
            }

            /// <summary>
            /// Saves and restores one panel's scroll offsets. On submit, a script copies scrollLeft
            /// and scrollTop into two hidden fields. On a postback, a startup script copies them
            /// back. Because the fields are re-added with the same IDs on every request, the posted
            /// values come back in the rendered fields for the startup script to read.
            /// </summary>
            void ScrolBar(string sClientId)
            {
                // Create two hidden fields to store the scroll position on postback
                HiddenField hdnPosX = new HiddenField();
                HiddenField hdnPosY = new HiddenField();

                // supply IDs that can be referenced from client-side script.
                hdnPosX.ID = "PosX" + sClientId;
                // IDs include the panel's client ID, so two panels don't share fields.
                hdnPosY.ID = "PosY" + sClientId;

                // add the hidden fields to the current server-side form
                Form.Controls.Add(hdnPosX);
                // Fields go on the server form so their values are posted with it.
                Form.Controls.Add(hdnPosY); ;

                // create a client-side script to be called when the postback occurs
                // store the current panel scroll values into the hidden fields
                string clientScriptString = "window.document.getElementById('" + hdnPosX.ClientID + "').value = window.document.getElementById('" + sClientId + "').scrollLeft;" +
                    "window.document.getElementById('" + hdnPosY.ClientID + "').value = window.document.getElementById('" + sClientId + "').scrollTop;";

                // Register the client-side script
                Page.ClientScript.RegisterOnSubmitStatement(
                    GetType(), "SavePanelScroll" + sClientId, clientScriptString);


                // Define a client-side script string to read the saved scroll position from
                // the hidden fields if we are in a postback
                if (Page.IsPostBack)
                {

                    // Only on a postback are there saved offsets to restore.
                    clientScriptString = "window.document.getElementById('" + sClientId + "').scrollLeft = window.document.getElementById('" + hdnPosX.ClientID + "').value;" +
                        "window.document.getElementById('" + sClientId + "').scrollTop = window.document.getElementById('" + hdnPosY.ClientID + "').value;";

                    // Register the client-side script
                    Page.ClientScript.RegisterStartupScript(
                        GetType(), "SetPanelScroll" + sClientId, clientScriptString, true);
                }
            }
            // setup events
            override protected void OnInit(EventArgs e)
            {
                //
                // CODEGEN: This call is required by the ASP.NET Web Form Designer.
                //
                InitializeComponent();
                // Handlers are wired before base.OnInit, so Page_Load is attached before the Load
                // event fires.
                base.OnInit(e);
            }

            /// <summary>
            /// Required method for Designer support - do not modify
            /// the contents of this method with the code editor.
            /// </summary>
            private void InitializeComponent()
            {
                this.EnableDepart.CheckedChanged += new System.EventHandler(EnableDepart_CheckedChanged);
                this.DepartOptions.Click += new System.EventHandler(DepartOptions_Click);
                this.Load += new System.EventHandler(this.Page_Load);
            }

            /// <summary>
            /// Finds the report id and loads its definition, then sets the title and which option
            /// panels are shown. The query string takes priority over a posted cr field, and an
            /// empty value throws before any loading.
            /// </summary>
            private void LoadSessionState()
            {
                // Get query string
                string sCr = "";

                if (Request.QueryString["cr"] == null)
                {
                    if (Request.Form["cr"] == null)
                    {
                    }
                    else
                        sCr = Request.Form["cr"].ToString();
                }
                else
                    sCr = Request.QueryString["cr"].ToString();

                // Stored in the textbox so BuildPostVals can post it on again.
                cr.Text = sCr;
                if (sCr.Length == 0)
                {
                    throw (new ArgumentException("The cr value must be set"));
                }

                // Read report xml file
                try
                {
                    // Uses the session's connection string if set, otherwise the read-only string
                    // from QuabeRex.
                    string con = (string)Session["connectString"];

                    if (con == null || con.Length == 0)
                        con = QuabeRex.GetReadonlyConString;

                    // A non-numeric cr throws here, as does any failure in the database load, and
                    // either case falls through to loading a file instead.
                    int id = Convert.ToInt32(sCr);
                    ReportSDatabase reportSDb = new ReportSDatabase(con);
                    ReportSItem item = reportSDb.GetReport(id);

                    System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                    doc.LoadXml(item.ReportText);

                    System.Xml.XmlNodeReader nodeReader = new System.Xml.XmlNodeReader(doc.DocumentElement);

                    // load the report text information
                    xmlFile.Load(nodeReader);

                }
                catch
                {
                    // The file is cr plus ".xml", mapped from the current request. For example, cr
                    // "reports/inv" maps to reports/inv.xml under the application folder. A path
                    // that resolves outside the application's physical folder is rejected before
                    // it is read.
                    string sBasePath = System.IO.Path.GetFullPath(Request.PhysicalApplicationPath);
                    string sFilePath = System.IO.Path.GetFullPath(Server.MapPath(sCr + ".xml"));
                    if (!sFilePath.StartsWith(sBasePath, StringComparison.OrdinalIgnoreCase))
                        throw (new ArgumentException("The cr value must name a report file of this application."));

                    sCr = sFilePath;


                    xmlFile.Load(sCr);
                }

                try
                {
                }
                catch
                {
                    throw (new ArgumentException("File " + sCr + ".xml does not exist or is corrupt."));
                }
                finally
                {
                    // The finally block runs whatever happens, so a definition with no report
                    // entries is rejected here; every later use of xmlFile[0] depends on this
                    // check.
                    if (xmlFile.Count == 0)
                        throw (new ArgumentException("File " + sCr + ".xml does not contain a valid report."));
                }

                Page.Title = xmlFile[0].PageTitle;
                TitleLabel.Text = Page.Title;

                // Start and end pickers get the operations ">=" and "<", giving a range that
                // includes the start and excludes the end. The start defaults to 365 days before
                // now only on the first request, so a user's later choice is kept.
                if (xmlFile[0].ShowDate)
                {
                    StartDate.SetXMLValues(xmlFile[0].StartDate);
                    StartDate.Operation = ">=";
                    if (!IsPostBack)
                        StartDate.SetDate(DateTime.Now.Subtract(TimeSpan.FromDays(365)));

                    EndDate.SetXMLValues(xmlFile[0].EndDate);
                    EndDate.Operation = "<";
                }

                // Shows the attribute panel when the definition lists attributes to pick; the
                // ReportPicker3 branch below can hide it again.
                if (xmlFile[0].PickAttrs != null)
                {
                    FormWrapper5.Visible = true;
                }

                // These settings are applied only on the first request.
                if (!IsPostBack)
                {
                    if (!xmlFile[0].ShowDepart)
                        ShowEnableDepart.Disabled = true;

                    if (xmlFile[0].ShowDate)
                        ShowDate.Visible = true;
                    else
                        ShowDate.Visible = false;

                    if (xmlFile[0].Information != null && xmlFile[0].Information.Length > 0)
                    {
                        Information.Text = xmlFile[0].Information;
                        Information.Visible = true;
                    }
                }

                // Runs on every request and overrides the visibility set above: the third picker
                // replaces the organization panel, the attribute panel and the enable-organization
                // row.
                if (xmlFile[0].ReportPicker3)
                {
                    FormWrapper1.Visible = false;
                    FormWrapper5.Visible = false;
                    ShowEnableDepart.Visible = false;
                    FormWrapper6.Visible = true;
                }
                else
                {
                    FormWrapper6.Visible = false;
                }

            }

            /// <summary>
            /// Toggles the organization panel each time the button is clicked.
            /// </summary>
            private void DepartOptions_Click(object sender, System.EventArgs e)
            {
                // on form submit, the oonsubmit event will read the visible property of this object
                FormWrapper1.Visible = !FormWrapper1.Visible;
            }

            /// <summary>
            /// Unchecking also closes an open organization panel, so no hidden organization options
            /// stay visible.
            /// </summary>
            private void EnableDepart_CheckedChanged(object sender, System.EventArgs e)
            {
                DepartOptions.Enabled = EnableDepart.Checked;

                if (!EnableDepart.Checked)
                    FormWrapper1.Visible = false;
            }

            /// <summary>
            /// Builds the hidden inputs that carry the report criteria to another page. It starts
            /// with cr and the table names, adds the date and attribute conditions to sWhere, lets
            /// the organization control add SELECT, FROM, WHERE and ORDER BY parts, and then
            /// prefixes each non-empty part with its keyword. The result is the same for Run, Save,
            /// Schedule and the callback.
            /// </summary>
            private string BuildPostVals()
            {
                // pass required cr value
                string sHiddenVals = "<input type=hidden name=cr value=\"" + cr.Text + "\">";

                string sOrderBy = "";

                string sSelect = "";
                string sWhere = "";
                string sFrom = "";
                string sHeaders = "";

                string sDateSelect = "";
                string sDateFrom = "";
                string sDateWhere = "";
                string sDateHeaders = "";
                string sDateOrderBy = "";

                if (Dept.TableName.Length > 0)
                    sHiddenVals = sHiddenVals + "<input type=hidden name=TableName value=\"" + Dept.TableName + "\">";

                // The organization table alias is fixed as AX.
                sHiddenVals = sHiddenVals + "<input type=hidden name=TableAlias value=\"AX\">";

                // Add Date
                if (ShowDate.Visible)
                {
                    // Each picker writes its condition into sDateWhere, which is read straight
                    // after the call and joined to sWhere with AND.
                    StartDate.BuildSQL(ref sDateSelect, ref sDateFrom, ref sDateWhere, ref sDateHeaders, ref sDateOrderBy);
                    if (sWhere.Length > 0)
                        sWhere += " AND ";

                    sWhere += sDateWhere;
                    EndDate.BuildSQL(ref sDateSelect, ref sDateFrom, ref sDateWhere, ref sDateHeaders, ref sDateOrderBy, true);
                    if (sWhere.Length > 0)
                        sWhere += " AND ";
                    sWhere += sDateWhere;
                    sHiddenVals = sHiddenVals + "<input type=hidden name=TableName2 value=\"" + StartDate.Tablename + "\">";
                    sHiddenVals = sHiddenVals + "<input type=hidden name=TableAlias2 value=\"" + StartDate.Alias + "\">";
                    // A date is posted only for a picker that is visible.
                    if (StartDate.Visible)
                        sHiddenVals = sHiddenVals + "<input type=hidden name=StartDate value=\"" + StartDate.GetDate() + "\">";
                    if (EndDate.Visible)
                        sHiddenVals = sHiddenVals + "<input type=hidden name=EndDate value=\"" + EndDate.GetDate() + "\">";
                }


                // With NoDAL set, the first picker's condition is merged into sWhere. Whether or
                // not NoDAL is set, the attribute condition is also posted separately as
                // PICKWHERE, taken from the third picker, which also posts its two lists, or else
                // from the first.
                if (xmlFile[0].PickAttrs != null)
                {
                    if (xmlFile[0].NoDAL)
                    {
                        string pickWhere = ReportAttrPickerCtl1.GetWhere();
                        if (sWhere.Length > 0 && pickWhere.Length > 0)
                            sWhere += " AND ";
                        sWhere += pickWhere;
                    }

                    if (xmlFile[0].ReportPicker3)
                    { 
                        sHiddenVals = sHiddenVals + "<input type=hidden name=PICKWHERE value=\"" + HttpUtility.UrlEncode(ReportAttrPickerCtl3.GetWhere()) + "\">";
                        sHiddenVals = sHiddenVals + "<input type=hidden name=List1 value=\"" + HttpUtility.UrlEncode(ReportAttrPickerCtl3.GetList()) + "\">";
                        sHiddenVals = sHiddenVals + "<input type=hidden name=List2 value=\"" + HttpUtility.UrlEncode(ReportAttrPickerCtl3.GetList2()) + "\">";
                    }
                        else
                    sHiddenVals = sHiddenVals + "<input type=hidden name=PICKWHERE value=\"" + HttpUtility.UrlEncode(ReportAttrPickerCtl1.GetWhere()) + "\">";
                }
                // capture some where variables before doing depart parse, depart parse will access them too
                string sSelectCombo = sSelect;
                // The Combo copies hold the date and attribute conditions but no organization
                // conditions, unless the Combined branch below adds them.
                string sFromCombo = sFrom;
                string sWhereCombo = sWhere;
                string sOrderByCombo = sOrderBy;

                // compile dept where statements
                if (EnableDepart.Checked)
                {
               
                    // If the first field's value starts with "DEVICE.", in any case, the
                    // organization SQL is built for LDD4, otherwise for LDLSADMIN. A missing field
                    // or value throws and is swallowed, leaving false.
                    bool bOverRideDevice = false;
                    try
                    {
                        bOverRideDevice = xmlFile[0].Field[0].Value.ToUpper().StartsWith("DEVICE.");
                    }
                    catch
                    { 
                    }

                    if (bOverRideDevice)
                        Dept.BuildSQL(ref sSelect, ref sFrom, ref sWhere, ref sOrderBy, ref sHeaders, DorteRen.Utility.LDPRODUCT.LDD4);
                    else
                        Dept.BuildSQL(ref sSelect, ref sFrom, ref sWhere, ref sOrderBy, ref sHeaders, DorteRen.Utility.LDPRODUCT.LDLSADMIN);

                    try
                    {
                        // The flag is reused. A first field starting with "COMBINED" also adds
                        // organization conditions, built for LDD4, to the Combo set. For example,
                        // "Combined.Name" fails the DEVICE test, so the main set uses LDLSADMIN
                        // and the Combo set uses LDD4.
                        bOverRideDevice = xmlFile[0].Field[0].Value.ToUpper().StartsWith("Combined".ToUpper());
                    }
                    catch
                    {
                    }

                    if (bOverRideDevice)
                    {
                        Dept.BuildSQL(ref sSelectCombo, ref sFromCombo, ref sWhereCombo, ref sOrderByCombo, ref sHeaders, DorteRen.Utility.LDPRODUCT.LDD4);
                    }


	                // Posted whenever organizations are enabled, whichever product was used.
	                sHiddenVals = sHiddenVals + "<input type=hidden name=ACTableName value=\"" + Dept.ACTablename + "\">";
 
                }


           



                // A carriage return inside a fragment starts a new statement, so the keyword is
                // repeated after each one. For example, sWhere "a=1\rb=2" becomes " WHERE a=1\r
                // WHERE b=2 ". Empty parts stay empty, with no keyword added.
                if (sSelect.Length > 0)
                {
                    sSelect = "SELECT DISTINCT " + sSelect + " ";
                    sSelect = sSelect.Replace("\r", "\rSELECT DISTINCT");
                }

                if (sFrom.Length > 0)
                {
                    sFrom = " FROM " + sFrom + " ";
                    sFrom = sFrom.Replace("\r", "\r FROM ");
                }

                if (sWhere.Length > 0)
                { 
                    sWhere = " WHERE " + sWhere + " ";
                    sWhere = sWhere.Replace("\r", "\r WHERE ");
                }

                if (sOrderBy.Length > 0)
                {
                    sOrderBy = " ORDER BY " + sOrderBy + " ";
                    sOrderBy = sOrderBy.Replace("\r", "\r ORDER BY ");
                }

    


                // The same keyword wrapping for the Combo set.
                if (sSelectCombo.Length > 0)
                {
                    sSelectCombo = "SELECT DISTINCT " + sSelectCombo + " ";
                    sSelectCombo = sSelectCombo.Replace("\r", "\rSELECT DISTINCT");
                }

                if (sFromCombo.Length > 0)
                {
                    sFromCombo = " FROM " + sFromCombo + " ";
                    sFromCombo = sFromCombo.Replace("\r", "\r FROM ");
                }

                if (sWhereCombo.Length > 0)
                {
                    sWhereCombo = " WHERE " + sWhereCombo + " ";
                    sWhereCombo = sWhereCombo.Replace("\r", "\r WHERE ");
                }

                if (sOrderByCombo.Length > 0)
                {
                    sOrderByCombo = " ORDER BY " + sOrderByCombo + " ";
                    sOrderByCombo = sOrderByCombo.Replace("\r", "\r ORDER BY ");
                }

            
               

                // URL-encoded so that quotes and line breaks in the SQL stay inside the value
                // attribute; the receiving page has to decode them.
                sHiddenVals = sHiddenVals + "<input type=hidden name=SELECT value=\"" + HttpUtility.UrlEncode(sSelect) + "\">" +
                                            "<input type=hidden name=FROM value=\"" + HttpUtility.UrlEncode(sFrom) + "\">" +
                                            "<input type=hidden name=WHERE value=\"" + HttpUtility.UrlEncode(sWhere) + "\">" +
                                            "<input type=hidden name=ORDERBY value=\"" + HttpUtility.UrlEncode(sOrderBy) + "\">" +
                                            "<input type=hidden name=HEADERS value=\"" + HttpUtility.UrlEncode(sHeaders) + "\">" +
                                             "<input type=hidden name=SELECTCOMBO value=\"" + HttpUtility.UrlEncode(sSelectCombo) + "\">" +
                                            "<input type=hidden name=FROMCOMBO value=\"" + HttpUtility.UrlEncode(sFromCombo) + "\">" +
                                            "<input type=hidden name=WHERECOMBO value=\"" + HttpUtility.UrlEncode(sWhereCombo) + "\">" +
                                            "<input type=hidden name=ORDERBYCOMBO value=\"" + HttpUtility.UrlEncode(sOrderByCombo) + "\">";

                sHiddenVals = sHiddenVals + "<input type=hidden name=ReportType value=\"" + m_ReportType.ToString() + "\">";


                // get www location
                string sUri = this.Page.Page.Request.Url.AbsoluteUri.Substring(0, this.Page.Page.Request.Url.AbsoluteUri.LastIndexOf("/"));
                // The report's run page is given as an absolute URL: the current request's URL up
                // to its last '/' followed by the ReportRunFile from the definition.
                sHiddenVals = sHiddenVals + "<input type=hidden name=URL value=\"" + HttpUtility.UrlEncode(sUri + "/" + xmlFile[0].ReportRunFile) + "\">";


                return sHiddenVals;

            }

            /// <summary>
            /// Emits a form named xfer that posts the criteria to WaitingPage.aspx in the window
            /// named ReportWindow. Its onload script calls BaseTabClick(1) and submits the form, so
            /// the post happens when the page returned by this postback loads in the browser.
            /// </summary>
            private void RunLinkButton_Command(Object Sender, CommandEventArgs e)
            {
                // on form submit, the oonsubmit event will read the visible property of this object
                FormWrapper1.Visible = false;

                string sAction = "WaitingPage.aspx";
                string sForm = "<form name=xfer id=xfer method=post action=" + sAction + " target=ReportWindow>";

                // build hidden controls
                sForm = sForm + BuildPostVals();

                sForm = sForm + "</form>\r\n" +
                                "                  <script>\r\n" +
                                "                    window.onload = function()\r\n" +
                                "                    {\r\n" +
                                "                        BaseTabClick(1);\r\n" +
                                "                        xfer.submit();\r\n" +
                                "                    }\r\n" +
                                "                  </script>";

                ReportRunPlaceHolder.Controls.Add(new LiteralControl(sForm));
            }

            private void ScheduleLinkButton_Command(Object Sender, CommandEventArgs e)
            {
                // The organization panel is closed before the form is built.
                FormWrapper1.Visible = false;

                string sAction = "MP_Report_Schedule.aspx";
                // Same as Run, but it posts to MP_Report_Schedule.aspx in SaveWindow with
                // Operation "Schedule" and calls BaseTabClick(2).
                string sForm = "<form name=xfer id=xfer method=post action=" + sAction + " target=SaveWindow>";
                sForm = sForm + "<input type=hidden name=Operation value=\"Schedule\" />";
                // build hidden controls
                sForm = sForm + BuildPostVals();


                sForm = sForm + "</form>\r\n" +
                                "                  <script>\r\n" +
                                "                    window.onload = function()\r\n" +
                                "                    {\r\n" +
                                "                        BaseTabClick(2);\r\n" +
                                "                        xfer.submit();\r\n" +
                                "                    }\r\n" +
                                "                  </script>";

                ReportRunPlaceHolder.Controls.Add(new LiteralControl(sForm));
            }

            /// <summary>
            /// Same as Schedule except that Operation is "Save".
            /// </summary>
            protected void SaveLinkButton_Command(Object sender, CommandEventArgs e)
            {
                FormWrapper1.Visible = false;
                string sAction = "MP_Report_Schedule.aspx";
                string sForm = "<form name=xfer id=xfer method=post action=" + sAction + " target=SaveWindow>";
                sForm = sForm + "<input type=hidden name=Operation value=\"Save\" />";
                // build hidden controls
                sForm = sForm + BuildPostVals();

                sForm = sForm + "</form>\r\n" +
                                "                  <script>\r\n" +
                                "                    window.onload = function()\r\n" +
                                "                    {\r\n" +
                                "                        BaseTabClick(2);\r\n" +
                                "                        xfer.submit();\r\n" +
                                "                    }\r\n" +
                                "                  </script>";

                ReportRunPlaceHolder.Controls.Add(new LiteralControl(sForm));
            }

            #region Javascript Callback functions
            // handle client script
            public string GetCallbackResult()
            {
                // Returns the same hidden inputs as the Save and Schedule forms, but hands them to
                // the client script instead of rendering a form. Operation is whatever the client
                // passed to CallServer.
                string sForm = string.Format("<input type=hidden name=Operation value=\"{0}\" />", operation);
                sForm += BuildPostVals();

                return (sForm);
            }

            public void RaiseCallbackEvent(string eventArgument)
            {
                operation = eventArgument;
            }
            #endregion
            
        }
}

// create a class that will redirect from the original report view (frame) object to 
// the current view
namespace DorteRen.ERP
{
	/// <summary>
	/// Summary description for MP_Report_Wrapper_Frame.
	/// </summary>
    public class Report_Wrapper_Frame2 : System.Web.UI.Page
    {
        /// <summary>
        /// Redirects a request that has cr to Report_Wrapper2.aspx, URL-encoding cr again; without
        /// cr, this page renders its own markup.
        /// </summary>
        private void Page_Load(object sender, System.EventArgs e)
        {
            if (Request.QueryString["cr"] != null)
                Response.Redirect(String.Format("Report_Wrapper2.aspx?cr={0}", HttpUtility.UrlEncode(Request.QueryString["cr"])));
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
        ///	Required method for Designer support - do not modify
        ///	the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {    
            this.Load += new System.EventHandler(this.Page_Load);
        }
        #endregion
    }
}
