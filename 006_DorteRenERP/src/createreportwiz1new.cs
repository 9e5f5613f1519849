/*
 * Runs the first wizard page, where the user starts a report in one of three ways: a new report of
 * a chosen type, a copy of a listed report, or a report built from a saved query picked in
 * cbQuery. UpdateForm fills both combo boxes from Database and then sets which controls and the
 * Next button are enabled. Every radio button and combo box change recomputes that state through
 * EnableButtons. Next_Click loads or builds Report for the chosen mode and stays on the page when
 * any check fails. GoToNext then opens CreateReportWiz2 modally and shows this page again if the
 * user goes back. UpdateObject writes the chosen type, Product and SubGroup into Report.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using DorteRen.Database;
using DorteRen.ERP.Properties;
using DorteRen.Utility;

namespace DorteRen.ERP
{
    /////////////////////////////////////////////////////////////////
    // CLASS : CreateReportWiz1New
    // DESCR : This class prompts the user for basic report information.
    /////////////////////////////////////////////////////////////////
    public class CreateReportWiz1New : CreateReportForm
    {
        /// <summary>
        /// Each entry is a "Product\SubGroup\Name" or "Product\Name" path built by AddReports and
        /// taken apart again in Next_Click.
        /// </summary>
        private System.Windows.Forms.ComboBox cmbReports;
        private System.Windows.Forms.RadioButton rbNew;
        private System.Windows.Forms.RadioButton rbExisting;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.RadioButton rbText;
        private System.Windows.Forms.RadioButton rbGraph;
        private System.Windows.Forms.RadioButton rbSummary;
        private System.Windows.Forms.RadioButton rbQuery;
        private System.Windows.Forms.RadioButton radioButton1;
        private System.Windows.Forms.GroupBox groupBox2;
        /// <summary>
        /// Holds QueryItem objects rather than strings; the designer sets DisplayMember to
        /// FullName, so that is the text shown.
        /// </summary>
        private System.Windows.Forms.ComboBox cbQuery;
        private System.Windows.Forms.RadioButton rbQueryText;
        private System.Windows.Forms.RadioButton rbQueryGraph;
        private System.ComponentModel.IContainer components = null;
        private ToolTip toolTip1 = new ToolTip();
        public CreateReportWiz1New() : base()
        {
            //This call is required by the Windows.Forms Designer.
            InitializeComponent();
            // GoToNext opens CreateReportWiz2 from this page, so this page has nothing to go back
            // to.
            Back.Enabled = false;
            // With DropDownList the Text can only be a listed item, so the Text.Length > 0 tests
            // in EnableButtons mean an item is actually selected.
            cmbReports.DropDownStyle = ComboBoxStyle.DropDownList;
            cbQuery.DropDownStyle = ComboBoxStyle.DropDownList;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CreateReportWiz1New));
            this.cmbReports = new System.Windows.Forms.ComboBox();
            this.rbNew = new System.Windows.Forms.RadioButton();
            this.rbExisting = new System.Windows.Forms.RadioButton();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.rbQuery = new System.Windows.Forms.RadioButton();
            this.rbSummary = new System.Windows.Forms.RadioButton();
            this.rbGraph = new System.Windows.Forms.RadioButton();
            this.rbText = new System.Windows.Forms.RadioButton();
            this.radioButton1 = new System.Windows.Forms.RadioButton();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.rbQueryGraph = new System.Windows.Forms.RadioButton();
            this.rbQueryText = new System.Windows.Forms.RadioButton();
            this.cbQuery = new System.Windows.Forms.ComboBox();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // Back
            // 
            resources.ApplyResources(this.Back, "Back");
            // 
            // Next
            // 
            resources.ApplyResources(this.Next, "Next");
            // 
            // Cancel
            // 
            resources.ApplyResources(this.Cancel, "Cancel");
            // 
            // cmbReports
            // 
            resources.ApplyResources(this.cmbReports, "cmbReports");
            this.cmbReports.Name = "cmbReports";
            this.cmbReports.Sorted = true;
            this.cmbReports.SelectedIndexChanged += new System.EventHandler(this.cmbReports_SelectedIndexChanged);
            // 
            // rbNew
            // 
            resources.ApplyResources(this.rbNew, "rbNew");
            this.rbNew.Name = "rbNew";
            this.rbNew.TabStop = true;
            this.rbNew.CheckedChanged += new System.EventHandler(this.rbNew_CheckedChanged);
            // 
            // rbExisting
            // 
            resources.ApplyResources(this.rbExisting, "rbExisting");
            this.rbExisting.Name = "rbExisting";
            this.rbExisting.TabStop = true;
            this.rbExisting.CheckedChanged += new System.EventHandler(this.rbExisting_CheckedChanged);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.rbQuery);
            this.groupBox1.Controls.Add(this.rbSummary);
            this.groupBox1.Controls.Add(this.rbGraph);
            this.groupBox1.Controls.Add(this.rbText);
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // rbQuery
            // 
            resources.ApplyResources(this.rbQuery, "rbQuery");
            this.rbQuery.Name = "rbQuery";
            this.rbQuery.TabStop = true;
            this.rbQuery.CheckedChanged += new System.EventHandler(this.rbQuery_CheckedChanged);
            // 
            // rbSummary
            // 
            resources.ApplyResources(this.rbSummary, "rbSummary");
            this.rbSummary.Name = "rbSummary";
            this.rbSummary.TabStop = true;
            this.rbSummary.CheckedChanged += new System.EventHandler(this.rbSummary_CheckedChanged);
            // 
            // rbGraph
            // 
            resources.ApplyResources(this.rbGraph, "rbGraph");
            this.rbGraph.Name = "rbGraph";
            this.rbGraph.TabStop = true;
            this.rbGraph.CheckedChanged += new System.EventHandler(this.rbGraph_CheckedChanged);
            // 
            // rbText
            // 
            resources.ApplyResources(this.rbText, "rbText");
            this.rbText.Name = "rbText";
            this.rbText.TabStop = true;
            this.rbText.CheckedChanged += new System.EventHandler(this.rbText_CheckedChanged);
            // 
            // radioButton1
            // 
            resources.ApplyResources(this.radioButton1, "radioButton1");
            this.radioButton1.Name = "radioButton1";
            this.radioButton1.TabStop = true;
            this.radioButton1.CheckedChanged += new System.EventHandler(this.radioButton1_CheckedChanged);
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.rbQueryGraph);
            this.groupBox2.Controls.Add(this.rbQueryText);
            this.groupBox2.Controls.Add(this.cbQuery);
            resources.ApplyResources(this.groupBox2, "groupBox2");
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.TabStop = false;
            // 
            // rbQueryGraph
            // 
            resources.ApplyResources(this.rbQueryGraph, "rbQueryGraph");
            this.rbQueryGraph.Name = "rbQueryGraph";
            this.rbQueryGraph.TabStop = true;
            this.rbQueryGraph.CheckedChanged += new System.EventHandler(this.rbQueryGraph_CheckedChanged);
            // 
            // rbQueryText
            // 
            resources.ApplyResources(this.rbQueryText, "rbQueryText");
            this.rbQueryText.Name = "rbQueryText";
            this.rbQueryText.TabStop = true;
            this.rbQueryText.CheckedChanged += new System.EventHandler(this.rbQueryText_CheckedChanged);
            // 
            // cbQuery
            // 
            this.cbQuery.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this.cbQuery, "cbQuery");
            this.cbQuery.Name = "cbQuery";
            this.cbQuery.SelectedIndexChanged += new System.EventHandler(this.cbQuery_SelectedIndexChanged);
            this.cbQuery.DisplayMember = "FullName";
            // 
            // CreateReportWiz1New
            // 
           resources.ApplyResources(this, "$this");
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.radioButton1);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.cmbReports);
            this.Controls.Add(this.rbExisting);
            this.Controls.Add(this.rbNew);
            this.Name = "CreateReportWiz1New";
            this.Controls.SetChildIndex(this.rbNew, 0);
            this.Controls.SetChildIndex(this.Back, 0);
            this.Controls.SetChildIndex(this.Next, 0);
            this.Controls.SetChildIndex(this.Cancel, 0);
            this.Controls.SetChildIndex(this.rbExisting, 0);
            this.Controls.SetChildIndex(this.cmbReports, 0);
            this.Controls.SetChildIndex(this.groupBox1, 0);
            this.Controls.SetChildIndex(this.radioButton1, 0);
            this.Controls.SetChildIndex(this.groupBox2, 0);
            this.groupBox1.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #region Overrides

        /// <summary>
        /// The lists are filled before EnableButtons runs, because filling them can disable
        /// rbExisting or radioButton1, and the Next test reads the combo box text.
        /// </summary>
        public override void UpdateForm()
        {
            AddReports();
            AddQueries();
            EnableButtons();
        }
        #endregion
        private void AddReports()
        {
            ReportSItem[] reps = Database.GetAllReports();
            // With no reports the copy option is turned off and cmbReports stays empty.
            if (reps == null || reps.Length == 0)
                rbExisting.Enabled = false;
            else
            {
                var repNames = new List<string>();

                for (int i = 0; i < reps.Length; i++)
                {
                    // Reports without a name, or with an empty ReportText, are left out. For
                    // example, Product "User", SubGroup "Net", Name "Inv" is listed as
                    // "User\Net\Inv", and the same report with an empty SubGroup as "User\Inv".
                    if (reps[i].Name != null && reps[i].Name.Length > 0)
                    {
                        string dir = reps[i].Product + @"\";
                        if (reps[i].SubGroup.Length > 0)
                            dir = dir + reps[i].SubGroup + @"\";

                        if (reps[i].ReportText.Length > 0)
                        {
                            cmbReports.Items.Add(dir + reps[i].Name);
                            repNames.Add(dir + reps[i].Name);
                        }
                    }
                }
				// Sizes the dropdown to the widest listed path, measured with this form's
				// Graphics, which the using block disposes.
				using (var g = CreateGraphics())
					cmbReports.DropDownWidth = DorteRen.Utility.ComboBoxStuff.GetMaxSize(repNames, cmbReports, g);
            }
        }

        #region UpdateObject
        /// <summary>
        /// Makes sure Report and its first element exist, because every branch below writes to
        /// Report[0].
        /// </summary>
        protected override void UpdateObject()
        {
            if (Report == null)
                Report = new ReportSItem();

            if (Report.Count == 0)
                Report.Add(new SolneNix.Utility.Report());

            if (rbNew.Checked)
            {
                if (rbGraph.Checked)
                {
                    // A graph keeps only element 0. Removing from the last index down to 1 keeps
                    // the remaining indices valid while removing.
                    if (Report.Count > 1)
                    {
                        for (int i = Report.Count - 1; i > 0; i--)
                        {
                            Report.Remove(i);
                        }
                    }

                    Report[0].Type = SolneNix.Utility.Report.TYPE.GRAPH;
                    Report[0].ShowComputer = "DISABLED";
                    Report[0].ShowTotals = false;
                    Report[0].DisplayTotals = false;
                    Report[0].DeleteCol = "";

                    // Turns the first field into a count over a quoted column unless it already
                    // ends with " COUNT", so running this again does not rewrite it twice. For
                    // example, "Computer.Device Name" becomes Field "Computer.\"Device Name\"
                    // COUNT" and Where "Computer.\"Device Name\" EXISTS". A value that already
                    // ends with a quote is used as it is.
                    if (Report[0].Field != null)
                    {
                        if (!Report[0].Field[0].Value.EndsWith(" COUNT"))
                        {
                            string txt = Report[0].Field[0].Value;
                            
                            if (!txt.EndsWith("\""))
                            {
                                string rest = txt.Substring(txt.LastIndexOf(".") + 1);
                                txt = txt.Substring(0, txt.LastIndexOf("."));
                                txt = txt + ".\"" + rest + "\"";
                            }
                            
                            Report[0].Field = new SolneNix.Utility.FieldElement[1];
                            Report[0].Field[0] = new SolneNix.Utility.FieldElement();
                            Report[0].Field[0].Value = txt + " COUNT";
                         
                            Report[0].Where = txt + " EXISTS";

                            Report[0].Sort = null;

                            // The old first header name is read before ColumnHdr is replaced. It
                            // becomes the label of column 0, and column 1 is labelled "Count".
                            txt = Report[0].ColumnHdr[0].Name;

                            Report[0].ColumnHdr = new List<SolneNix.Utility.ColumnElement>();
                            Report[0].ColumnHdr.Add(new SolneNix.Utility.ColumnElement());
                            Report[0].ColumnHdr.Add(new SolneNix.Utility.ColumnElement());


                            Report[0].ColumnHdr[0].Name = txt;
                            Report[0].ColumnHdr[1].Name = "Count";
                        }
                    }
                }
                else if (rbText.Checked)
                    Report[0].Type = SolneNix.Utility.Report.TYPE.TEXT;
                else if (rbSummary.Checked)
                {
                    Report[0].Type = SolneNix.Utility.Report.TYPE.SUMMARY;
                    // Only Summary and Query set a ReportRunFile here; the Summary one carries an
                    // "[ID]" token in its query string.
                    Report[0].ReportRunFile = "MP_SummaryReport.aspx?cr=[ID]";
                }
                else if (rbQuery.Checked)
                {
                    Report[0].Type = SolneNix.Utility.Report.TYPE.QUERY;
                    Report[0].ReportRunFile = "mp_queryreport.aspx";
                }

                // Report.Type copies the element's enum type as a string, so both stay in step.
                Report.Type = Report[0].Type.ToString();
            }
            else if(radioButton1.Checked)
            {
                // Repeats the graph count conversion above for the query mode. Any other choice
                // here, including rbQueryText, gives a TEXT report.
                if (rbQueryGraph.Checked)
                {
                    if (Report.Count > 1)
                    {
                        for (int i = Report.Count - 1; i > 0; i--)
                        {
                            Report.Remove(i);
                        }
                    }

                    Report[0].Type = SolneNix.Utility.Report.TYPE.GRAPH;
                    Report[0].ShowComputer = "DISABLED";
                    Report[0].ShowTotals = false;
                    Report[0].DisplayTotals = false;
                    Report[0].DeleteCol = "";

                    if (Report[0].Field != null)
                    {
                        if (!Report[0].Field[0].Value.EndsWith(" COUNT"))
                        {
                            string txt = Report[0].Field[0].Value;

                            if (!txt.EndsWith("\""))
                            {
                                string rest = txt.Substring(txt.LastIndexOf(".") + 1);
                                txt = txt.Substring(0, txt.LastIndexOf("."));
                                txt = txt + ".\"" + rest + "\"";
                            }

                            Report[0].Field = new SolneNix.Utility.FieldElement[1];
                            Report[0].Field[0] = new SolneNix.Utility.FieldElement();
                            Report[0].Field[0].Value = txt + " COUNT";

                            Report[0].Where = txt + " EXISTS";

                            Report[0].Sort = null;

                            txt = Report[0].ColumnHdr[0].Name;

                            Report[0].ColumnHdr = new List<SolneNix.Utility.ColumnElement>();
                            Report[0].ColumnHdr.Add(new SolneNix.Utility.ColumnElement());
                            Report[0].ColumnHdr.Add(new SolneNix.Utility.ColumnElement());


                            Report[0].ColumnHdr[0].Name = txt;
                            Report[0].ColumnHdr[1].Name = "Count";
                        }
                    }
                }
                else
                    Report[0].Type = SolneNix.Utility.Report.TYPE.TEXT;

                Report.Type = Report[0].Type.ToString();
            }
            else
            {
                // In the copy mode the report was already loaded by Next_Click, which prefixed its
                // ReportTitle; here only the Name gets the same prefix.
                Report.Name = Resources.Copy_of + Report.Name;
            }


            // Every mode ends with an empty SubGroup and Product "User", so AddReports would list
            // such a report as "User\Name".
            Report.SubGroup = ""; // for now, subgroup is no longer used.
            Report.Product = "User";
        }
        
        #endregion

        #region Event Handlers
        /// <summary>
        /// Each option group is usable only while its radio button is checked. Next needs that
        /// mode's complete selection. For example, radioButton1 with a query chosen but neither
        /// rbQueryGraph nor rbQueryText checked leaves Next disabled.
        /// </summary>
        private void EnableButtons()
        {
            groupBox1.Enabled = rbNew.Checked;
            cmbReports.Enabled = rbExisting.Checked;
            groupBox2.Enabled = radioButton1.Checked;

            Next.Enabled =
                (rbExisting.Checked && cmbReports.Text.Length > 0) ||
                (rbNew.Checked && (rbText.Checked || rbGraph.Checked || rbSummary.Checked || rbQuery.Checked)) ||
                (radioButton1.Checked && cbQuery.Text.Length > 0 && (rbQueryGraph.Checked || rbQueryText.Checked));
        }
        private void AddQueries()
        {
            // Clearing first stops a repeated UpdateForm from listing the same queries twice.
            this.cbQuery.Items.Clear();

            // Retrieve the queries for both products and add them to the combo box.
            var queryItems = new List<QueryItem>();

            // Database is cast to SingleDatabase, so any other database type throws
            // InvalidCastException here.
            var andromedaQueries = ((SingleDatabase)Database).GetAllQueries(QUERY_TYPE.DEVICE);
            queryItems.AddRange((CreateQueryItemsFromSingleQueries(andromedaQueries)));

            var acQueries = ((SingleDatabase)Database).GetAllMPQueries();
            queryItems.AddRange(CreateQueryItemsFromMPQueries(acQueries));

            AddQueryItemsToComboBox(queryItems);

            // Calculate the dropdown width and spill it onto our combo box.
            using (var g = this.CreateGraphics())
                this.cbQuery.DropDownWidth = ComboBoxStuff.GetMaxSize(queryItems.Select(query => query.FullName).ToList(), cbQuery, g);
        }

        /// <summary>
        /// Tags each query as ASSETCONTROL with the AssetControl parent name. Next_Click later uses
        /// Product to choose which builder loads the query.
        /// </summary>
        private List<QueryItem> CreateQueryItemsFromMPQueries(MPQuery[] acQueries)
        {
            var queryItems = new List<QueryItem>();

            foreach (var query in acQueries)
            {
                queryItems.Add(new QueryItem
                {
                    Name = query.Name,
                    Product = LDPRODUCT.ASSETCONTROL,
                    ParentName = Resources.AssetControl
                });
            }

            return queryItems;
        }

        /// <summary>
        /// Same mapping for device queries, tagged ANDROMEDA with the EndpointManager parent name.
        /// </summary>
        private List<QueryItem> CreateQueryItemsFromSingleQueries(SingleQuery[] msQueries)
        {
            var queryItems = new List<QueryItem>();

            foreach (var query in msQueries)
            {
                queryItems.Add(new QueryItem
                {
                    Name = query.Name,
                    Product = LDPRODUCT.ANDROMEDA,
                    ParentName = Resources.EndpointManager,
                });
            }

            return queryItems;
        }

        private void AddQueryItemsToComboBox(List<QueryItem> queryItems)
        {
            // With no queries at all the query option is turned off. If every query has an empty
            // name, the option stays enabled but cbQuery is empty, so Next can never be enabled in
            // that mode.
            if (queryItems.Count == 0)
                radioButton1.Enabled = false;
            else
            {
                foreach (var queryItem in queryItems)
                {
                    if (!string.IsNullOrEmpty(queryItem.Name))
                        this.cbQuery.Items.Add(queryItem);
                }
            }
        }

        /// <summary>
        /// EnableButtons runs again so the click is ignored unless the current selection is
        /// complete.
        /// </summary>
        protected override void Next_Click(object sender, EventArgs e)
        {
            EnableButtons();

            Report.Product = "User";

            if (Next.Enabled)
            {
                if (rbExisting.Checked)
                {
                    try
                    {
                        string text = cmbReports.Text;
                        // Takes the path apart. For example, "User\Net\Inv" gives pname "User",
                        // then gname "Net" and text "Inv". Only the bare name is passed to
                        // GetReport. A path with no backslash makes Substring throw, and the catch
                        // below reports that.
                        string pname = text.Substring(0, text.IndexOf(@"\")); // Product is now the first folder name.
                        text = text.Substring(pname.Length + 1);

                        string gname = "";
                        if (text.IndexOf(@"\") > -1) // subgroup is now second folder or none
                        {
                            // LastIndexOf keeps every folder between the product and the name
                            // together as gname.
                            gname = text.Substring(0, text.LastIndexOf(@"\"));
                            text = text.Substring(gname.Length + 1);
                        }

                        Report = Database.GetReport(text);

                        if (Report != null)
                        {
                            Report[0].ReportTitle = Resources.Copy_of + Report[0].ReportTitle;
                        }
                        else
                        {
                            MessageBox.Show(Resources.Could_not_find_report_data_to, Resources.Error);
                            return;
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(Resources.Error_retrieving_report_Error + ex.Message, Resources.Error);
                        return;
                    }

                    // Check for some items that apply to complex reports and kick-out if needed
                    if (Report[0].NoDAL)
                    {
                        MessageBox.Show(Resources.This_report_uses_the_SQL,
                            Resources.SQL_Only, MessageBoxButtons.OK);
                        return;
                    }

                    // if it uses special DLL's, it can't be edited, but the DLL exists.
                    if (Report[0].DLLName != null && Report[0].DLLName.Length > 0)
                    {
                        MessageBox.Show(Resources.This_reports_uses_special_dll);
                        return;
                    }
                }
                else if(radioButton1.Checked) // From a query.  This will be handled differently.
                {
                    // Builds a new single-element Report and titles it with the query's name
                    // before the product-specific builder fills in fields.
                    var selectedItem = (QueryItem)cbQuery.SelectedItem;
                    Report = new ReportSItem();
                    Report.Add(new SolneNix.Utility.Report());
                    Report[0].PageTitle = Report[0].ReportTitle = selectedItem.Name;

                    if (selectedItem.Product == LDPRODUCT.ASSETCONTROL)
                    {
                        // If the builder fails it has already shown an error, so the method
                        // returns and the page stays open.
                        var success = CreateReportFromAssetControlQuery(selectedItem);
                        if(!success) { return; }
                    }
                    else
                    {
                        var success = CreateReportFromManagementSuiteQuery(selectedItem);
                        if (!success) { return; }
                    }

                    Report[0].LDProduct = selectedItem.Product;

                    // Report Name doesn't have a default name if it exists.
                    if (selectedItem.Name != null)
                        Report.Name = Report[0].ReportTitle = selectedItem.Name.Replace(" ", "_"); 
                }

                if (Report != null && Report[0] !=null)
                {
                    // In every mode PageTitle ends up equal to ReportTitle before the wizard moves
                    // on.
                    Report[0].PageTitle = Report[0].ReportTitle;
                }

                base.Next_Click(sender, e);
            }
        }

        /// <summary>
        /// Uses five fixed device fields and five matching headers, paired by position, and takes
        /// the query's QueryString as the Where clause. Returns false after showing an error if the
        /// query cannot be loaded.
        /// </summary>
        private bool CreateReportFromAssetControlQuery(QueryItem queryItem)
        {
            var mpQuery = ((SingleDatabase)Database).GetMPQuery(queryItem.Name);
            if (mpQuery == null )
            {
                MessageBox.Show(Resources.Could_not_load_query, Resources.Error);
                return false;
            }

            // The header loop below counts with fields.Length, so both arrays must stay the same
            // length.
            var fields = new[] {"Device.Device Name", "Device.Class", "Device.Manufacturer", "Device.Model", "Device.Description"};

            for (int i = 0; i < fields.Length; i++)
            {
                Report[0].Add("FIELD", fields[i]);
            }

            var headerNames = new[] {"Device Name", "Class", "Manufacturer", "Model", "Description"};

            for (int i = 0; i < fields.Length; i++)
            {
                Report[0].Add("COLUMNHDR", headerNames[i]);
            }

            Report[0].Where = mpQuery.QueryString;

            return true;
        }

        /// <summary>
        /// LoadFields runs before Field, Sort and Header are read. Each of those arrays is optional
        /// and copied in order, and Filter becomes the Where clause.
        /// </summary>
        private bool CreateReportFromManagementSuiteQuery(QueryItem queryItem)
        {
            var msQuery = ((SingleDatabase)Database).GetSingleQuery(queryItem.Name);

            if (msQuery == null)
            {
                MessageBox.Show(Resources.Could_not_load_query, Resources.Error);
                return false;
            }

            msQuery.LoadFields((SingleDatabase)Database);

            if (msQuery.Field != null)
            {
                for (int i = 0; i < msQuery.Field.Length; i++)
                {
                    Report[0].Add("FIELD", msQuery.Field[i]);
                }
            }
            if (msQuery.Sort != null)
            {
                for (int i = 0; i < msQuery.Sort.Length; i++)
                {
                    Report[0].Add("SORT", msQuery.Sort[i]);
                }
            }
            if (msQuery.Header != null)
            {
                for (int i = 0; i < msQuery.Header.Length; i++)
                {
                    Report[0].Add("COLUMNHDR", msQuery.Header[i]);
                }
            }

            Report[0].Where = msQuery.Filter;

            return true;
        }
        #endregion

        #region "Checked Changed Events"
        /// <summary>
        /// Each CheckedChanged and SelectedIndexChanged handler on this page only recomputes the
        /// enabled state through EnableButtons.
        /// </summary>
        private void rbNew_CheckedChanged(object sender, EventArgs e)
        {
            EnableButtons();
        }

        private void rbExisting_CheckedChanged(object sender, EventArgs e)
        {
            EnableButtons();
        }
        
        /// <summary>
        /// Prepares the next page and places it where this form is, then shows it modally under
        /// this form's owner. If the user pressed Back there, this form takes the next page's
        /// position and is shown again. The next page is closed and disposed in either case.
        /// </summary>
        protected override void GoToNext()
        {
            CreateReportForm frm = new CreateReportWiz2();
            frm.UpdateForm();
            SetPosition(this, frm);

            base.GoToNext();
            frm.ShowDialog(this.Owner);

            if (frm.GoneBack)
            {
                SetPosition(frm, this);
                Show();
            }
            frm.Close();
            frm.Dispose();
        }

        private void rbText_CheckedChanged(object sender, EventArgs e)
        {
            EnableButtons();
        }

        private void rbGraph_CheckedChanged(object sender, EventArgs e)
        {
            EnableButtons();
        }

        private void rbSummary_CheckedChanged(object sender, EventArgs e)
        {
            EnableButtons();
        }

        private void rbQuery_CheckedChanged(object sender, EventArgs e)
        {
            EnableButtons();
        }
        #endregion

        private void cmbReports_SelectedIndexChanged(object sender, EventArgs e)
        {
            EnableButtons();
        }

        private void radioButton1_CheckedChanged(object sender, EventArgs e)
        {
            EnableButtons();
        }

        private void cbQuery_SelectedIndexChanged(object sender, EventArgs e)
        {
            EnableButtons();
        }

        private void rbQueryGraph_CheckedChanged(object sender, EventArgs e)
        {
            EnableButtons();
        }

        private void rbQueryText_CheckedChanged(object sender, EventArgs e)
        {
            EnableButtons();
        }
    }
}
