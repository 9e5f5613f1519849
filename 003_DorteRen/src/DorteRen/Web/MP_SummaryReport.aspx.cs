/*
 * Renders a summary of one computer for one stored report. Page_Load reads the computer idn and
 * the report number cr from the request, loads the report XML into xmlFile, and fills the title,
 * device name and date. BuildReport then walks each section. BuildSection makes one table per
 * section. BuildRows splits the section's fields into runs at one-to-many boundaries. GetRows
 * queries each run and turns the result into label/value table rows. The shared fields m_db,
 * m_ComputerIdn and m_Report must be set before GetRows runs, and any failure is shown through
 * SetErrorText instead of a report.
 */
using System;
using SolneNix.QuabeRex;
using SolneNix.Utility;
using System.Web.UI.WebControls;
using System.Xml;
using System.Collections;
using System.Data;
using DorteRen.Database;
using System.Diagnostics;

namespace DorteRen.Web
{
	/// <summary>
	/// Summary description for MP_SummaryReport.
	/// </summary>
	public class MP_SummaryReport : System.Web.UI.Page
	{
        #region UI
        protected Label ReportTitle;
        protected Literal ReportDate;
        protected PlaceHolder DataArea;
        protected Literal DeviceName;
        protected Literal ShowError;
        #endregion

        #region Data

        /// <summary>
        /// Used for language loading, SQL and mask generation, and number formatting; GetRows and
        /// FormatValue both depend on it.
        /// </summary>
        DalWrapper idal = new DalWrapper();
        /// <summary>
        /// Read-only connection string shared by idal calls and the ReportSDatabase created in
        /// Page_Load.
        /// </summary>
        private string m_Constring = QuabeRex.GetReadonlyConString;
        private SolneNix.Utility.XMLReport xmlFile = null;
        private ReportSDatabase m_db = null;
        /// <summary>
        /// Holds QuabeRex.NOT_EXIST until Page_Load parses idn; GetRows adds it to every query so
        /// results are limited to this computer.
        /// </summary>
        private Int32 m_ComputerIdn = QuabeRex.NOT_EXIST;
        /// <summary>
        /// Section currently being built; BuildRows sets it so that GetRows reads the NoDAL flag,
        /// SQL and field types of the same section.
        /// </summary>
        private Report m_Report = null;

        #endregion

        #region PageLoad

        private void Page_Load(object sender, System.EventArgs e)
        {
            // Starts with the error literal hidden; each early return below replaces this with a
            // message and skips the report.
            SetErrorText("");
            try
            {
                //grab computer IDN
                String sComp = SolneNix.Utility.Web.GetDataFromPage(Page, "idn");
                // A missing or empty idn stops the page before any database work.
                if (sComp == null || sComp.Length == 0)
                {
                    SetErrorText("idn is not set in the query string.");
                    return;
                }
                else
                {
                    try
                    {
                        // Convert.ToInt32 throws on text such as "abc" or on a value past Int32,
                        // such as "3000000000"; the catch turns that into a message.
                        m_ComputerIdn = Convert.ToInt32(sComp);
                    }
                    catch (Exception ex)
                    {
                        SetErrorText("idn cannot be converted to a number.  " + ex.Message);
                        return;
                    }
                }

                //grab whether this is a scheduled report or not
                String sScheduled = SolneNix.Utility.Web.GetDataFromPage(Page, "Scheduled");

                // Loads "ENU" into idal before any of its SQL, mask or formatting calls below.
                idal.LoadLanguage(m_Constring, "ENU");

                //load xml report class
                xmlFile = new SolneNix.Utility.XMLReport();

                // get report idn
                String sCR = SolneNix.Utility.Web.GetDataFromPage(Page, "cr");
                if (sCR == null || sCR.Length == 0)
                {
                    SetErrorText("cr is not set in the query string.");
                    return;
                }
                Int32 nCR = 0;
                try
                {
                    nCR = Convert.ToInt32(sCR);
                }
                catch (Exception ex)
                {
                    SetErrorText("cr cannot be converted to a number.  " + ex.Message);
                    return;
                }

                // get xml
                m_db = new ReportSDatabase(m_Constring);
                // A null item means no stored report has this number.
                ReportSItem item = m_db.GetReport(nCR);
                if (item == null)
                {
                    SetErrorText("Report " + nCR.ToString() + " does not exist in the database.");
                    return;
                }
                XmlDocument xmlD = new XmlDocument();
                // Malformed report text makes LoadXml throw, which lands in the outer catch.
                xmlD.LoadXml(item.ReportText);
                XmlNodeReader r = new XmlNodeReader(xmlD.DocumentElement);
                xmlFile.Load(r);

                //  set UI information
                ReportTitle.Text = xmlFile.Name;
                // Only the device name is HTML-encoded here; the name comes from the database
                // lookup for m_ComputerIdn.
                DeviceName.Text = System.Web.HttpUtility.HtmlEncode(m_db.GetComputerDeviceNameByIdn(m_ComputerIdn));
                ReportDate.Text = DateTime.Now.ToString();

                // build report
                BuildReport();
            }
            catch ( Exception ex )
            {
                // Any exception not handled above ends the page with its message and stack trace
                // in the error literal.
                SetErrorText("Error occurred: " + ex.Message + "<BR><BR>" + ex.StackTrace);
            }
        }
        #endregion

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
            this.Load += new System.EventHandler(this.Page_Load);
        }
        #endregion

        #region SetErrorText
        /// <summary>
        /// An empty string hides the literal and any other text shows it, so SetErrorText("") is
        /// the way to clear it.
        /// </summary>
        private void SetErrorText(String sText)
        {
            ShowError.Text = sText;

            if (ShowError.Text.Length == 0)
                ShowError.Visible = false;
            else ShowError.Visible = true;
        }
        #endregion

        #region BuildReport

        /// <summary>
        /// Adds one table per section, in the order the XMLReport indexes them.
        /// </summary>
        private void BuildReport()
        {
            for (int i = 0; i < xmlFile.Count; i++)
            {
                BuildSection(xmlFile[i]);
            }
        }

        /// <summary>
        /// The title cell spans three columns because one-to-many rows from GetRows have three
        /// cells, while plain rows have two.
        /// </summary>
        private void BuildSection(SolneNix.Utility.Report rep)
        {
            //  Add Section Title
            Table t = new Table();
            TableRow r = new TableRow();
            TableCell c = new TableCell();
            c.Width = Unit.Pixel(700);

            c.Text = rep.ReportTitle;
            c.ColumnSpan = 3;
            c.CssClass = "hilite2";
            r.Cells.Add(c);
            t.Rows.Add(r);

            // Add Data
            TableRow[] trows = BuildRows( rep );
            if ( trows != null )
                t.Rows.AddRange( trows );

            DataArea.Controls.Add(t);
        }

        /// <summary>
        /// Fields are collected in order into columns and headers, and each run is sent to GetRows
        /// when its kind changes. For example, with fields A (plain), B and C (one-to-many, same
        /// parent) and D (plain): A is flushed as plain when B arrives, B and C are flushed as
        /// one-to-many when D arrives, and D is flushed at the end with sParent empty.
        /// </summary>
        private TableRow[] BuildRows( Report rep )
        {
            // Must be set before any GetRows call below, which reads m_Report.
            m_Report = rep;
            // With no fields the method returns null, and BuildSection shows only the title row.
            if (rep.Field == null || rep.Field.Length == 0)
                return null;

            ArrayList columns = new ArrayList();
            ArrayList headers = new ArrayList();
            ArrayList rows = new ArrayList();
            
            string sParent = "";

            for ( int x = 0; x < rep.Field.Length; x++ )
            {
                // A SingleAttribute is built for each field only to read OneToMany and ParentBNF.
                SingleAttribute sAttr = new SingleAttribute(m_db, rep.Field[x].Value);
                if (sAttr.OneToMany == true)
                {
                    // if the rows are already defined and we are starting a new one to many
                    if (sParent == "")
                    {
                        // Parent names are compared in upper case, so a difference in case alone
                        // does not start a new run.
                        sParent = sAttr.ParentBNF.ToUpper();

                        // add the rows for a single to many report
                        if (columns.Count > 0)
                        {
                            // Flushes the plain fields collected before the first one-to-many
                            // field.
                            rows.AddRange(GetRows(columns, headers, rep.Where, false));

                            // re-initialize the arrays
                            columns.Clear();
                            headers.Clear();
                        }
                    }
                    else if (sParent != sAttr.ParentBNF.ToUpper())
                    {
                        //  if we are on a new parent, get those rows and add them to the current set of rows
                        sParent = sAttr.ParentBNF.ToUpper();
                        // A one-to-many field with a different parent ends the current one-to-many
                        // run.
                        rows.AddRange(GetRows(columns, headers, rep.Where, true));

                        //  clear the array for future use
                        columns.Clear();
                        headers.Clear();
                    }
                }
                // if not on a one to many attribute, get the existing rows built and start a new set of rows
                else if (sParent != "")
                {
                    // A plain field after a one-to-many run ends that run and resets sParent, so
                    // the next run is treated as plain.
                    rows.AddRange(GetRows(columns, headers, rep.Where, true));
                    sParent = "";

                    // re-initialize the arrays
                    columns.Clear();
                    headers.Clear();
                }

                // specify one to many attribute
                columns.Add(rep.Field[x]);
                // headers stays parallel to columns; GetRows indexes both by the same position.
                headers.Add(rep.ColumnHdr[x]);
            }

            // add rest of rows
            if ( columns.Count > 0 )
                rows.AddRange( GetRows(columns, headers, rep.Where, sParent.Length > 0) );

            // no rows have been added
            if (rows.Count == 0)
                return null;

            // create TableRow array and add to array list
            TableRow[] TRows = new TableRow[rows.Count];
            // Copies the rows into a typed array because BuildSection adds them with AddRange.
            for (int x = 0; x < rows.Count; x++)
                TRows[x] = (TableRow)rows[x];

            return TRows;
        }

        /// <summary>
        /// Without NoDAL, the command comes from idal with a Computer.ID condition; with NoDAL, the
        /// section's own SQL is edited. The result is then rendered. In one-to-many mode each
        /// result row gives one table row per column after the first. Otherwise only the first
        /// result row is used, with one table row per column.
        /// </summary>
        private ArrayList GetRows( ArrayList aFields, ArrayList aHeaders, String sWhere, bool bOneToMany )
        {
            // In the NoDAL branch this where text is treated as the full SQL statement that is
            // edited below.
            String sCommand = sWhere;
            ArrayList a = new ArrayList();
            if (idal == null)
                return a;

            string[] sFields = ConvertToStringArray(aFields);
            // Stays empty unless the run is one-to-many, in which case only the first field name
            // is passed in it.
            string[] sReports = new String[0];
            if (bOneToMany == true)
                sReports = new string[] { sFields[0] };
            // Appends " AND " so that the computer condition can follow; for example "X = 1"
            // becomes "X = 1 AND Computer.ID = 42".
            if (sWhere != null && sWhere.Length > 0)
                sWhere = sWhere + " AND ";

            // defaults to SQL select
            String[,] aMasks = m_Report.FieldTypes;

            // set select and masks
            if (m_Report.NoDAL == false)
            {
                // With no section where text, sWhere is just "Computer.ID = 42".
                sWhere = sWhere + "Computer.ID = " + m_ComputerIdn.ToString();
                sCommand = idal.GetSQL(m_Constring, sWhere, sReports, new string[0], sFields, 0);
                // Masks from idal replace the section's FieldTypes; FormatValue reads row 0 as the
                // format and row 1 as the type for each column index.
                aMasks = idal.GetMasks(m_Constring, sFields);
                idal.ConClear();
            }
            else
            {
                // The match on " WHERE " is case-sensitive; if it is not found, the command runs
                // unchanged.
                int nPos = sCommand.IndexOf(" WHERE ");
                String sCompIdn = m_ComputerIdn.ToString();

                // see if there is a special attribute to search with
                if ( m_Report.SummaryAttribute!= null && m_Report.SummaryAttribute.Length > 0 )
                {
                    //  find idn for given attribute and computer
                    SingleAttribute sAttr = new SingleAttribute(m_db, m_Report.SummaryAttribute);
                    if ( sAttr != null )
                        sCompIdn = sAttr.GetValue(m_ComputerIdn);
                }

                if (nPos > -1)
                {
                    //  add new search
                    if (m_Report.SummaryReplace == true)
                    {
                        // Every "<REPLACE>" marker in the section SQL is replaced with the
                        // computer value.
                        sCommand = sCommand.Replace("<REPLACE>", sCompIdn);
                    }
                    else
                    {
                        nPos += " WHERE ".Length;
                        // Inserts the condition right after the first " WHERE ", so "… WHERE X=1"
                        // becomes "… WHERE  A0.Computer_Idn = 42 AND X=1".
                        sCommand = sCommand.Substring(0, nPos) + " A0.Computer_Idn = " + sCompIdn + " AND " + sCommand.Substring(nPos);
                    }
                }
            }

            // Get table of values
            DataTable tValue = m_db.Get_TableValues(sCommand);
            // return empty array
            if (tValue == null || tValue.Rows.Count == 0)
                return a;

            // see if we need to add extra rows
            if (m_Report.SummaryReplace == true && tValue.Rows.Count > 1)
                bOneToMany = true;

            // For example, 2 result rows with 3 columns give 2 × 2 = 4 table rows, and each group
            // of two starts with "header0 value0" in its first cell.
            if (bOneToMany == true)
            {
                for (int x = 0; x < tValue.Rows.Count; x++)
                {
                    // The first column's header and formatted value together label the group of
                    // rows built from one result row.
                    string sFirstCol = ((ColumnElement)aHeaders[0]).Name + " " + FormatValue(tValue.Rows[x][0].ToString(), aMasks, 0);
                    for (int y = 1; y < tValue.Columns.Count; y++)
                    {
                        TableRow r = new TableRow();
                        TableCell c = new TableCell();
                        c.CssClass = "maindata";
                        // Only the first row of each group gets the label; the rest keep an empty
                        // first cell so the columns stay aligned.
                        if (y == 1) c.Text = sFirstCol;
                        r.Cells.Add(c);
                        TableCell c2 = new TableCell();
                        c2.Text = ((ColumnElement)aHeaders[y]).Name;
                        c2.CssClass = "maindata";
                        r.Cells.Add(c2);
                        TableCell c3 = new TableCell();
                        c3.Text = FormatValue(tValue.Rows[x][y].ToString(), aMasks, y);
                        c3.CssClass = "maindata";
                        r.Cells.Add(c3);
                        a.Add(r);
                    }
                }
            }
            else
            {
                // add rows to table - no need for columns
                for (int x = 0; x < tValue.Columns.Count; x++)
                {
                    // Only result row 0 is read here; any further rows are ignored.
                    TableRow r = new TableRow();
                    TableCell c = new TableCell();
                    c.Text = ((ColumnElement)aHeaders[x]).Name;
                    c.CssClass = "maindata";
                    r.Cells.Add(c);
                    TableCell c2 = new TableCell();
                    c2.Text = FormatValue(tValue.Rows[0][x].ToString(), aMasks, x);
                    c2.CssClass = "maindata";
                    r.Cells.Add(c2);

                    a.Add(r);
                }
            }
            return a;
        }

        /// <summary>
        /// Each item must be a FieldElement; the cast throws for anything else.
        /// </summary>
        private String[] ConvertToStringArray(ArrayList items)
        {
            string[] sItems = new string[items.Count];
            for (int x = 0; x < items.Count; x++)
                sItems[x] = ((FieldElement)items[x]).Value;
            return sItems;
        }

        /// <summary>
        /// Row 1 of aMasks gives the type and row 0 the format, for column iPos. INT and DATE
        /// values go through idal.FormatInteger. Text that does not parse as Int32 is caught and
        /// returned unchanged, as is any other type.
        /// </summary>
        private String FormatValue(String sVal, String[,] aMasks, Int32 iPos)
        {
            if (sVal == null)
                return null;

            // iPos comes straight from the result table's column index, so aMasks must have at
            // least as many columns as the query returns.
            if (aMasks[1, iPos] == "INT")
            {
                int n = 0;
                try
                {
                    n = Convert.ToInt32(sVal);
                    sVal = idal.FormatInteger(n, "INT", aMasks[0, iPos].Trim()).ToString();
                }
                catch
                {
                }
            }
            else if (aMasks[1, iPos] == "DATE")
            {
                int n = 0;
                try
                {
                    n = Convert.ToInt32(sVal);
                    sVal = idal.FormatInteger(n, "DATE", "").ToString();
                }
                catch
                {
                }
            }
            return sVal;
        }
        #endregion

    }
}
