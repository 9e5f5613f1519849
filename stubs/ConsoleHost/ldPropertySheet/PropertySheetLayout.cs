/*
 * Stand-in for the management console's property-sheet loader (part of the console window, not of
 * this repository). A layout file lists the sheet's panels as <Panel Name="tree node"
 * Assembly="assembly" Type="class"/>; each is created, given the panel manager, and kept by tree
 * node name. The panel manager's OnLoad/OnOk/OnCancel(Hashtable) are found by name, as the console
 * does for its plug-ins. Without a layout file (or without panels) the panels are null.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Xml;
using CyviVia.ManagementSuite.PanelObjectInterface;

namespace CyviVia.ManagementSuite.ldPropertySheet
{
    internal static class PropertySheetLayout
    {
        /// <summary>The panels of the layout file, or null when the file is missing or lists none.</summary>
        public static Hashtable Load(string path, PanelManager manager)
        {
            string file = path == null ? null : path.Replace('\\', Path.DirectorySeparatorChar);
            if (file == null || !File.Exists(file))
                return null;
            Hashtable panels = new Hashtable();
            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            foreach (XmlElement e in doc.GetElementsByTagName("Panel"))
            {
                Type t = Assembly.Load(e.GetAttribute("Assembly")).GetType(e.GetAttribute("Type"), true);
                PanelObject panel = (PanelObject)Activator.CreateInstance(t);
                panel.PanelManager = manager;
                panel.TreeNodeName = e.GetAttribute("Name");
                panels[panel.TreeNodeName] = panel;
            }
            return panels.Count > 0 ? panels : null;
        }

        /// <summary>Calls the manager's method(Hashtable) of that name; false when it has none.</summary>
        public static bool Call(PanelManager manager, string method, Hashtable panels)
        {
            if (manager == null)
                return false;
            MethodInfo m = manager.GetType().GetMethod(method, new Type[] { typeof(Hashtable) });
            if (m == null)
                return false;
            return (bool)m.Invoke(manager, new object[] { panels });
        }
    }
}
