/*
 * Stands in for the management core's setup, which records the read-only reporting login of the
 * core database in the registry (Software\CyviVia\ManagementSuite\Core\Connections\Reporting:
 * User and the protected ConnectionString). The report screens read it through
 * QuabeRex.GetReadonlyConString. Mono keeps the registry in files.
 * Usage: mono CoreSetup.exe <user> <connection string>
 */
using System;
using CyviVia.ManagementSuite.Database;
using Microsoft.Win32;

static class CoreSetup
{
	static int Main(string[] args)
	{
		if (args.Length != 2)
		{
			Console.Error.WriteLine("usage: CoreSetup.exe <user> <connection string>");
			return 2;
		}
		string cs = args[1];
		Registry.SetValue(CyviViaConnection.ReportingKey, "User", args[0]);
		Registry.SetValue(CyviViaConnection.ReportingKey, "ConnectionString", SecureUtility.Protect(ref cs));
		return 0;
	}
}
