/*
 * Turns a report id passed as "cr" into the name of the page that runs the report, and answers
 * client callbacks by building hidden form fields. WaitingPage loads the report definition from
 * the database when cr parses as an integer, and otherwise from a cr.xml file, then keeps the
 * first report's run file in m_ReportPage. WaitingPage2 registers a client CallServer function,
 * and ASP.NET calls RaiseCallbackEvent and then GetCallbackResult, which share the result field.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Xml;

namespace DorteRen.Web
{
	/// <summary>
	/// Summary description for WaitingPage.
	/// </summary>
	public class WaitingPage : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.Literal Loading;

		private void Page_Load(object sender, System.EventArgs e)
		{
            Loading.Text = Resources.WebResources.Loading;
            SolneNix.Utility.XMLReport xmlReport = new SolneNix.Utility.XMLReport();
            try
            {
                // The query string takes precedence over the form. With neither present the id
                // stays empty, so the integer parse below fails and the file fallback looks for
                // ".xml".
                string sCrXmlFile = "";

                // Page was called with HttpGet
                if (Request.QueryString["cr"] == null)
                {
                    // The report id may also be passed in the Form
                    if (Request.Form["cr"] == null)
                    {
                    }
                    else
                        sCrXmlFile = Request.Form["cr"].ToString();
                }
                else
                    sCrXmlFile = Request.QueryString["cr"].ToString();

                try
                {
                    string conStr = (string)Session["connectString"];
                    // A missing or empty session connection string is replaced by the read-only
                    // one and stored, so later requests in the same session reuse it.
                    if (conStr == null || conStr.Length == 0)
                    {
                        conStr = SolneNix.QuabeRex.QuabeRex.GetReadonlyConString;
                        Session["connectString"] = conStr;
                    }
                    int iID = System.Convert.ToInt32(sCrXmlFile);
                    DorteRen.Database.ReportSDatabase db = new DorteRen.Database.ReportSDatabase(conStr);
                    DorteRen.Database.ReportSItem item = db.GetReport(iID);
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml(item.ReportText);
                    XmlNodeReader xmlRead = new XmlNodeReader(xmlDoc.DocumentElement);
                    xmlReport.Load(xmlRead);
                }
                catch
                {
                    // Any failure on the database path lands here, including a non-numeric id. For
                    // example, cr=42 loads report 42 from the database, while cr=sales loads
                    // sales.xml mapped relative to the current request.
                    sCrXmlFile = Server.MapPath(sCrXmlFile + ".xml");
                    xmlReport.Load(sCrXmlFile);
                }
                // Only the first report in the loaded definition decides the run page; when
                // nothing throws, the default in m_ReportPage is overwritten.
                m_ReportPage = xmlReport[0].ReportRunFile;
            }
            catch (Exception ex)
            {
                Response.Write("Error " + ex.Message);
                Response.End();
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
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

        protected string m_ReportPage = "mp_report_run.aspx";
	}

	public class WaitingPage2 : System.Web.UI.Page, ICallbackEventHandler
	{
		protected System.Web.UI.HtmlControls.HtmlForm xfer;
		protected System.Web.UI.HtmlControls.HtmlGenericControl ResultsSpan;
		public string result;

		protected void Page_Load(object sender, System.EventArgs e) 
		{
			string cbReference = this.Page.ClientScript.GetCallbackEventReference(this, "arg", "ReceiveServerData", "context");
			
			string cbScript = "function CallServer(arg, context)" + 
				"{ " + cbReference + ";}";
			
			this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(),
				"CallServer", cbScript, true);
		}

		public string GetCallbackResult() 
		{
			return result;
		}

		public void RaiseCallbackEvent(string eventArgument) 
		{
			result = "";
			// Fields are separated by '~' and each name from its value by '|', so "a|1~b|2" yields
			// two hidden inputs named a and b, with both parts HTML-attribute encoded.
			string[] hiddenFields = eventArgument.Split('~');
			for (int i=0;i<hiddenFields.Length;i++)
			{
				string[] nameVal = hiddenFields[i].Split('|');
				result += "<input type=hidden name=\"" + HttpUtility.HtmlAttributeEncode(nameVal[0])+ "\" value=\"" + HttpUtility.HtmlAttributeEncode(nameVal[1]) + "\">";
			}
		}
	}
}
