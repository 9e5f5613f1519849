/*
 * Builds report pages from a query defined in an XML report record and lets the user export or
 * schedule them. Report_Template fills one DataGrid column: a header cell shows the column name,
 * and an item cell gets its text only when it is data-bound, optionally framed with totals,
 * staggered with line breaks, linked to a detail page and marked with a rotating legend icon.
 * MP_QueryDetail2 gathers its parameters from a stored report or from the request and its own text
 * boxes. It loads the report definition and builds the SQL, splicing in extra FROM/WHERE parts as
 * a UNION, then binds the result or saves it as a file and writes a download link.
 * ReportAttrPicker2 fills two checkbox lists with attribute values and turns the ticked items into
 * a WHERE fragment.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace DorteRen.Web
// Implementing ITemplate to perform various functions.
{   public class Report_Template: System.Web.UI.ITemplate
{
    /// <summary>
    /// Column name used as the header text and as the data field read on binding; the same name
    /// plus "Totals" is the column read for the count.
    /// </summary>
    private String m_sColName = "";
    /// <summary>
    /// This template's column position, compared with m_iColAddMax to choose the layout and used to
    /// count leading row fields for line breaks; column 0 alone gets the legend icon.
    /// </summary>
    private int m_iColNum;
    private SolneNix.QuabeRex.DataSetHelper m_DSHelp;

    /// <summary>
    /// Only Header and Item build anything in InstantiateIn; other item types leave the container
    /// empty.
    /// </summary>
    private ListItemType templateType;
    /// <summary>
    /// When true, non-empty item text is framed in a table or span and may get leading breaks and a
    /// total.
    /// </summary>
    private bool m_bAddLines = false;
    /// <summary>
    /// Columns whose index is below this get the blue table layout; it also caps the break-counting
    /// loop.
    /// </summary>
    private int m_iColAddMax;
    /// <summary>
    /// Only DisplayHeaderStuff is read from the report; with no report set, the header gets no
    /// extra break.
    /// </summary>
    private MP_VistaReport m_Run = null;
    /// <summary>
    /// Twelve icon file names, refilled on every binding; the counter x walks through them.
    /// </summary>
    public string[] LegendKey = new string[12];
    public MP_VistaReport Report
    {
        get { return m_Run; }
        set { m_Run = value; }
    }
    private bool m_bAddCounts = true;
    /// <summary>
    /// Report id passed, URL-encoded, as the cr parameter of the detail link.
    /// </summary>
    public string Cr
    {
        get { return m_sCR; }
        set { m_sCR = value; }
    }
    private bool m_bDetail = false;
    /// <summary>
    /// When true, every bound item becomes a link to the detail page.
    /// </summary>
    public bool Detail
    {
        get { return m_bDetail; }
        set { m_bDetail = value; }
    }
    private int m_iDetailCol = 0;
    /// <summary>
    /// Index of the row field whose value is sent as the Detail query parameter.
    /// </summary>
    public int DetailCol
    {
        get { return m_iDetailCol; }
        set { m_iDetailCol = value; }
    }
    public int AddMax
    {
        get { return m_iColAddMax; }
        set { m_iColAddMax = value; }
    }
    public bool AddCounts
    {
        get { return m_bAddCounts; }
        set { m_bAddCounts = value; }
    }

    /// <summary>
    /// Legend index shared by every item of this column, because one template instance serves all
    /// rows; it moves on once per row of column 0 and wraps from 11 back to 0, so twelve rows use
    /// twelve different icons.
    /// </summary>
    private int x;
    private string m_sCR = "";

    /// <summary>
    /// Only stores the settings; Report, Cr, Detail, DetailCol, AddMax and AddCounts are read
    /// later, so set them before the grid instantiates and binds its items.
    /// </summary>
    public Report_Template(ListItemType itemType, String sColName, int iNum, bool bAddLines )
        // Constructor: set the templateType variable.
    {    templateType = itemType;
         m_sColName = sColName;
         m_iColNum = iNum;
         m_bAddLines = bAddLines;
         m_DSHelp = new SolneNix.QuabeRex.DataSetHelper();
         x = 0;
    }

    /// <summary>
    /// The grid calls this once per header and once per item. The header text is known at once,
    /// while an item's value exists only at binding time, so only a handler is attached for items.
    /// </summary>
    public void InstantiateIn(System.Web.UI.Control container)
        // Add the controls of the template to the parent control.
    {
        Literal l = new Literal();

        switch (templateType)
            // Decide which templateType you are instantiating, then define the template.
        {
            case ListItemType.Header:
                //        Header template: just a literal that is an inner-text of the HTML.
                l.Text = m_sColName;
                container.Controls.Add(l);
                // The first literal is already in the container, so appending spaces to its Text
                // still shows them; l then points at a new literal that carries the break.
                if (m_Run != null)
                    if (m_Run.DisplayHeaderStuff)
                    {
                        l.Text = l.Text + "&nbsp;&nbsp;&nbsp;";
                        l = new Literal();
                        l.Text = "<BR>";
                        container.Controls.Add(l);
                    }
                break;
            case ListItemType.Item:
                //        Template for an item: creates another literal control and defines the DataBinding
                //             event handler. Specific handler is where the data is actually put "into" the control.
                l.DataBinding += new System.EventHandler(TemplateControl_DataBinding);
                container.Controls.Add(l);
                break;
        }
    }

    private void TemplateControl_DataBinding(Object sender, EventArgs e)
        // Event handler for binding data to the item template.
        //      Gets the value from the datasource specified and assigns it to the wrapper literal.
    {
        // The same twelve names are written on every bound item, so the table is full before x
        // indexes it.
        LegendKey[0] = "key_green.gif";
        LegendKey[1] = "key_yellow.gif";
        LegendKey[2] = "key_dkred.gif";
        LegendKey[3] = "key_salmon.gif";
        LegendKey[4] = "key_purple.gif";
        LegendKey[5] = "key_blue.gif";
        LegendKey[6] = "key_ltblue.gif";
        LegendKey[7] = "key_ltpruple.gif";
        LegendKey[8] = "key_skyblue.gif";
        LegendKey[9] = "key_ltgreen.gif";
        LegendKey[10] = "key_yellowgreen.gif";
        LegendKey[11] = "key_orange.gif";



        // The sender is the literal made in InstantiateIn, and its naming container is the grid
        // row. The cast below to DataRowView means the grid's data source must be a DataTable or
        // DataView.
        Literal l = (Literal)sender;
        DataGridItem container = (DataGridItem)l.NamingContainer;
        // An empty or null field adds nothing, which leaves Length at 0 and skips all line
        // decoration below.
        l.Text = l.Text + (DataBinder.Eval(container.DataItem, m_sColName))?.ToString();
        DataRow r = ((DataRowView)container.DataItem).Row;
        if (m_bAddLines && l.Text.Length > 0)
        {
            int iTotal = 0;
            try
            {
                // Reads the companion "<name>Totals" column; if it is missing, null or not an int,
                // the exception is swallowed and the total shown is 0.
                iTotal = (int)r[m_sColName + "Totals"];
            }
            catch { ;}

            // Example with AddMax 3: columns 0, 1 and 2 get the blue table with an optional total
            // cell, and columns 3 and beyond get the queryItem span.
            if (m_iColNum < m_iColAddMax)
            {
                l.Text = "<table width='100%'><tr><td><font color=\"blue\">" + l.Text + "&nbsp;&nbsp;&nbsp;&nbsp;</font></td>";
                if (AddCounts)
                    l.Text = l.Text + "<td align='right'><strong>" + iTotal.ToString() + "&nbsp;&nbsp;&nbsp;&nbsp;</strong></td>"; 
                l.Text = l.Text + "</tr></table>";
            }
            else
                l.Text = "<span class=\"queryItem\">" + l.Text + "</span>";

            string graphPath = "";
            if (AddCounts)
            {
                // One break is added for each non-empty value among the first min(m_iColNum,
                // AddMax) row positions. Example: row ("A", "B", "C") in column 2 with AddMax 5
                // checks positions 0 and 1 and prefixes "<BR><BR>". Row positions are read as if
                // they match the template columns.
                for (int j = 0; j < m_iColNum; j++)
                {
                    if (j == m_iColAddMax)
                        break;
                    if (r.ItemArray.GetValue(j).ToString().Length > 0)
                        graphPath = graphPath + "<BR>";
                }
                l.Text = graphPath + l.Text;
            }
        }

        // is it an anchor to details? put the legend icon before the link
        if (m_bDetail)
        {

            // Wraps everything built so far, including any table, in the link; both query values
            // are URL-encoded.
            l.Text = "<a href=\"mp_vistareport.aspx?cr=" + HttpUtility.UrlEncode(m_sCR) + "&Detail=" + HttpUtility.UrlEncode(r.ItemArray.GetValue(m_iDetailCol).ToString()) + "\" style=\"text-decoration:none;\">"+l.Text+"</a>";
            // Only column 0 carries the icon, so x moves once per row; e.g. the thirteenth row
            // wraps back to key index 0.
            if (m_iColNum == 0)
            {
                l.Text = "<table><tr><td><img src=\"img/" + this.LegendKey[x] + "\">&nbsp;</td><td>" + l.Text + "</td></tr></table>";
                x=x+1;
                if (x > 11) x=0;
            }

        }
    }
}// end class

/// <summary>
/// OnInit wires the handlers. Page_Load then runs LoadSessionState, which sets the parameters, the
/// definition and the base SQL, then BuildDeptSQL, then the query and the chosen output.
/// </summary>
public class MP_QueryDetail2 : SQLSaveStatePage
{
    protected System.Web.UI.WebControls.DataGrid DataGrid1;
    protected System.Web.UI.HtmlControls.HtmlGenericControl PageTitle;
    protected System.Web.UI.WebControls.Literal ReportTitle;
    protected System.Web.UI.WebControls.Literal DateRun;
    protected System.Web.UI.WebControls.Literal Error;
    /// <summary>
    /// Starts as the definition's WHERE template with the value substituted, then BuildDeptSQL may
    /// rewrite it into a UNION; it is also shown in the error text.
    /// </summary>
    private string m_SQL = "";
    private string m_Query = "";
    /// <summary>
    /// The m_ strings keep the decoded parameters that BuildPostVals re-encodes for scheduling.
    /// </summary>
    private string m_Cr = "";
    private string m_Froms = "";
    private string m_Wheres = "";
    private string m_WhereAdd = "";
    private string m_Value = "";
    protected System.Web.UI.WebControls.Button SaveMe;
    protected System.Web.UI.WebControls.TextBox Query;
    private DorteRen.Database.SingleDatabase m_db = null;

    /// <summary>
    /// Raw carriage-return-separated FROM and WHERE lists from the request or text boxes, decoded
    /// in BuildDeptSQL.
    /// </summary>
    private string sWheres = "";
    private string sFroms = "";
    protected System.Web.UI.WebControls.TextBox Cr;
    protected System.Web.UI.WebControls.TextBox Wheres;
    protected System.Web.UI.WebControls.TextBox Froms;
    protected System.Web.UI.WebControls.TextBox WhereAdd;
    protected System.Web.UI.WebControls.TextBox Value;
    /// <summary>
    /// Set by any non-empty Decode parameter; adds a second URL-decode pass to every parameter and
    /// hides SaveMe.
    /// </summary>
    private bool bDecode = false;
    /// <summary>
    /// Report definition; its last entry supplies the WHERE template and the column headers.
    /// </summary>
    private SolneNix.Utility.XMLReport xmlFile = null;

    public enum OUTPUT_TYPE
    {
        HTML = 0,
        XML = 1,
        CSV = 2,
        EXCEL = 3
    }
    private OUTPUT_TYPE m_eOutputType = OUTPUT_TYPE.HTML;
    /// <summary>
    /// Base file name only; the output branch adds the folder and the extension.
    /// </summary>
    private string m_sSaveFileName = "";

    private void Page_Load(object sender, System.EventArgs e)
    {

        this.DataGrid1.ItemStyle.BorderColor = System.Drawing.Color.Transparent;
        this.DataGrid1.AlternatingItemStyle.BorderColor = System.Drawing.Color.Transparent;
        this.DataGrid1.HeaderStyle.BorderColor = System.Drawing.Color.Transparent;

        // Must come first: BuildDeptSQL and the query depend on m_SQL, sWheres, sFroms, bDecode
        // and xmlFile set there.
        LoadSessionState();
        this.BuildDeptSQL();
        // A null table means either no data or an error; the else branch tells them apart by
        // LastError.
        DataTable dt = ((SolneNix.QuabeRex.QuabeRex)m_db).Get_TableValues(m_SQL);
        if (dt != null)
        {
            int iReportCount = xmlFile.Count - 1;
            System.Collections.Generic.List<SolneNix.Utility.ColumnElement> cols = xmlFile[iReportCount].ColumnHdr;
            if (cols != null)
                if (cols.Count > 0)
                {
                    for (int x= 0; x < cols.Count; x++)
                    {
                        // Header names go onto the last cols.Count columns, so the table needs at
                        // least as many columns as headers. Example: 5 columns and 2 headers
                        // rename columns 3 and 4, and columns 0 to 2 become "Level 1" to "Level
                        // 3".
                        dt.Columns[dt.Columns.Count - cols.Count + x].ColumnName = cols[x].Name;
                    }
                    if (dt.Columns.Count > cols.Count)
                        for (int x = 0; x < dt.Columns.Count - cols.Count; x++)
                            dt.Columns[x].ColumnName = "Level " + (x + 1).ToString();
                }


            string sFilename = "";
            string sPath = "";
            // The link base comes from ReportUrlLocation, or else from the current page's folder
            // plus "/files/", e.g. ".../app/page.aspx?cr=5" becomes ".../app/files/".
            if (System.Configuration.ConfigurationManager.AppSettings["ReportUrlLocation"] != null)
                sPath = System.Configuration.ConfigurationManager.AppSettings["ReportUrlLocation"];
            else
            {
                sPath = this.Request.Url.AbsoluteUri;
                if (sPath.IndexOf("?") >= 0)
                    sPath = sPath.Substring(0, sPath.IndexOf("?"));
                if (sPath.IndexOf("/") >= 0)
                    sPath = sPath.Substring(0, sPath.LastIndexOf("/"));
                sPath += "/files/";
            }

            // The disk folder is used as given, with the file name appended directly, so a
            // configured value must end with a path separator; the default from MapPath adds one.
            if (System.Configuration.ConfigurationManager.AppSettings["ReportFileLocation"] != null)
                sFilename = System.Configuration.ConfigurationManager.AppSettings["ReportFileLocation"];

            if (sFilename == null || sFilename.Length == 0)
                sFilename = Server.MapPath("files") + "\\";

            // Each file branch writes a link page and ends the response only if saving returns
            // true; otherwise nothing is written and the grid stays unbound.
            switch (m_eOutputType)
            {
                case OUTPUT_TYPE.EXCEL:
                    {
                        string fullPath = sFilename + m_sSaveFileName + ".XLS";
                        if (SaveAsExcel(fullPath, ref dt))
                        {
                            Response.Write(
                                "<HTML>\r\n"
                                + "<style type=\"text/css\">"
                                + "body				{font-family: Verdana, Arial; font-size:10pt; margin-left:10; margin-top:0}\r\n"
                                + ".success			{color:green; font-weight:bold; font-size:10pt}\r\n"
                                + ".fail				{color:red; font-weight:bold; font-size:10pt}\r\n"
                                + "</style>\r\n"
                                + "<BODY>\r\n"
                                + "Get the <a href=\"" + sPath + HttpUtility.HtmlAttributeEncode(m_sSaveFileName) + ".xls\">Excel file</a></BODY></HTML>");
                            // Ending here stops the page so no grid markup follows the link page.
                            Response.End();
                        }
                        break;
                    }
                case OUTPUT_TYPE.XML:
                    {
                        string fullPath = sFilename + m_sSaveFileName + ".xml";
                        if (SaveAsXml(fullPath, ref dt))
                        {
                            Response.Write(
                                "<HTML>\r\n"
                                + "<style type=\"text/css\">"
                                + "body				{font-family: Verdana, Arial; font-size:10pt; margin-left:10; margin-top:0}\r\n"
                                + ".success			{color:green; font-weight:bold; font-size:10pt}\r\n"
                                + ".fail				{color:red; font-weight:bold; font-size:10pt}\r\n"
                                + "</style>\r\n"
                                + "<BODY>\r\n"
                                + "Get the <a href=\"" + sPath + HttpUtility.HtmlAttributeEncode(m_sSaveFileName) + ".xml\">XML file</a></BODY></HTML>");
                            Response.End();
                        }
                        break;
                    }
                case OUTPUT_TYPE.CSV:
                    {
                        string fullPath = sFilename + m_sSaveFileName + ".csv";
                        if (SaveAsCSV(fullPath, ref dt))
                        {
                            Response.Write(
                                "<HTML>\r\n"
                                + "<style type=\"text/css\">"
                                + "body				{font-family: Verdana, Arial; font-size:10pt; margin-left:10; margin-top:0}\r\n"
                                + ".success			{color:green; font-weight:bold; font-size:10pt}\r\n"
                                + ".fail				{color:red; font-weight:bold; font-size:10pt}\r\n"
                                + "</style>\r\n"
                                + "<BODY>\r\n"
                                + "Get the <a href=\"" + sPath + HttpUtility.HtmlAttributeEncode(m_sSaveFileName) + ".csv\">CSV file</a></BODY></HTML>");
                            Response.End();
                        }
                        break;
                    }

                default:
                    {
                        // HTML output, the default and every unmatched type, binds the renamed
                        // table to the grid.
                        DataGrid1.DataSource = dt;
                        DataGrid1.DataBind();
                        break;
                    }
            }
        }
        else
        {
            // An empty LastError means the query simply returned nothing; otherwise the error and
            // the SQL are shown HTML-encoded.
            DataGrid1.Visible = false;
            Error.Visible = true;
            if (((SolneNix.QuabeRex.QuabeRex)m_db).LastError == "")
                Error.Text = Resources.WebResources.NoDataReturned;
            else
                Error.Text = "Error getting data: " + HttpUtility.HtmlEncode(((SolneNix.QuabeRex.QuabeRex)m_db).LastError) + "<p> SQL=" + HttpUtility.HtmlEncode(this.m_SQL);
        }
    }

    override protected void OnInit(EventArgs e)
    {
        // CODEGEN: This call is required by the ASP.NET Web Form Designer.
        InitializeComponent();
        // The handlers are attached before the base OnInit, so Page_Load is registered before the
        // Load event fires.
        base.OnInit(e);
    }

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
        this.SaveMe.Click += new System.EventHandler(this.SaveMe_Click);
        this.Load += new System.EventHandler(this.Page_Load);
    }

    private void BuildDeptSQL()
    {
        // build up a where and from
        sWheres = m_Wheres = (System.Web.HttpUtility.UrlDecode(this.sWheres));
        if (this.bDecode)
            sWheres = m_Wheres = (System.Web.HttpUtility.UrlDecode(this.sWheres)).Replace("''","'");
        sFroms = m_Froms = (System.Web.HttpUtility.UrlDecode(this.sFroms));
        if (this.bDecode) // gotta do twice thanks to previous page encode
            sFroms = m_Froms = (System.Web.HttpUtility.UrlDecode(this.sFroms));
        // With either list empty, m_SQL keeps the plain definition query.
        if (sWheres != null && sWheres.Length != 0 && sFroms != null && sFroms.Length != 0)
        {
            // Parts pair up by index, so there must be at least as many WHERE parts as FROM parts;
            // each FROM part yields one SELECT.
            var fromParts = sFroms.Split("\r".ToCharArray());
            var whereParts = sWheres.Split("\r".ToCharArray());
            string[] sSQL = new string[fromParts.Length];
            for (int x=0; x<sSQL.Length; x++)
                sSQL[x] = m_SQL;
            string sOrderBy = "";

            string sDistint = "";
            for (int x=0; x<sSQL.Length; x++)
            {
                // find from using "FROM"
                int fromIndex = sSQL[x].IndexOf(" FROM ");
                int whereIndex = sSQL[x].IndexOf(" WHERE ");
                
                // Each copy must contain " FROM " and then " WHERE ", or Substring throws.
                // Example: base "SELECT a FROM T WHERE c=1", FROM part "SELECT a FROM U" and WHERE
                // part " WHERE d=2" give "SELECT a FROM U, T WHERE d=2 AND c=1", so a FROM part
                // carries the text that goes before the original tables.
                sSQL[x] = sSQL[x].Substring(0, fromIndex) + fromParts[x] + ", " + sSQL[x].Substring(fromIndex + " FROM ".Length,(whereIndex -(fromIndex + " FROM ".Length))) + whereParts[x] + " AND " + sSQL[x].Substring(whereIndex + " WHERE ".Length);

                // Every part loses its ORDER BY, along with the character before it, but only the
                // last part's clause is kept and appended after the whole UNION.
                if (sSQL[x].IndexOf("ORDER BY") > 0)
                {
                    if (x == sSQL.Length - 1)
                        sOrderBy = sSQL[x].Substring(sSQL[x].IndexOf("ORDER BY"));
                    sSQL[x] = sSQL[x].Substring(0, sSQL[x].IndexOf("ORDER BY") - 1);
                }
                // Example with two parts: "(q1) UNION (q2) ORDER BY ...".
                sDistint = sDistint + "(" + sSQL[x] + ")";
                if (x < sSQL.Length - 1)
                    sDistint += " UNION ";
            }
            sDistint = sDistint + " " + sOrderBy;
            m_SQL = sDistint;

        }
    }

    private void SaveMe_Click(object sender, System.EventArgs e)
    {

        string getPage = "MP_Report_Schedule.aspx";
        // Writes a self-submitting form that posts Operation=Save and the hidden values to the
        // schedule page in a new window, then ends the response so nothing else renders.
        Response.Write("<HTML><BODY><form name=xfer id=xfer method=post action=" + getPage + " target=\"_blank\"><input type=hidden name=Operation value=\"Save\">" + BuildPostVals() + "</form><script>xfer.submit();</script></BODY></HTML>");
        Response.End();
    }

    private string BuildPostVals()
    {
        // GetLeftPart(Path) drops the query string, and cutting at the last slash leaves this
        // page's folder.
        string url = this.Page.Page.Request.Url.GetLeftPart(UriPartial.Path);
        url = url.Substring(0, url.LastIndexOf("/"));

        // Every value is URL-encoded, and Decode is always True, so a run built from these values
        // takes the extra decode passes in LoadSessionState and BuildDeptSQL.
        string vals = "<input type=hidden name=URL value=\"" + System.Web.HttpUtility.UrlEncode(url + "/MP_QueryDetail2.aspx") + "\">" +
            "<input type=hidden name=Query value=\"" + System.Web.HttpUtility.UrlEncode(this.m_Query) + "\">" +
            "<input type=hidden name=Cr value=\"" + System.Web.HttpUtility.UrlEncode(this.m_Cr) + "\">" +
            "<input type=hidden name=Value value=\"" + System.Web.HttpUtility.UrlEncode(this.m_Value) + "\">" +
            "<input type=hidden name=WhereAdd value=\"" + System.Web.HttpUtility.UrlEncode(m_WhereAdd) + "\">" +
            "<input type=hidden name=Wheres value=\"" + System.Web.HttpUtility.UrlEncode(m_Wheres) + "\">" +
            "<input type=hidden name=Decode value=\"True\">" +
            "<input type=hidden name=Froms value=\"" + System.Web.HttpUtility.UrlEncode(m_Froms) + "\">";

        return vals;
    }

    private string DecodeValue(string encodedValue)
    {
        // Decodes twice, e.g. "%2527" becomes "%27" and then "'".
        string results = Server.UrlDecode(encodedValue);
        results = Server.UrlDecode(results);
        return results;
    }

    private void LoadSessionState()
    {
        string cr = "";
        string Value = "";
        string WhereAdd = "";
        string Group = "";

        string sSQL = "";
        string sOutputType = "";
        string sDecode = "";
        string DecodeBase64 = "";
        string Scheduled = "";

        // connect to LDMS Vista
        string sConnect = SolneNix.QuabeRex.QuabeRex.GetReadonlyConString;
        // The same read-only connection string serves both the data query and the stored-report
        // lookup.
        m_db = new DorteRen.Database.SingleDatabase(sConnect);
        // check for an ID
        string sVal = "";
        int id = -1;
        // A missing or non-numeric RunReport becomes -1; only a positive id loads a stored report.
        sVal = SolneNix.Utility.Web.GetDataFromPage(this.Page, "RunReport");
        try
        {
            id = System.Convert.ToInt32(sVal);
        }
        catch
        {
            id = -1;
        }

        // if the id is sent, then grab the report from the database
        if (id > 0)
        {
            DorteRen.Database.ReportListDatabase r = null;
            r = new DorteRen.Database.ReportListDatabase(sConnect);
            // Get the report from the database then
            DorteRen.Database.ReportItem report = r.GetReport(id);
            if (report != null)
            {
                if (report.URL.Length > 0)
                {
                    // Stored item values are all double-decoded except the file name, which is
                    // only cut to its base name. This path never sets sWheres or sFroms, so no
                    // splicing happens.
                    sDecode = DecodeValue(report.Items["Decode"]);
                    Scheduled = DecodeValue(report.Items["Scheduled"]);

                    this.Query.Text = this.m_Query = DecodeValue(report.Items["Query"]);
                    this.Cr.Text = cr = DecodeValue(report.Items["cr"]); ;
                    Value = DecodeValue(report.Items["Value"]);
                    this.Value.Text = Value;
                    WhereAdd = DecodeValue(report.Items["WhereAdd"]);
                    this.WhereAdd.Text = WhereAdd;
                    Group = DecodeValue(report.Items["Group"]);
                    sSQL = DecodeValue(report.Items["SQL"]);
                    this.m_sSaveFileName = System.IO.Path.GetFileName(report.Items["filename"]);
                    sOutputType = DecodeValue(report.Items["outputType"]);
                }
                else
                {
                    // property null, can't continue
                    Response.Write("The URL is missing from the database.\r\n");
                    Response.End();
                }
            }
            else
            {
                // A missing report or an empty URL ends the response with a plain message.
                Response.Write("The report is missing from the database.\r\n");
                Response.End();
            }
        }
        else
        {
            // no report id, attempt to read from the page itself
            Scheduled = SolneNix.Utility.Web.GetDataFromPage(this.Page, "Scheduled");
            // On first load, values come from the request and are copied into the text boxes. On
            // postback they come back from those boxes, while Decode, OutputType, SQL and FileName
            // are not read, so postbacks render HTML with no second decode.
            if (!IsPostBack)
            {
                sDecode = SolneNix.Utility.Web.GetDataFromPage(this.Page, "Decode");

                this.Query.Text = this.m_Query = SolneNix.Utility.Web.GetDataFromPage(this.Page, "Query");
                this.Cr.Text = cr = SolneNix.Utility.Web.GetDataFromPage(this.Page, "cr");
                Value = SolneNix.Utility.Web.GetDataFromPage(this.Page, "Value");
                this.Value.Text = Value;
                WhereAdd = SolneNix.Utility.Web.GetDataFromPage(this.Page, "WhereAdd");
                this.WhereAdd.Text = WhereAdd;
                sSQL = SolneNix.Utility.Web.GetDataFromPage(this.Page, "SQL");
                Group = SolneNix.Utility.Web.GetDataFromPage(this.Page, "Group");


                sOutputType = SolneNix.Utility.Web.GetDataFromPage(this.Page, "OutputType");
                this.m_sSaveFileName = System.IO.Path.GetFileName(SolneNix.Utility.Web.GetDataFromPage(this.Page, "FileName"));

                sWheres = SolneNix.Utility.Web.GetDataFromPage(this, "Wheres");
                Wheres.Text = sWheres;
                sFroms = SolneNix.Utility.Web.GetDataFromPage(this, "Froms");
                Froms.Text = sFroms;
            }
            else
            {
                this.m_Query = this.Query.Text;
                cr = this.Cr.Text;
                Value = this.Value.Text;
                WhereAdd = this.WhereAdd.Text;
                this.sWheres = this.Wheres.Text;
                this.sFroms = this.Froms.Text;

            }
        }

        // Write the results to the screen if the user wanted it that way
        switch (sOutputType.ToUpper())
        {
            // The type match ignores case; any other or empty value falls to HTML.
            case "CSV":
                {
                    m_eOutputType = OUTPUT_TYPE.CSV;
                    break;
                }
            case "XML":
                {
                    m_eOutputType = OUTPUT_TYPE.XML;
                    break;
                }
            case "EXCEL":
                {
                    m_eOutputType = OUTPUT_TYPE.EXCEL;
                    break;
                }
            default:
                {
                    sVal = "HTML";
                    m_eOutputType = OUTPUT_TYPE.HTML;
                    break;
                }
        }
        // Any non-empty Decode value, even "False", turns on the extra decoding.
        if (sDecode != null && sDecode.Length > 0 )
            this.bDecode = true;
        this.m_Query = HttpUtility.UrlDecode(this.m_Query);
        if (bDecode)
        {
            this.m_Query = HttpUtility.UrlDecode(this.m_Query);
            SaveMe.Visible = false;
        }
        // InnerText is encoded by the control itself; the same string is HTML-encoded for the
        // literal.
        this.ReportTitle.Text = HttpUtility.HtmlEncode(this.PageTitle.InnerText = "Details of " + this.m_Query);
        this.DateRun.Text = System.DateTime.Now.ToShortDateString();
        m_Cr = cr;

        xmlFile = new SolneNix.Utility.XMLReport();
        DorteRen.Database.ReportSDatabase db = new DorteRen.Database.ReportSDatabase(DorteRen.Database.LDMS.ConnectionString);
        // cr must convert to an int: a non-numeric value throws, and a null one converts to 0.
        DorteRen.Database.ReportSItem report2 = db.GetReport(System.Convert.ToInt32(cr));
        System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
        doc.LoadXml(report2.ReportText);
        System.Xml.XmlNodeReader reader = new System.Xml.XmlNodeReader(doc.DocumentElement);

        xmlFile.Load(reader);
        int ix = xmlFile.Count - 1;

        this.m_Value = Value = HttpUtility.UrlDecode(Value);
        if (bDecode)
            this.m_Value = Value = HttpUtility.UrlDecode(Value);
        // Every <COMPUTER> placeholder gets the value with single quotes doubled (O'Neil becomes
        // O''Neil); a null value becomes empty.
        m_SQL = xmlFile[ix].Where.Replace("<COMPUTER>", (Value ?? "").Replace("'", "''")); // replace the <COMPUTER> with the value_
        // WhereAdd is always decoded twice and its doubled quotes collapsed; bDecode adds two more
        // decodes.
        this.m_WhereAdd = WhereAdd =
            HttpUtility.UrlDecode(HttpUtility.UrlDecode(WhereAdd)).Replace("''","'");
        if (bDecode)
            this.m_WhereAdd = WhereAdd =
                HttpUtility.UrlDecode(HttpUtility.UrlDecode(WhereAdd)).Replace("''","'"); // thanks to membership page double encoding it

        // Replace hits every "WHERE " in the query, subqueries included. Example: "... WHERE x=1"
        // with WhereAdd "y=2" becomes "...  WHERE y=2 AND x=1".
        if (WhereAdd != null && WhereAdd.Length > 0)
            m_SQL = m_SQL.Replace("WHERE ", " WHERE " + WhereAdd + " AND "); // just before the where part, just in case order by was in the same report
    }
}

/// <summary>
/// Page_Load loads the report definition by cr, then fills the lists on first load only. GetWhere
/// later reads the ticked items of the first two pick attributes and builds SQL conditions.
/// </summary>
public class ReportAttrPicker2 : System.Web.UI.UserControl
{
    protected System.Web.UI.WebControls.CheckBoxList ListOneCheckBoxList;
    protected System.Web.UI.WebControls.Literal AttrName;
    protected System.Web.UI.WebControls.CheckBoxList ListValuesCheckBoxList;
    protected System.Web.UI.WebControls.Literal AttrName2;
    private DorteRen.Database.ReportSDatabase m_DB = null;
    /// <summary>
    /// Filled by LoadSessionState; if loading fails it stays empty.
    /// </summary>
    private SolneNix.Utility.XMLReport m_Report = new SolneNix.Utility.XMLReport();

    protected System.Web.UI.WebControls.TextBox RAAttributes;

    private void Page_Load(object sender, System.EventArgs e)
    {
        this.EnsureChildControls();
        // A connection string stored in session wins; otherwise the read-only default is used.
        // m_DB must exist before LoadSessionState, which reads through it.
        string sConnect = (string)Session["connectString"];
        if (sConnect == null || sConnect.Length == 0)
            sConnect = SolneNix.QuabeRex.QuabeRex.GetReadonlyConString;
        m_DB = new DorteRen.Database.ReportSDatabase(sConnect);
        LoadSessionState();
        // Lists are filled only on first load, so ticked items posted back are not cleared.
        if (!IsPostBack)
            LoadInfo();
    }

    override protected void OnInit(EventArgs e)
    {
        // CODEGEN: This call is required by the ASP.NET Web Form Designer.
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

    public void LoadInfo()
    {
        // The first pick attribute fills the first list and the second fills the second; any
        // further attributes are ignored.
        if (m_Report[0].PickAttrs != null)
        {
            if (m_Report[0].PickAttrs.Length != 0)
                this.LoadValues(ref ListOneCheckBoxList, ref AttrName, m_Report[0].PickAttrs[0]);
            if (m_Report[0].PickAttrs.Length > 1)
                this.LoadValues(ref ListValuesCheckBoxList, ref AttrName2, m_Report[0].PickAttrs[1]);
        }
    }

    public void LoadValues(ref System.Web.UI.WebControls.CheckBoxList list, ref System.Web.UI.WebControls.Literal name, SolneNix.Utility.ReportPickAttr attr)
    {
        name.Text = attr.DisplayName;
        string att = attr.Attribute;
        // Clearing first lets a repeated call replace the items instead of adding duplicates.
        list.Items.Clear();
        if (m_DB != null)
        {
            DorteRen.Database.SingleAttribute attribute = null;
            // Vulnerability.* names are matched ignoring case and get a hand-built attribute
            // rather than a database lookup.
            if (att.ToUpper().StartsWith("VULNERABILITY."))
                attribute = GetSpecialAttr(att);
            else attribute = new DorteRen.Database.SingleAttribute(m_DB, att);
            if (attribute != null)
            {
                DataTable dt = null;
                // Severity uses a fixed list of seven labels instead of distinct database values.
                if (att.ToUpper() == "VULNERABILITY.SEVERITY")
                    dt = GetSpecialTable(att);
                else dt = attribute.GetDistinctValues();
                if (dt != null)
                {
                    for (int x = 0; x < dt.Rows.Count; x++)
                    {
                        // Values are right-trimmed, and blank ones are skipped.
                        string val = dt.Rows[x][0].ToString().TrimEnd();
                        if (val.Length > 0)
                            list.Items.Add(val);
                    }
                }
            }
        }
    }

    private DataTable GetSpecialTable(string sAttr)
    {
        sAttr = sAttr.ToUpper();
        if (sAttr == "VULNERABILITY.SEVERITY")
        {
            // One-column table in display order; BuildSQL maps these labels back to codes through
            // GetSeverityVal.
            DataTable tbl = new DataTable();
            tbl.Columns.Add("Severity");
            DataRow r = tbl.NewRow();
            r[0] = (object)"Critical";
            tbl.Rows.Add(r);
            r = tbl.NewRow();
            r[0] = (object)"High";
            tbl.Rows.Add(r);
            r = tbl.NewRow();
            r[0] = (object)"Medium";
            tbl.Rows.Add(r);
            r = tbl.NewRow();
            r[0] = (object)"Low";
            tbl.Rows.Add(r);
            r = tbl.NewRow();
            r[0] = (object)"Service Pack";
            tbl.Rows.Add(r);
            r = tbl.NewRow();
            r[0] = (object)"NA";
            tbl.Rows.Add(r);
            r = tbl.NewRow();
            r[0] = (object)"Unknown";
            tbl.Rows.Add(r);
            return tbl;
        }
        return null;
    }

    private DorteRen.Database.SingleAttribute GetSpecialAttr(string sAttr)
    {
        sAttr = sAttr.ToUpper();
        if (sAttr.StartsWith("VULNERABILITY"))
        {
            DorteRen.Database.SingleAttribute attribute = new DorteRen.Database.SingleAttribute();
            attribute.Table = "Vulnerability";
            attribute.Type = "VARCHAR";
            // Only VENDOR and SEVERITY set a column; any other VULNERABILITY name leaves Column as
            // the attribute's default.
            if (sAttr == "VULNERABILITY.VENDOR")
                attribute.Column = "Vendor";
            if (sAttr == "VULNERABILITY.SEVERITY")
                attribute.Column = "Severity";
            attribute.DB = m_DB;
            return attribute;
        }
        return null;
    }

    private void LoadSessionState()
    {
        string cr = "";
        try
        {
            // Any failure here, such as a missing or non-numeric cr, a missing report or bad XML,
            // is swallowed, leaving m_Report empty.
            cr = this.Request.QueryString["cr"].ToString();
            int id = System.Convert.ToInt32(cr);
            DorteRen.Database.ReportSItem report2 = m_DB.GetReport(id);
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            doc.LoadXml(report2.ReportText);
            System.Xml.XmlNodeReader reader = new System.Xml.XmlNodeReader(doc.DocumentElement);
            m_Report.Load(reader);
        }
        catch
        { }
    }

    public string GetWhere()
    {
        string where1 = "";
        string where2 = "";

        if (m_Report[0].PickAttrs != null)
            if (m_Report[0].PickAttrs.Length != 0)
            {
                if (m_Report[0].PickAttrs[0] != null)
                    where1 = this.BuildSQL(m_Report[0].PickAttrs[0].Attribute, this.ListOneCheckBoxList);
                if (m_Report[0].PickAttrs.Length > 1)
                    if (m_Report[0].PickAttrs[1] != null)
                        where2 = this.BuildSQL(m_Report[0].PickAttrs[1].Attribute, this.ListValuesCheckBoxList);
            }
        // Joins the two fragments with AND when both exist; otherwise it returns whichever one is
        // non-empty, e.g. "" and "(x)" give "(x)".
        if (where1.Length == 0)
            where1 = where2;
        else if (where1.Length > 0 && where2.Length > 0)
            where1 = where1 + " AND " + where2;
        return where1;
    }

    /// <summary>
    /// Returns an empty string when the attribute name is empty or nothing is ticked.
    /// </summary>
    private string BuildSQL(string sAttr, System.Web.UI.WebControls.CheckBoxList list)
    {
        string sRet = "";
        if (sAttr != null && sAttr.Length > 0 && list.SelectedItem != null)
        {
            // With NoDAL, the result is a subquery with an IN list; otherwise it is attribute =
            // "value" comparisons joined by OR.
            if (m_Report[0].NoDAL)
            {
                DorteRen.Database.SingleAttribute attribute = null;
                if (sAttr.ToUpper().StartsWith("VULNERABILITY."))
                {
                    attribute = GetSpecialAttr(sAttr);
                    // Example with Severity, Critical and High ticked: "A2.Vul_ID IN (SELECT
                    // Vul_ID FROM Vulnerability WHERE Severity IN ('1', '2') ) ".
                    sRet = "A2.Vul_ID IN (SELECT Vul_ID FROM " + attribute.Table + " WHERE " + attribute.Column + " IN (";
                }
                else
                {
                    attribute = new DorteRen.Database.SingleAttribute(m_DB, sAttr);
                    if (attribute != null)
                    {
                        sRet = " A0.Computer_Idn IN (SELECT Computer_Idn FROM " + attribute.Table + " WHERE ";
                        // Rows of the UNMODTABLE table are also filtered to this attribute's
                        // relation id.
                        if (attribute.Table == DorteRen.Database.SingleDatabase.UNMODTABLE)
                            sRet = sRet + " METAOBJATTRRELATIONS_IDN = " + attribute.RelIdn + " AND ";
                        sRet = sRet + attribute.Column + " IN (";
                    }
                }
            }
            for (int x = 0; x < list.Items.Count; x++)
            {
                if (list.Items[x].Selected)
                {
                    if (m_Report[0].NoDAL)
                    {
                        string sVal = list.Items[x].Text.Replace("'", "''");
                        if (sAttr.ToUpper() == "VULNERABILITY.SEVERITY")
                            sVal = GetSeverityVal(sVal);
                        sRet = sRet + "'" + sVal + "'";
                        // A comma follows every ticked item but the list's last, even when later
                        // items are unticked, so the trim below removes a trailing comma. Example:
                        // A of A, B and C ticked gives "'A', ", which becomes "'A'".
                        if (x < list.Items.Count - 1)
                            sRet += ", ";
                    }
                    else
                    {
                        // Example: Name with A and B ticked gives roughly "( Name = "A" OR Name =
                        // "B" )".
                        if (sRet.Length > 0)
                            sRet += " OR ";
                        sRet = sRet + " " + sAttr + " = \"" + list.Items[x].Text.Replace("'", "''") + "\" ";
                    }
                }
            }
            if (m_Report[0].NoDAL)
            {
                sRet = sRet.TrimEnd();
                if (sRet.EndsWith(","))
                    sRet = sRet.Substring(0, sRet.Length - 1);
                sRet += ") ) ";
            }
            else if (sRet.Length > 0)
                sRet = "( " + sRet + " )";
        }
        return sRet;
    }

    /// <summary>
    /// Maps each severity label to its code, ignoring case; an unmatched label comes back
    /// upper-cased.
    /// </summary>
    private string GetSeverityVal(string sSeverity)
    {
        sSeverity = sSeverity.ToUpper();
        switch (sSeverity)
        {
            case "CRITICAL":
                return "1";
            case "HIGH":
                return "2";
            case "MEDIUM":
                return "3";
            case "LOW":
                return "4";
            case "SERVICE PACK":
                return "0";
            case "NA":
                return "5";
            case "UNKNOWN":
                return "6";
            default:
                return sSeverity;
        }
    }

}// end class

}
