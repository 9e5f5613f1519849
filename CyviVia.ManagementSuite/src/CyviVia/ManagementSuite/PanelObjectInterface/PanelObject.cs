/*
 * One panel of a console property sheet: a control that shows and edits part of its panel
 * manager's data. OnOk moves the control's values into the data; false means they are not valid.
 */
using System.Windows.Forms;

namespace CyviVia.ManagementSuite.PanelObjectInterface
{
    public class PanelObject : UserControl
    {
        /// <summary>The manager whose data the panel edits; set by the sheet loader.</summary>
        public PanelManager PanelManager { get; set; }

        /// <summary>The name of the panel's node in the sheet's tree.</summary>
        public string TreeNodeName { get; set; }

        public virtual void ShowPanel()
        {
            Show();
        }

        public virtual bool OnOk()
        {
            return true;
        }

        public virtual void EnableControls()
        {
            foreach (Control c in Controls) c.Enabled = true;
        }

        public virtual void DisableControls()
        {
            foreach (Control c in Controls) c.Enabled = false;
        }
    }
}
