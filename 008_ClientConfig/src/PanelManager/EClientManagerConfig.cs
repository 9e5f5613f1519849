/*
 * Holds one desktop portal configuration and moves it between three forms: public fields that
 * callers edit, an XML string kept in ClientCfgXML, and a database row or a file on disk. Writing
 * goes fields, then CreateClientCfgXml, then ClientCfgXML, then SaveToDB or a file. Reading goes
 * the other way: a database row or a file fills ClientCfgXML, and ParseClientCfgXml sets the
 * fields and applet flags from it. ClientCfgXML matches the Xml* fields only after
 * CreateClientCfgXml runs, which is why Save and CreateXml call it first. The constructor fixes
 * the applet list at two entries, and loading only switches their visibility flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CyviVia.ManagementSuite.Data;
using System.Xml;
using System.IO;
using PanelManager.Properties;
using ClientConfig;

namespace PanelManager
{
    public class EClientManagerConfig : Exportable
    {
        /// <summary>
        /// Element names shared by CreateClientCfgXml and ParseClientCfgXml. Renaming one changes
        /// the file format, and XML written before the change will no longer be read back.
        /// </summary>
        private const string DESKTOP_CONTROLS = "DesktopControls";
        private const string APP_TITLE_NODE = "AppTitle";
        private const string CORP_MESSAGE = "CorpMessage";
        private const string LD_ICON_PATH = "LDIconPath";
        private const string CORP_LOGO_PATH = "CorpLogoPath";
        private const string ALLOW_TO_RESIZE = "AllowToResize";
        private const string ALLOW_TO_CLOSE = "AllowToClose";
        private const string SHOW_NAVIGATION = "ShowNavigation";
        /// <summary>
        /// Parsing compares these with ordinal string equality, so only the exact lowercase
        /// spellings count.
        /// </summary>
        private const string TRUE_STRING = "true";
        private const string FALSE_STRING = "false";
        private const string PRIMARY_NAV_ELEM = "PrimaryNavigationElement";
        private const string TEXT = "Text";

        [EColumn()]
        public string Description = string.Empty;

        /// <summary>
        /// Stored as 1 or 0 and read through the matching Is* property, whose getter treats only 1
        /// as true. A stored 2, for example, reads as false.
        /// </summary>
        [EColumn()]
        private int AddLinkToDesktop = 0;

        [EColumn()]
        private int AddLinkToStartMenu = 0;

        [EColumn()]
        private int AddLinkToLDProgramGroup = 0;

        [EColumn()]
        public string ClientCfgXML = string.Empty;

        /// <summary>
        /// These Xml* fields are written into ClientCfgXML by CreateClientCfgXml and read back from
        /// it by ParseClientCfgXml. An empty title, icon or logo path means the default is used.
        /// </summary>
        public string XmlTitle = string.Empty;
        public string XmlIconFilePath = string.Empty;
        public string XmlCorpLogoFilePath = string.Empty;

        public string XmlCorpMessage = string.Empty;
        public bool XmlAllowToSize = true;
        /// <summary>
        /// Holds the opposite of the AllowToClose element. true is written as "false", and "false"
        /// is read back as true.
        /// </summary>
        public bool XmlIsLockedDown = false;
        public bool XmlShowNavigationBar = true;

        /// <summary>
        /// Filled with exactly two applets by the constructor. List order sets the order of applet
        /// elements in the generated XML.
        /// </summary>
        private List<Applet> applets = new List<Applet>();

        /// <summary>
        /// Used both as applet Text values and as the names that SetAppletToShowInClientManager and
        /// IsAppletToShowInClientManager look up.
        /// </summary>
        public const String PORTAL_NAME = "internal.client.software_installer.name";
        public const String LAUNCHPAD_NAME = "internal.client.launchpad.name";

        /// <summary>
        /// A new instance starts unnamed with Notes set to "NonBase", so Save refuses it until Name
        /// is set. Both applets start hidden.
        /// </summary>
        public EClientManagerConfig()
        {
            Name = string.Empty;
            IsBase = false;
            CreateAllAppletList();
            MustSaveAtCore = true;
        }

        /// <summary>
        /// One navigation entry. Text is the key used for lookup and is also written to the XML.
        /// </summary>
        public class Applet
        {
            public string Text;
            public string ToolTip;
            public string ImagePath;
            public int ResourceIdIndex;
            public string ProgramFilePath;
            public bool ShowInClientManager;
            public ClientConfig.ComponentType componentType;

            public Applet()
            {
            }

            public Applet( string text, string toolTip, string imagePath,
                            int resourceIdIndex, string programFilePath, ClientConfig.ComponentType componentType )
            {
                this.Text = text;
                this.ToolTip = toolTip;
                this.ImagePath = imagePath;
                this.ResourceIdIndex = resourceIdIndex;
                this.ProgramFilePath = programFilePath;
                // New applets are hidden until SetAppletToShowInClientManager or ParseClientCfgXml
                // turns them on.
                this.ShowInClientManager = false;
                this.componentType = componentType;
            }
        }

        public override string TableName
        {
            get { return "CM_CONFIG"; }
        }

        /// <summary>
        /// Converts between bool and the 1/0 integer field. The other two link properties work the
        /// same way.
        /// </summary>
        public bool IsAddLinkToDesktop
        {
            get { return (AddLinkToDesktop == 1); }
            set { if (value == true) AddLinkToDesktop = 1; else AddLinkToDesktop = 0; }
        }

        public bool IsAddLinkToStartMenu
        {
            get { return (AddLinkToStartMenu == 1); }
            set { if (value == true) AddLinkToStartMenu = 1; else AddLinkToStartMenu = 0; }
        }

        public bool IsAddLinkToLDProgramGroup
        {
            get { return (AddLinkToLDProgramGroup == 1); }
            set { if (value == true) AddLinkToLDProgramGroup = 1; else AddLinkToLDProgramGroup = 0; }
        }

        // draw it from CM_CONFIG.NOTES
        public bool IsBase
        {
            // Only the exact value "Base" counts. "NonBase", null or any other Notes text reads as
            // false.
            get { return (Notes != null && Notes == "Base"); }
            set { if (true == value) {
                Notes = "Base";
            } else {
                Notes = "NonBase";
            } }
        }

        /// <summary>
        /// true when XmlTitle is empty. The title element is still written, just with no text.
        /// </summary>
        public bool XmlUseDefaultTitleText
        {
            get { return ( XmlTitle == string.Empty ); }
        }

        public bool XmlUseDefaultIcon
        {
            get { return ( XmlIconFilePath == string.Empty ); }
        }

        public bool XmlUseDefaultCorpLogo
        {
            get { return ( XmlCorpLogoFilePath == string.Empty ); }
        }

        /// <summary>
        /// Both applets use the same component type and differ in text keys, image, resource index
        /// and program file. Adding an applet here is the only way to add one, since parsing never
        /// creates applets.
        /// </summary>
        private void CreateAllAppletList()
        {
            Applet software = new Applet(LAUNCHPAD_NAME, "internal.client.launchpad.tooltip",
                                         @"res\applet01.bmp", 1, "policy.client.launchpad.exe", ClientConfig.ComponentType.SoftwareDistribution);
            Applet portal = new Applet(PORTAL_NAME, "internal.client.software_installer.tooltip",
                                        @"res\applet02.bmp", 2, "SoftwareInstaller.exe", ClientConfig.ComponentType.SoftwareDistribution);
            applets.Add(software);
            applets.Add(portal);
        }

        /// <summary>
        /// Linear search by Text with ordinal comparison. Returns the first match, or null when the
        /// name is unknown, and callers treat null as "ignore".
        /// </summary>
        private Applet LookUpAppletByName(string name)
        {
            foreach (Applet applet in applets)
            {
                if (applet.Text == name)
                {
                    return applet;
                }
            }

            return null;
        }

        /// <summary>
        /// Rebuilds ClientCfgXML entirely from the current fields, so any hand edits to
        /// ClientCfgXML are lost. Shape: ClientConfiguration with DesktopControls and Navigation,
        /// and Navigation holding one PrimaryNavigationElement with one applet element per shown
        /// applet.
        /// </summary>
        private void CreateClientCfgXml()
        {
            XmlDocument xmlDoc = new XmlDocument();
            XmlNode rootElem = xmlDoc.AppendChild(xmlDoc.CreateElement("ClientConfiguration"));

            XmlNode desktopControls = rootElem.AppendChild(xmlDoc.CreateElement(DESKTOP_CONTROLS));
            XmlNode navigationElem = rootElem.AppendChild(xmlDoc.CreateElement("Navigation"));

            XmlNode appTitleNode = desktopControls.AppendChild(xmlDoc.CreateElement(APP_TITLE_NODE));
            appTitleNode.InnerText = XmlTitle;

            XmlNode corpMessageNode = desktopControls.AppendChild(xmlDoc.CreateElement(CORP_MESSAGE));
            corpMessageNode.InnerText = XmlCorpMessage;

            XmlNode ldIconPathNode = desktopControls.AppendChild(xmlDoc.CreateElement(LD_ICON_PATH));
            // With a default icon, the element is still created but left without text.
            // ParseClientCfgXml then keeps XmlIconFilePath empty.
            if (!XmlUseDefaultIcon)
            {
                ldIconPathNode.InnerText = XmlIconFilePath;
            }

            XmlNode corpLogoPathNode = desktopControls.AppendChild(xmlDoc.CreateElement(CORP_LOGO_PATH));
            if (!XmlUseDefaultCorpLogo)
            {
                corpLogoPathNode.InnerText = XmlCorpLogoFilePath;
            }

            XmlNode allowToResizeNode = desktopControls.AppendChild(xmlDoc.CreateElement(ALLOW_TO_RESIZE));
            if (XmlAllowToSize) {
                allowToResizeNode.InnerText = TRUE_STRING;
            } else {
                allowToResizeNode.InnerText = FALSE_STRING;
            }

            XmlNode allowCloseNode = desktopControls.AppendChild(xmlDoc.CreateElement(ALLOW_TO_CLOSE));
            // Inverted mapping. For example, XmlIsLockedDown = true writes AllowToClose as
            // "false".
            if (!XmlIsLockedDown) {
                allowCloseNode.InnerText = TRUE_STRING;
            } else {
                allowCloseNode.InnerText = FALSE_STRING;
            }

            XmlNode showNavNode = desktopControls.AppendChild(xmlDoc.CreateElement(SHOW_NAVIGATION));
            if (XmlShowNavigationBar) {
                showNavNode.InnerText = TRUE_STRING;
            } else {
                showNavNode.InnerText = FALSE_STRING;
            }

            // Every shown applet is grouped under one primary navigation element carrying this
            // fixed name attribute.
            XmlAttribute attr = xmlDoc.CreateAttribute("name");
            attr.Value = "internal.category.software";

            XmlNode primaryNavNode = navigationElem.AppendChild(xmlDoc.CreateElement(PRIMARY_NAV_ELEM));
            primaryNavNode.Attributes.Append(attr);

            foreach (Applet applet in applets) {
                // Hidden applets are left out completely. On reload, absence is the only thing
                // that keeps an applet hidden.
                if (applet.ShowInClientManager) {
                    XmlNode appletNode = primaryNavNode.AppendChild(xmlDoc.CreateElement("applet"));

                    XmlNode textNode = appletNode.AppendChild(xmlDoc.CreateElement(TEXT));
                    textNode.InnerText = applet.Text;

                    XmlNode toolTipNode = appletNode.AppendChild(xmlDoc.CreateElement("Tooltip"));
                    toolTipNode.InnerText = applet.ToolTip;

                    XmlNode imagePathNode = appletNode.AppendChild(xmlDoc.CreateElement("ImagePath"));
                    imagePathNode.InnerText = applet.ImagePath;

                    XmlNode resourceIdIndextNode = appletNode.AppendChild(xmlDoc.CreateElement("ResourceIDIndex"));
                    // The resource index is written in decimal text, so the first applet gives
                    // "1".
                    resourceIdIndextNode.InnerText = applet.ResourceIdIndex.ToString();

                    XmlNode programFilePathNode = appletNode.AppendChild(xmlDoc.CreateElement("ProgramFilePath"));
                    programFilePathNode.InnerText = applet.ProgramFilePath;
                }
            }

            // format the xml string
            ClientCfgXML = FormatXml(xmlDoc).ToString();
        }

        /// <summary>
        /// Reads ClientCfgXML into the fields. Missing or empty elements leave the current value
        /// unchanged, which is the field default on a new instance. Malformed XML throws from
        /// LoadXml, and the field updates below never run.
        /// </summary>
        private void ParseClientCfgXml()
        {
            XmlDocument xmlDoc = new XmlDocument();
            // With no resolver, external DTDs or entities named in the string are not fetched
            // while loading.
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(ClientCfgXML);

            XmlNodeList desktopControls = xmlDoc.GetElementsByTagName(DESKTOP_CONTROLS);
            // GetElementsByTagName searches the whole document. The section is read only when
            // exactly one DesktopControls element exists, and is skipped entirely when there are
            // zero or several.
            if (desktopControls.Count == 1)
            {
                foreach (XmlNode node in desktopControls[0].ChildNodes)
                {
                    if (node.Name == APP_TITLE_NODE)
                    {
                        if (!string.IsNullOrEmpty(node.InnerText))
                        {
                            XmlTitle = node.InnerText;
                        }
                    }
                    else if (node.Name == CORP_MESSAGE)
                    {
                        if (!string.IsNullOrEmpty(node.InnerText))
                        {
                            XmlCorpMessage = node.InnerText;
                        }
                    }
                    else if (node.Name == LD_ICON_PATH)
                    {
                        if (!string.IsNullOrEmpty(node.InnerText))
                        {
                            XmlIconFilePath = node.InnerText;
                        }
                    }
                    else if (node.Name == CORP_LOGO_PATH)
                    {
                        if (!string.IsNullOrEmpty(node.InnerText))
                        {
                            XmlCorpLogoFilePath = node.InnerText;
                        }
                    }
                    else if (node.Name == ALLOW_TO_RESIZE)
                    {
                        // Only an exact "true" enables resizing. "True", "1" or empty text all set
                        // XmlAllowToSize to false.
                        if (TRUE_STRING == node.InnerText)
                        {
                            XmlAllowToSize = true;
                        }
                        else
                        {
                            XmlAllowToSize = false;
                        }
                    }
                    else if (node.Name == ALLOW_TO_CLOSE)
                    {
                        // Only an exact "false" locks the window. Empty or any other text leaves
                        // it closable.
                        if (FALSE_STRING == node.InnerText)
                        {
                            XmlIsLockedDown = true;
                        }
                        else
                        {
                            XmlIsLockedDown = false;
                        }
                    }
                    else if (node.Name == SHOW_NAVIGATION)
                    {
                        if (TRUE_STRING == node.InnerText)
                        {
                            XmlShowNavigationBar = true;
                        }
                        else
                        {
                            XmlShowNavigationBar = false;
                        }
                    }
                }
            }

            XmlNodeList primaryNav = xmlDoc.GetElementsByTagName(PRIMARY_NAV_ELEM);
            // Each child of the single PrimaryNavigationElement is taken as an applet. Its first
            // Text child gives the name, and children without one are skipped.
            if (primaryNav.Count == 1)
            {
                foreach (XmlNode node in primaryNav[0].ChildNodes)
                {
                    // each node is an individual applet, indicated by <applet> </applet>
                    // 1. extract all child nodes
                    // 2. look for what is in the Text node
                    XmlNodeList nodes = node.ChildNodes;
                    String appletName = null;
                    foreach (XmlNode subNode in nodes)
                    {
                        if (subNode.Name == TEXT)
                        {
                            appletName = subNode.InnerText;
                            break;
                        }
                    }

                    if (appletName != null)
                    {
                        // Only sets flags to true. Applets absent from the XML keep whatever flag
                        // they already had, and names that match no known applet are ignored.
                        SetAppletToShowInClientManager(appletName, true);
                    }
                }
            }
        }

        /// <summary>
        /// Serializes the document with indentation into a StringBuilder. Closing the writer
        /// flushes everything into sb before it is returned.
        /// </summary>
        private StringBuilder FormatXml(XmlDocument xmlDoc)
        {
            StringBuilder sb = new StringBuilder();
            StringWriter sw = new StringWriter(sb);
            XmlTextWriter xtw = new XmlTextWriter(sw);
            xtw.Formatting = Formatting.Indented;

            xmlDoc.WriteTo(xtw);
            xtw.Flush();
            xtw.Close();

            return sb;
        }

        /// <summary>
        /// Silently does nothing when the name matches no applet.
        /// </summary>
        public void SetAppletToShowInClientManager( string name, bool toShow )
        {
            Applet applet = LookUpAppletByName(name);
            if (applet != null)
            {
                applet.ShowInClientManager = toShow;
            }
        }

        /// <summary>
        /// Returns false both for a hidden applet and for an unknown name.
        /// </summary>
        public bool IsAppletToShowInClientManager(string name)
        {
            Applet applet = LookUpAppletByName(name);
            if (applet != null)
            {
                return applet.ShowInClientManager;
            }
            return false;
        }

        /// <summary>
        /// Returns a new list of the Text keys in list order, so changing it does not affect the
        /// applets.
        /// </summary>
        public List<string> FetchAppletNames()
        {
            List<string> names = new List<string>();
            foreach (Applet applet in applets)
            {
                names.Add(applet.Text);
            }

            return names;
        }

        /// <summary>
        /// Returns the live list, not a copy. Edits to its applets change this configuration
        /// directly.
        /// </summary>
        public List<Applet> GetApplets()
        {
            return applets;
        }

        /// <summary>
        /// Returns false without touching the database when Name is null or empty. Otherwise it
        /// regenerates ClientCfgXML so the stored row matches the current fields, then saves.
        /// </summary>
        public bool Save()
        {
            if (string.IsNullOrEmpty(Name))
            {
                return false;
            }

            CreateClientCfgXml();

            SaveToDB();

            return true;
        }

        public List<string> FetchConfigNames()
        {
            List<string> names = new List<string>();

            // Only names are collected here, so basic info is enough to enumerate.
            List<Exportable> configs = EnumerateInDB(DBLoadSaveLevel.BasicInfoOnly);

            foreach (Exportable config in configs)
            {
                names.Add(config.Name);
            }

            return names;
        }

        /// <summary>
        /// Returns the first row whose Name column equals name, or null when none exists. The
        /// result has already been parsed, so its Xml* fields and applet flags are filled.
        /// </summary>
        public static EClientManagerConfig FetchClientManagerConfigByName(string name)
        {
            List<Exportable> configs;
            configs = Exportable.LoadFromDBByColumn( typeof(EClientManagerConfig), "Name", name );

            EClientManagerConfig managerConfig = null;
            if (configs != null && configs.Count > 0)
            {
                managerConfig = (EClientManagerConfig) configs[0];
                managerConfig.ParseClientCfgXml();
            }

            return managerConfig;
        }

        public void DeleteConfig()
        {
            DeleteFromDB();
        }

        /// <summary>
        /// Copies field by field into a fresh instance and saves it under newName. Returns false
        /// when origName is not found or newName is empty. Notes is not copied, so the copy reads
        /// as non-base.
        /// </summary>
        public static bool CopyConfig( string origName, string newName )
        {
            EClientManagerConfig config = FetchClientManagerConfigByName(origName);
            if (null != config)
            {
                EClientManagerConfig copy = new EClientManagerConfig();

                copy.Name = newName;
                copy.Description = config.Description;
                copy.AddLinkToDesktop = config.AddLinkToDesktop;
                copy.AddLinkToStartMenu = config.AddLinkToStartMenu;
                copy.AddLinkToLDProgramGroup = config.AddLinkToLDProgramGroup;

                copy.XmlTitle = config.XmlTitle;
                copy.XmlIconFilePath = config.XmlIconFilePath;
                copy.XmlCorpLogoFilePath = config.XmlCorpLogoFilePath;
                copy.XmlCorpMessage = config.XmlCorpMessage;
                // Assigns the same list object, so the copy and the loaded source share applet
                // instances.
                copy.applets = config.applets;
                copy.XmlAllowToSize = config.XmlAllowToSize;
                copy.XmlIsLockedDown = config.XmlIsLockedDown;
                copy.XmlShowNavigationBar = config.XmlShowNavigationBar;

                // Save rebuilds ClientCfgXML from the copied fields, so the copy's XML comes from
                // them rather than from the source's stored string.
                return copy.Save();
            }

            return false;
        }
        
        /// <summary>
        /// Create the XML Configuration on disk
        /// </summary>
        /// <param name="destDir">directory in which to create the xml file</param>
        /// <param name="fileName">name of the xml file</param>
        /// <returns>false - couldn't create the client configuration xml file</returns>
        public bool CreateXml(string destDir, string fileName)
        {
            // Builds the XML first so the file reflects the current fields. Any file already at
            // the path is deleted and replaced. I/O errors are not caught and reach the caller.
            bool success = true;
            this.CreateClientCfgXml();

            // The directory and file name are joined with the platform separator, so destDir
            // should not end with one. For example, "C:\out" and "cfg.xml" give "C:\out\cfg.xml".
            String fileFullPath = destDir + Path.DirectorySeparatorChar + fileName;

            if (File.Exists(fileFullPath))
                File.Delete(fileFullPath);

            // Write out the xml string
            using (StreamWriter xmlFile = File.CreateText(fileFullPath))
            {
                xmlFile.Write(this.ClientCfgXML);
            }

            return success;
        }
        /// <summary>
        /// config is always replaced with a new instance, even when loading fails, so the caller's
        /// earlier object is dropped. Any exception, whether from file access or from XML parsing,
        /// is caught and turned into a false return.
        /// </summary>
        public static bool LoadXml(string destDir, string fileName, ref EClientManagerConfig config)
        {
            bool success = true;
            config = new EClientManagerConfig();
            try
            {
                String fileFullPath = destDir + Path.DirectorySeparatorChar + fileName;

                // Read the config in as xml
                using (StreamReader sr = File.OpenText(fileFullPath))
                {
                    config.ClientCfgXML = sr.ReadToEnd();
                }

                // Parse the xml string
                config.ParseClientCfgXml();
            }
            catch (Exception)
            {
                success = false;
            }

            return success;
        }
    }
}
