/*
 * Builds a system-readiness report from a report definition and shows it as a summary graph, a
 * detail grid or an exported CSV, XML or Excel file. Page_Load calls LoadSessionState first; it
 * reads the parameters from a saved report, from the request or from posted-back text boxes,
 * connects oDB and loads xmlFile. BuildData then turns the shared query state (m_aFields, m_aSort,
 * m_aHeaders, m_sWhere) into SQL through BuildSQL, runs it and adds cost columns, and leaves the
 * result in m_Dt. BindData consumes m_Dt, but only on the first request. m_iSortCols and
 * m_iBeforeCountsColCount carry the key-column layout from FormatTotals into BuildColumns and
 * CreateTableFromTable.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using SolneNix.Utility;
using DorteRen.ERP;

namespace DorteRen.Web
{
	/// <summary>
	/// Report page showing system readiness counts with upgrade and replacement costs.
	/// </summary>
	public class MP_VistaReport : SQLSaveStatePage
	{
        /// <summary>
        /// One row per query field: column 0 holds the field's BNF text and column 1 its qualifier.
        /// SetColumnNums matches upgrade attributes against column 0, and GetMasks and GetERPSQL
        /// take the whole array.
        /// </summary>
        private string[,] m_aFields;
        /// <summary>
        /// Sort list of the active query. Its length seeds m_iSortCols and sets how many leading
        /// key columns AddColumns compares.
        /// </summary>
        private string[] m_aSort;
        /// <summary>
        /// Display names, one per field and in the same order as m_aFields. GetFormattedData names
        /// its string columns from these entries.
        /// </summary>
        private System.Collections.Generic.List<ColumnElement> m_aHeaders;
        private string[] m_aGroup;
        /// <summary>
        /// The HEADERS parameter split on CRLF. GetFormattedData puts these columns before the sort
        /// columns.
        /// </summary>
        private string[] m_aHeadersAdd;
        /// <summary>
        /// Number of leading key columns that FormatTotals collapses and counts. It starts as the
        /// length of m_aSort, and BuildSQL raises it by the number of items in the last extra ORDER
        /// BY segment.
        /// </summary>
        private int m_iSortCols;
        /// <summary>
        /// Column count recorded before FormatTotals appends its count columns. BuildColumns and
        /// CreateTableFromTable use it to separate the data columns from the count columns.
        /// </summary>
        private int m_iBeforeCountsColCount;


		protected System.Web.UI.WebControls.DataGrid Grid;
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
        private DataTable m_Dt = null;
        /// <summary>
        /// Hides the inherited Dt with the table that BuildData produces and BindData binds or
        /// exports.
        /// </summary>
        new public DataTable Dt
        {
            get { return m_Dt; }
            set { m_Dt = value; }
        }
        private string[,] m_aMasks;
        protected System.Web.UI.WebControls.Button CreateGroup;
        protected System.Web.UI.WebControls.TextBox Computers;
        /// <summary>
        /// True only for non-graph HTML output in grid format on a request that is not scheduled.
        /// </summary>
        public bool DisplayHeaderStuff
        {
            get
            {
                if ((!DisplayGraph() && m_eOutputType == OUTPUT_TYPE.HTML &&
                    m_eOutputFormat == OUTPUT_FORMAT.GRID &&
                    !m_bScheduled))
                    return true;
                else
                    return false;
            }
        }
        private string m_sWhere = "";
		private string m_sReportTitle = "";
        private string m_sSubReportTitle = "";
        protected System.Web.UI.WebControls.TextBox StartDate;
        protected System.Web.UI.WebControls.TextBox EndDate;
        /// <summary>
        /// These three texts are the same as the cost-type case labels used in AddCosts and
        /// BuildData and as the values the Detail parameter takes.
        /// </summary>
        private const string GOOD = "Good";
        private const string BAD = "Replace";
        protected System.Web.UI.WebControls.Literal Postdata;
        protected System.Web.UI.WebControls.Literal TotalCost;
        private const string UPGRADE = "Upgrade";
        /// <summary>
        /// Comma-separated counts, one per summary row, built by CreateCountsTable. Rows with
        /// counts 12, 5 and 3 give "12,5,3".
        /// </summary>
        public string m_FlashValues = "";
        public string GraphVis = "true";
        public string GraphH = "0";
        public string GraphW = "0";
        /// <summary>
        /// Script lines of the form labels[i] = "name"; one line is appended per summary row.
        /// </summary>
        public string GraphLabelArray = "";
        /// <summary>
        /// Twelve legend image names, filled at the start of Page_Load.
        /// </summary>
        public string[] LegendKey = new string[12];
        /// <summary>
        /// Script lines of the form links[i] = "url"; BindData adds one per summary row, each
        /// pointing back to this page in detail mode.
        /// </summary>
        public string GraphLinks = "";
        public string m_GraphType = "";
        /// <summary>
        /// FlashGraphType and Flash3D are derived from the session GraphType value in
        /// LoadSessionState.
        /// </summary>
        public string FlashGraphType = "";
        public string Flash3D = "0";
        /// <summary>
        /// Per-field modifier strings. BuildSQL creates a ColumnRepl for each entry that is not
        /// empty and uses it to rewrite the SELECT and ORDER BY clauses.
        /// </summary>
        private string[] m_aFieldMod;
        /// <summary>
        /// The four extra SQL fragments. Each may hold several CR-separated segments, and BuildSQL
        /// builds one SELECT per segment and joins them with UNION.
        /// </summary>
        private string m_sWhereAdd = "";
		private string m_sSelectAdd = "";
		private string m_sFromAdd = "";
		private string m_sOrderbyAdd = "";
		/// <summary>
		/// An alias used in the WHERE fragment. BuildSQL rewrites it to the alias that FindAlias
		/// finds for m_sTableName in the generated SQL; the second pair works the same way.
		/// </summary>
		private string m_sTableAlias = "";
		private string m_sTableName = "";
		private string m_sTableAlias2 = "";
		private string m_sTableName2 = "";

		/// <summary>
		/// When set, BuildData hides the Schedule and Save buttons.
		/// </summary>
		private bool m_bScheduled = false;
		/// <summary>
		/// Export file name. Path.GetFileName has already removed any directory part.
		/// </summary>
		private string m_sSaveFileName = "";

		private OUTPUT_TYPE m_eOutputType = OUTPUT_TYPE.HTML;

		private OUTPUT_FORMAT m_eOutputFormat = OUTPUT_FORMAT.TOTALS;

		private enum OUTPUT_TYPE
		{
			HTML = 0,
			XML = 1,
			CSV = 2,
			EXCEL = 3,
		};

		private enum OUTPUT_FORMAT
		{
			TOTALS = 0,
			GRID = 1
		};



        /// <summary>
        /// When true, GetFormattedData keeps every raw column and FormatTotals keeps duplicate rows
        /// instead of deleting them.
        /// </summary>
        private string m_sEmails = "";
        private bool m_bShowComputers = false;
        /// <summary>
        /// Parsed from ReportNum, defaulting to 1; m_iIncExcReport is parsed from IncReportNum,
        /// defaulting to -1.
        /// </summary>
        private int m_iReportNum = 1;
		private int m_iIncExcReport = -1;
        /// <summary>
        /// Main data-access wrapper. BuildData loads its language through LoadDal, and it then
        /// supplies the masks, the SQL and the integer formatting.
        /// </summary>
        private SolneNix.QuabeRex.DalWrapper idal = new SolneNix.QuabeRex.DalWrapper();

        /// <summary>
        /// Session connection string, or the read-only one when the session has none.
        /// </summary>
        private string m_ConString = "";

        /// <summary>
        /// "Good", "Upgrade" or "Replace" selects detail mode for that query. When it is empty, the
        /// definition decides whether the page shows the summary graph.
        /// </summary>
        private string m_sDetail = "";
        private string m_sCR = "";
        /// <summary>
        /// Comma-separated core names. When it is set, BuildSQL unions one query per core.
        /// </summary>
        private string m_sMultiCore = "";

        /// <summary>
        /// Created and connected in LoadSessionState; every later query goes through it.
        /// </summary>
        private DorteRen.Database.SingleDatabase oDB = null;
        /// <summary>
        /// Loaded report definition. Element 0 is cast to VistaReport to reach the query names,
        /// upgrade items and replacement cost.
        /// </summary>
        private DorteRen.ERP.VistaXMLReport xmlFile = null;


        /// <summary>
        /// Default culture; GetCulture replaces it with the CurrencyLocale setting.
        /// </summary>
        private string m_sCulture = "en-US";

        public MP_VistaReport()
        {
        }

        /// <summary>
        /// Rounds to cents and formats as currency in m_sCulture. For example, 1234 in en-US gives
        /// "$1,234.00". The added 0.001 never shows because the format has two decimals, and -0.004
        /// becomes 0.001 and prints as "$0.00".
        /// </summary>
        public string FormatMoneyToString(float amount) {

            // round up/down to two decimals
            float tempamount = (float)System.Math.Round(amount, 2);

            // add one tenth a penny to account for any floating point inaccuracies (fixes -$0.00)
            tempamount = tempamount + (float).001;

            // format the new result
            string formattedamount =
                string.Format(new System.Globalization.CultureInfo(m_sCulture), "{0:c}",
                              tempamount);
            return formattedamount;
        }

        /// <summary>
        /// Needs oDB, so it must run after LoadSessionState. A missing or empty setting keeps
        /// en-US.
        /// </summary>
        private void GetCulture()
        {
            string num = oDB.Get_SingleValue("SELECT Value FROM MP_SC_Configuration WHERE Name = 'CurrencyLocale'");
            if (num != null && num.Length > 0)
                m_sCulture = num;
        }

        /// <summary>
        /// Handles every request: load parameters and definition, set the culture, build m_Dt, then
        /// bind or export.
        /// </summary>
        private void Page_Load(object sender, System.EventArgs e)
        {
            try
            {
                LegendKey[0] = "key_green.gif";LegendKey[1] = "key_yellow.gif";LegendKey[2] = "key_dkred.gif";LegendKey[3] = "key_salmon.gif";
                LegendKey[4] = "key_purple.gif";LegendKey[5] = "key_blue.gif";LegendKey[6] = "key_ltblue.gif";LegendKey[7] = "key_ltpruple.gif";
                LegendKey[8] = "key_skyblue.gif";LegendKey[9] = "key_ltgreen.gif";LegendKey[10] = "key_yellowgreen.gif";LegendKey[11] = "key_orange.gif";

                Response.Flush();
                LoadSessionState();            
                GetCulture();
                BuildData();
                
                // Only the first request goes through BindData, which does the exports and fills
                // the graph strings. A postback just rebinds the grid to the table that was
                // rebuilt above.
                if (IsPostBack == false)
                {
                    BindData("");
                }
                else
                {
                    Grid.DataSource = m_Dt;
                    Grid.DataBind();
                }
            }
            catch (Exception ex)
            {
                // Any failure in loading, building or binding ends the response with the message
                // and the stack trace written to the page.
                Response.Write("Error on page " + ex.Message + " " + ex.StackTrace);
                Response.Flush();
                Response.End();
            }

		}

        /// <summary>
        /// Passes the session connection string on; the overload below falls back to the read-only
        /// string when it is null or empty.
        /// </summary>
        private void LoadDal(ref SolneNix.QuabeRex.DalWrapper dal)
        {
            string sConString = SolneNix.QuabeRex.QuabeRex.GetReadonlyConString;

            try
            {
                sConString = (string)Session["connectString"];
            }
            catch
            {
            }
            LoadDal(ref dal, (string)Session["connectString"]);
        }
        /// <summary>
        /// The language is fixed to ENU, and a failure to load it is ignored, so the wrapper is
        /// still used without it.
        /// </summary>
        private void LoadDal(ref SolneNix.QuabeRex.DalWrapper dal, string sConString)
        {
            string sLang;

            if ((sConString == null) || (sConString.Length == 0))
                sConString = SolneNix.QuabeRex.QuabeRex.GetReadonlyConString;

            sLang = "ENU";
            try
            {
                dal.LoadLanguage(sConString, sLang);
            }
            catch
            {
            }

        }
        #region Web Form Designer generated code
        /// <summary>
        /// InitializeComponent runs before base.OnInit so that the Load and click handlers are
        /// attached before those events fire.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            base.OnInit(e);
        }

		/// <summary>
		/// Replaces the field list, headers, filter and sort with those of the named query. The
		/// headers are rebuilt in field order, so header j names field j. An unknown query name
		/// changes nothing; a query without fields keeps the old fields and headers but still
		/// replaces the filter and sort.
		/// </summary>
		private void LoadQueryValues(string sName)
		{

            DorteRen.Database.Query2 query = oDB.GetQuery(sName);
            if (query != null)
            {
                DorteRen.Database.QueryFields2[] qfs = oDB.GetQueryFields(query.ID);
				if (qfs != null)
				{
					m_aFields = new string[qfs.Length,2];
                    m_aHeaders = new System.Collections.Generic.List<ColumnElement>();
					for (int i = 0;i < qfs.Length;i ++)
					{
						m_aFields[i,0] = qfs[i].BNF;
						m_aFields[i,1] = qfs[i].Qualifier;
                        ColumnElement ce = new ColumnElement();
                        ce.Name = qfs[i].DisplayName;
                        m_aHeaders.Add(ce);
					}
				}
				
                m_sWhere = oDB.GetQueryFilter(query.ID);
                m_aSort = oDB.GetQuerySort(query.ID);
			}
		}

        /// <summary>
        /// Appends one summary row: the name, the source row count and the sum of its MP_COST
        /// cells. For example, costs "0", "150" and "300" give count 3 and cost "450". A null
        /// source gives 0 and "0", and cells that do not parse are skipped.
        /// </summary>
        private void AddRows(ref System.Data.DataTable dest, ref System.Data.DataTable source, string sName)
        {
            System.Data.DataRow dr = dest.NewRow();
            dr[0] = sName;
            if (source != null)
            {
                dr[1] = source.Rows.Count;
                int cost = 0;
                for (int i = 0; i < source.Rows.Count; i++)
                    try
                    {
                        // DataTable column lookup falls back to a case-insensitive match, so
                        // "MP_COST" finds the MP_Cost column that AddCosts added.
                        cost += Convert.ToInt32(source.Rows[i]["MP_COST"].ToString());
                    }
                    catch
                    {
                    }
                
                dr[2] = cost.ToString();

            }
            else
            {
                dr[1] = 0;
                dr[2] = "0";
            }
            dest.Rows.Add(dr);

        }

        /// <summary>
        /// For each upgrade item, stores the index of the first field whose BNF matches the item's
        /// attribute after removing double quotes and ignoring case. An item with no match keeps
        /// its previous Column. GetUpgradeCost uses that index directly as a column position in the
        /// formatted row.
        /// </summary>
        private void SetColumnNums()
        {
            VistaReport r = (VistaReport)xmlFile[0];
            for (int i = 0; i < r.UpgradeItems.Count; i++)
            {
                string attr = DorteRen.Database.CachedMetaData.RemoveDoubleQuotesFromBNF(((UpgradeFields)r.UpgradeItems[i]).Attribute).ToUpper();

                for (int j = 0; j < m_aFields.GetLength(0); j++)
                {
                    string inx = DorteRen.Database.CachedMetaData.RemoveDoubleQuotesFromBNF(m_aFields[j, 0]).ToUpper();
                    if (String.Compare(inx, attr)==0)
                    {
                        ((UpgradeFields)r.UpgradeItems[i]).Column = j;
                        break;
                    }
                }

            }
        }

        /// <summary>
        /// Adds up the cost of bringing each upgrade attribute in the row up to its Base value.
        /// Only the text before the first space is parsed, so "512 MB" reads as 512. Each item
        /// below Base has its cell wrapped in strong tags. An item whose value does not parse,
        /// whose column is bad or whose Unit is zero throws and is skipped.
        /// </summary>
        private int GetUpgradeCost(DataRow dr)
        {
            VistaReport r = (VistaReport)xmlFile[0];
            int cost = 0;
            for (int i = 0; i < r.UpgradeItems.Count; i++)
            {
                UpgradeFields uf = (UpgradeFields)r.UpgradeItems[i];

                try
                {
                    string value = dr[uf.Column].ToString();
                    if (value.IndexOf(" ") > -1)
                        value = value.Substring(0, value.IndexOf(" ")).Trim();
                    decimal itemValue = Convert.ToDecimal(value);
                    if (itemValue < (decimal)uf.Base)
                    {
                        //upgrade cost
                        decimal numUnits = ((decimal)uf.Base - itemValue) / (decimal)uf.Unit;
                        // This is a ceiling. decimal.Round rounds half to even, so 1.2 rounds to 1
                        // and is bumped to 2, 2.5 rounds to 2 and is bumped to 3, and 1.5 rounds
                        // to 2 and stays.
                        decimal units = decimal.Round(numUnits, 0);
                        if (units < numUnits)
                            units++;
                        cost += (int)(units * (decimal)uf.Cost);

                        // bold it

                        dr[uf.Column] = "<strong>" + dr[uf.Column].ToString() + "</strong>";
                    }
                }
                catch
                {
                }
            }
            return cost;
        }

        /// <summary>
        /// Adds a string MP_Cost column and fills it for every row. Good rows cost 0, Upgrade rows
        /// are costed per row, and Replace rows get the definition's flat BadCost. Any other type
        /// leaves 0, and a null table is left untouched.
        /// </summary>
        private void AddCosts(ref System.Data.DataTable dtSource, string sType)
        {
            if (dtSource != null)
            {
                
                VistaReport r = (VistaReport)xmlFile[0];
                dtSource.Columns.Add("MP_Cost", typeof(string));
                bool numColsSet = true;
                for (int i = 0; i < dtSource.Rows.Count; i++)
                {
                    int iCost = 0;
                    switch (sType)
                    {
                        case "Good":
                            break;
                        case "Upgrade":
                            // Column positions are resolved once, before the first upgrade row. An
                            // empty table never resolves them.
                            if (numColsSet)
                            {
                                SetColumnNums();
                                numColsSet = false;
                            }
                            iCost = GetUpgradeCost(dtSource.Rows[i]);
                            break;
                        case "Replace":
                            iCost = r.BadCost;
                            break;
                                
                    }
                    dtSource.Rows[i]["MP_COST"] = iCost.ToString();
                }                
            }
        }

        /// <summary>
        /// Turns the integer text in column sName into currency text in place. It must run after
        /// the totals are summed, because the summing loops parse these cells as integers.
        /// </summary>
        private void FormatCosts(ref System.Data.DataTable dt, string sName)
        {
            if (dt != null)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                    dt.Rows[i][sName] = FormatMoneyToString(Convert.ToInt32(dt.Rows[i][sName]));
            }
        }
        /// <summary>
        /// Two modes. The graph mode runs the Good, Upgrade and Replace queries in turn and reduces
        /// each to one Type/Count/Cost row. The detail or grid mode runs the single query set up by
        /// LoadSessionState and keeps its rows with a cost column. The result is left in m_Dt,
        /// possibly null.
        /// </summary>
        private void BuildData()
        {
            string s;
            LoadDal(ref idal);
            System.Data.DataTable dtSource;
            if (DisplayGraph())
            {
                dtSource = new System.Data.DataTable();
                dtSource.Columns.Add("Type", typeof(string));
                dtSource.Columns.Add("Count", typeof(int));
                dtSource.Columns.Add("Cost", typeof(string));

                // Each LoadQueryValues call overwrites the shared field, filter and sort state, so
                // each BuildSQL call must follow its own load.
                LoadQueryValues(((VistaReport)xmlFile[0]).GoodQuery);

                s = BuildSQL(m_sWhere, m_aSort, m_aGroup, m_aFields, 1);
                // Good and Replace rows go unformatted, because only their count and a flat or
                // zero cost are used.
                DataTable oFormattedData = oDB.Get_TableValues(s);
                AddCosts(ref oFormattedData, "Good");
                AddRows(ref dtSource, ref oFormattedData, "Good");

                LoadQueryValues(((VistaReport)xmlFile[0]).UpgradeQuery);
                s = BuildSQL(m_sWhere, m_aSort, m_aGroup, m_aFields, 1);
                
                // Masks are fetched after the Upgrade query's fields are loaded so that they line
                // up with those fields. GetUpgradeCost then reads the mask-formatted cells.
                m_aMasks = idal.GetMasks(m_ConString, m_aFields);
                idal.ConClear();
                oFormattedData = GetFormattedData(s, m_aMasks, m_aHeadersAdd, m_aSort, m_aHeaders);
                AddCosts(ref oFormattedData, "Upgrade");
                AddRows(ref dtSource, ref oFormattedData, "Upgrade");

                LoadQueryValues(((VistaReport)xmlFile[0]).BadQuery);
                
                s = BuildSQL(m_sWhere, m_aSort, m_aGroup, m_aFields, 1);
                oFormattedData = oDB.Get_TableValues(s);
                AddCosts(ref oFormattedData, "Replace");
                AddRows(ref dtSource, ref oFormattedData, "Replace");
                // Column 2 still holds integer text here; FormatCosts converts it to currency text
                // only afterwards.
                int totalCost = 0;
                if (dtSource != null)
                {
                    for (int i = 0; i < dtSource.Rows.Count; i++)
                        try
                        {
                            totalCost += Convert.ToInt32(dtSource.Rows[i][2].ToString());
                        }
                        catch
                        {
                        }
                    FormatCosts(ref dtSource, "Cost");
                }

                TotalCost.Text = "Total Cost: " + FormatMoneyToString(totalCost);


                GraphW = "550";
                GraphH = "400";

            }
            else
            {
                s = BuildSQL(m_sWhere, m_aSort, m_aGroup, m_aFields, 0);

                m_aMasks = idal.GetMasks(m_ConString, m_aFields);
                idal.ConClear();
                dtSource = GetFormattedData(s, m_aMasks, m_aHeadersAdd,m_aSort,m_aHeaders);
                // The computer list is built from the same SQL; CreateGroup_Click posts it.
                Computers.Text = ComputerIdns(oDB, s);
                AddCosts(ref dtSource, m_sDetail);
                int totalCost = 0;
                if (dtSource != null)
                {
                    for (int i = 0; i < dtSource.Rows.Count; i++)
                        try
                        {
                            totalCost += Convert.ToInt32(dtSource.Rows[i]["MP_COST"].ToString());
                        }
                        catch
                        {
                        }
                    FormatCosts(ref dtSource, "MP_COST");
                    // The cost column is renamed only after FormatCosts has looked it up by the
                    // name MP_COST. Any other detail value keeps the name MP_Cost, and the label
                    // gets only the amount.
                    switch (m_sDetail)
                    {
                        case "Good":
                            dtSource.Columns["MP_COST"].ColumnName = "Cost";
                            TotalCost.Text = "Total Cost: ";
                            break;
                        case "Upgrade":
                            dtSource.Columns["MP_COST"].ColumnName = "Upgrade Cost";
                            TotalCost.Text = "Total Cost For System Upgrades: ";
                            break;
                        case "Replace":
                            dtSource.Columns["MP_COST"].ColumnName = "Replacement Cost";
                            TotalCost.Text = "Total Cost For System Replacement: ";
                            break;

                    }
                    TotalCost.Text += FormatMoneyToString(totalCost);
                }
                GraphW = "0";
                GraphH = "0";
            }

            // An empty result shows NoData. The Schedule and Save buttons are hidden when the page
            // is scheduled or showing the graph.
            if (dtSource == null || dtSource.Rows.Count == 0)
			{
				ReportTitle.Text = m_sReportTitle;
                ReportSubTitle.Text = m_sSubReportTitle;
				NoData.Visible = true;
				if (m_bScheduled || DisplayGraph())
				{
					ScheduleMe.Visible = false;
					SaveMe.Visible = false;
				}
			}
			else
			{
				// Recorded before FormatTotals appends its count columns, which always come after
				// the original columns.
				m_iBeforeCountsColCount = dtSource.Columns.Count;
				if (m_eOutputFormat == OUTPUT_FORMAT.TOTALS)
                    FormatTotals(ref dtSource);
                BuildColumns(ref dtSource);
				ReportTitle.Text = m_sReportTitle;
                ReportSubTitle.Text = m_sSubReportTitle;
				if (m_bScheduled || DisplayGraph())
				{
					ScheduleMe.Visible = false;
					SaveMe.Visible = false;
				}
			}
            m_Dt = dtSource;

        }

		/// <summary>
		/// Chooses the output: graph data, an Excel, XML or CSV file with a download link, or the
		/// HTML grid. The link base comes from ReportUrlLocation or is derived from the request:
		/// the query string and the last path segment are removed, so …/reports/page.aspx?cr=5
		/// becomes …/reports/files/. The disk folder comes from ReportFileLocation or the mapped
		/// files folder.
		/// </summary>
		private void BindData(string sSortCol)
		{
            string saveFileName="";
			string serverURL="";

            if (System.Configuration.ConfigurationManager.AppSettings["ReportUrlLocation"] != null)
				serverURL = System.Configuration.ConfigurationManager.AppSettings["ReportUrlLocation"];
			else
			{
				serverURL = Request.Url.AbsoluteUri;
				if (serverURL.IndexOf("?") >= 0)
					serverURL = serverURL.Substring(0, serverURL.IndexOf("?"));
				if (serverURL.IndexOf("/") >= 0)
					serverURL = serverURL.Substring(0, serverURL.LastIndexOf("/"));
				serverURL += "/files/";
			}

            if (System.Configuration.ConfigurationManager.AppSettings["ReportFileLocation"] != null)
                saveFileName = System.Configuration.ConfigurationManager.AppSettings["ReportFileLocation"];
			if (saveFileName == null || saveFileName.Length == 0)
				saveFileName = Server.MapPath("files") + "\\" ;

			if (DisplayGraph())
			{
				// Called for the label and value strings it builds.
				CreateCountsTable("Counts", m_Dt);
				for(int iR = 0; iR < m_Dt.Rows.Count; iR++)
				{
					System.Data.DataRow dr = m_Dt.Rows[iR];
					// Each link sets Detail to the row's Type. That makes m_sDetail non-empty, so
					// DisplayGraph returns false and the target page builds the detail grid for
					// that type.
					GraphLinks  += "links[" + iR.ToString() + "]= \"mp_vistareport.aspx?cr=" + HttpUtility.UrlEncode(cr.Text) + "&Detail=" + HttpUtility.UrlEncode(dr[0].ToString()) + "\"\n";
				}
                Grid.DataSource = m_Dt;
                Grid.DataBind();
					
			}
			else if (m_eOutputType == OUTPUT_TYPE.EXCEL)
			{
				// On success the page shows only the link and ends; on failure it writes a message
				// and continues.
				string sName = saveFileName + m_sSaveFileName + ".xls";
				string saveName = sName;
				if (SaveAsExcel(saveName, ref m_Dt))
				{
					Response.Write("<HTML>\r\n" +  
						"<style type=\"text/css\">body\t\t\t\t{font-family: Verdana, Arial; font-size:10pt; margin-left:10; margin-top:0}\r\n" +
						".success\t\t\t{color:green; font-weight:bold; font-size:10pt}\r\n" +
						".fail\t\t\t\t{color:red; font-weight:bold; font-size:10pt}\r\n" +
						"</style>\r\n" +
						"<BODY>\r\n" +
						"Get the <a href=\"" + serverURL + m_sSaveFileName + ".xls" + "\">Excel file</a>" +
						"</BODY></HTML>");
					Response.End();
				}
				else
				{
					Response.Write("<HTML><BODY>Unable to create the Excel file</BODY></HTML>");
				}
	
			}
			else if (m_eOutputType == OUTPUT_TYPE.XML)
			{
				DataSet ds = new DataSet();
				// A copy of the table is put in a new DataSet and written as XML to the files
				// folder.
				DataTable dr = m_Dt.Copy();
				ds.Tables.Add(dr);
				string sName = saveFileName + m_sSaveFileName + ".xml";
                System.IO.StreamWriter s = new System.IO.StreamWriter(sName);
				ds.WriteXml(s);
				s.Close();
				Response.Write("<HTML>\r\n" +  
					"<style type=\"text/css\">body\t\t\t\t{font-family: Verdana, Arial; font-size:10pt; margin-left:10; margin-top:0}\r\n" +
					".success\t\t\t{color:green; font-weight:bold; font-size:10pt}\r\n" +
					".fail\t\t\t\t{color:red; font-weight:bold; font-size:10pt}\r\n" +
					"</style>\r\n" +
					"<BODY>\r\n" +
					"Get the <a href=\"" + serverURL + m_sSaveFileName + ".xml" + "\">XML file</a>" +
					"</BODY></HTML>");
				Response.End();
			}
			else if (m_eOutputType == OUTPUT_TYPE.CSV)
			{
				// Writes the column names as a header line, then one line per row, with every
				// value in double quotes and separated by commas.
				string sName = saveFileName + System.IO.Path.GetFileName(m_sSaveFileName) + ".csv" ;
                System.IO.StreamWriter s = new System.IO.StreamWriter(sName);
				string strCol = "";
				// Write header
				for (int i = 0;i < m_Dt.Columns.Count;i ++)
				{
					if (i < m_Dt.Columns.Count-1)
						strCol = strCol + "\"" + m_Dt.Columns[i].ColumnName + "\",";
					else
						strCol = strCol + "\"" + m_Dt.Columns[i].ColumnName + "\"";

				}
				s.WriteLine(strCol);
				for (int iR=0;iR < m_Dt.Rows.Count;iR++)
				{
					strCol = "";
					for (int iC = 0;iC < m_Dt.Columns.Count;iC ++)
					{
						if (iC < m_Dt.Columns.Count-1)
							strCol = strCol + "\"" + m_Dt.Rows[iR][iC].ToString() + "\",";
						else
							strCol = strCol + "\"" + m_Dt.Rows[iR][iC].ToString() + "\"";

					}
					s.WriteLine(strCol);
				}

				s.Close();
				Response.Write("<HTML>\r\n" +  
					"<style type=\"text/css\">body\t\t\t\t{font-family: Verdana, Arial; font-size:10pt; margin-left:10; margin-top:0}\r\n" +
					".success\t\t\t{color:green; font-weight:bold; font-size:10pt}\r\n" +
					".fail\t\t\t\t{color:red; font-weight:bold; font-size:10pt}\r\n" +
					"</style>\r\n" +
					"<BODY>\r\n" +
					"Get the <a href=\"" + serverURL + m_sSaveFileName + ".csv" + "\">CSV file</a>" +
					"</BODY></HTML>");
				Response.End();
			}
			else
			{
                Grid.DataSource = m_Dt;
                Grid.DataBind();
				// Alternate rows get the hilite class. In totals format the grid lines are
				// removed, so the blanked key cells read as groups.
				Grid.AlternatingItemStyle.CssClass="hilite";
				if (m_eOutputFormat == OUTPUT_FORMAT.TOTALS)
				{
                    Grid.GridLines = GridLines.None;
				}
			}
		}
		/// <summary>
		/// Builds the Excel CREATE TABLE statement for the sheet named after the table, or Sheet1.
		/// It covers the first m_iBeforeCountsColCount columns, and when totals are on, each of the
		/// first m_iSortCols columns is followed by its count column. For example, two key columns
		/// A and B give "[A] VARCHAR(255) , [ATotals] INT , [B] …". Types other than Int32 and
		/// String get no type name.
		/// </summary>
		protected override string CreateTableFromTable(ref DataTable dt)
		{
			string s = "CREATE TABLE ";
			if (dt == null)
				return "";

			if (dt.TableName == null || dt.TableName == "")
			{
				s += "[Sheet1] (";
			}
			else
				s += "[" + dt.TableName + "] (";

			for (int i = 0;i < m_iBeforeCountsColCount;i++)
			{
				s += "[" + dt.Columns[i].ColumnName + "] ";
				switch (dt.Columns[i].DataType.ToString())
				{
					case "System.Int32":
						s += " INT " ;
						break;
					case "System.String":
						s += " VARCHAR(255) ";
						break;
				
				}
                if (i < m_iSortCols && xmlFile[0].AddTotals  && m_eOutputFormat == OUTPUT_FORMAT.TOTALS)
				{
					if (!s.EndsWith(", "))
						s += ", ";
					// FormatTotals appended the count columns in key order after the original
					// columns, so the count for column i sits at i + m_iBeforeCountsColCount.
					s += "[" + dt.Columns[i+m_iBeforeCountsColCount].ColumnName + "] ";
					switch (dt.Columns[i+m_iBeforeCountsColCount].DataType.ToString())
					{
						case "System.Int32":
							s += " INT " ;
							break;
						case "System.String":
							s += " VARCHAR(255) ";
							break;
				
					}

				}
				if (i < m_iBeforeCountsColCount-1)
					s += ", ";
			}
			s += ")";

			return s;
		}
		/// <summary>
		/// Builds a parameterized INSERT with one ? per column in table order. The columns are
		/// named explicitly, so the order used in CreateTableFromTable does not matter.
		/// </summary>
		private string CreateInsertFromTable(ref DataTable dt)
		{
			string t = "INSERT INTO ";
			if (dt == null)
				return "";

			if (dt.TableName == null || dt.TableName == "")
			{
				t += "[Sheet1] (";
			}
			else
				t += "[" + dt.TableName + "] (";
			string v = "";
			for (int i = 0; i < dt.Columns.Count;i++)
			{
				t += "[" + dt.Columns[i].ColumnName + "] ";
				v += " ?";
				if (i < dt.Columns.Count-1)
				{
					t += ", ";
					v += ", ";
				}
			}

			return t + ") VALUES (" + v + ")";
		}
        /// <summary>
        /// Recreates the workbook file through the Jet OLE DB provider with a header row, creates
        /// the sheet, then inserts each row, with DBNull sent as an empty string. Any exception
        /// returns false; the connection is closed either way, and a null table returns false at
        /// once.
        /// </summary>
        private bool SaveAsExcel(string sFile, ref DataTable dt)
        {
            if (dt == null)
                return false;

            DorteRen.Database.Common.ODatabase _connection = null;
            try
            {
                if (System.IO.File.Exists(sFile))
                    System.IO.File.Delete(sFile);
                _connection = new DorteRen.Database.Common.ODatabase
                    (String.Format(@"Provider=Microsoft.Jet.OLEDB.4.0;Data Source={0};Extended Properties=""Excel 8.0;HDR=Yes""", sFile), 
                    DorteRen.Database.Common.DATABASETYPE.OLEDB);
                _connection.Connect();

                string strCreate = CreateTableFromTable(ref dt);
                _connection.Execute_Statement(strCreate);
                strCreate = CreateInsertFromTable(ref dt);
                string[] aVal = new string[dt.Columns.Count];
                string[] aParam = new string[dt.Columns.Count];
                for (int i = 0; i < dt.Columns.Count; i++)
                    aParam[i] = dt.Columns[i].ColumnName;
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    for (int j = 0; j < dt.Columns.Count; j++)
                    {
                        if (Convert.IsDBNull(dt.Rows[i][j]))
                            aVal[j] = "";
                        else
                            aVal[j] = dt.Rows[i][j].ToString();
                    }
                    _connection.Execute_Statement_Params(strCreate, aParam, aVal);
                }
            }
            catch
            {
                return false;
            }
            finally
            {
                if (_connection != null)
                    _connection.Close();
            }
            return true;
        }
        /// <summary>
        /// Reads column 0 of each summary row as its label and column 1 as its count (0 if the
        /// count does not parse), and appends both to the graph strings. It also returns a table
        /// with one row per counted item, so counts 12, 5 and 3 give 20 rows. Calling it twice in a
        /// request appends the labels and values again.
        /// </summary>
        private DataTable CreateCountsTable(string name, System.Data.DataTable dt)
		{
			int iColor = 0;
			DataTable dtCounts = new System.Data.DataTable(name);
			for (int i = 0;i < dt.Columns.Count;i ++)
			{
				dtCounts.Columns.Add(dt.Columns[i].ColumnName, dt.Columns[i].DataType);
			}
            for (int i = 0; i < dt.Rows.Count; i++)
			{
				int iCount = 0;
				try
				{
                    iCount = Convert.ToInt32(dt.Rows[i].ItemArray.GetValue(1).ToString());
				}
				catch
				{
				}
				GraphLabelArray += "labels[" + i.ToString() + "] = \"" + dt.Rows[i].ItemArray.GetValue(0).ToString() + "\";\n";
				if (m_FlashValues == "")
				{
					m_FlashValues = iCount.ToString();
				}
				else
				{
					m_FlashValues = m_FlashValues + "," + iCount.ToString();
				}
				for (int j = 0; j < iCount;j ++)
				{
					DataRow dr = dtCounts.NewRow();
                    dr[0] = dt.Rows[i][0];
					dtCounts.Rows.Add(dr);
					iColor++;
					if (iColor > 11)
						iColor = 0;
				}
			}

			return dtCounts;
		}
        /// <summary>
        /// Detail mode always returns false; otherwise the definition's report type decides.
        /// xmlFile must already be loaded.
        /// </summary>
        public bool DisplayGraph()
        {
            if (m_sDetail.Length > 0)
            {
                return false;
            }
            else
                if (((VistaReport)xmlFile[0]).Type == Report.TYPE.GRAPH)
                {
                    return true;
                }
                else
                    return false;
        }
        /// <summary>
        /// Merges dt into dtKeep. It appends the columns of dt that follow the key and added-header
        /// columns, then walks both tables in step by comparing the key columns named in headers.
        /// Values are copied only when every key matches; a row with a differing key gets none.
        /// Stops when dt runs out, and a failed copy is ignored but still advances dt.
        /// </summary>
        private void AddColumns(ref DataTable dtKeep, ref DataTable dt, string[] sort, string[] headers, string[] aHeadersAdd)
        {
            int numCols = dtKeep.Columns.Count;
            int numSorts = sort.GetLength(0);
            if (aHeadersAdd != null)
                numSorts += aHeadersAdd.Length;

            // Add these columns to the keepers
            for (int j = numSorts; j < dt.Columns.Count; j++)
            {
                dtKeep.Columns.Add(dt.Columns[j].ColumnName, dt.Columns[j].DataType);
            }

            // Add the values
            int inxKeep = 0;
            for (int i = 0; i < dtKeep.Rows.Count; i++)
            {
                if (inxKeep >= dt.Rows.Count)
                    return;

                int iCompare;
                bool bIsBehind = true;  // Is the current dtKeep Row behind the dt row?

                // Figure out the compare!
                for (int j = 0; j < sort.GetLength(0); j++)
                {
                    iCompare = String.Compare(dtKeep.Rows[i][headers[j]].ToString(), dt.Rows[inxKeep][headers[j]].ToString());
                    if (iCompare == 0)
                    {
                        // Equal!
                    }
                    else if (iCompare > 0)
                    {
                        bIsBehind = false;
                        break;
                    }
                    else
                    {
                        bIsBehind = false;
                        inxKeep++;
                        break;
                    }
                }

                // add values?
                if (bIsBehind)
                {
                    // Add them!
                    try
                    {
                        for (int j = sort.GetLength(0); j < dt.Columns.Count; j++)
                        {
                            dtKeep.Rows[i][j - sort.GetLength(0) + numCols] = dt.Rows[inxKeep][j];
                        }
                    }
                    catch (System.Exception e)
                    {
                        string s = e.Message;
                    }
                    inxKeep++;
                }
            }
        }

		/// <summary>
		/// Adds one template column per original data column, giving the header templates the key
		/// count and the item templates the totals settings. In graph mode the item templates also
		/// get cr and a detail link on column 0. When totals are on, hidden bound columns for the
		/// count fields are added so the grid's data includes the counts.
		/// </summary>
		private void BuildColumns(ref DataTable dt)
		{
            Grid.AllowSorting = true;
			for (int i = 0;i < m_iBeforeCountsColCount;i++)
			{
                TemplateColumn col = new TemplateColumn();
                Report_Template hdr_template = new Report_Template(ListItemType.Header, dt.Columns[i].ColumnName, i, false);
                hdr_template.AddMax = m_iSortCols;
				hdr_template.Report = this;
				col.HeaderTemplate = hdr_template;
				col.SortExpression = dt.Columns[i].ColumnName;

                bool totals = false;
                if (m_eOutputFormat == OUTPUT_FORMAT.TOTALS)
                    totals = true;

                // add the item template, set number and counts
                Report_Template item_template = new Report_Template(ListItemType.Item, dt.Columns[i].ColumnName, i, totals);
                item_template.AddMax = m_iSortCols;
                item_template.AddCounts = xmlFile[0].AddTotals;
                if (DisplayGraph())
                {
                    item_template.Cr = cr.Text;
                    item_template.Detail = true;
                    item_template.DetailCol = 0;
                }
                col.ItemTemplate = item_template;
                Grid.Columns.Add(col);
			}
			if (m_eOutputFormat == OUTPUT_FORMAT.TOTALS && xmlFile[0].AddTotals)
			{
				// Add the new count columns
				for (int i = 0;i < m_iSortCols;i++)
				{
					BoundColumn col = new BoundColumn();
					col.Visible = false;
					col.DataField = dt.Columns[i].ColumnName + TOTALS_NAME;
                    if (!DisplayGraph())
                        col.SortExpression = "test";
                    Grid.Columns.Add(col);
				}
			}
		}
		/// <summary>
		/// Suffix for count column names; a Publisher column gets a PublisherTotals count column.
		/// </summary>
		public const string TOTALS_NAME = "Totals";

		/// <summary>
		/// Works on rows sorted by the first m_iSortCols columns. Each row's leading key cells that
		/// equal the current group's cells are blanked to DBNull and counted on the group's first
		/// row. The first key that differs starts new groups from that level down, each with count
		/// 1. Rows matching on every key are removed unless m_bShowComputers is set.
		/// </summary>
		private void FormatTotals(ref DataTable dtNew)
		{
			bool bTotals = xmlFile[0].AddTotals;

			if (bTotals)
			{
				// Add the new count columns
				for (int i = 0;i < m_iSortCols;i++)
				{
					dtNew.Columns.Add(new DataColumn(dtNew.Columns[i].ColumnName + TOTALS_NAME ,System.Type.GetType("System.Int32")));
					for (int j = 0;j < dtNew.Rows.Count;j ++)
						dtNew.Rows[j][dtNew.Columns[i].ColumnName + TOTALS_NAME] = 0;
				}
			}	
			int iRows = dtNew.Rows.Count;

			// iLast[j] is the index of the row where the current group at key level j started;
			// that row keeps its cell j, so it can be compared against.
			int[] iLast = new int[m_iSortCols];
			int iCurRow = 0;

			// Loop through and remove extra values
			for (int i = 0;i < iRows;i++)
			{
				// A true bKeepRow marks the row for removal. It stays true only when every key
				// matched. With m_iSortCols zero, every row after the first is removed unless
				// m_bShowComputers is set.
				bool bKeepRow = true;
				if (i == 0)
				{
					// Set this to be the first occurrence
					if (bTotals)
					{
						for (int j = 0;j < m_iSortCols;j ++)
						{
							iLast[j] = 0;
							dtNew.Rows[iLast[j]][dtNew.Columns[j].ColumnName + TOTALS_NAME] = 1;
						}
					}
					bKeepRow = false;
				}
				else
				{
					// Check the lower rows to see if they are the same as this row, if so set them to blank or NULL
					for (int j = 0;j < m_iSortCols;j ++)
					{						
						if (dtNew.Rows[iCurRow][j].ToString() ==  dtNew.Rows[iLast[j]][j].ToString())
						{
							// Replace with a blank value
							if (bTotals)
								dtNew.Rows[iLast[j]][dtNew.Columns[j].ColumnName + TOTALS_NAME] =
									(int)(dtNew.Rows[iLast[j]][dtNew.Columns[j].ColumnName + TOTALS_NAME]) + 1;
							dtNew.Rows[iCurRow][j] = System.DBNull.Value;
						}
						else
						{
							// they aren't the same so we are done
							bKeepRow = false;
							for (int k = j;k < m_iSortCols;k ++)
							{
								iLast[k] = iCurRow;
								if (bTotals)
									dtNew.Rows[iCurRow][dtNew.Columns[k].ColumnName + TOTALS_NAME] = 1;
							}

							break;
						}
					}

				}

				// Delete the row if it isn't unique
				if (bKeepRow && (!m_bShowComputers))
				{
					// iCurRow does not advance after a removal, because the next row shifts into
					// the same index; the loop still counts the original iRows.
					dtNew.Rows.RemoveAt(iCurRow);
				}
				else
					iCurRow ++;

			}
		}
		/// <summary>
		/// Runs the SQL and copies the rows into a new table. The first columns are the added
		/// headers, keeping their raw types; the rest are string columns named from aHeaders and
		/// formatted through the masks. All raw columns are kept when m_bShowComputers is set. A
		/// null query result returns null.
		/// </summary>
		private DataTable GetFormattedData(string sSQL, string[,] aMasks, string[] aHeadersAdd, string[] aSort, System.Collections.Generic.List<ColumnElement> aHeaders)
		{
            DataTable oRawData = null;

            oRawData = oDB.Get_TableValues(sSQL);

			DataTable dtKeep = null;
			// Massage fields with count and Upgrade?
			if (oRawData != null)
			{
				int numBlank = 0;
				int numSortCols = 0;

				if (m_bShowComputers)
				{
					numSortCols = oRawData.Columns.Count;
				}
				else
					if (aHeadersAdd == null)
						numSortCols = aSort.GetLength(0);
					else
						numSortCols = aHeadersAdd.GetLength(0) + aSort.GetLength(0);
				if (aHeadersAdd == null)
					numBlank = 0;
				else
					numBlank = aHeadersAdd.GetLength(0);

				dtKeep = new DataTable();
				// Apply the header columns
				for (int i = 0;i < numBlank;i ++)
					dtKeep.Columns.Add(aHeadersAdd[i], oRawData.Columns[i].DataType);

				// Apply the sort columns
				for (int i = numBlank;i < numSortCols;i ++)
					dtKeep.Columns.Add(aHeaders[i-numBlank].Name, System.Type.GetType("System.String"));

				// apply the rows
				for (int i = 0;i < oRawData.Rows.Count;i++)
				{
					DataRow dr = dtKeep.NewRow();
					for (int j = 0;j < numBlank;j++)
						dr[j] = GetNonNull(oRawData.Rows[i][j]);
						
					for (int j = numBlank;j < numSortCols;j++)
					{
						string sData = "";
						sData = GetNonNull(oRawData.Rows[i][j]);
						// Mask row 1 holds the field type and row 0 the format mask, indexed by
						// field position without the added header columns. INT cells that fail to
						// format become empty text; DATE cells that fail keep the raw text only
						// when NoDAL is set.
						if (aMasks[1,j-numBlank] == "INT")
						{
							int iData = 0;
							try
							{
								iData = Convert.ToInt32(sData);
								dr[j] = idal.FormatInteger(iData,
									"INT", aMasks[0,j-numBlank].Trim());
							}
							catch
							{
								dr[j] = "";
							}
						}
						else if (aMasks[1,j-numBlank] == "DATE")
						{
							int iData = 0;
							try
							{
								iData = Convert.ToInt32(sData);
								dr[j] = idal.FormatInteger(iData,
									"DATE", "");
							}
							catch
							{
                                if (idal.NoDAL)
                                {
                                    dr[j] = sData;
                                }
                                else
								    dr[j] = "";
							}
						}
						else
							dr[j] = sData;
					}
					dtKeep.Rows.Add(dr);
				}
			}
			return dtKeep;
		}

        /// <summary>
        /// DBNull becomes an empty string; any other value becomes its trimmed text.
        /// </summary>
        private string GetNonNull(object o)
        {
            if (o.GetType() == typeof(System.DBNull))
                return "";
            else
            {
                string s = o.ToString();
                return s.Trim();
            }
        }
		/// <summary>
		/// Returns the word after the first occurrence of "table ", with a trailing comma removed.
		/// For example, "FROM Computer A0, Other A1 WHERE" with table "Computer" gives "A0". A
		/// table name that is not found, or found at position 0, gives an empty string.
		/// </summary>
		private string FindAlias(string sSQL, string sTable)
		{
			string sRV = "";
			int iS = sSQL.IndexOf(sTable + " ");
			if (iS > 0)
			{
				string temp = sSQL.Substring(iS + sTable.Length + 1);
				temp = temp.TrimStart(" ".ToCharArray());
				iS = temp.IndexOf(" ");
				sRV = temp.Substring(0,iS).Trim();
				if (sRV.EndsWith(","))
					sRV = sRV.Substring(0, sRV.Length - 1);

			}
			return sRV;
		}
		/// <summary>
		/// Finds where the next table name starts after iStart, taking the earlier of the next
		/// "JOIN " and the next comma. It returns -1 when a "WHERE " comes first. When there is no
		/// "WHERE " after iStart, iWhere is -1, so the method also returns -1 once a join or comma
		/// is found.
		/// </summary>
		private int NextTable(string sSQL, int iStart)
		{
			int iJoin = sSQL.IndexOf("JOIN ", iStart);
			int iOffset = "JOIN ".Length;
			int iComma = sSQL.IndexOf(",", iStart);
			if (iComma < iJoin || iJoin == -1)
			{
				iJoin = iComma;
				iOffset = ",".Length;
			}
			int iWhere = sSQL.IndexOf("WHERE ", iStart);
			if (iWhere < iJoin && iJoin > -1)
				return -1;

			if (iJoin > -1)
			{
				iJoin = iJoin + iOffset;
				while(sSQL[iJoin] == ' ')
					iJoin ++;
			}
			return iJoin;
		}
		/// <summary>
		/// Puts the prefix sTableAdd before each table after FROM, skipping names that start with
		/// MP_BU_Map. It moves through join and comma lists with NextTable, then on to the FROM
		/// after each later UNION. With the prefix "X." the text "FROM Computer A0" becomes "FROM
		/// X.Computer A0".
		/// </summary>
		private string ReplaceTable(string sSQL, string sTableAdd)
		{
			int iI = sSQL.IndexOf("FROM");
			iI += "FROM".Length;
			while(sSQL[iI] == ' ')
				iI++;
			while (iI > -1)
			{
				int iLast = iI;
				string strDB = sSQL.Substring(iI);
				if (!strDB.StartsWith("MP_BU_Map"))
				{
					sSQL = sSQL.Substring(0,iI) + sTableAdd + sSQL.Substring(iI);
					iI = iI + sTableAdd.Length;
				}
				iI = NextTable(sSQL, iI);
				if (iI == -1)
				{
					iI = sSQL.IndexOf(" UNION ", iLast);
					if (iI > -1)
					{
						iI = sSQL.IndexOf("FROM", iI);
						iI += "FROM".Length;
						while(sSQL[iI] == ' ')
							iI++;
					}
				}
			}
			return sSQL;
		}
		/// <summary>
		/// In multi-core mode, builds one query per known core with that core's connection string.
		/// Tables are prefixed through ReplaceTable unless the core is the same server and database
		/// as LDMS, which uses the SQL unchanged. The parts are joined with UNION after cutting
		/// ORDER BY from the text gathered so far, so only the last part's ORDER BY remains, and
		/// "(nolock)" is removed. Unknown core names are skipped.
		/// </summary>
		private string BuildSQL(string sWhere, string[] aSort, string[] aGroup, string[,] aFields, int iNum)
		{
            if (m_sMultiCore != null && m_sMultiCore.Length > 0)
            {
                DorteRen.Database.SingleDatabase tempDB = new DorteRen.Database.SingleDatabase(m_ConString);
                DorteRen.ERP.MultiCoreDB oMultiCore = new DorteRen.ERP.MultiCoreDB(ref tempDB);

                string strRV = "";
                string[] aCore = m_sMultiCore.Split(",".ToCharArray());
                if (aCore != null)
                {
                    for (int i = 0; i < aCore.Length; i++)
                    {
                        DorteRen.ERP.MultiCoreEntry oCore = oMultiCore.GetMultiCoreEntry(aCore[i]);
                        if (oCore != null)
                        {
                            string strTemp = BuildSQL(sWhere, aSort, aGroup, aFields, iNum, oCore.ConnectionString);
                            if (strTemp != null && strTemp.Length > 0)
                            {
                                if (oCore.Server.ToUpper() == DorteRen.Database.LDMS.Server.ToUpper() &&
                                    oCore.Database.ToUpper() == DorteRen.Database.LDMS.DB.ToUpper())
                                {
                                }
                                else
                                    strTemp = ReplaceTable(strTemp, oCore.AddDBInfo);

                                if (strRV.Length > 0)
                                {
                                    if (strRV.IndexOf(" ORDER BY ") > -1)
                                        strRV = strRV.Substring(0, strRV.IndexOf(" ORDER BY "));
                                    strRV = strRV + " UNION " + strTemp;
                                }
                                else
                                    strRV = strTemp;
                            }
                        }
                        if (strRV != null)
                            strRV = strRV.Replace("(nolock)", "");
                    }
                }
                return strRV;
            }
            else
                return BuildSQL(sWhere, aSort, aGroup, aFields, iNum, null);        
        }

        /// <summary>
        /// Gets the base SQL from a wrapper: the shared one, or for a given core a new one set up
        /// from the definition. It then applies the text edits, the field modifiers and the extra
        /// fragments.
        /// </summary>
        private string BuildSQL(string sWhere, string[] aSort, string[] aGroup, string[,] aFields, int iNum, string sConString)
		{
			string s = "";
			SolneNix.QuabeRex.DalWrapper newDal = null;
			if (sConString == null)
				newDal = idal;
			else
			{
				newDal = new SolneNix.QuabeRex.DalWrapper();
				LoadDal(ref newDal, sConString);
                newDal.NoDAL = xmlFile[0].NoDAL;
                if (newDal.NoDAL)
                    newDal.Masks = xmlFile[0].FieldTypes;
            }
			s = newDal.GetERPSQL(m_ConString, sWhere, aSort, aGroup, aFields, iNum);
			// Get rid of non computer issues!
			s = s.Replace("AND A0.Computer_Idn <= 1","");

			s = s.Trim();
			// Rewrites this one generated statement shape so that Publisher, SuiteName and Version
			// come from A1 in both the select list and the ORDER BY.
			if (s.StartsWith("SELECT DISTINCT A1.Publisher, A2.SuiteName, A2.Version, A0.DeviceName  FROM Computer A0 "))
			{
				s = s.Replace("SELECT DISTINCT A1.Publisher, A2.SuiteName, A2.Version, A0.DeviceName  FROM Computer A0 ",
					"SELECT DISTINCT A1.Publisher, A1.SuiteName, A1.Version, A0.DeviceName  FROM Computer A0 ");
				s = s.Replace("ORDER BY  A2.Publisher , A2.SuiteName , A2.Version",
					"ORDER BY  A1.Publisher , A1.SuiteName , A1.Version");
			}
            // All ColumnRepl objects are set up against the text as it is before any replacement;
            // null and empty modifiers leave their slot null.
            SolneNix.Web.ColumnRepl[] aRepl = new SolneNix.Web.ColumnRepl[m_aFieldMod.Length];
			for(int i = 0;i < m_aFieldMod.Length;i++)
			{
                if (m_aFieldMod[i] == null)
                {
                }
                else
                {
                    if (m_aFieldMod[i].Length == 0)
                        continue;
                    aRepl[i] = new SolneNix.Web.ColumnRepl();
                    aRepl[i].SetValues(i, m_aFieldMod[i], s);
                }
			}
          
			for(int i = m_aFieldMod.Length-1; i >= 0;i--)
			{
                if (aRepl[i] != null)
                {
                    s = aRepl[i].ReplaceOrderBy(s);
                }
			}
			for(int i = m_aFieldMod.Length-1; i >= 0;i--)
			{
                if (aRepl[i] != null)
                {
                    s = aRepl[i].ReplaceSelect(s);
                }
			}

			// Newlines are removed, so each CRLF-separated line becomes one segment after the
			// split on CR. Segment i of each fragment goes into copy i of the statement. The FROM,
			// WHERE and ORDER BY fragments need at least as many segments as SELECT.
			m_sSelectAdd = m_sSelectAdd.Replace("\n", "");
			m_sFromAdd = m_sFromAdd.Replace("\n", "");
			m_sWhereAdd = m_sWhereAdd.Replace("\n", "");
			m_sOrderbyAdd = m_sOrderbyAdd.Replace("\n", "");


			string[] aSel = m_sSelectAdd.Split("\r".ToCharArray());
			string[] aFrom = m_sFromAdd.Split("\r".ToCharArray());
			string[] aWhere = m_sWhereAdd.Split("\r".ToCharArray());
			string[] aOrderBy = m_sOrderbyAdd.Split("\r".ToCharArray());

			string[] strArray = new string[aSel.Length];
			for (int i = 0;i < aSel.Length;i ++)
			{
				strArray[i] = s;
				if (!DisplayGraph()) 
				{
					if (aSel[i].Length > 0)
					{
						// The fragment and a comma take the place of the keyword text.
						// String.Replace changes every occurrence in the statement.
						if (strArray[i].IndexOf("SELECT DISTINCT ")>-1)
							strArray[i] = strArray[i].Replace("SELECT DISTINCT ", aSel[i]+ ", ");
						else if (strArray[i].IndexOf("SELECT ")>-1)
							strArray[i] = strArray[i].Replace("SELECT ", aSel[i]+ ", ");
					}
				}
				// The extra tables are put before the generated ones and joined with a comma.
				if (aFrom[i].Length > 0)
					strArray[i] = strArray[i].Replace(" FROM ", " " + aFrom[i] + ", ");
				if (aWhere[i].Length > 0)
				{
					// For example, a fragment using "T." with TableName Computer, found as A0 in
					// the SQL, becomes "A0.".
					if (m_sTableAlias.Length > 0)
					{
						string sAlias = FindAlias(s, m_sTableName);
						aWhere[i] = aWhere[i].Replace(m_sTableAlias + ".", sAlias + ".");
					}
					if (m_sTableAlias2.Length > 0)
					{
						string sAlias = FindAlias(s, m_sTableName2);
						aWhere[i] = aWhere[i].Replace(m_sTableAlias2 + ".", sAlias + ".");
					}
					// The extra condition goes before the generated ones, joined with AND. Without
					// a WHERE it goes before ORDER BY or at the end.
					if (strArray[i].IndexOf(" WHERE ") > -1)
						strArray[i] = strArray[i].Replace(" WHERE ", " " + aWhere[i] + " AND ");
					else if (strArray[i].IndexOf(" ORDER BY ") > -1)
						strArray[i] = strArray[i].Replace(" ORDER BY ", aWhere[i] + " ORDER BY ");
					else
						strArray[i] += " " + aWhere[i];
				}
				if (!DisplayGraph()) 
				{
					// In graph mode the extra select columns and sort keys are left out, so the
					// summary queries keep their shape.
					if (aOrderBy[i].Length > 0)
					{
						if (strArray[i].IndexOf(" ORDER BY ") > 0)
							strArray[i] = strArray[i].Replace(" ORDER BY ", " " + aOrderBy[i] + ", ");
						else
							strArray[i] += " " + aOrderBy[i];

						// Only the last segment's ORDER BY items count; "X.a, X.b" adds 2 to
						// m_iSortCols.
						if (i == aSel.Length - 1)
						{
							string[] sort =	SolneNix.Utility.Strings.Split(aOrderBy[i], ",");
							m_iSortCols += sort.Length;
						}
					}
				}

			}
			// Several copies are each cut before ORDER BY, wrapped in parentheses and joined with
			// UNION, and the last copy's ORDER BY clause is appended. Each copy must contain ORDER
			// BY for the cut to work.
			if (strArray.Length > 1)
			{
				// If we have multiple selects, we need to work on the order by
				string sOrder = "";
				s = "";
				for (int i = 0;i < strArray.Length;i++)
				{
					if (i == strArray.Length -1)
						sOrder = strArray[i].Substring(strArray[i].IndexOf("ORDER BY"));
					strArray[i] = strArray[i].Substring(0, strArray[i].IndexOf("ORDER BY") - 1);
					s = s + "(" + strArray[i] + ")";
					if (i < strArray.Length -1)
						s += " UNION ";					
				}
				s = s + " " + sOrder;
			}
			else
				s = strArray[0];

			return s;
		}

        // Hidden info for post operations
		private string BuildPostVals()
		{
			// Hidden inputs carrying the current report parameters, HTML-encoded, plus the page
			// URL, URL-encoded. They fill the Postdata literal and are posted by the schedule and
			// save forms.
			return "<input type=hidden name=cr "
				+ "value=\"" + HttpUtility.HtmlEncode(cr.Text) + "\">"
				+ "<input type=hidden name=filename "
				+ "value=\"" + HttpUtility.HtmlEncode(filename.Text) + "\">"
				+ "<input type=hidden name=outputType "
				+ "value=\"" + HttpUtility.HtmlEncode(outputType.Text) + "\">"
				+ "<input type=hidden name=outputFormat "
				+ "value=\"" + HttpUtility.HtmlEncode(outputFormat.Text) + "\">"
				+ "<input type=hidden name=Emails "
				+ "value=\"" + HttpUtility.HtmlEncode(Emails.Text) + "\">"
				+ "<input type=hidden name=EmailFile "
				+ "value=\"" + HttpUtility.HtmlEncode(EmailFile.Text) + "\">"
				+ "<input type=hidden name=ShowAll "
				+ "value=\"" + HttpUtility.HtmlEncode(ShowAll.Text) + "\">"
				+ "<input type=hidden name=ReportNum "
				+ "value=\"" + HttpUtility.HtmlEncode(ReportNum.Text) + "\">"
				+ "<input type=hidden name=SELECT "
				+ "value=\"" + HttpUtility.HtmlEncode(SELECT.Text) + "\">"
				+ "<input type=hidden name=FROM "
				+ "value=\"" + HttpUtility.HtmlEncode(FROM.Text) + "\">"
				+ "<input type=hidden name=WHERE "
				+ "value=\"" + HttpUtility.HtmlEncode(WHERE.Text) + "\">"
				+ "<input type=hidden name=ORDERBY "
				+ "value=\"" + HttpUtility.HtmlEncode(ORDERBY.Text) + "\">"
				+ "<input type=hidden name=HEADERS "
				+ "value=\"" + HttpUtility.HtmlEncode(HEADERS.Text) + "\">"
				+ "<input type=hidden name=TableAlias "
				+ "value=\"" + HttpUtility.HtmlEncode(TableAlias.Text) + "\">"
				+ "<input type=hidden name=TableName "
				+ "value=\"" + HttpUtility.HtmlEncode(TableName.Text) + "\">"
                + "<input type=hidden name=URL "
                + "value=\"" + HttpUtility.UrlEncode(((System.Web.UI.Page)this.Page).Request.Url.AbsoluteUri) + "\">"
				+ "<input type=hidden name=Query "
				+ "value=\"" + HttpUtility.HtmlEncode(Query.Text) + "\">"
				+ "<input type=hidden name=ReportType "
				+ "value=\"" + HttpUtility.HtmlEncode(ReportType.Text) + "\">";
		}
		/// <summary>
		/// Writes a self-submitting form that posts Operation=Schedule and the hidden parameters to
		/// the schedule page in a new window, then ends the response.
		/// </summary>
		private void ScheduleMe_Click(object sender, EventArgs e)
		{
			// Update the schedule report page and 
			string sURL = "MP_Report_Schedule.aspx";
            Response.Write("<HTML><BODY>"
				+ "<form name=xfer id=xfer method=post action="
				+ sURL + " target=\"_blank\">"
				+ "<input type=hidden name=Operation "
				+ "value=" +  "\"Schedule\""
				+ ">"
				+ BuildPostVals()
				+ "</form>"
				+ "<script>xfer.submit();</script>"
				+ "</BODY></HTML>"
                );
			Response.End();
		}

		/// <summary>
		/// Same as ScheduleMe_Click, but it posts Operation=Save.
		/// </summary>
		private void SaveMe_Click(object sender, EventArgs e)
		{
			// Update the schedule report page and 
			string sURL = "MP_Report_Schedule.aspx";
            Response.Write("<HTML><BODY>"
				+ "<form name=xfer id=xfer method=post action="
				+ sURL + " target=\"_blank\">"
				+ "<input type=hidden name=Operation "
				+ "value=" +  "\"Save\""
				+ ">"
				+ BuildPostVals()
				+ "</form>"
				+ "<script>xfer.submit();</script>"
				+ "</BODY></HTML>"
                );
			Response.End();
		
		}

		/// <summary>
		/// Posts the report title and the computer list to the group page. Unlike the other two
		/// handlers it does not end the response, so the normal page output follows the form.
		/// </summary>
		private void CreateGroup_Click(object sender, System.EventArgs e)
		{
			// Pass the computer info to the group page
			string sURL = "CreateGroup.aspx";

            Response.Write("<HTML><BODY>"
				+ "<form name=xfer id=xfer method=post action="
				+ sURL + " target=\"_blank\">"
				+ "\t<input type=hidden name=ReportName "
				+ "value=\"" + m_sReportTitle + "\">"
				+ "\t<input type=hidden name=Computers "
				+ "value=\"" + Computers.Text + "\">"
				+ "</form>"
				+ "<script>xfer.submit();</script>"
				+ "</BODY></HTML>"
                );
		}


		/// <summary>
		/// Decodes twice, so a doubly encoded value comes back plain: "%2520" becomes "%20", then a
		/// space.
		/// </summary>
		private string DecodeValue(string encodedValue)
		{
			string decodedValue = Server.UrlDecode(encodedValue);
			decodedValue = Server.UrlDecode(decodedValue);
			return decodedValue;
		}

		/// <summary>
		/// Parameters come from one of three sources: a saved report when RunReport is a positive
		/// id, the request on the first load, or the posted-back text boxes, which the end of this
		/// method fills for the next round. It then requires cr, loads the definition, sets up the
		/// query state and fills the output settings.
		/// </summary>
		private void LoadSessionState()
		{
			string scr="";
			string sscheduled = "";
			string soutputFormat = "";
			string soutputType = "";
			string sQuery = "";
			string semailfile = "";
			string sshowall = "";
			string sreportnum = "";
			string sincreportnum = "";
            string sHeaders = "";

            // A new definition object is created on every request and loaded below.
            xmlFile = new VistaXMLReport();

            m_ConString = (string)Session["connectString"];
			if (m_ConString == null || m_ConString.Length == 0)
			{
				m_ConString = SolneNix.QuabeRex.QuabeRex.GetReadonlyConString;
				// The fallback connection string is stored in the session for later requests.
				Session["connectString"] = m_ConString;
			}

			string sReport = "";
			int iReport = -1;

			sReport = SolneNix.Utility.Web.GetDataFromPage(this,"RunReport");
			try
			{
				iReport = Convert.ToInt32(sReport);
			}
			catch
			{
				iReport = -1;
			}

			if (iReport > 0)
			{
                DorteRen.Database.ReportListDatabase oDB = null;

                oDB = new DorteRen.Database.ReportListDatabase(m_ConString);

                DorteRen.Database.ReportItem item = oDB.GetReport(iReport);
				if (item != null)
				{
					// Saved values are decoded twice, and the file name has its directory part
					// removed.
					if (item.URL.Length > 0)
					{
						sscheduled = DecodeValue(item.Items["Scheduled"]);
						m_sDetail = DecodeValue(item.Items["Detail"]);
						scr = DecodeValue(item.Items["cr"]);
						sQuery = DecodeValue(item.Items["Query"]);
						StartDate.Text = DecodeValue(item.Items["StartDate"]);
						EndDate.Text = DecodeValue(item.Items["EndDate"]);
						m_sSaveFileName = System.IO.Path.GetFileName(item.Items["filename"]);
                        
                        soutputType = DecodeValue(item.Items["outputType"]);
						m_sEmails = DecodeValue(item.Items["Emails"]);
						semailfile = DecodeValue(item.Items["EmailFile"]);
						sshowall = DecodeValue(item.Items["ShowAll"]);
						sreportnum = DecodeValue(item.Items["ReportNum"]);
						sincreportnum = DecodeValue(item.Items["IncReportNum"]);
                        m_sSelectAdd = DecodeValue(item.Items["SELECT"]);
                        m_sFromAdd = DecodeValue(item.Items["FROM"]);
                        m_sWhereAdd = DecodeValue(item.Items["WHERE"]);
                        m_sOrderbyAdd = DecodeValue(item.Items["ORDERBY"]);
                        sHeaders = DecodeValue(item.Items["HEADERS"]);
						m_sTableAlias = DecodeValue(item.Items["TableAlias"]);
						m_sTableName = DecodeValue(item.Items["TableName"]);
						m_sTableAlias2 = DecodeValue(item.Items["TableAlias2"]);
						m_sTableName2 = DecodeValue(item.Items["TableName2"]);
						ReportType.Text = DecodeValue(item.Items["ReportType"]);
					}
					else
					{
						Response.Write("The URL is missing from the database.\r\n");
					}

				}
			}
			else
			{
				// Scheduled, CoreServers, Detail and Query come from the request on every request,
				// including postbacks.
				sscheduled = SolneNix.Utility.Web.GetDataFromPage(this,"Scheduled");
				m_sMultiCore = SolneNix.Utility.Web.GetDataFromPage(this,"CoreServers");
				m_sDetail = SolneNix.Utility.Web.GetDataFromPage(this,"Detail");
				sQuery = SolneNix.Utility.Web.GetDataFromPage(this,"Query");
				if (!IsPostBack)
				{
					scr = SolneNix.Utility.Web.GetDataFromPage(this,"cr");
					StartDate.Text = SolneNix.Utility.Web.GetDataFromPage(this,"StartDate");
					EndDate.Text = SolneNix.Utility.Web.GetDataFromPage(this,"EndDate");
					m_sEmails = SolneNix.Utility.Web.GetDataFromPage(this,"Emails");
					semailfile = SolneNix.Utility.Web.GetDataFromPage(this,"EmailFile");
					sshowall = SolneNix.Utility.Web.GetDataFromPage(this,"ShowAll");
					sreportnum = SolneNix.Utility.Web.GetDataFromPage(this,"ReportNum");
					sincreportnum = SolneNix.Utility.Web.GetDataFromPage(this,"IncReportNum");
                    m_sSelectAdd = SolneNix.Utility.Web.GetDataFromPage(this, "SELECT");
                    m_sFromAdd = SolneNix.Utility.Web.GetDataFromPage(this, "FROM");
                    m_sWhereAdd = SolneNix.Utility.Web.GetDataFromPage(this, "WHERE");
                    m_sOrderbyAdd = SolneNix.Utility.Web.GetDataFromPage(this, "ORDERBY");
                    sHeaders = SolneNix.Utility.Web.GetDataFromPage(this, "HEADERS");
					m_sTableAlias = SolneNix.Utility.Web.GetDataFromPage(this,"TableAlias");
					m_sTableName = SolneNix.Utility.Web.GetDataFromPage(this,"TableName");
					m_sTableAlias2 = SolneNix.Utility.Web.GetDataFromPage(this,"TableAlias2");
					m_sTableName2 = SolneNix.Utility.Web.GetDataFromPage(this,"TableName2");
                    ReportType.Text = SolneNix.Utility.Web.GetDataFromPage(this, "ReportType");
					soutputType = SolneNix.Utility.Web.GetDataFromPage(this,"OutputType");
					soutputFormat = SolneNix.Utility.Web.GetDataFromPage(this,"OutputFormat");
					m_sSaveFileName = System.IO.Path.GetFileName(SolneNix.Utility.Web.GetDataFromPage(this,"FileName"));
				}
				else
				{
					m_sEmails = Emails.Text;
					semailfile = EmailFile.Text;
					sshowall = ShowAll.Text;
					sreportnum = ReportNum.Text;
					sincreportnum = IncReportNum.Text;
					m_sSelectAdd = SELECT.Text;
					m_sFromAdd = FROM.Text;
					m_sWhereAdd = WHERE.Text;
					m_sOrderbyAdd = ORDERBY.Text;
					sHeaders = HEADERS.Text;
					m_sTableAlias = TableAlias.Text;
					m_sTableName = TableName.Text;
					m_sTableAlias2 = TableAlias2.Text;
					m_sTableName2 = TableName2.Text;
					scr = cr.Text;
					soutputType = outputType.Text;
					soutputFormat = outputFormat.Text;
				}
			}
			m_sCR = scr;
			cr.Text = scr;

            // oDB must be connected here, because GetCulture, LoadQueryValues and BuildData all
            // depend on it.
            oDB = new DorteRen.Database.SingleDatabase(m_ConString);
            oDB.Connect();
            
            string s3 = (string)Session["GraphType"];

			m_GraphType = s3;

			// Maps the session GraphType to the graph settings: "2" gives type 2 with 3D on, "4"
			// gives type 2 flat, "3" gives type 3, and anything else, including null, clears the
			// type.
			switch (s3)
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


			// The exception is caught in Page_Load and written to the page.
			if (scr.Length == 0)
			{
				throw (new System.ArgumentException("The cr value must be set"));
			}
			try
			{
				int iReport2;
				try
				{
                    // cr is either a stored report id or text starting with one; "17,abc" gives
                    // 17, and anything else gives -1.
                    iReport2 = Convert.ToInt32(scr);
				}
				catch
				{
					if (scr.IndexOf(",") > -1)
					{
						string temp = scr.Substring(0, scr.IndexOf(","));
						iReport2 = Convert.ToInt32(temp);
					}
					else
						iReport2 = -1;
				}
                // Loads the definition from the stored report text. Any failure, including id -1,
                // falls back to cr as a file path relative to the page, with .xml appended when
                // missing, so "vista" loads vista.xml.
                var oRSDB = new DorteRen.Database.ReportSDatabase(m_ConString);
                DorteRen.Database.ReportSItem oRSItem = oRSDB.GetReport(iReport2);
                System.Xml.XmlDocument oDoc = new System.Xml.XmlDocument();
                oDoc.LoadXml(oRSItem.ReportText);
                System.Xml.XmlNodeReader reader = new System.Xml.XmlNodeReader(oDoc.DocumentElement);
                xmlFile.Load(reader);

            }
			catch
			{
				if (! scr.ToUpper().EndsWith(".XML"))
					scr += ".xml";
                string sPath = Server.MapPath(scr);
                xmlFile.Load(sPath);
			}

            // Only "GRID", in any case, selects grid format; anything else means totals.
            switch (soutputFormat.ToUpper())
			{
				case "GRID":
					sReport = "GRID";
					m_eOutputFormat = OUTPUT_FORMAT.GRID;
					break;
				default:
					sReport = "TOTALS";
					m_eOutputFormat = OUTPUT_FORMAT.TOTALS;
					break;
			}

			outputFormat.Text = sReport;
			sReport = "";

			// Detail mode replaces the fields, filter and sort with those of the matching query;
			// an unmatched value loads nothing. Without a detail or a query number, the definition
			// supplies the filter, sort, headers, grouping and field modifiers.
			if (m_sDetail.Length > 0)
			{
				switch(m_sDetail) 
				{
					case "Good":
                        LoadQueryValues(((VistaReport)xmlFile[0]).GoodQuery);
						break;
					case "Replace":
                        LoadQueryValues(((VistaReport)xmlFile[0]).BadQuery);
						break;
					case "Upgrade":
                        LoadQueryValues(((VistaReport)xmlFile[0]).UpgradeQuery);
						break;
				}
				m_sSubReportTitle = xmlFile[0].SubTitle + m_sDetail;
			}
			else if (Query.Text.Length > 0)
			{
				sQuery = Query.Text;
			}
			else
			{
                m_sSubReportTitle = xmlFile[0].SubTitle;
				m_sWhere = xmlFile[0].Where;
                m_aSort = xmlFile[0].Sort;
                m_aHeaders = xmlFile[0].ColumnHdr;
                m_aGroup = xmlFile[0].Group;
                m_aFieldMod = xmlFile[0].FieldMod;
			}

            // With NoDAL set, the wrapper uses the definition's field types as masks.
            idal.NoDAL = xmlFile[0].NoDAL;
            if (idal.NoDAL)
                idal.Masks = xmlFile[0].FieldTypes;
            
            if (sReport.Length > 0)
			{
				try
				{
                    m_sSubReportTitle = xmlFile[0].SubTitle;
                 
					int iQ = Convert.ToInt32(sReport);
					SolneNix.QuabeRex.Query oQuery = new SolneNix.QuabeRex.Query(m_ConString,iQ);
				
					m_sWhere = oQuery.Where;


                    DorteRen.Database.QueryFields2[] qfs = oDB.GetQueryFields(iQ);
					if (qfs != null)
					{
						m_aFields = new string[qfs.Length,2];
						for (int i = 0;i < qfs.Length;i ++)
						{
							m_aFields[i,0] = qfs[i].BNF;
							m_aFields[i,1] = qfs[i].Qualifier;

						}
					}
					m_aSort = oQuery.Sort;
					m_aHeaders = oQuery.Headers;
					m_aGroup = oQuery.Group;
					Query.Text = iQ.ToString();
				}
				catch
				{
				}
			}


            // These defaults keep the arrays non-null for BuildSQL and GetMasks. With no sort,
            // m_aSort holds one empty entry and m_iSortCols is 0.
            if (m_aHeaders == null)
                m_aHeaders = new System.Collections.Generic.List<ColumnElement>();
            if (m_aFields == null)
			{
				m_aFields = new string[1,2];
				m_aFields[0,0] = "";
				m_aFields[0,1] = "";
            }
            if (m_aFieldMod == null)
                m_aFieldMod = new string[]{""};
            if(m_aGroup == null)
                m_aGroup = new string[]{""};
			if (m_aSort == null)
			{
				m_aSort = new string[] {""};
                m_iSortCols= 0;
			}
			else
                m_iSortCols = m_aSort.GetLength(0);

			m_sReportTitle = xmlFile[0].ReportTitle;
            m_sSubReportTitle = xmlFile[0].SubTitle;
            // The subtitle falls back to the report title when it is empty.
            if (m_sSubReportTitle.Length == 0)
                m_sSubReportTitle = m_sReportTitle;
            // The group button appears only when the first field is Computer.ID, ignoring quotes
            // and case.
            if (m_aFields[0, 0].Replace("\"","").ToUpper() == "Computer.ID".ToUpper())
                CreateGroup.Visible = true;

			filename.Text = m_sSaveFileName;


			// Only the default case sets sReport, so the box holds "HTML" for HTML output and an
			// empty string for CSV, XML and Excel; a postback reads an empty value back as HTML.
			switch (soutputType.ToUpper())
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
				default:
					sReport = "HTML";
					m_eOutputType = OUTPUT_TYPE.HTML;
					break;
			}

			outputType.Text = sReport;

			Emails.Text = m_sEmails;
			EmailFile.Text = semailfile;

            // A definition without display totals forces ShowAll to YES, so every row is kept.
            if (!xmlFile[0].DisplayTotals)
                sshowall = "YES";
			ShowAll.Text = sshowall;
			if (sshowall.ToUpper() == "YES")
				m_bShowComputers = true;
			else
				m_bShowComputers = false;
			ReportNum.Text = sreportnum;
			// A missing or unparsable report number gives 1; IncReportNum below gives -1.
			if (sreportnum.Length == 0) m_iReportNum = 1;
			else
			{
				try
				{
					m_iReportNum = Convert.ToInt32(sreportnum);
				}
				catch
				{
					m_iReportNum = 1;
				}
			}

			IncReportNum.Text = sincreportnum;
			if (sincreportnum.Length == 0) m_iIncExcReport = -1;
			else
			{
				try
				{
					m_iIncExcReport = Convert.ToInt32(sincreportnum);
				}
				catch
				{
					m_iIncExcReport = -1;
				}
			}
		
			SELECT.Text = m_sSelectAdd;
			FROM.Text = m_sFromAdd;
			WHERE.Text = m_sWhereAdd;
			ORDERBY.Text = m_sOrderbyAdd;
			HEADERS.Text = sHeaders;
            // HEADERS lines separated by CRLF become the added leading columns.
            m_aHeadersAdd = Strings.Split(sHeaders, "\r\n");
			TableAlias.Text = m_sTableAlias;
			TableName.Text = m_sTableName;
			TableAlias2.Text = m_sTableAlias2;
			TableName2.Text = m_sTableName2;

			if (sscheduled.ToUpper() == "YES")
				m_bScheduled = true;
			else
				m_bScheduled = false;

			// Built last, so the hidden fields carry the values settled above.
			Postdata.Text = BuildPostVals();
        }
        #endregion

        /// <summary>
        /// Attaches the three button handlers and Page_Load.
        /// </summary>
        private void InitializeComponent()
        {    
            this.CreateGroup.Click += new System.EventHandler(this.CreateGroup_Click);
            this.ScheduleMe.Click += new System.EventHandler(this.ScheduleMe_Click);
            this.SaveMe.Click += new System.EventHandler(this.SaveMe_Click);
            this.Load += new System.EventHandler(this.Page_Load);

        }
	}
}
