/*
 * Lets a report user pick an organization type, then shows one auto-postback drop-down per level
 * of that type; each node picked is added to the Operations list. A second pair of lists holds the
 * levels chosen for sorting and their order. Page_Load takes the connection string from session
 * and creates the database object. It fills the type and sort lists only on first load, but
 * rebuilds the level drop-downs on every request. That rebuild also sets m_iTypes and the
 * attribute table and column fields, which BuildSQL, GetLevelsID and GetOrganizationTableAndColumn
 * read later, so those calls depend on a completed load. BuildSQL turns levels, sort choices and
 * picked nodes into SELECT, FROM, WHERE and ORDER text, with one fragment per level.
 */
namespace SolneNix.Web
{
	using System;
	using System.Collections;
	using System.Data;
	using System.Drawing;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;

	using DorteRen.Database;

	public class DepartmentSelect : System.Web.UI.UserControl
	{
		// Controls
		protected PlaceHolder LeftTable;
		/// <summary>
		/// Picked nodes, with text "LevelName.NodeName" and the node's map ID as value; read by
		/// GetScopes, GetOperations, GetOrgsRun and BuildSQL.
		/// </summary>
		protected ListBox Operations;
		protected Button Delete;
		protected ListBox AvailSort;
		protected Button SortAdd;
		protected Button SortDel;
		/// <summary>
		/// Ordered sort levels; each value is a level ID that BuildSQL uses as the alias suffix
		/// Z&lt;value&gt;.
		/// </summary>
		protected ListBox SelectSort;
		protected Button MoveUp;
		protected Button MoveDown;
		protected CheckBox chkMachine;
		protected Label AO_Error;
		protected DropDownList OrgTypes;
		protected Literal SelectOrgType;
		protected Literal SelectOrgReport;
		protected Literal SelectHowSort;
		protected Literal AvailOptions;
		protected Literal SelectedOptions;

		// Data Members
		private string m_sTableName = "Computer";
		/// <summary>
		/// Field text returned by GetFieldText for the current type; "SCOPES", in any case, selects
		/// the Scope table instead of a SingleAttribute lookup.
		/// </summary>
		private string m_sAttrib = "";
		private string m_sATable = "";
		private string m_sACol = "";
		private string m_sACAttrib = "";
		/// <summary>
		/// Default kept unless GetFieldTextAC returns a non-empty name for the current type.
		/// </summary>
		private string m_sACTable = "MP_AC_Devices";
		private string m_sACCol = "";

		// Database
		BUDatabase oDB;
		/// <summary>
		/// Level IDs in the order GetOrgLevels returns them; refilled on each BuildDynamics and
		/// still null on a request where no levels were found.
		/// </summary>
		int[] m_iTypes;

		private string m_sConn = "";

		private clsConString oCon;

		// Properties
		public string TableName
		{
			get { return m_sTableName; }
		}
		/// <summary>
		/// Returns the literal name, not m_sACTable, so it does not follow GetAttribute's changes.
		/// </summary>
		public string ACTablename
		{
			get { return "MP_AC_Devices"; }
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			AO_Error.ForeColor = Color.Red;
			// show controls
			SelectHowSort.Visible = AvailOptions.Visible = SelectedOptions.Visible = AvailSort.Visible = SortAdd.Visible = SortDel.Visible = SelectSort.Visible = MoveUp.Visible = MoveDown.Visible = false;

			EnsureChildControls();

			// create a session for use further
			LoadSessionState();

			// create database object with build to string
			oDB = new BUDatabase(oCon.ConString);

			// create static and dynamic controls
			if (!IsPostBack) BuildStatics();
			// Runs on postbacks too: the level drop-downs are created in code, so they must exist
			// again on each request for their SelectedIndexChanged handler to be wired, and
			// m_iTypes must be refilled for BuildSQL.
			BuildDynamics();

			LocalizePage();
		}

		private void LocalizePage()
		{
			SelectOrgType.Text = Resources.WebResources.SelectTheOrgType;
			SelectOrgReport.Text = Resources.WebResources.SelectOrgReport;
			SelectHowSort.Text = Resources.WebResources.SelectHowSort;
			Delete.Text = Resources.WebResources.Delete;
			AvailOptions.Text = Resources.WebResources.AvailableOptions;
			SelectedOptions.Text = Resources.WebResources.SelectedOptions;
			MoveUp.Text = Resources.WebResources.Up;
			MoveDown.Text = Resources.WebResources.Down;
		}


		#region Web Form Designer generated code

		/// <summary>
		/// Handles the selected index changed event for organization types
		/// </summary>
		private void OrgTypes_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Clears AvailSort, rebinds SelectSort to the new type's levels and rebuilds the
			// drop-downs; Operations is emptied because its nodes belong to the previous type.
			AvailSort.Items.Clear();
			BuildSelect();
			BuildDynamics();
			Operations.Items.Clear();
		}

		/// <summary>
		/// Raises the <see cref="Control.Init"/> event.
		/// </summary>
		/// <param name="e">An <see cref="EventArgs"/> that contains the event data.</param>
		protected override void OnInit(System.EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.OrgTypes.SelectedIndexChanged += new System.EventHandler(this.OrgTypes_SelectedIndexChanged);
			this.Load += new System.EventHandler(this.Page_Load);
		}

		#endregion
	

		void LoadSessionState()
		{					
			m_sConn = (string)Session["connectString"];

			oCon = new clsConString(this.Page);				
			// A missing or empty session value falls back to LDMS.ConnectionString.
			if (m_sConn == null) m_sConn = LDMS.ConnectionString;
			else 
				if (m_sConn.Length == 0) m_sConn = LDMS.ConnectionString;			
			oCon.ConString = m_sConn;
		}
		void BuildDynamics()
		{			
			LeftTable.Controls.Clear();
		
			int iID = 1;
			// An empty selection, such as before the type list is filled, falls back to
			// GetFirstOrgType; a non-numeric value would make Convert.ToInt32 throw.
			if (this.OrgTypes.SelectedValue == null  || this.OrgTypes.SelectedValue == "")
				iID = oDB.GetFirstOrgType();
			else iID = Convert.ToInt32(this.OrgTypes.SelectedValue);
			OrgLevel [] levels = oDB.GetOrgLevels(iID);		
			// With no levels the method returns before GetAttribute, so the attribute fields keep
			// their defaults.
			if (levels == null) return;
			if (levels.Length == 0) return;

			int iLevels = levels.Length;
			m_iTypes = new int[iLevels];

			for(int i=0;i<iLevels;i++)
			{
				// save the ID into the array
				m_iTypes[i] = levels[i].ID;
				TableRow oRow = new TableRow();
				oRow.Cells.Add(new TableCell());
				oRow.Cells[0].Text = levels[i].Name + ":";
				oRow.Cells[0].HorizontalAlign = HorizontalAlign.Right;
				
				DataTable tDT = oDB.GetIDsAndNamesForLevelForType(levels[i].ID,iID);
				
				DropDownList oDD = new DropDownList();
				// The level name becomes the control ID, which OnIndex_Changed uses as the prefix
				// of each Operations entry.
				oDD.ID = levels[i].Name;
				oDD.DataSource = tDT;
				oDD.DataValueField = "MP_BU_Maps_Idn";
				oDD.DataTextField = "BUName";
				oDD.DataBind();
				oDD.SelectedIndexChanged += new EventHandler(this.OnIndex_Changed);
				oDD.AutoPostBack = true;
				// make the width a little wider since most are name elements
				oDD.Width = Unit.Pixel(300);

				// Items are sorted first; the blank item is then appended and selected, so it
				// stays last and any real pick counts as a change that fires the event.
				SortDDL.SortDropDownList(oDD);

				ListItem Blank = new ListItem(" ", " ");
				oDD.Items.Add(Blank);
				oDD.SelectedIndex = oDD.Items.Count-1;
			
				oRow.Cells.Add(new TableCell());
				oRow.Cells[1].Controls.Add(oDD);							
				this.LeftTable.Controls.Add(oRow);			
			}
				
			GetAttribute();
												
		}
		void GetOrgTypes()
		{
			// get the organization types for the drop down
			OrgTypes.Items.Clear();
			OrgType[] Orgs = oDB.GetAllOrgTypesForReport();
			if (Orgs != null)
				if (Orgs.Length > 0)
				{	// populate labels and text boxes  
					for(int i=0;i<Orgs.Length;i++)											
						OrgTypes.Items.Add(new ListItem(Orgs[i].Name, Orgs[i].ID.ToString()));
						
				}	
		}
		void GetAttribute()
		{			
			int iID = 1;
			if (this.OrgTypes.SelectedValue == null || this.OrgTypes.SelectedValue == "")
				iID = oDB.GetFirstOrgType();
				else iID = Convert.ToInt32(this.OrgTypes.SelectedValue);
			m_sAttrib = oDB.GetFieldText(iID);
			if (m_sAttrib.Length > 0)
			{
				if (m_sAttrib.ToUpper() == "SCOPES")
				{
					m_sATable = "Scope";
					m_sACol = "Name";
				}
				else
				{
					SingleAttribute attrib = new SingleAttribute(oDB, m_sAttrib);
					m_sATable = attrib.Table;
					m_sACol = attrib.Column;
				}
			}
			m_sACAttrib = oDB.GetFieldTextAC(iID);
			if (m_sACAttrib.Length > 0)
			{
				SingleAttribute attrib = new SingleAttribute(oDB, m_sACAttrib);
				m_sACTable = attrib.Table;
				m_sACCol = attrib.Column;
			}
		}
		void BuildSelect()
		{			
			int iID = 1;
			if (this.OrgTypes.SelectedValue == null || this.OrgTypes.SelectedValue == "")
				iID = oDB.GetFirstOrgType();
			else iID = Convert.ToInt32(this.OrgTypes.SelectedValue);
			DataTable OrgLevelsDT = oDB.GetOrgLevelsAsDataTable(iID);
			SelectSort.DataSource = OrgLevelsDT;
			SelectSort.DataValueField = "MP_BU_Levels_Idn";
			SelectSort.DataTextField = "LevelName";
			SelectSort.DataBind();
		}
		void BuildStatics()
		{
			GetOrgTypes();
			BuildSelect();
		}

		public void OnIndex_Changed(Object sender, EventArgs e)
		{
			DropDownList name = (DropDownList)sender;

			// The blank " " entry is skipped; resetting to the blank afterwards lets the same node
			// be picked again and still raise a change.
			if (name.SelectedItem.Value != " ")
				Operations.Items.Add(new ListItem(name.ID.ToString()+"."+name.SelectedItem.Text.ToString(), name.SelectedItem.Value));
			name.SelectedIndex = name.Items.Count-1;
		}
	
		public void OnClick_Delete(Object sender, EventArgs e)
		{
			Button o = (Button)sender;
			
			// Walks backwards so removing an item does not shift the indexes of items not yet
			// visited.
			for (int i=Operations.Items.Count-1;i>=0;i--)
			{
				if (Operations.Items[i].Selected)
				{
					Operations.Items.Remove(Operations.Items[i]);
				}
			}			
		}
		public void OnClick_Sort(Object sender, EventArgs e)
		{
			Button o = (Button)sender;
			// Dispatches on the button ID; any ID other than "SortAdd" takes the remove branch.
			if (o.ID.ToString() == "SortAdd")
			{
				if (AvailSort.SelectedIndex != -1)
				{
					// Clears the target's selection because the moved item arrives still selected,
					// and a single-selection ListBox must not end up with two selected items.
					if (SelectSort.SelectedIndex != -1) SelectSort.SelectedItem.Selected = false;
					// ListItem equality compares text and value, so a level already in SelectSort
					// is not added twice.
					if (SelectSort.Items.Contains(new ListItem(AvailSort.SelectedItem.Text.ToString(), AvailSort.SelectedItem.Value.ToString()))) return;
					SelectSort.Items.Add(new ListItem(AvailSort.SelectedItem.Text.ToString(), AvailSort.SelectedItem.Value.ToString()));
					AvailSort.Items.Remove(AvailSort.SelectedItem);
				}
			}
			else
			{
				if (SelectSort.SelectedIndex != -1)
				{
					if (AvailSort.SelectedIndex != -1) AvailSort.SelectedItem.Selected = false;
					AvailSort.Items.Add( SelectSort.SelectedItem );
					SelectSort.Items.Remove(SelectSort.SelectedItem);
				}
			}
		}	
		public void OnClick_Move(Object sender, EventArgs e)
		{
			Button o = (Button)sender;
			if (SelectSort.SelectedIndex != -1)
			{
				if (o.ID.ToString() == "MoveUp")
				{
					if (SelectSort.SelectedIndex > 0)
					{
						// Swaps the text and value of neighbouring items instead of the items
						// themselves and moves the selection along; for example, [A,B,C] with B at
						// index 1 moved up becomes [B,A,C] with index 0 selected.
						ListItem ToSwap = new ListItem(SelectSort.SelectedItem.Text.ToString(), SelectSort.SelectedItem.Value.ToString());
						SelectSort.Items[SelectSort.SelectedIndex].Text = SelectSort.Items[SelectSort.SelectedIndex-1].Text;
						SelectSort.Items[SelectSort.SelectedIndex].Value = SelectSort.Items[SelectSort.SelectedIndex-1].Value;
						SelectSort.Items[SelectSort.SelectedIndex-1].Text = ToSwap.Text;
						SelectSort.Items[SelectSort.SelectedIndex-1].Value = ToSwap.Value;
						SelectSort.SelectedIndex = SelectSort.SelectedIndex-1;
					}
				}
				else
				{
					if (SelectSort.SelectedIndex < SelectSort.Items.Count-1)
					{
						ListItem ToSwap = new ListItem(SelectSort.SelectedItem.Text.ToString(), SelectSort.SelectedItem.Value.ToString());
						SelectSort.Items[SelectSort.SelectedIndex].Text = SelectSort.Items[SelectSort.SelectedIndex+1].Text;
						SelectSort.Items[SelectSort.SelectedIndex].Value = SelectSort.Items[SelectSort.SelectedIndex+1].Value;
						SelectSort.Items[SelectSort.SelectedIndex+1].Text = ToSwap.Text;
						SelectSort.Items[SelectSort.SelectedIndex+1].Value = ToSwap.Value;
						SelectSort.SelectedIndex = SelectSort.SelectedIndex+1;
					}
				}
			}
		}

		public string GetScopes()
		{
			string t = "";
			
			for (int i = 0; i < Operations.Items.Count; i++ )
			{
				// Comma-joins the picked map IDs, for example "12,15"; no picks gives "".
				t = t + string.Format("{0}{1}", (i > 0 ? "," : ""), Operations.Items[i].Value);
			}
			return t;
		}
		public int GetOrganizationType()
		{
			int iID = 1;
			if (this.OrgTypes.SelectedValue == null || this.OrgTypes.SelectedValue == "")
				iID = oDB.GetFirstOrgType();
			else iID = Convert.ToInt32(this.OrgTypes.SelectedValue);
			return iID;
		}
		public int GetLevelsID()
		{
			// Falls back to 2 when no levels were loaded; otherwise returns the first, top level
			// ID.
			int iID = 2;
			if (m_iTypes != null)
				if (m_iTypes.Length != 0)
					iID = m_iTypes[0];		

			return iID;
		}
		public string GetOrganizationTableAndColumn(DorteRen.Utility.LDPRODUCT prod)
		{
			string tbl = m_sATable;
			string col = m_sACol;
			// The asset product uses the AC table and column filled by GetAttribute.
			if (prod == DorteRen.Utility.LDPRODUCT.asset)
			{
				tbl = m_sACTable;
				col = m_sACCol;
			}
			return string.Format("{0}.{1}", tbl, col);
		}		
		/// <summary>
		/// sWhere is not cleared on entry: any incoming text is kept as a prefix, followed by " AND
		/// ". The other outputs are overwritten.
		/// </summary>
		public void BuildSQL(ref string sSelect, ref string sFrom, ref string sWhere, ref string sOrder, ref string sHeaders, DorteRen.Utility.LDPRODUCT prod = DorteRen.Utility.LDPRODUCT.All)
		{	
			int iID = 1;
			if (this.OrgTypes.SelectedValue == null || this.OrgTypes.SelectedValue == "")
				iID = oDB.GetFirstOrgType();
				else iID = Convert.ToInt32(this.OrgTypes.SelectedValue);
			
			try
			{
				string tblCompareWith = "Computer";
				string attribTable = m_sATable;
				string attribColumn = m_sACol;
				string sAttribName = m_sAttrib;
				if (prod == DorteRen.Utility.LDPRODUCT.asset)
				{
					tblCompareWith = "MP_AC_Devices";
					attribTable = m_sACTable;
					attribColumn = m_sACCol;
					sAttribName = m_sACAttrib;
				}


				// get the results	
				sSelect = "";
				sOrder = "";
				sHeaders = "";
				sFrom = "";
				
				// because we rotate
				string[] sSelects = new string[m_iTypes.Length];
				string[] sFroms = new string[m_iTypes.Length];
				string[] sWheres = new string[m_iTypes.Length];
				string[] sOrders = new string[m_iTypes.Length];
							
				if (sFrom.Length > 0) sFrom = sFrom + ", ";	
				sFrom = sFrom + attribTable + " AY, ";					
				if (sWhere.Length > 0) sWhere = sWhere + " AND ";
				// Matches the attribute column against X1.Value with '*' turned into the SQL
				// wildcard '%'. Scopes join through ScopeComputer AZ to AX's Computer_Idn; any
				// other attribute joins on <table>_Idn. AX does not appear in the FROM text built
				// here.
				if (sAttribName.ToUpper() == "SCOPES")
				{
					sFrom = sFrom + " ScopeComputer AZ, ";	
					sWhere = sWhere + " AY." + attribColumn + " LIKE REPLACE(X1.Value, '*', '%') AND AY.Scope_Idn = AZ.Scope_Idn AND AZ.Computer_Idn = AX.Computer_Idn ";				
				}
				else sWhere = sWhere + " AY." + attribColumn + " LIKE REPLACE(X1.Value, '*', '%') AND AY."+tblCompareWith+"_Idn = AX."+tblCompareWith+"_Idn ";
				int[] iVals = new int[m_iTypes.Length];

				// dump base amount, then from base to n-1 in earlier
				for(int j=0;j<m_iTypes.Length;j++)
				{
					sFroms[j] = sFrom;
					sWheres[j] = sWhere;
					sSelects[j] = sSelect;
					sOrders[j] = sOrder;
					if (this.SelectSort.Items.Count > 0)
					{
						for(int i=0;i<SelectSort.Items.Count;i++)
						{
							ListItem li = SelectSort.Items[i];
							// Sort levels deeper than j select '' under the same alias, so every
							// fragment has the same columns; for example, sort values 3,4 with j=0
							// give "Z3.BUName as Z3,  '' as Z4".
							if (i > j)
								sSelects[j] = sSelects[j] + " '' "; 
							else
								sSelects[j] = sSelects[j] + " Z" + li.Value.ToString() + ".BUName ";					
							sSelects[j] = sSelects[j] + "as Z" + li.Value.ToString();					
							sOrders[j] = sOrders[j] + "  Z" + li.Value.ToString();
							// Headers are built once, from fragment 0, with the level names
							// separated by CRLF.
							if (j == 0)
								sHeaders = sHeaders + li.Text;
							// Whether a separator follows is decided by comparing with the last
							// item's value, not its index.
							if (li.Value.ToString() != SelectSort.Items[SelectSort.Items.Count-1].Value.ToString())
							{
								sSelects[j] = sSelects[j] + ", ";
								sOrders[j] = sOrders[j] + ", ";
								if (j == 0) sHeaders = sHeaders + "\r\n";
							}
						}
						if (m_iTypes.Length != 0)	
						{
							sFroms[j] = sFroms[j] + " MP_BU_Map_Values X1, ";
							if (sWheres[j].Length > 0) sWheres[j] = sWheres[j]+" AND "; 							
							sWheres[j] = sWheres[j] + " X1.MP_BU_Maps_Idn = Z"+ m_iTypes[j].ToString()+ ".MP_BU_Maps_Idn ";						
							for(int i=0;i<=j;i++) 
							{
								sFroms[j] = sFroms[j] + " MP_BU_Maps Z" + m_iTypes[i].ToString() + ", ";
								iVals[j] = m_iTypes[i];
								if (i == j)
									sWheres[j] = sWheres[j] + " AND Z"+m_iTypes[i].ToString()+".MP_BU_Levels_Idn = " + m_iTypes[i].ToString() + "  AND Z"+m_iTypes[i].ToString()+".MP_BU_OrgType_Idn = "+ iID.ToString() +" ";
								if (i > 0)
									sWheres[j] = sWheres[j] + " AND Z" + m_iTypes[i-1].ToString()+".MP_BU_Maps_Idn = Z"+ m_iTypes[i].ToString() +".Parent_Idn  AND Z"+m_iTypes[i-1].ToString()+".MP_BU_OrgType_Idn = "+ iID.ToString()+" ";
							}
							// Drops the trailing comma left by the last table in the list.
							sFroms[j] = sFroms[j].Substring(0, sFroms[j].LastIndexOf(",")) + " ";
						}
					}		
					else // just do the parent and child elements
						if (this.Operations.Items.Count > 0)
					{
						if (m_iTypes.Length != 0)
						{
							sFroms[j] = sFroms[j] + " MP_BU_Map_Values X1, ";	
							if (sWheres[j].Length > 0) sWheres[j] = sWheres[j]+" AND "; 							
							sWheres[j] = sWheres[j] + " X1.MP_BU_Maps_Idn = Z"+ m_iTypes[j].ToString()+ ".MP_BU_Maps_Idn ";		// the last join for the attribute						
							for(int i=0;i<=j;i++) 
							{
								sFroms[j] = sFroms[j] + " MP_BU_Maps Z" + m_iTypes[i].ToString() + ", ";
								iVals[j] = m_iTypes[i];
								if (i == j)
									sWheres[j] = sWheres[j] + " AND Z"+m_iTypes[i].ToString()+".MP_BU_Levels_Idn = " + m_iTypes[i].ToString() + "  AND Z"+m_iTypes[i].ToString()+".MP_BU_OrgType_Idn = "+ iID.ToString() +" ";
								if (i > 0)
									sWheres[j] = sWheres[j] + " AND Z" + m_iTypes[i-1].ToString()+".MP_BU_Maps_Idn = Z"+ m_iTypes[i].ToString() +".Parent_Idn  AND Z"+m_iTypes[i-1].ToString()+".MP_BU_OrgType_Idn = "+ iID.ToString()+" ";
							}
							sFroms[j] = sFroms[j].Substring(0, sFroms[j].LastIndexOf(",")) + " ";
						}
					}
					sWheres[j] = sWheres[j].TrimEnd(" ".ToCharArray());
					if (sWheres[j].EndsWith("AND")) sWheres[j] = sWheres[j].Remove(sWhere.Length - 3, 3);
				}
			
				// this is where we need to make a cut for the operations pane						
				if (Operations.Items.Count > 0)
				{
					// GetLevel gives the 1-based level of a picked node; the smallest one marks
					// the shallowest pick, and fragments above it are dropped. For example, with
					// three levels and picks at levels 2 and 3, iMin becomes 1 and fragments 1 and
					// 2 are kept.
					int iMin = Int32.MaxValue;
				
					// get the minimum value
					for(int i=0;i<Operations.Items.Count;i++)		
					{
						int iVal = oDB.GetLevel(Convert.ToInt32(Operations.Items[i].Value));
						if (iVal < iMin) iMin = iVal;
					}
				
					iMin--; // for 0 start
				
					// cut some from the arrays
					string[] sSels = new string[m_iTypes.Length - iMin];
					string[] sFrs = new string[m_iTypes.Length - iMin];
					string[] sWhs = new string[m_iTypes.Length - iMin];
					string[] sOrs = new string[m_iTypes.Length - iMin];
					for(int i=iMin;i<m_iTypes.Length;i++) 
					{
						sSels[i-iMin] = sSelects[i];
						sFrs[i-iMin] = sFroms[i];
						sWhs[i-iMin] = sWheres[i];
						sOrs[i-iMin] = sOrders[i];
					}
					sSelects = sSels;
					sFroms = sFrs;
					sWheres = sWhs;
					sOrders = sOrs;

					// clip the selects after iMin
					for(int i=0;i<sSelects.Length;i++)
					{
						// Each kept fragment i covers depth iMin+i+1 and ORs a filter for every
						// pick at or above that depth, since only those aliases exist in it; in
						// the example above, fragment 0 filters only the level-2 pick and fragment
						// 1 filters both.
						sWheres[i] = sWheres[i] + " AND (";
						for(int j=0;j<Operations.Items.Count;j++)		
						{
							int iVal = oDB.GetLevel(Convert.ToInt32(Operations.Items[j].Value));
							if (iVal <= iMin + i + 1)						
								sWheres[i] = sWheres[i] + " Z" + m_iTypes[iVal-1].ToString() + ".MP_BU_Maps_Idn = " + Operations.Items[j].Value + " OR";
						}
						if (sWheres[i].EndsWith("OR")) sWheres[i] = sWheres[i].Substring(0, sWheres[i].Length-2);
						sWheres[i] = sWheres[i] + ")";
					}								
				}

				sSelect = "";
				sFrom = "";
				sWhere = "";
				sOrder = "";
				// Fragments are joined with a carriage return between them, with none after the
				// last.
				for(int i=0;i<sSelects.Length;i++)
				{
					sSelect = sSelect + sSelects[i];
					sFrom = sFrom + sFroms[i];
					sWhere = sWhere + sWheres[i];
					sOrder = sOrder + sOrders[i];
					if (i < sSelects.Length-1)
					{
						sSelect = sSelect + "\r";
						sFrom = sFrom + "\r";
						sWhere = sWhere + "\r";
						sOrder = sOrder + "\r";
					}
				}
			}
			catch
			{
				sSelect = "";
				sOrder = "";
				sHeaders = "";
				sFrom = "";
			}
		}
		/// <summary>
		/// ListItem.ToString returns the item's text, so each entry is followed by a space.
		/// </summary>
		public string GetOperations()
		{
			string t = "";
			for(int i=0;i<Operations.Items.Count;i++)			
				t = t + Operations.Items[i].ToString()	 + " ";
			return t;
		}
		public string GetOrgsRun()
		{
			// Produces, for example, "Region - North.East, South.West", or "Region - All" when
			// nothing is picked.
			string t = this.OrgTypes.SelectedItem.Text;
			if (Operations.Items.Count > 0)
			{
				t = t + " - ";
				for(int i=0;i<Operations.Items.Count;i++)			
				{
					t = t + Operations.Items[i].Text;
					if (i < Operations.Items.Count - 1) t = t + ", ";
				}
				return t;
			}
			else
				return  t + " - All";
		}	
	}

	public class SortDDL 
	{		
		/// <summary>
		/// Lists with no items are left unchanged; otherwise the items are copied out, sorted by
		/// text and added back. ArrayList.Sort is not stable, so items with equal text may change
		/// order.
		/// </summary>
		public static void SortDropDownList(DropDownList ddlList)
		{
			ArrayList oAl = null;  
			if (ddlList.Items.Count > 0)
			{		
				oAl = new ArrayList (ddlList.Items.Count); 
				foreach (ListItem item in ddlList.Items)  
				{  
					oAl.Add(item);  
				}  		
				oAl.Sort(new ListItemComparer());		
				ddlList.Items.Clear();			
				for(int i=0;i<oAl.Count;i++)
				{
					ddlList.Items.Add(oAl[i] as ListItem);				
				}
			}
		}
	}

	// helper class
	public class ListItemComparer : System.Collections.IComparer
	{
		public int Compare(object x, object y)	
		{					
			ListItem item1 = (ListItem)x;
			ListItem item2 = (ListItem)y;
			// Compares display text only, ignoring values, with case-insensitive comparison under
			// the current culture.
			System.Collections.CaseInsensitiveComparer caseInsensitiveComparer = new System.Collections.CaseInsensitiveComparer();
			return caseInsensitiveComparer.Compare(item1.Text, item2.Text);
		}
	}
}
