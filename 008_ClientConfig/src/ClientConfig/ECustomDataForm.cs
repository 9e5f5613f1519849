/*
 * Exports a custom data form file (.FRM) chosen by its display name. The constructor scans every
 * .FRM on the core's ldlogon share and reads the FormName entry of each file's [Form] section to
 * map display names to file names. It then points SourcePath at the matching file. On save, the
 * destination becomes the ldlogon folder under DB.SetupPath, and both the path and the extension
 * are checked before the base EBinaryFile save runs.
 */
using System;
using System.Collections;
using CyviVia.ManagementSuite.Data;
using CyviVia.ManagementSuite.Database;
using System.IO;

namespace ClientConfig
{
    public class ECustomDataForm : EBinaryFile
    {
        private const string FORMNAMETAG = "FormName=";

        public string Formname;

        public ECustomDataForm()
        {
        }

        public ECustomDataForm(string formname)
        {
            this.Formname = formname;
            // An unknown or empty form name yields an empty MyFilename, so corePath ends at the
            // ldlogon folder itself; File.Exists is false for a folder, the miss is logged and
            // SourcePath is left unset.
            this.MyFilename = GetFilename(formname);

            string corePath = string.Format(@"\\{0}\ldlogon\{1}", ((CyviVia.ManagementSuite.Database.Database)DBCache.GetFresh()).CoreName, this.MyFilename);
            if (File.Exists(corePath))
                this.SourcePath = corePath;
            else
                RollingLog.Log("ECustomDataForm: in constructor: {0} does not exist", corePath);
        }

        protected override void OnSaveToDB(bool failIfCoresDontMatch, DBLoadSaveLevel whatToSave)
        {
            string secureDirectoryName = Path.Combine(DB.SetupPath, "ldlogon");
            DestinationPath = string.Format("{0}\\{1}", secureDirectoryName, this.MyFilename);

            // This shouldn't be necessary but we are taking extra precautions when writing/updating files inside the ldlogon directory.
            var fileFullPath = Path.GetFullPath(DestinationPath);
            // GetFullPath resolves any .. segments in MyFilename first, so a name that climbs out
            // of ldlogon fails the prefix test and the save throws before anything is written.
            if ((!fileFullPath.StartsWith(secureDirectoryName, StringComparison.OrdinalIgnoreCase)) || (fileFullPath.IndexOfAny(Path.GetInvalidPathChars()) >= 0))
            {
                RollingLog.Log("ECustomDataForm: Destination path is invalid." + fileFullPath);
                throw new Exception("Destination path is invalid");
            }

            // Only names that end in .FRM, in any letter case, and contain no colon (which would
            // add a drive or stream qualifier) reach the base save.
            if ((!this.MyFilename.EndsWith(".FRM", StringComparison.OrdinalIgnoreCase)) || (this.MyFilename.Contains(":")))
            {
                RollingLog.Log("ECustomDataForm: File type is invalid." +fileFullPath);
                throw new Exception("File type is invalid");
            }

            RollingLog.Log("ECustomDataForm: Setting DestinationPath to " + fileFullPath);
            base.OnSaveToDB(failIfCoresDontMatch, whatToSave);
        }

        /// <summary>
        /// Maps each form's display name to its bare file name; when two files share a FormName,
        /// the first file listed by GetFiles keeps the key.
        /// </summary>
        public Hashtable GetAllCustomDataForms()
        {
            Hashtable customDataForms = new Hashtable();
            customDataForms.Clear();

            DirectoryInfo dir = new DirectoryInfo(string.Format(@"\\{0}\ldlogon", ((CyviVia.ManagementSuite.Database.Database)DBCache.GetFresh()).CoreName));
            FileInfo[] arrFiles = dir.GetFiles("*.FRM");

            foreach (FileInfo fi in arrFiles)
            {
                if (fi.Exists)
                {
                    using (StreamReader reader = new StreamReader(fi.FullName))
                    {
                        string currentLine = String.Empty;
                        string currentSection = String.Empty;
                        while ((currentLine = reader.ReadLine()) != null)
                        {
                            // A bracketed line changes the current section. Section names match
                            // trimmed and case-insensitively, but the brackets must be the first
                            // and last characters of the line.
                            if (currentLine.StartsWith("[") && currentLine.EndsWith("]"))
                            {
                                currentSection = currentLine;
                            }
                            if (currentSection.ToUpper().Trim() == "[FORM]")
                            {
                                // The FormName= tag is case-sensitive and must start the line;
                                // "FormName= Survey " yields the key "Survey", and the break stops
                                // reading that file after its first FormName.
                                if (currentLine.StartsWith(FORMNAMETAG))
                                {
                                    string key = currentLine.Substring(FORMNAMETAG.Length).Trim();
                                    if (!customDataForms.ContainsKey(key))
                                        customDataForms.Add(key, fi.Name);
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            return customDataForms;
        }

        private string GetFilename(string formname)
        {
            
            if (String.IsNullOrEmpty(formname))
                return String.Empty;

            Hashtable customDataForms = GetAllCustomDataForms();
            if (!customDataForms.ContainsKey(formname))
                return String.Empty;

            return customDataForms[formname].ToString();
        }
    }
}
