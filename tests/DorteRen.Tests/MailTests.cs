/*
 * Sends a mail through MPEmail, using the database's SMTP settings, to a local sink that writes
 * each message as an .eml file under run/mail. The sink is started only when its pid file does not
 * name a live process, and in that case it is stopped again afterwards. A random subject picks out
 * this run's message among earlier files. Setting Port to 2525 must then make Send return false.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using DorteRen.Database;
using Xunit;

namespace DorteRen.Tests
{
	/// <summary>MPEmail sends with the SMTP settings of MP_Configuration (the sample's: 127.0.0.1:587, the sink).</summary>
	[Collection("db")]
	public class MailTests
	{
		[Fact]
		public void SendsThroughTheConfiguredServer()
		{
			// Five levels up from the output folder is the repository root, where run/ and
			// scripts/ are resolved.
			string root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../.."));
			string pid = Path.Combine(root, "run/smtpsink.pid");
			// Liveness check by /proc/<pid>, which exists only on Linux while that process runs.
			bool running = File.Exists(pid) && Directory.Exists("/proc/" + File.ReadAllText(pid).Trim());
			if (!running) Sink(root, "start 587");
			try
			{
				SingleDatabase db = Db.Open();
				MPEmail mail = new MPEmail(db);
				string subject = "MPEmail test " + Guid.NewGuid().ToString("N");
				mail.To = new System.Collections.Generic.List<string> { "admin@localhost" };
				mail.Subject = subject;
				mail.Body = "report";
				Assert.True(mail.Send());
				Assert.Contains(Directory.GetFiles(Path.Combine(root, "run/mail"), "*.eml"), f => File.ReadAllText(f).Contains(subject));

				// Overrides the configured port with one where the sink is not listening, so
				// sending must fail.
				mail.Port = 2525;
				Assert.False(mail.Send());
			}
			finally
			{
				if (!running) Sink(root, "stop");
			}
		}

		private static void Sink(string root, string args)
		{
			using (Process p = Process.Start(new ProcessStartInfo("bash", "scripts/smtpsink.sh " + args) { WorkingDirectory = root, UseShellExecute = false }))
				p.WaitForExit();
		}
	}
}
