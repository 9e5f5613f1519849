/*
 * Stands in for the management core's scheduler service as it runs scheduled script tasks: a task
 * (LD_TASK, waiting, NEXT_START due) whose configuration (LD_TASK_CONFIG, handler "Custom Script")
 * names a script file of the core's SCRIPTS folder. Each LOCEXEC="program" arguments[, ASYNC] line of
 * the script runs on this machine, %DTMDIR% standing for the core's program folder. Then the task is
 * done, or set to run again after its period (RESCHEDULE_TYPE 1 hourly, 2 daily, 3 weekly, 4 monthly),
 * or tried again up to MAX_RETRIES times when a command failed.
 * Usage: mono ScriptScheduler.exe <core folder holding SCRIPTS> <DTMDIR> [--once]   (every 10 s otherwise)
 * The database is the core's stand-in (PostgreSQL on 127.0.0.1:55432, ldms).
 */
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;

static class ScriptScheduler
{
	const string Db = "Driver={PostgreSQL Unicode};Server=127.0.0.1;Port=55432;Database=ldms;Uid=ldms;Pwd=ldms";

	static int Main(string[] args)
	{
		if (args.Length < 2)
		{
			Console.Error.WriteLine("usage: ScriptScheduler.exe <core folder> <DTMDIR> [--once]");
			return 2;
		}
		do
		{
			RunDue(args[0], args[1]);
			if (args.Length > 2 && args[2] == "--once") return 0;
			Thread.Sleep(10000);
		} while (true);
	}

	static void RunDue(string sCore, string sDtmDir)
	{
		using (var con = new OdbcConnection(Db))
		{
			con.Open();
			var due = new List<object[]>();
			using (var cmd = new OdbcCommand("SELECT T.LD_TASK_IDN, C.CFG_NAME, T.RESCHEDULE_TYPE, T.MAX_RETRIES, T.TIMES_TRIED, T.NEXT_START " +
				"FROM LD_TASK T, LD_TASK_CONFIG C, LD_SCHEDULE_EXE E WHERE T.LD_TASK_CONFIG_IDN = C.LD_TASK_CONFIG_IDN " +
				"AND C.LD_SCHEDULE_EXE_IDN = E.LD_SCHEDULE_EXE_IDN AND E.EXE_NAME = ? AND T.TASK_STATUS = 0 AND T.NEXT_START <= ?", con))
			{
				cmd.Parameters.AddWithValue("e", "Custom Script");
				cmd.Parameters.AddWithValue("n", DateTime.Now);
				using (OdbcDataReader r = cmd.ExecuteReader())
					while (r.Read())
					{
						var row = new object[r.FieldCount];
						r.GetValues(row);
						due.Add(row);
					}
			}
			foreach (object[] t in due)
			{
				DateTime start = DateTime.Now;
				string sError = RunScript(Path.Combine(sCore, "SCRIPTS"), Convert.ToString(t[1]), sDtmDir);
				int tried = (t[4] is DBNull ? 0 : Convert.ToInt32(t[4])) + (sError == null ? 0 : 1);
				int status = 2; // done
				DateTime next = t[5] is DBNull ? start : Convert.ToDateTime(t[5]);
				if (sError != null)
					status = tried > (t[3] is DBNull ? 0 : Convert.ToInt32(t[3])) ? 3 : 0; // failed, or waiting for a retry
				else if (!(t[2] is DBNull) && Convert.ToInt32(t[2]) > 0)
				{
					status = 0;
					tried = 0;
					int period = Convert.ToInt32(t[2]);
					do next = period == 1 ? next.AddHours(1) : period == 2 ? next.AddDays(1) : period == 3 ? next.AddDays(7) : next.AddMonths(1);
					while (next <= DateTime.Now);
				}
				using (var cmd = new OdbcCommand("UPDATE LD_TASK SET TASK_STATUS = ?, LAST_STATUS = ?, LAST_START = ?, LAST_END = ?, TIMES_TRIED = ?, NEXT_START = ? WHERE LD_TASK_IDN = ?", con))
				{
					cmd.Parameters.AddWithValue("s", status);
					cmd.Parameters.AddWithValue("l", sError == null ? 2 : 3);
					cmd.Parameters.AddWithValue("b", start);
					cmd.Parameters.AddWithValue("e", DateTime.Now);
					cmd.Parameters.AddWithValue("t", tried);
					cmd.Parameters.AddWithValue("x", next);
					cmd.Parameters.AddWithValue("i", Convert.ToInt32(t[0]));
					cmd.ExecuteNonQuery();
				}
				Console.WriteLine("{0:s} task {1} ({2}): {3}", DateTime.Now, t[0], t[1], sError ?? "done");
			}
		}
	}

	/// <summary>Runs the script's local commands; null when all succeeded, else what failed.</summary>
	static string RunScript(string sFolder, string sName, string sDtmDir)
	{
		string sPath = null;
		if (Directory.Exists(sFolder))
			foreach (string f in Directory.GetFiles(sFolder))
				if (string.Equals(Path.GetFileName(f), sName, StringComparison.OrdinalIgnoreCase)) sPath = f;
		if (sPath == null) return "no script " + sName;
		foreach (string line in File.ReadAllLines(sPath))
		{
			Match m = Regex.Match(line, "^\\s*LOCEXEC\\s*=\\s*\"([^\"]+)\"\\s*(.*?)(,\\s*(ASYNC|SYNC|IGNOREERRORS|TIMEOUT=\\d+)\\s*)*$", RegexOptions.IgnoreCase);
			if (!m.Success) continue;
			string sProgram = m.Groups[1].Value.Replace("%DTMDIR%", sDtmDir).Replace('\\', '/');
			var psi = new ProcessStartInfo(sProgram, m.Groups[2].Value) { UseShellExecute = false };
			try
			{
				using (Process p = Process.Start(psi))
				{
					p.WaitForExit();
					if (p.ExitCode != 0) return sProgram + " ended with " + p.ExitCode;
				}
			}
			catch (Exception e)
			{
				return sProgram + ": " + e.Message;
			}
		}
		return null;
	}
}
