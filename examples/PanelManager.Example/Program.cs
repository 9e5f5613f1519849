/*
 * Does the management console's part for the agent-configuration plug-in: opens a new
 * configuration of the given platform, optionally sets its inventory scan to run every N hours,
 * and saves it through the console's property sheet (which calls the panel manager's OnOk).
 * Usage: PanelManager.Example <Windows|WinServer|Linux|Macintosh|AIX|HPUX|Solaris> <name> [hours]
 *        PanelManager.Example catalogue <new name>   (run the database with --sample: it assigns
 *        the sample computers WS-ALPHA and WS-BRAVO)
 * The catalogue mode creates the default configuration of each platform, lists the configurations,
 * renames the Windows default, assigns two devices to it, exports it to <new name>.ldms and imports
 * that file as "<new name>-Copy".
 * The configuration goes to the database of the "LDMS" connection string, its agent files to
 * ManagementSuite/ldlogon beside this program.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ClientConfig;
using CyviVia.ManagementSuite.Data;
using CyviVia.ManagementSuite.Database;

internal static class Program
{
    private static int Main(string[] args)
    {
        // Catalogue mode needs exactly two arguments; "catalogue" followed by a third argument
        // falls through and fails as an unknown platform name.
        if (args.Length == 2 && args[0] == "catalogue")
            return Catalogue(args[1]);
        if (args.Length < 2)
        {
            Console.WriteLine("usage: PanelManager.Example <Windows|WinServer|Linux|Macintosh|AIX|HPUX|Solaris> <name> [hours]");
            return 2;
        }
        // The parse ignores case; an unknown platform throws ArgumentException, which nothing here
        // catches.
        OSType os = (OSType)Enum.Parse(typeof(OSType), args[0], true);
        ClientCfgPanelManager pm = ClientCfgPanelManager.GetPanelManager(os);
        // The name is set before OnLoad so the loaded panels see the configuration under that
        // name.
        pm.EConfig.Name = args[1];
        pm.OnLoad(null);

        if (args.Length > 2)
        {
            // Macintosh uses its own panel manager's scheduler, which the cast assumes
            // GetPanelManager returned; the three Windows kinds use LocalSchedulerSettings, and
            // any other platform, e.g. Solaris, uses LinuxLocalSchedulerSettings.
            LocalSchedulerItem schedule = os == OSType.Macintosh
                ? ((MacClientCfgPanelManager)pm).MacInventoryDataObject.SchedulerItem
                : os == OSType.Windows || os == OSType.WinServer || os == OSType.WinEmbedded
                    ? pm.inventorySettingsDataObject.Behavior.LocalSchedulerSettings
                    : pm.inventorySettingsDataObject.Behavior.LinuxLocalSchedulerSettings;
            schedule.FrequencyEnabled = true;
            schedule.FrequencyType = LocalSchedulerItem.FrequencyTypeEnum.Hour;
            // For example "6" runs the inventory scan every six hours; a value that is not a
            // number throws FormatException.
            schedule.FrequencyValue = int.Parse(args[2]);
        }

        bool saved = ClientCfgDefaultConfigBuilder.SaveClientConfig(pm);
        Console.WriteLine("{0} configuration '{1}': {2}", os, args[1], saved ? "saved" : "not saved (see " + CyviVia.ManagementSuite.Database.RollingLog.LogPath + ")");
        string ldlogon = ClientCfgPanelManager.GetLdlogonPath();
        // Agent files named after the configuration are searched in ldlogon and its mac subfolder;
        // a folder that does not exist is skipped.
        foreach (string dir in new[] { ldlogon, Path.Combine(ldlogon, "mac") })
            if (Directory.Exists(dir))
                foreach (string f in Directory.GetFiles(dir, args[1] + ".*"))
                    Console.WriteLine("  wrote " + f);
        return saved ? 0 : 1;
    }

    /// <summary>
    /// Byte offset in the rolling log where the previous NewLogLines call stopped reading; it
    /// starts at 0 and is shared by every call.
    /// </summary>
    private static long _logMark;

    /// <summary>The lines the panel manager logged since the last call (its own messages).</summary>
    private static string NewLogLines()
    {
        string log = CyviVia.ManagementSuite.Database.RollingLog.LogPath;
        if (!File.Exists(log))
            return "";
        using (FileStream f = new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
        {
            // If the log was replaced by a shorter file, the read starts at its end and this call
            // returns nothing new.
            f.Seek(Math.Min(_logMark, f.Length), SeekOrigin.Begin);
            string text = new StreamReader(f).ReadToEnd();
            // The mark moves to the current end, so the next call returns only lines written after
            // this point.
            _logMark = f.Length;
            // Each line starts with its time stamp (yyyy-MM-ddTHH:mm:ss and a space).
            return System.Text.RegularExpressions.Regex.Replace(text.Trim(), @"(?m)^\S+ ", "");
        }
    }

    private static int Catalogue(string newName)
    {
        // The result is discarded; the call only moves the mark to the end of the log so later
        // refusals show fresh lines only.
        NewLogLines();
        Console.WriteLine("Creating the default configurations: " + (ClientCfgDefaultConfigBuilder.EnsureDefaultConfigsExist() ? "done" : "failed"));
        // Unknown is fetched with the rest but never printed.
        foreach (OSType os in Enum.GetValues(typeof(OSType)))
        {
            EClientConfig d = ClientCfgPanelManager.GetDefaultConfiguration(os);
            if (os != OSType.Unknown)
                Console.WriteLine("  default {0,-14} {1}", os, d == null ? "(none)" : d.Name);
        }

        // The table is keyed by configuration name; its keys are sorted case-insensitively so the
        // listing has a fixed order.
        System.Collections.Hashtable all = ClientCfgPanelManager.GetConfigurations();
        string[] names = new string[all.Count];
        all.Keys.CopyTo(names, 0);
        Array.Sort(names, StringComparer.OrdinalIgnoreCase);
        Console.WriteLine("Configurations ({0}):", names.Length);
        foreach (string n in names)
            Console.WriteLine("  {0,-32} {1,-14} {2}", n, ((EClientConfig)all[n]).OSType, ClientCfgPanelManager.IsConfigurationNameDefault(n) ? "default" : "");

        EClientConfig config = ClientCfgPanelManager.GetDefaultConfiguration(OSType.Windows);
        NewLogLines();
        // NewLogLines runs inside the message only after Rename has returned, so a refusal prints
        // exactly the lines this Rename logged.
        Console.WriteLine("Rename '{0}' to '#{1}': {2}", config.Name, newName, ClientCfgPanelManager.Rename("#" + newName, config, false) ? "renamed" : "refused: " + NewLogLines());
        // The name is read after the first attempt because a successful rename would already have
        // changed it.
        string oldName = config.Name;
        bool renamed = ClientCfgPanelManager.Rename(newName, config, false);
        Console.WriteLine("Rename '{0}' to '{1}': {2}", oldName, newName, renamed ? "renamed" : "refused: " + NewLogLines());
        if (!renamed)
            return 1;

        int idn = ClientCfgPanelManager.GetConfigurationIdnFromName(newName);
        // Devices already assigned to some configuration go to move and are updated; the others go
        // to add and are inserted.
        HashSet<int> add = new HashSet<int>(), move = new HashSet<int>();
        HashSet<int> assigned = PanelManager.DeviceConfigAssignment.GetAllAssignedComputerIdns();
        foreach (string device in new[] { "WS-ALPHA", "WS-BRAVO" })
        {
            // A result of 0 is treated as no computer with that display name.
            int computer = CyviVia.ManagementSuite.Database.DBCache.db.ExecuteScalarP("select Computer_Idn from Computer where DisplayName = ?", 0, device);
            if (computer == 0)
                Console.WriteLine("  no computer " + device + " (start the database with --sample)");
            else
                (assigned.Contains(computer) ? move : add).Add(computer);
        }
        if (add.Count > 0)
            PanelManager.DeviceConfigAssignment.InsertAssignDevices(idn, add);
        if (move.Count > 0)
            PanelManager.DeviceConfigAssignment.UpdateAssignDevices(idn, move);
        Console.WriteLine("Devices of '{0}':", newName);
        foreach (Computer c in PanelManager.DeviceConfigAssignment.GetAssignedDevices(idn, null))
            Console.WriteLine("  {0,-4} {1,-12} {2}", c.ID, c.DisplayName, c[Bnf.Computer.DeviceID]);
        Console.WriteLine("  in scope 1: {0}", PanelManager.DeviceConfigAssignment.GetAssignedDevices(idn, "1").Count);

        string file = Path.GetFullPath(newName + ".ldms");
        // BeforeExport is called before the configuration goes into the container that is
        // serialized.
        config.BeforeExport();
        ExportableContainer export = new ExportableContainer();
        export.Items.Add(config);
        using (FileStream f = File.Create(file))
            export.Export(f);
        Console.WriteLine("Exported '{0}' to {1} ({2} bytes)", newName, file, new FileInfo(file).Length);

        ExportableContainer import = (ExportableContainer)ExportableContainer.Import(File.OpenRead(file), typeof(ExportableContainer));
        EClientConfig copy = (EClientConfig)import.Items[0];
        // Id, guid and default flag are cleared and the name changed, so the imported copy is
        // saved as a separate configuration instead of carrying the exported one's identity.
        copy.ID = 0;
        copy.Guid = null;
        copy.DefaultConfig = 0;
        copy.Name = newName + "-Copy";
        NewLogLines();
        bool imported = ClientCfgDefaultConfigBuilder.SaveClientConfig(copy.PanelManager);
        // When saving fails, the name check separates a duplicate name from other refusals, which
        // are shown through the log lines.
        Console.WriteLine("Import as '{0}': {1}", copy.Name, imported ? "saved" : ClientCfgPanelManager.NameAlreadyExist(copy.Name) ? "refused, the name is already in use" : "refused: " + NewLogLines());
        // Hashtable's indexer returns null for a missing key, so a copy that was not stored gives
        // null here.
        EClientConfig stored = (EClientConfig)ClientCfgPanelManager.GetConfigurations(copy.Name)[copy.Name];
        if (stored != null)
            Console.WriteLine("  {0} (id {1}, {2}, {3} characters of settings, files: {4})", stored.Name, stored.ID, stored.OSType, stored.Settings.Length,
                string.Join(", ", Array.ConvertAll(Directory.GetFiles(ClientCfgPanelManager.GetLdlogonPath(), copy.Name + ".*"), Path.GetFileName)));
        return stored != null ? 0 : 1;
    }
}
