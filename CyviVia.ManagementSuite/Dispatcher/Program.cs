/*
 * The suite's command dispatcher: waits for queued patch-automation commands and runs each one when
 * its start time comes, recording the outcome on its row; every ProcessActiveStepsSeconds it also
 * queues the processing of all active steps. Stops on a STOP signal (scripts/dispatcher.sh stop).
 */
using System;
using System.Configuration;
using Ninject;
using Quamenia.ManagementSuite.PatchAutomation.Common;
using Quamenia.ManagementSuite.PatchAutomation.Services.Execution;
using Quamenia.ManagementSuite.PatchAutomation.Services.IoC;

internal static class Program
{
    private static int Main()
    {
        int seconds = int.TryParse(ConfigurationManager.AppSettings["ProcessActiveStepsSeconds"], out int s) ? s : 300;
        DispatcherController.Listen();
        var dispatcher = new PatchAutomationCommandDispatcher(Kernel.Instance.Get<IPatchAutomationCommandService>());
        Console.WriteLine($"dispatcher running (pid {System.Diagnostics.Process.GetCurrentProcess().Id}), processing active steps every {seconds} s");
        dispatcher.RunUntilStopped(TimeSpan.FromSeconds(seconds));
        Console.WriteLine("dispatcher stopped");
        return 0;
    }
}
