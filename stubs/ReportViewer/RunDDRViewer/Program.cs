/*
 * STAND-IN for RunDDRViewer.exe, the report engine's viewer program that the console starts beside
 * itself. It shows through the viewer plug-in stand-in, which writes the report to a file instead of
 * drawing it. Arguments as ReportService passes them:
 *   run:     core base64(name) layoutFile scopeIds userId isAdmin action "/WSC=..."
 *   view as: core base64(title) dataTableXmlFile "/WSC=..."
 * The /WSC= credentials are not needed here: the database comes from the .config file.
 */
using System;
using System.Data;
using System.IO;
using System.Text;
using CyviVia.ReportingServices;

class Program
{
    static int Main(string[] args)
    {
        string core = args[0];
        string name = Encoding.UTF8.GetString(Convert.FromBase64String(args[1]));
        IReportViewer viewer = ReportServiceProvider.GetReportViewerInstance();
        viewer.Initialize(ReportServiceProvider.GetReportDataAccessInstance(core), null);
        if (args.Length >= 7)
        {
            viewer.SetConsoleUser(int.Parse(args[4]), bool.Parse(args[5]));
            viewer.Run(name, File.ReadAllBytes(args[2]), args[3], (DefaultParameterAction)Enum.Parse(typeof(DefaultParameterAction), args[6]));
        }
        else
        {
            DataTable table = new DataTable();
            table.ReadXml(args[2]);
            viewer.ViewAsFromDataTable(name, string.Empty, table);
        }
        return 0;
    }
}
