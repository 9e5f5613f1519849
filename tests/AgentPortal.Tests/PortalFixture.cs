using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using CyviVia.AgentPortal;
using Xunit;

namespace AgentPortal.Tests
{
	/// <summary>
	/// Starts the service in this process (OnStart: remoting on 127.0.0.1, published URL),
	/// the SNMP device and agent web stand-ins on their own ports, and stubs/bin on the PATH.
	/// </summary>
	public class PortalFixture : IDisposable
	{
		public const string SnmpAddress = "127.0.0.1:16171";
		public const string AgentHost = "127.0.0.1:19671";
		public readonly string Root;
		public readonly string Url;
		public readonly IAgentPortalBase Portal;
		private readonly TestService _service = new TestService();
		private readonly Process _agentWeb;
		private readonly string _snmpPid = Path.Combine(Path.GetTempPath(), "agentportal-tests-snmpd.pid");

		/// <summary>
		/// Subclass that only exposes the protected OnStart and OnStop, so the fixture can run the
		/// service without a service host; Stop hides the base member with new.
		/// </summary>
		private class TestService : CyviVia.AgentPortal.AgentPortal
		{
			public void Start() { OnStart(null); }
			public new void Stop() { OnStop(); }
		}

		public PortalFixture()
		{
			Root = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			// If Product.sln is never found, GetDirectoryName eventually returns null and
			// Path.Combine throws, failing fixture construction.
			while (!File.Exists(Path.Combine(Root, "Product.sln")))
				Root = Path.GetDirectoryName(Root);
			// Joined with ':' as on Unix, and placed first so the stub executables shadow any real
			// ones of the same name.
			Environment.SetEnvironmentVariable("PATH", Path.Combine(Root, "stubs", "bin") + ":" + Environment.GetEnvironmentVariable("PATH"));

			// WaitForExit waits only for the launched snmpd command; the daemon keeps running and
			// is stopped in Dispose by the pid from _snmpPid.
			Run("snmpd", "-C -c " + Path.Combine(Root, "stubs/snmpd/snmpd.conf") + " -Lf /dev/null -p " + _snmpPid + " udp:" + SnmpAddress).WaitForExit();
			_agentWeb = Run("python3", Path.Combine(Root, "stubs/AgentWeb/agentweb.py") + " 19671");

			_service.Start();
			Url = IAgentPortalBase.GetChannelURL();
			Portal = (IAgentPortalBase)Activator.GetObject(typeof(IAgentPortalBase), Url);
			Thread.Sleep(1000);
		}

		public static Process Run(string file, string args)
		{
			var psi = new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardError = true };
			return Process.Start(psi);
		}

		/// <summary>Polls GetStatus as a caller does until the job is no longer pending.</summary>
		public IAgentPortalBase.StatusEnum Wait(string id)
		{
			IAgentPortalBase.StatusEnum status;
			// Fixed deadline: if the job is still pending after sixty seconds, pending is returned
			// and the caller sees it as the result.
			DateTime end = DateTime.Now.AddSeconds(60);
			while ((status = Portal.GetStatus(id)) == IAgentPortalBase.StatusEnum.pending && DateTime.Now < end)
				Thread.Sleep(200);
			return status;
		}

		public void Dispose()
		{
			_service.Stop();
			// Kill throws if the process has already exited; that is swallowed so the snmpd
			// cleanup still runs.
			try { _agentWeb.Kill(); } catch { }
			// The pid file exists only if snmpd wrote it; without it there is nothing to kill.
			if (File.Exists(_snmpPid))
				Run("kill", File.ReadAllText(_snmpPid).Trim()).WaitForExit();
		}
	}

	[CollectionDefinition("portal")]
	public class PortalCollection : ICollectionFixture<PortalFixture> { }
}
