/*
 * STAND-IN for the report viewer/designer plug-in (CyviVia.ReportingServices.DataDynamicsReports.dll),
 * which is built on another vendor's report engine. Instead of drawing a report it writes what it
 * is asked to show, design or export to a text file in the folder named by the environment variable
 * REPORT_VIEWER_OUTPUT (default: <temp>/ReportViewer).
 * A layout here is a small XML document: <Report Name Description QueryName><Sql/><Column/>...
 * <Chart Type Field/><Parameter Name Hidden/></Report>. Running a layout runs its SQL through the
 * report service's database and writes the rows.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml.Linq;
using CyviVia.ManagementSuite.Data;

namespace CyviVia.ReportingServices.DataDynamicsReports
{
    /// <summary>
    /// Keeps each layout as UTF-8 XML bytes: Parse turns null or empty bytes into a bare Report
    /// element, the layout methods edit it with LINQ to XML, and Bytes serializes it back. Render
    /// needs Initialize to have been called first, because a layout with an Sql element is run
    /// through the stored data access. Write replaces invalid file-name characters and spaces with
    /// underscores and adds the kind, so "My Report" run twice gives My_Report.run.txt both times,
    /// and the second run overwrites the first.
    /// </summary>
    public class ReportViewerDDR : IReportViewer
    {
        private IReportDataAccess _dataAccess;
        private int _userId;

        public static string OutputFolder
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("REPORT_VIEWER_OUTPUT");
                if (string.IsNullOrEmpty(dir))
                    dir = Path.Combine(Path.GetTempPath(), "ReportViewer");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        /// <summary>Writes one output file and returns its path.</summary>
        public static string Write(string name, string kind, string text)
        {
            string safe = new string((name ?? "report").Select(c => Path.GetInvalidFileNameChars().Contains(c) || c == ' ' ? '_' : c).ToArray());
            string path = Path.Combine(OutputFolder, safe + "." + kind + ".txt");
            File.WriteAllText(path, text);
            return path;
        }

        public Report ReportInstance { get; set; }

        public string NativeFileExtension { get { return ".rdlx"; } }

        public void Initialize(IReportDataAccess reportDataAccess, IReportService reportService)
        {
            _dataAccess = reportDataAccess;
        }

        public void SetConsoleUser(int userId, bool userIsAdmin)
        {
            _userId = userId;
        }

        public string AppendFileExtensionToFilter(string originalFilter)
        {
            return originalFilter + "|Report Layouts (*" + NativeFileExtension + ")|*" + NativeFileExtension;
        }

        private static XElement Parse(byte[] layout)
        {
            return layout == null || layout.Length == 0 ? new XElement("Report") : XElement.Parse(Encoding.UTF8.GetString(layout));
        }

        private static byte[] Bytes(XElement layout)
        {
            return Encoding.UTF8.GetBytes(layout.ToString());
        }

        public byte[] CreateDefaultReport(string name, string description)
        {
            return Bytes(new XElement("Report", new XAttribute("Name", name ?? ""), new XAttribute("Description", description ?? "")));
        }

        /// <summary>No designer window: the layout is written out and accepted unchanged.</summary>
        public DialogResult Design(Report report)
        {
            Write(report.Name, "design", Parse(report.Layout).ToString());
            return DialogResult.OK;
        }

        /// <summary>The report as text: title, scope and the rows of its SQL.</summary>
        private string Render(string name, byte[] layout, string scopeIds)
        {
            XElement report = Parse(layout);
            StringBuilder text = new StringBuilder();
            text.AppendLine("Report: " + name);
            text.AppendLine("Scope: " + scopeIds);
            string sql = (string)report.Element("Sql");
            if (!string.IsNullOrEmpty(sql))
            {
                DataTable table = _dataAccess.Database.ExecuteDataTable(sql);
                text.Append(Table(table));
            }
            return text.ToString();
        }

        private static string Table(DataTable table)
        {
            StringBuilder text = new StringBuilder();
            text.AppendLine(string.Join("\t", table.Columns.Cast<DataColumn>().Select(c => c.ColumnName)));
            foreach (DataRow row in table.Rows)
                text.AppendLine(string.Join("\t", row.ItemArray.Select(v => Convert.ToString(v))));
            return text.ToString();
        }

        public void Run(string name, byte[] layout, string scopeIds)
        {
            Write(name, "run", Render(name, layout, scopeIds));
        }

        public void Run(string name, byte[] layout, string scopeIds, DefaultParameterAction action)
        {
            Write(name, "run", "Parameters: " + action + Environment.NewLine + Render(name, layout, scopeIds));
        }

        public Form RunAndReturnViewer(string name, byte[] layout, string scopeIds)
        {
            return new Form { Text = name, Tag = Write(name, "run", Render(name, layout, scopeIds)) };
        }

        public Form RunAndReturnViewer(string name, byte[] layout, string scopeIds, DefaultParameterAction action)
        {
            return new Form { Text = name, Tag = Write(name, "run", "Parameters: " + action + Environment.NewLine + Render(name, layout, scopeIds)) };
        }

        public void AutogenerateReportFromSQL(Report report, string name, string sql, object[] displayColumns, Hashtable masks, ReportServiceChartType chartType, string queryField)
        {
            XElement layout = Parse(report.Layout);
            layout.SetAttributeValue("QueryName", name);
            layout.Elements("Sql").Remove();
            layout.Elements("Column").Remove();
            layout.Elements("Chart").Remove();
            layout.Add(new XElement("Sql", sql));
            foreach (object column in displayColumns)
                layout.Add(new XElement("Column", new XAttribute("Name", column), new XAttribute("Mask", (masks != null ? masks[column] : null) ?? "")));
            if (chartType != ReportServiceChartType.NONE)
                layout.Add(new XElement("Chart", new XAttribute("Type", chartType), new XAttribute("Field", queryField ?? "")));
            report.Layout = Bytes(layout);
        }

        /// <summary>A layout with SQL can be scheduled; as CSV only when it has no chart.</summary>
        public bool IsSchedulable(byte[] layout, out bool bCanScheduleCSV)
        {
            XElement report = Parse(layout);
            bool hasSql = report.Element("Sql") != null;
            bCanScheduleCSV = hasSql && report.Element("Chart") == null;
            return hasSql;
        }

        /// <summary>Writes the report as an export file (.ldms) for another core.</summary>
        public void Export(string targetPath, Report report, string scopeIds)
        {
            ExportableContainer container = new ExportableContainer();
            container.Items.Add(EReport.Find(report.ReportIdn));
            using (FileStream stream = File.Create(targetPath))
                container.Export(stream);
        }

        public Form ViewAsFromDataTable(string name, string description, DataTable dataTable)
        {
            return new Form { Text = name, Tag = Write(name, "view", "Report: " + name + Environment.NewLine + description + Environment.NewLine + Table(dataTable)) };
        }

        public void ClearReportItems(Report report)
        {
            report.Layout = CreateDefaultReport(report.Name, report.Description);
        }

        public void GetQueryName(Report report)
        {
            report.QueryName = (string)Parse(report.Layout).Attribute("QueryName") ?? string.Empty;
        }

        public byte[] DeleteXmlNodesFromLayout(byte[] layout, string nodeName)
        {
            XElement report = Parse(layout);
            report.Descendants(nodeName).Remove();
            return Bytes(report);
        }

        public byte[] HideAllParameters(byte[] layout)
        {
            XElement report = Parse(layout);
            foreach (XElement parameter in report.Descendants("Parameter"))
                parameter.SetAttributeValue("Hidden", "true");
            return Bytes(report);
        }

        /// <summary>Writes the rendered report to the file that ARViewer.exe opens.</summary>
        public bool SavePreparedReport(byte[] layout, string scopeIds, string filename)
        {
            File.WriteAllText(filename, Render(ReportInstance != null ? ReportInstance.Name : (string)Parse(layout).Attribute("Name"), layout, scopeIds));
            return true;
        }
    }
}
