/*
 * Wizard page that edits a query report as a grid. The list view's first column holds row labels,
 * and each later column is a report column that carries a CSS format. UpdateForm loads the grid
 * from Report, where entry 0 holds the column headers, formats and titles and each later entry
 * becomes one row. UpdateObject writes the grid back into that layout and saves it to the
 * database. A right-click records the row and column under the cursor and rebuilds the context
 * menu for them; the chosen handler then edits rows, columns or single cells through small
 * dialogs, reading the clicked column from m_iColumn.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using SolneNix.Utility;
using System.Collections.Specialized;

namespace DorteRen.ERP
{
	public class CreateReport2Query : CreateReportForm
	{
		private ListView lvItems;
		private ColumnHeader columnHeader1;
		private Label label1;
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Rebuilt by BuildCtxMenu on every right-click, so its items match the last clicked row
		/// and column.
		/// </summary>
		private ContextMenu ctxMenu = new ContextMenu();
		private string ADDROW = Properties.Resources.Add_Row;
		private string ADDCOL = Properties.Resources.Add_Column;
		private string EDITFIELD = Properties.Resources.Edit_Field;
		private string EDITROW = Properties.Resources.Edit_Row;
		private string EDITCOL = Properties.Resources.Edit_Column;
		private string DELROW = Properties.Resources.Delete_Row;
		private string DELCOL = Properties.Resources.Delete_Column;
		/// <summary>
		/// Column index under the last right-click, or -1 for none. The menu handlers read this
		/// value instead of recomputing it.
		/// </summary>
		private int m_iColumn = -1;

		public CreateReport2Query()
		{
			InitializeComponent();
			this.lvItems.MouseDown+=new MouseEventHandler(lvItems_MouseDown);
			this.lvItems.MouseUp+=new MouseEventHandler(lvItems_MouseUp);
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CreateReport2Query));
            this.lvItems = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.label1 = new System.Windows.Forms.Label();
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
            // lvItems
            // 
            resources.ApplyResources(this.lvItems, "lvItems");
            this.lvItems.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1});
            this.lvItems.FullRowSelect = true;
            this.lvItems.GridLines = true;
            this.lvItems.HideSelection = false;
            this.lvItems.MultiSelect = false;
            this.lvItems.Name = "lvItems";
            this.lvItems.UseCompatibleStateImageBehavior = false;
            this.lvItems.View = System.Windows.Forms.View.Details;
            this.lvItems.SelectedIndexChanged += new System.EventHandler(this.lvItems_SelectedIndexChanged);
            // 
            // columnHeader1
            // 
            resources.ApplyResources(this.columnHeader1, "columnHeader1");
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // CreateReport2Query
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.label1);
            this.Controls.Add(this.lvItems);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Sizable;
            this.Name = "CreateReport2Query";
            this.Controls.SetChildIndex(this.Next, 0);
            this.Controls.SetChildIndex(this.Back, 0);
            this.Controls.SetChildIndex(this.lvItems, 0);
            this.Controls.SetChildIndex(this.Cancel, 0);
            this.Controls.SetChildIndex(this.label1, 0);
            this.ResumeLayout(false);

		}
		#endregion
		
		private void EnableItems()
		{
			// Next needs at least one row and one data column besides the label column.
			// UpdateObject reads Items[0] and casts the columns from index 1 on.
			Next.Enabled = (lvItems.Items.Count > 0 && lvItems.Columns.Count > 1);
		}

		public override void UpdateForm()
		{
			if (Report.Count>0)
			{
				// Load all column headers
				if (Report[0].ColumnHdr!=null)
				{
					for (int i=0;i<Report[0].ColumnHdr.Count;i++)
					{
						QueryColumnHeader qh = new QueryColumnHeader(Report[0].ColumnHdr[i].Name);
						// When the format array is shorter than the header list, the remaining
						// columns keep an empty format.
						if (Report[0].Format!=null && Report[0].Format.Length > i)
							qh.Format = Report[0].Format[i];
						lvItems.Columns.Add(qh);
					}
				}
				// Load all row items
				for (int i=1;i<Report.Count;i++)
				{
					// Report entries from 1 onward are rows. Each row gets one cell per data
					// column, which is the column count minus the label column.
					RowListViewItem li = new RowListViewItem(lvItems.Columns.Count - 1,Report[i]);
					lvItems.Items.Add(li);
				}
			}
			EnableItems();
		}
		protected override void UpdateObject()
		{
			Report[0].ColumnHdr = new System.Collections.Generic.List<ColumnElement>();
			Report[0].Format = new string[lvItems.Columns.Count - 1];
			// Both the title and the subtitle come from the first row's header.
			Report[0].ReportTitle = Report[0].SubTitle = ((RowListViewItem)lvItems.Items[0]).Header;
			for (int i=1;i<lvItems.Columns.Count;i++)
			{
				QueryColumnHeader qh = (QueryColumnHeader)lvItems.Columns[i];
				Report[0].ColumnHdr.Add(new ColumnElement());
				Report[0].ColumnHdr[i-1].Name = qh.Header;
				Report[0].Format[i-1] = qh.Format;
			}
			// Removes entries from the end downward so each index stays valid during removal.
			// Entry 0 keeps the headers, and the rows are then re-added from the grid in display
			// order.
			for (int i=Report.Count-1;i >=1;i--)
				Report.Remove(i);
			for (int i=0;i<lvItems.Items.Count;i++)
			{
				Report.Add(((RowListViewItem)lvItems.Items[i]).SubReport);
			}
			Report.URL = "MP_QRFrame.aspx?cr=[ID]";
			// Deleting and then adding replaces any stored report with the same product, subgroup
			// and name. A failed add is reported together with Database.LastError.
			string s = Report.GetReport();
			Database.DeleteReport(Report.Product,Report.SubGroup,Report.Name);
			if (!Database.AddReport(Report.Product,Report.SubGroup,Report.Name,Report.Description,
				"MP_QRFrame.aspx?cr=[ID]","","QUERY",s))
				MessageBox.Show(Properties.Resources.Could_not_save_report_Error +
					Database.LastError,Properties.Resources.Error);
		}
		protected virtual void lvItems_MouseDown(object sender, MouseEventArgs e)
		{
			if (e.Button==MouseButtons.Right)
			{
				for (int i=0;i<lvItems.Items.Count;i++)
				{
					if (lvItems.Items[i].Selected) lvItems.Items[i].Selected = false;
				}
				// Over empty space GetItemAt returns null, so IndexOf gives -1 and the indexer
				// throws. The empty catch then leaves nothing selected.
				try
				{
					lvItems.Items[lvItems.Items.IndexOf(lvItems.GetItemAt(e.X,e.Y))].Selected = true;
				}
				catch {}
				ListViewItem li = lvItems.GetItemAt(e.X,e.Y);
				m_iColumn = CalcColumn(e.X);
				BuildCtxMenu(li,m_iColumn);
			}
		}
		private void lvItems_MouseUp(object sender, MouseEventArgs e)
		{
			if (e.Button==MouseButtons.Right)
			{
				// The menu is shown on release, after MouseDown has built it for this position.
				ctxMenu.Show(lvItems,new Point(e.X,e.Y));
			}
			lvItems_SelectedIndexChanged(sender, e);
		}
		private int CalcColumn(int iPos)
		{
			// Only the label column exists, so no data column can be hit.
			if (lvItems.Columns.Count==1) return -1;
			int iStart = 0;
			// Walks the columns while adding up their widths. With widths 100, 80 and 80, an X of
			// 150 falls in [100,180) and returns 1; any X of 260 or more returns -1.
			for (int i=0;i<lvItems.Columns.Count;i++)
			{
				if (iPos >= iStart && iPos < iStart + lvItems.Columns[i].Width) return i;
				iStart += lvItems.Columns[i].Width;
			}
			return -1;
		}

		private void lvItems_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			
		}

		/// <summary>
		/// Row items are added only when the click hit a row, and column items only when it hit a
		/// data column. Column 0 is the label column and never gets column actions; field editing
		/// needs both a row and a data column.
		/// </summary>
		protected virtual void BuildCtxMenu(ListViewItem lv,int iColumn)
		{
			ctxMenu.MenuItems.Clear();
			ctxMenu.MenuItems.Add(ADDROW,new EventHandler(AddRow));
			ctxMenu.MenuItems.Add(ADDCOL,new EventHandler(AddColumn));
			if (lv!=null)
			{
				ctxMenu.MenuItems.Add(EDITROW,new EventHandler(EditRow));
				ctxMenu.MenuItems.Add(DELROW,new EventHandler(DeleteRow));
			}
			if (iColumn > 0)
			{
				ctxMenu.MenuItems.Add(EDITCOL,new EventHandler(EditColumn));
				ctxMenu.MenuItems.Add(DELCOL,new EventHandler(DeleteColumn));
			}
			if (lv!=null && iColumn > 0)
				ctxMenu.MenuItems.Add(EDITFIELD,new EventHandler(EditField));
		}
		private void AddRow(object sender, System.EventArgs e)
		{
			AddRowForm frm = new AddRowForm();
			// With nothing selected, the new row goes to the bottom. A selected row other than the
			// first supplies its header as the default section.
			frm.AtBottom = (lvItems.SelectedItems.Count == 0);
			if (lvItems.SelectedItems.Count > 0)
			{
				if (lvItems.SelectedItems[0].Index > 0)
					frm.Section = ((RowListViewItem)lvItems.SelectedItems[0]).Header;
			}

			if (frm.ShowDialog()==DialogResult.OK)
			{
				Report rp = new Report();
				rp.ReportTitle = frm.Header;
				// The "!SUMMARY" subtitle marks a summary row. Empty and text-only rows leave the
				// subtitle unset, and data rows use the entered subheader; EditRow reads these
				// markers back the same way.
				if (frm.IsEmpty || frm.TextOnly) 
				{
				}
				else if (frm.IsSummary)
					rp.SubTitle = "!SUMMARY";
				else if (frm.IsData)
				{
					rp.SubTitle = frm.SubHeader;
				}
				rp.Message1 = frm.Messages1;
				rp.Message2 = frm.Messages2;
				
				RowListViewItem li = new RowListViewItem(lvItems.Columns.Count,rp);
				if (frm.Insert) 
					lvItems.Items.Insert(lvItems.SelectedItems[0].Index,li);
				else 
					lvItems.Items.Add(li);
			}
			frm.Close();
			frm.Dispose();
			EnableItems();
		}
		private void AddColumn(object sender, System.EventArgs e)
		{
			AddColumnForm frm = new AddColumnForm();
			frm.AtBottom = (m_iColumn == -1);

			if (frm.ShowDialog()==DialogResult.OK)
			{
				// As the code stands, bUnique ends true when the header clashes case-insensitively
				// with an existing column, and false means the column can be added.
				bool bUnique = false;
				for (int i=0;i<lvItems.Columns.Count;i++)
				{
					if (frm.Header.ToUpper()==lvItems.Columns[i].Text.ToUpper())
					{
						// An empty header becomes a run of spaces, grown one at a time until no
						// column has exactly that text. For example, " " becomes "  " if a column
						// already uses a single space.
						if(frm.IsEmpty)
						{
							string s = "";
							while (true)
							{
								s += " ";
								for (int j=0;j<lvItems.Columns.Count;j++)
								{
									if (lvItems.Columns[j].Text==s)
									{
										bUnique = true;
										break;
									}
									bUnique = false;
								}
								if (!bUnique)
									break;
							}
							frm.Header = s;
						}
						else
						{
							bUnique = true;
							break;
						}
					}
				}
				if (!bUnique)
				{
					QueryColumnHeader qh = new QueryColumnHeader(frm.Header);
					qh.Format = frm.CssClass;
					// Appending puts the column last and has each row add a cell at the end (-1).
					// Inserting places it at the clicked column and has each row insert a cell
					// there. AdjustFormulas is passed through in both cases.
					if (!frm.Insert)
						lvItems.Columns.Add(qh);
					else
					{
						lvItems.Columns.Insert(this.m_iColumn, qh);
					}
					for (int i=0;i<lvItems.Items.Count;i++)
					{
						RowListViewItem li = (RowListViewItem)lvItems.Items[i];
						if (!frm.Insert) 
							li.InsertColumn(-1,frm.AdjustFormulas);
						else 
							li.InsertColumn(m_iColumn,frm.AdjustFormulas);
					}
				}
				else
				{
					MessageBox.Show(Properties.Resources.The_new_column_you_are_trying_to);
				}
			}
			frm.Close();
			frm.Dispose();
			EnableItems();
		}
		private void DeleteRow(object sender, System.EventArgs e)
		{
			if (lvItems.SelectedItems.Count > 0)
				lvItems.Items.Remove(lvItems.SelectedItems[0]);
			EnableItems();
		}
		private void DeleteColumn(object sender, System.EventArgs e)
		{
			// Yes and No both delete the column; the answer only decides whether the rows adjust
			// their formulas. Cancel leaves everything unchanged.
			DialogResult res = MessageBox.Show(string.Format(Properties.Resources.Do_you_wish_to_adjust_formulas, m_iColumn),
				Properties.Resources.Adjust_formulas,MessageBoxButtons.YesNoCancel,MessageBoxIcon.Question,MessageBoxDefaultButton.Button1);
			if (res==DialogResult.Cancel) return;
			if (m_iColumn >= 0 && m_iColumn <= lvItems.Columns.Count)
			{
				// The header is removed first, then each row drops its cell at the same index.
				lvItems.Columns.RemoveAt(this.m_iColumn);
				if (m_iColumn <= lvItems.Columns.Count)
				{
					for (int i=0;i<lvItems.Items.Count;i++)
					{
						RowListViewItem li = (RowListViewItem)lvItems.Items[i];
						li.RemoveColumn(m_iColumn,res == DialogResult.Yes);
					}
				}
			}
			EnableItems();
		}
		private void EditRow(object sender, System.EventArgs e)
		{
			AddRowForm frm = new AddRowForm();
			frm.AtBottom = true;

			// Reached only from the menu, which offers this action only when the right-click
			// landed on a row and selected it.
			RowListViewItem r = (RowListViewItem)lvItems.SelectedItems[0];
			// Maps the row back to dialog modes: no header means empty, a header without a
			// subheader means text only, and anything else is data, with "!SUMMARY" meaning
			// summary.
			if (r.Header.Length==0) frm.IsEmpty = true;
			else
			{
				if (r.SubHeader.Length==0) 
				{
					frm.TextOnly = true;
					frm.Header = r.Header;
				}
				else
				{
					frm.IsData = true;
					frm.Header = r.Header;
					if (r.SubHeader=="!SUMMARY")
						frm.IsSummary = true;
					else
					{
						frm.SubHeader = r.SubHeader;
					}
				}
			}

			frm.Messages1 = r.Messages1;
			frm.Messages2 = r.Messages2;

			if (frm.ShowDialog()==DialogResult.OK)
			{
				Report rp = new Report();
				rp.ReportTitle = frm.Header;
				if (frm.IsEmpty || frm.TextOnly) 
				{
				}
				else if (frm.IsSummary)
					rp.SubTitle = "!SUMMARY";
				else if (frm.IsData)
				{
					rp.SubTitle = frm.SubHeader;
				}
				rp.Message1 = frm.Messages1;
				rp.Message2 = frm.Messages2;
				// On OK, a new Report built from the dialog replaces the row's SubReport; Cancel
				// leaves it untouched.
				r.SubReport = rp;
			}
			frm.Close();
			frm.Dispose();
			EnableItems();
		}
		private void EditColumn(object sender, System.EventArgs e)
		{
			AddColumnForm frm = new AddColumnForm();
			frm.AtBottom = true;
			// Uses the column recorded at the last right-click. BuildCtxMenu offers this action
			// only for index 1 or higher.
			QueryColumnHeader h = ((QueryColumnHeader)lvItems.Columns[m_iColumn]);
			if (h.Header.Length == 0) frm.IsEmpty = true;
			else 
			{
				frm.Header = h.Header;
				frm.CssClass = h.Format;
			}
			if (frm.ShowDialog()==DialogResult.OK)
			{
				h.Header = frm.Header;
				h.Format = frm.CssClass;
			}
			frm.Close();
			frm.Dispose();
			EnableItems();
		}
		private void EditField(object sender, System.EventArgs e)
		{
			AddFieldForm frm = new AddFieldForm();
            frm.SetQueries(GetQueries());
			frm.SetSections(GetSections());
			frm.ParentFrm = this;
			// Number of data columns, not counting the label column.
			frm.Columns = lvItems.Columns.Count - 1;
			CellListViewSubItem c = (CellListViewSubItem)((RowListViewItem)lvItems.SelectedItems[0]).SubItems[this.m_iColumn];
			frm.FieldValue = c.Field;
			frm.CssClass = c.Format;
			// A cell counts as a summary when its row is a "!SUMMARY" row or its column title
			// starts with "TOTAL" in any case.
			frm.Summary = (((RowListViewItem)lvItems.SelectedItems[0]).SubHeader == "!SUMMARY" || 
				lvItems.Columns[this.m_iColumn].Text.ToUpper().StartsWith("TOTAL"));
			if (frm.ShowDialog()==DialogResult.OK)
			{
				// On OK the sub-item is replaced by a new cell rather than edited in place.
				lvItems.SelectedItems[0].SubItems[this.m_iColumn] = 
					new CellListViewSubItem(frm.FieldValue,frm.CssClass);
			}
			frm.Close();
			frm.Dispose();
			EnableItems();
		}
		/// <summary>
		/// Distinct non-empty row headers in list order. Returns null instead of an empty array
		/// when there are none.
		/// </summary>
		public string[] GetSections()
		{
			StringCollection sc = new StringCollection();
			for (int i=0;i<lvItems.Items.Count;i++)
			{
				RowListViewItem li = (RowListViewItem)lvItems.Items[i];
				if (li.Header!="") 
				{
					if (!sc.Contains(li.Header))
						sc.Add(li.Header);
				}
			}
			if (sc.Count==0) return null;
			string[] arr = new string[sc.Count];
			for (int i=0;i<sc.Count;i++)
				arr[i] = sc[i];
			return arr;
		}
		public string[] GetQueries()
		{
			return Database.GetAllQueryUserNamesAndNames(DorteRen.Database.QUERY_TYPE.ANY);
		}
		/// <summary>
		/// Subheaders of every row whose header equals the name exactly. Duplicates and empty
		/// subheaders are kept, and no match gives an empty array.
		/// </summary>
		public string[] GetRowsForSection(string sSectionName)
		{
			ArrayList al = new ArrayList();
			for (int i=0;i<lvItems.Items.Count;i++)
			{
				RowListViewItem li = (RowListViewItem)lvItems.Items[i];
				if (li.Header == sSectionName)
					al.Add(li.SubHeader);
			}
			string[] arr = new string[al.Count];
			for (int i=0;i<al.Count;i++)
				arr[i] = (string)al[i];
			return arr;
		}
	}

	/// <summary>
	/// Column header that stores a CSS format beside its text; Header is another name for Text.
	/// </summary>
	public class QueryColumnHeader : ColumnHeader
	{
		private string m_Format = "";
		
		public QueryColumnHeader(string sText)
		{
			Header = sText;
		}

		public string Format
		{
			get { return m_Format; }
			set { m_Format = value; }
		}
		public string Header
		{
			get {return Text;}
			set {Text = value;}
		}
	
	}
	/// <summary>
	/// Grid cell whose Field setter also sets the displayed Text. Format is stored but not shown.
	/// </summary>
	public class CellListViewSubItem : ListViewItem.ListViewSubItem
	{
		private string m_Field = "";
		private string m_Format = "";

		public CellListViewSubItem()
		{
		}
		public CellListViewSubItem(string sField,string sFormat)
		{
			Field = sField;
			Format = sFormat;
		}

		public string Field
		{
			get {return m_Field;}
			set 
			{
				m_Field = value;
				Text = m_Field;
			}
		}
		public string Format
		{
			get {return m_Format;}
			set 
			{
				m_Format = value;
			}
		}
	
	}

}
