/*
 * Lets a user sort the values of one attribute into unresolved, included and excluded lists kept
 * in the database under a chosen list id, and turns the included values into a SQL filter. A host
 * sets the attribute through SetXMLValues or SetAttribValues before Load. Page_Load then resolves
 * the attribute's source table and column, picks the list id through SetReportNum, and binds the
 * lists on the first request. Button clicks move marked rows with MoveItems and rebind with
 * PopulateLists, while BuildSQL and IncExcIdn read the current list selection and the table and
 * column text boxes.
 */
using System;
using System.Data;
using SolneNix.Utility;
using SolneNix.QuabeRex;
using DorteRen.Database;

namespace SolneNix.Web
{
	/// <summary>
	/// IncludeExclude is a user control to allow selection of a list with includes and excludes
	/// </summary>
	public class IncludeExclude : System.Web.UI.UserControl
	{
		private IncExcSDatabase oDB;
		private ReportSDatabase dbRT;
		/// <summary>
		/// Current list id, overwritten by SetReportNum, the move handlers and selection changes;
		/// -1 marks a saved setup that has no list id.
		/// </summary>
		private int m_iReport = 1;
		private string m_ConString = "";
		/// <summary>
		/// Stays empty unless SetAttribValues ran before Load; while it is empty, Page_Load skips
		/// attribute resolution and PopulateLists returns at once.
		/// </summary>
		string m_sAttrib = "";
		string m_OrgTableName = "";
		private bool m_Combined = false;


		protected System.Web.UI.WebControls.TextBox ColName;
		protected System.Web.UI.WebControls.ListBox ReportList;
		protected System.Web.UI.WebControls.DataList Unresolved;
		protected System.Web.UI.WebControls.DataList Included;
		protected System.Web.UI.WebControls.DataList Excluded;
		protected System.Web.UI.WebControls.Button UnresolvedToIncluded;
		protected System.Web.UI.WebControls.Button UnresolvedToExcluded;
		protected System.Web.UI.WebControls.Button IncludedToExcluded;
		protected System.Web.UI.WebControls.Button ExcludedToIncluded;
		protected System.Web.UI.WebControls.Button ExcludedToUnresolved;
		protected System.Web.UI.WebControls.Button IncludedToUnresolved;
		protected System.Web.UI.WebControls.TextBox TableName;
    protected System.Web.UI.WebControls.CheckBox chkExclude;
    protected System.Web.UI.WebControls.Literal UseSettings;
    protected System.Web.UI.WebControls.Literal LUnresolved;
    protected System.Web.UI.WebControls.Literal LIncluded;
    protected System.Web.UI.WebControls.Literal LExcluded;

    private void LocalizePage()
    {
      UseSettings.Text = Resources.WebResources.UseSettingsOf;
      LUnresolved.Text = Resources.WebResources.Unresolved;
      LIncluded.Text = Resources.WebResources.Included;
      LExcluded.Text = Resources.WebResources.Excluded;
      UnresolvedToExcluded.Text = Resources.WebResources.Excluded;
      UnresolvedToIncluded.Text = Resources.WebResources.Included;
      ExcludedToUnresolved.Text = Resources.WebResources.Unresolved;
      IncludedToUnresolved.Text = Resources.WebResources.Unresolved;
    }

		private void Page_Load(object sender, System.EventArgs e)
		{
      this.LocalizePage();
			this.EnsureChildControls();

			// The read-only fallback is used for this request only and is not written back to the
			// session.
			m_ConString = (string)Session["connectString"];
			if (m_ConString == null || m_ConString.Length == 0)
				m_ConString = SolneNix.QuabeRex.QuabeRex.GetReadonlyConString;

			oDB = new IncExcSDatabase(m_ConString);
			dbRT = new ReportSDatabase(m_ConString);

			if (m_sAttrib.Length > 0)
			{
				// A "Combined" prefix is swapped for "Computer" while keeping everything from the
				// first dot, so "Combined.OS.Name" becomes "Computer.OS.Name".
				if (m_sAttrib.StartsWith("Combined"))
				{
					m_Combined = true;
					m_sAttrib = "Computer" + m_sAttrib.Substring(m_sAttrib.IndexOf("."));
				}

				oDB.Attribute = m_sAttrib;
				SingleAttribute attrib = new SingleAttribute(oDB, m_sAttrib);
				// When the attribute has no relation id, the text boxes are used as they stand if
				// either holds text. Only when both are empty are the source table and column read
				// from the stored include/exclude item.
				if (attrib.RelIdn == SingleShared.NOT_EXIST)
				{
					if (ColName.Text.Length == 0 &&
						TableName.Text.Length == 0)
					{
						IncExcIEItem iItem = oDB.GetIEItemForAttr(m_sAttrib);
						oDB.Column = ColName.Text = iItem.SourceColumn;
						oDB.Table = m_OrgTableName = TableName.Text = iItem.SourceTable;
					}
					else
					{
						oDB.Column = ColName.Text;
						oDB.Table = m_OrgTableName = TableName.Text;
					}
				}
				else
				{
					oDB.Column = ColName.Text = attrib.Column;
					oDB.Table = m_OrgTableName = TableName.Text = attrib.Table;
				}

				// Every branch leaves the text boxes equal to the database object's table and
				// column before CheckAttrib runs.
				TableName.Text = oDB.Table;
				ColName.Text = oDB.Column;
				oDB.CheckAttrib();
			}

			LoadSessionState();

			// On postbacks the lists are not rebound here; the selection is restored to m_iReport
			// only when the list box has none.
			if (!IsPostBack)
			{
				PopulateLists();
			}
			else if (ReportList.SelectedIndex < 0)
			{
				SelectReport(m_iReport);
			}

            System.Web.UI.ClientScriptManager cs = this.Page.ClientScript;
            // The Unresolved list's client id minus "Unresolved" leaves the prefix ASP.NET gives
            // this control's children, which the client script receives as elementPrefix.
            string StartUp = string.Format("elementPrefix = '{0}';", Unresolved.ClientID.Replace("Unresolved",""));
            cs.RegisterStartupScript(this.GetType(), "StartUp", StartUp, true);
		}
		public string ColumnName
		{
			get { return ColName.Text; }
		}

		public string Tablename
		{
			get { return TableName.Text; }
		}

		public string OrgTableName
		{
			get { return m_OrgTableName; }
		}

		/// <summary>
		/// Falls back in this order: session ReportNumber, the list box selection, the first column
		/// of the first row of this attribute's list table, and finally -1. A missing session value
		/// throws on ToString and so drops to the next step.
		/// </summary>
		private void SetReportNum()
		{
			try
			{
				m_iReport = System.Convert.ToInt32(Session["ReportNumber"].ToString());
			}
			catch
			{
				try
				{
					m_iReport = System.Convert.ToInt32(ReportList.SelectedValue);
				}
				catch
				{
					DataTable dt = oDB.GetIncExcListTable(m_sAttrib);
					try
					{
						m_iReport = System.Convert.ToInt32(dt.Rows[0][0].ToString());
					}
					catch
					{
						// this file was saved with a missing list id
						m_iReport = -1;
					}
				}
			}
		}

		public void LoadSessionState()
		{
			// check existing and changed report id
			SetReportNum();

			// Check to see if we have a parameter in "NewReport"
			// NewReport is only sent when you click on 'Add new list' on the
			// Report Overview page, and a configure report has been selected
			// on the Report Overview page.  If you click on 'Add New List'
			// then off the configure report, NewReport parameter has to be
			// removed from session storage or everytime you come back this
			// module it'll create a new incexc using the last selected
			// configure report every time.
			try
			{
				string sNR = Session["NewReport"].ToString();
			}
			catch
			{}
			finally
			{
				// The removal sits in finally, so the key is cleared whether or not it existed.
				Session.Remove("NewReport");
			}
		}
		/// <summary>
		/// Selects the item whose value is iReport. If none matches and the list has items, the
		/// first item is selected and its value becomes m_iReport; an empty list leaves everything
		/// unchanged.
		/// </summary>
		public void SelectReport(int iReport)
		{
			System.Web.UI.WebControls.ListItem li = ReportList.Items.FindByValue(iReport.ToString());
			if (li != null)
			{
				li.Selected = true;
			}
			else 
			{
				// This should only happen when a report gets deleted.
				if (ReportList.Items.Count > 0)
				{
					ReportList.SelectedIndex = 0;
					try
					{
						m_iReport = System.Convert.ToInt32(ReportList.Items[0].Value);
					}
					catch
					{
					}
				}
			}
		}
		public int Report
		{
			get { return m_iReport; }
		}

		public void PopulateLists()
		{
			if (m_sAttrib.Length == 0)
				return;
			oDB.CheckTables();
	
			// The list box is cleared even when the table or column name is empty, and it then
			// stays empty.
			ReportList.Items.Clear();
			if (ColName.Text.Length > 0 && 
				TableName.Text.Length > 0)
			{
				oDB.Combined = m_Combined;
				oDB.UpdateUnresolved();
				DataTable dtIncExcData = oDB.GetUnresolvedTable(m_iReport);
				// A missing unresolved table is treated as a setup error, while missing included
				// or excluded tables just leave those lists unbound.
				if (dtIncExcData == null)
					throw new Exception("The database tables are not configured correctly.  Please rerun the database installation software.");
				Unresolved.DataSource = dtIncExcData;
				Unresolved.DataBind();
				
				dtIncExcData = oDB.GetExcludedTable(m_iReport);
				if (dtIncExcData != null)
				{
					Excluded.DataSource = dtIncExcData;
					Excluded.DataBind();
				}

				dtIncExcData = oDB.GetIncludedTable(m_iReport);
				if (dtIncExcData != null)
				{
					Included.DataSource = dtIncExcData;
					Included.DataBind();
				}

				dtIncExcData = oDB.GetIncExcListTable(m_sAttrib);
				if (dtIncExcData != null)
				{
					ReportList.DataSource = dtIncExcData;
					// Column 0 of the list table is the id and column 1 the display text; the
					// re-selection afterwards keeps m_iReport chosen after rebinding.
					ReportList.DataValueField = dtIncExcData.Columns[0].ColumnName;
					ReportList.DataTextField = dtIncExcData.Columns[1].ColumnName;
					ReportList.DataBind();
					SelectReport(m_iReport);
				}
			}
		}

    /// <summary>
    /// Each of the three DataBinding handlers resets this to 0 before its list binds.
    /// </summary>
    public int currentRow = 0;

		protected void Included_DataBinding(object sender, System.EventArgs e)
		{
			currentRow = 0;	
		}

		protected void Excluded_DataBinding(object sender, System.EventArgs e)
		{
			currentRow = 0;	
		}

		protected void Unresolved_DataBinding(object sender, System.EventArgs e)
		{
			currentRow = 0;	
		}

		/// <summary>
		/// Sets values based on config file
		/// </summary>
		/// <param name="xFile">Report object</param>
		public void SetXMLValues(Report xFile)
		{
			SetAttribValues(xFile.LSIAttrib);
			if (!IsPostBack)
			{
				// These settings apply only on the first request, so values changed by the user
				// are not overwritten on postback; the exclude box is unchecked whenever it is
				// hidden.
				chkExclude.Visible = xFile.IncNotExists;

				if (!chkExclude.Visible)
					chkExclude.Checked = false;

				if (xFile.LSITable != null &&
					xFile.LSITable.Length > 0)
					this.TableName.Text = xFile.LSITable;
				if (xFile.LSIColumn != null &&
					xFile.LSIColumn.Length > 0)
					this.ColName.Text = xFile.LSIColumn;
			}
		}


		/// <summary>
		/// Sets values based on attribs
		/// </summary>
		/// <param name="sAttrib">String with the attrib</param>
		public void SetAttribValues(string sAttrib)
		{
			// Only strings with a dot after the first character are accepted: "Computer.OS" is
			// kept, while "Name" and ".OS" are ignored and the previous attribute remains.
			if (sAttrib.Length > 0)
			{
				if (sAttrib.LastIndexOf(".") > 0)
				{
					m_sAttrib = sAttrib;
				}
			}
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.ReportList.SelectedIndexChanged += new System.EventHandler(this.ReportList_SelectedIndexChanged);
			this.IncludedToExcluded.Click += new System.EventHandler(this.IncludedToExcluded_Click);
			this.ExcludedToIncluded.Click += new System.EventHandler(this.ExcludedToIncluded_Click);
			this.UnresolvedToIncluded.Click += new System.EventHandler(this.UnresolvedToIncluded_Click);
			this.UnresolvedToExcluded.Click += new System.EventHandler(this.UnresolvedToExcluded_Click);
			this.IncludedToUnresolved.Click += new System.EventHandler(this.IncludedToUnresolved_Click);
			this.ExcludedToUnresolved.Click += new System.EventHandler(this.ExcludedToUnresolved_Click);
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion

		/// <summary>
		/// A row counts as marked when its hidden field named after the list's ID plus
		/// "SelectedHiddenField" is non-empty, and its id comes from the field named ID plus
		/// "HiddenField". Each marked row is moved to iType under the currently selected list id,
		/// and rows whose id does not parse are skipped.
		/// </summary>
		private void MoveItems(System.Web.UI.WebControls.DataList dataList, IncExcSDatabase.INCLUDED_TYPE iType)
		{
			string list = dataList.ID;
            m_iReport = System.Convert.ToInt32(this.ReportList.SelectedValue);
			foreach (System.Web.UI.WebControls.DataListItem Item in dataList.Items)
			{
				System.Web.UI.WebControls.HiddenField hiddenID = (System.Web.UI.WebControls.HiddenField)Item.FindControl(list + "HiddenField");
				System.Web.UI.WebControls.HiddenField hiddenSelected = (System.Web.UI.WebControls.HiddenField)Item.FindControl(list + "SelectedHiddenField");
				if (hiddenID != null && hiddenSelected != null)
				{
					if (hiddenSelected.Value.Length > 0)
					{
						try
						{
							int iHiddenValue = int.Parse(hiddenID.Value);
							oDB.ChangeList(iType, m_iReport, iHiddenValue);
						}
						catch
						{}
					}
				}
			}
		}
		/// <summary>
		/// Each move handler rebinds afterwards so all three lists show the database state after
		/// the move.
		/// </summary>
		private void UnresolvedToIncluded_Click(object sender, System.EventArgs e)
		{
			MoveItems(this.Unresolved, IncExcSDatabase.INCLUDED_TYPE.Included);
			this.PopulateLists();
		}

		private void UnresolvedToExcluded_Click(object sender, System.EventArgs e)
		{
			MoveItems(this.Unresolved, IncExcSDatabase.INCLUDED_TYPE.Excluded);
			this.PopulateLists();
		}

		private void IncludedToUnresolved_Click(object sender, System.EventArgs e)
		{
			MoveItems(this.Included, IncExcSDatabase.INCLUDED_TYPE.Unresolved);
			this.PopulateLists();
		}

		private void ExcludedToUnresolved_Click(object sender, System.EventArgs e)
		{
			MoveItems(this.Excluded, IncExcSDatabase.INCLUDED_TYPE.Unresolved);
			this.PopulateLists();
		}

		private void IncludedToExcluded_Click(object sender, System.EventArgs e)
		{
			MoveItems(this.Included, IncExcSDatabase.INCLUDED_TYPE.Excluded);
			this.PopulateLists();
		}

		private void ExcludedToIncluded_Click(object sender, System.EventArgs e)
		{
			MoveItems(this.Excluded, IncExcSDatabase.INCLUDED_TYPE.Included);
			this.PopulateLists();
		}

		private void ReportList_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			try
			{
				m_iReport = System.Convert.ToInt32(this.ReportList.SelectedItem.Value);
			}
			catch
			{
				// Without a usable selection, the list id falls back to 1.
				m_iReport = 1;
			}
			PopulateLists();
		}

		public int IncExcIdn()
		{
			int iIncExcIdn = 0;
			// Returns 0 when no list is selected.
			if (this.ReportList.SelectedIndex >= 0)
				iIncExcIdn = System.Convert.ToInt32(this.ReportList.SelectedItem.Value.ToString());
			return iIncExcIdn;
		}

		public void BuildSQL(ref string sSelect, ref string sFrom, 
			ref string sWhere, ref string sOrderby, ref string sHeaders)
		{
			// Only sWhere is produced; the other four outputs are always set to empty.
			sSelect = "";
			sOrderby = "";
			sHeaders = "";
			sFrom = "";

			try
			{
				int iIncEx = System.Convert.ToInt32(this.ReportList.SelectedItem.Value.ToString());

				// Both names are concatenated into SQL, so each must be one or more word
				// characters. Otherwise, or on any exception such as no selected list, sWhere is
				// empty.
				if (this.ColName.Text.Length > 0 && this.TableName.Text.Length > 0 &&
					IsPlainName(this.ColName.Text) && IsPlainName(this.TableName.Text))
				{
					// The names derive from table and column. For example, table Computer with
					// column OS reads values from MPComputerOS, keyed by MPComputerOS_Idn,
					// filtered through MPIncComputerOS rows for this list id with Type Included.
					if (TableName.Text.ToUpper() == "SCOPE")
					{
						// For the SCOPE table, the filter reaches computers through scope
						// membership, negated with NOT when the exclude box is checked.
						sWhere = " AX.Computer_Idn " + (chkExclude.Checked ? "NOT" : "") + 
							" IN (SELECT DISTINCT A.Computer_Idn FROM ScopeComputer A, Scope B " + 
							"WHERE A.Scope_Idn = B.Scope_Idn AND B.Name IN (SELECT " + ColName.Text + " FROM MP" + TableName.Text + ColName.Text + 
							" WHERE MP" + TableName.Text + ColName.Text + "_Idn IN (SELECT MP" + TableName.Text + ColName.Text + "_Idn FROM MPInc" + TableName.Text + ColName.Text +
							" WHERE IncExcIdn = " + iIncEx.ToString() +
							" AND Type = " + ((int)IncExcSDatabase.INCLUDED_TYPE.Included).ToString() + ")))";
					}
					else
					{
						// Excluding matches computers by Computer_Idn in the named table, while
						// including compares the column directly on alias AX.
						if (chkExclude.Checked)
						{
							sWhere = " AX.Computer_Idn NOT IN (SELECT DISTINCT Computer_Idn FROM " + TableName.Text + 
								" WHERE " + ColName.Text + " IN (SELECT " + ColName.Text + " FROM MP" + TableName.Text + ColName.Text +
								" WHERE MP" + TableName.Text + ColName.Text + "_Idn IN (SELECT MP" + TableName.Text + ColName.Text + "_Idn FROM MPInc" + TableName.Text + ColName.Text +
								" WHERE IncExcIdn = " + iIncEx.ToString() +
								" AND Type = " + ((int)IncExcSDatabase.INCLUDED_TYPE.Included).ToString() + ")))";
						}
						else
							sWhere = " AX." + ColName.Text + " IN (SELECT " + ColName.Text + " FROM MP" + TableName.Text + ColName.Text +
								" WHERE MP" + TableName.Text + ColName.Text + "_Idn IN (SELECT MP" + TableName.Text + ColName.Text + "_Idn FROM MPInc" + TableName.Text + ColName.Text +
								" WHERE IncExcIdn = " + iIncEx.ToString() +
								" AND Type = " + ((int)IncExcSDatabase.INCLUDED_TYPE.Included).ToString() + "))";
					}
				} 
				else
					sWhere = "";
			}
			catch
			{
				sWhere = "";
			}
		}

		private static bool IsPlainName(string sName)
		{
			return System.Text.RegularExpressions.Regex.IsMatch(sName, @"^\w+$");
		}

		/// <summary>
		/// Builds a comma-separated list of quoted item strings with single quotes doubled: strings
		/// x and o'k give 'x','o''k', and no items give an empty string.
		/// </summary>
		public string GetIncluded()
		{
			string sList = "";

			for (int i=0; i < this.Included.Items.Count; i++)
			{
				string sLi = "";
				string sSQL = "";
				sLi = this.Included.Items[i].ToString();
				sSQL = sLi.Replace("'", "''");
				if (i == this.Included.Items.Count -1)
					sList += "'" + sSQL + "'";
				else
					sList += "'" + sSQL + "',";
			}
			return sList;
		}
	}
}
