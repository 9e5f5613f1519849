/*
 * The scheduled tasks chosen for monitoring in the ERP console (MP_MonitorTask): each entry names
 * a task (LD_TASK) or, for other kinds, only a task name.
 */
using System;
using System.Data;
using SolneNix.QuabeRex;

namespace DorteRen.Database
{
	/// <summary>
	/// One row of MP_MonitorTask; Idn and TaskIdn hold QuabeRex.NOT_EXIST until the entry is read
	/// from or stored in the table.
	/// </summary>
	public class MonitorScheduledTask
	{
		/// <summary>
		/// These numbers are what the TaskType column holds; Entry casts them back and
		/// AddMonitorScheduledTask writes them as int.
		/// </summary>
		public enum MONTASKTYPE { Task = 0, Name = 1 }

		public int Idn = QuabeRex.NOT_EXIST;
		public long TaskIdn = QuabeRex.NOT_EXIST;
		public string TaskName = "";
		public MONTASKTYPE TaskType = MONTASKTYPE.Task;
	}

	public class MonitorSchedTaskDatabase
	{
		public SingleDatabase Database;

		public MonitorSchedTaskDatabase(ref SingleDatabase db)
		{
			Database = db;
		}

		/// <summary>
		/// Maps a row to an entry: a NULL TaskIdn becomes NOT_EXIST, trailing blanks of TaskName
		/// are cut, and TaskType is cast without a range check.
		/// </summary>
		private static MonitorScheduledTask Entry(DataRow dr)
		{
			MonitorScheduledTask t = new MonitorScheduledTask();
			t.Idn = Convert.ToInt32(dr["MP_MonitorTask_Idn"]);
			t.TaskIdn = dr["TaskIdn"] == DBNull.Value ? QuabeRex.NOT_EXIST : Convert.ToInt64(dr["TaskIdn"]);
			t.TaskName = dr["TaskName"].ToString().TrimEnd();
			t.TaskType = (MonitorScheduledTask.MONTASKTYPE)Convert.ToInt32(dr["TaskType"]);
			return t;
		}

		private const string SELECT = "SELECT MP_MonitorTask_Idn, TaskIdn, TaskName, TaskType FROM MP_MonitorTask";

		public MonitorScheduledTask[] GetAllMonitorScheduledTasks()
		{
			// Null means no database or a failed query; a table with no rows gives an empty array
			// instead.
			if (Database == null) return null;
			DataTable dt = Database.Get_TableValues(SELECT + " ORDER BY TaskName");
			if (dt == null) return null;
			MonitorScheduledTask[] r = new MonitorScheduledTask[dt.Rows.Count];
			for (int i = 0; i < r.Length; i++) r[i] = Entry(dt.Rows[i]);
			return r;
		}

		public MonitorScheduledTask GetMonitorScheduledTask(MonitorScheduledTask.MONTASKTYPE type, int iTaskIdn)
		{
			// Only the first matching row is returned; null when none matches or the query fails.
			DataTable dt = Database.Get_TableValues_Param(SELECT + " WHERE TaskType = ? AND TaskIdn = ?",
				new string[] { "TaskType", "TaskIdn" }, new object[] { (int)type, iTaskIdn });
			return dt == null || dt.Rows.Count == 0 ? null : Entry(dt.Rows[0]);
		}

		/// <summary>Stores the entry and fills in its Idn.</summary>
		public bool AddMonitorScheduledTask(ref MonitorScheduledTask task)
		{
			string[] cols = new string[] { "TaskIdn", "TaskName", "TaskType" };
			object[] vals = new object[] { task.TaskIdn, task.TaskName, (int)task.TaskType };
			if (!Database.Execute_Param("INSERT INTO MP_MonitorTask (TaskIdn, TaskName, TaskType) VALUES (?, ?, ?)", cols, vals))
				return false;
			int i;
			// The new key is read back as the largest MP_MonitorTask_Idn among rows with the same
			// three values, so with duplicates the newest row wins; if this read fails, false is
			// returned but the inserted row stays.
			if (!int.TryParse(Database.Get_Single_Value_Param("SELECT MAX(MP_MonitorTask_Idn) FROM MP_MonitorTask WHERE TaskIdn = ? AND TaskName = ? AND TaskType = ?", cols, vals), out i))
				return false;
			task.Idn = i;
			return true;
		}

		public bool DeleteMonitorScheduledTask(int iIdn)
		{
			return Database.Execute_Param("DELETE FROM MP_MonitorTask WHERE MP_MonitorTask_Idn = ?",
				new string[] { "MP_MonitorTask_Idn" }, new object[] { iIdn });
		}
	}
}
