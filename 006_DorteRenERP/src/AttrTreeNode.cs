/*
 * Tree node that shows an attribute name and carries an IncExcSItem; setting Item never changes
 * its text.
 */
using System.Windows.Forms;
using DorteRen.Database;

namespace DorteRen.ERP
{
	/// <summary>
	/// Summary description for AttrTreeNode.
	/// </summary>
	public class AttrTreeNode : TreeNode {
		public AttrTreeNode(string sAttr) {
			Text = sAttr;
		}
		public IncExcSItem Item {
			get {
				return m_Item;
			}
			set {
				m_Item = value;
			}
		}
		private IncExcSItem m_Item = null;
	}
}
