/*
 * Builds a query (where clause) on inventory attributes: pick an attribute, an operator and a
 * value, add the line with AND or OR; the text can also be edited directly.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DorteRen.Database;

namespace DorteRen.WinConsole
{
	public class QueryForm : OKCancelForm
	{
		public CompAttrPicker2 Attributes = new CompAttrPicker2();
		private TextBox txtName = new TextBox();
		private Label lblName = new Label();
		private ComboBox cbOperator = new ComboBox();
		private TextBox txtValue = new TextBox();
		private ComboBox cbJoin = new ComboBox();
		private Button btnAdd = new Button();
		private TextBox txtQuery = new TextBox();

		public QueryForm()
		{
			ClientSize = new Size(640, 440);
			Attributes.SetBounds(8, 8, 300, 390);
			lblName.Text = "Name";
			lblName.SetBounds(316, 10, 60, 20);
			txtName.SetBounds(380, 8, 252, 20);
			cbJoin.DropDownStyle = cbOperator.DropDownStyle = ComboBoxStyle.DropDownList;
			cbJoin.Items.AddRange(new object[] { "AND", "OR" });
			cbJoin.SelectedIndex = 0;
			cbOperator.Items.AddRange(new object[] { "=", "<>", "<", ">", "<=", ">=", "LIKE", "NOT LIKE", "EXISTS", "NOT EXISTS" });
			cbOperator.SelectedIndex = 0;
			cbJoin.SetBounds(316, 40, 60, 21);
			cbOperator.SetBounds(380, 40, 90, 21);
			txtValue.SetBounds(476, 40, 156, 20);
			btnAdd.Text = "Add";
			btnAdd.SetBounds(557, 68, 75, 23);
			btnAdd.Click += new EventHandler(btnAdd_Click);
			txtQuery.Multiline = true;
			txtQuery.ScrollBars = ScrollBars.Vertical;
			txtQuery.SetBounds(316, 98, 316, 300);
			Controls.AddRange(new Control[] { Attributes, lblName, txtName, cbJoin, cbOperator, txtValue, btnAdd, txtQuery });
			btnOK.Text = "OK";
			btnCancel.Text = "Cancel";
			btnOK.Location = new Point(446, 408);
			btnCancel.Location = new Point(542, 408);
			StartPosition = FormStartPosition.CenterParent;
		}

		/// <summary>Whether the query name box is shown.</summary>
		public bool ShowQueryName
		{
			get { return txtName.Visible; }
			set { txtName.Visible = lblName.Visible = value; }
		}

		public string QueryName
		{
			get { return txtName.Text; }
			set { txtName.Text = value; }
		}

		public string QueryString
		{
			get { return txtQuery.Text.Trim(); }
			set { txtQuery.Text = value ?? ""; }
		}

		/// <summary>Adds "attribute operator value" for the selected attribute to the query.</summary>
		private void btnAdd_Click(object sender, EventArgs e)
		{
			SingleAttribute sa = Attributes.SelectedAttribute;
			if (sa == null) return;
			string op = cbOperator.Text;
			string line = "\"" + sa.BNF.Replace("\"", "") + "\" " + op;
			if (op != "EXISTS" && op != "NOT EXISTS")
				line += " \"" + txtValue.Text + "\"";	// WhereLine reads the value between double quotes
			string q = QueryString;
			QueryString = q.Length == 0 ? line : q + " " + cbJoin.Text + " " + line;
		}
	}
}
