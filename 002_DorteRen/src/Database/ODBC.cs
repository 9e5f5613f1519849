/*
 * Lists ODBC data source names from the registry, first the current user's and then the machine's,
 * as one array.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace DorteRen.Database
{
	public class ODBC
	{
		private const string ODBCDSN = @"SOFTWARE\ODBC\ODBC.INI\ODBC Data Sources";

		public ODBC()
		{
		}

		public static string[] GetDSNs()
		{
			List<string> dsnList = new List<string>();
			AddDsnToList(Registry.CurrentUser, dsnList);
			AddDsnToList(Registry.LocalMachine, dsnList);
			return dsnList.ToArray();
		}

		/// <summary>
		/// A missing key adds nothing. Names defined in both hives appear twice, and the unnamed
		/// default value is skipped.
		/// </summary>
		private static void AddDsnToList(RegistryKey rootKey, List<string> dsnList)
		{
			using (RegistryKey dsnKey = rootKey.OpenSubKey(ODBCDSN))
			{
				if (dsnKey != null)
				{
					// Retrieve the data source names and write to a list.
					foreach (string value in dsnKey.GetValueNames())
					{
						if (!String.IsNullOrEmpty(value))
						{
							dsnList.Add(value);
						}
					}
				}
			}
		}
	}
}
