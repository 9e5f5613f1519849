/*
 * A toolbar-hosted Windows Forms control for editing an organization hierarchy: organization types
 * form the tree roots, organizational units nest beneath them, and value nodes hang under units,
 * with a list of available attribute values beside the tree. Every edit is written through the
 * BUDatabase in m_Db. Afterwards the code either patches the affected tree node or rebuilds the
 * whole tree with RefreshOrgs. The fields m_sAttrib, m_sACAttrib and m_AttribType hold the
 * attribute context of the type whose subtree was last selected; drag-drop and value adding check
 * them. Toolbar buttons and menu items are dispatched by matching their captions against the
 * localized resource strings.
 */
using DorteRen.WinConsole;
using DorteRen.Database;
using DorteRen.Database.Common;
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Data;
using SolneNix.QuabeRex;
using System.Data.SqlClient;
using System.DirectoryServices;

namespace DorteRen.ERP {
	public class OrgCtl : ELToolBarCtl {
		#region Class Member Declarations
		private System.Windows.Forms.Splitter splitter1;
		private System.ComponentModel.IContainer components = null;
		/// <summary>
		/// The one database object behind every read and write here; dialogs opened from this
		/// control receive the same instance through the Database property.
		/// </summary>
		private DorteRen.Database.BUDatabase m_Db = new BUDatabase(LDMS.ConnectionString);
		/// <summary>
		/// Field name returned by GetFieldText for the active organization type; "SCOPES" in any
		/// letter case makes RefreshAllValues list scope values, and an empty string makes the
		/// header show a placeholder instead.
		/// </summary>
		string m_sAttrib = "";
		/// <summary>
		/// Second field name for the active type, from GetFieldTextAC; its values are appended to
		/// the same list after those of m_sAttrib.
		/// </summary>
		string m_sACAttrib = "";
		/// <summary>
		/// ID of the organization type that m_sAttrib and m_sACAttrib belong to; drags onto the
		/// tree are refused for units of any other type, and while it is NOT_EXIST no unit accepts
		/// a drop.
		/// </summary>
		int m_AttribType = QuabeRex.NOT_EXIST;
		private DorteRen.Database.Common.ArrowTreeView tvOrg;
		/// <summary>
		/// Rebuilt on every right mouse press by BuildCtxMenuTree, then shown on the matching
		/// release.
		/// </summary>
		protected ContextMenu ctxMenu = new ContextMenu();
		/// <summary>
		/// These captions also serve as command keys: toolbar clicks compare ToolTipText and menu
		/// clicks compare Text against them, and the first matching branch wins. ADD and ADDVALUE
		/// hold the same resource.
		/// </summary>
		private string ADDORG = Properties.Resources.Add_Organization;
		private string ADDORGTYPE = Properties.Resources.Add_Organization_Type;
		private string ADD = Properties.Resources.Add_Value;
		private string DELETE = Properties.Resources.Delete;
		private string EDIT = Properties.Resources.Edit;
		private string LDAPSYNC = Properties.Resources.LDAP_Synchronization;
		private string SCOPESYNC = Properties.Resources.Scope_Synchronization;
		/// <summary>
		/// Available values; items dragged from here onto a unit are assigned to it, and assigned
		/// values dropped back here are deleted.
		/// </summary>
		private UnassignedValuesListView lvValues;

		private string ADDVALUE = Properties.Resources.Add_Value;
		private string REFRESH = Properties.Resources.Refresh;
		private string LEVEL = Properties.Resources.Set_Level_Names;
		private string CHANGEATTRIB =
			Properties.Resources.Change_Attribute;

		/// <summary>
		/// Handed unchanged to ChangeAttributeForm in ChangeAttrib; it may still be null then.
		/// </summary>
		public AttributeForm2 AttrForm = null;

		#endregion

		public BUDatabase Database {
			get { return m_Db; }
		}
		/// <summary>
		/// InitializeComponent must run first so the tree and list exist before handlers are
		/// attached; BuildButtons creates the buttons before toolbar images are loaded from the
		/// resources folder under the startup path.
		/// </summary>
		public OrgCtl(ToolBar tb, string sName)
			: base(tb, sName) {
			InitializeComponent();

			BuildButtons();

			LoadSmallImageList(Application.StartupPath + "\\resources\\ERP\\gifs\\");

			lvValues.DragDrop += new DragEventHandler(lvValues_DragDrop);
			tvOrg.AfterSelect += new TreeViewEventHandler(tvOrg_AfterSelect);
			tvOrg.KeyDown += new KeyEventHandler(tvOrg_KeyDown);
			tvOrg.MouseDown += new MouseEventHandler(tvOrg_MouseDown);
			tvOrg.MouseUp += new MouseEventHandler(tvOrg_MouseUp);
			tvOrg.DragDrop += new DragEventHandler(tvOrg_DragDrop);
			tvOrg.DragEnter += new DragEventHandler(tvOrg_DragEnter);
			tvOrg.AfterLabelEdit += new NodeLabelEditEventHandler(tvOrg_AfterLabelEdit);
			tvOrg.DragOver += new DragEventHandler(tvOrg_DragOver);

		}
		/// <summary>
		/// Walks Parent links to the top-level node, which in this tree is an OrgTypeTreeNode; null
		/// in gives null out.
		/// </summary>
		private TreeNode GetRootNode(TreeNode nd)
		{
			if (nd == null) return null;

			while (nd.Parent != null) {
				nd = nd.Parent;
			}

			return nd;
		}

		/// <summary>
		/// Allows a drop only over an OrgTreeNode whose root type ID equals m_AttribType, so values
		/// go only to units of the type whose list is showing. Example: with the list loaded for
		/// type 3, hovering a unit under type 5 sets None.
		/// </summary>
		private void tvOrg_DragOver(object sender, DragEventArgs e) {
			// DragEventArgs carries screen coordinates, so they are converted to tree client
			// coordinates before the hit test.
			TreeNode tn = tvOrg.GetNodeAt(tvOrg.PointToClient(new Point(e.X, e.Y)));

			if (tn != null && tn.GetType() == typeof(OrgTreeNode)) {
				TreeNode tnRoot = GetRootNode(tn);

				if (tnRoot != null && tnRoot.GetType() == typeof(OrgTypeTreeNode)) {
					if (((OrgTypeTreeNode)tnRoot).Type.ID == m_AttribType) {
						e.Effect = DragDropEffects.All;
						return;
					}
				}
			}

			e.Effect = DragDropEffects.None;
		}
		/// <summary>
		/// Dropping on a value node redirects to its parent unit, and dropping on a type node is
		/// ignored; the root check repeats the DragOver rule because the drop position is tested
		/// again here.
		/// </summary>
		private void tvOrg_DragDrop(object sender, DragEventArgs e) {
			if (e.Data.GetDataPresent(typeof(UnassignedValuesListViewItem[]).ToString())) {

				TreeNode tnTarget = tvOrg.GetNodeAt(tvOrg.PointToClient(new Point(e.X, e.Y)));
				if (tnTarget == null) return;
				if (tnTarget.GetType() == typeof(ValueTreeNode))
					tnTarget = tnTarget.Parent;
				else if (tnTarget.GetType() == typeof(OrgTypeTreeNode))
					return;

				TreeNode tnRoot = GetRootNode(tnTarget);
				if (tnRoot.GetType() != typeof(OrgTypeTreeNode))
					return;

				if (!(((OrgTypeTreeNode)tnRoot).Type.ID == m_AttribType))
					return;

				// The target is selected first because AddItemToValues(item, ref bOverwrite)
				// resolves the destination unit from tvOrg.SelectedNode.
				tvOrg.SelectedNode = tnTarget;
				UnassignedValuesListViewItem[] valitem = (UnassignedValuesListViewItem[])e.Data.GetData(typeof(UnassignedValuesListViewItem[]).ToString());
				if (valitem == null || valitem.Length == 0) return;

				// One flag serves the whole drop: once the user ticks "always" in the overwrite
				// dialog, the remaining items move without asking again.
				bool bOverwrite = false;
				for (int iPos = 0; iPos < valitem.Length; iPos++) {
					ValueTreeNode val = new ValueTreeNode(valitem[iPos]);

					// A node joins the tree only after the database accepted the value.
					if (AddItemToValues(val, ref bOverwrite)) {
						tnTarget.Nodes.Add(val);
						if (!tnTarget.IsExpanded)
							tnTarget.Expand();
					}
				}
			}
		}
		/// <summary>
		/// Accepts any payload of unassigned items; DragOver then narrows the effect node by node.
		/// </summary>
		private void tvOrg_DragEnter(object sender, DragEventArgs e) {
			if (e.Data.GetDataPresent(typeof(UnassignedValuesListViewItem[]).ToString()))
				e.Effect = DragDropEffects.All;

		}
		/// <summary>
		/// A null label means the edit ended without a change, and an empty one is rejected.
		/// Otherwise the node kind decides between a unit rename, a type rename, or replacing a
		/// value.
		/// </summary>
		private void tvOrg_AfterLabelEdit(object sender, NodeLabelEditEventArgs e) {
			if (e.Label == null || e.Label.Length == 0) {
				e.CancelEdit = true;
			} else if (e.Node.GetType() == typeof(OrgTreeNode)) {
				OrgTreeNode tnOrg = (OrgTreeNode)e.Node;
				// Siblings are the units with the same parent ID under the same type, and ParentID
				// is 0 for units placed directly under a type.
				int iParent = 0;
				if (tnOrg.Parent != null)
					iParent = tnOrg.OU.ParentID;

				TreeNode tnType = GetRootNode(tnOrg);
				int[] iSibs = m_Db.GetChildBUIdnsForType(iParent, ((OrgTypeTreeNode)tnType).Type.ID);

				// The comparison ignores case and skips the unit itself. Example: renaming a unit
				// to "sales" while a sibling is named "Sales" is refused.
				for (int iPos = 0; iPos < iSibs.Length; iPos++) {
					if (iSibs[iPos] != tnOrg.OU.ID) {
						if (m_Db.GetBUNameForMap(iSibs[iPos]).ToUpper() == e.Label.ToUpper()) {
							MessageBox.Show(Properties.Resources.An_organization_of_that_name,
								Properties.Resources.Cannot_Rename);
							e.CancelEdit = true;
							return;
						}
					}
				}

				if (!m_Db.RenameBU(tnOrg.OU.ID, e.Label))
					e.CancelEdit = true;
			} else if (e.Node.GetType() == typeof(OrgTypeTreeNode)) {
				OrgTypeTreeNode tnOrgType = (OrgTypeTreeNode)e.Node;
				// The new name is set before UpdateOrgType so the database sees it. On failure it
				// is restored from e.Node.Text, which still holds the old label during
				// AfterLabelEdit.
				tnOrgType.Type.Name = e.Label;
				OrgType ot = Database.UpdateOrgType(tnOrgType.Type);
				if (ot != null) {
					e.CancelEdit = false;
					tnOrgType.Type = ot;
				} else {
					tnOrgType.Type.Name = e.Node.Text;
					e.CancelEdit = true;
				}
			} else {
				// A value node is renamed by adding the new text to the parent unit and then
				// deleting the old text.
				bool bOverwrite = false;

				if (AddItemToValues(new ValueTreeNode(e.Label), ref bOverwrite, ((OrgTreeNode)e.Node.Parent).OU.ID)) {
					// Deletes the old text by name. The ID is then set to NOT_EXIST so a later
					// DeleteValue removes this node by parent unit and text rather than by its
					// former ID.
					m_Db.DeleteValue(e.Node.Text);
					((ValueTreeNode)e.Node).Value.ID = QuabeRex.NOT_EXIST;
				} else
					e.CancelEdit = true;
			}

		}
		/// <summary>
		/// Delete acts on the selection by node kind, and any node that is neither a unit nor a
		/// type counts as a value; Insert adds a unit under the selection.
		/// </summary>
		private void tvOrg_KeyDown(object sender, KeyEventArgs e) {
			switch (e.KeyCode) {
				case Keys.Delete:
					if (tvOrg.SelectedNode == null)
						break;
					if (tvOrg.SelectedNode.GetType() == typeof(OrgTreeNode))
						DeleteOrg();
					else if (tvOrg.SelectedNode.GetType() == typeof(OrgTypeTreeNode))
						DeleteOrgType();
					else
						DeleteValue();
					break;
				case Keys.Insert:
					AddOrg();
					break;
			}
		}
		/// <summary>
		/// Asks for confirmation only when the type has child nodes. On success it removes the node
		/// and then rebuilds the whole tree from the database.
		/// </summary>
		private void DeleteOrgType() {
			if (tvOrg.SelectedNode == null) return;

			if (tvOrg.SelectedNode.GetType() == typeof(OrgTypeTreeNode)) {
				if (tvOrg.SelectedNode.Nodes.Count > 0) {
					if (MessageBox.Show(Properties.Resources.This_organizational_type_has,
						Properties.Resources.Delete_Children, MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.No)
						return;
				}
				if (m_Db.DeleteOrgType(((OrgTypeTreeNode)tvOrg.SelectedNode).Type)) {
					tvOrg.SelectedNode.Remove();
					RefreshOrgs();
				} else
					MessageBox.Show(Properties.Resources.Could_not_delete_org_type + tvOrg.SelectedNode.Text + " " + m_Db.LastError);
			}
		}
		/// <summary>
		/// Expects the selection to be an OrgTreeNode, since callers check the type first.
		/// Confirmation is asked only when BUHasChildren reports children, and the tree is rebuilt
		/// afterwards.
		/// </summary>
		private void DeleteOrg() {
			if (tvOrg.SelectedNode == null) return;

			int iBU = ((OrgTreeNode)tvOrg.SelectedNode).OU.ID;

			if (m_Db.BUHasChildren(iBU))
				if (MessageBox.Show(Properties.Resources.This_organizational_unit_has,
					Properties.Resources.Delete_Children, MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.No)
					return;

			m_Db.DeleteBU(iBU);
			RefreshOrgs();

		}

		/// <summary>
		/// Values loaded with a database ID are deleted by ID; values whose ID was reset by a label
		/// edit are deleted by parent unit ID and text. Only this node leaves the tree, with no
		/// full rebuild.
		/// </summary>
		private void DeleteValue() {
			if (tvOrg.SelectedNode == null) return;

			if (((ValueTreeNode)tvOrg.SelectedNode).Value.ID > QuabeRex.NOT_EXIST)
				m_Db.DeleteValue(((ValueTreeNode)tvOrg.SelectedNode).Value.ID);
			else
				m_Db.DeleteValue(((OrgTreeNode)tvOrg.SelectedNode.Parent).OU.ID, tvOrg.SelectedNode.Text);
			tvOrg.SelectedNode.Parent.Nodes.Remove(tvOrg.SelectedNode);
		}

		/// <summary>
		/// Updates the Add Value button and loads the attribute context of the newly selected
		/// node's type.
		/// </summary>
		private void tvOrg_AfterSelect(object sender, TreeViewEventArgs e) {
			if (tvOrg.SelectedNode == null) return;
			DisableButtons();
			SetAttribute();
		}

		/// <summary>
		/// Runs on every selection, even within the same type, so the values list is reloaded each
		/// time.
		/// </summary>
		private void SetAttribute() {
			if (tvOrg.SelectedNode == null) return;

			TreeNode tnRoot = tvOrg.SelectedNode;
			while (tnRoot.Parent != null)
				tnRoot = tnRoot.Parent;

			if (tnRoot.GetType() == typeof(OrgTypeTreeNode)) {
				m_sAttrib = m_Db.GetFieldText(((OrgTypeTreeNode)tnRoot).Type.ID);
				m_sACAttrib = m_Db.GetFieldTextAC(((OrgTypeTreeNode)tnRoot).Type.ID);
				m_AttribType = ((OrgTypeTreeNode)tnRoot).Type.ID;
				RefreshAllValues();
			}
		}

		private void Values_DragDrop(object sender, DragEventArgs e) {
			if (e.Data.GetDataPresent(typeof(UnassignedValuesListViewItem[]).ToString())) {
				if (tvOrg.SelectedNode == null) return;
				UnassignedValuesListViewItem[] valitem = (UnassignedValuesListViewItem[])e.Data.GetData(typeof(UnassignedValuesListViewItem[]).ToString());
				if (valitem == null) return;
				if (valitem.Length == 0) return;

				bool bOverwrite = false;
				for (int iPos = 0; iPos < valitem.Length; iPos++) {
					AddItemToValues(new ValueTreeNode(valitem[iPos]), ref bOverwrite);
				}
			}
		}
		/// <summary>
		/// Uses a throwaway overwrite flag, so the duplicate prompt is always offered for this
		/// single item.
		/// </summary>
		private bool AddItemToValues(ValueTreeNode item) {
			bool b = false;
			return this.AddItemToValues(item, ref b);
		}

		/// <summary>
		/// The destination is the selected unit itself or a selected value's parent unit; with a
		/// type node selected nothing is added.
		/// </summary>
		private bool AddItemToValues(ValueTreeNode item, ref bool bOverwrite) {
			if (tvOrg.SelectedNode.GetType() == typeof(OrgTreeNode))
				return AddItemToValues(item, ref bOverwrite, ((OrgTreeNode)tvOrg.SelectedNode).OU.ID);
			else if (tvOrg.SelectedNode.GetType() == typeof(ValueTreeNode))
				return AddItemToValues(item, ref bOverwrite, ((OrgTreeNode)tvOrg.SelectedNode.Parent).OU.ID);
			else
				return false;
		}

		/// <summary>
		/// Looks up which unit (iMap) already holds the value for the active type. If overwriting
		/// was already chosen, the old tree node is removed before AddValue. On a duplicate error
		/// the user sees the current owner's full path; confirming removes the old node and retries
		/// with overwrite. Example: "HQ" held by unit 7 and dropped on unit 9 shows unit 7's path;
		/// Yes moves the node.
		/// </summary>
		private bool AddItemToValues(ValueTreeNode item, ref bool bOverwrite, int iID) {
			bool bSuccess = true;
			OverwriteForm of = new OverwriteForm();

			int iMap = m_Db.GetMapIdnForValue(item.Value.Value, m_AttribType);
			if (iMap != iID && bOverwrite) DeleteNode(iMap, item.Value.Value, ((OrgTypeTreeNode)GetRootNode(tvOrg.SelectedNode)).Type.ID);
			if (!m_Db.AddValue(iID, item.Value, bOverwrite)) {
				bSuccess = false;
				if (m_Db.LastError == BUDatabase.DUPLICATE_ERROR) {

					// A duplicate already held by the same unit is refused without a dialog.
					if (iMap != iID) {
						string sOrgPath = m_Db.GetFullOrgPath(iMap);
						of.Message.Text = string.Format(Properties.Resources.The_value_already,
							item.Value.Value, sOrgPath);
						of.ShowDialog(Parent);
						// Cancel leaves bSuccess false and the overwrite flag unchanged.
						if (!of.Cancelled) {

							bOverwrite = of.Always;
							DeleteNode(iMap, item.Value.Value, ((OrgTypeTreeNode)GetRootNode(tvOrg.SelectedNode)).Type.ID);

							bSuccess = m_Db.AddValue(iID, item.Value, true);
						}
					}
				}
			}

			// The dialog is created on every call and disposed here, whether or not it was shown.
			of.Dispose();
			return bSuccess;
		}
		/// <summary>
		/// Finds the top-level node of the given type and searches each of its units for the value;
		/// it stops after the first matching type. Only the tree changes, not the database.
		/// </summary>
		private void DeleteNode(int iMap, string sValue, int iOrgType) {
			for (int iPos = 0; iPos < tvOrg.Nodes.Count; iPos++) {
				if (tvOrg.Nodes[iPos].GetType() == typeof(OrgTypeTreeNode)) {
					if (((OrgTypeTreeNode)tvOrg.Nodes[iPos]).Type.ID == iOrgType) {
						for (int i = 0; i < tvOrg.Nodes[iPos].Nodes.Count; i++)
							DeleteNode(iMap, sValue, (OrgTreeNode)tvOrg.Nodes[iPos].Nodes[i]);
						return;
					}
				}

			}
		}
		/// <summary>
		/// Returns true once the unit with ID iMap is reached, whether or not a value with that
		/// exact, case-sensitive text was under it, so the search ends at that unit.
		/// </summary>
		private bool DeleteNode(int iMap, string sValue, OrgTreeNode nd) {
			if (nd.OU.ID == iMap) {
				for (int iPos = 0; iPos < nd.Nodes.Count; iPos++) {
					if (nd.Nodes[iPos].GetType() == typeof(ValueTreeNode)) {
						ValueTreeNode val = (ValueTreeNode)nd.Nodes[iPos];
						if (val.Text == sValue) {
							nd.Nodes.Remove(val);
							return true;
						}
					}
				}

				return true;
			} else {
				for (int iPos = 0; iPos < nd.Nodes.Count; iPos++) {
					if (nd.Nodes[iPos].GetType() == typeof(OrgTreeNode))
						if (DeleteNode(iMap, sValue, (OrgTreeNode)nd.Nodes[iPos])) return true;
				}

				return false;
			}
		}
		/// <summary>
		/// Assigned values dropped here are deleted one by one by ID. RefreshOrgs then rebuilds the
		/// tree and the values list, so they reappear as available.
		/// </summary>
		private void lvValues_DragDrop(object sender, DragEventArgs e) {
			if (e.Data.GetDataPresent(typeof(ValuesListViewItem[]).ToString())) {
				if (tvOrg.SelectedNode == null) return;
				ValuesListViewItem[] valitem = (ValuesListViewItem[])e.Data.GetData(typeof(ValuesListViewItem[]).ToString());
				if (valitem == null) return;
				if (valitem.Length == 0) return;
				for (int iPos = 0; iPos < valitem.Length; iPos++) {
					m_Db.DeleteValue(valitem[iPos].Value.ID);
				}
				RefreshOrgs();
			}
		}

		protected override void OnPaint(PaintEventArgs e) {
			// -2 tells the list view to size the column to its header, and doing it on each paint
			// keeps the single column matched to the control's width.
			lvValues.Columns[0].Width = -2;
			base.OnPaint(e);
		}

		#region Designer
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposing) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OrgCtl));
            this.tvOrg = new DorteRen.Database.Common.ArrowTreeView();
            this.imageOrg = new System.Windows.Forms.ImageList(this.components);
            this.splitter1 = new System.Windows.Forms.Splitter();
            this.lvValues = new DorteRen.ERP.UnassignedValuesListView();
            this.columnHeader1 = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.SuspendLayout();
            // 
            // tvOrg
            // 
            this.tvOrg.AllowDrop = true;
            resources.ApplyResources(this.tvOrg, "tvOrg");
			this.tvOrg.HideSelection = false;
			this.tvOrg.ImageList = this.imageOrg;
			this.tvOrg.LabelEdit = true;
			this.tvOrg.Name = "tvOrg";
			this.tvOrg.ShowRootLines = false;
			// 
			// imageOrg
			// 
			this.imageOrg.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageOrg.ImageStream")));
			this.imageOrg.TransparentColor = System.Drawing.Color.Transparent;
			this.imageOrg.Images.SetKeyName(0, "");
			this.imageOrg.Images.SetKeyName(1, "");
            this.imageOrg.Images.SetKeyName(2, "");
            // 
            // splitter1
            // 
            resources.ApplyResources(this.splitter1, "splitter1");
			this.splitter1.Name = "splitter1";
			this.splitter1.TabStop = false;
			// 
			// lvValues
			// 
			this.lvValues.AllowDrop = true;
			this.lvValues.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1});
            resources.ApplyResources(this.lvValues, "lvValues");
			this.lvValues.Name = "lvValues";
			this.lvValues.SmallImageList = this.imageOrg;
			this.lvValues.Sorting = System.Windows.Forms.SortOrder.Ascending;
			this.lvValues.UseCompatibleStateImageBehavior = false;
			this.lvValues.View = System.Windows.Forms.View.Details;
			// 
			// columnHeader1
			// 
            resources.ApplyResources(this.columnHeader1, "columnHeader1");
            // 
            // OrgCtl
            // 
            this.Controls.Add(this.lvValues);
			this.Controls.Add(this.splitter1);
			this.Controls.Add(this.tvOrg);
			this.Name = "OrgCtl";
			resources.ApplyResources(this, "$this");
			this.ResumeLayout(false);

        }
#endregion
		#endregion

		#region OrgLevel Controls
		private ToolBarButton toolBarButton1;
		private ToolBarButton btnRefresh;
		private ToolBarButton btnAddOrg;
		private ToolBarButton btnAddOrgType;
		private ToolBarButton btnAddValue;
		private ToolBarButton btnLDAP;
		private ToolBarButton btnLevel;
		private ToolBarButton btnScope;
		private ImageList imageOrg;
		private ColumnHeader columnHeader1;
		#endregion OrgLevel Controls

		#region Overrides
		/// <summary>
		/// Clicks are handled only while this control is visible, and unmatched buttons go to the
		/// base handler. The Add Value state is refreshed after every handled click.
		/// </summary>
		protected override void toolBar1_ButtonClick(object sender, ToolBarButtonClickEventArgs e) {
			if (Visible) {
				if (String.Compare(e.Button.ToolTipText, REFRESH) == 0) {
					RefreshOrgs();
					RefreshServiceButton();
				} else if (String.Compare(e.Button.ToolTipText, ADDORG) == 0)
					AddOrg();
				else if (String.Compare(e.Button.ToolTipText, ADDORGTYPE) == 0)
					AddOrgType();
				else if (String.Compare(e.Button.ToolTipText, ADDVALUE) == 0)
					AddValue();
				else if (String.Compare(e.Button.ToolTipText, LDAPSYNC) == 0)
					LDAPSync();
				else if (String.Compare(e.Button.ToolTipText, LEVEL) == 0)
					SetLevels();
				else if (String.Compare(e.Button.ToolTipText, SCOPESYNC) == 0)
					ScopeSync();
				else
					base.toolBar1_ButtonClick(sender, e);
				DisableButtons();
			}
		}

		/// <summary>
		/// Falls back to the first type when nothing is selected. It opens LevelForm for the
		/// selection's root type and rebuilds the tree once the dialog closes.
		/// </summary>
		private void SetLevels() {
			if (tvOrg.SelectedNode == null && tvOrg.Nodes.Count > 0)
				tvOrg.SelectedNode = tvOrg.Nodes[0];
			if (tvOrg.SelectedNode != null) {

				TreeNode tnRoot = tvOrg.SelectedNode;
				while (tnRoot.Parent != null)
					tnRoot = tnRoot.Parent;

				if (tnRoot.GetType() == typeof(OrgTypeTreeNode)) {
					LevelForm lfLevel = new LevelForm();
					lfLevel.Database = Database;
					lfLevel.OrgType = ((OrgTypeTreeNode)tnRoot).Type.ID;
					lfLevel.ShowDialog(Parent);
					lfLevel.Close();
					lfLevel.Dispose();
					RefreshOrgs();
				}
			}
		}

		/// <summary>
		/// Any exception raised while building or running the wizard is shown in a message box and
		/// does not leave the click handler.
		/// </summary>
		private void LDAPSync() {
			try {
				LDAPWiz0 l = new LDAPWiz0();
				l.Database = Database;
				l.UpdateForm();
				l.ShowDialog(Parent);
				l.Close();
				l.Dispose();
				RefreshOrgs();
			}
			catch (Exception e) {
				MessageBox.Show(Properties.Resources.Error1 + e.Message);
			}
		}
		private void ScopeSync() {
			try {
				ScopeSyncWizForm ssf = new ScopeSyncWizForm();
				ssf.Database = Database;
				ssf.ShowDialog(Parent);
				ssf.Close();
				ssf.Dispose();
				RefreshOrgs();
			}
			catch (Exception e) {
				MessageBox.Show(Properties.Resources.Error1 + e.Message);
			}

		}
		/// <summary>
		/// Maps each caption to the image name used by LoadSmallImageList; other captions are left
		/// to the base class.
		/// </summary>
		protected override string GetSmallImageName(string sName) {
			if (String.Compare(sName, ADDORG) == 0)
				return "AddOrg";
			else if (String.Compare(sName, ADDORGTYPE) == 0)
				return "AddOrgType";
			else if (String.Compare(sName, ADDVALUE) == 0)
				return "AddValue";
			else if (String.Compare(sName, LDAPSYNC) == 0)
				return "LDAPSync";
			else if (String.Compare(sName, REFRESH) == 0)
				return "Refresh";
			else if (String.Compare(sName, LEVEL) == 0)
				return "Level";
			else if (String.Compare(sName, SCOPESYNC) == 0)
				return "ScopeSync";
			else
				return base.GetSmallImageName(sName);
		}
		/// <summary>
		/// The check on btnRefresh means the buttons are created only once even if this runs again,
		/// while the base BuildButtons runs on every call.
		/// </summary>
		protected override void BuildButtons() {
			if (btnRefresh == null) {
				btnRefresh = new ToolBarButton();
				btnAddOrg = new ToolBarButton();
				btnAddOrgType = new ToolBarButton();
				btnAddValue = new ToolBarButton();
				btnLDAP = new ToolBarButton();
				btnLevel = new ToolBarButton();
				btnScope = new ToolBarButton();
				toolBarButton1 = new ToolBarButton();

				toolBarButton1.Style = ToolBarButtonStyle.Separator;

				btnScope.ToolTipText = SCOPESYNC;
				btnRefresh.ToolTipText = REFRESH;
				btnAddOrg.ToolTipText = ADDORG;
				btnAddOrgType.ToolTipText = ADDORGTYPE;
				btnAddValue.ToolTipText = ADDVALUE;
				btnLDAP.ToolTipText = LDAPSYNC;
				btnLevel.ToolTipText = LEVEL;
			}

			base.BuildButtons();
		}

		/// <summary>
		/// A separator goes in first only when the toolbar already holds buttons. The tree is
		/// loaded and button state set before the base call.
		/// </summary>
		public override void ShowButtons() {
			if (toolBar1.Buttons.Count > 0)
				toolBar1.Buttons.AddRange(new ToolBarButton[] { toolBarButton1 });
			toolBar1.Buttons.AddRange(new ToolBarButton[] { btnAddOrgType, btnAddOrg, btnAddValue, btnLDAP, btnLevel, btnScope, btnRefresh });
			RefreshOrgs();
			DisableButtons();
			base.ShowButtons();
		}
		#endregion

		#region BU Functions
		/// <summary>
		/// Discards the tree and rebuilds it, so the selection and deeper expansion are lost; each
		/// type opens one level. Assigning SelectedNode raises AfterSelect, which moves
		/// m_AttribType to the first type. With no types, the previous attribute context stays in
		/// use.
		/// </summary>
		private void RefreshOrgs() {
			tvOrg.Nodes.Clear();
			BuildBUTypes();
			for (int iPos = 0; iPos < tvOrg.Nodes.Count; iPos++)
				tvOrg.Nodes[iPos].Expand();
			if (tvOrg.Nodes.Count > 0) {
				tvOrg.SelectedNode = tvOrg.Nodes[0];
				m_sAttrib = m_Db.GetFieldText(((OrgTypeTreeNode)tvOrg.SelectedNode).Type.ID);
				m_sACAttrib = m_Db.GetFieldTextAC(((OrgTypeTreeNode)tvOrg.SelectedNode).Type.ID);
				columnHeader1.Text = Properties.Resources.Available_Values + (m_sAttrib.Length > 0 ? m_sAttrib : Properties.Resources.No_Management_Suite_attribute)
					+ ", " + (m_sACAttrib.Length > 0 ? m_sACAttrib : Properties.Resources.No_Asset_Control_attribute);

			}
			RefreshAllValues();
		}

		/// <summary>
		/// Adds one root per type and fills it with the units whose parent ID is 0.
		/// </summary>
		private void BuildBUTypes() {
			OrgType[] ots = m_Db.GetAllOrgTypes();
			if (ots != null) {
				for (int iPos = 0; iPos < ots.Length; iPos++) {
					OrgTypeTreeNode tn = new OrgTypeTreeNode(ots[iPos]);
					tvOrg.Nodes.Add(tn);
					BuildBUs(tn, ots[iPos].ID, 0);
				}
			}
		}
		/// <summary>
		/// Depth-first: each unit's subtree is built before the unit is attached, and values are
		/// added after the child units, so under a unit the subunits come first. Type nodes get no
		/// values.
		/// </summary>
		private void BuildBUs(TreeNode tn, int iOrgType, int iParent) {
			OrgUnit[] ous = m_Db.GetChildBUs(iOrgType, iParent);
			if (ous != null) {
				for (int iPos = 0; iPos < ous.Length; iPos++) {
					OrgTreeNode tnBU = new OrgTreeNode(ous[iPos]);
					BuildBUs(tnBU, iOrgType, tnBU.OU.ID);
					tn.Nodes.Add(tnBU);
				}
			}

			if (tn.GetType() == typeof(OrgTreeNode))
				AddValuesToBU((OrgTreeNode)tn);
		}

		private void AddValuesToBU(OrgTreeNode tn) {
			OrgValue[] vals = m_Db.GetValues(tn.OU.ID);
			if (vals != null) {
				for (int iPos = 0; iPos < vals.Length; iPos++) {
					ValueTreeNode vTn = new ValueTreeNode(vals[iPos]);
					tn.Nodes.Add(vTn);
				}
			}
		}

		/// <summary>
		/// The target is the selected unit or a selected value's parent; other selections return.
		/// The value gets a generated name and starts label editing, so the user's name goes
		/// through the value branch of AfterLabelEdit.
		/// </summary>
		private void AddValue() {
			OrgValue val = new OrgValue();

			OrgTreeNode tn = null;
			if (tvOrg.SelectedNode.GetType() == typeof(ValueTreeNode))
				tn = (OrgTreeNode)tvOrg.SelectedNode.Parent;
			else
				tn = tvOrg.SelectedNode as OrgTreeNode;

			if (tn == null) return;

			val.MapID = tn.OU.ID;

			val.Value = GetNextValueName();

			ValueTreeNode vTn = new ValueTreeNode(val);

			if (AddItemToValues(vTn)) {
				tn.Nodes.Add(vTn);
				tn.Expand();
				vTn.BeginEdit();
			}
		}

		/// <summary>
		/// Requests names starting with the resource prefix and takes the largest numeric suffix.
		/// iMax starts at 1, so the first name ends in 2. Example: suffixes 3, 10 and "X" give 11;
		/// the bare prefix leaves an empty suffix that fails to parse and is skipped.
		/// </summary>
		private string GetNextValueName() {
			string sName = Properties.Resources.New_Value;
			string[] sOrgs = m_Db.GetValueNames(sName + "%");
			int iMax = 1;

			if (sOrgs != null) {
				for (int iPos = 0; iPos < sOrgs.Length; iPos++) {
					if (sOrgs[iPos] == null) continue;
					if (sOrgs[iPos].IndexOf(sName) == 0) {
						try {
							int iCur = Convert.ToInt32(sOrgs[iPos].Substring(sName.Length));
							if (iCur > iMax)
								iMax = iCur;
						}
						catch {
						}
					}
				}
			}
			return sName + (iMax + 1).ToString();
		}

		/// <summary>
		/// The database supplies both the name and the ID, and NOT_EXIST means the insert failed.
		/// The new node is selected and put into editing, so its final name is saved by
		/// UpdateOrgType.
		/// </summary>
		private void AddOrgType() {
			OrgType ot = new OrgType();
			ot.Name = Database.GetNextOrgTypeName();
			ot.ID = Database.AddOrgType(ot);
			if (ot.ID != QuabeRex.NOT_EXIST) {
				OrgTypeTreeNode tn = new OrgTypeTreeNode(ot);
				tvOrg.Nodes.Add(tn);
				tvOrg.SelectedNode = tn;
				tn.BeginEdit();
			} else
				MessageBox.Show(Properties.Resources.Error_adding_organizational_type + Database.LastError);
		}

		/// <summary>
		/// With a type selected, the new unit is top-level (ParentID 0); with a unit or value
		/// selected, it goes under that unit. With an empty tree there is no parent node, so a
		/// successful add just rebuilds the tree.
		/// </summary>
		private void AddOrg() {
            OrgUnit ou = new OrgUnit
            {
                Imported = false
            };
            if (tvOrg.SelectedNode == null && tvOrg.Nodes.Count > 0)
                tvOrg.SelectedNode = tvOrg.Nodes[0];
            TreeNode tn = tvOrg.SelectedNode;
			if (tn != null) {
				if (tvOrg.SelectedNode.GetType() == typeof(ValueTreeNode))
					tn = tvOrg.SelectedNode.Parent;
			}
			if (tvOrg.Nodes.Count == 0) {
				ou.Name = GetNextOrgName(null);
				ou.ParentID = 0;
			} else if (tn.GetType() == typeof(OrgTypeTreeNode)) {
				ou.Name = GetNextOrgName(tn);
				ou.ParentID = 0;
			} else if (tn.GetType() == typeof(OrgTreeNode)) {
				ou.Name = GetNextOrgName((OrgTreeNode)tn);
				ou.ParentID = ((OrgTreeNode)tn).OU.ID;
			}

			TreeNode tnRoot = tvOrg.SelectedNode;
			while (tnRoot != null && tnRoot.Parent != null)
				tnRoot = tnRoot.Parent;
			// Type 1 is used when the tree has no type node to take the type from.
			if (tnRoot == null) ou.OrgType = 1;
			else
				ou.OrgType = ((OrgTypeTreeNode)tnRoot).Type.ID;

			int iID = m_Db.AddBU(ou);

			if (iID > QuabeRex.NOT_EXIST) {
				ou.ID = iID;
				OrgTreeNode tnBU = new OrgTreeNode(ou);
				if (tn == null) {
					RefreshOrgs();
					return;
				}
				tn.Nodes.Add(tnBU);
				tvOrg.Select();
				tvOrg.SelectedNode = tnBU;
				tnBU.BeginEdit();
			}
		}

		/// <summary>
		/// Numbers only against the direct children of the given node (or the roots when null),
		/// starting from 1 so the first name ends in 2.
		/// </summary>
		private string GetNextOrgName(TreeNode tn) {
			string sName = Properties.Resources.New_Org;
			int iMax = 1;
			TreeNodeCollection tnc = null;

			if (tn == null)
				tnc = tvOrg.Nodes;
			else
				tnc = tn.Nodes;

			for (int iPos = 0; iPos < tnc.Count; iPos++) {
				if (tnc[iPos].Text.StartsWith(sName)) {
					try {
						int iCur = Convert.ToInt32(tnc[iPos].Text.Substring(sName.Length));
						if (iCur > iMax)
							iMax = iCur;
					}
					catch {
					}
				}
			}
			iMax++;
			return sName + iMax.ToString();
		}
		/// <summary>
		/// Lists the values of m_sAttrib (scope values when it is "SCOPES"), then the values of
		/// m_sACAttrib. Values that are empty or only whitespace are skipped, and the header names
		/// both fields.
		/// </summary>
		private void RefreshAllValues() {
			lvValues.Items.Clear();
			OrgValue[] vals = null;
			if (m_sAttrib.ToUpper() == "SCOPES")
				vals = m_Db.GetScopeValues();
			else {
				DorteRen.Database.SingleAttribute attrib = new DorteRen.Database.SingleAttribute(Database, m_sAttrib);
				vals = m_Db.GetAttributeValues(attrib);
			}
			if (vals != null) {
				for (int iPos = 0; iPos < vals.Length; iPos++) {
					if (vals[iPos].Value.TrimEnd().Length > 0)
						lvValues.Items.Add(new UnassignedValuesListViewItem(vals[iPos]));
				}
			}

			DorteRen.Database.SingleAttribute acattrib = new DorteRen.Database.SingleAttribute(Database, m_sACAttrib);
			vals = m_Db.GetAttributeValues(acattrib);
			lvValues.Columns[0].Text = Properties.Resources.Available_Values + (m_sAttrib.Length > 0 ? m_sAttrib : Properties.Resources.No_Management_Suite_attribute)
					+ ", " + (m_sACAttrib.Length > 0 ? m_sACAttrib : Properties.Resources.No_Asset_Control_attribute);
			if (vals != null) {
				for (int iPos = 0; iPos < vals.Length; iPos++) {
					if (vals[iPos].Value.TrimEnd().Length > 0)
						lvValues.Items.Add(new UnassignedValuesListViewItem(vals[iPos]));
				}
			}
		}
		#endregion

		#region Context Menu
		/// <summary>
		/// A click on empty space offers only Add Org Type. Any node adds Add Org and Delete, nodes
		/// with a parent (units and values) add Add, and a type node adds Change Attribute.
		/// </summary>
		protected virtual void BuildCtxMenuTree(TreeNode tn) {
			ctxMenu.MenuItems.Clear();
			ctxMenu.MenuItems.Add(ADDORGTYPE, new EventHandler(Menu_SelectedTree));		//level
			if (tn != null)
				ctxMenu.MenuItems.Add(ADDORG, new EventHandler(Menu_SelectedTree));		//bu
			if (tn != null) {
				ctxMenu.MenuItems.Add(DELETE, new EventHandler(Menu_SelectedTree));		//level bu
				if (tn.Parent != null)
					ctxMenu.MenuItems.Add(ADD, new EventHandler(Menu_SelectedTree)); //bu
			}
			if (tn != null && tn.GetType() == typeof(OrgTypeTreeNode))
				ctxMenu.MenuItems.Add(CHANGEATTRIB, new EventHandler(Menu_SelectedTree));
		}
		/// <summary>
		/// Dispatches on the item's caption; Delete picks the action by the selected node's kind,
		/// as the Delete key does.
		/// </summary>
		protected virtual void Menu_SelectedTree(object sender, System.EventArgs e) {
			MenuItem mi = (MenuItem)sender;
			if (String.Compare(mi.Text, ADD) == 0)
				AddValue();
			else if (String.Compare(mi.Text, ADDORG) == 0)
				AddOrg();
			else if (String.Compare(mi.Text, ADDORGTYPE) == 0)
				AddOrgType();
			else if (String.Compare(mi.Text, DELETE) == 0) {
				if (tvOrg.SelectedNode.GetType() == typeof(OrgTreeNode))
					DeleteOrg();
				else if (tvOrg.SelectedNode.GetType() == typeof(OrgTypeTreeNode))
					DeleteOrgType();
				else
					DeleteValue();
			} else if (String.Compare(mi.Text, CHANGEATTRIB) == 0)
				ChangeAttrib();
		}
      
        /// <summary>
        /// Selects the node under the pointer, or clears the selection on empty space, and builds
        /// the menu that MouseUp shows. Exceptions during the hit test or menu build are swallowed.
        /// </summary>
        private void tvOrg_MouseDown(object sender, MouseEventArgs e) {
			if (e.Button == MouseButtons.Right) {
				ctxMenu.MenuItems.Clear();
				TreeNode tn = null;
				try {
					tn = tvOrg.GetNodeAt(e.X, e.Y);
					tvOrg.SelectedNode = tn;
					BuildCtxMenuTree(tn);
				}
				catch {
				}
			}
		}
		private void tvOrg_MouseUp(object sender, MouseEventArgs e) {
			if (e.Button == MouseButtons.Right) {
				ctxMenu.Show(tvOrg, new Point(e.X, e.Y));
			}
		}
		/// <summary>
		/// After confirmation, the dialog opens with the current field names. On OK, every value of
		/// the type is deleted before the new field names are saved, and the in-memory context
		/// changes only if both steps succeed. The tree is rebuilt either way.
		/// </summary>
		private void ChangeAttrib() {
			if (tvOrg.SelectedNode == null) return;
			TreeNode tnRoot = tvOrg.SelectedNode;
			while (tnRoot.Parent != null)
				tnRoot = tnRoot.Parent;
			if (tnRoot.GetType() != typeof(OrgTypeTreeNode)) return;
			OrgTypeTreeNode tn = (OrgTypeTreeNode)tnRoot;

			if (MessageBox.Show(string.Format(Properties.Resources.Changing_the_attribute_will,
				tn.Type.Name), Properties.Resources.Change_Attribute, MessageBoxButtons.YesNo,
				MessageBoxIcon.Warning) == DialogResult.Yes) {
				ChangeAttributeForm caf = new ChangeAttributeForm();
				caf.AttrForm = AttrForm;

				caf.Attribute = m_sAttrib;
				caf.ACAttribute = m_Db.GetFieldTextAC(tn.Type.ID);
				caf.ShowDialog(Parent);
				if (!caf.Cancelled) {
					if (m_Db.DeleteAllValues(tn.Type.ID)) {
						if (m_Db.SaveFieldText(caf.Attribute, tn.Type.ID, caf.ACAttribute)) {
							m_sAttrib = caf.Attribute;
							m_sACAttrib = caf.ACAttribute;
							m_AttribType = tn.Type.ID;
						} else
							MessageBox.Show(Properties.Resources.Could_not_set_new_attribute_for + tn.Type.ID.ToString());
					} else
						MessageBox.Show(Properties.Resources.Could_not_delete_values_for_org + tn.Type.ID.ToString());
					RefreshOrgs();
				}
				caf.Dispose();
			}
		}
		#endregion

		/// <summary>
		/// Only Add Value is toggled: it is enabled whenever any node is selected, including a type
		/// node, where AddValue does nothing.
		/// </summary>
		private void DisableButtons() {
			DisableButton(tvOrg.SelectedNode != null, ADDVALUE);
		}
		/// <summary>
		/// Sets Enabled to bEnable on the first toolbar button whose tooltip equals sName; true
		/// enables it.
		/// </summary>
		private void DisableButton(bool bEnable, string sName) {
			for (int i = 0; i < toolBar1.Buttons.Count; i++) {
				if (toolBar1.Buttons[i].ToolTipText == sName) {
					toolBar1.Buttons[i].Enabled = bEnable;
					return;
				}
			}
		}
	}
}
