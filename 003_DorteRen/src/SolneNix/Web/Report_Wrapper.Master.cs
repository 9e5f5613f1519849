/*
 * Fills the report master page's run, schedule and save button captions from WebResources strings
 * whenever the page loads.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

using Resources;

namespace SolneNix.Web
{
    public partial class ReportMaster : System.Web.UI.MasterPage
    {
        void LocalizePage()
        {
            RunLiteral.Text = Resources.WebResources.RunReport;
            ScheduleLiteral.Text = Resources.WebResources.ScheduleReport;
            SaveLiteral.Text = Resources.WebResources.SaveReport;
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // No postback check, so captions are reassigned on every request.
            LocalizePage();
        }
    }
}
