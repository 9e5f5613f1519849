/*
 * Dialog that edits the hierarchy levels of one organization type, writing every change straight
 * to the BUDatabase and then reloading the list from it. Database must be set before OrgType,
 * because the OrgType setter loads the levels at once. Add, delete, move and rename each call the
 * database and then LoadLevels, and EnableButtons keeps the buttons matched to the selection.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using DorteRen.Database;
using DorteRen.Utility;
using DorteRen.WinConsole;
using SolneNix.Utility;

namespace DorteRen.ERP
{
	/// <summary>
	/// Summary description for LevelForm.
	/// </summary>
	public class LevelForm : OKCancelForm
	{
		private System.Windows.Forms.ListView lvObjects;
		private System.Windows.Forms.Button btnAdd;
		private System.Windows.Forms.Button btnUp;
		private System.Windows.Forms.Button btnDown;
		private System.Windows.Forms.Button btnDelete;
		private System.Windows.Forms.ColumnHeader columnHeader2;
		private System.Windows.Forms.Button btnRename;
		private System.ComponentModel.IContainer components = null;
		private BUDatabase m_DB = null;
		private int m_iOrgType = 1;

		public BUDatabase Database
		{
			get
			{
				return m_DB;
			}
			set
			{
				m_DB = value;
			}
		}

		public int OrgType
		{
			get
			{
				return m_iOrgType;
			}
			set
			{
				m_iOrgType = value;
				LoadLevels();
			}
		}



		private void lvObjects_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			EnableButtons();
		}

		/// <summary>
		/// Commits an in-place rename by level ID, then reloads so the list shows what the database
		/// holds.
		/// </summary>
		private void lvObjects_AfterLabelEdit(object sender, System.Windows.Forms.LabelEditEventArgs e)
		{
			if (e.Label == null)
				return;
			OrgLevelListViewItem lvi = (OrgLevelListViewItem) lvObjects.Items[e.Item];
			m_DB.RenameLevel(lvi.Level.ID, e.Label);
			LoadLevels();
			EnableButtons();
		}

		public LevelForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			lvObjects.AfterLabelEdit += new LabelEditEventHandler (lvObjects_AfterLabelEdit);
			lvObjects.SelectedIndexChanged += new System.EventHandler(lvObjects_SelectedIndexChanged);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if ( disposing )
			{
				if ( components != null )
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			// A width of -2 makes the last column size itself to fill the rest of the list's
			// width.
			lvObjects.Columns[lvObjects.Columns.Count - 1].Width = -2;
			base.OnPaint (e);
		}
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LevelForm));
			this.lvObjects = new System.Windows.Forms.ListView();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.btnAdd = new System.Windows.Forms.Button();
			this.btnUp = new System.Windows.Forms.Button();
			this.btnDown = new System.Windows.Forms.Button();
			this.btnDelete = new System.Windows.Forms.Button();
			this.btnRename = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// btnOK
			// 
			resources.ApplyResources(this.btnOK, "btnOK");
			// 
			// btnCancel
			// 
			resources.ApplyResources(this.btnCancel, "btnCancel");
			// 
			// lvObjects
			// 
			resources.ApplyResources(this.lvObjects, "lvObjects");
			this.lvObjects.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																						this.columnHeader2});
			this.lvObjects.HideSelection = false;
			this.lvObjects.LabelEdit = true;
			this.lvObjects.MultiSelect = false;
			this.lvObjects.Name = "lvObjects";
			this.lvObjects.UseCompatibleStateImageBehavior = false;
			this.lvObjects.View = System.Windows.Forms.View.Details;
			// 
			// columnHeader2
			// 
			resources.ApplyResources(this.columnHeader2, "columnHeader2");
			// 
			// btnAdd
			// 
			resources.ApplyResources(this.btnAdd, "btnAdd");
			this.btnAdd.Name = "btnAdd";
			this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
			// 
			// btnUp
			// 
			resources.ApplyResources(this.btnUp, "btnUp");
			this.btnUp.Name = "btnUp";
			this.btnUp.Click += new System.EventHandler(this.btnUp_Click);
			// 
			// btnDown
			// 
			resources.ApplyResources(this.btnDown, "btnDown");
			this.btnDown.Name = "btnDown";
			this.btnDown.Click += new System.EventHandler(this.btnDown_Click);
			// 
			// btnDelete
			// 
			resources.ApplyResources(this.btnDelete, "btnDelete");
			this.btnDelete.Name = "btnDelete";
			this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
			// 
			// btnRename
			// 
			resources.ApplyResources(this.btnRename, "btnRename");
			this.btnRename.Name = "btnRename";
			this.btnRename.Click += new System.EventHandler(this.btnRename_Click);
			// 
			// LevelForm
			// 
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.btnDelete);
			this.Controls.Add(this.btnDown);
			this.Controls.Add(this.btnRename);
			this.Controls.Add(this.btnUp);
			this.Controls.Add(this.lvObjects);
			this.Controls.Add(this.btnAdd);
			this.Name = "LevelForm";
			this.Controls.SetChildIndex(this.btnAdd, 0);
			this.Controls.SetChildIndex(this.lvObjects, 0);
			this.Controls.SetChildIndex(this.btnUp, 0);
			this.Controls.SetChildIndex(this.btnRename, 0);
			this.Controls.SetChildIndex(this.btnOK, 0);
			this.Controls.SetChildIndex(this.btnDown, 0);
			this.Controls.SetChildIndex(this.btnDelete, 0);
			this.Controls.SetChildIndex(this.btnCancel, 0);
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Rebuilds the rows in the order GetOrgLevels returns them; a null or empty result leaves
		/// the list empty.
		/// </summary>
		private void LoadLevels()
		{
			lvObjects.Items.Clear();
			OrgLevel[] levels = m_DB.GetOrgLevels(m_iOrgType);
			if (levels == null)
				return;
			if (levels.Length == 0)
				return;

			for (int i=0; i<levels.Length; i++)
			{
				OrgLevelListViewItem lvi = new OrgLevelListViewItem(levels[i]);
				lvObjects.Items.Add(lvi);
			}
		}

		private void btnAdd_Click(object sender, System.EventArgs e)
		{
			m_DB.AddNewLevel(m_iOrgType);
			LoadLevels();
			// Selects the last row, where the new level appears after the reload, and opens it for
			// naming.
			lvObjects.Items[lvObjects.Items.Count - 1].Selected = true;
			EnableButtons();
			lvObjects.SelectedItems[0].BeginEdit();	
		}

		private void btnDelete_Click(object sender, System.EventArgs e)
		{
			if (lvObjects.SelectedItems.Count > 0)
			{
				OrgLevelListViewItem lvi = (OrgLevelListViewItem) lvObjects.SelectedItems[0];
				// Deletion goes by the level's Level value together with the org type, whereas
				// moves and renames use its ID.
				m_DB.DeleteLevel(lvi.Level.Level, m_iOrgType);
				LoadLevels();
				EnableButtons();
			}
		}

		private void btnUp_Click(object sender, System.EventArgs e)
		{
			if (lvObjects.SelectedItems.Count > 0)
			{
				OrgLevelListViewItem lvi = (OrgLevelListViewItem) lvObjects.SelectedItems[0];
				// Swaps names with the level listed above (IDs of one type need not be consecutive),
				// then reselects that level so the selection follows the moved name.
				int iOther = ((OrgLevelListViewItem) lvObjects.Items[lvi.Index - 1]).Level.ID;
				m_DB.SwapLevelName(lvi.Level.ID, iOther);
				LoadLevels();
				SelectLevel(iOther);
				EnableButtons();
			}
		}

		private void btnDown_Click(object sender, System.EventArgs e)
		{
			if (lvObjects.SelectedItems.Count > 0)
			{
				OrgLevelListViewItem lvi = (OrgLevelListViewItem) lvObjects.SelectedItems[0];
				int iOther = ((OrgLevelListViewItem) lvObjects.Items[lvi.Index + 1]).Level.ID;
				m_DB.SwapLevelName(lvi.Level.ID, iOther);
				LoadLevels();
				SelectLevel(iOther);
				EnableButtons();
			}
		}

		private void SelectLevel(int iLevel)
		{
			for (int i=0; i<lvObjects.Items.Count; i++)
			{
				OrgLevelListViewItem lvi = (OrgLevelListViewItem) lvObjects.Items[i];
				if (lvi.Level.ID == iLevel)
				{
					lvObjects.Items[i].Selected = true;
					return;
				}
			}
		}
				
		private void btnRename_Click(object sender, System.EventArgs e)
		{
			if (lvObjects.SelectedItems.Count > 0)
			{
				lvObjects.SelectedItems[0].BeginEdit();
			}
		}

		private void EnableButtons()
		{
			// All four buttons need a selection. Up is then turned off on the first row and Down
			// on the last, so with a single row both stay off.
			btnUp.Enabled = btnDown.Enabled = btnRename.Enabled = btnDelete.Enabled = lvObjects.SelectedItems.Count > 0;
			if (lvObjects.SelectedItems.Count > 0)
			{
				btnUp.Enabled = (lvObjects.SelectedItems[0] != lvObjects.Items[0]);
				btnDown.Enabled = (lvObjects.SelectedItems[0] != lvObjects.Items[lvObjects.Items.Count - 1]);
			}
		}
	}
}
