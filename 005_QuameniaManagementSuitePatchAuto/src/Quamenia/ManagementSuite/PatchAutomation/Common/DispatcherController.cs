/*
 * Signals the command dispatcher that new commands were queued. The dispatcher runs in the same
 * process and waits on CommandsChanged between its rounds.
 */
using System.Threading;

namespace Quamenia.ManagementSuite.PatchAutomation.Common
{
    public enum DispatcherCommands
    {
        DATA_WAS_CHANGED,
        STOP
    }

    public static class DispatcherController
    {
        public static readonly AutoResetEvent CommandsChanged = new AutoResetEvent(false);

        public static volatile bool StopRequested;

        public static void SendCommandAction(DispatcherCommands command)
        {
            if (command == DispatcherCommands.STOP)
                StopRequested = true;
            CommandsChanged.Set();
        }
    }
}
