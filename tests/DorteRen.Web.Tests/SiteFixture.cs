using System;
using System.Data.Odbc;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace DorteRen.Web.Tests
{
    /// <summary>
    /// Loads the site's sample reports (the 003 block of database/sample.sql) into the database and starts the
    /// web host on a free port with the site folder, as scripts/website.sh does; removes both afterwards.
    /// </summary>
    public class SiteFixture : IDisposable
    {
        private const string Odbc = "Driver={PostgreSQL Unicode};Server=127.0.0.1;Port=55432;Database=ldms;Uid=ldms;Pwd=ldms";
        private readonly Process m_Host;
        public readonly string BaseUrl;
        public readonly string Root;

        private readonly bool m_Loaded;

        public SiteFixture()
        {
            Root = FindRoot();
            m_Loaded = RunSql(SampleBlock());
            // The core's setup records the read-only reporting login (read by the SLM reports), as stubs/CoreSetup does.
            string cs = "Provider=SQLOLEDB;Data Source=127.0.0.1,55432;Initial Catalog=ldms;User ID=ldms;Password=ldms";
            Microsoft.Win32.Registry.SetValue(CyviVia.ManagementSuite.Database.CyviViaConnection.ReportingKey, "User", "ldms");
            Microsoft.Win32.Registry.SetValue(CyviVia.ManagementSuite.Database.CyviViaConnection.ReportingKey, "ConnectionString",
                CyviVia.ManagementSuite.Database.SecureUtility.Protect(ref cs));

            int port;
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            BaseUrl = "http://127.0.0.1:" + port + "/report/";
            var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(Root, "stubs/WebHost/bin/Debug/net48/WebHost.exe") + "\" " + port + " \"" + Path.Combine(Root, "003_DorteRen/site") + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            m_Host = Process.Start(psi);
            m_Host.BeginOutputReadLine();
            m_Host.BeginErrorReadLine();
            using (var c = new HttpClient())
                for (int i = 0; i < 60; i++)
                {
                    try
                    {
                        if (c.GetAsync(BaseUrl + "report.css").Result.IsSuccessStatusCode) return;
                    }
                    catch (Exception) { }
                    Thread.Sleep(1000);
                }
            throw new InvalidOperationException("web host did not answer on " + BaseUrl);
        }

        /// <summary>The page's text (a GET).</summary>
        public string Get(string page)
        {
            using (var c = new HttpClient())
                return c.GetStringAsync(BaseUrl + page).Result;
        }

        /// <summary>The answer to a form posted to the page.</summary>
        public string Post(string page, System.Collections.Generic.Dictionary<string, string> form)
        {
            using (var c = new HttpClient())
                return c.PostAsync(BaseUrl + page, new FormUrlEncodedContent(form)).Result.Content.ReadAsStringAsync().Result;
        }

        /// <summary>Opens the page (GET, or POST of the given fields), then posts its form back with the fields it
        /// rendered (hidden, text, checked and selected ones) and the given changes, once per step; gives the last answer.</summary>
        public string PostBack(string page, System.Collections.Generic.Dictionary<string, string> first, params System.Collections.Generic.Dictionary<string, string>[] steps)
        {
            return PostBack(page, null, first, steps);
        }

        /// <summary>PostBack from the page's answer already in hand (html), e.g. a runner reached through Submit.</summary>
        public string PostBackFrom(string page, string html, params System.Collections.Generic.Dictionary<string, string>[] steps)
        {
            return PostBack(page, html, null, steps);
        }

        private string PostBack(string page, string html, System.Collections.Generic.Dictionary<string, string> first, System.Collections.Generic.Dictionary<string, string>[] steps)
        {
            using (var c = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() }))
            {
                string url = BaseUrl + page;
                if (html == null)
                    html = first == null ? c.GetStringAsync(url).Result
                        : c.PostAsync(url, new FormUrlEncodedContent(first)).Result.Content.ReadAsStringAsync().Result;
                foreach (var changes in steps)
                {
                    var form = new System.Collections.Generic.Dictionary<string, string>();
                    foreach (Match m in Regex.Matches(html, "<input[^>]*>"))
                    {
                        string name = Attr(m.Value, "name"), type = Attr(m.Value, "type");
                        if (name == null || type == "submit" || ((type == "radio" || type == "checkbox") && !m.Value.Contains("checked"))) continue;
                        form[name] = WebUtility.HtmlDecode(Attr(m.Value, "value") ?? (type == "checkbox" ? "on" : ""));
                    }
                    foreach (Match m in Regex.Matches(html, "<select name=\"([^\"]*)\"[^>]*>(.*?)</select>", RegexOptions.Singleline))
                    {
                        Match o = Regex.Match(m.Groups[2].Value, "<option selected=\"selected\" value=\"([^\"]*)\"");
                        if (o.Success) form[m.Groups[1].Value] = o.Groups[1].Value;
                    }
                    foreach (var kv in changes) form[kv.Key] = kv.Value;
                    string action = WebUtility.HtmlDecode(Regex.Match(html, "<form[^>]*action=\"([^\"]*)\"").Groups[1].Value);
                    html = c.PostAsync(new Uri(new Uri(url), action), new FormUrlEncodedContent(form)).Result.Content.ReadAsStringAsync().Result;
                }
                return html;
            }
        }

        /// <summary>Posts the page's form named xfer, which its script submits as the page loads (an option form's Run,
        /// the waiting page, a runner's buttons), as the browser would; gives the answer.</summary>
        public string Submit(string html)
        {
            Match f = Regex.Match(html, "<form name=\"?xfer\\b[^>]*>(.*?)</form>", RegexOptions.Singleline);
            Assert.True(f.Success, html);
            var form = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>>();
            foreach (Match m in Regex.Matches(f.Groups[1].Value, "<input[^>]*>"))
                form.Add(new System.Collections.Generic.KeyValuePair<string, string>(Attr(m.Value, "name"), WebUtility.HtmlDecode(Attr(m.Value, "value") ?? "")));
            using (var c = new HttpClient())
                return c.PostAsync(new Uri(new Uri(BaseUrl), WebUtility.HtmlDecode(Attr(f.Value, "action"))), new FormUrlEncodedContent(form))
                    .Result.Content.ReadAsStringAsync().Result;
        }

        /// <summary>Opens the report's option form, takes the given steps there, presses the toolbar's Run and follows the
        /// waiting page to the report's runner; gives the runner's answer.</summary>
        public string Run(string optionForm, params System.Collections.Generic.Dictionary<string, string>[] steps)
        {
            var all = new System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, string>>(steps);
            all.Add(new System.Collections.Generic.Dictionary<string, string> { { "__EVENTTARGET", "ctl00$RunLinkButton" } });
            return Submit(Submit(PostBack(optionForm, null, all.ToArray())));
        }

        /// <summary>The page's text as a reader sees it: tags and non-breaking spaces as spaces, each run of spaces as one.</summary>
        public static string Text(string html)
        {
            return Regex.Replace(Regex.Replace(html, "<[^>]*>", " ").Replace("&nbsp;", " "), @"\s+", " ");
        }

        /// <summary>The attribute's value in the tag, quoted or not; null when the tag has none.</summary>
        public static string Attr(string tag, string name)
        {
            Match m = Regex.Match(tag, " " + name + "=(\"([^\"]*)\"|[^\\s\">]*)");
            return !m.Success ? null : m.Groups[2].Success ? m.Groups[2].Value : m.Groups[1].Value;
        }

        public void Dispose()
        {
            try { if (!m_Host.HasExited) m_Host.Kill(); } catch (Exception) { }
            // The rows go again only when this fixture put them there (not when the sample script had loaded them).
            if (m_Loaded)
                RunSql("DELETE FROM SLM_SoftwareLicense WHERE SLM_SoftwareLicense_Idn = 1; DELETE FROM MP_LicSoftware WHERE SoftwareId IN (1, 2); " +
                   "DELETE FROM Product WHERE Product_Idn IN (501, 502); DELETE FROM SLM_Manufacturer WHERE SLM_Manufacturer_Idn IN (1, 2); " +
                   "DELETE FROM MP_Report WHERE MP_Report_Idn IN (101, 102);");
        }

        private string SampleBlock()
        {
            string all = File.ReadAllText(Path.Combine(Root, "database/sample.sql"));
            Match m = Regex.Match(all, @"-- =+ 003_DorteRen / 007_DorteRenERP \(report web site\) =+\r?\n(.*?)-- =+ end of 003_DorteRen", RegexOptions.Singleline);
            Assert.True(m.Success, "sample block of 003 not found");
            return m.Groups[1].Value;
        }

        /// <summary>Runs the statements; false when an INSERT found its row there already.</summary>
        private static bool RunSql(string sql)
        {
            bool all = true;
            using (var con = new OdbcConnection(Odbc))
            {
                con.Open();
                foreach (string statement in Regex.Replace(sql, @"^\s*--.*$", "", RegexOptions.Multiline).Split(';'))
                {
                    string s = statement.Trim();
                    if (s.Length == 0) continue;
                    using (var cmd = new OdbcCommand(s, con))
                    {
                        try { cmd.ExecuteNonQuery(); }
                        catch (OdbcException) when (s.StartsWith("INSERT", StringComparison.OrdinalIgnoreCase)) { all = false; }
                    }
                }
            }
            return all;
        }

        private static string FindRoot()
        {
            string d = AppDomain.CurrentDomain.BaseDirectory;
            while (d != null && !File.Exists(Path.Combine(d, "Product.sln"))) d = Path.GetDirectoryName(d);
            return d;
        }
    }

    [CollectionDefinition("site")]
    public class SiteCollection : ICollectionFixture<SiteFixture> { }
}
