/*
 * Does the management console's part for the agent-configuration plug-in: opens a new
 * configuration of the given platform, optionally sets its inventory scan to run every N hours,
 * and saves it through the console's property sheet (which calls the panel manager's OnOk).
 * Usage: PanelManager.Example <Windows|WinServer|Linux|Macintosh|AIX|HPUX|Solaris> <name> [hours]
 * The configuration goes to the database of the "LDMS" connection string, its agent files to
 * ManagementSuite/ldlogon beside this program.
 */
using System;
using System.IO;
using ClientConfig;
using CyviVia.ManagementSuite.Data;

internal static class Program
{
    private static int Main(string[] args)
    {
        if (args.Length < 2)
        {
            Console.WriteLine("usage: PanelManager.Example <Windows|WinServer|Linux|Macintosh|AIX|HPUX|Solaris> <name> [hours]");
            return 2;
        }
        OSType os = (OSType)Enum.Parse(typeof(OSType), args[0], true);
        ClientCfgPanelManager pm = ClientCfgPanelManager.GetPanelManager(os);
        pm.EConfig.Name = args[1];
        pm.OnLoad(null);

        if (args.Length > 2)
        {
            LocalSchedulerItem schedule = os == OSType.Macintosh
                ? ((MacClientCfgPanelManager)pm).MacInventoryDataObject.SchedulerItem
                : os == OSType.Windows || os == OSType.WinServer || os == OSType.WinEmbedded
                    ? pm.inventorySettingsDataObject.Behavior.LocalSchedulerSettings
                    : pm.inventorySettingsDataObject.Behavior.LinuxLocalSchedulerSettings;
            schedule.FrequencyEnabled = true;
            schedule.FrequencyType = LocalSchedulerItem.FrequencyTypeEnum.Hour;
            schedule.FrequencyValue = int.Parse(args[2]);
        }

        bool saved = ClientCfgDefaultConfigBuilder.SaveClientConfig(pm);
        Console.WriteLine("{0} configuration '{1}': {2}", os, args[1], saved ? "saved" : "not saved (see " + CyviVia.ManagementSuite.Database.RollingLog.LogPath + ")");
        string ldlogon = ClientCfgPanelManager.GetLdlogonPath();
        foreach (string dir in new[] { ldlogon, Path.Combine(ldlogon, "mac") })
            if (Directory.Exists(dir))
                foreach (string f in Directory.GetFiles(dir, args[1] + ".*"))
                    Console.WriteLine("  wrote " + f);
        return saved ? 0 : 1;
    }
}
