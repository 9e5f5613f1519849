/*
 * Reads what the core server publishes in its LDLOGON share: application repair lists (.ARL),
 * custom data forms (.FRM) and trusted certificates (.0). Each public method gets the core name
 * from csGetCoreserverName and lists matching files through SearchSpecicalFiles. The form and
 * certificate methods then read INI values through INIParser. The list methods fill a collection
 * passed in by the caller and return its count, while GetCustomDataFileName returns one file name.
 * Before a certificate is listed, its hash is checked against a key file in the local keys folder.
 */
using System;
using System.Collections;
using System.IO;
using System.ServiceProcess;
using System.Text;
using System.Net.NetworkInformation;
using System.Security.AccessControl;
using System.Runtime.InteropServices;
using CyviVia.ManagementSuite.Data;
using CyviVia.ManagementSuite.Database;
using CyviVia.ManagementSuite.KeyValue;

namespace ClientConfig
{
    /// <summary>
    /// Gets information about the core server
    /// </summary>
    public class GetCoreInfo
    {
        public GetCoreInfo()
        {
            
        }

        /// <summary>
        /// Any exception from TaskApi is swallowed and an empty name is returned; callers then
        /// build a share path with no server name, and a failed listing comes back as null.
        /// </summary>
        public static string csGetCoreserverName()
        {
	        
	        try
	        {

                string strCoreName = "";

                TaskApi taskapi = new TaskApi();
                
                taskapi.GetCoreServerName(out strCoreName);

                return strCoreName;
	        }
	        catch
	        {
		        return "";
	        }
        }

       
        /// <summary>
        /// Get available applications for application repair
        /// </summary>
        /// <param name="applicationRepairList">list of available applications</param>
        /// <returns>the numbers of availabe applications</returns>
        public int GetApplicationRepairList(ArrayList applicationRepairList)
        {
            if ( applicationRepairList == null )
                applicationRepairList = new ArrayList();

            // Clear runs first, so the results replace the collection's earlier contents instead
            // of adding to them.
            applicationRepairList.Clear();

            string coreName = csGetCoreserverName();
            string path = string.Format(@"\\{0}\LDLOGON", coreName);
            string toBeFoundFiles = "*.ARL";

            string[] listTheFiles = SearchSpecicalFiles( path, toBeFoundFiles );
            if ( listTheFiles == null )
                return 0;

            for ( int i = 0; i < listTheFiles.Length; i++)
            {
                // NAME is the file name with its folder and last extension removed, and KEY is
                // that name plus ".ARL"; "\\core\LDLOGON\Office.arl" becomes NAME "Office" and KEY
                // "Office.ARL".
                CheckedListBoxItem newitem = new CheckedListBoxItem(StripPathAndExtention(listTheFiles[i]), 
                    StripPathAndExtention(listTheFiles[i]) + ".ARL" );
                // Contains uses CheckedListBoxItem.Equals, which compares KEY case-insensitively,
                // so files whose names differ only in case produce one entry.
                if ( applicationRepairList.Contains(newitem))
                    continue;

                applicationRepairList.Add( newitem );
            }

            return applicationRepairList.Count;
        }

        /// <summary>
        /// Get available custom data forms
        /// </summary>
        /// <param name="customDataFormAvailable">list of available custom data forms</param>
        /// <returns>the numbers of availabe custom data forms</returns>
        public int GetCustomDataFormAvailable(Hashtable customDataFormAvailable)
        {
            if (customDataFormAvailable == null)
                customDataFormAvailable = new Hashtable();

            customDataFormAvailable.Clear();

            string coreName = csGetCoreserverName();
            string path = string.Format(@"\\{0}\LDLOGON", coreName);
            string toBeFoundFiles = "*.FRM";

            string[] listTheFiles = SearchSpecicalFiles(path, toBeFoundFiles);
            if (listTheFiles == null)
                return 0;

            INIParser iniparser = new INIParser();
            for (int i = 0; i < listTheFiles.Length; i++)
            {
                iniparser.INIFileName = listTheFiles[i];
                iniparser.SectionName = "Form";

                // Read through the Unicode import, unlike the certificate KEY below. The value is
                // stored against the full path, unlike ECustomDataForm, which keeps only the file
                // name.
                string key = iniparser.csGetPrivateProfileStringW("FormName");

                // When several files share a FormName, the first file listed keeps the entry.
                if (customDataFormAvailable.Contains(key))
                    continue;

                customDataFormAvailable.Add(key, listTheFiles[i]);
            }

            return customDataFormAvailable.Count;
        }

        /// <summary>
        /// Get the file name of the custom data form by the form display name
        /// </summary>
        /// <param name="formDisplayName">the custom data form display name</param>
        /// <returns>the custom data form file name</returns>
        public string GetCustomDataFileName(string formDisplayName)
        {
            // A null or empty name, a failed listing and no match all return null rather than an
            // empty string.
            if (formDisplayName == null || formDisplayName.Length < 1)
                return null;

            string coreName = csGetCoreserverName();
            string path = string.Format(@"\\{0}\LDLOGON", coreName);
            string toBeFoundFiles = "*.FRM";

            string[] listTheFiles = SearchSpecicalFiles(path, toBeFoundFiles);
            if (listTheFiles == null)
                return null;

            INIParser iniparser = new INIParser();
            
            for (int i=0; i< listTheFiles.Length; i++)
            {
                iniparser.INIFileName = listTheFiles[i];
                iniparser.SectionName = "Form";

                string key = iniparser.csGetPrivateProfileStringW("FormName");

                // Exact, case-sensitive comparison; the first matching file in listing order wins
                // and is returned without its folder.
                if (formDisplayName.Equals(key))
                    return StripPath(listTheFiles[i]);
            }

            return null;
        }

        /// <summary>
        /// Get the trusted certificates available on the core
        /// </summary>
        /// <param name="listCertificates">list of trusted certificates</param>
        /// <returns>the numbers of trusted certificates</returns>
        public int GetTrustedCertificateList(ArrayList listCertificates)
        {
            try
            {
                if (listCertificates == null)
                    listCertificates = new ArrayList();

                listCertificates.Clear();

                string coreName = csGetCoreserverName();
                string path = string.Format(@"\\{0}\LDLOGON", coreName);
                string toBeFoundFiles = "*.0";

                string[] listTheFiles = SearchSpecicalFiles(path, toBeFoundFiles);
                if (listTheFiles == null)
                {
                    RollingLog.Log("Did not find any .0 files");
                    return 0;
                }

                for (int i = 0; i < listTheFiles.Length; i++)
                {
                    INIParser iniparser = new INIParser();
                    iniparser.INIFileName = listTheFiles[i];
                    iniparser.SectionName = "LDMS";

                    // Each .0 file names its certificate in the KEY entry of its [LDMS] section; a
                    // file without that entry is skipped with a log line.
                    string strKey = iniparser.csGetPrivateProfileString("KEY");
                    if (strKey == "")
                    {
                        RollingLog.Log("Could not find the KEY value in " + listTheFiles[i]);
                        continue;
                    }

                    // NAME shows the KEY value while KEY holds the bare file name, so duplicates
                    // are found by file name, ignoring case, and the file name is what
                    // ValidateCertificate receives.
                    CheckedListBoxItem newitem = new CheckedListBoxItem(strKey,
                        StripPath(listTheFiles[i]));
                    if (listCertificates.Contains(newitem))
                    {
                        RollingLog.Log("Certificate already in the list");
                        continue;
                    }

                    // Validate
                    if (ValidateCertificate(newitem.KEY) == false)
                    {
                        RollingLog.Log("Could not validate file " + listTheFiles[i]);
                        continue;
                    }

                    listCertificates.Add(newitem);
                }
            }
            catch (Exception e)
            {
                // An exception ends the scan but keeps the items already added, and the returned
                // count covers only those.
                RollingLog.Log("Got exception getting trusted certificate list: " + e.Message);
            }

            return listCertificates.Count;
        }

        [DllImport("kernel32.dll")]
        private static extern bool GetPrivateProfileString(string lpApplicationName, string lpKeyName,
            System.Text.StringBuilder lpDefault, System.Text.StringBuilder lpReturnedString, int nSize,
            string lpFileName);

        /// <summary>
        /// Past the keys-folder and core checks, passes only when the keys folder holds a copy of
        /// the given .0 file, the .crt named by its Key value exists, and the Hash in the matching
        /// .key file equals the Hash in the .0 copy. Example: with Key=corekey, it checks for
        /// keys\corekey.crt and compares against the Hash in keys\corekey.key.
        /// </summary>
        private bool ValidateCertificate(string coreCert)
        {
            try
            {
                // Make the path to where we'd look for key and hash
                string path = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                path += "\\CyviVia\\Shared Files\\keys";

                // If the directory does not exist, we should just return we passed
                if (!Directory.Exists(path))
                {
                    RollingLog.Log("Directory does not exist, so we will not validate the certificate: " + path);
                    return true;
                }

                if (!DBCache.db.IsCore)
                {
                    RollingLog.Log("Registry information indicated we are not the core, so we will not validate certificate");
                        return true;
                }

                path += "\\";

                // Make a path to the file we need to open, and make sure it exists
                string oneFile = path + coreCert;
                if (!System.IO.File.Exists(oneFile))
                {
                    return false;
                }
                // Capacity 200 is passed as the buffer size, so a Key or Hash value longer than
                // 199 characters comes back cut short; each read reuses the builder and overwrites
                // its contents.
                System.Text.StringBuilder sb = new System.Text.StringBuilder(200);
                string keyFromcore;
                string hashFromcore;
                string hashLocal;
                string keyLocalCert;
                string keyLocalKey;
                // Get the key, make a path to that name, and make sure exists
                if (GetPrivateProfileString("LDMS", "Key", null, sb, sb.Capacity, oneFile) && sb.Length != 0)
                {
                    keyFromcore = sb.ToString();
                }
                else
                {
                    return false;
                }

                // Get the hash, make a path to that name, make sure exists
                if (GetPrivateProfileString("LDMS", "Hash", null, sb, sb.Capacity, oneFile) && sb.Length != 0)
                {
                    hashFromcore = sb.ToString();
                }
                else
                {
                    return false;
                }

                keyLocalCert = path + keyFromcore + ".crt";
                keyLocalKey = path + keyFromcore + ".key";

                if (!System.IO.File.Exists(keyLocalCert))
                {
                    return false;
                }

                // The comparison hash is read from the .key file, not from the .crt, whose
                // existence is only checked above.
                if (GetPrivateProfileString("LDMS", "Hash", null, sb, sb.Capacity, keyLocalKey) && sb.Length != 0)
                {
                    hashLocal = sb.ToString();
                }
                else
                {
                    return false;
                }

                // string.Compare here is case-sensitive, so hashes that differ only in letter case
                // fail.
                return string.Compare(hashFromcore, hashLocal) == 0;
            }
            catch
            {
            }

            // We shouldn't get here if everything is right, so fail if we get here
            return false;
        }

      
        /// <summary>
        /// Keeps the text after the last backslash: "\\core\LDLOGON\a.FRM" gives "a.FRM", and a
        /// path with no backslash comes back whole.
        /// </summary>
        private string StripPath(string fullpathname)
        {
            if (fullpathname.Length == 0)
                return fullpathname;

            string[] names = fullpathname.Split(new char[] {'\\'});
            return names[ names.Length-1 ];
        }

        /// <summary>
        /// For a file name with one dot, returns the part before it, so "Office.arl" gives
        /// "Office"; a name with no dot is returned unchanged.
        /// </summary>
        private string StripPathAndExtention(string fullpathname)
        {
            if (fullpathname.Length == 0)
                return fullpathname;

            string[] names = fullpathname.Split(new char[] {'\\'});
            string filenameAndExtention = names[ names.Length-1 ];

            names = filenameAndExtention.Split(new char[] {'.'});
            if (names.Length >= 2)
                return names[ names.Length-2 ];
            else
                return filenameAndExtention;
        }

        
        /// <summary>
        /// Returns null on any exception, such as an unreachable share or a missing folder, and
        /// every caller treats null as no files found. The off-Windows rewrite to backslashes
        /// matters because StripPath and StripPathAndExtention split only on backslashes.
        /// </summary>
        private static string[] SearchSpecicalFiles( string path, string condition )
        {
            try
            {
                // Off Windows the core's LDLOGON share is its own ldlogon folder; names keep the share's backslashes.
                if (path.StartsWith(@"\\") && Path.DirectorySeparatorChar == '/') return Array.ConvertAll(Directory.GetFiles(DB.LDLogonPath, condition), f => f.Replace('/', '\\'));
                return Directory.GetFiles(path, condition);
            }
            catch
            {
                return null;
            }
        }
    }
}
