/*
 * Builds GridView column templates for a report page. Header cells show either the bare column
 * name or, when the run's DisplayHeaderStuff is set, a small table with a filter dropdown of
 * distinct column values and a sort image button, both wired to handlers on the Report_Run. Item
 * cells get a Literal whose text is filled during data binding from the row's DataRowView. That
 * text may gain a count from a companion Totals column, leading line breaks and a detail link back
 * to mp_report_run.aspx. The legend counter x lives on the template instance, so it advances
 * across every row the instance binds.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using SolneNix.QuabeRex;
using SolneNix.Web;

namespace SolneNix.Web
{
	//A simple template that defines the Literal control to instantiate and its data-binding logic
	public class Report_Template : ITemplate
	{
		/// <summary>
		/// Position of this column; it is compared with AddMax to choose the layout, bounds the
		/// line-break loop, and column 0 gets the legend image.
		/// </summary>
		private int m_iColNum;
        private int m_iColAddMax;

		ListItemType templateType;
		private string m_sColName = "";
		private bool m_bAddLines = false;
		private bool m_bDetail = false;
		private int m_iDetailCol = 0;
		private string m_sCR = "";
		private Report_Run m_Run = null;
		private DataSetHelper m_DSHelp;
		/// <summary>
		/// Used to print the counts beside the data
		/// </summary>
		private bool m_bAddCounts = true;
		/// <summary>
		/// The name of the multi-core servers.
		/// </summary>
		private string m_sMultiCore = "";

		public string MultiCore
		{
			get{ return m_sMultiCore; }
			set{ m_sMultiCore = value; }
		}

		/// <summary>
		/// Gives the run's direction only when this column is the current sort column
		/// (case-insensitive); any other column reports true, so its button offers ascending.
		/// Requires Report to be set.
		/// </summary>
		public bool ASC
		{
			get
			{
				if(m_sColName.ToLower() == m_Run.SortColumn.ToLower() )
					return m_Run.ASC;

				return true;
			}
		}

		public Report_Run Report
		{
			get{ return m_Run; }
			set{ m_Run = value; }
		}
		public string Cr
		{
			get{ return m_sCR; }
			set{ m_sCR = value; }
		}
		public bool Detail
		{
			get{ return m_bDetail; }
			set{ m_bDetail = value; }
		}
		public int DetailCol
		{
			get{ return m_iDetailCol; }
			set{ m_iDetailCol = value; }
		}
        public int AddMax
        {
            get{ return m_iColAddMax; }
            set{ m_iColAddMax = value; }
        }
		public bool AddCounts
		{
			get{ return m_bAddCounts; }
			set{ m_bAddCounts = value; }
		}

        /// <summary>
        /// Runs the four-argument constructor first, then attaches the run that header controls and
        /// ASC depend on.
        /// </summary>
        public Report_Template(ListItemType itemType, string sColName, int iNum, bool bAddLines, ref Report_Run run) : this(itemType, sColName, iNum, bAddLines)
		{
			m_Run = run;
		}

		public Report_Template(ListItemType itemType, string sColName, int iNum, bool bAddLines)
		{
			templateType = itemType;
			m_sColName = sColName;
			m_iColNum = iNum;
			m_bAddLines = bAddLines;
			m_DSHelp = new DataSetHelper();
			// Starting at 0 means the first detail row in column 0 shows LegendKey[0].
			x = 0;
		}

        // the numbered color key images for the report run page
        public string[] LegendKey = new string[12];
        /// <summary>
        /// Index into LegendKey, cycling 0 to 11 over successive bound rows.
        /// </summary>
        private int x;
		
		public void InstantiateIn(System.Web.UI.Control container)
		{
			Literal l = new Literal();
			switch (templateType)
			{
				case ListItemType.Header:
					// Plain header text when there is no run or the extra header controls are off.
					if(m_Run == null || m_Run.DisplayHeaderStuff == false)
					{
						l.Text = HttpUtility.HtmlEncode(m_sColName) + "&nbsp;&nbsp;&nbsp;";
						container.Controls.Add(l);
					}
					if(m_Run != null)
					{
						if(m_Run.DisplayHeaderStuff == true)
						{
							HtmlTable tbl = new HtmlTable();
							HtmlTableRow row = new HtmlTableRow();
							HtmlTableRow row1 = new HtmlTableRow();
							HtmlTableCell cell = new HtmlTableCell();
							HtmlTableCell cell1 = new HtmlTableCell();
							HtmlTableCell cell2 = new HtmlTableCell();
							ImageButton ib = new ImageButton();
							ib.ID = m_sColName + "ImageButton";
							DropDownList dd = new DropDownList();
							dd.ID = m_sColName + "DropDownList";
							dd.Attributes["onchange"] = string.Format("UpdateFilter('{0}', this);", HttpUtility.JavaScriptStringEncode(m_sColName));
							dd.AutoPostBack = true;
							dd.SelectedIndexChanged +=new EventHandler(m_Run.Filter_Command);
							dd.Items.Clear();
							//make the data list
							DataTable dt = m_DSHelp.SelectDistinct(m_sColName, m_Run.Dv, m_sColName);
							DataRow dr = dt.NewRow();
							// The placeholder row goes at index 0 and is selected below; if the
							// first column cannot take the text, the row is still inserted without
							// a value.
							try
							{
								dr[0] = "-- none --";
							}
							catch{}
							dt.Rows.InsertAt(dr,0);
							dd.DataSource =  dt;
							dd.DataTextField = m_sColName;
							dd.DataValueField = m_sColName;
							dd.DataBind();
							dd.SelectedIndex = 0;	
							
							ib.Command += new CommandEventHandler(m_Run.Sort_Command) ;
							ib.CommandArgument = m_sColName;
							// The image and CommandName both carry the current direction to
							// Sort_Command.
							if(ASC)
							{
								ib.ImageUrl = "SortAsc.BMP";
								ib.CommandName = "ASC";
							}
							else
							{
								ib.ImageUrl = "SortDes.BMP";
								ib.CommandName = "DESC";
							}
							ib.BorderStyle = BorderStyle.Solid;
							ib.BorderWidth = Unit.Pixel(1);
							ib.ToolTip = "Sort the data in ascending or descending order.";
							cell.Controls.Add(new LiteralControl(HttpUtility.HtmlEncode(m_sColName)));
							cell.ColSpan = 2;
							cell.Style["font-size"] = "11pt";
							cell.Style["font-weight"] = "bold";
							cell.Style["color"] = "#ffffff";
							cell1.Controls.Add(dd);
							cell2.Controls.Add(ib);
							row.Controls.Add(cell);
							row1.Controls.Add(cell1);
							row1.Controls.Add(cell2);
							tbl.Controls.Add(row);
							tbl.Controls.Add(row1);
							container.Controls.Add(tbl);
						}
					}
					break;
				case ListItemType.Item:
					// Item text is set during DataBinding because the row's DataItem is only
					// available then.
					l.DataBinding += new EventHandler(TemplateControl_DataBinding);
					container.Controls.Add(l);
					break;
			}
		}

        private void TemplateControl_DataBinding(object sender, EventArgs e)
        {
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

            Literal l = (Literal)sender;

			// The Literal sits inside a GridViewRow, whose DataItem is a DataRowView.
			GridViewRow grRow = (GridViewRow) l.NamingContainer ;
			l.Text += HttpUtility.HtmlEncode(DataBinder.Eval(grRow.DataItem, m_sColName)?.ToString());
			DataRow dr = ((DataRowView)grRow.DataItem).Row;
			if(m_bAddLines == true && l.Text.Length > 0)
			{
				int i = 0;
				try
				{
					// Reads the count from the companion column, e.g. column "Region" reads
					// "RegionTotals"; if that is missing or not an integer, the count stays 0.
					i = int.Parse(dr["" + m_sColName + "Totals"].ToString());
				}
				catch
				{}
				// Columns before AddMax are wrapped in a table with the count right-aligned; later
				// columns only get a span.
				if(m_iColNum < m_iColAddMax)
				{
					l.Text = "<table width='100%'><tr><td>" + l.Text + "&nbsp;&nbsp;&nbsp;&nbsp;</font></td>";

					if(AddCounts == true)
						l.Text += "<td align='right'><strong>" + i + "&nbsp;&nbsp;&nbsp;&nbsp;</strong></td>";

					l.Text += "</tr></table>";
				}
				else
				{
					l.Text = "<span class=\"queryItem\">" + l.Text + "&nbsp;&nbsp;&nbsp;</span>";
				}
				string s = "";
				if(AddCounts == true)
				{
					// Adds one <BR> for each earlier non-empty column, stopping at AddMax; e.g.
					// for column 2 with columns 0 and 1 both filled, the text gets two leading
					// breaks.
					for(int j = 0; j < m_iColNum; j ++)
					{
						if(j == m_iColAddMax)
							break;
						if(dr.ItemArray.GetValue(j).ToString().Length > 0)
							s += "<BR>";
					}
					l.Text = s + l.Text;
				}
			}
			if(m_bDetail == true)
			{
								
				// Links back to this page with the cr value, the row's DetailCol value and the
				// core-server names, all URL-encoded.
				l.Text = "<a href=\"mp_report_run.aspx?cr=" + HttpUtility.UrlEncode(m_sCR) + "&Detail=" + HttpUtility.UrlEncode(dr.ItemArray.GetValue(m_iDetailCol).ToString()) + "&CoreServers=" + HttpUtility.UrlEncode(this.m_sMultiCore) + "\" style=\"text-decoration:none;\">" + l.Text  + "</a>";

				if(m_iColNum == 0)
				{
					// Only the first column gets a legend image; x wraps back to 0 after 11, so
					// colors repeat every twelve rows.
					l.Text = "<table><tr><td><img src=\"img/" + LegendKey[x] + "\">&nbsp;</td><td>" + l.Text + "</td></tr></table>";
					x += 1;
					if(x > 11)
						x = 0;
				}

            }
		}
    }
}
