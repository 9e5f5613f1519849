/*
 * Extends the HPUX settings object with a write filter window for Linux thin clients: a start
 * time, an end time and a weekday bitmask. SetDefaultValues puts its defaults on top of the HPUX
 * ones. OnOk appends the install flags and the window values as attributes of one element in the
 * settings document, and OnLoad reads the same attributes back. No constructor is declared here,
 * so the element name is the one the HPUX constructor assigns.
 */
using System.Xml;
using System;

namespace ClientConfig
{
    /// <summary>
    ///	Class to hold Linux Embedded configuration settings data
    /// </summary>
    public class LinuxEmbeddedConfigurationSettingsDataObject : HPUXConfigurationSettingsDataObject
    {
        /// <summary>
        /// Backing fields for the write filter window. The base constructor fills them through
        /// SetDefaultValues before any constructor body here runs.
        /// </summary>
        private int _startTime;
        private int _endTime;
        private int _weekDaysEnabled;

        /// <summary>
        /// The time in 24 hour format that the Write Filter window can 
        /// begin and still perform the actions requested.
        /// </summary>
        public int StartTime
        {
            get { return _startTime; }
            set { _startTime = value; }
        }

        /// <summary>
        /// The time in 24 hour format that the Write Filter window can 
        /// end and still perform the actions requested.
        /// </summary>
        public int EndTime
        {
            get { return _endTime; }
            set { _endTime = value; }
        }

        /// <summary>
        ///  The days the window can start, 1-byte bitmask value. Each bit represents an enabled day. LSB is Sunday, MSB is Saturday.
        /// </summary>
        public int WeekDaysEnabled
        {
            get { return _weekDaysEnabled; }
            set { _weekDaysEnabled = value; }
        }

        /// <summary>
        /// This method will set the default values for all properties in
        /// this class.
        /// </summary>
        public override void SetDefaultValues()
        {
            // The HPUX defaults run first so the lines below override them; Is64bit ends up false
            // even though the HPUX step sets it true.
            base.SetDefaultValues();
            Is64bit = false;
            InstallSoftwareDistribution = false;
            // The start and end values are stored as given; nothing in this class checks them
            // against a range.
            StartTime = 4;
            EndTime = 255;
            // 127 is binary 1111111, so all seven day bits from Sunday (bit 0) to Saturday (bit 6)
            // are set and every day is enabled.
            WeekDaysEnabled = 127;
        }

        /// <summary>
        /// This method will add an attribute to the xml for each 
        /// Linux Embedded configuration setting.
        /// </summary>
        /// <param name="settings">An XmlDocument that will contain the
        ///  data (settings) to be added to the xml of the client configuration file we will write out.</param>
        /// <returns>Returns false if the initialization of the xml document had a problem
        /// or if there was an exception thrown, otherwise it returns true.</returns>
        public override bool OnOk(XmlDocument settings)
        {
            bool result = false;

            // If InitXmlDoc reports a problem, no attribute is appended and false is returned.
            if (InitXmlDoc(settings) == false)
                return false;

            try
            {
                // Booleans are written with bool.ToString, giving True or False, which OnLoad
                // compares against the exact text False.
                AppendAttribute("InstallVulscan", InstallVulscan.ToString());
                AppendAttribute("InstallMonitoring", InstallMonitoring.ToString());
                AppendAttribute("InstallSoftwareDistribution", InstallSoftwareDistribution.ToString());
                AppendAttribute("InstallRemoteControl", InstallRemoteControl.ToString());
                AppendAttribute("Is64Bit", Is64bit.ToString());
                // The window values are written as decimal integers, so StartTime 4 becomes the
                // text 4, which OnLoad parses back with Convert.ToInt32.
                AppendAttribute("WriteFilterWindowStartTime", StartTime.ToString());
                AppendAttribute("WriteFilterWindowEndTime", EndTime.ToString());
                AppendAttribute("WriteFilterWindowWeekDaysEnabled", WeekDaysEnabled.ToString());

                // This is called only after every attribute has been appended, and inside the try,
                // so a failure here also gives false.
                FinalizeXmlDoc();
                result = true;
            }
            catch (Exception)
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// This method will load the settings from the xml document.
        /// </summary>
        /// <param name="settings">Xml document containing the Linux Embedded cfg
        /// settings to be loaded.</param>
        /// <returns>Returns false if there was an exception thrown, otherwise it returns true.</returns>
        public override bool OnLoad(XmlDocument settings)
        {
            bool result = false;

            try
            {               
                // Every element with this tag is visited in document order, so when there are
                // several, the last one's values win. With none, the properties keep their current
                // values and the result is still true.
                XmlNodeList listColl = settings.GetElementsByTagName(tagName);
                foreach (XmlNode macPackage in listColl)
                {
                    XmlAttributeCollection MacAttributes = macPackage.Attributes;

                    XmlNode retNode = MacAttributes.GetNamedItem("InstallVulscan");
                    // A missing attribute leaves its property unchanged. Any text other than
                    // exactly False, including false in lower case, is read as true.
                    if (retNode != null)
                        InstallVulscan = !("False" == retNode.Value);
                    retNode = MacAttributes.GetNamedItem("InstallMonitoring");
                    if (retNode != null)
                        InstallMonitoring = !("False" == retNode.Value);
                    retNode = MacAttributes.GetNamedItem("InstallSoftwareDistribution");
                    if (retNode != null)
                        InstallSoftwareDistribution = !("False" == retNode.Value);
                    retNode = MacAttributes.GetNamedItem("InstallRemoteControl");
                    if (retNode != null)
                        InstallRemoteControl = !("False" == retNode.Value);
                    retNode = MacAttributes.GetNamedItem("Is64Bit");
                    if (retNode != null)
                        Is64bit = !("False" == retNode.Value);
                    // Convert.ToInt32 throws on non-numeric or empty text. The catch then returns
                    // false, but attributes read before that point have already been applied.
                    retNode = MacAttributes.GetNamedItem("WriteFilterWindowStartTime");
                    if (retNode != null)
                        StartTime = Convert.ToInt32(retNode.Value);
                    retNode = MacAttributes.GetNamedItem("WriteFilterWindowEndTime");
                    if (retNode != null)
                        EndTime = Convert.ToInt32(retNode.Value);
                    retNode = MacAttributes.GetNamedItem("WriteFilterWindowWeekDaysEnabled");
                    if (retNode != null)
                        WeekDaysEnabled = Convert.ToInt32(retNode.Value);
                }
                result = true;
            }
            catch (Exception)
            {
                result = false;
            }
            return result;
        }
    } //class LinuxEmbeddedConfigurationSettingsDataObject
} //namespace ClientConfig
