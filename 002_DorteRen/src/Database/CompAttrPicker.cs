/*
 * A Windows Forms control that loads a tree of object relations and their attributes from the
 * database and lets callers check or select entries and read them back as dotted paths or integer
 * IDs. Object-relation nodes carry m_oColor as ForeColor and attribute nodes keep the default
 * colour, and every kind test compares against that colour. BuildNodes queries one level at a time
 * and recurses, adding each object's attributes after its child objects. Checking cascades to
 * descendants, and with CheckDefault set, nodes whose path appears in the default lists are forced
 * back to unchecked. SelectItem walks a split path and can insert missing nodes at sorted
 * positions found by FindSpot.
 */
using System;
using System.Collections;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

using DorteRen.Database.Common;
using DorteRen.Database.Properties;

using SolneNix.QuabeRex;
using SolneNix.Utility;

namespace DorteRen.Database
{
    	/// <summary>
    	/// This control allows for the selection of computers and/or attributes
    	/// Tag of a node:
    	///		Computer - internal ID in metaobjrelations table
    	///		Attribute - internal ID within metaobjattrrelations table
    	/// </summary>
    	public class CompAttrPicker : System.Windows.Forms.UserControl
    	{
    		/// <summary>
    		/// m_bAttrib decides whether BuildNodes adds attribute children; m_bCheckChildren makes
    		/// Traverse stop at an included node instead of descending into it.
    		/// </summary>
    		private bool 
    			m_bAttrib = true,
    			m_bCheckChildren = true;
    		DorteRen.Database.SingleDatabase m_DB;
    		/// <summary>
    		/// SetImage looks names up here whenever the tree has an ImageList, so position i names
    		/// image i of that list.
    		/// </summary>
    		string[] m_ImageNames = null;
    
    		private bool m_bComputerOnly = false;
    		private bool m_bCheckDefault = false;
    		/// <summary>
    		/// Both default lists hold full dotted paths, each ending in "\r\n", as produced by
    		/// GetAllObjBNFs and GetAllAttrBNFs; the matching code depends on that terminator.
    		/// </summary>
    		private string m_sObjs = "";
    		private string m_sAttrs = "";
    		/// <summary>
    		/// Set once the refusal message has been shown, so it appears at most once for the life
    		/// of the control.
    		/// </summary>
    		private bool m_bDefaultMsg = false;
    
    		/// <summary>
    		/// The only marker separating object-relation nodes from attribute nodes; changing a
    		/// node's ForeColor changes how every query classifies it.
    		/// </summary>
    		private System.Drawing.Color m_oColor = System.Drawing.Color.DarkBlue;
    		/// <summary>
    		/// When true, BuildCtxMenu leaves ctxMenu's items untouched so a caller can supply its
    		/// own.
    		/// </summary>
    		private bool m_bOverride = false;
    
    		private DorteRen.Utility.ArrowTreeView CATree;
    
    		string m_OtherRoot = "";
    		public string OtherRoot
    		{
    			get{return m_OtherRoot;}
    			set
    			{
    				m_OtherRoot = value;
    				// Null becomes "" so BuildNodes can read Length without a check.
    				if(m_OtherRoot == null)m_OtherRoot = "";
    			}
    		}
    		
    		public bool OverrideContextMenu
    		{
    			get{return m_bOverride;}
    			set{m_bOverride = value;}
    		}
    		/// <summary>
    		/// Database and DB read and write the same field.
    		/// </summary>
    		public SingleDatabase Database
    		{
    			get{return m_DB;}
    			set{m_DB = value;}
    		}
    
    		public TreeView Tree
    		{
    			get{return CATree;}
    		}
    		
    		System.Windows.Forms.ContextMenu ctxMenu = new System.Windows.Forms.ContextMenu();
    
    		public string DefaultObjects
    		{
    			get{return m_sObjs;}
    			set
    			{
    				if(value == null)value = "";
    				m_sObjs = value;
    			}
    		}
    
    		public string DefaultAttributes
    		{
    			get{return m_sAttrs;}
    			set
    			{
    				if(value == null)value = "";
    				m_sAttrs = value;
    			}
    		}
    
    		public bool CheckDefault
    		{
    			get{return m_bCheckDefault;}
    			set{m_bCheckDefault = value;}
    		}
    
    		public bool ComputerOnly
    		{
    			get{return m_bComputerOnly;}
    			set
    			{
    				m_bComputerOnly = value;
    				// Also makes BuildNodes restrict the root query to the 'Computer' definition.
    				CATree.ShowRootLines = !value;
    			}
    		}
    
    		public TreeNodeCollection Nodes
    		{
    			get{return CATree.Nodes;}
    		}
    		
    		#region build control
    		private System.ComponentModel.Container components = null;
    		/// <summary>
    		/// Creates its own database from the connection string but loads nothing; the caller
    		/// must set options such as ComputerOnly, OtherRoot, Attributes and images, then call
    		/// BuildNodes(null).
    		/// </summary>
    		public CompAttrPicker()
    		{
    			this.InitializeComponent();
    			this.Init();
    
    			this.DB = new SingleDatabase(DorteRen.Database.LDMS.ConnectionString);
    		}
    
    		public CompAttrPicker(SingleDatabase db)
    		{
    			this.InitializeComponent();
    			this.Init();
    
    			this.DB = db;
    			// Loads the whole tree at once with the current defaults, so options set
    			// afterwards do not affect nodes already loaded.
    			this.BuildNodes(null);
    		}
    		private void Init()
    		{
    			this.CATree.Nodes.Clear();
    			this.CATree.BeforeCheck += new System.Windows.Forms.TreeViewCancelEventHandler(this.CATree_BeforeCheck);
    			this.CATree.MouseUp += new System.Windows.Forms.MouseEventHandler(this.CATree_MouseUp);
    			this.CATree.MouseDown += new System.Windows.Forms.MouseEventHandler(this.CATree_MouseDown);
    			this.CATree.ContextMenu = this.ctxMenu;
    			this.CATree.AfterCheck +=new TreeViewEventHandler(CATree_AfterCheck);
    		}
    
    		/// <summary>
    		/// The single menu item toggles expansion, and its label is chosen from whether the
    		/// node under the right-click is already expanded.
    		/// </summary>
    		private void BuildCtxMenu(bool bExpanded)
    		{
    			if(m_bOverride == false)
    			{
    				this.ctxMenu.MenuItems.Clear();
    				if(bExpanded)
    					this.ctxMenu.MenuItems.Add(Resources.Collapse,new EventHandler(this.Menu_Expand));
    				else
    					this.ctxMenu.MenuItems.Add(Resources.Expand,new EventHandler(this.Menu_Expand));
    			}
    		}
    
    		private void Menu_Draw(object sender, System.Windows.Forms.DrawItemEventArgs e)
    		{
    			System.Drawing.Brush b = Brushes.Black;
    			System.Drawing.Font f = new Font(this.CATree.Font.FontFamily,this.CATree.Font.Size,FontStyle.Bold);
    			e.Graphics.DrawString(this.ctxMenu.MenuItems[0].Text,f,b,e.Bounds.X,e.Bounds.Y);
    		}
    		/// <summary>
    		/// Acts on SelectedNode, which CATree_MouseUp sets to the node under the pointer on a
    		/// right-click.
    		/// </summary>
    		private void Menu_Expand(object sender, System.EventArgs e)
    		{
    			if(this.CATree.SelectedNode != null)
    			{
    				if(CATree.SelectedNode.IsExpanded)
    					this.CATree.SelectedNode.Collapse();
    				else
    					this.CATree.SelectedNode.Expand();
    			}
    		}
    		/// <summary>
    		/// Clean up any resources being used.
    		/// </summary>
    		protected override void Dispose(bool disposing)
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
    
    		#region Component Designer generated code
    		/// <summary>
    		/// Required method for Designer support - do not modify
    		/// the contents of this method with the code editor.
    		/// </summary>
    		private void InitializeComponent()
    		{
    			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CompAttrPicker));
    			this.CATree = new DorteRen.Utility.ArrowTreeView();
    			this.SuspendLayout();
    			// 
    			// CATree
    			// 
    			resources.ApplyResources(this.CATree, "CATree");
    			this.CATree.Name = "CATree";
    			this.CATree.PathSeparator = ".";
    			this.Controls.Add(this.CATree);
    			this.Name = "CompAttrPicker";
    			resources.ApplyResources(this, "$this");
    			this.ResumeLayout(false);
    		}
    		#endregion
    		
    		/// <summary>
    		/// Runs before MouseUp changes the selection, so the menu label is built from the node
    		/// under the pointer rather than the previous selection.
    		/// </summary>
    		private void CATree_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
    		{
    			if(e.Button == MouseButtons.Right)
    			{
    				TreeNode t = this.CATree.GetNodeAt(e.X,e.Y);
    				this.BuildCtxMenu(t != null && t.IsExpanded);
    			}
    		}
    
    		private void CATree_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
    		{
    			if(e.Button == MouseButtons.Right)
    				this.CATree.SelectedNode = this.CATree.GetNodeAt(e.X,e.Y);
    		}
    
    		private void CATree_AfterCheck(object sender, System.Windows.Forms.TreeViewEventArgs e)
    		{
    			// Programmatic Checked changes arrive with Action Unknown and are ignored here, so
    			// the assignments made in CheckAllChildNodes and UnCheckListed do not cascade a
    			// second time.
    			if(e.Action != TreeViewAction.Unknown)
    			{
    				if(e.Node.Checked)
    				{
    					if(CheckDefault)
    					{			
    						// UnCheckListed may reset e.Node.Checked to false; the cascade below
    						// then reads the new value and unchecks the children too.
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
    
    					// handle child nodes
    				if(e.Node.Nodes.Count > 0)
    				{
    					this.CheckAllChildNodes(e.Node,e.Node.Checked);
    				}
    
    			}
    		}
    
    		private void CATree_BeforeCheck(object sender, System.Windows.Forms.TreeViewCancelEventArgs e)
    		{
    			if(e.Action != TreeViewAction.Unknown)
    			{
    			}
    		}
    
    		/// <summary>
    		/// Keeps the tree filling the whole control on every layout pass.
    		/// </summary>
    		protected override void OnLayout(LayoutEventArgs levent)
    		{
    			base.OnLayout (levent);
    			this.CATree.Width = this.Width;
    			this.CATree.Height = this.Height;
    		}
    
    		public void Clear()
    		{
    			this.CATree.Nodes.Clear();
    		}
    #endregion
    		
    
    		#region Main properties
    
    		public bool Attributes
    		{
    			get{return m_bAttrib;}
    			set{m_bAttrib = value;}
    		}
    
    		public DorteRen.Database.SingleDatabase DB
    		{
    			get{return m_DB;}
    			set{m_DB = value;}
    		}
    		public ImageList Images
    		{
    			get{return this.CATree.ImageList;}
    			set{this.CATree.ImageList = value;}
    		}
    
    		public string[] ImageNames
    		{
    			get{return m_ImageNames;}
    			set{m_ImageNames = value;}
    		}
    		#endregion
    		
    		#region select items
    		private bool Traverse(ref ArrayList al, TreeNode nd,bool bAttrs, bool BNFs)
    		{
    			return Traverse(ref al,nd,bAttrs,BNFs,false);
    		}
    		/// <summary>
    		/// A node counts as included when BuildAll is set, when it is checked in checkbox mode,
    		/// or when it is selected otherwise; it is added only if its colour matches the
    		/// requested kind. With CheckChildren on, an included node ends the descent, so a
    		/// checked "Computer" whose children are also checked yields only "Computer".
    		/// </summary>
    		private bool Traverse(ref ArrayList al, TreeNode nd,bool bAttrs, bool BNFs, bool BuildAll)
    		{
    			if(al == null)
    				al = new ArrayList();
    
    			bool bIn = false;
    			if(BuildAll)
    				bIn = true;
    			else if(this.CATree.CheckBoxes)
    			{
    				if(nd.Checked)
    					bIn = true;
    			}
    			else if(nd.IsSelected)bIn = true;
    			
    			if(bIn)
    			{
    		
    				if(	(bAttrs && nd.ForeColor != this.m_oColor) || 
    					(bAttrs == false && nd.ForeColor == this.m_oColor))
    				{
    					int iTag = -1;
    					// Object tags are ints from GetInt, while attribute tags hold the raw
    					// column value; a Tag that is not a boxed int, or is null, leaves the ID
    					// at -1.
    					try{iTag = (int)nd.Tag;}catch{}
    					// FullPath joins the texts with the "." PathSeparator, for example
    					// "Computer.OS".
    					DataItem i = new DataItem(nd.FullPath,iTag);
    					al.Add(i);
    				}
    				if(CheckChildren && !BuildAll)
    					return true;
    			}
    
    			foreach(TreeNode ndT in nd.Nodes)
    			{
    				Traverse(ref al,ndT,bAttrs,BNFs,BuildAll);
    			}
    			return true;
    		}
    
    		private int[] GetSelectedItems(bool bAttr)
    		{
    			ArrayList al = new ArrayList();
    
    			foreach(TreeNode nd in this.CATree.Nodes)
    			{
    				Traverse(ref al,nd,bAttr,false);
    			}
    			return GetIntArr(al);
    		}
    		/// <summary>
    		/// Returns null instead of an empty array when nothing was collected, so callers of the
    		/// public getters must test for null.
    		/// </summary>
    		private int[] GetIntArr(ArrayList al)
    		{
    			if(al == null)return null;
    			if(al.Count == 0)return null;
    			int [] x = new int[al.Count];
    			for(int i=0;i<al.Count;i++)
    				x[i] = ((DataItem)al[i]).ID;
    
    			return x;
    		}
    		private string[] GetStringArr(ArrayList al)
    		{
    			if(al == null)return null;
    			if(al.Count == 0)return null;
    			string [] x = new string[al.Count];
    			for(int i=0;i<al.Count;i++)
    				x[i] = ((DataItem)al[i]).BNF;
    
    			return x;
    		}
    		private string[] GetSelectedBNFs(bool bAttr)
    		{
    			ArrayList al = new ArrayList();
    
    			foreach(TreeNode nd in this.CATree.Nodes)
    			{
    				this.Traverse(ref al,nd,bAttr,true);
    			}
    			return this.GetStringArr(al);
    		}
    		/// <summary>
    		/// Joins every path of the requested kind, each followed by "\r\n" including the last,
    		/// which is the format CheckUnlisted and UnCheckListed search; returns null when the
    		/// tree holds none.
    		/// </summary>
    		private string GetAllBNFs(bool bAttr)
    		{		
    			ArrayList al = new ArrayList();
    
    			foreach(TreeNode nd in this.CATree.Nodes)
    			{
    				this.Traverse(ref al,nd,bAttr,true,true);
    			}
    			string [] x =  GetStringArr(al);
    			if(x != null)
    			{
    				string s = "";
    				for(int i=0;i<x.Length;i++)
    					s += x[i] + "\r\n";
    
    				return s;
    			}
    			return null;
    
    		}
    		#region routines to retrieve selected THIS IS THE STUFF
    		/// <summary>
    		/// IDs come from METAOBJATTRRELATIONS_IDN for attributes and METAOBJRELATIONS_IDN for
    		/// objects.
    		/// </summary>
    		public int[] GetSelectedAttrOAs()
    		{
    			return GetSelectedItems(true);
    		}
    
    		public string[] GetSelectedAttrBNFs()
    		{
    			return GetSelectedBNFs(true);
    		}
    
    		public int[] GetSelectedObjRels()
    		{
    			return GetSelectedItems(false);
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
    		#endregion
    
    
    		/// <summary>
    		/// Checks everything not named in the given "\r\n"-terminated lists, the opposite of
    		/// the defaults.
    		/// </summary>
    		public void CheckAllUnlistedBNFs(string sObjs, string sAttrs)
    		{
    			foreach(TreeNode nd in CATree.Nodes)
    			{
    				CheckUnlisted(nd,sObjs,sAttrs);
    			}
    		}
    
    		private void CheckUnlisted(TreeNode nd, string sObjs, string sAttr)
    		{
    			if(nd.ForeColor == this.m_oColor)
    			{
    				// Prefixing "\n" to both sides anchors the match at a line start, so "OS" is
    				// not found inside "Computer.OS\r\n". A listed object is left unchecked and
    				// its children are examined; an unlisted one is checked together with its
    				// entire subtree.
    				if(("\n"+sObjs).IndexOf("\n"+nd.FullPath + "\r\n") > -1)
    				{
    					foreach(TreeNode ndN in nd.Nodes)
    					{
    						CheckUnlisted(ndN,sObjs,sAttr);
    					}
    				}
    				else
    				{
    					nd.Checked = true;
    					ExpandParents(nd);
    					CheckAllChildNodes(nd,true);
    				}
    			}
    			else
    			{
    				// An attribute is checked only when its path is absent from the attribute
    				// list.
    				if(("\n"+sAttr).IndexOf("\n"+nd.FullPath + "\r\n") == -1)
    				{
    					nd.Checked = true;
    					ExpandParents(nd);
    				}
    			}
    		}
    
    		/// <summary>
    		/// Returns true when the node's path is a whole line in the matching default list,
    		/// leaving it unchecked; otherwise it sets the node checked, so callers use it only on
    		/// nodes being checked. Example: s = "A.B\r\nB\r\n" and path "B": the first hit at 2
    		/// follows '.', so the search resumes at 3, finds 5, and s[4] is '\n', which means the
    		/// path is listed.
    		/// </summary>
    		private bool UnCheckListed(TreeNode nd)
    		{
    			if(m_bCheckDefault)
    			{
    				string s = "";
    				if(nd.ForeColor == m_oColor)
    					s = m_sObjs;
    				else
    					s = m_sAttrs;
    
    				int i = s.IndexOf(nd.FullPath + "\r\n");
    				if(i > -1)
    				{
    					while(i > -1)
    					{
    						if(i == 0)
    						{
    							nd.Checked = false;
    							break;
    						}
    						else if(s[i-1] == '\n')
    						{
    							nd.Checked = false;
    							break;
    						}
    						else
    						{
    							i = s.IndexOf(nd.FullPath+"\r\n",i+1);
    							if(i == -1)
    								nd.Checked = true;
    						}
    					}
    				}
    				else
    					nd.Checked = true;
    				return !nd.Checked;
    			}
    			return false;
    		}
    		#endregion
    		#region node routines
    		public bool CheckChildren
    		{
    			get{return m_bCheckChildren;}
    			set{m_bCheckChildren = value;}
    		}
    		public bool CheckBoxes
    		{
    			get{return CATree.CheckBoxes;}
    			set{CATree.CheckBoxes = value;}
    		}
    		/// <summary>
    		/// Root rows have PARENTREL_IDN &lt;= 0, and other rows match the parent's Tag. Every
    		/// object node is recursed into at once, so the full tree is read with one query per
    		/// object node plus one attribute query per non-root object node. Child objects come
    		/// before attributes, each sorted by DEF, which is the order FindSpot assumes.
    		/// </summary>
    		public void BuildNodes(TreeNode tnParent)
    		{
    			string sSQL = "SELECT A.METAOBJRELATIONS_IDN, B.DEF, A.BITMAP FROM METAOBJRELATIONS A, METAOBJECTS B " +
    				" WHERE A.METAOBJECTS_IDN = B.METAOBJECTS_IDN AND PARENTREL_IDN ";
    			if(tnParent == null)
    			{
    				sSQL += " <= 0";
    				if(ComputerOnly)
    					sSQL += " AND B.DEF = 'Computer'";
    				else if(OtherRoot.Length > 0)
    					sSQL += " AND B.DEF = '" + OtherRoot.Replace("'", "''") + "'";
    			}
    			else
    				sSQL += " = " + tnParent.Tag.ToString();
    
    			sSQL += " ORDER BY B.DEF";
    			DataTable dt = DB.Get_TableValues(sSQL);
    			if(dt != null)
    			{
    				for(int i=0;i<dt.Rows.Count;i++)
    				{
    					TreeNode t;
    					if(tnParent == null)
    						t = CATree.Nodes.Add((string)dt.Rows[i]["DEF"]);
    					else
    						t = tnParent.Nodes.Add((string)dt.Rows[i]["DEF"]);
    
    					t.Tag = SolneNix.QuabeRex.QuabeRex.GetInt(dt.Rows[i]["METAOBJRELATIONS_IDN"]);
    					t.ForeColor = m_oColor;
    
    					// A null BITMAP or any failure while setting the image is swallowed and
    					// the node keeps its default image.
    					try{this.SetImage(t,(string)(dt.Rows[i]["BITMAP"]));}catch{}
    
    					if(tnParent == null)
    					{
    						if(t.Text == "Computer")
    						{
    							t.Expand();
    						}
    					}
    					BuildNodes(t);
    				}
    			}
    			// Runs after the object loop, so attributes follow the child objects under
    			// tnParent; root nodes get no attributes.
    			if(Attributes && tnParent != null)
    				BuildAttributes(tnParent);
    
    		}
    
    		/// <summary>
    		/// A name with no case-insensitive match leaves the node's image indexes as they were.
    		/// </summary>
    		private void SetImage(TreeNode tn,string Name)
    		{
    			if(this.CATree.ImageList == null)return;
    			for(int i=0;i<m_ImageNames.Length;i++)
    			{
    				if(m_ImageNames[i].ToUpper() == Name.ToUpper())
    				{
    					tn.ImageIndex = i;
    					tn.SelectedImageIndex = i;
    					return;
    				}
    			}
    		}
    
    		/// <summary>
    		/// Attribute nodes keep the default ForeColor, which is what marks them as attributes
    		/// everywhere else.
    		/// </summary>
    		public void BuildAttributes(TreeNode tnParent)
    		{
    			if(tnParent == null)return;
    			string sSQL = "SELECT A.METAOBJATTRRELATIONS_IDN, B.DEF, B.DATATYPE FROM METAOBJATTRRELATIONS A, " + 
    						  " METAATTRIBUTES B " +
    						  " WHERE A.METAATTRIBUTES_IDN = B.METAATTRIBUTES_IDN" +
    						  " AND A.METAOBJRELATIONS_IDN = " + tnParent.Tag.ToString() +
    						  " ORDER BY B.DEF";
    
    			DataTable dt = DB.Get_TableValues(sSQL);
    			if(dt != null)
    			{
    				for(int i=0;i<dt.Rows.Count;i++)
    				{
    					TreeNode t = tnParent.Nodes.Add((string)dt.Rows[i]["DEF"]);
    					t.Tag = dt.Rows[i]["METAOBJATTRRELATIONS_IDN"];
    					if(this.CATree.ImageList != null)
    					{
    						string sBmp = "";
    						// Other data types leave sBmp empty, which matches no image unless an
    						// image name is empty.
    						switch(((string)dt.Rows[i]["DATATYPE"]).ToUpper())
    						{
    							case "VARCHAR":sBmp = "TEXT.BMP";break;
    							case "CHAR":sBmp = "TEXT.BMP";break;
    							case "DATETIME":sBmp = "DATE.BMP";break;
    							case "IMAGE":sBmp = "BINARY.BMP";break;
    							case "INT":sBmp = "BINARY.BMP";break;
    						}
    						SetImage(t,sBmp);
    					}
    				}
    			}
    		}
    
    		public void UnCheckAllNodes()
    		{
    			foreach(TreeNode nd in CATree.Nodes)
    			{
    				nd.Checked = false;
    				CheckAllChildNodes(nd,false);
    			}
    		}
    		/// <summary>
    		/// Recurses through every descendant. With CheckDefault on, a listed child is forced
    		/// back to unchecked, but its own children are still visited and checked one by one.
    		/// </summary>
    		private void CheckAllChildNodes(TreeNode treeNode, bool nodeChecked) 
    		{
    			foreach(TreeNode nd in treeNode.Nodes) 
    			{
    				nd.Checked = nodeChecked;
    
    				if(CheckDefault && nodeChecked)
    				{
    					// then need to make sure not in defaults!
    					if(UnCheckListed(nd))
    					{
    						nd.Checked = false;
    					}
    				}
    
    				if(nd.Nodes.Count > 0)
    				{
    					CheckAllChildNodes(nd,nodeChecked);
    				}
    			}
    		}
    
    		/// <summary>
    		/// Case-insensitive match on the direct children only; the first hit wins.
    		/// </summary>
    		private TreeNode FindNode(TreeNodeCollection nd, string s)
    		{
    			for(int i=0;i<nd.Count;i++)
    			{
    				if(nd[i].Text.ToUpper() == s.ToUpper())
    					return nd[i];
    			}
    			return null;
    		}
    		#endregion
    
    		#region selection
    
    		public void SelectItem(string BNF)
    		{
    			this.SelectItem(BNF,false,false);
    		}
    
    		/// <summary>
    		/// Each path segment is looked up one level deeper. With bCreate, a missing node is
    		/// inserted: intermediate segments are always objects, and the last segment is an
    		/// object only when bClass is set. Created nodes have no Tag, so Traverse reports their
    		/// ID as -1.
    		/// </summary>
    		public void SelectItem(string BNF, bool bCreate, bool bClass)
    		{
    			string [] x = ScanFileManipulate.SplitBNF(BNF);
    			if(x == null)return;
    
    			TreeNode nParent = null;
    			TreeNode nQual = null;
    			for(int i=0;i<x.Length;i++)
    			{
    				string s = x[i];
    				if(nParent == null)
    					nParent = this.FindNode(CATree.Nodes,s);
    				else
    					nParent = this.FindNode(nParent.Nodes,s);
    
    				// if null then node presently not in editor
    				if(nParent == null)
    				{
    					if(bCreate == false)return;
    
    					// then insert objects where they belong!
    					// first find correct node where it should go under (and also see if it exists in editor)
    					int j = -1;
    					if(i < x.Length - 1)
    						j = this.FindSpot(nQual,s,true);
    					else
    						j = this.FindSpot(nQual,s,bClass);
    
    
    					TreeNode t = new TreeNode(s,0,0);
    					if(bClass || i < x.Length - 1)
    						t.ForeColor = this.m_oColor;
    					// -2 means FindSpot met an existing node whose name differs only in case,
    					// so nothing is inserted or selected.
    					if(j == -2)return;
    					// FindSpot returns -1 for a null or empty parent, and the node is then
    					// appended to the parent or to the root.
    					if(j > -1)
    						nQual.Nodes.Insert(j,t);
    					else if(nQual != null)
    						nQual.Nodes.Add(t);
    					else
    						CATree.Nodes.Add(t);
    					nParent = t;
    				}
    				nQual = nParent;
    			}	
    			// The node is checked only when CheckChildren and CheckBoxes are both true;
    			// otherwise the call just expands its ancestors.
    			ExpandParents(nParent);
    			if(this.CheckChildren && this.CheckBoxes)
    			{
    				nParent.Checked = true;
    				this.CheckAllChildNodes(nParent,true);
    			}
    		}
    
    		/// <summary>
    		/// Starts at the parent, so the node itself stays collapsed while all its ancestors are
    		/// expanded.
    		/// </summary>
    		public void ExpandParents(TreeNode nd)
    		{
    			nd = nd.Parent;
    			while(nd != null)
    			{
    				nd.Expand();
    				nd = nd.Parent;
    			}
    
    		}
    
    		/// <summary>
    		/// Returns the index that keeps the section sorted. Object names are scanned from the
    		/// first child, and other names from the first attribute-coloured child. Example:
    		/// children Disk, OS (objects), Name, Size (attributes); inserting attribute "Owner"
    		/// starts at Name and returns 3 at Size, and inserting object "Mem" returns 1 at OS. An
    		/// equal name, ignoring case, returns -2.
    		/// </summary>
    		public int FindSpot(TreeNode parent, string Name, bool IsClass)
    		{	
    			if(parent == null)return -1;
    			if(parent.Nodes == null)return -1;
    
    			TreeNode t = null;
    			if(parent.Nodes.Count > 0)
    				t = parent.Nodes[0];
    			else
    			{
    				return -1;
    			}
    
    			if(IsClass == false)
    			{
    				for(int i=0;i<parent.Nodes.Count;i++)
    				{
    					if(parent.Nodes[i].ForeColor != m_oColor)
    					{
    						t = parent.Nodes[i];
    						break;
    					}
    				}
    			}
    
    			for(int i= parent.Nodes.IndexOf(t);i < parent.Nodes.Count;i++)
    			{		
    				int j = String.Compare(parent.Nodes[i].Text,Name,true);
    				if(j > 0)
    					return i;
    				else if(j == 0)
    					return -2;
    			}
    			// No greater name was found, so the count is the append position.
    			return parent.Nodes.Count;
    		}
    
    		/// <summary>
    		/// Pairs a node's full path with its integer tag while Traverse collects results.
    		/// </summary>
    		private class DataItem
    		{
    			public int ID = -1;
    			public string BNF = "";
    
    			public DataItem(string sBNF, int iID)
    			{
    				ID = iID;
    				BNF = sBNF;
    			}
    		}
    		#region selected items
    
    		/// <summary>
    		/// Both kind tests use the selected node's colour and return false when nothing is
    		/// selected.
    		/// </summary>
    		public bool IsAttrSelected
    		{
    			get
    			{
    				if(this.CATree.SelectedNode != null)
    				{
    					if(this.CATree.SelectedNode.ForeColor != m_oColor)
    						return true;
    				}
    				return false;
    			}
    		}
    		public bool IsCompSelected
    		{
    			get
    			{
    				if(this.CATree.SelectedNode != null)
    				{
    					if(this.CATree.SelectedNode.ForeColor == m_oColor)
    						return true;
    				}
    				return false;
    			}
    		}
    		public bool IsItemSelected
    		{
    			get
    			{
    				if(this.CATree.SelectedNode != null)
    					return true;
    				return false;
    			}
    		}
    		/// <summary>
    		/// Returns "" rather than null when nothing is selected.
    		/// </summary>
    		public string SelectedItemText
    		{
    			get
    			{
    				if(this.CATree.SelectedNode != null)
    					return this.CATree.SelectedNode.Text;
    				return "";
    			}
    		}
    		#endregion
    		#endregion
    	}
    }
