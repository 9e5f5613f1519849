/*
 * Runs the LDAP wizard step that sets the start container, the object type (user or computer) and
 * the import and active-rule flags on the shared ERP_LDAPAddon. A LDAPBrowseForm is built once
 * from the inherited AdRoot and AdRootDSE and is reused by Browse to fill the container box.
 * UpdateForm copies addon values into the controls and UpdateObject copies them back. GoToNext
 * passes the same addon to LDAPWiz3Form and shows it modally, so the caller refreshes after the sync.
 */
using SolneNix.Utility;
using DorteRen.DTS;
using DorteRen.WinConsole;
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace DorteRen.ERP
{
	/// <summary>
	/// Summary description for LDAPWiz2Form.
	/// </summary>
	public class LDAPWiz2Form : LDAPForm {
		public ERP_LDAPAddon AddOn {
			get {
				return m_addon;
			}
			set {
				if(value != null)
					m_addon = value;
			}

		}
		private System.ComponentModel.IContainer components = null;
		/// <summary>
		/// The addon starts non-null so UpdateForm works even if AddOn is never assigned; null
		/// assignments are ignored.
		/// </summary>
		private ERP_LDAPAddon m_addon = new ERP_LDAPAddon();
		
		/// <summary>
		/// The browse tree is built here once, so each Browse click reuses it.
		/// </summary>
		public LDAPWiz2Form() {
			InitializeComponent();
			m_frm = new LDAPBrowseForm();
			m_frm.AdRoot = AdRoot;
			m_frm.AdRootDSE = AdRootDSE;
			m_frm.BuildTree();
		}
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if(disposing) {
				if(components != null) {
					components.Dispose();
				}
				if(m_frm != null)
					m_frm.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LDAPWiz2Form));
			this.txtLevel = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.btnBrowse = new System.Windows.Forms.Button();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.chkActive = new System.Windows.Forms.CheckBox();
			this.rbComputer = new System.Windows.Forms.RadioButton();
			this.rbUser = new System.Windows.Forms.RadioButton();
			this.checkBox1 = new System.Windows.Forms.CheckBox();
			this.groupBox1.SuspendLayout();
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
			// txtLevel
			// 
			resources.ApplyResources(this.txtLevel, "txtLevel");
			this.txtLevel.Name = "txtLevel";
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// btnBrowse
			// 
			resources.ApplyResources(this.btnBrowse, "btnBrowse");
			this.btnBrowse.Name = "btnBrowse";
			this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.chkActive);
			this.groupBox1.Controls.Add(this.rbComputer);
			this.groupBox1.Controls.Add(this.rbUser);
			this.groupBox1.Controls.Add(this.checkBox1);
			resources.ApplyResources(this.groupBox1, "groupBox1");
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.TabStop = false;
			// 
			// chkActive
			// 
			this.chkActive.Checked = true;
			this.chkActive.CheckState = System.Windows.Forms.CheckState.Checked;
			resources.ApplyResources(this.chkActive, "chkActive");
			this.chkActive.Name = "chkActive";
			// 
			// rbComputer
			// 
			resources.ApplyResources(this.rbComputer, "rbComputer");
			this.rbComputer.Name = "rbComputer";
			// 
			// rbUser
			// 
			this.rbUser.Checked = true;
			resources.ApplyResources(this.rbUser, "rbUser");
			this.rbUser.Name = "rbUser";
			this.rbUser.TabStop = true;
			// 
			// checkBox1
			// 
			this.checkBox1.Checked = true;
			this.checkBox1.CheckState = System.Windows.Forms.CheckState.Checked;
			resources.ApplyResources(this.checkBox1, "checkBox1");
			this.checkBox1.Name = "checkBox1";
			this.checkBox1.CheckedChanged += new System.EventHandler(this.checkBox1_CheckedChanged);
			// 
			// LDAPWiz2Form
			// 
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.btnBrowse);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.txtLevel);
			this.Name = "LDAPWiz2Form";
			this.Controls.SetChildIndex(this.txtLevel, 0);
			this.Controls.SetChildIndex(this.label1, 0);
			this.Controls.SetChildIndex(this.Next, 0);
			this.Controls.SetChildIndex(this.btnBrowse, 0);
			this.Controls.SetChildIndex(this.groupBox1, 0);
			this.Controls.SetChildIndex(this.Back, 0);
			this.Controls.SetChildIndex(this.Cancel, 0);
			this.groupBox1.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
		private System.Windows.Forms.TextBox txtLevel;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button btnBrowse;

		LDAPBrowseForm m_frm;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.CheckBox checkBox1;
		private System.Windows.Forms.RadioButton rbUser;
		private System.Windows.Forms.RadioButton rbComputer;
		private System.Windows.Forms.CheckBox chkActive;

		/// <summary>
		/// Turning off checkBox1 disables the object-type and active-rule controls without changing
		/// their values.
		/// </summary>
		private void checkBox1_CheckedChanged(object sender, System.EventArgs e) {
			rbComputer.Enabled = rbUser.Enabled = chkActive.Enabled = checkBox1.Checked;
		}
		/// <summary>
		/// IsCancelled is reset before each show so that an earlier cancel cannot block a new
		/// choice; the text changes only on a confirmed selection.
		/// </summary>
		private void btnBrowse_Click(object sender, System.EventArgs e) {
			m_frm.IsCancelled = false;
			m_frm.SelectContainer = true;
			m_frm.ShowDialog(this.Owner);
			if(m_frm.IsCancelled == false) {
				try {
					txtLevel.Text = m_frm.SelectedContainer;
				}
				catch {
				}
			}
		}

		#region Wizard Methods
		/// <summary>
		/// The next step shows modally after base.GoToNext, so this method returns once it is
		/// finished or cancelled.
		/// </summary>
		protected override void GoToNext() {
			LDAPWiz3Form frm = new LDAPWiz3Form();

			frm.AddOn = this.AddOn;
			frm.UpdateForm();
			this.SetPosition(this, frm);
			base.GoToNext();
			frm.ShowDialog(this.Owner);
		}
		public override void UpdateForm() {
			txtLevel.Text = AddOn.StartContainer;
			// Any type other than Computer selects the user option.
			if(AddOn.oType == ERP_LDAPAddon.Type.Computer)
				rbComputer.Checked = true;
			else
				rbUser.Checked = true;
			checkBox1.Checked = AddOn.DTSImport;
			chkActive.Checked = AddOn.ActiveRule;
		}
		protected override void UpdateObject() {
			AddOn.StartContainer = txtLevel.Text;
			if(rbComputer.Checked)
				AddOn.oType = ERP_LDAPAddon.Type.Computer;
			else
				AddOn.oType = ERP_LDAPAddon.Type.User;
			AddOn.DTSImport = checkBox1.Checked;
			AddOn.ActiveRule = chkActive.Checked;
		}
		#endregion
		protected override void OnHelpRequested(HelpEventArgs hevent) {
			try {
				hevent.Handled = true;
			}
			catch {
			}
		}

	}
}
