namespace DorteRen.Web
{
	using System;
	using System.Data;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using SolneNix.QuabeRex;
	using DorteRen.Database;
	using SolneNix.Utility;
	using System.Xml;

	/// <summary>
	///	Lets the user pick managers to filter a report by.
	/// </summary>
	public class ManagerSelect : System.Web.UI.UserControl
	{
		/// <summary>The ListBox for managers</summary>
		protected System.Web.UI.WebControls.ListBox ListManagers;
		private ReportSDatabase m_DB = null;
        private XMLReport m_Report = new XMLReport();

		private void Page_Load(object sender, System.EventArgs e)
		{	
			// Initialize all the child controls first
			EnsureChildControls();

			// Get the connect string to use
			String ConString = (string) Session["connectString"];
			if (ConString == null || ConString.Length == 0)
				ConString = LDMS.ConnectionString;

			m_DB = new ReportSDatabase(ConString);

			// Load any prepopulated select fields
			LoadSessionState();
			
			// Load the list of managers
			if (!IsPostBack)
				LoadManagers();
		}

		#region Web Form Designer generated code
		/// <summary>
		/// Initializes all the child controls and events needed for this control
		/// </summary>
		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - InitializeComponent. 
		///		DO NOT EDIT the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		/// <summary>
		/// Load the ListBox with the managers
		/// </summary>
		public void LoadManagers()
		{
			// Ensure we have data returned from our report
			if (m_Report[0].Manager != null)
			{
				// Get the display field to use
				SingleAttribute oModelData = (SingleAttribute)new SingleAttribute(m_DB, m_Report[0].Manager.Display);
				SingleAttribute oParentData = (SingleAttribute)new SingleAttribute(m_DB, m_Report[0].Manager.Parent);
		
				String strSQL = "SELECT DISTINCT " + oModelData.Column + ", " + oParentData.Column + 
					" FROM " + oModelData.Table + 
					" WHERE " + 
					oModelData.Column + " IS NOT NULL AND " +
					oModelData.Column +	" <> '' AND " + 
					oParentData.Column + " IS NOT NULL AND " +
					oParentData.Column	+ " <> ''  ORDER BY " + oModelData.Column;

				DataTable oTable = m_DB.Get_TableValues(strSQL);

				if (oTable != null)
				{
					ListManagers.DataSource = oTable;
					ListManagers.DataTextField = oModelData.Column;
					ListManagers.DataValueField = oParentData.Column;
					ListManagers.DataBind();
				}
			}
		}

		#region Maintaining Session State
		private void LoadSessionState()
		{
            string strID = "";

            try
			{
				// Build out the restore key
				strID = Request.QueryString["cr"].ToString();

				// Convert the key to a report ID
				int iID = Convert.ToInt32(strID);

				// Get the report information
				ReportSItem item = m_DB.GetReport(iID);

				XmlDocument xReport = new XmlDocument();
				xReport.LoadXml(item.ReportText);

				XmlNodeReader reader = new XmlNodeReader(xReport.DocumentElement);
				m_Report.Load(reader);
			}
			catch
			{
			}
		}

		#endregion
		// End of Session State
	
		#region Managers
		/// <summary>
		/// Get a comma-separated list of the selected managers to filter against
		/// </summary>
		/// <returns>Comma-separated list</returns>
		public String GetManagers()
		{
			String strManagers = "";
			
			if (ListManagers.SelectedIndex > -1)
			{
				for (int i=0; i<ListManagers.Items.Count; i++)
				{
					if (ListManagers.Items[i].Selected)
						strManagers += ListManagers.Items[i].Value + ",";
				}
				
				// Trim the last
				if (strManagers.EndsWith(","))
					strManagers = strManagers.Substring(0, strManagers.Length-1);
			}

			return strManagers;
		}
		#endregion
	}
}
