namespace CyviVia.ManagementSuite.Data
{
    public static class ETaskTemplate
    {
        /// <summary>Query type number of a target type name ("Query" 1, "LdapQuery" 2, else 0).</summary>
        public static int TypeOfTargetToInt(string typeOfTarget)
        {
            switch (typeOfTarget)
            {
                case "Query": return (int)ETask.QueryType.Query;
                case "LdapQuery": return (int)ETask.QueryType.LdapQuery;
                default: return 0;
            }
        }
    }
}
