// The database connection string of a page's user: kept in the user's session ("connectString"), by
// default the one the site's configuration names.
namespace SolneNix.Web
{
    public class clsConString
    {
        private readonly System.Web.UI.Page m_Page;

        public clsConString(System.Web.UI.Page page)
        {
            m_Page = page;
        }

        public string ConString
        {
            get
            {
                string s = m_Page.Session["connectString"] as string;
                if (string.IsNullOrEmpty(s))
                {
                    s = DorteRen.Database.LDMS.ConnectionString;
                    m_Page.Session["connectString"] = s;
                }
                return s;
            }
            set { m_Page.Session["connectString"] = value; }
        }
    }
}
