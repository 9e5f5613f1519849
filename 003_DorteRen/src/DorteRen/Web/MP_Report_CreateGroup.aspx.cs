/*
 * Creates a device group from a report's computer ids and title, and reports how many computers
 * were added. LoadSessionState fills the title and the comma-separated computer ids on the first
 * request, and picks the connection string on every request for btnCreate_Click to use. The click
 * handler chooses between the public group and the user's own group, creates the group, adds each
 * computer, and writes either a success message or the error into FinishMessage.
 */
namespace DorteRen.Web
{
	using System;
    using System.ComponentModel;
    using System.Web;
    using System.Web.SessionState;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;
	using System.Data.SqlClient;
    using DorteRen.Database;

    using SolneNix;
    using SolneNix.Utility;
    using SolneNix.QuabeRex;

	/// <summary>
	///		Summary description for CreateGroup.
	/// </summary>
    public class CreateGroup : System.Web.UI.Page
    {
        /// <summary>
        /// Set on every load, so the click handler, which runs after Load, always has a connection
        /// string.
        /// </summary>
        string m_ConString = "";
        protected System.Web.UI.WebControls.RadioButton rbPublic;
        protected System.Web.UI.WebControls.RadioButton rbUser;
        protected System.Web.UI.WebControls.Button btnCreate;
        protected System.Web.UI.WebControls.TextBox ReportTitle;
        protected System.Web.UI.WebControls.TextBox Computers;
        protected System.Web.UI.WebControls.Literal FinishMessage;
        private void Page_Load(object sender, System.EventArgs e)
        {
            // Put user code to initialize the page here
            LoadSessionState();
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
        ///	Required method for Designer support - do not modify
        ///	the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {    
            this.btnCreate.Click += new System.EventHandler(this.btnCreate_Click);
            this.Load += new System.EventHandler(this.Page_Load);

        }
        #endregion

        private void LoadSessionState()
        {
            if (!IsPostBack)
            {
                ReportTitle.Text = SolneNix.Utility.Web.GetDataFromPage(this.Page, "ReportName");
                Computers.Text = SolneNix.Utility.Web.GetDataFromPage(this.Page, "Computers");

                string sAuthUserName = Request.ServerVariables["AUTH_USER"];
                // Without an authenticated user name there is no console user to look up, so the
                // per-user option is disabled.
                if ( sAuthUserName == null || sAuthUserName.Length == 0 )
                   rbUser.Enabled = false;
            }

            m_ConString = (string) Session["connectString"];
            if ( m_ConString == null || m_ConString.Length == 0 )
                m_ConString = LDMS.ConnectionString;
        }

        private void btnCreate_Click(object sender, System.EventArgs e)
        {
            try
            {
                SingleDatabase db = new SingleDatabase(m_ConString);

                // get values
                string[] group_name = new string[2];
                // Defaults to 1 for the public group, and is also used when there is no user name
                // or the lookup returns NOT_EXIST.
                int user_idn = 1;

                // The two names are passed together to CreateDeviceGroup; the second is always
                // "DorteRen Report Results".
                if (rbPublic.Checked)
                    group_name[0] = "Public Devices";
                else
                {
                    string sAuthUserName = Request.ServerVariables["AUTH_USER"];
                    if (sAuthUserName != null && sAuthUserName.Length > 0)
                    {
                        user_idn = db.GetConsoleUserIdn(sAuthUserName);
                        if (user_idn == QuabeRex.NOT_EXIST)
                            user_idn = 1;
                    }

                    group_name[0] = "My Devices";
                }

                group_name[1] = "DorteRen Report Results";

                // Empty entries are dropped, so "12,,15," gives "12" and "15"; an empty box gives
                // no ids and leads to the "no computers" error.
                string[] computers = Computers.Text.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

                if (computers != null && computers.Length > 0)
                {
                    // create group
                    int group_idn = db.CreateDeviceGroup(group_name, ReportTitle.Text, user_idn);
                    // Any id above NOT_EXIST is taken to mean the group was created.
                    if (group_idn > QuabeRex.NOT_EXIST)
                    {
                        int success = 0;
                        for (int i = 0; i < computers.Length; i++)
                        {
                            // Each computer is added on its own. A non-numeric id or a failed add
                            // is skipped, and only successes are counted, so "4,x,9" with both
                            // adds working reports 2.
                            try
                            {
                                db.AddDeviceToGroup(group_idn, Convert.ToInt32(computers[i]));
                                success++;
                            }
                            catch
                            {
                            }
                        }
                        FinishMessage.Text = "<span class=success><font size=3>Group " + HttpUtility.HtmlEncode(ReportTitle.Text) + " saved.  " + success.ToString() + " computers added to group.</size></span>";
                    }
                    else
                        throw( new Exception("Could not create Device Group " + ReportTitle.Text + ".") );
                }
                else
                    throw (new Exception("There are no computers in the report."));
            }
            catch (Exception exc)
            {
                // Errors from any step, including the ones thrown above, are shown HTML-encoded in
                // the message instead of failing the page.
                FinishMessage.Text = "<span class=fail><font size=3>Error creating group.  Error " + HttpUtility.HtmlEncode(exc.Message) + "</font></span>";
            }

            // The message is shown after both success and failure.
            FinishMessage.Visible = true;
        }
    }
}
