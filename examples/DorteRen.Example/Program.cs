using System;
using System.Collections.Generic;
using DorteRen.Database;
using DorteRen.Utility;
using SolneNix.QuabeRex;

namespace DorteRen.Example
{
	/// <summary>
	/// Runs one job of the library against the configured database (App.config "LDMS"):
	///   computers "&lt;where clause&gt;"   computer id and device name of the computers the clause names
	///   bu &lt;name&gt; &lt;new name&gt;          add a business unit, rename it
	///   query &lt;name&gt; &lt;sql&gt;            save a query, read back its SQL
	///   licence &lt;product&gt;              does a key exist for the product (ERP, DBDR, ...)
	///   mail &lt;to&gt;                      send a test mail with the MP_Configuration ERP_SMTP* settings
	///   find &lt;device name&gt;            the computer's id, or "not found"
	/// </summary>
	internal static class Program
	{
		private static int Main(string[] args)
		{
			if (args.Length < 2)
			{
				Console.Error.WriteLine("usage: DorteRen.Example computers|bu|query|licence|mail|find ARGS");
				return 2;
			}
			switch (args[0])
			{
				case "computers":
					ComputerList list = new SingleDatabase(LDMS.ConnectionString).GetComputerListWhere(new[] { "Computer.ID", "Computer.Device Name" }, args[1]);
					if (list != null)
						foreach (ComputerItem c in list.Items)
							Console.WriteLine(c.ID + "\t" + c.GetValue("Computer.Device Name"));
					return 0;
				case "bu":
					BUDatabase bu = new BUDatabase(LDMS.ConnectionString);
					int id = bu.AddBU(args[1], 0, 1, false);
					Console.WriteLine("added " + id);
					if (args.Length > 2)
						Console.WriteLine(bu.RenameBU(id, args[2]) ? "renamed to " + args[2] : "rename failed: " + bu.LastError);
					return id == QuabeRex.NOT_EXIST ? 1 : 0;
				case "query":
					SingleDatabase db = new SingleDatabase(LDMS.ConnectionString);
					db.AddQuery(true, 0, 0, args[1], "", args[2]);
					Console.WriteLine(db.GetQuerySQL(0, args[1]));
					return 0;
				case "licence":
					bool b = new SingleDatabase(LDMS.ConnectionString).DoesKeyExistForProduct(args[1]);
					Console.WriteLine(args[1] + (b ? " is licensed" : " is not licensed"));
					return 0;
				case "mail":
					MPEmail mail = new MPEmail(new SingleDatabase(LDMS.ConnectionString));
					mail.To = new List<string> { args[1] };
					mail.Subject = "Test mail";
					mail.Body = "A test mail from DorteRen.Example.";
					bool sent = mail.Send();
					Console.WriteLine(sent ? "sent" : "not sent");
					return sent ? 0 : 1;
				case "find":
					int idn = new SingleDatabase(LDMS.ConnectionString).GetComputerIdnByDeviceName(args[1]);
					Console.WriteLine(idn == QuabeRex.NOT_EXIST ? args[1] + " not found" : args[1] + " is computer " + idn);
					return idn == QuabeRex.NOT_EXIST ? 1 : 0;
			}
			Console.Error.WriteLine("unknown job " + args[0]);
			return 2;
		}
	}
}
