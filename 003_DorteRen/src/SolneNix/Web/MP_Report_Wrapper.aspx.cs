/*
 * Shows an options page for one report and hands the chosen options to other pages that run, save
 * or schedule it. On every request Page_Load localizes the controls, then LoadSessionState reads
 * the report definition named by the "cr" request value, from the database or else from a local
 * .xml file, and shows, hides or presets controls from its first entry. The run, save and schedule
 * commands on the master page each call BuildPostVals. That method turns control state into hidden
 * inputs, including assembled SQL SELECT/FROM/WHERE/ORDER BY fragments, and wraps them in a form
 * that submits itself to another window. A client callback (RaiseCallbackEvent, then
 * GetCallbackResult) returns the same inputs as HTML, and GetPostBackValues builds a
 * pipe-and-tilde text form of nearly the same set. Everything that reads xmlFile[0] depends on
 * LoadSessionState having run first in the same request.
 */
namespace SolneNix.Web
{
    using System;
    using System.Linq;
    using System.Text;
    using System.Web;
    using MPWeb = DorteRen.Web;
    using System.Web.Security;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;
    using System.Web.UI.WebControls.WebParts;
    using System.Xml;
    using SolneNix.Utility;
    using SolneNix.QuabeRex;
    using DorteRen.Database;
    using DorteRen.Utility;

    /// <summary>
    /// Page-state handling comes from the SQLSaveStatePage base; ICallbackEventHandler lets client
    /// script call the page without a full postback, with ASP.NET calling RaiseCallbackEvent before
    /// GetCallbackResult in each callback.
    /// </summary>
    public class Report_Wrapper : DorteRen.Web.SQLSaveStatePage, ICallbackEventHandler
    {
        /// <summary>
        /// ASP.NET fills these protected fields from the controls with matching IDs in the page and
        /// master markup; code below dereferences most of them without null checks, so each ID must
        /// exist.
        /// </summary>
        protected global::System.Web.UI.WebControls.Label TitleLabel;
        protected global::System.Web.UI.WebControls.CheckBox ShowComputers;
        protected global::System.Web.UI.WebControls.CheckBox EnableDepart;
        protected global::System.Web.UI.WebControls.Button DepartOptions;
        protected global::System.Web.UI.WebControls.CheckBox EnableInc;
        protected global::System.Web.UI.WebControls.Button IncludeOptions;

        /// <summary>
        /// Its Checked state decides whether a QUERY value is posted; on first load it is preset
        /// from the definition's Query flag.
        /// </summary>
        protected SelectQuery SelQuery;

        protected global::System.Web.UI.WebControls.TextBox cr;
        protected global::System.Web.UI.HtmlControls.HtmlTableRow ShowComputerRow;
        protected global::System.Web.UI.HtmlControls.HtmlTableRow ShowEnableDepart;
        protected global::System.Web.UI.HtmlControls.HtmlTableRow ShowEnableInc;
        protected global::System.Web.UI.HtmlControls.HtmlTableRow ShowQueryRow;
        protected DatePicker StartDate;
        protected DatePicker EndDate;
        protected global::System.Web.UI.HtmlControls.HtmlTableRow ShowDate;
        protected IncludeExclude InEx;
        protected DepartmentSelect Dept;
        protected global::DorteRen.Web.MultiCore MultiCtl;
        protected global::DorteRen.Web.GroupProductPicker ProductPickerCtl1;
        protected global::DorteRen.Web.ReportAttrPicker ReportAttrPickerCtl1;
        protected global::DorteRen.Web.ManagerSelect ManagerCtl1;
        protected global::System.Web.UI.WebControls.Button MultiOptions;
        protected global::System.Web.UI.HtmlControls.HtmlTableRow ShowEnableMulti;
        protected global::System.Web.UI.WebControls.CheckBox EnableMulti;
        protected System.Web.UI.WebControls.DropDownList NumberOp;
        protected System.Web.UI.WebControls.TextBox NumberValue;
        protected System.Web.UI.HtmlControls.HtmlTableRow ShowNumber;
        protected System.Web.UI.WebControls.Label NumberAttribute;
        protected global::System.Web.UI.WebControls.RadioButtonList DeptOptions;
        protected global::System.Web.UI.WebControls.Label DeptHead;

        protected global::System.Web.UI.WebControls.PlaceHolder FormWrapper1;
        protected global::System.Web.UI.WebControls.Label IncHead;
        protected global::System.Web.UI.WebControls.PlaceHolder FormWrapper2;
        protected global::System.Web.UI.WebControls.Label MultiHead;
        protected global::System.Web.UI.WebControls.PlaceHolder FormWrapper3;
        protected global::System.Web.UI.HtmlControls.HtmlTable FormattingOptions;
        protected global::System.Web.UI.WebControls.CheckBox SpecialSort;
        protected global::System.Web.UI.WebControls.CheckBox UseMax;
        protected global::System.Web.UI.HtmlControls.HtmlTableRow ShowSort;
        protected global::System.Web.UI.WebControls.Button ProductOptions;
        protected System.Web.UI.HtmlControls.HtmlTableRow ShowProduct;
        protected System.Web.UI.WebControls.Label Label1;
        protected System.Web.UI.WebControls.PlaceHolder FormWrapper4;
        protected System.Web.UI.WebControls.PlaceHolder FormWrapper5;
        protected System.Web.UI.WebControls.Label AttributeHead;
        protected System.Web.UI.WebControls.PlaceHolder FormWrapper6;
        protected global::System.Web.UI.WebControls.PlaceHolder ReportRunPlaceHolder;
        protected global::System.Web.UI.WebControls.Label Information;
        protected global::System.Web.UI.WebControls.Literal LFormattingOptions;
        protected global::System.Web.UI.WebControls.Label ManagerHead;
        protected global::System.Web.UI.WebControls.Content MainTabTitleContent;
        /// <summary>
        /// Assigned only on first load by LocalizePage; LoadSessionState reaches these two items
        /// through DeptOptions.Items[0] and Items[1], which is the order they are added in.
        /// </summary>
        protected global::System.Web.UI.WebControls.ListItem TotalsOnly;
        protected global::System.Web.UI.WebControls.ListItem Include;
        protected global::System.Web.UI.WebControls.Literal ReportSettings;
        protected global::System.Web.UI.WebControls.Literal ReportDetails;
        protected global::System.Web.UI.WebControls.Literal ScheduleSave;

        /// <summary>
        /// Parsed report definitions; only entry 0 is ever read, and LoadSessionState throws when
        /// the collection is empty, so code running after it indexes [0] without a check.
        /// </summary>
        private XMLReport xmlFile = new XMLReport();
        /// <summary>
        /// Nothing in this class changes it, so every posted ReportType value is 1.
        /// </summary>
        private int m_ReportType = 1;
        /// <summary>
        /// Holds the client argument from RaiseCallbackEvent for GetCallbackResult and
        /// GetPostBackValues to echo as Operation; it stays empty unless a callback set it during
        /// the current request.
        /// </summary>
        public string operation = "";

        /// <summary>
        /// Sets label and button texts from the resource class on every request. The display-mode
        /// list is rebuilt only on first load; on postbacks the items and the user's choice come
        /// back through view state. TotalsOnly must be added before Include, because
        /// LoadSessionState selects them by index.
        /// </summary>
        private void LocalizePage()
        {
            LFormattingOptions.Text = Resources.WebResources.FormattingOptions;
            DeptHead.Text = Resources.WebResources.OrganizationOptions;
            IncHead.Text = Resources.WebResources.IncludeExcludeOptions;
            MultiHead.Text = Resources.WebResources.MultipleCoreOptions;
            Label1.Text = Resources.WebResources.ProductOptions;
            ManagerHead.Text = Resources.WebResources.ManagerOptions;

            if (!IsPostBack)
            {
                // Clearing first leaves exactly these two items in the list, whatever the markup
                // declared.
                DeptOptions.Items.Clear();
                TotalsOnly = new ListItem(Resources.WebResources.ShowTotalsOnly, "TotalsOnly");
                DeptOptions.Items.Add(TotalsOnly);
                Include = new ListItem(Resources.WebResources.ShowAllFieldsInGrid, "Include");
                DeptOptions.Items.Add(Include);
            }

            ReportSettings.Text = Resources.WebResources.ReportSettings;
            ReportDetails.Text = Resources.WebResources.ReportDetails;
            ScheduleSave.Text = Resources.WebResources.ScheduleSave;
            EnableDepart.Text = Resources.WebResources.EnableOrganizations;
            DepartOptions.Text = Resources.WebResources.OrganizationOptions;
            EnableInc.Text = Resources.WebResources.EnableIncludeExclude;
            IncludeOptions.Text = Resources.WebResources.IncludeOptions;
            EnableMulti.Text = Resources.WebResources.EnableMultipleCores;
            MultiOptions.Text = Resources.WebResources.MultipleCoreOptions;
            SpecialSort.Text = Resources.WebResources.UsePowerSort;
            UseMax.Text = Resources.WebResources.OnlyReturnMaxValue;
        }

        /// <summary>
        /// Runs on every request, callbacks included. LocalizePage has to come before
        /// LoadSessionState, because the latter selects DeptOptions items by index. Any exception,
        /// such as the ArgumentException for a missing cr value, is caught below, written out and
        /// ends the response, so the rest of the page never renders.
        /// </summary>
        private void Page_Load(object sender, EventArgs e)
        {
            try
            {
                LocalizePage();
                LoadSessionState();

                // If this is a PowerSort option allow bigger input screen
                if (xmlFile[0].ShowSpecialSort)
                {
                    // PowerSort reports get a wider input box. On first load a number value of
                    // exactly "30" is blanked; LoadSessionState has already copied the
                    // definition's NumberValue into the box, so this test sees the definition's
                    // value.
                    NumberValue.Width = 300;
                    if (!IsPostBack)
                    {
                        if (xmlFile[0].ShowNumber)
                        {
                            if (NumberValue.Text == "30") NumberValue.Text = "";
                        }
                    }
                }

                // These are the buttons that activate when a checkbox is selected
                DepartOptions.Enabled = EnableDepart.Checked;
                // Recomputed from the posted checkbox states on each load, because Load runs
                // before the CheckedChanged handlers and the buttons must already match the boxes
                // by then.
                IncludeOptions.Enabled = EnableInc.Checked;
                MultiOptions.Enabled = EnableMulti.Checked;

                // The multiple-core row is offered only when the definition has no DLLName; null
                // and empty both count as none.
                if (xmlFile[0].DLLName == null || xmlFile[0].DLLName == "") 
                    ShowEnableMulti.Visible = true;
                else 
                    ShowEnableMulti.Visible = false;

                // Handlers are attached again on every load because event subscriptions do not
                // carry over between requests. The link buttons raise Command after Load, so the
                // run, save or schedule handler fires in the same postback. A missing button is
                // skipped; a control of another type under that ID would throw
                // InvalidCastException and reach the catch below.
                LinkButton b = (LinkButton)Master.FindControl("RunLinkButton");
                if (b != null) b.Command += new CommandEventHandler(RunLinkButton_Command);

                LinkButton d = (LinkButton)Master.FindControl("SaveLinkButton");
                if (d != null) d.Command += new CommandEventHandler(SaveLinkButton_Command);

                LinkButton e2 = (LinkButton)Master.FindControl("ScheduleLinkButton");
                if (e2 != null) e2.Command += new CommandEventHandler(ScheduleLinkButton_Command);

                // Registers a client function CallServer(arg, context) that starts an asynchronous
                // callback. The server passes arg to RaiseCallbackEvent and returns
                // GetCallbackResult's string to the client function ReceiveServerData, which page
                // script has to define.
                String cbReference = Page.ClientScript.GetCallbackEventReference(this, "arg", "ReceiveServerData", "context");
                String callbackScript = "function CallServer(arg, context){ " + cbReference + ";}";
                Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "CallServer", callbackScript, true);
            }
            catch (Exception ex)
            {
                // Message and stack trace are HTML-encoded before they are written; Response.End
                // then stops further processing of the page.
                Response.Write("Error " + HttpUtility.HtmlEncode(ex.Message) + "<BR>\r\n" + HttpUtility.HtmlEncode(ex.StackTrace));
                Response.End();
            }
        }

        /// <summary>
        /// Handlers are wired before base.OnInit, so they are in place before the load and event
        /// stages of this request.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            this.InitializeComponent();
            base.OnInit(e);
        }

        /// <summary>
        /// Connects control events to their handlers; Page_Load runs through the Load subscription
        /// made here.
        /// </summary>
        private void InitializeComponent()
        {
            this.EnableDepart.CheckedChanged += new System.EventHandler(this.EnableDepart_CheckedChanged);
            this.DepartOptions.Click += new System.EventHandler(this.DepartOptions_Click);
            this.EnableInc.CheckedChanged += new System.EventHandler(this.EnableInc_CheckedChanged);
            this.IncludeOptions.Click += new System.EventHandler(this.IncludeOptions_Click);
            this.MultiOptions.Click += new System.EventHandler(this.MultiOptions_Click);
            this.ProductOptions.Click += new System.EventHandler(this.ProductOptions_Click);
            this.Load += new System.EventHandler(this.Page_Load);
        }

        /// <summary>
        /// Finds and loads the report definition, then configures controls from xmlFile[0]. The id
        /// is taken from the query string, or else from the posted cr field, and is kept in the cr
        /// box. Loading first tries the database by numeric id; if that throws and a connect string
        /// was obtained, the id is used as an .xml file name instead. For example, cr=12 loads
        /// database report 12, while cr=abc fails in Convert.ToInt32 and loads abc.xml.
        /// </summary>
        private void LoadSessionState()
        {
            
            string fileName = "";
            // The query string takes priority, so a postback to a URL that still carries cr uses
            // that id, not the posted one.
            if ((Request.QueryString["cr"]) == null)
            {
                if ((Request.Form["cr"]) != null)
                    fileName = Request.Form["cr"].ToString();
            }
            else
                fileName = Request.QueryString["cr"].ToString();
            // Stored so that BuildPostVals and GetPostBackValues pass the same id on to the target
            // pages.
            cr.Text = fileName;

            // An empty id is fatal; Page_Load catches this exception, shows it and ends the
            // response.
            if (fileName.Length == 0)
            {
                throw new System.ArgumentException("The cr value must be set");
            }
            // Obtain the connect string
            string connectString = null;
            try
            {
                // A connect string stored in session takes priority; the read-only one is used
                // only when the session value is null or empty.
                connectString = (string)Session["connectString"];
                if (connectString == null || connectString.Length == 0)
                    connectString = QuabeRex.GetReadonlyConString;

                // Convert.ToInt32 throws for a non-numeric id, which sends control to the file
                // fallback below.
                int id = Convert.ToInt32(fileName);
                ReportSDatabase reportDB = new ReportSDatabase(connectString);
                var reportItem = reportDB.GetReport(id);
                // The stored report text is parsed as XML and read into xmlFile through a node
                // reader positioned on the root element.
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(reportItem.ReportText);
                XmlNodeReader reader = new XmlNodeReader(doc.DocumentElement);
                this.xmlFile.Load(reader);
            }
            catch (Exception exc)
            {
                // With no connect string the error is written and the response ends. Otherwise the
                // id becomes a file base name mapped in the current request's folder, so "abc"
                // loads abc.xml there. A failure in that load is not caught here and reaches
                // Page_Load's handler.
                if (connectString == null || connectString.Length == 0)
                {
                    Response.Write(HttpUtility.HtmlEncode(exc.Message) + "<BR>\r\n");
                    Response.End();
                }
                else
                {
                    fileName = Server.MapPath(fileName + ".xml");
                    this.xmlFile.Load(fileName);
                }
            }

            // This check is what lets every later xmlFile[0] access in the class go unguarded.
            if (xmlFile.Count == 0)
                throw new System.ArgumentException("File " + fileName + ".xml does not contain a valid report.");

                // Title and heading come from the definition's PageTitle on every request, not
                // only the first.
                Page.Title = xmlFile[0].PageTitle;
                TitleLabel.Text = Page.Title;

                // Do not show this if there are no attributes assigned
                if (xmlFile[0].LSIAttrib.Length == 0)
                {
                    // With no LSIAttrib entries the include/exclude feature is switched off and
                    // its row disabled. EnableInc then stays unchecked, so the builders skip
                    // InEx.BuildSQL.
                    InEx.Visible = false;
                    EnableInc.Checked = false;
                    EnableInc.Enabled = false;
                    IncludeOptions.Enabled = false;
                    ShowEnableInc.Disabled = true;
                }
                else
                {
                    // Initialize the control
                    InEx.SetXMLValues(xmlFile[0]);
                }
                
                // Operators are set on every request, >= for the start and < for the end. The
                // 365-days-ago start default is applied only on first load, after SetXMLValues, so
                // it replaces any date that call set; on postbacks the picker keeps the user's
                // date.
                if (xmlFile[0].ShowDate)
                {
                    StartDate.SetXMLValues(xmlFile[0].StartDate);
                    StartDate.Operation = ">=";

                    if (!IsPostBack)
                        StartDate.SetDate(System.DateTime.Now.Subtract(System.TimeSpan.FromDays(365)));

                    EndDate.SetXMLValues(xmlFile[0].EndDate);
                    EndDate.Operation = "<";
                }
                if (xmlFile[0].ShowNumber)
                {
                    // The label text is set on every request; the number value and operator are
                    // preset only on first load.
                    NumberAttribute.Text = xmlFile[0].NumberAttribute;

                    if (!IsPostBack)
                    {
                        NumberValue.Text = xmlFile[0].NumberValue.ToString();
                        try
                        {
                            // A value that is not among NumberOp's items makes this assignment
                            // throw, and the empty catch leaves the list's existing selection in
                            // place.
                            NumberOp.SelectedValue = xmlFile[0].NumberOperation;
                        }
                        catch
                        {}
                    }
                }
                // A ShowComputer value of "disabled" in any letter case forces the box on and
                // locks it, so SHOWALL=Yes is posted for those reports; this runs on every load,
                // after posted values are applied.
                if (xmlFile[0].ShowComputer.ToUpper() == "DISABLED")
                {
                    ShowComputers.Checked = true;
                    ShowComputers.Enabled = false;
                    ShowComputerRow.EnableViewState = false;
                }
                // A non-empty ShowComputerText replaces the checkbox caption; an empty one keeps
                // the markup caption.
                if (xmlFile[0].ShowComputerText.Length > 0)
                {
                    ShowComputers.Text = xmlFile[0].ShowComputerText;
                }
                // These three checks only ever turn sections on; nothing in this class hides them.
                // The builders post MANAGER and PICKWHERE under the same non-null conditions that
                // show FormWrapper6 and FormWrapper5.
                if (xmlFile[0].ShowProduct)
                {
                    ProductOptions.Visible = true;
                }
                if (xmlFile[0].PickAttrs != null)
                {
                    FormWrapper5.Visible = true;
                }
                if (xmlFile[0].Manager != null)
                {
                    FormWrapper6.Visible = true;
                }
                // Show only on the first load
                if (!IsPostBack)
                {
                    // These presets run only on first load; on postbacks the user's display choice
                    // and the control states from view state are left alone. Marks the totals item
                    // unless the grid item is already marked, then applies the ShowTotals,
                    // DisplayTotals and Query rules in turn.
                    if (!DeptOptions.Items[1].Selected) DeptOptions.Items[0].Selected = true;

                    // Reports without ShowTotals hide the formatting table and mark the totals
                    // item.
                    if (!xmlFile[0].ShowTotals)
                    {
                        FormattingOptions.Visible = false;
                        DeptOptions.Items[0].Selected = true;
                    }

                    if (xmlFile[0].DisplayTotals) DeptOptions.Items[0].Selected = true;
                    else DeptOptions.Items[1].Selected = true;

                    // Query reports hide the formatting table, mark the grid item and check
                    // SelQuery; other reports hide the query row and uncheck it, so no QUERY value
                    // is posted for them.
                    if (xmlFile[0].Query)
                    {
                        FormattingOptions.Visible = false;
                        DeptOptions.Items[1].Selected = true;

                        SelQuery.Checked = true;
                    }
                    else
                    {
                        SelQuery.Checked = false;
                        ShowQueryRow.Visible = false;
                    }
                    // Disabling the HTML row does not change EnableDepart.Checked, which is the
                    // only thing the builders test for organization SQL.
                    if (!xmlFile[0].ShowDepart) ShowEnableDepart.Disabled = true;

                    // The builders test the Visible state of ShowDate, ShowNumber and ShowSort
                    // rather than the definition flags, so these lines decide which optional
                    // blocks get posted.
                    if (xmlFile[0].ShowDate) ShowDate.Visible = true;
                    else ShowDate.Visible = false;
                    ShowNumber.Visible = xmlFile[0].ShowNumber;
                    ShowSort.Visible = xmlFile[0].ShowSpecialSort;
                    // Information is shown only when the definition supplies non-empty text.
                    if (xmlFile[0].Information != null && xmlFile[0].Information.Length > 0)
                    {
                        Information.Text = xmlFile[0].Information;
                        Information.Visible = true;
                    }
                }
        }

        private void DepartOptions_Click(object sender, System.EventArgs e)
        {
            // Toggles the organization panel and closes the include and multiple-core panels, so
            // after this click at most one of panels 1 to 3 is open.
            FormWrapper1.Visible = !FormWrapper1.Visible;
            FormWrapper2.Visible = FormWrapper3.Visible = false;
        }

        private void IncludeOptions_Click(object sender, System.EventArgs e)
        {
            // Toggles the include/exclude panel and closes the other two, the same pattern as
            // DepartOptions_Click.
            FormWrapper2.Visible = !FormWrapper2.Visible;
            FormWrapper1.Visible = FormWrapper3.Visible = false;
        }

        private void EnableDepart_CheckedChanged(object sender, System.EventArgs e)
        {
            // Unchecking also closes the organization panel so it cannot stay open while its
            // button is disabled; checking only re-enables the button.
            DepartOptions.Enabled = EnableDepart.Checked;
            if (!EnableDepart.Checked)
            {
                FormWrapper1.Visible = false;
            }
        }

        private void EnableInc_CheckedChanged(object sender, System.EventArgs e)
        {
            // Same rule as EnableDepart_CheckedChanged, for the include/exclude panel and its
            // button.
            IncludeOptions.Enabled = EnableInc.Checked;
            if (!EnableInc.Checked)
            {
                FormWrapper2.Visible = false;
            }
        }

        /// <summary>
        /// Builds the hidden inputs that carry the chosen options to a target page. Two SQL sets
        /// are gathered as bare fragments, a main set and a Combo set, then given keywords. A
        /// carriage return inside a fragment repeats the keyword after it: where text "a\rb"
        /// becomes " WHERE a\r WHERE b ". GetPostBackValues repeats this logic in another format,
        /// so a change here usually has to be made there too.
        /// </summary>
        private string BuildPostVals()
        {
            // The id is attribute-encoded because it is placed inside a double-quoted value.
            string postVals = "<input type=hidden name=cr value=\"" + HttpUtility.HtmlAttributeEncode(cr.Text) + "\">";
            string selectAttrs = "", fromTables = "", whereClause = "", orderBy="", headers = "";
            string selectAttrsCombo = "", fromTablesCombo = "", whereClauseCombo = "", orderByCombo = "";

            // TOTALS or GRID follows the value of the selected display item.
            if (DeptOptions.SelectedItem.Value == "TotalsOnly") postVals += "<input type=hidden name=outputFormat value=TOTALS>";
            else postVals += "<input type=hidden name=outputFormat value=GRID>";

            // Scratch ref arguments; after each BuildSQL call only tmp3, the where part, is read,
            // and any call may overwrite the rest.
            string tmp1 = "", tmp2 = "", tmp3 = "", tmp4 = "", tmp5 = "";
            if (EnableInc.Checked)
            {
                InEx.BuildSQL(ref tmp1, ref tmp2, ref tmp3, ref tmp4, ref tmp5);
                // The include/exclude where part is joined with AND only when both sides are
                // non-empty; whereClause is still empty at this point, so tmp3 is taken as it is.
                if (whereClause.Length == 0)
                    whereClause = tmp3;
                else if (tmp3.Length > 0)
                    whereClause = whereClause + " AND " + tmp3;

                // ReportNum and IncReportNum carry the same InEx.Report value.
                postVals = postVals + "<input type=hidden name=ReportNum value=\"" + InEx.Report.ToString()
                    + "\">";
                postVals = postVals + "<input type=hidden name=IncReportNum value=\"" + InEx.Report.ToString()
                    + "\">";
                postVals = postVals + "<input type=hidden name=IncExcIdn value=\"" + InEx.IncExcIdn() + "\">";
            }
            if (EnableMulti.Checked)
            {
                // CoreServers is posted only when the box is checked and the control returns a
                // non-empty server list.
                string tmp = MultiCtl.GetSelectedServers();
                if (tmp != null && tmp.Length > 0)
                    postVals = postVals + "<input type=hidden name=CoreServers value=\"" + tmp + "\">";
            }
            // Store the InclusionExclusion Tablename and Alias
            postVals = postVals + "<input type=hidden name=TableAlias value=\"AX\">";
            // The inclusion table takes precedence for TableName, and the department table is used
            // only when InEx has no table name. InExTableName joins table and column names with no
            // separator.
            if (InEx.Tablename.Length > 0)
            {
                postVals = postVals + "<input type=hidden name=TableName value=\"" + InEx.OrgTableName + "\">";
                postVals = postVals + "<input type=hidden name=InExTableName value=\"" + InEx.Tablename + InEx.ColumnName + "\">";
            }
            // If we didnt add an inclusion table, add the department table
            else if (Dept.TableName.Length > 0)
                postVals = postVals + "<input type=hidden name=TableName value=\"" + Dept.TableName + "\">";

            // The Combo fragments start as copies taken at this point. They hold the
            // include/exclude where part but no date or organization parts unless the Combined
            // branches below add them.
            selectAttrsCombo = selectAttrs;
            fromTablesCombo = fromTables;
            whereClauseCombo = whereClause;
            orderByCombo = orderBy;

            // Date SQL is built only when the date row is visible. isAC is true when the first
            // field's value starts with "DEVICE." in any case, which selects BuildSQLAC. A missing
            // field makes the try fail and leaves isAC false.
            if (ShowDate.Visible)
            {
                bool isAC = false;
                try
                {
                    isAC = xmlFile[0].Field[0].Value.ToUpper().StartsWith("DEVICE.");
                }
                catch
                {
                }
                if (!isAC)
                    StartDate.BuildSQL(ref tmp1, ref tmp2, ref tmp3,
                        ref tmp4, ref tmp5);
                else
                    StartDate.BuildSQLAC(ref tmp1, ref tmp2, ref tmp3,
                        ref tmp4, ref tmp5);

                // The start condition and then the end condition are appended, each preceded by
                // AND when the clause already has text.
                if (whereClause.Length > 0)
                    whereClause += " AND ";
                whereClause += tmp3;

                if (!isAC)
                    EndDate.BuildSQL(ref tmp1, ref tmp2, ref tmp3, ref tmp4, ref tmp5, true);
                else
                    EndDate.BuildSQLAC(ref tmp1, ref tmp2, ref tmp3, ref tmp4, ref tmp5, true);

                if (whereClause.Length > 0)
                    whereClause += " AND ";
                whereClause += tmp3;

                // TableName2 and TableAlias2 are posted whenever the date row is visible; each
                // date is posted only when its picker is visible.
                postVals = postVals + "<input type=hidden name=TableName2 value=\"" +
                    StartDate.Tablename + "\">";
                postVals = postVals + "<input type=hidden name=TableAlias2 value=\"" +
                        StartDate.Alias + "\">";

                if (StartDate.Visible)
                    postVals = postVals + "<input type=hidden name=StartDate value=\"" +
                        StartDate.GetDate() + "\">";
                if (EndDate.Visible)
                    postVals = postVals + "<input type=hidden name=EndDate value=\"" +
                        EndDate.GetDate() + "\">";

                try {
                    // isAC is reused for a second test: a first field starting with "Combined" in
                    // any case also sends both date conditions into the Combo fragments through
                    // BuildSQLAC.
                    isAC = xmlFile[0].Field[0].Value.ToUpper().StartsWith("Combined".ToUpper());
                }
                catch {
                }
                if (isAC)
                {
                    StartDate.BuildSQLAC(ref selectAttrsCombo, ref fromTablesCombo, ref whereClauseCombo,
                        ref orderByCombo, ref tmp5);

                    EndDate.BuildSQLAC(ref selectAttrsCombo, ref fromTablesCombo, ref whereClauseCombo,
                        ref orderByCombo, ref tmp5, true);

                    postVals = postVals + "<input type=hidden name=TableName2AC value=\"" +
                    StartDate.TablenameAC + "\">";
                }
            }

            if (EnableDepart.Checked)
            {
                // Organization SQL picks its product value from the same "DEVICE." test and passes
                // that one value to both Dept.BuildSQL and GetOrganizationTableAndColumn, so the
                // two agree.
                bool isAC = false;
                try {
                    isAC = xmlFile[0].Field[0].Value.ToUpper().StartsWith("DEVICE.");
                }
                catch
                {
                }
                LDPRODUCT product = LDPRODUCT.CyviViaPatch;
                if (isAC) product = LDPRODUCT.ActivityCenter;

                Dept.BuildSQL(ref selectAttrs, ref fromTables, ref whereClause, ref orderBy, ref headers, product);

                try {
                    isAC = xmlFile[0].Field[0].Value.ToUpper().StartsWith("Combined".ToUpper());
                }
                catch
                {
                }
                // Combined reports also get organization SQL in the Combo set, always with the
                // ActivityCenter value; both calls receive the same headers variable.
                if (isAC) Dept.BuildSQL(ref selectAttrsCombo, ref fromTablesCombo, ref whereClauseCombo, 
                    ref orderByCombo, ref headers, LDPRODUCT.ActivityCenter);

               postVals = postVals + "<input type=hidden name=ACTableName value=\"" + Dept.ACTablename + "\">";

               postVals = postVals + "<input type=hidden name=ScopeIDs value=\"" + Dept.GetScopes() + "\">";
               postVals = postVals + "<input type=hidden name=LevelID value=\"" + Dept.GetLevelsID() + "\">";
               // With both include/exclude and organizations enabled, IncExcIdn appears twice in
               // the output, once from each block.
               postVals = postVals + "<input type=hidden name=IncExcIdn value=\"" + InEx.IncExcIdn() + "\">";
               // Get the table and column we should use for organization based exclusions
               postVals = postVals + "<input type=hidden name=OrganizationType value=\"" + Dept.GetOrganizationType() + "\">";
               postVals = postVals + "<input type=hidden name=OrgTableAndColumn value=\"" + Dept.GetOrganizationTableAndColumn(product) + "\">";
            }

            // Keywords are added only to non-empty parts, so an empty part is posted as an empty
            // value.
            if (selectAttrs.Length > 0)
            {
                selectAttrs = "SELECT DISTINCT " + selectAttrs + " ";
                selectAttrs = selectAttrs.Replace("\r", "\rSELECT DISTINCT");
            }
            if (fromTables.Length > 0)
            {
                fromTables = " FROM " + fromTables + " ";
                fromTables = fromTables.Replace("\r", "\r FROM ");
            }
            // With NoDAL the picker's where text is merged into WHERE and its raw values are
            // posted as PICKWHERE. Otherwise the where text itself is posted, URL-encoded, and
            // kept out of WHERE. This has to run before the WHERE keyword is added below.
            if (xmlFile[0].PickAttrs != null)
            {
                if (xmlFile[0].NoDAL)
                {
                    postVals = postVals + "<input type=hidden name=PICKWHERE value=\"" + ReportAttrPickerCtl1.GetValues() + "\">";
                    string pickWhere = ReportAttrPickerCtl1.GetWhere();
                    if (whereClause.Length > 0 && pickWhere.Length > 0) whereClause += " AND ";
                    whereClause += pickWhere;
                }
                else postVals = postVals + "<input type=hidden name=PICKWHERE value=\"" + HttpUtility.UrlEncode(ReportAttrPickerCtl1.GetWhere()) + "\">";
            }
            if (xmlFile[0].Manager != null)
            {
                // MANAGER is posted only when the definition has a Manager entry, the same
                // condition that shows FormWrapper6.
                postVals = postVals + "<input type=hidden name=MANAGER value=\"" + HttpUtility.UrlEncode(ManagerCtl1.GetManagers()) + "\">";
            }

            // WHERE is added only after every condition, picker ones included, has been appended.
            if (whereClause.Length > 0)
            {
                whereClause = " WHERE " + whereClause + " ";
                whereClause = whereClause.Replace("\r", "\r WHERE ");
            }
            if (orderBy.Length > 0)
            {
                orderBy = " ORDER BY " + orderBy + " ";
                orderBy = orderBy.Replace("\r", "\r ORDER BY ");
            }


            // The Combo set is formatted the same way as the main set, including keyword
            // repetition after carriage returns.
            if (selectAttrsCombo.Length > 0)
            {
                selectAttrsCombo = "SELECT DISTINCT " + selectAttrsCombo + " ";
                selectAttrsCombo = selectAttrsCombo.Replace("\r", "\rSELECT DISTINCT");
            }
            if (fromTablesCombo.Length > 0)
            {
                fromTablesCombo = " FROM " + fromTablesCombo + " ";
                fromTablesCombo = fromTablesCombo.Replace("\r", "\r FROM ");
            }
            if (whereClauseCombo.Length > 0)
            {
                whereClauseCombo = " WHERE " + whereClauseCombo + " ";
                whereClauseCombo = whereClauseCombo.Replace("\r", "\r WHERE ");
            }
            if (orderByCombo.Length > 0)
            {
                orderByCombo = " ORDER BY " + orderByCombo + " ";
                orderByCombo = orderByCombo.Replace("\r", "\r ORDER BY ");
            }

            // SQL parts are URL-encoded so quotes, spaces and angle brackets survive inside the
            // double-quoted attributes; the receiving page has to decode them.
            postVals = postVals + "<input type=hidden name=SELECT value=\"" + HttpUtility.UrlEncode(selectAttrs) + "\">" +
                "<input type=hidden name=FROM value=\"" + HttpUtility.UrlEncode(fromTables) + "\">" +
                "<input type=hidden name=WHERE value=\"" + HttpUtility.UrlEncode(whereClause) + "\">" +
                "<input type=hidden name=ORDERBY value=\"" + HttpUtility.UrlEncode(orderBy) + "\">" +
                "<input type=hidden name=HEADERS value=\"" + HttpUtility.UrlEncode(headers) + "\">" +
                "<input type=hidden name=SELECTCOMBO value=\"" + HttpUtility.UrlEncode(selectAttrsCombo) + "\">" +
                "<input type=hidden name=FROMCOMBO value=\"" + HttpUtility.UrlEncode(fromTablesCombo) + "\">" +
                "<input type=hidden name=WHERECOMBO value=\"" + HttpUtility.UrlEncode(whereClauseCombo) + "\">" +
                "<input type=hidden name=ORDERBYCOMBO value=\"" + HttpUtility.UrlEncode(orderByCombo) + "\">";

            // SHOWALL is posted only when the box is checked, which is forced when the definition
            // disables the option.
            if (ShowComputers.Checked)
            {
                postVals += "<input type=hidden name=SHOWALL value=Yes>";
            }
            postVals = postVals + "<input type=hidden name=ReportType value=\"" + m_ReportType.ToString() + "\">";

            // QUERY carries SelQuery.QueryID only while its box is checked.
            if (SelQuery.Checked)
            {
                postVals = postVals + "<input type=hidden name=QUERY value=" + SelQuery.QueryID + ">";
            }

            // The base URL is the absolute URI cut at its last slash; for a request to
            // .../reports/MP_Report_Wrapper.aspx?cr=5 it is .../reports, and /MP_Report_Run.aspx
            // is appended.
            string baseUrl = this.Page.Page.Request.Url.AbsoluteUri.Substring(0, this.Page.Page.Request.Url.AbsoluteUri.LastIndexOf("/"));
            postVals = postVals + "<input type=hidden name=URL value=\"" + HttpUtility.UrlEncode(baseUrl + "/MP_Report_Run.aspx") + "\">";

            // These optional blocks test control visibility, not the definition flags.
            if (ShowNumber.Visible)
            {
                postVals = postVals + "<input type=hidden name=NUMBEROP value=\"" + HttpUtility.UrlEncode(NumberOp.SelectedValue) + "\">";
                postVals = postVals + "<input type=hidden name=NUMBERVAL value=\"" + HttpUtility.UrlEncode(NumberValue.Text) + "\">";
            }
            if (ShowSort.Visible)
            {
                postVals = postVals + "<input type=hidden name=SPECIALSORT value=\"" + 
                    HttpUtility.UrlEncode(SpecialSort.Checked.ToString()) + "\">";
                postVals = postVals + "<input type=hidden name=SHOWMAXONLY value=\"" +
                    HttpUtility.UrlEncode(UseMax.Checked.ToString()) + "\">";
            }
            if (ShowProduct.Visible)
            {
                // SELECTEDVALUES is emitted only when the product row is visible, and it carries
                // the product picker's selection URL-encoded.
                postVals = postVals + "<input type=hidden name=SELECTEDVALUES value=\"" +
                    HttpUtility.UrlEncode(ProductPickerCtl1.SelectedValues()) + "\">";
            }

            return postVals;
        }

        private void RunLinkButton_Command(Object sender, CommandEventArgs e)
        {            
            // Closes the first two option panels, then adds a form whose inputs come from
            // BuildPostVals. Its script calls BaseTabClick(1), which page script has to define,
            // and submits the form on window load to WaitingPage.aspx in the window or frame named
            // ReportWindow.
            FormWrapper1.Visible = false;
            FormWrapper2.Visible = false;
            String targetWindow = "WaitingPage.aspx";
            String resultText = "<form name=xfer id=xfer method=post action=" + targetWindow + " target=ReportWindow>";            
            resultText += BuildPostVals();
            resultText += "</form>\r\n                  <script>\r\n                    window.onload = function()\r\n                    {\r\n                        BaseTabClick(1);\r\n                        xfer.submit();\r\n                    }\r\n                  </script>";
            ReportRunPlaceHolder.Controls.Add(new LiteralControl(resultText));
        }

        private void ScheduleLinkButton_Command(Object sender, CommandEventArgs e)
        {
            // Same pattern as running, but an Operation=Schedule input comes ahead of the built
            // values, and the form posts to MP_Report_Schedule.aspx in SaveWindow after
            // BaseTabClick(2).
            FormWrapper1.Visible = false;
            FormWrapper2.Visible = false;
            String targetWindow = "MP_Report_Schedule.aspx";
            String resultText = "<form name=xfer id=xfer method=post action=" + targetWindow + " target=SaveWindow>";
            resultText += "<input type=hidden name=Operation value=\"Schedule\" />";
            resultText += BuildPostVals();
            resultText += "</form>\r\n                  <script>\r\n                    window.onload = function()\r\n                    {\r\n                        BaseTabClick(2);\r\n                        xfer.submit();\r\n                    }\r\n                  </script>";

            ReportRunPlaceHolder.Controls.Add(new LiteralControl(resultText));
        }

        protected void SaveLinkButton_Command(Object sender, CommandEventArgs e)
        {
            // Differs from scheduling only in sending Operation=Save; like the other two commands,
            // Page_Load wires it to its master-page button.
            FormWrapper1.Visible = false;
            FormWrapper2.Visible = false;
            String targetWindow = "MP_Report_Schedule.aspx";
            String resultText = "<form name=xfer id=xfer method=post action=" + targetWindow + " target=SaveWindow>";
            resultText += "<input type=hidden name=Operation value=\"Save\" />";
            resultText += BuildPostVals();
            resultText += "</form>\r\n                  <script>\r\n                    window.onload = function()\r\n                    {\r\n                        BaseTabClick(2);\r\n                        xfer.submit();\r\n                    }\r\n                  </script>";
            
            ReportRunPlaceHolder.Controls.Add(new LiteralControl(resultText));
        }

        private void MultiOptions_Click(object sender, EventArgs e)
        {
            // Toggles the multiple-core panel and closes the organization and include panels.
            FormWrapper3.Visible = !FormWrapper3.Visible;
            FormWrapper2.Visible = FormWrapper1.Visible = false;
        }

        private void ProductOptions_Click(object sender, EventArgs e)
        {
            // Toggles only the product panel and leaves the other panels as they are.
            FormWrapper4.Visible = !FormWrapper4.Visible;
        }

        public string GetCallbackResult()
        {
            // ASP.NET calls this after RaiseCallbackEvent in the same callback request, so
            // operation already holds the client's argument and Page_Load has loaded xmlFile. The
            // string goes back to the client's ReceiveServerData function.
            String resultText = String.Format("<input type=hidden name=Operation value=\"{0}\" />", HttpUtility.HtmlAttributeEncode(operation));
            resultText += BuildPostVals();
            return resultText;
        }

        public void RaiseCallbackEvent(string eventArgument)
        {
            // Only stores the argument; GetCallbackResult does all the work.
            operation = eventArgument;
            return;
        }

        public string GetPostBackValues()
        {
            // Encodes nearly the same option set as name|value pairs, each ended by "~", for
            // example "Operation|Save~cr|12~outputFormat|GRID~". Unlike BuildPostVals, most values
            // are not encoded, and ScopeIDs, LevelID, OrganizationType and OrgTableAndColumn are
            // left out.
            StringBuilder resultText = new StringBuilder();
            resultText.AppendFormat("Operation|{0}~", operation);
            resultText.AppendFormat("cr|{0}~", cr.Text);
            string selectAttrs = "", fromTables = "", whereClause = "", orderBy = "", headers = "";
            string selectAttrsCombo = "", fromTablesCombo = "", whereClauseCombo = "", orderByCombo = "";

            if (DeptOptions.SelectedItem.Value == "TotalsOnly") resultText.Append("outputFormat|TOTALS~");
            else resultText.Append("outputFormat|GRID~");

            // As in BuildPostVals, only tmp3 is read after each BuildSQL call.
            string tmp1 = "", tmp2 = "", tmp3 = "", tmp4 = "", tmp5 = "";
            if (EnableInc.Checked)
            {
                InEx.BuildSQL(ref tmp1, ref tmp2, ref tmp3, ref tmp4, ref tmp5);
                if (whereClause.Length == 0)
                    whereClause = tmp3;
                else if (tmp3.Length > 0)
                    whereClause = whereClause + " AND " + tmp3;

                resultText.AppendFormat("ReportNum|{0}~", InEx.Report);
                resultText.AppendFormat("IncReportNum|{0}~", InEx.Report);
                resultText.AppendFormat("IncExcIdn|{0}~", InEx.IncExcIdn());
            }
            if (EnableMulti.Checked)
            {
                string tmp = MultiCtl.GetSelectedServers();
                if (tmp != null && tmp.Length > 0)
                    resultText.AppendFormat("CoreServers|{0}~", tmp);
            }
            // Store the InclusionExclusion Tablename and Alias
            resultText.Append("TableAlias|AX~");
            // The inclusion table takes precedence for TableName; the department table is used
            // only when InEx has no table name.
            if (InEx.Tablename.Length > 0)
            {
                resultText.AppendFormat("TableName|{0}~", InEx.OrgTableName);
                resultText.AppendFormat("InExTableName|{0}{1}~", InEx.Tablename, InEx.ColumnName);
            }
            // If we didnt add an inclusion table, add the department table
            else if (Dept.TableName.Length > 0)
                resultText.AppendFormat("TableName|{0}~", Dept.TableName);

            // The Combo copies are taken before date and organization SQL is added, exactly as in
            // BuildPostVals.
            selectAttrsCombo = selectAttrs;
            fromTablesCombo = fromTables;
            whereClauseCombo = whereClause;
            orderByCombo = orderBy;

            if (ShowDate.Visible)
            {
                bool isAC = false;
                try
                {
                    // isAC is true when the first field starts with "DEVICE." in any case; a
                    // missing field leaves it false.
                    isAC = xmlFile[0].Field[0].Value.ToUpper().StartsWith("DEVICE.");
                }
                catch
                {
                }
                if (!isAC)
                    StartDate.BuildSQL(ref tmp1, ref tmp2, ref tmp3,
                        ref tmp4, ref tmp5);
                else
                    StartDate.BuildSQLAC(ref tmp1, ref tmp2, ref tmp3,
                        ref tmp4, ref tmp5);


                if (whereClause.Length > 0)
                    whereClause += " AND ";
                whereClause += tmp3;

                if (!isAC)
                    EndDate.BuildSQL(ref tmp1, ref tmp2, ref tmp3, ref tmp4, ref tmp5, true);
                else
                    EndDate.BuildSQLAC(ref tmp1, ref tmp2, ref tmp3, ref tmp4, ref tmp5, true);

                if (whereClause.Length > 0)
                    whereClause += " AND ";
                whereClause += tmp3;

                resultText.AppendFormat("TableName2|{0}~", StartDate.Tablename);
                resultText.AppendFormat("TableAlias2|{0}~", StartDate.Alias);

                if (StartDate.Visible)
                    resultText.AppendFormat("StartDate|{0}~", StartDate.GetDate());
                if (EndDate.Visible)
                    resultText.AppendFormat("EndDate|{0}~", EndDate.GetDate());

                try
                {
                    isAC = xmlFile[0].Field[0].Value.ToUpper().StartsWith("Combined".ToUpper());
                }
                catch
                {
                }
                if (isAC)
                {
                    StartDate.BuildSQLAC(ref selectAttrsCombo, ref fromTablesCombo, ref whereClauseCombo,
                        ref orderByCombo, ref tmp5);

                    EndDate.BuildSQLAC(ref selectAttrsCombo, ref fromTablesCombo, ref whereClauseCombo,
                        ref orderByCombo, ref tmp5, true);

                    resultText.AppendFormat("TableName2AC|{0}~", StartDate.TablenameAC);
                }
            }

            if (EnableDepart.Checked)
            {
                bool isAC = false;
                try
                {
                    isAC = xmlFile[0].Field[0].Value.ToUpper().StartsWith("DEVICE.");
                }
                catch
                {
                }
                // The product value is chosen inline here, and no OrgTableAndColumn pair is
                // written afterwards.
                if (isAC)
                    Dept.BuildSQL(ref selectAttrs, ref fromTables, ref whereClause, 
                        ref orderBy, ref headers, LDPRODUCT.ActivityCenter);
                else
                    Dept.BuildSQL(ref selectAttrs, ref fromTables, ref whereClause, 
                        ref orderBy, ref headers, LDPRODUCT.CyviViaPatch);

                try
                {
                    isAC = xmlFile[0].Field[0].Value.ToUpper().StartsWith("Combined".ToUpper());
                }
                catch
                {
                }
                if (isAC) Dept.BuildSQL(ref selectAttrsCombo, ref fromTablesCombo, ref whereClauseCombo,
                    ref orderByCombo, ref headers, LDPRODUCT.ActivityCenter);

                resultText.AppendFormat("ACTableName|{0}~", Dept.ACTablename);
            }

            if (selectAttrs.Length > 0)
            {
                selectAttrs = "SELECT DISTINCT " + selectAttrs + " ";
                selectAttrs = selectAttrs.Replace("\r", "\rSELECT DISTINCT");
            }
            if (fromTables.Length > 0)
            {
                fromTables = " FROM " + fromTables + " ";
                fromTables = fromTables.Replace("\r", "\r FROM ");
            }
            // With NoDAL the picker's where text goes into WHERE only, and no PICKWHERE pair is
            // written in that case.
            if (xmlFile[0].PickAttrs != null)
            {
                if (xmlFile[0].NoDAL)
                {
                    string pickWhere = ReportAttrPickerCtl1.GetWhere();
                    if (whereClause.Length > 0 && pickWhere.Length > 0) whereClause += " AND ";
                    whereClause += pickWhere;
                }
                else resultText.AppendFormat("PICKWHERE|{0}~", HttpUtility.UrlEncode(ReportAttrPickerCtl1.GetWhere()));
            }
            if (xmlFile[0].Manager != null)
            {
                resultText.AppendFormat("MANAGER|{0}~", HttpUtility.UrlEncode(ManagerCtl1.GetManagers()));
            }

            if (whereClause.Length > 0)
            {
                whereClause = " WHERE " + whereClause + " ";
                whereClause = whereClause.Replace("\r", "\r WHERE ");
            }
            if (orderBy.Length > 0)
            {
                orderBy = " ORDER BY " + orderBy + " ";
                orderBy = orderBy.Replace("\r", "\r ORDER BY ");
            }

            if (selectAttrsCombo.Length > 0)
            {
                selectAttrsCombo = "SELECT DISTINCT " + selectAttrsCombo + " ";
                selectAttrsCombo = selectAttrsCombo.Replace("\r", "\rSELECT DISTINCT");
            }
            if (fromTablesCombo.Length > 0)
            {
                fromTablesCombo = " FROM " + fromTablesCombo + " ";
                fromTablesCombo = fromTablesCombo.Replace("\r", "\r FROM ");
            }
            if (whereClauseCombo.Length > 0)
            {
                whereClauseCombo = " WHERE " + whereClauseCombo + " ";
                whereClauseCombo = whereClauseCombo.Replace("\r", "\r WHERE ");
            }
            if (orderByCombo.Length > 0)
            {
                orderByCombo = " ORDER BY " + orderByCombo + " ";
                orderByCombo = orderByCombo.Replace("\r", "\r ORDER BY ");
            }

            // URL-encoding turns a pipe or tilde inside the SQL into %7c or %7e, so neither can be
            // mistaken for a separator.
            resultText.AppendFormat("SELECT|{0}~", HttpUtility.UrlEncode(selectAttrs));
            resultText.AppendFormat("FROM|{0}~", HttpUtility.UrlEncode(fromTables));
            resultText.AppendFormat("WHERE|{0}~", HttpUtility.UrlEncode(whereClause));
            resultText.AppendFormat("ORDERBY|{0}~", HttpUtility.UrlEncode(orderBy));
            resultText.AppendFormat("HEADERS|{0}~", HttpUtility.UrlEncode(headers));
            resultText.AppendFormat("SELECTCOMBO|{0}~", HttpUtility.UrlEncode(selectAttrsCombo));
            resultText.AppendFormat("FROMCOMBO|{0}~", HttpUtility.UrlEncode(fromTablesCombo));
            resultText.AppendFormat("WHERECOMBO|{0}~", HttpUtility.UrlEncode(whereClauseCombo));
            resultText.AppendFormat("ORDERBYCOMBO|{0}~", HttpUtility.UrlEncode(orderByCombo));

            if (ShowComputers.Checked)
            {
                resultText.Append("SHOWALL|Yes~");
            }
            resultText.AppendFormat("ReportType|{0}~", m_ReportType);

            if (SelQuery.Checked)
            {
                resultText.AppendFormat("QUERY|{0}~", SelQuery.QueryID);
            }

            // Same base-URL rule as BuildPostVals: everything in the absolute URI before its last
            // slash.
            string baseUrl = this.Page.Page.Request.Url.AbsoluteUri.Substring(0, this.Page.Page.Request.Url.AbsoluteUri.LastIndexOf("/"));
            resultText.AppendFormat("URL|{0}~", HttpUtility.UrlEncode(baseUrl + "/MP_Report_Run.aspx"));

            if (ShowNumber.Visible)
            {
                resultText.AppendFormat("NUMBEROP|{0}~", HttpUtility.UrlEncode(NumberOp.SelectedValue));
                resultText.AppendFormat("NUMBERVAL|{0}~", HttpUtility.UrlEncode(NumberValue.Text));
            }
            if (ShowSort.Visible)
            {
                resultText.AppendFormat("SPECIALSORT|{0}~",
                    HttpUtility.UrlEncode(SpecialSort.Checked.ToString()));
                resultText.AppendFormat("SHOWMAXONLY|{0}~",
                    HttpUtility.UrlEncode(UseMax.Checked.ToString()));
            }
            if (ShowProduct.Visible)
            {
                // The last pair has no trailing "~", so when the product row is visible the text
                // ends with this value.
                resultText.AppendFormat("SELECTEDVALUES|{0}",
                    HttpUtility.UrlEncode(ProductPickerCtl1.SelectedValues()));

            }

            return resultText.ToString();
        }
    }
}
