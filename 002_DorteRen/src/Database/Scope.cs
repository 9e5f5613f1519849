using System.Data;
using CyviVia.ManagementSuite.Data;
using SolneNix.QuabeRex;

namespace DorteRen.Database
{
    /// <summary>A console scope (a Scope row): the query (BNF) that limits the devices a user sees.</summary>
    public class Scope
    {
        public int ID = QuabeRex.NOT_EXIST;
        public string Name = "";
        public int ScopeType = QuabeRex.NOT_EXIST;
        public string BNF = "";
        public int Type { get { return ScopeType; } }

        public Scope(DataRow dr)
        {
            ID = QuabeRex.GetInt(dr["Scope_Idn"]);
            Name = dr["Name"].ToString().TrimEnd();
            ScopeType = RowHelper.GetInt(dr, "ScopeType", QuabeRex.NOT_EXIST);
            BNF = dr["BNF"].ToString();
        }
    }
}
