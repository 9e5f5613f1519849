using System.Data;

namespace DorteRen.Database
{
    /// <summary>A column of a console query (a QueryFields row): the attribute, its qualifier and the name shown.</summary>
    public class QueryFields2
    {
        public string BNF = "";
        public string Qualifier = "";
        public string DisplayName = "";

        public QueryFields2(DataRow dr)
        {
            BNF = dr["BNFFields"].ToString();
            Qualifier = dr["Qualifier"].ToString();
            DisplayName = dr["DispName"].ToString();
        }
    }
}
