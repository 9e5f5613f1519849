/*
 * Holds the BD antivirus settings of a client configuration: the BD and reboot behavior IDs, plus
 * whether and which setup files go into the package. OnLoad reads them from the settings XML and
 * OnOk writes them back as attributes, and both fill an empty RebootBehavior with a default first.
 * SetSettings rewrites the install INI, tagging setup file entries for exclusion and replacing the
 * post-copy commands built from the behaviors. BuildMsi adds or deletes one registry value based
 * on BDAVBehavior, which GetAgentSetting also reports.
 */
using System;
using System.Xml;
using Microsoft.Win32;
using CyviVia.ManagementSuite; 
using CyviVia.ManagementSuite.Data; 
using CyviVia.ManagementSuite.Database;
using CyviVia.ManagementSuite.SimpleMsi;
using CyviVia.ManagementSuite.StyledForm;
using System.Windows.Forms;
using CyviVia.ManagementSuite.Security;
using CyviVia.ManagementSuite.Diagnostics;
using CyviVia.ManagementSuite.Versioning;
namespace ClientConfig
{
    /// <summary>
    /// This the AV data object
    /// </summary>
    public class BDAntiVirusDataObject : ScheduleDataObject
    {
        #region properties
        /// <summary>
        /// Gets/Sets the configured BD behavior.
        /// </summary>
        public string BDAVBehavior { get; set; }

        /// <summary>
        /// Gets/Sets the configured Reboot behavior.
        /// </summary>
        public string RebootBehavior { get; set; }


        /// <summary>
        /// Gets/Sets whether or not the AV setup files are set to be included in the package.
        /// </summary>
        public bool IncludeSetupFiles { get; set; }

        /// <summary>
        /// Gets/Sets whether or not 32 bit only/64 Bit only/Both setup files are set to be included in the package.
        /// </summary>
        public string IncludePlatformOption { get; set; }

        #endregion

        #region public methods
        /// <summary>
        /// Starts with no behaviors chosen and with setup files for both platforms included, and
        /// turns on a one-hour random delay for the inherited scheduler item.
        /// </summary>
        public BDAntiVirusDataObject()
        {
            // Initialize the BD AntiVirus variables
            BDAVBehavior = "";
            RebootBehavior = "";
            IncludeSetupFiles = true;
            IncludePlatformOption = PlatformOption.IncludeBoth.ToString();
            // The XML tag name for this data
            tagName = "BDAntivirus";
            // The tag to match when reading the DB
            IDAttributeName = "BDAVBehavior";
            SchedulerItem.RandomDelayHours = 1;
            SchedulerItem.RandomDelayChecked = true;
        }

        /// <summary>
        /// Turning setup files off excludes every key. Otherwise a key prefixed (X32) is excluded
        /// only under the 64-bit-only option, and one prefixed (X64) only under the 32-bit-only
        /// option; the option match ignores case, and unprefixed keys stay in. Example: with
        /// Include32BitOnly, (X64)FILE1 gives true and (X32)FILE2 gives false.
        /// </summary>
        private bool ExcludeFromPackage(string key)
        {
            if(IncludeSetupFiles == false)
            {
                return true;
            }
            if((key.ToUpper().StartsWith("(X32)") && string.Compare(IncludePlatformOption, PlatformOption.Include64BitOnly.ToString(), true) == 0) ||
                (key.ToUpper().StartsWith("(X64)") && string.Compare(IncludePlatformOption, PlatformOption.Include32BitOnly.ToString(), true) == 0))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Edits the INI file in place. Each listed file key is read and written back with the
        /// exclude tag set to match ExcludeFromPackage, so repeated runs do not stack tags. EXEC01
        /// and EXEC02 in the post-copy section are then replaced.
        /// </summary>
        public void SetSettings(string iniFile)
        {
            INIParser pX = new INIParser(iniFile, "BD AntiVirus Files");
            string[] keys = new string[] { "(X64)FILE1", "(X32)FILE2", "FILE3", "(X32)FILE4", "(X32)FILE5", "(X64)FILE6", "(X64)FILE7" };

            foreach(string key in keys)
            {
                var val = pX.csGetPrivateProfileString(key);
                pX.csDeletePrivateProfileString(key);
                pX.csWritePrivateProfileString(key, ApplyExcludeTag(val, ExcludeFromPackage(key)));
            }

            pX = new INIParser(iniFile, "BD AntiVirus Post Copy");
            // GetBehaviorParam gives zero, one or two switches, each ending in a space, so the
            // command stays well formed when none are set.
            string installNewAV = "%DEST%\\vulscan.exe, /installnewav /noupdate /nosync " +
                GetBehaviorParam() + " /rebootaction=never /showui=false, INSTALLONLY";
            pX.csDeletePrivateProfileString("EXEC01");
            pX.csWritePrivateProfileString("EXEC01", installNewAV);

            pX.csDeletePrivateProfileString("EXEC02");
            pX.csWritePrivateProfileString("EXEC02", "%DEST%\\vulscan.exe, /sendActionHistoryStatus, INSTALLONLY");
        }
        /// <summary>
        /// Keeps at most one trailing ",EXCLUDE", matched case-sensitively. Example: "a.exe" with
        /// exclusion becomes "a.exe,EXCLUDE", and "a.exe,EXCLUDE" without exclusion returns to
        /// "a.exe". A value already in the wanted state comes back unchanged.
        /// </summary>
        private string ApplyExcludeTag(string itemValue, bool excludeFromPackage)
        {
            string val = itemValue;
            if(excludeFromPackage)
            {
                if(!val.EndsWith(",EXCLUDE")) val += ",EXCLUDE";
            }
            else
            {
                if(val.EndsWith(",EXCLUDE")) val = itemValue.Substring(0, itemValue.Length - ",EXCLUDE".Length);
            }
            return val;
        }
        /// <summary>
        /// Skips any behavior that is null, empty or "-1". Example: RebootBehavior "R" with
        /// BDAVBehavior "-1" gives "/ob:RebootBehavior=R ".
        /// </summary>
        private string GetBehaviorParam()
        {
            string behaviorparam = string.Empty;
            if (RebootBehavior != null && RebootBehavior.Length > 0 && RebootBehavior != "-1")
                behaviorparam = string.Format("/ob:RebootBehavior={0} ", RebootBehavior);

            if (BDAVBehavior != null && BDAVBehavior.Length > 0 && BDAVBehavior != "-1")
                behaviorparam += string.Format("/ob:AVNewBehavior={0} ", BDAVBehavior);
      
                 return behaviorparam;
        }

        /// <summary>
        /// Returns true only when a BD behavior ID is set.
        /// </summary>
        public override bool GetAgentSetting(out int behaviorType, out string behaviorUID)
        {
            //Set the behaviourtype for the data object
            behaviorType = 51;
            behaviorUID = BDAVBehavior;
            return behaviorUID.Length > 0;
        }

        /// <summary>
        /// Maps both behavior IDs before the base class remaps its own state.
        /// </summary>
        internal override void RemapGuids()
        {
            BDAVBehavior = GuidMapper.Lookup(null, BDAVBehavior);
            RebootBehavior = GuidMapper.Lookup(null, RebootBehavior);
            base.RemapGuids();
        }

        /// <summary>
        /// A value already set, "-1" included, is kept; only null or empty gets the default ID
        /// returned for 29.
        /// </summary>
        public void SetRebootBehavior()
        {
            if (string.IsNullOrEmpty(RebootBehavior))
            {
                RebootBehavior = EAgentBehavior.GetDefaultBehaviorID(29);
            }
        }

        /// <summary>
        /// Initialize and append data to the xml document.
        /// </summary>
        /// <returns></returns>
        public override bool OnOk(XmlDocument settings)
        {
            bool bRetVal = false;

            // Returns false without writing when InitXmlDoc fails; an exception while appending
            // also gives false.
            if (InitXmlDoc(settings))
            {
                try
                {
                    AppendAttribute("BDAVBehavior", BDAVBehavior);
                    SetRebootBehavior();
                    AppendAttribute("RebootBehavior", RebootBehavior);
                    AppendAttribute("IncludeSetupFiles", IncludeSetupFiles ? "true" : "false");
                    AppendAttribute("IncludePlatformOption", IncludePlatformOption);
                    FinalizeXmlDoc();
                    bRetVal = true;
                }
                catch (Exception)
                {
                    bRetVal = false;
                }
            }
            return bRetVal;
        }


        public override Type ExportableType
        {
            get { return ExportableContainer.GetType("AVBiz", "CyviVia.ManagementSuite.AVBiz.Behaviors.AVNewBehavior"); }
        }

        /// <summary>
        /// Reads every element named tagName, so the last one wins. Missing behavior or platform
        /// attributes keep their current values, but a missing IncludeSetupFiles resets it to true,
        /// and only the exact text "true" counts as true. An exception gives false and may leave
        /// the fields partly updated.
        /// </summary>
        public override bool OnLoad(XmlDocument settings)
        {
            bool retVal = false;
            try
            {
                XmlNodeList data = settings.GetElementsByTagName(tagName);
                foreach (XmlNode dataNode in data)
                {
                    XmlAttributeCollection attributes = dataNode.Attributes;
                    XmlNode attribute = attributes.GetNamedItem("BDAVBehavior");
                    if (attribute != null) BDAVBehavior = ConvertIDToGuid(attribute.Value);
                    attribute = attributes.GetNamedItem("RebootBehavior");
                    if (attribute != null) RebootBehavior = ConvertIDToGuid(attribute.Value);
                    SetRebootBehavior();
                    attribute = attributes.GetNamedItem("IncludeSetupFiles");
                    if(attribute != null) IncludeSetupFiles = attribute.Value.Equals("true");
                    else IncludeSetupFiles = true;
                    attribute = attributes.GetNamedItem("IncludePlatformOption");
                    if(attribute != null) IncludePlatformOption = attribute.Value;
                }
                retVal = true;
            }
            catch (Exception)
            {
                retVal = false;
            }
            return retVal;
        }


        

        /// <summary>
        /// Adds the AVNewBehavior value only when a BD behavior is set and the BD antivirus
        /// component is active, and deletes it in every other case. When msiApi is null, nothing is
        /// changed and the result is still true.
        /// </summary>
        public override bool BuildMsi()
        {
            bool retVal = false;
            try
            {
                if (Pm.msiApi != null)
                {
                    // Add the registry key entries
                    if (BDAVBehavior.Length > 0 && Pm.IsComponentActive(ComponentType.BDAntivirus))
                    {
                        Pm.msiApi.AddRegistryValue("SOFTWARE\\CyviVia\\ManagementSuite\\WinClient\\Vulscan\\OtherBehaviors", "AVNewBehavior", BDAVBehavior);
                    }
                    else
                    {
                        Pm.msiApi.DeleteRegistryValue("SOFTWARE\\CyviVia\\ManagementSuite\\WinClient\\Vulscan\\OtherBehaviors", "AVNewBehavior");
                    }
                }
                retVal = true;
            }
            catch
            {
                retVal = false;
            }
            return retVal;
        }
        


        #endregion
    }
}
