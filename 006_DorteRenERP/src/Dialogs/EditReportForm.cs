/*
 * Edits the name and description of a stored report (Manage Reports); the caller saves it
 * unless Cancelled.
 */
using System;
using System.Windows.Forms;
using DorteRen.Database;
using DorteRen.WinConsole;

namespace DorteRen.ERP
{
	public class EditReportForm : OKCancelForm
	{
		private TextBox txtName = new TextBox();
		private TextBox txtDescription = new TextBox();
		private ReportItem m_Report;

		public EditReportForm()
		{
			ClientSize = new System.Drawing.Size(460, 100);
			// AddRow moves y down 28 per row, so y is 68 after two rows and Finish makes the
			// client area 112 high.
			int y = 12;
			DialogLayout.AddRow(this, ref y, Properties.Resources.Name, txtName);
			DialogLayout.AddRow(this, ref y, Properties.Resources.Description, txtDescription);
			DialogLayout.Finish(this, btnOK, btnCancel, y, Properties.Resources.Edit_Report);
		}

		public ReportItem Report
		{
			get { return m_Report; }
			set
			{
				// Loads the boxes from the report; null clears them and leaves nothing for OK to
				// write back to.
				m_Report = value;
				txtName.Text = value == null ? "" : value.Name;
				txtDescription.Text = value == null ? "" : value.Description;
			}
		}

		protected override void btnOK_Click(object sender, EventArgs e)
		{
			// A blank name keeps the dialog open because the base handler, which closes it, is not
			// reached.
			if (txtName.Text.Trim().Length == 0) return;
			if (m_Report != null)
			{
				m_Report.Name = txtName.Text.Trim();
				// The name is stored trimmed, the description exactly as typed.
				m_Report.Description = txtDescription.Text;
			}
			base.btnOK_Click(sender, e);
		}
	}
}
