/*
 * Drives the report site over HTTP and then checks the effects directly, in the database through
 * ODBC and on disk under the fixture's Root. The areas covered are saved and scheduled reports,
 * the scheduler process with a local mail sink, device groups built from report rows, and the
 * add-on log, ROI and patch history pages. Multi-step form posts go through the fixture's
 * PostBack, Run, PostBackFrom and Submit helpers. Sql and Rows open a connection of their own for
 * each call. Tests that create rows or files give them a random name and delete them in finally,
 * and tests that change sample rows set them back.
 */
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using Xunit;

namespace DorteRen.Web.Tests
{
    /// <summary>Saved and scheduled reports mailed by the scheduler, device groups from report
    /// results, and the add-on log, ROI and patch history reports, through HTTP to the site as the host runs it.</summary>
    [Collection("site")]
    public class ScheduleGroupLogTests
    {
        /// <summary>
        /// ODBC connection string for Sql and Rows; each call opens and disposes its own
        /// connection.
        /// </summary>
        private const string Odbc = "Driver={PostgreSQL Unicode};Server=127.0.0.1;Port=55432;Database=ldms;Uid=ldms;Pwd=ldms";
        private readonly SiteFixture m_Site;

        public ScheduleGroupLogTests(SiteFixture site)
        {
            m_Site = site;
        }

        private string PostBack(string page, Dictionary<string, string> first, params Dictionary<string, string>[] steps) => m_Site.PostBack(page, first, steps);

        /// <summary>
        /// GetAsync does not throw on error status codes, so the body of an error page is still
        /// returned for the asserts.
        /// </summary>
        private string Get(string page)
        {
            using (var c = new HttpClient())
                return c.GetAsync(m_Site.BaseUrl + page).Result.Content.ReadAsStringAsync().Result;
        }

        /// <summary>
        /// Runs one statement. Values fill the ? placeholders in order, because ODBC binds
        /// parameters by position and the name "p" given to each is not used. It is internal static
        /// so other test classes can seed and clean rows.
        /// </summary>
        internal static void Sql(string sql, params object[] values)
        {
            using (var con = new OdbcConnection(Odbc))
            using (var cmd = new OdbcCommand(sql, con))
            {
                con.Open();
                foreach (object v in values) cmd.Parameters.AddWithValue("p", v);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Flattens each row to its first two columns joined by "|", or to the first column plus
        /// "|" when only one is selected: an id 7 becomes "7|". Callers trim the "|" to get an id
        /// back, or compare whole lists with Assert.Equal.
        /// </summary>
        private static List<string> Rows(string sql, params object[] values)
        {
            var rows = new List<string>();
            using (var con = new OdbcConnection(Odbc))
            using (var cmd = new OdbcCommand(sql, con))
            {
                con.Open();
                foreach (object v in values) cmd.Parameters.AddWithValue("p", v);
                using (OdbcDataReader r = cmd.ExecuteReader())
                    while (r.Read()) rows.Add(r[0] + "|" + (r.FieldCount > 1 ? r[1] : ""));
            }
            return rows;
        }

        /// <summary>
        /// Starts the program in the site root and waits for it to exit. The exit code is ignored,
        /// so only later assertions show whether the step did its work.
        /// </summary>
        private void Run(string what, string args)
        {
            using (Process p = Process.Start(new ProcessStartInfo(what, args) { WorkingDirectory = m_Site.Root, UseShellExecute = false }))
                p.WaitForExit();
        }

        /// <summary>
        /// Base schedule form: report 101 as a grid, with URL pointing at this site's runner page.
        /// Callers post it first and add name, file and Submit fields as a second step, or change
        /// Operation.
        /// </summary>
        private Dictionary<string, string> ScheduleForm()
        {
            return new Dictionary<string, string> { { "Operation", "Schedule" }, { "cr", "101" }, { "outputFormat", "GRID" },
                { "URL", m_Site.BaseUrl + "mp_report_run.aspx" } };
        }

        // A report saved and scheduled from its runner is run by the scheduler, stored and mailed; as CSV, the file is attached.
        [Fact]
        public void ScheduledReportIsRunAndMailed()
        {
            // An eight-hex random suffix keeps names unique across runs, and the finally block
            // deletes everything by this name.
            string name = "web11_" + Guid.NewGuid().ToString("N").Substring(0, 8);
            string site = Path.Combine(m_Site.Root, "003_DorteRen/site");
            string pid = Path.Combine(m_Site.Root, "run/smtpsink.pid");
            // The sink counts as running when its pid file names a live process under /proc. Only
            // a sink this test started is stopped again.
            bool sink = File.Exists(pid) && Directory.Exists("/proc/" + File.ReadAllText(pid).Trim());
            if (!sink) Run("bash", "scripts/smtpsink.sh start 587");
            try
            {
                string html = PostBack("MP_Report_Schedule.aspx", ScheduleForm(), new Dictionary<string, string> {
                    { "ReportName", name }, { "FileName", name }, { "EmailTo", name + "@localhost" }, { "Submit", "Save" } });
                Assert.Contains("Report Scheduled", html);
                string csv = name + "_csv";
                // The subject contains an ampersand, which must reach the mail header unchanged,
                // as asserted below.
                Assert.Contains("Report Scheduled", PostBack("MP_Report_Schedule.aspx", ScheduleForm(), new Dictionary<string, string> {
                    { "ReportName", csv }, { "FileName", csv }, { "Format", "CSV" }, { "EmailType", "File" },
                    { "EmailTo", csv + "@localhost" }, { "EmailSubjectTextBox", "Devices & types = " + csv }, { "Submit", "Save" } }));
                // Saving must write an INI into the site's SCRIPTS folder that calls
                // MP_Report_Exec with RunReport.
                Assert.Contains("MP_Report_Exec.ASPX?RunReport=", File.ReadAllText(Path.Combine(site, "SCRIPTS", name + ".INI")));

                // Runs the scheduler over the site folder and blocks until it exits, so the output
                // files and mails checked next are already written.
                Run("mono", "stubs/ScriptScheduler/bin/Debug/net48/ScriptScheduler.exe 003_DorteRen/site stubs/bin --once");
                Assert.Contains("WS-ALPHA", File.ReadAllText(Path.Combine(site, "files", name + ".htm")));
                // Assert.Single fails on zero or several matches, so each address must have
                // received exactly one mail.
                string Mail(string to) => Assert.Single(Directory.GetFiles(Path.Combine(m_Site.Root, "run/mail"), "*.eml").Select(File.ReadAllText),
                    m => m.Contains("To: " + to + "@localhost"));
                Assert.Contains("Devices by type", Mail(name));
                string mail = Mail(csv);
                Assert.Contains("Subject: Devices & types = " + csv, mail);
                Assert.Contains("WS-ALPHA", File.ReadAllText(Path.Combine(site, "files", csv + ".csv")));
                Assert.Contains("name=" + csv + ".csv", mail, StringComparison.OrdinalIgnoreCase);
                // Exactly one task row must exist for the INI, and its status must read 2.
                Assert.Equal(new[] { "2|" }, Rows("SELECT TASK_STATUS FROM LD_TASK WHERE TASK_NAME = ?", name + ".INI"));

                // The scheduler's page also takes the number posted, not in its URL.
                string id = Rows("SELECT MP_ReportList_Idn FROM MP_ReportList WHERE ReportName = ?", name)[0].TrimEnd('|');
                // RunReport is sent in the form body rather than the query string, so the page
                // must read it from either place.
                using (var c = new HttpClient())
                    html = c.PostAsync(m_Site.BaseUrl + "MP_Report_Exec.aspx", new FormUrlEncodedContent(new Dictionary<string, string> { { "RunReport", id } }))
                        .Result.Content.ReadAsStringAsync().Result;
                Assert.DoesNotContain("Error with page", html);
            }
            finally
            {
                // Stops the sink only when this test started it.
                if (!sink) Run("bash", "scripts/smtpsink.sh stop");
                foreach (string n in new[] { name, name + "_csv" })
                {
                    // Machine rows are deleted first, selected through the task that still exists.
                    // After that come the task, its config, the report list row, the INI and any
                    // output file.
                    Sql("DELETE FROM LD_TASK_MACHINE WHERE LD_TASK_IDN IN (SELECT LD_TASK_IDN FROM LD_TASK WHERE TASK_NAME = ?)", n + ".INI");
                    Sql("DELETE FROM LD_TASK WHERE TASK_NAME = ?", n + ".INI");
                    Sql("DELETE FROM LD_TASK_CONFIG WHERE CFG_NAME = ?", n + ".INI");
                    Sql("DELETE FROM MP_ReportList WHERE ReportName = ?", n);
                    File.Delete(Path.Combine(site, "SCRIPTS", n + ".INI"));
                    // File.Delete does not throw for a missing file, so extensions that were never
                    // written cost nothing.
                    foreach (string ext in new[] { ".htm", ".csv", ".log" })
                        File.Delete(Path.Combine(site, "files", n + ext));
                }
            }
        }

        // A script name that leads out of the core's SCRIPTS folder is refused with the page's own message.
        [Fact]
        public void ScheduleRefusesScriptOutsideFolder()
        {
            string name = "web11_" + Guid.NewGuid().ToString("N").Substring(0, 8);
            try
            {
                // The "../" in the file name must be refused rather than written one level above
                // SCRIPTS.
                string html = PostBack("MP_Report_Schedule.aspx", ScheduleForm(), new Dictionary<string, string> {
                    { "ReportName", name }, { "FileName", "../" + name }, { "Submit", "Save" } });
                Assert.Contains("Could not create report object", html);
                // This is where an INI would land if the traversal were followed, so nothing may
                // exist there.
                Assert.False(File.Exists(Path.Combine(m_Site.Root, "003_DorteRen/site", name + ".INI")));
            }
            finally
            {
                // A report list row may have been written before the refusal, so it is deleted
                // either way.
                Sql("DELETE FROM MP_ReportList WHERE ReportName = ?", name);
            }
        }

        // The scheduler's page names a missing or unknown report number.
        [Fact]
        public void ExecNamesMissingReport()
        {
            Assert.Contains("Invalid or missing RunReport number.", Get("MP_Report_Exec.aspx"));
            // An id with no report row must produce the not-found message rather than a page
            // error.
            Assert.Contains("does not exist in the database", Get("MP_Report_Exec.aspx?RunReport=987654"));
        }

        // A report saved from its runner is executed through the site's own pages, three times in a row.
        [Fact]
        public void SavedReportExecutesRepeatedly()
        {
            string name = "web11_" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // Same form as scheduling, except that Operation is Save.
            Dictionary<string, string> save = ScheduleForm();
            save["Operation"] = "Save";
            try
            {
                // Saving under the same name three times must succeed each time. The page must
                // show the file name HTML-encoded, with < and > as entities.
                for (int i = 0; i < 3; i++)
                    Assert.Contains(name + "_&lt;b&gt;.htm", PostBack("MP_Report_Schedule.aspx", save, new Dictionary<string, string> {
                        { "ReportName", name }, { "FileName", name + "_<b>" }, { "Submit", "Save" } }));
                // The file on disk keeps the raw name, including the angle brackets.
                Assert.Contains("WS-ALPHA", File.ReadAllText(Path.Combine(m_Site.Root, "003_DorteRen/site/files", name + "_<b>.htm")));
            }
            finally
            {
                Sql("DELETE FROM MP_ReportList WHERE ReportName = ?", name);
                File.Delete(Path.Combine(m_Site.Root, "003_DorteRen/site/files", name + "_<b>.htm"));
            }
        }

        // The sample saved report (of report 3), run by the scheduler's page, writes report 3's rows.
        [Fact]
        public void SampleSavedReportWritesItsRows()
        {
            string name = "web11_" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // Copies sample saved report 1, swapping its fixed host address for this site's
            // BaseUrl and its file name in Options for the test's name. Running the copy then
            // writes a file this test can find and delete.
            Sql("INSERT INTO MP_ReportList (ReportName, URL, Options, ReportTypeIdn) SELECT ?, REPLACE(URL, 'http://127.0.0.1:8080/report/', ?), " +
                "REPLACE(Options, 'Monthly_computer_list', ?), ReportTypeIdn FROM MP_ReportList WHERE MP_ReportList_Idn = 1", name, m_Site.BaseUrl, name);
            string file = Path.Combine(m_Site.Root, "003_DorteRen/site/files", name + ".htm");
            try
            {
                // The response is ignored; the file written by the run is what gets checked.
                Get("MP_Report_Exec.aspx?RunReport=" + Rows("SELECT MP_ReportList_Idn FROM MP_ReportList WHERE ReportName = ?", name)[0].TrimEnd('|'));
                string text = SiteFixture.Text(File.ReadAllText(file));
                // Text flattens the HTML to words, so the spaced run checks that the device and
                // login cells appear in this order.
                Assert.Contains(" LAPTOP-NEW WS-ALPHA alice WS-BRAVO bob ", text);
                Assert.DoesNotContain("ERROR", text);
            }
            finally
            {
                Sql("DELETE FROM MP_ReportList WHERE ReportName = ?", name);
                File.Delete(file);
            }
        }

        // The runner's Save and Schedule buttons open the save and schedule page with the runner's address.
        [Fact]
        public void RunnerButtonsOpenSaveAndSchedule()
        {
            // One run of the report supplies the runner page for both buttons.
            string runner = m_Site.Run("MP_Report_Wrapper.aspx?cr=101");
            foreach (var button in new Dictionary<string, string> { { "Save", "Save Report" }, { "Schedule", "Schedule Options" } })
            {
                // Posts back the button named Key plus "Me", for example SaveMe=Save. Submit then
                // follows the form the runner returns to the save or schedule page.
                string html = m_Site.Submit(m_Site.PostBackFrom("mp_report_run.aspx", runner, new Dictionary<string, string> { { button.Key + "Me", button.Key } }));
                Assert.Contains(button.Value, html);
                // The runner's own address must be handed on in a form field.
                Assert.Contains("value=\"" + m_Site.BaseUrl + "mp_report_run.aspx\"", html);
            }
        }

        // The computers a report lists become a device group under the public device groups (the runner's button).
        [Fact]
        public void ReportComputersBecomeDeviceGroup()
        {
            string name = "web12 " + Guid.NewGuid().ToString("N").Substring(0, 8);
            // Records whether the parent groups existed already, so cleanup removes them only when
            // this test created them.
            bool parents = Rows("SELECT CustomGroup_Idn FROM CustomGroup WHERE Name = 'DorteRen Report Results'").Count > 0;
            try
            {
                string html = m_Site.Submit(m_Site.PostBackFrom("mp_report_run.aspx", m_Site.Run("MP_Report_Wrapper.aspx?cr=101"),
                    new Dictionary<string, string> { { "CreateGroup", "Create group" } }));
                html = m_Site.PostBackFrom("CreateGroup.aspx", html, new Dictionary<string, string> { { "ReportTitle", name }, { "btnCreate", "Create group" } });
                // Every Computer row must be added: with 3 rows the page must read "3 computers
                // added to group".
                Assert.Contains(Rows("SELECT Computer_Idn FROM Computer").Count + " computers added to group", html);
                // The database library lists it among the device groups (type 0), with its members.
                string cs = "Provider=SQLOLEDB;Data Source=127.0.0.1,55432;Initial Catalog=ldms;User ID=ldms;Password=ldms";
                // Reads the group back through the database library, not only through SQL, and
                // picks it by name from the type-0 groups.
                var db = new DorteRen.Database.SingleDatabase(CyviVia.ManagementSuite.Database.SecureUtility.Protect(ref cs));
                DorteRen.Database.CustomGroup group = db.GetCustomGroups(0).Single(g => g.Name == name);
                // Both lists are sorted so the members compare equal to all computer ids
                // regardless of insert order.
                Assert.Equal(Rows("SELECT Computer_Idn FROM Computer ORDER BY 1"), Rows("SELECT Member_Idn FROM CustomGroupComputer WHERE CustomGroup_Idn = ? ORDER BY 1", group.ID));
            }
            finally
            {
                // Members are deleted before their group, selected through the group row that
                // still exists.
                Sql("DELETE FROM CustomGroupComputer WHERE CustomGroup_Idn IN (SELECT CustomGroup_Idn FROM CustomGroup WHERE Name = ?)", name);
                Sql("DELETE FROM CustomGroup WHERE Name = ?", name);
                // Deletes only type-0 parents, and only when they were absent before the test.
                if (!parents) Sql("DELETE FROM CustomGroup WHERE Type = 0 AND Name IN ('DorteRen Report Results', 'Public Devices')");
            }
        }

        // A report without computers makes no group.
        [Fact]
        public void GroupNeedsComputers()
        {
            string name = "web12 " + Guid.NewGuid().ToString("N").Substring(0, 8);
            // An empty Computers field stands for a report with no rows.
            string html = PostBack("CreateGroup.aspx", new Dictionary<string, string> { { "ReportName", name }, { "Computers", "" } },
                new Dictionary<string, string> { { "btnCreate", "Create group" } });
            Assert.Contains("There are no computers in the report.", html);
            // The refusal must also leave no group row behind.
            Assert.Empty(Rows("SELECT CustomGroup_Idn FROM CustomGroup WHERE Name = ?", name));
        }

        // The add-on log report counts the roll-up entries per day; a day's details list its entries.
        [Fact]
        public void AddOnLogCountsPerDay()
        {
            var run = new Dictionary<string, string> { { "btnRun", "Run report" } };
            // The first step shows one row per day; the expected count cell follows that day's
            // date.
            Assert.Contains("11/02/2026</td></tr></table></td><td>12</td>", PostBack("DBDR.aspx", null, run));
            // Clicks the link of the first grid row, which must list only that day's timed entries
            // and none from the following day.
            string html = PostBack("DBDR.aspx", null, run, new Dictionary<string, string> { { "__EVENTTARGET", "dgDBDR$ctl01$ctl00" } });
            Assert.Contains("11/02/2026 08:00:00</td></tr></table></td><td>12</td>", html);
            Assert.DoesNotContain("11/03/2026 08:00:00", html);
        }

        // A DBDR report saved from its page, run as the scheduler runs it (RunReport, Scheduled=Yes), writes its rows.
        [Fact]
        public void SavedDbdrReportWritesItsRows()
        {
            string name = "dbdr_" + Guid.NewGuid().ToString("N").Substring(0, 8);
            string file = Path.Combine(m_Site.Root, "003_DorteRen/site/files", name + ".htm");
            try
            {
                // Runs the report, clicks Save, and Submit follows to the schedule page, where the
                // name and file are then posted.
                string html = m_Site.Submit(PostBack("DBDR.aspx", null, new Dictionary<string, string> { { "btnRun", "Run report" } },
                    new Dictionary<string, string> { { "btnSave", "Save" } }));
                Assert.Contains(name + ".htm", m_Site.PostBackFrom("MP_Report_Schedule.aspx", html, new Dictionary<string, string> {
                    { "ReportName", name }, { "FileName", name }, { "Submit", "Save" } }));
                // Saving must write the output file at once, holding the sample day's rows.
                Assert.Contains("11/02/2026", File.ReadAllText(file));
            }
            finally
            {
                Sql("DELETE FROM MP_ReportList WHERE ReportName = ?", name);
                File.Delete(file);
            }
        }

        // The ROI report: two installs of 20 minutes less 30 minutes to build the package, at 50 an hour.
        [Fact]
        public void RoiTotalsSavings()
        {
            string html = PostBack("ROI.aspx?cr=111", null, new Dictionary<string, string> { { "btnRun", "Run report" } });
            Assert.Contains("<td>Deploy Acme Office</td>", html);
            // TotHours must come out at 10, as in the test's description above.
            Assert.Matches("id=\"TotHours\">10<", html);
            // TotalSavings is that figure at 50 each, 10 × 50 = 500. Any text before the digits,
            // such as a currency sign, is allowed.
            Assert.Matches("id=\"TotalSavings\">[^<]*500", html);
        }

        // A package's times are edited in the ROI report; a time that is not a number counts as 0.
        [Fact]
        public void RoiPackageTimeEdit()
        {
            try
            {
                // Three postbacks follow: open the package list, click edit on the first row, then
                // post the update with "soon" and 25.
                string html = PostBack("ROI.aspx?cr=111", null, new Dictionary<string, string> { { "btnGo", "Edit package times" } },
                    new Dictionary<string, string> { { "__EVENTTARGET", "DataGrid1$ctl01$ctl00" } },
                    new Dictionary<string, string> { { "__EVENTTARGET", "DataGrid1$ctl01$ctl00" }, { "DataGrid1$ctl01$txtTime", "soon" }, { "DataGrid1$ctl01$txtInstall", "25" } });
                // "soon" is stored and shown as 0, while 25 is kept as given.
                Assert.Contains("<td>Deploy Acme Office</td><td>12/01/2026 09:30:00</td><td>0</td><td>25</td>", html);
                Assert.Equal(new[] { "0|25" }, Rows("SELECT TIME2CREATE, TIME2INSTALL FROM MP_ROI WHERE CFG_NAME = ?", "Deploy Acme Office"));
            }
            finally
            {
                // Restores the sample values, which RoiTotalsSavings relies on.
                Sql("UPDATE MP_ROI SET TIME2CREATE = 30, TIME2INSTALL = 20 WHERE CFG_NAME = ?", "Deploy Acme Office");
            }
        }

        // The patch task history shows each task's outcome over its machines.
        [Fact]
        public void PatchHistoryShowsTaskOutcome()
        {
            string html = PostBack("MP_Rpt_PatchHistory.aspx?cr=112", null, new Dictionary<string, string> { { "btnRun", "Run report" } });
            // The expected count cells for the task come from the sample rows.
            Assert.Contains("<td>Patch MS26-001</td><td>2</td><td>1</td><td>1</td>", html);
            // Adds one row for computer 3, which must raise the task's first count from 2 to 3 and
            // add a cell.
            Sql("INSERT INTO MP_TaskMachine (Task_Name, Computer_IDN, Vulnerabilities, Last_Start, Last_End, MAC_Status, MAC_RetCode) VALUES ('Patch MS26-001', 3, 'MS26-001', '2026-12-02 10:00', '2026-12-02 10:30', 3, 1110)");
            try
            {
                html = PostBack("MP_Rpt_PatchHistory.aspx?cr=112", null, new Dictionary<string, string> { { "btnRun", "Run report" } });
                Assert.Contains("<td>Patch MS26-001</td><td>3</td><td>1</td><td>1</td><td>1</td>", html);
            }
            finally
            {
                // Deletes every MP_TaskMachine row of computer 3.
                Sql("DELETE FROM MP_TaskMachine WHERE Computer_IDN = 3");
            }
        }

        // The ROI and patch history reports need their report definition.
        [Fact]
        public void ReportsNeedDefinition()
        {
            // Without a cr parameter, both pages must show their own message.
            Assert.Contains("The cr value must be set", Get("ROI.aspx"));
            Assert.Contains("The cr value must be set", Get("MP_Rpt_PatchHistory.aspx"));
        }
    }
}
