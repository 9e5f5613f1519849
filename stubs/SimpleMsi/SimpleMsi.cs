/*
 * Stands in for the suite's SimpleMsi wrapper around the Windows Installer API (msi.dll), which
 * Linux does not have. It collects what the agent configuration puts into its MSI (properties,
 * registry values to set or remove, INI entries, programs to run, cabinet files) and on Dispose
 * writes a real Windows Installer database with Debian's msitools: msibuild imports one IDT table
 * per kind (Property, Registry, RemoveRegistry, IniFile, CustomAction, Component, Directory), adds
 * each cabinet file as a stream and sets the summary information. Compiled into the PanelManager assembly.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace CyviVia.ManagementSuite.SimpleMsi
{
	public enum RunType
	{
		NOWAIT = 0,
		WAIT = 1,
	}

	/// <summary>Files to be stored in the MSI's cabinet.</summary>
	public class CabFile
	{
		public readonly List<string> Files = new List<string>();

		public void AddFile(string path)
		{
			Files.Add(path);
		}
	}

	public class SimpleMsi : IDisposable
	{
		private const string Component = "AgentConfiguration";
		private string _path;
		private readonly List<string[]> _properties = new List<string[]>();
		private readonly List<string[]> _registry = new List<string[]>();
		private readonly List<string[]> _removeRegistry = new List<string[]>();
		private readonly List<string[]> _iniFiles = new List<string[]>();
		private readonly List<string[]> _customActions = new List<string[]>();
		private readonly List<string> _cabFiles = new List<string>();

		/// <summary>Starts a new MSI at the path; false when its folder cannot be written.</summary>
		public bool Load(string path)
		{
			try
			{
				_path = path;
				Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
				if (File.Exists(path))
					File.Delete(path);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		private static string Id(string prefix, int n)
		{
			return prefix + n.ToString("D4");
		}

		/// <summary>Sets a value under HKEY_LOCAL_MACHINE; an int becomes a DWORD (#n).</summary>
		public void AddRegistryValue(string key, string name, object value)
		{
			string v = value is int || value is uint || value is short ? "#" + Convert.ToString(value) : Convert.ToString(value);
			_registry.Add(new[] { Id("reg", _registry.Count), "2", key, name ?? "", v, Component });
		}

		public void DeleteRegistryValue(string key, string name)
		{
			_removeRegistry.Add(new[] { Id("rmreg", _removeRegistry.Count), "2", key, name ?? "", Component });
		}

		public void AddIniFileEntry(string fileName, string dirProperty, string section, string key, string value)
		{
			_iniFiles.Add(new[] { Id("ini", _iniFiles.Count), fileName, dirProperty, section, key, value, "0", Component });
		}

		/// <summary>Sets an installer property; the third value names the file the property refers to.</summary>
		public void AddProperty(string name, string value, string file)
		{
			_properties.Add(new[] { name, value });
		}

		/// <summary>Runs a program from the installed files (custom action type 34, plus 64 when not waiting).</summary>
		public void RunApplication(string exe, string arguments, RunType runType, bool ignoreExitCode)
		{
			int type = 34 + (runType == RunType.NOWAIT ? 192 : 0) + (ignoreExitCode ? 64 : 0);
			_customActions.Add(new[] { Id("run", _customActions.Count), type.ToString(), "INSTALLDIR", "\"" + exe + "\" " + arguments });
		}

		public void AddCab(CabFile cab)
		{
			_cabFiles.AddRange(cab.Files);
		}

		private static string Field(string s)
		{
			return (s ?? "").Replace("\t", " ").Replace("\r", "").Replace("\n", " ");
		}

		private static void WriteIdt(string dir, string table, string columns, string types, string keys, List<string[]> rows)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(columns.Replace(' ', '\t')).Append("\r\n");
			sb.Append(types.Replace(' ', '\t')).Append("\r\n");
			sb.Append(table).Append('\t').Append(keys.Replace(' ', '\t')).Append("\r\n");
			foreach (string[] row in rows)
				sb.Append(string.Join("\t", Array.ConvertAll(row, Field))).Append("\r\n");
			File.WriteAllText(Path.Combine(dir, table + ".idt"), sb.ToString(), new UTF8Encoding(false));
		}

		private static void Run(string args)
		{
			ProcessStartInfo psi = new ProcessStartInfo("msibuild", args) { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true };
			using (Process p = Process.Start(psi))
			{
				string err = p.StandardError.ReadToEnd() + p.StandardOutput.ReadToEnd();
				p.WaitForExit();
				if (p.ExitCode != 0)
					throw new InvalidOperationException("msibuild " + args + " failed: " + err);
			}
		}

		private static string Quote(string s)
		{
			return "\"" + s.Replace("\"", "\\\"") + "\"";
		}

		/// <summary>Writes the MSI database with everything collected.</summary>
		public void Dispose()
		{
			if (_path == null)
				return;
			string dir = Path.Combine(Path.GetTempPath(), "simplemsi_" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			try
			{
				List<string[]> props = new List<string[]>(_properties);
				props.Add(new[] { "ProductCode", "{" + Guid.NewGuid().ToString().ToUpper() + "}" });
				props.Add(new[] { "ProductName", Path.GetFileNameWithoutExtension(_path) });
				props.Add(new[] { "ProductVersion", "1.0.0" });
				props.Add(new[] { "ProductLanguage", "1033" });
				props.Add(new[] { "Manufacturer", "Management Suite" });
				WriteIdt(dir, "Property", "Property Value", "s72 l0", "Property", props);
				WriteIdt(dir, "Directory", "Directory Directory_Parent DefaultDir", "s72 S72 l255", "Directory",
					new List<string[]> { new[] { "TARGETDIR", "", "SourceDir" }, new[] { "INSTALLDIR", "TARGETDIR", "." } });
				WriteIdt(dir, "Component", "Component ComponentId Directory_ Attributes Condition KeyPath", "s72 S38 s72 i2 S255 S72", "Component",
					new List<string[]> { new[] { Component, "{" + Guid.NewGuid().ToString().ToUpper() + "}", "INSTALLDIR", "4", "", "" } });
				WriteIdt(dir, "Registry", "Registry Root Key Name Value Component_", "s72 i2 l255 L255 L0 s72", "Registry", _registry);
				WriteIdt(dir, "RemoveRegistry", "RemoveRegistry Root Key Name Component_", "s72 i2 l255 L255 s72", "RemoveRegistry", _removeRegistry);
				WriteIdt(dir, "IniFile", "IniFile FileName DirProperty Section Key Value Action Component_", "s72 l255 S72 l96 l128 l255 i2 s72", "IniFile", _iniFiles);
				WriteIdt(dir, "CustomAction", "Action Type Source Target", "s72 i2 S72 S255", "CustomAction", _customActions);

				StringBuilder args = new StringBuilder(Quote(_path));
				// msibuild refuses a table without rows, so empty tables are left out.
				foreach (string idt in Directory.GetFiles(dir, "*.idt"))
					if (File.ReadAllLines(idt).Length > 3)
						args.Append(" -i ").Append(Quote(idt));
				int n = 0;
				foreach (string f in _cabFiles)
					if (File.Exists(f))
						args.Append(" -a ").Append(Quote("cab" + (n++))).Append(' ').Append(Quote(f));
				Run(args.ToString());
				// -s takes up to four values, so it goes in a call of its own.
				Run(Quote(_path) + " -s " + Quote(Path.GetFileNameWithoutExtension(_path)));
			}
			finally
			{
				Directory.Delete(dir, true);
			}
		}
	}
}
