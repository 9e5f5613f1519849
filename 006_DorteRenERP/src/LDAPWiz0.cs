/*
 * Runs the first LDAP wizard step, where the user picks or types an organization type. Database
 * must be set before UpdateForm, which fills the combo box and preselects the type linked to the
 * "Computer.LDAP Container" attribute. Next is enabled only while the combo text is non-empty. On
 * Next, an unknown name is added as a new org type with that attribute, and its ID is kept in the
 * static OrgTypeID before LDAPWiz1Form opens modally.
 */
using DorteRen.Database;
using DorteRen.DTS;
using DorteRen.WinConsole;
using System;
using System.ComponentModel;
using DorteRen.ERP.Properties;
using System.Windows.Forms;
using SolneNix.Utility;

namespace DorteRen.ERP
{
	public class LDAPWiz0 : WizardForm {
		public BUDatabase Database {
			get {
				return bu;
			}
			set {
				bu = value;
			}
		}
		/// <summary>
		/// The value is static, so later steps can read the chosen type without a reference to this
		/// form; it stays 1 until a Next succeeds.
		/// </summary>
		public static int OrgTypeID {
			get {
				return m_OrgType;
			}
			set {
				m_OrgType = value;
			}
		}
		private Label label1;
		private System.ComponentModel.IContainer components = null;
		private BUDatabase bu = null;
		private static int m_OrgType = 1;
		private ComboBox cbOrgTypes;

		public LDAPWiz0() {
			InitializeComponent();
			cbOrgTypes.TextChanged +=new EventHandler(cbOrgTypes_TextChanged);
		}

		private void cbOrgTypes_TextChanged(object sender, EventArgs e) {
			EnableNext();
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LDAPWiz0));
			this.label1 = new System.Windows.Forms.Label();
			this.cbOrgTypes = new System.Windows.Forms.ComboBox();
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
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// cbOrgTypes
			// 
			resources.ApplyResources(this.cbOrgTypes, "cbOrgTypes");
			this.cbOrgTypes.Name = "cbOrgTypes";
			this.cbOrgTypes.SelectedIndexChanged += new System.EventHandler(this.cbOrgTypes_SelectedIndexChanged);
			// 
			// LDAPWiz0
			// 
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.cbOrgTypes);
			this.Controls.Add(this.label1);
			this.Name = "LDAPWiz0";
			this.Controls.SetChildIndex(this.Next, 0);
			this.Controls.SetChildIndex(this.label1, 0);
			this.Controls.SetChildIndex(this.cbOrgTypes, 0);
			this.Controls.SetChildIndex(this.Back, 0);
			this.Controls.SetChildIndex(this.Cancel, 0);
			this.ResumeLayout(false);

		}
		#endregion
		
		/// <summary>
		/// Without a Database, the list stays empty and only the Next button state is refreshed.
		/// </summary>
		public override void UpdateForm() {
			if(Database != null) {
				OrgType[] ots = bu.GetAllOrgTypes();
				if(ots != null) {
					for(int i = 0; i < ots.Length; i++)
						cbOrgTypes.Items.Add(ots[i].Name);
				}
				OrgType ot = bu.GetOrgTypeForAttribute("Computer.LDAP Container");
				if(ot != null) {
					// A failure to set the preselected text is ignored, which leaves the combo box
					// as the user sees it.
					try {
						cbOrgTypes.Text = ot.Name;
					}
					catch {
					}
				}
			}
			EnableNext();
		}
		
		protected override void EnableNext() {
			Next.Enabled = (cbOrgTypes.Text.Length > 0);
		}

		/// <summary>
		/// For a typed name not yet stored, AddOrgType must return an ID other than NOT_EXIST, and
		/// the attribute must then be saved for that ID. Either failure shows a message and
		/// returns, leaving OrgTypeID unchanged and the wizard on this step.
		/// </summary>
		protected override void Next_Click(object sender, EventArgs e) {
			OrgType ot = bu.GetOrgType(cbOrgTypes.Text);
			if(ot == null) {
				ot = new OrgType();
				ot.Name = cbOrgTypes.Text;
				ot.ID = bu.AddOrgType(ot);
				if(ot.ID == SolneNix.QuabeRex.QuabeRex.NOT_EXIST) {
					MessageBox.Show(string.Format(Resources.Could_not_add_as_an_org_type, ot.Name, bu.LastError));
					return;
				}
				if(!bu.SaveFieldText("Computer.LDAP Container", ot.ID, "Device.LDAP Container")) {
					MessageBox.Show(Resources.Could_not_add_attribute_for + ot.Name + " " + bu.LastError);
					return;
				}
			}
			if(ot != null)
				OrgTypeID = ot.ID;
			base.Next_Click (sender, e);
		}
		/// <summary>
		/// This form hides while the next step runs modally, reappears at that step's position only
		/// if the user went back, and closes the next form in either case.
		/// </summary>
		protected override void GoToNext() {
			LDAPWiz1Form frm = new LDAPWiz1Form();

			frm.UpdateForm();
			this.SetPosition(this, frm);
			this.Hide();
			frm.ShowDialog(this.Owner);
			if(frm.GoneBack) {
				this.SetPosition(frm, this);
				this.Show();
			}
			frm.Close();
		}

		private void cbOrgTypes_SelectedIndexChanged(object sender, EventArgs e) {
			EnableNext();
		}
	}
}
