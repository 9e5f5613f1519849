using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace DorteRen.Web.Tests
{
    /// <summary>
    /// Puts the rows of the query-matrix and dashboard block of database/sample.sql (queries, reports 103-106) back when another
    /// test took them away; removes none of them afterwards (they are sample rows). The fields and sort of the
    /// queries (tables without a key) go in only when the queries themselves did.
    /// </summary>
    public class QueryDashboardRows
    {
        public QueryDashboardRows()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "Product.sln"))) root = Path.GetDirectoryName(root);
            Match m = Regex.Match(File.ReadAllText(Path.Combine(root, "database/sample.sql")),
                @"-- =+ 003_DorteRen \(query matrix, .*?\n(.*?)-- =+ end of 003_DorteRen \(query matrix, ", RegexOptions.Singleline);
            Assert.True(m.Success, "sample block of the query matrix and dashboard not found");
            using (var con = new OdbcConnection("Driver={PostgreSQL Unicode};Server=127.0.0.1;Port=55432;Database=ldms;Uid=ldms;Pwd=ldms"))
            {
                con.Open();
                bool queries = false;
                foreach (string s in Regex.Replace(m.Groups[1].Value, @"^\s*--.*$", "", RegexOptions.Multiline).Split(new[] { ");\n" }, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (Regex.IsMatch(s, @"^\s*INSERT INTO Query(Fields|Sort) ") && !queries) continue;
                    using (var cmd = new OdbcCommand(s.Trim() + ")", con))
                        try
                        {
                            cmd.ExecuteNonQuery();
                            queries |= Regex.IsMatch(s, @"^\s*INSERT INTO Query ");
                        }
                        catch (OdbcException) { }
                }
            }
        }
    }

    [Collection("site")]
    public class QueryDashboardTests : IClassFixture<QueryDashboardRows>
    {
        private readonly SiteFixture m_Site;

        public QueryDashboardTests(SiteFixture site, QueryDashboardRows rows)
        {
            m_Site = site;
        }

        private string Get(string page) => m_Site.Get(page);

        private string Post(string page, Dictionary<string, string> form) => m_Site.Post(page, form);

        private byte[] GetBytes(string page)
        {
            using (var c = new HttpClient())
                return c.GetByteArrayAsync(m_Site.BaseUrl + page).Result;
        }

        private static bool IsPng(byte[] b)
        {
            return b.Length > 8 && b[0] == 0x89 && b[1] == (byte)'P' && b[2] == (byte)'N' && b[3] == (byte)'G';
        }

        private static string Text(string html) => SiteFixture.Text(html);

        // The query matrix counts each console query's devices, sums the rows into the summary row,
        // computes the VBScript cells and draws the gauge cells as PNGs.
        [Fact]
        public void QueryMatrixComputesCells()
        {
            string html = Get("MP_QueryReport.aspx?cr=103");
            string text = Text(html);
            Assert.Contains("Devices 4 3 75 %", text);
            Assert.Contains("Workstations 3 2", text);
            Assert.Contains("submitform('Workstations+with+a+login'", html);
            string gauge = "<img src=\"(images/zz\\w+\\.png)\"";
            MatchCollection gauges = Regex.Matches(html, gauge);
            Assert.Equal(2, gauges.Count);
            Assert.True(IsPng(GetBytes(gauges[0].Groups[1].Value)));
            // a gauge drawn again is the same file, not one more in the images folder
            Assert.Equal(gauges[0].Groups[1].Value, Regex.Match(Get("MP_QueryReport.aspx?cr=103"), gauge).Groups[1].Value);
        }

        // Without a report id the page says so.
        [Fact]
        public void QueryMatrixWithoutReportSaysSo()
        {
            Assert.Contains("The cr value must be set", Get("MP_QueryReport.aspx"));
        }

        // A count's drill-down runs the cell's SQL (hex-coded as the matrix hands it on) and names the columns.
        [Fact]
        public void DrillDownListsCellDevices()
        {
            string html = Get("MP_QueryReport.aspx?cr=103");
            string hex = Uri.UnescapeDataString(Regex.Match(html, "name=\"SQL1a1\" value=\"([^\"]*)\"").Groups[1].Value);
            Assert.NotEmpty(hex);
            string detail = Text(Post("MP_QueryDetail.aspx", new Dictionary<string, string>
                { { "Query", "Workstations+with+a+login" }, { "Columns", "Device+Name%2cLogin+Name" }, { "SQL", hex } }));
            Assert.Contains("Details of Workstations with a login", detail);
            Assert.Contains("Device Name Login Name", detail);
            Assert.Contains("WS-ALPHA alice", detail);
            Assert.DoesNotContain("SRV-CORE", detail);
        }

        // The other drill-down runs the report's own detail SQL for the value clicked (a device name).
        [Fact]
        public void DrillDownOfReportValue()
        {
            string text = Text(Get("MP_QueryDetail2.aspx?cr=105&Query=WS-ALPHA&Value=WS-ALPHA"));
            Assert.Contains("Details of WS-ALPHA", text);
            Assert.Contains("Device Operating System Version WS-ALPHA Windows 10 Enterprise 10.0.19045", text);
        }

        // SQL the database refuses ends in the page's error message with the SQL.
        [Fact]
        public void DrillDownOfBadSqlGivesError()
        {
            string hex = BitConverter.ToString(Encoding.UTF8.GetBytes("SELECT Nothing FROM NoSuchTable")).Replace("-", "");
            string detail = Post("MP_QueryDetail.aspx", new Dictionary<string, string> { { "Query", "x" }, { "Columns", "" }, { "SQL", hex } });
            Assert.Contains("Error getting data", detail);
            Assert.Contains("NoSuchTable", detail);
        }

        // Searching lists the matching devices, each linking to its summary, which shows its inventory by section.
        [Fact]
        public void DeviceSummaryFromSearch()
        {
            string list = Post("MP_SummaryShowComputers.aspx", new Dictionary<string, string>
                { { "cr", "104" }, { "SearchAttr", "Computer.\"Display Name\"" }, { "SearchValue", "WS%" } });
            Assert.Contains("WS-BRAVO", list);
            Assert.DoesNotContain("SRV-CORE", list);
            string link = Regex.Match(list, "href=(MP_SummaryReport\\.aspx\\?cr=104&idn=1)>WS-ALPHA<").Groups[1].Value;
            Assert.NotEmpty(link);
            string text = Text(Get(link));
            Assert.Contains("Device summary : WS-ALPHA", text);
            Assert.Contains("Login Name alice", text);
            Assert.Contains("Name Windows 10 Enterprise", text);
            Assert.Contains("IP Address 10.0.0.11", text);
        }

        // A search without an attribute, and a device id that is no number, each get their own message.
        [Fact]
        public void DeviceSummaryChecksItsInput()
        {
            Assert.Contains("No search attribute set.", Post("MP_SummaryShowComputers.aspx", new Dictionary<string, string> { { "cr", "104" } }));
            Assert.Contains("idn cannot be converted to a number.", Get("MP_SummaryReport.aspx?cr=104&idn=abc"));
        }

        // The readiness report counts the devices of its three console queries and prices the replacements.
        [Fact]
        public void ReadinessCountsAndCost()
        {
            string text = Text(Get("mp_vistareport.aspx?cr=105"));
            Assert.Contains("Good 1 $0.00", text);
            Assert.Contains("Upgrade 1 $0.00", text);
            Assert.Contains("Replace 1 $800.00", text);
            Assert.Contains("Total Cost: $800.00", text);
        }

        // The dashboard draws its stored report's charts and gauge as PNG files and embeds the matrix report.
        [Fact]
        public void DashboardDrawsCharts()
        {
            string html = Get("Dashboard.aspx");
            Assert.Contains("Devices at a glance", html);
            Assert.Contains("src='MP_QueryReport.aspx?cr=103'", html);
            MatchCollection images = Regex.Matches(html, "<img src='((?:files|images)/[^']+\\.png)'");
            Assert.Equal(3, images.Count);
            foreach (Match m in images)
                Assert.True(IsPng(GetBytes(m.Groups[1].Value)));
        }

        // The chart data service answers a SOAP call within the site's session (rows as text, charts as PNG).
        [Fact]
        public void ChartServiceAnswersSoap()
        {
            string Call(string op, string args)
            {
                using (var c = new HttpClient())
                {
                    var body = new StringContent("<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body><" + op +
                        " xmlns=\"http://dorteren.com/\">" + args + "</" + op + "></s:Body></s:Envelope>", Encoding.UTF8, "text/xml");
                    body.Headers.Add("SOAPAction", "\"http://dorteren.com/ChartHandler/" + op + "\"");
                    return c.PostAsync(m_Site.BaseUrl + "ChartHandler.svc", body).Result.Content.ReadAsStringAsync().Result;
                }
            }
            Assert.Contains("<BuildDetailsResult>SRV-CORE|Server~WS-ALPHA|Workstation</BuildDetailsResult>",
                Call("BuildDetails", "<sql>SELECT DeviceName, Type FROM Computer WHERE Computer_Idn IN (1, 3) ORDER BY DeviceName</sql>"));
            string png = Regex.Match(Call("BuildPieChartImage", "<width>200</width><height>150</height><surfaceAlphaTransparency>1</surfaceAlphaTransparency><sql>SELECT Type, COUNT(*) FROM Computer GROUP BY Type</sql>"),
                "<BuildPieChartImageResult>([^<]+)<").Groups[1].Value;
            Assert.True(IsPng(Convert.FromBase64String(png)));
        }
    }
}
