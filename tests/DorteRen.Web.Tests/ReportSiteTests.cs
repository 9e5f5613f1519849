using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

namespace DorteRen.Web.Tests
{
    [Collection("site")]
    public class ReportSiteTests
    {
        private readonly SiteFixture m_Site;

        public ReportSiteTests(SiteFixture site)
        {
            m_Site = site;
        }

        private string Get(string page) => m_Site.Get(page);

        private string Post(string page, Dictionary<string, string> form) => m_Site.Post(page, form);

        // The report menu lists the stored reports by category, each linking to its option form.
        [Fact]
        public void ReportMenuListsStoredReports()
        {
            string html = Get("Report_List.aspx");
            Assert.Contains("Devices by type", html);
            Assert.Contains("MP_Report_Wrapper.aspx?cr=101", html);
            Assert.Contains("Report_Wrapper_Frame2.aspx?cr=102", html);
        }

        // The option form of a report shows its title and the toolbar's Run button.
        [Fact]
        public void OptionFormShowsReport()
        {
            string html = Get("MP_Report_Wrapper.aspx?cr=101");
            Assert.Contains("Devices by type", html);
            Assert.Contains("RunLinkButton", html);
        }

        // An unknown report id ends in the page's own error message.
        [Fact]
        public void UnknownReportGivesError()
        {
            string html = Get("MP_Report_Wrapper.aspx?cr=999");
            Assert.Contains("Error", html);
            Assert.DoesNotContain("RunLinkButton", html);
        }

        // The waiting page re-posts the options to the report's runner page.
        [Fact]
        public void WaitingPagePostsToRunner()
        {
            string html = Post("WaitingPage.aspx", new Dictionary<string, string> { { "cr", "102" }, { "outputFormat", "GRID" } });
            Assert.Contains("action=\"MP_Report_Run2.aspx\"", html);
            Assert.Contains("name=\"outputFormat\" value=\"GRID\"", html);
        }

        // The runner shows the report's rows, and saves them as CSV for download.
        [Fact]
        public void RunnerShowsRowsAndExportsCsv()
        {
            string html = Post("mp_report_run.aspx", new Dictionary<string, string> { { "cr", "101" }, { "outputFormat", "GRID" } });
            Assert.Contains("WS-ALPHA", html);

            html = Post("mp_report_run.aspx", new Dictionary<string, string> { { "cr", "101" }, { "outputFormat", "GRID" }, { "outputType", "CSV" }, { "filename", "devices" } });
            Match link = Regex.Match(html, "href=\"([^\"]*devices\\.csv)\"");
            Assert.True(link.Success, html);
            using (var c = new HttpClient())
            {
                string csv = c.GetStringAsync(link.Groups[1].Value).Result;
                Assert.Contains("WS-ALPHA", csv);
            }
        }

        // The organisation filter (division Engineering) keeps that division's devices (a UNION of its levels).
        [Fact]
        public void OrganisationFilterKeepsItsDevices()
        {
            string html = m_Site.Run("MP_Report_Wrapper.aspx?cr=101",
                new Dictionary<string, string> { { "__EVENTTARGET", "ctl00$MainPlaceHolder$EnableDepart" }, { "ctl00$MainPlaceHolder$EnableDepart", "on" } },
                new Dictionary<string, string> { { "ctl00$MainPlaceHolder$DepartOptions", "Organization Options" } },
                new Dictionary<string, string> { { "__EVENTTARGET", "ctl00$MainPlaceHolder$Dept$Division" }, { "ctl00$MainPlaceHolder$Dept$Division", "1" } });
            Assert.DoesNotContain("DB Error", html);
            Assert.Contains("WS-ALPHA", html);
            Assert.Contains("SRV-CORE", html);
            Assert.DoesNotContain("WS-BRAVO", html);
        }

        // A totals report counts the computers of each operating system, and its runner takes its own postbacks.
        [Fact]
        public void TotalsReportCountsAndPostsBack()
        {
            string html = m_Site.Run("MP_Report_Wrapper.aspx?cr=2");
            Assert.Matches("Windows 11 Pro(&nbsp;)+</font></td><td align=.right.><strong>1&nbsp;", html);
            html = m_Site.PostBackFrom("mp_report_run.aspx", html, new Dictionary<string, string> { { "ResetFilter", "Reset filter" } });
            Assert.Matches("Windows 11 Pro(&nbsp;)+</font></td><td align=.right.><strong>1&nbsp;", html);
        }

        // Four CSV exports at the same time each get their file (the runner's log is shared between them).
        [Fact]
        public void CsvExportsAtOnce()
        {
            Task<string>[] runs = Enumerable.Range(0, 4).Select(i => Task.Run(() => Post("mp_report_run.aspx", new Dictionary<string, string> {
                { "cr", "101" }, { "outputFormat", "GRID" }, { "outputType", "CSV" }, { "filename", "devices_at_once" + i } }))).ToArray();
            for (int i = 0; i < runs.Length; i++)
                Assert.Contains("devices_at_once" + i + ".csv\">CSV file", runs[i].Result);
        }

        // A report naming a plug-in class, run from its option form, runs it from bin and shows every
        // product row (the totals format of a report without sort columns keeps them all); the counts follow the rows.
        [Fact]
        public void PluginReportRunsFromBin()
        {
            string page = SiteFixture.Text(m_Site.Run("Report_Wrapper_Frame2.aspx?cr=102"));
            Assert.Contains(" Acme Soft Acme Office 2.0 Yes 1 5 0 1 0 4 4 ", page);
            Assert.Contains(" Globex Globex Draw 7.1 No 1 0 0 0 0 0 -1 ", page);
            ScheduleGroupLogTests.Sql("INSERT INTO MP_LicSoftware (SoftwareId, Vendor, ProductName, Version) VALUES (3, 'Globex', 'Globex Draw', '7.1')");
            try
            {
                Assert.Contains(" Globex Globex Draw 7.1 No 2 0 0 0 0 0 -2 ", SiteFixture.Text(m_Site.Run("Report_Wrapper_Frame2.aspx?cr=102")));
            }
            finally
            {
                ScheduleGroupLogTests.Sql("DELETE FROM MP_LicSoftware WHERE SoftwareId = 3");
            }
        }
    }
}
