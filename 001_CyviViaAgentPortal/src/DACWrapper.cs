using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace CyviVia.AgentPortal
{
	/// <summary>
	/// Host for a device access (DAC) module: load a module by name, give it command
	/// parameters, process the command and read its result string.
	/// The one module here is "snmp.dac": an SNMP GET of the OID in SGET from the device
	/// at ADDR ("host" or "host:port") with community COMM, done by Net-SNMP's snmpget.
	/// </summary>
	public class DACWrapper
	{
		private string _moduleName;
		private bool _loaded;
		private bool _initialized;
		private readonly Dictionary<string, string> _parameters = new Dictionary<string, string>();

		public string ModuleName
		{
			set { _moduleName = value; }
		}

		public string ResultString { get; private set; }

		public bool LoadModule()
		{
			_loaded = string.Equals(_moduleName, "snmp.dac", StringComparison.OrdinalIgnoreCase);
			return _loaded;
		}

		public bool Initialize()
		{
			if (!_loaded)
				return false;
			_parameters.Clear();
			ResultString = null;
			_initialized = true;
			return true;
		}

		public void AddCommandParameter(string name, string value)
		{
			_parameters[name] = value;
		}

		public void CommandProcess()
		{
			if (!_initialized)
				return;
			string addr, comm, oid;
			_parameters.TryGetValue("ADDR", out addr);
			_parameters.TryGetValue("COMM", out comm);
			if (!_parameters.TryGetValue("SGET", out oid) || string.IsNullOrEmpty(addr))
			{
				ResultString = "Error: ADDR and SGET are required";
				return;
			}

			ProcessStartInfo psi = new ProcessStartInfo("snmpget",
				"-v 2c -r 1 -t 2 -Oqv -c " + Quote(comm ?? "public") + " " + Quote(addr) + " " + Quote(oid));
			psi.UseShellExecute = false;
			psi.RedirectStandardOutput = true;
			psi.RedirectStandardError = true;
			try
			{
				using (Process p = Process.Start(psi))
				{
					string output = p.StandardOutput.ReadToEnd();
					string error = p.StandardError.ReadToEnd();
					p.WaitForExit();
					ResultString = p.ExitCode == 0 ? output.Trim() : "Error: " + error.Trim();
				}
			}
			catch (Exception ex)
			{
				ResultString = "Error: " + ex.Message;
			}
		}

		public void Uninitialize()
		{
			_parameters.Clear();
			_initialized = false;
		}

		public void UnloadModule()
		{
			_loaded = false;
		}

		private static string Quote(string s)
		{
			return "\"" + s.Replace("\"", "\\\"") + "\"";
		}
	}
}
