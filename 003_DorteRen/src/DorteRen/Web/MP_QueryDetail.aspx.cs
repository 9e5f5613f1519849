namespace DorteRen.Web
{
	using System;
	using System.Data;
	using System.Drawing;
	using System.Web;
	using System.Web.SessionState;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using SolneNix.QuabeRex;
	using DorteRen.Database;
	using SolneNix.Utility;

	public class MP_QueryDetail : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.DataGrid DataGrid1;
		protected System.Web.UI.HtmlControls.HtmlGenericControl PageTitle;
		protected System.Web.UI.WebControls.Literal ReportTitle;
		protected System.Web.UI.WebControls.Literal DateRun;
		protected System.Web.UI.WebControls.Literal Error;
		protected System.Web.UI.WebControls.Button SaveMe;
		protected System.Web.UI.WebControls.TextBox Query;
		protected System.Web.UI.WebControls.TextBox SQL;
		protected System.Web.UI.WebControls.TextBox Columns;

		private SingleDatabase m_db = null;
		private string m_SQL = "";
		private string m_Query = "";
		private string m_Columns = "";
		private void Page_Load(object sender, System.EventArgs e)
		{
			// Clear the DataGrid's border colours
			DataGrid1.ItemStyle.BorderColor = Color.Transparent;
			DataGrid1.AlternatingItemStyle.BorderColor = Color.Transparent;
			DataGrid1.HeaderStyle.BorderColor = Color.Transparent;

			LoadSessionState();

			m_db = new SingleDatabase(QuabeRex.GetReadonlyConString);
			DataTable dtbl = m_db.Get_TableValues(m_SQL);
			if (dtbl != null)
			{
				if (m_Columns != null)
				{
					string[] columns = m_Columns.Split(",".ToCharArray());
					if (columns!=null && columns.Length>0)
					{
						for (int i=0; i<columns.Length; i++)
						{
							if (dtbl.Columns.Count - columns.Length + i >= 0 && columns[i].Length > 0)
								dtbl.Columns[dtbl.Columns.Count - columns.Length + i].ColumnName = columns[i];
						}
						if (dtbl.Columns.Count > columns.Length)
						{
							for (int i=0; i<dtbl.Columns.Count - columns.Length; i++)
								dtbl.Columns[i].ColumnName = "Level " + (i+1).ToString();
						}
					}
				}
				DataGrid1.DataSource = dtbl;
				DataGrid1.DataBind();
			}
			else
			{
				DataGrid1.Visible = false;
				Error.Visible = true;
				if (m_db.LastError == "")
					Error.Text = Resources.WebResources.NoDataReturned;
				else				
					Error.Text = "Error getting data: " + HttpUtility.HtmlEncode(m_db.LastError) + "<p> SQL=" + HttpUtility.HtmlEncode(m_SQL);
			}
		}

		#region Web Form Designer generated code
		/// <summary>
		/// Intializes all the child controls and events
		/// </summary>
		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - InitializeComponent. 
		///		DO NOT EDIT the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.SaveMe.Click += new System.EventHandler(this.SaveMe_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		private void SaveMe_Click(object sender, System.EventArgs e)
		{
			// Destination of the save operation
			string Save = "MP_Report_Schedule.aspx";
		
			Response.Write("<HTML><BODY><form name=xfer id=xfer method=post action=" + Save + " target=\"_blank\">" +
				"<input type=hidden name=Operation value=\"Save\">" +
				BuildPostVals() + "</form>" 
				+ "<script>xfer.submit();</script></BODY></HTML>");
		
			Response.End();
		}

		private string BuildPostVals()
		{
			// Get the url by which we're running & strip off the page name
			string url = Page.Page.Request.Url.GetLeftPart(UriPartial.Path);
			string loc = url.Substring(0, url.LastIndexOf("/") );

			string vals = "<input type=hidden name=URL value=\"" +
				HttpUtility.UrlEncode(loc + "/MP_QueryDetail.aspx") +
				"\"><input type=hidden name=Query value=\"" + HttpUtility.UrlEncode(m_Query) +
				"\"><input type=hidden name=Columns value=\"" + HttpUtility.UrlEncode(m_Columns) +
				"\"><input type=hidden name=SQL value=\"" + HttpUtility.UrlEncode(SQL.Text) + 
				"\"><input type=hidden name=DECODE value=\"Decode\">";
			return vals;
		}

		private string DecodeValue(string encodedValue)
		{
			string result = Server.UrlDecode(encodedValue);
			result = Server.UrlDecode(result);
			return result;
		}

		private void LoadSessionState()
		{
			String ConString = (string) Session["connectString"];
			if (ConString == null || ConString.Length == 0)
			{
				ConString = QuabeRex.GetReadonlyConString;
				Session["connectString"] = ConString;
			}
			m_db = new ReportSDatabase(ConString);

			bool bDecode = false;
			// Check to see if this is a scheduled report
			string Operation = "";
			int ReportID = -1;

			Operation = Web.GetDataFromPage(Page, "RunReport");
			try
			{
				ReportID = Convert.ToInt32(Operation);
			}
			catch
			{
				ReportID = -1;
			}

			if (ReportID > 0)
			{
				// Good. There is a saved report to load.
				ReportListDatabase g_ReportList = null;
				g_ReportList = new ReportListDatabase(ConString);
				ReportItem item = g_ReportList.GetReport(ReportID);
				if (item != null)
				{
					// Just to make sure we don't trip over someone doing
					// new operations, error out if this URL doesn't exist.
					if (item.URL.Length > 0)
					{
						// See if we're decoding
						string DECODE = DecodeValue(item.Items["Decode"]);
						if (DECODE != null && DECODE.Length > 0)
							bDecode = true;

						m_Query = DecodeValue(item.Items["Query"]);
						m_Columns = DecodeValue(item.Items["Columns"]);
						m_SQL = DecodeValue(item.Items["SQL"]);
					}
				}
			}
			else
			{
				// No saved report was requested.
				// Check to see if we're decoding values
				Operation = Web.GetDataFromPage(Page, "Decode");
				if (Operation != null && Operation.Length > 0)
					bDecode = true;

				if (!IsPostBack)
					Query.Text = m_Query = Web.GetDataFromPage(Page, "Query");
				else
					m_Query = Query.Text;
				
				m_Query = HttpUtility.UrlDecode(m_Query);

				if (bDecode)
				{
					m_Query = HttpUtility.UrlDecode(m_Query);
				}
				if (!IsPostBack)
					SQL.Text = m_SQL = Web.GetDataFromPage(Page, "SQL");
				else
					m_SQL = SQL.Text;

				if (!IsPostBack)
					Columns.Text = m_Columns = HttpUtility.UrlDecode(Web.GetDataFromPage(Page, "Columns"));
				else
					m_Columns = Columns.Text;
			}
			
			if (bDecode)
			{
				m_Query = HttpUtility.UrlDecode(m_Query);
				SaveMe.Visible = false;
			}

			// Set up the default values for the report, note also the formats.
			DateRun.Text = System.DateTime.Now.ToShortDateString();			

			// Decode the SQL
			m_SQL = HttpUtility.UrlDecode(m_SQL);
			
			// Unencode it
			m_SQL = Strings.HexToString(m_SQL);
			
			PageTitle.InnerText = "Details of " + m_Query;
			ReportTitle.Text = HttpUtility.HtmlEncode(PageTitle.InnerText);
		}
		
	}
}
