/*
 * Shows a metadata hierarchy from a CachedMetaDataBase as a TreeView and reports which items the
 * user picked. BuildTree walks the cache's architectures recursively through BuildNodes and
 * BuildAttributes. FindSpot keeps group nodes ahead of attribute nodes and sorts each run
 * case-insensitively. LoadImages must run before BuildTree, or SetImage assigns no icons. Group
 * nodes carry the colour m_oColor and attribute nodes keep the default colour; the check handlers,
 * UnCheckListed, CheckUnlisted and Traverse all tell the two kinds apart by that colour.
 * SelectItem finds (or creates) the node for a BNF path, and the Get...BNFs methods turn checked
 * or selected nodes back into BNF strings.
 */
using System;
using System.Collections;
using DorteRen.Database;
using System.Windows.Forms;
using System.ComponentModel;
using System.Reflection;
using System.Drawing;
using System.IO;


namespace DorteRen.Database.Common
{
	public class AttrPicker : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.TreeView CATree;
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Read through the Cache property, whose getter calls UpdateModified on every access, so
		/// the cache may rebuild itself before it is returned.
		/// </summary>
		private CachedMetaDataBase m_Cache = null;
		public static readonly string[] ROOTNAMES = new string[]{"Computer","Asset Management","Device"};
		public static readonly string[] ASSETGROUPS = new string[]{"Assets","Contracts","Global Lists","Invoices","Projects"};

		public enum ROOTTYPES
		{
			COMPUTER,ASSET,DEVICE
		}
		public bool CheckBoxes{get{return CATree.CheckBoxes;}set{CATree.CheckBoxes=value;}}
		public System.Windows.Forms.TreeView Tree{get{return CATree;}}

		/// <summary>
		/// Holds group full paths, one per line, each ending in "\r\n", as UnCheckListed matches
		/// them; null becomes "" so IndexOf never receives null.
		/// </summary>
		public string DefaultObjects
		{
			get{return m_sObjs;}
			set
			{
				m_sObjs = value;
				if(m_sObjs == null)m_sObjs="";
			}
		}
		public string DefaultAttributes
		{
			get{return m_sAttrs;}
			set
			{
				m_sAttrs = value;
				if(m_sAttrs == null)m_sAttrs="";
			}

		}
		public bool CheckDefault
		{
			get{return m_bCheckDefault;}
			set{m_bCheckDefault = value;}
		}
		public CachedMetaDataBase Cache
		{
			get
			{
				if(m_Cache != null)m_Cache.UpdateModified();
				return m_Cache;
			}
			set
			{
				m_Cache = value;
			}
		}

		string m_sObjs = "";
		string m_sAttrs = "";
		string m_Root = "Computer";
		string[] m_ImageNames = null;
		bool m_bCheckDefault = false;
		bool m_bAttrib = true;
		/// <summary>
		/// Marks group nodes. Colour is the only group-versus-attribute test in the check and
		/// traversal code, so new group nodes must get it.
		/// </summary>
		System.Drawing.Color m_oColor = Color.DarkBlue;
		bool m_bCheckChildren = true;
		private System.Windows.Forms.ImageList imageList1;
		/// <summary>
		/// Set after the first warning, so the message box appears at most once per control
		/// instance.
		/// </summary>
		bool m_bDefaultMsg = false;

		/// <summary>
		/// An empty string makes BuildTree show every architecture; null falls back to "Computer".
		/// </summary>
		public string Root{get{return m_Root;}set{m_Root=value;if(m_Root==null)m_Root="Computer";}}
		public MetaAttribute SelectedAttribute{get{if(IsAttrSelected)return(MetaAttribute)CATree.SelectedNode.Tag; else return null;}}
		public MetaGroup SelectedComponent{get{if(IsCompSelected)return(MetaGroup)CATree.SelectedNode.Tag; else return null;}}

		public AttrPicker()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			CATree.DragEnter += new DragEventHandler(CATree_DragEnter);
			CATree.ItemDrag += new ItemDragEventHandler(CATree_ItemDrag);
			CATree.AfterCheck += new TreeViewEventHandler(CATree_AfterCheck);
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
		public void Clear()
		{
			CATree.Nodes.Clear();
		}
		public bool Attributes{get{return m_bAttrib;}set{m_bAttrib = value;}}
		public System.Windows.Forms.ImageList Images{get{return CATree.ImageList;}set{CATree.ImageList=value;}}
		
		
		public string[] ImageNames{get{return m_ImageNames;}set{m_ImageNames = value;}}
		public bool CheckChildren {get{return m_bCheckChildren;}set{m_bCheckChildren=value;}}
		public bool LoadImages()
		{
			return LoadImages(Application.StartupPath+"\\resources\\inventory\\bmps\\");
		}
		public bool LoadImages(string sPath)
		{
			try
			{
				// The file array becomes the name table. Entry i matches image i in imageList1
				// because both are filled in the same loop order.
				m_ImageNames = System.IO.Directory.GetFiles(sPath, "*.BMP");
				for(int i = 0; i < m_ImageNames.Length; i++)
				{
					Image img;
					// Copying into a new Bitmap lets the using block dispose the image loaded from
					// the file, so the file is not held open.
					using(Image src = Image.FromFile(m_ImageNames[i]))
						img = new Bitmap(src);
					m_ImageNames[i] = Path.GetFileName(m_ImageNames[i]);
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
		public void BuildTree()
		{
			CATree.Nodes.Clear();
			// An empty root adds every architecture as its own top-level node.
			if(m_Root.Length == 0)
			{
				ArrayList archs = Cache.AllArchitectures;
				for(int i = 0; i < archs.Count; i++)
				{
					MetaGroup ma = (MetaGroup)archs[i];
					BuildNodes(null,ref ma);
				}
			}
			else 
			{
				// GetArchitecture returns null for an unknown name, and BuildNodes then returns at
				// once, leaving the tree empty.
				MetaGroup ma = Cache.GetArchitecture(m_Root);
				BuildNodes(null,ref ma);
			}
			for(int i = 0; i < CATree.Nodes.Count; i++)CATree.Nodes[i].Expand();
		}
		/// <summary>
		/// Creates the root node when tn is null. Each child group is filled recursively before it
		/// is inserted. Attributes are added last, so FindSpot can place them after all group
		/// siblings.
		/// </summary>
		private void BuildNodes(TreeNode tn, ref MetaGroup so)
		{
			if(so==null)return;
			if(tn== null)
			{
				tn = CATree.Nodes.Add(so.Name);
				tn.Tag = so;
				tn.ForeColor = m_oColor;
				SetImage(tn, so.Bitmap);
			}
			for(int i = 0; i < so.Children.Count; i++)
			{
				TreeNode s = new TreeNode(((MetaGroup)so.Children[i]).Name);
				s.Tag = so.Children[i];
				s.ForeColor = m_oColor;
				MetaGroup mg = (MetaGroup)so.Children[i];
				SetImage(s, mg.Bitmap);
				BuildNodes(s, ref mg);
				// Example: with children [Disk(g), Memory(g), Name(a)], group "Network" compares
				// after Disk and Memory, stops at the first attribute, and goes in at index 2.
				tn.Nodes.Insert(FindSpot(tn, s.Text,true),s);
			}

			BuildAttributes(tn, so);
		}
		/// <summary>
		/// Matches the loaded file names case-insensitively. Without a match it retries once with
		/// COMPUTER.BMP; the name check stops any further recursion.
		/// </summary>
		private void SetImage(TreeNode tn, string Name)
		{
			if(CATree.ImageList == null)return;
			if(m_ImageNames == null)return;
			
			for(int i = 0; i < m_ImageNames.Length; i++)
			{
				if(m_ImageNames[i].ToUpper() == Name.ToUpper())
				{
					tn.ImageIndex = i;
					tn.SelectedImageIndex = i;
					return;
				}
			}
			if(Name != "COMPUTER.BMP")SetImage(tn, "COMPUTER.BMP");
			return;
		}
		public void BuildAttributes(TreeNode tnParent, MetaGroup so)
		{
			if(tnParent == null)return;
			for(int j = 0; j < so.Attributes.Count; j++)
			{
				MetaAttribute ma = (MetaAttribute)so.Attributes[j];
				TreeNode tn = new TreeNode(ma.Name);
				tn.Tag = ma;
				if(CATree.ImageList != null)
				{
					string sName = "";
					// Types not listed here leave sName empty, so SetImage uses its fallback
					// image.
					switch(ma.Type)
					{
						case DATAFIELDTYPE.STRING:sName = "TEXT.GIF";break;
						case DATAFIELDTYPE.DATETIME: sName = "DATE.GIF";break;
						case DATAFIELDTYPE.IMAGE:
						case DATAFIELDTYPE.INT: sName = "BINARY.GIF"; break;
					}
					SetImage(tn, sName);
				}
				tnParent.Nodes.Insert(FindSpot(tnParent, ma.Name,false),tn);
			}
		}
		/// <summary>
		/// Returns the insertion index, or -1 when there is no parent or it has no children. For
		/// attributes, the first loop skips to the first non-group child; groups stop at the first
		/// attribute; otherwise the first child whose text is greater than or equal to Name
		/// (ignoring case) wins. Example: attribute "Size" among [Disk(g), Name(a), Type(a)] starts
		/// at Name, passes it, and returns 2 at Type.
		/// </summary>
		public int FindSpot(TreeNode parent, string Name, bool IsClass)
		{
			if( parent == null)return -1;
			if(parent.Nodes ==null)return -1;
			TreeNode tn = null;

			if(parent.Nodes.Count > 0)tn = parent.Nodes[0];
			else
			{
				return -1;
			}
			if(!IsClass)
			{
				for(int i = 0; i < parent.Nodes.Count; i++)
				{
					tn = parent.Nodes[i];
					if(!typeof(MetaGroup).IsAssignableFrom(parent.Nodes[i].Tag.GetType()))
					{
						break;
					}
				}
				// If the last child is still a group, every child is a group, so the attribute is
				// appended.
				if(parent.Nodes.IndexOf(tn) == parent.Nodes.Count-1 && typeof(MetaGroup).IsAssignableFrom(tn.Tag.GetType()))return parent.Nodes.Count;
			}
			for(int i = parent.Nodes.IndexOf(tn); i < parent.Nodes.Count; i++)
			{
				if(IsClass && !typeof(MetaGroup).IsAssignableFrom(parent.Nodes[i].Tag.GetType()))
				{
					return i;
				}
				int t = String.Compare(parent.Nodes[i].Text,Name,true);
				if(t > 0 || t== 0)
				{
					return i;
				}
			}
			return parent.Nodes.Count;
		}
		protected virtual void CATree_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
		{
			// Accepts drops whose data format matches the MetaGroup or MetaAttribute type name,
			// the kind of object ItemDrag puts in the drag data.
			if(e.Data.GetDataPresent("DorteRen.Database.MetaGroup") ||
				e.Data.GetDataPresent("DorteRen.Database.MetaAttribute"))
				e.Effect = DragDropEffects.All;
		}
		private void CATree_ItemDrag(object sender, ItemDragEventArgs e)
		{
			TreeNode tnDrag = e.Item as TreeNode;
			if(tnDrag != null)
			{
				// The node's Tag, a MetaGroup or MetaAttribute, becomes the drag data.
				DoDragDrop(tnDrag.Tag, DragDropEffects.Copy);
			}
		}
		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.CATree = new System.Windows.Forms.TreeView();
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.SuspendLayout();
			// 
			// CATree
			// 
			this.CATree.AllowDrop = true;
			this.CATree.Anchor = (System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right;
			this.CATree.HideSelection = false;
			this.CATree.ImageIndex = -1;
			this.CATree.Location = new System.Drawing.Point(0, 0);
			this.CATree.Name = "CATree";
			this.CATree.PathSeparator = ".";
			this.CATree.SelectedImageIndex = -1;
			this.CATree.ShowRootLines = false;
			this.CATree.Size = new System.Drawing.Size(256, 240);
			this.CATree.TabIndex = 1;
			// 
			// imageList1
			// 
			this.imageList1.ImageSize = new System.Drawing.Size(26, 18);
			this.imageList1.TransparentColor = System.Drawing.Color.Magenta;
			// 
			// CompAttrPicker2
			// 
			this.Controls.Add(this.CATree);
			this.Name = "CompAttrPicker2";
			this.Size = new System.Drawing.Size(256, 240);
			this.ResumeLayout(false);

		}
		#endregion
		/// <summary>
		/// Decided by the runtime type of the selected node's Tag; SelectedAttribute casts only
		/// after this check passes.
		/// </summary>
		public bool IsAttrSelected
		{
			get
			{
				if(CATree.SelectedNode != null)
				{
					if(typeof(MetaAttribute).IsAssignableFrom(CATree.SelectedNode.Tag.GetType()))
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
					if(typeof(MetaGroup).IsAssignableFrom(CATree.SelectedNode.Tag.GetType()))
						return true;
				}
				return false;
			}
		}

		private void CATree_AfterCheck(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			// Checked changes made from code raise this event with an Unknown action. Returning
			// here stops the cascades below from re-entering for every node they change.
			if(e.Action == TreeViewAction.Unknown)return;

			if(e.Node.Checked)
			{
				if(CheckDefault)
				{
					// UnCheckListed clears the check itself when the node appears in the default
					// lists.
					if(UnCheckListed(e.Node))
					{
						if(!m_bDefaultMsg)
						{
							m_bDefaultMsg = true;
							MessageBox.Show("You cannot check default items.  CyviVia needs them to function correctly.");
						}
					}
				}
			}
			else UncheckParent(e.Node);

			if(e.Node.Nodes.Count > 0)
			{
				CheckAllChildNodes(e.Node, e.Node.Checked);
			}

		}
		/// <summary>
		/// Walks up the ancestors, clearing each one, because a parent cannot stay checked once a
		/// child is unchecked.
		/// </summary>
		private void UncheckParent(TreeNode nd)
		{
			if(! nd.Checked)
			{
				if(nd.Parent != null)
				{
					nd.Parent.Checked = false;
					UncheckParent(nd.Parent);
				}
			}
		}
		/// <summary>
		/// When checking with CheckDefault on, any listed descendant is forced back off. Recursion
		/// still continues into it, so its own children are judged one by one.
		/// </summary>
		private void CheckAllChildNodes(TreeNode treeNode, bool nodeChecked) 
		{
			foreach (TreeNode tn in treeNode.Nodes) 
			{
				tn.Checked = nodeChecked;
				if(CheckDefault && nodeChecked)
				{
					if(UnCheckListed(tn))
					{
						tn.Checked = false;
					}
				}
				if(tn.Nodes.Count > 0) 
				{
					CheckAllChildNodes(tn, nodeChecked);
				}
			}
		}
		/// <summary>
		/// Chooses the object or attribute list by node colour and searches it for a whole line
		/// equal to FullPath. FullPath uses the "." separator set in InitializeComponent, so it
		/// reads like a BNF. Example: list "Computer\r\nComputer.Disk\r\n" and path
		/// "Computer.Disk"; "\n" is prefixed so the first line can match, the match lands at index
		/// 10, and the node is unchecked (returns true). A node not found is checked.
		/// </summary>
		private bool UnCheckListed(TreeNode nd)
		{
			if(m_bCheckDefault)
			{
				string s = "";
				if(nd.ForeColor == m_oColor)s = m_sObjs; 
				else s = m_sAttrs;
				int i = ("\n"+s).IndexOf("\n"+nd.FullPath+"\r\n");
				if(i > -1)
				{
					if(i == 0)nd.Checked = false;
					else if(s[i-1] == '\n')nd.Checked = false; 
					else nd.Checked = true;
				}
				else nd.Checked = true;
				return !nd.Checked;
			}
			return false;
		}
		public void SelectItem(string BNF)
		{
			SelectItem(BNF, false, false);
		}
 		/// <summary>
 		/// Normalises the BNF through the cache first. A missing item makes .BNF throw, and the
 		/// catch returns without any change. Each path segment is then matched case-insensitively
 		/// against the child nodes.
 		/// </summary>
 		public void SelectItem(string BNF, bool bCreate, bool bClass)
		{
			try
			{
				if(bClass)BNF = Cache.GetGroup(BNF).BNF;
				else BNF = Cache.GetAttribute(BNF).BNF;
			}
			catch
			{
				return;
			}
			string[] split = CachedMetaDataBase.SplitBNF(BNF);
			if(split == null)
			{
				CATree.SelectedNode = null;
				return;
			}
			TreeNode tnNew = null;
			TreeNode tnPrev = null;
			for(int i = 0; i < split.Length; i++)
			{
				string s = split[i];
				if(tnNew == null)tnNew = FindNode(CATree.Nodes, s);
				else tnNew = FindNode(tnNew.Nodes, s);
					
				if(tnNew == null)
				{
					if(!bCreate)
					{
						CATree.SelectedNode = null;
						return;
					}
					int iSpot = -1;
					// Segments before the last one are always placed and created as groups; only
					// the last can be an attribute.
					if (i < split.Length - 1) iSpot = FindSpot(tnPrev, s, true);
					else iSpot = FindSpot(tnPrev, s, bClass);
					TreeNode tmpNew = new TreeNode(s, 0, 0);
					if (bClass || i < split.Length - 1)
					{
						tmpNew.ForeColor = m_oColor;
						tmpNew.Tag = Cache.CreateNewGroup();
					}
					else tmpNew.Tag = Cache.CreateNewAttribute();

					if(iSpot == - 2)return;
					// FindSpot gives -1 when tnPrev is null or has no children, so the node is
					// added to tnPrev, or at the root when there is none.
					if(iSpot > -1)
					{
						tnPrev.Nodes.Insert(iSpot, tmpNew);
						((CacheItemBase)tmpNew.Tag).BNF = tnPrev.FullPath+"."+tmpNew.Text;
					}
					else if(tnPrev != null)
					{
						tnPrev.Nodes.Add(tmpNew);
						((CacheItemBase)tmpNew.Tag).BNF = tnPrev.FullPath+"."+tmpNew.Text;
					}
					else
					{
						CATree.Nodes.Add(tmpNew);
						((CacheItemBase)tmpNew.Tag).BNF = tmpNew.Text;
					}
					tnNew = tmpNew;

				}
				tnPrev = tnNew;
			}
			ExpandParents(tnNew);
			if(CATree.SelectedNode != null)CATree.SelectedNode = null;
			CATree.SelectedNode = tnNew;
			tnNew.EnsureVisible();
			// Setting Checked from code does not cascade (see AfterCheck), so the children are
			// checked explicitly here.
			if(CheckChildren && CheckBoxes)
			{
				tnNew.Checked = true;
				CheckAllChildNodes(tnNew, true);
			}
		}

		private TreeNode FindNode(TreeNodeCollection nd, string s)
		{
			for(int i = 0; i < nd.Count; i++)
			{
				if(nd[i].Text.ToUpper() == s.ToUpper())return nd[i];
			}
			return null;
		}
		public void ExpandParents(TreeNode nd)
		{
			nd = nd.Parent;
			while(nd != null)
			{
				nd.Expand();
				nd = nd.Parent;
			}
		}
		public string[] GetSelectedAttrBNFs()
		{
			return GetSelectedBNFs(true);
		}
		public string[] GetSelectedObjBNFs()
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

		/// <summary>
		/// Checks every node whose path is not in the given lists. A listed group is searched
		/// further; an unlisted group is checked with its whole subtree; listed attributes are left
		/// unchanged.
		/// </summary>
		public void CheckAllUnlistedBNFs(string sObjs, string sAttrs)
		{
			foreach(TreeNode tn in CATree.Nodes)
			{
				CheckUnlisted(tn, sObjs, sAttrs);
			}
		}
		private void CheckUnlisted(TreeNode nd, string sObjs, string sAttr)
		{
			if(nd.ForeColor == m_oColor)
			{
				if(("\n"+sObjs).IndexOf("\n"+nd.FullPath + "\r\n") > -1)//found in the list
				{
					foreach(TreeNode tn in nd.Nodes)CheckUnlisted(tn, sObjs, sAttr);
				}
				else //Select the offending item.  It's not in the list so let's initialize it
				{
					nd.Checked = true;
					ExpandParents(nd);
					CheckAllChildNodes(nd, true);
				}
			}
			else
			{
				if(("\n"+sAttr).IndexOf("\n"+nd.FullPath + "\r\n")==-1)
				{
					nd.Checked=true;
					ExpandParents(nd);
				}
			}
		}

		/// <summary>
		/// Collects every node of the requested kind whatever its check state, ending each BNF with
		/// "\r\n" (the format of DefaultObjects). Returns null when none are found.
		/// </summary>
		private string GetAllBNFs(bool bAttr)
		{
			ArrayList al = new ArrayList();
			foreach(TreeNode tn in CATree.Nodes)
			{
				Traverse(ref al, tn, bAttr, true, true);
			}
			string[] sDests = GetStringArr(al);
			if(sDests != null)
			{
				string sDest2 = "";
				for(int m = 0; m < sDests.Length; m++)sDest2= sDest2+sDests[m]+"\r\n";
				return sDest2;
			}
			return null;
		}


		// This method will search the tree and find the checked components
		// When bAttr == true, we are looking for attributes.  When false, classes
		private bool Traverse(ref ArrayList al, TreeNode nd, bool bAttrs, bool BNFs)
		{
			return Traverse(ref al, nd, bAttrs, BNFs, false);
		}
		/// <summary>
		/// A node counts as picked when BuildAll is set, when it is checked in checkbox mode, or
		/// when it is selected otherwise. With CheckChildren on and BuildAll off, the walk stops at
		/// a picked node. Example: a checked group Disk with a checked attribute Size yields Disk
		/// in the object list, but Size is never reached for the attribute list.
		/// </summary>
		private bool Traverse(ref ArrayList al, TreeNode nd, bool bAttrs, bool BNFs, bool BuildAll)
		{
			if(al == null)al = new ArrayList();
			bool bFound = false;
			if(BuildAll)bFound = true;
			else if(CATree.CheckBoxes)
			{
				if(nd.Checked)bFound = true;
			}
			else if(nd.IsSelected)bFound=true;
				 
			if(bFound) 
			{
				if((bAttrs && nd.ForeColor != m_oColor) || (!bAttrs && nd.ForeColor == m_oColor))
				{
					al.Add(nd.Tag);
				}
				if(CheckChildren && !BuildAll)return true; 
			}
			foreach(TreeNode tn in nd.Nodes)
			{
				Traverse(ref al, tn, bAttrs, BNFs, BuildAll);
			}

			return true;
		}
		/// <summary>
		/// Returns null for an empty list; each entry's Tag must be a CacheItemBase to supply its
		/// BNF.
		/// </summary>
		private string[] GetStringArr(ArrayList al)
		{
			if(al == null)return null;
			if(al.Count == 0)return null;
			string[] sRetVal = new string[al.Count];
			for(int i = 0; i < al.Count; i++)sRetVal[i] = ((CacheItemBase)al[i]).BNF;

			return sRetVal;
		}
		private string[] GetSelectedBNFs(bool bAttr)
		{
			ArrayList al = new ArrayList();
			foreach(TreeNode tn in CATree.Nodes)
			{
				Traverse(ref al, tn, bAttr, true);
			}
			return GetStringArr(al);
		}
	}
}
