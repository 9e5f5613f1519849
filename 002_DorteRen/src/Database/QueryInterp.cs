using SolneNix.QuabeRex;

namespace DorteRen.Database
{
    /// <summary>A console query's filter (BNF) turned into the SQL that selects the computers it matches.</summary>
    public class QueryInterp
    {
        public string Query = "";
        public int ID = QuabeRex.NOT_EXIST;
        public SingleDatabase Database = null;
        public string SQL = null;

        public void Parse()
        {
            string sCon = Database.GetConString();
            SQL = DalWrapper.BuildDalWrapper(sCon).GetSQL(sCon, Query, null, null, new string[] { "Computer.ID" }, 0);
        }
    }
}
