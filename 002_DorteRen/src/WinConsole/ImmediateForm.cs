/*
 * Runs one or more add-on rules against a set of computers on a background thread and reports
 * progress in a dialog. The OK button first acts as Start: it collects the computer IDs kept in
 * the list view tags and starts the worker, which runs each rule through ExecuteConfig after
 * narrowing its targets in GetTargetedDevices. Every message goes to the text box and a log file,
 * with SetText and EnableItems marshalling worker calls to the UI thread. At the end the dialog
 * closes or turns OK into a Close button, per a checkbox saved in the registry.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Threading;
using DorteRen.Utility;
using DorteRen.Database;

namespace DorteRen.WinConsole
{
	/// <summary>
	/// Database, Configs or Config, Computers and Action are read by the worker, so callers set
	/// them before pressing Start.
	/// </summary>
	public class ImmediateForm : OKCancelForm
	{
		protected System.Windows.Forms.RichTextBox txtMessages;
        private System.Windows.Forms.Label label1;
        protected System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        protected System.Windows.Forms.ListView lvComputers;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.Label lblAction;
        protected CheckBox chkClose;
        /// <summary>
        /// Registry key under LocalMachine holding the close-when-finished DWORD; the constructor
        /// creates it when absent.
        /// </summary>
        public const string m_Key = @"Software\DorteRen\Dialogs";
        public const string m_Value = "Immediate Form Close";
		
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Rules run in array order; m_Config is the one currently executing, which the Cancel
		/// button flags.
		/// </summary>
		DorteRen.Utility.AddOnBase[] m_Configs = null;
		DorteRen.Utility.AddOnBase m_Config = null;
		DorteRen.Database.AddonDatabase m_DB = null;

        public DorteRen.Licensing.PRODUCTNAMES DAProduct
        {
            get;
            set;
        }
        public DorteRen.Database.AddonDatabase Database
		{
			get
			{
				return m_DB;
			}
			set
			{
				m_DB = value;
			}
        }
        DorteRen.Database.CachedMetaData m_Cache = null;
        /// <summary>
        /// Built on first use from Database, or from a new SingleDatabase on the LDMS connection
        /// string when Database is null, then reused for every rule in the run.
        /// </summary>
        public DorteRen.Database.CachedMetaData Cache
        {
            get
            {
                if ( m_Cache == null )
                {
                    SingleDatabase db = null;
                    if ( Database == null )
                        db = new SingleDatabase(DorteRen.Database.LDMS.ConnectionString);
                    else
                        db = Database;
                    m_Cache = new CachedMetaData(ref db);
                }
                return m_Cache;
            }
            set
            {
                m_Cache = value;
            }
        }
        public string Action
        {
            set
            {
                lblAction.Text = value;
            }
        }

        int[] m_iComps = null;
        /// <summary>
        /// Write-only: clears the list, leaves it empty for null, and tags each row with the
        /// computer ID that btnOK_Click later collects.
        /// </summary>
        public DorteRen.Utility.ComputerList Computers
        {
            set
            {
                this.lvComputers.Items.Clear();

                if ( value == null )
                    return;

                for ( int i = 0; i < value.Items.Count; i++ )
                {
                    ComputerItem ci = (ComputerItem)value.Items[i];
                    ListViewItem item = lvComputers.Items.Add( ci.Name.Trim() );
                    item.Tag = ci.ID;
                }
            }
        }

        Thread m_th = null;
        public ImmediateForm()
        {
            InitializeComponent();

            // The worker thread object is created once here, and Thread.Start throws if called on
            // it a second time; as a background thread it does not keep the process alive.
            m_th = new Thread(new ThreadStart(ExecuteConfig));
            m_th.IsBackground = true;
            m_th.Name = "ExecuteConfig";

            if (!DorteRen.Utility.Registry.CheckIfKeyExists(Microsoft.Win32.RegistryHive.LocalMachine, m_Key))
                DorteRen.Utility.Registry.CreateKey(Microsoft.Win32.RegistryHive.LocalMachine, m_Key);

            try
            {
                // A stored 1 ticks the checkbox, any other value leaves it clear, and an exception
                // from the read is ignored.
                chkClose.Checked = (DorteRen.Utility.Registry.GetDWORDValue(Microsoft.Win32.RegistryHive.LocalMachine, m_Key, m_Value) == 1 ? true : false);
            }
            catch
            {
            }

            DAProduct = DorteRen.Licensing.PRODUCTNAMES.DTS;
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

		bool m_Cancel = false;
		/// <summary>
		/// While the button still shows the Start text it disables the inputs, gathers target IDs
		/// and starts the worker; otherwise it saves the checkbox state and hides the dialog.
		/// </summary>
		protected override void btnOK_Click(object sender, System.EventArgs e)
		{
            if ( this.btnOK.Text == DorteRen.Database.Properties.Resources.Start )
            {
                this.btnOK.Enabled = this.txtMessages.Enabled = this.lvComputers.Enabled = false;
                // A single row tagged -1 discards the whole array, so null means all computers; an
                // empty list gives a zero-length array, which ExecuteConfig also treats as all.
                m_iComps = new int[lvComputers.Items.Count];
                for ( int i = 0; i < lvComputers.Items.Count; i++ )
                {
                    if ( (int)lvComputers.Items[i].Tag == -1 )
                    {
                        m_iComps = null;
                        break;
                    }
                    m_iComps[i] = (int)lvComputers.Items[i].Tag;
                }
                txtMessages.Text = "";
                m_th.Start();
            }
            else
            {
                DorteRen.Utility.Registry.SetValue(Microsoft.Win32.RegistryHive.LocalMachine, m_Key, m_Value, (chkClose.Checked ? 1 : 0));
                base.btnOK_Click (sender, e);
            }
		}
        bool m_Close = true;
        /// <summary>
        /// Runs the rules on the calling thread; with false the log stays open and the dialog is
        /// neither closed nor re-enabled.
        /// </summary>
        protected void ExecuteConfig(bool bClose)
        {
            m_Close = bClose;
            ExecuteConfig();
        }
        protected void ExecuteConfig()
        {
            try
            {
                // The log name is the cleaned action label, a dash and the current time as
                // yyyyMMddHHmmss, under the MP_LOG folder of the main path.
                string fPath = DorteRen.Database.LDMS.GetLDMainPath() + @"MP_LOG\" + DorteRen.Utility.MPFile.RemoveBadChars(lblAction.Text) + @"-" + DateTime.Now.ToString("yyyyMMddHHmmss") + @".log";
                bool bAll = false;
                if ( m_iComps == null || m_iComps.Length == 0 )
                    bAll = true;
                try
                {
                    // If creation fails, a message box reports it and m_log stays null, so
                    // AddToLog then writes only to the text box.
                    m_log = new LogFile(fPath);
                }
                catch ( System.Exception ex )
                {
                    MessageBox.Show("Could not create log file " + fPath + " " + ex.Message + " " + ex.StackTrace);
                }
                if ( this.m_Configs != null )
                {
                    for ( int i = 0; i < this.m_Configs.Length; i++ )
                    {
                        this.m_Config = this.m_Configs[i];
                        if ( this.m_Config != null )
                        {
                            this.AddToLog(LogFile.LOG_TYPE.BASE, DorteRen.Database.Properties.Resources.Starting_rule + m_Config.RuleName);
                            // When all computers were chosen, the list is cleared before each rule
                            // so GetTargetedDevices reloads it for that rule's product.
                            if ( bAll )
                                m_iComps = null;
                            int[] iComps = this.GetTargetedDevices();

                            // A rule with no targets is skipped unless its product is NCM or All,
                            // which run even with an empty list.
                            if ( ( iComps == null || iComps.Length == 0 ) && this.m_Config.Product != LDPRODUCT.NCM && m_Config.Product != LDPRODUCT.All )
                            {
                                this.AddToLog(LogFile.LOG_TYPE.BASE, DorteRen.Database.Properties.Resources.No_targets);
                            }
                            else
                            {
                                m_Config.Logfile = this.m_log;
                                m_Config.Cache = this.Cache;
                                m_Config.AllTargets = bAll;
                                try
                                {
                                    // An exception from one rule is logged and the loop moves on
                                    // to the next rule.
                                    m_Config.ExecuteNow(this.Database, this, iComps );
                                }
                                catch ( System.Exception ex )
                                {
                                    this.AddToLog(LogFile.LOG_TYPE.ERROR, "ImmediateForm.ExecuteConfig: Error encountered: " + ex.Message + " " + ex.StackTrace);
                                }
                            }
                            if ( !m_Cancel )
                            {
                                this.AddToLog(LogFile.LOG_TYPE.BASE, DorteRen.Database.Properties.Resources.Finished_rule + m_Config.RuleName);
                            }
                        }
                        // Cancel is checked after each rule, so the loop stops before the next one
                        // starts.
                        if ( m_Cancel )
                        {
                            this.AddToLog(LogFile.LOG_TYPE.BASE, DorteRen.Database.Properties.Resources.Cancelled_by_user);
                            break;
                        }
                    }
                }
            }
            catch ( System.Exception ex )
            {
                this.AddToLog(LogFile.LOG_TYPE.ERROR, "ImmediateForm.ExecuteConfig: Error encountered: " + ex.Message + " " + ex.StackTrace);
            }
            try
            {
                // m_Close is true unless ExecuteConfig(bool) set it false.
                if (m_Close)
                {
                    if (m_log != null)
                        m_log.Close();
                    if (chkClose.Checked)
                    {
                        DorteRen.Utility.Registry.SetValue(Microsoft.Win32.RegistryHive.LocalMachine, m_Key, m_Value, (chkClose.Checked ? 1 : 0));
                        // Close must run on the UI thread, so it is invoked from this worker
                        // thread.
                        this.Invoke(new MethodInvoker(this.Close));
                    }
                    else
                        this.EnableItems(true);
                }
            }
            catch ( System.Exception ex )
            {
                this.AddToLog(LogFile.LOG_TYPE.ERROR, "ImmediateForm.ExecuteConfig: Error encountered: " + ex.Message + " " + ex.StackTrace);
            }
        }
        
        protected LogFile m_log = null;
        /// <summary>
        /// Shows the message first, then appends it to the log file when one exists; callable from
        /// either thread because SetText marshals.
        /// </summary>
        protected void AddToLog(LogFile.LOG_TYPE type, string sMsg)
        {
            this.SetText(sMsg);
            if ( m_log != null )
            {
                m_log.Write(type, sMsg);
            }
        }

        /// <summary>
        /// Flags both the loop and the running rule, but hides the dialog only when the worker
        /// never started or has finished; during a run the dialog stays open and the loop stops at
        /// its next check.
        /// </summary>
        protected override void btnCancel_Click(object sender, System.EventArgs e)
        {
            m_Cancel = true;
            if ( m_Config != null )
                m_Config.Cancel = true;
            if (m_th == null || m_th.IsAlive == false)
            {
                base.btnCancel_Click (sender, e);
            }
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ImmediateForm));
            this.txtMessages = new System.Windows.Forms.RichTextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.lvComputers = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.lblAction = new System.Windows.Forms.Label();
            this.chkClose = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // btnOK
            // 
            resources.ApplyResources(this.btnOK, "btnOK");
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            // 
            // txtMessages
            // 
            resources.ApplyResources(this.txtMessages, "txtMessages");
            this.txtMessages.Name = "txtMessages";
            this.txtMessages.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.Vertical;
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // lvComputers
            // 
            this.lvComputers.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1});
            this.lvComputers.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            resources.ApplyResources(this.lvComputers, "lvComputers");
            this.lvComputers.Name = "lvComputers";
            this.lvComputers.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.lvComputers.UseCompatibleStateImageBehavior = false;
            this.lvComputers.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader1
            // 
            resources.ApplyResources(this.columnHeader1, "columnHeader1");
            // 
            // lblAction
            // 
            resources.ApplyResources(this.lblAction, "lblAction");
            this.lblAction.Name = "lblAction";
            // 
            // chkClose
            // 
            resources.ApplyResources(this.chkClose, "chkClose");
            this.chkClose.Name = "chkClose";
            // 
            // ImmediateForm
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.lvComputers);
            this.Controls.Add(this.lblAction);
            this.Controls.Add(this.chkClose);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.txtMessages);
            this.Name = "ImmediateForm";
            this.Controls.SetChildIndex(this.txtMessages, 0);
            this.Controls.SetChildIndex(this.label1, 0);
            this.Controls.SetChildIndex(this.label2, 0);
            this.Controls.SetChildIndex(this.label3, 0);
            this.Controls.SetChildIndex(this.btnOK, 0);
            this.Controls.SetChildIndex(this.chkClose, 0);
            this.Controls.SetChildIndex(this.lblAction, 0);
            this.Controls.SetChildIndex(this.lvComputers, 0);
            this.Controls.SetChildIndex(this.btnCancel, 0);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        delegate void SetTextCallback(string text);
        /// <summary>
        /// Re-enters itself through Invoke when called off the UI thread, so the text box is only
        /// touched on the thread that created it.
        /// </summary>
        public void SetText(string text)
        {
            // InvokeRequired required compares the thread ID of the
            // calling thread to the thread ID of the creating thread.
            // If these threads are different, it returns true.
            if (this.txtMessages.InvokeRequired)
            {
                SetTextCallback d = new SetTextCallback(SetText);
                this.Invoke(d, new object[] { text });
            }
            else
            {
                SetMessage(text);
            }
        }
        /// <summary>
        /// Newest messages go on top; once the box holds over 10000 characters only its first 9000
        /// (the newest) are kept, e.g. 10500 characters shrink to the new line plus 9000.
        /// </summary>
        private void SetMessage(string sMessage)
        {
            if ( !sMessage.EndsWith("\r\n") )
                sMessage += "\r\n";
            if ( txtMessages.Text.Length > 10000 )
                txtMessages.Text = sMessage + txtMessages.Text.Substring(0, 9000);
            else
                txtMessages.Text = sMessage + txtMessages.Text;
            txtMessages.Refresh();
        }

        
        delegate void EnableItemsCallback(bool b);
        /// <summary>
        /// true re-enables the inputs, relabels OK as Close and hides Cancel, so the next OK press
        /// takes the save-and-hide branch of btnOK_Click; false only disables.
        /// </summary>
        protected void EnableItems(bool b)
        {
            // InvokeRequired required compares the thread ID of the
            // calling thread to the thread ID of the creating thread.
            // If these threads are different, it returns true.
            if (this.txtMessages.InvokeRequired)
            {
                EnableItemsCallback d = new EnableItemsCallback(EnableItems);
                this.Invoke(d, new object[] { b });
            }
            else
            {
                this.btnOK.Enabled = this.txtMessages.Enabled = this.lvComputers.Enabled = b;
                if (b)
                {
                    this.btnOK.Text = DorteRen.Database.Properties.Resources.Close;
                    this.btnCancel.Visible = false;
                }
            }
        }

        /// <summary>
        /// With no list yet it loads all licensed computers, or all devices for NCM, and leaves it
        /// empty for All; the loaded list stays in m_iComps for later rules unless ExecuteConfig
        /// clears it.
        /// </summary>
        private int[] GetTargetedDevices()
        {
            if ( m_iComps == null || m_iComps.Length == 0 )
            {
                if ( m_Config.Product != LDPRODUCT.NCM && m_Config.Product != LDPRODUCT.All )
                    m_iComps = this.Database.GetAllLicensedComputerIdns();
                else if ( m_Config.Product == LDPRODUCT.NCM )
                    m_iComps = this.Database.GetAllDeviceIdns();
            }

            // A single rule whose name matches the action label uses the whole list with no target
            // filtering.
            if ( Configs.Length == 1 && lblAction.Text == m_Config.RuleName )
                return m_iComps;

            // Otherwise, if the rule's stored configuration has targets, the list is cut to the
            // IDs IsTargeted accepts, one call per computer, e.g. {3,5,9} with only 5 targeted
            // gives {5}.
            ADDON_CONFIG config = this.Database.GetConfig(m_Config.RuleName);
            if ( config != null )
            {
                if ( Database.HasTargets(config.ID) )
                {
                    ArrayList targeted = new ArrayList();
                    this.SetText(DorteRen.Database.Properties.Resources.Calculating_targeted_devices);
                    if ( m_iComps != null )
                    {
                        for ( int i = 0; i < m_iComps.Length; i++ )
                        {
                            if ( Database.IsTargeted(m_iComps[i], config.ID) )
                                targeted.Add(m_iComps[i] );
                        }
                        int[] targetedcompids = new int[targeted.Count];
                        for ( int i = 0; i < targeted.Count; i++ )
                            targetedcompids[i] = (int)targeted[i];
                        return targetedcompids;
                    }
                }
            }
            // Reached when the rule has no stored configuration, no targets or no computer list;
            // the list is returned unfiltered.
            return m_iComps;
        }
        /// <summary>
        /// The getter returns the first rule; the setter replaces the whole rule list with a
        /// one-element array.
        /// </summary>
        public DorteRen.Utility.AddOnBase Config
        {
            get
            {
                return m_Configs[0];
            }
            set
            {
                m_Configs = new AddOnBase[] { value };
            }
        }

        public DorteRen.Utility.AddOnBase[] Configs
        {
            get
            {
                return m_Configs;
            }
            set
            {
                m_Configs = (DorteRen.Utility.AddOnBase[])value;
            }
        }
        /// <summary>
        /// Overridden without calling the base, so neither OKCancelForm's OnShown nor the Shown
        /// event runs for this form.
        /// </summary>
        protected override void OnShown(EventArgs e)
        {
        }
    }

	/// <summary>
	/// Base dialog whose OK and Cancel buttons hide the form and record in Cancelled which was
	/// pressed; derived forms override the click handlers.
	/// </summary>
	public class OKCancelForm : System.Windows.Forms.Form
	{
		protected System.Windows.Forms.Button btnOK;
		protected System.Windows.Forms.Button btnCancel;
		
		private bool m_bCancel = false;
        public bool Cancelled
        {
            get
            {
                return m_bCancel;
            }
        }
		private System.ComponentModel.Container components = null;

		public OKCancelForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// KeyPreview, set in InitializeComponent, lets the form see key presses before its
			// controls do.
			this.KeyPress += new KeyPressEventHandler(OKCancelForm_KeyPress);
		}

		protected virtual void OKCancelForm_KeyPress(object sender, KeyPressEventArgs e)
		{
			// The character codes of Enter and Escape equal the Keys values they are cast to;
			// Enter is ignored while OK is disabled, Escape always cancels.
			switch ((Keys) e.KeyChar)
			{
				case Keys.Return:
					if (this.btnOK.Enabled)
					{
						e.Handled = true;
						this.btnOK_Click(sender, e);
					}
					break;
				case Keys.Escape:
					e.Handled = true;
					this.btnCancel_Click(sender, e);
					break;
			}
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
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
		private void InitializeComponent() {
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // btnOK
            // 
            this.btnOK.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.btnOK.Location = new System.Drawing.Point(84, 184);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(90, 24);
            this.btnOK.TabIndex = 0;
            this.btnOK.Text = "OKA";
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.btnCancel.Location = new System.Drawing.Point(180, 184);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(90, 24);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = "CancelA";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // OKCancelForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(344, 221);
            this.ControlBox = false;
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.KeyPreview = true;
            this.Name = "OKCancelForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "OKCancelForm";
            this.ResumeLayout(false);

		}
		#endregion

		protected virtual void btnOK_Click(object sender, System.EventArgs e)
		{
			// Override this in derived forms to perform
			// some particular action for the OK button.
			m_bCancel = false;
			// For a modal dialog, OnVisibleChanged turns this hide into a dialog result.
			this.Hide();
		}

		protected virtual void btnCancel_Click(object sender, System.EventArgs e)
		{
			// Override this in derived forms to perform
			// some particular action for the Cancel button.
			m_bCancel = true;
			this.Hide();
		}

		protected virtual void EnableOK()
		{
		}

		/// <summary>Mono's ShowDialog disables every open form, the dialog too when its handle was made before it was shown.</summary>
		protected override void OnShown(EventArgs e)
		{
			if (Modal) Enabled = true;
			base.OnShown(e);
		}

		/// <summary>
		/// Mono enables the forms a modal dialog disabled again only when the dialog closes with a result,
		/// not when it is hidden as OK and Cancel do: a hidden dialog is given its result.
		/// </summary>
		protected override void OnVisibleChanged(EventArgs e)
		{
			base.OnVisibleChanged(e);
			// Setting None first makes the next assignment differ from the current value;
			// Cancelled then selects Cancel or OK.
			if (Modal && !Visible)
			{
				DialogResult = DialogResult.None;
				DialogResult = m_bCancel ? DialogResult.Cancel : DialogResult.OK;
			}
		}
	}
}
