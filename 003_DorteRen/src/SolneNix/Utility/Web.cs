// Request values of the report pages: a value arrives in the query string (links, scheduled runs) or in the
// posted form (the option forms re-post to the runners).
namespace SolneNix.Utility
{
    public static class Web
    {
        /// <summary>The value named sKey from the query string, else from the posted form; "" when neither has it.</summary>
        public static string GetDataFromPage(System.Web.UI.Page page, string sKey)
        {
            string s = page.Request.QueryString[sKey];
            if (s == null) s = page.Request.Form[sKey];
            return s ?? "";
        }
    }
}
