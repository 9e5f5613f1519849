/*
 * Runs the server and credentials step of the LDAP wizard. The constructor loads the saved "ERP
 * LDAP Sync Config" into an ERP_LDAPAddon; with no saved config, it defaults to anonymous access
 * with the local host name as server. UpdateForm copies the addon into the fields and UpdateObject
 * copies them back. GoToNext hands the same addon to LDAPWiz2Form and takes it back when that form
 * closes.
 */
using DorteRen.DTS;
using SolneNix.Utility;
using System.Windows.Forms;
using System.ComponentModel;

namespace DorteRen.ERP
{
	/// <summary>
	/// Summary description for LDAPWiz1Form.
	/// </summary>
	public class LDAPWiz1Form : DorteRen.DTS.LDAPWiz1 {
		/// <summary>
		/// A null assignment is ignored, so an addon that is already loaded is never cleared.
		/// </summary>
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
		private ERP_LDAPAddon m_addon = null;

		/// <summary>
		/// The config is read through a read-only connection string; user and password boxes are
		/// disabled only in the default anonymous case.
		/// </summary>
		public LDAPWiz1Form() {
			InitializeComponent();
			Database.AddonDatabase ad = new Database.AddonDatabase(
				SolneNix.QuabeRex.QuabeRex.GetReadonlyConString);
			Database.ADDON_CONFIG ac = ad.GetConfig("ERP LDAP Sync Config");

			if(ac != null) {
				m_addon = new ERP_LDAPAddon();
				m_addon.LoadConfig(ac.Config);
			}
			else {
				chkAnon.Checked = true;
				txtUser.Enabled = false;
				txtPassword.Enabled = false;
				txtServer.Text = System.Net.Dns.GetHostName();
			}
		}
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if(disposing) {
				if(components != null) {
					components.Dispose();
				}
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
			this.SuspendLayout();
			// 
			// Back
			// 
			this.Back.Location = new System.Drawing.Point(108, 235);
			this.Back.TabIndex = 4;
			// 
			// Next
			// 
			this.Next.Location = new System.Drawing.Point(189, 235);
			this.Next.TabIndex = 5;
			// 
			// Cancel
			// 
			this.Cancel.Location = new System.Drawing.Point(270, 235);
			this.Cancel.TabIndex = 6;
			// 
			// LDAPWiz1Form
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(352, 269);
			this.Name = "LDAPWiz1Form";
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// AddOn is read back after the modal next step closes, so any addon that step holds
		/// replaces this one.
		/// </summary>
		protected override void GoToNext() {
			LDAPWiz2Form frm = new LDAPWiz2Form();

			frm.AddOn = this.AddOn;
			frm.UpdateForm();
			this.SetPosition(this, frm);
			this.Hide();
			frm.ShowDialog(this.Owner);
			if(frm.GoneBack) {
				this.SetPosition(frm, this);
				this.Show();
			}
			AddOn = frm.AddOn;
			frm.Close();
			frm.Dispose();
		}
		/// <summary>
		/// The password is stored with EncryptDecrypt.ToSecureString, and the DC comes from the
		/// root DSE's defaultNamingContext.
		/// </summary>
		protected override void UpdateObject() {
			if(m_addon == null)
				m_addon = new ERP_LDAPAddon();
			m_addon.Server.Name = txtServer.Text;
			m_addon.Server.Anonymous = chkAnon.Checked;
			m_addon.Server.User = txtUser.Text;
			m_addon.Server.Password = EncryptDecrypt.ToSecureString(txtPassword.Text);
			m_addon.Server.DC = (string)LDAPForm.AdRootDSE.Properties["defaultNamingContext"].Value;
		}
		/// <summary>
		/// With no addon, nothing is copied, so the constructor's defaults stay on screen.
		/// </summary>
		public override void UpdateForm() {
			if(m_addon != null) {
				txtServer.Text = m_addon.Server.Name;
				chkAnon.Checked = m_addon.Server.Anonymous;
				txtUser.Text = m_addon.Server.User;
				txtPassword.Text = EncryptDecrypt.ToInsecureString(m_addon.Server.Password);
				Config = null;
				base.UpdateForm();
			}
		}

		/// <summary>
		/// F1 is marked handled so no further help processing runs.
		/// </summary>
		protected override void OnHelpRequested(HelpEventArgs hevent) {
			try {
				hevent.Handled = true;
			}
			catch {
			}
		}
	}
}
