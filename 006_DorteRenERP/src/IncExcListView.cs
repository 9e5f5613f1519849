/*
 * Provides a ListView that lets the user drag its selected IncExcListViewItem objects out of it,
 * and keeps its last details column stretched to the control's width. It also provides list items
 * that take their text from IncExcIDs or IncExcSItem data, plus an item that shows an Included,
 * Excluded or Unknown label. The three mouse handlers share rDragFrom: MouseDown sets it only when
 * items are selected, MouseUp clears it, and MouseMove starts a drag once the pointer leaves it
 * while the left button is held.
 */
using System.Windows.Forms;
using System.Drawing;
using System;
using DorteRen.Database;
using DorteRen.ERP.Properties;

namespace DorteRen.ERP
{
	/// <summary>
	/// Summary description for IncExcListView.
	/// </summary>
	public class IncExcListView : ListView {

		/// <summary>
		/// All three handlers read or write rDragFrom, so they must stay attached together.
		/// </summary>
		public IncExcListView() {
			this.MouseDown	+= new MouseEventHandler(IncExcListView_MouseDown);
			this.MouseUp	+= new MouseEventHandler(IncExcListView_MouseUp);
			this.MouseMove	+= new MouseEventHandler(IncExcListView_MouseMove);
		}

		public void IncExcListView_MouseDown(object sender, MouseEventArgs e) {
			if(SelectedItems.Count > 0) {
				Size sReg = SystemInformation.DragSize;
				// The rectangle is centred on the press point, so small jitters do not start a
				// drag: with a 4x4 DragSize and a press at (100,50), it spans (98,48) to (102,52).
				rDragFrom = new Rectangle( new Point(e.X - sReg.Width / 2,e.Y - sReg.Height / 2), sReg);
			}
			else
				rDragFrom = Rectangle.Empty;
		}
		
		public void IncExcListView_MouseUp(object sender, MouseEventArgs e) {
			rDragFrom = Rectangle.Empty;
		}

		public void IncExcListView_MouseMove(object sender, MouseEventArgs e) {
			if( ( e.Button & MouseButtons.Left ) == MouseButtons.Left ) {
				// An empty rectangle means nothing was selected at press time or the button has
				// been released.
				if( rDragFrom != Rectangle.Empty && ! rDragFrom.Contains(e.X, e.Y) ) {
					screenOffset = SystemInformation.WorkingArea.Location;
					if(SelectedItems.Count > 0) {
						// Only the first selected item's type is tested; the drag payload is an
						// IncExcListViewItem array in SelectedItems order.
						if(SelectedItems[0].GetType() == typeof(IncExcListViewItem)) {
							IncExcListViewItem[] iDrag = new IncExcListViewItem[SelectedItems.Count];
							for(int i = 0; i < SelectedItems.Count; i++)
								iDrag[i] = (IncExcListViewItem)SelectedItems[i];
							DragDropEffects dropEffects = DoDragDrop(iDrag, DragDropEffects.All);
						}
					}
				}
			}
		}
		private Point screenOffset;
		/// <summary>
		/// Empty means no drag is pending; any other value is the dead zone around the last press.
		/// </summary>
		private Rectangle rDragFrom = Rectangle.Empty;
		private bool bWidthSet = false;

		/// <summary>
		/// Processes Windows messages.
		/// </summary>
		/// <param name="message">The Windows <see cref="Message" /> to process.</param>
		protected override void WndProc(ref Message message) {

			// Before a paint in Details view, the last column's width is set to -2, which in
			// Windows Forms makes it fill the remaining width; base.WndProc still handles every
			// message. Under Mono setting the width always repaints the list, so the paint that
			// follows a setting leaves it alone (else the list repaints without end and the
			// control's tree is never painted).
			switch(message.Msg) {

				case 0xf : 
					// WM_PAINT
					if (this.View == System.Windows.Forms.View.Details && this.Columns.Count > 0 && (bWidthSet = !bWidthSet))
						this.Columns[this.Columns.Count-1].Width = -2;
					break;
			}

			base.WndProc(ref message);
		}

	}

	public class IncExcListViewItem : ListViewItem {
		public IncExcListViewItem() {
		}
		public IncExcListViewItem(IncExcIDs sData) {
			Data = sData;
		}
		/// <summary>
		/// A null value keeps the current Text; otherwise Text becomes the data's Value.
		/// </summary>
		public IncExcIDs Data {
			get {
				return m_sData;
			}
			set {
				m_sData = value;
				if(m_sData != null)
					Text = m_sData.Value;
			}
		}
		private IncExcIDs m_sData = null;
	}

	public class AttrListViewItem : ListViewItem {
		/// <summary>
		/// The constructor sets the field directly, so sAttr stays as the text; only the Item
		/// setter replaces it, and only with a non-empty Attribute1.
		/// </summary>
		public AttrListViewItem(string sAttr, IncExcSItem item) {
			m_Item = item;
			Text = sAttr;
		}
		public IncExcSItem Item {
			get {
				return m_Item;
			}
			set {
				m_Item = value;
				if(m_Item != null) {
					if(m_Item.Attribute1 != null && m_Item.Attribute1.Length > 0)
						Text = m_Item.Attribute1;
				}
			}
		}
		private IncExcSItem m_Item = null;
    }

	public class IEListViewItem : ListViewItem {
		public IEListViewItem() {
		}
		/// <summary>
		/// The field is set directly, so sName is kept even when the item's Name differs.
		/// </summary>
		public IEListViewItem(string sName, IncExcSItem ie) {
			Text = sName;
			m_Item = ie;
		}
		public IncExcSItem Item {
			get {
				return m_Item;
			}
			set {
				m_Item = value;
				if(m_Item != null) {
					if(m_Item.Name != null && m_Item.Name.Length > 0)
						Text = m_Item.Name;
				}
			}
		}
		private IncExcSItem m_Item = null;
	}

	public class IEUListViewItem : IEListViewItem {
		public IEUListViewItem() {
		}
		/// <summary>
		/// Item is set first, putting the node item's name into Text, and Type then overwrites it
		/// with the resource label; nod must not be null.
		/// </summary>
		public IEUListViewItem(IncExcSDatabase.INCLUDED_TYPE type, IncExcTreeNode nod) {
			Item = nod.Item;
			Type = type;
		}
		public IncExcSDatabase.INCLUDED_TYPE Type {
			get {
				return m_Type;
			}
			set {
				m_Type = value;
				switch(m_Type) {
					case IncExcSDatabase.INCLUDED_TYPE.Excluded :
						Text = Resources.Excluded;
						break;
					case IncExcSDatabase.INCLUDED_TYPE.Included :
						Text = Resources.Included;
						break;
					case IncExcSDatabase.INCLUDED_TYPE.Unknown :
						Text = Resources.Unknown;
						break;
				}
			}
		}
		private IncExcSDatabase.INCLUDED_TYPE m_Type = IncExcSDatabase.INCLUDED_TYPE.Unknown;
	}
}
