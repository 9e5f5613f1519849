/*
 * Adds or edits a row of a query report: an empty row, a text-only row (header), or a data row
 * (header and the query it counts, or the totals of the section); with the messages shown under
 * the row and, for a new row, whether it goes at the bottom or above the selected row.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DorteRen.ERP
{
	public class AddRowForm : Form
	{
		private RadioButton rbEmpty = new RadioButton();
		private RadioButton rbText = new RadioButton();
		private RadioButton rbData = new RadioButton();
		private CheckBox chkSummary = new CheckBox();
		private TextBox txtHeader = new TextBox();
		private TextBox txtSubHeader = new TextBox();
		private TextBox txtMessages1 = new TextBox();
		private TextBox txtMessages2 = new TextBox();
		private RadioButton rbBottom = new RadioButton();
		private RadioButton rbInsert = new RadioButton();
		private Button btnOK = new Button();
		private Button btnCancel = new Button();

		/// <summary>The section the selected row belongs to, shown in the title.</summary>
		public string Section = "";

		public AddRowForm()
		{
			Text = Properties.Resources.Add_Row;
			ClientSize = new Size(420, 330);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			rbEmpty.Text = Properties.Resources.Empty_Row;
			rbText.Text = Properties.Resources.Text_Only;
			rbData.Text = Properties.Resources.Data_Row;
			chkSummary.Text = Properties.Resources.Query_Totals;
			rbBottom.Text = Properties.Resources.Insert_at_Bottom;
			rbInsert.Text = Properties.Resources.Insert_where_clicked;
			rbEmpty.SetBounds(12, 10, 120, 22);
			rbText.SetBounds(140, 10, 120, 22);
			rbData.SetBounds(268, 10, 140, 22);
			Label l1 = Row(Properties.Resources.Row_Text, 42, txtHeader);
			Label l2 = Row(Properties.Resources.Query, 72, txtSubHeader);
			chkSummary.SetBounds(120, 98, 288, 22);
			Label l3 = new Label();
			l3.Text = Properties.Resources.Messages_to_include_underneath;
			l3.SetBounds(12, 126, 396, 20);
			txtMessages1.SetBounds(12, 148, 194, 80);
			txtMessages2.SetBounds(214, 148, 194, 80);
			txtMessages1.Multiline = txtMessages2.Multiline = true;
			rbBottom.SetBounds(12, 240, 190, 22);
			rbInsert.SetBounds(214, 240, 194, 22);
			Panel where = new Panel();
			where.SetBounds(0, 236, 420, 30);
			rbBottom.Top = rbInsert.Top = 4;
			where.Controls.Add(rbBottom);
			where.Controls.Add(rbInsert);
			btnOK.Text = Properties.Resources.OK;
			btnCancel.Text = Properties.Resources.Cancel;
			btnOK.SetBounds(246, 292, 75, 23);
			btnCancel.SetBounds(333, 292, 75, 23);
			btnOK.DialogResult = DialogResult.OK;
			btnCancel.DialogResult = DialogResult.Cancel;
			AcceptButton = btnOK;
			CancelButton = btnCancel;
			Controls.AddRange(new Control[] { rbEmpty, rbText, rbData, l1, txtHeader, l2, txtSubHeader, chkSummary, l3,
				txtMessages1, txtMessages2, where, btnOK, btnCancel });
			rbEmpty.CheckedChanged += delegate { EnableItems(); };
			rbText.CheckedChanged += delegate { EnableItems(); };
			rbData.CheckedChanged += delegate { EnableItems(); };
			chkSummary.CheckedChanged += delegate { EnableItems(); };
			rbData.Checked = true;
			rbBottom.Checked = true;
		}

		private Label Row(string text, int y, TextBox box)
		{
			Label l = new Label();
			l.Text = text;
			l.SetBounds(12, y + 2, 104, 20);
			box.SetBounds(120, y, 288, 20);
			return l;
		}

		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);
			if (Section.Length > 0) Text = Properties.Resources.Add_Row + " - " + Section;
		}

		private void EnableItems()
		{
			txtHeader.Enabled = !rbEmpty.Checked;
			chkSummary.Enabled = rbData.Checked;
			txtSubHeader.Enabled = rbData.Checked && !chkSummary.Checked;
		}

		/// <summary>A new row goes at the bottom; otherwise the user may insert it above the selected row.</summary>
		public bool AtBottom
		{
			set
			{
				rbInsert.Enabled = !value;
				if (value) rbBottom.Checked = true;
			}
		}

		public bool Insert
		{
			get { return rbInsert.Enabled && rbInsert.Checked; }
		}

		public bool IsEmpty
		{
			get { return rbEmpty.Checked; }
			set { rbEmpty.Checked = value; }
		}

		public bool TextOnly
		{
			get { return rbText.Checked; }
			set { rbText.Checked = value; }
		}

		public bool IsData
		{
			get { return rbData.Checked; }
			set { rbData.Checked = value; }
		}

		public bool IsSummary
		{
			get { return rbData.Checked && chkSummary.Checked; }
			set { chkSummary.Checked = value; }
		}

		public string Header
		{
			get { return rbEmpty.Checked ? "" : txtHeader.Text; }
			set { txtHeader.Text = value; }
		}

		public string SubHeader
		{
			get { return txtSubHeader.Text; }
			set { txtSubHeader.Text = value; }
		}

		public string[] Messages1
		{
			get { return Lines(txtMessages1); }
			set { txtMessages1.Lines = value ?? new string[0]; }
		}

		public string[] Messages2
		{
			get { return Lines(txtMessages2); }
			set { txtMessages2.Lines = value ?? new string[0]; }
		}

		private static string[] Lines(TextBox box)
		{
			return box.Text.Length == 0 ? null : box.Lines;
		}
	}

	/// <summary>The list of field names and SQL types of a SQL report; its type cells are edited by the page.</summary>
	public class EditableListView : ListView
	{
	}

	/// <summary>A saved query offered as the start of a new report.</summary>
	public class QueryItem
	{
		public string Name;
		public DorteRen.Utility.LDPRODUCT Product;
		public string ParentName;

		public string FullName
		{
			get { return ParentName + @"\" + Name; }
		}

		public override string ToString()
		{
			return FullName;
		}
	}
}
