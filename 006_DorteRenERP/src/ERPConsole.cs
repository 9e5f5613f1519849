using System;
using System.ComponentModel;
using System.Windows.Forms;

using DorteRen.Utility;
using DorteRen.Database;
using DorteRen.ERP.Properties;

using DorteRen.WinConsole;

namespace DorteRen.ERP
{
	/// <summary>
	/// Summary description for ERP console
	/// </summary>
	public class ERPConsole : MultConfigForm
	{
		#region Buttons
		//File to use as help.
		public static string HELPFILE = Application.StartupPath + "\\DorteRen.chm";

		//Control names.
		public static string EVENTLOGS        = Resources.Event_Logs;
		public static string REPORTS          = Resources.Manage_Reports;
		public static string RUNREPORTS       = Resources.Run_Reports;
		public static string INCEXC           = Resources.Include_Exclude_Lists;
		public static string ORGAN            = Resources.Organizations;
		public static string SOFTWARECOST     = Resources.Software_Cost;
		public static string MONITORTASK      = Resources.Monitor_Tasks;
		public static string SORTCTL          = Resources.Power_Sort;

		//Control buttons.
		private System.Windows.Forms.ToolBarButton btnEvt;
		private System.Windows.Forms.ToolBarButton btnReports;
		private System.Windows.Forms.ToolBarButton btnRunReports;
		private System.Windows.Forms.ToolBarButton btnIncExc;
		private System.Windows.Forms.ToolBarButton btnOrgan;
		private System.Windows.Forms.ToolBarButton btnSWCost;
		private System.Windows.Forms.ToolBarButton btnMonSched;
		private System.Windows.Forms.ToolBarButton btnSort;
		#endregion

		private System.ComponentModel.IContainer components;

		private CachedMetaData m_Cache;

		private AttributeForm2 m_Attr2;

		public static bool VerifyRights(Object o)
		{
			bool bReturn = CanILoad(MP_PERMISSIONDEFINITION.ERP_ADMIN);
			return bReturn;
		}

		public static bool IsLicenseAuthorized()
		{
            bool bReturn = ToolBarForm.IsLicensed(Licensing.PRODUCTNAMES.ERP, Licensing.CurrentProductVersion.CURRENTVERSION);
			return bReturn;
		}

		#region construction
		public ERPConsole()
		{
			//
			// Required for Windows Form Designer support
			//
			components = null;
			m_Cache = null;

			InitializeComponent();

            // Declare and build the database.
            SingleDatabase mpSchema = Database;

			//Setup permissions.
			LoadRights(MP_PERMISSIONDEFINITION.ERP_ADMIN);
			if( ! CanView && !CanEdit && !CanDeploy)
			{
				//You do not have rights to run this program.
				throw new Exception(Resources.You_do_not_have_rights_to_run);
			}

			//Build the buttons
			BuildButtons();

			//Setup db.
			m_Cache = new CachedMetaData(ref mpSchema);

			//Build attribute forms.
			m_Attr2 = new AttributeForm2();
			m_Attr2.List.Cache = this.m_Cache;
			m_Attr2.List.LoadImages();

			//Construct and add the controls.
			ToolBarCtl[] mpControls = new ToolBarCtl[]
			{
				new RunReportsCtl(this.toolBar1, RUNREPORTS),
				new ReportsCtl(this.toolBar1, REPORTS),
				new OrgCtl(this.toolBar1, ORGAN),
				new IncExcCtl(this.toolBar1, INCEXC),
				new SchedTaskCtl(this.toolBar1, MONITORTASK),
				new SortCtl(this.toolBar1, SORTCTL)
			};
			this.MPControls = mpControls;
			for(int i = 0; i < mpControls.Length; i++)
			{
				this.Controls.Add(mpControls[i]);
			}

			//Set the attribute form.
			((RunReportsCtl)mpControls[0]).AttrForm
				= ((OrgCtl)mpControls[2]).AttrForm = m_Attr2;

			//Set up schedule tasks ctl.
			((SchedTaskCtl)mpControls[4]).Database = mpSchema;

			//Set sort page ctl.
			((SortCtl)mpControls[5]).Database = mpSchema;

			// Set the default view.
			SetVisible(RUNREPORTS);
		}

        protected override void HandleAddComputerContextMenuHandler(Object sender, EventArgs e)
        {}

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
		#endregion
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ERPConsole));
			this.SuspendLayout();
			// 
			// toolBar1
			// 
			resources.ApplyResources(this.toolBar1, "toolBar1");
			// 
			// ERPConsole
			// 
			resources.ApplyResources(this, "$this");
			this.KeyPreview = true;
			this.Name = "ERPConsole";
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			Application.Run(new ERPConsole());
		}

		protected override void toolBar1_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
			if((String.Compare(e.Button.ToolTipText, EVENTLOGS)    == 0)
				|| (String.Compare(e.Button.ToolTipText, REPORTS ) == 0)
				|| (String.Compare(e.Button.ToolTipText, INCEXC  ) == 0)
				|| (String.Compare(e.Button.ToolTipText, RUNREPORTS  ) == 0)
				|| (String.Compare(e.Button.ToolTipText, SOFTWARECOST) == 0)
				|| (String.Compare(e.Button.ToolTipText, ORGAN       ) == 0)
				|| (String.Compare(e.Button.ToolTipText, MONITORTASK ) == 0)
				|| (String.Compare(e.Button.ToolTipText, SORTCTL) == 0)
				)
			{
				SetVisible(e.Button.ToolTipText);
			}
		}

		/// <summary>
		/// Clears buttons and adds only the buttons used for this application.
		/// </summary>
		protected override void ShowButtons ()
		{
			// Clear any existing controls
			toolBar1.Buttons.Clear();
			toolBar1.Buttons.AddRange(
				new System.Windows.Forms.ToolBarButton[] 
				{
					btnRunReports, 
					btnReports, 
					btnOrgan, 
					btnIncExc, 
					btnMonSched, 
					btnSort
				});

			SetServiceButton();
			
			//Show the buttons.
			base.ShowButtons();
		}

		/// <summary>
		/// Build the buttons that will exist on the toolbar.
		/// </summary>
		protected override void BuildButtons()
		{
			btnEvt      = new ToolBarButton();			
			btnReports  = new ToolBarButton();			
			btnRunReports  = new ToolBarButton();			
			btnIncExc      = new ToolBarButton();			
			btnOrgan       = new ToolBarButton();			
			btnSWCost      = new ToolBarButton();			
			btnMonSched    = new ToolBarButton();			
			btnSort        = new ToolBarButton();			

			btnEvt.ToolTipText       = EVENTLOGS;
			btnMonSched.ToolTipText  = MONITORTASK;
			btnSWCost.ToolTipText    = SOFTWARECOST;
			btnRunReports.ToolTipText= RUNREPORTS;
			btnReports.ToolTipText   = REPORTS;
			btnIncExc.ToolTipText    = INCEXC;
			btnOrgan.ToolTipText     = ORGAN;
			btnSort.ToolTipText      = SORTCTL;
			base.BuildButtons();
		}

		/// <summary>
		/// Allows user to open help file.
		/// </summary>
		protected override void OnHelpRequested(HelpEventArgs hevent)
		{
			//Open help.
			try
			{
				DorteRen.Utility.Help.OpenHelp("DA_ERP");

				//Mark that we did handle it.
				hevent.Handled = true;
			}
			catch
			{
			}
		}
	}
}
