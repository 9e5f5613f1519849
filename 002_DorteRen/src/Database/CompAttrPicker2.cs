/*
 * A Windows Forms control that shows cached metadata objects and their attributes as a sorted
 * tree, lets the user check or select entries, and returns the BNF strings of the chosen entries.
 * BuildTree walks the objects from Cache, starting at Root, or at every object when Root is empty.
 * FindSpot keeps each level ordered, with child objects before attributes. Object nodes are told
 * apart from attribute nodes by their ForeColor, and every check, default and traversal routine
 * relies on that. Checks cascade down the tree and clear ancestors, and with CheckDefault on,
 * nodes listed in DefaultObjects or DefaultAttributes refuse to stay checked.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using DorteRen.Database.Common;
using DorteRen.Database.Properties;
using SolneNix.Utility;

namespace DorteRen.Database
{
	public class CompAttrPicker2 : UserControl
	{
		private DorteRen.Utility.ArrowTreeView CATree;
		private System.ComponentModel.IContainer components;

		public enum ROOTTYPES {COMPUTER,ASSET,DEVICE};
		
		public static readonly string [] ROOTNAMES = new string[] {"Computer","Asset Management","Device"};
		public static readonly string [] ASSETGROUPS = new string[] {"Assets","Contracts", "Global Lists","Invoices","Projects"};

		private bool m_bAttrib = true; 

		private System.Windows.Forms.ImageList imageList1;
		/// <summary>
		/// Marks object nodes: every node built or created for a SingleObject gets this ForeColor
		/// while attribute nodes keep the default, so UnCheckListed, CheckUnlisted and Traverse
		/// tell the two kinds apart by comparing against it.
		/// </summary>
		private Color m_oColor = Color.DarkBlue;
		private CachedMetaData m_Cache = null;
		/// <summary>
		/// Default lists matched against node FullPath by IsListed, so each entry must end with
		/// \r\n, as in the strings GetAllBNFs returns; a null value is stored as an empty list.
		/// </summary>
		private string m_sObjs = "", m_sAttrs = "";
		/// <summary>
		/// Name of the single object BuildTree starts from; an empty string builds one root per
		/// cached object, and null falls back to Computer.
		/// </summary>
		private string m_Root = "Computer";
		/// <summary>
		/// When true, a taken node stands for its whole subtree: Traverse stops descending there
		/// and SelectItem checks all descendants.
		/// </summary>
		private bool m_bCheckChildren = true;
		private string[] m_ImageNames = null;

		public bool CheckBoxes
		{
			get { return CATree.CheckBoxes; }
			set { CATree.CheckBoxes = value; }
		}
		public TreeView Tree
		{
			get { return CATree; }
		}

		private bool m_bDefaultMsg = false;
		private bool m_bCheckDefault = false;
		public string DefaultObjects
		{
			get { return m_sObjs; }
			set 
			{ 
				m_sObjs = value;
				if(m_sObjs == null)
					m_sObjs = "";
			}
		}

		public string DefaultAttributes
		{
			get { return m_sAttrs; }
			set 
			{ 
				m_sAttrs = value;
				if(m_sAttrs == null)
					m_sAttrs = "";
			}
		}

		public bool CheckDefault
		{
			get { return m_bCheckDefault; }
			set { m_bCheckDefault = value; }
		}
		
		public CachedMetaData Cache
		{
			get 
			{
				// Every read, including the ones BuildTree makes, calls UpdateModified before
				// returning the cache.
				if(m_Cache != null)
					m_Cache.UpdateModified();
				return m_Cache; 
			}

			set { m_Cache = value; }
		}
		public string Root
		{
			get { return m_Root; }
			set 
			{ 
				m_Root = value;
				if(m_Root == null)
					m_Root = "Computer";
			}
		}
		public CompAttrPicker2()
		{
			InitializeComponent();
			CATree.DragEnter+=new DragEventHandler(CATree_DragEnter);
			CATree.ItemDrag+=new ItemDragEventHandler(CATree_ItemDrag);
			CATree.AfterCheck+=new TreeViewEventHandler(CATree_AfterCheck);
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		public void Clear()
		{
			CATree.Nodes.Clear();
		}

		public bool Attributes
		{
			get { return m_bAttrib; }
			set { m_bAttrib = value; }
		}
		
		public ImageList Images
		{
			get { return CATree.ImageList; }
			set { CATree.ImageList = value; }
		}
		public string[] ImageNames
		{
			get { return m_ImageNames; }
			set { m_ImageNames = value;}
		}
		public bool CheckChildren
		{
			get { return m_bCheckChildren; }
			set {m_bCheckChildren = value;}
		}

		public bool LoadImages()
		{
			return LoadImages(Application.StartupPath + "\\resources\\inventory\\bmps\\");
		}
		public bool LoadImages(string sPath)
		{
			try
			{
				// Images are added in the same order as the names, so position i in m_ImageNames
				// is the image index SetImage assigns; any exception makes the method return
				// false.
				m_ImageNames = System.IO.Directory.GetFiles(sPath,"*.BMP");
				for(int i=0; i < m_ImageNames.Length; i++)
				{
					Image img;
					// Copying into a new Bitmap lets the source be disposed at once, since an
					// image from Image.FromFile keeps its file locked while it lives.
					using(Image src = Image.FromFile(m_ImageNames[i]))
						img = new Bitmap(src);
					m_ImageNames[i]= Path.GetFileName(m_ImageNames[i]);
					imageList1.Images.Add(img);
				}				
				CATree.ImageList = imageList1;
				return true;
			}
			catch
			{
				return false;
			}
			
		}
		/// <summary>
		/// A Root that GetObject cannot resolve gives an empty tree, because BuildNodes ignores a
		/// null object; only top-level nodes are expanded afterwards.
		/// </summary>
		public void BuildTree()
		{
			CATree.Nodes.Clear();
			if(m_Root.Length == 0)
			{
				ArrayList ar = Cache.AllObjects; 
				for(int i =0; i < ar.Count; i++)
				{
					SingleObject so = (SingleObject)ar[i];
					BuildNodes(null, ref so);
				}
			}
			else
			{
				SingleObject so = Cache.GetObject(m_Root);
				BuildNodes(null, ref so);
			}
			for( int i=0; i < CATree.Nodes.Count; i++)
				CATree.Nodes[i].Expand();
		}
		/// <summary>
		/// Creates the top-level node only when tn is null, since recursive calls pass the child
		/// node already made. Each child's subtree is finished before the child is inserted at its
		/// sorted place, and the attributes are inserted last.
		/// </summary>
		private void BuildNodes(TreeNode tn, ref SingleObject so)
		{
			if(so == null)
				return;
			if(tn == null)
			{
				tn = CATree.Nodes.Add(so.Name);
				tn.Tag = so;
				tn.ForeColor = m_oColor;
				SetImage(tn,so.Bitmap);
			}
			
			for(int i=0; i< so.Children.Count; i++)
			{
				TreeNode tnChild = new TreeNode((so.Children[i] as SingleObject).Name);
				tnChild.Tag = so.Children[i];
				tnChild.ForeColor = m_oColor;
				SingleObject soChild = (so.Children[i] as SingleObject);
				SetImage(tnChild,soChild.Bitmap);

				BuildNodes(tnChild,ref soChild);	
				tn.Nodes.Insert(Math.Max(0, FindSpot(tn,tnChild.Text,true)),tnChild);
			}
			BuildAttributes(tn,so);
		}

		private void SetImage(TreeNode tn, string Name)
		{
			if(CATree.ImageList == null)
				return;
			if(m_ImageNames == null)
				return;
			for (int i=0; i < m_ImageNames.Length; i++)
			{
				if(m_ImageNames[i].ToUpper()==Name.ToUpper())
				{
					tn.ImageIndex = i;
					tn.SelectedImageIndex = i;
					return;
				}
			}
			// Unmatched names, including the empty name given to attributes of unmapped types,
			// fall back to COMPUTER.BMP; if that is missing too, the node keeps its default image
			// and the recursion stops.
			if(Name != "COMPUTER.BMP")
				SetImage(tn,"COMPUTER.BMP");
		}
		public void BuildAttributes(TreeNode tnParent, SingleObject so)
		{
			if(tnParent == null)
				return;
			for(int i=0; i < so.Attributes.Count; i++)
			{
				SingleAttribute sa = (SingleAttribute)so.Attributes[i];
				TreeNode tn = new TreeNode(sa.Name);
				tn.Tag = sa;				
				if(CATree.ImageList != null)
				{
					string sType= "";
					// NVARCHAR gives TEXT.BMP and INT gives BINARY.BMP; any other type leaves an
					// empty name, which SetImage resolves to COMPUTER.BMP.
					switch(sa.Type.ToUpper())
					{
						case "VARCHAR":
						case "NVARCHAR":
						case "CHAR":
						case "NCHAR":
							sType= "TEXT.BMP";
							break;
						case "DATETIME":
							sType= "DATE.BMP";
							break;
						case "IMAGE":
						case "INT":
							sType= "BINARY.BMP";
							break;
					}
					SetImage(tn,sType );		
				}

				tnParent.Nodes.Insert(Math.Max(0, FindSpot(tnParent,sa.Name,false)),tn);
			}
		}
		/// <summary>
		/// Returns the index that keeps a level ordered as objects first, then attributes, each
		/// sorted by name ignoring case; -1 means no parent or no children. Example: with children
		/// Disk and Memory (objects) and Name and Serial (attributes), attribute Model starts
		/// scanning at Name and gets 2; object Network passes Disk and Memory, stops at the first
		/// attribute, and also gets 2.
		/// </summary>
		public int FindSpot(TreeNode parent, string Name, bool IsClass)
		{
			if(parent == null)
				return -1;
			if(parent.Nodes == null)
				return -1;
			TreeNode tnFound = null;
			if(parent.Nodes.Count >0)
				tnFound = parent.Nodes[0];
			else 
			{				
				return -1;
			}
			if(IsClass == false)
			{
				for(int i=0; i< parent.Nodes.Count; i++)
				{
					tnFound = parent.Nodes[i];
					if(parent.Nodes[i].Tag.GetType().ToString() != "DorteRen.Database.SingleObject")
					{
						break;
					}
				}
				if(parent.Nodes.IndexOf(tnFound) == parent.Nodes.Count-1 &&
					tnFound.Tag.GetType().ToString() == "DorteRen.Database.SingleObject")
					return parent.Nodes.Count;
			}
			for(int i= parent.Nodes.IndexOf(tnFound); i< parent.Nodes.Count; i++)
			{
				if(IsClass && parent.Nodes[i].Tag.GetType().ToString() != "DorteRen.Database.SingleObject")
					return i;
				int j = String.Compare(parent.Nodes[i].Text,Name,true);
				if(j>0 || j == 0)
					return i;
			}
			return parent.Nodes.Count;
		}

		protected virtual void CATree_DragEnter(object sender, DragEventArgs e)
		{
			// CATree_ItemDrag drags the node Tag itself, which is offered under its type's full
			// name, so items dragged from a picker match these formats.
			if(e.Data.GetDataPresent("DorteRen.Database.SingleObject") ||
				e.Data.GetDataPresent("DorteRen.Database.SingleAttribute"))
				e.Effect = DragDropEffects.All;
		}

		private void CATree_ItemDrag(object sender, System.Windows.Forms.ItemDragEventArgs e)
		{
			TreeNode tnDrag = e.Item as TreeNode;
			if(tnDrag != null)
			{
				DoDragDrop(tnDrag.Tag,System.Windows.Forms.DragDropEffects.Copy);
			}
		}

		#region Component Designer generated code
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CompAttrPicker2));
			this.CATree = new DorteRen.Utility.ArrowTreeView();
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.SuspendLayout();
			// 
			// CATree
			// 
			this.CATree.AllowDrop = true;
			resources.ApplyResources(this.CATree, "CATree");
			this.CATree.HideSelection = false;
			this.CATree.Name = "CATree";
			this.CATree.PathSeparator = ".";
			this.CATree.ShowRootLines = false;
			// 
			// imageList1
			// 
			this.imageList1.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
			resources.ApplyResources(this.imageList1, "imageList1");
			this.imageList1.TransparentColor = System.Drawing.Color.Magenta;
			// 
			// CompAttrPicker2
			// 
			this.Controls.Add(this.CATree);
			this.Name = "CompAttrPicker2";
			resources.ApplyResources(this, "$this");
			this.ResumeLayout(false);

		}
		#endregion

		#region TreeView functions
		public bool IsAttrSelected
		{
			get
			{
				if(CATree.SelectedNode != null)
				{
					if(CATree.SelectedNode.Tag.GetType().ToString() == "DorteRen.Database.SingleAttribute") 
						return true;
				}
				return false;
			}
		}
		public bool IsCompSelected
		{
			get
			{
				if(CATree.SelectedNode != null)
				{
					if(CATree.SelectedNode.Tag.GetType().ToString() == "DorteRen.Database.SingleObject") 
						return true;
				}
				return false;
			}
		}
		public SingleAttribute SelectedAttribute
		{
			get { if(IsAttrSelected) return CATree.SelectedNode.Tag as SingleAttribute; 
				 else return null; }
		}
		public SingleObject SelectedComponent
		{
			get { if(IsCompSelected) return CATree.SelectedNode.Tag as SingleObject;
				 else return null;}
		}
		/// <summary>
		/// Programmatic changes arrive with Action Unknown and are ignored, so the Checked
		/// assignments made below, in SelectItem or in CheckUnlisted do not re-enter this handler.
		/// </summary>
		private void CATree_AfterCheck(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			if(e.Action == TreeViewAction.Unknown)
				return;
			if(e.Node.Checked)
			{
				if(CheckDefault)
				{
					if(UnCheckListed(e.Node))
					{
						if(m_bDefaultMsg == false)
						{
							m_bDefaultMsg = true;
							MessageBox.Show(Resources.You_cannot_check_default_items);
						}
					}
				}
			}
			else
				UncheckParent(e.Node);
		
			if (e.Node.Nodes.Count > 0)
			{
				CheckAllChildNodes(e.Node, e.Node.Checked);
			}
		}
		/// <summary>
		/// Walks up from an unchecked node and clears every ancestor, so no parent stays checked
		/// once one of its descendants is not.
		/// </summary>
		private void UncheckParent(TreeNode nd)
		{
			if(nd.Checked)
				return;
			if(nd.Parent != null)
			{
				nd.Parent.Checked = false;
				UncheckParent(nd.Parent);
			}
		}

		private void CheckAllChildNodes(TreeNode treeNode, bool nodeChecked)
		{
			foreach (TreeNode node in treeNode.Nodes)
			{
				node.Checked = nodeChecked;
				if(CheckDefault && nodeChecked)
				{
					if(UnCheckListed(node))
					{
						node.Checked = false;
					}
				}
				if (node.Nodes.Count > 0)
				{
					// If the current node has child nodes, call the CheckAllChildsNodes method recursively.
					this.CheckAllChildNodes(node, nodeChecked);
				}
			}
		}
		/// <summary>
		/// Sets Checked to whether the node is absent from its default list (objects use
		/// DefaultObjects, attributes DefaultAttributes). It returns true when the node was listed
		/// and is now unchecked; without CheckDefault it changes nothing.
		/// </summary>
		private bool UnCheckListed(TreeNode nd)
		{
			if(m_bCheckDefault== true)
			{
				string s = "";
				if(nd.ForeColor== m_oColor)
					s = DefaultObjects;
				else
					s = DefaultAttributes;
				nd.Checked = !IsListed(s, nd.FullPath);
				return (nd.Checked == false);
			}
			return false;
		}
		public void SelectItem(string BNF)
		{
			SelectItem(BNF,false,false);
		}
		/// <summary>
		/// Walks the segments from SplitBNF level by level, matching case-insensitively. When a
		/// segment is missing, it either clears the selection and stops, or with bCreate adds a
		/// node. Segments before the last become objects, and the last one becomes an object only
		/// when bClass is set.
		/// </summary>
		public void SelectItem(string BNF, bool bCreate, bool bClass)
		{
			string []sTree = ScanFileManipulate.SplitBNF(BNF);
			
			if(sTree == null)
			{
				CATree.SelectedNode = null;
				return;
			}
			TreeNode find = null;
			TreeNode parent = null;
			for(int i=0; i < sTree.Length; i++)
			{
				string sSearch = sTree[i];
				if(find == null)
					find = FindNode(CATree.Nodes,sSearch);
				else
					find = FindNode(find.Nodes,sSearch);
				if(find == null)
				{
					if(bCreate == false)
					{
						CATree.SelectedNode = null;
						return;
					}
					int index= -1;
					if(i < sTree.Length-1)
						index = FindSpot(parent, sSearch, true);
					else
						index = FindSpot(parent, sSearch, bClass);

					TreeNode tn = new TreeNode(sSearch,0,0);
					if(bClass|| i < sTree.Length-1)
					{
						tn.ForeColor = m_oColor;
						tn.Tag = new SingleObject();
					}
					else
						tn.Tag = new SingleAttribute();
					if(index == -2) // not allowed.
						return;
					if(index > -1) // at spot.
					{
						parent.Nodes.Insert(index, tn);
						((SingleShared)tn.Tag).BNF = parent.FullPath + "." +tn.Text;
					}
					else if(parent != null) // add to end.
					{
						parent.Nodes.Add(tn);
						((SingleShared)tn.Tag).BNF = parent.FullPath + "." +tn.Text;
					}
					else
					{
						CATree.Nodes.Add(tn);
						((SingleShared)tn.Tag).BNF = tn.Text;
					}
					find = tn;
				}
				parent = find;
			}
			ExpandParents(find);
			if(CATree.SelectedNode != null)
				CATree.SelectedNode =  null; 
			CATree.SelectedNode =find;
			find.EnsureVisible();
			// These Checked changes are programmatic, so CATree_AfterCheck ignores them and the
			// subtree is checked here directly.
			if(CheckChildren && CheckBoxes)
			{
				find.Checked = true;
				CheckAllChildNodes(find,true);
			}
		}
		private TreeNode FindNode(TreeNodeCollection nd, string s)
		{
			for(int i=0; i < nd.Count; i++)
			{
				if(nd[i].Text.ToUpper() == s.ToUpper())
					return nd[i];
			}
			return null;
		}
		
		public void ExpandParents(TreeNode nd)
		{
			nd = nd.Parent;
			for(;nd != null; nd = nd.Parent)
			{
				nd.Expand();
			}
		}

		public string [] GetSelectedAttrBNFs()
		{
			return GetSelectedBNFs(true);
		}
		public string [] GetSelectedObjBNFs()
		{
			return GetSelectedBNFs(false);
		}
		public string GetAllAttrBNFs()
		{
			return GetAllBNFs(true);
		}
		public string GetAllObjBNFs()
		{
			return GetAllBNFs(false);
		}
		public void CheckAllUnlistedBNFs(string sObjs, string sAttrs)
		{
			foreach(TreeNode nd in CATree.Nodes)
			{
				CheckUnlisted(nd,sObjs, sAttrs);
			}
		}
		/// <summary>
		/// Listed object nodes are descended so their unlisted children can be checked, while an
		/// unlisted object is checked along with its whole subtree. Attribute nodes are checked
		/// only when they are absent from sAttr.
		/// </summary>
		private void CheckUnlisted(TreeNode nd, string sObjs, string sAttr)
		{
			if(nd.ForeColor == m_oColor)
			{
				if(IsListed(sObjs, nd.FullPath))
				{
					foreach(TreeNode nd1 in nd.Nodes)
						CheckUnlisted(nd1,sObjs, sAttr);
				}
				else
				{
					nd.Checked = true; 
					ExpandParents(nd);
					CheckAllChildNodes(nd,true);
				}
			}
			else if(!IsListed(sAttr, nd.FullPath))
			{
				nd.Checked = true; 
				ExpandParents(nd);
			}
		}
		private bool IsListed(string s, string sPath)
		{
			// Prefixing a newline lets the first entry match, and the trailing \r\n stops a path
			// from matching a longer one. Example: in Computer.OS\r\nComputer.BIOS\r\n,
			// Computer.BIOS is found but Computer.BI is not.
			return ("\n"+s).IndexOf("\n"+sPath+"\r\n") > -1;
		}
		/// <summary>
		/// Takes every node of the requested kind, ignoring checks and selection, and writes \r\n
		/// after each BNF, the list format IsListed expects; it returns null when there are none.
		/// </summary>
		private string GetAllBNFs(bool bAttr)
		{
			ArrayList al = new ArrayList();
			foreach(TreeNode nd in CATree.Nodes)
			{
				Traverse(ref al,nd, bAttr, true, true);
			}
			string [] s = GetStringArr(al);
			if(s != null)
			{
				String szReturn = "";
				for(int i=0; i <s.Length; i++)
					szReturn += s[i]+"\r\n";
				return szReturn;
			}
			return null;
		}

		private bool Traverse(ref ArrayList al, TreeNode nd, bool bAttrs, bool BNFs)
		{
			return Traverse(ref al, nd, bAttrs, BNFs, false);
		}
		/// <summary>
		/// A node is taken when BuildAll is set, when it is checked in checkbox mode, or otherwise
		/// when it is the selected node. It is added only if its ForeColor matches the requested
		/// kind.
		/// </summary>
		private bool Traverse(ref ArrayList al, TreeNode nd, bool bAttrs, bool BNFs, bool BuildAll)
		{
			if(al == null)
				al = new ArrayList();
			bool Process = false;
			if(BuildAll)
				Process = true;
			else if(CATree.CheckBoxes)
			{
				if(nd.Checked)
					Process = true;
			}
			else if(CATree.SelectedNode == nd) // not IsSelected: Mono's ShowDialog destroys the tree's handle, and IsSelected needs one
				Process = true;
			if(Process)
			{
				if((bAttrs && nd.ForeColor != m_oColor) ||
					(bAttrs == false && nd.ForeColor == m_oColor))
				{
					al.Add(nd.Tag);
				}
				// With CheckChildren on, a checked object yields only its own BNF and none of its
				// checked descendants.
				if(CheckChildren && !BuildAll)
					return true;
			}
			foreach(TreeNode n in nd.Nodes)
			{
				Traverse(ref al, n, bAttrs,BNFs,BuildAll);
			}
			return true;
		}
		private string [] GetStringArr(ArrayList al)
		{
			if(al == null)
				return null;
			if(al.Count == 0)
				return null;
			string [] s= new string[al.Count];
			for(int i =0; i < al.Count; i++)
				s[i]=((SingleShared)al[i]).BNF;
			return s;
		}
		private string [] GetSelectedBNFs(bool bAttr)
		{
			ArrayList al = new ArrayList();
			foreach(TreeNode nd in CATree.Nodes)
			{
				Traverse(ref al,nd, bAttr, true);
			}
			return GetStringArr(al);
		}
		#endregion
	}
}
