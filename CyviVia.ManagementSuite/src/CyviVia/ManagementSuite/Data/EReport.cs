/*
 * A report as the console stores and exports it (table Report). Saving matches an existing report
 * by Guid: it is updated in place, otherwise a new row is added.
 */
using System;
using System.Data;
using System.Xml.Serialization;
using CyviVia.ManagementSuite.Database;

namespace CyviVia.ManagementSuite.Data
{
    /// <summary>
    /// Stores and reloads one report row and writes it back keyed by Guid. Find reads a row by
    /// Report_Idn and hands it to LoadFromRow, which fills the fields from the columns and
    /// substitutes defaults where a nullable column is DBNull. OnSaveToDB looks for a row with the
    /// same Guid and, if there is one, updates it and bumps its Revision; otherwise it inserts a
    /// new row. Either way it stamps LastSavedDate and SourceCore from the current database and
    /// leaves ID pointing at the written row.
    /// </summary>
    public class EReport : Exportable
    {
        public string Description;
        public byte[] Layout;
        public int Type = (int)ReportServiceReportType.DynamicList;
        public int ReportType = 1;
        public SyncEnabledEnum SyncEnabled = SyncEnabledEnum.Disabled;
        public int? Query_Idn;
        public string ChartType;
        public string ChartField;
        public bool IsCanned;

        [XmlIgnore]
        public override string TableName { get { return "Report"; } }

        /// <summary>The stored report, or null when there is none with that id.</summary>
        public static EReport Find(int id)
        {
            // ExecuteRowP yields null when no row matches, so an unknown id returns null and
            // nothing else is loaded.
            DataRow row = DBCache.db.ExecuteRowP("select * from Report where Report_Idn = ?", id);
            if (row == null)
                return null;
            EReport report = new EReport();
            report.LoadFromRow(row);
            return report;
        }

        protected override void LoadFromRow(DataRow row)
        {
            // The base fills ID, Name and Guid first. The lines below then overwrite the report
            // columns with their own DBNull handling.
            base.LoadFromRow(row);
            OwnerID = row["ConsoleUser_Idn"] is DBNull ? (int?)null : Convert.ToInt32(row["ConsoleUser_Idn"]);
            Description = Convert.ToString(row["Description"]);
            Layout = row["Layout"] as byte[];
            // A NULL Type falls back to the same DynamicList default as the field initializer. In
            // the same way, ReportType falls back to 1.
            Type = row["Type"] is DBNull ? (int)ReportServiceReportType.DynamicList : Convert.ToInt32(row["Type"]);
            ReportType = row["ReportType"] is DBNull ? 1 : Convert.ToInt32(row["ReportType"]);
            SyncEnabled = (SyncEnabledEnum)Convert.ToInt32(row["SyncEnabled"]);
            Query_Idn = row["Query_Idn"] is DBNull ? (int?)null : Convert.ToInt32(row["Query_Idn"]);
            ChartType = row["ChartType"] is DBNull ? null : Convert.ToString(row["ChartType"]);
            ChartField = row["ChartField"] is DBNull ? null : Convert.ToString(row["ChartField"]);
            // Only a stored 1 reads as canned; 0 or any other number gives false.
            IsCanned = Convert.ToInt32(row["IsCanned"]) == 1;
        }

        protected override void OnSaveToDB(bool failIfCoresDontMatch, DBLoadSaveLevel whatToSave)
        {
            Database.Database db = DBCache.db;
            if (string.IsNullOrEmpty(Guid))
                Guid = System.Guid.NewGuid().ToString();
            // The existing row is matched by Guid, not by ID, so an imported report with a known
            // Guid overwrites that row even if its ID differs.
            DataRow existing = db.ExecuteRowP("select Report_Idn from Report where Guid = ?", Guid);
            // This order must match both the insert column list and the update's placeholders. The
            // thirteen values are followed by one extra parameter.
            object[] values = { OwnerID, Name, Description, Layout, Type, ReportType, (int)SyncEnabled, Query_Idn, ChartType, ChartField, IsCanned ? 1 : 0, db.GetDate(), db.CoreName };
            if (existing == null)
            {
                // Guid is the fourteenth column and takes the value appended after the shared
                // thirteen.
                string[] columns = { "ConsoleUser_Idn", "Name", "Description", "Layout", "Type", "ReportType", "SyncEnabled", "Query_Idn", "ChartType", "ChartField", "IsCanned", "LastSavedDate", "SourceCore", "Guid" };
                object[] all = new object[values.Length + 1];
                values.CopyTo(all, 0);
                all[values.Length] = Guid;
                ID = db.ExecuteInsert("Report", columns, all);
            }
            else
            {
                // Taking the id from the matched row makes ID follow the Guid match.
                ID = Convert.ToInt32(existing[0]);
                object[] all = new object[values.Length + 1];
                values.CopyTo(all, 0);
                // Here the fourteenth parameter is the id, which fills the where clause rather
                // than a column.
                all[values.Length] = ID;
                // Revision is incremented in SQL, so each update raises it by one. The insert
                // branch does not set it.
                db.ExecuteNonQueryP("update Report set ConsoleUser_Idn = ?, Name = ?, Description = ?, Layout = ?, Type = ?, ReportType = ?, SyncEnabled = ?, Query_Idn = ?, ChartType = ?, ChartField = ?, IsCanned = ?, LastSavedDate = ?, SourceCore = ?, Revision = Revision + 1 where Report_Idn = ?", all);
            }
        }
    }
}
