/*
 * Builds a Mac agent installer image by driving an external stamper program in three steps. It
 * extracts a copy of the template image under a temporary name, adds each queued file to it, then
 * finalizes it to the output path. Files are queued beforehand with addFile or addFiles. Every
 * argument is quoted so that paths with spaces or quotes reach the stamper intact, and a failed
 * step stops the steps after it.
 */
using System.Collections.Generic;
using System.Collections;
using System.Text;
using System.Diagnostics; // for access to trace object
using CyviVia.ManagementSuite.Data;
using CyviVia.ManagementSuite.Database;
using CyviVia.ManagementSuite.Diagnostics;
using RollingLog = CyviVia.ManagementSuite.Diagnostics.RollingLog;

namespace ClientConfig
{
    public class MacConfigurationCreator
    {
       
        private string sourceName;
        /// <summary>
        /// Maps each source path to its path inside the image; because it is keyed by source, the
        /// same local file cannot be queued twice.
        /// </summary>
        private Dictionary<string, string> fileList = new Dictionary<string, string>();
        
        /// <summary>
        /// Constructor 
        /// </summary>
        /// <param name="sourceDMGName"></param>
        public MacConfigurationCreator(string sourceDMGName)
        {
	        sourceName = sourceDMGName;
        }

        /// <summary>
        /// Adds a file to the list to be placed in the configuration DMG
        /// </summary>
        /// <param name="sourcePath"></param>
        /// <param name="destPath"></param>
        public void addFile(string sourcePath, string destPath)
        {
            // Dictionary.Add throws ArgumentException for a repeated source path and
            // ArgumentNullException for a null one.
            fileList.Add(sourcePath, destPath);
        }

        public void addFiles(ArrayList localNames, ArrayList dmgNames)
        {
            // Names are paired by index, so dmgNames must hold at least as many entries as
            // localNames; any extra entries are ignored.
            for (int fileIndex = 0; fileIndex < localNames.Count; fileIndex++)
            {
                addFile(localNames[fileIndex].ToString(), dmgNames[fileIndex].ToString());
            }
        }
        
        
        public bool writeConfiguration (string tempDMGName, string finalDMGName)
        {
            bool result = true;
            result = extractDMGFromTemplate(tempDMGName);
            if (result)
            {
                foreach (KeyValuePair<string, string> files in fileList)
                {
                    // The && short-circuits, so after the first failed add no further stamper
                    // calls run, although the loop still walks the remaining entries.
                    result = result && addPackageToFlatDMG (tempDMGName, files.Key, files.Value);
                }
            }

            if (result)
            {
                // Finalizing runs only when extraction and every add succeeded; the temporary
                // image is not removed here.
                result = finalizeDMG (tempDMGName, finalDMGName);
            }
            

            return result;
        }

        private bool extractDMGFromTemplate(string tempDMGName)
        {
            return callStamper ("extract " + QuoteArgument(sourceName) + " " + QuoteArgument(tempDMGName));
        }

        private bool addPackageToFlatDMG(string tempDMGName, string sourcePath, string destPath)
        {
            return callStamper ("add " + QuoteArgument(sourcePath) + " " + QuoteArgument(tempDMGName) + " " + QuoteArgument(destPath));
        }

        private bool finalizeDMG (string tempDMGName, string pathToFinalDMG)
        {
            return callStamper ("finalize " + QuoteArgument(tempDMGName) + " " + QuoteArgument(pathToFinalDMG));
        }

        /// <summary>
        /// Wraps a value in quotes so that it is passed to the stamper as a single argument.
        /// </summary>
        /// <param name="value">The argument value.</param>
        /// <returns>The quoted and escaped argument.</returns>
        private static string QuoteArgument(string value)
        {
            // A null value is passed as an empty quoted argument.
            if (value == null)
                value = string.Empty;

            StringBuilder quoted = new StringBuilder("\"");
            int backslashes = 0;
            // Backslashes are counted rather than copied, because their meaning depends on the
            // character that follows them.
            foreach (char c in value)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }
                if (c == '"')
                {
                    // Before a quote, each pending backslash is doubled and one more escapes the
                    // quote, so one backslash followed by a quote becomes three backslashes
                    // followed by the quote.
                    quoted.Append('\\', backslashes * 2 + 1);
                    quoted.Append('"');
                }
                else
                {
                    // Backslashes not followed by a quote are literal and are copied unchanged.
                    quoted.Append('\\', backslashes);
                    quoted.Append(c);
                }
                backslashes = 0;
            }
            // Trailing backslashes are doubled so they do not escape the closing quote; for
            // example, C:\dir\ becomes "C:\dir\\".
            quoted.Append('\\', backslashes * 2);
            quoted.Append('"');
            return quoted.ToString();
        }

        /// <summary>
        /// Calls the OSXAgentStamper.exe
        /// </summary>
        /// <param name="parameters">The console paramters for OSXAgentStamper.exe used to specify the command and the arguments</param>
        /// <returns>true if the process returned with no errors, false otherwise</returns>
        private bool callStamper (string parameters) {
            bool success = true;
            try
            {
                ProcessStartInfo psi = new ProcessStartInfo();
                psi.Arguments = parameters;
                psi.CreateNoWindow = true;
                psi.UseShellExecute = false;
                psi.RedirectStandardOutput = true;
                // The path is joined by plain concatenation, so LDMainPath needs a trailing
                // separator for the executable to be found.
                psi.FileName = DB.LDMainPath + "OSXAgentStamper.exe";
                using (Process p = Process.Start(psi))
                {
                    // Reading all output before WaitForExit keeps the child process from blocking
                    // on a full output pipe.
                    string strOutput = p.StandardOutput.ReadToEnd();
                    RollingLog.Log("Stdout {0}", strOutput);
                    p.WaitForExit();

                    // Only an exit code of zero counts as success.
                    success = p.ExitCode == 0;
                }
            }
            catch
            {
                // Any exception, such as the executable being absent, is logged with the arguments
                // and reported as failure.
                RollingLog.Log("Call to stamper failed {0}", parameters);
                success = false;
            }

                return success;
        }


        
    }
}
