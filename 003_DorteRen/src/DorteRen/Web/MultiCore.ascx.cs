using System;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DorteRen.ERP;

namespace DorteRen.Web
{
	public class MultiCore : System.Web.UI.UserControl
	{
		protected System.Web.UI.WebControls.ListBox CoreList;
		
		DorteRen.Database.SingleDatabase	m_db = null;

		protected System.Web.UI.WebControls.Literal UseCores;

		private void Page_Load(object sender, System.EventArgs e)
		{
			// Put user code to initialize the page here
			this.EnsureChildControls();
			m_db = new DorteRen.Database.SingleDatabase(DorteRen.Database.LDMS.ConnectionString);

			if(!IsPostBack)
				PopulateLists();

			LocalizePage();
		}

		private void LocalizePage()
		{
			UseCores.Text = Resources.WebResources.UseTheseCores;
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		public bool IsMultiCore
		{
			get
			{
				return CoreList.Items.Count > 0;
			}

		}
		public void PopulateLists()
		{
			CoreList.Items.Clear();
			MultiCoreDB db = new MultiCoreDB(ref m_db);
			try
			{
				MultiCoreEntry[] mce = db.GetMultiCoreEntries();
				if(mce != null)
				{
					for(int i = 0; i < mce.Length; i++)
					{
						CoreList.Items.Add(mce[i].Core);
					}
				}
			}
			catch
			{}
		}

		public string GetSelectedServers()
		{
			string sServers = "";
			for(int i = 0; i < CoreList.Items.Count; i++)
			{
				if(CoreList.Items[i].Selected)
					sServers += CoreList.Items[i].Value + ",";
			}

			if(sServers.EndsWith(","))
				sServers = sServers.Substring(0, sServers.Length-1);
			
			return sServers;
		}
	}
}
