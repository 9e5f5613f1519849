/*
 * Gathers the data access of patch automation: thin repositories over entity tables, plus a few
 * that run SQL directly through DBCache.db with ? markers matched by position to the values after
 * the statement. The reporting repository totals AppMonReport rows per vulnerability id into
 * AppMonCalculatedReport objects. DatabaseExtensions.Count builds a count query on any entity
 * table with the same @n rewriting the repositories use.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using CyviVia.ManagementSuite.Database;
using Quamenia.ManagementSuite.PatchAutomation.Common.Execution;
using Quamenia.ManagementSuite.PatchAutomation.Domain.Common;
using Quamenia.ManagementSuite.PatchAutomation.Domain.Execution;
using Quamenia.ManagementSuite.PatchAutomation.Domain.PatchCampaign.Alert;
using Quamenia.ManagementSuite.PatchAutomation.Domain.PatchCampaign.Instance;
using Quamenia.ManagementSuite.PatchAutomation.Domain.PatchCampaign.Template;
using Quamenia.ManagementSuite.PatchAutomation.Infrastructure.DataAccess.Repositories.Base;
using BizVulnerability = CyviVia.ManagementSuite.PatchBiz.Vulnerability;

namespace Quamenia.ManagementSuite.PatchAutomation.Infrastructure.DataAccess
{
    public class PatchAutomationCommandRepository : Repository<PatchAutomationCommand>
    {
        /// <summary>Records a command's outcome and why.</summary>
        public static void UpdateCommandStatus(int id, CommandStatus commandStatus, string notes)
        {
            // A null note is stored as an empty string, and LastSavedDate takes local time. An id
            // with no row changes nothing.
            DBCache.db.ExecuteNonQueryP("UPDATE PatchAutomationCommand SET Status = ?, Notes = ?, LastSavedDate = ? WHERE PatchAutomationCommand_Idn = ?",
                (int)commandStatus, notes ?? "", DateTime.Now, id);
        }
    }

    public class PatchCampaignTemplateRepository : Repository<PatchCampaignTemplate> { }

    public class PatchCampaignRepository : Repository<Domain.PatchCampaign.Instance.PatchCampaign> { }

    public class PatchCampaignStepRepository : Repository<PatchCampaignStep>
    {
        /// <summary>The repair task of the step; 0 when it has none yet.</summary>
        public int GetTaskIDFromStep(int patchCampaignStepId)
        {
            return DBCache.db.ExecuteScalarP("SELECT TaskId FROM PatchCampaignStep WHERE PatchCampaignStep_Idn = ?", 0, patchCampaignStepId);
        }
    }

    public class PatchCampaignStepComputerRepository : Repository<PatchCampaignStepComputer> { }

    public class PatchCampaignStepComputerVulnerabilityRepository : Repository<PatchCampaignStepComputerVulnerability> { }

    public class AlertRepository : Repository<Alert> { }

    public class PatchCampaignStepVulnerabilityRepository : Repository<PatchCampaignStepVulnerability>
    {
        /// <summary>The content vulnerabilities of a step, each with its step-vulnerability id and approval.</summary>
        public List<Tuple<BizVulnerability, int, VulnerabilityApprovalType>> GetBizVulnerabilities(int patchCampaignStepId)
        {
            var result = new List<Tuple<BizVulnerability, int, VulnerabilityApprovalType>>();
            foreach (var stepVulnerability in GetByCriteria("e.PatchCampaignStep_Idn = @1", false, patchCampaignStepId))
            {
                var vulnerability = BizVulnerability.GetById(stepVulnerability.Vulnerability_Idn);
                // Vulnerabilities that GetById cannot find are left out, so the list can be
                // shorter than the step's rows. Item2 is the step-vulnerability row ID, not the
                // vulnerability's.
                if (vulnerability != null)
                    result.Add(Tuple.Create(vulnerability, stepVulnerability.ID, stepVulnerability.ApprovalType));
            }
            return result;
        }
    }

    /// <summary>Good and bad application reports received from computers after a patch was installed.</summary>
    public class AppMonCalculatedReport
    {
        public int GoodReports { get; set; }
        public int BadReports { get; set; }
        public DateTime? FirstReportDate { get; set; }
        public DateTime? LastReportDate { get; set; }
    }

    public class PatchCampaignReportingRepository
    {
        /// <summary>Start date of the first campaign of each template, by template id.</summary>
        public Dictionary<int, DateTime> GetMinlDateTimesDB()
        {
            var result = new Dictionary<int, DateTime>();
            // Campaigns without a start date are left out, so templates whose campaigns never
            // started are absent from the result.
            var table = DBCache.db.ExecuteDataTableP("SELECT PatchCampaignTemplate_Idn, MIN(StartDate) AS StartDate FROM PatchCampaign WHERE StartDate IS NOT NULL GROUP BY PatchCampaignTemplate_Idn");
            foreach (DataRow row in table.Rows)
                if (!row.IsNull(0))
                    result[Convert.ToInt32(row[0])] = Convert.ToDateTime(row[1]);
            return result;
        }

        /// <summary>The reports of the computers of a task, by vulnerability id.</summary>
        public Dictionary<string, AppMonCalculatedReport> GetAppmonCalculatedReports(int taskId)
        {
            // Only reports from computers listed for the task in LD_TASK_MACHINE count. Each
            // vulnerability id gets one entry with summed good and bad reports.
            return Read("SELECT r.Vul_ID, SUM(r.GoodReports), SUM(r.BadReports), MIN(r.FirstReportDate), MAX(r.LastReportDate) FROM AppMonReport r " +
                        "JOIN LD_TASK_MACHINE m ON m.COMPUTER_IDN = r.Computer_Idn WHERE m.LD_TASK_IDN = ? GROUP BY r.Vul_ID", taskId);
        }

        /// <summary>The reports of one vulnerability from the given computers.</summary>
        public Dictionary<string, AppMonCalculatedReport> GetAppmonCalculatedReportsByVulId(string vulId, List<int> computerIdns)
        {
            // With no computers the IN list would be empty, so an empty result is returned without
            // a query.
            if (computerIdns == null || computerIdns.Count == 0)
                return new Dictionary<string, AppMonCalculatedReport>();
            var values = new List<object> { vulId };
            // The vulnerability id goes first to match the first marker, then one value per
            // computer. Computers 7 and 9 give IN (?,?) with the values vulId, 7, 9, and the
            // result has at most one entry, keyed by that id.
            values.AddRange(computerIdns.Cast<object>());
            return Read("SELECT r.Vul_ID, SUM(r.GoodReports), SUM(r.BadReports), MIN(r.FirstReportDate), MAX(r.LastReportDate) FROM AppMonReport r " +
                        "WHERE r.Vul_ID = ? AND r.Computer_Idn IN (" + string.Join(",", computerIdns.Select(c => "?")) + ") GROUP BY r.Vul_ID", values.ToArray());
        }

        private static Dictionary<string, AppMonCalculatedReport> Read(string sql, params object[] values)
        {
            var result = new Dictionary<string, AppMonCalculatedReport>();
            // Null sums become 0 and null dates stay null. Keys are the Vul_ID text, and a
            // repeated key keeps the last row.
            foreach (DataRow row in DBCache.db.ExecuteDataTableP(sql, values).Rows)
                result[Convert.ToString(row[0])] = new AppMonCalculatedReport
                {
                    GoodReports = row.IsNull(1) ? 0 : Convert.ToInt32(row[1]),
                    BadReports = row.IsNull(2) ? 0 : Convert.ToInt32(row[2]),
                    FirstReportDate = row.IsNull(3) ? (DateTime?)null : Convert.ToDateTime(row[3]),
                    LastReportDate = row.IsNull(4) ? (DateTime?)null : Convert.ToDateTime(row[4])
                };
            return result;
        }
    }

    public static class DatabaseExtensions
    {
        /// <summary>Number of rows of T's table meeting the criteria (@1, @2, ... for the values).</summary>
        public static int Count<T>(Database db, string criteria, params object[] values) where T : CyviVia.ManagementSuite.Data.Exportable, new()
        {
            // Criteria may use @n markers in any order or more than once: "A = @2 AND B = @1" with
            // values x, y becomes "A = ? AND B = ?" with y, x.
            string where = Repository<T>.ToPositional(criteria, values, out object[] ordered);
            // A new T is built only to read its table name.
            return db.ExecuteScalarP("SELECT COUNT(*) FROM " + new T().TableName + " WHERE " + where, 0, ordered);
        }
    }
}
