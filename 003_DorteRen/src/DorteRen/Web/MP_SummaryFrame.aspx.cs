using System;
using SolneNix.QuabeRex;
using System.Web.UI.WebControls;
using SolneNix.Utility;
using DorteRen.Web;
using DorteRen.Database;

namespace DorteRen.Web
{
	/// <summary>
	/// Summary description for MP_SummaryFrame.
	/// </summary>
	public class MP_SummaryFrame : System.Web.UI.Page
	{
		#region Page Load
		private void Page_Load(object sender, System.EventArgs e)
		{
            if (Request.QueryString["cr"] != null)
                Response.Redirect(String.Format("MP_SummaryWrapper.aspx?cr={0}", System.Web.HttpUtility.UrlEncode(Request.QueryString["cr"])));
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
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
        #endregion
        #endregion
    }
}
