/*
 * The core databases a report may roll up (MP_MultiCore: one row per core with its server, database and
 * connection string). A report run on several cores runs its SQL against each and joins the results.
 */
using System;
using System.Collections.Generic;
using System.Data;
using DorteRen.Database;

namespace DorteRen.ERP
{
    public class MultiCoreEntry
    {
        public string Core = "";
        public string Server = "";
        public string Database = "";
        public string ConnectionString = "";

        /// <summary>The prefix naming a table of this core from another core's connection: [server].[database].dbo.</summary>
        public string AddDBInfo
        {
            get { return "[" + Server + "].[" + Database + "].dbo."; }
        }
    }

    public class MultiCoreDB
    {
        private readonly SingleDatabase m_db;

        public MultiCoreDB(ref SingleDatabase db)
        {
            m_db = db;
        }

        /// <summary>Every core the reports may roll up, by name; null when none is set up.</summary>
        public MultiCoreEntry[] GetMultiCoreEntries()
        {
            DataTable dt = m_db.Get_TableValues("SELECT Core, Server, DatabaseName, ConnectionString FROM MP_MultiCore ORDER BY Core");
            if (dt == null || dt.Rows.Count == 0) return null;
            var list = new List<MultiCoreEntry>();
            foreach (DataRow r in dt.Rows) list.Add(ToEntry(r));
            return list.ToArray();
        }

        /// <summary>The core of this name; null when there is none.</summary>
        public MultiCoreEntry GetMultiCoreEntry(string sCore)
        {
            DataTable dt = m_db.Get_TableValues_Param("SELECT Core, Server, DatabaseName, ConnectionString FROM MP_MultiCore WHERE Core = ?",
                new[] { "Core" }, new[] { sCore });
            return dt == null || dt.Rows.Count == 0 ? null : ToEntry(dt.Rows[0]);
        }

        private static MultiCoreEntry ToEntry(DataRow r)
        {
            return new MultiCoreEntry
            {
                Core = Convert.ToString(r[0]),
                Server = Convert.ToString(r[1]),
                Database = Convert.ToString(r[2]),
                ConnectionString = Convert.ToString(r[3])
            };
        }
    }
}
