/*
 * A page of an LDAP wizard: shares the bind to the directory made on the server page
 * (AdRootDSE, the root DSE; AdRoot, the default naming context) with the following pages.
 */
using System.DirectoryServices;
using DorteRen.Database;
using DorteRen.WinConsole;

namespace DorteRen.DTS
{
	public class LDAPForm : WizardForm
	{
		public static DirectoryEntry AdRootDSE = null;
		public static DirectoryEntry AdRoot = null;
		private SingleDatabase m_Database = null;

		/// <summary>The core database; its LastError tells why a save failed.</summary>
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
	}

	/// <summary>Picks a container of the directory from a tree of its organizational units.</summary>
	public class LDAPBrowseForm : OKCancelForm
	{
		private System.Windows.Forms.TreeView tvContainers = new System.Windows.Forms.TreeView();

		public DirectoryEntry AdRoot = null;
		public DirectoryEntry AdRootDSE = null;
		/// <summary>Whether the chosen node must be a container (organizational unit or container).</summary>
		public bool SelectContainer = true;
		public bool IsCancelled = false;

		public LDAPBrowseForm()
		{
			ClientSize = new System.Drawing.Size(360, 420);
			tvContainers.SetBounds(8, 8, 344, 364);
			Controls.Add(tvContainers);
			btnOK.Text = "OK";
			btnCancel.Text = "Cancel";
			btnOK.Location = new System.Drawing.Point(166, 384);
			btnCancel.Location = new System.Drawing.Point(262, 384);
			Text = "LDAP";
			StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
		}

		/// <summary>Fills the tree with the containers below the naming context.</summary>
		public void BuildTree()
		{
			tvContainers.Nodes.Clear();
			if (AdRoot == null) return;
			try
			{
				System.Windows.Forms.TreeNode root = tvContainers.Nodes.Add(AdRoot.Name);
				AddChildren(root, AdRoot, 0);
				root.Expand();
			}
			catch (System.Exception ex)
			{
				tvContainers.Nodes.Add(ex.Message);
			}
		}

		private static void AddChildren(System.Windows.Forms.TreeNode node, DirectoryEntry de, int depth)
		{
			if (depth > 8) return;
			foreach (DirectoryEntry child in de.Children)
			{
				string cls = child.SchemaClassName;
				if (cls != "organizationalUnit" && cls != "container") continue;
				System.Windows.Forms.TreeNode n = node.Nodes.Add(child.Name);
				n.Tag = child;
				AddChildren(n, child, depth + 1);
			}
		}

		/// <summary>The chosen container relative to the naming context, e.g. "OU=Sales,OU=Europe".</summary>
		public string SelectedContainer
		{
			get
			{
				System.Collections.Generic.List<string> parts = new System.Collections.Generic.List<string>();
				for (System.Windows.Forms.TreeNode n = m_Picked; n != null && n.Parent != null; n = n.Parent)
					parts.Add(n.Text);
				return string.Join(",", parts.ToArray());
			}
		}

		// Under Mono the tree drops its selected node when the dialog closes: the node chosen with OK is kept.
		private System.Windows.Forms.TreeNode m_Picked;

		protected override void btnOK_Click(object sender, System.EventArgs e)
		{
			if (SelectContainer && (tvContainers.SelectedNode == null || tvContainers.SelectedNode.Parent == null))
				return;
			IsCancelled = false;
			m_Picked = tvContainers.SelectedNode;
			base.btnOK_Click(sender, e);
		}

		protected override void btnCancel_Click(object sender, System.EventArgs e)
		{
			IsCancelled = true;
			base.btnCancel_Click(sender, e);
		}
	}
}
