/*
 * Asks for the name of a file to import from (Save = false) or export to (Save = true): a typed
 * path or one picked with the file dialog. ShowDialog answers OK once a name is given.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace DorteRen.ERP
{
	public class FileSaveForm : Form
	{
		public Label DisplayText = new Label();
		private TextBox txtFile = new TextBox();
		private Button btnBrowse = new Button();
		private Button btnOK = new Button();
		private Button btnCancel = new Button();

		public bool Save;
		public string Extensions = "All files|*.*";
		public string DefaultExtension = "";

		public FileSaveForm()
		{
			ClientSize = new Size(460, 110);
			DisplayText.SetBounds(12, 10, 436, 20);
			txtFile.SetBounds(12, 36, 350, 20);
			btnBrowse.SetBounds(370, 34, 78, 23);
			btnBrowse.Text = "...";
			btnOK.SetBounds(272, 76, 80, 23);
			btnCancel.SetBounds(368, 76, 80, 23);
			btnOK.Text = Properties.Resources.OK;
			btnCancel.Text = Properties.Resources.Cancel;
			btnCancel.DialogResult = DialogResult.Cancel;
			btnOK.Click += new EventHandler(btnOK_Click);
			btnBrowse.Click += new EventHandler(btnBrowse_Click);
			Controls.AddRange(new Control[] { DisplayText, txtFile, btnBrowse, btnOK, btnCancel });
			AcceptButton = btnOK;
			CancelButton = btnCancel;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
		}

		/// <summary>The chosen file; the default extension is added when the name has none.</summary>
		public string Filename
		{
			get
			{
				string name = txtFile.Text.Trim();
				if (name.Length > 0 && DefaultExtension.Length > 0 && Path.GetExtension(name).Length == 0)
					name += "." + DefaultExtension;
				return name;
			}
			set { txtFile.Text = value; }
		}

		private void btnBrowse_Click(object sender, EventArgs e)
		{
			FileDialog dlg = Save ? (FileDialog)new SaveFileDialog() : new OpenFileDialog();
			dlg.Filter = Extensions;
			dlg.DefaultExt = DefaultExtension;
			dlg.FileName = txtFile.Text;
			if (dlg.ShowDialog(this) == DialogResult.OK)
				txtFile.Text = dlg.FileName;
			dlg.Dispose();
		}

		private void btnOK_Click(object sender, EventArgs e)
		{
			if (Filename.Length == 0) return;
			DialogResult = DialogResult.OK;
		}
	}
}
