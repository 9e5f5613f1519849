/*
 * Stand-in for the console window's globals. MainForm is null: no console window runs here, so
 * plug-ins log their messages instead of showing them.
 */
namespace CyviVia.ManagementSuite.WinConsole
{
    public static class Global
    {
        public static MainForm MainForm;
    }

    /// <summary>The console's main window and the user signed in to it.</summary>
    public class MainForm
    {
        public NTUser NTUser = new NTUser();
    }

    public class NTUser
    {
        /// <summary>True when the console runs on the core server.</summary>
        public bool OnCore;
    }
}
