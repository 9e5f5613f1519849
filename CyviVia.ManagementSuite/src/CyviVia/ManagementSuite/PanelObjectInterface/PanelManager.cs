/*
 * The console's plug-in contract for property sheets: a panel manager owns the data the panels of
 * one sheet edit. Each manager declares its own OnLoad, OnOk, OnApply and OnCancel taking the
 * sheet's panels (a Hashtable); the sheet loader finds and calls them by name.
 */

namespace CyviVia.ManagementSuite.PanelObjectInterface
{
    public abstract class PanelManager
    {
        protected PanelManager()
        {
        }
    }
}
