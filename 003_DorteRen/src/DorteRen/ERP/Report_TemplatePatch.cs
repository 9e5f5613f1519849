/*
 * Builds the cells of one DataGrid template column for a report. In header mode it writes the
 * HTML-encoded column name. When a Report_RunPatch is attached and its DisplayHeaderStuff is set,
 * it also adds a filter dropdown of the column's distinct values and a sort button, both wired to
 * that run object's handlers. In item mode it adds a Literal that fills in its text when the grid
 * binds. Depending on the flags, that text can become a grouped line with a count, be wrapped in a
 * drill-down link, or get a legend image. The flags and the x counter are read during binding, and
 * x is shared by every row this one instance binds.
 */
#region Using

using System;
using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;

#endregion

namespace DorteRen.ERP
{
    public class Report_TemplatePatch : ITemplate
    {
        #region fields + props

        /// <summary>
        /// Twelve legend image names, refilled on each row binding; x picks one and wraps from 11
        /// back to 0.
        /// </summary>
        public string[] LegendKey = new string[12];

        private string              m_sColName    = "";
        private bool                m_bAddLines   = false;
        private bool                m_bDetail     = false;
        private int                 m_iDetailCol  = 0;
        private string              m_sCR         = "";
        private Report_RunPatch     m_Run         = null;
        private bool                m_bAddCounts  = true;
        private string              m_sMultiCore  = "";

        public  string              MultiCore
        {
          get { return m_sMultiCore; }
          set { m_sMultiCore = value; }
        }

        /// <summary>
        /// Only the column the run is currently sorted by reports the run's direction; every other
        /// column reports ascending.
        /// </summary>
        public bool ASC
        {
          get
          {
            if ( m_sColName == m_Run.SortColumn ) return m_Run.ASC;
            else return true;
          }
        }

        public Report_RunPatch Report 
        {
          get { return m_Run; }
          set{ m_Run = value; }
        }

        public string Cr
        {
            get { return m_sCR; }
            set { m_sCR = value; }
        }

        public bool Detail
        {
            get { return m_bDetail; }
            set { m_bDetail = value; }
        }

        public int DetailCol
        {
            get { return m_iDetailCol; }
            set { m_iDetailCol = value; }
        }

        #region AddMax

        /// <summary>
        /// Columns whose number is below this value are drawn as grouped lines, with counts when
        /// AddCounts is true; it also caps how many earlier columns are checked for leading breaks.
        /// </summary>
        public int AddMax
        {
          get { return m_iColAddMax; }
          set { m_iColAddMax = value; }
        }
        #endregion

        public bool AddCounts
        {
          get { return m_bAddCounts; }
          set{ m_bAddCounts = value; }
        }

        #endregion
        #region Constructor

        /// <summary>
        /// Chains to the four-argument constructor first, then attaches the run object that
        /// supplies the sort state, the view and the event handlers.
        /// </summary>
        public Report_TemplatePatch(
          ListItemType itemType,
          string sColName,
          int    iNum,
          bool   bAddLines,
          ref Report_RunPatch run)
          :
          this( itemType, sColName, iNum, bAddLines )
        {
          m_Run = run;
        }

        public Report_TemplatePatch(
          ListItemType itemType,
          string sColName,
          int    iNum,
          bool   bAddLines  )
        {
            templateType = itemType;
            m_sColName   = sColName;
            m_iColNum    = iNum;
            m_bAddLines  = bAddLines;
            m_DSHelp     = new SolneNix.QuabeRex.DataSetHelper();
            // Legend rotation starts at the first image.
            x            = 0;
        }

        #endregion
        #region Private fields

        private ListItemType templateType;

        private int m_iColNum;
        private int m_iColAddMax;

        private SolneNix.QuabeRex.DataSetHelper m_DSHelp;

        #endregion
        #region Implement ITemplate

        public void InstantiateIn(System.Web.UI.Control container)
        {
            Literal l;

            switch (templateType)
            {
                case ListItemType.Header:

                    l = new Literal();
                    l.Text = System.Web.HttpUtility.HtmlEncode( m_sColName ) + "&nbsp;&nbsp;&nbsp;";
                    container.Controls.Add( l );

                    // Without a run object, the header shows only the column name.
                    if ( m_Run != null )
                    {
                        if ( m_Run.DisplayHeaderStuff )
                        {
                          ImageButton sortButton = new ImageButton();

                          l = new Literal();
                          l.Text = "<BR>";
                          container.Controls.Add( l );

                          // create DropDownList control in the header
                          DropDownList ddl   = new DropDownList();
                          ddl.AutoPostBack   = true;
                          // hook up an event handler for the dropdown selectedindexchanged event
                          ddl.SelectedIndexChanged +=
                                  new EventHandler( m_Run.Filter_Command );

                          // The distinct values come from the run's view, grouped on this column,
                          // and the list is rebuilt every time the header is instantiated.
                          ddl.Items.Clear();
                          // get distinct values for this column
                          DataTable dtColVal = m_DSHelp.SelectDistinct(
                            m_sColName, m_Run.Dv, m_sColName );
                          DataRow row = dtColVal.NewRow();
                          // Placing the placeholder text fails if the first column won't accept a
                          // string; the error is swallowed and the row is still inserted without
                          // that text.
                          try
                          {
                              row[0] = "-- none --";
                          }
                          catch
                          {
                          }
                          // Putting the row at index 0 makes it the first entry, which
                          // SelectedIndex 0 below then shows by default.
                          dtColVal.Rows.InsertAt( row, 0 );
                          ddl.DataSource = dtColVal;
                          ddl.DataTextField  = m_sColName;
                          ddl.DataValueField = m_sColName;
                          ddl.DataBind();
                          ddl.SelectedIndex = 0;
                          container.Controls.Add( ddl );

                          // hook up an event handler for the button
                          sortButton.Command +=
                            new CommandEventHandler( m_Run.Sort_Command );
                          // set argument for the event handler
                          sortButton.CommandArgument = m_sColName;
                          // The button shows the current direction. For example, if this column is
                          // the sort column and run.ASC is false, it gets SortDes.BMP and the
                          // command name DESC.
                          if ( ASC )
                          {
                            sortButton.ImageUrl    = "SortAsc.BMP";
                            sortButton.CommandName = "ASC";
                          }
                          else
                          {
                            sortButton.ImageUrl    = "SortDes.BMP";
                            sortButton.CommandName = "DESC";
                          }
                          sortButton.BorderStyle = BorderStyle.Solid;
                          sortButton.BorderWidth = 1;
                          sortButton.ToolTip = "Sort the data in ascending or descending order.";
                          container.Controls.Add( sortButton );
                        }
                    }
                    break;

                case ListItemType.Item:
                    
                    l = new Literal();
                    // The cell value is only known at bind time, so the text is written in the
                    // DataBinding handler rather than here.
                    l.DataBinding += new EventHandler( TemplateControl_DataBinding );
                    container.Controls.Add( l );
                    break;
            }
        }
        #endregion

        #region Template Control event handler

        private int x;

        /// <summary>
        /// Runs once per bound row. It appends the encoded cell value, then optionally applies
        /// grouping layout and breaks, then optionally the detail link and legend, in that order,
        /// so each later step wraps the earlier markup.
        /// </summary>
        private void TemplateControl_DataBinding(object sender, EventArgs e)
        {
            LegendKey[0]  = "key_dkred.gif";
            LegendKey[1]  = "key_salmon.gif";
            LegendKey[2]  = "key_green.gif";
            LegendKey[3]  = "key_purple.gif";
            LegendKey[4]  = "key_blue.gif";
            LegendKey[5]  = "key_ltblue.gif";
            LegendKey[6]  = "key_ltpruple.gif";
            LegendKey[7]  = "key_skyblue.gif";
            LegendKey[8]  = "key_ltgreen.gif";
            LegendKey[9]  = "key_yellowgreen.gif";
            LegendKey[10] = "key_yellow.gif";
            LegendKey[11] = "key_orange.gif";

            Literal l = (Literal)sender;

            DataGridItem container = (DataGridItem)l.NamingContainer;

            l.Text += System.Web.HttpUtility.HtmlEncode(
                        Convert.ToString( DataBinder.Eval(container.DataItem, m_sColName) ) );

            // The cast requires the grid's data items to be DataRowView, as they are when the
            // source is a DataView.
            DataRow row = ((DataRowView)container.DataItem).Row;

            if ( m_bAddLines && l.Text.Length > 0 )
            {
              int iNum = 0;
              try
              {
                // The count comes from a companion column named after this one plus "Totals". If
                // that column is missing or isn't an int, the count stays 0.
                iNum = (int)row[ m_sColName + "Totals"];

              }
              catch
              {}

              // Example: with column number 1 and AddMax 3, the value is shown in blue with its
              // count in a right-aligned cell; with column number 4 it becomes a plain queryItem
              // span.
              if ( m_iColNum < m_iColAddMax )
              {
                l.Text = "<table width='100%'><tr><td><font color=\"blue\">" +
                  l.Text + "&nbsp;&nbsp;&nbsp;&nbsp;</font></td>";
                if ( m_bAddCounts )
                   l.Text += "<td align='right'><strong>" + iNum.ToString() + "&nbsp;&nbsp;&nbsp;&nbsp;</strong></td>";
                l.Text += "</tr></table>";
              }
              else
              {
                l.Text = "<span class=\"queryItem\">" + l.Text + "&nbsp;&nbsp;&nbsp;</span>";
              }

              string sBreaks = "";
              if ( m_bAddCounts )
              {
                // Adds one <BR> for each earlier row column with a non-empty value, stopping at
                // AddMax. Example: column number 2 and row values "A", "" give one break. Row
                // column i is taken to match grid column i.
                for ( int i = 0; i < m_iColNum; i++ )
                {
                  if ( i == m_iColAddMax ) { break; }

                  if ( row.ItemArray.GetValue( i ).ToString().Length > 0 )
                    sBreaks += "<BR>";
                }

                l.Text = sBreaks + l.Text;
              }
            }

            if ( m_bDetail )
            {
              // The link passes the report code, the value from row column DetailCol, and
              // MultiCore, each URL-encoded, so values containing & or spaces stay intact.
              l.Text = "<a href=\"mp_report_run.aspx?cr=" +
                        System.Web.HttpUtility.UrlEncode( m_sCR ) + "&Detail=" +
                        System.Web.HttpUtility.UrlEncode(
                        row.ItemArray.GetValue( m_iDetailCol ).ToString() ) +
                        "&CoreServers=" + System.Web.HttpUtility.UrlEncode( m_sMultiCore ) + "\" style=\"text-decoration:none;\">" + l.Text + "</a>";
              // Only column 0 gets a legend image. x advances once per row and wraps after index
              // 11, so the thirteenth row reuses key_dkred.gif.
              if ( m_iColNum == 0 )
              {
                l.Text = "<table><tr><td><img src=\"img/" + LegendKey[x] + "\">&nbsp;</td>" +
                  "<td>" + l.Text + "</td></tr></table>";
                x++;
                if ( x > 11 )
                  x = 0;
              }
            }
        }
        #endregion
    }
}
