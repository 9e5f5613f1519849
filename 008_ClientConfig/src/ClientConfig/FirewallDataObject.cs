using System;
using System.Xml;
using CyviVia.ManagementSuite;
using CyviVia.ManagementSuite.Data;
using CyviVia.ManagementSuite.Diagnostics;
using CyviVia.ManagementSuite.PatchBiz.AgentBehaviors;

namespace ClientConfig
{
	/// <summary>
	/// Used to manage the firewall configuration.
	/// Injects itself into the install config .ini file.
	/// Records it's setting into the client configuration DB.
	/// Writes the OEM MSI that is used to sense the client configuration.
	/// This IS NOT the Windows SDK implmentation of a firewall configuration, this is a CyviVia Firewall implementation
	/// </summary>
    public class FirewallDataObject : ScheduleDataObject
    {
        /// <summary>
        /// Used to disable/enable the firewall features in general.
        /// </summary>
        public bool EnableConfigureFirewall;

        /// <summary>
        /// The behavior that is to be applied to the firewall.
        /// </summary>
        private string _firewallBehavior;

        /// <summary>
        /// The behavior that is to be applied to the firewall.
        /// </summary>
        public string FirewallBehavior
        {
            get { return _firewallBehavior; }
            set { _firewallBehavior = value; }
        }

        public FirewallDataObject()
        {
            EnableConfigureFirewall = false;
            FirewallBehavior = "";
            tagName = "Firewall";
            IDAttributeName = "FirewallBehavior";
        }

        public void SetSettings(string file)
        {
            if (EnableConfigureFirewall)
            {
                INIParser pX = new INIParser(file, "Vulnerability Scanner Post Copy");

                pX.csDeletePrivateProfileString("EXEC01");
                pX.csWritePrivateProfileString("EXEC01", string.Format("%DEST%\\vulscan.exe, /changeSettingsNoReport /showui=false /firewallbehavior={0}, INSTALLONLY", FirewallBehavior));
            }
        }

        public override bool GetAgentSetting(out int behaviorType, out string behaviorUID)
        {
            //Set the behaviourtype for the data object
            behaviorType = 5;
            behaviorUID = FirewallBehavior;
            return EnableConfigureFirewall;
        }

        internal override void RemapGuids()
        {
            FirewallBehavior = GuidMapper.Lookup(null, FirewallBehavior);
            base.RemapGuids();
        }
       
        /// <summary>
        /// Initialize and append data to the xml document.
        /// </summary>
        /// <returns></returns>
        public override bool OnOk(XmlDocument settings)
        {
            bool bRetVal = false;

            if (InitXmlDoc(settings))
            {
                try
                {
                    AppendAttribute("EnableConfigureFirewall", EnableConfigureFirewall.ToString());
                    AppendAttribute("FirewallBehavior", FirewallBehavior);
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
            get { return WindowsFirewallType; }
        }
        public static Type WindowsFirewallType
        {
            get { return ExportableContainer.GetType("patchbiz", "CyviVia.ManagementSuite.PatchBiz.AgentBehaviors.FirewallBehavior"); }
        }
        
        public override bool OnLoad(XmlDocument settings)
        {
            bool retVal = false;
            try
            {
                XmlNodeList data = settings.GetElementsByTagName(tagName);
                foreach (XmlNode dataNode in data)
                {
                    XmlAttributeCollection attributes = dataNode.Attributes;
                    XmlNode attribute = attributes.GetNamedItem("EnableConfigureFirewall");
                    if (attribute != null)
                    {
                        EnableConfigureFirewall = attribute.Value.ToLower().Equals("true");
                    }


                    attribute = attributes.GetNamedItem("FirewallBehavior");
                    if (attribute != null)
                    {
                        FirewallBehavior = ConvertIDToGuid(attribute.Value);
                    }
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
                if (Pm.msiApi != null)
                {
                    if (EnableConfigureFirewall && FirewallBehavior.Length > 0)
                    {
                        // Add the registry key entries
                        Pm.msiApi.AddRegistryValue("SOFTWARE\\CyviVia\\ManagementSuite\\WinClient\\Vulscan", "FirewallBehavior", FirewallBehavior);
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
    }
}
