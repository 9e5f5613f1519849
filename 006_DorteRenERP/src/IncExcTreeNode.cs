/*
 * Tree nodes that carry an IncExcSItem. IncExcTreeNode takes its text from the item's non-empty
 * Name when Item is set. IEUTreeNode reuses another node's item but shows an Included, Excluded or
 * Unknown label.
 */
using System.Windows.Forms;
using System;
using DorteRen.Database;
using DorteRen.ERP.Properties;

namespace DorteRen.ERP
{
	/// <summary>
	/// Summary description for IncExcTreeNode.
	/// </summary>
	public class IncExcTreeNode : TreeNode {
		public IncExcTreeNode() {
		}
		/// <summary>
		/// The field is set directly, so sName stays even when the item's Name differs.
		/// </summary>
		public IncExcTreeNode(string sName, IncExcSItem ie) {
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

	public class IEUTreeNode : IncExcTreeNode {
		/// <summary>
		/// Type is assigned after Item so that its resource label replaces the name text set by the
		/// Item setter.
		/// </summary>
		public IEUTreeNode(IncExcSDatabase.INCLUDED_TYPE type, IncExcTreeNode nod) {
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
