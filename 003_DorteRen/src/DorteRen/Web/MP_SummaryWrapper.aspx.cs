/*
 * Hosts the summary report's search form inside a master page. Each load reads cr and attaches
 * handlers to the master's Run, Save and Schedule link buttons. Each handler writes a hidden form
 * holding cr, the chosen search attribute and the search text into the placeholder. It also writes
 * a script that, on window load, calls BaseTabClick and posts that form into a named window. Run
 * posts to MP_SummaryShowComputers.aspx in ReportWindow. Save and Schedule both post to
 * MP_Report_Schedule.aspx in SaveWindow and differ only in the Operation field.
 */
using System;
using SolneNix.QuabeRex;
using System.Web.UI;
using System.Web.UI.WebControls;
using SolneNix.Utility;
using DorteRen.Database;

namespace DorteRen.Web
{
	/// <summary>
	/// Summary description for MP_SummaryWrapper.
	/// </summary>
	public class MP_SummaryWrapper : System.Web.UI.Page
	{
        #region ui
        protected Label TitleLabel;
        protected TextBox SearchText;
        protected DropDownList SearchAttr;
        protected PlaceHolder ReportRunPlaceHolder;
        #endregion

        #region  members

        /// <summary>
        /// Empty until Page_Load sets it; the command handlers read it later in the same request
        /// through BuildPostVals.
        /// </summary>
        private String m_cr = "";
        #endregion

        #region Page Load
        private void Page_Load(object sender, System.EventArgs e)
		{
            // cr is carried unchanged into every posted form.
            m_cr = SolneNix.Utility.Web.GetDataFromPage(Page, "cr");

            // Set Title
            TitleLabel.Text = "DorteRen Summary Report";

            // Register with the Run button
            LinkButton l = (LinkButton)Master.FindControl("RunLinkButton");
            // Handlers are attached on every request, postbacks included, because the button
            // command event is raised after Load; a button that the master lacks is skipped.
            if (l != null)
                l.Command += new CommandEventHandler(RunLinkButton_Command);
            LinkButton l2 = (LinkButton)Master.FindControl("SaveLinkButton");
            if (l2 != null)
                l2.Command += new CommandEventHandler(SaveLinkButton_Command);
            LinkButton l3 = (LinkButton)Master.FindControl("ScheduleLinkButton");
            if (l3 != null)
                l3.Command += new CommandEventHandler(ScheduleLinkButton_Command);
        }
        #endregion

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

        #region Events

        /// <summary>
        /// Occurs when the run button is clicked
        /// </summary>
        private void RunLinkButton_Command( Object sender, CommandEventArgs e )
        {
            String sTarget = "MP_SummaryShowComputers.aspx";
            // The form posts into the window named ReportWindow, so the results open there rather
            // than replacing this page.
            String sForm = "<form name=xfer id=xfer method=post action=" + sTarget + " target=ReportWindow>";
            sForm += BuildPostVals();
            // The script waits for window load before submitting, so the form is in the page by
            // the time xfer.submit runs.
            sForm += "</form>\r\n                  <script>\r\n                    window.onload = function()\r\n                    {\r\n                        BaseTabClick(1);\r\n                        xfer.submit();\r\n                    }\r\n                  </script>";
            ReportRunPlaceHolder.Controls.Add(new LiteralControl(sForm));
        }

        /// <summary>
        /// Occurs when the schedule button is clicked
        /// </summary>
        private void ScheduleLinkButton_Command(Object sender, CommandEventArgs e)
        {
            String sTarget = "MP_Report_Schedule.aspx";
            String sForm = "<form name=xfer id=xfer method=post action=" + sTarget + " target=SaveWindow>";
            // The Operation value is what separates Schedule from Save, since both post to the
            // same page and window.
            sForm += "<input type=hidden name=Operation value=\"Schedule\" />";
            sForm += BuildPostVals();
            sForm += "</form>\r\n                  <script>\r\n                    window.onload = function()\r\n                    {\r\n                        BaseTabClick(2);\r\n                        xfer.submit();\r\n                    }\r\n                  </script>";
            ReportRunPlaceHolder.Controls.Add(new LiteralControl(sForm));
        }

        /// <summary>
        /// Occurs when the save button is clicked
        /// </summary>
        protected void SaveLinkButton_Command(Object sender, CommandEventArgs e)
        {
            String sTarget = "MP_Report_Schedule.aspx";
            String sForm = "<form name=xfer id=xfer method=post action=" + sTarget + " target=SaveWindow>";
            sForm += "<input type=hidden name=Operation value=\"Save\" />";
            sForm += BuildPostVals();
            sForm += "</form>\r\n                  <script>\r\n                    window.onload = function()\r\n                    {\r\n                        BaseTabClick(2);\r\n                        xfer.submit();\r\n                    }\r\n                  </script>";
            ReportRunPlaceHolder.Controls.Add(new LiteralControl(sForm));
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Each value is HTML-encoded so quotes in it cannot end the value attribute early; for
        /// example, a"b is written as a&amp;quot;b.
        /// </summary>
        private String BuildPostVals()
        {
            String sHTML = "<input type=hidden name=cr value=\"" + Server.HtmlEncode(m_cr) + "\">" +
                           "<input type=hidden name=SearchAttr value=\"" + Server.HtmlEncode(SearchAttr.SelectedValue) + "\">" +
                           "<input type=hidden name=SearchValue value=\"" + Server.HtmlEncode(SearchText.Text) + "\">";

            return sHTML;

        }
        #endregion
    }
}
