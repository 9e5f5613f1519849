/*
 * Writes a Unix agent configuration: <name>.ini, the platform's template INI with every setting
 * put in (a key the template has keeps its place, a new key goes to [Settings]), and <name>.sh,
 * the script that installs the agent from the core with that file and sets up the inventory scan
 * in cron (InventoryScanCron, else the daily/weekly/monthly InventoryScanPeriod).
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using CyviVia.AgentConfig.ConfigSettings;

namespace CyviVia.AgentConfig
{
	public abstract class ConfigWriter
	{
		/// <summary>The platform's folder under ldlogon/unix and its name in the script.</summary>
		protected abstract string Platform { get; }

		/// <summary>The agent package the script installs.</summary>
		protected virtual string AgentPackage { get { return "baseclient.tar.gz"; } }

		/// <summary>Finds a file in a folder ignoring case (template names differ in case between callers).</summary>
		public static string FindFile(string folder, string name)
		{
			string exact = Path.Combine(folder, name);
			if (File.Exists(exact) || !Directory.Exists(folder))
				return exact;
			foreach (string f in Directory.GetFiles(folder))
				if (string.Compare(Path.GetFileName(f), name, true) == 0)
					return f;
			return exact;
		}

		public bool Write(IDictionary<string, string> settings, string templateFolder, string iniPath, string scriptPath)
		{
			string template = FindFile(templateFolder, settings[KeyNameConstants.IniTemplateFilename]);
			WriteIni(settings, File.ReadAllLines(template), iniPath);
			WriteScript(settings, Path.GetFileName(iniPath), scriptPath);
			return File.Exists(iniPath) && File.Exists(scriptPath);
		}

		private static void WriteIni(IDictionary<string, string> settings, string[] template, string iniPath)
		{
			List<string> lines = new List<string>(template);
			HashSet<string> done = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { KeyNameConstants.IniTemplateFilename };
			for (int i = 0; i < lines.Count; i++)
			{
				int eq = lines[i].IndexOf('=');
				if (eq <= 0 || lines[i].TrimStart().StartsWith(";"))
					continue;
				string key = lines[i].Substring(0, eq).Trim();
				string value;
				if (settings.TryGetValue(key, out value) && done.Add(key))
					lines[i] = key + "=" + (value ?? "");
			}
			int section = lines.FindIndex(l => string.Compare(l.Trim(), "[Settings]", true) == 0);
			if (section < 0)
			{
				lines.Add("[Settings]");
				section = lines.Count - 1;
			}
			int insertAt = section + 1;
			while (insertAt < lines.Count && !lines[insertAt].TrimStart().StartsWith("["))
				insertAt++;
			while (insertAt > section + 1 && lines[insertAt - 1].Trim().Length == 0)
				insertAt--;
			foreach (KeyValuePair<string, string> s in settings)
			{
				if (done.Add(s.Key))
					lines.Insert(insertAt++, s.Key + "=" + (s.Value ?? ""));
			}
			File.WriteAllLines(iniPath, lines.ToArray());
		}

		/// <summary>The cron time fields of the inventory scan.</summary>
		protected static string InventoryCron(IDictionary<string, string> settings)
		{
			string cron;
			if (settings.TryGetValue(KeyNameConstants.InventoryScanCron, out cron) && !string.IsNullOrEmpty(cron))
				return cron;
			string period;
			settings.TryGetValue(KeyNameConstants.InventoryScanPeriod, out period);
			switch ((period ?? "").ToLowerInvariant())
			{
				case "weekly": return "0 0 * * 0";
				case "monthly": return "0 0 1 * *";
				default: return "0 0 * * *";
			}
		}

		private static string Get(IDictionary<string, string> settings, string key)
		{
			string v;
			return settings.TryGetValue(key, out v) && v != null ? v : "";
		}

		private void WriteScript(IDictionary<string, string> settings, string iniName, string scriptPath)
		{
			StringBuilder sh = new StringBuilder();
			sh.Append("#!/bin/sh\n");
			sh.AppendFormat("# Installs the agent with configuration {0} ({1}).\n", Get(settings, KeyNameConstants.ConfigurationName), Platform);
			sh.AppendFormat("CORE=\"{0}\"\n", Get(settings, KeyNameConstants.CoreHostname));
			sh.AppendFormat("CONFIG=\"{0}\"\n", iniName);
			sh.AppendFormat("PLATFORM=\"{0}\"\n", Platform);
			sh.Append("WORK=$(mktemp -d) || exit 1\n");
			sh.Append("cd \"$WORK\" || exit 1\n");
			sh.AppendFormat("for f in \"$CONFIG\" {0}; do\n", AgentPackage);
			sh.Append("  wget -q \"http://$CORE/ldlogon/unix/$PLATFORM/$f\" -O \"$f\" 2>/dev/null || wget -q \"http://$CORE/ldlogon/$f\" -O \"$f\" || exit 1\n");
			sh.Append("done\n");
			sh.AppendFormat("tar -xzf {0} || exit 1\n", AgentPackage);
			string shell = Get(settings, KeyNameConstants.PrivilegeEscalationCmd);
			sh.AppendFormat("{0}./install.sh --config \"$WORK/$CONFIG\" || exit 1\n", shell.Length > 0 ? shell + " " : "");
			sh.Append("# Inventory scan schedule\n");
			sh.AppendFormat("( crontab -l 2>/dev/null | grep -v ldiscan ; echo \"{0} /opt/agent/bin/ldiscan\" ) | crontab -\n", InventoryCron(settings));
			File.WriteAllText(scriptPath, sh.ToString().Replace("\r", ""));
		}
	}
}
