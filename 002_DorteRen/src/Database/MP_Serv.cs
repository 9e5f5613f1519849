/*
 * Reports and switches the core service mode. Below version Crux the flag is a DWORD named Disable
 * under the Core registry key. From Crux on it is the 'Intermediate File Extension' row of the
 * KeyValue table, read and written through SingleDatabase. IsMPCore only checks whether the MPCore
 * service key exists.
 */
using System;
using DorteRen.Utility;

namespace DorteRen.Database
{
	public class MP_Serv
	{
		/// <summary>
		/// constructor
		/// </summary>
		private MP_Serv() {}

		public static bool IsMPCore
		{
			get
			{
				return Registry.CheckIfKeyExists("HKEY_LOCAL_MACHINE",@"System\CurrentControlSet\Services\MPCore");
			}
		}

        public static bool Enable
        {
            get
            {
                // On the registry path, Enable reads true exactly when Disable holds 1, and the
                // setter writes 1 for true, so reads and writes agree.
                if (LDMS.Version < LDMS.LDMSVERSION.Crux)
                {
                    int x = Registry.GetDWORDValue("HKEY_LOCAL_MACHINE", @"Software\DorteRen\Core", "Disable");
                    if (x == 1) return true;
                    else return false;
                }
                else
                {
                    // On the database path, the text "MP" means false; any other value, or a
                    // failed query, means true.
                    SingleDatabase db = new SingleDatabase(LDMS.ConnectionString);
                    try
                    {
                        string stringValue = db.Get_SingleValue("SELECT StringValue FROM KeyValue WHERE KeyName = 'Intermediate File Extension'");
                        if (stringValue == "MP")
                            return false;
                    }
                    catch
                    {
                    }
                    return true;
                }
            }

            set
            {
                if (LDMS.Version < LDMS.LDMSVERSION.Crux)
                {
                    if (value) Registry.SetValue("HKEY_LOCAL_MACHINE", @"Software\DorteRen\Core", "Disable", 1);
                    else Registry.SetValue("HKEY_LOCAL_MACHINE", @"Software\DorteRen\Core", "Disable", 0);
                }
                else 
                {
                    // True stores "SCN" and false stores "MP". Turning the mode off also sets the
                    // 'Secure Transport' IntValue to 0.
                    string stringValue = "MP";
                    if (value)
                        stringValue = "SCN";
                    SingleDatabase db = new SingleDatabase(LDMS.ConnectionString);
                    db.Execute_Statement("UPDATE KeyValue SET StringValue = '" + stringValue + "' WHERE KeyName = 'Intermediate File Extension'");
                    if(!value)
                        db.Execute_Statement("UPDATE KeyValue SET IntValue = 0 WHERE KeyName = 'Secure Transport'");
                }
            }
        }
	}
}
