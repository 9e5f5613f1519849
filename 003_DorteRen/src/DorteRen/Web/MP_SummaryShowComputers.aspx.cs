/*
 * Lists the computers that match a search on one attribute, as a grid of linked display names and
 * IP addresses. Page_Load styles the grid, opens a read-only report database and reads "cr",
 * "SearchAttr" and "SearchValue" from the page. It then shows an error or calls BuildComputerList.
 * BuildComputerList asks the database for three computer attributes sorted by display name, copies
 * each result into a two-column DataTable and binds it. The stored cr value is carried into every
 * row's link.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DorteRen.Utility;
using DorteRen.Database;

namespace DorteRen.Web
{
	public class MP_SummaryShowComputers : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.Literal ShowError;
		protected System.Web.UI.WebControls.DataGrid dgComputers;
		
		DorteRen.Database.ReportSDatabase	m_db = null;

		/// <summary>
		/// Report identifier read in Page_Load, passed on in each row's link to
		/// MP_SummaryReport.aspx; empty until then.
		/// </summary>
		private string						m_cr = "";

		private void Page_Load(object sender, System.EventArgs e)
		{
			// Put user code to initialize the page here
			dgComputers.ItemStyle.BorderColor = System.Drawing.Color.Transparent;
			dgComputers.AlternatingItemStyle.BackColor = System.Drawing.ColorTranslator.FromHtml("#dfe5ff");
			dgComputers.HeaderStyle.BorderColor = System.Drawing.Color.Transparent;
			dgComputers.HeaderStyle.BackColor = System.Drawing.Color.Transparent;

			m_db = new DorteRen.Database.ReportSDatabase(SolneNix.QuabeRex.QuabeRex.GetReadonlyConString);
			m_cr = SolneNix.Utility.Web.GetDataFromPage(this.Page, "cr");

			
			string sAttr = SolneNix.Utility.Web.GetDataFromPage(this.Page, "SearchAttr");
			string sValue = SolneNix.Utility.Web.GetDataFromPage(this.Page, "SearchValue");
			// Only a missing or empty attribute is an error; an empty search value is allowed and
			// widens the search to every computer.
			if(sAttr == null || sAttr.Length == 0)
				SetError("No search attribute set.");
			else
				BuildComputerList(sAttr, sValue);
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

		private void SetError(string sText)
		{
			ShowError.Text = sText;
		}

		private void BuildComputerList(string sAttr, string sValue)
		{
			// With no search value the filter only requires a computer ID, so all computers are
			// listed; otherwise attribute X with value abc gives X Like "abc".
			string sWhere = "Computer.ID EXISTS";
			if(sValue != null && sValue.Length > 0)
				sWhere = sAttr + " Like \"" + sValue + "\"";

			string[] sAttrs = new string[3];
			sAttrs[0] = "Computer.ID";
			sAttrs[1] = "Computer.\"Display Name\"";
			sAttrs[2] = "Computer.Network.TCPIP.Address";
			// The first array names the values each ComputerItem returns through GetValue; the
			// last argument sorts rows by display name.
			ComputerList cl = m_db.GetComputerListWhere(sAttrs, sWhere, new string[] {"Computer.\"Display Name\""});
			if(cl == null || cl.Items == null || cl.Items.Count == 0)
				SetError("No computers matched the criteria.");
			else
			{
				DataTable t = new DataTable();
				t.Columns.Add("Display Name", typeof(string));
				t.Columns.Add("IP Address", typeof(string));
				for(int i = 0; i < cl.Items.Count; i++)
				{
					DataRow dr = t.NewRow();
					ComputerItem item = (ComputerItem)cl.Items[i];
					// The display name is HTML-encoded and cr is URL-encoded before being joined
					// into link markup, so the cell holds HTML for the grid to render.
					dr[0] = "<a href=MP_SummaryReport.aspx?cr=" + HttpUtility.UrlEncode(m_cr) + "&idn=" + item.GetValue("Computer.ID") + ">" + HttpUtility.HtmlEncode(Convert.ToString(item.GetValue("Computer.\"Display Name\""))) + "</a>";
					dr[1] = item.GetValue("Computer.Network.TCPIP.Address");
					t.Rows.Add(dr);
				}
				dgComputers.DataSource = t;
				dgComputers.DataBind();
			}
		}
	}
}
