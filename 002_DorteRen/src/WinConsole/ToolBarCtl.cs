/*
 * A console screen that shares its host's toolbar: it builds its buttons once, adds them when it
 * becomes visible and handles their clicks (buttons are told apart by tooltip text). Button
 * images are files named by GetSmallImageName in the screen's image folder; a missing file gets
 * a blank placeholder.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using DorteRen.Database;

namespace DorteRen.WinConsole
{
	public class ToolBarCtl : UserControl
	{
		protected ToolBar toolBar1;
		private string m_sName = "";
		private string m_SmallDir = null;
		private string m_LargeDir = null;
		private SingleDatabase m_Database = null;

		public ToolBarCtl()
		{
			Visible = false;
		}

		public ToolBarCtl(ToolBar tb, string sName) : this()
		{
			toolBar1 = tb;
			m_sName = sName;
			if (tb != null)
				tb.ButtonClick += new ToolBarButtonClickEventHandler(OnButtonClick);
		}

		/// <summary>The name the host shows this screen by (the text of its toolbar button).</summary>
		public string ControlName
		{
			get { return m_sName; }
		}

		/// <summary>The core database; built from the LDMS connection string unless set.</summary>
		public SingleDatabase Database
		{
			get
			{
				if (m_Database == null)
					m_Database = new SingleDatabase(DorteRen.Database.LDMS.ConnectionString);
				return m_Database;
			}
			set { m_Database = value; }
		}

		private void OnButtonClick(object sender, ToolBarButtonClickEventArgs e)
		{
			toolBar1_ButtonClick(sender, e);
		}

		protected virtual void BuildButtons()
		{
		}

		/// <summary>Called by the host once this screen's buttons are on the toolbar.</summary>
		public virtual void ShowButtons()
		{
			SetButtonImages();
		}

		protected virtual void toolBar1_ButtonClick(object sender, ToolBarButtonClickEventArgs e)
		{
		}

		/// <summary>File name (without extension) of the image for a button's tooltip.</summary>
		protected virtual string GetSmallImageName(string sName)
		{
			return sName;
		}

		public void LoadSmallImageList(string dir)
		{
			m_SmallDir = dir;
		}

		public void LoadLargeImageList(string dir)
		{
			m_LargeDir = dir;
		}

		/// <summary>Turns a folder written with backslashes into one of this system.</summary>
		public static string LocalPath(string path)
		{
			return path.Replace('\\', Path.DirectorySeparatorChar);
		}

		/// <summary>Loads an image file, or a blank placeholder when it is missing or unreadable.</summary>
		public static Image LoadImage(string file, Size size)
		{
			try
			{
				if (File.Exists(file))
					return Image.FromFile(file);
			}
			catch
			{
			}
			return new Bitmap(size.Width, size.Height);
		}

		/// <summary>Gives every button on the toolbar its image from the image folder.</summary>
		public void SetButtonImages()
		{
			if (toolBar1 == null) return;
			string dir = m_SmallDir ?? m_LargeDir;
			if (dir == null) return;
			Size size = m_SmallDir != null ? new Size(16, 16) : new Size(32, 32);
			ImageList il = new ImageList();
			il.ImageSize = size;
			il.ColorDepth = ColorDepth.Depth24Bit;
			foreach (ToolBarButton b in toolBar1.Buttons)
			{
				if (b.Style == ToolBarButtonStyle.Separator) continue;
				string file = Path.Combine(LocalPath(dir), GetSmallImageName(b.ToolTipText) + ".gif");
				il.Images.Add(LoadImage(file, size));
				b.ImageIndex = il.Images.Count - 1;
			}
			toolBar1.ImageList = il;
		}

		/// <summary>Shows the host's core service button again after a refresh.</summary>
		public void RefreshServiceButton()
		{
			MultConfigForm host = FindForm() as MultConfigForm;
			if (host != null)
				host.SetServiceButton();
		}

		/// <summary>Loads the image files into the image list, a blank placeholder for each that is missing.</summary>
		public void LoadImages(ref string[] files, ref ImageList il)
		{
			if (il == null) il = new ImageList();
			il.Images.Clear();
			if (files == null) return;
			foreach (string f in files)
				il.Images.Add(LoadImage(LocalPath(f), il.ImageSize));
		}
	}

	/// <summary>A toolbar screen of the ERP console.</summary>
	public class ELToolBarCtl : ToolBarCtl
	{
		public ELToolBarCtl()
		{
		}

		public ELToolBarCtl(ToolBar tb, string sName) : base(tb, sName)
		{
		}
	}
}
