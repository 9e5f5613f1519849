/*
 * Stand-in for the console's property-sheet dialog: holds the panel manager and the layout's panels;
 * its OK button saves through the manager's OnOk. The dialog is never shown here.
 */
using System;
using System.Collections;
using CyviVia.ManagementSuite.PanelObjectInterface;

namespace CyviVia.ManagementSuite.ldPropertySheet
{
    public class ldPropertySheetDialog
    {
        public PanelManager panelManager;

        public Hashtable Panels { get; private set; }

        public PanelObject SelectedPanel { get; private set; }

        /// <summary>Path of the title image; only remembered.</summary>
        public string TitleImagePath { get; private set; }

        /// <summary>The result of the last OK.</summary>
        public bool Saved { get; private set; }

        public void SetSheetTitleImage(string path)
        {
            TitleImagePath = path;
        }

        public void LoadXMLFile(string path)
        {
            Panels = PropertySheetLayout.Load(path, panelManager);
        }

        public void SelectPanel(PanelObject panel)
        {
            SelectedPanel = panel;
        }

        public void okButton_Click(object sender, EventArgs e)
        {
            Saved = PropertySheetLayout.Call(panelManager, "OnOk", Panels);
        }
    }
}
