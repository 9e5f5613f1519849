/*
 * Wraps an EAgentWatcher record for the console, forwarding each property to it and adding naming
 * and save checks. A new instance gets the first unused name built from a resource root and a
 * counter, and copies are named the same way from a format string. Save writes through to the
 * database. It reports success only if the configuration reloads by name and its ini file appears
 * on disk within about ten seconds.
 */
using System;
using System.Collections;
using System.IO;
using System.Resources;
using System.Reflection;
using System.Threading;
using CyviVia.ManagementSuite.Database;
using CyviVia.ManagementSuite.FilePathCollector;

namespace ClientConfig
{
	public class AgentWatcherSettings
	{
		#region Members

		private EAgentWatcher _eAgentWatcher = new EAgentWatcher();
		/// <summary>
		/// Shared by all instances; it supplies the resource strings that name new and copied
		/// configurations.
		/// </summary>
		private static ResourceManager extraResources = new ResourceManager("PanelManager.Resource1",
				Assembly.GetExecutingAssembly());

		#endregion

		#region Properties

		public ArrayList ServiceList
		{
			get { return _eAgentWatcher.ServiceList; }
			set { _eAgentWatcher.ServiceList = value; }
		}

		public ArrayList FileList
		{
			get { return _eAgentWatcher.FileList; }
			set { _eAgentWatcher.FileList = value; }
		}

		public bool Resident {
			get { return _eAgentWatcher.Resident; }
			set { _eAgentWatcher.Resident = value; }
		}

		public bool ShouldRun {
			get { return _eAgentWatcher.ShouldRun; }
			set { _eAgentWatcher.ShouldRun = value; }
		}

		public int CheckIntervalSeconds
		{
			get { return _eAgentWatcher.CheckIntervalSeconds; }
		}

		public int PullIntervalSeconds
		{
			get { return _eAgentWatcher.PullIntervalSeconds; }
		}

		public int CheckInterval
		{
			get { return _eAgentWatcher.CheckInterval; }
			set { _eAgentWatcher.CheckInterval = value; }
		}

		public bool UsePullInterval
		{
			get { return _eAgentWatcher.UsePullInterval; }
			set { _eAgentWatcher.UsePullInterval = value; }
		}

		public int PullInterval
		{
			get { return _eAgentWatcher.PullInterval; }
			set { _eAgentWatcher.PullInterval = value; }
		}

		public IntervalTypes CheckIntervalType
		{
			get { return _eAgentWatcher.CheckIntervalType; }
			set { _eAgentWatcher.CheckIntervalType = value; }
		}

		public IntervalTypes PullIntervalType
		{
			get { return _eAgentWatcher.PullIntervalType; }
			set { _eAgentWatcher.PullIntervalType = value; }
		}

		public string Name
		{
			get { return _eAgentWatcher.Name; }
			set { _eAgentWatcher.Name = value; }
		}

		public static ArrayList ConfigurationNames
		{
			get	{ return EAgentWatcher.ConfigurationNames; }
		}

		private string NewName
		{
			get {
				ArrayList alAllNames = EAgentWatcher.AllConfigurationNames;
				string newName = string.Empty;
				bool tryAnother = true;
				string root = extraResources.GetString("NewAgentWatcherNameRoot");
				int index = 1;
				// Counts up from 1 until the formatted name is not in the full name list: with
				// root R and "R 1" and "R 2" taken, the result is "R 3".
				while (tryAnother){
					newName = string.Format("{0} {1}", root, index++);
					if (!alAllNames.Contains(newName)) tryAnother = false;
				}
				return newName;
			}
		}

		#endregion

		/// <summary>
		/// Keeps the freshly created EAgentWatcher from the field initializer and only gives it a
		/// unique name.
		/// </summary>
		public AgentWatcherSettings()
		{
			Name = NewName;
		}

		public AgentWatcherSettings(EAgentWatcher e)
		{
			// Holds the given record itself, so changes made through this wrapper change e
			// directly.
			_eAgentWatcher = e;
		}

		public static string GetCopyName(string originalName)
		{
			ArrayList alAllNames = EAgentWatcher.AllConfigurationNames;
			string newName = string.Empty;
			bool tryAnother = true;
			string root = extraResources.GetString("CopyAgentWatcherNameRoot");
			int index = 1;
			while (tryAnother){
				// The resource string is the format: the counter is argument {0} and the original
				// name argument {1}, and the loop stops at the first result not already taken.
				newName = string.Format(root, index++, originalName);
				if (!alAllNames.Contains(newName)) tryAnother = false;
			}
			return newName;
		}

		public static void Delete(string configName)
		{
			EAgentWatcher.Delete(configName);
		}

		public static AgentWatcherSettings Load(string configName)
		{
			return new AgentWatcherSettings(EAgentWatcher.Load(configName));
		}

		public static bool Save(AgentWatcherSettings settings)
		{
			try
			{
				settings._eAgentWatcher.SaveToDB();
			}
			catch (Exception e)
			{
				// Database failures are logged and reported as false instead of being thrown.
				RollingLog.Log(e.ToString());
				return false;
			}
			// A save that did not throw still counts as failed unless the record reloads and its
			// ini file appears.
			return Exists(settings._eAgentWatcher.Name);
		}

		private static bool Exists(string configName)
		{
			if (EAgentWatcher.Load(configName) == null) return false;
			return FileExists(configName);
		}

		/// <summary>
		/// Wait a little while to see if the inifile exists now.
		/// </summary>
		/// <param name="configName"></param>
		/// <returns></returns>
		private static bool FileExists(string configName)
		{
			bool fileExists = false;
			// Polls up to ten times with a one-second sleep between checks, so a missing file
			// blocks the calling thread about ten seconds before false is returned, while an
			// existing file returns at once.
			for (int i=0;i<10;i++) 
			{
				if (!File.Exists(GetIniFilePath(configName)))
				{
					Thread.Sleep(1000);
				}
				else
				{
					fileExists = true;
					break;
				}
			}
			return (fileExists);
		}

		public bool DeleteIniFile()
		{
			return _eAgentWatcher.DeleteIniFile();
		}

		public static string GetRelativeIniFilePath(string configName)
		{
			return EAgentWatcher.GetRelativeIniFilePath(configName);
		}

		public static string GetIniFilePath(string configName)
		{
			return EAgentWatcher.GetIniFilePath(configName);
		}

		public static string CreateTurnOffClientSetting()
		{
			return EAgentWatcher.CreateTurnOffClientSetting();
		}
	}
}
