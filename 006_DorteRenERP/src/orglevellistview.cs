/*
 * Tree and list items that each wrap one organisational record and mirror its name into their
 * visible Text. Each setter copies the name only when the new value is non-null, so assigning null
 * clears the stored record but leaves the old caption on screen. Parameterless constructors fix
 * the icon: 0 for units, 1 for types and 2 for values, so the tree's image list has to follow that
 * order. Every other constructor chains to the parameterless one first, so the icon is already set
 * when the record is assigned.
 */
using System;
using System.Windows.Forms;
using Microsoft.Win32;
using DorteRen.Database;
using DorteRen.Utility;

namespace DorteRen.ERP
{
	/// <summary>
	/// TreeNode for OU.
	/// </summary>
	public class OrgTreeNode : TreeNode
	{
		public OrgUnit OU
		{
			get
			{
				return m_ou;
			}
			set
			{
				//need to keep this synchronized
				m_ou = value;
				if (m_ou != null)
					Text = m_ou.Name;
			}
		}
		private OrgUnit m_ou = null;

		public OrgTreeNode() : base()
		{
			ImageIndex = SelectedImageIndex = 0;
		}

		public OrgTreeNode(OrgUnit ou) : this()
		{
			OU = ou;
		}
	}

	/// <summary>
	/// TreeNode for Values.
	/// </summary>
	public class ValueTreeNode : TreeNode
	{
		private OrgValue m_Value;
		public OrgValue Value
		{
			get { return m_Value; }
			set 
			{
				m_Value = value;
				if (m_Value != null)
					Text = m_Value.Value;
			}
		}

		/// <summary>
		/// Takes the record held by the list item's Value, so the node and the item refer to the
		/// same record.
		/// </summary>
		public ValueTreeNode(UnassignedValuesListViewItem lvItem) : this()
		{
			Value = lvItem.Value;
		}

		public ValueTreeNode(string sText) : this()
		{
			// Builds a new record from the text alone, so the node's caption becomes sText.
			Value = new OrgValue(sText);
		}

		public ValueTreeNode(OrgValue val) : this()
		{
			Value = val;
		}

		public ValueTreeNode() : base()
		{
			ImageIndex = SelectedImageIndex = 2;
		}
	}


	/// <summary>
	/// TreeNode for OrgTypes.  This gets put under the Organization node
	/// </summary>
	public class OrgTypeTreeNode : TreeNode
	{
		public OrgType Type
		{
			get
			{
				return m_Type;
			}
			set
			{
				m_Type = value;
				if (m_Type != null)
					Text = m_Type.Name;
			}
		}
		private OrgType m_Type = null;

		public OrgTypeTreeNode() : base()
		{
			ImageIndex = SelectedImageIndex = 1;
		}

		public OrgTypeTreeNode(OrgType type) : this()
		{
			Type = type;
		}
	}

	/// <summary>
	/// Summary description for OrgLevelListViewItem.
	/// </summary>
	public class OrgLevelListViewItem : ListViewItem
	{
		public DorteRen.Database.OrgLevel Level
		{
			get { return m_Level; }
			set 
			{
				m_Level = value;
				if (m_Level != null)
				{
					Text = m_Level.Name;
				}
			}
		}
		private OrgLevel m_Level = null;

		/// <summary>
		/// Unlike the tree nodes, this leaves the image index at its default, so the item shows no
		/// icon of its own.
		/// </summary>
		public OrgLevelListViewItem() : base()
		{
		}

		public OrgLevelListViewItem(DorteRen.Database.OrgLevel ol) : base()
		{
			Level = ol;
		}
	}

}
