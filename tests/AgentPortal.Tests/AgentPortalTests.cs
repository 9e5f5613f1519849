/*
 * Runs the agent portal end to end through the shared PortalFixture. Each test files a request
 * under a fresh id, waits on the fixture for a final status, and then checks the per-command slots
 * of the result. One test starts a second service under mono-service and stops it again. Other
 * tests reach into the static JobList, or into the private ElapsedTimer by reflection, to check
 * how jobs are repeated, replaced, cancelled and cleaned up.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using CyviVia.AgentPortal;
using Xunit;
using Action = CyviVia.AgentPortal.IAgentPortalBase.ActionEnum;
using Status = CyviVia.AgentPortal.IAgentPortalBase.StatusEnum;

namespace AgentPortal.Tests
{
	[Collection("portal")]
	public class AgentPortalTests
	{
		private readonly PortalFixture _f;
		private IAgentPortalBase Portal { get { return _f.Portal; } }

		public AgentPortalTests(PortalFixture f) { _f = f; }

		/// <summary>
		/// The "N" format gives 32 hex digits with no hyphens, so each test's jobs stay apart in
		/// the shared job list.
		/// </summary>
		private static string NewId() { return Guid.NewGuid().ToString("N"); }

		[Fact]
		public void Service_under_mono_service_publishes_its_url_answers_and_stops()
		{
			string bin = Path.GetDirectoryName(typeof(IAgentPortalBase).Assembly.Location);
			string lockFile = Path.Combine(Path.GetTempPath(), "agentportal-tests-" + NewId() + ".lock");
			// The lock file named by -l later holds the service's pid, which the finally block
			// reads to stop it.
			PortalFixture.Run("mono-service", "-l:" + lockFile + " -d:" + bin + " AgentPortal.exe").WaitForExit();
			try
			{
				string url = null;
				// Polls up to 100 times at 200 ms (20 s) until the published URL differs from the
				// fixture's own, which shows the new service has published its channel.
				for (int n = 0; n < 100 && (url == null || url == _f.Url); n++) { Thread.Sleep(200); url = IAgentPortalBase.GetChannelURL(); }
				Assert.StartsWith("tcp://127.0.0.1:", url);
				Assert.EndsWith("/CyviViaAgentPortal/LDSM", url);
				var remote = (IAgentPortalBase)Activator.GetObject(typeof(IAgentPortalBase), url);
				Assert.Equal(Status.unknown, remote.GetStatus("nobody"));
			}
			finally
			{
				int pid = int.Parse(File.ReadAllText(lockFile).Trim());
				PortalFixture.Run("kill", pid.ToString()).WaitForExit();
				// Waits up to 50 × 200 ms (10 s) for /proc/<pid> to disappear after the kill.
				for (int n = 0; n < 50 && File.Exists("/proc/" + pid); n++) Thread.Sleep(200);
				Assert.False(File.Exists("/proc/" + pid), "service still running after stop");
				// Republishes the fixture's URL so that later tests reach the fixture's portal
				// again.
				IAgentPortalBase.PublishChannelURL(_f.Url);
			}
		}

		[Fact]
		public void Run_program_gives_one_output_per_command_line()
		{
			string id = NewId();
			// Each command line fills its own slot, data[0] and data[1], and neither output may
			// contain the other's target.
			Portal.Request(id, Action.RunProgram, "ping.exe", new[] { "-n 1 127.0.0.1", "-n 1 localhost" }, false);
			Assert.Equal(Status.success, _f.Wait(id));
			string[] data = Portal.GetResult(id);
			Assert.Contains("PING 127.0.0.1", data[0]);
			Assert.DoesNotContain("localhost", data[0]);
			Assert.Contains("PING localhost", data[1]);

			// a command that fails fails the request, though the last one succeeds
			id = NewId();
			Portal.Request(id, Action.RunProgram, "ping.exe", new[] { "-n 1 nohost.invalid", "-n 1 localhost" }, false);
			Assert.Equal(Status.failed, _f.Wait(id));
		}

		[Fact]
		public void Run_program_refuses_other_programs()
		{
			string id = NewId();
			// A program other than ping.exe ends in failed.
			Portal.Request(id, Action.RunProgram, "sh", "-c true", false);
			Assert.Equal(Status.failed, _f.Wait(id));
		}

		[Fact]
		public void Snmp_get_reads_the_oid_from_the_device()
		{
			string id = NewId();
			Portal.Request(id, Action.SnmpGet, PortalFixture.SnmpAddress, new[] { "1.3.6.1.2.1.1.5.0" }, false);
			Assert.Equal(Status.success, _f.Wait(id));
			Assert.Equal("\"chassis-standin\"", Portal.GetResult(id)[0]);
		}

		[Fact]
		public void Provider_get_keeps_each_answer_in_its_commands_slot()
		{
			string id = NewId();
			// The unknown path leaves null in its slot, while the overall status is still success.
			Portal.Request(id, Action.ProviderGet, PortalFixture.AgentHost, new[] { "/nosuch", "/system" }, false);
			Assert.Equal(Status.success, _f.Wait(id));
			string[] data = Portal.GetResult(id);
			Assert.Null(data[0]);
			Assert.StartsWith("<ldprov path=\"/system\">", data[1]);
		}

		[Fact]
		public void Drive_threshold_is_set_on_a_listening_agent_and_fails_on_a_silent_host()
		{
			string id = NewId();
			Portal.Request(id, Action.SetDriveThreshold, "warn=85", new[] { PortalFixture.AgentHost, "127.0.0.1:1" }, false);
			Assert.Equal(Status.success, _f.Wait(id));
			string[] data = Portal.GetResult(id);
			Assert.Equal("<target name=\"" + PortalFixture.AgentHost + "\" result=\"Action.SetThreshold.drives.Success\"/>", data[0]);
			Assert.Equal("<target name=\"127.0.0.1:1\" result=\"Action.SetThreshold.drives.Failure\"/>", data[1]);

			id = NewId();
			// Reads the setting back from the agent to show that the threshold was stored.
			Portal.Request(id, Action.ProviderGet, PortalFixture.AgentHost, "/drives/usage/thresholds/group", true);
			_f.Wait(id);
			Assert.Contains(">warn=85<", Portal.GetResult(id)[0]);
		}

		[Fact]
		public void Job_control_repeat_change_result_cancel_and_unknown()
		{
			string id = NewId();
			Portal.Request(id, Action.RunProgram, "ping.exe", new[] { "-n 5 127.0.0.1" }, false);
			Assert.Equal(Status.pending, Portal.GetStatus(id));
			// Repeating an identical request while it is pending leaves _instance at 0.
			Portal.Request(id, Action.RunProgram, "ping.exe", new[] { "-n 5 127.0.0.1" }, false);
			Assert.Equal(0, CyviVia.AgentPortal.AgentPortal.JobList[id]._instance);
			Thread.Sleep(1500);
			Assert.Contains("PING 127.0.0.1", Portal.GetStatusData(id)[0]);
			// After 1.5 s, partial output is visible through GetStatusData, but GetResult is still
			// null because the five pings have not finished.
			Assert.Null(Portal.GetResult(id));

			// A request with different arguments on the same id replaces the running job and
			// raises _instance to 1. Once its result has been read, the id is gone and its status
			// reads unknown.
			Portal.Request(id, Action.RunProgram, "ping.exe", new[] { "-n 1 localhost" }, false);
			Assert.Equal(1, CyviVia.AgentPortal.AgentPortal.JobList[id]._instance);
			Assert.Equal(Status.success, _f.Wait(id));
			Assert.Contains("PING localhost", Portal.GetResult(id)[0]);
			Assert.Equal(Status.unknown, Portal.GetStatus(id));

			Portal.Request(id, Action.RunProgram, "ping.exe", "-n 5 127.0.0.1", false);
			// Cancelling removes the job, so its status is unknown and it has no status data.
			Assert.True(Portal.CancelRequest(id));
			Assert.Equal(Status.unknown, Portal.GetStatus(id));
			Assert.Null(Portal.GetStatusData(id));
		}

		[Fact]
		public void Cleanup_timer_drops_jobs_not_polled_for_three_minutes()
		{
			string idOld = NewId(), idFresh = NewId();
			Portal.Request(idOld, Action.ProviderGet, "127.0.0.1:1", "/system", false);
			Portal.Request(idFresh, Action.ProviderGet, "127.0.0.1:1", "/system", false);
			// Backdates the old job's last check by four minutes, past the three-minute limit.
			CyviVia.AgentPortal.AgentPortal.JobList[idOld]._checkTime = DateTime.Now.AddMinutes(-4);

			var service = new CyviVia.AgentPortal.AgentPortal();
			// JobList is static, so one ElapsedTimer pass on a new service instance sees both
			// jobs. It should drop the stale job and keep the fresh one.
			typeof(CyviVia.AgentPortal.AgentPortal).GetMethod("ElapsedTimer", BindingFlags.NonPublic | BindingFlags.Instance)
				.Invoke(service, new object[] { null, null });

			Assert.Equal(Status.unknown, Portal.GetStatus(idOld));
			Assert.NotEqual(Status.unknown, Portal.GetStatus(idFresh));
		}
	}
}
