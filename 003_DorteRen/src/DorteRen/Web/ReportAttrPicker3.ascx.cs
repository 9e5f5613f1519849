/*
 * Lets the user pick software to filter a report on, through three linked checkbox lists, plus a
 * computer-group list and a Yes/No compliance list. Page_Load opens a report database and loads
 * the report definition named by the "cr" query value into m_Report. It then queries the software
 * rows and fills the lists on first load. Choosing items in the first or second list re-filters
 * the lists below it from the same loaded table. The host reads the choices through GetWhere,
 * GetList and GetList2. A database version of 17 or more switches queries to product tables and
 * binds Product_Idn values.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using SolneNix.Utility;
using System.Xml;
using DorteRen.Utility;
using DorteRen.Database;

namespace DorteRen.Web
{
	public class ReportAttrPicker3 : System.Web.UI.UserControl
	{
		public System.Web.UI.WebControls.Panel Panel1;
		protected System.Web.UI.WebControls.CheckBoxList LBFirst;
		protected System.Web.UI.WebControls.Literal AttrName;
		protected System.Web.UI.WebControls.CheckBoxList LBSecond;
		protected System.Web.UI.WebControls.CheckBoxList LBThird;
		public System.Web.UI.WebControls.Panel Panel2;
		protected System.Web.UI.WebControls.Literal AttrName2;
		protected System.Web.UI.WebControls.TextBox RAAttributes;
		public System.Web.UI.WebControls.Panel Panel3;

		ReportSDatabase m_DB = null;
		/// <summary>
		/// Report definition loaded from XML; its first entry's PickAttrs and NoDAL drive LoadInfo,
		/// GetWhere and BuildSQL.
		/// </summary>
		XMLReport m_Report = new XMLReport();
		System.Data.DataTable m_Dt = null;
		/// <summary>
		/// DataSet holding the loaded rows; the selection handlers filter its first table.
		/// </summary>
		private System.Data.DataSet m_Ds = null;
 

		private void Page_Load(object sender, System.EventArgs e)
		{
			// Put user code to initialize the page here
			this.EnsureChildControls();

			// A session connection string wins; if it is missing or empty the read-only default is
			// used.
			string sConString = (string)Session["connectString"];
			if(sConString == null || sConString.Length == 0)
				sConString = SolneNix.QuabeRex.QuabeRex.GetReadonlyConString;

			m_DB = new DorteRen.Database.ReportSDatabase(sConString);
			// Must run before LoadInfo, which reads m_Report[0].
			LoadSessionState();

			LoadInfo();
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
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
		protected System.Web.UI.WebControls.Literal GroupName;
		protected System.Web.UI.WebControls.CheckBoxList GroupList;
		protected System.Web.UI.WebControls.Literal Compliance;
		protected System.Web.UI.WebControls.CheckBoxList ComplianceList;
 
		public void LoadInfo()
		{
			// The lists are only filled when the report defines pick attributes.
			if(m_Report[0].PickAttrs != null)
			{
				// Version 17+ rows come from manufacturer and product tables, limited to products
				// with DADefined = 1 that are on a computer or on a license with quantity above 0.
				// Col1 is the manufacturer, Col2 manufacturer plus title, SoftwareId adds the
				// version, and Product_Idn is kept. Older versions read vendor, product name and
				// SoftwareId from MP_LicSoftware. GetDBConcat supplies the text placed between
				// joined parts.
				if (m_DB.Version >= 17)
					m_Dt = m_DB.Get_TableValues("SELECT A.NAME as Col1, A.Name " + m_DB.GetDBConcat() + "' '" 
						+ m_DB.GetDBConcat() + " B.Title AS Col2, A.Name " 
						+ m_DB.GetDBConcat() + " ' ' " + m_DB.GetDBConcat() + " B.Title " 
						+ m_DB.GetDBConcat() + " ' ' " + m_DB.GetDBConcat() + " Version AS SoftwareId, B.Product_Idn FROM SLM_Manufacturer A, Product B\r\nWHERE A.SLM_Manufacturer_Idn = B.Orig_Manufacturer_Idn AND B.DADefined = 1\r\nAND (B.Product_Idn IN (SELECT DISTINCT Product_Idn FROM ProductComputer) \r\n\tOR B.Product_Idn IN (SELECT DISTINCT A1.Product_Idn FROM SLM_LicenseProductREF A1, SLM_SoftwareLicense A2\r\n\t\t\t\t\t\tWHERE A1.SLM_SoftwareLicense_Idn = A2.SLM_SoftwareLicense_Idn AND A2.Quantity > 0))");
				else
					m_Dt = m_DB.Get_TableValues("SELECT DISTINCT Vendor AS Col1, Vendor " + m_DB.GetDBConcat() + " ' ' " 
						+ m_DB.GetDBConcat() + " ProductName AS Col2, SoftwareId FROM MP_LicSoftware ORDER BY Vendor, Vendor " 
						+ m_DB.GetDBConcat() + " ' ' " + m_DB.GetDBConcat() + " ProductName, SoftwareId");
				m_Ds = m_Dt.DataSet;
				// The query runs on every load so the postback handlers can filter it, but lists
				// are bound only on first load so postbacks keep their items and selections.
				if(!IsPostBack)
				{
					// ToTable(true, ...) keeps distinct values of the column, which
					// CreateSortedView then sorts.
					LBFirst.DataSource = CreateSortedView(m_Dt.DefaultView.ToTable(true, new string[]{"Col1"}), "Col1");
					LBFirst.DataTextField = "Col1";
					LBFirst.DataValueField = "Col1";
					LBFirst.DataBind();
					LBSecond.DataSource = CreateSortedView(m_Dt.DefaultView.ToTable(true, new string[]{"Col2"}), "Col2");
					LBSecond.DataTextField = "Col2";
					LBSecond.DataValueField = "Col2";
					LBSecond.DataBind();
					LBThird.DataTextField = "SoftwareId";
					if (m_DB.Version >= 17)
					{
						// From version 17 the third list shows SoftwareId but posts Product_Idn,
						// which BuildSQL puts into its Product_Idn IN list.
						LBThird.DataSource =  CreateSortedView(m_Dt.DefaultView.ToTable(true, new string[]{"SoftwareId", "Product_Idn"}), "SoftwareId");
						LBThird.DataValueField = "Product_Idn";
					}
					else
					{
						LBThird.DataSource =  CreateSortedView(m_Dt.DefaultView.ToTable(true, new string[]{"SoftwareId"}), "SoftwareId");
						LBThird.DataValueField = "SoftwareId";
					}
					LBThird.DataBind();

					var gl =m_DB.Get_TableValues("SELECT SLM_ComputerGroup_Idn, GroupName from SLM_ComputerGroup ORDER BY GroupName");
					
					if (m_DB.Version >= 17)
					{
						GroupList.DataSource = gl;
						GroupList.DataTextField = "GroupName";
						GroupList.DataValueField = "SLM_ComputerGroup_Idn";
						GroupList.DataBind(); 
					}
					else
					{
						// Older versions hide the group list; with no items GetList returns "-1".
						GroupList.Visible = GroupName.Visible = false;
					}

					// Yes posts 1 and No posts 2; GetList2 joins the selected values.
					ComplianceList.Items.Add(new ListItem("Yes", 1.ToString()));
					ComplianceList.Items.Add(new ListItem("No", 2.ToString()));
				}
			}
		}
		
		/// <summary>
		/// Sorts by setting the table's own DefaultView.Sort and returns that view.
		/// </summary>
		private System.Data.DataView CreateSortedView(System.Data.DataTable dt1, string sName)
		{
			System.Data.DataView dv = dt1.DefaultView;
			dv.Sort = sName;

			return dv;
		}

		public void LoadValues(ref System.Web.UI.WebControls.CheckBoxList list, ref System.Web.UI.WebControls.Literal name, ReportPickAttr attr)
		{
			name.Text = attr.DisplayName;
			string sAttr = attr.Attribute;

			list.Items.Clear();
			if(m_DB != null)
			{
				SingleAttribute sa = new SingleAttribute(m_DB, sAttr);
				if(sa != null)
				{
					System.Data.DataTable dt = sa.GetDistinctValues();
					if(dt != null)
					{
						for(int i = 0; i < dt.Rows.Count; i++)
						{
							// TrimEnd with an empty array trims trailing whitespace; values left
							// blank are skipped.
							string str = dt.Rows[i][0].ToString().TrimEnd(new char[]{});
							if(str.Length > 0)
								list.Items.Add(str);
						}
					}
				}
			}
		}

		private void LoadSessionState()
		{
			string sIDN = "";
			try
			{
				// A missing or non-numeric cr throws, and the catch rethrows unchanged, so the
				// load fails.
				sIDN = Request.QueryString["cr"].ToString();
				int id = Convert.ToInt32(sIDN);
 				ReportSItem item = m_DB.GetReport(id);
 
				XmlDocument doc = new XmlDocument();
				doc.XmlResolver = null;
				doc.LoadXml(item.ReportText);
				XmlNodeReader rdr = new XmlNodeReader(doc.DocumentElement);
				m_Report.Load(rdr);
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// Builds the filter from the first pick attribute and the third list. With nothing
		/// selected, every item is selected just for BuildSQL and then cleared again, so the filter
		/// covers all items and the screen is unchanged.
		/// </summary>
		public string GetWhere()
		{
			string sWhere = "";
			if(m_Report[0].PickAttrs != null && m_Report[0].PickAttrs.Length > 0)
			{
				bool bSelectAll = false;
				if(LBThird.SelectedIndex < 0)
				{
					// Nothing Was Selected. Select All.
					bSelectAll = true;
					for(int i = 0; i < LBThird.Items.Count; i++)
						LBThird.Items[i].Selected = true;
				}

				sWhere = BuildSQL(m_Report[0].PickAttrs[0].Attribute, LBThird);

				if(bSelectAll)
					LBThird.ClearSelection();
			}

			return sWhere;
		}

		/// <summary>
		/// Joins selected group ids, e.g. ids 3 and 7 give "3,7"; with none selected it returns
		/// "-1".
		/// </summary>
		public string GetList()
		{
			string sList = "";
			bool isSelected = false;
			for (int index = 0; index < GroupList.Items.Count; index++)
			{
				if (GroupList.Items[index].Selected)
				{
					sList += GroupList.Items[index].Value + ",";
					isSelected = true;
				}
			}
			if (!isSelected)
				sList = "-1";
			if (sList.EndsWith(","))
				sList = sList.Substring(0, sList.Length - 1);
			return sList;
		}

		/// <summary>
		/// Same joining as GetList, but with nothing selected it returns "".
		/// </summary>
		public string GetList2()
		{
			string complianceList = "";
			for (int ind = 0; ind < ComplianceList.Items.Count; ind++)
			{
				if (ComplianceList.Items[ind].Selected)
				{
					complianceList += ComplianceList.Items[ind].Value + ",";
				}
			}

			if (complianceList.EndsWith(","))
				complianceList = complianceList.Substring(0, complianceList.Length - 1);
			return complianceList;
		}

		/// <summary>
		/// Returns "" unless the attribute is set and an item is selected. With NoDAL it builds a
		/// Computer_Idn IN subquery with a quoted value list. Otherwise it ORs attribute = "value"
		/// clauses inside parentheses.
		/// </summary>
		private string BuildSQL(string sAttr, System.Web.UI.WebControls.CheckBoxList list)
		{
			string sWhere = "";
			if(sAttr != null && sAttr.Length > 0 && list.SelectedItem != null)
			{
				if(m_Report[0].NoDAL)
				{
					SingleAttribute sa = null;
              sa = new SingleAttribute(m_DB, sAttr);
              if(sa != null)
					{
						if (m_DB.Version >= 17)   // product based
						{
							// From version 17 the selected values are Product_Idn values matched
							// in SLM_ProductUsageResult.
							sWhere = " A0.Computer_Idn IN (SELECT Computer_Idn FROM SLM_ProductUsageResult WHERE ";
							// Rows in UNMODTABLE also need the attribute's relation idn, since
							// that table holds more than one attribute.
							if(sa.Table == SingleDatabase.UNMODTABLE)
								sWhere += " METAOBJATTRRELATIONS_IDN = " + sa.RelIdn.ToString() + " AND ";

							sWhere +=  "Product_Idn IN (";
						}
						else
						{
							sa = new SingleAttribute(m_DB, sAttr);
							if (sa != null)
							{
								// Older versions take the table and column from the attribute
								// definition.
								sWhere = " A0.Computer_Idn IN (SELECT Computer_Idn FROM " + sa.Table + " WHERE ";
								if (sa.Table == SingleDatabase.UNMODTABLE)
									sWhere += " METAOBJATTRRELATIONS_IDN = " + sa.RelIdn.ToString() + " AND ";

								sWhere += sa.Column + " IN (";
							}
						}
					}
				}
				for(int i = 0; i < list.Items.Count; i++)
				{
					if(list.Items[i].Selected) 
					{
						if(m_Report[0].NoDAL)
						{
							string sValue = list.Items[i].Value.Replace("'", "''");
							sWhere += "'" + sValue + "'";
							// A comma follows every selected item except the list's last. So items
							// A, B, C with A and B selected give "'A', 'B', ", trimmed below to
							// "'A', 'B'".
							if(i < list.Items.Count-1)
								sWhere += ", ";
						}
						else
						{
							if(sWhere.Length > 0)
								sWhere += " OR ";
							// Values a and b for attribute X become ( X = "a" OR X = "b" ) once
							// wrapped below.
							sWhere += " "+ sAttr + " = \"" + list.Items[i].Value.Replace("'", "''")  + "\" ";
						}
					}
				}
				if(m_Report[0].NoDAL)
				{
					sWhere = sWhere.TrimEnd(new char[]{});
					if(sWhere.EndsWith(","))
						sWhere = sWhere.Substring(0, sWhere.Length-1);
					// Closes both the IN list and the subquery.
					sWhere += ") ) ";
				}
				else if(sWhere.Length > 0)
					sWhere = "( " + sWhere + " )";
			}
			return sWhere;
		}
 
		/// <summary>
		/// Rebinds the second and third lists to rows whose Col1 is among the selected entries,
		/// with quotes doubled for the filter expression. With nothing selected it uses every row.
		/// </summary>
		protected void LBFirst_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			string sList = "";
			for(int i = 0; i < LBFirst.Items.Count; i++)
			{
				if(LBFirst.Items[i].Selected)
					sList += "'" + LBFirst.Items[i].Text.Replace("'", "''") + "',";
			}

			if(sList.Length > 0)
			{
				sList = sList.Substring(0, sList.Length-1);
				LBSecond.DataSource = new DataView(m_Ds.Tables[0], "Col1 IN (" + sList + ")", "Col2", DataViewRowState.CurrentRows).ToTable(true, new string[]{"col2"});
				if (m_DB.Version >= 17)
					LBThird.DataSource = new DataView(m_Ds.Tables[0], "Col1 IN (" + sList + ")", "SoftwareId", DataViewRowState.CurrentRows).ToTable(true, new string[]{"SoftwareId", "Product_Idn"});
				else
					LBThird.DataSource = new DataView(m_Ds.Tables[0], "Col1 IN (" + sList + ")", "SoftwareId", DataViewRowState.CurrentRows).ToTable(true, new string[]{"SoftwareId"});
			}
			else
			{
				LBSecond.DataSource = m_Dt.DefaultView.ToTable(true, new string[]{"Col2"});
				if (m_DB.Version >= 17)
					LBThird.DataSource = m_Dt.DefaultView.ToTable(true, new string[]{"SoftwareId", "Product_Idn"});
				else
					LBThird.DataSource = m_Dt.DefaultView.ToTable(true, new string[]{"SoftwareId"});
			}
			LBSecond.DataBind();
			LBThird.DataBind();
		}

		/// <summary>
		/// Filters the third list by the selected Col2 values, or by every value in the second list
		/// when none is selected. A filter error is ignored before binding.
		/// </summary>
		protected void LBSecond_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			string sList = "";
			if(LBSecond.SelectedIndex > -1)
			{
				for(int i = 0; i < LBSecond.Items.Count; i++)
				{
					if(LBSecond.Items[i].Selected)
						sList += "'" + LBSecond.Items[i].Text.Replace("'", "''") + "',";
				}
			}
			else
			{
				for(int i = 0; i < LBSecond.Items.Count; i++)
				{
					sList += "'" + LBSecond.Items[i].Text.Replace("'", "''") + "',";
				}
			}
			if(sList.Length > 0)
			{
				sList = sList.Substring(0, sList.Length-1);
				try
				{
					if (m_DB.Version >= 17)
						LBThird.DataSource = new DataView(m_Ds.Tables[0], "Col2 IN (" + sList + ")", "SoftwareId", DataViewRowState.CurrentRows).ToTable(true, new string[]{"SoftwareId", "Product_Idn"});
					else
						LBThird.DataSource = new DataView(m_Ds.Tables[0], "Col2 IN (" + sList + ")", "SoftwareId", DataViewRowState.CurrentRows).ToTable(true, new string[]{"SoftwareId"});
				}
				catch
				{
				}
			}
			LBThird.DataBind();
		}
	}
}
