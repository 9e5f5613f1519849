/*
 * Stand-in for the core's scheduler service, which pushes a started task to the agents on the
 * target machines. Here nothing is sent to other machines: each request is recorded (in memory for
 * the running program, and as a line in scheduler-started-tasks.log beside it) and nothing more.
 * Compiled as source into CyviVia.ManagementSuite.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace CyviVia.ManagementSuite.SoftwareDistribution.Business
{
    public static class SchedulerService
    {
        public class StartRequest
        {
            public string CoreName;
            public int TaskId;
            public int OwnerId;
            public DateTime Time;
        }

        private static readonly List<StartRequest> _started = new List<StartRequest>();

        public static IList<StartRequest> StartedTasks
        {
            get { lock (_started) return _started.ToArray(); }
        }

        public static void StartTask(string coreName, int taskId, int ownerId)
        {
            StartRequest r = new StartRequest { CoreName = coreName, TaskId = taskId, OwnerId = ownerId, Time = DateTime.Now };
            lock (_started)
            {
                _started.Add(r);
                try
                {
                    File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "scheduler-started-tasks.log"),
                        string.Format("{0:s} core={1} task={2} owner={3}{4}", r.Time, coreName, taskId, ownerId, Environment.NewLine));
                }
                catch (IOException) { }
            }
        }
    }
}
