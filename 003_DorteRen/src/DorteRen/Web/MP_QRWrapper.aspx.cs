/*
 * Loads a stored report definition chosen by the "cr" request value, shows its title and
 * information text, and offers department, include/exclude and multi-server option panels that
 * open one at a time. The master page's Run, Save and Schedule commands and a client callback all
 * call BuildPostVals, which turns the checked options into hidden inputs carrying SQL clause
 * fragments. The three commands wrap those inputs in a form that submits itself on load to another
 * page in a named window. Page_Load fills xmlFile, which BuildPostVals reads later. If loading
 * fails, the page shows only the error, and neither the commands nor the callback script get
 * wired.
 */
using System;
using System.ComponentModel;
using System.IO.Compression;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Xml;

using DorteRen.Database;
using SolneNix.Web;
using SolneNix.Utility;
using DorteRen.Utility;


namespace DorteRen.Web
{
    /// <summary>
    /// Code-behind for the report option page; it also answers client script callbacks through
    /// ICallbackEventHandler.
    /// </summary>
    public class MP_QRWrapper : System.Web.UI.Page, ICallbackEventHandler
    {
        protected System.Web.UI.WebControls.Label TitleLabel;
        protected System.Web.UI.WebControls.TextBox cr;
        protected System.Web.UI.WebControls.PlaceHolder ReportRunPlaceHolder;
        protected System.Web.UI.WebControls.CheckBox EnableMulti;
        protected System.Web.UI.WebControls.Button MultiOptions;
        protected System.Web.UI.HtmlControls.HtmlTableRow ShowEnableMulti;
        protected System.Web.UI.WebControls.Label MultiHead;
        protected System.Web.UI.WebControls.PlaceHolder FormWrapper3;
        protected System.Web.UI.WebControls.CheckBox EnableDepart;
        protected System.Web.UI.WebControls.Button DepartOptions;
        protected System.Web.UI.WebControls.CheckBox EnableInc;
        protected System.Web.UI.WebControls.Button IncludeOptions;
        protected System.Web.UI.HtmlControls.HtmlTableRow ShowEnableDepart;
        protected System.Web.UI.HtmlControls.HtmlTableRow ShowEnableInc;
        protected SolneNix.Web.DepartmentSelect Dept;
        protected System.Web.UI.WebControls.Label DeptHead;
        protected System.Web.UI.WebControls.PlaceHolder FormWrapper1;
        protected System.Web.UI.WebControls.PlaceHolder FormWrapper2;
        protected SolneNix.Web.IncludeExclude InEx;
        protected System.Web.UI.WebControls.Label Information;

        /// <summary>
        /// Source of the selected core server list when multi-server reporting is checked.
        /// </summary>
        protected MultiCore MultiCtl;

        /// <summary>
        /// Parsed report definition, rebuilt on every request by Page_Load; later code reads only
        /// its first entry, xmlFile[0].
        /// </summary>
        private XMLReport xmlFile = null;
        /// <summary>
        /// Callback argument stored by RaiseCallbackEvent and echoed by GetCallbackResult as the
        /// Operation input.
        /// </summary>
        public string operation = "";

        private void Page_Load(object sender, System.EventArgs e)
        {
            ShowEnableMulti.Visible = true;
            xmlFile = new XMLReport();
            // The report number comes from request data, not from a control's posted state, so it
            // is read again on every load.
            cr.Text = SolneNix.Utility.Web.GetDataFromPage(this.Page.Page, "cr");
            try
            {
                // -1 is kept when cr is neither a number nor starts with one before a comma;
                // GetReport is then called with -1.
                int nRepNum = -1;
                try
                {
                    nRepNum = Convert.ToInt32(cr.Text);
                }
                catch
                {
                    // Handles lists such as "42,7": the conversion above throws, the text before
                    // the first comma ("42") is parsed, and 42 is used. If that prefix is not
                    // numeric either, the throw reaches the outer catch.
                    if (cr.Text.IndexOf(",") > -1)
                    {
                        string sTemp = cr.Text.Substring(0, cr.Text.IndexOf(","));
                        nRepNum = Convert.ToInt32(sTemp);
                    }
                }
                DorteRen.Database.ReportSDatabase reportDB = new DorteRen.Database.ReportSDatabase(LDMS.ConnectionString);
                DorteRen.Database.ReportSItem report = reportDB.GetReport(nRepNum);

                // ReportText must be well-formed XML; otherwise LoadXml throws and the outer catch
                // shows the message.
                System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
                xmlDoc.LoadXml(report.ReportText);
                XmlNodeReader xr = new XmlNodeReader(xmlDoc.DocumentElement);
                xmlFile.Load(xr);
                this.Title = xmlFile.Name;
                TitleLabel.Text = this.Title;
                // The information label stays hidden unless the definition has non-empty
                // information text.
                if (xmlFile[0].Information != null && xmlFile[0].Information.Length > 0)
                {
                    Information.Text = xmlFile[0].Information;
                    Information.Visible = true;
                }
            }
            catch (Exception xcpt)
            {
                string sErrorMessage = xcpt.Message;
                // The exception text is HTML-encoded before it is placed in the label, since it
                // may contain markup characters.
                Information.Text = System.Web.HttpUtility.HtmlEncode(sErrorMessage);
                Information.Visible = true;
                // Returning here skips the option setup, the button wiring and the callback
                // script, so a failed load leaves a page that cannot run.
                return;
            }
            // A definition with no LSITable entries cannot use include/exclude, so that panel, its
            // checkbox and its button are turned off.
            if (xmlFile[0].LSITable.Length == 0)
            {
                InEx.Visible = false;
                EnableInc.Checked = false;
                EnableInc.Enabled = false;
                IncludeOptions.Enabled = false;
                ShowEnableInc.Disabled = true;
            }
            else
            {
                InEx.SetXMLValues(xmlFile[0]);
            }
            // Each options button follows its checkbox's posted state on every request, not only
            // when the checkbox changes.
            DepartOptions.Enabled = this.EnableDepart.Checked;
            MultiOptions.Enabled = this.EnableMulti.Checked;
            IncludeOptions.Enabled = this.EnableInc.Checked;
            if (!xmlFile[0].ShowDepart) ShowEnableDepart.Disabled = true;

            // Handlers on master page buttons are not kept between requests, so they are attached
            // again on each load; a missing button is skipped.
            LinkButton RunLinkButton;
            RunLinkButton = (LinkButton)Master.FindControl("RunLinkButton");
            if (RunLinkButton != null) RunLinkButton.Command += new CommandEventHandler(RunLinkButton_Command);
            LinkButton SaveLinkButton;
            SaveLinkButton = (LinkButton)Master.FindControl("SaveLinkButton");
            if (SaveLinkButton != null) SaveLinkButton.Command += new CommandEventHandler(SaveLinkButton_Command);
            LinkButton ScheduleLinkButton;
            ScheduleLinkButton = (LinkButton)Master.FindControl("ScheduleLinkButton");
            if (ScheduleLinkButton != null) ScheduleLinkButton.Command += new CommandEventHandler(ScheduleLinkButton_Command);

            // Emits a client CallServer(arg, context) function that posts arg to
            // RaiseCallbackEvent and hands GetCallbackResult's string to the client function
            // ReceiveServerData.
            string cbReference = Page.ClientScript.GetCallbackEventReference(this, "arg", "ReceiveServerData", "context");
            string callbackScript = "function CallServer(arg, context){ " + cbReference + ";}";
            Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "CallServer", callbackScript, true);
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
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.EnableMulti.CheckedChanged += new System.EventHandler(this.EnableMulti_CheckedChanged);
            this.MultiOptions.Click += new System.EventHandler(this.MultiOptions_Click);
            this.Load += new System.EventHandler(this.Page_Load);
            this.EnableDepart.CheckedChanged += new System.EventHandler(this.EnableDepart_CheckedChanged);
            this.DepartOptions.Click += new System.EventHandler(this.DepartOptions_Click);
            this.EnableInc.CheckedChanged += new System.EventHandler(this.EnableInc_CheckedChanged);
            this.IncludeOptions.Click += new System.EventHandler(this.IncludeOptions_Click);

        }
        #endregion

        /// <summary>
        /// Opens or closes the include/exclude panel and closes the other two, so at most one
        /// option panel is open.
        /// </summary>
        private void IncludeOptions_Click(object sender, System.EventArgs e) //Toggle
        {
            FormWrapper2.Visible = !FormWrapper2.Visible;
            FormWrapper1.Visible = FormWrapper3.Visible = false;
            SetIncludeVisible(FormWrapper2.Visible);
        }

        /// <summary>
        /// The include/exclude lists are filled whenever FormWrapper2 is visible; that test uses
        /// the panel's current visibility.
        /// </summary>
        private void SetIncludeVisible(bool bVisible)
        {
            if (FormWrapper2.Visible)
            {
                InEx.PopulateLists();
            }
        }

        /// <summary>
        /// Unchecking department filtering also closes its panel, so hidden options are not left
        /// open.
        /// </summary>
        private void EnableDepart_CheckedChanged(object sender, System.EventArgs e)
        {
            DepartOptions.Enabled = EnableDepart.Checked;
            if (!EnableDepart.Checked)
            {
                FormWrapper1.Visible = false;
            }
        }

        private void DepartOptions_Click(object sender, EventArgs e)   //Toggle
        {
            FormWrapper1.Visible = !FormWrapper1.Visible;
            FormWrapper2.Visible = FormWrapper3.Visible = false;
            SetIncludeVisible(false);
        }

        /// <summary>
        /// Unchecking include/exclude closes its panel as well.
        /// </summary>
        private void EnableInc_CheckedChanged(object sender, System.EventArgs e)
        {
            IncludeOptions.Enabled = EnableInc.Checked;
            if (!EnableInc.Checked)
            {
                FormWrapper2.Visible = false;
                SetIncludeVisible(FormWrapper2.Visible);
            }
        }

        /// <summary>
        /// Builds the hidden inputs for every target page: report number, the query page URL, table
        /// names, SELECT/FROM/WHERE/ORDER BY/HEADERS text for the main query and for a second
        /// "COMBO" query, and the chosen servers. Clause text is gathered from the checked option
        /// controls, then each clause gets its keyword.
        /// </summary>
        private string BuildPostVals()
        {
            // Drops the page name from the request URL, so the URL input points to
            // MP_QueryReport.aspx in the same folder.
            string sBaseURL = this.Page.Page.Request.Url.GetLeftPart(UriPartial.Path);
            sBaseURL = sBaseURL.Substring(0, sBaseURL.LastIndexOf("/"));
            string sSELECT = "";
            string sFROM = "";
            string sWHERE = "";
            string sORDERBY = "";
            string sHEADERS = "";
            string sPostVals = "<input type=hidden name=cr value=\"" + System.Web.HttpUtility.HtmlAttributeEncode(cr.Text) + "\">";
            sPostVals += "<input type=hidden name=URL value=\"" + System.Web.HttpUtility.UrlEncode(sBaseURL + "/MP_QueryReport.aspx") + "\">";
            sPostVals += "<input type=hidden name=TableAlias value=\"AX\">";

            if (Dept.TableName.Length > 0) sPostVals += "<input type=hidden name=TableName value=\"" + System.Web.HttpUtility.HtmlAttributeEncode(Dept.TableName) + "\">";

            // The COMBO copies are taken while every clause is still empty, so the second query
            // starts blank and only department filtering can fill it.
            string sFROMCOMBO1 = sFROM;
            string sWHERECOMBO1 = sWHERE;
            string sSELECTCOMBO1 = sSELECT;
            string sORDERBYCOMBO1 = sORDERBY;
            if (EnableInc.Checked)
            {
                string sTempSELECT = "";
                string sTempFROM = "";
                string sTempWHERE = "";
                string sTempORDERBY = "";
                string sTempHEADERS = "";
                // Of the include/exclude output, only the WHERE text is used; the other fragments
                // it returns are dropped.
                InEx.BuildSQL(ref sTempSELECT, ref sTempFROM, ref sTempWHERE, ref sTempORDERBY, ref sTempHEADERS);
                // sWHERE is still empty here, so it takes the include/exclude condition as is; the
                // AND join only matters if earlier code fills sWHERE.
                if (sWHERE.Length == 0) sWHERE = sTempWHERE; else if (sTempWHERE.Length > 0) sWHERE = sWHERE + " AND " + sTempWHERE;
                sPostVals += "<input type=hidden name=ReportNum value=\"" + InEx.Report.ToString() + "\">";
                sPostVals += "<input type=hidden name=IncReportNum value=\"" + InEx.Report.ToString() + "\">";
            }
            if (EnableDepart.Checked)
            {
                // A first field value starting with "DEVICE." (any case) restricts department SQL
                // to DeviceOnly. A definition without fields throws inside the try, which leaves
                // the flag false.
                bool bLGSTable = false;
                try
                {
                    bLGSTable = (xmlFile[0].Field[0].Value.ToUpper().StartsWith("DEVICE."));
                }
                catch { }
                if (bLGSTable)
                    Dept.BuildSQL(ref sSELECT, ref sFROM, ref sWHERE, ref sORDERBY, ref sHEADERS, LDPRODUCT.DeviceOnly);
                else
                    Dept.BuildSQL(ref sSELECT, ref sFROM, ref sWHERE, ref sORDERBY, ref sHEADERS, LDPRODUCT.ALL);
                bLGSTable = false;
                try
                {
                    // A first field value starting with "COMBINED" adds a DeviceOnly department
                    // filter to the COMBO query. Its headers go into the same sHEADERS as the main
                    // query.
                    bLGSTable = (xmlFile[0].Field[0].Value.ToUpper().StartsWith("Combined".ToUpper()));
                }
                catch { }
                if (bLGSTable)
                {
                        Dept.BuildSQL(ref sSELECTCOMBO1, ref sFROMCOMBO1, ref sWHERECOMBO1, ref sORDERBYCOMBO1, ref sHEADERS, LDPRODUCT.DeviceOnly);
                }
                sPostVals += "<input type=hidden name=ACTableName value=\"" + System.Web.HttpUtility.HtmlAttributeEncode(Dept.ACTablename) + "\">";
                // The organisations list is URL-encoded, while the table names are
                // attribute-encoded.
                sPostVals += "<input type=hidden name=OrgsRun value=\"" + System.Web.HttpUtility.UrlEncode(Dept.GetOrgsRun()) + "\">";
            }

            // Each clause gets its keyword once in front, and again after every carriage return,
            // so fragments holding several statements split by "\r" each start with a keyword. For
            // example, a WHERE of "x=1\ry=2" becomes " WHERE x=1\r WHERE y=2 ". Empty clauses stay
            // empty.
            if (sSELECT.Length > 0)
            {
                sSELECT = "SELECT DISTINCT " + sSELECT + " ";
                sSELECT = sSELECT.Replace("\r", "\rSELECT DISTINCT");
            }

            if (sFROM.Length > 0)
            {
                sFROM = " FROM " + sFROM + " ";
                sFROM = sFROM.Replace("\r", "\r FROM ");
            }
            if (sWHERE.Length > 0)
            {
                sWHERE = " WHERE " + sWHERE + " ";
                sWHERE = sWHERE.Replace("\r", "\r WHERE ");
            }
            if (sORDERBY.Length > 0)
            {
                sORDERBY = " ORDER BY " + sORDERBY + " ";
                sORDERBY = sORDERBY.Replace("\r", "\r ORDER BY ");
            }

            // The COMBO clauses get keywords the same way as the main ones.
            if (sSELECTCOMBO1.Length > 0)
            {
                sSELECTCOMBO1 = "SELECT DISTINCT " + sSELECTCOMBO1 + " ";
                sSELECTCOMBO1 = sSELECTCOMBO1.Replace("\r", "\rSELECT DISTINCT");
            }

            if (sFROMCOMBO1.Length > 0)
            {
                sFROMCOMBO1 = " FROM " + sFROMCOMBO1 + " ";
                sFROMCOMBO1 = sFROMCOMBO1.Replace("\r", "\r FROM ");
            }
            if (sWHERECOMBO1.Length > 0)
            {
                sWHERECOMBO1 = " WHERE " + sWHERECOMBO1 + " ";
                sWHERECOMBO1 = sWHERECOMBO1.Replace("\r", "\r WHERE ");
            }
            if (sORDERBYCOMBO1.Length > 0)
            {
                sORDERBYCOMBO1 = " ORDER BY " + sORDERBYCOMBO1 + " ";
                sORDERBYCOMBO1 = sORDERBYCOMBO1.Replace("\r", "\r ORDER BY ");
            }

            // Clause values are URL-encoded, so quotes and angle brackets cannot end the
            // attribute; the receiving page must URL-decode them.
            sPostVals += "<input type=hidden name=SELECT value=\"" + System.Web.HttpUtility.UrlEncode(sSELECT) + "\">";
            sPostVals += "<input type=hidden name=FROM value=\"" + System.Web.HttpUtility.UrlEncode(sFROM) + "\">";
            sPostVals += "<input type=hidden name=WHERE value=\"" + System.Web.HttpUtility.UrlEncode(sWHERE) + "\">";
            sPostVals += "<input type=hidden name=ORDERBY value=\"" + System.Web.HttpUtility.UrlEncode(sORDERBY) + "\">";
            sPostVals += "<input type=hidden name=HEADERS value=\"" + System.Web.HttpUtility.UrlEncode(sHEADERS) + "\">";

            sPostVals += "<input type=hidden name=SELECTCOMBO value=\"" + System.Web.HttpUtility.UrlEncode(sSELECTCOMBO1) + "\">";
            sPostVals += "<input type=hidden name=FROMCOMBO value=\"" + System.Web.HttpUtility.UrlEncode(sFROMCOMBO1) + "\">";
            sPostVals += "<input type=hidden name=WHERECOMBO value=\"" + System.Web.HttpUtility.UrlEncode(sWHERECOMBO1) + "\">";
            sPostVals += "<input type=hidden name=ORDERBYCOMBO value=\"" + System.Web.HttpUtility.UrlEncode(sORDERBYCOMBO1) + "\">";


            // CoreServers is sent only when multi-server is checked and at least one server name
            // is returned.
            if (EnableMulti.Checked)
            {
                string s = MultiCtl.GetSelectedServers();
                if (s != null && s.Length > 0) sPostVals += "<input type=hidden name=CoreServers value=\"" + System.Web.HttpUtility.HtmlAttributeEncode(s) + "\">";
            }

            return sPostVals;
        }

        /// <summary>
        /// Closes every option panel, then renders a form named xfer that posts the hidden inputs
        /// to WaitingPage.aspx in the ReportWindow window. On load, its script calls
        /// BaseTabClick(1) and then submits.
        /// </summary>
        private void RunLinkButton_Command(object sender, System.Web.UI.WebControls.CommandEventArgs e)
        {
            FormWrapper1.Visible = false;
            FormWrapper2.Visible = false;
            FormWrapper3.Visible = false;
            SetIncludeVisible(false);


            string sNextPage = "WaitingPage.aspx";

            string sPage;
            sPage = "<form name=xfer id=xfer method=post action=" + sNextPage + " target=ReportWindow>";
            sPage += BuildPostVals();
            sPage += "</form>" +
                  "<script>" +
                  "window.onload = function()" +
                  "{" +
                  "    BaseTabClick(1);" +
                  "    xfer.submit();" +
                  "}" +
                  "</script>";

            ReportRunPlaceHolder.Controls.Add(new LiteralControl(sPage));
        }

        /// <summary>
        /// Posts the same inputs, plus Operation "Schedule", to MP_Report_Schedule.aspx in
        /// SaveWindow after calling BaseTabClick(2).
        /// </summary>
        private void ScheduleLinkButton_Command(object sender, CommandEventArgs e)
        {
            FormWrapper1.Visible = false;
            FormWrapper2.Visible = false;

            string sNextPage = "MP_Report_Schedule.aspx";
            string sPage;
            sPage = "<form name=xfer id=xfer method=post action=" + sNextPage + " target=SaveWindow>";
            sPage += "<input type=hidden name=Operation value=\"Schedule\" />";
            sPage += BuildPostVals();
            sPage += "</form>" +
                  "<script>" +
                  "window.onload = function()" +
                  "{" +
                  "    BaseTabClick(2);" +
                  "    xfer.submit();" +
                  "}" +
                  "</script>";

            ReportRunPlaceHolder.Controls.Add(new LiteralControl(sPage));
        }

        /// <summary>
        /// Same target and window as scheduling, but Operation is "Save"; the receiving page tells
        /// the two apart by that value.
        /// </summary>
        protected void SaveLinkButton_Command(object sender, CommandEventArgs e)
        {
            FormWrapper1.Visible = false;
            FormWrapper2.Visible = false;

            string sNextPage = "MP_Report_Schedule.aspx";

            string sPage;
            sPage = "<form name=xfer id=xfer method=post action=" + sNextPage + " target=SaveWindow>";
            sPage += "<input type=hidden name=Operation value=\"Save\" />";
            sPage += BuildPostVals();
            sPage += "</form>" +
                  "<script>" +
                  "window.onload = function()" +
                  "{" +
                  "    BaseTabClick(2);" +
                  "    xfer.submit();" +
                  "}" +
                  "</script>";

            ReportRunPlaceHolder.Controls.Add(new LiteralControl(sPage));
        }

        /// <summary>
        /// Returns the Operation input followed by BuildPostVals' inputs as a string for
        /// ReceiveServerData; no form is rendered here. It relies on RaiseCallbackEvent having set
        /// operation earlier in the same callback.
        /// </summary>
        public string GetCallbackResult()
        {
            string sPostVals = string.Format("<input type=hidden name=Operation value=\"{0}\" />", System.Web.HttpUtility.HtmlAttributeEncode(operation));

            sPostVals += BuildPostVals();
            return sPostVals;
        }

        /// <summary>
        /// Called first during a callback; the stored argument is the operation name that
        /// GetCallbackResult writes out.
        /// </summary>
        public void RaiseCallbackEvent(string eventArgument)
        {
            operation = eventArgument;
        }

        private void EnableMulti_CheckedChanged(object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// Opens or closes the multi-server panel and closes the department and include/exclude
        /// panels.
        /// </summary>
        void MultiOptions_Click(object sender, System.EventArgs e)
        {
            FormWrapper3.Visible = !FormWrapper3.Visible;
            FormWrapper1.Visible = FormWrapper2.Visible = false;
            SetIncludeVisible(false);
        }
    }
}
