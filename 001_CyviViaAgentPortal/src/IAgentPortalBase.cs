using System;
using Microsoft.Win32;

namespace CyviVia.AgentPortal
{
	/// <summary>
	/// The remoting contract of the agent portal: callers hold a proxy of this type,
	/// the service serves IAgentPortal behind it. The service publishes its channel URL
	/// (its port is chosen at each start) in the registry, where callers read it back.
	/// </summary>
	public abstract class IAgentPortalBase : MarshalByRefObject
	{
		public enum ActionEnum
		{
			SnmpGet = 0,
			RunProgram = 1,
			ProviderGet = 2,
			SetDriveThreshold = 3,
			SetMemoryThreshold = 4
		}

		public enum StatusEnum
		{
			unknown,
			pending,
			success,
			failed
		}

		private const string RegistryKeyName = @"SOFTWARE\CyviVia\AgentPortal";
		private const string ChannelURLValue = "ChannelURL";

		/// <summary>SNMP community used for chassis (action 0) requests.</summary>
		public static string ChassisCommunityName = "public";

		public static void PublishChannelURL(string url)
		{
			using (RegistryKey key = Registry.LocalMachine.CreateSubKey(RegistryKeyName))
				key.SetValue(ChannelURLValue, url);
		}

		/// <summary>The URL the running service published, or null if none was.</summary>
		public static string GetChannelURL()
		{
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(RegistryKeyName))
				return key == null ? null : key.GetValue(ChannelURLValue) as string;
		}

		public abstract bool Request(string identifier, ActionEnum action, string target, string command, bool isEngineAgent);
		public abstract bool Request(string identifier, ActionEnum action, string target, string[] cmdArray, bool isEngineAgent);
		public abstract StatusEnum GetStatus(string identifier);
		public abstract string[] GetStatusData(string identifier);
		public abstract string[] GetResult(string identifier);
		public abstract bool CancelRequest(string identifier);
	}
}
