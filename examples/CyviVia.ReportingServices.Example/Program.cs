/*
 * Plays the management console's part for the reporting services library: report and group upkeep,
 * import of the standard reports, CSV export and running a report through the viewer (the stand-in
 * in stubs/ReportViewer writes what it shows to a file, printed here).
 * Run: xvfb-run -a mono CyviVia.ReportingServices.Example.exe   (database from scripts/db.sh start)
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using CyviVia.ManagementSuite.Data;
using CyviVia.ReportingServices;
using CyviVia.ReportingServices.DataDynamicsReports;

class Program
{
    const int UserId = 2;

    static void Print(IList<Report> reports)
    {
        foreach (Report r in reports)
            Console.WriteLine("    #{0} {1} (owner {2}, canned {3})", r.ReportIdn, r.Name, r.ConsoleUserIdn, r.IsCanned);
    }

    static int Main()
    {
        string core = Environment.MachineName;
        IReportService service = ReportServiceProvider.GetReportServiceInstance(core, UserId, true);
        Console.WriteLine("Report service for core {0}, viewer {1}", service.CoreName, service.ReportViewer.GetType().Name);

        // Groups: the user's root, and a new group below it.
        IList<ReportGroup> roots = service.GetReportRootGroups(UserId, new List<int>());
        foreach (ReportGroup g in roots)
            Console.WriteLine("  root group #{0} '{1}' read-only {2}", g.ReportGroupIdn, g.Name, g.ReadOnly);
        ECustomGroup group = ECustomGroup.Find(roots[0].ReportGroupIdn).AddSubGroup("Example group " + DateTime.Now.ToString("HHmmss"));
        Console.WriteLine("Created group #{0} '{1}'", group.ID, group.Name);

        // Two reports in the group; the second asks for the same name.
        Report first = service.CreateNewReport(UserId, "Disk usage", "Free space per device");
        Report second = service.CreateNewReport(UserId, "Disk usage", "Same name asked for again");
        Console.WriteLine("Created '{0}' (#{1}); the same name again became '{2}' (#{3})", first.Name, first.ReportIdn, second.Name, second.ReportIdn);
        group.AddReport(first.ReportIdn);
        group.AddReport(second.ReportIdn);
        ReportGroup reportGroup = new ReportGroup(group, false);
        Console.WriteLine("Reports in '{0}':", reportGroup.Name);
        Print(service.GetReports(reportGroup));

        // Rename one report and the group.
        service.UpdateReport(first.ReportIdn, "Disk usage by device", first.Description, first.Layout);
        Console.WriteLine("Renamed #{0} to '{1}'", first.ReportIdn, service.GetReport(first.ReportIdn).Name);
        group.Rename(group.Name + " (renamed)");
        Console.WriteLine("Renamed group to '{0}'", ECustomGroup.Find(group.ID).Name);

        // Delete one.
        service.DeleteReport(second.ReportIdn);
        Console.WriteLine("Deleted #{0}; reports in the group now:", second.ReportIdn);
        Print(service.GetReports(new ReportGroup(group, false)));

        // An unknown report id.
        try
        {
            service.GetReport(987654321);
            Console.WriteLine("GetReport(987654321) returned a report");
        }
        catch (Exception e)
        {
            Console.WriteLine("GetReport(987654321) failed: {0}: {1}", e.GetType().Name, e.Message);
        }

        // Standard reports: two .ldms files in reporting/cannedreports beside the library.
        string canned = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "reporting", "cannedreports");
        if (Directory.Exists(canned)) Directory.Delete(canned, true);
        Directory.CreateDirectory(canned);
        WriteCanned(Path.Combine(canned, "reports-by-owner.ldms"), "5d0c3b8e-0001-4c2e-9a51-000000000001", "Reports by owner",
            "select ConsoleUser_Idn as Owner, count(*) as Reports from Report group by ConsoleUser_Idn order by ConsoleUser_Idn");
        WriteCanned(Path.Combine(canned, "report-revisions.ldms"), "5d0c3b8e-0002-4c2e-9a51-000000000002", "Report revisions",
            "select Name, Revision from Report order by Name");
        Console.WriteLine("Importing {0}", string.Join(", ", Directory.GetFiles(canned, "*.ldms")));
        service.ImportStandardReports();
        List<Report> standard = new List<Report>();
        foreach (Report r in service.GetAllReports())
            if (r.IsCanned == 1 && r.Guid.StartsWith("5d0c3b8e-")) standard.Add(r);
        standard.Sort();
        Console.WriteLine("The imported standard reports in the database:");
        Print(standard);

        // SQL results to CSV.
        string csv = Path.Combine(Path.GetTempPath(), "example-reports.csv");
        service.ExportToCSV(csv, "select Report_Idn, Name, Description from Report where ConsoleUser_Idn = ? order by Report_Idn",
            ReportServiceProvider.GetReportDataAccessInstance(core).Database, new FileIO(), UserId);
        Console.WriteLine("CSV {0}:", csv);
        Console.Write(File.ReadAllText(csv));

        // Run a standard report through the viewer, and export it for another core.
        Report run = service.GetReportByGuid("5d0c3b8e-0001-4c2e-9a51-000000000001");
        service.RunReport(run.Name, run.Layout, "");
        string shown = Path.Combine(ReportViewerDDR.OutputFolder, run.Name.Replace(' ', '_') + ".run.txt");
        Console.WriteLine("Viewer output {0}:", shown);
        Console.Write(File.ReadAllText(shown));
        string export = Path.Combine(Path.GetTempPath(), "example-export.ldms");
        service.ExportReport(run.ReportIdn, export, "");
        Console.WriteLine("Exported '{0}' to {1} ({2} bytes)", run.Name, export, new FileInfo(export).Length);

        // Clean up what the run made (the standard reports stay).
        service.DeleteReport(first.ReportIdn);
        group.Delete();
        Console.WriteLine("Deleted #{0} and group #{1}; group exists: {2}", first.ReportIdn, group.ID, ECustomGroup.Find(group.ID) != null);
        return 0;
    }

    /// <summary>A standard report as the product ships it: an export file holding one canned report.</summary>
    static void WriteCanned(string path, string guid, string name, string sql)
    {
        string layout = "<Report Name=\"" + name + "\"><Sql>" + System.Security.SecurityElement.Escape(sql) + "</Sql></Report>";
        ExportableContainer container = new ExportableContainer();
        container.Items.Add(new EReport { Guid = guid, Name = name, Description = "Standard report", OwnerID = 1, IsCanned = true, Layout = Encoding.UTF8.GetBytes(layout) });
        MemoryStream stream = new MemoryStream();
        container.Export(stream);
        File.WriteAllBytes(path, stream.ToArray());
    }
}
