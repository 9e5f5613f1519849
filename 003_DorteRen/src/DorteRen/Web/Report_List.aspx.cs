using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace DorteRen.Web
{
	public class Report_List : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.Literal litAC;
		protected System.Web.UI.WebControls.Literal litCombo;
		protected System.Web.UI.WebControls.Literal litDBDR;
		protected System.Web.UI.WebControls.Literal litDTS;
		protected System.Web.UI.WebControls.Literal litEPNP;
		protected System.Web.UI.WebControls.Literal litERP;
		protected System.Web.UI.WebControls.Literal litUser;
		protected System.Web.UI.WebControls.Literal litISM;
		protected System.Web.UI.WebControls.Literal litSS;

		private string m_ConString = null;

		private void Page_Load(object sender, System.EventArgs e)
		{
			// Put user code to initialize the page here
			m_ConString = (string)Session["connectString"];
			if(m_ConString == null || m_ConString.Length == 0)
			{
				m_ConString = DorteRen.Database.LDMS.ConnectionString;
				Session["connectString"] = m_ConString;
			}
			if(!IsPostBack)
			{
				DorteRen.Database.ReportSDatabase d = new DorteRen.Database.ReportSDatabase(m_ConString);
				if(d == null)
					throw new Exception("Could not connect to db " + m_ConString);

				litAC.Text = d.BuildWebHTML("Asset Control");
				litCombo.Text = d.BuildWebHTML("Combined");
				litDBDR.Text = d.BuildWebHTML("DBDR");
				litDTS.Text = d.BuildWebHTML("DTS");
				litERP.Text = d.BuildWebHTML("ERP");
				litUser.Text = d.BuildWebHTML("User");
				litSS.Text = d.BuildWebHTML("SS");
			}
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
	}
}
