/*
 * Runs the final wizard step, which reads organizational units from the configured directory
 * server and stores each one as a business unit, with its distinguished name as that unit's value.
 * The sync button starts ExecuteConfig on a background thread. That thread binds anonymously or
 * with the stored credentials, walks every organizationalUnit under the start container, prunes
 * units left from the previous import, and can run an LDAP import and save its configuration.
 * Progress reaches the message box through SetText, which moves calls onto the UI thread, and
 * finishing the wizard saves the add-on settings by name.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using DorteRen.WinConsole;
using DorteRen.Database;
using DorteRen.Utility;
using DorteRen.DTS;
using SolneNix.QuabeRex;
using SolneNix.Utility;


using System.DirectoryServices;
using System.Threading;


namespace DorteRen.ERP
{
	public class LDAPWiz3Form : LDAPForm
	{
		private System.Windows.Forms.Button btnSync;
		private System.Windows.Forms.TextBox txtMessages;
		private System.ComponentModel.IContainer components = null;
		private BUDatabase m_DB = null;

		public ERP_LDAPAddon AddOn 
		{
			get 
			{
				return m_addon;
			}
			set 
			{
				if (value != null)
					m_addon = (ERP_LDAPAddon)value;
			}
		}

		/// <summary>
		/// Settings from earlier wizard steps; the AddOn setter ignores null, so this default
		/// instance is kept when no value is passed.
		/// </summary>
		ERP_LDAPAddon m_addon = new ERP_LDAPAddon();
		/// <summary>
		/// Worker that runs ExecuteConfig; it is replaced before each later run because a Thread
		/// can be started only once.
		/// </summary>
		Thread m_th = null;

		LDAPImport ldap = null;

		public LDAPWiz3Form()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			Next.Text = Properties.Resources.Finish;

			m_DB = new BUDatabase(QuabeRex.GetReadonlyConString);

			Back.Visible = false;

			m_th = new Thread(new ThreadStart(ExecuteConfig));
			m_th.IsBackground = true;
			m_th.Name = "ExecuteConfig";
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if ( disposing )
			{
				if ( components != null )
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LDAPWiz3Form));
			this.btnSync = new System.Windows.Forms.Button();
			this.txtMessages = new System.Windows.Forms.TextBox();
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
			// btnSync
			// 
			resources.ApplyResources(this.btnSync, "btnSync");
			this.btnSync.Name = "btnSync";
			this.btnSync.Click += new System.EventHandler(this.btnSync_Click);
			// 
			// txtMessages
			// 
			resources.ApplyResources(this.txtMessages, "txtMessages");
			this.txtMessages.Name = "txtMessages";
			// 
			// LDAPWiz3Form
			// 
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.txtMessages);
			this.Controls.Add(this.btnSync);
			this.Name = "LDAPWiz3Form";
			this.ShowInTaskbar = true;
			this.Controls.SetChildIndex(this.Next, 0);
			this.Controls.SetChildIndex(this.Back, 0);
			this.Controls.SetChildIndex(this.Cancel, 0);
			this.Controls.SetChildIndex(this.btnSync, 0);
			this.Controls.SetChildIndex(this.txtMessages, 0);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		private void btnSync_Click(object sender, System.EventArgs e)
		{
			Next.Enabled = txtMessages.Enabled = btnSync.Enabled = false;
			WizardForm.m_bCancelled = false;

			// Any thread past Unstarted has already run, so it is replaced by a fresh background
			// thread set up the same way; the controls disabled above stay off until ExecuteConfig
			// turns them back on.
			if (m_th.ThreadState != System.Threading.ThreadState.Unstarted)
			{
				m_th = new Thread(new ThreadStart(ExecuteConfig));
				m_th.IsBackground = true;
				m_th.Name = "ExecuteConfig";
			}

			m_th.Start();
		}

		private void ExecuteConfig()
		{
			// Get the last import date so we know what to delete later
			DateTime dtLastImport = m_DB.GetLastImported(LDAPWiz0.OrgTypeID);
		
			DirectoryEntry baseEntry;
			DirectorySearcher dsLookForBaseOU;
			DirectoryEntry RootDSE;
			try 
			{
				// Anonymous servers get an anonymous RootDSE bind with an empty user and password;
				// otherwise the stored password is turned back into plain text for the bind.
				if (AddOn.Server.Anonymous)
					RootDSE = new DirectoryEntry("LDAP://" + AddOn.Server.Name + "/RootDSE", "", "", 
						AuthenticationTypes.Anonymous);
				else
					RootDSE = new DirectoryEntry("LDAP://" + AddOn.Server.Name + "/RootDSE", AddOn.Server.User, EncryptDecrypt.ToInsecureString(AddOn.Server.Password));
				// Mono's DirectoryEntry binds and reads the root DSE when its Name is first read.
				_ = RootDSE.Name;

				// With no start container, the search base is defaultNamingContext for anonymous
				// binds or the server root for credentialed ones. With a container, it is prefixed
				// to defaultNamingContext, so "OU=Sales" gives "OU=Sales,DC=corp,DC=local".
				if (AddOn.StartContainer.Length == 0)
				{
					if (AddOn.Server.Anonymous)
						baseEntry = new DirectoryEntry("LDAP://" + AddOn.Server.Name + "/" + (string)RootDSE.Properties["defaultNamingContext"].Value);
					else
						baseEntry = new DirectoryEntry("LDAP://" + AddOn.Server.Name, AddOn.Server.User, EncryptDecrypt.ToInsecureString(AddOn.Server.Password));
				}
				else
				{
					if (AddOn.Server.Anonymous)
						baseEntry = new DirectoryEntry("LDAP://" + 
							AddOn.Server.Name + "/" + AddOn.StartContainer + "," + 
							(string)RootDSE.Properties["defaultNamingContext"].Value);
					else
						baseEntry = new DirectoryEntry("LDAP://" + 
							AddOn.Server.Name + "/" + 
							AddOn.StartContainer + "," + 
							(string)RootDSE.Properties["defaultNamingContext"].Value, 
							AddOn.Server.User, 
							EncryptDecrypt.ToInsecureString(AddOn.Server.Password));
				}

				dsLookForBaseOU = new DirectorySearcher(baseEntry); 
			}
			catch (Exception ex)
			{
				SetText(Properties.Resources.Error1 + ex.Message + ".");
				EnableItems(true);
				return;
			}

			string sDefaultDC = (string)RootDSE.Properties["defaultNamingContext"].Value;
			dsLookForBaseOU = new DirectorySearcher(baseEntry);
			// Searches the whole subtree for organizational units, paging 100 entries at a time so
			// that large directories come back in full.
			dsLookForBaseOU.Filter = "(objectClass=organizationalUnit)";
			dsLookForBaseOU.SearchScope = SearchScope.Subtree;
			dsLookForBaseOU.PageSize = 100;
			
			SearchResultCollection mySearchResultCol;
			try
			{
				mySearchResultCol = dsLookForBaseOU.FindAll();
			}
			catch (Exception ex)
			{
				// e.g. a start container that is not in the directory
				SetText(Properties.Resources.Error1 + ex.Message + ".");
				EnableItems(true);
				return;
			}
			string sDistinguishedName;
			DirectoryEntry de;
			foreach (SearchResult mySR in mySearchResultCol)
			{
				try
				{
					sDistinguishedName = "";
					de = mySR.GetDirectoryEntry();
					// Only organizationalUnit entries are added, and the shared cancel flag is
					// checked after each result; an exception on one entry is reported and the
					// loop moves on.
					switch(de.SchemaClassName)
					{
						case "organizationalUnit":
							sDistinguishedName = (string)de.Properties["distinguishedName"].Value;
							if (sDistinguishedName.Length > 0 && sDistinguishedName.ToUpper().Trim() != "DOMAIN CONTROLLERS")
							{
								AddOU(sDistinguishedName, sDefaultDC);
							}
							break;
						default:
							break;
					}

					if (WizardForm.m_bCancelled) break;
				}
				catch (Exception ex)
				{
					SetText(Properties.Resources.Error_retrieving_object + ex.Message);
				}
			}

			// Delete any org units that were not existing in the last import, unless it was cancelled
			if (!WizardForm.m_bCancelled && !m_DB.DeleteOldImported(dtLastImport, LDAPWiz0.OrgTypeID))
				SetText(Properties.Resources.Could_not_delete_mappings_that);

			// Add the default mappings to the ldap config
			if (AddOn.DTSImport)
			{
				// The first mapping keeps the container part of each distinguishedName by dropping
				// its first RDN, so "CN=PC1,OU=Sales,DC=corp" returns "OU=Sales,DC=corp".
				ldap = new LDAPImport();
				ldap.Server = AddOn.Server;
				ldap.StartContainer = AddOn.StartContainer;
				
				LDAPItem lItem1 = new LDAPItem();
				lItem1.DB = "Computer.LDAP Container";
				lItem1.LDAP = "distinguishedName";
				lItem1.RegEx = "[^,]*,(.*)";
				lItem1.ReturnExpression = "$1";
				ldap.Items.Add(lItem1);

				LDAPItem mapField = new LDAPItem();
				// The match field pairs database records with directory objects: login name with
				// sAMAccountName for users, and device name with cn otherwise.
				if (AddOn.oType == ERP_LDAPAddon.Type.User)
				{
					mapField.DB = "Computer.Login Name";
					mapField.LDAP = "sAMAccountName";
				}
				else
				{
					mapField.DB = "Computer.Device Name";
					mapField.LDAP = "cn";
				}
				
				ldap.MapField = mapField;
				ldap.IsImport = true;
				ldap.SubTree = true;
				ldap.ObjectType = AddOn.oType.ToString().ToLower();

				AddonDatabase db = new AddonDatabase(DorteRen.Database.LDMS.ConnectionString);
				ldap.Text = txtMessages;
				if (!WizardForm.m_bCancelled)
					ldap.ExecuteNow(db, null, null);

				// Save this data out so the LDAP DTS can refer to it.
				ADDON_CONFIG cfg = new ADDON_CONFIG();
				// Saved as a system entry under a fixed name; looking that name up first means a
				// rerun updates the existing row by its ID instead of adding a second one.
				cfg.Name = "Report Club Container Import - DO NOT MODIFY";
				cfg.Product = "DTS80";
				cfg.Config = ldap.GetConfig();
				cfg.Active = AddOn.ActiveRule;
				cfg.System = true;
				cfg.Type = db.GetAddOnType("LDAP");
				
				ADDON_CONFIG retCfg = null;
				retCfg = db.GetConfig(cfg.Name);

				if (retCfg != null)
				{
					cfg.ID = retCfg.ID;
					if (!db.UpdateConfig(cfg))
						MessageBox.Show(Properties.Resources.There_was_an_error_saving_the + Database.LastError);
				}
				else
				{
					if (db.AddConfig(cfg) == QuabeRex.NOT_EXIST)
						MessageBox.Show(Properties.Resources.There_was_an_error_saving_the + Database.LastError);
				}

			}

			if (WizardForm.m_bCancelled)
				SetText(Properties.Resources.Cancelled_by_user);

			// Clean up flags and labels
			EnableItems(true);
		}

		/// <summary>
		/// Turns a DN into a dotted business-unit name. With DC "DC=corp,DC=local",
		/// "OU=Boston,OU=Sales,DC=corp,DC=local" loses the DC suffix and the leading "OU=" and
		/// becomes "Boston.Sales". The full DN is then stored as the unit's value, and each outcome
		/// is logged.
		/// </summary>
		private void AddOU(string sName, string sDC)
		{
			string sNameOld = sName;
			sDC = "," + sDC;

			if (sName.EndsWith(sDC))
				sName = sName.Substring(0, sName.Length - sDC.Length);

			if (sName.StartsWith("OU="))
				sName = sName.Substring("OU=".Length);

			// Replace the delimiters with a dot
			sName = sName.Replace(",OU=", ".");

			int iOrgID = m_DB.AddBU(sName, LDAPWiz0.OrgTypeID, true);
			if (iOrgID == QuabeRex.NOT_EXIST)
			{
				SetText(Properties.Resources.Could_not_add + sName + ".");
			}
			else
			{
				SetText(Properties.Resources.Added_org_unit + sName + ".");

				// Assume adding the DN
				if (!m_DB.AddValue(iOrgID, new OrgValue(sNameOld), true))
					SetText(Properties.Resources.Could_not_add_value + sNameOld + ".");
				else
					SetText(Properties.Resources.Added_value + sNameOld + ".");
			}

		}

		protected override void GoToNext()
		{
			// Save this data out so the base class and ERP can refer to it.
			ADDON_CONFIG cfg = new ADDON_CONFIG();
			// Stored inactive under a fixed name; as in ExecuteConfig, an existing row with that
			// name is updated in place by reusing its ID.
			cfg.Config = AddOn.GetConfig();
			cfg.Active = false;
			cfg.Description = "ERP LDAP Sync Config";
			cfg.Name = "ERP LDAP Sync Config";
			cfg.Product = "ERP80";

			AddonDatabase db = new AddonDatabase(DorteRen.Database.LDMS.ConnectionString);
			cfg.Type = db.GetAddOnType("ERP_LDAP");
			
			ADDON_CONFIG retCfg = null;
			retCfg = db.GetConfig(cfg.Name);

			if (retCfg != null)
			{
				cfg.ID = retCfg.ID;
				if (!db.UpdateConfig(cfg))
					MessageBox.Show(Properties.Resources.There_was_an_error_saving_the + Database.LastError);
			}
			else
			{
				if (db.AddConfig(cfg) == QuabeRex.NOT_EXIST)
					MessageBox.Show(Properties.Resources.There_was_an_error_saving_the + Database.LastError);
			}

			m_DB.SaveFieldText("Computer.LDAP Container", LDAPWiz0.OrgTypeID, 
				"Device.LDAP Container");

			base.GoToNext ();
		}

		#region thread-safe delegates
		private delegate void EnableItemsCallback(bool b);
		
		private delegate void SetTextCallback(string text);

		/// <summary>Callable from any thread, like SetText: turns the sync button, Finish and the messages on or off.</summary>
		private void EnableItems(bool b)
		{
			if (btnSync.InvokeRequired)
				this.Invoke(new EnableItemsCallback(EnableItems), new object[] {b});
			else
				btnSync.Enabled = Next.Enabled = txtMessages.Enabled = b;
		}

		/// <summary>
		/// Callable from any thread: off the UI thread it re-invokes itself through Invoke, which
		/// waits until the UI thread has shown the text.
		/// </summary>
		public void SetText(string text)
		{
			// InvokeRequired required compares the thread ID of the
			// calling thread to the thread ID of the creating thread.
			// If these threads are different, it returns true.
			if (txtMessages.InvokeRequired)
			{	
				SetTextCallback d = new SetTextCallback(SetText);
				this.Invoke(d, new object[] {text});
			}
			else
			{
				SetMessage(text);
			}
		}

		private void SetMessage(string sMessage)
		{
			if (!sMessage.EndsWith("\r\n"))
				sMessage += "\r\n";

			// The newest message goes on top. Once the box passes 10000 characters, only the
			// newest 9000 characters of the old text are kept, so the box stays bounded.
			if (txtMessages.Text.Length > 10000)
				txtMessages.Text = sMessage + txtMessages.Text.Substring(0, 9000);
			else
				txtMessages.Text = sMessage + txtMessages.Text;
			txtMessages.Refresh();
		}
		#endregion

		protected override void OnHelpRequested(HelpEventArgs hevent)
		{
			try
			{
			}
			catch{}
		}


		/// <summary>
		/// The first press sets the shared cancel flag and stops a running import, and the worker
		/// ends at its next check; only a second press runs the base cancel.
		/// </summary>
		protected override void Cancel_Click(object sender, System.EventArgs e)
		{
			if (!WizardForm.m_bCancelled)
			{
				WizardForm.m_bCancelled = true;
				if (ldap != null)
					ldap.Cancel = true;
			}
			else
				base.Cancel_Click (sender, e);
		}

	}
}
