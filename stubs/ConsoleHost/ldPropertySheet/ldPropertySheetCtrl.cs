/*
 * Stand-in for the console's embedded property sheet: loads a layout's panels for a panel manager
 * and saves through the manager's OnOk, without showing anything.
 */
using System.Collections;
using CyviVia.ManagementSuite.PanelObjectInterface;

namespace CyviVia.ManagementSuite.ldPropertySheet
{
    public class ldPropertySheetCtrl
    {
        public PanelManager panelManager;

        /// <summary>The loaded panels by tree node name; null when the layout has none.</summary>
        public Hashtable Panels { get; private set; }

        public PanelObject SelectedPanel { get; private set; }

        public void LoadXMLFile(string path)
        {
            Panels = PropertySheetLayout.Load(path, panelManager);
        }

        public void SelectPanel(PanelObject panel)
        {
            SelectedPanel = panel;
        }

        public bool onOk()
        {
            return PropertySheetLayout.Call(panelManager, "OnOk", Panels);
        }
    }
}
