/*
 * Holds the radius settings of a client configuration: a behavior value and a flag for removing an
 * older install. OnOk writes both as attributes of the tagName element, and OnLoad reads them
 * back. BuildMsi turns them into a numeric registry value and, when the flag is set, a step that
 * runs a program.
 */
using System;
using System.Xml;
using CyviVia.ManagementSuite;
using CyviVia.ManagementSuite.Diagnostics;
using CyviVia.ManagementSuite.Security;

namespace ClientConfig
{
	/// <summary>
	/// Summary description for RadiusDataObject.
	/// </summary>
    public class RadiusDataObject : ScheduleDataObject
    {
        private string _rsBehavior;
        private bool _removeOldRS;

        public string RSBehavior
        {
            get { return _rsBehavior; }
            set { _rsBehavior = value; }
        }

        public bool RemoveOldRS
        {
            get { return _removeOldRS; }
            set { _removeOldRS = value; }
        }
        /// <summary>
        /// Starts with no behavior and with removal off.
        /// </summary>
        public RadiusDataObject()
        {
            RSBehavior = "";
            tagName = "Radius";
            RemoveOldRS = false;
        }

        /// <summary>
        /// Initialize and append data to the xml document.
        /// </summary>
        /// <returns></returns>
        public override bool OnOk(XmlDocument settings)
        {
            bool bRetVal = false;

            // Returns false without writing when InitXmlDoc fails.
            if (InitXmlDoc(settings))
            {
                try
                {
                    AppendAttribute("RSBehavior", RSBehavior);
                    AppendAttribute("RemoveOldRS", RemoveOldRS ? "true" : "false");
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
        /// <summary>
        /// Reads every element named tagName, so the last one wins, and missing attributes keep
        /// their current values. RSBehavior is taken as the raw text, and RemoveOldRS is true only
        /// for the exact text "true".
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
                    XmlNode attribute = attributes.GetNamedItem("RSBehavior");
                    if (attribute != null)
                    {
                        RSBehavior = attribute.Value;
                    }
                    attribute = attributes.GetNamedItem("RemoveOldRS");
                    if (attribute != null) RemoveOldRS = attribute.Value.Equals("true");
                }

                retVal = true;
            }
            catch (Exception)
            {
                retVal = false;
            }
            return retVal;
        }

        public override bool BuildMsi()
        {
            bool retVal = false;
            try
            {
                // Add the registry
                if (RSBehavior.Length > 0)
                {
                    // RSBehavior must be integer text. For example, "3" stores the number 3, but
                    // any other text makes Convert.ToInt32 throw; the catch then returns false and
                    // the removal step is never added.
                    Pm.msiApi.AddRegistryValue("SOFTWARE\\CyviVia\\ManagementSuite\\WinClient\\Radius", "RSBehavior", Convert.ToInt32(RSBehavior));
                }

                string sMsiParam = "";
                if (_removeOldRS)
                {
                    sMsiParam = "" + "/showui=false /removeOldRS";
                    // Adds a step that runs the program from the [LDCLIENT] folder with the
                    // removal switches and waits for it to finish.
                    Pm.msiApi.RunApplication("[LDCLIENT]\\radiusserver.exe", sMsiParam, CyviVia.ManagementSuite.SimpleMsi.RunType.WAIT, true);
                }

                retVal = true;
            }
            catch
            {
                retVal = false;
            }
            return retVal;
        }
    }
}
