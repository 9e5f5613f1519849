/*
 * A dialog that, once given a database, lists the unit types in a combo and preselects the type
 * already bound to the "Scopes" attribute. On OK it finds or creates the typed type, binds
 * "Scopes" to it and saves its ID in a static shared by all instances. It then adds each scope
 * value as a unit with an attached value, logging each outcome. Finally it passes the time read
 * before the run to DeleteOldImported. The Database setter must be called before OK, because the
 * click handler uses bu directly.
 */
namespace DorteRen.ERP
{
	using SolneNix.QuabeRex;
	using DorteRen.Database;
	using Microsoft.Win32;
	using System;
	using System.Windows.Forms;
	using Utility;

	/// <summary>
	/// Summary description for ScopeSyncWizForm.
	/// </summary>
	public class ScopeSyncWizForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.ComboBox cbOrgTypes;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.TextBox txtMessages;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		BUDatabase bu = null;
		/// <summary>
		/// Static, so every instance reads and overwrites the same value; it starts at 1 until a
		/// successful OK stores the chosen type's ID.
		/// </summary>
		private static int m_OrgType = 1;

		/// <summary>
		/// The QuabeRex class of this object.
		/// </summary>
		public DorteRen.Database.BUDatabase Database
		{
			set
			{
				bu = value;

				// Fill the drop-downs based on information from the BUDatabase 
				if(bu != null)
				{
					OrgType [] Types = bu.GetAllOrgTypes();

					if(Types != null)
					{
						for(int i=0;i<Types.Length;i++)
							cbOrgTypes.Items.Add(Types[i].Name);
					}

					// Preselects the type currently bound to "Scopes"; any exception from setting
					// the text is ignored, leaving the combo unselected.
					OrgType Type = bu.GetOrgTypeForAttribute("Scopes");
					if(Type != null)
					{
						try{cbOrgTypes.Text = Type.Name;}catch{}
					}
				}
				// Runs even when the value is null, so the OK button still reflects whatever text
				// the combo holds.
				EnableItems();
				DorteRen.Utility.MPComboBox.DropDownWidth(cbOrgTypes);
			}
			get
			{
				return bu;
			}
		}

		/// <summary>
		/// Gets/sets the OrgType that data is to be imported for.
		/// </summary>
		static public int OrgTypeID
		{
			set
			{
				m_OrgType = value;
			}
			get
			{
				return m_OrgType;
			}
		}

		public ScopeSyncWizForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			cbOrgTypes.TextChanged += new EventHandler(cbOrgTypes_TextChanged);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ScopeSyncWizForm));
			this.cbOrgTypes = new System.Windows.Forms.ComboBox();
			this.label1 = new System.Windows.Forms.Label();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.txtMessages = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// cbOrgTypes
			// 
			resources.ApplyResources(this.cbOrgTypes, "cbOrgTypes");
			this.cbOrgTypes.Name = "cbOrgTypes";
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// btnOK
			// 
			resources.ApplyResources(this.btnOK, "btnOK");
			this.btnOK.Name = "btnOK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			resources.ApplyResources(this.btnCancel, "btnCancel");
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// txtMessages
			// 
			resources.ApplyResources(this.txtMessages, "txtMessages");
			this.txtMessages.Name = "txtMessages";
			// 
			// ScopeSyncWizForm
			// 
			resources.ApplyResources(this, "$this");
			this.ControlBox = false;
			this.Controls.Add(this.txtMessages);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.cbOrgTypes);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "ScopeSyncWizForm";
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			// The lookup is by the typed name, so a name not in the list creates a new type; if
			// the add returns NOT_EXIST, a message is shown and the dialog stays open with OK
			// still visible.
			OrgType OT = bu.GetOrgType(cbOrgTypes.Text);
			if(OT == null)
			{
				OT = new OrgType();
				OT.Name = cbOrgTypes.Text;
				OT.ID = bu.AddOrgType(OT);
				if(OT.ID == SolneNix.QuabeRex.QuabeRex.NOT_EXIST)
				{
					MessageBox.Show(string.Format(Properties.Resources.Could_not_add_as_an_org_type1, OT.Name, bu.LastError));
					return;
				}
			}
			if(OT != null)
			{
				// Set the Org Attribute
				if(!bu.SaveFieldText("Scopes",OT.ID))
				{
					MessageBox.Show(string.Format(Properties.Resources.Could_not_add_attribute_for1, OT.Name, bu.LastError));
					return;
				}
				OrgTypeID = OT.ID;

				// Get the last date we imported..
				DateTime DT = Database.GetLastImported(OrgTypeID);


				// Now get all the scope values and import them
				OrgValue [] Vals = Database.GetScopeValues();
				if(Vals != null)
				{
					// A failure on one value is logged and the loop moves on; AddValue is only
					// tried when AddBU returned a real ID.
					for(int i=0;i<Vals.Length;i++)
					{
						int OrgID = Database.AddBU(Vals[i].Value,OrgTypeID,true,true);
						if(OrgID == QuabeRex.NOT_EXIST)
						{
							AddToTextBox(string.Format(Properties.Resources.Could_not_add_org_unit,Vals[i].Value, Database.LastError));
						}
						else
						{
							AddToTextBox(string.Format(Properties.Resources.Added_org_unit1,Vals[i].Value));

							if(!Database.AddValue(OrgID,Vals[i],true))
								AddToTextBox(string.Format(Properties.Resources.Could_not_add_value1,Vals[i].Value, Database.LastError));
							else
								AddToTextBox(string.Format(Properties.Resources.Added_value1, Vals[i].Value));

						}
					}
				}
				// Also runs when no scope values were returned.
				if(!Database.DeleteOldImported(DT,OrgTypeID))
					AddToTextBox(string.Format(Properties.Resources.Could_not_delete_mappings_that1, Database.LastError));
			}
			// After a run, OK is hidden and the only way out is the relabelled Cancel button,
			// which reports DialogResult.Cancel even after a successful import.
			btnCancel.Text = Properties.Resources.Done;
			btnOK.Visible = false;
			txtMessages.Enabled = true;
		}
		private void AddToTextBox(string sText)
		{
			// New lines are prepended, so the newest message is at the top; Refresh repaints the
			// box between messages while the loop keeps the UI thread busy.
			txtMessages.Text = sText + "\r\n" + txtMessages.Text;
			txtMessages.Refresh();
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
			// Hide rather than Close keeps the instance alive for the caller.
			Hide();
		}

		private void cbOrgTypes_TextChanged(object sender, System.EventArgs e)
		{
			EnableItems();
		}
		private void EnableItems()
		{
			btnOK.Enabled = (cbOrgTypes.Text.Length > 0);
		}
	}
}
