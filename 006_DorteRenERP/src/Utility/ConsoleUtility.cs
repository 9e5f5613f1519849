/*
 * Small helpers of the console screens: saving text files, finding child tree nodes, sizing combo box drop-downs,
 * opening help, and a list view with cells edited in place.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace DorteRen.Utility
{
	public class FileStuff
	{
		/// <summary>Writes a text file; false when it cannot be written.</summary>
		public static bool SaveTextFile(string sFile, string sText)
		{
			try
			{
				File.WriteAllText(sFile, sText);
				return true;
			}
			catch
			{
				return false;
			}
		}
	}

	public class ComboBoxStuff
	{
		/// <summary>The drop-down width that shows the longest of the texts, at least the box's width.</summary>
		public static int GetMaxSize(List<string> texts, ComboBox cb, Graphics g)
		{
			int w = cb.Width;
			foreach (string s in texts)
				w = Math.Max(w, (int)Math.Ceiling(g.MeasureString(s, cb.Font).Width) + SystemInformation.VerticalScrollBarWidth);
			return w;
		}
	}

	public class MPComboBox
	{
		/// <summary>Widens the box's drop-down to its longest item.</summary>
		public static void DropDownWidth(ComboBox cb)
		{
			List<string> texts = new List<string>();
			foreach (object o in cb.Items) texts.Add(cb.GetItemText(o));
			using (Graphics g = cb.CreateGraphics())
				cb.DropDownWidth = ComboBoxStuff.GetMaxSize(texts, cb, g);
		}
	}

	public class Help
	{
		/// <summary>
		/// Opens a topic of the help file beside the program (DorteRen.chm) with the system's
		/// viewer; without the file nothing opens.
		/// </summary>
		public static void OpenHelp(string sTopic)
		{
			string file = Path.Combine(Application.StartupPath, "DorteRen.chm");
			if (!File.Exists(file)) return;
			Process.Start(file);
		}
	}

	/// <summary>A details list view whose sub-items can be edited in place on double click.</summary>
	public class ListViewEx : ListView
	{
		private TextBox m_Editor = new TextBox();
		private ListViewItem.ListViewSubItem m_Cell = null;

		/// <summary>Whether a double click edits the cell under the mouse.</summary>
		public bool DoubleClickActivation = true;

		public ListViewEx()
		{
			m_Editor.Visible = false;
			m_Editor.Leave += delegate { EndEdit(true); };
			m_Editor.KeyDown += delegate(object s, KeyEventArgs e)
			{
				if (e.KeyCode == Keys.Enter) EndEdit(true);
				else if (e.KeyCode == Keys.Escape) EndEdit(false);
			};
			Controls.Add(m_Editor);
		}

		protected override void OnMouseDoubleClick(MouseEventArgs e)
		{
			base.OnMouseDoubleClick(e);
			if (!DoubleClickActivation) return;
			ListViewHitTestInfo hit = HitTest(e.Location);
			if (hit.Item == null || hit.SubItem == null || hit.Item.SubItems.IndexOf(hit.SubItem) == 0) return;
			m_Cell = hit.SubItem;
			m_Editor.Bounds = hit.SubItem.Bounds;
			m_Editor.Text = hit.SubItem.Text;
			m_Editor.Visible = true;
			m_Editor.Focus();
		}

		private void EndEdit(bool bKeep)
		{
			if (m_Cell == null) return;
			if (bKeep) m_Cell.Text = m_Editor.Text;
			m_Cell = null;
			m_Editor.Visible = false;
		}
	}
}

namespace DorteRen.WinConsole
{
	public class MPTreeNode
	{
		/// <summary>The child of a node with that text, or null.</summary>
		public static TreeNode NodeExists(TreeNode parent, string sText)
		{
			if (parent == null) return null;
			foreach (TreeNode nd in parent.Nodes)
				if (nd.Text == sText)
					return nd;
			return null;
		}
	}
}
