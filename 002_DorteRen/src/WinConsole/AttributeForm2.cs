/*
 * Dialogs that pick inventory attributes from the metadata tree (CompAttrPicker2).
 */
using System.Drawing;
using System.Windows.Forms;
using DorteRen.Database;

namespace DorteRen.WinConsole
{
	public class AttributeForm2 : OKCancelForm
	{
		public CompAttrPicker2 List = new CompAttrPicker2();

		public AttributeForm2()
		{
			ClientSize = new Size(360, 420);
			List.SetBounds(8, 8, 344, 360);
			List.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			Controls.Add(List);
			btnOK.Text = "OK";
			btnCancel.Text = "Cancel";
			btnOK.Location = new Point(172, 384);
			btnCancel.Location = new Point(266, 384);
			btnOK.Anchor = btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			Text = "Attributes";
			StartPosition = FormStartPosition.CenterParent;
		}

		/// <summary>Mono's ShowDialog destroys the handles when the dialog ends, which drops the tree's selection: keep it.</summary>
		protected override void DestroyHandle()
		{
			TreeNode sel = List.Tree.SelectedNode;
			base.DestroyHandle();
			if (sel != null) List.Tree.SelectedNode = sel;
		}

		// Mono destroys a modal form's window when ShowDialog ends, and its tree view drops the selected
		// node then; the node picked with OK is put back, so callers read List.SelectedAttribute afterwards.
		private TreeNode m_Picked;

		protected override void btnOK_Click(object sender, System.EventArgs e)
		{
			if (!List.IsAttrSelected) return;	// a class node is no choice
			m_Picked = List.Tree.SelectedNode;
			base.btnOK_Click(sender, e);
		}

		public new DialogResult ShowDialog(IWin32Window owner)
		{
			DialogResult result = base.ShowDialog(owner);
			if (!Cancelled)
				List.Tree.SelectedNode = m_Picked;
			return result;
		}
	}

	/// <summary>Attribute picker that also asks for the name the column is shown under.</summary>
	public class AttributeForm2DN : AttributeForm2
	{
		private TextBox txtDisplayName = new TextBox();

		public AttributeForm2DN()
		{
			ClientSize = new Size(360, 450);
			List.Height = 360;	// the list, anchored to the bottom, grew with the form over the name box
			Label lbl = new Label();
			lbl.Text = "Display Name";
			lbl.SetBounds(8, 384, 90, 20);
			txtDisplayName.SetBounds(100, 382, 252, 20);
			lbl.Anchor = txtDisplayName.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			Controls.Add(lbl);
			Controls.Add(txtDisplayName);
			btnOK.Location = new Point(172, 414);
			btnCancel.Location = new Point(266, 414);
		}

		public string DisplayName
		{
			get { return txtDisplayName.Text; }
			set { txtDisplayName.Text = value; }
		}
	}
}
