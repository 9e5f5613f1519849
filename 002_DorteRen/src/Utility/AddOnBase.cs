/*
 * Base of the add-on rules: the rule's settings are the XML kept in MP_AddOn_Config.Config
 * (root element with RuleName and Product as attributes or child elements). ExecuteNow runs
 * the rule on the chosen devices and reports each step to the log and the progress form;
 * rule types derive from it and override ExecuteNow with their action.
 */
using System;
using System.Xml;
using DorteRen.Database;
using DorteRen.WinConsole;

namespace DorteRen.Utility
{
    public class AddOnBase
    {
        public string RuleName { get; set; } = "";
        public LDPRODUCT Product { get; set; } = LDPRODUCT.INVENTORY;
        public LogFile Logfile { get; set; }
        public CachedMetaData Cache { get; set; }
        public bool AllTargets { get; set; }
        public bool Cancel { get; set; }

        public bool LoadConfig(string sXml)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(sXml);
                XmlElement root = doc.DocumentElement;
                string name = Read(root, "RuleName");
                if (name != null) RuleName = name;
                string prod = Read(root, "Product");
                if (!string.IsNullOrEmpty(prod))
                {
                    int i;
                    if (int.TryParse(prod, out i)) Product = (LDPRODUCT)i;
                    else Product = (LDPRODUCT)Enum.Parse(typeof(LDPRODUCT), prod, true);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        private static string Read(XmlElement root, string sName)
        {
            if (root.HasAttribute(sName)) return root.GetAttribute(sName);
            XmlNode n = root.SelectSingleNode(".//" + sName);
            return n == null ? null : n.InnerText;
        }

        public virtual void ExecuteNow(AddonDatabase db, ImmediateForm form, int[] iComputers)
        {
            int n = iComputers == null ? 0 : iComputers.Length;
            for (int i = 0; i < n && !Cancel; i++)
            {
                string msg = RuleName + ": " + (i + 1) + "/" + n + " (" + iComputers[i] + ")";
                if (form != null) form.SetText(msg);
                if (Logfile != null) Logfile.Write(LogFile.LOG_TYPE.BASE, msg);
            }
        }
    }
}
