using System;
using SolneNix.Web;

namespace SolneNix.Web
{
	/// <summary>
	/// DatePick is a control to enter dates
	/// </summary>
	public class DatePicker : System.Web.UI.UserControl
	{
		protected System.Web.UI.WebControls.DropDownList ddlMonth;
		protected System.Web.UI.WebControls.DropDownList ddlDay;
		protected System.Web.UI.WebControls.DropDownList ddlYear;
		protected System.Web.UI.WebControls.TextBox TableName;
		protected System.Web.UI.WebControls.TextBox ColName;
		protected System.Web.UI.WebControls.TextBox TableNameAC;
		protected System.Web.UI.WebControls.TextBox ColNameAC;
		protected System.Web.UI.WebControls.TextBox Op;
		private bool m_BuiltStatics = false;
		private DorteRen.Database.SingleDatabase oDB;

		private void Page_Load(object sender, System.EventArgs e)
		{
			this.EnsureChildControls();
			if (!IsPostBack)
				BuildStatics();
		}

		private void BuildStatics()
		{
			if (!m_BuiltStatics)
			{
				m_BuiltStatics = true;

				ddlDay.Items.Clear();
				for (int i=1; i < 32; i++)
					ddlDay.Items.Add(new System.Web.UI.WebControls.ListItem(i.ToString(), i.ToString()));

				int iYear = DateTime.Now.Year;
				ddlYear.Items.Clear();
				for (int i=(iYear - 10); i < (iYear + 10); i++)
					ddlYear.Items.Add(new System.Web.UI.WebControls.ListItem(i.ToString(), i.ToString()));
				Day = DateTime.Now.Day;
				Month = DateTime.Now.Month;
				Year = DateTime.Now.Year;
			}
		}

		/// <summary>
		/// Gets or sets the Operation Text box
		/// </summary>
		public string Operation
		{
			get { return Op.Text; }
			set { Op.Text = value; }
		}

		/// <summary>
		/// Gets the table name
		/// </summary>
		public string Tablename
		{
			get { return TableName.Text; }
		}

		public string TablenameAC
		{
			get { return TableNameAC.Text; }
		}


		/// <summary>
		/// Gets the table alias
		/// </summary>
		public string Alias
		{
			get { return "BX"; }
		}

		/// <summary>
		/// Gets the day as an integer
		/// </summary>
		public int Day
		{
			get
			{
				try
				{
					return Convert.ToInt32(ddlDay.SelectedValue);
				}
				catch
				{
					return 1;
				}
			}
			set 
			{
				try
				{
					if (ddlDay.Items.Count == 0)
						BuildStatics();
					if (value >= 1 && value <= 31)
					{
						if (ddlDay.SelectedItem != null)
						{
							ddlDay.SelectedItem.Selected = false;
						}
						ddlDay.Items.FindByValue(value.ToString()).Selected = true;
					}
				}
				catch {}
			}
		}

		/// <summary>
		/// Gets the month as an integer
		/// </summary>
		public int Month
		{
			get
			{
				try
				{
					return Convert.ToInt32(ddlMonth.SelectedValue);
				}
				catch
				{
					return 1;
				}
			}
			set 
			{
				try
				{
					if (ddlMonth.Items.Count == 0)
						BuildStatics();
					if (value >= 1 && value <= 12)
					{
						if (ddlMonth.SelectedItem != null)
						{
							ddlMonth.SelectedItem.Selected = false;
						}
						ddlMonth.Items.FindByValue(value.ToString()).Selected = true;
					}
				}
				catch {}
			}
		}


		/// <summary>
		/// Gets the year as an integer
		/// </summary>
		public int Year
		{
			get
			{
				try
				{
					return Convert.ToInt32(ddlYear.SelectedValue);
				}
				catch
				{
					return DateTime.Now.Year;
				}
			}
			set
			{
				try
				{
					if (ddlYear.Items.Count == 0)
						BuildStatics();
					if (ddlYear.Items.FindByValue(value.ToString()) == null)
						ddlYear.Items.Add(new System.Web.UI.WebControls.ListItem(value.ToString(), value.ToString()));
					if (ddlYear.SelectedItem != null)
					{
						ddlYear.SelectedItem.Selected = false;
					}

				
					ddlYear.Items.FindByValue(value.ToString()).Selected = true;
					
				}
				catch {}
			}
		}

		/// <summary>
		/// Fills in SQL Strings from the selection
		/// </summary>
		/// <param name="sSelect">Select SQL</param>
		/// <param name="sFrom">From SQL</param>
		/// <param name="sWhere">Where SQL</param>
		/// <param name="sOrderby">Order By SQL</param>
		/// <param name="sHeaders">Headers before lines in the report</param>
		public void BuildSQL(ref string sSelect, ref string sFrom, 
			ref string sWhere, ref string sOrderby, ref string sHeaders)
		{
			BuildSQL(ref sSelect, ref sFrom, ref sWhere, ref sOrderby, ref sHeaders, false);
		}

		/// <summary>
		/// Fills in SQL Strings from the selection
		/// </summary>
		/// <param name="sSelect">Select SQL</param>
		/// <param name="sFrom">From SQL</param>
		/// <param name="sWhere">Where SQL</param>
		/// <param name="sOrderby">Order By SQL</param>
		/// <param name="sHeaders">Headers before lines in the report</param>
		/// <param name="bAddOneDay">Add one day to selection where op is =</param>
		public void BuildSQL(ref string sSelect, ref string sFrom, 
			ref string sWhere, ref string sOrderby, ref string sHeaders, bool bAddOneDay)
		{
			sSelect = "";
			sOrderby = "";
			sHeaders = "";
			sFrom = "";
			sWhere = "";
			CheckSQLParts(this.ColName.Text);
			if (bAddOneDay)
			{
				DateTime d = new DateTime(this.Year, this.Month, Math.Min(this.Day, DateTime.DaysInMonth(this.Year, this.Month)));
				d = d.AddDays(1);
				sWhere = this.Alias + "." + this.ColName.Text + " " + this.Operation + " '" + d.Year.ToString() + "-" + d.Month.ToString() + "-" + d.Day.ToString() + "' ";
				return;
			}
			sWhere = this.Alias + "." + this.ColName.Text + " " + this.Operation + " '" + this.Year.ToString() + "-" + this.Month.ToString() + "-" + this.Day.ToString() + "' ";
		}					

		/// <summary>
		/// Fills in SQL Strings from the selection
		/// </summary>
		/// <param name="sSelect">Select SQL</param>
		/// <param name="sFrom">From SQL</param>
		/// <param name="sWhere">Where SQL</param>
		/// <param name="sOrderby">Order By SQL</param>
		/// <param name="sHeaders">Headers before lines in the report</param>
		public void BuildSQLAC(ref string sSelect, ref string sFrom, 
			ref string sWhere, ref string sOrderby, ref string sHeaders)
		{
			BuildSQLAC(ref sSelect, ref sFrom, ref sWhere, ref sOrderby, ref sHeaders, false);
		}

		/// <summary>
		/// Fills in SQL Strings from the selection
		/// </summary>
		/// <param name="sSelect">Select SQL</param>
		/// <param name="sFrom">From SQL</param>
		/// <param name="sWhere">Where SQL</param>
		/// <param name="sOrderby">Order By SQL</param>
		/// <param name="sHeaders">Headers before lines in the report</param>
		/// <param name="bAddOneDay">Add one day to selection where op is =</param>
		public void BuildSQLAC(ref string sSelect, ref string sFrom, 
			ref string sWhere, ref string sOrderby, ref string sHeaders, bool bAddOneDay)
		{
			sSelect = "";
			sOrderby = "";
			sHeaders = "";
			sFrom = "";
			sWhere = "";
			CheckSQLParts(this.ColNameAC.Text);
			if (bAddOneDay)
			{
				DateTime d = new DateTime(this.Year, this.Month, Math.Min(this.Day, DateTime.DaysInMonth(this.Year, this.Month)));
				d = d.AddDays(1);
				sWhere = this.Alias + "." + this.ColNameAC.Text + " " + this.Operation + " '" + d.Year.ToString() + "-" + d.Month.ToString() + "-" + d.Day.ToString() + "' ";
				return;
			}
			sWhere = this.Alias + "." + this.ColNameAC.Text + " " + this.Operation + " '" + this.Year.ToString() + "-" + this.Month.ToString() + "-" + this.Day.ToString() + "' ";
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
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		public void SetXMLValues(string sAttrib)
		{
			if ((sAttrib != null) && (sAttrib.Length > 0))
			{
				if (sAttrib.LastIndexOf(".") > 0)
				{
					string sSav = sAttrib;
					if (sSav.StartsWith("Combined"))
						sAttrib = "Computer" + sAttrib.Substring(sAttrib.IndexOf("."));
					try
					{
						oDB = new DorteRen.Database.SingleDatabase(DorteRen.Database.LDMS.ConnectionString);
						DorteRen.Database.SingleAttribute attrib = 
							new DorteRen.Database.SingleAttribute(oDB, sAttrib, false);
						this.ColName.Text = attrib.Column;
						this.TableName.Text = attrib.Table;
					}
					catch {}
					if (sSav.StartsWith("Combined"))
						sAttrib = "Device" + sAttrib.Substring(sAttrib.IndexOf("."));
					try
					{
						oDB = new DorteRen.Database.SingleDatabase(DorteRen.Database.LDMS.ConnectionString);
						DorteRen.Database.SingleAttribute attrib = 
							new DorteRen.Database.SingleAttribute(oDB, sAttrib, false);
						this.ColNameAC.Text = attrib.Column;
						this.TableNameAC.Text = attrib.Table;
					}
					catch {}
				}
				else if (sAttrib.IndexOf(",") > 0)
				{
					TableName.Text = sAttrib.Substring(0, sAttrib.IndexOf(","));
					ColName.Text = sAttrib.Substring(sAttrib.IndexOf(",")+1);
				}
			}
		}

		/// <summary>
		/// Sets date from DateTime
		/// </summary>
		/// <param name="dtDate">Date to use to set the date</param>
		public void SetDate(DateTime dtDate)
		{
			Year = dtDate.Year;
			Day = dtDate.Day;
			Month = dtDate.Month;
		}

		/// <summary>
		/// Returns a String with the Date in a SQL ready format
		/// </summary>
		/// <returns>yyyy-mm-dd</returns>
		public string GetDate()
		{
			return Year.ToString() + "-" + Month.ToString() + "-" + Day.ToString();
		}

		private void CheckSQLParts(string sCol)
		{
			string sOp = (this.Operation == null) ? "" : this.Operation.Trim();
			if (Array.IndexOf(new string[] {"=", "<", ">", "<=", ">=", "<>", "!="}, sOp) < 0 ||
				sCol == null || !System.Text.RegularExpressions.Regex.IsMatch(sCol, "^[A-Za-z_][A-Za-z0-9_]*$"))
				throw new ArgumentException("Invalid column or operation");
		}
	}
}
