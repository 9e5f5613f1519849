/*
 * A TreeView with Explorer-style expand glyphs: once the window handle exists, it applies the
 * "explorer" theme through uxtheme's SetWindowTheme and sets a 10-pixel indent. The designer code
 * turns off connecting lines.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace DorteRen.Utility
{
    public class ArrowTreeView : TreeView
    {
        [DllImport("uxtheme.dll", CharSet = CharSet.Unicode)]
        private static extern int SetWindowTheme(IntPtr hWnd, string pszSubAppName, string pszSubIdList);

        /// <summary>
        /// The theme call needs a valid Handle, so it runs after base.CreateHandle. It runs again
        /// whenever the handle is recreated, which keeps the theme and indent in place.
        /// </summary>
        protected override void CreateHandle()
        {
            base.CreateHandle();
            SetWindowTheme(Handle, "explorer", null);
            Indent = 10;
        }
        private System.ComponentModel.IContainer components = null;

		public ArrowTreeView()
		{
			InitializeComponent();
		}
		
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		
		#region Component Designer generated code
		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// ArrowTreeView
			// 
			this.LineColor = System.Drawing.Color.Black;
			this.ShowLines = false;
			this.ResumeLayout(false);
		}
		#endregion
	}
}
