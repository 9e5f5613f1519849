/*
 * A toolbar-hosted panel with a tree of product groups and products on one side and, on the other,
 * either a price list or a cost editor. Selecting a group node lists its direct products with
 * price, alternative-price flag and unused-days limit, each looked up for that group. Selecting a
 * product node, or double-clicking a list row, opens the cost editor instead. The editor's done
 * event sends the view back to the group list. One SoftwareCost instance supplies the groups,
 * configuration, money formatting and logging. Settings and Refresh toolbar buttons are matched by
 * their tooltip text.
 */
namespace DorteRen.ERP
{
	using SolneNix.QuabeRex;
	using DorteRen.SoftwareCost;
	using DorteRen.WinConsole;
	using Microsoft.Win32;
	using System;
	using System.Drawing;
	using System.Windows.Forms;

	/// <summary>
	/// Summary description for SoftwareCostCtl.
	/// </summary>
	public class SoftwareCostCtl : ELToolBarCtl
	{
		private System.Windows.Forms.Splitter splitter1;
		private System.Windows.Forms.TreeView tvProductTree;
		private System.Windows.Forms.ToolBarButton SettingsButton;
		private System.Windows.Forms.ToolBarButton RefreshButton;
		private System.Windows.Forms.ToolBarButton toolBarButton1;
		private System.Windows.Forms.ImageList ilImages;
		private DorteRen.SoftwareCost.SoftwareCost scSoftwareCost;
		private DorteRen.Utility.ListViewEx lvProductList;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ColumnHeader columnHeader2;
		private System.Windows.Forms.ColumnHeader columnHeader3;
		private System.Windows.Forms.ColumnHeader columnHeader4;
		private DorteRen.SoftwareCost.ProductCostEditCtl pceCostEdit;
		private System.Windows.Forms.ColumnHeader columnHeader9;
		private System.Windows.Forms.ColumnHeader columnHeader5;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Loaded in Initialize in this order, so the group image is index 0 and the product image
		/// index 1; if the group image fails to load, the product image takes index 0.
		/// </summary>
		private string sGroupIcon = Application.StartupPath + @"\resources\ERP\gifs\ProductGroup.gif";
		private string sProductIcon = Application.StartupPath + @"\resources\ERP\gifs\Product.gif";

		/// <summary>
		/// These texts serve as tooltips and also as the keys that ButtonClick and
		/// GetSmallImageName compare against.
		/// </summary>
		private string TT_SETTINGS = DorteRen.ERP.Properties.Resources.System_Settings;
		private string TT_REFRESH = DorteRen.ERP.Properties.Resources.Refresh;
		/// <summary>
		/// Set only after the tree is first loaded; SizeChanged checks it before resizing columns.
		/// </summary>
		private bool bDoneLoading = false;

		/// <summary>
		/// Default constructor
		/// </summary>
		public SoftwareCostCtl()
		{
			InitializeComponent();
			Initialize();
		}		
		/// <summary>
		/// Constructor when created in toolbar
		/// </summary>
		/// <param name="tb"></param>
		/// <param name="sName"></param>
		public SoftwareCostCtl(ToolBar tb,string sName):base(tb,sName)
		{
			InitializeComponent();
			Initialize();
		}
		/// <summary>
		/// The SoftwareCost instance is created before the tree is loaded and before the editor's
		/// done event is hooked, since both depend on it.
		/// </summary>
		private void Initialize()
		{
			LoadSmallImageList(Application.StartupPath + @"\resources\ERP\gifs");
			LoadLargeImageList(Application.StartupPath + @"\resources\ERP\gifs");
			BuildButtons();
			scSoftwareCost = new DorteRen.SoftwareCost.SoftwareCost();
			pceCostEdit.ProductCostEditCtlDone += new DorteRen.SoftwareCost.ProductCostEditCtlDoneEvent(pceCostEdit_ProductCostEditCtlDone);

			// Load Images:
			ilImages = new ImageList();
			try
			{
				ilImages.Images.Add(System.Drawing.Image.FromFile(sGroupIcon));
			}
			catch{}
			try
			{
				ilImages.Images.Add(System.Drawing.Image.FromFile(sProductIcon));
			}
			catch{}
			tvProductTree.ImageList = ilImages;

			// Now fill the treeview with data...
			LoadTree();
			bDoneLoading = true;

			// Log that we are done!
			scSoftwareCost.Log(Properties.Resources.Software_Cost_Console_Started);
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		protected override void BuildButtons()
		{
			// The buttons are created only on the first call; later calls reuse the same
			// instances.
			if(SettingsButton == null)
			{
				this.SettingsButton = new System.Windows.Forms.ToolBarButton();
				this.RefreshButton = new System.Windows.Forms.ToolBarButton();
				this.toolBarButton1 = new System.Windows.Forms.ToolBarButton();

				this.toolBarButton1.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
				this.SettingsButton.ToolTipText = TT_SETTINGS;
				this.RefreshButton.ToolTipText = TT_REFRESH;

				base.SetButtonImages();
			}
			base.BuildButtons();
		}
		public override void ShowButtons()
		{
			// The separator is added only when the toolbar already holds buttons, so it divides
			// them from Settings and Refresh.
			if(toolBar1.Buttons.Count > 0)
				toolBar1.Buttons.Add(toolBarButton1);
			toolBar1.Buttons.AddRange(
				new ToolBarButton[]
				{
					this.SettingsButton,
					this.RefreshButton});

			base.ShowButtons();
		}
		/// <summary>
		/// Maps the two tooltip texts to image names; any other name falls through to the base
		/// lookup.
		/// </summary>
		protected override string GetSmallImageName(string sName)
		{
			if(string.Compare(sName, TT_SETTINGS)==0)
				return "Options";
			else if(string.Compare(sName, TT_REFRESH)==0)
				return "Refresh";
			return base.GetSmallImageName(sName);
		}
		protected override void toolBar1_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
			// Clicks are ignored while this control is hidden.
			if(this.Visible==true)
			{
				if(string.Compare(e.Button.ToolTipText , TT_SETTINGS)==0)
				{
					SoftwareCostSettingsForm settingsForm = new SoftwareCostSettingsForm();
					settingsForm.LoadSettings(scSoftwareCost.GetConfiguration());
					settingsForm.ShowDialog();
					// The configuration is saved only when the settings form reports OK.
					if(settingsForm.OK)
					{
						scSoftwareCost.SaveConfiguration(settingsForm.GetSettings());
					}
					settingsForm.Close();
					settingsForm.Dispose();
				}
				else if(string.Compare(e.Button.ToolTipText, TT_REFRESH)==0)
				{
					this.Cursor = Cursors.WaitCursor;
					// Rebuilds the whole tree from the SoftwareCost data.
					LoadTree();
					this.Cursor = Cursors.Default;
				}
				else
					base.toolBar1_ButtonClick(sender, e);
			}
		}


		private void LoadTree()
		{
			// Only top-level groups are added here; AddProductGroup fills nested levels
			// recursively.
			tvProductTree.Nodes.Clear();
			ProductGroup [] PGS = scSoftwareCost.GetAllProductGroups();
			if(PGS != null)
			{
				for(int i=0;i<PGS.Length;i++)
				{
					tvProductTree.Nodes.Add(AddProductGroup(PGS[i]));
				}
			}
		}
		private TreeNode AddProductGroup(ProductGroup pg)
		{
			// Each group's products are added before its subgroups, each tagged with its object;
			// the tree is Sorted, so the display is alphabetical anyway.
			TreeNode TN = new TreeNode(pg.Name,0,0);
			TN.Tag = pg;
			Product [] Prods = pg.GetAllProducts();
			if(Prods != null)
			{
				for(int i=0;i<Prods.Length;i++)
				{
					TreeNode tnn = new TreeNode(Prods[i].Title,1,1);
					tnn.Tag = Prods[i];
					TN.Nodes.Add(tnn);
				}
			}

			ProductGroup [] PGs = pg.GetAllProductGroups();
			if(PGs != null)
			{
				for(int i=0;i<PGs.Length;i++)
				{
					TN.Nodes.Add(AddProductGroup(PGs[i]));
				}
			}


			return TN;
		}


		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SoftwareCostCtl));
			this.tvProductTree = new System.Windows.Forms.TreeView();
			this.splitter1 = new System.Windows.Forms.Splitter();
			this.lvProductList = new DorteRen.Utility.ListViewEx();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader5 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader9 = new System.Windows.Forms.ColumnHeader();
			this.pceCostEdit = new DorteRen.SoftwareCost.ProductCostEditCtl();
			this.SuspendLayout();
			// 
			// tvProductTree
			// 
			resources.ApplyResources(this.tvProductTree, "tvProductTree");
			this.tvProductTree.Name = "tvProductTree";
			this.tvProductTree.Sorted = true;
			this.tvProductTree.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvProductTree_AfterSelect);
			// 
			// splitter1
			// 
			resources.ApplyResources(this.splitter1, "splitter1");
			this.splitter1.Name = "splitter1";
			this.splitter1.TabStop = false;
			// 
			// lvProductList
			// 
			this.lvProductList.AllowColumnReorder = true;
			this.lvProductList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2,
            this.columnHeader3,
            this.columnHeader4,
            this.columnHeader5,
            this.columnHeader9});
			resources.ApplyResources(this.lvProductList, "lvProductList");
			this.lvProductList.DoubleClickActivation = false;
			this.lvProductList.FullRowSelect = true;
			this.lvProductList.Name = "lvProductList";
			this.lvProductList.Sorting = System.Windows.Forms.SortOrder.Ascending;
			this.lvProductList.UseCompatibleStateImageBehavior = false;
			this.lvProductList.View = System.Windows.Forms.View.Details;
			this.lvProductList.DoubleClick += new System.EventHandler(this.lvProductList_DoubleClick);
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = Properties.Resources.Title;
			// 
			// columnHeader2
			// 
			this.columnHeader2.Text = Properties.Resources.Version;
			// 
			// columnHeader3
			// 
			this.columnHeader3.Text = Properties.Resources.Publisher;
			// 
			// columnHeader4
			// 
			this.columnHeader4.Text = Properties.Resources.Alternative_Price;
			resources.ApplyResources(this.columnHeader4, "columnHeader4");
			// 
			// columnHeader5
			// 
			this.columnHeader5.Text = Properties.Resources.Use_Alternative_Price;
			// 
			// columnHeader9
			// 
			this.columnHeader9.Text = Properties.Resources.Unused_After;
			// 
			// pceCostEdit
			// 
			resources.ApplyResources(this.pceCostEdit, "pceCostEdit");
			this.pceCostEdit.Name = "pceCostEdit";
			// 
			// SoftwareCostCtl
			// 
			this.Controls.Add(this.pceCostEdit);
			this.Controls.Add(this.lvProductList);
			this.Controls.Add(this.splitter1);
			this.Controls.Add(this.tvProductTree);
			this.Name = "SoftwareCostCtl";
			resources.ApplyResources(this, "$this");
			this.SizeChanged += new System.EventHandler(this.SoftwareCostCtl_SizeChanged);
			this.ResumeLayout(false);

		}
		#endregion

		private void tvProductTree_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			this.Cursor = Cursors.WaitCursor;
			LoadDetailsPane(e.Node);
			this.Cursor = Cursors.Default;
		}

		private void LoadDetailsPane(TreeNode theNode)
		{
			lvProductList.Items.Clear();
			// A null node just shows the emptied list.
			if(theNode == null)
			{
				lvProductList.Visible = true;
			}
			else if(theNode.Tag is ProductGroup)
			{
				lvProductList.Visible = true;
				pceCostEdit.Visible = false;
				// Costs are looked up per group, so the same product can show different prices
				// under different groups.
				int iPGID = ((ProductGroup)theNode.Tag).ID;
				
				//Now add a listview item for every Prod.
				for(int i=0;i<theNode.Nodes.Count;i++)
				{
					// Only direct product children are listed; subgroup nodes are skipped.
					if(theNode.Nodes[i].Tag!=null && theNode.Nodes[i].Tag is Product)
					{
						Product prod = (Product)theNode.Nodes[i].Tag;
						ProductCost PC = prod.GetProductCost(iPGID);
						ListViewItem lvi = new ListViewItem(prod.Title);
						lvi.Tag = prod;
						lvi.SubItems.Add(prod.Version);
						lvi.SubItems.Add(prod.Publisher);
						lvi.SubItems.Add(scSoftwareCost.FormatMoneyToString(PC.Price));
						if(PC.UseAlternativePrice > 0)
						{
							lvi.SubItems.Add(Properties.Resources.yes1);
						}
						else
						{
							lvi.SubItems.Add(Properties.Resources.no);
						}

						// A limit of zero or less shows the default text instead of a number.
						if(PC.DaysNotUsedLimit > 0)
						{
							lvi.SubItems.Add(PC.DaysNotUsedLimit.ToString());
						}
						else
						{
							lvi.SubItems.Add(Properties.Resources.default1);
						}

						lvProductList.Items.Add(lvi);
					}
				}
				for(int i=0;i<lvProductList.Columns.Count;i++)
				{
					// Integer division splits the width evenly, e.g. a width of 600 across 6
					// columns gives 100 each, with any remainder dropped.
					lvProductList.Columns[i].Width = lvProductList.Width / lvProductList.Columns.Count;
				}
				lvProductList.Refresh();
			}
			else if(theNode.Tag is Product)
			{
				// A product node's cost is read for the group of its parent node.
				int iPGID = ((ProductGroup)theNode.Parent.Tag).ID;
				Product prod = (Product)theNode.Tag;
				ProductCost PC = prod.GetProductCost(iPGID);
				lvProductList.Visible = false;
				pceCostEdit.LoadProductCost(PC,prod);
				pceCostEdit.Visible = true;
			}
		}
		private void SoftwareCostCtl_SizeChanged(object sender, System.EventArgs e)
		{
			// Gotta do this or we crash unplesantly...
			if(bDoneLoading && lvProductList!=null)
			{
				for(int i=0;i<lvProductList.Columns.Count;i++)
				{
					lvProductList.Columns[i].Width = lvProductList.Width / lvProductList.Columns.Count;
				}
			}
		}

		private void pceCostEdit_ProductCostEditCtlDone()
		{
			// Reselect parent node
			if(tvProductTree.SelectedNode != null && tvProductTree.SelectedNode.Tag is Product && tvProductTree.SelectedNode.Parent != null)
			{
				// Setting SelectedNode raises AfterSelect, which reloads the pane; the explicit
				// reload below also covers a selection that does not change.
				tvProductTree.SelectedNode = tvProductTree.SelectedNode.Parent;
			}
			this.Cursor = Cursors.WaitCursor;
			LoadDetailsPane(tvProductTree.SelectedNode);
			this.Cursor = Cursors.Default;
			lvProductList.Visible = true;
			pceCostEdit.Visible = false;
		}

		private void lvProductList_DoubleClick(object sender, System.EventArgs e)
		{
			if(lvProductList.SelectedItems.Count > 0 && lvProductList.SelectedItems[0].Tag != null)
			{
				if(tvProductTree.SelectedNode != null && tvProductTree.SelectedNode.Tag != null)
				{
					// The list is shown only while a group is selected, so the selected node is
					// cast to ProductGroup to get the ID for the cost lookup.
					int iPGID = ((ProductGroup)tvProductTree.SelectedNode.Tag).ID;
					Product prod = (Product)lvProductList.SelectedItems[0].Tag;
					ProductCost PC = prod.GetProductCost(iPGID);
					lvProductList.Visible = false;
					pceCostEdit.LoadProductCost(PC,prod);
					pceCostEdit.Visible = true;
				}
			}
		}
	}
}
