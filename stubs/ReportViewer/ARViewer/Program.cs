/*
 * STAND-IN for ARViewer.exe, the report engine's viewer for a prepared report file. Arguments:
 * preparedFile core "/WSC=...". Instead of drawing the report it copies the prepared report to
 * <REPORT_VIEWER_OUTPUT or temp/ReportViewer>/<file name>.arviewer.txt.
 */
using System;
using System.IO;

class Program
{
    static int Main(string[] args)
    {
        string dir = Environment.GetEnvironmentVariable("REPORT_VIEWER_OUTPUT");
        if (string.IsNullOrEmpty(dir))
            dir = Path.Combine(Path.GetTempPath(), "ReportViewer");
        Directory.CreateDirectory(dir);
        File.Copy(args[0], Path.Combine(dir, Path.GetFileNameWithoutExtension(args[0]) + ".arviewer.txt"), true);
        return 0;
    }
}
