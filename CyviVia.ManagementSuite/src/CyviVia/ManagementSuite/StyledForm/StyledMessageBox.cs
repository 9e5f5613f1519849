/*
 * The console's message box.
 */
using System.Windows.Forms;

namespace CyviVia.ManagementSuite.StyledForm
{
    public static class StyledMessageBox
    {
        /// <summary>
        /// Hands everything to the Windows Forms MessageBox and returns the button the user
        /// pressed.
        /// </summary>
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            return MessageBox.Show(text, caption, buttons, icon, defaultButton);
        }
    
        /// <summary>
        /// Makes the first button the default.
        /// </summary>
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return Show(text, caption, buttons, icon, MessageBoxDefaultButton.Button1);
        }

        /// <summary>
        /// The one argument is shown as the message text, not the caption; the caption stays empty,
        /// with only an OK button and no icon.
        /// </summary>
        public static DialogResult Show(string caption)
        {
            return Show(caption, "", MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1);
        }
    }
}
