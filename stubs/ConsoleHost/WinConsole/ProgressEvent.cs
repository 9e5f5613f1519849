/*
 * Stand-in for the console window's progress display: plug-ins report progress here; each report is
 * logged and handed to whoever listens to Reported.
 */
using System;

namespace CyviVia.ManagementSuite.WinConsole
{
    public enum ProgressEventTypes
    {
        PEVENT_Information,
        PEVENT_WorkingIndeterminate,
        PEVENT_Progress,
        PEVENT_Failure,
    }

    public static class ProgressEvent
    {
        public static event Action<ProgressEventTypes, string> Reported;

        public static void TriggerEvent(ProgressEventTypes type, string text)
        {
            CyviVia.ManagementSuite.Database.RollingLog.Log("{0}: {1}", type, text);
            Action<ProgressEventTypes, string> handler = Reported;
            if (handler != null)
                handler(type, text);
        }
    }
}
