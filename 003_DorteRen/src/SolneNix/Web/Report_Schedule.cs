/*
 * Lets a user save a report definition and then either schedule it as a script or run it at once
 * and get a link to its output. On the first request, PopulateInformation fills the form from a
 * stored report (when RunReport holds an id) or from request data for a new report. For a new
 * report, the remaining posted fields become an ampersand-joined option string in Options. On
 * submit, Submit_Click merges the form choices into that string with ReplaceValue and saves the
 * report through oSaveDB. When Operation is SCHEDULE it then writes an INI script and adds a
 * scheduled task; otherwise it calls MP_Report_Exec.aspx for the saved id and writes a link to the
 * output file. m_sOperation, read from request data on each load, decides which form sections
 * show, while the posted Operation text box decides which submit branch runs.
 */
using DorteRen.Database;
using System;
using System.Configuration;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.XPath;

using DorteRen;
using DorteRen.Web;
using System.Data.SqlClient;
using SolneNix.QuabeRex;
using SolneNix.Utility;
using System.Net;
using SolneNix.Web;
using System.Xml;
using System.IO;
using DorteRen.Utility;
using DorteRen.SoftwareStore;

namespace SolneNix.Web
{
public class Report_Schedule : System.Web.UI.Page
{
	protected ListBox ReportList;
	protected TextBox Description;
	protected TextBox URL;
	protected TextBox FileName;
	protected RadioButton File;
	protected RadioButton Link;
	protected RadioButton StartNow;
	protected RadioButton StartLater;
	protected DropDownList DistEvery;
	protected DropDownList DistRetry;
	protected Button Submit;
	protected RadioButton HTML;
	protected RadioButton CSV;
	protected RadioButton XML;
	protected RadioButton EXCEL;
	protected TextBox EmailTo;
	protected TextBox EmailCc;
	protected TextBox EmailBcc;
	protected TextBox EmailBodyTextBox;
	protected TextBox EmailSubjectTextBox;
	protected RadioButton NewReport;
	protected TextBox ReportName;
	protected RadioButton UpdateReport;
	protected TextBox Options;
	protected TextBox Operation;
	protected TextBox View;
	protected Calendar Calendar1;
	protected HtmlTable EmailTable;
	protected HtmlTable TimeTable;
	protected HtmlTable RetryTable;
	protected HiddenField FilterColumnHiddenField;
	protected HiddenField FilterValueHiddenField;
	protected TimePicker tpTime;
	/// <summary>
	/// Reads the report list and stored reports with the session's connection string, while oSaveDB
	/// below writes with the LDMS connection string, so saves go there even when the session names
	/// another database.
	/// </summary>
	private ReportListDatabase oDB;
	private ReportListDatabase oSaveDB;
	protected Literal FileInfo;
	protected Literal EmailSubject;
	protected Literal Optional;
	protected Literal EmailBody;
	protected Literal ltlDescription;
	protected Literal InfoOnly;
	protected Literal ltlURL;
	protected Literal SaveAs1;
	protected Literal SaveOutput;
	protected HtmlTableCell EmailText;
	protected Literal ltlEmailTo;
	protected Literal ltlEmailCc;
	protected Literal ltlEmailBcc;
	protected HtmlTableCell StartTime;
	protected HtmlTableCell tdTime;
	protected HtmlTableCell tdDate;
	protected Literal ltlReschedule;
	protected HtmlTableCell tdRetry;
	protected Literal RetryTimes;
	protected Literal ltlSubTitle;

	/// <summary>
	/// Runs on every load before PopulateInformation, so the SAVE-mode texts that
	/// PopulateInformation sets on Submit and ltlSubTitle override the ones set here.
	/// </summary>
	private void LocalizePage()
	{
		FileInfo.Text = Resources.WebResources.FileInfo;
		NewReport.Text = Resources.WebResources.SaveAs;
		UpdateReport.Text = Resources.WebResources.Replace;
		EmailSubject.Text = Resources.WebResources.EmailSubject;
		Optional.Text = Resources.WebResources.Optional;
		EmailBody.Text = Resources.WebResources.EmailBody;
		ltlDescription.Text = Resources.WebResources.Description;
		InfoOnly.Text = Resources.WebResources.YourInformation;
		ltlURL.Text = Resources.WebResources.URL;
		SaveAs1.Text = Resources.WebResources.SaveAs1;
		SaveOutput.Text = Resources.WebResources.SaveOutput;
		EmailText.InnerText = Resources.WebResources.Email;
		ltlEmailTo.Text = Resources.WebResources.EmailTo;
		ltlEmailCc.Text = Resources.WebResources.EmailCC;
		ltlEmailBcc.Text = Resources.WebResources.EmailBcc;
		File.Text = Resources.WebResources.File;
		Link.Text = Resources.WebResources.Link;
		StartTime.InnerText = Resources.WebResources.StartTime;
		StartNow.Text = Resources.WebResources.StartNow;
		StartLater.Text = Resources.WebResources.StartLater;
		tdTime.InnerText = Resources.WebResources.Time;
		tdDate.InnerText = Resources.WebResources.Date;
		ltlReschedule.Text = Resources.WebResources.Reschedule;
		tdRetry.InnerText = Resources.WebResources.Retry;
		RetryTimes.Text = Resources.WebResources.RetryTimes;
		Submit.Text = Resources.WebResources.SaveAndScheduleScript;
		ltlSubTitle.Text = Resources.WebResources.ScheduleReport;
	}

	private void Page_Load(object sender, System.EventArgs e)
	{
        LocalizePage();
		LoadSessionState();
		// Falls back to the LDMS connection string when the session has none or an empty one, and
		// stores it so later requests reuse it.
		m_ConString = (string)Session["connectString"];
		if (m_ConString == null || m_ConString.Length == 0)
		{
			m_ConString = DorteRen.Database.LDMS.ConnectionString;
			Session["connectString"] = m_ConString;
		}
		oDB = new ReportListDatabase(m_ConString);
		oSaveDB = new ReportListDatabase(DorteRen.Database.LDMS.ConnectionString);
		// Only the first request fills the form; on postback the posted control values stand and
		// only the enabled state of the name box and the list follows the two radio buttons.
		if (!IsPostBack)
		{
			PopulateInformation();
		}
		else
		{
			// Handle changes of radio buttons
			ReportName.Enabled = NewReport.Checked;
			ReportList.Enabled = UpdateReport.Checked;
		}
	}

	private void PopulateInformation()
	{
	
		string sRun = "";
		sRun = SolneNix.Utility.Web.GetDataFromPage(this.Page, "RunReport");
		// An empty or non-numeric RunReport gives -1, which selects the new-report path below; any
		// id of 0 or more edits that stored report.
		if (sRun.Length == 0) m_iRunReport = -1; else
		{
			try
			{
				m_iRunReport = Convert.ToInt32(sRun);
			}
			catch
			{
				m_iRunReport = -1;
			}
		}
		// Filled before LoadReportFromDatabase, which selects the stored report's entry by its id
		// value.
		LoadReportList();
		Calendar1.SelectedDate = System.DateTime.Now;
		if (m_iRunReport > -1)
		{
			// Update existing report
			// Read items from database

			LoadReportFromDatabase(m_iRunReport);
			// Turn On "Update/Replace"
			UpdateReport.Checked = true;
			ReportName.Enabled = false;
			View.Text = SolneNix.Utility.Web.GetDataFromPage(this.Page, "View");
			StartNow.Checked = true;
		}
		else
		{
			NewReport.Checked = true;
			ReportList.Enabled = false;
			HTML.Checked = true;
			Link.Checked = true;

			// The cr value is kept as typed unless it parses as an id of a ReportS record whose
			// XML loads; then the first report's title, with dots removed, replaces it. Any
			// failure along the way leaves the raw cr text.
			ReportName.Text = SolneNix.Utility.Web.GetDataFromPage(this.Page, "cr");
			try
			{
				int id = Convert.ToInt32(ReportName.Text);
				ReportSDatabase oDB = new ReportSDatabase(m_ConString);
				ReportSItem reportItem = oDB.GetReport(id);
				XmlDocument doc = new XmlDocument();
				doc.LoadXml(reportItem.ReportText);
				XmlNodeReader xmlNodeReader = new XmlNodeReader(doc.DocumentElement);
				XMLReport reports = new XMLReport();
				reports.Load(xmlNodeReader);
				ReportName.Text = reports[0].ReportTitle.Replace(".", "");
			}
			catch
			{
			}
			FilterColumnHiddenField.Value = SolneNix.Utility.Web.GetDataFromPage(this.Page, "fc");
			FilterValueHiddenField.Value = SolneNix.Utility.Web.GetDataFromPage(this.Page, "fv");
			URL.Text = HttpUtility.UrlDecode(SolneNix.Utility.Web.GetDataFromPage(this.Page, "URL"));
			Operation.Text = SolneNix.Utility.Web.GetDataFromPage(this.Page, "Operation");

			// Spaces become underscores, e.g. "Disk Usage" gives file name "Disk_Usage".
			FileName.Text = ReportName.Text.Replace(" ", "_");

			// Create a program name to use
			string sReportFilePath = "";
			string url = "";

			// Check for defined options
			if (ConfigurationManager.AppSettings["ReportUrlLocation"] != null)
			{
				sReportFilePath = ConfigurationManager.AppSettings["ReportFileLocation"];
				url = ConfigurationManager.AppSettings["ReportUrlLocation"];
			}

			if ((sReportFilePath == null) || (sReportFilePath.Length == 0))
			{
				url = Request.Url.AbsoluteUri;
				if (url.IndexOf("?") >= 0) url = url.Substring(0, url.IndexOf("?"));
				if (url.IndexOf("/") >= 0) url=url.Substring(0, url.LastIndexOf("/"));
				url += "/files/";
				sReportFilePath = Server.MapPath("files") + "\\";
			}

			EmailSubjectTextBox.Text = $"Quamenia's {ReportName.Text} Report";
			// Format arguments are the report name, the output base url and the file name, in that
			// order.
			EmailBodyTextBox.Text = string.Format(Resources.WebResources.DorteRenReport, ReportName.Text, url, FileName.Text);
			
			// Every posted field except the five names GetNonDisplayPostData skips becomes the
			// starting option string.
			Options.Text = GetNonDisplayPostData();

			StartNow.Checked = true;			
		}

		// SAVE mode hides the distribution, start-time and retry sections and clears Link and
		// StartNow, leaving a plain save form.
		if (m_sOperation.ToUpper() == OP_SAVE)
		{
			// Hide "Distribution" section
			EmailTable.Visible = false;

			// Disable StartTime
			TimeTable.Visible = false;

			// Disable Link/File Radio buttons
			Link.Checked=false;

			// Disable StartTime
			StartNow.Checked = false;

			// Disable retry
			RetryTable.Visible = false;

			Submit.Text = Resources.WebResources.SaveReport;
			ltlSubTitle.Text = Resources.WebResources.SaveReport;
		}
	}

	/// <summary>
	/// Rebuilds the list on each call; a null result from the database gives an empty list. Item
	/// values are report ids, which LoadReportFromDatabase selects and Submit_Click parses back.
	/// </summary>
	private void LoadReportList()
	{
		ReportList.Items.Clear();

		ReportList lstReports = oDB.GetReportReports();
		if (lstReports == null) lstReports = new ReportList();
		for (int i = 0; i < lstReports.Count; i++)
		{
			ReportList.Items.Add(new ListItem(lstReports[i].Name, lstReports[i].ID.ToString()));
		}
	}

	/// <summary>
	/// Does nothing when the report is not found, leaving the defaults set by PopulateInformation.
	/// </summary>
	private void LoadReportFromDatabase(int iReport)
	{
		ReportItem oReport = oDB.GetReport(iReport);
		if (oReport != null)
		{
			// Select correct report
			ReportList.Items.FindByValue(iReport.ToString()).Selected = true;
			UpdateReport.Checked = true;

			// Check required parameters
			string sApp;
			sApp = oReport.Items["outputType"];
			// Any value other than XML, CSV or EXCEL, in any letter case, shows as HTML.
			switch (sApp.ToUpper())
			{
				case "XML":		XML.Checked = true; break;
				case "CSV":		CSV.Checked = true; break;
				case "EXCEL":	EXCEL.Checked=true; break;
				default:		HTML.Checked = true; break;
			}

			string fileName = oReport.Items["filename"];
			// An empty stored filename falls back to the cr parameter.
			if (fileName.Length == 0) fileName = oReport.Items["cr"];
			FileName.Text = fileName;
			Description.Text = oReport.Description;
			URL.Text = HttpUtility.UrlDecode(oReport.URL);

			EmailTo.Text = HttpUtility.UrlDecode(oReport.Items["EmailTo"]);
			EmailCc.Text = HttpUtility.UrlDecode(oReport.Items["EmailCc"]);
			EmailBcc.Text = HttpUtility.UrlDecode(oReport.Items["EmailBcc"]);
			EmailSubjectTextBox.Text = HttpUtility.UrlDecode(oReport.Items["EmailSubject"]);
			EmailBodyTextBox.Text = HttpUtility.UrlDecode(oReport.Items["EmailBody"]);

			sApp = oReport.Items["EmailType"];
			switch (sApp.ToUpper())
			{
				case "FILE":	File.Checked = true; break;
				default:		Link.Checked =true; break;
			}

			// Rebuilds Options from the stored parameters, skipping the same five names
			// GetNonDisplayPostData skips, so a saved report round-trips to the same option set;
			// e.g. outputType=CSV and View=x give "outputType=CSV&".
			string sRebuiltOptions = "";
			for (int iNumParams=0; iNumParams < oReport.Items.Count; iNumParams++)
			{
				ParameterItem item = oReport.Items[iNumParams];
				sApp = item.Name;
				switch (sApp.ToUpper())
				{
					case "EMAILS":
					case "EMAILFILE":
					case "FILENAME":
					case "OPERATION":
					case "VIEW":
						break;

					default:
						sRebuiltOptions=sRebuiltOptions + sApp + "=" + item.Value + "&";
						break;
				}
			}
			Options.Text = sRebuiltOptions;
		}
	}

	/// <summary>
	/// Joins posted fields as key=value&amp;, skipping five names case-insensitively; e.g. fields
	/// a=1, View=2 and b=3 give "a=1&amp;b=3&amp;". Values are appended as posted.
	/// </summary>
	private string GetNonDisplayPostData()
	{
		string sVals="";
		for (int i=0; i<Request.Form.Count; i++) 
		{
			string sKey = Request.Form.GetKey(i);
			switch (sKey.ToUpper())
			{
				case "EMAILS":
				case "EMAILFILE":
				case "FILENAME":
				case "OPERATION":
				case "VIEW":
					// Ignore
					break;
				default:
					sVals=sVals + sKey + "=" + Request.Form[sKey].ToString() + "&";
					break;
			}
		}
		return sVals;
	}

	/// <summary>
	/// Called on every load before PopulateInformation, which compares this value with OP_SAVE.
	/// </summary>
	private void LoadSessionState()
	{
		m_sOperation = SolneNix.Utility.Web.GetDataFromPage(this.Page, "Operation");
	}

	#region Web Form Designer generated code
	/// <summary>
	/// InitializeComponent wires the Submit and Load handlers before the base class raises Init.
	/// </summary>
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
		this.Submit.Click += new System.EventHandler(this.Submit_Click);
		this.Load += new System.EventHandler(this.Page_Load);

	}
	#endregion
	/// <summary>
	/// Compared against upper-cased operation text; OP_SCHEDULE is also the initial value of
	/// m_sOperation.
	/// </summary>
	private const string OP_SCHEDULE = "SCHEDULE";
	private const string OP_SAVE = "SAVE";
	/// <summary>
	/// -1 means no stored report; Submit_Click replaces it with the list selection and then with
	/// the id returned by SaveReport.
	/// </summary>
	private int m_iRunReport = -1;
	private string m_sOperation = OP_SCHEDULE;
	private string m_ConString = "";

	/// <summary>
	/// Sets name=value in an ampersand-joined string. The name is found by a case-insensitive
	/// substring search, so its first occurrence anywhere is replaced up to the next ampersand.
	/// E.g. "a=1&amp;outputType=CSV" with outputType and HTML first gains a trailing "&amp;", then
	/// gives "a=1&amp;outputType=HTML&amp;". An absent name is appended without a trailing "&amp;".
	/// </summary>
	private string ReplaceValue(string sStr, string sName, string sVal)
	{
		string sTarget=sName + "=" + sVal;
		if (!sStr.EndsWith("&")) sStr += "&";

		string sUpper = sStr.ToUpper();
		int pos=sUpper.IndexOf(sName.ToUpper());
		if (pos > -1)
		{
			int iAfter=sUpper.IndexOf("&", pos);
			if (iAfter == -1)
			{
				// Must be at end and missing the trailing "&"
				return sStr.Substring(0, pos) + "&" + sTarget;
			}

			// Part before, insert target, then part after that...
			return sStr.Substring(0, pos) + sTarget + sStr.Substring(iAfter);

		}

		// No option?  Maybe it's new!
		return sStr + sTarget;
	}


	/// <summary>
	/// Returns the text after name= up to the next ampersand or the end, or "" when absent; e.g.
	/// "ReportType=3&amp;x=1&amp;" gives pos 0, iGotLen 11, iAfter 12, value "3".
	/// </summary>
	private string GetValue(string sStr, string sName)
	{
		string sValue = "";

		string sUpper = sStr.ToUpper();
		int pos=sUpper.IndexOf(sName.ToUpper());
		if (pos > -1)
		{
			int iGotLen = sName.Length+1;
			int iAfter=sUpper.IndexOf("&", pos);
			if (iAfter == -1)
			{
				sValue = sStr.Substring(pos + iGotLen);
				// Must be at end and missing the trailing "&"
			} else {
				sValue = sStr.Substring(pos + iGotLen, iAfter-(pos+iGotLen));
			}
		}

		return sValue;
	}

	/// <summary>
	/// Builds the final option string, saves the report, then schedules or runs it, writing a
	/// standalone HTML result page and ending the response.
	/// </summary>
	private void Submit_Click(object sender, System.EventArgs e)
	{
		string sReportName="";
		// Updating needs a list selection; its value becomes the report id, or -1 if it is not
		// numeric.
		if (UpdateReport.Checked)
		{
			if (ReportList.SelectedItem == null)
			{
				Response.Write("<span class=fail>" + Resources.WebResources.CouldNotSaveReport + "</span><br>");
				return;
			}
			sReportName = ReportList.SelectedItem.Text;
			try
			{
				m_iRunReport = Convert.ToInt32(ReportList.SelectedItem.Value);
			}
			catch
			{
				m_iRunReport = -1;
			}
		}
		else
			sReportName = ReportName.Text;

		// Get the complete string
		string sOpt = Options.Text;
		// Only the first checked output type is written; if none is checked, outputType stays as
		// captured.
		if (HTML.Checked) sOpt = ReplaceValue(sOpt, "outputType", "HTML"); else
			if (CSV.Checked) sOpt = ReplaceValue(sOpt, "outputType", "CSV"); else
			if (XML.Checked) sOpt = ReplaceValue(sOpt, "outputType", "XML"); else
			if (EXCEL.Checked) sOpt = ReplaceValue(sOpt, "outputType", "EXCEL");

		sOpt = ReplaceValue(sOpt, "filename", FileName.Text);
		// Email fields are URL-encoded here and decoded again by LoadReportFromDatabase.
		sOpt = ReplaceValue(sOpt, "EmailTo", HttpUtility.UrlEncode(EmailTo.Text));
		sOpt = ReplaceValue(sOpt, "EmailCc", HttpUtility.UrlEncode(EmailCc.Text));
		sOpt = ReplaceValue(sOpt, "EmailBcc", HttpUtility.UrlEncode(EmailBcc.Text));
        sOpt = ReplaceValue(sOpt, "EmailSubject", HttpUtility.UrlEncode(EmailSubjectTextBox.Text));
		sOpt = ReplaceValue(sOpt, "EmailBody", HttpUtility.UrlEncode(EmailBodyTextBox.Text));
		sOpt = ReplaceValue(sOpt, "FilterColumn", FilterColumnHiddenField.Value);
		sOpt = ReplaceValue(sOpt, "FilterValue", FilterValueHiddenField.Value);

		if (File.Checked) sOpt = ReplaceValue(sOpt, "EmailType", "FILE"); else
			if (Link.Checked) sOpt = ReplaceValue(sOpt, "EmailType", "LINK");

		// Needed because ReplaceValue appends a new name without a trailing ampersand.
		if (!sOpt.EndsWith("&")) sOpt += "&";

		// Take the report type
		int iReportType = 1;
		// ReportType defaults to 1 when it is absent (an empty string fails conversion) or not
		// numeric.
		try
		{
			iReportType = Convert.ToInt32(GetValue(sOpt, "ReportType"));
		}
		catch
		{
			// Choose default type
		}

        // This output replaces the normal page rendering, since Response.End at the end stops the
        // request.
        Response.Write(@"<HTML>
<style type=""text/css"">body				{font-family: Verdana, Arial; font-size:10pt; margin-left:10; margin-top:0}
.success			{color:green; font-weight:bold; font-size:10pt}
.fail				{color:red; font-weight:bold; font-size:10pt}
</style>
<BODY>
");

		// Save the included information
		m_iRunReport = oSaveDB.SaveReport(sReportName.Replace("'", "''"), Description.Text.Replace("'", "''"), URL.Text.Replace("'", "''"), sOpt.Replace("'", "''"), iReportType);
		// m_iRunReport already holds SaveReport's return value; a non-empty LastError is written
		// out, but processing continues.
		if (oSaveDB.LastError.Length > 0) 
			Response.Write("Could not save report.  Error " + oSaveDB.LastError);


		// Uses the posted Operation text box, not m_sOperation.
		if (Operation.Text.ToUpper() == OP_SCHEDULE)
		{
			// E.g. FileName Disk_Usage gives SCRIPTS\Disk_Usage.INI under the LDMS main path;
			// IsInsideFolder rejects a name that resolves outside that folder.
			string sNewScript = FileName.Text + ".INI";
			string sScriptFolder = DorteRen.Database.LDMS.GetLDMainPath() + "SCRIPTS" + Path.DirectorySeparatorChar;
			sNewScript = sScriptFolder + sNewScript;
			if (!IsInsideFolder(sScriptFolder, sNewScript))
			{
				Response.Write("<span class=fail>" + Resources.WebResources.CouldNotCreate + " " + HttpUtility.HtmlEncode(sNewScript) + "</span><br>");
				return;
			}
			// An old script of the same name is deleted first; the second existence check stops if
			// it is still there.
			if (System.IO.File.Exists(sNewScript))
			{
				try
				{
					System.IO.File.Delete(sNewScript);
				}
				catch
				{
					Response.Write("<span class=fail>" + Resources.WebResources.CouldNotDeleteOld + " " + HttpUtility.HtmlEncode(sNewScript) + "</span><br>");
					return;
				}
			}

			// See if any files (matches) are present
			if (System.IO.File.Exists(sNewScript))
			{
				Response.Write("<span class=fail>" + Resources.WebResources.CouldNotDeleteOldFile + " " + HttpUtility.HtmlEncode(sNewScript) + "</span><br>");
				return;
			}

			try
			{
				// The script holds one MACHINES entry that runs SCHEDREP.EXE asynchronously
				// against MP_Report_Exec.ASPX in this page's directory.
				StreamWriter writer = System.IO.File.CreateText(sNewScript);
				{
					writer.WriteLine("[MACHINES]");
					// Create URL to this very machine.
					string sReportURL = Request.Url.AbsoluteUri.Substring(0, Request.Url.AbsoluteUri.LastIndexOf("/")+1) + "MP_Report_Exec.ASPX";

					writer.WriteLine("LOCEXEC=\"%DTMDIR%\\SCHEDREP.EXE\" " + sReportURL + "?RunReport=" + m_iRunReport.ToString() + ", ASYNC");
					writer.Close();
				}
			}
			catch
			{
				Response.Write("<span class=fail>" + Resources.WebResources.CouldNotCreate + " " + HttpUtility.HtmlEncode(sNewScript) + "</span><br>");
				return;

			}

			// Add it to the schedule.  First get the device ID

			string sWho = DorteRen.Database.LDMS.GetMyDeviceID();
			// Stays NOT_EXIST when no device id is found, which makes RunScript target the local
			// server address instead of a computer id.
			int myID = SolneNix.QuabeRex.QuabeRex.NOT_EXIST;
			ScheduleDatabase db;
			db = new ScheduleDatabase(m_ConString);
			if (db == null) 
			{
				Response.Write("<span class=fail>" + Resources.WebResources.CouldNotCreateSched + "</span><br>");
				return;
			}

			if ((sWho == null) || (sWho.Length == 0))
			{
				// No device ID found
				sWho = Request.ServerVariables["LOCAL_ADDR"].ToString().Trim();
			}
			else
			{
				myID= db.GetComputerIdnByDeviceId(sWho);
			}
			DateTime dtWhen;
			// A later start joins the calendar date with the picker's 24-hour time, with seconds
			// set to zero.
			if (StartLater.Checked)
			{
				// The user has requested a later date
				dtWhen = new DateTime(Calendar1.SelectedDate.Year, Calendar1.SelectedDate.Month, Calendar1.SelectedDate.Day, tpTime.Hour24, tpTime.Minute, 0);
			}
			else
			{
				// Run this script/view as soon as possible
				dtWhen = System.DateTime.Now;
			}


			bool bSuccess = false;
			string sMessage = "";
			try
			{
				string sUser = User.Identity.Name;
				int iUserIdn = db.GetConsoleUserIdn(sUser);

				// Both calls pass the INI name as the script and task name, with frequency and
				// retry counts taken from the dropdown values.
				if (myID != SolneNix.QuabeRex.QuabeRex.NOT_EXIST)
                    bSuccess = db.RunScript(iUserIdn, FileName.Text + ".INI", new int[] { myID }, FileName.Text + ".INI", dtWhen, false,
                        (ScheduleDatabase.TASK_FREQUENCY)Convert.ToInt32(DistEvery.SelectedValue),
                        Convert.ToInt32(DistRetry.SelectedValue));
                else
                    bSuccess = db.RunScript(iUserIdn, FileName.Text + ".INI", sWho, FileName.Text + ".INI", dtWhen, false,
                        (ScheduleDatabase.TASK_FREQUENCY)Convert.ToInt32(DistEvery.SelectedValue),
                        Convert.ToInt32(DistRetry.SelectedValue));
				if (!bSuccess) sMessage = db.LastError;
			}
			catch (Exception ex)
			{
				// Exceptions, including non-numeric dropdown values, end up in the failure message
				// instead of propagating.
				sMessage = ex.Message;
			}

			// Verify it has been added correctly.  First verify it was created.
			if (bSuccess)
				Response.Write("<span class=success>" + Resources.WebResources.ReportScheduled + "</span>");
			else
			{
				Response.Write("<span class=fail>" + Resources.WebResources.ReportSchedulingFailed + ".<br><br>" + Resources.WebResources.Error + sMessage + "</span><br>");
			}
		}
		else
		{
            // The non-schedule branch runs the saved report now by calling MP_Report_Exec.aspx
            // with rf=1 and the LoginInfo credentials.
            NetworkCredential myCredentials = new NetworkCredential(LoginInfo.User, LoginInfo.Password, LoginInfo.Domain); 

			// Option has been chosen to save the file
			string sFilePath = Request.Url.AbsoluteUri;
			// Remove its executing file name
			sFilePath = sFilePath.Substring(0, sFilePath.LastIndexOf("/"));

			// Append our file name
			sFilePath += string.Format("/MP_Report_Exec.aspx?RunReport={0}&rf=1&UID={1}&PWD=PWD_PLACEHOLDER&DMN={3}", m_iRunReport, LoginInfo.User, LoginInfo.Password, LoginInfo.Domain);
			HttpWebRequest myRequest = (HttpWebRequest)WebRequest.Create(sFilePath);
			myRequest.Credentials = myCredentials;
			myRequest.Method = "GET";
			// A timeout of -1 makes GetResponse wait with no limit for the report to finish.
			myRequest.Timeout = -1;
			try
			{
				HttpWebResponse myResponse = (HttpWebResponse) myRequest.GetResponse();
				if (myResponse.StatusCode == HttpStatusCode.OK)
				{
					// Send back directions to view the file
					string url="";

					// Check for defined options
					if (ConfigurationManager.AppSettings["ReportUrlLocation"] != null)
					{
						url = ConfigurationManager.AppSettings["ReportUrlLocation"];
					}

					// Same base url rule as in PopulateInformation: the setting if present,
					// otherwise this page's directory plus /files/.
					if ((url == null) || (url.Length == 0))
					{
						url = Request.Url.AbsoluteUri;
						if (url.IndexOf("?") >= 0) url = url.Substring(0, url.IndexOf("?"));
						if (url.IndexOf("/") >= 0) url=url.Substring(0, url.LastIndexOf("/"));
						url += "/files/";
					}

					// Reloads the saved report for its stored filename and outputType; e.g.
					// Disk_Usage with CSV gives .../files/Disk_Usage.CSV. The match is
					// case-sensitive, so only HTML and EXCEL map to .htm and .xls.
					ReportItem foundItem = LoadReportInfo(m_iRunReport);
					url += foundItem.Items["filename"];
					string sType = foundItem.Items["outputType"];
					switch (sType)
					{
						case "HTML": url += ".htm"; break;
						case "EXCEL": url += ".xls"; break;
						default: url = url + "." + sType; break;
					}
					
					Response.Write("<span class=success>" + string.Format(Resources.WebResources.ReportSavedAs, sReportName) + "<a href=\"" + HttpUtility.HtmlEncode(url) + "\">" + HttpUtility.HtmlEncode(url) + "</a> .</span>");
				}
				else
					Response.Write("<span class=fail>" + Resources.WebResources.CouldNotSaveReport + "</span><br>");
				myResponse.Close();
			}
			catch (Exception ex)
			{
				Response.Write("<span class=fail>" + Resources.WebResources.CouldNotSave + ".<br><br>" + Resources.WebResources.Error + " " + ex.Message + "." + Resources.WebResources.CheckRights + "</span><br>");
			}

		}

		// Closes the result page written above; Response.End ends the request here, so the normal
		// page markup is not rendered.
		Response.Write("</BODY></HTML>");
		Response.End();



	}

	/// <summary>
	/// Resolves both paths and requires the file path to begin with the folder plus a separator,
	/// ignoring case, and to be longer than it; e.g. SCRIPTS\..\x.INI resolves outside and fails.
	/// Any exception from path resolution returns false.
	/// </summary>
	private static bool IsInsideFolder(string sFolder, string sPath)
	{
		try
		{
			string sBase = Path.GetFullPath(sFolder);
			if (!sBase.EndsWith(Path.DirectorySeparatorChar.ToString())) sBase += Path.DirectorySeparatorChar;
			string sFull = Path.GetFullPath(sPath);
			return sFull.Length > sBase.Length && sFull.StartsWith(sBase, StringComparison.OrdinalIgnoreCase);
		}
		catch
		{
			return false;
		}
	}

	/// <summary>
	/// Reads with the session connection string, while Submit_Click saved through the LDMS
	/// connection string.
	/// </summary>
	private ReportItem LoadReportInfo(int iReport)
	{
		ReportListDatabase oDB = new ReportListDatabase(m_ConString);
		return oDB.GetReport(iReport);
	}
}
}
