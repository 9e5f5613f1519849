using System;
using System.Linq;
using System.Threading;
using CyviVia.AgentPortal;

// Finds the running agent portal by its published URL and does a caller's part:
//   AgentPortal.Example.exe <action 0-4> <target> <command>... [--engine] [--repeat] [--cancel]
//   AgentPortal.Example.exe status <id>
// --repeat sends the same Request twice (the second only keeps the job alive);
// --cancel cancels the job after a second instead of waiting for its result.
class Program
{
	static int Main(string[] args)
	{
		string url = IAgentPortalBase.GetChannelURL();
		if (url == null)
		{
			Console.WriteLine("no published agent portal URL: is the service started?");
			return 1;
		}
		Console.WriteLine("agent portal at " + url);
		IAgentPortalBase portal = (IAgentPortalBase)Activator.GetObject(typeof(IAgentPortalBase), url);

		if (args.Length == 2 && args[0] == "status")
		{
			Console.WriteLine("status of " + args[1] + ": " + portal.GetStatus(args[1]));
			return 0;
		}
		if (args.Length < 3)
		{
			Console.WriteLine("usage: AgentPortal.Example.exe <action 0-4> <target> <command>... [--engine] [--repeat] [--cancel] | status <id>");
			return 2;
		}

		var action = (IAgentPortalBase.ActionEnum)int.Parse(args[0]);
		string target = args[1];
		string[] commands = args.Skip(2).Where(a => !a.StartsWith("--")).ToArray();
		bool engine = args.Contains("--engine");
		string id = "example-" + Guid.NewGuid().ToString("N");

		Console.WriteLine("Request " + id + " " + action + " " + target + ": " + portal.Request(id, action, target, commands, engine));
		if (args.Contains("--repeat"))
			Console.WriteLine("same Request again: " + portal.Request(id, action, target, commands, engine) + ", status " + portal.GetStatus(id));
		if (args.Contains("--cancel"))
		{
			Thread.Sleep(1000);
			Console.WriteLine("status " + portal.GetStatus(id) + ", CancelRequest: " + portal.CancelRequest(id));
			Console.WriteLine("status after cancel: " + portal.GetStatus(id));
			return 0;
		}

		IAgentPortalBase.StatusEnum status;
		while ((status = portal.GetStatus(id)) == IAgentPortalBase.StatusEnum.pending)
		{
			string[] partial = portal.GetStatusData(id);
			int lines = partial == null ? 0 : partial.Where(s => s != null).Sum(s => s.Split('\n').Length - 1);
			Console.WriteLine("pending, " + lines + " output lines so far");
			Thread.Sleep(500);
		}
		Console.WriteLine("status: " + status);
		string[] result = portal.GetResult(id);
		for (int i = 0; result != null && i < result.Length; i++)
			Console.WriteLine("[" + i + "] " + commands[i] + ":\n" + (result[i] ?? "(no answer)"));
		Console.WriteLine("status after GetResult: " + portal.GetStatus(id));
		return status == IAgentPortalBase.StatusEnum.success ? 0 : 1;
	}
}
