/*
 * A user control that lists stored queries in a drop-down and pairs it with a check box that turns
 * the list on or off. On each load it takes the connection string from session state. On the first
 * load it fills the list through a data-access wrapper and selects the first entry. The owning
 * page reads or sets the chosen query through QueryID and presets the check box through Checked.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;

namespace SolneNix.Web
{
	public class SelectQuery : System.Web.UI.UserControl
	{
		protected System.Web.UI.WebControls.DropDownList QueryList;
		protected System.Web.UI.WebControls.CheckBox EnableQuery;

		/// <summary>
		/// Created only on the first load, not on postbacks.
		/// </summary>
		private SolneNix.QuabeRex.DalWrapper dal;
		//connection string to get the query
		private string				m_sConn;

		private void Page_Load(object sender, System.EventArgs e)
		{
			LoadSessionState();
			
			if(!IsPostBack)
			{
				dal = new SolneNix.QuabeRex.DalWrapper();
				LoadQueries();
				if(QueryList.Items.Count>0)
					QueryList.Items[0].Selected=true;
			}
		}

		/// <summary>
		/// Called on every load, before the first-load code replaces the session value.
		/// </summary>
		private void LoadSessionState()
		{
			try
			{
				// A missing session entry makes ToString throw, which falls back to the read-only
				// connection string; an empty entry leaves m_sConn as it was.
				if(Session["connectString"].ToString().Length > 0)
					m_sConn=Session["connectString"].ToString();
			}
			catch
			{
				m_sConn = SolneNix.QuabeRex.QuabeRex.GetReadonlyConString;
			}
		}

		public int QueryID
		{
			get
			{
				try
				{
				// With nothing selected or a non-numeric value the conversion throws and the
				// getter returns -1.
				string  sTestId = QueryList.SelectedValue;
				return Convert.ToInt32(sTestId);
				}
				catch
				{
					return -1;
				}

			}
			set
			{
				// Changes the selection only when an item has this value; otherwise the current
				// selection stays.
				string sItemValue = value.ToString();
				try
				{
					ListItem oItem = QueryList.Items.FindByValue(sItemValue);
					if(oItem != null)
					{
						QueryList.ClearSelection();
						oItem.Selected=true;
					}
				}
				catch
				{
				}
			}
		}

		#region Private members

		private void LoadQueries()
		{
			// we can't use the global connectSting as it does not consider Assume Cores Reality
			Session["connectString"] = DorteRen.Database.LDMS.ConnectionString;
			// Writes the connection string to session first, so later loads read the same value
			// through LoadSessionState.
			m_sConn = (string)Session["connectString"];
			dal.LoadLanguage((string)Session["connectString"], "ENU");
			// Opens the query set before its fields and count are read below.
			dal.OpenQuerySet(m_sConn);

			Array arResults = dal.GetFieldsEx(-1, 0);
			int iCount = dal.GetCount();
			for (int i = 0; i <iCount; i++)
			{
				// Row 1 of the result array gives the text shown and row 0 the item value that
				// QueryID parses.
				QueryList.Items.Add(new ListItem(arResults.GetValue(1, i).ToString(), arResults.GetValue(0, i).ToString()));
			}
		}

		#endregion

		public bool Checked
		{
			get{  return EnableQuery.Checked; }
			set{ EnableQuery.Checked = value;
				 // Presetting the box also disables it, so the user cannot change it afterwards.
				 EnableQuery.Enabled=false;}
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
			this.EnableQuery.CheckedChanged += new System.EventHandler(this.EnableQuery_CheckedChanged);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		private void EnableQuery_CheckedChanged(object sender, System.EventArgs e)
		{
			// Keeps the list usable only while the box is ticked.
			QueryList.Enabled = EnableQuery.Checked;
		}
	}
}
