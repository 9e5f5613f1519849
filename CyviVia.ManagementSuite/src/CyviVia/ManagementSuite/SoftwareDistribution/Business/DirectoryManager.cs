/*
 * Resolves a saved directory query (table LDAP_QUERY: its LDAP path and filter) to the policy users
 * (APM_POLICY_USERS) whose distinguished names it finds in the directory.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.DirectoryServices;
using CyviVia.ManagementSuite.Database;

namespace CyviVia.ManagementSuite.SoftwareDistribution.Business
{
    public static class DirectoryManager
    {
        /// <summary>
        /// Returns an empty array when no LDAP_QUERY row has this id.
        /// </summary>
        public static int[] ResolveLDAPQueryEx(string connectionString, int ldapQueryId)
        {
            Database.Database db = new Database.Database(connectionString);
            DataRow query = db.ExecuteRowP("SELECT LDAP_PATH, FILTER FROM LDAP_QUERY WHERE LDAP_QUERY_IDN = ?", ldapQueryId);
            if (query == null)
                return new int[0];
            List<int> users = new List<int>();
            // Column 0 is the search root's path and column 1 the LDAP filter; the entry and the
            // searcher are disposed when the search ends.
            using (DirectoryEntry root = new DirectoryEntry(Convert.ToString(query[0])))
            using (DirectorySearcher searcher = new DirectorySearcher(root, Convert.ToString(query[1])))
            {
                searcher.PropertiesToLoad.Add("distinguishedName");
                foreach (SearchResult result in searcher.FindAll())
                {
                    // Matches on the distinguished name when the directory returns one, else on
                    // the result's ADs path.
                    string dn = result.Properties.Contains("distinguishedName") ? Convert.ToString(result.Properties["distinguishedName"][0]) : result.Path;
                    // Each result costs one lookup of APM_POLICY_USERS by exact USER_NAME.
                    int id = db.ExecuteScalarP("SELECT APM_POLICY_USERS_IDN FROM APM_POLICY_USERS WHERE USER_NAME = ?", 0, dn);
                    // Only ids above zero are added to the result.
                    if (id > 0)
                        users.Add(id);
                }
            }
            return users.ToArray();
        }
    }
}
